/*
 * Builds the WPF content of a v2 chart window: a top bar holding the symbol box and the buttons, a
 * status line at the bottom, and the PipChart in a clipping grid that fills the rest. Every symbol
 * entry goes through SetSymbol, which normalizes the text, reloads the chart and rechecks which
 * tools to show. Trade RS and +TIGmo RS both first ask the data source for 5-minute bars, then, on
 * the UI thread, find support and resistance in the newest bars and pass the prices to a hook. A
 * placed Trade RS pair is tracked by its group name, which a one-second timer polls while Cancel
 * RS is shown. Dispose stops the timer and disposes the chart and the data source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyleNia.TIProGUI.ChartV2.Host;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// What a v2 chart window shows: a symbol box, the range menu, a PipChart filling the rest, and
    /// the trading tools of the chart: Trade RS (a buy at today's support and a short at its
    /// resistance, one cancelling the other, sent through ChartV2Environment) and the TIGmo buttons
    /// (TimoChart). Built in code in its plainest form.
    /// </summary>
    public class ChartV2View : DockPanel, IDisposable
    {
        /// <summary>The bar size Trade RS reads today's levels from.</summary>
        public const int LevelMinutes = 5;

        private readonly IChartDataSource _source;
        private readonly PipState _state = new PipState { Kind = ChartKind.Candles, Visible = true };
        private readonly PipChart _chart;
        private readonly TextBox _symbol = new TextBox { Width = 80, CharacterCasing = CharacterCasing.Upper, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly Button _range = new Button { Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 0, 0, 0) };
        private readonly Button _tradeRs = new Button { Content = "Trade RS", Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 0, 0, 0) };
        private readonly Button _cancelRs = new Button { Content = "Cancel RS", Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 0, 0, 0), Visibility = Visibility.Collapsed };
        private readonly Button _timo = new Button { Content = "+TIGmo", Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 0, 0, 0) };
        private readonly Button _timoRs = new Button { Content = "+TIGmo RS", Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(4, 0, 0, 0) };
        private readonly TextBlock _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4, 2, 4, 2) };
        private readonly DispatcherTimer _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// The group of the last pair Trade RS placed; null until one is placed, and replaced by
        /// each later one, so only the newest pair is polled.
        /// </summary>
        private string _group;

        /// <param name="source">Where the bars come from; disposed with the view.</param>
        /// <param name="owner">The WinForms window the TIGmo hooks open their cards over; null for none.</param>
        public ChartV2View(IChartDataSource source, System.Windows.Forms.IWin32Window owner)
        {
            _source = source;
            Owner = owner;
            _chart = new PipChart(source, _state, null, this);
            var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            bar.Children.Add(_symbol);
            bar.Children.Add(_range);
            bar.Children.Add(_tradeRs);
            bar.Children.Add(_cancelRs);
            bar.Children.Add(_timo);
            bar.Children.Add(_timoRs);
            SetDock(bar, Dock.Top);
            Children.Add(bar);
            SetDock(_status, Dock.Bottom);
            Children.Add(_status);
            var area = new Grid { ClipToBounds = true };
            area.Children.Add(_chart);
            // The grid clips the chart, and the chart is told each new size of the area so it can
            // lay itself out.
            area.SizeChanged += (s, e) => _chart.Reposition(e.NewSize);
            Children.Add(area);
            _range.Content = PipMath.LabelOf(_state.Range) + " ▾";
            // A new range menu is built on each click, and the button's label is refreshed when it
            // closes so that it shows whichever range was picked.
            _range.Click += (s, e) =>
            {
                ContextMenu menu = _chart.BuildRangeMenu();
                menu.PlacementTarget = _range;
                menu.Closed += (o, a) => _range.Content = PipMath.LabelOf(_state.Range) + " ▾";
                menu.IsOpen = true;
            };
            _symbol.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) SetSymbol(_symbol.Text); };
            // Enter followed by leaving the box calls SetSymbol twice; the second call returns
            // early because the symbol is unchanged.
            _symbol.LostFocus += (s, e) => SetSymbol(_symbol.Text);
            _tradeRs.Click += (s, e) => TradeRs();
            // The button is only visible after a pair was placed, so _group is set here; with no
            // hook the call does nothing.
            _cancelRs.Click += (s, e) => ChartV2Environment.RsCancel?.Invoke(_group);
            _timo.Click += (s, e) => { if (Symbol.Length > 0) TimoChart.AddToTimo?.Invoke(Symbol, Owner); };
            _timoRs.Click += (s, e) => TimoRs();
            _statusTimer.Tick += (s, e) => ShowRsStatus();
            // The tool buttons are checked only here and on each symbol change, so a hook set
            // later shows its button after the next new symbol.
            ShowTools();
        }

        /// <summary>The window the TIGmo and trading cards open over.</summary>
        public System.Windows.Forms.IWin32Window Owner { get; set; }

        public string Symbol { get; private set; } = "";

        /// <summary>Shows a symbol.</summary>
        public void SetSymbol(string symbol)
        {
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            _symbol.Text = symbol;
            // The box is rewritten even when nothing changed, so " aapl" shows as "AAPL"; the
            // early return avoids reloading the same chart.
            if (symbol == Symbol)
                return;
            Symbol = symbol;
            _chart.SetSymbol(symbol);
            ShowTools();
        }

        /// <summary>The tools show only while the robot has set their hooks.</summary>
        private void ShowTools()
        {
            _tradeRs.Visibility = ChartV2Environment.RsPlace != null ? Visibility.Visible : Visibility.Collapsed;
            _timo.Visibility = TimoChart.AddToTimo != null ? Visibility.Visible : Visibility.Collapsed;
            _timoRs.Visibility = TimoChart.TradeRsWithTimo != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Today's levels of the symbol, then done with them (null when there are none).</summary>
        private void TodaysLevels(Action<SupportResistanceResult?> done)
        {
            if (_source == null || Symbol.Length == 0)
            {
                done(null);
                return;
            }
            string symbol = Symbol;
            // The answer is marshalled to the UI dispatcher, so done always runs on the UI thread
            // and may update controls.
            _source.RequestBars(new BarsRequest { Symbol = symbol, Minutes = LevelMinutes, RowCount = 200 }, result => Dispatcher.BeginInvoke((Action)(() =>
            {
                if (result == null || result.Failed || result.Bars == null || result.Bars.Count == 0)
                {
                    done(null);
                    return;
                }
                // the last session's bars: those within a day of the newest one
                long newest = result.Bars.Max(b => b.TimeT);
                // Example: with the newest bar at 100000, only bars with TimeT above 56800 (twelve
                // hours earlier) are kept. The newest bar always passes, so the list is never
                // empty.
                var today = result.Bars.Where(b => b.TimeT > newest - 12 * 3600).ToList();
                // Levels are searched over the whole kept list, from its first index to its last.
                done(SupportResistance.Find(today, 0, today.Count - 1));
            })));
        }

        private void TradeRs()
        {
            Func<RsTradePlan, string, string> place = ChartV2Environment.RsPlace;
            if (place == null || Symbol.Length == 0)
                return;
            TodaysLevels(levels =>
            {
                if (!levels.HasValue)
                {
                    _status.Text = "No support and resistance for " + Symbol + " yet: today's bars have no range.";
                    return;
                }
                RsTradeDefaults defaults = ChartV2Environment.RsDefaultsSource?.Invoke(Symbol);
                RsTradePlan plan = RsTradePlan.For(Symbol, levels.Value.Support.Price, levels.Value.Resistance.Price, RsEntryMode.AtLevels, defaults);
                // Each placement gets a fresh group, so the buy and short of this plan cancel each
                // other but not the legs of earlier plans.
                string group = RsTradePlan.NewGroup(Symbol);
                string refusal = place(plan, group);
                if (refusal != null)
                {
                    _status.Text = refusal;
                    return;
                }
                // The group is kept only once placement succeeded; a refusal leaves the earlier
                // group and its polling as they were.
                _group = group;
                _cancelRs.Visibility = Visibility.Visible;
                _statusTimer.Start();
                ShowRsStatus();
            });
        }

        private void ShowRsStatus()
        {
            // A null status comes from having no group, from a missing hook or from a group the
            // engine does not know, and it ends polling.
            RsPairStatus status = _group == null ? null : ChartV2Environment.RsStatus?.Invoke(_group);
            if (status == null)
            {
                _statusTimer.Stop();
                _cancelRs.Visibility = Visibility.Collapsed;
                return;
            }
            // Only the non-empty parts are shown, three spaces apart; for example, a footer alone
            // shows as just the footer.
            _status.Text = string.Join("   ", new[] { status.BuyText, status.ShortText, status.Footer }.Where(t => !string.IsNullOrEmpty(t)));
            if (status.Done)
            {
                _statusTimer.Stop();
                _cancelRs.Visibility = Visibility.Collapsed;
            }
        }

        private void TimoRs()
        {
            Action<string, double, double, System.Windows.Forms.IWin32Window> hand = TimoChart.TradeRsWithTimo;
            if (hand == null || Symbol.Length == 0)
                return;
            // The symbol is captured now, so a change of symbol while the bars load does not alter
            // what is handed on.
            string symbol = Symbol;
            TodaysLevels(levels =>
            {
                if (levels.HasValue)
                    hand(symbol, levels.Value.Support.Price, levels.Value.Resistance.Price, Owner);
                else
                    _status.Text = "No support and resistance for " + symbol + " yet.";
            });
        }

        public void Dispose()
        {
            // The timer is stopped first so that no tick polls status while the chart and the
            // source are being disposed.
            _statusTimer.Stop();
            _chart.Dispose();
            _source?.Dispose();
        }
    }
}
