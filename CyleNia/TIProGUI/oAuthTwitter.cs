using System;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Stand-in for the Twitter sign-in service (OAuth). The service cannot be reached from this
    /// program, so every authorization is refused: RequestAuthorization fails and keeps the
    /// reason in LastException, as a failed request to the service would.
    /// </summary>
    public class oAuthTwitter
    {
        /// <summary>
        /// Why the last request failed; null when none has.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Asks the service to authorize the program for the user and puts the tokens it gives
        /// into settings. False when it refused (LastException says why).
        /// </summary>
        public bool RequestAuthorization(SocialSettings settings)
        {
            LastException = new InvalidOperationException("The Twitter sign-in service is not available.");
            return false;
        }
    }
}
