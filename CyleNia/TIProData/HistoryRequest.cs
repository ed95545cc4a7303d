using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// A request for past alerts: the alerts of a config between two times, newest first, at most MaxCount.
    /// HistoryManager.GetHistory turns it into a History.
    /// </summary>
    public class HistoryRequest
    {
        /// <summary>
        /// The alert config.
        /// </summary>
        public string Config { get; set; } = "";

        /// <summary>
        /// The oldest time wanted; null for no limit.
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// The newest time wanted; null for now.
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// The most alerts sent back.
        /// </summary>
        public int MaxCount { get; set; } = 100;
    }
}
