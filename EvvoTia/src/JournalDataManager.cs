using System.Collections.Generic;

namespace EvvoTia
{
    /// <summary>
    /// Hands out the trade journal of an account (the calendar uses "all"), one per account.
    /// </summary>
    public class JournalDataManager
    {
        private static readonly JournalDataManager _instance = new JournalDataManager();
        private readonly Dictionary<string, IJournalData> _journals = new Dictionary<string, IJournalData>();

        public static JournalDataManager Instance()
        {
            return _instance;
        }

        public IJournalData GetJournalData(string account)
        {
            lock (_journals)
            {
                if (!_journals.TryGetValue(account, out IJournalData journal))
                {
                    journal = new JournalData("journal_command");
                    _journals.Add(account, journal);
                }
                return journal;
            }
        }
    }
}
