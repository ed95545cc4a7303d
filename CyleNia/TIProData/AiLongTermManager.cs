using System.Collections.Generic;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The long-term AI trade feeds, one a server command, shared by every window that asks for the same
    /// command (see AiLongTermData).
    /// </summary>
    public class AiLongTermManager
    {
        private static readonly AiLongTermManager _instance = new AiLongTermManager();
        private readonly Dictionary<string, IAiLongTermData> _feeds = new Dictionary<string, IAiLongTermData>();

        private AiLongTermManager()
        {
        }

        /// <summary>
        /// The one manager.
        /// </summary>
        public static AiLongTermManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// The feed that the server command answers.
        /// </summary>
        public IAiLongTermData GetAiLongTermData(string serverCommand)
        {
            lock (_feeds)
            {
                IAiLongTermData feed;
                if (!_feeds.TryGetValue(serverCommand ?? "", out feed))
                {
                    feed = new AiLongTermData(serverCommand);
                    _feeds[serverCommand ?? ""] = feed;
                }
                return feed;
            }
        }
    }
}
