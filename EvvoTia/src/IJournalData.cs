using System;
using System.Collections.Generic;
using System.Xml;

namespace EvvoTia
{
    /// <summary>
    /// The accounts that have journal data, in answer to RequestAccounts.
    /// </summary>
    public delegate void JournalAccountsReceivedHandler(List<string> accounts, string windowId);

    /// <summary>
    /// One journal (or performance) message for a subscription: updateType says what it carries
    /// ("monthly_stats", "update", "intraday", ...), message holds the values as properties.
    /// </summary>
    public delegate void JournalUpdateReceivedHandler(IJournalData sender, XmlNode message, int epoch, string account, string windowId, string updateType);

    /// <summary>
    /// The server's trade journal for one account (or "all"): the calendar and the performance
    /// window ask it for the accounts, then subscribe to one month of it.
    /// </summary>
    public interface IJournalData
    {
        event JournalAccountsReceivedHandler JournalAccountsReceived;

        event JournalUpdateReceivedHandler JournalUpdateReceived;

        void RequestAccounts();

        void SubscribeToUpdates(string account, DateTime month);

        void UnsubscribeToUpdates();
    }
}
