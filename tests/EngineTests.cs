/*
 * Each test gets a fresh folder, created in the constructor and deleted with its contents in
 * Dispose. Suite shrinks the workload to a 4 MB file, 1 MB sequential blocks, 50 random blocks, a
 * one-second random limit and an 8 MB memory buffer. Results are checked for order and arithmetic.
 * Runs are also checked when broken from another thread, pointed at an unwritable path or given a
 * memory buffer too large to use.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evrimex.StorageSpeedMeter;
using Xunit;

namespace Tests
{
    /// <summary>Runs the measuring engine on small files in a temp folder.</summary>
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format (32 hex digits) keeps the folders of separate test instances apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "EngineTests_" + Guid.NewGuid().ToString("N"));

        public EngineTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private TestSuite Suite(string path, bool buffered = false)
        {
            // Both flags after the 4 MB size take the buffered argument.
            return new TestSuite(path, 4 << 20, buffered, buffered)
            {
                SeqBlockSize = 1 << 20,
                RandBlockCount = 50,
                RandTimeLimit = TimeSpan.FromSeconds(1),
                MemBufferSize = 8 << 20
            };
        }

        [Fact]
        public void FullRunGivesConsistentResultsInOrderAndDeletesFile()
        {
            var suite = Suite(folder);
            var results = suite.Run();

            Assert.Equal(new[] { "SeqWrite", "SeqRead", "RandWrite", "RandRead", "MemCopy" }, results.Select(r => r.TestName));
            foreach (var r in results)
            {
                Assert.True(r.Throughputs.Length > 0 && r.ElapsedSeconds > 0 && r.Min > 0, r.TestName);
                // The average is blocks × block size in MB, divided by seconds. For example, 4
                // blocks of 1 MB in 0.5 s give 8 MB/s.
                double expected = r.Throughputs.Length * r.BlockSizeBytes / 1048576.0 / r.ElapsedSeconds;
                Assert.Equal(expected, r.AvgThroughput, 6);
                // A relative slack of 1e-9 absorbs rounding when the average equals Min or Max.
                Assert.InRange(r.AvgThroughput, r.Min * (1 - 1e-9), r.Max * (1 + 1e-9));
            }
            Assert.False(suite.Broken);
            Assert.False(File.Exists(suite.FilePath));
        }

        [Fact]
        public void BreakFromAnotherThreadStopsWithinOneBlock()
        {
            var suite = Suite(folder, true);
            int blocks = 0;
            suite.Progress += (s, e) =>
            {
                blocks++;
                // Waiting for Break on another thread means it has finished before the handler
                // returns. The run must then stop after its first block, with no results and its
                // file removed.
                Task.Run(() => suite.Break()).Wait();
            };

            var results = suite.Run();

            Assert.True(suite.Broken);
            Assert.Equal(1, blocks);
            Assert.Empty(results);
            Assert.False(File.Exists(suite.FilePath));
        }

        [Fact]
        public void UnwritableFolderThrowsAndLeavesNoFile()
        {
            string file = Path.Combine(folder, "plain.txt");
            File.WriteAllText(file, "x");
            // A directory cannot be made under a plain file, so Run must throw some IOException
            // type.
            var suite = Suite(Path.Combine(file, "sub"));

            Assert.ThrowsAny<IOException>(() => suite.Run());
            Assert.False(File.Exists(suite.FilePath));
        }

        [Fact]
        public void TooLargeMemoryBufferGivesNotEnoughMemory()
        {
            var suite = Suite(folder);
            suite.MemBufferSize = 3_000_000_000L;

            var mem = suite.Run().Last();

            Assert.Equal("MemCopy", mem.TestName);
            Assert.True(mem.NotEnoughMemory);
            Assert.Empty(mem.Throughputs);
        }
    }
}
