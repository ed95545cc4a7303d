using System;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Authorizes the program to post to the user's Twitter account: asks the service for the
    /// authorization and keeps the tokens in the settings. ShowDialog answers OK when it was
    /// given and Abort when the service refused (the requester's LastException says why).
    /// </summary>
    public class TwitterForm : Form
    {
        private readonly oAuthTwitter _requester;
        private readonly SocialSettings _settings;

        public TwitterForm(oAuthTwitter requester, SocialSettings settings)
        {
            _requester = requester ?? new oAuthTwitter();
            _settings = settings ?? new SocialSettings();
            Text = "Twitter";
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Font = GuiEnvironment.FontSettings ?? Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(new Label { Text = "Asking Twitter for the authorization...", AutoSize = true, Padding = new Padding(12) });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            DialogResult = _requester.RequestAuthorization(_settings) ? DialogResult.OK : DialogResult.Abort;
        }
    }
}
