/*
 * Handles this form's grid, popup and context-menu events, supports surfing through its grid rows,
 * and sends historical trade requests. The strategy and filter checked lists open as popups under
 * their combo boxes, and a column-configuration dialog changes which grid columns show. Mouse
 * handlers record the trade under the pointer in _lastStrategyTrade. The context menu's Opening
 * handler reads it to build the row-specific, send-to and symbol-linking items. Quote-feed updates
 * are marshalled to the UI thread, where they refresh matching trades and re-sort when needed.
 * Closing the form unhooks the subscriptions made elsewhere in the class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using CyleNia;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.TIProGUI.Surfer;
using Timer = System.Windows.Forms.Timer;

namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener, ISnapToGrid, ISaveLayout, IFont, IRowSelect, Surfable, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        #region Private
        #endregion

        #region Private Event Handlers
        /// <summary>
        /// Shows the strategies checked list in a ToolStripDropDown under cboStrategies, and only
        /// when the list has items, because the height calculation below reads the rectangle of
        /// item 0.
        /// </summary>
        private void cboStrategies_Click(object sender, EventArgs e)
        {
            if (_strategiesCheckedListBox.Items.Count > 0)
            {
                _strategiesCheckedListBox.BorderStyle = BorderStyle.None;
                // Removing the handler before adding it keeps a single AfterItemCheck subscription
                // however many times the popup is opened.
                _strategiesCheckedListBox.AfterItemCheck -= _strategiesCheckedListBox_AfterItemCheck;
                _strategiesCheckedListBox.AfterItemCheck += _strategiesCheckedListBox_AfterItemCheck;
                _strategiesCheckedListBox.CheckOnClick = true;
                _strategiesCheckedListBox.Visible = true;
                _strategiesCheckedListBox.Location = new Point(cboStrategies.Left, cboStrategies.Bottom);
                // The popup width comes from the measured strategy names, widened by
                // CHECKBOX_WIDTH_ADJUSTMENT to leave room for the check box beside the text.
                int width = 0;
                foreach (var item in _strategies.ToList())
                {
                    var textsize = TextRenderer.MeasureText(item.Strategy, _strategiesCheckedListBox.Font);
                    if (textsize.Width > width)
                    {
                        width = textsize.Width + CHECKBOX_WIDTH_ADJUSTMENT;
                    }
                }
                _strategiesCheckedListBox.Width = width;
                // Client height is one item's height times the item count, so every item shows
                // without scrolling; 18-pixel items and 5 strategies give 90 pixels.
                _strategiesCheckedListBox.ClientSize = new Size(_strategiesCheckedListBox.ClientSize.Width, _strategiesCheckedListBox.GetItemRectangle(0).Height * _strategiesCheckedListBox.Items.Count);
                // With AutoSize off, the dropdown keeps this exact size: the list's width, and its
                // height plus CHECKBOX_HEIGHT_ADJUSTMENT, because the hosted list sits at a 5,3
                // margin inside it.
                var dropDown = new ToolStripDropDown()
                {
                    AutoSize = false,
                    Margin = new Padding(0, 0, 0, 3),
                    Padding = Padding.Empty,
                    Size = new Size(_strategiesCheckedListBox.Width, _strategiesCheckedListBox.Height + CHECKBOX_HEIGHT_ADJUSTMENT)
                };

                // The control host lets the existing list box be placed inside the dropdown;
                // AutoSize is off so it keeps the list's computed size.
                var hostitem = new ToolStripControlHost(_strategiesCheckedListBox);
                hostitem.Margin = new Padding(5, 3, 0, 0);
                hostitem.AutoSize = false;
                hostitem.Size = new Size(_strategiesCheckedListBox.Width, _strategiesCheckedListBox.Height);

                dropDown.Items.Add(hostitem);
                // Shown at the combo box's bottom-left corner, given in the combo box's own
                // coordinates.
                dropDown.Show(cboStrategies, 0, cboStrategies.Height);
                dropDown.Focus();
            }
        }

        /// <summary>
        /// Same popup pattern as the strategies list, but it also keeps a single ItemCheck
        /// subscription alongside AfterItemCheck.
        /// </summary>
        private void cboFilters_Click(object sender, EventArgs e)
        {
            if (_filtersCheckedListBox.Items.Count > 0)
            {
                _filtersCheckedListBox.BorderStyle = BorderStyle.None;
                _filtersCheckedListBox.AfterItemCheck -= _filtersCheckedListBox_AfterItemCheck;
                _filtersCheckedListBox.AfterItemCheck += _filtersCheckedListBox_AfterItemCheck;
                _filtersCheckedListBox.ItemCheck -= _filtersCheckedListBox_ItemCheck;
                _filtersCheckedListBox.ItemCheck += _filtersCheckedListBox_ItemCheck;
                _filtersCheckedListBox.CheckOnClick = true;
                _filtersCheckedListBox.Visible = true;
                _filtersCheckedListBox.Location = new Point(cboFilters.Left, cboFilters.Bottom);

                // The width is taken from the SHORTS text alone rather than from every filter
                // item, plus the check-box allowance.
                var textsize = TextRenderer.MeasureText(SHORTS, _filtersCheckedListBox.Font);
                var width = textsize.Width + CHECKBOX_WIDTH_ADJUSTMENT;
                _filtersCheckedListBox.Width = width;


                _filtersCheckedListBox.ClientSize = new Size(_filtersCheckedListBox.ClientSize.Width, _filtersCheckedListBox.GetItemRectangle(0).Height * _filtersCheckedListBox.Items.Count);
                var dropDown = new ToolStripDropDown()
                {
                    AutoSize = false,
                    Margin = new Padding(0, 0, 0, 3),
                    Padding = Padding.Empty,
                    Size = new Size(_filtersCheckedListBox.Width, _filtersCheckedListBox.Height + CHECKBOX_HEIGHT_ADJUSTMENT)
                };

                var hostitem = new ToolStripControlHost(_filtersCheckedListBox);
                hostitem.Margin = new Padding(5, 3, 0, 0);
                hostitem.AutoSize = false;
                hostitem.Size = new Size(_filtersCheckedListBox.Width, _filtersCheckedListBox.Height);

                dropDown.Items.Add(hostitem);
                dropDown.Show(cboFilters, 0, cboFilters.Height);
                dropDown.Focus();
            }
        }

        /// <summary>
        /// Opens the column configuration window, seeded with the currently visible columns and the
        /// full column set.
        /// </summary>
        private void columnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var configForm = new TraditionalConfigWindowWrapper(CyleNia.TIProData.Configuration.ConfigurationType.AI_STRATEGY_TRADES, _connectionMaster)
            {
                VisibleCustomColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns),
                AllCustomColumns = RowDataHelper.GetAllColumns(_dataGridViewColumns)

            };
            configForm.ShowIt();

            // These names are passed to ApplyVisibleColumns as the required columns, alongside the
            // user's choices.
            string[] requiredColumns = new string[] { "Entry Time", "L/S", "Symbol", "Entry Price", "Exit Price", "Profit", "Strategy" };

            // Nothing changes when the dialog was cancelled; otherwise the profit summary is
            // cleared, the chosen columns are applied and the resulting visible set is saved.
            if (!configForm.CanceledAIColumnConfig)
            {
                ClearProfitSummary();
                RowDataHelper.ApplyVisibleColumns(requiredColumns, _columns, configForm.VisibleCustomColumns, _dataGridViewColumnsNames);
                _savedVisibiltyColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns);
            }
        }

        /// <summary>
        /// A row index of -1 means the pointer is on the column header; that flag is later read by
        /// the grid's Click handler.
        /// </summary>
        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            _hoveringOnHeader = e.RowIndex == -1;
            if (e.RowIndex != -1)
                try
                {

                    // Rows are bound to RowData, whose Data dictionary holds the StrategyTrade
                    // under the "object" key; rows without one leave both trade fields unchanged.
                    RowData data = dataGridView1.Rows[e.RowIndex].DataBoundItem as RowData;

                    if (data != null)
                    {
                        var strategyTrade = data.Data["object"] as StrategyTrade;
                        if (strategyTrade != null)
                        {
                            _currentStrategyTrade = strategyTrade;
                            _lastStrategyTrade = strategyTrade;

                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();//for debugging
                }
        }

        /// <summary>
        /// Only the hovered trade is cleared, while _lastStrategyTrade survives, so the context
        /// menu can still use the last trade after the pointer leaves the cell.
        /// </summary>
        private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            _hoveringOnHeader = false;
            _currentStrategyTrade = null;
        }

        /// <summary>
        /// A click that lands neither on the header nor on a hovered trade row, such as empty grid
        /// space, clears the selection.
        /// </summary>
        private void dataGridView1_Click(object sender, EventArgs e)
        {
            if (!_hoveringOnHeader && _currentStrategyTrade == null)
            {
                dataGridView1.ClearSelection();
            }
        }

        /// <summary>
        /// After the actions dialog closes, the menu item's check mark reflects whether any actions
        /// are in use.
        /// </summary>
        private void actionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("AITrades.RightClick.Actions", GuiEnvironment.FindConnectionMaster("").SendManager);
            _actions.ShowDialog();
            if (_actions.InUse())
                actionsToolStripMenuItem.Checked = true;
            else
                actionsToolStripMenuItem.Checked = false;
        }

        private void duplicateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flag is raised before LayoutManager duplicates this form.
            _currentlyDuplicating = true;
            LayoutManager.Instance().Duplicate(this);
        }

        /// <summary>
        /// Builds or updates the send-to submenu when the pointer enters it, using the trade
        /// captured by ShowRowSpecificMenuItems; it does nothing when no trade was captured.
        /// </summary>
        private void sendSymbolToToolStripMenuItem_MouseEnter(object sender, EventArgs e)
        {
            if (_currentlyDisplayedStrategyTrade == null) return;
            StrategyTrade strategyTrade = _currentlyDisplayedStrategyTrade;
            // A single drop-down entry means the real menu has not been built yet, so that entry
            // is replaced by a makeSendToContextMenu built from the trade's row data.
            if (sendSymbolToToolStripMenuItem.DropDownItems.Count == 1)
            {
                sendSymbolToToolStripMenuItem.DropDownItems.Clear();
                _sendToContextMenu = new makeSendToContextMenu(this, this, sendSymbolToToolStripMenuItem, GetTradeLinkingRowData(strategyTrade), _connectionMaster.SendManager, "AI_STRATEGY_TRADE", _connectionMaster);
                if (_selectedRowsList.Count > 1)
                    _sendToContextMenu.setRowDataList(_selectedRowsList);
            }
            else
            {
                // An existing menu is pointed at the multi-row selection when more than one row is
                // selected, otherwise at the single trade, skipped when its symbol is empty.
                if (_selectedRowsList.Count > 1)
                {
                    _sendToContextMenu.setRowDataList(_selectedRowsList);
                }
                else
                {
                    if (strategyTrade.Symbol == "") return;
                    var symbol = strategyTrade.Symbol;
                    _sendToContextMenu.setRowData(GetTradeLinkingRowData(strategyTrade), null, symbol, "", _connectionMaster);
                }
            }
            // Clearing the captured trade makes later hovers do nothing until the next menu
            // opening captures one again.
            _currentlyDisplayedStrategyTrade = null;
        }
        private RowData GetTradeLinkingRowData(StrategyTrade strategyTrade)
        {
            return strategyTrade.ToRowData();
        }
        /// <summary>
        /// Indexes _rowDatas by the grid row index, so it relies on _rowDatas being in the same
        /// order as the displayed rows.
        /// </summary>
        private void SetLastStrategy(int rowIndex)
        {
            var strategyTrade = _rowDatas[rowIndex].Data["object"] as StrategyTrade;

            if (strategyTrade != null)
            {
                _lastStrategyTrade = strategyTrade;
            }
        }

        /// <summary>
        /// Any mouse press records the clicked row's trade, or clears it when the press is on the
        /// header row.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            int rowIndex = e.RowIndex;

            if (e.RowIndex != -1)
            {
                SetLastStrategy(rowIndex);
            }
            else
            {
                _lastStrategyTrade = null;
            }

            // A right-click on a column whose ColumnInfo format is "symbolplus" sets
            // _showSymbolPlus, which the Opening handler uses to show the symbol-plus item.
            if (e.Button == MouseButtons.Right)
            {
                _showSymbolPlus = false;

                if (e.ColumnIndex >= 0)
                {
                    var column = dataGridView1.Columns[e.ColumnIndex] as Column;

                    if (column != null && column.ColumnInfo != default && column.ColumnInfo.Format == "symbolplus")
                    {
                        _showSymbolPlus = true;
                    }
                }
            }

        }

        /// <summary>
        /// Sets the send-to item's text from a template: one selected row with symbol XYZ gives
        /// "Send XYZ To", while a multi-row selection puts an empty symbol in its place.
        /// </summary>
        private void ShowRowSpecificMenuItems()
        {
            try
            {
                if (_lastStrategyTrade != null)
                {
                    string menuText = "Send {symbol} To";
                    if ((menuText == "---"))
                    {
                        sendSymbolToToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        sendSymbolToToolStripMenuItem.Visible = true;
                    }
                    // This capture is what the send-to MouseEnter handler consumes and then
                    // clears.
                    _currentlyDisplayedStrategyTrade = _lastStrategyTrade;
                    var symbol = _currentlyDisplayedStrategyTrade.Symbol;
                    if (_selectedRowsList.Count > 1)
                    {
                        symbol = "";
                    }
                    menuText = menuText.Replace("{symbol}", symbol);
                    sendSymbolToToolStripMenuItem.Text = menuText;
                }
            }
            catch (Exception ex)
            {
                var stackTrace = ex.StackTrace;//for debugging
            }
        }

        /// <summary>
        /// Rebuilds the menu's state on every opening; _selectedRowsList is filled only when more
        /// than one cell is selected.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            _selectedRowsList = new List<RowData>();
            if (dataGridView1.SelectedCells.Count > 1)
            {
                // Distinct owning rows turn a cell selection into rows: 3 cells spread over 2 rows
                // add 2 entries, looked up in _rowDatas by row index.
                foreach (var item in dataGridView1.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct().ToList())
                {
                    _selectedRowsList.Add(_rowDatas[item.Index]);
                }
            }

            if (_lastStrategyTrade != null)
            {
                ShowRowSpecificMenuItems();
            }
            else
            {
                sendSymbolToToolStripMenuItem.Visible = false;
            }

            // The optional robot-strategy hook receives a symbol and row data only for a
            // single-row context; with a multi-row selection it gets an empty symbol and null.
            if (GuiEnvironment.RobotStrategyMenuCode != null)
            {
                string symbol = "";
                RowData rowData = null;
                if (_lastStrategyTrade != null && _selectedRowsList.Count < 2)
                {
                    symbol = _lastStrategyTrade.Symbol;
                    rowData = _lastStrategyTrade.ToRowData();
                }
                GuiEnvironment.RobotStrategyMenuCode(contextMenuStrip1, symbol, "AI_TRADES", rowData);
            }

            // The "today" history items show only when the market status text contains "closed".
            if (GuiEnvironment.GetMarketStatus().Contains("closed"))
            {
                todayToolStripMenuItem.Visible = true;
                historySOutMTodayToolStripMenuItem1.Visible = true;
                historyAllTodayToolStripMenuItem1.Visible = true;
            }
            else
            {
                todayToolStripMenuItem.Visible = false;
                historySOutMTodayToolStripMenuItem1.Visible = false;
                historyAllTodayToolStripMenuItem1.Visible = false;
            }

            // These run after the visibility settings above, so any items they hide or limit are
            // not shown again later in this handler.
            GuiEnvironment.HideMenuItems(contextMenuStrip1.Items);
            UpdateTimeFrameMenuItems();
            GuiEnvironment.EnforceLimitedMode(contextMenuStrip1);

            // The linking submenu is rebuilt on each opening; the dock-window channel is left out
            // when the form has no dock window ID.
            symbolLinkingToolStripMenuItem.DropDown.Items.Clear();

            bool isLayoutMode = string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(this));

            foreach (var channel in SymbolLinkChannels.Channels)
            {
                if (channel.Key == SymbolLinkChannels.DockWindowChannel && isLayoutMode)
                {
                    continue;
                }

                // Each item is coloured with its channel's colour, uses AltColor for readable
                // text, and is checked when it is the current channel.
                var item = new ToolStripMenuItem(channel.Key, null, (c, d) =>
                {
                    SetLinkChannel(channel.Key);
                });
                item.BackColor = channel.Value;
                var reTextColor = GradientInfo.AltColor(channel.Value);
                item.ForeColor = reTextColor;
                item.Checked = _linkChannel == channel.Key;

                symbolLinkingToolStripMenuItem.DropDown.Items.Add(item);
            }

            symbolPlusToolStripMenuItem.Visible = _showSymbolPlus;
        }
        void ISymbolLinkingChannel.SetLinkChannel(string linkChannel)
        {
            SetLinkChannel(linkChannel);
        }
        /// <summary>
        /// Stores the channel, passes it on to the long-term trades control when that exists, and
        /// updates the form icon to match the channel.
        /// </summary>
        private void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;

            if (_longTermStrategyTradesControl != null) _longTermStrategyTradesControl.SetLinkChannel(linkChannel);

            SymbolLinkingChannelsHelper.SetFormIcon(this, "AI", linkChannel);
        }

        string ISymbolLinkingChannel.GetLinkChannel()
        {
            return _linkChannel;
        }

        /// <summary>
        /// On right mouse release, the send-to item is shown only when the release lands on a data
        /// cell, not on the header or empty space.
        /// </summary>
        private void dataGridView1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var hitTestInfo = dataGridView1.HitTest(e.X, e.Y);
                if (hitTestInfo.Type == DataGridViewHitTestType.Cell && hitTestInfo.RowIndex >= 0)
                {
                    sendSymbolToToolStripMenuItem.Visible = true;
                }
                else
                {
                    sendSymbolToToolStripMenuItem.Visible = false;
                }
            }
        }

        /// <summary>
        /// The view flags are one-shot: when the form becomes visible, each set flag is cleared and
        /// the window is placed relative to the AI strategy form.
        /// </summary>
        private void StrategyTradesForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible == true)
            {
                if (GuiEnvironment.CLICKED_VIEW_STRATEGY_TRADES == true)
                {
                    GuiEnvironment.CLICKED_VIEW_STRATEGY_TRADES = false;
                    GuiEnvironment.SetWindowOpeningPosition(this, AIStrategyForm.AI_STRAT_FORM);
                }
                if (GuiEnvironment.CLICKED_VIEW_ALL_TRADES == true)
                {
                    GuiEnvironment.CLICKED_VIEW_ALL_TRADES = false;
                    GuiEnvironment.SetWindowOpeningPosition(this, AIStrategyForm.AI_STRAT_FORM);
                }
            }

        }

        /// <summary>
        /// Left and Right arrows change cells without entering a new row, so the cell dictionary is
        /// updated here; Up, Down and paging keys are handled in RowEnter.
        /// </summary>
        private void dataGridView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (dataGridView1.Focused)
            {
                if (e.KeyCode.Equals(Keys.Right) || e.KeyCode.Equals(Keys.Left))
                {
                    updateSelectedCellDictionary();
                }
            }
        }


        /// <summary>
        /// Updates every trade with the given symbol from the quote feed's current values; fields
        /// missing from the quote default to 0.
        /// </summary>
        private void RefreshDataRow(string symbol)
        {
            var foundItem = false;

            // Iterating a snapshot of the trades keeps the loop stable if _strategyTrades changes
            // while rows are being refreshed.
            foreach (var strategyTrade in _strategyTrades.ToList().Where(st => st.Symbol == symbol).ToList())
            {
                if (strategyTrade != null)
                {
                    var data = GuiEnvironment.QuoteFeedManager.GetCurrentValues(symbol);
                    if (data != null)
                    {
                        strategyTrade.LastPrice = data.GetAsDouble("c_Price", 0);
                        strategyTrade.ChangeFromTheClose = data.GetAsDouble("c_FCD", 0);
                        strategyTrade.ChangeFromTheClosePercent = data.GetAsDouble("c_FCP", 0);

                        RefreshTradeRowData(strategyTrade);

                        foundItem = true;
                    }
                }
            }

            // A re-sort is needed only when some row changed and the grid is sorted by a
            // change-from-close column, since only those sort keys were just updated.
            if (foundItem)
            {
                if (_sortByColumn.InternalCode == "ChangeFromTheClose" ||
                    _sortByColumn.InternalCode == "ChangeFromTheClosePercent")
                {
                    DoSorting();
                }
            }
        }

        private void QuoteFeedManager_QuoteFeedDataReceived(string symbol, RowData data)
        {
            // Quote updates may arrive off the UI thread; BeginInvokeIfRequired queues the refresh
            // on it without blocking the feed.
            this.BeginInvokeIfRequired((MethodInvoker) (() =>
            {
                RefreshDataRow(symbol);
            }));
        }

        private void dataGridView1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex != -1 && dataGridView1.Focused)
            {
                // Only keyboard navigation updates the selection lists here; row changes made with
                // the mouse fail this key check.
                if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.PageDown) || Keyboard.IsKeyDown(Key.PageUp))
                {
                    updateSelectedRowList(e);
                    updateSelectedCellDictionary();
                }
            }
        }

        /// <summary>
        /// Tears the form down: it leaves the surf manager, unhooks list, quote-feed, timer, layout
        /// and AI segment handlers, clears items and column maps, and releases the long-term
        /// control's subscriptions.
        /// </summary>
        void StrategyTradesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SurfManager.Instance().Remove(this);

            _strategiesCheckedListBox.AfterItemCheck -= _strategiesCheckedListBox_AfterItemCheck;
            _strategiesCheckedListBox.Items.Clear();
            _filtersCheckedListBox.AfterItemCheck -= _filtersCheckedListBox_AfterItemCheck;
            _filtersCheckedListBox.ItemCheck -= _filtersCheckedListBox_ItemCheck;

            GuiEnvironment.QuoteFeedManager.QuoteFeedDataReceived -= QuoteFeedManager_QuoteFeedDataReceived;

            _filtersCheckedListBox.Items.Clear();
            if (_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Tick -= _refreshTimer_Tick;
            }

            _refreshTimer.Dispose();
            MyContextMenuStrip.Opening -= LayoutManager.Instance().contextMenuStrip_Opening;
            ClearAiConnections();
            if (_aiDataMain != null)
                _aiDataMain.AiSegmentsReceived -= AiData_AiSegmentsReceived;
            dataGridView1.Columns.Clear();
            _gwtColumnDictionary.Clear();
            _dataGridViewColumns.Clear();
            _dataGridViewColumnsNames.Clear();
            _longTermStrategyTradesControl.UnsubscribeAiLtUpdates();
            _longTermStrategyTradesControl.Cleanup(RowDataHelper.SubtabWindownId);
        }

        #endregion Private Event Handlers

        #region Surfable Support

        /// <summary>
        /// Returns bound RowData in displayed grid order, skipping unbound rows and stopping once
        /// total rows have been collected.
        /// </summary>
        public List<RowData> Surf(int total)
        {
            var result = new List<RowData>();
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                var rowData = row.DataBoundItem as RowData;
                if (rowData != null)
                {
                    result.Add(rowData);
                }
                if (result.Count >= total)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Ignored in history mode; otherwise the grid selection is replaced by the row whose bound
        /// RowData equals the given one.
        /// </summary>
        public void SelectItem(RowData rowData)
        {
            if (HistoryModeSelected)
            {
                return;
            }
            _selectedRowList.Clear();
            dataGridView1.ClearSelection();
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                var rowDataLocal = row.DataBoundItem as RowData;
                if (rowDataLocal != null && rowData == rowDataLocal)
                {
                    // With HighlightGridRow, the whole row is selected and tracked in
                    // _selectedRowList; otherwise each of its cells is selected individually.
                    if (GuiEnvironment.HighlightGridRow)
                    {
                        row.Selected = true;
                        _selectedRowList.Add(rowDataLocal);
                    }
                    else
                    {
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            cell.Selected = true;
                        }
                    }
                }
            }
            updateSelectedCellDictionary();
            CommonAlertFields.GetSymbol(rowData, "");
        }

        /// <summary>
        /// Ends surfing by clearing the row list and grid selection, skipped in history mode just
        /// like SelectItem.
        /// </summary>
        public void PostSurfingLogic()
        {
            if (HistoryModeSelected)
            {
                return;
            }
            _selectedRowList.Clear();
            dataGridView1.ClearSelection();
            updateSelectedCellDictionary();
        }

        /// <summary>
        /// Invokes callbacks from a copy, so a callback that registers another callback does not
        /// disturb the loop.
        /// </summary>
        private void NotifySurfers()
        {
            foreach (var item in _dataRefreshCallbacks.ToList())
            {
                item(this);
            }
        }
        public void AddDataRefreshedCallback(Action<Surfable> callback)
        {
            // The same callback is registered at most once.
            if (!_dataRefreshCallbacks.Contains(callback)) _dataRefreshCallbacks.Add(callback);
        }
        public void AddNewEventCallback(Action<Surfable, RowData> callback)
        {
            //do nothing as there is no use here
        }
        /// <summary>
        /// Surfing reports Success only while _surfingPermitted is set, and Error otherwise.
        /// </summary>
        public SurfStatus SurfStatus()
        {
            return (_surfingPermitted ? CyleNia.TIProGUI.Surfer.SurfStatus.Success : CyleNia.TIProGUI.Surfer.SurfStatus.Error);
        }

        public Control GetOwner()
        {
            return this;
        }

        public string WindowTitle()
        {
            return this.Text;
        }

        public DataGridView GetDataGridView()
        {
            return dataGridView1;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Keeps the raw date strings, clears the summary and cancels any request still outstanding
        /// before sending a new one.
        /// </summary>
        public void RequestHistoricalAiTrades(string fromDate, string toDate)
        {
            _fromDateString = fromDate;
            _toDateString = toDate;
            ClearProfitSummary();
            CancelPreviousAiRequest();

            // The "to" date is always sent one day after the chosen end date; when from and to are
            // the same day, the range text shows just that day.
            if (fromDate.Equals(toDate))
            {
                toDate = DateTime.Parse(toDate).AddDays(1).ToString(_tradeDateFormat);
                _historyRangeString = DateTime.Parse(fromDate).ToShortDateString();
            }
            else
            {
                _historyRangeString = DateTime.Parse(fromDate).ToShortDateString() + " to " + DateTime.Parse(toDate).ToShortDateString();
                toDate = DateTime.Parse(toDate).AddDays(1).ToString(_tradeDateFormat);
            }

            // The profit bounds depend on the history mode: the default mode sends min 0,
            // SignalsOut sends max 0, All sends min int.MinValue, and any other mode leaves both
            // null.
            int? maxProfit = null;
            int? minProfit = null;
            if (_selectedHistoryMode == default(HistoryMode))
            {
                minProfit = 0;
            }
            else if (_selectedHistoryMode == HistoryMode.SignalsOut)
            {
                maxProfit = 0;
            }
            else if (_selectedHistoryMode == HistoryMode.All)
            {
                minProfit = int.MinValue;
            }

            // The message is a flat list of alternating keys and values; bounds that were not set
            // are sent as null.
            var message = new object[] { "command", "ai_feed_command", "subcommand", "ai_trade_history", "from", fromDate, "to", toDate, "segment", _segmentCode, "min_profit", minProfit, "max_profit", maxProfit };
            // Earlier results are discarded, and a fresh cancel token is kept so the next request
            // can cancel this one; responses go to GetHistoricalAiResponse.
            _historicalAiTrades.Clear();
            _historicalAiRequestCancelToken = new TalkWithServer.CancelToken();
            _historicalAiRequest = TalkWithServer.CreateMessage(message);
            _connectionMaster.SendManager.SendMessage(_historicalAiRequest, GetHistoricalAiResponse, false, null, _historicalAiRequestCancelToken);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancels only when a token and a send manager exist, then drops the token so a repeated
        /// call sends no second cancel.
        /// </summary>
        private void CancelPreviousAiRequest()
        {
            if (_historicalAiRequestCancelToken != null && _connectionMaster != null && _connectionMaster.SendManager != null)
            {
                _connectionMaster.SendManager.CancelMessage(_historicalAiRequestCancelToken);
                _historicalAiRequestCancelToken = null;
            }
        }

        #endregion
    }
}
