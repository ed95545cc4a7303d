using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : INotifyPropertyChanged
    {
        // ===== Money Machine: the app owns protective stops once it is on =============
        //
        // Every open position without a working stop gets a protective stop at the price
        // `MoneyMachineStopFor` decides. When trailing or profit-taking is configured, the
        // trail is started on it as well. A stop already working on a position is left as it is.

        /// <summary>
        /// Places (or converges) a protective stop for each of the given positions.
        /// </summary>
        private void PlaceMoneyMachineStops(List<Position> positions, MoneyMachineSettingsClass settings, Dictionary<string, double> smartStopDollars)
        {
            int placed = 0;
            int protectedAlready = 0;
            int trailing = 0;
            foreach (Position position in positions)
            {
                // Positions that already have a working stop are skipped. Their stop is not moved,
                // and trailing is not started on them.
                if (0 != _robot.WorkingStops(position).Count)
                {
                    protectedAlready++;  // already has a stop - left exactly as it is
                    continue;
                }

                decimal? stopPrice = MoneyMachineStopFor(position, settings, smartStopDollars);

                // A position with no decided price is counted with the protected ones, so the run
                // note reports it as skipped instead of placed.
                if (null == stopPrice)      // no stop price could be decided
                {
                    protectedAlready++;
                    continue;
                }

                // The share count is the absolute value, so short positions with negative shares
                // still get a positive stop size. The stop is good for the day only.
                _robot.PlaceStop(position, TradeType.Stop, stopPrice.Value, null, Math.Abs(position.Shares), "DAY");
                placed++;

                // Trails the stop and runs the profit-take legs when either is configured.
                bool trails = settings.UseTrailingStop && settings.TrailingStopInitialPercent > 0m;

                // A profit-take leg counts only when both its gain and its size are above zero.
                // The full three-element arrays are still passed below, including any zero legs.
                bool takesProfit = (settings.ProfitTakeGainPercent1 > 0 && settings.ProfitTakeSizePercent1 > 0)
                                || (settings.ProfitTakeGainPercent2 > 0 && settings.ProfitTakeSizePercent2 > 0)
                                || (settings.ProfitTakeGainPercent3 > 0 && settings.ProfitTakeSizePercent3 > 0);

                if (trails || takesProfit)
                {
                    _robot.StartTrailing(position,
                        settings.TrailingStopPriceIncreaseActivationPercent,
                        settings.TrailingStopInitialPercent,
                        new[] { settings.ProfitTakeGainPercent1, settings.ProfitTakeGainPercent2, settings.ProfitTakeGainPercent3 },
                        new[] { settings.ProfitTakeSizePercent1, settings.ProfitTakeSizePercent2, settings.ProfitTakeSizePercent3 });
                    trailing++;
                }
            }

            // The "nothing to manage" line needs at least one skip. An empty list gives placed = 0
            // and skipped = 0, so it falls to the second message, which reports managing 0
            // positions.
            if (0 == placed && 0 < protectedAlready)
                _robot.Note("[Money Machine] Nothing to manage - " + protectedAlready + " position" + (1 == protectedAlready ? " is" : "s are") + " already protected, or had no price to work from.");
            else
                _robot.Note("[Money Machine] Managing " + placed + " position" + (1 == placed ? "" : "s")
                    + " - protective stop placed at " + MoneyMachineStopInWords(settings)
                    + (0 < trailing ? ", trailing " + trailing + " of them once " + settings.TrailingStopPriceIncreaseActivationPercent.ToString("0.##") + "% ahead" : "")
                    + (0 < protectedAlready ? ", " + protectedAlready + " skipped (already protected, or no price to work from)" : "") + ".");
        }

        /// <summary>Where the money machine's stops go, in words - what the run banner says.</summary>
        private static string MoneyMachineStopInWords(MoneyMachineSettingsClass settings)
        {
            string code = settings?.CustomStopFilterCode;
            // A null settings object reads as no custom code and a 0% buffer, so this always
            // returns text.
            decimal bufferPercent = settings?.ForcedPriceDropBufferPercent ?? 0m;

            // A custom stop filter decides per symbol; the buffer percentage covers the
            // symbols it says nothing about.
            if (!string.IsNullOrWhiteSpace(code))
                return code + ", per symbol, in dollars - " + bufferPercent.ToString("0.##") + "% where it says nothing";

            return bufferPercent.ToString("0.##") + "% of the entry price";
        }

        // ===== Market momentum: the card across the top ================================

        private void BuildMomentum()
        {
            if (null == momentumHost)
                return;

            StackPanel content = new StackPanel { MinWidth = 150 };
            content.Children.Add(BuildMomentumHeader());

            content.Children.Add(BuildMomentumBars());

            _momentumCard = new Border
            {
                Height = HeroCardHeight,
                Padding = new Thickness(10, 5, 10, 4),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Center,
                Child = content,
            };
            _momentumCard.SetResourceReference(Border.BackgroundProperty, "BgBrush");
            _momentumCard.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            momentumHost.Child = _momentumCard;

            ApplyMomentumPlacement();
            ApplyMomentumTheme();

            // The handlers are attached after the card is built, and the latest reading is painted
            // straight away, so the card does not have to wait for the next update.
            MomentumFeed.Updated += ShowMomentum;
            MomentumFeed.Empty += ShowMomentumEmpty;
            MomentumFeed.Note += MomentumNote;
            if (null != MomentumFeed.Latest)
                ShowMomentum(MomentumFeed.Latest);
            ApplyMomentumVisible();
        }

        private FrameworkElement BuildMomentumHeader()
        {
            _momentumTitle = new TextBlock
            {
                Text = CardTitle,
                FontSize = TightTitle ? 8.5 : 9.5,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 114,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            _momentumTitle.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            DockPanel.SetDock(_momentumTitle, Dock.Left);

            // The drain bar laid over a faint track of the same size.
            _momentumDrain = new Border
            {
                Width = DrainWidth,
                Height = 3,
                CornerRadius = new CornerRadius(1.5),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            Border drainTrack = new Border
            {
                Width = DrainWidth,
                Height = 3,
                CornerRadius = new CornerRadius(1.5),
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.18,
            };
            drainTrack.SetResourceReference(Border.BackgroundProperty, "TextMutedBrush");

            Grid drain = new Grid { VerticalAlignment = VerticalAlignment.Center };
            drain.Children.Add(drainTrack);
            drain.Children.Add(_momentumDrain);
            DockPanel.SetDock(drain, Dock.Right);

            return new DockPanel { LastChildFill = false, Margin = new Thickness(0, 0, 0, TightTitle ? 1 : 3), Children = { drain, _momentumTitle } };
        }

        private FrameworkElement BuildMomentumBars()
        {
            string[] caption = { "All day", "15 min", "5 min" };

            Grid bars = new Grid();
            for (int i = 0; i < 3; i++)
                bars.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bars.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bars.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            for (int i = 0; i < 3; i++)
            {
                _momentumBars[i] = new MomentumBar();
                FrameworkElement bar = BuildMomentumSplit(_momentumBars[i]);
                bar.Margin = new Thickness(0 == i ? 0 : 3.5, 0, 2 == i ? 0 : 3.5, 0);
                Grid.SetRow(bar, 0);
                Grid.SetColumn(bar, i);
                bars.Children.Add(bar);

                if (ShowsCaptions)
                {
                    TextBlock label = new TextBlock { Text = caption[i], FontSize = 8.5, Margin = new Thickness(0, 2, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
                    label.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                    Grid.SetRow(label, 1);
                    Grid.SetColumn(label, i);
                    bars.Children.Add(label);
                }
            }

            return bars;
        }

        private FrameworkElement BuildMomentumSplit(MomentumBar bar)
        {
            bar.Bullish = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            bar.Bearish = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };

            bar.Winning = new Border { CornerRadius = new CornerRadius(2, 2, 0, 0) };
            bar.Winning.SetResourceReference(Border.BackgroundProperty, "GainBrush");
            Grid.SetRow(bar.Winning, 0);

            bar.Losing = new Border { CornerRadius = new CornerRadius(0, 0, 2, 2) };
            bar.Losing.SetResourceReference(Border.BackgroundProperty, "LossBrush");
            Grid.SetRow(bar.Losing, 1);

            // The percentage sits inside its own half, in white over the saturated fill.
            bar.Top = BarNumber();
            Grid.SetRow(bar.Top, 0);

            bar.Bottom = BarNumber();
            Grid.SetRow(bar.Bottom, 1);

            Grid split = new Grid { Height = BarHeight, UseLayoutRounding = true, RowDefinitions = { bar.Bullish, bar.Bearish } };
            split.Children.Add(bar.Winning);
            split.Children.Add(bar.Losing);
            split.Children.Add(bar.Top);
            split.Children.Add(bar.Bottom);
            return split;
        }

        private static TextBlock BarNumber()
        {
            TextBlock number = new TextBlock
            {
                Text = "--",
                FontSize = 8.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
                Margin = new Thickness(0, 0, 0, 1),
            };

            // Display formatting with ClearType keeps the small text crisp over the fill.
            TextOptions.SetTextFormattingMode(number, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(number, TextRenderingMode.ClearType);
            return number;
        }

        /// <summary>Full-strength bar fills on a light theme, dimmed on a dark one.</summary>
        private void ApplyMomentumTheme()
        {
            double heat = ThemePalette.Current?.IsLight == true ? 1.0 : HeatOnDark;
            foreach (MomentumBar bar in _momentumBars)
                if (null != bar)
                {
                    if (null != bar.Winning) bar.Winning.Opacity = heat;
                    if (null != bar.Losing) bar.Losing.Opacity = heat;
                }
        }

        private void ShowMomentumCard(bool show)
        {
            BrokeragePlusV2Settings.Instance.ShowMarketMomentum = show;
            BrokeragePlusV2Settings.Instance.Save();
            ApplyMomentumVisible();
        }

        /// <summary>
        /// Places the card for the account bar's orientation: along the bottom when the bar is
        /// vertical, beside it otherwise.
        /// </summary>
        private void ApplyMomentumPlacement()
        {
            if (null == momentumHost)
                return;

            bool bottom = AccountBarIsVertical;

            // Row 2 spanning three columns is the bottom strip; row 1, column 1 is beside the bar.
            // The grip spans two rows in the bottom layout so it reaches the card.
            Grid.SetRow(momentumHost, bottom ? 2 : 1);
            Grid.SetColumn(momentumHost, !bottom ? 1 : 0);
            Grid.SetColumnSpan(momentumHost, bottom ? 3 : 1);
            momentumHost.HorizontalAlignment = HorizontalAlignment.Stretch;
            momentumHost.VerticalAlignment = bottom ? VerticalAlignment.Bottom : VerticalAlignment.Center;

            momentumHost.Margin = bottom ? new Thickness(6, 0, 6, 10) : new Thickness(10, 0, 6, 0);

            Grid.SetRowSpan(heroResizeGrip, bottom ? 2 : 1);
        }

        /// <summary>
        /// Shows the card when the setting is on and the scale is not below the point where it
        /// leaves, scales it, tells the feed whether it is wanted, and starts or stops the drain.
        /// </summary>
        private void ApplyMomentumVisible()
        {
            if (null == momentumHost)
                return;

            bool wanted = BrokeragePlusV2Settings.Instance.ShowMarketMomentum;
            double scale = _heroScaleValue;
            // The card leaves below the MomentumLeavesBelow scale even when the setting is on. The
            // feed is told it is unwanted in that case too, so it can stop fetching.
            bool shown = wanted && scale >= MomentumLeavesBelow;
            momentumHost.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;

            // The size is applied as a layout transform rather than a width.
            momentumHost.LayoutTransform = shown && Math.Abs(scale - 1d) > 0.001
                ? new ScaleTransform(scale, scale)
                : Transform.Identity;

            // The note is written only when the shown state changes, so repeated calls do not fill
            // the log.
            if (_saidMomentumShown != shown)
            {
                _saidMomentumShown = shown;
                MomentumNote("[Momentum] card " + (shown ? "shown" : "hidden") + " - setting " + (wanted ? "on" : "off")
                    + ", account bar scale " + scale.ToString("0.##")
                    + (wanted && scale < MomentumLeavesBelow ? " (below " + MomentumLeavesBelow.ToString("0.##") + ", so the card leaves)" : ""));
            }

            MomentumFeed.Want(this, shown, _robot?.ConnectionMaster);

            if (shown)
                StartMomentumDrain();
            else
            {
                // Hiding clears the drain animation and the stale timer so neither keeps running
                // for a collapsed card.
                _momentumDrain?.BeginAnimation(FrameworkElement.WidthProperty, null);
                StopMomentumStaleTimer();
            }
        }

        // ===== Market momentum: answering the feed =====================================

        /// <summary>
        /// Feed notes go to the engine's note log. Until an engine is attached they are held,
        /// up to a cap.
        /// </summary>
        private void MomentumNote(string text)
        {
            BrokeragePlusV2Engine owner = _robot;
            if (null != owner)
            {
                owner.Note(text);
                return;
            }

            // The held list is locked because feed notes may arrive off the UI thread. Once the
            // cap is reached, later notes are dropped rather than replacing earlier ones, so the
            // oldest lines are the ones kept.
            lock (_momentumNotesHeld)
            {
                if (MomentumNotesHeldCap <= _momentumNotesHeld.Count)
                    return;

                _momentumNotesHeld.Add(text);
            }
        }

        /// <summary>
        /// Writes what <see cref="MomentumNote"/> held to the engine's log, under one heading line.
        /// </summary>
        internal void FlushMomentumNotes()
        {
            BrokeragePlusV2Engine owner = _robot;
            if (null == owner)
                return;

            // The held notes are copied and cleared under the lock, then written outside it, so
            // logging never runs while the lock is held and a note added meanwhile lands in the
            // next flush.
            List<string> held;
            lock (_momentumNotesHeld)
            {
                if (0 == _momentumNotesHeld.Count)
                    return;

                held = new List<string>(_momentumNotesHeld);
                _momentumNotesHeld.Clear();
            }

            owner.Note("[Momentum] " + held.Count + (1 == held.Count ? " line" : " lines") + " written before the engine was attached:");
            foreach (string note in held)
                owner.Note(note);
        }

        /// <summary>
        /// The state the card is in for the given reading: sample, stale when the feed has been
        /// silent or the open market sends no bars, live when the reading is current, otherwise
        /// resuming.
        /// </summary>
        private static MomentumState MomentumStateNow(MarketMomentum reading)
        {
            // Silence is checked before the reading because a feed that stays quiet past the limit
            // is stale whether or not it ever sent anything.
            bool silent = MomentumFeed.SilentSeconds > GoesStale.TotalSeconds;

            if (null == reading)
                return silent ? MomentumState.Stale : MomentumState.NoBarsYet;

            // A sample reading is reported as sample even when the feed is silent, so placeholder
            // figures are never shown as live or stale.
            if (reading.Sample)
                return MomentumState.Sample;

            if (silent)
                return MomentumState.Stale;

            // Answering with no bars while the market is open is stale too.
            if (MomentumFeed.MarketIsOpen && MomentumFeed.WithoutBarsSeconds > GoesStale.TotalSeconds)
                return MomentumState.Stale;

            // Live needs both a reading from the current subscription and an AsOf within the stale
            // limit. A current reading with an old AsOf, or an older subscription's reading, falls
            // through to Resuming.
            if (MomentumFeed.FromCurrentSubscription(reading) && (DateTime.Now - reading.AsOf) <= GoesStale)
                return MomentumState.Live;

            return MomentumState.Resuming;
        }

        /// <summary>
        /// What the card's title and tooltip say for each state.
        /// </summary>
        private void ApplyMomentumFace(MomentumState state, MarketMomentum reading)
        {
            if (null == _momentumTitle)
                return;

            // With no reading, every bar is reset to even halves and "--" so figures from an
            // earlier reading are not left on screen.
            if (null == reading)
                foreach (MomentumBar bull in _momentumBars)
                    Fill(bull, null);

            string as_of = null != reading ? When(reading.AsOf) : "";

            switch (state)
            {
                case MomentumState.NoBarsYet:
                    if (MomentumFeed.EverSubscribed)
                    {
                        _momentumTitle.Text = "no bars yet";
                        SetMomentumTip("The feed is answering and has not sent any figures yet. Outside the session"
                            + " that is ordinary - after midnight Eastern the day's windows are empty until the market"
                            + " produces bars again - and it is not a fault. Figures will appear here as soon as there"
                            + " are any.");
                    }
                    else
                    {
                        _momentumTitle.Text = "waiting for the feed";
                        SetMomentumTip("Nothing has been asked of the server yet, so there is nothing to show. The"
                            + " figures appear as soon as the connection is up. This is not a fault, and nothing made up"
                            + " is drawn here while it waits.");
                    }
                    break;

                case MomentumState.Resuming:
                    _momentumTitle.Text = "last reading " + as_of;
                    SetMomentumTip("The feed is answering, but it has not sent a new reading yet - so these are the"
                        + " last figures it did send, from " + as_of + ". That is what a shut market looks like: the"
                        + " day's windows are empty until there are bars again. Nothing is wrong.");
                    break;

                case MomentumState.Stale:
                    _momentumTitle.Text = null != reading ? "last reading " + as_of : "not updating";

                    string why;
                    if (null != reading)
                        why = MomentumFeed.MarketIsOpen && MomentumFeed.SilentSeconds <= GoesStale.TotalSeconds
                            ? "THE MARKET IS OPEN AND NO BARS ARE COMING. The feed is answering - it is not silent - but"
                              + " nothing it sends has any new highs or lows in it, which cannot be true of" + " a live"
                              + " market. These figures are from " + as_of + "."
                            : "NOTHING FROM THE FEED for over " + GoesStale.TotalMinutes.ToString("0")
                              + " minutes. These figures are from " + as_of + " and are not being updated.";
                    else
                        why = "NOTHING HAS ARRIVED FROM THE FEED, and it has now been quiet for over"
                            + " " + GoesStale.TotalMinutes.ToString("0") + " minutes.";

                    SetMomentumTip(why + " The feed retries on its own; if this stays red, say so.");
                    break;

                default:
                    _momentumTitle.Text = CardTitle;
                    break;
            }
        }

        /// <summary>
        /// The time of a reading, with the day named when it is not today.
        /// </summary>
        private static string When(DateTime at)
        {
            DateTime today = DateTime.Now.Date;

            if (at.Date == today)
                return at.ToString("HH:mm");

            return at.Date == today.AddDays(-1) ? "yesterday " + at.ToString("HH:mm")
                                                : at.ToString("MMM d HH:mm");
        }

        private void SetMomentumTip(string text)
        {
            if (null != _momentumCard)
                _momentumCard.ToolTip = text;
        }

        /// <summary>
        /// A new reading repaints the bars and restarts the drain.
        /// </summary>
        private void ShowMomentum(MarketMomentum reading)
        {
            if (null == reading || null == _momentumCard)
                return;

            // Only the feed's latest reading is painted.
            if (ReferenceEquals(reading, MomentumFeed.Latest))
            {
                Fill(_momentumBars[0], reading.Session);
                Fill(_momentumBars[1], reading.Last15m);
                Fill(_momentumBars[2], reading.Last5m);
            }

            StartMomentumDrain();

            if (!ReferenceEquals(reading, MomentumFeed.Latest))
                return;

            // The tooltip is only written here for live or sample readings; other states keep the
            // tooltip that ApplyMomentumFace just set.
            if (MomentumState.Live == MomentumStateNow(reading) || reading.Sample)
                _momentumCard.ToolTip = (reading.Sample
                    ? "SAMPLE FIGURES - not the market. The momentum endpoint is not live yet, so these are"
                      + " placeholders for laying the card out."
                    : "What share of the market is making new highs against new lows, over the whole regular"
                      + " session, the last fifteen minutes and the last five. Read at " + When(reading.AsOf)
                      + ", market " + (reading.MarketState ?? "unknown") + ".");
        }

        /// <summary>
        /// The server has nothing for a window. Nothing is erased; the drain and header are repainted.
        /// </summary>
        private void ShowMomentumEmpty()
        {
            if (null == _momentumTitle)
                return;

            StartMomentumDrain();
        }

        /// <summary>
        /// Repaints once the feed's silence reaches the stale limit, so the card then shows stale.
        /// </summary>
        private void AskAgainWhenStale()
        {
            StopMomentumStaleTimer();

            // Example: with a 120 s stale limit and 100 s of silence, the timer fires after 21 s,
            // one second past the limit, so the repaint finds the feed stale. The 2 s floor keeps
            // a very short remainder from firing almost at once.
            double remaining = GoesStale.TotalSeconds - MomentumFeed.SilentSeconds;
            if (remaining <= 0)
                return;              // already stale

            // Background priority lets the repaint wait behind input and layout work. Any earlier
            // timer is stopped first so only one is ever pending.
            _momentumStaleTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(Math.Max(2, remaining + 1)),
            };
            _momentumStaleTimer.Tick += (s, e) =>
            {
                StopMomentumStaleTimer();
                StartMomentumDrain();
            };
            _momentumStaleTimer.Start();
        }

        private void StopMomentumStaleTimer()
        {
            if (null == _momentumStaleTimer)
                return;

            _momentumStaleTimer.Stop();
            _momentumStaleTimer = null;
        }

        /// <summary>
        /// The drain bar shrinks from DrainWidth to zero between one answer and the next, counted
        /// from the moment the answer was received, so it reaches zero when the refresh is due.
        /// </summary>
        private void StartMomentumDrain()
        {
            if (null == _momentumDrain)
                return;

            MarketMomentum copy = MomentumFeed.Latest;
            MomentumState state = MomentumStateNow(copy);
            bool stale = MomentumState.Stale == state;
            ApplyMomentumFace(state, copy);
            _momentumDrain.SetResourceReference(Border.BackgroundProperty,
                MomentumState.Stale == state ? "LossBrush" : MomentumState.Live == state ? "GainBrush" : "TextMutedBrush");

            // A stale card shows the bar full, in red, without draining.
            if (stale)
            {
                _momentumDrain.BeginAnimation(FrameworkElement.WidthProperty, null);
                _momentumDrain.Width = DrainWidth;
                return;
            }

            if (null == copy)
            {
                _momentumDrain.BeginAnimation(FrameworkElement.WidthProperty, null);
                _momentumDrain.Width = 0;
                AskAgainWhenStale();
                return;
            }

            // The drain is measured from when the copy was received, not from its AsOf time.
            // Example: with a 30 s interval and a copy received 12 s ago, left is 18 and the bar
            // starts at 60% of DrainWidth. Since is never negative in practice, but the Min still
            // caps left at the interval.
            double since = (DateTime.Now - copy.Received).TotalSeconds;
            double interval = MomentumFeed.IntervalSeconds;
            double left = Math.Max(0d, Math.Min(interval, interval - since));

            // Nothing left of the copy: draw empty and wait for it to go stale.
            if (left <= 0)
            {
                _momentumDrain.BeginAnimation(FrameworkElement.WidthProperty, null);
                _momentumDrain.Width = 0;
                AskAgainWhenStale();
                return;
            }

            // HoldEnd keeps the width at zero after the animation ends; a later BeginAnimation
            // with null releases it so a plain Width assignment can take effect again.
            DoubleAnimation drain = new DoubleAnimation
            {
                From = DrainWidth * (left / interval),
                To = 0,
                Duration = TimeSpan.FromSeconds(left),
                FillBehavior = FillBehavior.HoldEnd,
            };

            // Repaints from the current copy once the drain has run out.
            drain.Completed += (s, e) => StartMomentumDrain();
            _momentumDrain.BeginAnimation(FrameworkElement.WidthProperty, drain);
        }

        /// <summary>
        /// Sizes a bar's pair from one window's figures. The percentages go in as star weights,
        /// so the two halves divide the bar between them, and each value is printed over its own
        /// half unless that half is too short to hold it.
        /// </summary>
        private static void Fill(MomentumBar bar, MomentumWindow window)
        {
            if (null == bar)
                return;

            // No window means no figures: the halves go even and show "--".
            double bullish = null != window ? window.BullishPercent : -1;
            double bearish = null != window ? window.BearishPercent : -1;

            // A negative value also marks missing figures, and a zero total would give two zero
            // star weights, so both cases fall back to even halves.
            if (bullish < 0 || bearish < 0 || bullish + bearish <= 0)
            {
                bar.Bullish.Height = new GridLength(1, GridUnitType.Star);
                bar.Bearish.Height = new GridLength(1, GridUnitType.Star);
                bar.Top.Text = bar.Bottom.Text = "--";
                return;
            }

            bar.Bullish.Height = new GridLength(bullish, GridUnitType.Star);
            bar.Bearish.Height = new GridLength(bearish, GridUnitType.Star);

            double total = bullish + bearish;
            // A half only gets its number when its share of the bar's height is at least
            // NumberNeeds. Example: at 90/10 with a 40-unit bar, the bottom half is 4 high, so it
            // is left blank when NumberNeeds is more than 4.
            bar.Top.Text = bullish / total * BarHeight < NumberNeeds ? "" : Math.Round(bullish) + "%";
            bar.Bottom.Text = bearish / total * BarHeight < NumberNeeds ? "" : Math.Round(bearish) + "%";
        }

        // ===== Limit out: the reference the offset is counted from =====================

        /// <summary>
        /// Opens the limit-out panel for the selected rows, with the saved offset written into
        /// the box each time it opens.
        /// </summary>
        internal void ShowLimitOut(IList<PositionRowViewModel> rows, Action<decimal> onSubmit)
        {
            _limitOutSubmit = onSubmit;
            // The quote line and price previews need exactly one row; for several rows they stay
            // empty.
            _limitOutSingle = 1 == rows.Count ? rows[0] : null;

            int count = rows.Count;
            limitOutCount.Text = 1 == count ? "1 position selected" : count + " positions selected";

            // Shows the long row, the short row, or both; a selection with no side shows both.
            bool long_rows = false, short_rows = false;
            foreach (PositionRowViewModel row in rows)
                if (true == row.IsLong) long_rows = true;
                else if (false == row.IsLong) short_rows = true;

            if (!long_rows && !short_rows)
                long_rows = short_rows = true;

            limitOutLongRow.Visibility = long_rows ? Visibility.Visible : Visibility.Collapsed;
            limitOutShortRow.Visibility = short_rows ? Visibility.Visible : Visibility.Collapsed;

            limitOutSideDivider.Visibility = long_rows && short_rows ? Visibility.Visible : Visibility.Collapsed;

            // Only shorts selected: counted from the ask; otherwise from the bid.
            if (short_rows && !long_rows)
                limitOutFromAsk.IsChecked = true;
            else
                limitOutFromBid.IsChecked = true;

            // The quote line only for a single selected row.
            limitOutQuotes.Visibility = null != _limitOutSingle ? Visibility.Visible : Visibility.Collapsed;
            if (null != _limitOutSingle)
            {
                limitOutQuoteBid.Text = QuoteText(_limitOutSingle.Bid);
                limitOutQuoteLast.Text = QuoteText(_limitOutSingle.Last);
                limitOutQuoteAsk.Text = QuoteText(_limitOutSingle.Ask);
            }

            // The saved offset is written back each time the panel opens, so an unsubmitted edit
            // from last time is discarded.
            limitOutOffsetBox.Text = BrokeragePlusV2Settings.Instance.LimitOutOffset
                .ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);

            RefreshLimitOutSummary();
            limitOutOverlay.Visibility = Visibility.Visible;
            limitOutOffsetBox.Focus();
            limitOutOffsetBox.SelectAll();
        }

        /// <summary>Closes the panel without submitting.</summary>
        private void HideLimitOut()
        {
            limitOutOverlay.Visibility = Visibility.Collapsed;
            _limitOutSubmit = null;
        }

        /// <summary>What is in the box as a price, or null when it does not parse - distinct from zero, which is an answer.</summary>
        private decimal? LimitOutOffsetValue
        {
            get
            {
                return decimal.TryParse(limitOutOffsetBox.Text,
                    System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.CurrentCulture, out decimal offset)
                    ? offset : (decimal?)null;
            }
        }

        private static string QuoteText(decimal value)
        {
            return value > 0m
                ? value.ToString("0.00##", System.Globalization.CultureInfo.CurrentCulture)
                : "—";
        }

        /// <summary>
        /// One side's price from the chosen reference and the offset, for a single selected row:
        /// the offset is subtracted for <paramref name="buy"/> and added otherwise. Falls back to
        /// last, then to the ask or bid, when the reference has no price.
        /// </summary>
        private string PriceText(bool buy)
        {
            if (null == _limitOutSingle)
                return "";

            decimal reference = "Ask" == LimitOutReference ? _limitOutSingle.Ask
                              : "Last" == LimitOutReference ? _limitOutSingle.Last
                              : _limitOutSingle.Bid;

            // The fallback order is the chosen reference, then last, then the ask for a buy or the
            // bid for a sell. Zero means no price at every step.
            if (0m == reference)
                reference = _limitOutSingle.Last;
            if (0m == reference)
                reference = buy ? _limitOutSingle.Ask : _limitOutSingle.Bid;

            if (0m == reference)
                return "no price";

            // An unparsable offset previews as zero, but Submit is disabled in that case.
            decimal offset = LimitOutOffsetValue ?? 0m;
            // Example: a bid of 10.00 with an offset of 0.05 gives 10.05 for a sell and 9.95 for a
            // buy. A negative offset reverses the direction.
            decimal price = buy ? reference - offset : reference + offset;
            return price > 0m ? "$" + price.ToString("0.00##", System.Globalization.CultureInfo.CurrentCulture) : "through zero";
        }

        internal string LimitOutReference =>
            true == limitOutFromAsk?.IsChecked ? "Ask" :
            true == limitOutFromLast?.IsChecked ? "Last" : "Bid";

        private void LimitOutFrom_Click(object sender, RoutedEventArgs e) => RefreshLimitOutSummary();

        private void RefreshLimitOutSummary()
        {
            decimal offset = LimitOutOffsetValue ?? 0m;
            bool lift = offset >= 0m;
            string from = LimitOutReference;

            limitOutLongFrom.Text = from;
            limitOutShortFrom.Text = from;
            // The sign shown follows the offset's sign. The long row adds the offset and the short
            // row subtracts it, matching PriceText(false) and PriceText(true).
            limitOutLongSign.Text = lift ? "+" : "−";
            limitOutShortSign.Text = lift ? "−" : "+";

            string amount = "$" + Math.Abs(offset).ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
            limitOutLongAmount.Text = amount;
            limitOutShortAmount.Text = amount;

            limitOutLongPrice.Text = PriceText(false);
            limitOutShortPrice.Text = PriceText(true);

            // Submit stays on screen but is disabled while the offset does not parse.
            limitOutSubmitButton.IsEnabled = null != LimitOutOffsetValue;
            limitOutSubmitButton.Opacity = limitOutSubmitButton.IsEnabled ? 1d : 0.5;
        }

        private void LimitOutOffset_TextChanged(object sender, TextChangedEventArgs e) => RefreshLimitOutSummary();

        private void StepLimitOut(decimal by)
        {
            // An unparsable box steps from zero, so Up turns it into 0.01.
            decimal next = (LimitOutOffsetValue ?? 0m) + by;
            limitOutOffsetBox.Text = next.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
            limitOutOffsetBox.CaretIndex = limitOutOffsetBox.Text.Length;
        }

        private void LimitOutStepUp_Click(object sender, RoutedEventArgs e) => StepLimitOut(0.01m);

        private void LimitOutStepDown_Click(object sender, RoutedEventArgs e) => StepLimitOut(-0.01m);

        private void LimitOutCancel_Click(object sender, RoutedEventArgs e) => HideLimitOut();

        private void LimitOutScrim_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a click on the scrim itself closes the panel; clicks that bubble up from the
            // panel's own controls have a different source.
            if (ReferenceEquals(e.OriginalSource, sender))
                HideLimitOut();
        }
    }
}
