using System.Collections.Generic;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The performance figure feeds (command "performance", see JournalData), one a window id, shared by
    /// every window that asks for the same id. Each update carries the whole layout of the figures.
    /// </summary>
    public class PerformanceDataManager
    {
        private static readonly PerformanceDataManager _instance = new PerformanceDataManager();
        private readonly Dictionary<string, IJournalData> _feeds = new Dictionary<string, IJournalData>();

        private PerformanceDataManager()
        {
        }

        /// <summary>
        /// The one manager.
        /// </summary>
        public static PerformanceDataManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The performance feed of the window id ("all" for the main one).
        /// </summary>
        public IJournalData GetPerformanceData(string windowId)
        {
            lock (_feeds)
            {
                IJournalData feed;
                if (!_feeds.TryGetValue(windowId ?? "", out feed))
                {
                    feed = new JournalData("performance", windowId);
                    _feeds[windowId ?? ""] = feed;
                }
                return feed;
            }
        }
    }
}
