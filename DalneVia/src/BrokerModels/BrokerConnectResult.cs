/*
 * Reports the outcome of a broker connection attempt: whether it connected or was refused as
 * unauthorized, a message, and the links and session number used when the broker must
 * authenticate.
 */
namespace DalneVia.BrokerModels
{
    public class BrokerConnectResult
    {
        public string TargetInstance { get; set; }
        public bool Connected { get; set; }
        public bool Unauthorized { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
        public bool AuthenticationWithBrokerRequired { get; set; }
        public string AuthorizationUrl { get; set; }
        public string AccountSignupUrl { get; set; }
        public int BrokerUserSessionId { get; set; }
    }
}
