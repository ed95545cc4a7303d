using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Stand-in for the Lightspeed sign-in service (OAuth). The service cannot be reached from
    /// this program, so no request token is ever given: getRequestToken leaves Token empty and
    /// keeps the reason in LastException. Token and TokenSecret otherwise hold the access token
    /// the user's settings kept.
    /// </summary>
    public class oAuthLightSpeed
    {
        public string Token { get; set; } = "";

        public string TokenSecret { get; set; } = "";

        /// <summary>
        /// Why the last request failed; null when none has.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Asks the service for a request token, to start a sign-in; refused.
        /// </summary>
        public void getRequestToken()
        {
            Token = "";
            TokenSecret = "";
            LastException = new InvalidOperationException("The Lightspeed sign-in service is not available.");
        }
    }
}
