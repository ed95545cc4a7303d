/*
 * Shows the live alerts of one strategy config string in a grid, newest on top. The constructor
 * builds the menu and grid, names the window from the config and calls Start, which subscribes to
 * a StreamingAlerts from the connection. OnColumns then puts fixed Time and Description columns,
 * plus Symbol when the server has none, ahead of the server's columns. OnAlerts stamps each row's
 * time and inserts the batch on the UI thread. Configure replaces the config, clears the rows and
 * restarts the stream, and the layout keeps CONFIG and PINNED.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.AlertV2
{
    /// <summary>
    /// The v2 alert window: the live alerts of a strategy (its config string) in a grid, newest
    /// on top, floating or docked. Double-clicking a row sends its symbol to the linked windows;
    /// Configure changes the strategy and raises ScanChanged.
    /// </summary>
    public class AlertWindowV2 : DockableWindowV2
    {
        /// <summary>
        /// SaveLayout writes the node under this key and RegisterLayout restores by it, so both
        /// must keep the same string.
        /// </summary>
        public const string FORM_TYPE = "ALERT_WINDOW_V2";
        /// <summary>
        /// The row key OnAlerts writes the alert's time under and the first column of OnColumns
        /// reads, so the two must match.
        /// </summary>
        private const string TIME_SHOWN = "ALERT_TIME";
        /// <summary>
        /// Static, so every v2 alert window shares one icon cache.
        /// </summary>
        private static readonly WindowIconCache AlertIcon = new WindowIconCache(FORM_TYPE);
        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();

        /// <summary>
        /// A null connectionMaster gives a window with no stream: Start returns early and the grid
        /// stays empty; a null config becomes "".
        /// </summary>
        public AlertWindowV2(IConnectionMaster connectionMaster, string config)
        {
            _connectionMaster = connectionMaster;
            Config = config ?? "";
            // Scales 400x300 by the screen DPI; at 144 DPI the scale is 1.5, giving 600x450.
            ClientSize = ScaledDefaultClientSize;
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Configure...", null, (sender, e) => Configure());
            menu.Items.Add("Clear", null, (sender, e) => _rows.Clear());
            GuiEnvironment.ShowExtraMenuItems(menu, TIFormType.Type_Alert_V2);
            // SetUp also makes the window's handle, so that the server's answers reach this thread
            // also before a restored window is shown.
            RowDataGrid.SetUp(this, _grid, _rows, menu, () => LinkChannel);
            AlertIcon.SetIcon(this);
            _grid.Font = GuiEnvironment.FontSettings;
            SetOwnName(GuiEnvironment.GetWindowName(Config));
            // Start runs last, once the grid is set up and the handle exists for the marshalled
            // answers.
            Start();
        }

        /// <summary>
        /// The strategy's config string.
        /// </summary>
        public string Config { get; private set; }

        /// <summary>
        /// The alert stream the window shows.
        /// </summary>
        public StreamingAlerts LiveAlerts { get; private set; }

        /// <summary>
        /// The exits an OddsMaker test of the strategy would use.
        /// </summary>
        public OddsMakerConfigMemento OddsMakerSettings { get; private set; }

        /// <summary>
        /// The window's strategy changed.
        /// </summary>
        public event Action ScanChanged;

        public override WindowIconCache WindowIconCache
        {
            get { return AlertIcon; }
        }

        public void SetOddsMakerSettings(OddsMakerConfigMemento settings)
        {
            OddsMakerSettings = settings;
        }

        /// <summary>
        /// Starts with the program's standard look: the default grid font.
        /// </summary>
        public void UseFactoryLook()
        {
            _grid.Font = GuiEnvironment.FontSettings;
        }

        public static void RegisterLayout()
        {
            // The constructor already starts the alerts; Pinned and the place are set afterwards,
            // and the strip hook is skipped when no hook is set.
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, dockName, dockTitle, dockPanelID) =>
            {
                IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(description.Property("CONNECTION", ""));
                AlertWindowV2 window = new AlertWindowV2(connectionMaster, description.Property("CONFIG", ""));
                window.Pinned = description.Property("PINNED", false);
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, dockName, dockTitle, dockPanelID);
                GuiEnvironment.RestoreMoneyMachineStrip?.Invoke(window, description);
            });
        }

        public override void SaveLayout(XmlNode parent)
        {
            // ActualSize keeps the normal size even when the window is saved minimized or
            // maximized.
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
            description.SetProperty("CONFIG", Config);
            description.SetProperty("PINNED", Pinned);
            // A null HasMoneyMachineStrip hook yields null, which is not equal to true, so nothing
            // is saved.
            if (GuiEnvironment.HasMoneyMachineStrip?.Invoke(this) == true)
                GuiEnvironment.SaveMoneyMachineStrip(this, description);
        }

        private void Configure()
        {
            ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alerts, _connectionMaster);
            wrapper.InitialConfig = Config;
            wrapper.ShowIt();
            // On cancel the config, rows and running stream stay as they were.
            if (wrapper.Canceled)
                return;
            Config = wrapper.Strategy.MakeConfigString();
            SetOwnName(GuiEnvironment.GetWindowName(Config));
            // Rows of the old strategy are cleared before the new stream starts; ScanChanged fires
            // only after the new stream is running.
            _rows.Clear();
            Start();
            ScanChanged?.Invoke();
        }

        private void Start()
        {
            // Stopping first detaches the previous stream's handlers, so at most one subscription
            // feeds the grid.
            Stop();
            // With no connection or no alerts manager, LiveAlerts stays null after the Stop above.
            if (_connectionMaster?.StreamingAlertsManager == null)
                return;
            LiveAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(Config);
            // The handlers are attached before Start, so events raised once the stream starts
            // reach them.
            LiveAlerts.StreamingAlertsConfig += OnColumns;
            LiveAlerts.StreamingAlertsData += OnAlerts;
            LiveAlerts.Start();
        }

        private void Stop()
        {
            if (LiveAlerts == null)
                return;
            LiveAlerts.StreamingAlertsConfig -= OnColumns;
            LiveAlerts.StreamingAlertsData -= OnAlerts;
            LiveAlerts.Stop();
            LiveAlerts = null;
        }

        private void OnColumns(StreamingAlerts source)
        {
            // Ignores events from a stream that Configure or Stop has already replaced.
            if (source != LiveAlerts)
                return;
            List<ColumnInfo> columns = new List<ColumnInfo>
            {
                new ColumnInfo { InternalCode = TIME_SHOWN, WireName = TIME_SHOWN, Description = "Time", Format = "tod", SizeHint = "00:00:00 PM" },
                new ColumnInfo { InternalCode = "SYMBOL", WireName = "SYMBOL", Description = "Symbol", TextField = true, SizeHint = "SYMBOL" },
                new ColumnInfo { InternalCode = "DESCRIPTION", WireName = "DESCRIPTION", Description = "Description", TextField = true, SizeHint = "A new high of the day, well above" },
            };
            // The strategy's own symbol column (a new window's first column) takes the fixed one's place.
            if (source.Columns.Any(column => column.InternalCode == "D_Symbol"))
                columns.RemoveAll(column => column.InternalCode == "SYMBOL");
            // With server columns D_Symbol and Price, the grid shows Time, Description, D_Symbol,
            // Price.
            columns.AddRange(source.Columns);
            // The local list is captured by the closure and shown on the UI thread.
            RowDataGrid.OnUiThread(this, () => RowDataGrid.ShowColumns(this, _grid, columns, _connectionMaster));
        }

        private void OnAlerts(List<RowData> rows, StreamingAlerts source)
        {
            // Batches from a replaced stream are dropped the same way as in OnColumns.
            if (source != LiveAlerts)
                return;
            foreach (RowData row in rows)
            {
                // A row with no time is left without the ALERT_TIME key.
                DateTime? time = CommonAlertFields.GetTime(row);
                if (time.HasValue)
                    row.Data[TIME_SHOWN] = time.Value;
            }
            // The server sends each batch oldest first; the newest goes on top.
            RowDataGrid.OnUiThread(this, () => rows.ForEach(row => _rows.Insert(0, row)));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Closing stops the stream and detaches both handlers.
            Stop();
            base.OnFormClosed(e);
        }
    }
}
