using System.Drawing;
using System.Windows.Forms;
using CefSharp.WinForms;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The support page of the vendor (HELP_MENU CONTACT_SUPPORT URL of the program's
    /// configuration), in a small browser window.
    /// </summary>
    public class ContactSupportForm : Form
    {
        /// <summary>
        /// The page shown when the configuration names none.
        /// </summary>
        public const string DEFAULT_URL = "https://www.vendor-home.example/support";

        private ChromiumWebBrowser _browser;

        public ContactSupportForm()
        {
            Text = "Contact Support";
            Size = new Size(400, 560);
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            string url = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "HELP_MENU"), "CONTACT_SUPPORT"), "URL", DEFAULT_URL);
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
