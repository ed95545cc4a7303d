using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The top list window: the symbols that pass the filters of a strategy (its config string),
    /// ranked by the strategy's sort, refreshed by the server while the window is open. Its
    /// columns come from the server's metadata. The row data extensions (GuiEnvironment.
    /// RowDataExtensions) see its columns and every list of rows, add their items to its context
    /// menu and keep their settings in its layout. A double click on a row sends its symbol to the
    /// window's link channel.
    /// </summary>
    public class TopListForm : Form, ISaveLayout, IFont, ISymbolLinkingChannel, TopListRequest.Listener
    {
        public const string FORM_TYPE = "TOP_LIST_WINDOW";

        private const int RECONNECT_MS = 5000;

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly string _config;
        private readonly DataGridView _grid = new DataGridView();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        private readonly Dictionary<IRowDataExtension, ToolStripMenuItem> _extensionItems = new Dictionary<IRowDataExtension, ToolStripMenuItem>();
        private readonly Timer _reconnectTimer = new Timer { Interval = RECONNECT_MS };
        private List<ColumnInfo> _columns = new List<ColumnInfo>();
        private TopListRequest.Token _token;
        private TopListRequest _request;
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        /// <summary>
        /// The icon of top list windows.
        /// </summary>
        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        public bool Pinned { get; set; }

        /// <param name="connectionMaster">The connection the list comes through.</param>
        /// <param name="config">The strategy's config string ("form=1&amp;sort=MaxFCP&amp;WN=...").</param>
        public TopListForm(IConnectionMaster connectionMaster, string config)
        {
            _connectionMaster = connectionMaster;
            _config = config ?? "";
            Text = GuiEnvironment.GetWindowName(_config);
            Size = new Size(500, 400);
            _windowIconCache.SetIcon(this);

            RowDataGrid.SetUp(this, _grid, _rows, _menu, () => _linkChannel);

            foreach (IRowDataExtension extension in GuiEnvironment.RowDataExtensions)
            {
                ToolStripMenuItem item = extension.GetMenuItem(this);
                if (item != null)
                {
                    item.Visible = GuiEnvironment.CSVLogger;
                    _extensionItems[extension] = item;
                    _menu.Items.Add(item);
                }
            }
            _reconnectTimer.Tick += (sender, e) =>
            {
                _reconnectTimer.Stop();
                Start();
            };
            selectTheFont();
            Start();
        }

        /// <summary>
        /// Makes top list windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", ""));
            TopListForm form = new TopListForm(connectionMaster, XmlHelper.Property(description, "CONFIG", ""));
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            form.SetLinkChannel(XmlHelper.Property(description, "LINK_CHANNEL", SymbolLinkChannels.DefaultLinkChannel));
            foreach (IRowDataExtension extension in form._extensionItems.Keys.ToList())
            {
                XmlNode settings = XmlHelper.Node(description, extension.GetId());
                if (settings != null)
                {
                    extension.RestoreFromLayout(form, settings);
                    form.RefreshExtensionItem(extension);
                }
            }
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "CONFIG", _config);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "LINK_CHANNEL", _linkChannel);
            foreach (IRowDataExtension extension in _extensionItems.Keys)
            {
                extension.SaveToLayout(this, XmlHelper.NewNode(description, extension.GetId()));
            }
        }

        /// <summary>
        /// The strategy's config string.
        /// </summary>
        public string GetConfigString()
        {
            return _config;
        }

        /// <summary>
        /// The row key of the column the list is ranked by ("sort=MaxFCP" ranks by c_FCP).
        /// </summary>
        public string SortWireName
        {
            get
            {
                string sort = HttpUtility.ParseQueryString(_config)["sort"] ?? "";
                if (sort.StartsWith("Max") || sort.StartsWith("Min"))
                {
                    sort = sort.Substring(3);
                }
                return sort == "" ? "" : "c_" + sort;
            }
        }

        /// <summary>
        /// Replaces an extension's menu item with a new one, which shows the extension's state
        /// after a restore.
        /// </summary>
        private void RefreshExtensionItem(IRowDataExtension extension)
        {
            ToolStripMenuItem old = _extensionItems[extension];
            ToolStripMenuItem item = extension.GetMenuItem(this);
            int index = _menu.Items.IndexOf(old);
            _menu.Items.Remove(old);
            old.Dispose();
            if (item == null)
            {
                _extensionItems.Remove(extension);
                return;
            }
            item.Visible = GuiEnvironment.CSVLogger;
            _menu.Items.Insert(Math.Max(0, index), item);
            _extensionItems[extension] = item;
        }

        /// <summary>
        /// Shows or hides the items of the row data extensions in the menu.
        /// </summary>
        public void ToggleExtensionItems(bool enabled)
        {
            foreach (ToolStripMenuItem item in _extensionItems.Values)
            {
                item.Visible = enabled;
            }
        }

        /// <summary>
        /// True when the selected cells of a grid lie in more than one row.
        /// </summary>
        public static bool moreThanOneRowWithSelectedCells(DataGridView grid)
        {
            return grid.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.RowIndex).Distinct().Skip(1).Any();
        }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            _grid.Font = GuiEnvironment.FontSettings;
        }

        public string GetLinkChannel()
        {
            return _linkChannel;
        }

        public void SetLinkChannel(string linkChannel)
        {
            _linkChannel = string.IsNullOrEmpty(linkChannel) ? SymbolLinkChannels.DefaultLinkChannel : linkChannel;
            SymbolLinkingChannelsHelper.SetFormIcon(this, "TL", _linkChannel);
        }

        #region The list from the server

        private void Start()
        {
            if (IsDisposed || _connectionMaster == null || _connectionMaster.SendManager == null)
            {
                return;
            }
            _token?.Cancel();
            TopListRequest request = new TopListRequest
            {
                Collaborate = _config,
                Streaming = true,
                SkipMetaData = false,
                SaveToMru = true
            };
            request.AddStandardRowDataColumns();
            // Kept before sending: the first answer may come before Send returns the token.
            _request = request;
            _token = request.Send(_connectionMaster.SendManager, this, null);
        }

        public void OnMetaData(TopListRequest.Token token)
        {
            TopListInfo info = token.GetMetaData();
            if (info == null || token.GetRequest() != _request)
            {
                return;
            }
            IList<ColumnInfo> columns = info.Columns;
            foreach (IRowDataExtension extension in _extensionItems.Keys.ToList())
            {
                columns = extension.HandleColumnInfo(this, columns);
            }
            List<ColumnInfo> shown = columns.ToList();
            // Set on the server's thread, where the rows that follow read them (as AlertForm does).
            _columns = shown;
            OnUiThread(() =>
            {
                if (!string.IsNullOrEmpty(info.WindowName))
                {
                    Text = info.WindowName;
                }
                RowDataGrid.ShowColumns(this, _grid, _columns, _connectionMaster);
            });
        }

        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            if (token.GetRequest() != _request)
            {
                return;
            }
            token.GetRequest().LastUpdate = DateTime.Now;
            List<RowData> shown = rows;
            IList<ColumnInfo> columns = _columns;
            foreach (IRowDataExtension extension in _extensionItems.Keys.ToList())
            {
                shown = extension.HandleRowData(this, Text, columns, shown) ?? shown;
            }
            OnUiThread(() =>
            {
                // Every list is a whole new ranking.
                RowDataGrid.ShowRows(_rows, shown);
            });
        }

        public void OnDisconnect(TopListRequest.Token token)
        {
            if (token.GetRequest() != _request)
            {
                return;
            }
            // The list starts again once the connection is back.
            OnUiThread(() => _reconnectTimer.Start());
        }

        private void OnUiThread(MethodInvoker code)
        {
            RowDataGrid.OnUiThread(this, code);
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _reconnectTimer.Stop();
            _token?.Cancel();
            _token = null;
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reconnectTimer.Dispose();
                _menu.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
