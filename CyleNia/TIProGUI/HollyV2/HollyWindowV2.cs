/*
 * Base for the AI grid windows. The constructor builds one grid column per ColumnInfo of the row
 * type, binds the grid to a BindingList and asks the "main" feed for its segments. Each segments
 * answer drops the previous segment feeds and subscribes to strategy lists and CSV updates for
 * every listed segment. Strategy lists replace that segment's entry in a locked dictionary, while
 * updates find or create trades by ID. Every change rebuilds all rows through the subclass's
 * ShowRows and swaps them into the bound list on the UI thread.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AI;
using CyleNia.TIProGUI.AlertV2;
using LumenWorks.Framework.IO.Csv;

namespace CyleNia.TIProGUI.HollyV2
{
    /// <summary>
    /// The base of the v2 AI (Holly) windows: follows every segment of the AI feed
    /// (AiDataManager), keeping each segment's strategies with their trades up to date, and shows
    /// ShowRows' rows of them in a grid whose columns are those of RowType. The AI feed is a paid
    /// service: without it the grid stays empty.
    /// </summary>
    public abstract class HollyWindowV2 : DockableWindowV2
    {
        /// <summary>
        /// Maps a segment code to its strategies. It is locked around every read and write because
        /// feed callbacks may run off the UI thread, as RefreshRows' BeginInvokeIfRequired allows
        /// for.
        /// </summary>
        private readonly Dictionary<string, List<AIStrategy>> _strategies = new Dictionary<string, List<AIStrategy>>();
        /// <summary>
        /// Holds the segment feeds subscribed by the last OnSegments; Unsubscribe undoes them and
        /// empties the list.
        /// </summary>
        private readonly List<IAiData> _feeds = new List<IAiData>();
        private readonly IAiData _main;
        private readonly BindingList<RowData> _rows = new BindingList<RowData>();
        protected readonly IConnectionMaster ConnectionMaster;
        protected readonly DataGridView Grid = new DataGridView();

        protected HollyWindowV2(IConnectionMaster connectionMaster, System.Type rowType, string formType)
        {
            ConnectionMaster = connectionMaster;
            ClientSize = ScaledDefaultClientSize;
            Grid.Dock = DockStyle.Fill;
            Grid.SetGridDefaults();
            Grid.Font = GuiEnvironment.FontSettings;
            Grid.DataSource = _rows;
            // This Graphics is passed to DataCell.GetColumn together with the grid font and is
            // disposed once every column has been added.
            using (Graphics graphics = Grid.CreateGraphics())
            {
                foreach (ColumnInfo column in RowDataHelper.GetColumnInfoFromClass(rowType, formType))
                {
                    Column gridColumn = DataCell.GetColumn(column, connectionMaster, this, null, false, graphics, Grid.Font);
                    RowDataHelper.SetHeaderCellDefaults(gridColumn.HeaderCell);
                    gridColumn.Visible = column.DefaultVisible;
                    Grid.Columns.Add(gridColumn);
                }
            }
            Controls.Add(Grid);
            _main = AiDataManager.Instance().GetAiData("main");
            // The handler is attached before the request so that the answer reaches OnSegments.
            _main.AiSegmentsReceived += OnSegments;
            _main.RequestSegments();
        }

        /// <summary>
        /// Every strategy of every segment.
        /// </summary>
        protected List<AIStrategy> Strategies
        {
            get
            {
                // Flattens into a new list under the lock, so ShowRows iterates a snapshot list,
                // though the AIStrategy objects are the same ones OnUpdate changes.
                lock (_strategies)
                    return _strategies.Values.SelectMany(list => list).ToList();
            }
        }

        /// <summary>
        /// The rows to show for the strategies (each with its object under "object").
        /// </summary>
        protected abstract List<RowData> ShowRows(List<AIStrategy> strategies);

        /// <summary>
        /// Shows the rows again.
        /// </summary>
        protected void RefreshRows()
        {
            // The rows are built on the calling thread; only the swap into the bound list is
            // marshalled to the UI thread.
            List<RowData> rows = ShowRows(Strategies);
            this.BeginInvokeIfRequired(() =>
            {
                // Events stay off during Clear and Add so the grid does not redraw once per row.
                // ResetBindings then makes it reload the whole list once.
                _rows.RaiseListChangedEvents = false;
                _rows.Clear();
                rows.ForEach(_rows.Add);
                _rows.RaiseListChangedEvents = true;
                _rows.ResetBindings();
            });
        }

        private void OnSegments(List<AiSegment> segments)
        {
            // Without this, a repeated segments answer would attach the handlers to a feed twice.
            // Dictionary entries of earlier segments are kept until they are replaced.
            Unsubscribe();
            foreach (AiSegment segment in segments)
            {
                IAiData feed = AiDataManager.Instance().GetAiData(segment.Code);
                feed.AiStrategiesReceived += OnStrategies;
                feed.AiUpdateReceived += OnUpdate;
                feed.RequestStrategies(segment.Code);
                feed.SubscribeToUpdates(segment.Code);
                _feeds.Add(feed);
            }
        }

        private void OnStrategies(IAiData sender, string xml, string segment, string windowId)
        {
            lock (_strategies)
                _strategies[segment] = AiUtils.GetStrategiesFromResponse(xml, segment, null);
            RefreshRows();
        }

        private void OnUpdate(IAiData sender, string csv, int epoch, string segment, string windowId)
        {
            List<AIStrategy> strategies;
            lock (_strategies)
            {
                // Updates for a segment whose strategy list has not arrived yet are dropped.
                if (!_strategies.TryGetValue(segment, out strategies))
                    return;
            }
            // The CSV starts with a header row (second argument true); fields missing from a
            // record are read as empty.
            CsvReader csvReader = new CsvReader(new StringReader(csv), true);
            csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
            while (csvReader.ReadNextRecord())
            {
                string id = csvReader["ID2"];
                // The index parsed from ID2 picks the strategy within this segment's list. A
                // record with no index, or with one past the end (say 7 with 5 strategies), is
                // skipped.
                int? index = AiUtils.GetStrategyId(id);
                if (!index.HasValue || index.Value >= strategies.Count)
                    continue;
                AIStrategy strategy = strategies[index.Value];
                // A trade with the same ID is refreshed in place; otherwise a new one is created
                // from the record and then refreshed.
                StrategyTrade trade = strategy.StrategyTrades.ToList().FirstOrDefault(t => t.ID == id) ?? AiUtils.CreateStrategyTrade(csvReader, strategy);
                strategy.RefreshStrategyTrade(trade, AiUtils.GetRowData(csvReader), csvReader);
            }
            // Today's performance is recomputed for each strategy of the segment once, after the
            // whole batch is applied.
            strategies.ForEach(strategy => strategy.ComputeTodayPerformance());
            RefreshRows();
        }

        private void Unsubscribe()
        {
            foreach (IAiData feed in _feeds)
            {
                feed.UnsubscribeToUpdates();
                feed.AiStrategiesReceived -= OnStrategies;
                feed.AiUpdateReceived -= OnUpdate;
            }
            _feeds.Clear();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Both the segments handler and each segment feed are detached, so the shared
            // AiDataManager feeds stop calling into the closed window.
            _main.AiSegmentsReceived -= OnSegments;
            Unsubscribe();
            base.OnFormClosed(e);
        }
    }
}
