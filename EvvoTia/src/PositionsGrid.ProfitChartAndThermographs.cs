/*
 * Keeps a per-minute profit chart and three thermographs (total, long, short) in step with the
 * filtered positions. RedrawProfitChart queues a background rebuild. The rebuild walks minute by
 * minute from GetEarliestPosition to now, summing each position's profit bar through
 * GetTotalProfit. It then marshals to the UI thread to draw either the WinForms chart or the
 * Chromium chart, and sets _chartTodaysProfitInitialized and _chartTodaysProfitLastPointApplied.
 * UpdateProfitChart does nothing until that flag is set, then either overwrites the current
 * minute's point or appends a new one. The thermographs are seeded once by InitializeThermographs
 * and updated per minute afterwards, while AdjustMinMaxValues rescales the Y axis with custom
 * labels and dashed gridlines.
 */
#nullable enable
using CefSharp;
using CefSharp.WinForms;
using LumenWorks.Framework.IO.Csv;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection.Emit;
using System.Speech.Synthesis;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using static CyleNia.TIProGUI.Charts;
using CyleNia.MiscSupport;
using WeifenLuo.WinFormsUI.Docking;
using static CyleNia.TIProGUI.GuiEnvironment;
using System.Web.UI.WebControls;

namespace EvvoTia
{
    public partial class PositionsGrid : System.Windows.Forms.UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        /// <summary>
        /// Applies the latest total profit to whichever chart is in use. It is skipped until a
        /// redraw has initialized the chart, and also while a robot form exists that has not yet
        /// received historical data.
        /// </summary>
        private void UpdateProfitChart(decimal pft)
        {
            var pftValue = (double)pft;
            if (IsDisposed || Disposing || !_chartTodaysProfitInitialized)
                return;

            Robot robot = RobotUtils.FindExistingRobotForm();
            if (robot != null && !robot.ReceivedHistoricalData)
                return;

            try
            {
                // Counts positions with nonzero Shares or MostRecentShares. A new minute's point
                // is added only when this count is above zero, but the current minute's point is
                // updated regardless of it.
                var positionsToChart = _positions.ToList().Where(x => x.Shares != 0 || x.MostRecentShares != 0).Count();
                // Compares at minute resolution by formatting both times as "yyyy-MM-dd HH:mm".
                // For example, 10:15:02 and 10:15:59 match and take the overwrite branch, while
                // 10:15:59 and 10:16:00 do not.
                if (_chartTodaysProfitLastPointApplied.ToString("yyyy-MM-dd HH:mm") == ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))
                {
                    //Update profit for current minute
                    if (!_useBrowserProfitLossSummaryChart)
                    {

                        if (chartTotalProfit.Series[0].Points.Count == 0)
                            return;

                        // Only a changed value rewrites the last point and refreshes the applied
                        // time. Series 1, when present, is kept equal to series 0.
                        if (chartTotalProfit.Series[0].Points.Last().YValues[0] != pftValue && chartTotalProfit.Series != null && chartTotalProfit.Series.Count > 0)
                        {
                            chartTotalProfit.Series[0].Points.Last().YValues[0] = pftValue;
                            if (chartTotalProfit.Series.Count > 1)
                                chartTotalProfit.Series[1].Points.Last().YValues[0] = pftValue;
                            _chartTodaysProfitLastPointApplied = ServerFormats.Now;
                            // Recolors the stored last point, which is the last point of series 0
                            // after a redraw or the point most recently added by this method.
                            if (pftValue < 0)
                                _chartTodaysProfitLastPoint.Color = Color.Red;
                            else
                                _chartTodaysProfitLastPoint.Color = Color.Green;
                        }
                    }

                    if (_useBrowserProfitLossSummaryChart)
                    {

                        // The browser chart is updated only after its initial chart has been
                        // shown. Until then the applied time is not refreshed.
                        if (_chromiumProfitLossSummaryControl.InitialProfitLossSummaryChartShown())
                        {
                            _chromiumProfitLossSummaryControl.UpdateLastProfitLossSummaryDataPoint(new ProfitLossSummaryDataPoint { Time = ServerFormats.Now, Profit = pftValue, Shown = false });
                            _chartTodaysProfitLastPointApplied = ServerFormats.Now;
                        }
                    }
                }
                else if (positionsToChart > 0)
                {
                    //Add profit for new minute
                    if (!_useBrowserProfitLossSummaryChart)
                    {

                        var newDataPoint = new System.Windows.Forms.DataVisualization.Charting.DataPoint();

                        newDataPoint.YValues[0] = pftValue;
                        // X values are consecutive integers, one per added minute, rather than
                        // timestamps. The first point gets 0 and each later point gets the
                        // previous point's X + 1.
                        if (_chartTodaysProfitLastPoint == null)
                            newDataPoint.XValue = 0;
                        else
                            newDataPoint.XValue = _chartTodaysProfitLastPoint.XValue + 1;


                        if (pftValue < 0)
                            newDataPoint.Color = Color.Red;
                        else
                            newDataPoint.Color = Color.Green;

                        // A separate point with the same X and Y feeds the optional second series,
                        // so both series stay aligned point for point.
                        var newDataPoint2 = new System.Windows.Forms.DataVisualization.Charting.DataPoint();
                        newDataPoint2.YValues[0] = pftValue;
                        newDataPoint2.XValue = newDataPoint.XValue;


                        // This is recorded before the series check, so the minute counts as
                        // applied even if the chart has no series to add to.
                        _chartTodaysProfitLastPoint = newDataPoint;
                        _chartTodaysProfitLastPointApplied = ServerFormats.Now;

                        if (chartTotalProfit.Series != null && chartTotalProfit.Series.Count > 0)
                        {
                            chartTotalProfit.Series[0].Points.Add(newDataPoint);
                            if (chartTotalProfit.Series.Count > 1)
                            {
                                chartTotalProfit.Series[1].Points.Add(newDataPoint2);
                            }
                        }
                    }

                    if (_useBrowserProfitLossSummaryChart)
                    {


                        // Adds a point only when now is on the same date as the last applied time
                        // and at a later minute of the day. For example, last applied 09:59 and
                        // now 10:00 gives 600 > 599, so a point is added. After midnight the dates
                        // differ and nothing is added here.
                        if (ServerFormats.Now.Date == _chartTodaysProfitLastPointApplied.Date)
                        {
                            if (((ServerFormats.Now.Hour * 60) + ServerFormats.Now.Minute) >
                                ((_chartTodaysProfitLastPointApplied.Hour * 60) + _chartTodaysProfitLastPointApplied.Minute))
                            {
                                _chromiumProfitLossSummaryControl.AddProfitLossSummaryDataPoint(new ProfitLossSummaryDataPoint { Time = ServerFormats.Now, Profit = pftValue, Shown = false }, addToCache: true);
                                _chartTodaysProfitLastPointApplied = ServerFormats.Now;
                            }
                        }
                    }
                }

                // The WinForms axis is rescaled after every call, whichever branch ran.
                if (!_useBrowserProfitLossSummaryChart)
                {
                    AdjustMinMaxValues(chartTotalProfit);

                }
            }
            catch (Exception x)
            {
                // Any exception ends the update silently, and the caller gets no signal.
                x.ToString();
            }
        }


        /// <summary>
        /// Skips the rebuild when disposed, or when a robot form is connected but has no historical
        /// data yet. Otherwise the minute loop runs on a thread-pool thread instead of the UI
        /// thread.
        /// </summary>
        private void RedrawProfitChart()
        {
            if (IsDisposed || Disposing)
                return;
            Robot robot = RobotUtils.FindExistingRobotForm();
            if (robot != null && !robot.ReceivedHistoricalData && robot.Connected)
                return;
            ThreadPool.QueueUserWorkItem(RedrawProfitChartInner);
        }

        /// <summary>
        /// Clears the redraw flag when the background worker reports completion.
        /// </summary>
        private void _workerChartRedraw_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            _currentlyRedrawingProfitChart = false;
        }

        /// <summary>
        /// The flag is set for the whole computation and cleared at the end, including after a
        /// caught exception. Because the UI part is posted with BeginInvoke, the flag can be
        /// cleared before the chart has actually been drawn.
        /// </summary>
        private void RedrawProfitChartInner(object? state)
        {
            _currentlyRedrawingProfitChart = true;
            try
            {
                DateTime? earliestPosition = GetEarliestPosition();
                if (earliestPosition != null)
                {
                    DateTime lastPointApplied = (DateTime)earliestPosition;
                    var profitLossSummaryDataPoints = new List<ProfitLossSummaryDataPoint>();
                    var profits = new List<double>();
                    // The leading 0 makes the WinForms chart start at zero, so profits holds one
                    // more value than there are minutes. The browser list has no such leading
                    // point.
                    profits.Add(0);

                    var tradingMinute = (DateTime)earliestPosition;
                    var tradingEndMinute = ServerFormats.Now;
                    var marketClose = GetMarketCloseLocalTime(tradingEndMinute);

                    // Steps one minute at a time from the earliest start to now. For example, a
                    // start of 09:30 and now of 09:33:20 yields 09:30, 09:31, 09:32 and 09:33, and
                    // tradingMinute ends at 09:34. If the start is not before now, only the
                    // leading 0 exists and lastPointApplied stays at the start.
                    while (tradingMinute >= earliestPosition && tradingMinute < tradingEndMinute)
                    {
                        var profitValue = GetTotalProfit(tradingMinute);
                        profits.Add(profitValue);
                        profitLossSummaryDataPoints.Add(new ProfitLossSummaryDataPoint { Time = tradingMinute, Profit = profitValue, Shown = false });
                        lastPointApplied = tradingMinute;
                        tradingMinute = tradingMinute.AddMinutes(1);
                    }

                    MiscHelper.BeginInvokeIfRequired(this, new MethodInvoker(() =>
                    {
                        if (!_useBrowserProfitLossSummaryChart)
                        {
                            // Draws from a copy of profits. The stored last point then becomes
                            // series 0's final point, so the next new-minute X continues from it.
                            AiUtils.DrawProfitChart(chartTotalProfit, profits.ToList(), 5);
                            if (chartTotalProfit.Series[0].Points.Count > 0)
                            {
                                var lastPoint = chartTotalProfit.Series[0].Points.Last();
                                _chartTodaysProfitLastPoint = lastPoint;
                                // Uses tradingMinute, the minute after the last computed one
                                // (09:34 in the example above). A 09:33 update therefore adds a
                                // new point rather than overwriting. The browser branch stores
                                // lastPointApplied (09:33) instead, so there the same update
                                // overwrites.
                                _chartTodaysProfitLastPointApplied = tradingMinute;
                                _chartTodaysProfitInitialized = true;
                            }
                            // Pairs with the SuspendLayout issued in HistoricalBarDataComplete.
                            chartTotalProfit.ResumeLayout();
                        }

                        if (_useBrowserProfitLossSummaryChart)
                        {
                            _chromiumProfitLossSummaryControl.AddProfitLossSummaryDataPoints(profitLossSummaryDataPoints);
                            // The browser chart counts as initialized only when at least one
                            // minute was produced.
                            _chartTodaysProfitInitialized = profitLossSummaryDataPoints.Count > 0;
                            if (_chartTodaysProfitInitialized)

                                _chartTodaysProfitLastPointApplied = lastPointApplied;
                        }
                    }));
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }
            _currentlyRedrawingProfitChart = false;
        }

        /// <summary>
        /// Suspends chart layout on the UI thread before rebinding. The matching ResumeLayout
        /// happens only in the WinForms branch of the redraw.
        /// </summary>
        public void HistoricalBarDataComplete()
        {
            MiscHelper.BeginInvokeIfRequired(this, new MethodInvoker(() =>
            {
                chartTotalProfit.SuspendLayout();
            }));
            DoDataBinding();
        }

        /// <summary>
        /// Sums, over the filtered positions, the Close of the first profit bar whose Date falls in
        /// the given minute. Positions without a bar for that minute add nothing.
        /// UpdateProfitFromLast runs on every position on each call, so a redraw over N minutes
        /// calls it N times per position.
        /// </summary>
        private double GetTotalProfit(DateTime minute)
        {
            double returnValue = 0;
            try
            {
                var filteredPositions = GetFilteredPositions();
                foreach (var position in filteredPositions)
                {
                    if (position != null)
                    {
                        position.UpdateProfitFromLast();
                        var positionProfits = position.ProfitBars.ToList().Where(x => x.Date.ToString("yyyy-MM-dd HH:mm") == minute.ToString("yyyy-MM-dd HH:mm")).ToList();
                        if (positionProfits.Count > 0)
                            returnValue += (double)positionProfits[0].Close;
                    }
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }

            // After an exception, the sum gathered so far is returned.
            return (double)returnValue;
        }
        /// <summary>
        /// Chooses where the redraw starts. A position whose Shares differ from its net shares
        /// traded today sets market open. Otherwise the earliest fill time is used, raised to
        /// market open if it is earlier. With fills at 09:45 and 10:10 and nothing held overnight,
        /// the result is 09:45.
        /// </summary>
        private DateTime? GetEarliestPosition()
        {
            var now = ServerFormats.Now;
            var marketOpenTime = GetMarketOpenLocalTime(now);
            int preOpenMinutes;
            // The start is pushed back into pre-market only when now is at or before market open.
            if (now <= marketOpenTime)
                preOpenMinutes = MarketHoursSettingsModel.PRE_MARKET_MINUTES;
            else
                preOpenMinutes = 0;


            DateTime? returnValue = null;
            var filteredPositions = GetFilteredPositions();
            foreach (var position in filteredPositions)
            {
                if (position != null)
                {
                    if (position.Shares - position.GetNetSharesTradedToday() != 0)
                    {
                        returnValue = GetMarketOpenLocalTime();
                    }
                    else if (position.Executions.Count > 0)
                    {
                        var orderedExecs = position.Executions.ToList().OrderBy(x => x.FillTime).ToList();
                        var firstExecution = orderedExecs.First();
                        if (returnValue == null || firstExecution.FillTime < returnValue)
                            returnValue = firstExecution.FillTime;


                        if (returnValue < GetMarketOpenLocalTime())
                            returnValue = GetMarketOpenLocalTime();
                    }
                }
            }

            if (returnValue == null)
                returnValue = GetMarketOpenLocalTime();
            // Covers both the no-positions case and starts set or clamped to market open. Only
            // those starts are moved back by preOpenMinutes, which is 0 after the open.
            if (returnValue == GetMarketOpenLocalTime())
                returnValue = returnValue.Value.AddMinutes(-preOpenMinutes);
            return returnValue;
        }

        /// <summary>
        /// Returns a new list built from _filteredPositions, so callers iterate a snapshot rather
        /// than the live collection.
        /// </summary>
        private List<Position> GetFilteredPositions()
        {

            var returnValue = new List<Position>();
            returnValue = _filteredPositions.ToList();
            return returnValue;
        }

        /// <summary>
        /// The first call only seeds the thermographs from history and returns, so the values
        /// passed in on that call are not applied. Later calls update all three.
        /// </summary>
        private void UpdateThermographs(decimal totalProfitFiltered, decimal longProfitFiltered, decimal shortProfitFiltered)
        {
            if (IsDisposed || Disposing)
                return;

            if (!_thermographsInitialized)
            {
                InitializeThermographs();
                return;
            }

            UpdateThermograph(_openProfitThermograph, totalProfitFiltered);
            UpdateThermograph(_openLongThermograph, longProfitFiltered);
            UpdateThermograph(_openShortThermograph, shortProfitFiltered);
        }

        /// <summary>
        /// A value in the same minute as the last one overwrites it, and otherwise a value is
        /// appended and stamped with now. In the same minute with an empty list, the value is
        /// dropped.
        /// </summary>
        private void UpdateThermograph(Thermograph thermoGraph, decimal value)
        {
            if (thermoGraph.LastValueApplied.ToString("yyyy-MM-dd HH:mm") == ServerFormats.Now.ToString("yyyy-MM-dd HH:mm"))

            {
                if (thermoGraph.Values.Count > 0)
                {
                    thermoGraph.Values[thermoGraph.Values.Count - 1] = (double)value;
                }
            }
            else
            {
                thermoGraph.Values.Add((double)value);
                thermoGraph.LastValueApplied = ServerFormats.Now;
            }
        }

        /// <summary>
        /// Replays history from the earliest first profit bar across positions up to now, one
        /// minute at a time.
        /// </summary>
        private void InitializeThermographs()
        {
            var positions = GetFilteredPositions();
            if (positions != null && positions.Count > 0)
            {
                var positionsWithProfits = positions.Where(x => x.ProfitBars.Count > 0);
                if (positionsWithProfits.Count() > 0)
                {
                    // Each position's start is its bar at index 0, and the replay begins at the
                    // earliest of these.
                    var orderedPositions = positionsWithProfits.OrderBy(x => x.ProfitBars.First().Date);
                    var firstPosition = orderedPositions.First();
                    var firstProfitBar = firstPosition.ProfitBars[0];
                    var profitDate = firstProfitBar.Date;
                    while (profitDate < ServerFormats.Now)
                    {
                        var profitFiltered = (double)0;
                        var longProfitFiltered = (double)0;
                        var shortProfitFiltered = (double)0;

                        var profitsDic = new Dictionary<string, decimal>();
                        var longProfitsDic = new Dictionary<string, decimal>();
                        var shortProfitsDic = new Dictionary<string, decimal>();

                        foreach (var pos in positions)
                        {
                            // The current Shares decides both inclusion and the long or short side
                            // for every past minute. A position that is flat now contributes
                            // nothing to any minute.
                            if (pos.Shares != 0)
                            {
                                var positionProfitBars = pos.ProfitBars.ToList().Where(x => x.Date.ToString("yyyy-MM-dd HH:mm") == profitDate.ToString("yyyy-MM-dd HH:mm")).ToList();
                                if (positionProfitBars != null && positionProfitBars.Count() > 0)
                                {
                                    profitFiltered += (double)positionProfitBars.First().Close;
                                    // Keyed by symbol, so a second position sharing a symbol in
                                    // one minute overwrites the entry instead of throwing.
                                    profitsDic[pos.Symbol] = (decimal)positionProfitBars.First().Close;

                                    if (pos.Shares > 0)
                                    {
                                        longProfitFiltered += (double)positionProfitBars.First().Close;
                                        longProfitsDic[pos.Symbol] = (decimal)positionProfitBars.First().Close;
                                    }
                                    else
                                    {
                                        shortProfitFiltered += (double)positionProfitBars.First().Close;
                                        shortProfitsDic[pos.Symbol] = (decimal)positionProfitBars.First().Close;
                                    }
                                }

                            }

                        }

                        // A minute gets a value only on the graphs that had a contributor. For
                        // example, a minute with only long positions adds to the total and long
                        // graphs but not the short one, so the three lists can differ in length.
                        if (profitsDic.Count > 0)
                        {
                            _openProfitThermograph.Values.Add((double)profitFiltered);
                            _openProfitThermograph.LastValueApplied = profitDate;
                        }

                        if (longProfitsDic.Count > 0)
                        {
                            _openLongThermograph.Values.Add((double)longProfitFiltered);
                            _openLongThermograph.LastValueApplied = profitDate;
                        }

                        if (shortProfitsDic.Count > 0)
                        {
                            _openShortThermograph.Values.Add((double)shortProfitFiltered);
                            _openShortThermograph.LastValueApplied = profitDate;
                        }

                        profitDate = profitDate.AddMinutes(1);

                    }
                }
            }
            else
            {
                // With no filtered positions the graphs are cleared. The flag below is still set,
                // so no later re-seed happens.
                _openProfitThermograph.Values.Clear();
                _openLongThermograph.Values.Clear();
                _openShortThermograph.Values.Clear();
            }
            _thermographsInitialized = true;

        }
        /// <summary>
        /// Pads the Y range by 2% on each side, using a minimum range of 1. For example, minY -50
        /// and maxY 150 give a range of 200 and bounds of -54 and 154. A flat line at 20 gives
        /// 19.98 to 20.02.
        /// </summary>
        private void AdjustMinMaxValues(System.Windows.Forms.DataVisualization.Charting.Chart chart1)
        {
            double minValue;
            double maxValue;
            ChartArea chartArea;
            double firstGridLine;
            DoubleFriendlyStringType type;
            double interval;

            try
            {
                if (chart1.Series.Count > 0 && chart1.Series[0].Points.Count > 0)
                {
                    double maxY = chart1.Series[0].Points.Max(x => x.YValues[0]);
                    double minY = chart1.Series[0].Points.Min(x => x.YValues[0]);
                    double range = Math.Max(maxY - minY, 1); // avoid 0 range

                    minValue = Math.Round(minY - (range * 0.02), 2);
                    maxValue = Math.Round(maxY + (range * 0.02), 2);

                    // NiceScale is capped at 5 ticks and supplies the gridline spacing and the
                    // first gridline.
                    var ticks = new NiceScale(minValue, maxValue);
                    ticks.SetMaxTicks(5);
                    interval = ticks.GetTickSpacing();

                    // The spacing floor of .001 bounds the number of passes through the label loop
                    // below.
                    if (interval < .001)
                        interval = .001;

                    firstGridLine = ticks.GetNiceMin();

                    // When the first nice gridline equals the padded minimum, it moves up one
                    // interval so no label sits on the bottom edge.
                    if (firstGridLine == minValue)
                        firstGridLine = ticks.GetNiceMin() + interval;

                    type = GetDoubleFriendlyStringType(maxValue);
                    chartArea = chart1.ChartAreas[0];
                    chartArea.AxisY.StripLines.Clear();
                    chartArea.AxisY.CustomLabels.Clear();
                    // Clears every annotation on the chart, not just earlier gridlines, before new
                    // ones are added.
                    chart1.Annotations.Clear();

                    chartArea.AxisX.MajorGrid.Enabled = false;
                    chartArea.AxisX.MinorGrid.Enabled = false;

                    chartArea.AxisY.MajorGrid.Enabled = false;
                    chartArea.AxisY.LabelStyle.IsStaggered = false;

                    chartArea.AxisY.MinorGrid.Enabled = false;

                    // Axis bounds and labels are set synchronously on the UI thread, after the
                    // axis objects are captured above.
                    MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                    {
                        // Both bounds being 0 leaves the axis and labels unchanged.
                        if (minValue != 0 || maxValue != 0)
                        {
                            chartArea.AxisY.Minimum = minValue;
                            chartArea.AxisY.Maximum = maxValue;
                            var axisValue = firstGridLine;
                            while (axisValue < maxValue)
                            {
                                // A label and gridline is added only when the value lies within
                                // AxisY2's current scale view.
                                if (chartArea.AxisY2.ScaleView.ViewMinimum <= axisValue && axisValue <= chartArea.AxisY2.ScaleView.ViewMaximum)
                                {
                                    var axisValueStr = GuiEnvironment.ToFriendlyString(axisValue, type, "N2");
                                    // Each label covers a band of CUSTOM_LABEL_OFFSET on either
                                    // side of its value, in gray with no tick mark.
                                    CustomLabel customLabel = new CustomLabel(axisValue - CUSTOM_LABEL_OFFSET, axisValue + CUSTOM_LABEL_OFFSET, axisValueStr, 0, LabelMarkStyle.None);
                                    customLabel.ForeColor = System.Drawing.Color.Gray;
                                    chartArea.AxisY.CustomLabels.Add(customLabel);
                                    AddCustomHorizontalGridline(axisValue, chartArea);
                                }
                                axisValue += interval;
                            }
                        }
                    }));
                }
            }
            catch (Exception x)
            {
                x.ToString();
            }
        }

        /// <summary>
        /// Adds a dashed, translucent line across the X axis range at the given Y, positioned in
        /// axis units. It is always added to chartTotalProfit, whichever chart area is passed.
        /// </summary>
        private void AddCustomHorizontalGridline(double value, ChartArea chartArea)
        {
            var gridLineAnnot = new HorizontalLineAnnotation();
            gridLineAnnot.X = chartArea.AxisX.Minimum;
            gridLineAnnot.Y = value;
            gridLineAnnot.IsSizeAlwaysRelative = false;                   // <-- force absolute mode
            gridLineAnnot.Width = chartArea.AxisX.Maximum - chartArea.AxisX.Minimum;  // span entire chart

            gridLineAnnot.LineColor = System.Drawing.Color.FromArgb(60, System.Drawing.Color.Gray); // semi-transparent subtle line


            gridLineAnnot.LineDashStyle = ChartDashStyle.Dash;
            gridLineAnnot.AxisX = chartArea.AxisX;
            gridLineAnnot.AxisY = chartArea.AxisY;
            gridLineAnnot.Visible = true;
            chartTotalProfit.Annotations.Add(gridLineAnnot);
            // Moves the new line behind the other annotations.
            gridLineAnnot.SendToBack();
        }
    }
}
