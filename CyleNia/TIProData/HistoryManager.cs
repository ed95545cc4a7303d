using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Makes the alert history requests of one connection (IConnectionMaster.HistoryManager).
    /// </summary>
    public class HistoryManager
    {
        private readonly ISendManager _sendManager;

        public HistoryManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// The past alerts of the request, not yet started.
        /// </summary>
        public History GetHistory(HistoryRequest request)
        {
            return new History(_sendManager, request);
        }
    }
}
