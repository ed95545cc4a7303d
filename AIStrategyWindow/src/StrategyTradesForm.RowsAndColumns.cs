/*
 * Keeps the strategy trades grid in step with the window's list of StrategyTrade objects. Each
 * trade maps to one RowData in _tradeToRowData. Only trades that pass the current filters go into
 * the bound list _rowDatas. AddStrategyTrade(s) add trades one at a time, showAllTrades rebuilds
 * every row from scratch, and RefreshRows copies fresh trade data into the existing rows, with
 * speech actions and a highlight for new trades. After rows change, the code sorts them and
 * rescales the profit column gradients from average gains and losses. Selection is restored by
 * matching Symbol and StrategyName, not object identity, and most grid work is sent to the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia;
using System.Threading;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.AI;

namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form
    {
        #region Column Setting

        /// <summary>
        /// Hide or show all the rows for Strategy Form
        /// </summary>
        private void showAllTrades()
        {
            // The rebuild is queued to the grid's thread, so it may finish after the caller
            // returns. It clears the strategy selection, so the combo box falls back to "All
            // Strategies", but it leaves _selectedFilterNamesList untouched.
            this.BeginInvokeIfRequired(() =>
            {
                _rowDatas.Clear();
                _tradeToRowData.Clear();
                _tradesFromSelectedStrategy.Clear();
                _selectedStrategyNamesList.Clear();
                _displayedResults.Clear();

                // Works on a ToList snapshot so the loop is not broken if _strategyTrades changes
                // meanwhile. A trade already mapped is skipped, so duplicates in _strategyTrades
                // give only one row. Every trade is shown here with no filter check.
                foreach (var trade in _strategyTrades.ToList())
                {
                    var newRowData = trade.ToRowData();
                    if (!_tradeToRowData.ContainsKey(trade))
                    {
                        _displayedResults.Add(trade);
                        _tradeToRowData.Add(trade, newRowData);
                        _rowDatas.Add(newRowData);
                    }
                }

                // Reapplies the symbolplus cell layout when the Symbol column is set to that
                // format.
                if (CyleNia.TIProData.GlobalDataSettings.GetDataGridColumnSetting(FORM_TYPE, "Symbol").Format == "symbolplus")
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, _symbolPlusLayout);
                }

                // Turns the best risk/profit flag off only once all required segment trades have
                // arrived and at least one trade is displayed.
                if (_receivedAllRequiredSegmentTrades && _showBestRiskProfit && _displayedResults.ToList().Count > 0)
                {
                    _showBestRiskProfit = false;
                }

                // Summary, sort and combo text run in this order on the same queued call, after
                // the row list is complete.
                SetProfitSummaryValues();
                DoSorting();
                updateStrategyComboboxText();

            });
        }

        /// <summary>
        /// Restores the selection after rows are rebuilt or hidden. Rows are matched by Symbol and
        /// StrategyName because showAllTrades creates new RowData objects, so stored references
        /// would no longer match.
        /// </summary>
        private void setSelectedRows()
        {
            int count = 0;
            // Whole-row mode: a row is selected again when any entry in _selectedRowList has the
            // same Symbol and StrategyName.
            if (GuiEnvironment.HighlightGridRow)
            {
                foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    var currentRow = (RowData)row.DataBoundItem;
                    if (isRowInRowDataList(currentRow, _selectedRowList))
                    {
                        row.Selected = true;
                    }
                    count++;
                }
            }
            else
            {
                // Cell mode: only rows still in _rowDatas are considered. Every saved entry with
                // the same Symbol and StrategyName has its stored cell indices selected again. Two
                // trades sharing both values therefore get the same cells selected.
                foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    var currentRow = (RowData)row.DataBoundItem;
                    var currentRowSymbol = currentRow.GetAsString("Symbol", "");
                    var currentRowStrategy = currentRow.GetAsString("StrategyName", "");

                    if (isRowInRowDataList(currentRow, _rowDatas.ToList()))
                    {

                        foreach (var rowDataCellList in _selectedRowCellDictionary.ToList())
                        {
                            var rowData = rowDataCellList.Key;
                            var rowDataSymbol = rowData.GetAsString("Symbol", "");
                            var rowDataStrategy = rowData.GetAsString("StrategyName", "");

                            if (rowDataSymbol == currentRowSymbol && rowDataStrategy == currentRowStrategy)
                            {
                                foreach (var index in rowDataCellList.Value)
                                {
                                    row.Cells[index].Selected = true;
                                }
                            }
                        }
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns true on the first Symbol plus StrategyName match and false for
        /// an empty list. Missing fields read as "", so two rows lacking both fields count as
        /// equal.
        /// </summary>
        private bool isRowInRowDataList(RowData row, List<RowData> listInQuestion)
        {
            var symbol = row.GetAsString("Symbol", "");
            var strategyName = row.GetAsString("StrategyName", "");

            foreach (var rowData in listInQuestion)
            {
                if (rowData.GetAsString("Symbol", "") == symbol && rowData.GetAsString("StrategyName", "") == strategyName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces item 0 of the combo box, so the box must already hold at least one item. For
        /// example, names ["A","B","C"] give "3 Strategies" and the title "3 Strategies", and ["A"]
        /// gives "A".
        /// </summary>
        private void updateStrategyComboboxText()
        {
            this.InvokeIfRequired(() =>
            {
                if (_selectedStrategyNamesList.Count == 0)
                {
                    cboStrategies.Items[0] = ("All Strategies");
                    _selectedStrategyTitle = "All";
                }
                else if (_selectedStrategyNamesList.Count == 1)
                {
                    cboStrategies.Items[0] = (_selectedStrategyNamesList[0]);
                    _selectedStrategyTitle = _selectedStrategyNamesList[0];
                }
                else
                {
                    cboStrategies.Items[0] = (_selectedStrategyNamesList.Count + " Strategies");
                    _selectedStrategyTitle = _selectedStrategyNamesList.Count + " Strategies";
                }

                // Sizes the box to the measured text plus a scrollbar width, so the label is not
                // clipped.
                cboStrategies.Width = TextRenderer.MeasureText(cboStrategies.Items[0].ToString(), cboStrategies.Font).Width + SystemInformation.VerticalScrollBarWidth;

                UpdateWindowTitle();
            }); 
        }

        /// <summary>
        /// Builds the filter label in a fixed order, whatever order the filters were chosen in,
        /// joining parts with " / ". For example, OPENS and LONGS give "Open / Long". An empty
        /// selection shows "None" and leaves the title empty.
        /// </summary>
        private void updateFilterComoboxText()
        {
            this.InvokeIfRequired(() =>
            {
                if (_selectedFilterNamesList.Count == 0)
                {
                    cboFilters.Items[0] = ("None");
                    _selectedfilterTitle = "";
                }
                else
                {
                    _selectedfilterTitle = "";
                    // divider stays empty until the first part is added, so the label never starts
                    // with " / ".
                    var divider = "";
                    if (_selectedFilterNamesList.Contains(OPENS))
                    {
                        _selectedfilterTitle += divider + "Open";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(CLOSES))
                    {
                        _selectedfilterTitle += divider + " Closed";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(LONGS))
                    {
                        _selectedfilterTitle += divider + "Long";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(SHORTS))
                    {
                        _selectedfilterTitle += divider + "Short";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(PROFITABLE))
                    {
                        _selectedfilterTitle += divider + "Profitable";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(NON_PROFITABLE))
                    {
                        _selectedfilterTitle += divider + "Losing";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(ANY_PROFITABLE))
                    {
                        _selectedfilterTitle += divider + "Any Profitable";
                        divider = " / ";
                    }

                    if (_selectedFilterNamesList.Contains(ANY_NON_PROFITABLE))
                    {
                        _selectedfilterTitle += divider + "Any Losing";
                        divider = " / ";
                    }

                    cboFilters.Items[0] = (_selectedfilterTitle);
                }

                cboFilters.Width = TextRenderer.MeasureText(cboFilters.Items[0].ToString(), cboFilters.Font).Width + SystemInformation.VerticalScrollBarWidth;

                UpdateWindowTitle();
            });
        }

        /// <summary>
        /// Does nothing in history mode. Otherwise it queues a refresh of every trade, then sorts,
        /// then recomputes gradients, so the colors reflect the refreshed values.
        /// </summary>
        private void RefreshRows()
        {
            if (HistoryModeSelected)
            {
                return;
            }
            this.BeginInvokeIfRequired(() =>
            {
                foreach (var trade in _strategyTrades.ToList())
                {
                    RefreshTradeRowData(trade);
                }
                DoSorting();
                UpdatePandLGradients();
            });
        }

        /// <summary>
        /// Rescales the gradient of each profit-type column. A column that is not in the grid is
        /// skipped inside UpdatePandLGradient.
        /// </summary>
        private void UpdatePandLGradients()
        {
            UpdatePandLGradient("Profit");
            UpdatePandLGradient("ProfitPercent");

            UpdatePandLGradient("OpenProfit");
            UpdatePandLGradient("ClosedProfit");

            UpdatePandLGradient("FullRiskProfit");
            UpdatePandLGradient("FullRiskProfitPercent");

            UpdatePandLGradient("NonExitProfit");
            UpdatePandLGradient("NonExitProfitPercent");

            UpdatePandLGradient("ProfitChange15");
            UpdatePandLGradient("ProfitChange5");
        }

        /// <summary>
        /// Finds the grid column whose WireName equals columnCode. The gradient scale is the larger
        /// of two values: the mean of the positive values and the absolute mean of the negative
        /// values. For example, 10, 30 and -5 give 20 and 5, so green sits at 20, black at 0 and
        /// red at -20.
        /// </summary>
        private void UpdatePandLGradient(string columnCode)
        {
            ColumnInfo columnToUpdate = null;
            foreach (CyleNia.TIProGUI.Column gridColumn in dataGridView1.Columns.OfType<CyleNia.TIProGUI.Column>().ToList())
            {
                if (null != gridColumn.ColumnInfo && gridColumn.ColumnInfo.WireName == columnCode)
                {
                    columnToUpdate = gridColumn.ColumnInfo;
                    break;
                }
            }
            if (null != columnToUpdate)
            {
                try
                {
                    double max = 0;
                    var positiveRows = _rowDatas.Where(x => x.GetAsDouble(columnCode, 0) > 0).ToList();
                    if (positiveRows.Count() > 0)
                    {
                        max = positiveRows.Average(x => x.GetAsDouble(columnCode, 0));
                    }

                    double min = 0;
                    var negativeRows = _rowDatas.Where(x => x.GetAsDouble(columnCode, 0) < 0).ToList();
                    if (negativeRows.Count() > 0)
                    {
                        min = Math.Abs(negativeRows.Average(x => x.GetAsDouble(columnCode, 0)));
                    }

                    var maxTotal = Math.Max(max, min);

                    // With no rows or all zero values, maxTotal is 0 and the previous GradientInfo
                    // is left as it was.
                    if (maxTotal > 0)
                    {
                        columnToUpdate.GradientInfo = new GradientInfo();
                        columnToUpdate.GradientInfo.Add(maxTotal, Color.Green);
                        columnToUpdate.GradientInfo.Add(0, Color.Black);
                        columnToUpdate.GradientInfo.Add(-maxTotal, Color.Red);
                    }
                }
                catch (Exception e)
                {
                    var source = e.StackTrace;
                }
            }

        }

        /// <summary>
        /// Only trades already mapped are refreshed. New values are copied into the existing
        /// RowData object, so the grid binding and the dictionary keep the same reference.
        /// </summary>
        private void RefreshTradeRowData(StrategyTrade trade)
        {
            if (_tradeToRowData.ContainsKey(trade))
            {
                var data = _tradeToRowData[trade];

                data.Data = trade.ToRowData().Data;

                // Is -1 when the trade was filtered out of _rowDatas, so the range check below
                // then skips the repaint and the alert.
                int index = _rowDatas.IndexOf(data);

                string newOrUpdated = "";
                if (trade.IsNew)
                {
                    newOrUpdated = " (NEW)";
                }

                string currentThread = Thread.CurrentThread.ManagedThreadId.ToString();
                GuiEnvironment.LogMessage("RefreshTradeRowData for " + trade.Symbol  + newOrUpdated + " at " + ServerFormats.Now.ToString("hh:mm:ss") + " from window: " + currentThread);

               // Runs on the UI thread. Only the row at index is invalidated, not the whole grid.
               // Speech actions and the highlight fire only for trades flagged IsNew or
               // IsNewReenter.
               this.InvokeIfRequired(() =>
               {
                   if (index < dataGridView1.Rows.Count && index >= 0)
                   {
                       dataGridView1.InvalidateRow(index);
                       if (trade.IsNew || trade.IsNewReenter)
                       {
                           var textToSpeakList = new List<string>();
                           textToSpeakList.Add(_actions.GetTextToSpeak(GetAlertTemplate(), GetSubstitutionRules(trade, "Refresh")));
                           GuiEnvironment.LogMessage("Actions on " + trade.Symbol + " from refresh");
                           _actions.Perform(textToSpeakList);
                           HighlightTrade(trade);
                       }
                   }
               });
            }
        }

        /// <summary>
        /// Highlights only trades that have a RowData mapping.
        /// </summary>
        private void HighlightTrade(StrategyTrade trade)
        {
            if (_tradeToRowData.ContainsKey(trade))
            {
                var rowHighlight = new RowHighlighter(dataGridView1, _tradeToRowData[trade], Color.Yellow, 20000, 1000, "ID");
                rowHighlight.Start();
            }
        }

        /// <summary>
        /// The else-if chain stops at the first matching filter combination. If the trade fails
        /// that branch, the method returns false rather than trying later branches. For example,
        /// LONGS, SHORTS and OPENS together hit the LONGS and OPENS branch, so only open longs
        /// pass. Once any filter is set, the strategy selection is not consulted. A null ExitTime
        /// means the trade is open. Selections holding none of LONGS, SHORTS, OPENS or CLOSES reach
        /// no branch and return false.
        /// </summary>
        private bool checkTradeMeetsFilterRequirement(StrategyTrade trade)
        {
            if (_selectedFilterNamesList.Count == 0 && _selectedStrategyNamesList.Count == 0)
            {
                return true;
            }
            else if (_selectedFilterNamesList.Count == 0 && _selectedStrategyNamesList.Count > 0)
            {
                if (_selectedStrategyNamesList.Contains(trade.StrategyName))
                {
                    return true;
                }
            }
            else if (_selectedFilterNamesList.Contains(LONGS) && _selectedFilterNamesList.Contains(OPENS))
            {
                if (trade.IsLong)
                {
                    if (trade.ExitTime == null)
                    {
                        return true;
                    }
                }
            }
            else if (_selectedFilterNamesList.Contains(LONGS) && _selectedFilterNamesList.Contains(CLOSES))
            {
                if (trade.IsLong)
                {
                    if (trade.ExitTime != null)
                    {
                        return true;
                    }
                }
            }
            else if (_selectedFilterNamesList.Contains(SHORTS) && _selectedFilterNamesList.Contains(OPENS))
            {
                if (!trade.IsLong)
                {
                    if (trade.ExitTime == null)
                    {
                        return true;
                    }
                }
            }
            else if (_selectedFilterNamesList.Contains(SHORTS) && _selectedFilterNamesList.Contains(CLOSES))
            {
                if (!trade.IsLong)
                {
                    if (trade.ExitTime != null)
                    {
                        return true;
                    }
                }
            }
            else if (_selectedFilterNamesList.Contains(SHORTS))
            {
                if (!trade.IsLong)
                {
                    return true;
                }
            }
            else if (_selectedFilterNamesList.Contains(LONGS))
            {
                if (trade.IsLong)
                {
                    return true;
                }
            }
            else if (_selectedFilterNamesList.Contains(OPENS))
            {
                if (null == trade.ExitTime)
                {
                    return true;
                }
            }
            else if (_selectedFilterNamesList.Contains(CLOSES))
            {
                if (null != trade.ExitTime)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Column stuff

        /// <summary>
        /// Does nothing in history mode. Otherwise it queues the whole batch and recomputes
        /// gradients once after all trades are added, not once per trade.
        /// </summary>
        public void AddStrategyTrades(List<StrategyTrade> strategyTrades)
        {
            if (HistoryModeSelected)
            {
                return;
            }

            this.BeginInvokeIfRequired(() =>
            {
                foreach (var trade in strategyTrades.ToList())
                {
                    AddStrategyTrade(trade);
                }

                UpdatePandLGradients();
            });
        }

        /// <summary>
        /// Keeps the user's scroll position across hiding and reselection. The position is restored
        /// only if it still points at an existing row.
        /// </summary>
        private void checkPositions()
        {
            if (HistoryModeSelected)
            {
                return;
            }
            var scrollPosition = dataGridView1.FirstDisplayedScrollingRowIndex;

            doRowHiding();
            dataGridView1.ClearSelection();
            setSelectedRows();

            if (scrollPosition < dataGridView1.RowCount && scrollPosition >= 0)
            {
                dataGridView1.FirstDisplayedScrollingRowIndex = scrollPosition;
            }
        }

        /// <summary>
        /// Same as checkPositions(), but takes a scroll position the caller captured earlier, for
        /// example before changing rows.
        /// </summary>
        private void checkPositions(int scrollPosition)
        {
            if (HistoryModeSelected)
            {
                return;
            }
            doRowHiding();
            dataGridView1.ClearSelection();
            setSelectedRows();

            if (scrollPosition < dataGridView1.RowCount && scrollPosition >= 0)
            {
                dataGridView1.FirstDisplayedScrollingRowIndex = scrollPosition;
            }
        }

        /// <summary>
        /// Sorts _rowDatas by _sortByColumn and _sortType on the UI thread. InstallColumns sets
        /// _sortByColumn to EntryTime.
        /// </summary>
        public void DoSorting()
        {

            this.InvokeIfRequired(() =>
            {
                RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
            });

            // ALWAYS! Do this after the sort has finished and in the exact
            // same thread as the sorting happens.  If you are doing the sorting
            // in a BeginInvoke, this should be in a BeginInvoke as well. 
            // This will happen automatically if you call DoSorting, because
            // DoSorting sends a request to the correct thread to do the sorting
            // for you.
            NotifySurfers();
        }

        /// <summary>
        /// Add Strategy for individual strategies (one step at at time)
        /// </summary>
        /// <param name="strategyTrades">List of Trades to Add for Individual Strategies</param>
        public void ToStrategyTradeListForIndividualStrategies(List<StrategyTrade> strategyTrades)
        {
            // Only appends to _strategyTrades, without duplicate checks, row data or grid updates.
            // The trades get rows when showAllTrades runs.
            foreach (var trade in strategyTrades)
            {
                _strategyTrades.Add(trade);
            }
        }


        /// <summary>
        /// Add a Strategy Trade to grid.
        /// </summary>
        /// <param name="strategyTrade">Strategy Trade</param>
        public void AddStrategyTrade(StrategyTrade strategyTrade)
        {
            // Skips trades already mapped. A trade that fails the filters is still stored and
            // mapped, but is not added to the bound list and gets no alert.
            if (!_tradeToRowData.ContainsKey(strategyTrade))
            {
                this.InvokeIfRequired(() =>
                {
                    try
                    {
                        var scrollPosition = dataGridView1.FirstDisplayedScrollingRowIndex;
                        _strategyTrades.Add(strategyTrade);
                        var newRowData = strategyTrade.ToRowData();
                        newRowData.setVisible(true);
                        _tradeToRowData.Add(strategyTrade, newRowData);
                        if (checkTradeMeetsFilterRequirement(strategyTrade))
                        {
                            _rowDatas.Add(newRowData);
                            // When the first row appears, any selection the grid applied by
                            // default is cleared.
                            if (_rowDatas.Count == 1)
                            {
                                dataGridView1.ClearSelection();
                            }

                            if (strategyTrade.IsNew)
                            {
                                var textToSpeakList = new List<string>();
                                textToSpeakList.Add(_actions.GetTextToSpeak(GetAlertTemplate(), GetSubstitutionRules(strategyTrade, "Add")));
                                _actions.Perform(textToSpeakList);
                                GuiEnvironment.LogMessage("Actions on " + strategyTrade.Symbol + " from add trade");
                                HighlightTrade(strategyTrade);
                            }
                        }

                        // Sorts directly, without calling DoSorting, because this code is already
                        // on the UI thread. NotifySurfers is therefore not called here.
                        processCheckedStrategies();
                        RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                        if (scrollPosition < dataGridView1.RowCount && scrollPosition >= 0)
                        {
                            dataGridView1.FirstDisplayedScrollingRowIndex = scrollPosition;
                        }
                    }
                    catch (Exception e)
                    {
                        var source = e.StackTrace;
                    }
                });
            }
        }

        /// <summary>
        /// Placeholder values passed to the alert template. action becomes part of DESCRIPTION, for
        /// example "Add action".
        /// </summary>
        private Dictionary<string, string> GetSubstitutionRules(StrategyTrade strategyTrade, string action)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            var description = action + " action";
            dictionary.Add("DESCRIPTION", description);
            dictionary.Add("SYMBOL", strategyTrade.Symbol);
            dictionary.Add("PRICE", strategyTrade.EntryPrice.ToString());
            dictionary.Add("WINDOW_NAME", "AI Strategy trades");
            return dictionary;
        }

        /// <summary>
        /// Uses the window-specific template unless it is null or empty, in which case the global
        /// default is used.
        /// </summary>
        private string GetAlertTemplate()
        {
            if (string.IsNullOrEmpty(GuiEnvironment.StrategyTradeWindowAlertTemplate))
            {
                return GuiEnvironment.DefaultAlertTemplate;
            }

            return GuiEnvironment.StrategyTradeWindowAlertTemplate;
        }
        #endregion

        #region Symbol Plus layout

        private void updateSymbolPlus(bool restoringLayout = false)
        {
            // This assumes every grid column is a Column; any other column would throw in the
            // cast.
            Column sloppyColumn = dataGridView1.Columns.Cast<Column>().FirstOrDefault(gridColumn => gridColumn.ColumnInfo != null && gridColumn.ColumnInfo.Format == "symbolplus");
            // When the grid has no symbolplus column, nothing changes.
            if (null != sloppyColumn)
            {
                // Rebuilds the column for the current _symbolPlusLayout only to read the minimum
                // width it needs.
                Column correctColumn = CyleNia.TIProGUI.DataCell.GetColumn(sloppyColumn.ColumnInfo, _connectionMaster, this, null, false, null, null, _symbolPlusLayout);
                dataGridView1.Columns[sloppyColumn.Index].MinimumWidth = correctColumn.MinimumWidth;
                // A normal layout change snaps the width to the new minimum. Restoring a layout
                // keeps the saved width, unless the saved state returns -1 for no stored width.
                if (!restoringLayout)
                {
                    dataGridView1.Columns[sloppyColumn.Index].Width = correctColumn.MinimumWidth;
                }
                else
                {
                    var storedWidth = _columnListState.GetColumnStateWidth(sloppyColumn.ColumnInfo.InternalCode);
                    if (storedWidth != -1)
                    {
                        dataGridView1.Columns[sloppyColumn.Index].Width = storedWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one grid column per ColumnInfo, each added hidden. The three dictionaries use
        /// Add, which throws on a repeated ColumnInfo or InternalCode. So _columns must hold unique
        /// codes, and this must not run twice without the dictionaries being cleared.
        /// </summary>
        private void InstallColumns()
        {
            SetGridDefaults();

            foreach (var columnInfo in _columns.ToList())
            {
                columnInfo.UseEmptyColor = false;

                var column = CyleNia.TIProGUI.DataCell.GetColumn(columnInfo, _connectionMaster, this, null, false, this.CreateGraphics(), this.Font);
                // EntryTime becomes the initial sort column.
                if (columnInfo.InternalCode == "EntryTime")
                {
                    _sortByColumn = columnInfo;
                }

                if (columnInfo.InternalCode == "StrategyName")
                {
                    column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                }
                else
                {
                    column.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
                }

                if (columnInfo.InternalCode == "ExitReason")
                {
                    // Exit reason cells are colored through ExitReasonColor.
                    columnInfo.CustomBackgroundColor = ExitReasonColor;
                }

                if (columnInfo.InternalCode == "Profit")
                {
                    column.DefaultCellStyle.Font = new Font(GuiEnvironment.FontSettings, FontStyle.Bold);
                }

                column.Visible = false;
                SetHeaderCellDefaults(column.HeaderCell);
                _dataGridViewColumns.Add(columnInfo, column);
                _dataGridViewColumnsNames.Add(columnInfo, column);
                _gwtColumnDictionary.Add(columnInfo.InternalCode, column);
                dataGridView1.Columns.Add(column);
            }
        }

        /// <summary>
        /// Case-sensitive exact match on the exit reason text. Any other value, including null,
        /// gives Transparent.
        /// </summary>
        private Color ExitReasonColor(string value)
        {
            if (value == "target_hit")
                return System.Drawing.Color.Green;
            if (value == "Reduce Risk")
                return System.Drawing.Color.LightYellow;
            if (value == "time_stop")
                return System.Drawing.Color.LightBlue;
            if (value == "stop_hit")
                return System.Drawing.Color.Red;
            if (value == "Re-Entered")
            {
                return System.Drawing.Color.Yellow;
            }

            return System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Counts only visible columns of type Column. Other column types are ignored.
        /// </summary>
        private int checkVisibleNumber()
        {
            int count = 0;
            foreach (var col in dataGridView1.Columns.OfType<Column>().ToList())
            {
                if (col.Visible)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Reapplies the bold Profit font and the row height after a font or layout change. Columns
        /// are keyed by HeaderText here, not InternalCode, so two columns with the same header text
        /// would make Add throw.
        /// </summary>
        private void refreshColumns()
        {
            var columnDict = new Dictionary<string, DataGridViewColumn>();

            foreach (Column column in dataGridView1.Columns.OfType<Column>().ToList())
            {
                columnDict.Add(column.HeaderText, column);
            }

            if (columnDict.ContainsKey("Profit"))
            {
                columnDict["Profit"].DefaultCellStyle.Font = new Font(GuiEnvironment.FontSettings, FontStyle.Bold);
            }

            DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);
        }

        /// <summary>
        /// Set grid default style.
        /// </summary>
        public void SetGridDefaults()
        {
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView1.GridColor = Color.FromArgb(55, 55, 55);
            dataGridView1.RowTemplate.DefaultCellStyle.Padding = new Padding(0);
            dataGridView1.AutoSizeRowsMode =
                DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dataGridView1.RowTemplate.DefaultCellStyle.BackColor =
                Color.Black;
            dataGridView1.RowTemplate.DefaultCellStyle.ForeColor =
                Color.White;
            dataGridView1.DefaultCellStyle.SelectionBackColor =
                Color.FromArgb(79, 79, 79);
            dataGridView1.BackgroundColor = Color.FromArgb(1, 53, 79);
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.MultiSelect = true;
            dataGridView1.AllowUserToOrderColumns = true;
            chooseRowSelect();

        }

        /// <summary>
        /// Set header cell default style.
        /// </summary>
        /// <param name="headerCell"></param>
        private void SetHeaderCellDefaults(DataGridViewHeaderCell headerCell)
        {
            // Simple3DHeader draws its own background, so its BackGroundColor gets the same color
            // as the cell style.
            var simpleHeader = headerCell as Simple3DHeader;
            if (null != simpleHeader)
            {
                simpleHeader.BackGroundColor = Color.FromArgb(70, 88, 75);
            }
            headerCell.Style.WrapMode = DataGridViewTriState.True;
            headerCell.Style.BackColor = Color.FromArgb(70, 88, 75);
            headerCell.Style.ForeColor = Color.FromArgb(255, 255, 206);

        }
        #endregion

        #region Row Select

        private void RecordExternalLinkUseCase(RowData rowData)
        {
            GuiEnvironment.RecordExternalLinkingUseCase(rowData, "AITradesList", _connectionMaster.SendManager);
        }

        /// <summary>
        /// Clicks on the header row give RowIndex -1 and are ignored. The grid row index is used
        /// directly into _rowDatas, so this relies on the grid rows being in the same order as
        /// _rowDatas.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex;
            if (rowIndex != -1)
            {
                //update selected List
                updateSelectedRowList(e);
                // The saved selection is updated before symbol linking runs, so a later
                // setSelectedRows restores this click.
                updateSelectedCellDictionary();
                // Integration Checkbox
                if (GuiEnvironment.IntegrationSupportSingleClick)
                {
                    var rowData = _rowDatas[rowIndex];
                    DoSymbolLinking(rowData);
                }
            }
        }
        #endregion
    }
}
