using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Logging;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The "External Linking" window (Tools menu of the main window): the outside programs and
    /// web pages that follow the symbols the user picks. Every symbol that a window sends with
    /// GuiEnvironment.sendSymbolToExternalConnector (SymbolSentToExternalConnector) goes to each
    /// enabled link (to the one named by sendTo when it is set): a WEB link opens its address, a
    /// PROGRAM link starts its program, {SYMBOL} and {EXCHANGE} in the address or the arguments
    /// standing for the symbol. The links are kept in the user's settings as XML
    /// (ExternalLinksToXml / ExternalLinksFromXml). There is one such window for the program:
    /// closing it hides it. Its place and whether it shows are kept in the layout
    /// (EXTERNAL_LINKING, through LayoutManager.SpecialSaveLayout).
    /// </summary>
    public class ExternalLinking : Form
    {
        public const string FORM_TYPE = "EXTERNAL_LINKING";

        /// <summary>A link that opens a web address.</summary>
        public const string KIND_WEB = "WEB";

        /// <summary>A link that starts a program.</summary>
        public const string KIND_PROGRAM = "PROGRAM";

        private const string LINKS = "EXTERNAL_LINKS";
        private const string LINK = "LINK";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly DataGridView _grid = new DataGridView();
        private readonly List<ExternalLink> _links = new List<ExternalLink>();
        private bool _showingLinks;

        public ExternalLinking(XmlNode appConfig) : this(new List<XmlNode> { appConfig })
        {
        }

        /// <summary>
        /// The window for the program's configuration files (the main form's list, later files first
        /// in precedence).
        /// </summary>
        public ExternalLinking(List<XmlNode> appConfig)
        {
            // The title is the Tools menu's name for the window.
            Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(appConfig, "TOOLS_MENU"), "PHRASES"), "EXTERNAL_LINKING"), "TEXT", "External Linking");
            Size = new Size(640, 260);
            _windowIconCache.SetIcon(this);
            BuildWindow();
            GuiEnvironment.SymbolSentToExternalConnector += SymbolSent;
        }

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        /// <summary>
        /// The links, in the order the user made them.
        /// </summary>
        public IList<ExternalLink> Links
        {
            get { return _links.AsReadOnly(); }
        }

        /// <summary>
        /// Seconds a link to the broker's workstation may take to answer, from the global
        /// settings (IB_API TIMEOUT); 0 when they give none.
        /// </summary>
        public int IBAPITimeout { get; private set; }

        #region Links

        /// <summary>
        /// Takes the links saved with ExternalLinksToXml (the user's settings); links that name
        /// no target are dropped, and text that is not such XML leaves no links.
        /// </summary>
        public void ExternalLinksFromXml(string xml)
        {
            _links.Clear();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                XmlDocument document = new XmlDocument();
                try
                {
                    document.LoadXml(xml);
                }
                catch (XmlException ex)
                {
                    TILogger.Warning("External links not read: " + ex.Message);
                    document = null;
                }
                foreach (XmlElement node in XmlHelper.Enum(document?.DocumentElement))
                {
                    ExternalLink link = new ExternalLink
                    {
                        Name = XmlHelper.Property(node, "NAME", ""),
                        Kind = XmlHelper.Property(node, "KIND", KIND_WEB),
                        Target = XmlHelper.Property(node, "TARGET", ""),
                        Arguments = XmlHelper.Property(node, "ARGUMENTS", ""),
                        Enabled = XmlHelper.Property(node, "ENABLED", true)
                    };
                    if (node.Name == LINK && link.Target != "")
                    {
                        _links.Add(link);
                    }
                }
            }
            ShowLinks();
        }

        /// <summary>
        /// The links as XML, for the user's settings.
        /// </summary>
        public string ExternalLinksToXml()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = XmlHelper.NewNode(document, LINKS);
            foreach (ExternalLink link in _links)
            {
                XmlElement node = XmlHelper.NewNode(root, LINK);
                XmlHelper.SetProperty(node, "NAME", link.Name);
                XmlHelper.SetProperty(node, "KIND", link.Kind);
                XmlHelper.SetProperty(node, "TARGET", link.Target);
                XmlHelper.SetProperty(node, "ARGUMENTS", link.Arguments);
                XmlHelper.SetProperty(node, "ENABLED", link.Enabled);
            }
            return document.OuterXml;
        }

        /// <summary>
        /// Sends a symbol to the enabled links: to all when sendTo is empty, else to the link of
        /// that name.
        /// </summary>
        private void SymbolSent(string symbol, string exchange, string sendTo)
        {
            if (IsDisposed)
            {
                GuiEnvironment.SymbolSentToExternalConnector -= SymbolSent;
                return;
            }
            foreach (ExternalLink link in _links.ToList())
            {
                if (!link.Enabled || (!string.IsNullOrEmpty(sendTo) && !string.Equals(link.Name, sendTo, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                try
                {
                    ProcessStartInfo start = link.StartInfo(symbol, exchange);
                    if (start != null)
                    {
                        Process.Start(start)?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    TILogger.Warning("External link " + link.Name + " failed for " + symbol + ": " + ex.Message);
                }
            }
        }

        #endregion

        #region Broker workstation

        /// <summary>
        /// Reads the workstation link's timeout from the global settings (after they arrive).
        /// </summary>
        public void UpdateIBAPITimeout()
        {
            IBAPITimeout = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "IB_API"), "TIMEOUT", 0);
        }

        /// <summary>
        /// Closes the link to the broker's workstation when the program closes. This build keeps
        /// no such link open (the links are web pages and programs), so there is nothing to close.
        /// </summary>
        public void CloseLinkToIB()
        {
        }

        #endregion

        #region Layout

        /// <summary>
        /// Writes the window's place and whether it shows (a LayoutManager.SpecialSaveLayout).
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            if (IsDisposed)
            {
                return;
            }
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "VISIBLE", Visible);
        }

        /// <summary>
        /// Takes the place saved in a layout and shows the window only when it showed then (the
        /// restore rule of EXTERNAL_LINKING).
        /// </summary>
        public void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            if (IsDisposed)
            {
                return;
            }
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition);
            if (!XmlHelper.Property(description, "VISIBLE", false))
            {
                Hide();
            }
        }

        #endregion

        #region Window

        private void BuildWindow()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = true;
            _grid.AllowUserToDeleteRows = true;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Enabled", HeaderText = "On", FillWeight = 10 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "LinkName", HeaderText = "Name", FillWeight = 25 });
            DataGridViewComboBoxColumn kind = new DataGridViewComboBoxColumn { Name = "Kind", HeaderText = "Kind", FillWeight = 15 };
            kind.Items.AddRange(KIND_WEB, KIND_PROGRAM);
            _grid.Columns.Add(kind);
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Target", HeaderText = "Address or program ({SYMBOL}, {EXCHANGE})", FillWeight = 50 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Arguments", HeaderText = "Arguments", FillWeight = 30 });
            _grid.CellValueChanged += (sender, e) => TakeLinksFromGrid();
            _grid.RowsRemoved += (sender, e) => TakeLinksFromGrid();
            _grid.CurrentCellDirtyStateChanged += (sender, e) =>
            {
                if (_grid.CurrentCell is DataGridViewCheckBoxCell)
                {
                    _grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };
            Controls.Add(_grid);
        }

        private void ShowLinks()
        {
            _showingLinks = true;
            try
            {
                _grid.Rows.Clear();
                foreach (ExternalLink link in _links)
                {
                    _grid.Rows.Add(link.Enabled, link.Name, link.Kind == KIND_PROGRAM ? KIND_PROGRAM : KIND_WEB, link.Target, link.Arguments);
                }
            }
            finally
            {
                _showingLinks = false;
            }
        }

        /// <summary>
        /// The user edited the grid: its rows with a target become the links.
        /// </summary>
        private void TakeLinksFromGrid()
        {
            if (_showingLinks)
            {
                return;
            }
            _links.Clear();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                string target = Convert.ToString(row.Cells["Target"].Value)?.Trim() ?? "";
                if (row.IsNewRow || target == "")
                {
                    continue;
                }
                _links.Add(new ExternalLink
                {
                    Enabled = row.Cells["Enabled"].Value as bool? ?? true,
                    Name = Convert.ToString(row.Cells["LinkName"].Value) ?? "",
                    Kind = Convert.ToString(row.Cells["Kind"].Value) == KIND_PROGRAM ? KIND_PROGRAM : KIND_WEB,
                    Target = target,
                    Arguments = Convert.ToString(row.Cells["Arguments"].Value) ?? ""
                });
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The one window of the program is hidden, not closed, by the user.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            GuiEnvironment.SymbolSentToExternalConnector -= SymbolSent;
            base.Dispose(disposing);
        }

        #endregion
    }
}
