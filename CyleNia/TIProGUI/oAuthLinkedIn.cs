using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Stand-in for the LinkedIn sign-in service (OAuth). The service cannot be reached from
    /// this program, so no token is ever given: authorizeToken and getAccessToken fail and keep
    /// the reason in LastException.
    /// </summary>
    public class oAuthLinkedIn
    {
        /// <summary>
        /// Why the last request failed; null when none has.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// The access token; empty while none was given.
        /// </summary>
        public string Token { get; private set; } = "";

        /// <summary>
        /// Asks the user to authorize the program; refused.
        /// </summary>
        public void authorizeToken()
        {
            LastException = new InvalidOperationException("The LinkedIn sign-in service is not available.");
        }

        /// <summary>
        /// Exchanges the authorization for an access token; there is none to exchange.
        /// </summary>
        public void getAccessToken()
        {
            LastException = new InvalidOperationException("The LinkedIn sign-in service is not available.");
        }
    }
}
