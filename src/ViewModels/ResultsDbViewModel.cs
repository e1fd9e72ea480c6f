using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Evrimex.CPDT.UICore.ViewModels
{
    /// <summary>
    /// The results DB: the finished sessions in one XML file in the user's local application data
    /// folder, with the CSV files beside it. NotAvailable is true when that file can't be read or
    /// written; runs then go on without history.
    /// </summary>
    public class ResultsDbViewModel : ViewModelBase
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<TestSession>));
        private bool notAvailable;

        public ResultsDbViewModel()
        {
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CPDT");
        }

        public string Folder { get; }

        public string FilePath => Path.Combine(Folder, "results.xml");

        public bool NotAvailable { get => notAvailable; private set => Set(ref notAvailable, value); }

        /// <summary>The sessions kept in the DB file, newest first; none when there is no file yet.</summary>
        public List<TestSession> Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                    return new List<TestSession>();
                using (var stream = File.OpenRead(FilePath))
                    return (List<TestSession>)serializer.Deserialize(stream);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                NotAvailable = true;
                return new List<TestSession>();
            }
        }

        /// <summary>Writes the sessions to the DB file, unless it can't be used.</summary>
        public void Save(IEnumerable<TestSession> sessions)
        {
            if (NotAvailable)
                return;
            try
            {
                Directory.CreateDirectory(Folder);
                using (var stream = File.Create(FilePath))
                    serializer.Serialize(stream, sessions.ToList());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                NotAvailable = true;
            }
        }

        /// <summary>Writes the session's CSV file beside the DB: a header, then a line per test. Returns its path.</summary>
        public string WriteCsv(TestSession session)
        {
            var path = Path.Combine(Folder, "CPDT_" + session.Date.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv");
            var lines = new List<string> { "Test,Block size (bytes),Average (MB/s),Min (MB/s),Max (MB/s),Time (s)" };
            foreach (var row in session.Results)
            {
                var r = row.Result;
                lines.Add(string.Join(",", ViewModelContainer.L11n.Get(r.TestName), r.BlockSizeBytes.ToString(CultureInfo.InvariantCulture),
                    Figure(r.AvgThroughput), Figure(r.Min), Figure(r.Max), Figure(r.ElapsedSeconds)));
            }
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllLines(path, lines);
                return path;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static string Figure(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
