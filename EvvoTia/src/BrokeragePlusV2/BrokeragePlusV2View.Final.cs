using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The ticker strategies, the chart flatten watch, the strategies grid's minimum widths and
    /// the fill actions: the session's fills, counted in the summary beside their button and
    /// listed in a floating window the button opens and closes.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// The built-in ticker strategies under the keys ActiveTickerStrategies hands out, each
        /// asking for the bullish and bearish alert its name says: running up / down in the last
        /// minutes (15Min), new highs and lows of the day (Daily), of the last 52 weeks (52Week),
        /// and of the pre-market and post-market sessions.
        /// </summary>
        private static readonly Dictionary<string, TickerStrategyInfo> TickerStrategies = new Dictionary<string, TickerStrategyInfo>
        {
            { "15Min", new TickerStrategyInfo { BullishCode = "RUN", BearishCode = "RDN", ExtraParams = "", BullishLabel = "Running up", BearishLabel = "Running down" } },
            { "Daily", new TickerStrategyInfo { BullishCode = "NHP", BearishCode = "NLP", ExtraParams = "", BullishLabel = "New high", BearishLabel = "New low" } },
            { "52Week", new TickerStrategyInfo { BullishCode = "NH52", BearishCode = "NL52", ExtraParams = "", BullishLabel = "52-week high", BearishLabel = "52-week low" } },
            { "PreMarket", new TickerStrategyInfo { BullishCode = "NHPre", BearishCode = "NLPre", ExtraParams = "", BullishLabel = "Pre-market high", BearishLabel = "Pre-market low" } },
            { "PostMarket", new TickerStrategyInfo { BullishCode = "NHPost", BearishCode = "NLPost", ExtraParams = "", BullishLabel = "Post-market high", BearishLabel = "Post-market low" } },
            { "Verbose", new TickerStrategyInfo { ExtraParams = "", AlertCodes = "Sh_NHP=on&Sh_NLP=on&Sh_RUN=on&Sh_RDN=on&Sh_HV=on&" } },
        };

        /// <summary>
        /// The label and side of each alert type the Verbose strategy asks for; null for a type
        /// that is neither bullish nor bearish.
        /// </summary>
        private static readonly Dictionary<string, (string Label, bool? IsBullish)> VerboseAlerts = new Dictionary<string, (string Label, bool? IsBullish)>(StringComparer.OrdinalIgnoreCase)
        {
            { "NHP", ("New high", true) },
            { "NLP", ("New low", false) },
            { "RUN", ("Running up", true) },
            { "RDN", ("Running down", false) },
            { "HV", ("High relative volume", null) },
        };

        private bool _watchingChartFlatten;

        /// <summary>
        /// Starts (attach) or stops (detach) watching for flatten requests from the charts. The
        /// framework's charts offer no flatten request (ChartV2Environment carries only the Trade
        /// RS hooks), so there is nothing to follow and the watch is only the view's state.
        /// </summary>
        private void WatchChartFlatten(bool watch)
        {
            _watchingChartFlatten = watch;
        }

        /// <summary>
        /// Gives the strategies grid's number columns the room their two-line headers need at
        /// the current density (70 at the 28 high rows of the default density), except the
        /// columns the user has sized.
        /// </summary>
        private void UpdateStrategiesMinWidths()
        {
            double needs = Math.Round(70.0 * _currentRowHeight / 28);
            foreach (DataGridColumn column in _strategiesRightColumns)
            {
                if (!_strategiesUserSized.Contains(column.Header as string ?? ""))
                    column.MinWidth = needs;
            }
        }

        // ---- fill actions ----

        private void FillActions_Click(object sender, RoutedEventArgs e)
        {
            if (_fillActionsFloating != null)
            {
                CloseFillActions();
                return;
            }
            var window = new FillActionsWindow(Executions);
            System.Windows.Forms.Form host = HostForm;
            if (host != null && !host.IsDisposed)
                new System.Windows.Interop.WindowInteropHelper(window).Owner = host.Handle;
            window.Closed += (s, args) =>
            {
                if (ReferenceEquals(_fillActionsFloating, s)) _fillActionsFloating = null;
                ShowFillActionsState();
            };
            _fillActionsFloating = window;
            window.RefreshTheme();
            window.Show();
            ShowFillActionsState();
        }

        private bool _fillActionsFollowing;

        /// <summary>
        /// Brings the fill actions up to the fills held now (called when the settings are read),
        /// and has the summary follow the fills from then on.
        /// </summary>
        private void LoadFillActions()
        {
            if (!_fillActionsFollowing)
            {
                _fillActionsFollowing = true;
                Executions.CollectionChanged += (s, e) => ShowFillActionsState();
            }
            ShowFillActionsState();
        }

        /// <summary>
        /// Shows the number of fills in the summary, and whether their window is open on the button.
        /// </summary>
        private void ShowFillActionsState()
        {
            int count = Executions.Count;
            if (fillActionsSummary != null)
                fillActionsSummary.Text = count == 1 ? "1 fill" : count.ToString("N0") + " fills";
            if (fillActionsButton != null)
                fillActionsButton.Content = _fillActionsFloating == null ? "Fills" : "Hide fills";
        }

        private void CloseFillActions()
        {
            FillActionsWindow window = _fillActionsFloating;
            _fillActionsFloating = null;
            window?.Close();
        }

        /// <summary>
        /// The floating window of the fill actions: the view's fills, newest as the view orders them.
        /// </summary>
        private sealed class FillActionsWindow : Window
        {
            public FillActionsWindow(IEnumerable<ExecutionRowViewModel> fills)
            {
                Title = "Fills";
                Width = 420;
                Height = 300;
                ShowInTaskbar = false;
                var grid = new DataGrid
                {
                    AutoGenerateColumns = false,
                    IsReadOnly = true,
                    HeadersVisibility = DataGridHeadersVisibility.Column,
                    ItemsSource = fills
                };
                foreach (var column in new[] { new[] { "Time", "FillTimeText" }, new[] { "Side", "Side" }, new[] { "Shares", "SharesText" },
                    new[] { "Symbol", "Symbol" }, new[] { "Price", "PriceText" }, new[] { "Account", "ShownAccountName" } })
                    grid.Columns.Add(new DataGridTextColumn { Header = column[0], Binding = new Binding(column[1]) });
                Content = grid;
            }

            /// <summary>
            /// Takes the current palette.
            /// </summary>
            public void RefreshTheme()
            {
                ThemePalette.Current.ApplyTo(Resources);
                SetResourceReference(BackgroundProperty, "SurfaceBrush");
                SetResourceReference(ForegroundProperty, "TextBrush");
            }
        }
    }
}
