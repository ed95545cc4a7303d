/*
 * Runs a race over the stocks of one top-list config. StartRace clears the standings and opens one
 * streaming request for the config, with the sort column and any AlsoFetch columns. Each batch
 * from the current token is ranked by Rank, which fixes each symbol's starting line the first time
 * it appears; the result is stored in _rows under _lock and drawn by Show. StopRace cancels the
 * stream, and a disconnect of the current token also stops the race. Other windows reuse the
 * static Rank, and the Money Machine reads GetSortedRaceData and marks held symbols through
 * CheckRacePositionFunction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI.RealTimeStockRace
{
    /// <summary>
    /// The real-time stock race: the stocks of a top-list config race on one column (the sort
    /// column). When the race starts each stock's value is its starting line; the leader is the
    /// one that has moved furthest since, up for a Max race, down for a Min race. The Money Machine
    /// can attach to a running race and enter its leaders (IMoneyMachineRace).
    /// </summary>
    public class RealTimeStockRaceForm : Form, ISaveLayout, IMoneyMachineRace, TopListRequest.Listener
    {
        public const string FORM_TYPE = "REAL_TIME_STOCK_RACE";

        /// <summary>The key of a racer's progress in its row.</summary>
        public const string ProgressKey = "c_RaceProgress";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        private readonly Button _startStop = new Button { Text = "Start Race", AutoSize = true };
        private readonly Button _launchMoneyMachine = new Button { Name = "btnLaunchMoneyMachine", Text = "Money Machine", AutoSize = true };
        /// <summary>
        /// Per symbol, the sort-column value when first ranked since StartRace. A restart caused by
        /// AlsoFetch keeps it.
        /// </summary>
        private readonly Dictionary<string, double> _startingLine = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Extra filter codes added to every request, without duplicates.
        /// </summary>
        private readonly List<string> _alsoFetch = new List<string>();
        /// <summary>
        /// Guards _startingLine and _rows, which the row callback writes and GetSortedRaceData
        /// reads.
        /// </summary>
        private readonly object _lock = new object();
        private List<RowData> _rows = new List<RowData>();
        /// <summary>
        /// The live stream; rows and disconnects from any other token are ignored.
        /// </summary>
        private TopListRequest.Token _token;
        /// <summary>
        /// The key under which rows carry the sort column, as returned by AddExtraColumn.
        /// </summary>
        private string _sortKey;

        public RealTimeStockRaceForm(IConnectionMaster connectionMaster, string config, string windowName, string hashtags, XmlNode raceSetup,
            TopListSortType? initialSortType, string initialSortOnColumnWireName, string initialBasedOnColumnWireName)
        {
            _connectionMaster = connectionMaster;
            Config = config ?? "";
            // With no settings given, the race runs on FCP with the biggest gain first.
            SortType = initialSortType ?? TopListSortType.Max;
            SortOnColumn = string.IsNullOrEmpty(initialSortOnColumnWireName) ? "FCP" : initialSortOnColumnWireName;
            BasedOnColumn = initialBasedOnColumnWireName ?? "";
            BaseWindowTitle = !string.IsNullOrEmpty(windowName) ? windowName : "Race: " + GuiEnvironment.GetWindowName(Config);
            Text = BaseWindowTitle;
            Size = new Size(420, 420);
            _windowIconCache.SetIcon(this);

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Rank", "#");
            _grid.Columns.Add("Symbol", "Symbol");
            _grid.Columns.Add("Price", "Price");
            // The progress column is headed with the sort column's wire name.
            _grid.Columns.Add("Progress", SortOnColumn);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.Add(_startStop);
            buttons.Controls.Add(_launchMoneyMachine);
            Controls.Add(_grid);
            Controls.Add(buttons);
            _grid.ContextMenuStrip = new ContextMenuStrip();
            GuiEnvironment.ShowExtraMenuItems(_grid.ContextMenuStrip, TIFormType.Race);
            _startStop.Click += (s, e) => StartStopRaceClick();
            _launchMoneyMachine.Click += (s, e) => GuiEnvironment.LaunchMoneyMachineFromRace?.Invoke(this);
            // The button is shown only if a Money Machine launcher is set when the form is built.
            _launchMoneyMachine.Visible = GuiEnvironment.LaunchMoneyMachineFromRace != null;
            FormClosed += (s, e) => StopRace();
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

        /// <summary>The top-list config the racers come from.</summary>
        public string Config { get; }

        /// <summary>Max: the biggest gain leads; Min: the biggest drop leads.</summary>
        public TopListSortType SortType { get; }

        /// <summary>The column (wire name) the stocks race on.</summary>
        public string SortOnColumn { get; }

        /// <summary>The column the race was based on when it came from another window; empty for none.</summary>
        public string BasedOnColumn { get; }

        public string BaseWindowTitle { get; }

        public bool RaceRunning { get; private set; }

        /// <summary>This race plays the market, never a recording.</summary>
        public bool Replaying
        {
            get { return false; }
        }

        public bool CanAttachToMoneyMachine { get; set; } = true;

        public bool AttachedToMoneyMachine { get; set; }

        public Func<string, bool> CheckRacePositionFunction { get; set; }

        /// <summary>Makes race windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            TopListSortType sortType;
            // An unreadable INITIAL_SORTTYPE leaves the constructor's default of Max.
            TopListSortType? initialSortType = Enum.TryParse(XmlHelper.Property(description, "INITIAL_SORTTYPE", ""), out sortType) ? sortType : (TopListSortType?)null;
            var form = new RealTimeStockRaceForm(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")),
                XmlHelper.Property(description, "CONFIG", ""), null, null, null, initialSortType,
                XmlHelper.Property(description, "INITIAL_SORTON_COLUMN_WIRENAME", null),
                XmlHelper.Property(description, "INITIAL_BASEDON_COLUMN_WIRENAME", null));
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            GuiEnvironment.RestoreMoneyMachineStrip?.Invoke(form, description);
            // A race saved while running starts again. Its starting lines are taken from the
            // values at restore time, not from before the save.
            if (XmlHelper.Property(description, "RUNNING", false))
                form.StartRace();
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "CONFIG", Config);
            XmlHelper.SetProperty(description, "INITIAL_SORTTYPE", SortType.ToString());
            XmlHelper.SetProperty(description, "INITIAL_SORTON_COLUMN_WIRENAME", SortOnColumn);
            XmlHelper.SetProperty(description, "INITIAL_BASEDON_COLUMN_WIRENAME", BasedOnColumn);
            // Storing RUNNING is what lets RestoreLayout restart the race.
            XmlHelper.SetProperty(description, "RUNNING", RaceRunning);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            if (GuiEnvironment.HasMoneyMachineStrip?.Invoke(this) == true)
                GuiEnvironment.SaveMoneyMachineStrip(this, description);
        }

        public void StartStopRaceClick()
        {
            if (RaceRunning)
                StopRace();
            else
                StartRace();
        }

        /// <summary>Starts the race from the stocks' values now.</summary>
        public void StartRace()
        {
            // Stopping first means only one stream is open, and only its rows are accepted.
            StopRace();
            lock (_lock)
            {
                // The new race measures every stock from its first value after this point.
                _startingLine.Clear();
                _rows = new List<RowData>();
            }
            ISendManager sendManager = _connectionMaster?.SendManager;
            // Without a send manager the race stays stopped, because StopRace has already cleared
            // RaceRunning.
            if (sendManager == null)
                return;
            var request = new TopListRequest { Collaborate = Config, Streaming = true, OutsideMarketHours = true };
            request.AddStandardRowDataColumns();
            _sortKey = request.AddExtraColumn(SortOnColumn);
            foreach (string code in _alsoFetch)
                request.AddExtraColumn(code);
            // No client info is passed; OnRowData matches rows by token instead.
            _token = request.Send(sendManager, this, null);
            RaceRunning = true;
            _startStop.Text = "Stop Race";
            Text = BaseWindowTitle + " (running)";
        }

        private void StopRace()
        {
            // This can run after the form is disposed (on closing, or on a late disconnect), so
            // only the control updates are guarded by IsDisposed.
            _token?.Cancel();
            _token = null;
            RaceRunning = false;
            if (!IsDisposed)
            {
                _startStop.Text = "Start Race";
                Text = BaseWindowTitle;
            }
        }

        public void AlsoFetch(string filterCode)
        {
            // Empty codes and codes already fetched change nothing.
            if (string.IsNullOrEmpty(filterCode) || _alsoFetch.Contains(filterCode))
                return;
            _alsoFetch.Add(filterCode);
            // the running list asks again with the new column; the starting line is kept
            if (RaceRunning)
            {
                // Swapping _token makes OnRowData drop rows still arriving from the old stream.
                // _rows stays as it was until the new stream's first batch. When the race is
                // stopped, the code just waits in _alsoFetch for the next StartRace.
                _token?.Cancel();
                var request = new TopListRequest { Collaborate = Config, Streaming = true, OutsideMarketHours = true };
                request.AddStandardRowDataColumns();
                _sortKey = request.AddExtraColumn(SortOnColumn);
                foreach (string code in _alsoFetch)
                    request.AddExtraColumn(code);
                _token = request.Send(_connectionMaster.SendManager, this, null);
            }
        }

        public void EnableDisableLaunchMoneyMachineButton(bool enabled)
        {
            // The Enabled change goes through InvokeIfRequired, like the other control changes in
            // this class that can come from callbacks.
            this.InvokeIfRequired(() => _launchMoneyMachine.Enabled = enabled);
        }

        public List<RowData> GetSortedRaceData()
        {
            // Returns clones taken under the lock, so the caller gets a snapshot that later
            // updates won't change. Each row carries its progress under ProgressKey.
            lock (_lock)
                return _rows.Select(r => r.Clone()).ToList();
        }

        /// <summary>
        /// The racers in race order: each row gets its progress from its starting line (set the first
        /// time the racer is seen), and the rows are ordered by it, best first.
        /// </summary>
        public static List<RowData> Rank(IEnumerable<RowData> rows, string sortKey, TopListSortType sortType, IDictionary<string, double> startingLine)
        {
            // rows may be null. Starting lines are written into the caller's dictionary, so the
            // caller must hold whatever lock guards it.
            var ranked = new List<RowData>();
            foreach (RowData row in rows ?? Enumerable.Empty<RowData>())
            {
                // The symbol comes from c_D_Symbol, else from SYMBOL. Rows with no symbol or no
                // value for sortKey are left out of the ranking.
                string symbol = row.GetAsString("c_D_Symbol", row.GetAsString("SYMBOL", ""));
                double? value = row.GetAsDouble(sortKey);
                if (string.IsNullOrEmpty(symbol) || value == null)
                    continue;
                double start;
                // A symbol's first value becomes its start: first seen at 2.0 and later at 3.5,
                // its progress is 1.5. At its first sighting its progress is 0.
                if (!startingLine.TryGetValue(symbol, out start))
                {
                    start = value.Value;
                    startingLine[symbol] = start;
                }
                // Cloned so that adding ProgressKey does not change the caller's rows.
                RowData copy = row.Clone();
                copy.Data[ProgressKey] = value.Value - start;
                ranked.Add(copy);
            }
            // Min puts the most negative progress first (-2 before -1); any other sort type puts
            // the largest first.
            return sortType == TopListSortType.Min
                ? ranked.OrderBy(r => (double)r.Data[ProgressKey]).ToList()
                : ranked.OrderByDescending(r => (double)r.Data[ProgressKey]).ToList();
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            // Rows from a cancelled stream, such as the one AlsoFetch replaced, are ignored.
            if (token != _token)
                return;
            List<RowData> ranked;
            lock (_lock)
                ranked = _rows = Rank(rows, _sortKey, SortType, _startingLine);
            this.BeginInvokeIfRequired(() => Show(ranked));
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
        {
        }

        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
        {
            // Only the loss of the current stream stops the race.
            if (token == _token)
                this.BeginInvokeIfRequired(StopRace);
        }

        private void Show(List<RowData> ranked)
        {
            if (IsDisposed)
                return;
            _grid.Rows.Clear();
            int rank = 1;
            foreach (RowData row in ranked)
            {
                string symbol = row.GetAsString("c_D_Symbol", row.GetAsString("SYMBOL", ""));
                int index = _grid.Rows.Add(rank++, symbol, row.GetAsDouble("c_Price", 0).ToString("0.00", CultureInfo.CurrentCulture),
                    ((double)row.Data[ProgressKey]).ToString("+0.00;-0.00;0.00", CultureInfo.CurrentCulture));
                // Symbols the Money Machine reports as held are shown in bold.
                if (CheckRacePositionFunction != null && CheckRacePositionFunction(symbol))
                    _grid.Rows[index].DefaultCellStyle.Font = new Font(_grid.Font, FontStyle.Bold);
            }
        }
    }
}
