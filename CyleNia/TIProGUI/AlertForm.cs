using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The alert window: the alerts of a strategy (its config string) as the server streams
    /// them, newest at the top. Its columns come from the server's metadata. The row data
    /// extensions (GuiEnvironment.RowDataExtensions) see its columns and every batch of alerts,
    /// add their items to its context menu and keep their settings in its layout. A double
    /// click on an alert sends its symbol to the window's link channel; Configure changes the
    /// strategy and starts the alerts again.
    /// </summary>
    public class AlertForm : Form, ISaveLayout, IFont, ISymbolLinkingChannel
    {
        public const string FORM_TYPE = "ALERT_WINDOW";

        /// <summary>
        /// The row key under which the window keeps an alert's time as a time of day.
        /// </summary>
        private const string TIME_SHOWN = "ALERT_TIME";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        private readonly Dictionary<IRowDataExtension, ToolStripMenuItem> _extensionItems = new Dictionary<IRowDataExtension, ToolStripMenuItem>();
        private string _config;
        private List<ColumnInfo> _columns = new List<ColumnInfo>();
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        /// <summary>
        /// The icon of alert windows.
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

        /// <summary>
        /// The subscription the alerts come through; null when there is no connection.
        /// </summary>
        public StreamingAlerts LiveAlerts { get; private set; }

        /// <summary>
        /// The OddsMaker settings a back test of this window's strategy starts from (a trading
        /// strategy's exits, for instance); null for the OddsMaker's own defaults.
        /// </summary>
        public OddsMakerConfigMemento OddsMakerSettings { get; private set; }

        /// <param name="connectionMaster">The connection the alerts come through.</param>
        /// <param name="config">The strategy's config string ("Sh_NHP=on&amp;MinPrice=5&amp;WN=...").</param>
        public AlertForm(IConnectionMaster connectionMaster, string config)
        {
            _connectionMaster = connectionMaster;
            _config = config ?? "";
            Text = GuiEnvironment.GetWindowName(_config);
            Size = new Size(500, 400);
            _windowIconCache.SetIcon(this);

            RowDataGrid.SetUp(this, _grid, _rows, _menu, () => _linkChannel);

            _menu.Items.Add("Configure...", null, (sender, e) => Configure());
            _menu.Items.Add("Clear", null, (sender, e) => _rows.Clear());
            _menu.Items.Add("Save to Cloud...", SaveToCloud.WindowIconCache.MenuImage, (sender, e) => SaveToCloud.DoIt(_connectionMaster?.SendManager, this));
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
            selectTheFont();
            Start();
        }

        /// <summary>
        /// Makes alert windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", ""));
            AlertForm form = new AlertForm(connectionMaster, XmlHelper.Property(description, "CONFIG", ""));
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
        /// Sets the OddsMaker settings of this window's strategy.
        /// </summary>
        public void SetOddsMakerSettings(OddsMakerConfigMemento settings)
        {
            OddsMakerSettings = settings;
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
            SymbolLinkingChannelsHelper.SetFormIcon(this, "AL", _linkChannel);
        }

        private void Configure()
        {
            ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            wrapper.InitialConfig = _config;
            wrapper.ShowIt();
            if (wrapper.Canceled)
            {
                return;
            }
            _config = wrapper.Strategy.MakeConfigString();
            Text = GuiEnvironment.GetWindowName(_config);
            _rows.Clear();
            Start();
        }

        #region The alerts from the server

        private void Start()
        {
            StopAlerts();
            if (_connectionMaster == null || _connectionMaster.StreamingAlertsManager == null)
            {
                return;
            }
            LiveAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(_config);
            LiveAlerts.StreamingAlertsConfig += OnColumns;
            LiveAlerts.StreamingAlertsData += OnAlerts;
            LiveAlerts.Start();
        }

        private void StopAlerts()
        {
            if (LiveAlerts == null)
            {
                return;
            }
            LiveAlerts.StreamingAlertsConfig -= OnColumns;
            LiveAlerts.StreamingAlertsData -= OnAlerts;
            LiveAlerts.Stop();
            LiveAlerts = null;
        }

        private void OnColumns(StreamingAlerts source)
        {
            if (source != LiveAlerts)
            {
                return;
            }
            // Every alert has its time, symbol and description; the strategy's columns follow.
            List<ColumnInfo> columns = new List<ColumnInfo>
            {
                new ColumnInfo { InternalCode = TIME_SHOWN, WireName = TIME_SHOWN, Description = "Time", Format = "tod", SizeHint = "00:00:00 PM" },
                new ColumnInfo { InternalCode = "SYMBOL", WireName = "SYMBOL", Description = "Symbol", TextField = true, SizeHint = "SYMBOL" },
                new ColumnInfo { InternalCode = "DESCRIPTION", WireName = "DESCRIPTION", Description = "Description", TextField = true, SizeHint = "A new high of the day, well above" },
            };
            columns.AddRange(source.Columns);
            IList<ColumnInfo> shownColumns = columns;
            foreach (IRowDataExtension extension in _extensionItems.Keys.ToList())
            {
                shownColumns = extension.HandleColumnInfo(this, shownColumns);
            }
            List<ColumnInfo> shown = shownColumns.ToList();
            // The columns are known to the extensions at once: the first alerts may come before
            // the grid has its columns.
            _columns = shown;
            OnUiThread(() =>
            {
                RowDataGrid.ShowColumns(this, _grid, _columns, _connectionMaster);
            });
        }

        private void OnAlerts(List<RowData> rows, StreamingAlerts source)
        {
            if (source != LiveAlerts)
            {
                return;
            }
            foreach (RowData row in rows)
            {
                DateTime? time = CommonAlertFields.GetTime(row);
                if (time.HasValue)
                {
                    row.Data[TIME_SHOWN] = time.Value;
                }
            }
            List<RowData> shown = rows;
            IList<ColumnInfo> columns = _columns;
            foreach (IRowDataExtension extension in _extensionItems.Keys.ToList())
            {
                shown = extension.HandleRowData(this, Text, columns, shown) ?? shown;
            }
            OnUiThread(() =>
            {
                // The server sends each batch oldest first; the newest goes on top.
                foreach (RowData row in shown)
                {
                    _rows.Insert(0, row);
                }
            });
        }

        private void OnUiThread(MethodInvoker code)
        {
            RowDataGrid.OnUiThread(this, code);
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            StopAlerts();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _menu.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
