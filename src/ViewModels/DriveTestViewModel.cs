/*
 * Lists the machine's readable drives and whether each has room for the test file, runs a
 * TestSuite in a chosen folder on a worker thread, and turns its events into bindable properties
 * and result rows. The suite's StatusChanged, Progress and TestCompleted events are passed to the
 * main thread. There, OnTestStatus resets the per-test figures when the test name changes,
 * OnProgress copies the latest figures and OnTestCompleted appends a row. When Run returns, EndRun
 * clears the run state and reads the drives again. For a run that was neither broken nor failed,
 * it also stores the rows in a new session and adds that session to the session list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Evrimex.StorageSpeedMeter;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>A drive (or folder) that a test can run on.</summary>
    public class Drive
    {
        public string Name { get; set; }

        /// <summary>The command text: its hotkey and name, "[1] /".</summary>
        public string IndexAndName { get; set; }

        public bool AvailableForTest { get; set; }

        public string HintText { get; set; }

        /// <summary>Its total and free bytes equal those of the drive before it: one storage under two names.</summary>
        public bool ShowDiveIsSameMessage { get; set; }
    }

    /// <summary>A row of the results view: one finished test. Read and written by the results DB.</summary>
    public class TestResultRow
    {
        public int BulletPoint { get; set; }

        public TestResult Result { get; set; }

        /// <summary>The running test's RandTestCounterForHistogramCache: where its histogram's bins are kept.</summary>
        public int HistogramCacheId { get; set; }

        public double ModeH { get; set; }

        public double ModeHPercent { get; set; }

        /// <summary>
        /// Elapsed seconds as minutes, seconds and hundredths: 75.5 s gives "1:15.50", and a null
        /// Result gives "0:00.00".
        /// </summary>
        public string Time => TimeSpan.FromSeconds(Result?.ElapsedSeconds ?? 0).ToString(@"m\:ss\.ff", CultureInfo.InvariantCulture);

        public bool NotEnoughMemory => Result?.NotEnoughMemory ?? false;

        public bool ShowAvg => !NotEnoughMemory;

        public bool ShowMin => !NotEnoughMemory;

        public double MinAdjusted => Result?.Min ?? 0;

        public double MaxAdjusted => Result?.Max ?? 0;

        /// <summary>
        /// The test name is compared with TestSuite's name constants, so a null Result shows
        /// neither the time series nor the histogram.
        /// </summary>
        public bool ShowTimeSeries => DriveTestViewModel.IsSequential(Result?.TestName);

        public bool SmoothTimeSeries => ShowTimeSeries;

        public bool ShowHistogram => DriveTestViewModel.IsRandom(Result?.TestName);

        public bool ShowModeH => ShowHistogram;
    }

    /// <summary>The drives, the run of the suite on one of them and its results.</summary>
    public class DriveTestViewModel : ViewModelBase
    {
        // The app's limits for a run; the file size comes from the options.
        private const int RandBlockCountMax = 100000;
        /// <summary>
        /// 256 MiB, or 268,435,456 bytes, handed to each suite as MemBufferSize.
        /// </summary>
        private const long MemBufferSizeBytes = 256L * 1024 * 1024;
        private static readonly TimeSpan RandTimeLimit = TimeSpan.FromSeconds(5);

        private readonly L11n l11n = ViewModelContainer.L11n;
        private readonly OptionsViewModel options = ViewModelContainer.OptionsViewModel;
        private List<Drive> drives;
        private TestSuite suite;
        private bool testStarted;
        private string statusKey;
        private string statusArgument;
        private string currentTest;
        private long blockSizeBytes;
        private double progressPercent;
        private double recentResultMbps;
        private TestResult recentResults;
        private long seqTotalBlocks;
        private bool showTestStatusMessage;
        private int randTestCounterForHistogramCache;
        private double modeH;
        private double modeHPercent;

        public DriveTestViewModel()
        {
            // The parameter is the folder. CanExecute is false while a run is going, and the
            // handler below makes bound buttons ask again each time TestStarted changes.
            var testDrive = new Command<string>(StartTest, folder => !TestStarted);
            TestDrive = testDrive;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TestStarted))
                    testDrive.ChangeCanExecute();
            };
            // suite is null between runs, so breaking then does nothing.
            BreakTest = new Command(() => suite?.Break());
            options.PropertyChanged += (s, e) =>
            {
                // Whether a drive has room depends on the file size, so AvailableForTest and the
                // hints must be worked out again.
                if (e.PropertyName == nameof(OptionsViewModel.FileSizeGb))
                    ReadDrives();
            };
            l11n.PropertyChanged += (s, e) =>
            {
                // Hints are formatted in the current language, so the list is rebuilt, and the two
                // messages are raised because their getters read l11n.
                ReadDrives();
                OnPropertyChanged(nameof(StatusMessage));
                OnPropertyChanged(nameof(TestStatusMessage));
            };
            // New ids stay clear of the loaded sessions' ones, whose bins this run's cache doesn't hold.
            randTestCounterForHistogramCache = ViewModelContainer.TestSessionsViewModel.TestSessions
                .SelectMany(session => session.Results).Select(row => row.HistogramCacheId).DefaultIfEmpty().Max();
            ReadDrives();
        }

        public List<Drive> Drives { get => drives; private set => Set(ref drives, value); }

        /// <summary>Runs the suite in the folder given as its parameter, on a worker thread.</summary>
        public ICommand TestDrive { get; }

        /// <summary>Stops a running test; its file is removed and the status says it was broken.</summary>
        public ICommand BreakTest { get; }

        /// <summary>The running (or last) run's worker; it ends once the test file is removed.</summary>
        public Task TestTask { get; private set; }

        public bool TestStarted { get => testStarted; private set => Set(ref testStarted, value); }

        /// <summary>The rows of the current run, one per finished test.</summary>
        public ObservableCollection<TestResultRow> Results { get; } = new ObservableCollection<TestResultRow>();

        /// <summary>
        /// statusArgument fills the {0} of the localized format, for example the folder for
        /// StatusTesting. A null key gives no message.
        /// </summary>
        public string StatusMessage => statusKey == null ? null : string.Format(l11n.Get(statusKey), statusArgument);

        public bool StatusMessageVisible => statusKey != null;

        public string CurrentTest { get => currentTest; private set => Set(ref currentTest, value); }

        public long BlockSizeBytes { get => blockSizeBytes; private set => Set(ref blockSizeBytes, value); }

        public double ProgressPercent { get => progressPercent; private set => Set(ref progressPercent, value); }

        public double RecentResultMbps { get => recentResultMbps; private set => Set(ref recentResultMbps, value); }

        /// <summary>The running test's result so far.</summary>
        public TestResult RecentResults { get => recentResults; private set => Set(ref recentResults, value); }

        public long SeqTotalBlocks { get => seqTotalBlocks; private set => Set(ref seqTotalBlocks, value); }

        public bool ShowTimeSeries => IsSequential(CurrentTest);

        public bool SmoothTimeSeries => ShowTimeSeries;

        public bool ShowHistogram => IsRandom(CurrentTest);

        /// <summary>A new value for each random test: the running test's histogram keeps its bins under it.</summary>
        public int RandTestCounterForHistogramCache { get => randTestCounterForHistogramCache; private set => Set(ref randTestCounterForHistogramCache, value); }

        /// <summary>Written by the running test's histogram.</summary>
        public double ModeH { get => modeH; set => Set(ref modeH, value); }

        /// <summary>Written by the running test's histogram.</summary>
        public double ModeHPercent { get => modeHPercent; set => Set(ref modeHPercent, value); }

        /// <summary>A status such as preparing the file shows instead of the speed until measuring starts.</summary>
        public bool ShowTestStatusMessage
        {
            get => showTestStatusMessage;
            private set
            {
                // ShowCurrentSpeed has no field of its own, so its change is raised here whenever
                // Set reports that this value changed.
                if (Set(ref showTestStatusMessage, value))
                    OnPropertyChanged(nameof(ShowCurrentSpeed));
            }
        }

        public bool ShowCurrentSpeed => !ShowTestStatusMessage;

        public string TestStatusMessage => l11n.PreparingFile;

        internal static bool IsSequential(string testName) => testName == TestSuite.SeqWrite || testName == TestSuite.SeqRead;

        internal static bool IsRandom(string testName) => testName == TestSuite.RandWrite || testName == TestSuite.RandRead;

        /// <summary>
        /// The option is text in gigabytes, parsed with the invariant culture: "1.5" gives
        /// 1,610,612,736 bytes. Text that isn't a number makes double.Parse throw.
        /// </summary>
        private long FileSizeBytes => (long)(double.Parse(options.FileSizeGb, CultureInfo.InvariantCulture) * 1024 * 1024 * 1024);

        private void ReadDrives()
        {
            var list = new List<Drive>();
            long need = FileSizeBytes;
            // Starting at -1 means the first offered drive is never flagged as the same storage.
            long lastTotal = -1, lastFree = -1;
            foreach (var info in DriveInfo.GetDrives())
            {
                try
                {
                    // Drives that aren't ready, or aren't fixed, removable or network drives, are
                    // skipped.
                    if (!info.IsReady || (info.DriveType != DriveType.Fixed && info.DriveType != DriveType.Removable && info.DriveType != DriveType.Network))
                        continue;
                    long total = info.TotalSize, free = info.AvailableFreeSpace;
                    var freeText = new BytesToAutoConverter().Convert(free, typeof(string), null, CultureInfo.InvariantCulture);
                    // The hotkey number counts only offered drives, so they stay 1, 2, 3 even when
                    // a drive between them was skipped. The same-storage flag compares with the
                    // previous offered drive: two drives in a row with equal total and free bytes
                    // flag the second.
                    list.Add(new Drive
                    {
                        Name = info.RootDirectory.FullName,
                        IndexAndName = "[" + (list.Count + 1) + "] " + info.Name,
                        AvailableForTest = free >= need,
                        HintText = string.Format(free >= need ? l11n.DriveFree : l11n.DriveNotEnoughSpace, freeText),
                        ShowDiveIsSameMessage = total == lastTotal && free == lastFree,
                    });
                    // These are updated only after a drive is added, so a skipped or unreadable
                    // drive doesn't break the comparison.
                    lastTotal = total;
                    lastFree = free;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // A drive that can't be read is not offered.
                }
            }
            // A new list is assigned rather than changed in place, so bindings see a new value.
            Drives = list;
        }

        /// <summary>
        /// Both properties derive from statusKey, so both are raised.
        /// </summary>
        private void SetStatus(string key, string argument = null)
        {
            statusKey = key;
            statusArgument = argument;
            OnPropertyChanged(nameof(StatusMessage));
            OnPropertyChanged(nameof(StatusMessageVisible));
        }

        private void StartTest(string folder)
        {
            // This repeats the CanExecute check for direct calls. A null folder does nothing.
            if (TestStarted || folder == null)
                return;
            long fileSize = FileSizeBytes;
            var session = new TestSession
            {
                Date = DateTime.Now,
                Drive = folder,
                FileSizeGb = options.FileSizeGb,
                WriteBuffering = OptionsViewModel.IsOn(options.WriteBuffering),
                MemCache = OptionsViewModel.IsOn(options.MemCache),
            };
            // RandBlockCount is fileSize / 4096 clamped to 1..100000. A 1 GiB file gives 262,144,
            // which is cut to 100,000, and a file under 4 KiB gives 1, so the cast to int can't
            // overflow.
            var run = new TestSuite(folder, fileSize, session.WriteBuffering, session.MemCache)
            {
                RandBlockCount = (int)Math.Max(1, Math.Min(RandBlockCountMax, fileSize / 4096)),
                RandTimeLimit = RandTimeLimit,
                MemBufferSize = MemBufferSizeBytes,
            };
            // The session records the suite's own file path.
            session.FileName = run.FilePath;
            // The CSV option is read at start, so changing it during a run doesn't affect this
            // run.
            bool csv = OptionsViewModel.IsOn(options.Csv);
            var sinceUpdate = Stopwatch.StartNew();
            // The suite raises its events on the worker thread, while the bound properties are set
            // on the main thread.
            run.StatusChanged += (s, e) => Device.BeginInvokeOnMainThread(() => OnTestStatus(e));
            run.Progress += (s, e) =>
            {
                // The bindings get at most one update each 50 ms, and the last of each test.
                if (e.ProgressPercent < 100 && sinceUpdate.ElapsedMilliseconds < 50)
                    return;
                // The timer restarts only when an update goes through, so skipped updates don't
                // postpone the next one.
                sinceUpdate.Restart();
                Device.BeginInvokeOnMainThread(() => OnProgress(e.Result, e.RecentThroughput, e.ProgressPercent));
            };
            run.TestCompleted += (s, result) => Device.BeginInvokeOnMainThread(() => OnTestCompleted(result));
            // Cleared before the run starts, so the new rows' bullet numbers begin at 1.
            Results.Clear();
            // suite is set before the worker starts, so BreakTest can reach it at once.
            suite = run;
            TestStarted = true;
            SetStatus(nameof(L11n.StatusTesting), folder);
            TestTask = Task.Run(() =>
            {
                try
                {
                    run.Run();
                    // A broken run passes no session, so nothing is saved and no CSV is written.
                    Device.BeginInvokeOnMainThread(() => EndRun(run.Broken ? nameof(L11n.StatusBroken) : nameof(L11n.StatusCompleted), run.Broken ? null : session, csv));
                }
                catch (Exception e)
                {
                    // The exception goes to the Error popup, then the run ends as failed with no
                    // session and no CSV.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewModelContainer.ErrorViewModel.Show(e);
                        EndRun(nameof(L11n.StatusFailed), null, false);
                    });
                }
            });
        }

        private void OnTestStatus(TestStatusEventArgs e)
        {
            // On a new test name, the previous test's figures are cleared. The counter is raised
            // before CurrentTest and ShowHistogram change, so a random test already has its new id
            // when it becomes current.
            if (e.TestName != CurrentTest)
            {
                RecentResults = null;
                ProgressPercent = 0;
                RecentResultMbps = 0;
                if (IsRandom(e.TestName))
                    RandTestCounterForHistogramCache++;
                CurrentTest = e.TestName;
                OnPropertyChanged(nameof(ShowTimeSeries));
                OnPropertyChanged(nameof(SmoothTimeSeries));
                OnPropertyChanged(nameof(ShowHistogram));
            }
            BlockSizeBytes = e.BlockSizeBytes;
            // Zero outside the sequential tests.
            SeqTotalBlocks = IsSequential(e.TestName) ? e.TotalBlocks : 0;
            // Any status other than preparing the file shows the speed.
            ShowTestStatusMessage = e.Status == TestStatus.PreparingFile;
        }

        private void OnProgress(TestResult result, double recentMbps, double percent)
        {
            RecentResults = result;
            RecentResultMbps = recentMbps;
            ProgressPercent = percent;
        }

        private void OnTestCompleted(TestResult result)
        {
            // The running test's histogram writes ModeH and ModeHPercent as its data completes.
            OnProgress(result, RecentResultMbps, 100);
            // BulletPoint is 1-based, taken from the count before the add. The cache id is stored
            // for every test, but ModeH and ModeHPercent are kept only for random tests, as last
            // written by the histogram.
            Results.Add(new TestResultRow
            {
                BulletPoint = Results.Count + 1,
                Result = result,
                HistogramCacheId = RandTestCounterForHistogramCache,
                ModeH = IsRandom(result.TestName) ? ModeH : 0,
                ModeHPercent = IsRandom(result.TestName) ? ModeHPercent : 0,
            });
        }

        private void EndRun(string status, TestSession finished, bool csv)
        {
            // Clearing suite makes BreakTest do nothing, and setting TestStarted to false enables
            // TestDrive again through the constructor's handler. Free space is then read again
            // after the run.
            suite = null;
            CurrentTest = null;
            TestStarted = false;
            SetStatus(status);
            ReadDrives();
            if (finished == null)
                return;
            // A copied list, so the next run's Results.Clear doesn't empty the saved session's
            // rows.
            finished.Results = Results.ToList();
            if (csv)
                finished.CsvFileName = ViewModelContainer.ResultsDbViewModel.WriteCsv(finished);
            ViewModelContainer.TestSessionsViewModel.Add(finished);
        }
    }
}
