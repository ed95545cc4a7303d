using System.Collections.Generic;

namespace EvvoTia
{
    /// <summary>
    /// Hands out the performance statistics of an account (the performance window uses "all"),
    /// one per account. They come the same way as the journal, under their own server command.
    /// </summary>
    public class PerformanceDataManager
    {
        private static readonly PerformanceDataManager _instance = new PerformanceDataManager();
        private readonly Dictionary<string, IJournalData> _performance = new Dictionary<string, IJournalData>();

        public static PerformanceDataManager Instance()
        {
            return _instance;
        }

        public IJournalData GetPerformanceData(string account)
        {
            lock (_performance)
            {
                if (!_performance.TryGetValue(account, out IJournalData data))
                {
                    data = new JournalData("performance_command");
                    _performance.Add(account, data);
                }
                return data;
            }
        }
    }
}
