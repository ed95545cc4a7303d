namespace DalneVia.Models
{
    /// <summary>
    /// All fields start at C# defaults: strings null, ints 0, bools false. An untouched request is
    /// an unauthorized, non-waiting one. connectionType and environment stay null, so any default
    /// for them must be applied by the receiver.
    /// </summary>
    public class BrokerConnectRequest
    {
        // optional params
        public string connectionType { get; set; }          // default: rest  || possible values: rest, websocket
        public string environment { get; set; }             // default: production  || possible values: production, sandbox

        // general authentication
        public int applicationId { get; set; }              // if authorized = false, applicationId is not used and in fact can be set to 0.
        public string applicationVersion { get; set; }      // if authorized = false, applicationVersion is not used and in fact can be set to "".
        public string userName { get; set; }                // DalneVia - Customer User Name
        public int userSessionId { get; set; }              // DalneVia - Each user can connect to multiple sessions and maintain separate state for TWS on that connection.

        public bool reAuthenticate { get; set; }            // DalneVia - if true, and session is already authenticated, this will include relogin flow.

        // TWS OAuth handling
        public string verifierCode { get; set; }            // DalneVia+TWS - 3- TWS User returned verifier code
        public string tokens { get; set; }                  // DalneVia+TWS - 5- TWS User returned tokens
        /// <summary>
        /// Defaults to false, which matches step 1 of the flow.
        /// </summary>
        public bool authorized { get; set; }                // DalneVia      - 1- false when unauthorized i.e. prior to authorization, else TWS - 6- true when authorized after retrieving OAuth Access Token and Secrets
        public bool waitForAccessToken { get; set; }        // DalneVia      - false - Indicates that API can return prior to retrieving OAuth Access Token and Secrets from TWS Owner
    }
}
