/*
 * Runs a race of a fixed list of symbols. RaceThese normalizes the list, clears the old standings
 * and opens one streaming single-symbol top-list request per symbol, tagging each request with its
 * symbol. Each update stores the newest row for that symbol in _latest, reranks all stored rows
 * with RealTimeStockRaceForm.Rank against _startingLine, and hands the ranked copy to Show, which
 * rebuilds the grid. The symbol list and name are saved to the layout and come back through the
 * constructor, which restarts the race. Closing the form cancels all streams.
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

namespace CyleNia.TIProGUI.RealTimeStockRace.NextGen
{
    /// <summary>
    /// A race of a given list of stocks on their change from the close: each stock streams its own
    /// quote, and the stocks are ranked by how far they moved since the race began
    /// (RealTimeStockRaceForm.Rank). Built in code in its plainest form.
    /// </summary>
    public class NextGenRaceWindow : Form, ISaveLayout, TopListRequest.Listener
    {
        public const string FORM_TYPE = "NEXT_GEN_RACE";

        /// <summary>The column the stocks race on.</summary>
        public const string RaceColumn = "FCP";

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);

        private readonly IConnectionMaster _connectionMaster;
        private readonly DataGridView _grid = new DataGridView();
        /// <summary>
        /// Newest row per symbol, keyed case-insensitively. Its lock also guards _startingLine,
        /// because Rank writes to that table while ranking.
        /// </summary>
        private readonly Dictionary<string, RowData> _latest = new Dictionary<string, RowData>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Each symbol's race-column value the first time it is ranked after RaceThese; progress is
        /// measured from it.
        /// </summary>
        private readonly Dictionary<string, double> _startingLine = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One token per streamed symbol; Stop cancels them all.
        /// </summary>
        private readonly List<TopListRequest.Token> _tokens = new List<TopListRequest.Token>();
        private List<string> _symbols = new List<string>();
        private string _name = "";

        public NextGenRaceWindow(IConnectionMaster connectionMaster, XmlNode description)
        {
            _connectionMaster = connectionMaster;
            Text = "Race";
            Size = new Size(380, 400);
            _windowIconCache.SetIcon(this);
            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Rank", "#");
            _grid.Columns.Add("Symbol", "Symbol");
            _grid.Columns.Add("Price", "Price");
            _grid.Columns.Add("Progress", "Since start (%)");
            Controls.Add(_grid);
            // Closing the window cancels every stream, so no more rows arrive for a closed form.
            FormClosed += (s, e) => Stop();
            // From a layout, SYMBOLS is the comma list SaveLayout wrote, so the race restarts with
            // fresh starting lines. With no description the window stays empty until RaceThese is
            // called.
            if (description != null)
                RaceThese(XmlHelper.Property(description, "SYMBOLS", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), XmlHelper.Property(description, "NAME", ""));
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

        /// <summary>Makes these race windows come back from layouts.</summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            var form = new NextGenRaceWindow(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")), description);
            // Pinned is set after the constructor has already started the race.
            form.Pinned = XmlHelper.Property(description, "PINNED", false);
            LayoutManager.RestoreBase(description, form, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            // Saves the normalized list, so a restore gets the same symbols back after splitting
            // on commas.
            XmlHelper.SetProperty(description, "SYMBOLS", string.Join(",", _symbols));
            XmlHelper.SetProperty(description, "NAME", _name);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
        }

        /// <summary>Starts a race of these stocks under this name.</summary>
        public void RaceThese(IEnumerable<string> symbols, string name)
        {
            // Cancels the previous race's streams first, so the old symbols stop updating.
            Stop();
            // Trims, upper-cases, drops empties and removes duplicates: " aapl", "MSFT", "",
            // "AAPL" becomes AAPL, MSFT.
            _symbols = (symbols ?? Enumerable.Empty<string>()).Select(s => (s ?? "").Trim().ToUpperInvariant())
                .Where(s => s.Length > 0).Distinct().ToList();
            _name = name ?? "";
            Text = string.IsNullOrEmpty(_name) ? "Race" : "Race: " + _name;
            // Clearing both tables means every symbol's starting line is its first value received
            // from the new streams.
            lock (_latest)
            {
                _latest.Clear();
                _startingLine.Clear();
            }
            ISendManager sendManager = _connectionMaster?.SendManager;
            // Without a send manager the list and title are still set (and saved), but nothing
            // streams.
            if (sendManager == null)
                return;
            foreach (string symbol in _symbols)
            {
                // SingleSymbol makes each request follow one stock. The symbol passed to Send
                // comes back as the token's client info, which is how OnRowData knows whose row
                // arrived.
                var request = new TopListRequest { SingleSymbol = symbol, Streaming = true, OutsideMarketHours = true };
                request.AddStandardRowDataColumns();
                request.AddExtraColumn(RaceColumn);
                _tokens.Add(request.Send(sendManager, this, symbol));
            }
        }

        private void Stop()
        {
            foreach (TopListRequest.Token token in _tokens)
                token.Cancel();
            _tokens.Clear();
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            if (rows == null || rows.Count == 0)
                return;
            List<RowData> ranked;
            lock (_latest)
            {
                // Only the first row is used. It is cloned and its symbol is set from the token,
                // so Rank and Show find it under c_D_Symbol.
                RowData row = rows[0].Clone();
                row.Data["c_D_Symbol"] = (string)token.GetClientInfo();
                _latest[(string)token.GetClientInfo()] = row;
                // Reranks every stored symbol, not just this one, so the order reflects all the
                // latest values. "c_" plus the column name is the key the race column is read
                // from.
                ranked = RealTimeStockRaceForm.Rank(_latest.Values, "c_" + RaceColumn, TopListSortType.Max, _startingLine);
            }
            // Rank returns a new list of cloned rows, so Show can read it outside the lock while
            // later updates change _latest.
            this.BeginInvokeIfRequired(() => Show(ranked));
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token token)
        {
        }

        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token token)
        {
        }

        private void Show(List<RowData> ranked)
        {
            if (IsDisposed)
                return;
            // The grid is rebuilt on every update, with ranks starting at 1 in ranked order.
            _grid.Rows.Clear();
            int rank = 1;
            // Progress keeps its sign: 1.234 shows as +1.23, -0.5 as -0.50 and zero as 0.00.
            foreach (RowData row in ranked)
                _grid.Rows.Add(rank++, row.GetAsString("c_D_Symbol", ""), row.GetAsDouble("c_Price", 0).ToString("0.00", CultureInfo.CurrentCulture),
                    ((double)row.Data[RealTimeStockRaceForm.ProgressKey]).ToString("+0.00;-0.00;0.00", CultureInfo.CurrentCulture));
        }
    }
}
