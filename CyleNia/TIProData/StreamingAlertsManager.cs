using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Makes the alert subscriptions of one connection (IConnectionMaster.StreamingAlertsManager).
    /// </summary>
    public class StreamingAlertsManager
    {
        private readonly ISendManager _sendManager;

        public StreamingAlertsManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// A subscription to the alerts of the config, not yet started. saveToMru keeps the config in the
        /// user's most recently used list.
        /// </summary>
        public StreamingAlerts GetAlerts(string config, bool saveToMru = true)
        {
            return new StreamingAlerts(_sendManager, config, saveToMru);
        }
    }
}
