/*
 * Shows a stream of long-term AI strategy trades in two views: a bound DataGridView in the upper
 * split panel, and a horizontally paged row of trade tiles below it, each holding a snapshot
 * chart. After SubscribeAiLtUpdates attaches the handler, each CSV message is parsed into RowData,
 * the bound list is cleared and refilled on the UI thread, re-sorted, the user's recorded drag
 * moves are replayed, and the tiles are then refreshed from the new order. The grid and the tiles
 * share _rowData, whose order drives both views. _removedSymbols hides symbols from the tiles
 * only, and _movedSymbols holds the recorded moves. _startTileIndex and _chartsToDisplay define
 * the visible page. _tileList and _chartsList are kept parallel by slot index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LumenWorks.Framework.IO.Csv;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace AIStrategyWindow
{
    /// <summary>
    /// Implements IHaveGrids by exposing its single grid and its context menu to outside callers.
    /// </summary>
    public class LongTermStrategyTradesControl : UserControl, IHaveGrids
    {
        /// <summary>
        /// Returns the list that the constructor fills with dataGridView1, so it holds exactly that
        /// one grid once construction ends.
        /// </summary>
        public List<DataGridView> DataGrids
        {
            get { return _dataGrids; }
        }

        /// <summary>
        /// This designer menu is attached to both the split container and its lower panel.
        /// Right-clicking the tile area therefore opens the same menu.
        /// </summary>
        public ContextMenuStrip MyContextMenuStrip
        {
            get { return contextMenuStrip1; }
        }

        /// <summary>
        /// The server command is read from global settings and falls back to "ai_long_term". It
        /// selects which long-term data stream is subscribed.
        /// </summary>
        private string _serverCommand = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AI_LONG_TERM"), "AI_LONG_TERM_COMMAND"), "VALUE", "ai_long_term");

        /// <summary>
        /// Set once in the constructor. It is used to build grid columns, record use cases, look up
        /// a symbol's exchange when linking, and create tiles.
        /// </summary>
        private readonly IConnectionMaster _connectionMaster;
        private LayoutManager _layoutManager = LayoutManager.Instance();
        /// <summary>
        /// Starts at the default channel. SetLinkChannel replaces it, and DoSymbolLinking passes it
        /// as the window id of every link it sends.
        /// </summary>
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;

        /// <summary>
        /// Both stay null until SubscribeAiLtUpdates runs. UnsubscribeAiLtUpdates checks the stream
        /// for null before detaching.
        /// </summary>
        private AiLongTermManager _aiLongTermManager;
        private IAiLongTermData _aiLongTermDataMain;

        private readonly string _appNameInternal;

        /// <summary>
        /// Key passed to RowDataHelper to pick the column set for LongTermStrategyTrade.
        /// </summary>
        private const string FORM_TYPE = "LONG_TERM_STRATEGY_TRADES";
        private const string _chartFileName = "DEFAULT_CHART.WTI";

        /// <summary>
        /// GetRowDataFromCSV writes into this list by position 0 to 18, so its order must match the
        /// CSV field mapping there, and it must hold at least 19 entries.
        /// </summary>
        private List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(LongTermStrategyTrade), FORM_TYPE);
        /// <summary>
        /// Bound as the grid's DataSource and also read by position when building tiles. Every
        /// reorder of this list is reflected in both views.
        /// </summary>
        private BindingList<RowData> _rowData = new BindingList<RowData>();
        private List<DataGridView> _dataGrids = new List<DataGridView>();
        /// <summary>
        /// Both dictionaries map each ColumnInfo to the grid column built for it in InstallColumns.
        /// Both are filled with the same pairs.
        /// </summary>
        private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns =
            new Dictionary<ColumnInfo, DataGridViewColumn>();
        private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames =
            new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// InstallColumns seeds the primary key with the "Date" column and the secondary key with
        /// "Symbol". A header double-click replaces the primary key and clears the secondary one.
        /// </summary>
        private ColumnInfo _sortByColumn;
        private ColumnInfo _secondarySortByColumn;
        /// <summary>
        /// False until a header is double-clicked. While true, another double-click on the same
        /// column flips _sortType instead of resetting it to descending.
        /// </summary>
        private bool _localSortEnabled;
        private SortType _sortType;

        /// <summary>
        /// Slot i of _chartsList is the chart hosted inside slot i of _tileList. Cleanup shrinks
        /// both lists together.
        /// </summary>
        private List<Charts> _chartsList = new List<Charts>();
        private List<LongTermStrategyTradeTileControl> _tileList = new List<LongTermStrategyTradeTileControl>();
        /// <summary>
        /// Symbols the user hid from the tile strip. They stay in _rowData and in the grid, and
        /// their count is subtracted wherever the paging code computes how many tiles exist.
        /// </summary>
        private List<string> _removedSymbols = new List<string>();
        /// <summary>
        /// Each entry is one "moved,droppedOn" string. MoveSymbolsInRowData replays them in
        /// insertion order.
        /// </summary>
        private List<string> _movedSymbols = new List<string>();
        /// <summary>
        /// Left offset of the first tile, leaving room for the left scroll arrows.
        /// </summary>
        private const int TILES_MARGIN = 60;
        /// <summary>
        /// Assumed slot width before any tile exists to be measured. CalculateChartsToDisplay also
        /// uses it as the base for scaling the arrow area.
        /// </summary>
        private const int TILES_WIDTH = 260;
        /// <summary>
        /// Position of the first visible tile, counted among the rows that are not hidden. Every
        /// scroll handler clamps it between 0 and the last full-page start.
        /// </summary>
        private int _startTileIndex = 0;
        /// <summary>
        /// Holds 4 until CalculateChartsToDisplay first runs on a resize or a tile refresh.
        /// </summary>
        private int _chartsToDisplay = 4;
        /// <summary>
        /// Before the first tile refresh, resize events only recompute the chart count and build no
        /// tiles.
        /// </summary>
        private bool _chartsFirstLoad = false;

        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first so the labels, picture boxes and grid exist.
        /// InstallColumns also runs before the DataSource is set, so binding finds the custom
        /// columns already in place.
        /// </summary>
        public LongTermStrategyTradesControl()
        {
            InitializeComponent();

            // Uses the first registered connection for this control's whole lifetime.
            _connectionMaster = ConnectionMaster.First;

            _appNameInternal = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.AppConfig, "APP_NAME"), "INTERNAL", "CyleNiaPro");

            // The counts are overlaid on the arrow images by reparenting the labels. Their
            // positions become relative to the picture boxes.
            lblTilesToLeft.Parent = picScrollLeft;
            lblTilesToLeft.Top = 13;
            lblTilesToLeft.Left = 0;

            lblTilesToRight.Parent = picScrollRight;
            lblTilesToRight.Top = 13;
            lblTilesToRight.Left = 0;

            // Registers the grid so that IHaveGrids callers see it.
            _dataGrids.Add(dataGridView1);
            this.InstallColumns();

            // When the global autosize setting is on, the columns stretch to fill the grid width.
            if (GuiEnvironment.autosizeColumns)
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }
            // Turns on double buffering for the grid through an extension method, since frequent
            // full refills redraw the grid.
            dataGridView1.DoubleBuffered(true);
            // SetGridDefaults has already turned off AutoGenerateColumns, so binding uses only the
            // columns installed above.
            dataGridView1.DataSource = _rowData;

            ((ToolStripDropDownMenu)addRemovedSymbolToolStripMenuItem.DropDown).ShowImageMargin = false;
        }

        /// <summary>
        /// Collapsing or showing the grid panel also flips the menu item text, so the text always
        /// names the action the next click performs.
        /// </summary>
        public bool GridPanelCollapsed
        {
            get { return splitContainer1.Panel1Collapsed; }
            set
            {
                splitContainer1.Panel1Collapsed = value;
                showDataGridToolStripMenuItem.Text = splitContainer1.Panel1Collapsed ? "Show Data Grid" : "Hide Data Grid";
            }
        }
        /// <summary>
        /// Passes straight through to the split container's splitter position.
        /// </summary>
        public int GridPanelSplitterDistance
        {
            get { return splitContainer1.SplitterDistance; }
            set { splitContainer1.SplitterDistance = value; }
        }

        /// <summary>
        /// Hides a symbol from the tiles only; the grid row remains. The tiles are rebuilt so the
        /// next visible row moves into the freed slot, and the arrow states are refreshed.
        /// </summary>
        public void RemoveSymbol(string symbol)
        {
            _removedSymbols.Add(symbol);
            AddUpdateStrategyTradeTiles();
            SetScrollButtonsEnabled();
        }

        /// <summary>
        /// Records a drag of one tile onto another and applies it to the shared row order, so both
        /// the grid and the tiles show the new position.
        /// </summary>
        public void MoveSymbol(string symbolMoved, string symbolDroppedOn)
        {
            // The pair is kept only once so that it can be replayed after every sort and refresh.
            // The same pair repeated would be replayed twice.
            if (!_movedSymbols.Contains(symbolMoved + "," + symbolDroppedOn))
            {
                _movedSymbols.Add(symbolMoved + "," + symbolDroppedOn);
            }
            // Replays every stored pair against the current order, not only the new one, and then
            // redraws the tiles from it.
            MoveSymbolsInRowData();

            AddUpdateStrategyTradeTiles();
        }

        /// <summary>
        /// Called after each sort and from MoveSymbol. It rewrites _rowData in place, which the
        /// bound grid picks up through the BindingList change events.
        /// </summary>
        private void MoveSymbolsInRowData()
        {
            foreach (string moveData in _movedSymbols)
            {
                // Each entry is "moved,droppedOn". Splitting at the first comma means a symbol
                // containing a comma would be split wrongly. Entries are replayed in the order
                // they were added, so later moves build on earlier ones.
                string symbolMoved = moveData.Substring(0, moveData.IndexOf(","));
                string symbolDroppedOn = moveData.Substring(moveData.IndexOf(",") + 1);
                MoveSymbolInRowData(symbolMoved, symbolDroppedOn);
            }
        }

        /// <summary>
        /// Finds both symbols by scanning a snapshot of the list. If a symbol occurs more than
        /// once, its last occurrence is used.
        /// </summary>
        private void MoveSymbolInRowData(string symbolMoved, string symbolDroppedOn)
        {

            // The snapshot lets the indexes be found against the order as it was before this move
            // changes it.
            List<RowData> rowDataListUpdated = _rowData.ToList<RowData>();

            int indexMoved = -1;
            RowData dataMoved = null;
            int indexDroppedOn = -1;
            int i = 0;

            foreach (RowData row in rowDataListUpdated)
            {
                if (row.GetSymbol() == symbolMoved)
                {
                    indexMoved = i;
                    dataMoved = row;
                }
                if (row.GetSymbol() == symbolDroppedOn)
                {
                    indexDroppedOn = i;
                }
                i++;
            }

            // Nothing happens if either symbol is absent from the current data. A stale move pair
            // is therefore harmless.
            if (indexMoved >= 0 && indexDroppedOn >= 0)
            {
                // The row is removed first, so when the target was below it, every later index
                // shifts up by one. As a result the row lands just after the target. For example,
                // moving index 1 onto index 3 in A,B,C,D gives A,C,D,B. Moving down a list lands
                // the row before the target instead.
                _rowData.RemoveAt(indexMoved);
                // When the target is above the moved row, removal does not shift it, so the row
                // lands just before the target. For example, moving index 3 onto index 1 in
                // A,B,C,D gives A,D,B,C.
                _rowData.Insert(indexDroppedOn, dataMoved);
            }
        }

        /// <summary>
        /// Gets the stream selected by _serverCommand from the manager singleton and attaches the
        /// update handler before asking the stream to subscribe, so any update the subscription
        /// delivers finds the handler already in place.
        /// </summary>
        public void SubscribeAiLtUpdates()
        {
            _aiLongTermManager = AiLongTermManager.Instance();
            _aiLongTermDataMain = _aiLongTermManager.GetAiLongTermData(_serverCommand);

            // The handler is removed before being added, so calling this twice never doubles the
            // handler.
            _aiLongTermDataMain.AiLongTermUpdateReceived -= AiLongTermData_AiUpdateReceived;
            _aiLongTermDataMain.AiLongTermUpdateReceived += AiLongTermData_AiUpdateReceived;

            _aiLongTermDataMain.SubscribeToUpdates();
        }

        /// <summary>
        /// Does nothing if no stream was obtained. _aiLongTermDataMain is kept after unsubscribing,
        /// so a later subscribe fetches the stream again.
        /// </summary>
        public void UnsubscribeAiLtUpdates()
        {
            if (_aiLongTermDataMain != null)
            {
                _aiLongTermDataMain.AiLongTermUpdateReceived -= AiLongTermData_AiUpdateReceived;
                _aiLongTermDataMain.UnsubscribeToUpdates();
            }
        }

        /// <summary>
        /// Treats each message as a full snapshot: the grid is cleared and refilled, so any row
        /// missing from a message disappears from both views. The steps run in order: refill, sort,
        /// replay moves, then tiles and arrows.
        /// </summary>
        private void AiLongTermData_AiUpdateReceived(IAiLongTermData sender, String csv, String windowId)
        {
            // The first CSV line is the header, and fields are looked up by name. The server's
            // column order can therefore change without breaking the mapping below.
            CsvReader csvReader = new CsvReader(new StringReader(csv), hasHeaders: true);
            // Short rows get empty strings rather than throwing. Empty date fields are then turned
            // into null dates when tiles are built.
            csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
            // The whole message is parsed into a local list before any shared state is touched.
            List<RowData> rowDataList = new List<RowData>();
            while (csvReader.ReadNextRecord())
            {
                RowData rowData = GetRowDataFromCSV(csvReader);
                rowDataList.Add(rowData);
            }
            // Hands the parsed rows to the UI thread, where they replace the bound list's
            // contents.
            UpdateGridRows(rowDataList);
            // The sort runs after UpdateGridRows has been queued with BeginInvoke, but DoSorting
            // uses a blocking Invoke. When this handler runs off the UI thread, the queued refill
            // runs before the sort, because both go through the same message queue.
            DoSorting();

            // Tiles are rebuilt after the sort so that their order follows the sorted and moved
            // grid order.
            AddUpdateStrategyTradeTiles();
            SetScrollButtonsEnabled();
        }

        /// <summary>
        /// Copies the current record into an array and stores each named CSV field under the
        /// internal code of the column at the matching position. Values are kept as raw strings,
        /// and tile code parses them later.
        /// </summary>
        private RowData GetRowDataFromCSV(CsvReader csvReader)
        {
            RowData currentData = null;
            // This is always true for this reader, because it is built with hasHeaders: true. A
            // null result here would be added to the row list unchecked.
            if (csvReader.HasHeaders)
            {
                // The array is sized to the header count, so CopyCurrentRecordTo has room for
                // every field of the record.
                String[] rowValues = new String[csvReader.GetFieldHeaders().Length];
                csvReader.CopyCurrentRecordTo(rowValues);
                currentData = new RowData();

                /*
                 * Field order:
                 * timet,is_long,symbol,type,last,entry_timet,entry_price,total_change,total_change_percent,high,low,previous_high,
                 *  previous_low,previous_high_timet,previous_low_timet,days_profitable,total_days,mfe,mae
                 */

                currentData.Data.Add(_columns[0].InternalCode, rowValues[csvReader.GetFieldIndex("timet")]);
                // The server sends "1" for long positions. Every other value, including empty, is
                // stored as "false". Tile code compares against the string "true".
                currentData.Data.Add(_columns[1].InternalCode, rowValues[csvReader.GetFieldIndex("is_long")] == "1" ? "true" : "false");
                // The remaining fields are copied unchanged. Dates stay as time_t seconds text,
                // and prices and counts stay as text until the tiles read them.
                currentData.Data.Add(_columns[2].InternalCode, rowValues[csvReader.GetFieldIndex("symbol")]);
                currentData.Data.Add(_columns[3].InternalCode, rowValues[csvReader.GetFieldIndex("type")]);
                currentData.Data.Add(_columns[4].InternalCode, rowValues[csvReader.GetFieldIndex("last")]);
                currentData.Data.Add(_columns[5].InternalCode, rowValues[csvReader.GetFieldIndex("entry_timet")]);
                currentData.Data.Add(_columns[6].InternalCode, rowValues[csvReader.GetFieldIndex("entry_price")]);
                currentData.Data.Add(_columns[7].InternalCode, rowValues[csvReader.GetFieldIndex("total_change")]);
                currentData.Data.Add(_columns[8].InternalCode, rowValues[csvReader.GetFieldIndex("total_change_percent")]);
                currentData.Data.Add(_columns[9].InternalCode, rowValues[csvReader.GetFieldIndex("high")]);
                currentData.Data.Add(_columns[10].InternalCode, rowValues[csvReader.GetFieldIndex("low")]);
                currentData.Data.Add(_columns[11].InternalCode, rowValues[csvReader.GetFieldIndex("previous_high")]);
                currentData.Data.Add(_columns[12].InternalCode, rowValues[csvReader.GetFieldIndex("previous_low")]);
                currentData.Data.Add(_columns[13].InternalCode, rowValues[csvReader.GetFieldIndex("previous_high_timet")]);
                currentData.Data.Add(_columns[14].InternalCode, rowValues[csvReader.GetFieldIndex("previous_low_timet")]);
                currentData.Data.Add(_columns[15].InternalCode, rowValues[csvReader.GetFieldIndex("days_profitable")]);
                currentData.Data.Add(_columns[16].InternalCode, rowValues[csvReader.GetFieldIndex("total_days")]);
                currentData.Data.Add(_columns[17].InternalCode, rowValues[csvReader.GetFieldIndex("mfe")]);
                currentData.Data.Add(_columns[18].InternalCode, rowValues[csvReader.GetFieldIndex("mae")]);
                
            }
            return currentData;
        }

        /// <summary>
        /// Replaces, rather than merges, the grid contents with the given rows.
        /// </summary>
        private void UpdateGridRows(List<RowData> rowDataList)
        {
            // CSV updates can arrive off the UI thread. The bound BindingList may only be changed
            // on the UI thread.
            this.BeginInvokeIfRequired(() =>
            {
                // Layout is suspended for the duration of the clear and refill.
                dataGridView1.SuspendLayout();
                // Clearing first means rows from the previous message are never kept.
                this._rowData.Clear();
                foreach (RowData rowData in rowDataList)
                {
                    // Rows are cloned so that the grid never shares instances with the list built
                    // from the CSV.
                    this._rowData.Add(rowData.Clone());
                }
                dataGridView1.ResumeLayout();
            });
        }

        /// <summary>
        /// Called once.  Sets up the table columns.
        /// </summary>
        private void InstallColumns()
        {

            SetGridDefaults();

            // Only the list is copied; the ColumnInfo objects are shared. Setting UseEmptyColor
            // here therefore also changes the entries in _columns.
            List<ColumnInfo> columns = _columns.ToList(); //Create a private list object.
            foreach (ColumnInfo foo in columns)
                foo.UseEmptyColor = false; // This looks funny in the gray color.

            //
            // Build the table from the column names.
            //
            foreach (ColumnInfo col in columns)
            {
                // Each column is built by DataCell from its column info, without a symbol-plus
                // layout.
                DataGridViewColumn column = DataCell.GetColumn(col, _connectionMaster, this,
                    null, false, this.CreateGraphics(), this.Font, DataCell.SymbolPlusLayoutType.NoLayout);

                // These internal codes pick the default sort keys. If either column is absent, its
                // key stays null and DoSorting behaves accordingly.
                if (col.InternalCode == "Date")
                {
                    _sortByColumn = col;
                }

                if (col.InternalCode == "Symbol")
                {
                    _secondarySortByColumn = col;
                }
                column.DefaultCellStyle.WrapMode = DataGridViewTriState.False;

                SetHeaderCellDefaults(column.HeaderCell);

                // The same grid column is recorded in both lookups before it is added to the grid.
                _dataGridViewColumns.Add(col, column);
                _dataGridViewColumnsNames.Add(col, column);
                // Grid columns appear in the same order as _columns.
                dataGridView1.Columns.Add(column);
            }
        }

        /// <summary>
        /// Sets default grid properties.
        /// </summary>
        private void SetGridDefaults()
        {
            // The columns are the ones built from the column infos alone, none for RowData's
            // properties.
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            // Cells can only be changed from code; users cannot edit them.
            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView1.GridColor = Color.FromArgb(55, 55, 55);
            dataGridView1.RowTemplate.DefaultCellStyle.Padding = new Padding(0);
            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dataGridView1.RowTemplate.DefaultCellStyle.BackColor = Color.Black;
            dataGridView1.RowTemplate.DefaultCellStyle.ForeColor = Color.White;
            dataGridView1.DefaultCellStyle.SelectionBackColor = Color.FromArgb(79, 79, 79);
            dataGridView1.BackgroundColor = Color.FromArgb(1, 53, 79);
            dataGridView1.EnableHeadersVisualStyles = false;
            // Multi-select matters in DoSortingWithSecondary, which deselects rows that were not
            // selected before the sort only when this is on.
            dataGridView1.MultiSelect = true;
            // Users may drag column headers to reorder the columns.
            dataGridView1.AllowUserToOrderColumns = true;

            // The selection mode depends on a global setting read at this point.
            ChooseRowSelect();
        }

        /// <summary>
        /// FullRowSelect is used when the global highlight setting is on, and CellSelect otherwise.
        /// </summary>
        private void ChooseRowSelect()
        {
            if (GuiEnvironment.HighlightGridRow)
            {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            else
            {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            }
        }


        /// <summary>
        /// Sets default header cell style.
        /// Assumes a "Simple3DHeader".
        /// </summary>
        /// <param name="headerCell">existing Simple3DHeader</param>
        private void SetHeaderCellDefaults(DataGridViewHeaderCell headerCell)
        {
            // Only Simple3DHeader cells get the custom background. Every header cell still gets
            // the wrap and colour style below.
            Simple3DHeader headerCellEx = headerCell as Simple3DHeader;
            if (null != headerCellEx)
            {
                headerCellEx.BackGroundColor =
                        Color.FromArgb(70, 88, 75);
            }
            headerCell.Style.WrapMode = DataGridViewTriState.True;
            headerCell.Style.BackColor =
                Color.FromArgb(70, 88, 75);
            headerCell.Style.ForeColor =
                Color.FromArgb(255, 255, 206);
        }

        /// <summary>
        /// Fills tile slots 0, 1, 2 and so on from the visible rows starting at the scroll
        /// position. A slot is updated in place when it already has a tile, and a new tile is
        /// created otherwise. Slots left over afterwards are disposed. forceChartUpdates affects
        /// only updated slots, because new tiles always load their chart.
        /// </summary>
        public void AddUpdateStrategyTradeTiles(bool forceChartUpdates = false)
        {
            // The chart settings XML is read before marshalling to the UI thread and shared by
            // every new tile.
            XmlNode primitiveChartSettingsXml = Charts.GetPrimitiveSettingsXml();
            this.BeginInvokeIfRequired(() =>
            {
                // Serves both as the slot index of the next tile and as the number of tiles filled
                // so far.
                int chartCt = 0;

                int removedSymbols = 0;
                // Removed symbols at or before the scroll start are counted, so that the first
                // visible index skips past them. For example, with start 2 and one hidden symbol
                // among rows 0 to 2, drawing starts at row 3.
                for (int i = 0; i <= _startTileIndex; i++)
                {
                    // Guards the scan when the scroll start lies past the end of the list.
                    if (i < _rowData.Count)
                    {
                        RowData rowDataBefore = _rowData[i];
                        if (_removedSymbols.Contains(rowDataBefore.GetSymbol()))
                        {
                            removedSymbols++;
                        }
                    }
                }


                // Rows that are hidden after this start point are skipped in the loop below
                // without using a slot.
                for (int i = _startTileIndex + removedSymbols; i < _rowData.Count; i++)
                {

                    RowData rowData = _rowData[i];
                    // Hidden symbols get no tile.
                    if (!_removedSymbols.Contains(rowData.GetSymbol()))
                    {
                        // Charts to display are recomputed on every visible row, because adding
                        // the first tile changes the measured tile width used by the calculation.
                        CalculateChartsToDisplay();
                        // Tiles are reused by slot position. New controls are created only when
                        // there are more visible rows than existing tiles.
                        if (chartCt >= _chartsList.Count)
                        {
                            // Since chartCt grows by one per tile and creation appends to both
                            // lists, chartCt equals the list count whenever a tile is created.
                            AddStrategyTradeTile(rowData, primitiveChartSettingsXml, chartCt);
                        }
                        else
                        {
                            // An existing slot is reused, even if it now shows a different symbol.
                            UpdateStrategyTradeTile(rowData, chartCt, forceChartUpdates);
                        }
                        chartCt++;
                        // Stops once the page is full. With 10 visible rows and 4 charts per page,
                        // at most 4 tiles are filled.
                        if (chartCt >= _chartsToDisplay)
                        {
                            break;
                        }
                    }
                }

                // Slots past those filled now are disposed, for example after a resize narrows the
                // window or fewer visible rows remain.
                if (chartCt < _chartsList.Count)
                {
                    // Everything from slot chartCt onward is disposed, so after a refresh the
                    // lists hold exactly chartCt tiles.
                    Cleanup(chartCt);
                }
                // This marks that tiles exist, so that resize events may rebuild them from then
                // on.
                _chartsFirstLoad = true;

            });
        }

        /// <summary>
        /// Builds one tile and its chart for the given row, places it at the slot's position, and
        /// appends both to the parallel lists. Dates are turned from time_t text into DateTime
        /// values, with empty text becoming null.
        /// </summary>
        private void AddStrategyTradeTile(RowData rowData, XmlNode chartDefinition, int chartCt)
        {
            DateTime? tradeDate = null;
            string date = rowData.GetAsString("Date", "");
            if (!string.IsNullOrEmpty(date))
            {
                // Dates arrive as Unix time_t seconds. Empty means no date, and non-numeric text
                // throws.
                tradeDate = ServerFormats.FromTimeT(Convert.ToInt64(date));
            }

            DateTime? prevHighDate = null;
            string prevHighDateString = rowData.GetAsString("PreviousHighDate", "");
            if (!string.IsNullOrEmpty(prevHighDateString))
            {
                prevHighDate = ServerFormats.FromTimeT(Convert.ToInt64(prevHighDateString));
            }

            DateTime? prevLowDate = null;
            string prevLowDateString = rowData.GetAsString("PreviousLowDate", "");
            if (!string.IsNullOrEmpty(prevLowDateString))
            {
                prevLowDate = ServerFormats.FromTimeT(Convert.ToInt64(prevLowDateString));
            }


            DateTime? entryDate = null;
            string entryDateString = rowData.GetAsString("EntryDate", "");
            if (!string.IsNullOrEmpty(entryDateString))
            {
                entryDate = ServerFormats.FromTimeT(Convert.ToInt64(entryDateString));
            }

            // Prices and changes are read as doubles, defaulting to 0, and cast to decimal.
            // Direction is true only when the stored Long text is "true".
            var tile = new LongTermStrategyTradeTileControl(
                                                            this,
                                                            _connectionMaster,
                                                            rowData,
                                                            rowData.GetSymbol(""),
                                                            rowData.GetCompanyName(""),
                                                            rowData.GetAsString("Type", ""),
                                                            tradeDate,
                                                            (decimal)rowData.GetAsDouble("High", 0),
                                                            (decimal)rowData.GetAsDouble("Low", 0),
                                                            (decimal)rowData.GetAsDouble("PreviousHigh", 0),
                                                            (decimal)rowData.GetAsDouble("PreviousLow", 0),
                                                            prevHighDate,
                                                            prevLowDate,
                                                            entryDate,
                                                            (decimal)rowData.GetAsDouble("EntryPrice", 0),
                                                            (decimal)rowData.GetAsDouble("Last", 0),
                                                            rowData.GetAsInt("DaysProfitable").Value,
                                                            rowData.GetAsInt("TotalDays").Value,
                                                            (decimal)rowData.GetAsDouble("TotalChange", 0),
                                                            (decimal)rowData.GetAsDouble("TotalChangePercent", 0),
                                                            rowData.GetAsString("Long", "") == "true"
                                                            );

            // Every tile shares the same vertical position, 10 px from the top of the panel.
            tile.Top = 10;
            // Tiles sit side by side with a left margin for the scroll arrows, the measured tile
            // width plus 9 apart, as CalculateChartsToDisplay counts them (the tile scales with its
            // font). For example, with a 251 tile slot 2 is at 2*260+60 = 580.
            tile.Left = (tile.Width + 9) * chartCt + TILES_MARGIN;

            tile.GetCompanyName();

            // The chart is a snapshot view, zoomed to the trade's entry date, with AI data shown.
            var chartSettings = new PrimitiveChartSettings()
            {
                SnapshotMode = true,
                TotalBarCount = TILES_MARGIN,
                PaddingBarPercent = 0.33,
                ZoomChartTime = entryDate,
                IsAIDataEnabled = true
            };

            var tempChart = new Charts(GuiEnvironment.FindConnectionMaster(""), chartSettings, null);
            // The chart is a form, and WinForms only allows a form to be placed inside another
            // control when it is not top level.
            tempChart.TopLevel = false;
            tempChart.Size = new Size(251, 190);

            tempChart.Top = 0;
            tempChart.Left = 7;
            tempChart.SetSnapToGrid(false);

            // Docking fills the tile's chart panel, which overrides the size and position set just
            // above.
            tempChart.Dock = DockStyle.Fill;
            tile.ChartPanel.Controls.Add(tempChart);

            // Shared chart settings are applied when they could be read; otherwise the chart keeps
            // the settings built above.
            if (chartDefinition != null)
            {
                //Restore Chart Settings
                tempChart.Restore(chartDefinition, false, false);
            }

            // The chart does not take part in symbol linking and is drawn without a border.
            tempChart.LinkEnabled = false;
            tempChart.FormBorderStyle = FormBorderStyle.None;

            // The tile is added to the panel before the chart's symbol is set.
            this.splitContainer1.Panel2.Controls.Add(tile);

            //This must be called at the end.
            tempChart.SetTheSymbol(rowData.GetSymbol(""), AddAIFields(rowData));

            // _chartsList and _tileList are kept parallel by index. Slot i's chart lives in slot
            // i's tile.
            _chartsList.Add(tempChart);
            // The chart and the tile are appended at the same index.
            _tileList.Add(tile);
        }

        /// <summary>
        /// Refreshes an existing slot with a new row. Every figure is rewritten on each call, while
        /// the company lookup and chart reload happen only when needed.
        /// </summary>
        private void UpdateStrategyTradeTile(RowData rowData, int chartCt, bool forceChartUpdate)
        {
            // Callers pass only slot indexes below the list count, so this indexer stays in range.
            LongTermStrategyTradeTileControl tileControl = _tileList[chartCt];
            if (tileControl != null)
            {
                // The company name and the chart are reloaded only when the symbol in the slot
                // changed. Otherwise only the figures are refreshed.
                bool symbolChanged = (rowData.GetSymbol("") != tileControl.Symbol);

                // Dates are parsed the same way as in AddStrategyTradeTile; empty text leaves the
                // date null.
                DateTime? tradeDate = null;
                string date = rowData.GetAsString("Date", "");
                if (!string.IsNullOrEmpty(date))
                {
                    tradeDate = ServerFormats.FromTimeT(Convert.ToInt64(date));
                }

                DateTime? prevHighDate = null;
                string prevHighDateString = rowData.GetAsString("PreviousHighDate", "");
                if (!string.IsNullOrEmpty(prevHighDateString))
                {
                    prevHighDate = ServerFormats.FromTimeT(Convert.ToInt64(prevHighDateString));
                }

                DateTime? prevLowDate = null;
                string prevLowDateString = rowData.GetAsString("PreviousLowDate", "");
                if (!string.IsNullOrEmpty(prevLowDateString))
                {
                    prevLowDate = ServerFormats.FromTimeT(Convert.ToInt64(prevLowDateString));
                }

                DateTime? entryDate = null;
                string entryDateString = rowData.GetAsString("EntryDate", "");
                if (!string.IsNullOrEmpty(entryDateString))
                {
                    entryDate = ServerFormats.FromTimeT(Convert.ToInt64(entryDateString));
                }

                // The tile's row is replaced on every refresh, including when the symbol is
                // unchanged.
                tileControl.RowData = rowData;

                // A new symbol in this slot needs a new company name lookup.
                if (symbolChanged)
                {
                    tileControl.Symbol = rowData.GetSymbol("");
                    tileControl.Company = rowData.GetCompanyName("");
                    tileControl.GetCompanyName();
                }



                tileControl.TradeType = rowData.GetAsString("Type", "");
                tileControl.TradeDate = tradeDate;
                tileControl.High = (decimal)rowData.GetAsDouble("High", 0);
                tileControl.Low = (decimal)rowData.GetAsDouble("Low", 0);
                tileControl.PrevHigh = (decimal)rowData.GetAsDouble("PreviousHigh", 0);
                tileControl.PrevLow = (decimal)rowData.GetAsDouble("PreviousLow", 0);
                tileControl.PrevHighDate = prevHighDate;
                tileControl.PrevLowDate = prevLowDate;
                tileControl.EntryDate = entryDate;
                tileControl.Price = (decimal)rowData.GetAsDouble("EntryPrice", 0);
                tileControl.Last = (decimal)rowData.GetAsDouble("Last", 0);
                tileControl.DaysProfitable = rowData.GetAsInt("DaysProfitable").Value;
                tileControl.TotalDays = rowData.GetAsInt("TotalDays").Value;
                tileControl.TotalChange = (decimal)rowData.GetAsDouble("TotalChange", 0);
                tileControl.TotalChangePercent = (decimal)rowData.GetAsDouble("TotalChangePercent", 0);
                tileControl.Long = rowData.GetAsString("Long", "") == "true";

                // The chart at the same index belongs to this tile.
                var chart = _chartsList[chartCt];

                // Charts are reloaded only on a symbol change or when forced, which avoids
                // refetching data on every update.
                if ((symbolChanged || forceChartUpdate) && chart != null && !chart.IsDisposed)
                {
                    // The zoom date is set before the symbol, so that loading the new symbol uses
                    // the new entry date. After that, the AI data is pushed to the chart.
                    chart.SetSetPrimitiveModeZoomToDate(entryDate);
                    chart.SetTheSymbol(rowData.GetSymbol(""), AddAIFields(rowData));
                    chart.PopulateAiDataToChart();
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It sorts by both keys while the secondary key is
        /// set, by the primary key alone once a header sort has cleared it, and replays the drag
        /// moves in every case, including when there is no sort key.
        /// </summary>
        private void DoSorting()
        {
            this.InvokeIfRequired(() =>
            {
                if (_sortByColumn != null)
                {
                    if (_secondarySortByColumn != null)
                    {
                        DoSortingWithSecondary(dataGridView1, _rowData,
                                                _sortByColumn, _secondarySortByColumn, _sortType);
                    }
                    else
                    {
                        RowDataHelper.DoSorting(dataGridView1, _rowData,
                                                _sortByColumn, _sortType);
                    }
                }

                // The user's drag reorders are replayed on top of the sorted order. They therefore
                // survive each server update.
                MoveSymbolsInRowData();
            });
        }


        /// <summary>
        /// Sorts the bound list in place by a numeric primary key and a text secondary key, while
        /// keeping the grid's scroll position and its selected row objects.
        /// </summary>
        private static void DoSortingWithSecondary(DataGridView dataGridView, BindingList<RowData> rowDatas,
            ColumnInfo sortByColumn, ColumnInfo secondarySortByColumn,  SortType sortType)
        {
            // A copy is taken so the sort can read the rows while the bound list is overwritten in
            // place.
            List<RowData> list = rowDatas.ToList<RowData>();
            dataGridView.SuspendLayout();
            // Both scroll indexes are -1 when the grid shows no rows or columns. The restore steps
            // below skip that case.
            int rowIndex = dataGridView.FirstDisplayedScrollingRowIndex;
            int columnIndex = dataGridView.FirstDisplayedScrollingColumnIndex;
            // The selection is remembered by row object, because sorting changes row indexes.
            HashSet<RowData> alreadySelected = new HashSet<RowData>();
            // Selection is captured only when there are rows to select.
            if (rowDatas.Count > 0)
            {
                foreach (DataGridViewRow result in dataGridView.SelectedRows)
                {
                    if (result.DataBoundItem == null)
                        continue;
                    RowData resultData = result.DataBoundItem as RowData;
                    if (null == resultData)
                        continue;
                    alreadySelected.Add(resultData);
                }
            }

            //sorting happens here
            if (0 < list.Count)
            {
                int i = 0;
                // SortRows returns a new ordered list, so writing into the bound list does not
                // disturb the sequence being enumerated.
                foreach (var foo in SortRows(list, sortByColumn, secondarySortByColumn, sortType))
                {
                    // Rows are assigned in place rather than by clearing, so the grid binding and
                    // the scroll position survive.
                    rowDatas[i] = foo;
                    ++i;
                }
                // The sorted list is the same length, so in practice this loop removes nothing.
                for (; i < rowDatas.Count; ++i)
                    rowDatas.RemoveAt(i);
            }
            else
            {
                // An empty source leaves an empty bound list.
                rowDatas.Clear();
            }

            // Every row is repainted and its selection is restored by object identity. When
            // MultiSelect is off, rows that were not selected before keep their current state.
            foreach (DataGridViewRow result in dataGridView.Rows)
            {
                dataGridView.InvalidateRow(result.Index);
                RowData myRowData = result.DataBoundItem as RowData;
                if (alreadySelected.Contains(myRowData))
                {
                    result.Selected = true;
                }
                else if (dataGridView.MultiSelect)
                {
                    result.Selected = false;
                }
            }
            // The horizontal scroll position is put back first, then the vertical one.
            if (columnIndex != -1) dataGridView.FirstDisplayedScrollingColumnIndex = columnIndex;
            if (rowIndex != -1)
            {
                // Setting the first displayed row can throw when the grid cannot scroll, for
                // example when it is too small. The old scroll position is then dropped.
                try
                {
                    dataGridView.FirstDisplayedScrollingRowIndex = rowIndex;
                }
                catch (System.InvalidOperationException foo)
                {
                    // The exception is consumed and no further action is taken.
                    foo.ToString(); // Not sure what else to do.
                }
            }
            dataGridView.ResumeLayout();
        }

        /// <summary>
        /// Orders the rows by the primary column's value parsed as a number, then by the secondary
        /// column's text using the default string comparer.
        /// </summary>
        private static List<RowData> SortRows(List<RowData> rows, ColumnInfo sortColumnInfo, ColumnInfo secondarySortColumnInfo, SortType sortType)
        {
            // Without both columns the rows are returned unsorted.
            if ((null == sortColumnInfo) || (null == secondarySortColumnInfo)) return rows;
            // For example, primary values "5", "abc" and "9" sort descending as 9, 5, then abc.
            if (sortType == SortType.Descending)
            {
                // Unparsable values are pushed to the end in both directions: -infinity when
                // descending, +infinity when ascending. Ties are then broken by the secondary
                // column's text.
                return rows.OrderByDescending(x => RowDataHelper.ParseRowElementValue((x.Data[sortColumnInfo.WireName]).ToString(), Double.NegativeInfinity))
                       .ThenBy(y=>(y.Data[secondarySortColumnInfo.WireName]).ToString()).ToList();
            }
            // Ascending, the same values "5", "abc" and "9" give 5, 9, then abc.
            return rows.OrderBy(x => RowDataHelper.ParseRowElementValue((x.Data[sortColumnInfo.WireName]).ToString(), Double.PositiveInfinity))
                       .ThenBy(y=>(y.Data[secondarySortColumnInfo.WireName]).ToString()).ToList();
        }

        /// <summary>
        /// A double-click on a data row links its symbol, unless single-click linking is
        /// configured. A double-click on a header changes the sort.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The selection is cleared before either action.
            dataGridView1.ClearSelection();

            int rowIndex = e.RowIndex;
            if (rowIndex != -1)
            {
                // The integration setting picks whether a single click or a double click links the
                // symbol. The single-click case is handled in CellClick.
                if (!GuiEnvironment.IntegrationSupportSingleClick)
                {
                    // e.RowIndex is used directly as an index into the bound list. This relies on
                    // the grid not being sorted separately from _rowData.
                    RowData rowData = _rowData[rowIndex];
                    this.DoSymbolLinking(rowData);
                }
            }
            else
            {
                // A header double-click, where the row index is -1, sorts by that column.
                Column column = (Column)dataGridView1.Columns[e.ColumnIndex];
                if (null != column && null != column.ColumnInfo)
                {
                    // Each header sort is recorded as a use case named after the column's internal
                    // code.
                    GuiEnvironment.RecordUseCase("AI.LongTermStrategyTrades.Sort."
                                                 + column.ColumnInfo.InternalCode,
                                                 _connectionMaster.SendManager);
                    // Clicking a new column always starts descending. Clicking the same column
                    // again toggles the direction.
                    if (_sortByColumn == null || _sortByColumn != column.ColumnInfo)
                    {
                        // For example, the first double-click on a column sorts it descending, the
                        // second ascending, and the third descending again. Switching to another
                        // column starts over at descending.
                        _localSortEnabled = false;
                    }
                    _sortByColumn = column.ColumnInfo;
                    if (!_localSortEnabled)
                    {
                        _sortType = SortType.Descending;
                    }
                    else
                    {
                        if (_sortType == SortType.Ascending)
                        {
                            _sortType = SortType.Descending;
                        }
                        else
                        {
                            _sortType = SortType.Ascending;
                        }
                    }

                    _localSortEnabled = true;
                    // A user-chosen sort drops the symbol tiebreak. Later updates then sort
                    // through RowDataHelper on this column only.
                    _secondarySortByColumn = null;

                    // This path sorts through RowDataHelper directly and does not replay the drag
                    // moves. They are replayed the next time DoSorting runs after an update.
                    RowDataHelper.DoSorting(dataGridView1, _rowData,
                                            _sortByColumn, _sortType);
                     // The column headers are refreshed to reflect the new sort column.
                     RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                    // Tiles and arrows are refreshed so that the tile order follows the new grid
                    // order.
                    AddUpdateStrategyTradeTiles();
                    SetScrollButtonsEnabled();
                }
            }
        }

        /// <summary>
        /// Returns a copy of the row with chart and linking markers added: a trade flag, an
        /// AI-trade flag, the parsed entry time (null when empty) and a long flag. Keys already
        /// present in the row are kept unchanged.
        /// </summary>
        private RowData AddAIFields(RowData rowData)
        {
            DateTime? entryDate = null;
            string entryDateString = rowData.GetAsString("EntryDate", "");
            if (!string.IsNullOrEmpty(entryDateString))
            {
                entryDate = ServerFormats.FromTimeT(Convert.ToInt64(entryDateString));
            }

            // The clone keeps the caller's row, which is often the bound grid row, unchanged.
            RowData ret = rowData.Clone();

            // The AI trade markers are added to a copy only when absent. The grid row itself is
            // never changed.
            if (!ret.Data.ContainsKey("IS_TRADE")) ret.Data.Add("IS_TRADE", 1.0);
            // The two flags are stored with different numeric types, 1.0 as a double and 1 as an
            // int.
            if (!ret.Data.ContainsKey("IS_AI_TRADE")) ret.Data.Add("IS_AI_TRADE", 1);
            if (!ret.Data.ContainsKey("EntryTime")) ret.Data.Add("EntryTime", entryDate);
            // The long flag is true only when the stored text is exactly "true".
            if (!ret.Data.ContainsKey("IsLong")) ret.Data.Add("IsLong", rowData.GetAsString("Long") == "true");

            return ret;
        }

        /// <summary>
        /// Sends the row's symbol to the external link channel. A null row, or a row whose symbol
        /// is empty, sends nothing.
        /// </summary>
        public void DoSymbolLinking(RowData rowData)
        {
            if (null != rowData)
            {
                string symbol = rowData.GetSymbol("");
                // Rows without a symbol are not linked.
                if (string.Empty != symbol)
                {
                    // From here on, the clone with the AI markers is recorded and sent.
                    rowData = AddAIFields(rowData);
                    RecordExternalLinkUseCase(rowData);
                    // The symbol is logged before it is sent.
                    GuiEnvironment.LogMessage("[LongTermStrategyTradesControl] Symbol Linking on " + symbol);

                    // When the exchange is unknown, an empty exchange is sent.
                    string exchange = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";
                    // The message carries the link channel and the dock window id of the parent
                    // form, so that receivers can tell which window it came from.
                    GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, windowId: _linkChannel, dockWindowId: GuiEnvironment.GetDockWindowID(ParentForm));
                }
            }
        }

        /// <summary>
        /// Records the link under the use-case name "AILongTermTradesList".
        /// </summary>
        private void RecordExternalLinkUseCase(RowData rowData)
        {
            GuiEnvironment.RecordExternalLinkingUseCase(rowData, "AILongTermTradesList", _connectionMaster.SendManager);
        }

        /// <summary>
        /// Only links sent after this call use the new channel.
        /// </summary>
        public void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
        }

        /// <summary>
        /// Disposes the designer component container and then lets the base class release the
        /// control, together with its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LongTermStrategyTradesControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.clearRemovedSymbolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addRemovedSymbolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDataGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.lblTilesToRight = new System.Windows.Forms.Label();
            this.lblTilesToLeft = new System.Windows.Forms.Label();
            this.picScrollRight = new System.Windows.Forms.PictureBox();
            this.picScrollEnd = new System.Windows.Forms.PictureBox();
            this.picScrollBeginning = new System.Windows.Forms.PictureBox();
            this.picScrollLeft = new System.Windows.Forms.PictureBox();
            this.btnScrollEnd = new System.Windows.Forms.Button();
            this.btnScrollBeginning = new System.Windows.Forms.Button();
            this.btnScrollRight = new System.Windows.Forms.Button();
            this.btnScrollLeft = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollEnd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollBeginning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.ContextMenuStrip = this.contextMenuStrip1;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(4)))), ((int)(((byte)(47)))), ((int)(((byte)(70)))));
            this.splitContainer1.Panel2.ContextMenuStrip = this.contextMenuStrip1;
            this.splitContainer1.Panel2.Controls.Add(this.lblTilesToRight);
            this.splitContainer1.Panel2.Controls.Add(this.lblTilesToLeft);
            this.splitContainer1.Panel2.Controls.Add(this.picScrollRight);
            this.splitContainer1.Panel2.Controls.Add(this.picScrollEnd);
            this.splitContainer1.Panel2.Controls.Add(this.picScrollBeginning);
            this.splitContainer1.Panel2.Controls.Add(this.picScrollLeft);
            this.splitContainer1.Panel2.Controls.Add(this.btnScrollEnd);
            this.splitContainer1.Panel2.Controls.Add(this.btnScrollBeginning);
            this.splitContainer1.Panel2.Controls.Add(this.btnScrollRight);
            this.splitContainer1.Panel2.Controls.Add(this.btnScrollLeft);
            this.splitContainer1.Size = new System.Drawing.Size(743, 348);
            this.splitContainer1.SplitterDistance = 119;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.Resize += new System.EventHandler(this.splitContainer1_Resize);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearRemovedSymbolsToolStripMenuItem,
            this.addRemovedSymbolToolStripMenuItem,
            this.showDataGridToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(178, 70);
            // 
            // clearRemovedSymbolsToolStripMenuItem
            // 
            this.clearRemovedSymbolsToolStripMenuItem.Name = "clearRemovedSymbolsToolStripMenuItem";
            this.clearRemovedSymbolsToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.clearRemovedSymbolsToolStripMenuItem.Text = "Clear Removed Symbols";
            this.clearRemovedSymbolsToolStripMenuItem.Click += new System.EventHandler(this.clearRemovedSymbolsToolStripMenuItem_Click);
            // 
            // addRemovedSymbolToolStripMenuItem
            // 
            this.addRemovedSymbolToolStripMenuItem.Name = "addRemovedSymbolToolStripMenuItem";
            this.addRemovedSymbolToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.addRemovedSymbolToolStripMenuItem.Text = "Add Removed Symbol";
            this.addRemovedSymbolToolStripMenuItem.DropDownOpening += new System.EventHandler(this.addRemovedSymbolToolStripMenuItem_DropDownOpening);
            // 
            // showDataGridToolStripMenuItem
            // 
            this.showDataGridToolStripMenuItem.Name = "showDataGridToolStripMenuItem";
            this.showDataGridToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.showDataGridToolStripMenuItem.Text = "Show Data Grid";
            this.showDataGridToolStripMenuItem.Click += new System.EventHandler(this.showDataGridToolStripMenuItem_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(743, 119);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            // 
            // lblTilesToRight
            // 
            this.lblTilesToRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTilesToRight.BackColor = System.Drawing.Color.Transparent;
            this.lblTilesToRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTilesToRight.ForeColor = System.Drawing.Color.White;
            this.lblTilesToRight.Location = new System.Drawing.Point(690, 117);
            this.lblTilesToRight.Name = "lblTilesToRight";
            this.lblTilesToRight.Size = new System.Drawing.Size(47, 13);
            this.lblTilesToRight.TabIndex = 9;
            this.lblTilesToRight.Text = "0";
            this.lblTilesToRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTilesToRight.Click += new System.EventHandler(this.lblTilesToRight_Click);
            // 
            // lblTilesToLeft
            // 
            this.lblTilesToLeft.BackColor = System.Drawing.Color.Transparent;
            this.lblTilesToLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTilesToLeft.ForeColor = System.Drawing.Color.White;
            this.lblTilesToLeft.Location = new System.Drawing.Point(5, 117);
            this.lblTilesToLeft.Name = "lblTilesToLeft";
            this.lblTilesToLeft.Size = new System.Drawing.Size(47, 13);
            this.lblTilesToLeft.TabIndex = 8;
            this.lblTilesToLeft.Text = "0";
            this.lblTilesToLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTilesToLeft.Click += new System.EventHandler(this.lblTilesToLeft_Click);
            // 
            // picScrollRight
            // 
            this.picScrollRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picScrollRight.BackColor = System.Drawing.Color.Transparent;
            this.picScrollRight.Image = ((System.Drawing.Image)(resources.GetObject("picScrollRight.Image")));
            this.picScrollRight.Location = new System.Drawing.Point(690, 104);
            this.picScrollRight.Name = "picScrollRight";
            this.picScrollRight.Size = new System.Drawing.Size(50, 40);
            this.picScrollRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picScrollRight.TabIndex = 7;
            this.picScrollRight.TabStop = false;
            this.picScrollRight.Click += new System.EventHandler(this.picScrollRight_Click);
            // 
            // picScrollEnd
            // 
            this.picScrollEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picScrollEnd.BackColor = System.Drawing.Color.Transparent;
            this.picScrollEnd.Image = ((System.Drawing.Image)(resources.GetObject("picScrollEnd.Image")));
            this.picScrollEnd.Location = new System.Drawing.Point(690, 150);
            this.picScrollEnd.Name = "picScrollEnd";
            this.picScrollEnd.Size = new System.Drawing.Size(50, 40);
            this.picScrollEnd.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picScrollEnd.TabIndex = 6;
            this.picScrollEnd.TabStop = false;
            this.picScrollEnd.Click += new System.EventHandler(this.picScrollEnd_Click);
            // 
            // picScrollBeginning
            // 
            this.picScrollBeginning.BackColor = System.Drawing.Color.Transparent;
            this.picScrollBeginning.Image = ((System.Drawing.Image)(resources.GetObject("picScrollBeginning.Image")));
            this.picScrollBeginning.Location = new System.Drawing.Point(3, 150);
            this.picScrollBeginning.Name = "picScrollBeginning";
            this.picScrollBeginning.Size = new System.Drawing.Size(50, 40);
            this.picScrollBeginning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picScrollBeginning.TabIndex = 5;
            this.picScrollBeginning.TabStop = false;
            this.picScrollBeginning.Click += new System.EventHandler(this.picScrollBeginning_Click);
            // 
            // picScrollLeft
            // 
            this.picScrollLeft.BackColor = System.Drawing.Color.Transparent;
            this.picScrollLeft.Image = ((System.Drawing.Image)(resources.GetObject("picScrollLeft.Image")));
            this.picScrollLeft.Location = new System.Drawing.Point(3, 104);
            this.picScrollLeft.Name = "picScrollLeft";
            this.picScrollLeft.Size = new System.Drawing.Size(50, 40);
            this.picScrollLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picScrollLeft.TabIndex = 4;
            this.picScrollLeft.TabStop = false;
            this.picScrollLeft.Click += new System.EventHandler(this.picScrollLeft_Click);
            // 
            // btnScrollEnd
            // 
            this.btnScrollEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnScrollEnd.Enabled = false;
            this.btnScrollEnd.Location = new System.Drawing.Point(708, 32);
            this.btnScrollEnd.Name = "btnScrollEnd";
            this.btnScrollEnd.Size = new System.Drawing.Size(32, 23);
            this.btnScrollEnd.TabIndex = 3;
            this.btnScrollEnd.Text = ">>";
            this.btnScrollEnd.UseVisualStyleBackColor = true;
            this.btnScrollEnd.Visible = false;
            this.btnScrollEnd.Click += new System.EventHandler(this.btnScrollEnd_Click);
            // 
            // btnScrollBeginning
            // 
            this.btnScrollBeginning.Enabled = false;
            this.btnScrollBeginning.Location = new System.Drawing.Point(3, 32);
            this.btnScrollBeginning.Name = "btnScrollBeginning";
            this.btnScrollBeginning.Size = new System.Drawing.Size(30, 23);
            this.btnScrollBeginning.TabIndex = 2;
            this.btnScrollBeginning.Text = "<<";
            this.btnScrollBeginning.UseVisualStyleBackColor = true;
            this.btnScrollBeginning.Visible = false;
            this.btnScrollBeginning.Click += new System.EventHandler(this.btnScrollBeginning_Click);
            // 
            // btnScrollRight
            // 
            this.btnScrollRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnScrollRight.Enabled = false;
            this.btnScrollRight.Location = new System.Drawing.Point(708, 3);
            this.btnScrollRight.Name = "btnScrollRight";
            this.btnScrollRight.Size = new System.Drawing.Size(32, 23);
            this.btnScrollRight.TabIndex = 1;
            this.btnScrollRight.Text = ">";
            this.btnScrollRight.UseVisualStyleBackColor = true;
            this.btnScrollRight.Visible = false;
            this.btnScrollRight.Click += new System.EventHandler(this.btnScrollRight_Click);
            // 
            // btnScrollLeft
            // 
            this.btnScrollLeft.Enabled = false;
            this.btnScrollLeft.Location = new System.Drawing.Point(3, 3);
            this.btnScrollLeft.Name = "btnScrollLeft";
            this.btnScrollLeft.Size = new System.Drawing.Size(30, 23);
            this.btnScrollLeft.TabIndex = 0;
            this.btnScrollLeft.Text = "<";
            this.btnScrollLeft.UseVisualStyleBackColor = true;
            this.btnScrollLeft.Visible = false;
            this.btnScrollLeft.Click += new System.EventHandler(this.btnScrollLeft_Click);
            // 
            // LongTermStrategyTradesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Name = "LongTermStrategyTradesControl";
            this.Size = new System.Drawing.Size(743, 348);
            this.Resize += new System.EventHandler(this.LongTermStrategyTradesControl_Resize);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollEnd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollBeginning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picScrollLeft)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Designer-created controls. The picture boxes are the scroll arrows users see. The four
        /// buttons are created hidden and disabled, and SetScrollButtonsEnabled does not change
        /// them.
        /// </summary>
        private SplitContainer splitContainer1;
        private DataGridView dataGridView1;
        private Button btnScrollRight;
        private Button btnScrollLeft;
        private Button btnScrollEnd;
        private Button btnScrollBeginning;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem clearRemovedSymbolsToolStripMenuItem;
        private ToolStripMenuItem addRemovedSymbolToolStripMenuItem;
        private PictureBox picScrollRight;
        private PictureBox picScrollEnd;
        private PictureBox picScrollBeginning;
        private PictureBox picScrollLeft;
        private ToolStripMenuItem showDataGridToolStripMenuItem;
        private Label lblTilesToRight;
        private Label lblTilesToLeft;

        /// <summary>
        /// Disposes every tile and chart from slot startIdx onward and trims both lists to that
        /// length. The default of 0 removes all of them. AddUpdateStrategyTradeTiles calls it to
        /// drop surplus slots.
        /// </summary>
        public void Cleanup(int startIdx = 0)
        {
            int ct = 0;
            // Copies are iterated, because the lists are trimmed only after disposal below.
            foreach (LongTermStrategyTradeTileControl tile in _tileList.ToList<LongTermStrategyTradeTileControl>())
            {
                if (ct >= startIdx)
                {
                    // A tile is detached from the panel before it is disposed.
                    if (this.splitContainer1.Panel2.Controls.Contains(tile))
                    {
                        this.splitContainer1.Panel2.Controls.Remove(tile);
                    }
                    // The chart is detached from the tile before the tile is disposed. The chart
                    // is closed and disposed in its own loop.
                    tile.ChartPanel.Controls.Clear();
                    tile.Dispose();
                }
                ct++;
            }

            ct = 0;
            foreach (Charts chart in _chartsList.ToList<Charts>())
            {
                if (ct >= startIdx)
                {
                    // Each chart is closed before it is disposed.
                    chart.Close();
                    chart.Dispose();
                }
                ct++;
            }

            // With a start of 0, both lists are emptied in one step.
            if (startIdx == 0)
            {
                _tileList.Clear();
                _chartsList.Clear();
            }
            else
            {
                if (_tileList.Count > 0)
                {
                    // Removing from the end keeps lower indexes valid. Both lists shrink together
                    // to keep them parallel.
                    for (int i = _tileList.Count - 1; i >= startIdx; i--)
                    {
                        _tileList.RemoveAt(i);
                        _chartsList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the count label over an arrow pages the same way as clicking the arrow itself.
        /// </summary>
        private void lblTilesToLeft_Click(object sender, EventArgs e)
        {
            ScrollLeft();
        }

        private void lblTilesToRight_Click(object sender, EventArgs e)
        {
            ScrollRight();
        }

        /// <summary>
        /// The page size is recalculated on every resize. Tiles are rebuilt only after they have
        /// been built once, so a resize during construction creates no tiles.
        /// </summary>
        private void LongTermStrategyTradesControl_Resize(object sender, EventArgs e)
        {
            CalculateChartsToDisplay();
            if (_chartsFirstLoad)
            {
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
        }

        /// <summary>
        /// Sets _chartsToDisplay from the control width, the tile width and an arrow area that
        /// scales with the tile. Integer division drops any partial tile.
        /// </summary>
        private void CalculateChartsToDisplay()
        {
            // The measured tile width plus 9 is used once a tile exists; otherwise the constant is
            // used. The arrow area of 110 scales with it. For example, a 260 tile on a 900-wide
            // control gives (900-110)/260 = 3 charts, and never fewer than 1.
            int tileWidth = _tileList.Count > 0 ? _tileList[0].Width + 9 : TILES_WIDTH;

            int buttonsWidth = 110;
            double ratio = Convert.ToDouble(tileWidth) / Convert.ToDouble(TILES_WIDTH);
            // For example, a measured tile width of 311 gives a slot of 320, a ratio of about
            // 1.23, and an arrow area of 135. On a 900-wide control that shows (900-135)/320 = 2
            // charts.
            buttonsWidth = Convert.ToInt32(Convert.ToDouble(buttonsWidth) * ratio);

            // When the control is narrower than the arrow area, the quotient is 0 or negative, so
            // the page still shows one chart.
            _chartsToDisplay = Math.Max( (this.Width - buttonsWidth)/ tileWidth, 1);
        }

        private void splitContainer1_Resize(object sender, EventArgs e)
        {
            FixScrollRightControlsPosition();
        }

        /// <summary>
        /// Public so that the right-hand arrows can also be realigned from outside after a layout
        /// change.
        /// </summary>
        public void FixScrollRightControlsPosition()
        {
            // The right-hand arrows are kept 3 px from the right edge whenever the container
            // resizes.
            picScrollRight.Left = splitContainer1.Width - picScrollRight.Width - 3;
            picScrollEnd.Left = splitContainer1.Width - picScrollEnd.Width - 3;

        }

        /// <summary>
        /// The hidden button handlers step one tile at a time, while the picture arrows page by a
        /// whole screen.
        /// </summary>
        private void btnScrollLeft_Click(object sender, EventArgs e)
        {
            if (_startTileIndex > 0)
            {
                _startTileIndex--;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                // At the first tile, the click only beeps.
                System.Media.SystemSounds.Beep.Play();
            }
        }

        private void btnScrollRight_Click(object sender, EventArgs e)
        {
            // The last valid start is visible rows minus charts shown. For example, 10 rows, 1
            // hidden and 4 shown gives a maximum start of 5.
            if (_startTileIndex < _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
            {
                _startTileIndex++;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Jumps to the first tile when not already there; otherwise it beeps.
        /// </summary>
        private void btnScrollBeginning_Click(object sender, EventArgs e)
        {
            if (_startTileIndex > 0)
            {
                _startTileIndex = 0;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Jumps to the last full page. For example, 10 rows, none hidden, and 4 shown give a start
        /// of 6.
        /// </summary>
        private void btnScrollEnd_Click(object sender, EventArgs e)
        {
            if (_startTileIndex < _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
            {
                _startTileIndex = _rowData.Count - _removedSymbols.Count - _chartsToDisplay;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Every hidden symbol becomes visible again, and the tiles and arrows are refreshed.
        /// </summary>
        private void clearRemovedSymbolsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _removedSymbols.Clear();
            AddUpdateStrategyTradeTiles();
            SetScrollButtonsEnabled();
        }

        /// <summary>
        /// The drop-down is rebuilt each time it opens, with one item per hidden symbol, so it
        /// always matches the current list.
        /// </summary>
        private void addRemovedSymbolToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            addRemovedSymbolToolStripMenuItem.DropDownItems.Clear();
            foreach (string symbol in _removedSymbols)
            {
                ToolStripMenuItem newMenu = new ToolStripMenuItem();
                newMenu.Text = symbol;

                // Every item shares one click handler, which reads the symbol from the item's
                // text.
                newMenu.Click += new EventHandler(ToolStripMenuItem_Click);

                addRemovedSymbolToolStripMenuItem.DropDownItems.Add(newMenu);
            }
        }

        /// <summary>
        /// Restores one hidden symbol. List.Remove deletes only the first matching entry.
        /// </summary>
        private void ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                if (_removedSymbols.Contains(item.Text))
                {
                    _removedSymbols.Remove(item.Text);
                    AddUpdateStrategyTradeTiles();
                    SetScrollButtonsEnabled();
                }
            }
        }

        /// <summary>
        /// For example, with 4 charts shown, a start of 5 moves to 1, and a start of 2 would become
        /// -2 and is clamped to 0.
        /// </summary>
        private void ScrollLeft()
        {
            if (_startTileIndex > 0)
            {
                // Arrow scrolling moves by a whole page and is clamped to 0.
                _startTileIndex -= _chartsToDisplay;
                if (_startTileIndex < 0)
                {
                    _startTileIndex = 0;
                }
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// The left arrow pages left by a full screen.
        /// </summary>
        private void picScrollLeft_Click(object sender, EventArgs e)
        {
            ScrollLeft();
        }

        /// <summary>
        /// Behaves the same as the hidden beginning button: it jumps to 0 or beeps.
        /// </summary>
        private void picScrollBeginning_Click(object sender, EventArgs e)
        {
            if (_startTileIndex > 0)
            {
                _startTileIndex = 0;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// For example, with 10 rows, none hidden, and 4 shown, the last start is 6. From 0 a click
        /// moves to 4, and from 4 the next click gives 8, which is clamped to 6.
        /// </summary>
        private void ScrollRight()
        {
            if (_startTileIndex < _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
            {
                // Paging right is clamped to the last full page, so the final page is never partly
                // empty.
                _startTileIndex += _chartsToDisplay;
                if (_startTileIndex > _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
                {
                    _startTileIndex = _rowData.Count - _removedSymbols.Count - _chartsToDisplay;
                }
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// The right arrow pages right by a full screen.
        /// </summary>
        private void picScrollRight_Click(object sender, EventArgs e)
        {
            ScrollRight();
        }

        /// <summary>
        /// Behaves the same as the hidden end button: it jumps to the last full page or beeps.
        /// </summary>
        private void picScrollEnd_Click(object sender, EventArgs e)
        {
            if (_startTileIndex < _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
            {
                _startTileIndex = _rowData.Count - _removedSymbols.Count - _chartsToDisplay;
                AddUpdateStrategyTradeTiles();
                SetScrollButtonsEnabled();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Flips the grid panel through the property, which also updates the menu text.
        /// </summary>
        private void showDataGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GridPanelCollapsed = !GridPanelCollapsed;
        }


        /// <summary>
        /// Enables the arrows, and swaps each arrow image between its enabled and disabled
        /// versions, using the same limits the scroll handlers check. An arrow therefore appears
        /// enabled exactly when clicking it would move the page.
        /// </summary>
        private void SetScrollButtonsEnabled()
        {
            this.BeginInvokeIfRequired(() =>
            {
                // The left and beginning arrows are active whenever the view is not at the first
                // tile.
                if (_startTileIndex > 0)
                {
                    picScrollBeginning.Enabled = true;
                    picScrollBeginning.Image = Properties.Resources.AIMoveBeginningEnabled;
                    picScrollLeft.Enabled = true;
                    picScrollLeft.Image = Properties.Resources.AIMoveLeftEnabled;
                }
                else
                {
                    picScrollBeginning.Enabled = false;
                    picScrollBeginning.Image = Properties.Resources.AIMoveBeginningDisabled;
                    picScrollLeft.Enabled = false;
                    picScrollLeft.Image = Properties.Resources.AIMoveLeftDisabled;
                }

                // The right and end arrows are active while the start is below the last full-page
                // start.
                if (_startTileIndex < _rowData.Count - _removedSymbols.Count - _chartsToDisplay)
                {
                    picScrollEnd.Enabled = true;
                    picScrollEnd.Image = Properties.Resources.AIMoveEndEnabled;
                    picScrollRight.Enabled = true;
                    picScrollRight.Image = Properties.Resources.AIMoveRightEnabled;
                }
                else
                {
                    picScrollEnd.Enabled = false;
                    picScrollEnd.Image = Properties.Resources.AIMoveEndDisabled;
                    picScrollRight.Enabled = false;
                    picScrollRight.Image = Properties.Resources.AIMoveRightDisabled;
                }
            });
            // This is called outside the invoke, but it marshals its own update.
            SetTilesToDisplayLabels();
        }

        /// <summary>
        /// Updates the two counts shown over the arrows: tiles scrolled past on the left and
        /// visible rows beyond the right edge.
        /// </summary>
        private void SetTilesToDisplayLabels()
        {
            this.BeginInvokeIfRequired(() =>
            {
                // The left count is the start index itself. For example, after paging right once
                // with 4 shown, it reads 4.
                lblTilesToLeft.Text = _startTileIndex.ToString();
                // This is the count of visible rows beyond the right edge. It can go negative when
                // fewer rows remain than fit.
                lblTilesToRight.Text = (_rowData.Count - _removedSymbols.Count - _startTileIndex - _chartsToDisplay).ToString();
            });
        }

        /// <summary>
        /// Links the clicked row's symbol when single-click integration is configured. Header
        /// clicks, which have row index -1, are ignored here.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex;
            if (rowIndex != -1)
            {
                if (GuiEnvironment.IntegrationSupportSingleClick)
                {
                    RowData rowData = _rowData[rowIndex];
                    this.DoSymbolLinking(rowData);
                }
            }
        }
    }
}
