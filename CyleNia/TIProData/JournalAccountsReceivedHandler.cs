using System.Collections.Generic;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The accounts a journal can show, asked for with IJournalData.RequestAccounts.
    /// </summary>
    public delegate void JournalAccountsReceivedHandler(List<string> accounts, string windowId);
}
