namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// What the main window does once a login window has closed. A window opened because the
    /// credentials were refused, and closed while they still are (the user gave up), makes the
    /// program forget the login and stop asking until the next good one; a window that took new
    /// credentials clears the error. Closing a login window at launch without logging in quits
    /// the program.
    /// </summary>
    public sealed class LoginAftermath
    {
        private LoginAftermath(bool badCredentials, string errorMessage, bool forgetLogin, bool stopAsking)
        {
            BadCredentials = badCredentials;
            ErrorMessage = errorMessage;
            ForgetLogin = forgetLogin;
            StopAsking = stopAsking;
        }

        /// <summary>The credentials are still the refused ones.</summary>
        public bool BadCredentials { get; }

        /// <summary>The error to show next time ("" when there is none).</summary>
        public string ErrorMessage { get; }

        /// <summary>The saved user name and password are to be cleared.</summary>
        public bool ForgetLogin { get; }

        /// <summary>The next refusal is not to open the login window again.</summary>
        public bool StopAsking { get; }

        /// <summary>
        /// The aftermath of a window opened with <paramref name="openedForBadCredentials"/> that
        /// closed with <paramref name="badCredentials"/> and <paramref name="errorMessage"/>.
        /// </summary>
        public static LoginAftermath Of(bool openedForBadCredentials, bool badCredentials, string errorMessage)
        {
            bool gaveUp = openedForBadCredentials && badCredentials;
            return new LoginAftermath(badCredentials, badCredentials ? errorMessage ?? "" : "", gaveUp, gaveUp);
        }

        /// <summary>
        /// True when a login window shown at launch closed without a login.
        /// </summary>
        public static bool QuitsTheProgram(bool atLaunch, bool loggedIn)
        {
            return atLaunch && !loggedIn;
        }
    }
}
