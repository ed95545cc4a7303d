/*
 * Implements the positions grid's user interaction: context-menu commands that attach stop-loss,
 * time-stop and target orders to the selected position, keyboard and mouse handling that tracks
 * row and cell selection, account filtering, and teardown. The three order commands share one
 * flow: validate the single selected position, ask for a price or time in a dialog, collect the
 * position's OCA group through GetOcaGroup, then submit through the position's broker. A shared
 * _remainPaused flag, together with PauseSurfing and UnPauseSurfing, stops the SurfManager while
 * menus or dialogs are open and keeps it from restarting until the interaction ends. Selection is
 * remembered in _selectedRowList and _selectedRowCellDictionary, keyed by Symbol and StrategyName,
 * so setSelectedRows can reapply it to the grid's rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;
using CyleNia.ServerConnection;
using Newtonsoft.Json;

namespace EvvoTia
{
    /// <summary>
    /// Contains the grid displaying the positions.
    /// </summary>
    public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        #region Events

        /// <summary>
        /// Attaches a manual stop-loss order to the single selected position, unless it is flat or
        /// already has a live stop loss.
        /// </summary>
        private void addStopOrderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Set before any dialog opens so that a mouse-leave during the dialog cannot restart
            // surfing through UnPauseSurfing.
            _remainPaused = true;
            // With zero or several rows selected the handler does nothing except clear the pause
            // flag at the end.
            if (this.dataGridView1.SelectedRows.Count == 1)
            {
                var p = GetPosition(this.dataGridView1.SelectedRows[0]);
                if (p != null)
                {
                    // A flat position has nothing to protect, so no order is sent.
                    if (p.Shares == 0)
                    {
                        MessageBox.Show(
                            p.Symbol + " has no shares.");
                    }
                    else if (p.StopLossOrder != null && p.StopLossOrder.Where(x => x.IsLive).ToList().Count > 0)
                    {
                        // The stop-loss check looks for any live order in the list, whereas the
                        // time-stop and target handlers look only at the first order.
                        MessageBox.Show(
                            p.Symbol + " already has a stop loss order.");
                    }
                    else
                    {
                        // The price dialog is seeded with the position's average cost as a
                        // starting stop price.
                        SelectPriceForm form = new SelectPriceForm(p.Instrument, p.AverageCost);

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // An OK result with no price entered submits nothing.
                            if (form.Price.HasValue)
                            {
                                decimal stopPrice = form.Price.Value;
                                // Reusing the existing OCA group links the new stop with any time
                                // stop or target already on the position; only the first group
                                // returned is used.
                                List<OcaGroup> ocaGroups = GetOcaGroup(p);
                                TradingStrategy strategy = p.Strategy;
                                // The strategy's Account is overwritten with the position's
                                // account before submission, so the order is attributed to that
                                // account.
                                if (strategy != null)
                                    strategy.Account = p.Account;
                                // Order size is the absolute share count, and the direction flag
                                // is true for shorts; for example, Shares = -200 gives 200 shares
                                // with the flag true.
                                decimal shares = Math.Abs(p.Shares);
                                SendMessage("Submitting manual stop loss order from positions grid for " + p.Symbol + " at " + stopPrice.ToString("N2") + " for " + shares.ToString() + " shares " + (p.Shares < 0).ToString(), "Stop Loss");
                                // Stop order with the chosen price in the stop-price slot,
                                // good-till-cancelled, tagged as an engine stop loss.
                                p.Broker.SubmitOrder(p.Account, p.Symbol, p.Shares < 0, TradeType.Stop, shares, null, stopPrice, strategy, null,
                                    null, ocaGroups.First(), null, null, TradeOrderSource.TIPRO_ENGINE_STOP_LOSS, "STK", "GTC");
                            }
                        }
                    }
                }
            }

            // Clearing the flag before UnPauseSurfing lets surfing resume once the command has
            // finished.
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Attaches a manual time stop, a market order that becomes active at a chosen time, to the
        /// single selected position.
        /// </summary>
        private void addTimeStopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Blocks surfing from resuming while the time-stop dialog is open.
            _remainPaused = true;
            if (this.dataGridView1.SelectedRows.Count == 1)
            {
                var p = GetPosition(this.dataGridView1.SelectedRows[0]);
                if (p != null)
                {
                    // Refuses flat positions because there are no shares to close.
                    if (p.Shares == 0)
                    {
                        MessageBox.Show(
                            p.Symbol + " has no shares.");
                    }
                    else if (p.TimeStopOrder!=null && p.TimeStopOrder.Count > 0 && p.TimeStopOrder.First().IsLive)
                    {
                        MessageBox.Show(
                            p.Symbol + " already has a time stop.");
                    }
                    else
                    {
                        // The dialog supplies the GoodAfterTime used as the order's activation
                        // time.
                        TimeStopAddForm ate = new TimeStopAddForm(p.Symbol);
                        if (ate.ShowDialog() == DialogResult.OK)
                        {
                            // Shares the position's existing OCA group so the time stop and any
                            // stop or target cancel one another.
                            List<OcaGroup> ocaGroups = GetOcaGroup(p);
                            TradingStrategy strategy = p.Strategy;
                            // Binds the strategy to the position's account before submission.
                            if (strategy != null)
                                strategy.Account = p.Account;
                            SendMessage("Submitting manual time stop from positions grid for " + p.Symbol + " for "+ate.GoodAfterTime.ToString(), "Time Stop");
                            //time stop order type is forced to 'Market'
                            p.Broker.SubmitOrder(p.Account, p.Symbol, p.Shares < 0, TradeType.Market, Math.Abs(p.Shares), null, null, strategy, ate.GoodAfterTime,
                                null, ocaGroups.First(), null, null, TradeOrderSource.TIPRO_ENGINE_TIME_STOP, "STK", "GTC");
                        }
                    }
                }
            }

            // Clears the pause hold and lets surfing restart if it was paused.
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Attaches a manual limit take-profit order to the single selected position.
        /// </summary>
        private void addTargetOrderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Keeps surfing paused through the price dialog.
            _remainPaused = true;
            if (this.dataGridView1.SelectedRows.Count == 1)
            {
                var p = GetPosition(this.dataGridView1.SelectedRows[0]);
                if (p != null)
                {
                    if (p.Shares == 0)
                    {
                        MessageBox.Show(
                            p.Symbol + " has no shares.");
                    }
                    else if (p.TargetOrder!=null && p.TargetOrder.Count > 0 && p.TargetOrder.First().IsLive)
                    {
                        MessageBox.Show(
                            p.Symbol + " already has a target order.");
                    }
                    else
                    {
                        // Unlike the stop-loss dialog, no starting price is offered.
                        SelectPriceForm form = new SelectPriceForm(p.Instrument, null);

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // Nothing is sent if the dialog closes with OK but no price.
                            if (form.Price.HasValue)
                            {
                                decimal targetPrice = form.Price.Value;
                                // Joins the same OCA group as the position's other exit orders, so
                                // whichever fills first cancels the rest.
                                List<OcaGroup> ocaGroups = GetOcaGroup(p);
                                TradingStrategy strategy = p.Strategy;
                                if (strategy != null)
                                    strategy.Account = p.Account;
                                SendMessage("Submitting manual target order from positions grid for " + p.Symbol + " at " + targetPrice.ToString("N2"), "Target Order");
                                // Limit order with the target in the limit-price slot and no stop
                                // price, closing the full absolute share count.
                                p.Broker.SubmitOrder(p.Account, p.Symbol, p.Shares < 0, TradeType.Limit, Math.Abs(p.Shares), targetPrice, null, strategy, null,
                                    null, ocaGroups.First(), null, null, TradeOrderSource.TIPRO_ENGINE_TAKE_PROFIT, "STK", "GTC");
                            }
                        }
                    }
                }
            }

            // Ends the pause hold and resumes surfing if allowed.
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Collects the OCA groups of the position's time stop, stop loss and target orders.
        /// When there are none, a new OCA group is created for the position.
        /// </summary>
        private List<OcaGroup> GetOcaGroup(Position position)
        {
            // Collects distinct groups in a fixed order: time stop orders first, then stop loss,
            // then target; callers take First(), so a time stop's group wins over the others.
            List<OcaGroup> ocaGroups = new List<OcaGroup>();
            // Any of the three lists may be null; they are replaced by an empty sequence below.
            IEnumerable<TradeOrder>[] orderLists = { position.TimeStopOrder, position.StopLossOrder, position.TargetOrder };
            foreach (IEnumerable<TradeOrder> orders in orderLists)
            {
                // ToList snapshots each list before iterating, so the loop works on a fixed copy.
                foreach (TradeOrder order in (orders ?? Enumerable.Empty<TradeOrder>()).ToList())
                {
                    // Orders without a group are skipped, and a group shared by several orders is
                    // added once. For example, a stop loss in group A and a target in group B give
                    // [A, B].
                    if (order.OcaGroup != null && !ocaGroups.Contains(order.OcaGroup))
                        ocaGroups.Add(order.OcaGroup);
                }
            }

            // Any existing group is returned as is and no new group is made.
            if (ocaGroups.Count > 0)
                return ocaGroups;

            // A position with no grouped orders gets a fresh name built from the symbol and the
            // current server time; symbol XYZ at time value 12345 gives "XYZ-OCA-12345".
            OcaGroup newGroup = new OcaGroup(position.Instrument.Symbol + "-OCA-" + ServerFormats.ToTimeT(ServerFormats.Now).ToString());
            ocaGroups.Add(newGroup);
            return ocaGroups;
        }

        /// <summary>
        /// Each thermograph label paints its own thermograph into the area Windows asks to redraw.
        /// </summary>
        void labelOpenShortThermograph_Paint(object sender, PaintEventArgs e)
        {
            _openShortThermograph.DrawRectangle(e.ClipRectangle, e.Graphics, true);
        }

        void labelOpenLongThermograph_Paint(object sender, PaintEventArgs e)
        {
            _openLongThermograph.DrawRectangle(e.ClipRectangle, e.Graphics, true);
        }

        void labelOpenPLThermograph_Paint(object sender, PaintEventArgs e)
        {
            _openProfitThermograph.DrawRectangle(e.ClipRectangle, e.Graphics, true);
        }

        /// <summary>
        /// Greys a button while it is pressed, recording its colour on the first press only so that
        /// later presses do not record grey as the original.
        /// </summary>
        void button_MouseDown(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                if (!_originalBackgroundColor.ContainsKey(button))
                    _originalBackgroundColor.Add(button, button.BackColor);
                button.BackColor = Color.Gray;
            }
        }

        /// <summary>
        /// Restores the colour recorded at the first press, or white if the button was never
        /// recorded.
        /// </summary>
        void button_MouseUp(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                Color color = Color.White;
                if (_originalBackgroundColor.ContainsKey(button))
                    color = _originalBackgroundColor[button];
                button.BackColor = color;
            }
        }

        /// <summary>
        /// Determines whether this grid will pin its dock or not.
        /// </summary>
        public bool Pinned
        {
            // Returns the stored flag, which chkPinned_CheckedChanged also keeps current.
            get
            {
                return _pinned;
            }
            set
            {
                // Setting true checks chkPinned, whose CheckedChanged handler pushes the pin to
                // the parent form; setting false leaves the checkbox as it is.
                _pinned = value;
                if (_pinned)
                {
                    this.chkPinned.Checked = true;
                }
            }
        }

        /// <summary>
        /// Mirrors the checkbox into _pinned and, when hosted in a FormWithSingleControl, into that
        /// form's Pinned property.
        /// </summary>
        private void chkPinned_CheckedChanged(object sender, EventArgs e)
        {
            _pinned = chkPinned.Checked;
            // Outside such a form only the local flag changes.
            if (this.Parent is FormWithSingleControl)
            {
                FormWithSingleControl form = (FormWithSingleControl)this.Parent;
                if (_pinned)
                {
                    form.Pinned = true;
                }
                else
                {
                    form.Pinned = false;
                }
            }
        }

        #region IO

        /// <summary>
        /// Detaches this control from shared services: quote feed events, the refresh timer, the
        /// order entry control, the robot form's positions filter and the embedded browser control.
        /// </summary>
        public void Cleanup()
        {
            // Flags any pending cloud-link load as aborted.
            _raceCloudLinkLoadAborted = true;

            // Unsubscribing from the global quote feed manager stops it from calling into this
            // disposed control.
            GuiEnvironment.QuoteFeedManager.QuoteFeedDataReceived -= QuoteFeedManager_QuoteFeedDataReceived;

            // The timer is nulled after disposal, so a second Cleanup call skips the timer,
            // order-entry and VisibleChanged teardown.
            if (_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Tick -= refreshTimer_Tick;
                _refreshTimer.Dispose(); _refreshTimer = null;
                if (OrderEntry != null)
                {
                    OrderEntry.ShowStatusChanged -= orderEntry_ShowStatusChanged;
                    OrderEntry.Cleanup();
                }
                VisibleChanged -= PositionsGrid_VisibleChanged;
            }

            // The robot form's positions filter is removed only while that form is not itself
            // closing.
            var RA = RobotUtils.FindExistingRobotForm();
            if (RA != null && !RA.RobotClosing)
            {
                RA.ProfitContinuumRemovePositionsFilter();
            }

            // Called unconditionally, outside the timer guard.
            _chromiumPositionsControl.Cleanup();
        }

        /// <summary>
        /// Resets the profit chart and, with the old order entry control in use, its fields once
        /// the server connection is gone.
        /// </summary>
        public void ConnectionClosed()
        {
            // Queues the work onto the control's UI thread when called from another thread.
            this.BeginInvokeIfRequired(() =>
            {
                ProfitChartClearRedraw(false);                

                if (!_showNewOrderEntryControl)
                {
                    // ResetControls runs only when the new order entry control is not shown.
                    this.OrderEntry.ResetControls();
                }
            });
        }

        private void saveAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Saves the current layout of this grid as the default positions layout file.
            Robot.SaveToolLayoutToFile(this, Robot.DEFAULT_POSITIONS_LAYOUT_FILE);
        }
        
        /// <summary>
        /// Opens the column configuration window and applies the chosen visible columns unless the
        /// user cancelled.
        /// </summary>
        private void columnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Holds surfing paused while the configuration window is up.
            _remainPaused = true;

            ConfigWindowWrapper conf = new TraditionalConfigWindowWrapper(ConfigurationType.POSITIONS, _connectionMaster);

            // The window is loaded with both the currently visible columns and all available
            // columns.
            conf.VisibleCustomColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns);
            conf.AllCustomColumns = RowDataHelper.GetAllColumns(_dataGridViewColumns);
            conf.ShowIt();

            // These column names are passed to ApplyVisibleColumns together with the user's
            // visible selection.
            string[] defaultBundle = { "Strategy", "Profit", "L/S", "Last Symbol",
                "Last Signal Time", "Time Stop" };

            if (!conf.CanceledAIColumnConfig)
            {
                RowDataHelper.ApplyVisibleColumns(defaultBundle, _columns, conf.VisibleCustomColumns, _dataGridViewColumnsNames);
            }

            // Releases the pause hold and lets surfing resume.
            _remainPaused = false;
            UnPauseSurfing();
        }
        #endregion

        #region AIUI

        /// <summary>
        /// Stops a running SurfManager, but only while the order entry area is visible; the true
        /// argument is passed to Stop.
        /// </summary>
        private void PauseSurfing()
        {
            SurfManager sm = SurfManager.Instance();
            if (sm != null && _orderEntryVisible)
            {
                if (sm.IsRunning)
                {
                    sm.Stop(true);
                }
            }
        }

        /// <summary>
        /// Restarts a paused SurfManager unless a menu or dialog currently holds _remainPaused, and
        /// only while order entry is visible.
        /// </summary>
        private void UnPauseSurfing()
        {
            SurfManager sm = SurfManager.Instance();
            if (sm != null && _orderEntryVisible)
            {
                if (sm.Paused && !_remainPaused)
                {
                    sm.Start(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Opening either context menu pauses surfing and sets the hold, so a mouse-leave while the
        /// menu is open does not restart it.
        /// </summary>
        private void contextMenuStrip1_Opened(object sender, EventArgs e)
        {
            _remainPaused = true;
            PauseSurfing();
        }

        /// <summary>
        /// Closing a menu only releases the hold; surfing resumes on the next mouse-leave or at the
        /// end of a menu command.
        /// </summary>
        private void contextMenuStrip1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            _remainPaused = false;
        }

        private void contextMenuStripConfigure_Opened(object sender, EventArgs e)
        {
            _remainPaused = true;
            PauseSurfing();
        }

        private void contextMenuStripConfigure_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            _remainPaused = false;
        }

        #endregion
        /// <summary>
        /// Leaving the control or any hooked child lets surfing resume.
        /// </summary>
        private void PositionGrid_MouseLeave(object sender, EventArgs e)
        {
            UnPauseSurfing();
        }

        /// <summary>
        /// Entering the control or any hooked child pauses surfing.
        /// </summary>
        private void PositionGrid_MouseEnter(object sender, EventArgs e)
        {
            PauseSurfing();
        }

        /// <summary>
        /// Hooks the pause and unpause handlers onto the control itself and onto the direct
        /// children of each listed container; controls nested deeper are not hooked.
        /// </summary>
        private void ApplyMouseEvents()
        {
            // Each call adds another subscription, so this method is meant to run once per
            // control.
            this.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            this.MouseEnter += new EventHandler(PositionGrid_MouseEnter);

            foreach (Control c in this.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }

            foreach (Control c in tableLayoutPanel1.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in flowLayoutPanelCharts.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in tableLayoutPanelTodayPLChartHeader.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in tableLayoutPanelStatistics.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in flowLayoutPanelFilters.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in tableLayoutPanelInner.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
            foreach (Control c in flowLayoutPanelButtons.Controls)
            {
                c.MouseEnter += new EventHandler(PositionGrid_MouseEnter);
                c.MouseLeave += new EventHandler(PositionGrid_MouseLeave);
            }
        }

        /// <summary>
        /// Reapplies the remembered selection to freshly bound rows, matching rows by Symbol and
        /// StrategyName rather than by object identity.
        /// </summary>
        private void setSelectedRows()
        {
            int i = 0;
            // With row highlighting on, whole rows are reselected from _selectedRowList; otherwise
            // the individual cells remembered per row are reselected.
            if (GuiEnvironment.HighlightGridRow)
            {
                foreach (DataGridViewRow r in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    RowData rowData = (RowData)r.DataBoundItem;
                    if (isRowInRowDataList(rowData, _selectedRowList))
                        r.Selected = true;
                    i++;
                }
            }
            else // Focus cells
            {
                foreach (DataGridViewRow r in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    RowData rowData = (RowData)r.DataBoundItem;
                    string symbol = rowData.GetAsString("Symbol", "");
                    string strategyName = rowData.GetAsString("StrategyName", "");
                    // In cell mode a row is considered only if its keys still appear in the
                    // current row data.
                    if (isRowInRowDataList(rowData, _rowDatas.ToList()))
                    {
                        // Each remembered row with matching keys reselects its stored column
                        // indices on this grid row.
                        foreach (KeyValuePair<RowData, List<int>> kv in _selectedRowCellDictionary.ToList())
                        {
                            if (kv.Key.GetAsString("Symbol", "") == symbol &&
                                kv.Key.GetAsString("StrategyName", "") == strategyName)
                            {
                                foreach (int columnIndex in kv.Value)
                                {
                                    r.Cells[columnIndex].Selected = true;
                                }
                            }
                        }
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Linear search: returns true when any entry has the same Symbol and StrategyName as the
        /// given row, with missing values read as empty strings.
        /// </summary>
        private bool isRowInRowDataList(RowData row, List<RowData> listInQuestion)
        {
            string symbol = row.GetAsString("Symbol", "");
            string strategyName = row.GetAsString("StrategyName", "");
            foreach (RowData rd in listInQuestion)
            {
                if (rd.GetAsString("Symbol", "") == symbol &&
                    rd.GetAsString("StrategyName", "") == strategyName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the remembered row selection from the grid's selected rows.
        /// </summary>
        private void updateSelectedRowList(DataGridViewCellEventArgs e)
        {
            _selectedRowList.Clear();
            RowData rowData = _rowDatas[e.RowIndex];
            foreach (DataGridViewRow r in dataGridView1.SelectedRows)
            {
                RowData rd = (RowData)r.DataBoundItem;
                _selectedRowList.Add(rd);
            }

        }

        /// <summary>
        /// Refresh the selectedCellDictionary.  
        /// </summary>
        private void UpdateSelectedCellDictionary()
        {
            // Rebuilt from scratch each time, so cells that are no longer selected drop out.
            _selectedRowCellDictionary.Clear();
            // Groups selected cells by their row; cells in columns 2 and 5 of one row give that
            // row the list [2, 5].
            foreach (DataGridViewCell dgvc in dataGridView1.SelectedCells)
            {
                RowData rd = (RowData)dgvc.OwningRow.DataBoundItem;
                if (_selectedRowCellDictionary.ContainsKey(rd))
                {
                    _selectedRowCellDictionary[rd].Add(dgvc.ColumnIndex);
                }
                else
                {
                    List<int> selectedCellColumnIndices = new List<int>();
                    selectedCellColumnIndices.Add(dgvc.ColumnIndex);
                    _selectedRowCellDictionary.Add(rd, selectedCellColumnIndices);
                }
            }
        }

        /// <summary>
        /// Clears whatever selection the grid holds after data binding.
        /// </summary>
        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            dataGridView1.ClearSelection();
        }

        /// <summary>
        /// RowEnter also fires for mouse clicks and programmatic moves; the key-state test limits
        /// linking to keyboard navigation.
        /// </summary>
        private void dataGridView1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            int newRowIndex = e.RowIndex;

            // Index -1 is excluded, and linking needs both the up/down integration setting and
            // focus on the grid.
            if (newRowIndex != -1 && GuiEnvironment.IntegrationSupportUpDownKeys && dataGridView1.Focused)
            {
                // Reads the live keyboard state through WPF's Keyboard class, because the event
                // itself carries no key information.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Down)
                    || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Up) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Enter)
                    || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageUp)
                    || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageDown))
                {
                    // Both selection records are refreshed before DoExternalLinking runs.
                    updateSelectedRowList(e);
                    UpdateSelectedCellDictionary();
                    DoExternalLinking(newRowIndex, null);
                }
            }
        }

        /// <summary>
        /// Handles keyboard actions after a key is released: arrow keys refresh the cell selection,
        /// Enter links the current row, and Space moves to the next row and links it.
        /// </summary>
        private void dataGridView1_KeyUp(object sender, KeyEventArgs e)
        {
            if (dataGridView1.Focused)
            {
                // Left and right change the selected cell but not the row, so only the cell
                // dictionary is updated.
                if (e.KeyCode.Equals(Keys.Right) || e.KeyCode.Equals(Keys.Left))
                {
                    UpdateSelectedCellDictionary();
                }
            }

            int newRowIndex = 0;
            // Exactly one selected row means row-selection mode.
            if (dataGridView1.SelectedRows.Count == 1) // Select rows mode
            {
                if (e.KeyCode == Keys.Enter)
                {
                    newRowIndex = dataGridView1.SelectedRows[0].Index;
                    DoExternalLinking(newRowIndex, null);
                }
                else if (e.KeyCode == Keys.Space) // Select next row
                {
                    int currentRow = dataGridView1.SelectedRows[0].Index;
                    newRowIndex = currentRow + 1;
                    // Stops at the last row; with 10 rows, Space on row 9 gives index 10, which is
                    // past the end, so nothing happens.
                    if (newRowIndex <= (_rowDatas.Count - 1))
                    {
                        // Moves the current cell to the new row's first visible column before the
                        // selection flags are swapped.
                        SetCurrentCell(newRowIndex);

                        dataGridView1.Rows[currentRow].Selected = false;
                        dataGridView1.Rows[newRowIndex].Selected = true;

                        // A row off screen is brought into view by scrolling two rows at a time
                        // until it shows; any exception raised while scrolling is caught and
                        // ignored.
                        if (!dataGridView1.Rows[newRowIndex].Displayed)
                        {
                            try
                            {
                                while (!dataGridView1.Rows[newRowIndex].Displayed)
                                {
                                    int i = dataGridView1.FirstDisplayedScrollingRowIndex;
                                    dataGridView1.FirstDisplayedScrollingRowIndex = i + 2;
                                }
                                dataGridView1.PerformLayout();
                            }
                            catch { }
                        }
                        else
                        {
                            // When the new row is visible but the one after it is not, the grid
                            // scrolls one row so the next Space press stays on screen.
                            if (newRowIndex + 1 < _rowDatas.Count
                                && !dataGridView1.Rows[newRowIndex + 1].Displayed)
                            {
                                try
                                {
                                    int i = dataGridView1.FirstDisplayedScrollingRowIndex;
                                    dataGridView1.FirstDisplayedScrollingRowIndex = i + 1;
                                    dataGridView1.PerformLayout();
                                }
                                catch { }
                            }
                        }
                        // Links the symbol of the newly selected row to other tools.
                        DoExternalLinking(newRowIndex, null);
                    }
                }
            }
            else if (dataGridView1.SelectedCells.Count != 0 && !TopListForm.moreThanOneRowWithSelectedCells(dataGridView1))  // Select cells mode   
            {
                // It's safe to update selectedRowData here, because selected cells are in single row.
                if (e.KeyCode == Keys.Enter)
                {

                    newRowIndex = dataGridView1.SelectedCells[0].RowIndex;
                    DoExternalLinking(newRowIndex, null);
                }
                else if (e.KeyCode == Keys.Space) // Select next cell
                {
                    int currentRow = dataGridView1.SelectedCells[0].RowIndex;
                    int currentCol = dataGridView1.SelectedCells[0].ColumnIndex;
                    newRowIndex = currentRow + 1;

                    if (newRowIndex <= (_rowDatas.Count - 1))
                    {
                        // Keeps the same column and moves down one row; setting CurrentCell
                        // changes the selection in cell mode.
                        dataGridView1.CurrentCell = dataGridView1[currentCol, newRowIndex];

                        // Same scrolling approach as row mode: two rows per step until displayed,
                        // exceptions swallowed.
                        if (!dataGridView1.Rows[newRowIndex].Displayed)
                        {
                            try
                            {
                                while (!dataGridView1.Rows[newRowIndex].Displayed)
                                {
                                    int i = dataGridView1.FirstDisplayedScrollingRowIndex;
                                    dataGridView1.FirstDisplayedScrollingRowIndex = i + 2;
                                }
                                dataGridView1.PerformLayout();
                            }
                            catch { }
                        }
                        else
                        {
                            // Scrolls one more row when the row after the new one is hidden.
                            if (newRowIndex + 1 < _rowDatas.Count
                                && !dataGridView1.Rows[newRowIndex + 1].Displayed)
                            {
                                try
                                {
                                    int i = dataGridView1.FirstDisplayedScrollingRowIndex;
                                    dataGridView1.FirstDisplayedScrollingRowIndex = i + 1;
                                    dataGridView1.PerformLayout();
                                }
                                catch { }
                            }
                        }
                        DoExternalLinking(newRowIndex, null);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the first visible column of the given row the current cell, because the grid does
        /// not accept an invisible cell as current.
        /// </summary>
        private void SetCurrentCell(int currentRow)
        {
            int i = 0;
            foreach (Column c in dataGridView1.Columns.OfType<Column>().ToList())
            {
                // Hidden columns advance the index; the first visible one is used and the loop
                // ends.
                if (c.Visible)
                {
                    dataGridView1.CurrentCell = dataGridView1[i, currentRow];
                    break;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Stores the hide-zero setting and rebinds only once the profit chart is initialized and
        /// positions exist.
        /// </summary>
        private void chkHideZeroPositions_CheckedChanged(object sender, EventArgs e)
        {
            _hideZeroPositions = chkHideZeroPositions.Checked;
            if ((_chartTodaysProfitInitialized) && (_positions.ToList().Count > 0))
                DoDataBinding();
        }

        /// <summary>
        /// Shows the account checklist as a drop-down under the account combo, sized to its
        /// contents.
        /// </summary>
        private void comboBoxAccounts_Click(object sender, EventArgs e)
        {
            // Removing before adding keeps repeated clicks from stacking several ItemCheck
            // handlers.
            _accountCheckedListBox.ItemCheck -= _accountCheckedListBox_ItemCheck;
            _accountCheckedListBox.ItemCheck += _accountCheckedListBox_ItemCheck;
            _accountCheckedListBox.BorderStyle = BorderStyle.None;
            _accountCheckedListBox.CheckOnClick = true;

            _accountsDropDownPanel.AutoScroll = true;
            _accountCheckedListBox.Visible = true;
            _accountCheckedListBox.Location = new Point(comboBoxAccounts.Left, comboBoxAccounts.Bottom);
            Int32 maxWidth = 0;
            Int32 totalHeight = 0;
            // Width follows the widest account name plus 40 pixels of padding, and height sums
            // each name's height plus 8 pixels.
            foreach (Account acct in _accounts.ToList())
            {
                Size size = TextRenderer.MeasureText(acct.PrivacyName, _accountCheckedListBox.Font);
                if (size.Width > maxWidth)
                {
                    maxWidth = size.Width + 40;
                }
                totalHeight += size.Height + 8;
            }

            // Height is capped at this control's Bottom coordinate so the list does not grow past
            // the control.
            if (totalHeight > Bottom)
            {
                _accountCheckedListBox.Height = Bottom;
            }
            else
            {
                _accountCheckedListBox.Height = totalHeight;
            }
            _accountCheckedListBox.Width = maxWidth;

            // A borderless, non-auto-sized ToolStripDropDown gives popup behaviour, closing when
            // focus moves elsewhere.
            ToolStripDropDown drop = new ToolStripDropDown()
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_accountCheckedListBox.Width, _accountCheckedListBox.Height)
            };

            // The checklist is hosted in the drop-down with margins and padding removed so the
            // sizes match exactly.
            ToolStripControlHost host = new ToolStripControlHost(_accountCheckedListBox);
            host.Margin = Padding.Empty;
            host.Padding = Padding.Empty;
            host.AutoSize = false;
            host.Size = new Size(_accountCheckedListBox.Width, _accountCheckedListBox.Height);

            drop.Items.Add(host);
            // Shown just below the combo box.
            drop.Show(comboBoxAccounts, 0, comboBoxAccounts.Height);
            drop.Focus();
            _accountsDropDownPanel.Size = host.Size;
        }

        /// <summary>
        /// Rebuilds the selected account names when an account is checked or unchecked, then
        /// refreshes the data that depends on them.
        /// </summary>
        private void _accountCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Set while the list is changed from code, so those changes do not trigger a refresh.
            if (_ignorecomboBoxAccountsIndexChange)
            {
                return;
            }

            // The list is rebuilt from the currently checked items.
            _selectedAccountNames.Clear();
            foreach (String selectedName in _accountCheckedListBox.CheckedItems.OfType<String>())
            {
                _selectedAccountNames.Add(selectedName);
            }



            // ItemCheck fires before the check state changes, so CheckedItems still shows the old
            // state; the pending change is applied from e.NewValue. With A checked and B being
            // checked, CheckedItems gives A and NewValue adds B.
            string item = _accountCheckedListBox.Items[e.Index] as string;
            if (string.IsNullOrWhiteSpace(item) == false)
            {
                if (e.NewValue == CheckState.Checked && !_selectedAccountNames.Contains(item))
                {
                    _selectedAccountNames.Add(item);
                }
                else if (e.NewValue == CheckState.Unchecked && _selectedAccountNames.Contains(item))
                {
                    _selectedAccountNames.Remove(item);
                }
            }
            // The browser cache is cleared and reloaded and the grid rebound only once the chart
            // is initialized and positions exist.
            if ((_chartTodaysProfitInitialized) && (_positions.ToList().Count > 0))
            {
                _chromiumPositionsControl.ClearPositionsCache();
                _chromiumPositionsControl.LoadPositionsURL();
                DoDataBinding();
            }
            // The selected account and parent title are updated even when no rebinding happened.
            UpdateSelectedAccount();
            UpdateParentTitle();
        }
    }
}
