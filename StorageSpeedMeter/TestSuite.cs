/*
 * Measures storage and memory speed by timing each block of five tests, run in a fixed order
 * against one test file in the chosen folder. Run fills a random pattern buffer, then runs
 * sequential write (which creates and sizes the file), sequential read, random write and random
 * read over that file, and lastly a RAM-to-RAM copy. Each test reports through StatusChanged, then
 * Progress after every block, then TestCompleted when it finishes. Measure is the shared timing
 * loop, and each test hands it a delegate that does one block. Break sets a volatile flag that the
 * loop checks before every block, and the file is deleted when a run starts and when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Evrimex.StorageSpeedMeter
{
    /// <summary>
    /// Runs sequential write/read, random write/read and memory copy tests, timing each block.
    /// Run blocks the caller's thread and raises all events on it; Break may be called from any thread.
    /// </summary>
    public class TestSuite
    {
        /// <summary>
        /// The names given as TestName in events and results, listed in the order Run performs the
        /// tests.
        /// </summary>
        public const string SeqWrite = "SeqWrite", SeqRead = "SeqRead", RandWrite = "RandWrite", RandRead = "RandRead", MemCopy = "MemCopy";

        private const double MB = 1048576;
        private const FileOptions NoBuffering = (FileOptions)0x20000000;

        private static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        private readonly long fileSize;
        private readonly bool writeBuffering;
        private readonly bool memCache;
        private volatile bool broken;
        /// <summary>
        /// The pattern buffer that every test shares: the source of writes, the target of reads and
        /// the fill for the memory copy. It is allocated only for the span of Run, so the tests
        /// work only when called from there.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// The number of sequential blocks. It also fixes the file length that the random tests
        /// pick offsets within.
        /// </summary>
        private long seqBlocks;

        public TestSuite(string folderPath, long fileSizeBytes, bool writeBuffering, bool memCache)
        {
            FilePath = Path.Combine(folderPath, "CPDT_TestFile.dat");
            fileSize = fileSizeBytes;
            this.writeBuffering = writeBuffering;
            this.memCache = memCache;
        }

        public event EventHandler<TestStatusEventArgs> StatusChanged;

        public event EventHandler<TestProgressEventArgs> Progress;

        public event EventHandler<TestResult> TestCompleted;

        /// <summary>The test file, deleted after each run.</summary>
        public string FilePath { get; }

        public long SeqBlockSize { get; set; } = 4 * 1048576;

        public int RandBlockSize { get; set; } = 4096;

        /// <summary>Most blocks per random test.</summary>
        public int RandBlockCount { get; set; } = 100000;

        /// <summary>Most time per random test.</summary>
        public TimeSpan RandTimeLimit { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>Bytes of the RAM buffer the memory test copies.</summary>
        public long MemBufferSize { get; set; } = 256L * 1048576;

        public bool Broken => broken;

        /// <summary>Stops the run within one block.</summary>
        public void Break()
        {
            // Volatile, so a write from another thread is seen by the loop in Measure, which
            // checks it before each block.
            broken = true;
        }

        /// <summary>Runs the tests in order and returns the finished results; errors propagate after the file is deleted.</summary>
        public List<TestResult> Run()
        {
            var results = new List<TestResult>();
            // A break before the start returns an empty list without touching the file.
            if (broken)
            {
                return results;
            }
            try
            {
                // Removes a file left over from an earlier run, so SeqWrite starts from an empty
                // file.
                DeleteFile();
                // For example, 1 GiB with 4 MiB blocks gives 256 blocks, while a file size smaller
                // than one block still gives 1 block. The file is therefore never shorter than one
                // block.
                seqBlocks = Math.Max(1, fileSize / SeqBlockSize);
                // Sized for the larger of the two block sizes, so both sequential and random I/O
                // can use it.
                data = new byte[Math.Max(SeqBlockSize, RandBlockSize)];
                new Random().NextBytes(data);
                // The order matters: the read and random tests open the file that SeqWrite
                // created, and they fail if it does not exist.
                var tests = new Func<TestResult>[] { SeqWriteTest, SeqReadTest, () => RandomTest(true), () => RandomTest(false), MemCopyTest };
                foreach (var test in tests)
                {
                    // A null result means the test was broken, so the remaining tests are skipped.
                    var result = broken ? null : test();
                    if (result == null)
                    {
                        break;
                    }
                    results.Add(result);
                    // Raised only for tests that ran to the end. A memory test that could not
                    // allocate still counts here, with NotEnoughMemory set.
                    TestCompleted?.Invoke(this, result);
                }
            }
            finally
            {
                // Runs even when a test throws, so the buffer is released and the file removed
                // before the error propagates.
                data = null;
                DeleteFile();
            }
            return results;
        }

        private TestResult SeqWriteTest()
        {
            RaiseStatus(SeqWrite, SeqBlockSize, seqBlocks, TestStatus.PreparingFile);
            using (var fs = OpenWrite(FileMode.Create))
            {
                // Sets the file to its full length before timing, so the reads and random tests
                // that follow cover the whole range.
                fs.SetLength(seqBlocks * SeqBlockSize);
                // Block i is written at offset i × SeqBlockSize, so the blocks fill the file front
                // to back.
                var result = Measure(SeqWrite, SeqBlockSize, seqBlocks, TimeSpan.MaxValue, i => WriteBlock(fs, i * SeqBlockSize, (int)SeqBlockSize));
                // Buffered writes reach the disk here, untimed: the figures show the speed the app sees.
                fs.Flush(true);
                return result;
            }
        }

        private TestResult SeqReadTest()
        {
            RaiseStatus(SeqRead, SeqBlockSize, seqBlocks, TestStatus.PreparingFile);
            using (var fs = OpenRead())
            {
                return Measure(SeqRead, SeqBlockSize, seqBlocks, TimeSpan.MaxValue, i => ReadBlock(fs, i * SeqBlockSize, (int)SeqBlockSize));
            }
        }

        private TestResult RandomTest(bool write)
        {
            string name = write ? RandWrite : RandRead;
            int size = RandBlockSize;
            RaiseStatus(name, size, RandBlockCount, TestStatus.PreparingFile);
            // For example, 256 blocks of 4 MiB with 4096-byte blocks gives 262144 slots. Offsets
            // are slot × size, so the last slot ends exactly at the end of the file.
            int slots = (int)Math.Min(int.MaxValue, Math.Max(1, seqBlocks * SeqBlockSize / size));
            var rng = new Random();
            Action<FileStream, long, int> io = write ? (Action<FileStream, long, int>)WriteBlock : ReadBlock;
            // FileMode.Open reuses the file written by SeqWrite and keeps its length.
            using (var fs = write ? OpenWrite(FileMode.Open) : OpenRead())
            {
                var result = Measure(name, size, RandBlockCount, RandTimeLimit, i => io(fs, (long)rng.Next(slots) * size, size));
                // As with the sequential write, this flush happens after Measure and so is not
                // timed.
                fs.Flush(true);
                return result;
            }
        }

        private TestResult MemCopyTest()
        {
            long size = MemBufferSize;
            // Copies in blocks of the sequential size, or the whole buffer when that is smaller.
            long block = Math.Min(SeqBlockSize, size);
            byte[] source, target;
            try
            {
                // The two buffers are allocated here, outside the timed loop.
                source = new byte[size];
                target = new byte[size];
            }
            catch (Exception e) when (e is OutOfMemoryException || e is OverflowException)
            {
                // Overflow: bigger than an array may be.
                return new TestResult { TestName = MemCopy, BlockSizeBytes = block, NotEnoughMemory = true };
            }
            // Repeats the pattern buffer across the source, with the last piece cut to fit.
            for (long o = 0; o < size; o += data.Length)
            {
                Buffer.BlockCopy(data, 0, source, (int)o, (int)Math.Min(data.Length, size - o));
            }
            // For example, 256 MiB in 4 MiB blocks gives 64 copies. A remainder smaller than one
            // block is not copied.
            return Measure(MemCopy, block, Math.Max(1, size / block), TimeSpan.MaxValue,
                i => Buffer.BlockCopy(source, (int)(i * block), target, (int)(i * block), (int)block));
        }

        /// <summary>Times blocks until total, the time limit or a break; returns null when broken.</summary>
        private TestResult Measure(string name, long blockSize, long total, TimeSpan limit, Action<long> block)
        {
            var result = new TestResult { TestName = name, BlockSizeBytes = blockSize };
            RaiseStatus(name, blockSize, total, TestStatus.Measuring);
            // The clock measures wall time for the time limit and progress. The watch times only
            // the current block.
            var clock = Stopwatch.StartNew();
            var watch = new Stopwatch();
            long ticks = 0;
            for (long done = 0; done < total && clock.Elapsed < limit;)
            {
                if (broken)
                {
                    return null;
                }
                watch.Restart();
                block(done);
                watch.Stop();
                // At least one tick, so the division that follows never divides by zero.
                long t = Math.Max(1, watch.ElapsedTicks);
                ticks += t;
                done++;
                // For example, a 4 MiB block timed at 0.01 s gives 4 / 0.01 = 400 MB/s.
                double mbps = blockSize / MB / ((double)t / Stopwatch.Frequency);
                result.AddThroughput(mbps);
                result.ElapsedSeconds = (double)ticks / Stopwatch.Frequency;
                // ElapsedSeconds adds up block times only, so the time spent in event handlers
                // between blocks does not lower the average.
                result.AvgThroughput = done * blockSize / MB / result.ElapsedSeconds;
                // The first block seeds Min and Max; later blocks narrow or widen them.
                result.Min = done == 1 ? mbps : Math.Min(result.Min, mbps);
                result.Max = done == 1 ? mbps : Math.Max(result.Max, mbps);
                // Progress is whichever runs out first, blocks or time. For example, 1000 of
                // 100000 blocks after 2.5 s of a 5 s limit gives 50%. With TimeSpan.MaxValue the
                // time share stays near zero.
                double fraction = Math.Max((double)done / total, (double)clock.Elapsed.Ticks / limit.Ticks);
                Progress?.Invoke(this, new TestProgressEventArgs(name, blockSize, Math.Min(100, fraction * 100), mbps, result));
            }
            // Catches a break made while the last block was running.
            return broken ? null : result;
        }

        private FileStream OpenWrite(FileMode mode)
        {
            // A buffer size of 1 turns off FileStream's own buffering, so each Write goes straight
            // to the OS.
            return new FileStream(FilePath, mode, FileAccess.Write, FileShare.None, 1,
                writeBuffering ? FileOptions.None : FileOptions.WriteThrough);
        }

        /// <summary>Opens the file for reading, bypassing the OS cache unless memCache.</summary>
        private FileStream OpenRead()
        {
            // On other systems the cache is emptied beforehand instead of being bypassed with a
            // flag.
            if (!memCache && !IsWindows)
            {
                DropCache();
            }
            // .NET on Linux accepts but ignores the no-buffering flag, so it is passed on Windows only.
            return new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.None, 1,
                !memCache && IsWindows ? NoBuffering : FileOptions.None);
        }

        /// <summary>Syncs the file and drops its cached pages (Unix).</summary>
        private void DropCache()
        {
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                // Writes out the dirty pages first, so the following advice can drop all of the
                // file's cached pages.
                fs.Flush(true);
                try
                {
                    posix_fadvise((int)fs.SafeFileHandle.DangerousGetHandle(), IntPtr.Zero, IntPtr.Zero, 4); // POSIX_FADV_DONTNEED
                }
                catch (EntryPointNotFoundException)
                {
                    // No posix_fadvise (Apple platforms): reads may come from the cache.
                }
            }
        }

        private void WriteBlock(FileStream fs, long offset, int size)
        {
            fs.Position = offset;
            fs.Write(data, 0, size);
            // Without write buffering, each block is flushed to the device inside the timed span.
            if (!writeBuffering)
            {
                fs.Flush(true);
            }
        }

        private void ReadBlock(FileStream fs, long offset, int size)
        {
            fs.Position = offset;
            // Read may return fewer bytes than asked for, so it loops until the block is full. A
            // return of 0 means end of file and stops the loop.
            for (int read = 0, n; read < size; read += n)
            {
                n = fs.Read(data, read, size - read);
                if (n == 0)
                {
                    break;
                }
            }
        }

        private void RaiseStatus(string name, long blockSize, long total, TestStatus status)
        {
            StatusChanged?.Invoke(this, new TestStatusEventArgs(name, blockSize, total, status));
        }

        private void DeleteFile()
        {
            if (File.Exists(FilePath))
            {
                // Called when the run starts and when it ends.
                File.Delete(FilePath);
            }
        }

        /// <summary>off_t is pointer-sized for this symbol on both 32- and 64-bit Linux/Android.</summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int posix_fadvise(int fd, IntPtr offset, IntPtr len, int advice);
    }
}
