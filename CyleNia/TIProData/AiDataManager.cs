using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The AI feeds, one a segment code, shared by every window that asks for the same segment
    /// (see AiData).
    /// </summary>
    public class AiDataManager
    {
        private static readonly AiDataManager _instance = new AiDataManager();
        private readonly Dictionary<string, IAiData> _feeds = new Dictionary<string, IAiData>();

        private AiDataManager()
        {
        }

        /// <summary>
        /// The one manager.
        /// </summary>
        public static AiDataManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The feed of the segment.
        /// </summary>
        public IAiData GetAiData(string segmentCode)
        {
            lock (_feeds)
            {
                IAiData feed;
                if (!_feeds.TryGetValue(segmentCode ?? "", out feed))
                {
                    feed = new AiData(segmentCode ?? "");
                    _feeds[segmentCode ?? ""] = feed;
                }
                return feed;
            }
        }

        /// <summary>
        /// Hands each feed's last update to its windows again, so that they size their trades by
        /// the settings just changed.
        /// </summary>
        public void ResendLastUpdates()
        {
            foreach (AiData feed in Feeds())
                feed.ResendLastUpdate();
        }

        /// <summary>
        /// Has the windows that show historical trades load them again, with the settings just
        /// changed.
        /// </summary>
        public void ReloadIfHistorical()
        {
            foreach (AiData feed in Feeds())
                feed.ReloadIfHistorical();
        }

        private List<AiData> Feeds()
        {
            lock (_feeds)
                return _feeds.Values.OfType<AiData>().ToList();
        }
    }
}
