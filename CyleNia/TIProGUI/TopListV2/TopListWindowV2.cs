/*
 * Shows a streaming top list in a grid window. The constructor sets up the grid and sends a
 * request built from the strategy config. The server's metadata and row callbacks then update the
 * columns and rows on the UI thread. Every new request cancels the previous token, and callbacks
 * carrying any other token are dropped, so answers for an old strategy never reach the grid. In
 * race mode each batch of rows is reordered by one column before it is shown, and the layout saves
 * and restores the config, the pin state and the race column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AlertV2;
using CyleNia.XML;

namespace CyleNia.TIProGUI.TopListV2
{
    /// <summary>
    /// The v2 top list window: the streaming ranking of a strategy (its config string) in a grid,
    /// floating or docked. As a race (ShowAsRace) the rows are ordered by one column, highest
    /// first. Configure changes the strategy and raises ScanChanged.
    /// </summary>
    public class TopListWindowV2 : DockableWindowV2, TopListRequest.Listener
    {
        public const string FORM_TYPE = "TOP_LIST_WINDOW_V2";
        private static readonly WindowIconCache TopListIcon = new WindowIconCache(FORM_TYPE);
        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        private TopListRequest.Token _token;
        private string _raceWireName;
        private string _raceName;

        public TopListWindowV2(IConnectionMaster connectionMaster, string config)
        {
            _connectionMaster = connectionMaster;
            // A null config becomes "" so that the query parsing in ServerSortCode and
            // GetWindowName always get a string.
            StrategyConfig = config ?? "";
            ClientSize = ScaledDefaultClientSize;
            _grid.Font = GuiEnvironment.FontSettings;
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Configure...", null, (sender, e) => Configure());
            // SetUp also makes the window's handle, so that the server's answers reach this thread
            // also before a restored window is shown.
            RowDataGrid.SetUp(this, _grid, _rows, menu, () => LinkChannel);
            TopListIcon.SetIcon(this);
            SetOwnName(GuiEnvironment.GetWindowName(StrategyConfig));
            // When there is no connection master or SendManager, Start sends nothing and the grid
            // stays empty.
            Start();
        }

        /// <summary>
        /// The strategy's config string.
        /// </summary>
        public string StrategyConfig { get; private set; }

        /// <summary>
        /// The column the server sorts by ("c_" and its code), or "" when the config names none.
        /// </summary>
        public string ServerSortCode
        {
            get
            {
                // For example, sort=MaxPrice becomes "Price" and then "c_Price"; a bare "Max"
                // becomes "" and yields "".
                string sort = HttpUtility.ParseQueryString(StrategyConfig)["sort"] ?? "";
                if (sort.StartsWith("Max") || sort.StartsWith("Min"))
                    sort = sort.Substring(3);
                return sort == "" ? "" : "c_" + sort;
            }
        }

        /// <summary>
        /// The window's strategy changed.
        /// </summary>
        public event Action ScanChanged;

        public override WindowIconCache WindowIconCache
        {
            get { return TopListIcon; }
        }

        /// <summary>
        /// Shows the list as a race on the column (its wire name): the rows ordered by it, highest
        /// first, under a caption naming it (with no name, the caption is the window's own name).
        /// </summary>
        public void ShowAsRace(string basedOnWireName, string basedOnName)
        {
            _raceWireName = basedOnWireName;
            _raceName = basedOnName;
            SetCaptionNote(string.IsNullOrEmpty(basedOnName) ? "" : "Race: " + basedOnName);
            // Reorders the rows already on screen, because the next batch may take a while; ToList
            // copies them first so the sort does not read the list it is replacing.
            ShowRows(_rows.ToList());
        }

        public static void RegisterLayout()
        {
            // The restored window sends its request from its constructor, before its position and
            // dock are applied by RestoreBase.
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, dockName, dockTitle, dockPanelID) =>
            {
                IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(description.Property("CONNECTION", ""));
                TopListWindowV2 window = new TopListWindowV2(connectionMaster, description.Property("CONFIG", ""));
                window.Pinned = description.Property("PINNED", false);
                string race = description.Property("RACE_WIRE_NAME", "");
                if (race != "")
                    window.ShowAsRace(race, description.Property("RACE_NAME", race));
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, dockName, dockTitle, dockPanelID);
            });
        }

        public override void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE, ActualSize, null);
            description.SetProperty("CONFIG", StrategyConfig);
            description.SetProperty("PINNED", Pinned);
            // Race properties are written only while a race is active, so a restore (which checks
            // race != "") leaves plain windows as plain lists.
            if (!string.IsNullOrEmpty(_raceWireName))
            {
                description.SetProperty("RACE_WIRE_NAME", _raceWireName);
                description.SetProperty("RACE_NAME", _raceName ?? "");
            }
        }

        private void Configure()
        {
            ConfigWindowWrapper wrapper = ConfigWindowWrapper.DefaultFactory(ConfigurationType.TopList, _connectionMaster);
            wrapper.InitialConfig = StrategyConfig;
            wrapper.ShowIt();
            // On cancel the config, the name and the running request are all left unchanged.
            if (wrapper.Canceled)
                return;
            StrategyConfig = wrapper.Strategy.MakeConfigString();
            SetOwnName(GuiEnvironment.GetWindowName(StrategyConfig));
            Start();
            // Listeners are told only after the new request has gone out.
            ScanChanged?.Invoke();
        }

        private void Start()
        {
            if (IsDisposed || _connectionMaster?.SendManager == null)
                return;
            // The old stream is cancelled before the new one is sent; replacing _token makes late
            // callbacks of the old request fail the token checks below.
            _token?.Cancel();
            TopListRequest request = new TopListRequest { Collaborate = StrategyConfig, Streaming = true, SkipMetaData = false, SaveToMru = true };
            request.AddStandardRowDataColumns();
            _token = request.Send(_connectionMaster.SendManager, this, null);
        }

        public void OnMetaData(TopListRequest.Token token)
        {
            TopListInfo info = token.GetMetaData();
            // Metadata from a superseded request is ignored; the columns are copied before the
            // switch to the UI thread.
            if (info == null || token != _token)
                return;
            List<ColumnInfo> columns = info.Columns.ToList();
            RowDataGrid.OnUiThread(this, () =>
            {
                if (!string.IsNullOrEmpty(info.WindowName))
                    SetOwnName(info.WindowName);
                RowDataGrid.ShowColumns(this, _grid, columns, _connectionMaster);
            });
        }

        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            // A batch from any request but the current one is dropped.
            if (token != _token)
                return;
            RowDataGrid.OnUiThread(this, () => ShowRows(rows));
        }

        public void OnDisconnect(TopListRequest.Token token)
        {
        }

        private void ShowRows(List<RowData> rows)
        {
            if (!string.IsNullOrEmpty(_raceWireName))
                rows = rows.OrderByDescending(row => row.GetAsDouble(_raceWireName, double.MinValue)).ToList();
            RowDataGrid.ShowRows(_rows, rows);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cancelling stops the stream, and the null token makes any callback still in flight
            // fail the token check.
            _token?.Cancel();
            _token = null;
            base.OnFormClosed(e);
        }
    }
}
