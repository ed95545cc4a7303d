/*
 * Builds and drives the Money Machine's visual plan page, and the switch between it and the slider
 * view. SetMmSettingsView saves the choice, and ApplyMmSettingsView shows one page, hides the
 * other and marks the two segment buttons. BuildMmVisual creates the controls once and keeps them
 * in fields. RefreshMmVisual rewrites those fields from the saved settings, or from a drag preview
 * while a line is being dragged. The plan's price comes from a loaded symbol's bars or an example
 * stock's bars, at the bar the trader picked or the last one. Symbol bars and smart-stop percents
 * arrive through callbacks that refresh the page again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    // The Money Machine's window: the switch between the sliders and the
    // visual plan, and the visual plan itself.
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Gives a segment button the unselected look, a muted foreground on a transparent
        /// background, which MmMarkSegment restores when it turns a button off; callers attach
        /// their own Click.
        /// </summary>
        private Button MmSegment(string text, string tip)
        {
            var button = new Button
            {
                Content = text, Style = (Style)FindResource("FlatButton"),
                FontSize = 11.5, Padding = new Thickness(12, 2, 12, 3),
                Cursor = Cursors.Hand, ToolTip = tip
            };
            // SetResourceReference keeps the brush tied to the resource key, so a theme change
            // repaints the button without rebuilding it.
            button.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            button.Background = System.Windows.Media.Brushes.Transparent;
            return button;
        }

        /// <summary>
        /// The choice is stored in the settings singleton and saved before the view is applied, so
        /// it persists even if applying it fails.
        /// </summary>
        private void SetMmSettingsView(string view)
        {
            BrokeragePlusV2Settings.Instance.MmSettingsView = view;
            if (MmViewClassic == view)
            {
                // Choosing the sliders means opening them.
                BrokeragePlusV2Settings.Instance.MmSectionsOpen = true;
            }
            BrokeragePlusV2Settings.Instance.Save();
            ApplyMmSettingsView();
        }

        /// <summary>
        /// Each control is checked for null because this can run before BuildMmVisual or the slider
        /// page has created it.
        /// </summary>
        private void ApplyMmSettingsView()
        {
            bool visual = MmVisualOn;
            if (_mmIntentRow != null)
            {
                _mmIntentRow.Visibility = visual ? Visibility.Collapsed : Visibility.Visible;
            }
            if (_mmVisualScroll != null)
            {
                _mmVisualScroll.Visibility = visual ? Visibility.Visible : Visibility.Collapsed;
            }
            if (visual)
            {
                // The classic branch does not set _mmSettingsScroll here; it calls
                // ApplySectionsOpen and reloads the session settings instead.
                if (_mmSettingsScroll != null)
                {
                    // A single page is one instrument: the sliders stay behind
                    // the switch, unchanged, until it is switched back.
                    _mmSettingsScroll.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                ApplySectionsOpen();
                LoadSessionSettings();
            }
            // Both buttons are marked on every call, so exactly one of them looks selected.
            MmMarkSegment(_mmViewVisualButton, visual);
            MmMarkSegment(_mmViewClassicButton, !visual);
            if (visual)
            {
                // Only the visual page is refreshed here; RefreshMmVisual would return early
                // anyway when the visual view is off.
                RefreshMmVisual();
            }
            MmFitLayout(true);
            // The MmHeroShowing check stops a second hero from opening over one already on screen.
            if (visual && !BrokeragePlusV2Settings.Instance.MmHeroSeen && !MmHeroShowing)
            {
                // Once, to a trader who has not seen it yet.
                ShowMmHero();
            }
        }

        /// <summary>
        /// A null button is ignored, so this is safe to call before the segment buttons exist.
        /// </summary>
        private void MmMarkSegment(Button button, bool on)
        {
            if (button == null)
            {
                return;
            }
            button.FontWeight = on ? FontWeights.SemiBold : FontWeights.Normal;
            if (on)
            {
                button.SetResourceReference(Control.BackgroundProperty, "AccentBrushSoft");
                button.SetResourceReference(Control.ForegroundProperty, "AccentBrush");
            }
            else
            {
                button.Background = System.Windows.Media.Brushes.Transparent;
                button.SetResourceReference(Control.ForegroundProperty, "TextMutedBrush");
            }
        }

        #region Visual view

        /// <summary>
        /// Creates the page top to bottom into fields that RefreshMmVisual fills later, and returns
        /// the outer ScrollViewer. When _paneMoneyMachine exists, it is also handed the chart grid,
        /// the scroller and MmOutsidePlan.
        /// </summary>
        private FrameworkElement BuildMmVisual()
        {
            _mmVisualRoot = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };

            _mmVisHeader = new DockPanel { LastChildFill = true };
            _mmVisualRoot.Children.Add(_mmVisHeader);

            // The headline, with Start on its right-hand end.
            var headlineRow = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 10, 0, 0) };
            // Start is added to the DockPanel before the text column and docked right; with
            // LastChildFill the text column, added last, takes the remaining width.
            _mmVisStart = new Button
            {
                Style = (Style)FindResource("FlatButton"), FontSize = 13.5, FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(20, 7, 20, 8), VerticalAlignment = VerticalAlignment.Center, Cursor = Cursors.Hand,
                Margin = new Thickness(12, 0, 0, 0)
            };
            _mmVisStart.SetResourceReference(Control.BackgroundProperty, "AccentBrush");
            _mmVisStart.SetResourceReference(Control.ForegroundProperty, "BgBrush");
            // The automation id lets UI automation find the Start button by a fixed name.
            AutomationProperties.SetAutomationId(_mmVisStart, "MmPlanStart");
            _mmVisStart.Click += (s, e) => MmPlanStart();
            DockPanel.SetDock(_mmVisStart, Dock.Right);
            headlineRow.Children.Add(_mmVisStart);
            var words = new StackPanel();
            _mmVisHeadline = new TextBlock { FontSize = 22, TextWrapping = TextWrapping.Wrap };
            _mmVisHeadline.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            words.Children.Add(_mmVisHeadline);
            _mmVisSizeLine = new TextBlock
            {
                FontSize = CaptionRow, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0),
                Cursor = Cursors.Hand, ToolTip = "Tap to change how much goes into each trade."
            };
            _mmVisSizeLine.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            // Marking the event handled stops the click from bubbling to the page's own mouse
            // handlers.
            _mmVisSizeLine.MouseLeftButtonUp += (s, e) => { e.Handled = true; MmVisOpenTarget("size", _mmVisSizeLine); };
            words.Children.Add(_mmVisSizeLine);
            // The size is stored with the invariant culture, so the saved text does not depend on
            // the user's locale. The toast reads the settings again after the writes, so it
            // describes the new size.
            _mmVisSizeAsk = MmAmountBox(this, "", null, n =>
            {
                if (GuiEnvironment.MMPositionSizing.DollarAmount == Ver2MoneyMachineSettingsOrDefaults.PositionSizingMode)
                {
                    MmVisSetField("PositionSizingMode", OffsetDollars);
                }
                MmVisSetField("PositionSize", n.ToString(CultureInfo.InvariantCulture));
                var settings = Ver2MoneyMachineSettingsOrDefaults;
                MmVisToast(MmVisPlan(settings).SizeSaid(MmHeroSizeWords(settings)) + " Tap it any time to change it.");
            }, "Set");
            _mmVisSizeAsk.Margin = new Thickness(0, 6, 0, 0);
            words.Children.Add(_mmVisSizeAsk);
            headlineRow.Children.Add(words);
            _mmVisualRoot.Children.Add(headlineRow);

            // Four tiles and nothing else: the chart is where the detail goes.
            _mmVisTiles = new UniformGrid { Rows = 1, Columns = 4, Margin = new Thickness(-5, 12, -5, 0) };
            _mmVisualRoot.Children.Add(_mmVisTiles);

            // The symbol line: its own row, above the chart.
            var symbolRow = new DockPanel { Margin = new Thickness(0, 16, 0, 4), LastChildFill = true };
            // The stock list is docked right and added before the note, so the note takes the rest
            // of the row and trims with an ellipsis when short of room.
            _mmVisStocks = new WrapPanel();
            DockPanel.SetDock(_mmVisStocks, Dock.Right);
            symbolRow.Children.Add(_mmVisStocks);
            _mmVisSmartNote = new TextBlock
            {
                FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            _mmVisSmartNote.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            symbolRow.Children.Add(_mmVisSmartNote);
            _mmVisualRoot.Children.Add(symbolRow);

            // Candles and the risk lines share one box; the RiskLayerChart on
            // top of the candles is the input surface.
            _mmVisCandles = new FocusCandleChart { ShowValueArea = false, LastPriceNeutral = true };
            // The risk chart is added to the grid after the candles, so it is drawn on top and
            // hit-tested first; Host ties it to the candle chart's scale.
            _mmVisChart = new RiskLayerChart { Host = _mmVisCandles };
            // Dragging previews, letting go confirms, and a cancelled drag
            // drops the preview.
            _mmVisChart.LineDragging += (line, value) => MmVisDrag(line, value, false);
            _mmVisChart.LineDragged += (line, value) => MmVisDrag(line, value, true);
            // Clearing both preview fields makes the next refresh fall back to the saved settings
            // and drop the custom level.
            _mmVisChart.DragCancelled += () =>
            {
                _mmVisPreview = null;
                _mmVisPreviewLevel = null;
                RefreshMmVisual();
            };
            _mmVisChart.LineTapped += line => MmVisEditLine(line.Key, _mmVisChart);
            _mmVisChart.Nudge += MmVisNudge;
            _mmVisChart.UndoRequested += MmVisUndo;
            var graph = new Grid { Height = 300 };
            if (_paneMoneyMachine != null)
            {
                _paneMoneyMachine.Chart = graph;
            }
            graph.Children.Add(_mmVisCandles);
            graph.Children.Add(_mmVisChart);
            // A click on the bars moves where the plan picks from. The lines
            // answer first, so a drag on a line is not also a pick. Recorded at
            // the press and read at the release, so that a pan or a line drag
            // does not move the pick.
            Point? miniClick = null;
            // The press is measured against the candle chart, the same element used for the
            // release and for LastScale.
            graph.PreviewMouseLeftButtonDown += (o, e) => miniClick = e.GetPosition(_mmVisCandles);
            graph.PreviewMouseLeftButtonUp += (o, e) =>
            {
                var pressed = miniClick;
                // The stored press is cleared first, so a release with no matching press, or a
                // second release, does nothing.
                miniClick = null;
                if (pressed == null)
                {
                    return;
                }
                var released = e.GetPosition(_mmVisCandles);
                // A move of more than 3 units counts as a pan or drag, not a pick. Example: a
                // press at (100,50) and a release at (102,51) differ by about 2.24, so that is a
                // click. A release over a risk line is left to the line.
                if ((released - pressed.Value).Length > 3 || _mmVisChart.IsOverLine(e.GetPosition(_mmVisChart)))
                {
                    return;
                }
                var scale = _mmVisCandles.LastScale;
                // Guards against an unmeasured chart, a click outside the plot and a zero slot
                // width, which would make the division below meaningless.
                if (!scale.Valid || released.X < 0 || released.X > scale.PlotWidth || scale.Slot <= 0)
                {
                    return;
                }
                // Example: X0 = 10, Slot = 6, First = 20 and a release at X = 40 give floor(30 /
                // 6) + 20 = bar 25.
                int bar = (int)Math.Floor((released.X - scale.X0) / scale.Slot) + scale.First;
                MmVisPickEntry(bar);
            };
            _mmVisualRoot.Children.Add(graph);

            _mmVisCaps = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            _mmVisualRoot.Children.Add(_mmVisCaps);

            _mmVisWave = new TextBlock
            {
                FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0),
                Visibility = Visibility.Collapsed
            };
            _mmVisWave.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            _mmVisualRoot.Children.Add(_mmVisWave);

            _mmVisToastText = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
            _mmVisToastText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            _mmVisToast = new Border
            {
                Child = _mmVisToastText, Padding = new Thickness(10, 5, 10, 6), CornerRadius = new CornerRadius(5),
                BorderThickness = new Thickness(1), Margin = new Thickness(0, 6, 0, 0),
                Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Left
            };
            _mmVisToast.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            _mmVisToast.SetResourceReference(Border.BorderBrushProperty, "AccentBrushBorder");
            _mmVisualRoot.Children.Add(_mmVisToast);
            // The tick stops the timer, so each toast hides once, 2.6 seconds after it was last
            // shown.
            _mmVisToastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.6) };
            _mmVisToastTimer.Tick += (s, e) => { _mmVisToastTimer.Stop(); _mmVisToast.Visibility = Visibility.Collapsed; };

            // The page is its own height, up to OrdersCardsAt.
            _mmVisualScroll = new ScrollViewer
            {
                Content = _mmVisualRoot,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                MaxHeight = OrdersCardsAt
            };
            if (_paneMoneyMachine != null)
            {
                _paneMoneyMachine.Scroll = _mmVisualScroll;
                _paneMoneyMachine.ScrollContent = _mmVisualRoot;
                _paneMoneyMachine.Outside = MmOutsidePlan;
            }
            // Warm the gainers in the background, without holding up this screen.
            Dispatcher.BeginInvoke(new Action(() => MmGainers.Warm(Dispatcher, null)),
                DispatcherPriority.Background);
            return _mmVisualScroll;
        }

        /// <summary>
        /// A text link in the accent colour; the event is marked handled before the action runs, so
        /// parent handlers do not also see the click.
        /// </summary>
        private TextBlock MmLink(string text, string tip, Action click)
        {
            var link = new TextBlock
            {
                Text = text, FontSize = 11.5, Cursor = Cursors.Hand, ToolTip = tip,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            link.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            link.MouseLeftButtonUp += (s, e) => { e.Handled = true; click(); };
            return link;
        }

        /// <summary>
        /// Nothing is shown before the page is built or for empty text. Stop then Start restarts
        /// the countdown, so a newer toast gets the full 2.6 seconds.
        /// </summary>
        private void MmVisToast(string text)
        {
            if (_mmVisToast == null || string.IsNullOrEmpty(text))
            {
                return;
            }
            _mmVisToastText.Text = text;
            _mmVisToast.Visibility = Visibility.Visible;
            _mmVisToastTimer.Stop();
            _mmVisToastTimer.Start();
        }

        private MmRiskExample.Stock MmVisStock => MmRiskExample.Find(_mmVisStock);

        /// <summary>
        /// Any direction other than "Short", including null settings, counts as long.
        /// </summary>
        private bool MmVisIsLong(MoneyMachineSettingsClass s) => "Short" != s?.TradeDirection;

        /// <summary>
        /// Both conditions are needed: bars are kept only after a successful load, and the price is
        /// set only in that same branch.
        /// </summary>
        private bool MmVisOnSymbol => _mmVisSymbolBars != null && _mmVisSymbolPrice > 0;

        /// <summary>
        /// The direction comes from the saved settings, not a drag preview. A negative bar is
        /// ignored. The last bar, or anything past it, clears the pick and returns to "from now":
        /// with 78 bars, a pick of 77 or more clears it, while 76 is kept.
        /// </summary>
        private void MmVisPickEntry(int bar)
        {
            var bars = MmVisBars(MmVisIsLong(Ver2MoneyMachineSettingsOrDefaults));
            if (bar < 0)
            {
                return;
            }
            if (bar >= bars.Count - 1)
            {
                _mmVisEntryPick = null;
                RefreshMmVisual();
                MmVisToast("Back to now: this is the plan from where the stock is.");
                return;
            }
            _mmVisEntryPick = bar;
            RefreshMmVisual();
            // The toast quotes the picked bar's close; the plan's entry price comes from
            // MmVisEntryAt and can differ when the entry mode uses a limit offset.
            MmVisToast("The robot buys at " + MmVisPx((decimal)bars[bar].Close) + " on the " + bars[bar].Time.ToString("H:mm") + " candle. Here's how that trade would have gone.");
        }

        // What the chart covers: the loaded symbol's bars, or the example's.
        private List<FocusCandle> MmVisBars(bool isLong)
        {
            if (!MmVisOnSymbol)
            {
                // Without a loaded symbol, the example's bars are generated for the chosen
                // direction, starting at 9:30 today.
                return MmRiskExample.Bars(MmVisStock, isLong, DateTime.Today.AddHours(9.5));
            }
            return _mmVisSymbolBars;
        }

        // The bar the signal is taken from: the picked one, or the last one
        // for the plan from right now.
        private int MmVisEntryIndex(int count)
        {
            if (MmVisFromNow)
            {
                // "From now" is the last bar, or 0 when there are no bars.
                return Math.Max(0, count - 1);
            }
            // A pick is clamped to count − 2, so at least one bar follows it for a fill. Example:
            // count 78 and a pick of 90 give 76; count 1 gives 0.
            return Math.Max(0, Math.Min(count - 2, _mmVisEntryPick.Value));
        }

        private bool MmVisFromNow => !_mmVisEntryPick.HasValue;

        // The price the trade starts from, on whichever bars the window is showing.
        private decimal MmVisPrice
        {
            get
            {
                // During a drag, the preview's direction decides which bars and entry are used;
                // with no bars at all, the example stock's own price is the fallback.
                bool isLong = MmVisIsLong(_mmVisPreview ?? Ver2MoneyMachineSettingsOrDefaults);
                var bars = MmVisBars(isLong);
                if (bars.Count != 0)
                {
                    return MmVisEntry(bars, isLong).Price;
                }
                return MmVisStock.Price;
            }
        }

        private static MmEntryMode MmVisMode
        {
            get
            {
                var settings = BrokeragePlusV2Settings.Instance;
                // A stored mode name that does not parse, such as an empty one, falls back to a
                // mode derived from the entry order type and limit offset settings.
                if (Enum.TryParse(settings.MmEntryMode, out MmEntryMode mode))
                {
                    return mode;
                }
                return MmEntryModes.ModeOf(settings.MmEntryOrderType, settings.MmEntryLimitOffset, settings.MmEntryLimitOffsetIsPercent);
            }
        }

        private MmVisEntryInfo MmVisEntry(List<FocusCandle> bars, bool isLong)
        {
            return MmVisEntryAt(bars, isLong, MmVisEntryIndex(bars.Count));
        }

        // Where the entry order would go for the signal bar, and the bar it
        // would have filled on.
        private MmVisEntryInfo MmVisEntryAt(List<FocusCandle> bars, bool isLong, int signal)
        {
            // Low and high cover only bars 0 through the signal bar, so the entry terms see
            // nothing after the signal.
            var candle = bars[signal];
            double low = double.MaxValue;
            double high = double.MinValue;
            for (int i = 0; i <= signal; i++)
            {
                low = Math.Min(low, bars[i].Low);
                high = Math.Max(high, bars[i].High);
            }
            double open = bars[0].Open;
            // Example: an open of 10, a low of 9.8, a high of 10.6 and a close of 10.4 give a
            // change of 4% and a position in range of 75%. A zero open or a flat range leaves that
            // value null.
            var context = new MmEntryModes.Context
            {
                ChangeFromOpenPercent = open > 0 ? (decimal)((candle.Close - open) / open * 100) : (decimal?)null,
                PositionInRange = high > low ? (decimal)((candle.Close - low) / (high - low) * 100) : (decimal?)null,
                MinutesSinceOpen = (int)(candle.Time - bars[0].Time).TotalMinutes
            };
            var terms = MmEntryModes.For(MmVisMode, context, isLong);
            // The close is rounded to cents before the limit price is worked out from it.
            decimal close = Math.Round((decimal)candle.Close, 2);
            decimal price = MmEntryModes.LimitPrice(terms, close, isLong);
            // A market entry fills on the signal bar. Otherwise the wait is counted in five-minute
            // bars, at least one: a 12-minute wait gives 12 / 5 = 2 bars, and 0 minutes gives 1.
            int fill = terms.Market
                ? signal
                : MmRiskReplay.FillBar(bars.Select(b => b.High).ToList(), bars.Select(b => b.Low).ToList(),
                    signal, price, isLong, Math.Max(1, terms.WaitMinutes / 5));
            return new MmVisEntryInfo { Signal = signal, Fill = fill, Price = price, Terms = terms };
        }

        private void MmVisSetMode(MmEntryMode mode)
        {
            // Terms are built with no context and as long, only to read the mode's order type,
            // offset and wait.
            var terms = MmEntryModes.For(mode, null, true);
            BrokeragePlusV2Settings.Instance.MmEntryMode = mode.ToString();
            BrokeragePlusV2Settings.Instance.Save();
            if (_mmOrderType != null)
            {
                // _mmLoading stays set while the slider controls are written, and is cleared
                // before ApplyMoneyMachineEntrySettings runs.
                _mmLoading = true;
                _mmOrderType.SelectedItem = terms.Market ? "Market" : "Limit";
                if (!terms.Market)
                {
                    _mmOffset.Text = terms.OffsetPercent.ToString("0.##", CultureInfo.CurrentCulture);
                    _mmOffsetUnits.SelectedItem = OffsetPercent;
                    // The wait is stored in seconds with a one-minute floor: 3 minutes gives 180,
                    // and 0 gives 60.
                    _mmActiveSeconds.Text = (Math.Max(1, terms.WaitMinutes) * 60).ToString(CultureInfo.CurrentCulture);
                }
                _mmLoading = false;
                ApplyMoneyMachineEntrySettings();
            }
            var row = MmEntryModes.RowFor(mode);
            MmVisToast(row.Sign + " · " + row.Name + ": " + row.Promise + ".");
        }

        private void MmVisLoadSymbol(string typed)
        {
            // Input that does not clean to a symbol leaves every field unchanged and only shows a
            // toast.
            string symbol = MmRiskExample.CleanSymbol(typed);
            if (symbol == null)
            {
                MmVisToast("That doesn't look like a symbol.");
                return;
            }
            BrokeragePlusV2Settings.Instance.MmExampleSymbol = symbol;
            BrokeragePlusV2Settings.Instance.Save();
            _mmVisSymbol = symbol;
            _mmVisSymbolBars = null;
            _mmVisEntryPick = null;
            _mmVisSymbolAsked = true;
            // Each request takes a new number; the callback compares against it, and later loads
            // or MmVisUseExample bump the counter, so older answers are dropped.
            int request = ++_mmVisSymbolRequest;
            if (_robot == null)
            {
                _mmVisSymbolNote = "Not connected yet - showing the example until " + symbol + "'s bars can be asked for.";
                // Resetting the asked flag lets MmVisPlan ask again once _robot is set.
                _mmVisSymbolAsked = false;
                RefreshMmVisual();
                return;
            }
            _mmVisSymbolNote = "Loading " + symbol + "…";
            RefreshMmVisual();
            try
            {
                _robot.RequestCandles(symbol, 5, 160, false, candles =>
                {
                    // A later symbol or example has taken over since this was asked.
                    if (request != _mmVisSymbolRequest)
                    {
                        return;
                    }
                    // A null list, or one that ChooseWindow rejects, falls back to the example.
                    // Otherwise the bars before first are dropped, and entry indexes the trimmed
                    // list.
                    if (candles == null || !MmRiskExample.ChooseWindow(candles.Count, 78, out int first, out int entry))
                    {
                        _mmVisSymbolNote = "No bars for " + symbol + " right now - showing the example instead.";
                        _mmVisSymbolBars = null;
                    }
                    else
                    {
                        _mmVisSymbolBars = candles.Skip(first).ToList();
                        _mmVisSymbolEntry = entry;
                        _mmVisSymbolPrice = Math.Round((decimal)_mmVisSymbolBars[entry].Close, 2);
                        _mmVisSymbolNote = "";
                        MmVisToast(symbol + ": its last session, and where the robot's lines would have been. Drag any of them.");
                    }
                    RefreshMmVisual();
                });
            }
            catch (Exception)
            {
                // The asked flag stays true here, so MmVisPlan does not retry this symbol by
                // itself.
                _mmVisSymbolNote = "Couldn't ask for " + symbol + "'s bars - showing the example instead.";
                RefreshMmVisual();
            }
        }

        /// <summary>
        /// Clears the symbol and bumps the request number so a pending answer is dropped. It does
        /// not refresh the page; the caller does that.
        /// </summary>
        private void MmVisUseExample(string key)
        {
            _mmVisStock = key;
            _mmVisEntryPick = null;
            _mmVisSymbol = null;
            _mmVisSymbolBars = null;
            _mmVisSymbolNote = "";
            _mmVisSymbolRequest++;
            BrokeragePlusV2Settings.Instance.MmExampleSymbol = "";
            BrokeragePlusV2Settings.Instance.Save();
        }

        // The smart stop in dollars at the plan's price, asked for once per
        // symbol; null until it has answered.
        private decimal? MmVisSmartStopDollars()
        {
            string symbol = MmVisOnSymbol ? _mmVisSymbol : MmVisStock.LikeSymbol;
            // A null entry is stored before fetching, so later refreshes find the key and do not
            // ask again while the answer is pending.
            if (!_mmVisSmartPercent.TryGetValue(symbol, out var cached))
            {
                _mmVisSmartPercent[symbol] = null;
                try
                {
                    SmartStopLookup.FetchPercent(Dispatcher, symbol, answer =>
                    {
                        // The answer is stored before the refresh, so the refresh reads it from
                        // the cache instead of fetching again.
                        _mmVisSmartPercent[symbol] = answer;
                        RefreshMmVisual();
                    }, 6);
                }
                catch (Exception)
                {
                }
                // If FetchPercent throws, the entry stays null and this symbol keeps returning
                // null.
                return null;
            }
            if (!cached.HasValue)
            {
                return null;
            }
            // Example: a plan price of 50 and a cached 2.5 percent give a stop of 1.25 dollars.
            return Math.Round(MmVisPrice * (decimal)cached.Value / 100, 2);
        }

        // The plan the window shows, for the symbol or the example.
        private MmRiskPlan MmVisPlan(MoneyMachineSettingsClass s)
        {
            // A symbol remembered before the connection was up is asked for
            // once here.
            if (_mmVisSymbol != null && !_mmVisSymbolAsked && _robot != null)
            {
                // The flag is set first so repeated refreshes queue only one load. The load is
                // deferred through the dispatcher, because MmVisLoadSymbol itself calls
                // RefreshMmVisual; it runs only if the symbol is unchanged by then.
                _mmVisSymbolAsked = true;
                var remembered = _mmVisSymbol;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (remembered == _mmVisSymbol)
                    {
                        MmVisLoadSymbol(remembered);
                    }
                }));
            }
            var settings = BrokeragePlusV2Settings.Instance;
            decimal price = MmVisPrice;
            // A loaded symbol gets a typical spread for its price, while an example stock carries
            // its own spread.
            decimal spread = MmVisOnSymbol ? MmRiskExample.TypicalSpread(price) : MmVisStock.Spread;
            return MmRiskPlan.For(s, price, MmVisIsLong(s), MmVisSmartStopDollars(),
                settings.MmMaxStopPercent, spread, settings.MmEntryMaxSpreadDollars, settings.MmEntryMaxSpreadPercent);
        }

        private void RefreshMmVisual()
        {
            // Nothing is written before the page is built or while the sliders are showing.
            if (_mmVisualRoot == null || !MmVisualOn)
            {
                return;
            }
            // A drag preview takes the place of the saved settings, so every part of the page
            // shows the dragged values.
            var s = _mmVisPreview ?? Ver2MoneyMachineSettingsOrDefaults;
            // While a line is being dragged, its level reads as custom.
            var map = MmSources();
            if (_mmVisPreviewLevel.HasValue)
            {
                map.SetCustom(_mmVisPreviewLevel.Value);
            }
            // The plan is worked out once and passed to each writer, so the headline, tiles,
            // stocks and chart agree on the same numbers.
            var plan = MmVisPlan(s);
            MmVisWriteHeader(s);
            MmVisWriteHeadline(s, plan, map);
            MmVisWriteTiles(s, plan, map);
            MmVisWriteStocks(s, plan);
            MmVisWriteChart(s, plan, map);
            MmVisWriteCaps(s);
            // The wave line is shown and filled only when the settings use the trade wave.
            _mmVisWave.Visibility = s.UseTradeWave ? Visibility.Visible : Visibility.Collapsed;
            if (s.UseTradeWave)
            {
                _mmVisWave.Text = "TI Wave " + TradeWavePlan.Summary(s)
                    + " · only its exits run, plus the stop and the max loss";
            }
        }

        #endregion
    }
}
