using System.Collections.Generic;

namespace Evrimex.StorageSpeedMeter
{
    /// <summary>
    /// The outcome of one test: its figures in MB/s (1 MB = 1,048,576 bytes) and the throughput of
    /// each block in order. Public setters and the parameterless constructor let the results DB
    /// read and write it with XmlSerializer.
    /// </summary>
    public class TestResult
    {
        private readonly List<double> throughputs = new List<double>();

        public string TestName { get; set; }

        public long BlockSizeBytes { get; set; }

        public double AvgThroughput { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        /// <summary>The measured time of the test, in seconds.</summary>
        public double ElapsedSeconds { get; set; }

        /// <summary>True where the memory test could not allocate its buffer: no figures then.</summary>
        public bool NotEnoughMemory { get; set; }

        /// <summary>
        /// The throughput of each block in MB/s, in order. The getter returns a copy, so it is
        /// safe to read while the test adds to it.
        /// </summary>
        public double[] Throughputs
        {
            get { lock (throughputs) return throughputs.ToArray(); }
            set { lock (throughputs) { throughputs.Clear(); if (value != null) throughputs.AddRange(value); } }
        }

        internal void AddThroughput(double mbPerSecond)
        {
            lock (throughputs) throughputs.Add(mbPerSecond);
        }
    }
}
