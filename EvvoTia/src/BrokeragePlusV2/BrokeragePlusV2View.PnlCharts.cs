using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using LumenWorks.Framework.IO.Csv;
using System.Windows.Shell;
using System.Xml.Linq;
using Color = System.Windows.Media.Color;
using CyleNia;
using CyleNia.MiscSupport;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Size = System.Windows.Size;
using Timer = System.Timers.Timer;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        public string AccountFilterLabel { get { return _accountFilterLabel; } private set { if (_accountFilterLabel != value) { _accountFilterLabel = value; OnPropertyChanged(nameof(AccountFilterLabel)); } } }

        // Redraws every equity curve.
        private void UpdateEquityCurves()
        {
            // Iterates over a copy of the panes, so the dictionary itself is not being enumerated
            // while each pane is redrawn.
            foreach (EquityCurvePane curve in _equityCurves.Values.ToList())
                UpdateEquityCurve(curve);
        }

        private void UpdateEquityCurve(EquityCurvePane curve)
        {
            // A pane without a chart, or no connection yet, is skipped silently and keeps its last
            // drawing.
            if (curve?.Chart == null || _robot == null) return;

            // A pane shows its own account's P&L when it has one. Otherwise it
            // follows the tracked positions instance.
            AccountRowViewModel overridden = curve.AccountOverride == null
                ? null : Accounts.FirstOrDefault(a => a.Name == curve.AccountOverride);
            List<AccountRowViewModel> shown;
            string label;
            if (overridden != null)
            {
                shown = new List<AccountRowViewModel> { overridden };
                label = " · " + overridden.ShownName.ToUpperInvariant();
            }
            else
            {
                shown = AccountsForPositionsInstance(_equityCurveTrackedInstanceId);
                label = " · " + LabelForPositionsInstance(_equityCurveTrackedInstanceId).ToUpperInvariant();
            }
            // With its own account there is no strategy to narrow to.
            HashSet<string> strategies = overridden == null
                ? StrategiesForPositionsInstance(_equityCurveTrackedInstanceId)
                : null;

            HashSet<Account> selectedAccounts = new HashSet<Account>(shown.Select(a => a.Model));
            List<Position> positions = _robot.PositionsList.ToList()
                .Where(p => selectedAccounts.Contains(p.Account)).ToList();
            // With a strategy selected, the curve is over that strategy's
            // positions within the instance's accounts.
            if (strategies != null && strategies.Count > 0)
            {
                positions = positions.Where(p => strategies.Contains(PositionLabels.GroupOf(p))).ToList();
                label += " · " + StrategyLabelForPositionsInstance(_equityCurveTrackedInstanceId).ToUpperInvariant();
            }

            // No accounts gives a null series rather than a flat zero line, and the chart falls
            // back to the headline value alone.
            List<(DateTime Time, double Value)> series =
                shown.Count == 0 ? null : BuildPnlSeries(positions, includePremarket: curve.ShowPremarket);

            // Filtered to a strategy, today's figure has to come from the matching positions;
            // otherwise the account rows' own Today totals are used.
            double today = strategies != null && strategies.Count > 0
                ? (double)positions.Sum(p => BrokeragePlusV2Engine.SessionTodayProfit(p))
                : shown.Sum(a => a.Today);
            string sign = today > 0 ? "+$" : today < 0 ? "-$" : "$";
            // Example: -1234.5 shows as "-$1,235" without cents and "-$1,234.50" with them. The
            // sign is placed before the "$" and the number is formatted as an absolute value.
            string value = sign + Math.Abs(today).ToString(MoneyConverter.ShowCents ? "N2" : "N0", CultureInfo.InvariantCulture);

            curve.Chart.Private = Privacy.AnyHidden(selectedAccounts);
            bool showTotal = curve.ShowTotal;
            // The total headline adds unrealized and realized profit over all shown positions. A
            // missing unrealized value counts as 0.
            curve.Chart.HeadlineValue = showTotal ? (double)positions.Sum(p => p.UnrealizedProfit.GetValueOrDefault() + p.RealizedProfit) : (double?)null;
            ApplyEquityAlertLine(curve);
            RenderPnlChart(curve.Chart, series, showTotal ? "TOTAL P&L" : "TODAY'S P&L", label, value);
        }

        // The account menu a pane can change its own account from.
        private void ShowEquityCurveScopeMenu(EquityCurvePane curve, FrameworkElement anchor)
        {
            ContextMenu menu = new ContextMenu
            {
                PlacementTarget = anchor,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            };
            menu.SetResourceReference(Control.BackgroundProperty, "ChromeBrush");
            menu.SetResourceReference(Control.ForegroundProperty, "TextBrush");

            MenuItem followPositions = new MenuItem
            {
                Header = "Linked to active Positions tab",
                IsCheckable = true,
                IsChecked = curve.AccountOverride == null,
                StaysOpenOnClick = false,
            };
            // A null account makes the pane follow the active Positions tab again.
            followPositions.Click += (s, e) => SetEquityCurveAccount(curve, null);
            menu.Items.Add(followPositions);
            menu.Items.Add(new Separator());
            foreach (AccountRowViewModel account in Accounts)
            {
                // The name is copied into a local so each menu item's handler keeps its own
                // account.
                string name = account.Name;
                MenuItem item = new MenuItem
                {
                    Header = account.ShownName,
                    IsCheckable = true,
                    IsChecked = name == curve.AccountOverride,
                };
                item.Click += (s, e) => SetEquityCurveAccount(curve, name);
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        private void SetEquityCurveAccount(EquityCurvePane curve, string accountName)
        {
            curve.AccountOverride = accountName;
            // The setting stores "" for "follow positions", because a null value is not written to
            // it.
            BrokeragePlusV2Settings.Instance.EquityCurveAccount = accountName ?? "";
            BrokeragePlusV2Settings.Instance.Save();
            SaveDockLayout();
            UpdateEquityCurve(curve);
            // The pane's title is laid out when the dock is built.
            RebuildDockLayout();
        }

        private void UpdatePnlDetailChart()
        {
            if (_detailChart == null || _robot == null) return;
            List<(DateTime Time, double Value)> series = null;
            string label = null;
            string heading = "TODAY'S P&L";
            if (!string.IsNullOrEmpty(_detailSymbol) && _detailAccount != null)
            {
                List<Position> positions = _robot.PositionsList.ToList()
                    .Where(p => p.Symbol == _detailSymbol && p.Account == _detailAccount).ToList();
                // Once everything of the symbol has been closed out, the series
                // stops shortly after the last fill and is headed as the closed
                // trade's.
                DateTime? freezeAt = null;
                // The position counts as closed only when every matching position is flat. An
                // empty list keeps the live series.
                if (positions.Count > 0 && positions.All(p => p.Shares == 0))
                {
                    List<TradeExecution> filled = positions.SelectMany(p => p.Executions.ToList()).ToList();
                    if (filled.Count > 0)
                    {
                        // The chart keeps two minutes past the last fill, so the final move is
                        // visible rather than ending on the fill bar.
                        freezeAt = filled.Max(x => x.FillTime).AddMinutes(2);
                        // RenderPnlChart recognises a closed trade by this exact heading text.
                        // Both strings have to change together.
                        heading = "CLOSED TRADE P&L";
                    }
                }
                series = BuildPnlSeries(positions, freezeAt,
                    BrokeragePlusV2Settings.Instance.PnlDetailShowPremarket);
                label = " · " + _detailSymbol.ToUpperInvariant() + " · " + Privacy.ShownName(_detailAccount).ToUpperInvariant();
            }
            _detailChart.Private = Privacy.IsHidden(_detailAccount);
            RenderPnlChart(_detailChart, series, heading, label, "$0");
        }

        // Draws a P&L chart with its after-hours basis note, time zone, time
        // ticks and an "Updated" stamp.
        private void RenderPnlChart(PnlCurveChart chart, List<(DateTime Time, double Value)> series, string heading, string scope, string fallbackValue)
        {
            string zoneAbbr = CurrentTimeZoneAbbreviation();
            // A closed trade's chart has no session basis note.
            chart.BasisNote = heading == "CLOSED TRADE P&L" ? null : AfterHoursBasisNote(zoneAbbr);
            chart.TimeZoneAbbreviation = zoneAbbr;
            // Fewer than two points span no time range, so no ticks are drawn.
            chart.TimeTicks = series != null && series.Count >= 2
                ? ComputeTimeTicks(series[0].Time, series[series.Count - 1].Time, 5)
                : new List<DateTime>();
            chart.Render(series, heading, scope, "Updated " + ServerFormats.Now.ToString("h:mm:ss tt") + " " + zoneAbbr, fallbackValue);
        }

        // Before the close there is no note; after it, the note says whether
        // the values are at the close, live post-market, or at the post-market
        // close.
        private static string AfterHoursBasisNote(string zoneAbbr)
        {
            DateTime now = ServerFormats.Now;
            TradingSession.Session today = TradingSession.Current(now);
            // Until today's close nothing is after hours.
            if (now < today.Close) return null;
            // Marking to the close takes priority over the post-market states.
            if (BrokeragePlusV2Engine.MarkToClose)
                return "At market close · " + today.Close.ToString("h:mm tt") + " " + zoneAbbr;
            if (now < today.PostEnd)
                return "Live post-market";
            return "At post-market close · " + today.PostEnd.ToString("h:mm tt") + " " + zoneAbbr;
        }

        // Runs work on the dispatcher at background priority, latest-only: a
        // newer request replaces one that has not started yet.
        private void Follow(System.Action work)
        {
            // Created on first use. Each requested action is posted at Background priority, so
            // input and rendering go first.
            if (_followLatest == null)
                _followLatest = new LatestOnly<System.Action>(run =>
                    Dispatcher.BeginInvoke(run, DispatcherPriority.Background),
                    latest => latest());
            _followLatest.Want(work);
        }

        private void FollowSelection(PositionRowViewModel row, ExtraPositionsPane pane)
        {
            Follow(() => RunSelectionFollow(row, pane));
        }

        private void FollowCard(string what, string symbol, System.Action work)
        {
            Follow(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                work();
                long ms = watch.ElapsedMilliseconds;
                // Only runs at or above SlowSelectionMs are logged, to keep the log to the cases
                // worth looking at.
                if (ms >= SlowSelectionMs)
                    _robot?.Note("[" + what + "] " + symbol + " follow-up " + ms + " ms. The card responded before any of it.");
            });
        }

        // What a click on a positions row causes: the ticket first, then the
        // charts and focus markers, then the linked windows. A slow run is
        // reported with the time each stage took.
        private void RunSelectionFollow(PositionRowViewModel row, ExtraPositionsPane pane)
        {
            if (row == null || row.Model == null || pane == null) return;
            Stopwatch watch = Stopwatch.StartNew();
            AccountRowViewModel account = Accounts.FirstOrDefault(a => a.Model == row.Model.Account);
            // The ticket is updated first, so it responds before the slower chart and link work.
            SetTicketSymbol(row.Symbol, account);
            long ticketMs = watch.ElapsedMilliseconds;
            // The owner pane is set before SetPnlDetailPosition, because that call repaints
            // markers based on it.
            _focusOwnerPane = pane;
            SetPnlDetailPosition(row.Symbol, row.Model.Account);
            long chartsMs = watch.ElapsedMilliseconds;
            BroadcastSymbolLink(row.Symbol, PositionLinkData(row));
            long linkedMs = watch.ElapsedMilliseconds;
            if (linkedMs >= SlowSelectionMs)
                _robot?.Note("[Positions] " + row.Symbol + " follow-up " + linkedMs + " ms - ticket " + ticketMs
                    + ", charts " + (chartsMs - ticketMs) + ", linked windows " + (linkedMs - chartsMs)
                    + ". The row highlighted before any of it.");
        }

        // Points the detail chart and the focus chart at one position. When it
        // is already the subject only the focus markers are repainted.
        private void SetPnlDetailPosition(string symbol, Account account)
        {
            if (string.IsNullOrWhiteSpace(symbol) || account == null) return;
            // The same subject skips the chart rebuild. Only the markers change, because the owner
            // pane may differ.
            if (_detailSymbol == symbol && _detailAccount == account)
            {
                UpdateFocusMarkers();
                return;
            }
            _detailSymbol = symbol;
            _detailAccount = account;
            UpdatePnlDetailChart();
            SetFocusChartPosition(symbol, account);
            UpdateFocusMarkers();
        }

        // Clicking a row that is already the only one selected deselects it. A
        // click on blank space in the grid or in its surrounding panels (up to
        // the one holding the filter row) deselects too.
        private void AttachClickToDeselect(
            System.Windows.Controls.DataGrid grid, ExtraPositionsPane runtime)
        {
            grid.Loaded += (s, e) =>
            {
                // Panels without a Background are hit-test-transparent, so they
                // get a transparent one to receive blank-space clicks.
                DependencyObject parent = VisualTreeHelper.GetParent(grid);
                // The walk stops at the first ancestor that contains the filter row, so clicks on
                // the filter controls never clear the selection.
                while (parent is FrameworkElement element
                    && !(runtime.FilterRow != null && element.IsAncestorOf(runtime.FilterRow)))
                {
                    // The set keeps repeated Loaded events, such as after re-docking, from adding
                    // duplicate handlers to the same element for this grid.
                    if (_deselectHooked.Add((element, grid)))
                    {
                        if (element is Panel panel && panel.Background == null)
                            panel.Background = Brushes.Transparent;
                        element.PreviewMouseLeftButtonDown += (cs, ce) =>
                        {
                            // Double clicks and Ctrl- or Shift-clicks are left alone, so
                            // multi-select and row activation keep working.
                            if (ce.ClickCount != 1 || Keyboard.Modifiers != ModifierKeys.None) return;
                            // Only a click on the element itself counts as blank space, not one
                            // bubbling up from a child.
                            if (ce.OriginalSource == cs && grid.SelectedItems.Count > 0)
                                grid.UnselectAll();
                        };
                    }
                    parent = VisualTreeHelper.GetParent(parent);
                }
            };
            grid.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (e.ClickCount != 1 || Keyboard.Modifiers != ModifierKeys.None) return;
                DataGridRow row = null;
                // Content elements such as text runs are not Visuals, so their parent is looked up
                // in the logical tree.
                for (DependencyObject node = e.OriginalSource as DependencyObject;
                    node != null && node != grid;
                    node = node is Visual || node is System.Windows.Media.Media3D.Visual3D
                        ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
                {
                    // Clicks on interactive parts (buttons, scrollbars, headers, resize thumbs,
                    // editors) keep their normal behaviour.
                    if (node is ButtonBase || node is ScrollBar || node is DataGridColumnHeader ||
                        node is Thumb || node is TextBox || node is ComboBox)
                        return;
                    if (node is DataGridRow r) { row = r; break; }
                }
                if (row != null)
                {
                    if (row.IsSelected && grid.SelectedItems.Count == 1)
                    {
                        // The event is marked handled so the grid's own handling does not reselect
                        // the row after it is cleared.
                        e.Handled = true;
                        grid.UnselectAll();
                    }
                }
                else if (grid.SelectedItems.Count > 0)
                {
                    // A click below the rows deselects.
                    grid.UnselectAll();
                }
            };
        }

        // Makes a symbol the subject. The table holding a matching row becomes
        // the one whose rows get the focus marker.
        private void FocusSymbol(string symbol, Account account)
        {
            if (string.IsNullOrWhiteSpace(symbol) || account == null) return;
            // With no table holding the position, the owner is null and no table shows a marker.
            _focusOwnerPane = _extraPositionsPanes.Values.FirstOrDefault(pane =>
                pane.Positions.Concat(pane.ClosedPositions)
                    .Any(r => r.Symbol == symbol && r.Model.Account == account));
            SetPnlDetailPosition(symbol, account);
        }

        // Sets the focus marker on every positions table's open and closed
        // rows from the current state: only rows of the focus symbol and
        // account in the owning table are marked, all others are cleared.
        private void UpdateFocusMarkers()
        {
            foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
            {
                // Only the owning table marks rows, so the same symbol in another table stays
                // unmarked.
                bool marked = pane == _focusOwnerPane;
                foreach (PositionRowViewModel r in pane.Positions.Concat(pane.ClosedPositions))
                    r.IsFocus = marked && _detailSymbol != null
                        && r.Symbol == _detailSymbol && r.Model.Account == _detailAccount;
            }
        }

        private static string CurrentTimeZoneAbbreviation()
        {
            TimeZoneInfo zone = ServerFormats.CurrentTimeZone;
            DateTime now = ServerFormats.Now;
            string name = (zone.IsDaylightSavingTime(now) ? zone.DaylightName : zone.StandardName);
            // The abbreviation is built from initials: "Eastern Daylight Time" gives "EDT".
            string abbr = new string(name.Split(' ').Where(w => w.Length > 0).Select(w => w[0]).ToArray());
            // A name with no words falls back to the zone id.
            return abbr.Length > 0 ? abbr : zone.Id;
        }

        // Time-axis tick marks on a round clock interval that gives at most
        // about targetCount ticks. The end is added when the last round tick is
        // more than half an interval before it.
        private static List<DateTime> ComputeTimeTicks(DateTime start, DateTime end, int targetCount)
        {
            List<DateTime> ticks = new List<DateTime>();
            double totalMinutes = (end - start).TotalMinutes;
            if (totalMinutes <= 0)
            {
                ticks.Add(start);
                return ticks;
            }
            int[] intervals = { 1, 2, 5, 10, 15, 20, 30, 60, 90, 120, 180, 240, 360, 480, 720 };
            // The largest interval (12 hours) is used when even that gives more than targetCount
            // ticks.
            int intervalMin = intervals[intervals.Length - 1];
            foreach (int i in intervals)
            {
                // Example: 9:30 to 16:00 is 390 minutes. 390/60 = 6.5 is more than 5, and 390/90 ≈
                // 4.3 is not, so the interval is 90.
                if (totalMinutes / i <= targetCount)
                {
                    intervalMin = i;
                    break;
                }
            }
            int startMinutes = start.Hour * 60 + start.Minute;
            // Rounds up to a multiple of the interval, counted from midnight. For 9:30 (570) with
            // 90 this gives 630, which is 10:30. The ticks are then 10:30, 12:00, 13:30 and 15:00,
            // and 16:00 is added because it is 60 minutes after 15:00, more than 45.
            int roundedStart = ((startMinutes + intervalMin - 1) / intervalMin) * intervalMin;
            DateTime cur = start.Date.AddMinutes(roundedStart);
            // A start with seconds, such as 9:40:30, rounds to 9:40, which is before the start, so
            // the tick moves one interval on.
            if (cur < start) cur = cur.AddMinutes(intervalMin);
            while (cur <= end)
            {
                ticks.Add(cur);
                cur = cur.AddMinutes(intervalMin);
            }
            // A range too short to hold a round tick still gets the end as a tick.
            if (ticks.Count == 0 || (end - ticks[ticks.Count - 1]).TotalMinutes > intervalMin / 2.0)
                ticks.Add(end);
            return ticks;
        }

        // Drops single-minute spikes: a minute whose step in and step out are
        // both larger than a fixed floor and more than twice the direct move
        // between its neighbours. The first and last minutes are always kept.
        private static Dictionary<DateTime, double> DropOutlierMinutes(Dictionary<DateTime, double> byMinute)
        {
            const double absoluteFloor = 250;      // below this, the chart is too small to see it
            const double relativeMultiple = 2;     // the legitimate swing must dwarf the step in
            // With fewer than three minutes every minute is an endpoint, so nothing is dropped.
            if (byMinute.Count < 3) return byMinute;
            // Entries are removed from the dictionary that was passed in; no copy is returned.
            List<DateTime> keys = byMinute.Keys.OrderBy(m => m).ToList();
            double last = byMinute[keys[0]];       // always keep the day's real first bar
            for (int i = 1; i < keys.Count - 1; i++)
            {
                double value = byMinute[keys[i]];
                double next = byMinute[keys[i + 1]];
                double inSize = Math.Abs(value - last);
                double outSize = Math.Abs(value - next);
                double direct = Math.Abs(next - last);
                // Example: previous 100, value 500, next 120. The step in is 400, the step out is
                // 380 and the direct move is 20. Since 380 > 250 and 380 > 40, the minute is
                // dropped, and "previous" stays 100 for the next comparison.
                if (Math.Min(inSize, outSize) > absoluteFloor
                    && Math.Min(inSize, outSize) > relativeMultiple * direct)
                    byMinute.Remove(keys[i]);
                else
                    last = value;
            }
            return byMinute;
        }

        // Intraday P&L series for a group of positions on one minute grid.
        // Per minute, each position's latest known bar close is summed; a
        // position with nothing at or before a minute contributes 0. The
        // series runs to now, or to endAt when that is earlier, and never past
        // the end of today's trading.
        private List<(DateTime Time, double Value)> BuildPnlSeries(IEnumerable<Position> source,
            DateTime? endAt = null, bool includePremarket = true)
        {
            List<Position> positions = source.ToList();
            // A position carrying shares from before today starts the series at
            // the market open. Otherwise it starts at the earliest fill, but
            // never before the open.
            DateTime now = ServerFormats.Now;
            TradingSession.Session session = TradingSession.Current(now);
            DateTime marketOpen = session.Open;
            DateTime? firstFillAt = null;
            foreach (Position p in positions)
            {
                // Shares not accounted for by today's trades were held overnight, so the position
                // counts from the open.
                if (p.Shares - p.GetNetSharesTradedToday() != 0)
                    firstFillAt = marketOpen;
                else if (p.Executions.Count > 0)
                {
                    TradeExecution earliest = p.Executions.ToList().OrderBy(x => x.FillTime).First();
                    if (!firstFillAt.HasValue || earliest.FillTime < firstFillAt.Value)
                        firstFillAt = earliest.FillTime;
                    // Fills before the open, such as pre-market fills, still start the series at
                    // the open; pre-market is added back below only under its own rule.
                    if (firstFillAt.Value < marketOpen) firstFillAt = marketOpen;
                }
            }
            if (!firstFillAt.HasValue) firstFillAt = marketOpen; // no trades at all
            // A series starting at the open moves back to the pre-market start
            // before the open, or when pre-market is wanted and there are bars
            // in it.
            DateTime preMarketStart = session.PremarketStart;
            if (firstFillAt.Value == marketOpen
                && (now <= marketOpen || (includePremarket && positions.Any(p => p.ProfitBars.ToList()
                    .Any(b => b.Date >= preMarketStart && b.Date < marketOpen)))))
                firstFillAt = preMarketStart;

            DateTime start = RoundToMinute(firstFillAt.Value);
            // Trading ends at the close when marking to the close after it,
            // otherwise at the end of post-market.
            DateTime tradingEnds = BrokeragePlusV2Engine.MarkToClose && now >= session.Close ? session.Close : session.PostEnd;
            DateTime chartLimit = now < tradingEnds ? now : tradingEnds;
            DateTime end = RoundToMinute(endAt.HasValue && endAt.Value < chartLimit ? endAt.Value : chartLimit);
            // Start can be after end, for example with an explicit end before the first fill. The
            // result is null, not an empty list.
            if (start > end) return null;

            // Per-position close-by-minute, keyed only by minutes that actually have a bar.
            Dictionary<Position, Dictionary<DateTime, double>> barsByMinute = positions.ToDictionary(
                p => p, p => DropOutlierMinutes(p.ProfitBars.ToList()
                    .GroupBy(b => RoundToMinute(b.Date))
                    .ToDictionary(g => g.Key, g => g.Last().Close)));
            // Last-known price per position, seeded from whatever bar preceded start
            Dictionary<Position, double> lastPrice = positions.ToDictionary(
                p => p,
                p =>
                {
                    KeyValuePair<DateTime, double> prior = barsByMinute[p].Where(kv => kv.Key < start).OrderBy(kv => kv.Key).LastOrDefault();
                    // A default key means no bar before the start, so the position begins at 0.
                    return prior.Key == default(DateTime) ? 0.0 : prior.Value;
                });

                List<(DateTime Time, double Value)> raw = new List<(DateTime, double)>();
            for (DateTime t = start; t <= end; t = t.AddMinutes(1))
            {
                double sum = 0;
                foreach (Position p in positions)
                {
                    // A minute with no bar carries the position's previous value forward.
                    if (barsByMinute[p].TryGetValue(t, out double c)) lastPrice[p] = c;
                    sum += lastPrice[p];
                }
                raw.Add((t, sum));
            }

            // Live: the last point is the current session profit of each
            // position. A series with an explicit end keeps its last bar value.
            if (!endAt.HasValue && raw.Count > 0)
                raw[raw.Count - 1] = (raw[raw.Count - 1].Time, positions.Sum(p => (double)BrokeragePlusV2Engine.SessionTodayProfit(p)));

            return raw;
        }

        private static DateTime RoundToMinute(DateTime d)
        {
            // The DateTime Kind is kept, so the rounded minutes still match dictionary keys and
            // comparisons made against the unrounded times.
            return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0, d.Kind);
        }

        // Frozen SolidColorBrush factory - frozen brushes can be shared across instances.
        private static Brush FreezeBrush(Color c)
        {
            SolidColorBrush b = new SolidColorBrush(c);
            // A frozen brush cannot be changed and can be used from any thread.
            b.Freeze();
            return b;
        }

    }
}
