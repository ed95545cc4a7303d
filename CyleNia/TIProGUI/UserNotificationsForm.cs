using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp.WinForms;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The user's notifications from the vendor: the notifications page of the signed-in user
    /// (ACCOUNT_MENU USER_NOTIFICATIONS URL of the program's configuration, with the user name)
    /// in a browser.
    /// </summary>
    public class UserNotificationsForm : Form
    {
        /// <summary>
        /// The page shown when the configuration names none.
        /// </summary>
        public const string DEFAULT_URL = "https://www.vendor-home.example/notifications";

        private ChromiumWebBrowser _browser;

        /// <param name="owner">The window the dialog opens over.</param>
        /// <param name="connectionMaster">The connection whose user the notifications are for.</param>
        public UserNotificationsForm(Form owner, IConnectionMaster connectionMaster)
        {
            Text = "Notifications";
            Size = new Size(520, 480);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            if (owner != null && !owner.IsDisposed)
            {
                Owner = owner;
            }
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            string url = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "ACCOUNT_MENU"), "USER_NOTIFICATIONS"), "URL", DEFAULT_URL);
            string userName = connectionMaster?.LoginManager?.Username ?? "";
            if (userName != "")
            {
                url += (url.Contains("?") ? "&" : "?") + "user_name=" + Uri.EscapeDataString(userName);
            }
            _browser = BrowserManager.RequestChromiumWebBrowser(url);
            if (_browser != null)
            {
                _browser.Dock = DockStyle.Fill;
                Controls.Add(_browser);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            BrowserManager.RequestBrowserDisposal(_browser);
            _browser = null;
            base.OnFormClosed(e);
        }
    }
}
