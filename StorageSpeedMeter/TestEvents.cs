using System;

namespace Evrimex.StorageSpeedMeter
{
    /// <summary>The phase a test is in.</summary>
    public enum TestStatus
    {
        PreparingFile,
        Measuring
    }

    /// <summary>Tells which test starts which phase.</summary>
    public class TestStatusEventArgs : EventArgs
    {
        public TestStatusEventArgs(string testName, long blockSizeBytes, long totalBlocks, TestStatus status)
        {
            TestName = testName;
            BlockSizeBytes = blockSizeBytes;
            TotalBlocks = totalBlocks;
            Status = status;
        }

        public string TestName { get; }

        public long BlockSizeBytes { get; }

        public long TotalBlocks { get; }

        public TestStatus Status { get; }
    }

    /// <summary>Reports a measured block of the running test.</summary>
    public class TestProgressEventArgs : EventArgs
    {
        public TestProgressEventArgs(string testName, long blockSizeBytes, double progressPercent, double recentThroughput, TestResult result)
        {
            TestName = testName;
            BlockSizeBytes = blockSizeBytes;
            ProgressPercent = progressPercent;
            RecentThroughput = recentThroughput;
            Result = result;
        }

        public string TestName { get; }

        public long BlockSizeBytes { get; }

        /// <summary>0..100.</summary>
        public double ProgressPercent { get; }

        /// <summary>MB/s of the latest block.</summary>
        public double RecentThroughput { get; }

        /// <summary>The running test's result so far.</summary>
        public TestResult Result { get; }
    }
}
