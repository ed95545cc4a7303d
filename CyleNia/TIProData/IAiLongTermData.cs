namespace CyleNia.TIProData
{
    /// <summary>
    /// The feed of the long-term AI trades (AiLongTermManager.GetAiLongTermData): while subscribed, each
    /// update of the whole list comes as AiLongTermUpdateReceived, on the connection's thread.
    /// </summary>
    public interface IAiLongTermData
    {
        /// <summary>
        /// The trades arrived.
        /// </summary>
        event AiLongTermUpdateReceivedHandler AiLongTermUpdateReceived;

        /// <summary>
        /// Starts the feed; does nothing while it runs.
        /// </summary>
        void SubscribeToUpdates();

        /// <summary>
        /// Ends the feed.
        /// </summary>
        void UnsubscribeToUpdates();
    }
}
