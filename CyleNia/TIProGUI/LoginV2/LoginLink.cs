namespace CyleNia.TIProGUI.LoginV2
{
    /// <summary>
    /// A link offered under the login form (create an account, forgotten password ...): the
    /// text shown and the address opened.
    /// </summary>
    public sealed class LoginLink
    {
        public LoginLink(string text, string action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }

        /// <summary>The address the link opens.</summary>
        public string Action { get; }
    }
}
