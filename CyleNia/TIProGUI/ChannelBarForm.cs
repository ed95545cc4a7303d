using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The channel bar: the vendor's page of channels (each a layout to open) in a browser, in
    /// its own window or docked in a dock window. Its page, title, bounds and whether it was
    /// docked are kept in the layout.
    /// </summary>
    public class ChannelBarForm : Form, ISaveLayout
    {
        public const string FORM_TYPE = "CHANNEL_BAR";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly bool _saveInLayout;
        private readonly string _url;
        private ChromiumWebBrowser _browser;

        /// <param name="saveInLayout">The window is written into layouts (and so comes back with them).</param>
        /// <param name="url">The page of channels.</param>
        /// <param name="owner">The window it stays in front of; null for none.</param>
        public ChannelBarForm(bool saveInLayout, string url, Form owner = null)
        {
            _saveInLayout = saveInLayout;
            _url = url ?? "";
            Text = "Channel Bar";
            Size = new Size(180, 600);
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
        /// The program runs with dock windows.
        /// </summary>
        public bool DockPanelMode { get; set; }

        /// <summary>
        /// The bar was opened docked in a dock window; a restore in dock panel mode docks it again.
        /// </summary>
        public bool Docked { get; set; }

        /// <summary>
        /// The page of channels.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Makes channel bars come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            ChannelBarForm form = new ChannelBarForm(true, XmlHelper.Property(description, "URL", ""));
            form.Text = XmlHelper.Property(description, "TITLE", form.Text);
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            form.DockPanelMode = dockPanelMode;
            form.Docked = XmlHelper.Property(description, "DOCKED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode && form.Docked, mainDockPanelName, mainDockPanelTitle, dockPanelID);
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
            XmlHelper.SetProperty(description, "DOCKED", Docked);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            BrowserManager.RequestBrowserDisposal(_browser);
            _browser = null;
            base.OnFormClosed(e);
        }
    }
}
