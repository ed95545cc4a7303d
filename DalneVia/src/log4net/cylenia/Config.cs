/*
 * Settings for a log appender that posts events to a remote endpoint. The constructor sets
 * defaults for every setting except RootUrl and CustomerToken, which stay null until they are
 * assigned.
 */
namespace log4net.cylenia
{
    internal class Config
    {
        public int MaxEventSizeBytes { get; set; }
        public int MaxBulkSizeBytes { get; set; }
        public string RootUrl { get; set; }
        public string CustomerToken { get; set; }
        public string UserAgent { get; set; }
        public string Tag { get; set; }
        public string LogicalThreadContextKeys { get; set; }
        public string GlobalContextKeys { get; set; }
        public int BufferSize { get; set; }
        public int MaxLogQueueSize { get; set; }
        public int NumberOfInnerExceptions { get; set; }
        public System.TimeSpan SendInterval { get; set; }
        public System.TimeSpan FinalFlushWaitTime { get; set; }
        public int TimeoutInSeconds { get; set; }
        public int MaxSendRetries { get; set; }

        public Config()
        {
            UserAgent = "cylenia-log4net-appender";
            TimeoutInSeconds = 30;
            MaxSendRetries = 3;
            Tag = "log4net";
            // Both context key lists default to null, not to empty strings.
            LogicalThreadContextKeys = null;
            GlobalContextKeys = null;
            BufferSize = 500;
            NumberOfInnerExceptions = 4;
            SendInterval = System.TimeSpan.FromSeconds(5);
            MaxLogQueueSize = 0;
            FinalFlushWaitTime = System.TimeSpan.FromSeconds(3);
            // The bulk limit of 5,242,000 bytes is more than five times the 1,000,000-byte event
            // limit, so one maximum-size event fits in a bulk.
            MaxBulkSizeBytes = 5242000;
            MaxEventSizeBytes = 1000000;
        }
    }
}
