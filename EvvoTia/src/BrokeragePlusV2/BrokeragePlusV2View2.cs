/*
 * Builds and drives the docked chart panes: each pane is a WPF grid with a caption, a candle
 * chart, a tool bar of candle-size and overlay buttons, and a zoom overlay that appears on hover.
 * A pane follows the detail symbol and account unless it is pinned, and symbols sent in from
 * outside move the panes that follow linked symbols. A refresh fetches candles and one-minute
 * profile candles through the robot's callback request, and a per-pane request counter makes late
 * replies for an old symbol or size drop out. The live last trade is then folded into the newest
 * bar before redrawing. A draw gathers entry, stop and algo levels plus fills, and dragging the
 * stop line asks for confirmation before modifying the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyleNia.MiscSupport;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Creates the visual tree for one docked chart instance and registers its pane in
        /// _focusCharts under the instance id, replacing any earlier pane with that id. Settings
        /// seed the pane first, and the persisted chart text then overrides them.
        /// </summary>
        private FrameworkElement BuildFocusChartPane(PaneInstance instance)
        {
            var pane = new FocusChartPane { InstanceId = instance.InstanceId };
            SeedFromSettings(pane);
            // Taken before decoding, so this records whether saved text existed, not whether
            // decoding worked.
            var hasLayout = !string.IsNullOrEmpty(instance.PersistedChart);
            DecodeFocusChart(instance.PersistedChart, pane);
            _focusCharts[instance.InstanceId] = pane;
            // A new pane without saved state, opened while another chart already exists and a
            // detail symbol is focused, starts pinned so it keeps that symbol instead of following
            // later focus changes.
            if (!hasLayout && _focusCharts.Count > 1 && !string.IsNullOrEmpty(_detailSymbol))
                pane.Pinned = true;
            // A pinned pane restored from a layout keeps its saved symbol and account; every other
            // pane, including one just pinned above, takes the current detail symbol and account.
            if (!pane.Pinned || !hasLayout)
            {
                pane.Symbol = pane.Pinned && hasLayout ? pane.Symbol : _detailSymbol;
                pane.Account = _detailAccount;
            }

            var root = new Grid();
            root.SetResourceReference(Panel.BackgroundProperty, "BgBrush");
            // Row 0 sizes to the caption; row 1 gives the rest of the height to the chart area.
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            pane.Root = root;
            pane.Caption = new TextBlock { FontSize = NumberNeeds, Margin = new Thickness(10, 6, 10, 4), TextTrimming = TextTrimming.CharacterEllipsis };
            pane.Caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            Grid.SetRow(pane.Caption, 0);
            root.Children.Add(pane.Caption);

            // A transparent background, unlike none, makes empty parts of the area hit-testable,
            // so the wheel and mouse-move handlers below fire anywhere over it.
            var chartArea = new Grid { Margin = new Thickness(6, 0, 4, 6), Background = Brushes.Transparent };
            Grid.SetRow(chartArea, 1);
            root.Children.Add(chartArea);
            // The chart fills the star row, and the tool bar sits in the auto row under it.
            chartArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            chartArea.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            pane.Chart = new FocusCandleChart();
            // The chart gets the pane's overlay flags before its first draw.
            ApplyFocusOverlays(pane);
            // The closure carries the pane, so the drag handler knows which chart's stop line
            // moved.
            pane.Chart.LevelDragged += (level, price) => FocusChart_LevelDragged(pane, level, price);
            chartArea.Children.Add(pane.Chart);

            var toolBar = new Grid { Margin = new Thickness(0, 3, 0, 0) };
            Grid.SetRow(toolBar, 1);
            chartArea.Children.Add(toolBar);
            chartArea.MouseWheel += pane.Chart.ForwardWheel;
            // pane.Now is created further down; the lambda reads it only when the event fires,
            // showing the button only while the chart is scrolled away from the newest candles.
            pane.Chart.ScrolledBackChanged += () => pane.Now.Visibility = pane.Chart.ScrolledBack ? Visibility.Visible : Visibility.Collapsed;
            var candleRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 0, 0) };
            // An overlay switch on the tool bar: lit while on, and saved with the pane.
            void AddOverlayToggle(string key, string label, string tip, Func<bool> isOn, Action<bool> set)
            {
                var toggle = new Button { Content = label, Style = (Style)FindResource("ChartTfButton"), Margin = new Thickness(0, 0, 3, 0), ToolTip = tip };
                // The setter flips the flag and pushes it to the chart before the seed and dock
                // layout are saved, so the saved state holds the new value; then the buttons are
                // relit and the chart redrawn.
                toggle.Click += (_, e) =>
                {
                    set(!isOn());
                    SaveAsSeed(pane);
                    SaveDockLayout();
                    UpdateFocusControls(pane);
                    DrawFocusChart(pane);
                };
                // The key matters: UpdateFocusControls lights "area" from ShowValueArea, "trend"
                // from ShowRegression and any other key from ShowVwap.
                pane.OverlayButtons[key] = toggle;
                candleRow.Children.Add(toggle);
            }
            foreach (string choice in FocusCandleSizes)
            {
                string candleSize = choice;
                // "D" gives "Daily candles"; any other size n gives "n-minute candles", with "
                // (regular hours)" added for "30" and "60".
                var button = new Button { Content = candleSize, Style = (Style)FindResource("ChartTfButton"), Margin = new Thickness(0, 0, 3, 0), ToolTip = candleSize == "D" ? "Daily candles" : candleSize + "-minute candles" + (candleSize == "30" || candleSize == "60" ? " (regular hours)" : "") };
                // Each handler captures its own size string, which SetFocusCandleSize compares
                // with pane.CandleSize.
                button.Click += (_, e) => SetFocusCandleSize(pane, candleSize);
                pane.CandleButtons[candleSize] = button;
                candleRow.Children.Add(button);
            }
            // A 9-pixel gap separates the candle-size buttons from the overlay toggles.
            candleRow.Children.Add(new Border { Width = 9 });
            AddOverlayToggle("area", "POC", "Value area - where trading concentrated, with the point of control on it", () => pane.ShowValueArea, isOn => { pane.ShowValueArea = isOn; ApplyFocusOverlays(pane); });
            AddOverlayToggle("trend", "TREND", "Trend line - least squares through the closes on screen", () => pane.ShowRegression, isOn => { pane.ShowRegression = isOn; ApplyFocusOverlays(pane); });
            AddOverlayToggle("vwap", "VWAP", "VWAP - the average price paid since the first candle on screen. Scroll or zoom to re-anchor it", () => pane.ShowVwap, isOn => { pane.ShowVwap = isOn; ApplyFocusOverlays(pane); });
            toolBar.Children.Add(candleRow);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            pane.ZoomIn = new Button { Content = "+", Style = (Style)FindResource("ChartZoomButton"), ToolTip = "Zoom in - fewer candles" };
            pane.ZoomOut = new Button { Content = "−", Style = (Style)FindResource("ChartZoomButton"), ToolTip = "Zoom out - more candles", Margin = new Thickness(5, 0, 0, 0) };
            pane.Now = new Button { Content = "»", Style = (Style)FindResource("ChartZoomButton"), Margin = new Thickness(5, 0, 0, 0), FontSize = TitleRow, ToolTip = "Back to the newest candles (or double-click the chart)", Visibility = Visibility.Collapsed };
            // Zoom in lowers the index and zoom out raises it; ZoomFocusChart clamps it to
            // FocusZoomSteps.
            pane.ZoomIn.Click += (_, e) => ZoomFocusChart(pane, -1);
            pane.ZoomOut.Click += (_, e) => ZoomFocusChart(pane, 1);
            pane.Now.Click += (_, e) => pane.Chart.ResetScroll();
            buttons.Children.Add(pane.ZoomIn);
            buttons.Children.Add(pane.ZoomOut);
            buttons.Children.Add(pane.Now);
            // Starts hidden and floats 24 pixels above the bottom of the chart area, over the
            // chart itself.
            pane.ZoomOverlay = new Border { Child = buttons, Padding = new Thickness(5, 4, 5, 4), CornerRadius = new CornerRadius(6), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 24), Visibility = Visibility.Hidden };
            pane.ZoomOverlay.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            chartArea.Children.Add(pane.ZoomOverlay);
            // Shown while the chart has no candles or the pointer is in the bottom 48 pixels: on a
            // 400-pixel chart, from Y = 352 down.
            chartArea.MouseMove += (_, e) => pane.ZoomOverlay.Visibility = pane.Chart.Candles.Count == 0 || e.GetPosition(chartArea).Y >= pane.Chart.ActualHeight - 48 ? Visibility.Visible : Visibility.Hidden;
            chartArea.MouseLeave += (_, e) => pane.ZoomOverlay.Visibility = Visibility.Hidden;

            // Both showing and hiding trigger this, but RefreshFocusChart returns at once for a
            // hidden root, so only showing fetches.
            root.IsVisibleChanged += delegate { RefreshFocusChart(pane, false); };
            // Sets the caption and button states; no fetch starts here, since refreshing waits for
            // the pane to become visible.
            UpdateFocusControls(pane);
            return root;
        }

        /// <summary>
        /// True when a detail symbol already exists. Otherwise focuses the first open row of the
        /// tracked extra positions pane, in the grid's displayed order or from pane.Positions when
        /// there is no grid, and returns false when there is no such pane or open row.
        /// </summary>
        private bool EnsureDefaultFocus()
        {
            if (!string.IsNullOrEmpty(_detailSymbol))
                return true;
            ExtraPositionsPane pane;
            // A null tracked id becomes an empty key so the lookup never receives null.
            var row = _extraPositionsPanes.TryGetValue(_equityCurveTrackedInstanceId ?? "", out pane)
                ? (pane.Grid?.Items.OfType<PositionRowViewModel>() ?? pane.Positions).FirstOrDefault(r => r.IsOpen)
                : null;
            if (row == null)
                return false;
            // The owner pane is recorded before the focus change it goes with.
            _focusOwnerPane = pane;
            SetPnlDetailPosition(row.Symbol, row.Model.Account);
            return true;
        }

        private void SetFocusChartPosition(string symbol, Account account)
        {
            // A snapshot of the panes, so the loop survives the dictionary changing while panes
            // are pointed.
            foreach (var pane in _focusCharts.Values.ToList())
            {
                if (pane.Pinned)
                    continue;
                PointFocusChart(pane, symbol, account);
            }
        }

        // ─── Email/webpage symbol links ─────────────────────────────────────

        // An outside app asked for a symbol (a clicked symbol link, say). Move
        // the focus charts that follow linked symbols onto it.
        internal void FocusLinkedSymbol(string symbol)
        {
            // Blank input, or no robot to read positions from, leaves every chart as it is.
            if (string.IsNullOrWhiteSpace(symbol) || _robot == null)
                return;
            // Normalised before comparing with position symbols: " abc " becomes "ABC".
            symbol = symbol.Trim().ToUpperInvariant();
            // The account comes from the first position on that symbol with nonzero shares; with
            // none, panes get the symbol and a null account.
            var position = _robot.PositionsList.ToList().FirstOrDefault(p => p != null && p.Shares != 0 && p.Symbol == symbol);
            foreach (var pane in _focusCharts.Values.ToList())
                if (pane.FollowLinkedSymbols)
                    PointFocusChart(pane, symbol, position?.Account);
        }

        /// <summary>
        /// Does nothing for the same symbol and the same account object. An account-only change
        /// keeps candles and scroll and refreshes without a forced fetch; a symbol change clears
        /// both and forces one.
        /// </summary>
        private void PointFocusChart(FocusChartPane pane, string symbol, Account account)
        {
            if (pane.Symbol == symbol && ReferenceEquals(pane.Account, account))
                return;
            var symbolChanged = pane.Symbol != symbol;
            pane.Symbol = symbol;
            pane.Account = account;
            if (symbolChanged)
            {
                // Cleared so the old symbol's bars never draw under the new caption.
                pane.Candles = new List<FocusCandle>();
                pane.Chart?.ResetScroll();
            }
            UpdateFocusControls(pane);
            RefreshFocusChart(pane, symbolChanged);
        }

        // ─── Chart data ──────────────────────────────────────────────────────

        // Every fill the robot knows about on this symbol, out of the fill
        // history and the executions list. Fills from before the first fetched
        // candle are left out, except the position's own opening fill, mapped
        // back onto the chart from the position record when no fill sits near it.
        private List<FocusFill> FocusFills(FocusChartPane pane)
        {
            // Null means no fills for the chart to mark.
            if (_robot == null || string.IsNullOrEmpty(pane.Symbol))
                return null;
            // With no candles yet, the cut-off is today's date in server time.
            var earliest = pane.Candles is { Count: > 0 } candles ? candles[0].Time : ServerFormats.Now.Date;
            // History is filtered by account name, which is null when the pane has no account.
            var fills = _robot.Fills.For(pane.Symbol, pane.Account?.Name, earliest)
                .Select(f => new FocusFill { Time = f.Filled, Price = f.Price, Buy = f.Buy, Shares = f.Shares })
                .ToList();
            // Keys match fills by second, price, shares and side, so an execution already in the
            // history is not added twice.
            var keys = new HashSet<string>(fills.Select(FillKey));
            foreach (var execution in _robot.ExecutionsList.ToList().Where(e => e.Symbol == pane.Symbol && (pane.Account == null || ReferenceEquals(e.Account, pane.Account)) && e.Price > 0))
            {
                var fill = new FocusFill { Time = execution.FillTime, Price = execution.Price, Buy = execution.IsBuy, Shares = Math.Abs(execution.Shares) };
                // keys.Add returns false for a key already seen, which also drops duplicates among
                // the executions themselves.
                if (fill.Time >= earliest && keys.Add(FillKey(fill)))
                    fills.Add(fill);
            }
            var position = FocusPosition(pane);
            // The opening fill is added only for an open position with a cost, created inside the
            // chart's range and before _startedAt, with no fill within a minute of it: created at
            // 9:31:20, a fill at 9:32:00 blocks it.
            if (position != null && position.Shares != 0 && position.AverageCost > 0 && position.Created >= earliest && position.Created < _startedAt && !fills.Any(f => f.Time >= position.Created.AddMinutes(-1) && f.Time <= position.Created.AddMinutes(1)))
                fills.Add(new FocusFill { Time = position.Created, Price = (double)position.AverageCost, Buy = position.Shares > 0, Shares = Math.Abs(position.Shares) });
            return fills;
        }

        /// <summary>
        /// The "s" format stops at whole seconds, so fills differing only in milliseconds share a
        /// key.
        /// </summary>
        private static string FillKey(FocusFill fill) => fill.Time.ToString("s") + "|" + fill.Price + "|" + fill.Shares + "|" + fill.Buy;

        // "P&L if the stop is hit now" off a level's price: shares at risk times
        // the gap between the level and the entry.
        private static string ExposureSuffix(Position position, double price)
        {
            // An empty suffix for no position, a flat one or one without a cost. Long 100 at 50.00
            // with a level at 48.50 gives 100 × (48.50 − 50.00) = −150, shown as "  ·  -$150"; a
            // short flips the sign.
            if (position == null || position.Shares == 0 || position.AverageCost <= 0)
                return "";
            var shares = Math.Abs(position.Shares);
            var average = position.AverageCost;
            var atLevel = (decimal)price;
            var pnl = position.Shares > 0 ? shares * (atLevel - average) : shares * (average - atLevel);
            return "  ·  " + (pnl < 0 ? "-$" : "+$") + Math.Abs(pnl).ToString("N0");
        }

        /// <summary>
        /// Algo lines are stored per symbol, shared by every pane on that symbol whatever its
        /// account; null removes them. The list is copied, and only panes showing the symbol
        /// redraw.
        /// </summary>
        internal void SetFocusLevels(string symbol, IEnumerable<FocusLevel> levels)
        {
            if (string.IsNullOrEmpty(symbol))
                return;
            if (levels == null)
                _focusAlgoLevels.Remove(symbol);
            else
                _focusAlgoLevels[symbol] = levels.ToList();
            foreach (var pane in _focusCharts.Values.ToList())
                if (symbol == pane.Symbol)
                    DrawFocusChart(pane);
        }

        // ─── Controls ────────────────────────────────────────────────────────

        private void UpdateFocusControls(FocusChartPane pane)
        {
            if (pane?.Caption == null)
                return;
            // The caption reads like "Chart · ABC (focus)  ·  5m", or "daily" for daily bars.
            var barNoun = pane.Daily ? "daily" : pane.CandleSize + "m";
            pane.Caption.Text = string.IsNullOrEmpty(pane.Symbol) ? "Chart · no focus  ·  " + barNoun : "Chart · " + pane.Symbol + (pane.Pinned ? " (pinned)" : " (focus)") + "  ·  " + barNoun;
            foreach (var pair in pane.CandleButtons)
                LightFocusButton(pair.Value, pair.Key == pane.CandleSize);
            foreach (var pair in pane.OverlayButtons)
                LightFocusButton(pair.Value, pair.Key == "area" ? pane.ShowValueArea : pair.Key == "trend" ? pane.ShowRegression : pane.ShowVwap);
            // Zoom buttons disable at each end of the FocusZoomSteps index range.
            if (pane.ZoomIn != null)
                pane.ZoomIn.IsEnabled = pane.ZoomIndex > 0;
            if (pane.ZoomOut != null)
                pane.ZoomOut.IsEnabled = pane.ZoomIndex < FocusZoomSteps.Length - 1;
        }

        private static void LightFocusButton(Button button, bool on)
        {
            // Resource references, not fixed brushes, so a theme change recolours lit and unlit
            // buttons.
            button.SetResourceReference(Control.BackgroundProperty, on ? "AccentBrushSelect" : "ChromeBrush");
            button.SetResourceReference(Control.BorderBrushProperty, on ? "AccentBrushBorder" : "LineBrush");
            button.SetResourceReference(Control.ForegroundProperty, on ? "TextBrush" : "TextMutedBrush");
        }

        /// <summary>
        /// Does nothing for the current size. Otherwise resets the scroll, saves, clears the
        /// candles and draws the empty "Loading" state at once, then forces a fetch; replies still
        /// on their way for the old size are dropped by the size check in FetchFocusCandles.
        /// </summary>
        private void SetFocusCandleSize(FocusChartPane pane, string size)
        {
            if (size == pane.CandleSize)
                return;
            pane.Chart.ResetScroll();
            pane.CandleSize = size;
            SaveAsSeed(pane);
            SaveDockLayout();
            pane.Candles = new List<FocusCandle>();
            UpdateFocusControls(pane);
            DrawFocusChart(pane);
            RefreshFocusChart(pane, true);
        }

        private void ZoomFocusChart(FocusChartPane pane, int direction)
        {
            // Clamped to the step range: at index 0, zooming in gives Max(0, −1) = 0, equal to the
            // current index, so nothing happens. Zooming redraws the candles already held, with no
            // fetch.
            var zoomIndex = Math.Max(0, Math.Min(FocusZoomSteps.Length - 1, pane.ZoomIndex + direction));
            if (zoomIndex == pane.ZoomIndex)
                return;
            pane.ZoomIndex = zoomIndex;
            SaveAsSeed(pane);
            SaveDockLayout();
            UpdateFocusControls(pane);
            DrawFocusChart(pane);
        }

        private void RefreshFocusCharts(bool forceFetch)
        {
            foreach (var pane in _focusCharts.Values.ToList())
                RefreshFocusChart(pane, forceFetch);
        }

        private void RefreshFocusChart(FocusChartPane pane, bool forceFetch)
        {
            // Hidden panes, and panes with no robot, do no work.
            if (pane?.Root == null || !pane.Root.IsVisible || _robot == null)
                return;

            if (string.IsNullOrEmpty(pane.Symbol))
            {
                // With no symbol, a pinned pane, or one for which no default focus can be found,
                // draws its empty state; otherwise it returns without drawing.
                if (pane.Pinned || !EnsureDefaultFocus())
                    DrawFocusChart(pane);
                return;
            }
            // Fetches when forced, when empty, or when the last request is over 60 seconds old.
            // FetchedAt is set when the request starts, so a slow reply does not cause repeated
            // requests.
            if (forceFetch || pane.Candles.Count == 0 || DateTime.UtcNow - pane.FetchedAt > TimeSpan.FromSeconds(60))
                FetchFocusCandles(pane);
            // One-minute profile candles are needed only for a session value area or VWAP on
            // intraday bars other than one-minute; they are refetched for a new symbol, when
            // empty, or after 60 seconds.
            if ((pane.ValueAreaSession || pane.ShowVwap) && !pane.Daily && pane.Minutes != 1
                && (pane.ProfileSymbol != pane.Symbol || pane.ProfileCandles.Count == 0 || DateTime.UtcNow - pane.ProfileFetchedAt > TimeSpan.FromSeconds(60)))
                FetchProfileCandles(pane);
            // Fetch replies draw for themselves; this redraws only when the live price changed a
            // bar.
            if (ApplyLivePrice(pane))
                DrawFocusChart(pane);
        }

        /// <summary>
        /// Only copies the flags; callers redraw when they need to.
        /// </summary>
        private static void ApplyFocusOverlays(FocusChartPane pane)
        {
            if (pane.Chart == null)
                return;
            pane.Chart.ShowValueArea = pane.ShowValueArea;
            pane.Chart.ValueAreaByTime = pane.ValueAreaByTime;
            pane.Chart.ValueAreaSession = pane.ValueAreaSession;
            pane.Chart.ShowRegression = pane.ShowRegression;
            pane.Chart.ShowVwap = pane.ShowVwap;
        }

        private void FetchProfileCandles(FocusChartPane pane)
        {
            var symbol = pane.Symbol;
            if (string.IsNullOrEmpty(symbol) || _robot == null)
                return;
            // Stamped before the request, and the counter makes any earlier reply fail the check
            // below.
            pane.ProfileFetchedAt = DateTime.UtcNow;
            var request = ++pane.ProfileRequest;
            _robot.RequestCandles(symbol, 1, 960, true, candles =>
            {
                // Replies from an older request, or for a symbol the pane has left, are dropped; a
                // null reply becomes an empty list.
                if (request != pane.ProfileRequest || symbol != pane.Symbol)
                    return;
                pane.ProfileCandles = candles ?? new List<FocusCandle>();
                pane.ProfileSymbol = symbol;
                DrawFocusChart(pane);
            });
        }

        private void FetchFocusCandles(FocusChartPane pane)
        {
            pane.FetchedAt = DateTime.UtcNow;
            var request = ++pane.Request;
            var symbol = pane.Symbol;
            var size = pane.CandleSize;
            _robot.RequestCandles(symbol, pane.Minutes, FocusFetchCount, pane.ExtendedHours, candles =>
            {
                // A newer request, a new symbol or a new candle size makes this reply stale.
                if (request != pane.Request || symbol != pane.Symbol || size != pane.CandleSize)
                    return;
                // An empty reply keeps the candles already on screen instead of blanking the
                // chart.
                if (candles.Count > 0)
                    pane.Candles = candles;
                ApplyLivePrice(pane);
                DrawFocusChart(pane);
            });
        }

        // Extends or updates the newest bar from the live last trade, so the last
        // bar on screen moves while the tape trades.
        private bool ApplyLivePrice(FocusChartPane pane)
        {
            // Prefers the pane's own position, then any position on the symbol from any account.
            // Returns whether a bar changed.
            var instrument = FocusPosition(pane)?.Instrument
                ?? _robot?.PositionsList.ToList().FirstOrDefault(p => p.Symbol == pane.Symbol)?.Instrument;
            if (instrument == null || pane.Candles.Count == 0)
                return false;
            var last = (double)BrokeragePlusV2Engine.SaneLast(instrument);
            if (last <= 0)
                return false;
            var now = ServerFormats.Now;
            var day = TradingSession.Current(now);
            // No update before premarket or after the post-market end, nor outside regular hours
            // for a pane without extended hours.
            if (now < day.PremarketStart || now >= day.PostEnd || (!pane.ExtendedHours && (now < day.Open || now >= day.Close)))
                return false;
            // Intraday bars start at the minute rounded down to the bar size: with five-minute
            // bars at 10:37, 37 / 5 × 5 = 35 gives the 10:35 bar.
            var barTime = pane.Daily ? day.Open.Date : new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / pane.Minutes * pane.Minutes, 0);
            var newest = pane.Candles[pane.Candles.Count - 1];
            // A later bar time starts a new bar opened at the last price; otherwise the newest bar
            // is updated.
            if (pane.Daily ? barTime.Date > newest.Time.Date : barTime > newest.Time)
            {
                pane.Candles.Add(new FocusCandle { Time = barTime, Open = last, High = last, Low = last, Close = last });
                return true;
            }
            // An unchanged close needs no redraw.
            if (Math.Abs(newest.Close - last) < 1e-9)
                return false;
            newest.Close = last;
            newest.High = Math.Max(newest.High, last);
            newest.Low = Math.Min(newest.Low, last);
            return true;
        }

        private Position FocusPosition(FocusChartPane pane)
        {
            if (_robot == null || string.IsNullOrEmpty(pane.Symbol))
                return null;
            var positions = _robot.PositionsList.ToList().Where(p => p.Symbol == pane.Symbol).ToList();
            // With an account, only a position on that same account object matches; without one,
            // the first position on the symbol.
            return pane.Account != null ? positions.FirstOrDefault(p => ReferenceEquals(p.Account, pane.Account)) : positions.FirstOrDefault();
        }

        // Draws a pane: the chart on its own symbol with that position's entry
        // and stop and the algo's lines - a chart IS one symbol.
        private void DrawFocusChart(FocusChartPane pane)
        {
            if (pane?.Chart == null)
                return;
            // Levels are gathered in order: entry, then the working stop or else the money machine
            // stop, then the algo's lines.
            var levels = new List<FocusLevel>();
            var position = FocusPosition(pane);
            if (position != null && position.Shares != 0)
            {
                levels.Add(new FocusLevel { Label = "ENTRY", Price = (double)position.AverageCost, Color = "TextDimBrush" });
                var stop = _robot?.WorkingStops(position).FirstOrDefault();
                if (stop?.StopPrice is decimal stopPrice && stopPrice > 0)
                {
                    // During a move, the dragged price stands in for the order's own price so the
                    // line does not jump back.
                    var stopAmount = (double)PendingOrCurrentStop(pane, stop);
                    // Only this line is draggable, and its Tag carries the order for the drag
                    // handler.
                    levels.Add(new FocusLevel { Label = "STOP" + ExposureSuffix(position, stopAmount), Price = stopAmount, Color = "LossBrush", Draggable = true, Tag = stop });
                }
                else if (MoneyMachineStopFor(position) is decimal moneyStop && moneyStop > 0)
                    levels.Add(new FocusLevel { Label = "MM STOP" + ExposureSuffix(position, (double)moneyStop), Price = (double)moneyStop, Color = "LossBrush" });
            }
            if (!string.IsNullOrEmpty(pane.Symbol) && _focusAlgoLevels.TryGetValue(pane.Symbol, out var algo))
                levels.AddRange(algo);
            var emptyText = string.IsNullOrEmpty(pane.Symbol) ? "Click a symbol in a Positions tab" : "Loading " + pane.Symbol + "…";
            pane.Chart.SessionStart = TradingSession.Current(ServerFormats.Now).PremarketStart;
            var showPre = pane.ShowPremarket;
            var showPost = pane.ShowPostmarket;
            // When extended hours are on and premarket or post-market is hidden, each candle is
            // checked against the session of its own day, looked up at noon of that date.
            var candles = !pane.ExtendedHours || (showPre && showPost) ? pane.Candles.ToList() : pane.Candles.Where(c => { var day = TradingSession.Current(c.Time.Date.AddHours(12)); return (showPre || c.Time >= day.Open) && (showPost || c.Time < day.Close); }).ToList();
            // Profile candles from a previous symbol are not shown.
            pane.Chart.ProfileCandles = pane.ProfileSymbol == pane.Symbol ? pane.ProfileCandles : new List<FocusCandle>();
            pane.Chart.SetData(candles, levels, emptyText, pane.Zoom, pane.Daily, FocusFills(pane));
        }

        // ─── Moving a stop by dragging its line ──────────────────────────────

        private static decimal PendingOrCurrentStop(FocusChartPane pane, TradeOrder stop)
        {
            // Returns the dragged price while the modify is pending, until the order reports that
            // price or 15 seconds pass: dragged to 48.20, an order still at 48.00 shows 48.20
            // after 5 seconds and 48.00 after 16.
            var stopPrice = stop.StopPrice.GetValueOrDefault();
            if (!ReferenceEquals(stop, pane.PendingStopOrder))
                return stopPrice;
            if (stopPrice == pane.PendingStopPrice || DateTime.UtcNow - pane.PendingStopSince > TimeSpan.FromSeconds(15))
            {
                pane.PendingStopOrder = null;
                return stopPrice;
            }
            return pane.PendingStopPrice;
        }

        private void FocusChart_LevelDragged(FocusChartPane pane, FocusLevel level, double price)
        {
            // Only lines tagged with an order that has a stop price move anything.
            if (!(level.Tag is TradeOrder stop) || _robot == null || stop.StopPrice == null)
                return;
            var position = FocusPosition(pane);
            if (position == null || position.Shares == 0)
            {
                // With no open position, redrawing puts the line back where it was.
                DrawFocusChart(pane);
                return;
            }
            var longPosition = position.Shares > 0;
            var oldStop = stop.StopPrice.Value;
            // Rounded to cents, so 48.2049 becomes 48.20.
            var newStop = Math.Round((decimal)price, 2);
            var last = position.Last;
            // A long stop must end below the last price and a short stop above it; the check is
            // skipped without a last price.
            if (last > 0 && (longPosition ? newStop >= last : newStop <= last))
            {
                System.Windows.Forms.MessageBox.Show(OwnerWindow, "For a " + (longPosition ? "long" : "short") + " position the stop goes " + (longPosition ? "below" : "above") + " the last price ($" + StopEditorPrice(last) + ").", "Move Stop", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                DrawFocusChart(pane);
                return;
            }
            // A stop-limit keeps its offset: stop 48.00 with limit 47.90 dragged to 48.50 moves
            // the limit to 48.40.
            var newLimit = stop.TradeType == TradeType.StopLimit && stop.LimitPrice != null ? (decimal?)(stop.LimitPrice.Value + (newStop - oldStop)) : (decimal?)null;
            // Unless tickets auto-send, any answer but Yes cancels and redraws the line at the old
            // price.
            if (!TicketAutoSend && System.Windows.Forms.MessageBox.Show(OwnerWindow, "Move the " + position.Symbol + " stop from $" + StopEditorPrice(oldStop) + " to $" + StopEditorPrice(newStop) + "?" + (newLimit is decimal limit ? "\n\nIts limit moves with it, to $" + StopEditorPrice(limit) + "." : "") + "\n\n" + stop.Shares.ToString("N0") + " shares · " + position.Account?.Name, "Move Stop", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
            {
                pane.PendingStopOrder = null;
                DrawFocusChart(pane);
                return;
            }
            // A blank time in force becomes GTC; any other is sent in upper case.
            var timeInForce = string.IsNullOrEmpty(stop.TimeInForce) ? "GTC" : stop.TimeInForce.ToUpperInvariant();
            _robot.ModifyStop(stop, position, stop.TradeType, newStop, newLimit, stop.Shares, timeInForce);
            // Recorded after sending, so the redraw shows the new price until the order catches
            // up.
            pane.PendingStopOrder = stop;
            pane.PendingStopPrice = newStop;
            pane.PendingStopSince = DateTime.UtcNow;
            DrawFocusChart(pane);
        }
    }
}
