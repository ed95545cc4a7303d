/*
 * Carries the settings of one request to connect to a broker, with lower-camel property names kept
 * exactly as written; there is no logic.
 */
namespace DalneVia.BrokerModels
{
    public class BrokerConnectRequest
    {
        public string connectionType { get; set; }
        public string environment { get; set; }
        public int applicationId { get; set; }
        public string applicationVersion { get; set; }
        public string userName { get; set; }
        public int userSessionId { get; set; }
        public bool reAuthenticate { get; set; }
        public string verifierCode { get; set; }
        public string tokens { get; set; }
        public bool authorized { get; set; }
        /// <summary>
        /// The explicit false matches the bool default, so a new request does not wait unless this
        /// is set.
        /// </summary>
        public bool waitForAccessToken { get; set; } = false;
    }
}
