using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using MarketExplorer.Menu;
using StrategyItem = MarketExplorer.Menu.Models.MenuItem;

namespace MarketExplorer
{
    /// <summary>
    /// The Market Explorer window: the symbols that its strategy (a config string) finds, with
    /// the strategy's columns, kept up to date by the server while the window is open. A window
    /// kept on the server (All Market Explorer Windows) comes back through LoadFromLayout with
    /// its server id; any window comes back from a saved layout. The window's menu offers the
    /// server's strategies by category, and a choice runs that strategy in the window. A double
    /// click sends the row's symbol to the window's link channel.
    /// </summary>
    public class MarketExplorer : Form, ISaveLayout, IFont, ISymbolLinkingChannel, TopListRequest.Listener
    {
        public const string FORM_TYPE = "MARKET_EXPLORER";

        private const int RECONNECT_MS = 5000;

        /// <summary>
        /// The icon of Market Explorer windows, and of the menu item that opens one.
        /// </summary>
        public static readonly WindowIconCache WINDOW_ICON_CACHE = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        private readonly Timer _reconnectTimer = new Timer { Interval = RECONNECT_MS };
        private List<ColumnInfo> _columns = new List<ColumnInfo>();
        private TopListRequest.Token _token;
        private TalkWithServer.CancelToken _strategiesCancelToken;
        private string _config = "";
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        public MarketExplorer()
        {
            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            Text = "Market Explorer";
            Size = new Size(600, 400);
            WINDOW_ICON_CACHE.SetIcon(this);

            RowDataGrid.SetUp(this, _grid, _rows, _menu, () => _linkChannel);
            _reconnectTimer.Tick += (sender, e) =>
            {
                _reconnectTimer.Stop();
                Start();
            };
            selectTheFont();
        }

        /// <summary>
        /// The server's id of the window kept there; empty for a window that is not.
        /// </summary>
        public string WindowId { get; private set; } = "";

        /// <summary>
        /// The strategy whose symbols the window shows.
        /// </summary>
        public string Config
        {
            get { return _config; }
            set
            {
                _config = value ?? "";
                string name = GuiEnvironment.GetWindowName(_config);
                if (!string.IsNullOrEmpty(name))
                {
                    Text = name;
                }
                Start();
            }
        }

