using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Makes the OddsMaker tests of one connection (IConnectionMaster.OddsMakerManager).
    /// </summary>
    public class OddsMakerManager
    {
        private readonly ISendManager _sendManager;

        public OddsMakerManager(ISendManager sendManager)
        {
            _sendManager = sendManager;
        }

        /// <summary>
        /// A test of the request, not yet started.
        /// </summary>
        public OddsMaker GetOddsMaker(OddsMakerRequest request)
        {
            return new OddsMaker(_sendManager, request);
        }
    }
}
