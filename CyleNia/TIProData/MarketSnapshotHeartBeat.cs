using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// The heartbeat of a MarketSnapshotFeedManager's subscription: every so often the subscription is
    /// renewed at the server. HeartBeatAcknowledged says the server still had it; SubscriptionLost says
    /// the server had dropped it (after a quiet spell), and the feed subscribes again. Both give the
    /// subscription's id, on the connection's thread.
    /// </summary>
    public class MarketSnapshotHeartBeat
    {
        /// <summary>
        /// The server renewed the subscription.
        /// </summary>
        public event Action<string> HeartBeatAcknowledged;

        /// <summary>
        /// The server no longer had the subscription.
        /// </summary>
        public event Action<string> SubscriptionLost;

        internal void OnAcknowledged(string subscriptionId)
        {
            HeartBeatAcknowledged?.Invoke(subscriptionId);
        }

        internal void OnLost(string subscriptionId)
        {
            SubscriptionLost?.Invoke(subscriptionId);
        }
    }
}