        public bool Pinned { get; set; }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return WINDOW_ICON_CACHE; }
        }

        /// <summary>
        /// Makes Market Explorer windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
            {
                MarketExplorer window = new MarketExplorer();
                window.Restore(description);
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            });
        }

        /// <summary>
        /// Opens the window kept on the server under this id, from the layout the server keeps
        /// for it: a layout file's text, or one window's description.
        /// </summary>
        public void LoadFromLayout(string id, string layout)
        {
            WindowId = id ?? "";
            XmlNode description = WindowDescription(layout);
            Restore(description);
            LayoutManager.RestoreBase(description, this, false, true);
            if (!Visible)
            {
                Show();
            }
        }

        /// <summary>
        /// The window's description in a layout: a layout file's text, or one window's description.
        /// </summary>
        private static XmlNode WindowDescription(string layout)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(layout);
            XmlNode description = document.DocumentElement;
            if (XmlHelper.Property(description, "FORM_TYPE", "") != FORM_TYPE)
            {
                description = document.SelectSingleNode("//*[@FORM_TYPE='" + FORM_TYPE + "']") ?? description;
            }
            return description;
        }

        private void Restore(XmlNode description)
        {
            Pinned = XmlHelper.Property(description, "PINNED", false);
            SetLinkChannel(XmlHelper.Property(description, "LINK_CHANNEL", SymbolLinkChannels.DefaultLinkChannel));
            if (WindowId == "")
            {
                WindowId = XmlHelper.Property(description, "WINDOW_ID", "");
            }
            Config = XmlHelper.Property(description, "CONFIG", "");
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "CONFIG", _config);
            XmlHelper.SetProperty(description, "WINDOW_ID", WindowId);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "LINK_CHANNEL", _linkChannel);
        }

        /// <summary>
        /// A column that holds a time as time_t text ("1700000000"), as a time on the server's
        /// clock; null for empty text, text that is not a whole number, or zero and below.
        /// </summary>
        public static DateTime? ConvertUnixTimeColumnToNullableDateTime(string value)
        {
            long timeT;
            if (value.DoesNotHaveValue() || !long.TryParse(value.Trim(), out timeT) || timeT <= 0)
            {
                return null;
            }
            return ServerFormats.FromTimeT(timeT);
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
            SymbolLinkingChannelsHelper.SetFormIcon(this, "ME", _linkChannel);
        }

        #region The list from the server

        private void Start()
        {
            _token?.Cancel();
            _token = null;
            // The list is asked for once the window has its handle (OnLoad), so that every answer
            // can be passed to the window's thread.
            if (IsDisposed || !IsHandleCreated || _config == "" || _connectionMaster == null || _connectionMaster.SendManager == null)
            {
                return;
            }
            TopListRequest request = new TopListRequest
            {
                Collaborate = _config,
                Streaming = true,
                SkipMetaData = false
            };
            request.AddStandardRowDataColumns();
            _token = request.Send(_connectionMaster.SendManager, this, null);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Start();
            SendStrategiesRequest();
        }

        public void OnMetaData(TopListRequest.Token token)
        {
            TopListInfo info = token.GetMetaData();
            if (info == null)
            {
                return;
            }
            List<ColumnInfo> columns = info.Columns.ToList();
            // The token is compared on the window's thread, where Start has already kept it.
            OnUiThread(() =>
            {
                if (token != _token)
                {
                    return;
                }
                _columns = columns;
                if (!string.IsNullOrEmpty(info.WindowName))
                {
                    Text = info.WindowName;
                }
                RowDataGrid.ShowColumns(this, _grid, _columns, _connectionMaster);
            });
        }

        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            OnUiThread(() =>
            {
                if (token != _token)
                {
                    return;
                }
                // Every list is the whole set of symbols found now.
                RowDataGrid.ShowRows(_rows, rows);
            });
        }

        public void OnDisconnect(TopListRequest.Token token)
        {
            // The list starts again once the connection is back.
            OnUiThread(() =>
            {
                if (token == _token)
                {
                    _reconnectTimer.Start();
                }
            });
        }

        private void OnUiThread(MethodInvoker code)
        {
            RowDataGrid.OnUiThread(this, code);
        }

        #endregion

        #region The strategies in the window's menu

        private void SendStrategiesRequest()
        {
            _strategiesCancelToken?.Cancel();
            _strategiesCancelToken = null;
            if (IsDisposed || _connectionMaster == null || _connectionMaster.SendManager == null)
            {
                return;
            }
            _strategiesCancelToken = new TalkWithServer.CancelToken();
            _connectionMaster.SendManager.SendMessage(
                TalkWithServer.CreateMessage("command", "market_explorer", "subcommand", "list_strategies"),
                GetStrategiesResponse,
                false,
                null,
                _strategiesCancelToken);
        }

        private void GetStrategiesResponse(byte[] body, object clientId)
        {
            // As with the list of kept windows, a request that got no answer is sent again.
            if (body == null)
            {
                OnUiThread(SendStrategiesRequest);
                return;
            }
            List<StrategyItem> tree = new MarketExplorerMenuTreeGeneratorCommand(body).Execute();
            OnUiThread(() =>
            {
                _menu.Items.Clear();
                AddStrategyItems(_menu.Items, tree);
            });
        }

        /// <summary>
        /// A category opens its entries; an entry with a layout runs its strategy when chosen.
        /// </summary>
        private void AddStrategyItems(ToolStripItemCollection items, List<StrategyItem> tree)
        {
            foreach (StrategyItem strategy in tree)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(strategy.Name);
                AddStrategyItems(item.DropDownItems, strategy.Children);
                if (strategy.Layout.HasValue())
                {
                    item.Click += (sender, e) => LoadStrategy(strategy);
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// Runs the strategy of the layout in this window, which then is no window kept on the
        /// server.
        /// </summary>
        private void LoadStrategy(StrategyItem strategy)
        {
            WindowId = "";
            Text = strategy.Name;
            Config = XmlHelper.Property(WindowDescription(strategy.Layout), "CONFIG", "");
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _strategiesCancelToken?.Cancel();
            _strategiesCancelToken = null;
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
