namespace CyleNia.TIProData
{
    /// <summary>
    /// A feed of the trading journal (or of the performance figures) of the user's accounts, from
    /// JournalDataManager or PerformanceDataManager. RequestAccounts asks which accounts there are;
    /// SubscribeToUpdates streams the figures of an account ("all" for every one) for a month until
    /// UnsubscribeToUpdates. The events come on the connection's thread.
    /// </summary>
    public interface IJournalData
    {
        /// <summary>
        /// The accounts arrived.
        /// </summary>
        event JournalAccountsReceivedHandler JournalAccountsReceived;

        /// <summary>
        /// An update of the subscription arrived.
        /// </summary>
        event JournalUpdateReceivedHandler JournalUpdateReceived;

        /// <summary>
        /// Asks for the accounts.
        /// </summary>
        void RequestAccounts();

        /// <summary>
        /// Streams the figures of the account for the month of the date, replacing an earlier subscription.
        /// </summary>
        void SubscribeToUpdates(string account, System.DateTime month);

        /// <summary>
        /// Ends the subscription.
        /// </summary>
        void UnsubscribeToUpdates();
    }
}
