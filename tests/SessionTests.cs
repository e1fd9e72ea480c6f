/*
 * Tests that sessions are saved to and read back from the results DB file, how an unreadable file
 * is handled, and the CSV action on each platform. Calling ViewModelContainer.Init a second time
 * reloads state, so values read after it came from the file. Actions that open or share print a
 * line to the console, which the tests capture.
 */
using System;
using System.IO;
using Evrimex.CPDT.Host;
using Evrimex.CPDT.UICore.ViewModels;
using Evrimex.StorageSpeedMeter;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class SessionTests : AppTestBase
    {
        [Fact]
        public void SessionIsWrittenAndReadBackThroughTheDbFileWithItsResults()
        {
            ViewModelContainer.Init();
            var result = new TestResult { TestName = "RandRead", BlockSizeBytes = 4096, AvgThroughput = 20.5, Min = 1, Max = 40, ElapsedSeconds = 2, Throughputs = new[] { 1, 20.5, 40 } };
            var date = new DateTime(2026, 12, 1, 10, 30, 0);
            ViewModelContainer.TestSessionsViewModel.Add(new TestSession { Date = date, Drive = "/", FileSizeGb = "4", MemCache = true, Results = { new TestResultRow { BulletPoint = 4, Result = result, HistogramCacheId = 7, ModeH = 21, ModeHPercent = 30 } } });

            // Reinitialising drops the session held in memory, so the one read next was loaded
            // from the DB file.
            ViewModelContainer.Init();

            var session = Assert.Single(ViewModelContainer.TestSessionsViewModel.TestSessions);
            Assert.Equal(date, session.Date);
            // FileSizeGb 4 gives 4 GB and write buffering was never set. MemCache true gives
            // Memory cache: on.
            Assert.Equal("4 GB, Write buffering: off, Memory cache: on", session.ShortOptions);
            var row = Assert.Single(session.Results);
            Assert.Equal((4, 21d, 30d), (row.BulletPoint, row.ModeH, row.ModeHPercent));
            Assert.Equal(new[] { 1, 20.5, 40 }, row.Result.Throughputs);
            // ElapsedSeconds 2 is shown as 0:02.00, and MaxAdjusted equals the stored Max of 40.
            Assert.Equal(("RandRead", 4096L, 20.5, 40d, "0:02.00"), (row.Result.TestName, row.Result.BlockSizeBytes, row.Result.AvgThroughput, row.MaxAdjusted, row.Time));
            Assert.False(ViewModelContainer.ResultsDbViewModel.NotAvailable);
            // The next random test's histogram gets an id of its own, not the loaded row's.
            Assert.Equal(7, ViewModelContainer.DriveTestViewModel.RandTestCounterForHistogramCache);
        }

        [Fact]
        public void UnreadableDbFileSetsNotAvailableAndIsLeftAlone()
        {
            ViewModelContainer.Init();
            var db = ViewModelContainer.ResultsDbViewModel.FilePath;
            // The folder is created so that a non-DB file can sit where the DB is expected.
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            File.WriteAllText(db, "not a DB");

            var page = StartApp().MainPage;

            Assert.True(ViewModelContainer.ResultsDbViewModel.NotAvailable);
            Assert.Contains(ViewModelContainer.L11n.DbNotAvailable, Program.PageText(page));
            // Adding a session while the DB is not available leaves the file's contents as they
            // were.
            ViewModelContainer.TestSessionsViewModel.Add(new TestSession());
            Assert.Equal("not a DB", File.ReadAllText(db));
        }

        [Theory]
        [InlineData(Device.WPF, "open file:///data/csv")]
        [InlineData(Device.Android, "share /data/csv/1.csv")]
        public void OpenCsvFolderOrShareFiles(string platform, string expected)
        {
            // The platform is set before Init. WPF opens the CSV's folder as a file URI, while
            // Android shares the file itself.
            HostPlatform.Install(platform);
            ViewModelContainer.Init();
            var output = new StringWriter();
            Console.SetOut(output);

            new TestSession { CsvFileName = "/data/csv/1.csv" }.OpenCsvFolderOrShareFiles.Execute(null);

            Assert.Equal(expected, output.ToString().Trim());
        }
    }
}
