using System.Collections.Generic;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The trading journal feeds (command "journal", see JournalData), one a window id, shared by every
    /// window that asks for the same id.
    /// </summary>
    public class JournalDataManager
    {
        private static readonly JournalDataManager _instance = new JournalDataManager();
        private readonly Dictionary<string, IJournalData> _feeds = new Dictionary<string, IJournalData>();

        private JournalDataManager()
        {
        }

        /// <summary>
        /// The one manager.
        /// </summary>
        public static JournalDataManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The journal feed of the window id ("all" for the main one).
        /// </summary>
        public IJournalData GetJournalData(string windowId)
        {
            lock (_feeds)
            {
                IJournalData feed;
                if (!_feeds.TryGetValue(windowId ?? "", out feed))
                {
                    feed = new JournalData("journal", windowId);
                    _feeds[windowId ?? ""] = feed;
                }
                return feed;
            }
        }
    }
}
