using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>A finished run: its options, drive, time and result rows.</summary>
    public class TestSession : ViewModelBase
    {
        private bool selected;

        public TestSession()
        {
            OpenCsvFolderOrShareFiles = new Command(() =>
            {
                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                    TestSessions.ShareHandler?.Invoke(this, EventArgs.Empty);
                else
                    Device.OpenUri(new Uri(Path.GetDirectoryName(CsvFileName)));
            });
        }

        /// <summary>Whether its detail (its results) shows.</summary>
        [XmlIgnore]
        public bool Selected { get => selected; set => Set(ref selected, value); }

        public DateTime Date { get; set; }

        public string Drive { get; set; }

        /// <summary>The test file's path.</summary>
        public string FileName { get; set; }

        public string FileSizeGb { get; set; }

        public bool WriteBuffering { get; set; }

        public bool MemCache { get; set; }

        /// <summary>Empty where CSV was off.</summary>
        public string CsvFileName { get; set; } = "";

        public List<TestResultRow> Results { get; set; } = new List<TestResultRow>();

        /// <summary>That run's options in short: size, buffering, cache.</summary>
        public string ShortOptions
        {
            get
            {
                var l11n = ViewModelContainer.L11n;
                string Plain(string commandText) => commandText.Replace("[", "").Replace("]", "");
                return FileSizeGb + " GB, " + Plain(l11n.WriteBufferingOption) + ": " + (WriteBuffering ? l11n.On : l11n.Off)
                    + ", " + Plain(l11n.MemCacheOption) + ": " + (MemCache ? l11n.On : l11n.Off);
            }
        }

        /// <summary>On WPF and macOS opens the CSV's folder; on Android and iOS shares the session.</summary>
        [XmlIgnore]
        public ICommand OpenCsvFolderOrShareFiles { get; }
    }

    /// <summary>The finished sessions, newest first, kept in the results DB.</summary>
    public class TestSessionsViewModel : ViewModelBase
    {
        public TestSessionsViewModel()
        {
            TestSessions = new ObservableCollection<TestSession>(ViewModelContainer.ResultsDbViewModel.Load());
        }

        public ObservableCollection<TestSession> TestSessions { get; }

        /// <summary>Adds a finished run's session at the top and saves the DB.</summary>
        public void Add(TestSession session)
        {
            TestSessions.Insert(0, session);
            ViewModelContainer.ResultsDbViewModel.Save(TestSessions);
        }
    }
}
