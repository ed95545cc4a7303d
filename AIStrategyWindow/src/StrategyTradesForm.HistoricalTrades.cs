/*
 * Loads historical AI strategy trades from the server and switches the trade grid between a live
 * view and a history view. Menu handlers pick a session or open the date-range dialog, set
 * HistoryModeSelected and call RequestHistoricalAiTrades. The response handler parses the CSV
 * carried in the XML reply into StrategyTrade objects and collects them in _historicalAiTrades.
 * AddHistoricalAiTrades then rebuilds _rowDatas from them on the UI thread. Changing
 * HistoryModeSelected runs HistoricalModeChanged, which saves the live column layout into
 * _realTimeVisibleColumns on entry and restores it on exit, so the two transitions must stay
 * paired. A separate request fetches the oldest available trade date for the history dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using LumenWorks.Framework.IO.Csv;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.XML;
using Column = CyleNia.TIProGUI.Column;
using Font = System.Drawing.Font;
using static CyleNia.ServerConnection.TalkWithServer;
using CyleNia.TIProGUI.Surfer;


namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener, ISnapToGrid, ISaveLayout, IFont, IRowSelect, Surfable, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        /// <summary>
        /// Callback for the history request. A null body resends the request with the stored
        /// _fromDateString and _toDateString. Otherwise the root node must have type "ai_history"
        /// and a positive count, and any other reply empties the grid.
        /// </summary>
        private void GetHistoricalAiResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                this.RequestHistoricalAiTrades(this._fromDateString, this._toDateString);
            }
            else
            {
                XmlNode xml_root = XmlHelper.Node(XmlHelper.Get(body), 0);
                string xml_type = XmlHelper.Property(xml_root, "type", "");
                int xml_count = XmlHelper.Property(xml_root, "count", 0);

                if (xml_type.Equals("ai_history") && xml_count > 0)
                {
                    dataGridView1.SuspendLayout();

                    // The scroll position is read before the rows are rebuilt, so the restore step
                    // below can return the user to the same column and row.
                    int scrolledColumn = dataGridView1.FirstDisplayedScrollingColumnIndex;
                    int scrolledRow = this.dataGridView1.FirstDisplayedScrollingRowIndex;


                    string csv = XmlHelper.Text(xml_root);
                    // The node text is a CSV block whose first line is read as headers. Missing
                    // trailing fields become empty strings instead of raising errors.
                    CsvReader csvReader = new CsvReader(new StringReader(csv), true);
                    csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;

                    while (csvReader.ReadNextRecord())
                    {
                        var rowData = AiUtils.GetRowData(csvReader);

                        // The reader is passed along because CreateStrategyTrade reads one raw
                        // field from the current record.
                        var aiTrade = CreateStrategyTrade(rowData, csvReader);

                        // Inserting at index 0 reverses the CSV order: with records R1, R2, R3 the
                        // list ends as R3, R2, R1.
                        this._historicalAiTrades.Insert(0, aiTrade);
                    }

                    this.AddHistoricalAiTrades();

                    // This is posted after AddHistoricalAiTrades has posted its rebuild. The grid
                    // therefore already holds the new rows when the scroll position is restored
                    // and the layout suspended above is resumed.
                    MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)(() =>
                    {
                        try
                        {
                            if (scrolledColumn > -1)
                                this.dataGridView1.FirstDisplayedScrollingColumnIndex = scrolledColumn;
                            // The saved row is reapplied only if it still exists and is visible.
                            // The grid rejects a first displayed row that is out of range or
                            // hidden, for example after a filter hid it.
                            if (scrolledRow < dataGridView1.RowCount && scrolledRow >= 0 && this.dataGridView1.Rows[scrolledRow].Visible)
                                this.dataGridView1.FirstDisplayedScrollingRowIndex = scrolledRow;
                            dataGridView1.ResumeLayout();
                            UpdateWindowTitle();
                        }
                        catch (Exception ex)
                        {
                            var t = ex.StackTrace;
                        }
                    }));
                }
                else
                {
                    this.ClearGridData();
                }
            }
        }

        /// <summary>
        /// Runs on every change of HistoryModeSelected. Entering history hides the live columns and
        /// shows those listed in _historyModeVisibleColumns. Leaving history restores the layout
        /// saved on entry.
        /// </summary>
        void HistoricalModeChanged()
        {
            this.dataGridView1.SuspendLayout();

            if (this._historicalMode)
            {
                // Saves the live layout by mapping InternalCode to DisplayIndex for each visible
                // Column. A duplicate code keeps its first entry.
                this._realTimeVisibleColumns.Clear();

                foreach (var column in this.dataGridView1.Columns.OfType<Column>().Where(item => item.Visible).ToList())
                {
                    if (null != column.ColumnInfo)
                    {
                        if(!_realTimeVisibleColumns.ContainsKey(column.ColumnInfo.InternalCode))
                            this._realTimeVisibleColumns.Add(column.ColumnInfo.InternalCode, column.DisplayIndex);
                    }
                }
                
                // Every visible column is hidden before the history set is shown, including
                // columns that are not Column instances.
                foreach (var item in this.dataGridView1.Columns.OfType<DataGridViewColumn>().Where(item => item.Visible).ToList())
                {
                    item.Visible = false;
                }

                // visibleColumns follows the grid's collection order, not display order, and holds
                // only the listed codes that exist in the grid.
                var visibleColumns = this.dataGridView1.Columns.OfType<Column>().ToList().Where(column =>
                    column.ColumnInfo != null && this._historyModeVisibleColumns.Contains(column.ColumnInfo.InternalCode)).ToList();
                
                visibleColumns.ForEach(column =>
                {
                    column.Visible = true;
                });
                // Reordering runs only when every listed code was found, and works like a
                // selection sort. At each position i, the column whose code is
                // _historyModeVisibleColumns[i] is swapped in, and the two columns also trade
                // DisplayIndex values. Example: the list is [B, A] with B at display 3 and A at 5,
                // and the target order is [A, B]. At i = 0, B gets 5, A gets 3, and the list
                // becomes [A, B].
                if (visibleColumns.Count == this._historyModeVisibleColumns.Count)
                {
                    for (int i = 0; i < visibleColumns.Count; i++)
                    {
                        if (this._historyModeVisibleColumns[i] != visibleColumns[i].ColumnInfo.InternalCode)
                        {
                            var column = visibleColumns.FirstOrDefault(item =>
                                item.ColumnInfo.InternalCode == this._historyModeVisibleColumns[i]);
                            if (column != null)
                            {
                                int index = visibleColumns.IndexOf(column);
                                int dislpayIndex = visibleColumns[i].DisplayIndex;
                                var currentColumn = visibleColumns[i];
                                visibleColumns[i].DisplayIndex = column.DisplayIndex;
                                visibleColumns[i] = column;
                                column.DisplayIndex = dislpayIndex;
                                visibleColumns[index] = currentColumn;
                            }
                        }
                    }
                }
            }
            else
            {
                // An empty saved layout means history was never entered through this method, so
                // the current layout is left alone.
                if (this._realTimeVisibleColumns.Count > 0)
                {
                    foreach (var item in this.dataGridView1.Columns)
                    {
                        ((DataGridViewColumn)item).Visible = false;
                    }

                    // Each Column is shown only if it was in the saved layout, and gets its saved
                    // DisplayIndex back. Columns without ColumnInfo stay hidden.
                    foreach (var column in this.dataGridView1.Columns.OfType<Column>().ToList())
                    {
                        if (null != column.ColumnInfo)
                        {
                            column.Visible = this._realTimeVisibleColumns.ContainsKey(column.ColumnInfo.InternalCode);
                            if (_realTimeVisibleColumns.TryGetValue(column.ColumnInfo.InternalCode, out int displayIndex))
                            {
                                column.DisplayIndex = displayIndex;
                            }
                        }
                    }
                    // Clearing lets the next entry into history save a fresh layout.
                    this._realTimeVisibleColumns.Clear();
                }
            }

            // The two profit columns are found by WireName and relabelled for the current mode. A
            // grid without them is left as is.
            var fullRiskProfit =
                this.dataGridView1.Columns.Cast<Column>().FirstOrDefault(gridColumn =>
                    gridColumn.ColumnInfo != null && gridColumn.ColumnInfo.WireName == "FullRiskProfit");
            if (fullRiskProfit != null)
            {
                fullRiskProfit.HeaderText = this._historicalMode ? "Long Term Profit $" : "Aggressive Profit";
            }
            
            var fullRiskProfitPercent =
                this.dataGridView1.Columns.Cast<Column>().FirstOrDefault(gridColumn =>
                    gridColumn.ColumnInfo != null && gridColumn.ColumnInfo.WireName == "FullRiskProfitPercent");
            if (fullRiskProfitPercent != null)
            {
                fullRiskProfitPercent.HeaderText = this._historicalMode ? "Long Term Profit %" : "Aggressive Profit %";
            }
            dataGridView1.ResumeLayout();
            dataGridView1.Refresh();

        }

        private bool HistoryModeSelected
        {
            get => this._historicalMode;
            // The equality check stops a repeated assignment from running HistoricalModeChanged
            // again. A second run would overwrite the saved live layout with the history layout.
            set
            {
                if (value != this._historicalMode)
                {
                    this._historicalMode = value;


                    this.HistoricalModeChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid rows from _historicalAiTrades on the UI thread; an empty list leaves
        /// the grid untouched. It also forces history mode on, so the column set matches the rows.
        /// </summary>
        void AddHistoricalAiTrades()
        {
            MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)(() =>
            {

                if (this._historicalAiTrades.Count > 0)
                {
                    this.HistoryModeSelected = true;

                    this.dataGridView1.SuspendLayout();

                    this._rowDatas.Clear();

                    // Iterates a copy of the list. Each symbol is registered with the quote feed
                    // manager before its row is added.
                    foreach (var item in this._historicalAiTrades.ToList())
                    {
                        GuiEnvironment.QuoteFeedManager.AddQuoteFeed(item.Symbol);
                        this._rowDatas.Add(item.ToRowData());
                    }

                    // Gradients, sorting and checked filters are applied in that order after all
                    // rows exist, so each step sees the full set.
                    this.UpdatePandLGradients();

                    this.dataGridView1.ResumeLayout();

                    this.DoSorting();

                    this.ProcessCheckedFilters();
                }
            }));


        }
        /// <summary>
        /// Drops the rows and the last selected trade on the UI thread, then refreshes the title.
        /// History mode and the column layout are kept.
        /// </summary>
        void ClearGridData()
        {
            MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)(() =>
            {
                this._lastStrategyTrade = null;
                this._rowDatas.Clear();
                UpdateWindowTitle();
            }));
        }

        /// <summary>
        /// Asks the server for the date of the oldest stored AI trade. The message is built from
        /// alternating key and value entries. The new cancel token is kept so
        /// CancelOldestAiTradesDateRequest can withdraw the request.
        /// </summary>
        private void RequestOldestAiTradesDate()
        {
            this.CancelPreviousAiRequest();

            object[] data = new object[] { "command", "ai_feed_command", "subcommand", "ai_trade_history_oldest" };
            this._oldestAiTradesDateRequestCancelToken = new CancelToken();
            this._oldestAiTradesDateRequest = CreateMessage(data);
            this._connectionMaster.SendManager.SendMessage(this._oldestAiTradesDateRequest, this.GetOldestAiTradesDateResponse, false, null, this._oldestAiTradesDateRequestCancelToken);
        }

        private void CancelOldestAiTradesDateRequest()
        {
            // Does nothing unless a token and a send manager exist. Clearing the token afterwards
            // makes a second call a no-op.
            if (this._oldestAiTradesDateRequestCancelToken != null && this._connectionMaster != null && this._connectionMaster.SendManager != null)
            {
                this._connectionMaster.SendManager.CancelMessage(this._oldestAiTradesDateRequestCancelToken);
                this._oldestAiTradesDateRequestCancelToken = null;
            }
        }

        /// <summary>
        /// A null body resends the request. Otherwise the "oldest_trade" attribute, or the fixed
        /// default when it is absent, is parsed on the UI thread. The result is handed to the
        /// history dialog so it can bound its date range.
        /// </summary>
        private void GetOldestAiTradesDateResponse(byte[] body, object clientId)
        {
            if (body == null)
            {
                this.RequestOldestAiTradesDate();
            }
            else
            {
                XmlNode xml_root = XmlHelper.Node(XmlHelper.Get(body), 0);
                string oldestTradeDate = XmlHelper.Property(xml_root, "oldest_trade", "2017-01-01");

                MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)(() =>
                {
                    this._oldestTradeDate = Convert.ToDateTime(oldestTradeDate);
                    this._historyForm.OldestTradeDate = this._oldestTradeDate;
                }));
            }
        }

        /// <summary>
        /// Builds one StrategyTrade from a parsed CSV row. Per-share money values from the row are
        /// multiplied by Shares, which is computed from entry and stop price, so Shares must be set
        /// before them.
        /// </summary>
        public StrategyTrade CreateStrategyTrade(RowData rowData, CsvReader csvReader)
        {
            var symbol = CommonAlertFields.GetSymbol(rowData, "");
            var entryTimeT = rowData.GetAsInt("ENTRY_TIME", 0);
            // Entry time prefers the common alert time field and falls back to ENTRY_TIME read as
            // a Unix time. Entry price likewise falls back to ENTRY_PRICE when the common price is
            // zero.
            DateTime? entryTime = CommonAlertFields.GetTime(rowData);
            if (entryTimeT.HasValue && !entryTime.HasValue)
                entryTime = ServerFormats.FromTimeT(entryTimeT.Value);
            var entryPrice = CommonAlertFields.GetPrice(rowData, 0);
            if (entryPrice == 0)
            {
                entryPrice = rowData.GetAsDouble("ENTRY_PRICE", 0);
            }

            StrategyTrade aiTrade = new StrategyTrade();

            aiTrade.Strategy = new AIStrategy();

            aiTrade.StrategyName = rowData.GetAsString("STRATEGY_NAME", "");
            aiTrade.ID = rowData.GetAsString("ID2", "");
            aiTrade.IsNew = rowData.GetAsDouble("NEW", 0) == 1;
            // Zero means "not set" for exit time and exit price, so an open trade keeps those
            // properties at their defaults.
            var exitTime = rowData.GetAsDouble("EXIT_TIME", 0);
            if (exitTime != 0)
            {
                aiTrade.ExitTime = ServerFormats.FromTimeT((int) exitTime);
            }

            aiTrade.ExitReason = rowData.GetAsString("EXIT_REASON", "");
            if (rowData.GetAsDouble("EXIT_PRICE", 0) != 0)
            {
                aiTrade.ExitPrice = rowData.GetAsDouble("EXIT_PRICE", 0);
            }

            aiTrade.Symbol = symbol;
            aiTrade.EntryTime = entryTime.Value;
            aiTrade.EntryPrice = entryPrice;
            // A row without IS_LONG counts as long, since the default is 1.
            aiTrade.IsLong = rowData.GetAsInt("IS_LONG", 1) == 1 ? true : false;
            aiTrade.StopPrice = rowData.GetAsDouble("STOP_PRICE", 0);
            aiTrade.Shares = AiUtils.GetShares(aiTrade.EntryPrice, aiTrade.StopPrice);
            aiTrade.TimeStop = rowData.GetAsDouble("TIME_STOP", 0) != 0
                ? ServerFormats.FromTimeT((long) rowData.GetAsDouble("TIME_STOP", 0))
                : (DateTime?) null;
            // Without a LAST field the last price equals the entry price, so the trade shows no
            // move.
            aiTrade.LastPrice = rowData.GetAsDouble("LAST", aiTrade.EntryPrice);

            // Values are scaled by share count: 0.50 per share with 200 shares gives 100. The zero
            // check leaves the property unset when the field is zero or absent.
            if (rowData.GetAsDouble("FULL_RISK_PROFIT", 0) != 0)
            {
                aiTrade.FullRiskProfit = rowData.GetAsDouble("FULL_RISK_PROFIT", Double.NaN) * aiTrade.Shares;
            }

            if (rowData.GetAsDouble("PROFIT_CHANGE_15", 0) != 0)
            {
                aiTrade.ProfitChange15 = rowData.GetAsDouble("PROFIT_CHANGE_15", 0) * aiTrade.Shares;
            }

            if (rowData.GetAsDouble("PROFIT_CHANGE_5", 0) != 0)
            {
                aiTrade.ProfitChange5 = rowData.GetAsDouble("PROFIT_CHANGE_5", 0) * aiTrade.Shares;
            }

            // SMART_STOP takes priority; c_SmartStopD is used only when SMART_STOP is zero or
            // missing.
            if (rowData.GetAsDouble("SMART_STOP", 0) != 0)
            {
                aiTrade.SmartStop = rowData.GetAsDouble("SMART_STOP", 0);
            }
            else if (rowData.GetAsDouble("c_SmartStopD", 0) != 0)
            {
                aiTrade.SmartStop = rowData.GetAsDouble("c_SmartStopD", 0);
            }

            // These two values are scaled without a zero check, so a missing field yields 0
            // instead of leaving the property unset. Their times become null when zero.
            aiTrade.MaxProfit = rowData.GetAsDouble("MAX_PROFIT", 0) * aiTrade.Shares;
            aiTrade.MinProfit = rowData.GetAsDouble("MIN_PROFIT", 0) * aiTrade.Shares;
            if (rowData.GetAsDouble("MAX_PROFIT_TIME", 0) != 0)
            {
                aiTrade.MaxProfitTime = ServerFormats.FromTimeT((int) rowData.GetAsDouble("MAX_PROFIT_TIME", 0));
            }
            else
            {
                aiTrade.MaxProfitTime = null;
            }

            if (rowData.GetAsDouble("MIN_PROFIT_TIME", 0) != 0)
            {
                aiTrade.MinProfitTime = ServerFormats.FromTimeT((int) rowData.GetAsDouble("MIN_PROFIT_TIME", 0));
            }
            else
            {
                aiTrade.MinProfitTime = null;
            }

            // The thermograph is read straight from the reader's current record. It only matches
            // when the reader is still on the row that produced rowData. A null reader, a missing
            // header or an empty field gives null.
            if (csvReader != null && csvReader.GetFieldHeaders().Contains("PROFIT_HISTORY_FULLRISK") &&
                csvReader["PROFIT_HISTORY_FULLRISK"] != "")
            {
                aiTrade.TodayPerformanceFullRisk = RowDataHelper.GetThermograph(
                    csvReader["PROFIT_HISTORY_FULLRISK"], aiTrade.Shares);
            }
            else
                aiTrade.TodayPerformanceFullRisk = null;

            aiTrade.SegmentCode = rowData.GetAsString("SEGMENT", "");
            aiTrade.SegmentName = rowData.GetAsString("SEGMENT_NAME", "");


            return aiTrade;
        }
        /// <summary>
        /// Checks every item whose Name contains "livetoolstripmenuitem", ignoring case, across the
        /// three history submenus. Union drops duplicates between them.
        /// </summary>
        void CheckRealTimesOptions()
        {
            var items = historySInMToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>().Union(historyAllToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>()).Union(historySOutMToolStripMenuItem.DropDownItems.Cast<ToolStripMenuItem>())
                .Where(item => item.Name.ToLower().Contains("livetoolstripmenuitem")).ToList();
            items.ForEach(item =>
             {
                 item.Checked = true;

             });
        }
        /// <summary>
        /// Returns the window to live data. Leaving history mode restores the live columns, and the
        /// profit summary and elapsed time are reset. The filter choice saved when history was
        /// entered goes back into the first filter entry.
        /// </summary>
        void LiveAiData(ToolStripMenuItem toolStrip)
        {

            this.HistoryModeSelected = false;
            this._historyElapsedTime = 0;
            this.ClearProfitSummary();

            this.UncheckAllHistoryMenus();
            this.CheckRealTimesOptions();
            this.cboStrategies.Enabled = true;
            this.cboFilters.Enabled = true;
            _showBestRiskProfit = true;

            this.cboFilters.Items[0] = this._cboLiveFiltersSelection;
            this.UpdateFiltersChecked(this._cboLiveFiltersSelection);

            //clear previous data.
            _rowDatas.Clear();

            this.checkPositions();
        }

        private void liveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clicking an already checked item does nothing, so live mode is not re-entered.
            if (!liveToolStripMenuItem.Checked)
            {
                _selectedHistoryMode = HistoryMode.None;
                this.LiveAiData(liveToolStripMenuItem);
            }
        }

        /// <summary>
        /// Loads one session of history. On the first step from live into history, the live filter
        /// selection is saved and the filter list is reset to "None".
        /// </summary>
        void todayAiData(ToolStripMenuItem toolStrip)
        {
            if (!this.HistoryModeSelected)
            {
                this._cboLiveFiltersSelection = this.cboFilters.Items[0].ToString();
                ClearFiltersCheckedListBox();
                this.cboFilters.Items[0] = "None";
            }

            DateTime time = new DateTime();

            time = GuiEnvironment.GetNowInMarketTimeZone();

            // Before the post-market period the current session is not finished, so the previous
            // day is taken; then closed days are skipped backwards. Example: a call before the
            // close, on a day that follows a closed day, steps back one day, finds it closed, and
            // steps back again to the last open day.
            if(!GuiEnvironment.IsPostMarket(time))
                time = time.AddDays(-1);

            while (GuiEnvironment.IsMarketClosed(time))
            {
                time = time.AddDays(-1);
            }

            var previousTradingDay = time;

            // The same date is sent as both ends of the range, giving a single session.
            time = previousTradingDay.Date;

            // Menus are reset after the mode is set. The chosen item and its parent menu are then
            // both checked, so the selection shows at both levels.
            this.HistoryModeSelected = true;
            UncheckAllHistoryMenus();
            toolStrip.Checked = true;
            if (toolStrip.OwnerItem is ToolStripMenuItem ownerItem)
            {
                ownerItem.Checked = true;
            }

            // The strategy combo is disabled while history is shown; filters stay usable.
            this.cboStrategies.Enabled = false;
            this.cboFilters.Enabled = true;

            this.RequestHistoricalAiTrades(time.ToString(_tradeDateFormat), time.ToString(_tradeDateFormat));

        }

        private void todayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!todayToolStripMenuItem.Checked)
            {
                _selectedHistoryMode = HistoryMode.SignalsIn;
                this.todayAiData(todayToolStripMenuItem);
            }
        }

        /// <summary>
        /// Works like todayAiData, but always starts one day back before skipping closed days,
        /// whatever the time of day.
        /// </summary>
        void yesterdayAiData(ToolStripMenuItem toolStrip)
        {
            if (!this.HistoryModeSelected)
            {
                this._cboLiveFiltersSelection = this.cboFilters.Items[0].ToString();
                ClearFiltersCheckedListBox();
                this.cboFilters.Items[0] = "None";
            }


            DateTime time = GuiEnvironment.GetNowInMarketTimeZone();

            var previousTradingDay = time.AddDays(-1);

            while (GuiEnvironment.IsMarketClosed(previousTradingDay))
            {
                previousTradingDay = previousTradingDay.AddDays(-1);
            }

            time = previousTradingDay.Date;

            this.HistoryModeSelected = true;
            UncheckAllHistoryMenus();
            toolStrip.Checked = true;
            if (toolStrip.OwnerItem is ToolStripMenuItem ownerItem)
            {
                ownerItem.Checked = true;
            }

            this.cboStrategies.Enabled = false;
            this.cboFilters.Enabled = true;

            this.RequestHistoricalAiTrades(time.ToString(_tradeDateFormat), time.ToString(_tradeDateFormat));

        }

        private void yesterdayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!yesterdayToolStripMenuItem.Checked)
            {
                _selectedHistoryMode = HistoryMode.SignalsIn;
                this.yesterdayAiData(yesterdayToolStripMenuItem);
            }
        }
        /// <summary>
        /// Opens the modal date-range dialog. When the user confirms, it checks the chosen item and
        /// its parent and returns true. Otherwise it undoes every change made before the dialog and
        /// returns false.
        /// </summary>
        bool timeFrameAiData(ToolStripMenuItem toolStrip)
        {
            if (!this.HistoryModeSelected)
            {
                this._cboLiveFiltersSelection = this.cboFilters.Items[0].ToString();
                ClearFiltersCheckedListBox();
                this.cboFilters.Items[0] = "None";
            }
            // The checked state of every item in the three history submenus is recorded, so a
            // cancel can restore it exactly.
            var menuitems = new Dictionary<ToolStripMenuItem, bool>();

            bool previousMode = this.HistoryModeSelected;
            foreach (var item in this.historySInMToolStripMenuItem.DropDownItems)
            {
                if (item is ToolStripMenuItem menuitem)
                {
                    menuitems[menuitem] = menuitem.Checked;
                }
            }

            foreach (var item in this.historySOutMToolStripMenuItem.DropDownItems)
            {
                if (item is ToolStripMenuItem menuitem)
                {
                    menuitems[menuitem] = menuitem.Checked;
                }
            }
            foreach (var item in this.historyAllToolStripMenuItem.DropDownItems)
            {
                if (item is ToolStripMenuItem menuitem)
                {
                    menuitems[menuitem] = menuitem.Checked;
                }
            }

            var prevFilter = this.cboFilters.Items[0].ToString();
            // History mode, and with it the history columns, is switched on before the dialog
            // opens.
            this.HistoryModeSelected = true;
            this._historyForm.ShowDialog(this);

            if (this._historyForm.ClickOK)
            {
                UncheckAllHistoryMenus();
                toolStrip.Checked = true;
                if (toolStrip.OwnerItem is ToolStripMenuItem ownerItem)
                {
                    ownerItem.Checked = true;
                }
                return true;
            }

            // On cancel, the previous mode and menu checks are restored. The strategy combo is
            // re-enabled only outside history.
            this.HistoryModeSelected = previousMode;

            foreach (var item in menuitems.Keys)
            {
                item.Checked = menuitems[item];
            }

            this.cboStrategies.Enabled = !this.HistoryModeSelected;
            this.cboFilters.Enabled = true;

            // If history was already active and the first filter entry changed while the dialog
            // was open, the earlier entry is put back.
            if (this.HistoryModeSelected && !prevFilter.Equals(this.cboFilters.Items[0].ToString()))
            {
                this.cboFilters.Items[0] = prevFilter;
                this.UpdateFiltersChecked(prevFilter);
            }

            // If the dialog was opened from live mode, the live state is rebuilt the same way
            // LiveAiData does it.
            if (!previousMode)
            {
                this.cboFilters.Items[0] = this._cboLiveFiltersSelection;
                this.UpdateFiltersChecked(this._cboLiveFiltersSelection);
                this.HistoryModeSelected = false;
                this._historyElapsedTime = 0;
                this._showBestRiskProfit = true;

                this.checkPositions();
            }
            return false;
        }

        private void timeFrameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The mode is set before the dialog opens and reverted when timeFrameAiData reports a
            // cancel.
            var prev = _selectedHistoryMode;
            _selectedHistoryMode = HistoryMode.SignalsIn;
            if (!this.timeFrameAiData(timeFrameToolStripMenuItem))
            {
                _selectedHistoryMode = prev;
            }

        }

        /// <summary>
        /// Sets the culture-specific labels of the today and yesterday items in all three history
        /// menus. The today label reads as the last trading day when today is closed or not yet
        /// post-market, which matches the day todayAiData loads.
        /// </summary>
        private void UpdateTimeFrameMenuItems()
        {
            DateTime time = GuiEnvironment.GetNowInMarketTimeZone();
            var today = time.Date;
            var yesterday = time.AddDays(-1);

            if (GuiEnvironment.IsMarketClosed(today) || !GuiEnvironment.IsPostMarket(time))
            {
                this.todayToolStripMenuItem.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "LAST_TRADING_DAY"), "TEXT");
                this.historySOutMTodayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "LAST_TRADING_DAY"), "TEXT");
                this.historyAllTodayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "LAST_TRADING_DAY"), "TEXT");
            }
            else
            {
                this.todayToolStripMenuItem.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT");
                this.historySOutMTodayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT");
                this.historyAllTodayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "TODAY"), "TEXT");
            }

            // yesterday keeps the current time of day, so IsPostMarket is checked at that time one
            // day back.
            if (GuiEnvironment.IsMarketClosed(yesterday) || GuiEnvironment.IsPostMarket(yesterday))
            {
                this.yesterdayToolStripMenuItem.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "PREVIOUS_TRADING_DAY"), "TEXT");
                this.historySOutMYesterdayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "PREVIOUS_TRADING_DAY"), "TEXT");
                this.historyAllYesterdayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "PREVIOUS_TRADING_DAY"), "TEXT");
            }
            else
            {
                this.yesterdayToolStripMenuItem.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT");
                this.historySOutMYesterdayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT");
                this.historyAllYesterdayToolStripMenuItem1.Text =
                    XmlHelper.PropertyForCulture(XmlHelper.Node(_sharedPhrases, "YESTERDAY"), "TEXT");
            }
        }
    }
}
