/*
 * Refreshes a positions grid and its profit summary on each timer tick, running all the work on
 * the UI thread. A tick first stamps the hide-digits setting onto profit columns. It then
 * refreshes rows: rows with time stops are queued, dirty positions are flushed from a shared set,
 * and queued rows are invalidated and resorted. Next it recomputes filtered profit totals,
 * percentages, chart points and statistics labels. Last, it rebuilds per-column colour gradients
 * from the average positive and negative values. _positionToRowData maps each Position to its
 * RowData in _rowDatas, and _dirtyPositions and _rowDatasChangedQueue are shared with producers
 * under _updateQueueLock.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using Size = System.Drawing.Size;

namespace EvvoTia
{
    public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        /// <summary>
        /// Drives one full refresh cycle, posted through BeginInvokeIfRequired. The order matters:
        /// UpdateGrid flushes fresh position data into _rowDatas before UpdatePandLGradients
        /// averages those rows, so the gradients reflect this tick's values.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!IsDisposed || !Disposing)
                {
                    // When the delegate is posted rather than run inline, exceptions thrown inside
                    // it happen later on the UI thread and do not reach this try block.
                    MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)delegate
                    {
                        ApplyHideProfitDigitsSetting();
                        UpdateGrid();
                        UpdateRealTimeProfit();
                        UpdatePandLGradients();

                        // reset chart if nothing is there but there are some left over data points
                        if (_positions.ToList().Count == 0 && chartTotalProfit.Series[0].Points.Count > 0)
                        {
                            // Runs when every position has gone but series 0 of the profit chart
                            // still holds points, so stale points do not stay on screen.
                            ProfitChartClearRedraw();
                        }

                        Robot robot = RobotUtils.FindExistingRobotForm();
                        // Binds the today chart only after the robot form exists, has received
                        // historical data, and at least one position is present. It is
                        // re-attempted every tick until _chartTodaysProfitInitialized is true.
                        if (robot != null && robot.ReceivedHistoricalData && _chartTodaysProfitInitialized == false && _positions.ToList().Count > 0)
                        {
                            DoDataBinding();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                string exmsg = ex.Message;
                Cleanup();
            }
        }

        /// <summary>
        /// Copies _hideProfitDecimals onto every grid column whose ColumnInfo.Format is "profit".
        /// Columns with no ColumnInfo, or with another format, are left alone. Because this runs
        /// every tick, a profit column added later picks up the setting within one tick.
        /// </summary>
        private void ApplyHideProfitDigitsSetting()
        {
            // Get all columns from the data grid
            var dataGridColumns = dataGridView1.Columns.OfType<global::CyleNia.TIProGUI.Column>().ToList();
            
            // Apply to all profit-type columns (Profit Total, Profit Open, Profit Closed, etc.)
            foreach (var column in dataGridColumns)
            {
                if (column.ColumnInfo != null && column.ColumnInfo.Format == "profit")
                {
                    column.ColumnInfo.HideProfitDigits = _hideProfitDecimals;
                }
            }
        }

        /// <summary>
        /// For each position with a TimeStopOrder and a mapped row, copies the row's current
        /// ChangeFromTheClose values back onto the position, then rebuilds the row from
        /// position.ToRowData(). This way the regenerated row keeps those two values while its
        /// other fields refresh. The row is then queued for repainting.
        /// </summary>
        private void MarkOrdersWithTimeStopsAsUpdated()
        {
            // Iterates a snapshot so other threads changing _positions do not break the loop.
            var positionsListCopy = _positions.ToList();
            foreach (var position in positionsListCopy)
            {
                // every second change the TimeStopOrder's % change from the close to trigger an update to the timestop column
                if (position.TimeStopOrder != null && _positionToRowData.ContainsKey(position))
                {
                    RowData rowData = _positionToRowData[position];
                    // IndexOf is a linear search; it returns -1 when the row has left _rowDatas
                    // even though the mapping still exists, and such rows are skipped.
                    int index = _rowDatas.IndexOf(rowData);

                    if (index != -1)
                    {
                        position.ChangeFromTheClose = _rowDatas[index].GetAsDouble("ChangeFromTheClose");
                        position.ChangeFromTheClosePercent = _rowDatas[index].GetAsDouble("ChangeFromTheClosePercent");
                        _rowDatas[index].Data = position.ToRowData().Data;

                        // Queue the row for updating
                        if (!_rowDatasChangedQueue.Contains(rowData))
                        {
                            lock (_updateQueueLock)
                            {
                                _rowDatasChangedQueue.Add(rowData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _selectedItems from the grid's selected rows, keeping only rows bound to a
        /// RowData. SetSelectedItems later applies this list back to the grid.
        /// </summary>
        private void UpdateSelectedItems()
        {
            _selectedItems.Clear();
            foreach (object obj in dataGridView1.SelectedRows)
            {
                RowData rowdata = ((DataGridViewRow)obj).DataBoundItem as RowData;
                if (rowdata != null)
                {
                    _selectedItems.Add(rowdata);
                }
            }
        }

        /// <summary>
        /// Sets each bound row's selection to match _selectedItems, deselecting any row not in it.
        /// Rows without a RowData keep whatever selection state they had.
        /// </summary>
        private void SetSelectedItems()
        {
            // Convert to list to avoid collection modification exception
            var rows = dataGridView1.Rows.OfType<DataGridViewRow>().ToList();
            foreach (DataGridViewRow o in rows)
            {
                RowData rowData = o.DataBoundItem as RowData;
                if (rowData != null)
                {
                    if (_selectedItems.Contains(rowData))
                    {
                        o.Selected = true;
                    }
                    else
                    {
                        o.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flushes all pending position updates from _dirtyPositions to the UI (grid, chart, RowDatas).
        /// Called by the 1-second UI timer.
        /// </summary>
        public void FlushDirtyPositions()
        {
            // Swaps the pending set out under the lock: it copies, then clears. Producers adding
            // to _dirtyPositions during the slower UI work only wait for the copy, and their
            // additions land in the next flush. Being a HashSet, a position updated many times
            // between ticks is flushed once.
            HashSet<Position> positionsToFlush;
            lock (_updateQueueLock)
            {
                // With no dirty positions the method returns here, so _rowDatasChangedQueue is not
                // processed on this call.
                if (_dirtyPositions.Count == 0)
                    return;
                positionsToFlush = new HashSet<Position>(_dirtyPositions);
                _dirtyPositions.Clear();
            }

            DateTime timerStart = DateTime.Now;
            // Running total of flushed positions, reported by the 60-second stats log in
            // UpdateGrid; Interlocked keeps the add atomic.
            Interlocked.Add(ref _posGrid_TimerBatchTotal, positionsToFlush.Count);

            foreach (var position in positionsToFlush)
            {
                // Positions with no mapped row, or whose row is no longer in _rowDatas, are
                // dropped. They were already removed from the dirty set, so they are not retried
                // unless marked dirty again.
                if (_positionToRowData.ContainsKey(position))
                {
                    RowData rowData = _positionToRowData[position];
                    int index = _rowDatas.IndexOf(rowData);
                    if (index != -1)
                    {
                        // Replaces the row's whole Data dictionary with a fresh snapshot of the
                        // position, then moves the position's point on the chart.
                        _rowDatas[index].Data = position.ToRowData().Data;
                        UpdatePositionOnChart(rowData, position);
                    }
                }
            }

            double timerElapsed = (DateTime.Now - timerStart).TotalMilliseconds;
            PosGridPerfLog.Log(this, $"[FlushDirtyPositions] processed {positionsToFlush.Count} positions in {timerElapsed:F1}ms");

            // Process queued row updates
            lock (_updateQueueLock)
            {
                // Iterates a copy of the queue. Each row's index in _rowDatas is used as the grid
                // row index, and indexes at or beyond RowCount are skipped.
                foreach (var rowData in _rowDatasChangedQueue.ToList())
                {
                    int index = _rowDatas.IndexOf(rowData);
                    if (index != -1 && index < dataGridView1.RowCount)
                    {
                        dataGridView1.InvalidateRow(index);
                    }
                }
                // Clears every queued row, including those skipped above, so each queued change is
                // invalidated at most once.
                _rowDatasChangedQueue.Clear();
            }
        }

        /// <summary>
        /// Time-stop rows are queued first so the flush that follows can invalidate them in the
        /// same cycle.
        /// </summary>
        private void UpdateGrid()
        {
            try
            {
                // Check for positions with time stops (edge case)
                MarkOrdersWithTimeStopsAsUpdated();

                // Flush all deferred position updates at the start of each timer cycle
                PosGridPerfLog.Log(this, "Performance Fix 3 - timer flush deferred positions");
                FlushDirtyPositions();

                // Log queue size periodically for debugging
                DateTime now = DateTime.Now;
                // Writes the counters at most once per 60 seconds. The first write happens once 60
                // seconds have passed since the initial value of _lastPosGridPerfStatsLog.
                if ((now - _lastPosGridPerfStatsLog).TotalSeconds > 60) // Log every 60 seconds
                {
                    PosGridPerfLog.Log(this, $"Stats - Deferred: {_posGrid_DeferredCount}, Immediate: {_posGrid_ImmediateCount}, TimerBatchTotal: {_posGrid_TimerBatchTotal}");
                    _lastPosGridPerfStatsLog = now;
                }

                // if the bound list is no longer sorted by our desired column, redo the sorting
                MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
                {
                    // Sorting is checked every tick, but DoSorting runs only when the rows are
                    // actually out of order. Rebinding and reordering are therefore avoided on
                    // ticks where updates kept the order intact.
                    if (RowDataHelper.OutOfSortOrder(_rowDatas.ToList(), _sortByColumn, _sortType))
                    {
                        RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType);
                    }
                });
            }
            catch (Exception ex)
            {
                string exmsg = ex.Message;
            }
        }

        /// <summary>
        /// Gives each listed column a three-stop gradient: green at +M, black at 0 and red at -M. M
        /// is the larger of the average positive value and the average absolute negative value. For
        /// example, values 10, 30 and -5 give a gain average of 20 and a loss average of 5, so M is
        /// 20.
        /// </summary>
        private void UpdatePandLGradients()
        {
            PosGridPerfLog.Log(this, "Performance Fix 10 - UpdatePandLGradients");
            // Columns for which we want to set dynamic gradient
            string[] dynamicGradeColumns = new[] { ("PositionPlusMinusPercent"), "Change5", "Change15", "Change60", "DistanceFromExitPrice", "Shares", "Exposure", "AbsExposure" };

            // Cache column references
            var columnInfos = new Dictionary<string, ColumnInfo>();
            foreach (string code in dynamicGradeColumns)
            {
                // Only columns currently in the grid take part. Each code maps to the first column
                // whose WireName matches it.
                var column = dataGridView1.Columns.OfType<global::CyleNia.TIProGUI.Column>()
                    .FirstOrDefault(c => c.ColumnInfo?.WireName == code);
                if (column?.ColumnInfo != null)
                    columnInfos[code] = column.ColumnInfo;
            }

            // When none of the listed columns is shown, nothing is computed and existing gradients
            // stay as they are.
            if (columnInfos.Count == 0) return;

            // OPTIMIZATION: Single pass through all positions to compute gradients for all columns
            var gainSums = new Dictionary<string, double>();
            var gainCounts = new Dictionary<string, int>();
            var lossSums = new Dictionary<string, double>();
            var lossCounts = new Dictionary<string, int>();

            foreach (string key in columnInfos.Keys)
            {
                gainSums[key] = 0;
                gainCounts[key] = 0;
                lossSums[key] = 0;
                lossCounts[key] = 0;
            }

            // Ensure thread safe
            foreach (var rowData in _rowDatas.ToList())
            {
                foreach (string key in columnInfos.Keys)
                {
                    // A value read as 0, including the 0.0 passed here as the fallback, falls into
                    // neither bucket. Zeros therefore do not pull the averages toward zero.
                    double val = rowData.GetAsDouble(key, 0.0);
                    if (val > 0)
                    {
                        gainSums[key] += val;
                        gainCounts[key]++;
                    }
                    else if (val < 0)
                    {
                        lossSums[key] += val;
                        lossCounts[key]++;
                    }
                }
            }

            // Now assign gradients to each column
            foreach (var kvp in columnInfos)
            {
                string key = kvp.Key;
                ColumnInfo columnInfo = kvp.Value;

                double gainAverage = gainCounts[key] > 0 ? gainSums[key] / gainCounts[key] : 0;
                double lossAvg = lossCounts[key] > 0 ? Math.Abs(lossSums[key] / lossCounts[key]) : 0;
                double maxAbsVal = Math.Max(gainAverage, lossAvg);

                // When every value in a column is zero, M is 0 and the column's previous
                // GradientInfo is kept.
                if (maxAbsVal > 0)
                {
                    columnInfo.GradientInfo = new GradientInfo();
                    columnInfo.GradientInfo.Add(maxAbsVal, Color.Green);
                    columnInfo.GradientInfo.Add(0, Color.Black);
                    columnInfo.GradientInfo.Add(-maxAbsVal, Color.Red);
                }
            }
        }

        /// <summary>
        /// Update a dynamic gradient for a specific column
        /// </summary>
        /// <param name="columnCode">Column code to dynamically grade</param>
        private void UpdatePandLGradient(string columnCode)
        {
            ColumnInfo columnInfo = dataGridView1.Columns.OfType<global::CyleNia.TIProGUI.Column>()
                .FirstOrDefault(c => c.ColumnInfo?.WireName == columnCode)?.ColumnInfo;
            if (columnInfo != null)
            {
                // get the average of positive and negative values
                var sourceGainValues = _rowDatas.ToList().Where(x => x.GetAsDouble(columnCode, 0) > 0);
                double gainAverage = 0;
                if (sourceGainValues.Count() > 0)
                {
                    gainAverage = sourceGainValues.Average(x => x.GetAsDouble(columnCode, 0));
                }
                var sourceLossValues = _rowDatas.ToList().Where(x => x.GetAsDouble(columnCode, 0) < 0);
                double lossAvg = 0;
                if (sourceLossValues.Count() > 0)
                {
                    lossAvg = Math.Abs(sourceLossValues.Average(x => x.GetAsDouble(columnCode, 0)));
                }
                var maxAbsVal = Math.Max(gainAverage, lossAvg);
                if (maxAbsVal > 0)
                {
                    columnInfo.GradientInfo = new GradientInfo();
                    columnInfo.GradientInfo.Add(maxAbsVal, Color.Green);
                    columnInfo.GradientInfo.Add(0, Color.Black);
                    columnInfo.GradientInfo.Add(-maxAbsVal, Color.Red);
                }
            }
        }

        /// <summary>
        /// Sums TodayProfit over positions that are in _filteredPositionsSet and whose instrument
        /// has YesterdayClose above 0. Positions without a prior close contribute nothing to
        /// today's figure.
        /// </summary>
        private double GetTodayProfit()
        {
            double todayProfitFiltered = 0;

            // Ensure thread safe
            var positionsListCopy = _positions.ToList();

            foreach (var position in positionsListCopy)
            {
                if (position.Instrument != null
                    && position.Instrument.YesterdayClose > 0
                    && _filteredPositionsSet.Contains(position))
                {
                    PosGridPerfLog.Log(this, "Performance Fix 11: position in filteredPositionsSet in GetTodayProfit");
                    todayProfitFiltered += (double)position.TodayProfit;
                }
            }
            return todayProfitFiltered;
        }

        /// <summary>
        /// Walks a snapshot of all positions once, accumulating totals for positions in
        /// _filteredPositionsSet. It then paints the today, total, open, closed and shares labels,
        /// feeds today's profit to the chart, and passes win/loss and exposure sums to
        /// UpdateStatistics. With zero positions it returns early, so the labels keep their
        /// previous values.
        /// </summary>
        private void UpdateRealTimeProfit()
        {
            if (_positions.Count == 0)
            {
                PosGridPerfLog?.Log(this, $"Performance Fix 18 - UpdateRealTimeProfit: skipped (0 positions)");
                return;
            }
            Stopwatch postionsProfitTimer = Stopwatch.StartNew();

            // Real-time totals (all positions)
            decimal totalOpenProfit = 0;
            decimal posProfitOpen = 0;
            decimal posProfitClosed = 0;
            decimal totalSharesBought = 0;
            decimal totalSharesSold = 0;

            // Filtered totals (only filtered positions)
            decimal closedProfitFiltered = 0;
            decimal openLongProfitFiltered = 0;
            decimal openShortProfitFiltered = 0;
            decimal longSharesFiltered = 0;
            decimal shortSharesFiltered = 0;
            int totalPositionsFiltered = 0;
            int openPositionsFiltered = 0;

            // Filtered totals for statistics
            decimal winningProfitFiltered = 0;
            decimal losingProfitFiltered = 0;
            int winnersFiltered = 0;
            int losersFiltered = 0;

            decimal openLongExposureFiltered = 0;
            decimal openShortExposureFiltered = 0;

            decimal sharesOpen = 0;
            decimal sharesClosed = 0;

            // wei becomes the summed AccountValue of the distinct accounts behind filtered
            // positions. It is the base for both profit percentages.
            decimal wei = 0;

            // OPTIMIZATION: Use HashSet for O(1) Contains instead of O(n) List.Contains
            // This was causing significant overhead with many positions
            // Use Account which has proper GetHashCode/Equals implementation
            var accountsAdded = new HashSet<Account>();
            PosGridPerfLog?.Log(this, $"Performance Fix 11: using HashSet<Account> for O(1) Contains in UpdateRealTimeProfit");

            var positionsListCopy = _positions.ToList();
            foreach (var position in positionsListCopy)
            {
                // accumulate orders which have an unrealized profit
                if (position.UnrealizedProfit != null)
                {
                    posProfitOpen += (decimal)position.UnrealizedProfit;
                }
                posProfitClosed += position.RealizedProfit;

                if (_filteredPositionsSet.Contains(position))
                {
                    PosGridPerfLog?.Log(this, "Performance Fix 11: position in filteredPositionsSet in UpdateRealTimeProfit loop");

                    // Account values are the broker's account-level values and are the same
                    // for each position.  Summing them for every position (each refresh cycle)
                    // causes the accountBalance to be quadruple-counted.  Count each account
                    // exactly once using O(1) HashSet.Contains - now using Account which has proper hashing
                    if (!accountsAdded.Contains(position.Account))
                    {
                        accountsAdded.Add(position.Account);
                        // With two filtered positions in one account worth 100000, wei ends at
                        // 100000 rather than 200000, because the account is added only once.
                        wei += (decimal)position.Account.AccountValue;
                    }

                    // accumulate orders which have an unrealized profit
                    if (position.UnrealizedProfit != null)
                    {
                        totalOpenProfit += (decimal)position.UnrealizedProfit;
                    }

                    closedProfitFiltered += position.RealizedProfit;
                    totalSharesBought += position.SharesBought;
                    totalSharesSold += position.SharesSold;

                    sharesOpen += Math.Abs(position.Shares);  // abs since we have shorts too
                    // Closed shares are traded shares minus the shares still held. For example,
                    // 300 traded while short 100 gives |300 - 100| = 200.
                    sharesClosed += Math.Abs(position.SharesTraded - Math.Abs(position.Shares));

                    // A flat position, with Shares equal to 0, counts toward
                    // totalPositionsFiltered and the winner/loser tally, but not toward open, long
                    // or short counts.
                    if (position.Shares > 0) // LONG
                    {
                        openPositionsFiltered++;
                        if (position.UnrealizedProfit != null)
                        {
                            openLongProfitFiltered += (decimal)position.UnrealizedProfit;
                        }
                        openLongExposureFiltered += position.Exposure;
                        longSharesFiltered++;
                    }
                    else if (position.Shares < 0) // SHORT
                    {
                        openPositionsFiltered++;
                        if (position.UnrealizedProfit != null)
                        {
                            openShortProfitFiltered += (decimal)position.UnrealizedProfit;
                        }
                        openShortExposureFiltered += position.Exposure;
                        shortSharesFiltered++;
                    }
                    totalPositionsFiltered++;

                    // Calculate total for trade classification
                    decimal tradeProfit = position.RealizedProfit;
                    if (position.UnrealizedProfit != null)
                        tradeProfit += (decimal)position.UnrealizedProfit;

                    // A trade is realized plus unrealized profit. Exactly zero is counted as a
                    // loser, which lowers the win rate.
                    if (tradeProfit > 0)
                    {
                        winningProfitFiltered += tradeProfit;
                        winnersFiltered++;
                    }
                    else
                    {
                        losingProfitFiltered += tradeProfit; // This will be negative or zero
                        losersFiltered++;
                    }
                }
            }
            // Rounded to whole dollars with .NET's default to-even midpoint rule for decimal, so
            // 2.5 becomes 2.
            var totalProfitFiltered = Math.Round(totalOpenProfit + closedProfitFiltered, 0);

            decimal todayProfit = (decimal)GetTodayProfit();
            decimal openProfitFilteredRounded = Math.Round(totalOpenProfit, 0);
            double percentTotalProfit = 0;
            double percentTodayProfit = 0;

            // Prepare modern styling
            labelTodayProfitValue.Font = new Font(Font, FontStyle.Bold);
            labelTotalProfitValue.Font = new Font(Font, FontStyle.Bold);            
            string smarterFormattedValue = "";
            if (wei - totalProfitFiltered != 0)
            {
                // The percentage is measured against the value before the profit: with wei 110000
                // and profit 10000 it is 10000 / 100000 = 10%. A zero denominator leaves the
                // percentage at 0.
                percentTotalProfit = 100 * (double)(totalProfitFiltered / (wei - totalProfitFiltered));
            }
            if (wei - todayProfit != 0)
            {
                percentTodayProfit = 100 * (double)(todayProfit / (wei - todayProfit));
            }
            // The label updates run through InvokeIfRequired, so they complete on the UI thread
            // before the chart and statistics updates below.
            MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
            {
                if (todayProfit > 0)
                {
                    labelTodayProfitValue.ForeColor = Color.FromArgb(0, 255, 0);
                }
                else if (todayProfit < 0)
                {
                    labelTodayProfitValue.ForeColor = Color.FromArgb(255, 0, 0);
                }
                else
                {
                    labelTodayProfitValue.ForeColor = Color.FromArgb(217, 217, 217);
                }

                smarterFormattedValue = "$" + todayProfit.ToString("N0");
                Rectangle tt = labelTodayProfitValue.ClientRectangle;
                // Falls back to the compact M/B form when the full dollar text is wider than the
                // label, or when the total profit's magnitude reaches 1,000,000,000.
                if (tooWide(smarterFormattedValue, tt.Width) || Math.Abs(totalProfitFiltered) >= 1000000000)
                {
                    smarterFormattedValue = "$" + getSmarterFormattedProfitValue(todayProfit);
                }
                labelTodayProfitValue.Text = smarterFormattedValue;

                labelTodayProfitPercentValue.ForeColor = labelTodayProfitValue.ForeColor;
                // In privacy mode the percentage is hidden by drawing it in its own background
                // colour; the text is still set.
                if (_privacy)
                {
                    labelTodayProfitPercentValue.ForeColor = labelTodayProfitPercentValue.BackColor;
                }

                smarterFormattedValue = getSmarterFormattedProfitPercentValue(percentTodayProfit);
                labelTodayProfitPercentValue.Text = $"({smarterFormattedValue}%)";

                if (totalProfitFiltered > 0)
                {
                    labelTotalProfitValue.ForeColor = Color.FromArgb(0, 255, 0);
                }
                else if (totalProfitFiltered < 0)
                {
                    labelTotalProfitValue.ForeColor = Color.FromArgb(255, 0, 0);
                }
                else
                {
                    labelTotalProfitValue.ForeColor = Color.FromArgb(217, 217, 217);
                }

                smarterFormattedValue = "$" + totalProfitFiltered.ToString("N0");
                tt = labelTotalProfitValue.ClientRectangle;
                if (tooWide(smarterFormattedValue, tt.Width) || Math.Abs(totalProfitFiltered) >= 1000000000)
                {
                    smarterFormattedValue = "$" + getSmarterFormattedProfitValue(totalProfitFiltered);
                }
                labelTotalProfitValue.Text = smarterFormattedValue;

                labelTotalProfitPercentValue.ForeColor = labelTotalProfitValue.ForeColor;
                if (_privacy)
                {
                    labelTotalProfitPercentValue.ForeColor = labelTotalProfitPercentValue.BackColor;
                }

                smarterFormattedValue = getSmarterFormattedProfitPercentValue(percentTotalProfit);
                labelTotalProfitPercentValue.Text = $"({smarterFormattedValue}%)";

                // display total open profit
                labelOpenProfitValue.Text = "$" + openProfitFilteredRounded.ToString("N0");
                // color accordingly
                if (openProfitFilteredRounded > 0)
                {
                    labelOpenProfitValue.ForeColor = Color.FromArgb(0, 255, 0);
                }
                else if (openProfitFilteredRounded < 0)
                {
                    labelOpenProfitValue.ForeColor = Color.FromArgb(255, 0, 0);
                }
                else
                {
                    labelOpenProfitValue.ForeColor = Color.FromArgb(217, 217, 217);
                }

                // Calculate closed profit (filtered) - use the filtered realized profit calculated above
                labelClosedProfitValue.Text = "$" + closedProfitFiltered.ToString("N0");
                if (closedProfitFiltered > 0)
                {
                    labelClosedProfitValue.ForeColor = Color.FromArgb(0, 255, 0);
                }
                else if (closedProfitFiltered < 0)
                {
                    labelClosedProfitValue.ForeColor = Color.FromArgb(255, 0, 0);
                }
                else
                {
                    labelClosedProfitValue.ForeColor = Color.FromArgb(217, 217, 217);
                }

                labelSharesOpenValue.Text = sharesOpen.ToString("N0");
                labelSharesClosedValue.Text = sharesClosed.ToString("N0");

            });

            // Of the four values passed, only today's profit is plotted by UpdateChartPandLs.
            UpdateChartPandLs(todayProfit, openProfitFilteredRounded, openLongProfitFiltered, openShortProfitFiltered);

            // Update Statistics section with filtered values only
            UpdateStatistics(winningProfitFiltered, losingProfitFiltered, totalPositionsFiltered,
                          openPositionsFiltered, winnersFiltered, losersFiltered,
                          openLongExposureFiltered, openShortExposureFiltered);
            postionsProfitTimer.Stop();
            if (_positions.Count > 0 || _filteredPositionsSet.Count > 0)
            {
                PosGridPerfLog?.Log(this, $"Performance Fix 11 - UpdateRealTimeProfit: {_positions.Count} positions, {_filteredPositionsSet.Count} filtered, elapsed={postionsProfitTimer.ElapsedMilliseconds}ms");
            }
        }

        /// <summary>
        /// Measures with GuiEnvironment.FontSettings rather than the label's own bold font.
        /// </summary>
        private bool tooWide(string textString, int clientWidth)
        {
            Size textSize = TextRenderer.MeasureText(textString, GuiEnvironment.FontSettings);
            return (textSize.Width > clientWidth);
        }

        /// <summary>
        /// Scales to millions below one billion and to billions at or above it. For example,
        /// 1234567 becomes "1.23M", 250000 becomes "0.25M" and 2500000000 becomes "2.50B".
        /// </summary>
        private string getSmarterFormattedProfitValue(decimal val)
        {
            double dblVal = (double)val;
            string formattedValue = "";
            if (Math.Abs(dblVal) < 1000000000)
            {
                double valInMillions = dblVal / 1000000;
                formattedValue = $"{valInMillions:f2}M";
            }
            else
            {
                double valInBillions = dblVal / 1000000000;
                formattedValue = $"{valInBillions:f2}B";
            }
            return formattedValue;
        }
        /// <summary>
        /// Shows fewer decimals as the magnitude grows: 0.5 becomes "0.500", 12.3456 becomes
        /// "12.35", 250 becomes "250.0" and 1500 becomes "1500".
        /// </summary>
        private string getSmarterFormattedProfitPercentValue(double dblVal)
        {
            string formattedPercentValue = "";
            if (Math.Abs(dblVal) < 1)
            {
                formattedPercentValue = $"{dblVal:f3}";
            }
            else if (Math.Abs(dblVal) < 25)
            {
                formattedPercentValue = $"{dblVal:f2}";
            }
            else if (Math.Abs(dblVal) < 1000)
            {
                formattedPercentValue = $"{dblVal:f1}";
            }
            else
            {
                formattedPercentValue = $"{dblVal:f0}";
            }
            return formattedPercentValue;
        }

        /// <summary>
        /// Builds the title from the filters. One selected account named A with types T1 and T2
        /// gives "Positions - A - T1, T2". When more than one account is selected, no account name
        /// is added.
        /// </summary>
        private void UpdateParentTitle()
        {
            // Build title with selected filters
            string title = "Positions";

            if (_selectedAccountNames.Count == 1)
            {
                title += " - " + _selectedAccountNames.First();
            }

            if (_selectedPositionTypes.Count > 0)
            {
                title += " - ";
                string separator = "";
                var sourceTypes = _selectedPositionTypes.ToList();
                foreach (var type in sourceTypes)
                {
                    title += separator + type.ToString();
                    separator = ", ";
                }
            }
            // Only update parent if title has changed to avoid unnecessary flickering
            if (this.Parent != null && this.Parent.Text != title)
            {
                this.Parent.Text = title;
            }
        }

        /// <summary>
        /// The chart update is posted asynchronously and skipped entirely while
        /// _currentlyRedrawingProfitChart is set, so points are not added mid-redraw.
        /// </summary>
        private void UpdateChartPandLs(decimal profit, decimal totalProfitFiltered, decimal openLongProfitFiltered, decimal openShortProfitFiltered)
        {
            if (!_currentlyRedrawingProfitChart)
            {
                MiscHelper.BeginInvokeIfRequired(this, (MethodInvoker)delegate
                {
                    UpdateProfitChart(profit);
                });
            }            
        }

        /// <summary>
        /// Formats the statistics labels on the UI thread and colours them through the gradient
        /// fields.
        /// </summary>
        private void UpdateStatistics(decimal winningProfit, decimal losingProfit, int totalTrades,
                                    int openPositions, int winners, int losers, decimal longExposure, decimal shortExposure)
        {
            MiscHelper.InvokeIfRequired(this, (MethodInvoker)delegate
            {
                // Profit Factor: Gross Profit / Gross Loss
                string profitFactorDisp = "N/A";
                // Profit factor is gross wins over absolute gross losses: 300 / |-100| gives
                // "3.00". With wins but no losses it shows "MAX", and with neither it shows "N/A".
                // In both of those cases the label colours are not changed.
                if (Math.Abs(losingProfit) == 0 && winningProfit > 0)
                    profitFactorDisp = "MAX";
                else if (Math.Abs(losingProfit) > 0)
                {
                    decimal profitFactor = winningProfit / Math.Abs(losingProfit);
                    profitFactorDisp = profitFactor.ToString("N2");
                    labelProfitFactorValue.BackColor = _gradientInfoPf.GetColor((double)profitFactor);
                    labelProfitFactorValue.ForeColor = GradientInfo.AltColor(labelProfitFactorValue.BackColor);
                }
                labelProfitFactorValue.Text = profitFactorDisp;

                // Win Rate: Winners / Total Trades * 100
                string winRateDisp = "0.0%";
                if (totalTrades > 0)
                {
                    // Win rate over every filtered position: 3 winners of 4 give "75.0%". With no
                    // positions it shows "0.0%" and keeps the old colours.
                    double winRate = ((double)winners / totalTrades) * 100;
                    labelWinningPercentValue.BackColor = _gradientInfoWinrate.GetColor(winRate);
                    labelWinningPercentValue.ForeColor = GradientInfo.AltColor(labelWinningPercentValue.BackColor);
                    winRateDisp = winRate.ToString("N1") + "%";
                }
                labelWinningPercentValue.Text = winRateDisp;

                // Open Positions Count
                labelOpenPositionsValue.Text = openPositions.ToString();

                // Average Win/Loss: Average winning trade / Average losing trade
                decimal avgWin = 0, avgLoss = 0;
                if (winners > 0)
                    avgWin = winningProfit / winners;
                // The ratio keeps this default of 3 when there are no losers or their average is
                // zero.
                decimal avgWinLossRatio = 3;  // use 3:1 because if we have a losing trade and no winning trades, the ratio will be 0 (or infinite)
                if (losers > 0)
                {
                    // For example, 600 won over 3 winners and -200 lost over 2 losers give
                    // averages 200 and -100, so the ratio is 2.
                    avgLoss = losingProfit / losers;  // This will be negative
                    if (avgLoss != 0)
                        avgWinLossRatio = avgWin / Math.Abs(avgLoss);
                }

                // The background is coloured only when the gradient has stops; the text colour is
                // still recomputed from whatever background is current.
                if (_gradientInfoAverageWinLoss.Map.Count > 0)
                    labelAvgWinLossValue.BackColor = _gradientInfoAverageWinLoss.GetColor((double)avgWinLossRatio);
                labelAvgWinLossValue.ForeColor = GradientInfo.AltColor(labelAvgWinLossValue.BackColor);
                string avgWinLossDisp = $"{AverageWinLossDisplay(avgWin)} / {AverageWinLossDisplay(avgLoss)}";
                labelAvgWinLossValue.Text = avgWinLossDisp;

                // Signed long/short exposure ratio. Long 20000 against short -10000 gives 2. Long
                // 5000 against short -10000 gives -0.5. Equal exposures give 0, and long exposure
                // with no short exposure gives 3.
                decimal avgExposureLongShort = 0;
                decimal shortExposureAbsolute = Math.Abs(shortExposure);
                if (longExposure > shortExposureAbsolute)
                {
                    if (shortExposureAbsolute != 0)
                        avgExposureLongShort = longExposure / (shortExposureAbsolute);
                    else
                        avgExposureLongShort = 3;
                }
                else if (longExposure < shortExposureAbsolute)
                {
                    if (shortExposureAbsolute != 0)
                        avgExposureLongShort = -longExposure / (shortExposureAbsolute);
                    else
                        avgExposureLongShort = -3;
                }

                if (_gradientInfoExposure.Map.Count > 0)
                    labelExposureValue.BackColor = _gradientInfoExposure.GetColor((double)avgExposureLongShort);
                labelExposureValue.ForeColor = GradientInfo.AltColor(labelExposureValue.BackColor);
                string avgExposureDisp = $"{AverageWinLossDisplay(longExposure)} / {AverageWinLossDisplay(shortExposureAbsolute)}";
                labelExposureValue.Text = avgExposureDisp;
            });
        }

        /// <summary>
        /// Picks a display style by magnitude: above 1000 it shows thousands with one decimal, so
        /// 2345 becomes "2.3K". Above 100 it shows no decimals, so 150.6 becomes "151". Anything
        /// else shows two decimals, and exactly 1000 shows as "1,000.00" in a culture using comma
        /// separators.
        /// </summary>
        private string AverageWinLossDisplay(decimal number)
        {
            if (Math.Abs(number) > 1000)
            {
                return Math.Round(number / 1000, 1).ToString() + "K";
            }
            else if (Math.Abs(number) > 100)
            {
                return number.ToString("N0");
            }
            else
            {
                return number.ToString("N2");
            }
        }

        private void InitializeTodayChart()
        {
        }

    }
}
