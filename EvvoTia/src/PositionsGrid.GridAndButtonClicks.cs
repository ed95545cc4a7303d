/*
 * Handles clicks on the positions grid, its buttons and its menu items, and drives a side panel
 * that shows either a money machine exit strategy editor or a symbol position debug view. Grid
 * clicks refresh the selection state and then send the chosen position to linked windows through
 * DoExternalLinking. That method also sets the order entry account and assigns the position to a
 * detail profit/loss chart. Each money machine helper first looks up the session for the
 * position's user account and broker, and does nothing unless that session has auto trading
 * running. The strategy and position type combos open a drop-down that hosts a checked list box
 * sized from measured item text, and checking an item rebuilds the strategy filter and refreshes
 * the positions.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using System;

namespace EvvoTia {
    public partial class PositionsGrid : System.Windows.Forms.UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed {


        /// <summary>
        /// Records the use case, then raises CancelOrders with the LOCK_POSITION source once for
        /// each selected row whose bound RowData holds a Position under "object". Rows without a
        /// position are skipped, and nothing is raised when CancelOrders has no subscribers.
        /// </summary>
        private void buttonCancelOrders_Click(object sender, System.EventArgs e) {
            GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.CancelOrders", _sendManager);
            foreach (DataGridViewRow row in dataGridView1.SelectedRows) {
                RowData rowData = row.DataBoundItem as RowData;
                if (rowData != null) {
                    Position p=rowData.Data["object"] as Position;
                    if ((p != null) && (null != CancelOrders))
                        CancelOrders(p.Instrument, TradeOrderSource.LOCK_POSITION);
                }
            }
        }

        /// <summary>
        /// A RowIndex of -1 is the header row, so header clicks are ignored here. The selection
        /// list and cell dictionary are refreshed before any linking so that later code sees the
        /// current selection.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex != -1) {
                updateSelectedRowList(e);
                UpdateSelectedCellDictionary();

                if (!_hoveringOnHeader) {
                    // Linking happens on a single click only when a current position exists and
                    // single-click integration is on. The double-click handler covers the opposite
                    // setting, so one click style or the other sends the symbol.
                    if ((_currentPosition != null) && GuiEnvironment.IntegrationSupportSingleClick) {
                        DoExternalLinking(e.RowIndex);

                        // The debug panel opens only when its flag is set, exactly one row is
                        // selected and the browser interface is off.
                        if (_showMoneyMachineSymbolPositionDebug && ((dataGridView1.SelectedRows.Count == 1) && !_useBrowserInterface)) {
                            Position position = GetPosition(dataGridView1.SelectedRows[0]);
                            if (position != null) {
                                ShowMoneyMachineSymbolPositionDebug(position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the exit strategy editor in the right-hand panel for an open position. It returns
        /// silently on a null position, a missing session or a session that is not auto trading,
        /// and it shows a message box when shares are zero.
        /// </summary>
        private void ShowMoneyMachineExitStrategy(Position position) {
            if (position != null) {
                MoneyMachineSessionClass moneyMachineSessionByUserAccountID = _moneyMachineEngine.GetSessionByUserAccountID(position.Account.UserAccountId, position.Broker.InternalCode());
                if (moneyMachineSessionByUserAccountID != null) {
                    if (moneyMachineSessionByUserAccountID.AutoTradingRunning) {
                        //Allow adding or editing of money machine exits for positions WITH ACTIVE OR INACTIVE MONEY MACHINE TRADE
                        if (position.Shares != 0) {
                            string positionSymbol = position.Symbol;
                            splitContainerDataGrid.Panel2Collapsed = false;
                            // Gives panel 2 about its minimum width. For example, a width of 1000
                            // and a Panel2MinSize of 300 put the splitter at 700.
                            splitContainerDataGrid.SplitterDistance = splitContainerDataGrid.Width - splitContainerDataGrid.Panel2MinSize;
                            // The debug control and the exit strategy control share panel 2, so
                            // the debug control is hidden before the editor is brought forward.
                            moneyMachineSymbolPositionDebugControl1.Visible = false;
                            moneyMachineExitStrategyControl1.Visible = true;
                            moneyMachineExitStrategyControl1.BringToFront();
                            // Only an open symbol position counts as a match here. Closed entries
                            // with the same symbol are ignored, which leads to a new one being
                            // created below.
                            MoneyMachineSymbolPositionClass symbolPosition = moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.Find(x => x.Symbol == positionSymbol && x.Open);
                            bool createdNewSymbolPosition = false;
                            if (symbolPosition == null) {
                                // The new entry takes the current share count and the last price
                                // converted to double. The flag after that is true only for
                                // negative shares, so -100 shares give true and 100 give false.
                                symbolPosition = moneyMachineSessionByUserAccountID.CreateMoneyMachineSymbolPosition(positionSymbol, 0, position.Shares, Convert.ToDouble(position.Last), true, position.Shares < 0 ? true : false, null);
                                createdNewSymbolPosition = true;
                            }

                            // createdNewSymbolPosition tells the editor whether the entry came
                            // from the session list or was just built. The account id and broker
                            // code are passed so the editor can hand them back when it closes.
                            moneyMachineExitStrategyControl1.PopulateStrategyFields(this, symbolPosition, createdNewSymbolPosition, position.Account.UserAccountId, position.Broker.InternalCode());
                        }
                        else {
                            MessageBox.Show("Position must have non-zero shares to add/edit exit strategy.", "CyleNia");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the panel and hides the editor whether or not anything is saved. When saving
        /// is requested and the session is running, any closed entries for the same symbol are
        /// removed, the given entry is added to the session list, and a top-list data feed is
        /// started for its symbol at its last price.
        /// </summary>
        public void HideMoneyMachineExitStrategy(bool saveAndAddSymbolTopListService, int userAccountId, string brokerInternalCode, MoneyMachineSymbolPositionClass moneyMachineSymbolPosition) {
            splitContainerDataGrid.Panel2Collapsed = true;
            moneyMachineExitStrategyControl1.Visible = false;

            if (saveAndAddSymbolTopListService) {
                MoneyMachineSessionClass moneyMachineSessionByUserAccountID = _moneyMachineEngine.GetSessionByUserAccountID(userAccountId, brokerInternalCode);
                if (moneyMachineSessionByUserAccountID != null) {
                    if (moneyMachineSessionByUserAccountID.AutoTradingRunning) {
                        if (moneyMachineSymbolPosition != null) {
                            // Only entries that are not open are removed, so an open entry with
                            // the same symbol stays in the list next to the added one.
                            moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.RemoveAll(x => x.Symbol == moneyMachineSymbolPosition.Symbol && !x.Open);
                            moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.Add(moneyMachineSymbolPosition);
                            moneyMachineSessionByUserAccountID.CreateSymbolTopListDataFeed(moneyMachineSymbolPosition.Symbol, moneyMachineSymbolPosition.LastPrice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the exit strategy panel but has no share check. Its Find takes the first
        /// entry with the symbol whether it is open or closed, and a null result is passed to the
        /// debug control as is.
        /// </summary>
        private void ShowMoneyMachineSymbolPositionDebug(Position position) {
            if (position != null) {
                MoneyMachineSessionClass moneyMachineSessionByUserAccountID = _moneyMachineEngine.GetSessionByUserAccountID(position.Account.UserAccountId, position.Broker.InternalCode());
                if (moneyMachineSessionByUserAccountID != null) {
                    if (moneyMachineSessionByUserAccountID.AutoTradingRunning) {
                        string positionSymbol = position.Symbol;
                        splitContainerDataGrid.Panel2Collapsed = false;
                        splitContainerDataGrid.SplitterDistance = splitContainerDataGrid.Width - splitContainerDataGrid.Panel2MinSize;
                        moneyMachineExitStrategyControl1.Visible = false;
                        moneyMachineSymbolPositionDebugControl1.Visible = true;
                        moneyMachineSymbolPositionDebugControl1.BringToFront();
                        MoneyMachineSymbolPositionClass symbolPosition = moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.Find(x => x.Symbol == positionSymbol);
                        moneyMachineSymbolPositionDebugControl1.ShowSymbolPosition(this, symbolPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Hides both side controls, so it also closes the exit strategy editor if that editor was
        /// showing.
        /// </summary>
        public void HideMoneyMachineSymbolPositionDebug() {
            splitContainerDataGrid.Panel2Collapsed = true;
            moneyMachineSymbolPositionDebugControl1.Visible = false;
            moneyMachineExitStrategyControl1.Visible = false;
        }

        /// <summary>
        /// Builds a stop loss from the open money machine entry for the position's symbol, and
        /// returns null when there is no running session, no open entry or no stop price.
        /// </summary>
        private TemporaryStopLossModel GetMoneyMachineSymbolPositionStopLoss(Position position) {
            TemporaryStopLossModel stopLoss = null;
            if (position != null) {
                MoneyMachineSessionClass moneyMachineSessionByUserAccountID = _moneyMachineEngine.GetSessionByUserAccountID(position.Account.UserAccountId, position.Broker.InternalCode());
                if (moneyMachineSessionByUserAccountID != null) {
                    if (moneyMachineSessionByUserAccountID.AutoTradingRunning) {
                        string positionSymbol = position.Symbol;
                        MoneyMachineSymbolPositionClass symbolPosition = moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.Find(x => x.Symbol == positionSymbol && x.Open);
                        if (symbolPosition != null) {
                            double? stopPrice = null;
                            // Trade wave entries use only TradeWaveStopPrice. Other entries use
                            // TrailingStopAmount when the trailing stop is activated, and
                            // otherwise ForcedStopPrice. For example, with trade wave off, the
                            // trailing stop active, TrailingStopAmount 12.5 and ForcedStopPrice
                            // 11, the result is 12.5.
                            if (symbolPosition.UseTradeWave) {
                                if (symbolPosition.TradeWaveStopPrice.HasValue) {
                                    stopPrice = symbolPosition.TradeWaveStopPrice.Value;
                                }
                            }
                            else {
                                if (symbolPosition.TrailingStopActivated) {
                                    stopPrice = symbolPosition.TrailingStopAmount;
                                }
                                else if (symbolPosition.ForcedStopPrice.HasValue) {
                                    stopPrice = symbolPosition.ForcedStopPrice.Value;
                                }
                            }

                            if (stopPrice.HasValue) {
                                // The price is converted from double to decimal, and the account
                                // name is taken from the position rather than from the session.
                                stopLoss = new TemporaryStopLossModel() {
                                    AccountName = position.Account.Name,
                                    Price = (decimal)stopPrice
                                };
                            }
                        }
                    }
                }
            }

            return stopLoss;
        }

        /// <summary>
        /// Returns true when a running session has any non-null entry for the symbol, open or
        /// closed. A null position, a missing session or stopped auto trading all give false.
        /// </summary>
        private bool IsPositionInMoneyMachine(Position position) {
            bool isPositionInMoneyMachine = false;
            if (position != null) {
                MoneyMachineSessionClass moneyMachineSessionByUserAccountID = _moneyMachineEngine.GetSessionByUserAccountID(position.Account.UserAccountId, position.Broker.InternalCode());
                if (moneyMachineSessionByUserAccountID != null) {
                    if (moneyMachineSessionByUserAccountID.AutoTradingRunning) {
                        isPositionInMoneyMachine = moneyMachineSessionByUserAccountID.MoneyMachineSymbolPositions.Find(x => x != null && x.Symbol == position.Symbol) != null;
                    }
                }
            }

            return isPositionInMoneyMachine;
        }

        /// <summary>
        /// BeginInvokeIfRequired queues the work on the control's UI thread when called from
        /// another thread. In that case this method returns before the form exists. The form is
        /// shown modeless, and the three callbacks go to its constructor.
        /// </summary>
        public void ShowMoneyMachineExitPositionForm(string symbol, bool isLong, decimal shares, int timeInPosition, decimal percentGainLoss, decimal unrealizedProfit, int secondsToRespond, System.Action exitPositionAction, System.Action stayInPositionAction, System.Action tightenStopAction, bool forcedStopPriceUpdated) {
            CyleNia.TIProGUI.MiscHelper.BeginInvokeIfRequired(this, new System.Windows.Forms.MethodInvoker(() => {
                MoneyMachineExitPositionForm moneyMachineExitPositionForm = new MoneyMachineExitPositionForm(exitPositionAction, stayInPositionAction, tightenStopAction);
                moneyMachineExitPositionForm.Symbol = symbol;
                moneyMachineExitPositionForm.Long = isLong;
                moneyMachineExitPositionForm.Shares = shares;
                moneyMachineExitPositionForm.TimeInPosition = timeInPosition;
                moneyMachineExitPositionForm.PercentGainLoss = percentGainLoss;
                moneyMachineExitPositionForm.UnrealizedProfit = unrealizedProfit;
                moneyMachineExitPositionForm.SecondsToRespond = secondsToRespond;
                // When the forced stop price was already updated, the tighten-stop choice is
                // turned off on the form.
                if (forcedStopPriceUpdated)
                {
                    moneyMachineExitPositionForm.TurnOffTightenStop();
                }
                moneyMachineExitPositionForm.SetLinkChannel(_linkChannel);
                moneyMachineExitPositionForm.Show();
            }));
        }

        /// <summary>
        /// A null or empty symbol closes every open exit position form. Otherwise only forms with a
        /// matching Symbol are closed.
        /// </summary>
        public void CloseMoneyMachineExitPositionForms(string symbol) {
            CyleNia.TIProGUI.MiscHelper.BeginInvokeIfRequired(this, new System.Windows.Forms.MethodInvoker(() => {
                // The forms are copied into a list first because closing a form removes it from
                // Application.OpenForms, and changing that collection while enumerating it would
                // throw.
                List<MoneyMachineExitPositionForm> moneyMachineExitPositionForms = System.Windows.Forms.Application.OpenForms.OfType<MoneyMachineExitPositionForm>().Where(x => !x.IsDisposed).ToList();
                foreach (MoneyMachineExitPositionForm moneyMachineExitPositionForm in moneyMachineExitPositionForms) {
                    if (string.IsNullOrEmpty(symbol) || moneyMachineExitPositionForm.Symbol == symbol) {
                        moneyMachineExitPositionForm.Close();
                    }
                }
            }));
        }

        /// <summary>
        /// The grid row index is used directly as an index into _rowDatas, so grid rows and
        /// _rowDatas must stay in the same order. The row must hold a Position under "object", or
        /// nothing is sent.
        /// </summary>
        private void DoExternalLinking(int index, TemporaryStopLossModel temporaryStopLoss = null) {
            
            if (index != -1) {
                RowData rowData = _rowDatas[index];
                if ((rowData != null)
                 && rowData.Data.ContainsKey("object")
                 && (rowData.Data["object"] is Position position)) {
                    SetOrderEntryAccount(position);
                    UpdateDailyProfitLossDetailChart(position);
                    string symbol = position.Symbol;
                    // The exchange comes from the symbol details cache, and a null exchange
                    // becomes an empty string.
                    string exchange = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";
                    // These keys are written into the shared row data itself before it is sent, so
                    // they stay on the row afterward. The stop loss keys are only set when a stop
                    // loss is supplied.
                    rowData.Data["IS_TRADE"] = "1";
                    if (temporaryStopLoss != null) {
                        rowData.Data["TEMPORARY_STOP_LOSS_PRICE"] = temporaryStopLoss.Price;
                        rowData.Data["TEMPORARY_STOP_LOSS_ACCOUNT"] = temporaryStopLoss.AccountName;
                    }
                    GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(ParentForm));
                }
            }
        }

        /// <summary>
        /// Assigns the position to one detail profit/loss chart, looking first in the tab pages
        /// under the parent form and then in standalone open forms. index numbers the detail charts
        /// across both groups in that order. The first pass fills only an empty chart, meaning one
        /// with no symbol and no account. Later passes take the first chart after
        /// _lastProfitLossDetailChartIndex, so clicks rotate through full charts.
        /// </summary>
        private void UpdateDailyProfitLossDetailChart(Position position) {
            bool done = false;
            int loop = 0;
            while (!done) {
                int index = 0;
                IEnumerable<TITabPageWithSingleControl> chartTabPages;
                if (_parentForm != null) {
                    // The grandparent form is searched when _parentForm is not set.
                    chartTabPages = GuiEnvironment.GetAll(_parentForm, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>();
                }
                else {
                    chartTabPages = GuiEnvironment.GetAll(ParentForm.ParentForm, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>();
                }
                foreach (TITabPageWithSingleControl tabPage in chartTabPages) {
                    if ((tabPage.TheControl is ChromiumProfitLossControl chart) && (chart.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.DETAIL)) {
                        if (string.IsNullOrEmpty(chart.Symbol) && string.IsNullOrEmpty(chart.AccountName)) {
                            chart.AccountName = position.Account.Name;
                            chart.Symbol = position.Symbol;
                            _lastProfitLossDetailChartIndex = index;
                            done = true;
                            break;
                        }
                        else if ((loop > 0) && (index > _lastProfitLossDetailChartIndex)) {
                            chart.AccountName = position.Account.Name;
                            chart.Symbol = position.Symbol;
                            _lastProfitLossDetailChartIndex = index;
                            done = true;
                            break;
                        }

                        ++index;
                    }
                }

                if (!done) {
                    List<FormWithSingleControl> chartForms = System.Windows.Forms.Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList();
                    foreach (FormWithSingleControl formWithChromiumChart in chartForms) {
                        // Standalone forms continue the numbering that the tab pages started, so
                        // with two chart tabs the first chart form is index 2.
                        if ((formWithChromiumChart.TheControl is ChromiumProfitLossControl chromiumChart) && (chromiumChart.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.DETAIL)) {
                            if (string.IsNullOrEmpty(chromiumChart.Symbol) && string.IsNullOrEmpty(chromiumChart.AccountName)) {
                                chromiumChart.AccountName = position.Account.Name;
                                chromiumChart.Symbol = position.Symbol;
                                _lastProfitLossDetailChartIndex = index;
                                done = true;
                                break;
                            }
                            else if ((loop > 0) && (index > _lastProfitLossDetailChartIndex)) {
                                chromiumChart.AccountName = position.Account.Name;
                                chromiumChart.Symbol = position.Symbol;
                                _lastProfitLossDetailChartIndex = index;
                                done = true;
                                break;
                            }

                            ++index;
                        }
                    }
                }

                ++loop;
                if (!done) {
                    // After a failed pass, the last index is reset to -1 so the next pass starts
                    // again at chart 0. For example, with three full charts and a last index of 2,
                    // passes 1 and 2 find nothing, loop reaches 3, the reset happens, and pass 3
                    // assigns chart 0.
                    if (((loop >= 2) && (_lastProfitLossDetailChartIndex >= index))
                      || (loop > 2)) {
                        _lastProfitLossDetailChartIndex = -1;
                    }
                }

                if (index == 0)
                    break; // will just end up looping forever.
            }
        }

        /// <summary>
        /// Only the new order entry control receives the account. With the older order entry,
        /// nothing changes.
        /// </summary>
        private void SetOrderEntryAccount(Position position) {
            if (_showNewOrderEntryControl) {
                OrderEntryControl.OrderAccount = position.Account;
            }
        }

        /// <summary>
        /// The selected cells are saved before the selection is cleared, and setSelectedRows runs
        /// afterward on every path.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            
            UpdateSelectedCellDictionary();
            dataGridView1.ClearSelection();
            
            if (e.RowIndex == -1) {
                // We are sorting by column
                Column column = (Column)dataGridView1.Columns[e.ColumnIndex];
                // A header double-click records the use case, makes this column the sort column
                // and re-sorts the rows.
                if (null != column && null != column.ColumnInfo) {
                    GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.Sort." + column.ColumnInfo.InternalCode, _sendManager);
                    _sortByColumn = column.ColumnInfo;
                    _sorting = true;
                    // With _sorting true, each double-click flips the order: Z_TO_A becomes
                    // A_TO_Z, and any other value becomes Z_TO_A.
                    if (!_sorting)
                        _sortType = SortType.A_TO_Z;
                    else if (_sortType == SortType.Z_TO_A)
                        _sortType = SortType.A_TO_Z;
                    else
                        _sortType = SortType.Z_TO_A;
                    // Sorts the grid together with _rowDatas, which keeps the row-index lookup in
                    // DoExternalLinking valid. The header cells are then refreshed for the sort
                    // column.
                    RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                    RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                }
            }
            else if (_rowDatas.Count > e.RowIndex && !GuiEnvironment.IntegrationSupportSingleClick) {
                int index = e.RowIndex;
                DoExternalLinking(index);
            }
            
            
            setSelectedRows();
        }

        /// <summary>
        /// Raises MessageSent with the source label, which defaults to "PositionsGrid", and does
        /// nothing without subscribers.
        /// </summary>
        private void SendMessage(string message, string source = "PositionsGrid") {
            if (MessageSent != null)
                MessageSent(message, source);
        }

        private void buttonSelectAll_Click(object sender, System.EventArgs e)
        {
            dataGridView1.SelectAll();
        }

        /// <summary>
        /// Selects rows with positive shares and deselects rows whose position is flat, short or
        /// null. Rows that lack RowData or an "object" key keep their current selection state.
        /// </summary>
        private void buttonSelectLong_Click(object sender, System.EventArgs e) {
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList()) { //<-- must convert to .ToList so selection can work
                RowData rowData = row.DataBoundItem as RowData;
                if ((rowData != null) && rowData.Data.ContainsKey("object")) {
                    Position p = rowData.Data["object"] as Position;

                    if (p != null) {
                        if (p.Shares > 0) {
                            row.Selected = true;
                        }
                        else {
                            row.Selected = false;
                        }
                    }
                    else {
                        row.Selected = false;
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the long selection using negative shares, so flat positions are deselected by
        /// both buttons.
        /// </summary>
        private void buttonSelectShort_Click(object sender, System.EventArgs e) {
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList()) {  //<-- must convert to .ToList so selection can work
                RowData rowData = row.DataBoundItem as RowData;
                if ((rowData != null) && rowData.Data.ContainsKey("object")) {
                    Position p = rowData.Data["object"] as Position;

                    if (p != null) {
                        if (p.Shares < 0) {
                            row.Selected = true;
                        }
                        else {
                            row.Selected = false;
                        }
                    }
                    else {
                        row.Selected = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Open advanced OEP
        /// </summary>
        private void buttonAdvancedOEP_Click(object sender, EventArgs e) {
            // Prefers the grandparent form, where the grid sits inside a form that is itself
            // hosted in another, and falls back to the direct parent form. The charts open for
            // _orderEntrySymbol.
            Form parentForm = ParentForm?.ParentForm;
            if (parentForm == null) {
                parentForm = ParentForm;
            }
            Charts.OpenAdvancedOEPCharts(_orderEntrySymbol, parentForm);
        }
        /// <summary>
        /// The dialog is given the count of selected non-flat positions, and exit orders are
        /// submitted only when the user confirms with OK.
        /// </summary>
        private void buttonLimitOut_Click(object sender, EventArgs e) {
            LimitOutForm form = new LimitOutForm(SelectedPositionCount());
            if (form.ShowDialog() == DialogResult.OK) {
                SubmitLimitExitOrders(form.LimitOffset);
            }
        }
        /// <summary>
        /// Counts selected rows holding a non-zero position. As a side effect it enables the trade
        /// buttons when the count is above zero and disables them otherwise.
        /// </summary>
        private int SelectedPositionCount() {
            int positionCount = 0;
            foreach (DataGridViewRow row in dataGridView1.SelectedRows) {
                RowData rowData = row.DataBoundItem as RowData;
                if ((rowData != null) && rowData.Data.ContainsKey("object")) {
                    Position p = rowData.Data["object"] as Position;

                    if ((p != null) && (p.Shares != 0)) {
                        positionCount++;
                    }
                }
            }

            SetTradeButtonsEnabledStatus((positionCount > 0));
            return positionCount;
        }
        /// <summary>
        /// Raises LimitOut once per selected non-flat position with the offset chosen in the
        /// dialog, and skips every row when LimitOut has no subscribers.
        /// </summary>
        private void SubmitLimitExitOrders(decimal limitOffset) {
            foreach (DataGridViewRow row in dataGridView1.SelectedRows) {
                RowData rowData = row.DataBoundItem as RowData;
                if ((rowData != null) && rowData.Data.ContainsKey("object")) {
                    Position p = rowData.Data["object"] as Position;

                    if ((p != null) && (LimitOut != null) && (p.Shares != 0)) {
                        LimitOut(p, limitOffset);
                    }
                }
            }
        }

        private void dataGridView1_Click(object sender, System.EventArgs e)
        {
            // A plain click away from the header clears the selection when no current position is
            // set.
            if (!_hoveringOnHeader && _currentPosition == null)
                dataGridView1.ClearSelection();
        }

        private void dataGridView1_Resize(object sender, EventArgs e) {
            // Exceptions from repositioning are caught and dropped here. The header-height handler
            // calls the same method without a guard.
            try {
                SetLeftButtonPosition();
            } catch(Exception err){
                string s = err.Message; //unused
            }
        }

        private void SetLeftButtonPosition() {
            // The fixed margin is applied only once the grid has columns. Before that, the button
            // keeps its current margin.
            if (dataGridView1.Columns.Count > 0) {
                buttonFlatten.Margin = new Padding(3, 2, 3, 3);
            }
        }

        private void dataGridView1_ColumnHeadersHeightChanged(object sender, EventArgs e) {
            SetLeftButtonPosition();
        }


        private void showPLGraphToolStripMenuItem_CheckedChanged(object sender, EventArgs e) {
            // The stored flag is read back from Visible, which WinForms reports as false while any
            // parent is hidden, so it can differ from Checked.
            flowLayoutPanelCharts.Visible = showPLGraphsToolStripMenuItem.Checked;
            _profitGraphVisible = flowLayoutPanelCharts.Visible;
        }

        private void showOrderEntryToolStripMenuItem_Click(object sender, EventArgs e) {
            // The menu item controls whichever order entry is in use, and _orderEntryVisible
            // follows that control's Visible value.
            if (_showNewOrderEntryControl) {
                OrderEntryControl.Visible = showOrderEntryToolStripMenuItem1.Checked;
                _orderEntryVisible = OrderEntryControl.Visible;
            }
            else {
                OrderEntry.Visible = showOrderEntryToolStripMenuItem1.Checked;
                _orderEntryVisible = OrderEntry.Visible;
            }
        }

        private void showFiltersToolStripMenuItem_CheckedChanged(object sender, EventArgs e) {
            // Shows or hides the filter panel, following the same Checked-to-Visible pattern as
            // the other panels.
            flowLayoutPanelFilters.Visible = showFiltersToolStripMenuItem1.Checked;
            _filtersVisible = flowLayoutPanelFilters.Visible;
        }

        private void showOrderButtonsToolStripMenuItem_CheckedChanged(object sender, EventArgs e) {
            // Shows or hides the order button panel and keeps _orderButtonsVisible in step with
            // it.
            flowLayoutPanelButtons.Visible = showOrderButtonsToolStripMenuItem1.Checked;
            _orderButtonsVisible = flowLayoutPanelButtons.Visible;
        }

        private void labelFilteredProfit_MouseClick(object sender, MouseEventArgs e) {
        }

        private void labelOpenProfit_MouseClick(object sender, MouseEventArgs e) {
        }

        private void labelClosedProfit_MouseClick(object sender, MouseEventArgs e) {
        }

        private void comboBoxStrategies_Click(object sender, EventArgs e) {

            // Removing the handler before adding it keeps exactly one subscription, no matter how
            // many times the combo is clicked.
            _strategyCheckedListBox.ItemCheck -= _strategyCheckedListBox_ItemCheck;
            _strategyCheckedListBox.ItemCheck += _strategyCheckedListBox_ItemCheck;
            _strategyCheckedListBox.BorderStyle = BorderStyle.None;
            _strategyCheckedListBox.CheckOnClick = true;
            _strategyDropDownPanel.AutoScroll = true;

            _strategyCheckedListBox.Visible = true;
            _strategyCheckedListBox.Location = new Point(comboBoxStrategies.Left, comboBoxStrategies.Bottom);

            // The width becomes the measured width plus 40 whenever an item is wider than the
            // current value, and each item adds its height plus 6. For example, items 100 and 150
            // wide give 190, and three items 15 high give 63.
            int strategyTextWidth = 0;
            int strategyTextHeight = 0;
            // Both strategy lists are copied with ToList before measuring, and the named
            // strategies and AI strategies share one width and one height total.
            foreach (var s in _strategies.ToList()) {
                Size size = System.Windows.Forms.TextRenderer.MeasureText(s.Name, _strategyCheckedListBox.Font);
                if (size.Width > strategyTextWidth) {
                    strategyTextWidth = size.Width + 40;
                }
                strategyTextHeight += size.Height + 6;
            }

            foreach (var s in _ai_strategies.ToList())
            {
                Size size = System.Windows.Forms.TextRenderer.MeasureText(s, _strategyCheckedListBox.Font);
                if (size.Width > strategyTextWidth)
                {
                    strategyTextWidth = size.Width + 40;
                }
                strategyTextHeight += size.Height + 6;
            }

            // The height is capped at this control's Bottom, and AutoScroll on the panel covers
            // items that do not fit.
            if (strategyTextHeight > this.Bottom) {
                _strategyCheckedListBox.Height = this.Bottom;
            }
            else {
                _strategyCheckedListBox.Height = strategyTextHeight;
            }

            _strategyCheckedListBox.Width = strategyTextWidth;

            // AutoSize is off and margins and padding are zero so the drop-down matches the list
            // box size exactly. It is shown directly under the combo and takes focus.
            ToolStripDropDown dropDown = new ToolStripDropDown {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_strategyCheckedListBox.Width, _strategyCheckedListBox.Height)
            };

            ToolStripControlHost hostedControl = new ToolStripControlHost(_strategyCheckedListBox) {
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                AutoSize = false,
                Size = new Size(_strategyCheckedListBox.Width, _strategyCheckedListBox.Height)
            };

            dropDown.Items.Add(hostedControl);
            dropDown.Show(comboBoxStrategies, 0, comboBoxStrategies.Height);
            dropDown.Focus();
            _strategyDropDownPanel.Size = hostedControl.Size;
        }

        /// <summary>
        /// ItemCheck fires before the new check state is applied, so CheckedItems still holds the
        /// old set. The change is therefore applied by hand from e.NewValue. Only string items are
        /// collected.
        /// </summary>
        private void _strategyCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e) {

            _selectedStrategyNames.Clear();

            foreach (string s in _strategyCheckedListBox.CheckedItems.OfType<string>()) {
                _selectedStrategyNames.Add(s);
            }

            string changedItem = _strategyCheckedListBox.Items[e.Index] as string;

            if (!string.IsNullOrWhiteSpace(changedItem) && (e.NewValue == CheckState.Checked) && !_selectedStrategyNames.Contains(changedItem)) {
                _selectedStrategyNames.Add(changedItem);
            }
            else if (!string.IsNullOrWhiteSpace(changedItem) && (e.NewValue == CheckState.Unchecked) && _selectedStrategyNames.Contains(changedItem)) {
                _selectedStrategyNames.Remove(changedItem);
            }

            // Positions are rebound when the today's profit chart is initialized. Otherwise they
            // are updated on the UI thread, and nothing is refreshed when there are no positions.
            if (_chartTodaysProfitInitialized && _positions.ToList().Count > 0) {
                DoDataBinding();
            }
            else if(_positions.ToList().Count > 0) {
                CyleNia.TIProGUI.MiscHelper.InvokeIfRequired(this, UpdatePositions);
            }
                        
            // The first combo item is rewritten as a summary label: 0 gives "All Strategies", 1
            // gives "1 Strategy" and 3 gives "3 Strategies". Selecting index 0 then displays it.
            if (_selectedStrategyNames.Count == 0) {
                comboBoxStrategies.Items[0] = "All Strategies";
            }
            else if(_selectedStrategyNames.Count == 1) {
                comboBoxStrategies.Items[0] = _selectedStrategyNames.Count.ToString() + " Strategy";
            }
            else {
                comboBoxStrategies.Items[0] = _selectedStrategyNames.Count.ToString() + " Strategies";
            }
            comboBoxStrategies.SelectedIndex = 0;
        }
        /// <summary>
        /// Builds the same hosted drop-down as the strategy combo, but its entries are the
        /// PositionTypeFilter enum names. Removing and re-adding the handler again keeps exactly
        /// one subscription.
        /// </summary>
        private void comboBoxPositionType_Click(object sender, EventArgs e) {

            _positionTypeCheckedListBox.ItemCheck -= _positionTypeCheckedListBox_ItemCheck;
            _positionTypeCheckedListBox.ItemCheck += _positionTypeCheckedListBox_ItemCheck;
            _positionTypeCheckedListBox.BorderStyle = BorderStyle.None;
            _positionTypeCheckedListBox.CheckOnClick = true;
            _positionTypeDropDownPanel.AutoScroll = true;

            _positionTypeCheckedListBox.Visible = true;
            _positionTypeCheckedListBox.Location = new Point(comboBoxPositionType.Left, comboBoxPositionType.Bottom);

            int strategyTextWidth = 0;
            int strategyTextHeight = 0;
            // Each enum value is measured by its name, using the same 40-pixel width padding and
            // 6-pixel row spacing as the strategy list.
            foreach (var s in Enum.GetValues(typeof(PositionTypeFilter))) {
                Size size = System.Windows.Forms.TextRenderer.MeasureText(s.ToString(), _positionTypeCheckedListBox.Font);
                if (size.Width > strategyTextWidth) {
                    strategyTextWidth = size.Width + 40;
                }
                strategyTextHeight += size.Height + 6;
            }

            // The height is capped at this control's Bottom, and the panel scrolls when the list
            // is taller.
            if (strategyTextHeight > this.Bottom) {
                _positionTypeCheckedListBox.Height = this.Bottom;
            }
            else {
                _positionTypeCheckedListBox.Height = strategyTextHeight;
            }

            _positionTypeCheckedListBox.Width = strategyTextWidth;

            ToolStripDropDown dropDown = new ToolStripDropDown {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_positionTypeCheckedListBox.Width, _positionTypeCheckedListBox.Height)
            };

            ToolStripControlHost hostedControl = new ToolStripControlHost(_positionTypeCheckedListBox) {
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                AutoSize = false,
                Size = new Size(_positionTypeCheckedListBox.Width, _positionTypeCheckedListBox.Height)
            };

            dropDown.Items.Add(hostedControl);
            dropDown.Show(comboBoxPositionType, 0, comboBoxPositionType.Height);
            dropDown.Focus();
            _positionTypeDropDownPanel.Size = hostedControl.Size;
        }
    }
}
