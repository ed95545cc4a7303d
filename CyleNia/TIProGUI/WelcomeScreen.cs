using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A window that shows a web page of the vendor in a browser: the welcome page, or the
    /// instructions of a new dock window. Its page, title and bounds are kept in the layout.
    /// </summary>
    public class WelcomeScreen : Form, ISaveLayout
    {
        public const string FORM_TYPE = "WELCOME_SCREEN";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly bool _saveInLayout;
        private readonly string _url;
        private ChromiumWebBrowser _browser;

        /// <param name="saveInLayout">The window is written into layouts (and so comes back with them).</param>
        /// <param name="url">The page shown.</param>
        /// <param name="owner">The window it stays in front of; null for none.</param>
        public WelcomeScreen(bool saveInLayout, string url, Form owner = null)
        {
            _saveInLayout = saveInLayout;
            _url = url ?? "";
            Text = "Welcome Screen";
            Size = new Size(150, 600);
            _windowIconCache.SetIcon(this);
            if (owner != null)
            {
                Owner = owner;
            }
            _browser = BrowserManager.RequestChromiumWebBrowser(_url);
            if (_browser != null)
            {
                _browser.Dock = DockStyle.Fill;
                Controls.Add(_browser);
            }
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        public bool Pinned { get; set; }

        /// <summary>
        /// The page shown.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Makes welcome windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            WelcomeScreen form = new WelcomeScreen(true, XmlHelper.Property(description, "URL", ""));
            form.Text = XmlHelper.Property(description, "TITLE", form.Text);
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            if (!_saveInLayout)
            {
                return;
            }
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "URL", _url);
            XmlHelper.SetProperty(description, "TITLE", Text);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            BrowserManager.RequestBrowserDisposal(_browser);
            _browser = null;
            base.OnFormClosed(e);
        }
    }
}
