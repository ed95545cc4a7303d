using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.MiscSupport;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A web page that follows symbol links: the address is one of the user's web links, a
    /// template in which {SYMBOL} stands for the symbol, and each linked symbol opens its page.
    /// The user's templates are kept in the user's settings (GuiEnvironment.WebLinkSettings, one
    /// a line; GetWebLinkSettings gives them back, with the ones used since). The template and
    /// the symbol of a window are kept in the layout.
    /// </summary>
    public class WebLink : Form, ISaveLayout, IAcceptSymbolLinking
    {
        public const string FORM_TYPE = "WEB_LINK";

        /// <summary>
        /// What stands for the symbol in a template.
        /// </summary>
        public const string SYMBOL_FIELD = "{SYMBOL}";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);
        private static readonly List<string> _usedTemplates = new List<string>();

        private readonly ToolStripComboBox _templateBox = new ToolStripComboBox();
        private ChromiumWebBrowser _browser;
        private string _symbol = "";

        public WebLink()
        {
            Text = "Web Link";
            Size = new Size(800, 600);
            _windowIconCache.SetIcon(this);
            LinkEnabled = true;
            LinkChannel = SymbolLinkChannels.DefaultLinkChannel;
            ToolStrip strip = new ToolStrip { Dock = DockStyle.Top };
            _templateBox.AutoSize = false;
            _templateBox.Width = 500;
            _templateBox.Items.AddRange(Templates().Cast<object>().ToArray());
            _templateBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    Navigate();
                }
            };
            _templateBox.SelectedIndexChanged += (sender, e) => Navigate();
            ToolStripButton go = new ToolStripButton("Go");
            go.Click += (sender, e) => Navigate();
            strip.Items.Add(new ToolStripLabel("Address:"));
            strip.Items.Add(_templateBox);
            strip.Items.Add(go);
            _browser = BrowserManager.RequestChromiumWebBrowser("");
            if (_browser != null)
            {
                _browser.Dock = DockStyle.Fill;
                Controls.Add(_browser);
            }
            Controls.Add(strip);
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

        public string LinkChannel { get; set; }

        public bool LinkEnabled { get; set; }

        /// <summary>
        /// The address template shown.
        /// </summary>
        public string Template
        {
            get { return _templateBox.Text.Trim(); }
            set { _templateBox.Text = value ?? ""; }
        }

        /// <summary>
        /// The address of the page: the template with the symbol in it.
        /// </summary>
        public string Address
        {
            get { return Template.Replace(SYMBOL_FIELD, Uri.EscapeDataString(_symbol)); }
        }

        /// <summary>
        /// The user's templates: those kept in the settings and those used since, each once.
        /// </summary>
        private static List<string> Templates()
        {
            List<string> templates = (GuiEnvironment.WebLinkSettings ?? "")
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim()).Where(line => line != "").ToList();
            lock (_usedTemplates)
            {
                templates.AddRange(_usedTemplates);
            }
            return templates.Distinct().ToList();
        }

        /// <summary>
        /// The user's templates as the settings keep them, one a line.
        /// </summary>
        public static string GetWebLinkSettings()
        {
            return string.Join("\n", Templates());
        }

        /// <summary>
        /// Makes web link windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            WebLink form = new WebLink();
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            form.LinkChannel = XmlHelper.Property(description, "LINK_CHANNEL", form.LinkChannel);
            form._symbol = XmlHelper.Property(description, "SYMBOL", "");
            form.Template = XmlHelper.Property(description, "TEMPLATE", "");
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            form.Navigate();
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "TEMPLATE", Template);
            XmlHelper.SetProperty(description, "SYMBOL", _symbol);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "LINK_CHANNEL", LinkChannel);
        }

        public string CurrentSymbol()
        {
            return _symbol;
        }

        public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow)
        {
            if (!LinkEnabled || string.IsNullOrEmpty(symbol))
            {
                return;
            }
            _symbol = symbol;
            Navigate();
        }

        private void Navigate()
        {
            string template = Template;
            if (template == "")
            {
                return;
            }
            lock (_usedTemplates)
            {
                if (!_usedTemplates.Contains(template))
                {
                    _usedTemplates.Add(template);
                }
            }
            if (!_templateBox.Items.Contains(template))
            {
                _templateBox.Items.Add(template);
            }
            Text = "Web Link" + (_symbol == "" ? "" : " - " + _symbol);
            _browser?.Load(Address);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            BrowserManager.RequestBrowserDisposal(_browser);
            _browser = null;
            base.OnFormClosed(e);
        }
    }
}
