/*
 * xUnit tests that drive the whole app through the stub head. They start App, send keys and taps,
 * pump the main loop with RunUntil, and check the view models, the page text and the files on
 * disk. AppTestBase gives each test a temp folder. It points the data folder there so the results
 * DB starts empty, and it deletes the folder on Dispose. Runs use a small test file so they end
 * within the pumps' timeouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrimex.CPDT.Host;
using Evrimex.CPDT.UICore;
using Evrimex.CPDT.UICore.Controls;
using Evrimex.CPDT.UICore.ViewModels;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms' Device and the view models are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A head installed on the test's thread, a fresh data folder for the results DB and a temp folder.</summary>
    public abstract class AppTestBase : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("cpdt").FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so Device.PlatformServices is bound
        /// to the test's thread before anything else.
        /// </summary>
        protected HostPlatform Platform = HostPlatform.Install();

        protected AppTestBase()
        {
            // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so
            // ResultsDbViewModel, created later by the app, keeps its DB and CSVs under
            // Folder/data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Folder, "data")).FullName);
        }

        protected static DriveTestViewModel DriveTest => ViewModelContainer.DriveTestViewModel;

        public void Dispose() => Directory.Delete(Folder, true);

        protected App StartApp(bool sync = true)
        {
            var app = new App(sync);
            app.SendStart();
            return app;
        }

        /// <summary>Starts a run on the folder (a 20 MB file: five 4 MB blocks) and pumps the main loop until it has measured a block.</summary>
        protected void StartRun(string folder = null)
        {
            ViewModelContainer.OptionsViewModel.FileSizeGb = "0.02";
            // Must be bool.TrueString's spelling for OptionsViewModel.IsOn to read it as on.
            ViewModelContainer.OptionsViewModel.WriteBuffering = "True";
            DriveTest.TestDrive.Execute(folder ?? Folder);
            // The result is ignored: the pump also stops when the run ends early, as a failing run
            // does, before any block is measured.
            Platform.RunUntil(() => DriveTest.ProgressPercent > 0 || !DriveTest.TestStarted, TimeSpan.FromSeconds(30));
        }

        protected void WaitForRunEnd() => Assert.True(Platform.RunUntil(() => !DriveTest.TestStarted, TimeSpan.FromSeconds(60)));
    }

    public class AppTests : AppTestBase
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AppStartsWithMainPageHoldingTheViews(bool sync)
        {
            // Runs once per App constructor mode, checking that the same tree comes up either way.
            var page = Assert.IsType<MainPage>(StartApp(sync).MainPage);

            var text = Program.PageText(page);
            Assert.Contains(ViewModelContainer.L11n.AvailableDrives, text);
            Assert.All(DriveTest.Drives, drive => Assert.Contains(drive.IndexAndName, text));
            Assert.Contains("[O]ptions", text);
            Assert.DoesNotContain("[B]reak test", text);
            var views = Descendants(page).ToList();
            // Descendants ignores IsVisible, so hidden popups such as Options and Error are found
            // here even though PageText skips them.
            foreach (var type in new[] { typeof(DriveSelection), typeof(TestResults), typeof(Status), typeof(Options), typeof(TestSessionsNarrow), typeof(Error) })
                Assert.Contains(views, v => v.GetType() == type);
        }

        [Fact]
        public void OptionsOpenByLinkRollByKeyAndCloseWithEsc()
        {
            var page = StartApp().MainPage;

            Assert.True(Program.Tap(page, "[O]ptions"));
            Assert.True(ViewModelContainer.NavigationViewModel.IsOptionsVisible);
            Assert.False(ViewModelContainer.NavigationViewModel.IsStatusVisible);
            // "f" rolls the file size on from its default "1" to the next key, "2".
            Assert.True(KeyPress.HandleKey("f"));
            Assert.Equal("2", ViewModelContainer.OptionsViewModel.FileSizeGb);
            Assert.True(KeyPress.HandleKey("s"));
            Assert.True(ViewModelContainer.NavigationViewModel.IsSimpleUI);
            // Simple UI swaps the results view for TestResultsNarrow in the page's tree.
            Assert.Contains(Descendants(page), v => v is TestResultsNarrow);
            Assert.Contains("(2 GB)", Program.PageText(page));
            // The key matches "ESC" here and "Esc" in the error test.
            Assert.True(KeyPress.HandleKey("ESC"));
            Assert.False(ViewModelContainer.NavigationViewModel.IsOptionsVisible);
            // With the popup hidden, PageText skips its labels, so its size text no longer
            // appears.
            Assert.DoesNotContain("(2 GB)", Program.PageText(page));
        }

        [Fact]
        public void RunMovesTheRunningTestAndEndsWithFiveRowsASessionAndItsCsv()
        {
            var page = StartApp().MainPage;
            ViewModelContainer.OptionsViewModel.Csv = "True";
            var tests = new List<string>();
            // Records each test that becomes current, skipping the null that can mark the gap
            // between tests.
            DriveTest.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DriveTestViewModel.CurrentTest) && DriveTest.CurrentTest != null)
                    tests.Add(DriveTest.CurrentTest);
            };

            StartRun();
            Assert.True(DriveTest.TestStarted);
            Assert.Contains("[B]reak test", Program.PageText(page));
            WaitForRunEnd();

            Assert.Equal(new[] { "SeqWrite", "SeqRead", "RandWrite", "RandRead", "MemCopy" }, tests);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, DriveTest.Results.Select(r => r.BulletPoint));
            // A 0.02 GB file in 4 MB blocks gives five measured blocks, hence five throughputs.
            Assert.Equal(5, DriveTest.Results[0].Result.Throughputs.Length);
            Assert.All(DriveTest.Results, r => Assert.True(r.Result.AvgThroughput > 0));
            Assert.All(DriveTest.Results.Where(r => r.ShowModeH), r => Assert.InRange(r.ModeH, r.Result.Min, r.Result.Max));
            Assert.Equal(ViewModelContainer.L11n.StatusCompleted, DriveTest.StatusMessage);
            Assert.Contains("\\> " + ViewModelContainer.L11n.StatusCompleted, Program.PageText(page));
            // GetFiles lists only the top level, where the test file lay. The CSV sits under the
            // data subfolder, so it does not count here.
            Assert.Empty(Directory.GetFiles(Folder));
            var name = Descendants(page).OfType<Label>().First(l => Program.PageText(l).StartsWith("Sequential write"));
            // The test's name is in column 1; column 0 holds its bullet point.
            Assert.Equal(1, Grid.GetColumn(name));
            var session = ViewModelContainer.TestSessionsViewModel.TestSessions[0];
            Assert.Equal(DriveTest.Results, session.Results);
            var csv = File.ReadAllLines(session.CsvFileName);
            // A header line plus one line per test: 1 + 5 = 6.
            Assert.Equal(6, csv.Length);
            var seqWrite = DriveTest.Results[0].Result;
            // Only the first three fields are compared: the localized name, the block size of 4 MB
            // = 4194304 bytes, and the average in WriteCsv's "0.###" invariant format.
            Assert.Equal(string.Join(",", "Sequential write", "4194304", seqWrite.AvgThroughput.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)), string.Join(",", csv[1].Split(',').Take(3)));
        }

        [Fact]
        public void BreakTestStopsTheRunAndRemovesTheFile()
        {
            StartApp();
            StartRun();
            Assert.True(KeyPress.HandleKey("b"));
            WaitForRunEnd();

            Assert.Equal(ViewModelContainer.L11n.StatusBroken, DriveTest.StatusMessage);
            Assert.True(DriveTest.Results.Count < 5);
            Assert.Empty(Directory.GetFiles(Folder));
            // A broken run leaves no session in the history.
            Assert.Empty(ViewModelContainer.TestSessionsViewModel.TestSessions);
        }

        [Fact]
        public void FailedRunShowsTheErrorPopupAndEscClosesIt()
        {
            var page = StartApp().MainPage;
            var file = Path.Combine(Folder, "file");
            File.WriteAllText(file, "");

            // The path lies under a regular file, so creating the test file there fails and the
            // run ends as failed.
            StartRun(Path.Combine(file, "sub"));
            WaitForRunEnd();

            var error = ViewModelContainer.ErrorViewModel;
            Assert.True(error.IsVisible);
            Assert.Contains(error.ExceptionName, Program.PageText(page));
            Assert.Equal(ViewModelContainer.L11n.StatusFailed, DriveTest.StatusMessage);
            Assert.True(KeyPress.HandleKey("Esc"));
            Assert.False(error.IsVisible);
        }

        [Fact]
        public void SleepOnAndroidBreaksARunningTest()
        {
            // Reinstalls the head as Android before the app starts, replacing the WPF head that
            // the base installed.
            Platform = HostPlatform.Install(Device.Android);
            var app = StartApp();
            StartRun();

            app.SendSleep();
            WaitForRunEnd();

            Assert.Equal(ViewModelContainer.L11n.StatusBroken, DriveTest.StatusMessage);
            // On Android, sleep only breaks the run; the app does not quit.
            Assert.False(Platform.QuitRequested);
        }

        [Fact]
        public void SleepOnWpfRemovesTheTestFileAndQuits()
        {
            var app = StartApp();
            StartRun();
            Assert.NotEmpty(Directory.GetFiles(Folder));

            // No pump follows, so the test file is gone and the quit is requested within SendSleep
            // itself on WPF.
            app.SendSleep();

            Assert.Empty(Directory.GetFiles(Folder));
            Assert.True(Platform.QuitRequested);
        }

        /// <summary>
        /// Walks the logical tree depth first, including hidden elements and the start element
        /// itself.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
