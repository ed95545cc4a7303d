namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// What the v2 login window needs from the program: its texts, links and logo, the saved
    /// login, and where the credentials go. The main program implements it (LoginV2World).
    /// </summary>
    public interface ILoginWorld
    {
        /// <summary>The text of a phrase of the LOGIN_WINDOW settings ("***" when missing).</summary>
        string Phrase(string name);

        /// <summary>A link of the LOGIN_WINDOW settings, or null when there is none.</summary>
        LoginLink Link(string name);

        /// <summary>The picture at the top of the window, or null.</summary>
        System.Drawing.Image Logo();

        /// <summary>True when the saved user name and password may be offered.</summary>
        bool OffersSavedLogin { get; }

        string SavedUserName { get; }

        string SavedPassword { get; }

        bool SavedPasswordIsKept { get; }

        /// <summary>Hands the credentials to the login manager.</summary>
        void UseCredentials(string userName, string password);

        /// <summary>Keeps (or forgets) the password and saves the settings.</summary>
        void Remember(string password, bool keep);

        void OpenAddress(string address);

        void Log(string line);
    }
}
