/*
 * Outcome of a broker connect attempt: status flags, message, token, authorization and signup
 * URLs, and the session id.
 */
namespace DalneVia.Models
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
