using System.Windows.Forms;

namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// The state of one v2 login window, apart from how it is drawn: the fields, the error
    /// shown, and how the window ended. Submitting hands the credentials to the world and
    /// finishes with OK; cancelling finishes with Cancel and leaves the credentials as they were.
    /// </summary>
    public sealed class LoginV2Model
    {
        private readonly ILoginWorld _world;

        public LoginV2Model(ILoginWorld world, bool badCredentials, string errorMessage, string userName, string password)
        {
            _world = world;
            BadCredentials = badCredentials;
            ErrorMessage = errorMessage ?? "";
            bool saved = world.OffersSavedLogin;
            UserName = userName ?? (saved ? world.SavedUserName : "");
            KeepPassword = world.SavedPasswordIsKept;
            Password = password ?? (saved && KeepPassword ? world.SavedPassword : "");
        }

        public ILoginWorld World
        {
            get { return _world; }
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool KeepPassword { get; set; }

        /// <summary>The credentials the window was opened for were refused, and none replaced them.</summary>
        public bool BadCredentials { get; private set; }

        /// <summary>The error shown in the window ("" for none).</summary>
        public string ErrorMessage { get; private set; }

        /// <summary>True once the window has ended one way or the other.</summary>
        public bool IsFinished { get; private set; }

        /// <summary>OK after a submit, Cancel after a close; None while the window is open.</summary>
        public DialogResult Result { get; private set; } = DialogResult.None;

        /// <summary>
        /// Hands the typed credentials on. False (and the window stays) when no user name was typed.
        /// </summary>
        public bool Submit()
        {
            if (IsFinished)
            {
                return false;
            }
            string userName = (UserName ?? "").Trim();
            if (userName.Length == 0)
            {
                ErrorMessage = Text("ENTER_USERNAME", "Please enter your user name.");
                return false;
            }
            _world.UseCredentials(userName, Password ?? "");
            _world.Remember(Password ?? "", KeepPassword);
            _world.Log("LoginV2 - credentials given for " + userName);
            BadCredentials = false;
            ErrorMessage = "";
            Result = DialogResult.OK;
            IsFinished = true;
            return true;
        }

        /// <summary>The window was closed without a login.</summary>
        public void Cancel()
        {
            if (IsFinished)
            {
                return;
            }
            Result = DialogResult.Cancel;
            IsFinished = true;
        }

        /// <summary>A phrase of the world, or the fallback when the settings have none.</summary>
        public string Text(string name, string fallback)
        {
            string text = _world.Phrase(name);
            return string.IsNullOrEmpty(text) || text == "***" ? fallback : text;
        }
    }
}
