/*
 * Builds and handles the right-click menu of the positions grid, and keeps the position-type
 * filter in step with its checked list. A right mouse press on a grid cell settles the row
 * selection and calls BuildPositionContextmenu. That method shows add or modify items for stop,
 * time-stop and target orders and fills their submenus with OrderPriceMenuItem and
 * TimeStopMenuItem entries. Each entry carries the position, price, time or adjustment to apply.
 * Each click handler reads those values back from its sender, builds a new TradeOrder from each
 * live order and passes it to that order's Broker to modify or cancel. The order handlers raise
 * _remainPaused while they work, then lower it and call UnPauseSurfing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using System.Drawing.Imaging;
using CefSharp;

namespace EvvoTia
{
    public partial class PositionsGrid : UserControl, ICleanup, CyleNia.TIProGUI.IFont, IRobotSaveable, IConnectionClosed
    {
        /// <summary>
        /// Rebuilds _selectedPositionTypes from scratch. WinForms raises ItemCheck before the
        /// checkbox state changes, so CheckedItems still holds the old state. The set is built from
        /// those old checked items, and then the item at e.Index is added or removed according to
        /// e.NewValue. Example: with A and B checked, unchecking B first collects {A, B} and then
        /// removes B, leaving {A}.
        /// </summary>
        private void _positionTypeCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            _selectedPositionTypes.Clear();

            try
            {
                // The cast fails if the item is not a PositionTypeFilter. Any exception here is
                // swallowed, and the handler goes on with whatever has been collected so far.
                PositionTypeFilter checkType = (PositionTypeFilter)_positionTypeCheckedListBox.Items[e.Index];


                if (e.NewValue == CheckState.Checked)
                    _selectedPositionTypes.Add(checkType);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            // OfType skips items that are not PositionTypeFilter. The Contains check keeps the
            // list free of duplicates, since the clicked item may already have been added above.
            var checkedItems = _positionTypeCheckedListBox.CheckedItems.OfType<PositionTypeFilter>();
            foreach (var itemChecked in checkedItems)
            {
                if (!_selectedPositionTypes.Contains(itemChecked))
                    _selectedPositionTypes.Add(itemChecked);
            }

            try
            {
                // The pending change is applied last so that it overrides the stale CheckedItems
                // snapshot. A newly checked item is added once, and a newly unchecked item is
                // removed even though CheckedItems still lists it.
                PositionTypeFilter checkType = (PositionTypeFilter)_positionTypeCheckedListBox.Items[e.Index];


                if (e.NewValue == CheckState.Checked)
                {
                    if (!_selectedPositionTypes.Contains(checkType))
                        _selectedPositionTypes.Add(checkType);
                }
                else if (e.NewValue == CheckState.Unchecked)
                {
                    if (_selectedPositionTypes.Contains(checkType))
                        _selectedPositionTypes.Remove(checkType);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            // Rebinding waits until the profit chart is initialized and there is at least one
            // position. The label, combo reset and title update run in every case.
            if (this._chartTodaysProfitInitialized && _positions.ToList().Count > 0)
                DoDataBinding();
            UpdateTypeFilterText();
            // Selects item 0, which UpdateTypeFilterText has just relabelled to describe the
            // current filter.
            comboBoxPositionType.SelectedIndex = 0;
            UpdateParentTitle();

        }

        /// <summary>
        /// Rewrites the text of the combo box's first item from the size of _selectedPositionTypes.
        /// An empty set gives "All Types", one type gives that type's ToString, and three types
        /// give "3 Types".
        /// </summary>
        private void UpdateTypeFilterText()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                if (_selectedPositionTypes.Count == 0)
                    comboBoxPositionType.Items[0] = "All Types";
                else if (_selectedPositionTypes.Count == 1)
                    comboBoxPositionType.Items[0] = _selectedPositionTypes.First().ToString();
                else
                    comboBoxPositionType.Items[0] = _selectedPositionTypes.Count.ToString() + " Types";
            });
        }
        /// <summary>
        /// Moves the last right-clicked pair to the front of flowLayoutPanelCharts: the table
        /// layout panel goes to index 0 and the chart follows it at index 1. Nothing moves unless
        /// both controls were recorded.
        /// </summary>
        private void movePLChartToTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._lastRightClickedTableLayoutPanel != null && this._lastRightClickedChart != null)
            {
                this.flowLayoutPanelCharts.Controls.SetChildIndex(this._lastRightClickedTableLayoutPanel, 0);
                this.flowLayoutPanelCharts.Controls.SetChildIndex(this._lastRightClickedChart, 1);
            }
        }

        #region ContextMenus                   

        // EVENTS
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // RowIndex -1 is the column header row, so presses on the header leave the menu items
            // as they were.
            if (e.RowIndex != -1)
            {
                // Every order item is hidden first, and BuildPositionContextmenu then turns on
                // only the ones that fit the selection. A left press also hides them but does not
                // rebuild the menu.
                addStopOrderToolStripMenuItem.Visible = false;
                addTargetOrderToolStripMenuItem.Visible = false;
                addTimeStopToolStripMenuItem.Visible = false;
                modifyStopOrdersToolStripMenuItem.Visible = false;
                modifyTargetOrdersToolStripMenuItem.Visible = false;
                modifyTimeStopsToolStripMenuItem.Visible = false;
                assignToStrategyToolStripMenuItem.Visible = false;

                if (e.Button == MouseButtons.Right)
                {
                    //  Select row on right click.
                    if (e.RowIndex != -1 && e.ColumnIndex != -1)
                    {
                        // Pressing inside an existing selection keeps it, so a multi-row selection
                        // survives the right click. Pressing outside it replaces the selection
                        // with the clicked row.
                        if (!dataGridView1[e.ColumnIndex, e.RowIndex].Selected)
                        {
                            dataGridView1.ClearSelection();
                            dataGridView1.CurrentCell = dataGridView1[e.ColumnIndex, e.RowIndex];
                            dataGridView1.Rows[e.RowIndex].Selected = true;
                        }
                    }

                    // Make sure a row gets focused when we right-click without
                    // having left-clicked earlier.
                    if (dataGridView1.SelectedRows.Count == 0 && e.RowIndex != -1)
                    {
                        // The current cell is moved only when a real column was hit. A press on
                        // the row header (ColumnIndex -1) just selects the row.
                        if (e.ColumnIndex != -1)
                            dataGridView1.CurrentCell = dataGridView1[e.ColumnIndex, e.RowIndex];
                        dataGridView1.Rows[e.RowIndex].Selected = true;
                    }

                    // _showSymbolPlus is reset on every right press. It is set only when the
                    // clicked column is a Column whose ColumnInfo.Format is "symbolplus", and
                    // BuildPositionContextmenu copies it onto symbolPlusToolStripMenuItem.
                    _showSymbolPlus = false;
                    // If this is a symbolplus column, they get special treatment:
                    if (e.ColumnIndex >= 0)
                    {
                        Column col = dataGridView1.Columns[e.ColumnIndex] as Column;
                        if (col != null && col.ColumnInfo != null)
                        {
                            if (col.ColumnInfo.Format == "symbolplus")
                            {
                                _showSymbolPlus = true;
                            }
                        }
                    }
                    // Called after the selection is settled, because the builder works from
                    // dataGridView1.SelectedRows.
                    BuildPositionContextmenu();
                }
            }
        }

        /// <summary>
        /// Shows and fills the order items for the current selection. With one selected row it
        /// offers add items when no live order exists, and modify submenus built from the first
        /// live order's price or time. With several rows it offers only bulk modify submenus, each
        /// enabled when any selected position has a live order of that kind. No order item is
        /// turned on when the browser interface is in use or no row is selected, but the
        /// symbol-plus item is updated on every call.
        /// </summary>
        private void BuildPositionContextmenu()
        {
            if (dataGridView1.SelectedRows.Count > 0 && !_useBrowserInterface)
            {
                assignToStrategyToolStripMenuItem.Visible = true;
                Position position;

                if (dataGridView1.SelectedRows.Count == 1)
                {
                    position = GetPosition(dataGridView1.SelectedRows[0]);

                    // Stop and time-stop items need a non-null position with non-zero shares for
                    // which IsPositionInMoneyMachine returns false. The target items further down
                    // do not depend on this test.
                    if (position != null && position.Shares != 0 && !IsPositionInMoneyMachine(position))
                    {
                        // Stops should be only added to unattached positions.
                        addStopOrderToolStripMenuItem.Visible = true;

                        // The modify submenu is shown disabled and empty until a live stop with a
                        // stop price is found below.
                        modifyStopOrdersToolStripMenuItem.Visible = true;
                        modifyStopOrdersToolStripMenuItem.Enabled = false;
                        modifyStopOrdersToolStripMenuItem.DropDownItems.Clear();

                        bool hasStopOrder = false;
                        if (position.StopLossOrder != null)
                        {
                            // Only the first live stop order supplies the price that every entry
                            // is derived from. The click handlers later apply the chosen price to
                            // all live stops of the position.
                            if (position.StopLossOrder.Where(x => x.IsLive).ToList().Count > 0)
                            {
                                if (position.StopLossOrder.Where(x => x.IsLive).ToList().First().StopPrice != null)
                                {
                                    hasStopOrder = true;
                                    addStopOrderToolStripMenuItem.Enabled = false;// if there is one, we'll edit (display, controls visibility alone)
                                    modifyStopOrdersToolStripMenuItem.Enabled = true;

                                    int percent = 0;
                                    decimal thisStopPrice = position.StopLossOrder.Where(x => x.IsLive).ToList().First().StopPrice.Value;

                                    // Its handler, stopPriceFormMenuItem_Click, takes the new
                                    // price from SelectPriceForm rather than from this item's
                                    // Price.
                                    OrderPriceMenuItem modToolStripMenuItemOP = new OrderPriceMenuItem();
                                    modToolStripMenuItemOP.Position = position;
                                    modToolStripMenuItemOP.IsStop = true;
                                    modToolStripMenuItemOP.Text = "Enter exact price...";
                                    modToolStripMenuItemOP.Price = thisStopPrice;
                                    modToolStripMenuItemOP.Click += new EventHandler(stopPriceFormMenuItem_Click);
                                    modifyStopOrdersToolStripMenuItem.DropDownItems.Add(modToolStripMenuItemOP);


                                    // Steps percent through 0, 25 and so on up to 200, as a share
                                    // of the distance between average cost and the stop. 0 is
                                    // breakeven, and 100 is the current stop and gets no entry, so
                                    // eight entries are added. Example: average cost 50.00 and
                                    // stop 48.00 give 49.50 at 25, labelled "Make 75% tighter",
                                    // and 47.00 at 150, labelled "Make 50% looser".
                                    while (percent <= 200)
                                    {
                                        OrderPriceMenuItem modifyOrderPriceMenuItem = new OrderPriceMenuItem();
                                        modifyOrderPriceMenuItem.Position = position;
                                        modifyOrderPriceMenuItem.IsStop = true;
                                        if (percent == 0) { modifyOrderPriceMenuItem.Price = Math.Round(position.AverageCost, 2); modifyOrderPriceMenuItem.Text = "Move to Breakeven ($" + modifyOrderPriceMenuItem.Price.ToString() + ")"; }
                                        else if (percent != 100)
                                        {
                                            modifyOrderPriceMenuItem.Price = AdjustPrice(position.AverageCost, thisStopPrice, percent, 2, true);
                                            // The label states how far the new price lies from the
                                            // current stop, which is |100 - percent|, not percent
                                            // itself.
                                            int upDnPercent = Math.Abs(100 - percent);
                                            if (percent < 100) modifyOrderPriceMenuItem.Text = "Make " + upDnPercent + "% tighter ($" + modifyOrderPriceMenuItem.Price.ToString() + ")";
                                            else modifyOrderPriceMenuItem.Text = "Make " + upDnPercent + "% looser ($" + modifyOrderPriceMenuItem.Price.ToString() + ")";
                                        }
                                        if (percent != 100)
                                        {
                                            // stopPriceMenuItem_Click sends this item's Price to
                                            // every live stop order of the position.
                                            modifyOrderPriceMenuItem.Click += new EventHandler(stopPriceMenuItem_Click);
                                            modifyStopOrdersToolStripMenuItem.DropDownItems.Add(modifyOrderPriceMenuItem);
                                        }
                                        percent += 25;
                                    }
                                }
                            }
                        }

                        // When no live stop with a price exists, the add item is enabled and the
                        // modify submenu stays disabled and empty.
                        if (!hasStopOrder)
                            addStopOrderToolStripMenuItem.Enabled = true;

                        addTimeStopToolStripMenuItem.Visible = true;
                        modifyTimeStopsToolStripMenuItem.Visible = true;
                        modifyTimeStopsToolStripMenuItem.Enabled = false;
                        modifyTimeStopsToolStripMenuItem.DropDownItems.Clear();

                        bool hasTimeStop = false;
                        if (position.TimeStopOrder != null)
                        {
                            if (position.TimeStopOrder.Count > 0)
                            {
                                // Only the first entry of TimeStopOrder is looked at, and its
                                // GoodAfterTime anchors every offset.
                                if (position.TimeStopOrder.First().GoodAfterTime != null)
                                {
                                    hasTimeStop = true;
                                    addTimeStopToolStripMenuItem.Enabled = false;// if there is one, we'll edit (display, controls visibility alone)
                                    modifyTimeStopsToolStripMenuItem.Enabled = true;

                                    DateTime thisTimeStop = position.TimeStopOrder.First().GoodAfterTime.Value;
                                    // Offsets run from -120 to +135 minutes in 15-minute steps.
                                    // The 135 step stands for the close: thisTime is replaced by
                                    // GetMarketCloseLocalTime for that time. Offset 0 is skipped,
                                    // and so is any time that is not after ServerFormats.Now.
                                    for (int thats = -120; thats <= 135; thats += 15)
                                    {
                                        DateTime thisTime = thisTimeStop.AddMinutes(thats);
                                        if (thats > 120)
                                            thisTime = GuiEnvironment.GetMarketCloseLocalTime(thisTime);
                                        if (thisTime > ServerFormats.Now && thats != 0)
                                        {
                                            TimeStopMenuItem modToolStripMenuItem = new TimeStopMenuItem();
                                            modToolStripMenuItem.Position = position;
                                            // Times from five minutes before the close onward
                                            // collapse into a single "5 minutes before the close"
                                            // entry, and setting thats to 136 ends the loop after
                                            // it. Example: with the stop at 14:00, now at 12:30
                                            // and the close at 16:00, offsets -75 through +105
                                            // give entries from 12:45 to 15:45. At +120 the time
                                            // reaches 16:00 and becomes the 15:55 entry, and no
                                            // later offset is tried.
                                            if (thisTime < GuiEnvironment.GetMarketCloseLocalTime(thisTime).AddMinutes(-5))
                                            {
                                                modToolStripMenuItem.TimeStopValue = thisTime;
                                                if (thats <= 0)
                                                {
                                                    modToolStripMenuItem.Text = "Move " + Math.Abs(thats) + " minutes earlier to " + thisTime.ToShortTimeString();
                                                }
                                                else
                                                {
                                                    modToolStripMenuItem.Text = "Move " + Math.Abs(thats) + " minutes later to " + thisTime.ToShortTimeString();
                                                }
                                            }
                                            else
                                            {
                                                modToolStripMenuItem.TimeStopValue = GuiEnvironment.GetMarketCloseLocalTime(thisTime).AddMinutes(-5);
                                                modToolStripMenuItem.Text = "Move to 5 minutes before the close (" + modToolStripMenuItem.TimeStopValue.Value.ToShortTimeString() + ")";
                                                thats = 135 + 1;
                                            }

                                            if (thats != 0)
                                            {
                                                // timeStopMenuItem_Click writes this item's
                                                // TimeStopValue into each live time-stop order of
                                                // the position.
                                                modToolStripMenuItem.Click += new EventHandler(timeStopMenuItem_Click);
                                                modifyTimeStopsToolStripMenuItem.DropDownItems.Add(modToolStripMenuItem);
                                            }
                                        }

                                    }

                                    // The cancel entry is appended after the move entries whenever
                                    // a time stop with a GoodAfterTime exists.
                                    TimeStopMenuItem modTSCancelToolStripMenuItem = new TimeStopMenuItem();
                                    modTSCancelToolStripMenuItem.Position = position;
                                    modTSCancelToolStripMenuItem.IsCancel = true;
                                    modTSCancelToolStripMenuItem.Text = "Cancel time stop";
                                    modTSCancelToolStripMenuItem.Click += new EventHandler(timeStopMenuItem_Click);
                                    modifyTimeStopsToolStripMenuItem.DropDownItems.Add(modTSCancelToolStripMenuItem);
                                }
                            }
                        }

                        if (!hasTimeStop)
                            addTimeStopToolStripMenuItem.Enabled = true;
                    }

                    // Target items are shown for any single selected row. When the position is
                    // null or has no live target with a limit price, only the add item is enabled.
                    addTargetOrderToolStripMenuItem.Visible = true;
                    modifyTargetOrdersToolStripMenuItem.Visible = true;
                    modifyTargetOrdersToolStripMenuItem.Enabled = false;
                    modifyTargetOrdersToolStripMenuItem.DropDownItems.Clear();

                    bool hasTargetOrder = false;
                    if (position != null && position.TargetOrder != null)
                    {
                        if (position.TargetOrder.Where(x => x.IsLive).ToList().Count > 0)
                        {
                            if (position.TargetOrder.Where(x => x.IsLive).ToList().First().LimitPrice != null)
                            {
                                hasTargetOrder = true;
                                addTargetOrderToolStripMenuItem.Enabled = false;// if there is one, we'll edit (display, controls visibility alone)
                                modifyTargetOrdersToolStripMenuItem.Enabled = true;

                                int percent = 0;
                                decimal thisTargetPrice = position.TargetOrder.Where(x => x.IsLive).ToList().First().LimitPrice.Value;

                                // Uses the same 25-percent ladder as the stops, measured from
                                // average cost to the first live target's limit price, but with no
                                // breakeven or exact-price entry. Step 0 also goes through
                                // AdjustPrice and lands on average cost. Example: average cost
                                // 50.00 and target 54.00 give 50.00 at 0 ("Make 100% tighter"),
                                // 51.00 at 25, and 58.00 at 200 ("Make 100% looser").
                                while (percent <= 200)
                                {
                                    OrderPriceMenuItem modifyOrderPriceMenuItem = new OrderPriceMenuItem();
                                    modifyOrderPriceMenuItem.Position = position;
                                    // IsStop stays true on target entries because
                                    // targetPriceMenuItem_Click ignores any item whose IsStop is
                                    // false.
                                    modifyOrderPriceMenuItem.IsStop = true;

                                    if (percent != 100)
                                    {
                                        modifyOrderPriceMenuItem.Price = AdjustPrice(position.AverageCost, thisTargetPrice, percent, 2, true);
                                        int upDnPercent = Math.Abs(100 - percent);
                                        if (percent < 100) modifyOrderPriceMenuItem.Text = "Make " + upDnPercent + "% tighter ($" + modifyOrderPriceMenuItem.Price.ToString() + ")";
                                        else modifyOrderPriceMenuItem.Text = "Make " + upDnPercent + "% looser ($" + modifyOrderPriceMenuItem.Price.ToString() + ")";
                                    }
                                    if (percent != 100)
                                    {
                                        modifyOrderPriceMenuItem.Click += new EventHandler(targetPriceMenuItem_Click);
                                        modifyTargetOrdersToolStripMenuItem.DropDownItems.Add(modifyOrderPriceMenuItem);
                                    }
                                    percent += 25;
                                }
                            }
                        }
                    }

                    if (!hasTargetOrder)
                        addTargetOrderToolStripMenuItem.Enabled = true;

                }
                else if (dataGridView1.SelectedRows.Count > 1)
                {
                    // With several rows no add items appear. Each modify submenu starts disabled
                    // and empty and is enabled by the scan below.
                    addStopOrderToolStripMenuItem.Visible = false;
                    addTimeStopToolStripMenuItem.Visible = false;
                    addTargetOrderToolStripMenuItem.Visible = false;
                    modifyStopOrdersToolStripMenuItem.Visible = true;
                    modifyStopOrdersToolStripMenuItem.Enabled = false;
                    modifyStopOrdersToolStripMenuItem.DropDownItems.Clear();

                    modifyTimeStopsToolStripMenuItem.Visible = true;
                    modifyTimeStopsToolStripMenuItem.Enabled = false;
                    modifyTimeStopsToolStripMenuItem.DropDownItems.Clear();

                    modifyTargetOrdersToolStripMenuItem.Visible = true;
                    modifyTargetOrdersToolStripMenuItem.Enabled = false;
                    modifyTargetOrdersToolStripMenuItem.DropDownItems.Clear();

                    // These count live orders, not positions: a position with two live stops adds
                    // two. The counts appear in the entry labels.
                    int stopOrers = 0;
                    int timeOrers = 0;
                    int targOrers = 0;

                    foreach (DataGridViewRow row in dataGridView1.SelectedRows)
                    {
                        Position rowPosition = GetPosition(row);

                        if (rowPosition != null)
                        {
                            // StopLossOrder, TimeStopOrder and TargetOrder are enumerated here
                            // without null checks, so each selected position must have all three
                            // collections.
                            foreach (TradeOrder stopLoss in rowPosition.StopLossOrder.ToList())
                            {
                                if (stopLoss != null && stopLoss.IsLive)
                                {
                                    stopOrers++;
                                    modifyStopOrdersToolStripMenuItem.Enabled = true;
                                }
                            }
                            foreach (TradeOrder time in rowPosition.TimeStopOrder.ToList())
                            {
                                if (time != null && time.IsLive)
                                {
                                    timeOrers++;
                                    modifyTimeStopsToolStripMenuItem.Enabled = true;
                                }
                            }
                            foreach (TradeOrder target in rowPosition.TargetOrder.ToList())
                            {
                                if (target != null && target.IsLive)
                                {
                                    targOrers++;
                                    modifyTargetOrdersToolStripMenuItem.Enabled = true;
                                }
                            }
                        }
                    }

                    // Bulk stop entries carry only an Adjustment percent.
                    // stopPriceMenuItemMultipleSelected_Click feeds that percent to AdjustPrice
                    // for each position, so 0 puts each stop on its own position's average cost.
                    // Example: with 3 live stops, the entry for 25 reads "Make 3 stops 75%
                    // tighter".
                    if (stopOrers > 0)
                    {
                        int percent = 0;
                        while (percent <= 200)
                        {
                            OrderPriceMenuItem modifyOrderPriceMenuItem = new OrderPriceMenuItem();
                            modifyOrderPriceMenuItem.IsStop = true;
                            if (percent == 0)
                            {
                                modifyOrderPriceMenuItem.Adjustment = 0;
                                modifyOrderPriceMenuItem.IsAdjustmentPercent = true;
                                modifyOrderPriceMenuItem.Text = "Move " + stopOrers + " stops to Breakeven";
                            }
                            else if (percent != 100)
                            {
                                int upDnPercent = Math.Abs(100 - percent);
                                modifyOrderPriceMenuItem.Adjustment = percent;
                                modifyOrderPriceMenuItem.IsAdjustmentPercent = true;
                                if (percent < 100) modifyOrderPriceMenuItem.Text = "Make " + stopOrers + " stops " + upDnPercent + "% tighter";
                                else modifyOrderPriceMenuItem.Text = "Make " + stopOrers + " stops " + upDnPercent + "% looser";
                            }
                            if (percent != 100)
                            {
                                modifyOrderPriceMenuItem.Click += new EventHandler(stopPriceMenuItemMultipleSelected_Click);
                                modifyStopOrdersToolStripMenuItem.DropDownItems.Add(modifyOrderPriceMenuItem);
                            }
                            percent += 25;
                        }
                    }
                    if (timeOrers > 0)
                    {
                        // Gives 16 relative entries from -120 to +120 minutes, skipping 0, whose
                        // Adjustment is added to each order's own GoodAfterTime. The 135 entry
                        // instead fixes TimeStopValue at five minutes before the close for
                        // ServerFormats.Now, and setting adjM to 136 ends the loop after it.
                        for (int adjM = -120; adjM <= 135; adjM += 15)
                        {
                            if (adjM != 0)
                            {
                                TimeStopMenuItem modifyTimeStopOrderPriceMenuItem = new TimeStopMenuItem();
                                modifyTimeStopOrderPriceMenuItem.Adjustment = adjM;
                                if (adjM <= 0)
                                {
                                    modifyTimeStopOrderPriceMenuItem.Text = "Move " + timeOrers + " time stops " + Math.Abs(adjM) + " minutes earlier";
                                }
                                else if (adjM > 0 && adjM != 135)
                                {
                                    modifyTimeStopOrderPriceMenuItem.Text = "Move " + timeOrers + " time stops " + Math.Abs(adjM) + " minutes later";
                                }
                                else
                                {
                                    modifyTimeStopOrderPriceMenuItem.TimeStopValue = GuiEnvironment.GetMarketCloseLocalTime(ServerFormats.Now).AddMinutes(-5);
                                    modifyTimeStopOrderPriceMenuItem.Text = "Move to 5 minutes before the close.";
                                    adjM = 135 + 1;
                                }
                                modifyTimeStopOrderPriceMenuItem.Click += new EventHandler(timeStopMenuItemMultipleSelect_Click);
                                modifyTimeStopsToolStripMenuItem.DropDownItems.Add(modifyTimeStopOrderPriceMenuItem);
                            }
                        }
                        // Cancels every selected live time stop. IsCancel makes the handler call
                        // CancelOrder instead of ModifyOrder.
                        TimeStopMenuItem modifyCancelsToMet = new TimeStopMenuItem();
                        modifyCancelsToMet.IsCancel = true;
                        modifyCancelsToMet.Text = "Cancel " + timeOrers + " time stops";
                        modifyCancelsToMet.Click += new EventHandler(timeStopMenuItemMultipleSelect_Click);
                        modifyTimeStopsToolStripMenuItem.DropDownItems.Add(modifyCancelsToMet);
                    }
                }
            }

            // Runs on every call, including when the browser interface is in use or nothing is
            // selected, so the symbol-plus item always matches the last right press.
            symbolPlusToolStripMenuItem.Visible = _showSymbolPlus;
        }

        /// <summary>
        /// Inserts a custom order price from an external form
        /// </summary>
        void stopPriceFormMenuItem_Click(object sender, EventArgs e)
        {
            // _remainPaused stays true across the modal dialog and the broker calls, and it is
            // cleared before UnPauseSurfing is called.
            _remainPaused = true;
            OrderPriceMenuItem mi = sender as OrderPriceMenuItem;
            if (mi != null && mi.Position != null)
            {
                SelectPriceForm f = new SelectPriceForm(mi.Position.Instrument);
                // Cancelling the dialog changes nothing. On OK, every live stop of the position
                // gets f.Price: a new TradeOrder is built from the stop and passed to that order's
                // own Broker.ModifyOrder. The loop runs over a ToList copy, so it does not depend
                // on StopLossOrder staying the same while it runs.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    foreach (TradeOrder order in mi.Position.StopLossOrder.ToList())
                    {
                        if (order != null && order.IsLive)
                        {
                            TradeOrder m = new TradeOrder(order);
                            m.StopPrice = f.Price;
                            order.Broker.ModifyOrder(m);
                        }
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Return an adjusted price, moved by a percentage of the distance
        /// between the average cost and the current price.
        /// </summary>
        decimal AdjustPrice(decimal averageCost, decimal currentPrice, decimal percentAdjustment, int decimalPlaces = 2, bool isStop = true)
        {
            // Returns averageCost moved by percentAdjustment percent of the gap to currentPrice,
            // rounded to decimalPlaces. With isStop true, which every caller here passes, the
            // result lies on the same side of cost as currentPrice, so 100 gives back currentPrice
            // and 0 gives averageCost. Equal prices return currentPrice unrounded. Example: cost
            // 20.00, price 18.00 and 50 percent give 20 - 2 * 0.5 = 19.00.
            decimal adjDiff = Math.Abs(averageCost - currentPrice);
            // & and && both bind tighter than ||, so each test reads as "prices in one order and
            // isStop" or "prices in the other order and not isStop". With isStop false, the two
            // sides swap.
            if (averageCost > currentPrice & isStop || averageCost < currentPrice && !isStop) // then tighten it
            {
                return Math.Round(averageCost - (adjDiff * (percentAdjustment / 100)), decimalPlaces);
            }
            else if (averageCost < currentPrice & isStop || averageCost > currentPrice && !isStop) // then loosen it
            {
                return Math.Round(averageCost + (adjDiff * (percentAdjustment / 100)), decimalPlaces);
            }
            else
            {
                return currentPrice;
            }
        }

        /// <summary>
        /// Multi target orders:
        /// </summary>
        void targetPriceMenuItemMultipleSelected_Click(object sender, EventArgs e)
        {
            // Requires an OrderPriceMenuItem with IsStop true and a non-null Adjustment, since
            // Adjustment.Value throws InvalidOperationException when it is null.
            _remainPaused = true;
            OrderPriceMenuItem mi = sender as OrderPriceMenuItem;
            if (mi != null && mi.IsStop)
            {
                // The HashSet keeps one entry per Position object, even if several rows return the
                // same one. A position counts when its TargetOrder collection is non-null, even if
                // none of its orders is live, so the confirmation count can exceed the number of
                // positions actually changed.
                HashSet<Position> positions = new HashSet<Position>();
                foreach (DataGridViewRow row in dataGridView1.SelectedRows)
                {
                    Position gridPos = GetPosition(row);
                    if (gridPos != null && gridPos.TargetOrder != null)
                    {
                        positions.Add(gridPos);
                    }
                }
                if (positions.Count == 0)
                {
                    MessageBox.Show("No selected positions have target orders.");
                }
                else
                {
                    // Nothing is sent unless the user answers Yes. Each live target must have a
                    // LimitPrice, because .Value is read to compute its new price with
                    // AdjustPrice.
                    if (MessageBox.Show("Change target orders for " + positions.Count + " positions?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        foreach (Position thisPosition in positions.ToList())
                        {
                            if (thisPosition != null)
                            {
                                foreach (TradeOrder targetOrders in thisPosition.TargetOrder.ToList())
                                {
                                    if (targetOrders != null && targetOrders.IsLive)
                                    {
                                        TradeOrder m = new TradeOrder(targetOrders);
                                        m.LimitPrice = AdjustPrice(thisPosition.AverageCost, targetOrders.LimitPrice.Value, mi.Adjustment.Value, 2);
                                        targetOrders.Broker.ModifyOrder(m);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Multi stopOrders:
        /// </summary>
        void stopPriceMenuItemMultipleSelected_Click(object sender, EventArgs e)
        {
            // Mirrors the bulk target handler for stop orders, and is the handler the multi-row
            // stop entries are wired to.
            _remainPaused = true;
            OrderPriceMenuItem mi = sender as OrderPriceMenuItem;
            if (mi != null && mi.IsStop)
            {
                HashSet<Position> positions = new HashSet<Position>();
                foreach (DataGridViewRow row in dataGridView1.SelectedRows)
                {
                    Position gridPos = GetPosition(row);
                    if (gridPos != null && gridPos.StopLossOrder != null)
                    {
                        positions.Add(gridPos);
                    }
                }
                if (positions.Count == 0)
                {
                    MessageBox.Show("No selected positions have stop orders.");
                }
                else
                {
                    if (MessageBox.Show("Change stop orders for " + positions.Count + " positions?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        foreach (Position thisPosition in positions.ToList())
                        {
                            if (thisPosition != null)
                            {
                                foreach (TradeOrder stopsOrders in thisPosition.StopLossOrder.ToList())
                                {
                                    if (stopsOrders != null && stopsOrders.IsLive)
                                    {
                                        TradeOrder m = new TradeOrder(stopsOrders);
                                        // Example: average cost 30.00, stop 29.00 and Adjustment
                                        // 50 give 29.50. Adjustment 0 gives 30.00, which is what
                                        // the breakeven entry relies on.
                                        m.StopPrice = AdjustPrice(thisPosition.AverageCost, stopsOrders.StopPrice.Value, mi.Adjustment.Value, 2);
                                        stopsOrders.Broker.ModifyOrder(m);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Multiple time stop
        /// </summary>
        void timeStopMenuItemMultipleSelect_Click(object sender, EventArgs e)
        {
            // A null sender returns at once without touching _remainPaused. Any other sender
            // raises it, though only a TimeStopMenuItem leads to any change.
            if (sender != null)
            {
                _remainPaused = true;
                TimeStopMenuItem mi = sender as TimeStopMenuItem;
                if (mi != null)
                {
                    HashSet<Position> positions = new HashSet<Position>();
                    foreach (DataGridViewRow row in dataGridView1.SelectedRows)
                    {
                        Position gridPos = GetPosition(row);
                        if (gridPos != null && gridPos.TimeStopOrder != null)
                        {
                            positions.Add(gridPos);
                        }
                    }
                    if (positions.Count == 0)
                    {
                        MessageBox.Show("No selected positions have time stop orders.");
                    }
                    else
                    {
                        // The verb changes only the confirmation text. IsCancel is checked again
                        // for each order below.
                        string verb = "Change";
                        if (mi.IsCancel)
                        {
                            verb = "Cancel";
                        }

                        if (MessageBox.Show(verb + " time stop orders for " + positions.Count + " positions?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            foreach (Position thisPosition in positions)
                            {
                                if (thisPosition != null)
                                {
                                    foreach (TradeOrder thisTimeStop in thisPosition.TimeStopOrder.ToList())
                                    {
                                        if (thisTimeStop != null && thisTimeStop.IsLive)
                                        {
                                            // Orders without a GoodAfterTime are left alone,
                                            // whether the entry cancels or moves.
                                            if (thisTimeStop.GoodAfterTime != null)
                                            {
                                                if (mi.IsCancel)
                                                {
                                                    thisTimeStop.Broker.CancelOrder(thisTimeStop, TradeOrderSource.UserInterface);
                                                }
                                                else
                                                {
                                                    TradeOrder m = new TradeOrder(thisTimeStop);
                                                    // A fixed TimeStopValue, set by the close entry,
                                                    // takes precedence over a relative Adjustment in
                                                    // minutes. Example: a GoodAfterTime of 14:00 with
                                                    // Adjustment -30 becomes 13:30. If both are null, m
                                                    // goes to ModifyOrder with no new time assigned.
                                                    if (mi.TimeStopValue != null)
                                                    { m.GoodAfterTime = mi.TimeStopValue.Value; }
                                                    else if (mi.Adjustment != null)
                                                    { m.GoodAfterTime = thisTimeStop.GoodAfterTime.Value.AddMinutes((double)mi.Adjustment.Value); }
                                                    thisTimeStop.Broker.ModifyOrder(m);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                _remainPaused = false;
                UnPauseSurfing();
            }
        }

        /// <summary>
        /// Update order price based on the menu item that was selected
        /// </summary>
        void targetPriceMenuItem_Click(object sender, EventArgs e)
        {
            _remainPaused = true;
            OrderPriceMenuItem mi = sender as OrderPriceMenuItem;
            // Applies the item's precomputed Price to every live target of its position, even
            // though that price was derived from the first live target only. Items whose IsStop is
            // false are ignored.
            if (mi != null && mi.IsStop && mi.Position != null)
            {
                foreach (TradeOrder order in mi.Position.TargetOrder.ToList())
                {
                    if (order != null && order.IsLive)
                    {
                        TradeOrder m = new TradeOrder(order);
                        m.LimitPrice = mi.Price;
                        order.Broker.ModifyOrder(m);
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Update order and time stop based on the menu item that was selected
        /// </summary>
        void timeStopMenuItem_Click(object sender, EventArgs e)
        {
            _remainPaused = true;
            TimeStopMenuItem mi = sender as TimeStopMenuItem;
            // Like the stop and target handlers, this applies to every live order in TimeStopOrder.
            if (mi != null && mi.Position != null && mi.Position.TimeStopOrder.Count > 0)
            {
                // The Count test above dereferences TimeStopOrder, so it must be non-null.
                // BuildPositionContextmenu creates these items only inside its non-null branch.
                foreach (TradeOrder order in mi.Position.TimeStopOrder.ToList())
                {
                    if (order == null || !order.IsLive)
                        continue;
                    // Cancel entries carry IsCancel and no time. Move entries carry the absolute
                    // TimeStopValue that was computed when the menu was built.
                    if (mi.IsCancel)
                    {
                            order.Broker.CancelOrder(order, TradeOrderSource.UserInterface);
                    }
                    else
                    {
                        TradeOrder m = new TradeOrder(order);
                        m.GoodAfterTime = mi.TimeStopValue;
                        order.Broker.ModifyOrder(m);
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }

        /// <summary>
        /// Update order based on the menu item that was selected
        /// </summary>
        void stopPriceMenuItem_Click(object sender, EventArgs e)
        {
            _remainPaused = true;
            OrderPriceMenuItem mi = sender as OrderPriceMenuItem;
            // Every live stop of the item's position gets the item's Price. For ladder entries
            // that price was computed from the first live stop, and for breakeven it is the
            // rounded average cost.
            if (mi != null && mi.IsStop && mi.Position != null)
            {
                foreach (TradeOrder order in mi.Position.StopLossOrder.ToList())
                {
                    if (order != null && order.IsLive)
                    {
                        TradeOrder m = new TradeOrder(order);
                        m.StopPrice = mi.Price;
                        order.Broker.ModifyOrder(m);
                    }
                }
            }
            _remainPaused = false;
            UnPauseSurfing();
        }
        #endregion
    }
}
