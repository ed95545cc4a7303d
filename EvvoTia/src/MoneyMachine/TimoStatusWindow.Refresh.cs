/*
 * Refreshes the trading status window on each call, taking a snapshot from the session callback,
 * the account views and saved play logs, and deciding which of them to trust based on whether
 * auto-trading is running, the window is live, or a replay is showing. From that snapshot it
 * paints the score panel, headline, counts, feed chips and buttons, and decides whether to add a
 * new score call to _scoreCalls. Fields such as _lastScoreAt, _lastScore, _dayHigh, _freshAt and
 * _scoreTurn carry state from one refresh to the next, so their order of update matters. Almost
 * every outside read sits in an empty catch, so a failing source just leaves its default in place.
 * AddRow builds the symbol entry row whose buttons hand a typed symbol on to the add and RS paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        /// <summary>
        /// Everything below derives from one snapshot taken at the top; a null session means "not
        /// running" throughout, and several later branches rely on that.
        /// </summary>
        private void Refresh()
        {
            MoneyMachineSessionClass session = null;
            // A missing callback or a throwing one both leave session null.
            try { session = _session?.Invoke(); } catch (Exception) { }
            TimoStatus.State state = new TimoStatus.State
            {
                Running = session != null && session.AutoTradingRunning,
                MarketOpen = GuiEnvironment.IsMarketOpenNow(),
                Now = DateTime.Now
            };
            ShowCornerButton(state.Running);
            // Defaults used when there is no session: no riders and a zero day result.
            List<TimoStatus.Rider> riders = new List<TimoStatus.Rider>();
            double today = 0;
            if (session != null)
            {
                state.LastScan = session.TimoLastScan;
                state.NamesOnList = session.TimoNamesOnList;
                state.NewNames = session.TimoNewNamesOnList;
                state.Paused = session.TimoPaused;
                state.Held = session.HeldPositionCount;
                state.Working = session.WorkingEntryCount;
                state.Cap = session.PositionCap;
                state.WaitingWhy = session.TimoWaitingWhy;
                state.NextChance = session.TimoNextChance;
                try { riders = session.TimoRiders(); } catch (Exception) { }
                try { today = (double)session.SessionProfitToday; } catch (Exception) { }
            }
            // In live mode riders are trimmed to symbols the account really holds with nonzero
            // shares, compared case-insensitively; if the holdings lookup finds none, the session
            // list is kept rather than emptied. Example: riders AAPL and MSFT with holdings only
            // "aapl" leaves just AAPL.
            if (_live && riders.Count > 0)
            {
                try
                {
                    HashSet<string> held = new HashSet<string>(
                        BrokeragePlusV2View.HoldingsFor(_account).Where(h => h != null && h.Shares != 0).Select(h => h.Symbol),
                        StringComparer.OrdinalIgnoreCase);
                    if (held.Count > 0)
                        riders = riders.Where(r => r != null && held.Contains(r.Symbol)).ToList();
                }
                catch (Exception) { }
            }
            // The account's own riders are a fallback only when stopped and not replaying.
            if (riders.Count == 0 && !_replaying && !state.Running)
            {
                try { riders = BrokeragePlusV2View.RidersFor(_account); } catch (Exception) { }
            }
            // When running in simulation, the account's day total replaces the session's profit
            // whenever the account reports one.
            if (state.Running && !_live)
            {
                try
                {
                    double? dayTotal = BrokeragePlusV2View.DayTotalFor(_account);
                    if (dayTotal.HasValue)
                        today = dayTotal.Value;
                }
                catch (Exception) { }
            }
            TimoDayScore.Score dayScore = null;
            // _lastDayScore is kept for the score call later in this method; in live mode the day
            // score's total becomes today.
            if (state.Running || _live)
            {
                try
                {
                    dayScore = TimoDayScore.For(BrokeragePlusV2View.DayNamesFor(_account, DateTime.Today), null);
                    _lastDayScore = dayScore;
                    if (_live)
                        today = dayScore.Total;
                }
                catch (Exception) { }
            }
            // The score panel is only repainted when not replaying and _viewIndex is negative.
            if (!_replaying && _viewIndex < 0)
            {
                List<CalrarelTape.Sample> tape = null;
                try { tape = session?.TimoTapeSamples(); } catch (Exception) { }
                bool parked = false;
                if (!_live)
                {
                    // Outside live mode a saved tape replaces the session's when it is missing,
                    // has under two samples, or trading is stopped; a running session skips
                    // ParkedCurve and goes straight to the play log.
                    if (tape == null || tape.Count < 2 || !state.Running)
                    {
                        List<CalrarelTape.Sample> saved = state.Running ? new List<CalrarelTape.Sample>() : ParkedCurve();
                        if (saved.Count < 2)
                            saved = TimoPlayLog.LastTape(_account);
                        if (saved.Count > 0)
                        {
                            if (!state.Running || tape == null || tape.Count < 2)
                            {
                                tape = saved;
                                // A tape counts as parked only when trading is stopped, which
                                // selects the "final" display below.
                                parked = !state.Running;
                            }
                        }
                    }
                }
                // Reset first so each branch only sets what it shows.
                _dayLine.Visibility = Visibility.Collapsed;
                _openScore.Text = "-";
                _openScore.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                if (parked && tape.Count > 0)
                {
                    // The parked score is the last sample's total; the label adds the upper-cased
                    // weekday, month and day only when that sample is not from today.
                    CalrarelTape.Sample last = tape[tape.Count - 1];
                    ShowScore(last.Total, true);
                    _scoreLabel.Text = (last.At.Date == DateTime.Today ? "LAST SESSION" : "LAST SESSION, " + last.At.ToString("ddd MMM d").ToUpperInvariant()) + " - FINAL";
                }
                else if (!_live && !state.Running && Math.Abs(today) < 1)
                {
                    // Stopped with a day result under one dollar either way: the account's
                    // per-name results are summed instead, and shown as active only if any names
                    // exist.
                    List<TimoRecap.Name> names = BrokeragePlusV2View.DayNamesFor(_account, DateTime.Today);
                    double fromAccount = names.Sum(n => n.Today);
                    ShowScore(fromAccount, names.Count > 0);
                    _scoreLabel.Text = names.Count > 0 ? "TODAY - FROM THE ACCOUNT" : "TODAY";
                }
                else
                {
                    ShowScore(today, state.Running || _live);
                    _scoreLabel.Text = _live ? "ACCOUNT TODAY" : "TODAY";
                    // Open dollars come from the day score when it has names, else from the
                    // riders' profits; closed is then today minus open, so today 120 and open 45
                    // give closed 75.
                    double open = dayScore != null && dayScore.Names > 0
                        ? dayScore.OpenUpDollars + dayScore.OpenDownDollars
                        : riders.Sum(r => r.Profit);
                    ShowOpen(open, state.Running || _live);
                    double closed = dayScore != null && dayScore.Names > 0 ? dayScore.Closed : today - open;
                    _closedScore.Text = state.Running || _live ? TimoDayScore.Cents(closed) : "-";
                    // Within half a dollar of zero the closed figure stays neutral: 0.4 is plain,
                    // 0.5 is a gain.
                    _closedScore.SetResourceReference(TextBlock.ForegroundProperty, closed >= 0.5 ? "GainBrush" : closed <= -0.5 ? "LossBrush" : "TextBrush");
                    _dayLine.Text = TimoDayScore.Line(dayScore);
                    _dayLine.Visibility = string.IsNullOrEmpty(_dayLine.Text) ? Visibility.Collapsed : Visibility.Visible;
                }
                // Return on capital gets the day score total only when the day score has names,
                // else null.
                ShowReturnOnCapital(session, state.Running && !parked,
                    dayScore == null || dayScore.Names <= 0 ? (double?)null : dayScore.Total);
                try { ShowFeeds(session); } catch (Exception) { }
                // The sparkline is fed at most once every 5 seconds; tape may be null here.
                if ((DateTime.Now - _sparkAt).TotalSeconds >= 5)
                {
                    _sparkAt = DateTime.Now;
                    try { _spark.SetData(tape); } catch (Exception) { }
                }
            }
            // A countdown is looked up only while stopped, from a pending session that has a start
            // time.
            string countdown = null;
            if (!state.Running)
            {
                try
                {
                    MoneyMachineSessionClass pending = BrokeragePlusV2View.PendingOn(_account);
                    if (pending != null)
                    {
                        DateTime? startAt = pending.PendingStartAt;
                        if (startAt.HasValue)
                            countdown = TimoMarket.CountdownLine(startAt.Value - GuiEnvironment.GetNowInLocalTimeZone());
                    }
                }
                catch (Exception) { }
            }
            // Because + binds tighter than ??, a stopped window shows the countdown if any, else
            // ParkedLine() joined with Unwatched(); a running one prefers the session's hold line
            // over the generic headline.
            _headline.Text = !state.Running
                ? countdown ?? ParkedLine() + Unwatched()
                : (session != null ? session.TimoHoldLine : null) ?? TimoStatus.Headline(state);
            UpdateBanner(state, riders);
            try
            {
                // Stopped gives a null side and an empty line; GetValueOrDefault turns null into
                // false, which picks the long colour.
                bool? addsShort = state.Running ? session?.TimoAddGoesShort : null;
                _addSide.Text = !addsShort.HasValue ? "" : "Adds go " + (addsShort.Value ? "SHORT" : "LONG") + "  ·  Bargain hunting";
                _addSide.SetResourceReference(TextBlock.ForegroundProperty, addsShort.GetValueOrDefault() ? "AccentBrush" : "GainBrush");
            }
            catch (Exception) { }
            _numbers.Text = !state.Running
                ? ""
                : "Open " + state.Held + " of " + state.Cap + "   ·   Working " + state.Working
                    + "\nOn the list " + state.NamesOnList + "   ·   Entries " + (session?.TimoEntries ?? 0);
            try { ShowExtremes(session, state.Running); } catch (Exception) { }
            bool passiveOffHours = session?.MoneyMachineSettings?.EntryPassiveOffHours ?? false;
            // Trading means running and either the market is open or off-hours passive entry is
            // set; since running needs a session, session is non-null whenever this is true.
            bool trading = state.Running && (state.MarketOpen || passiveOffHours);
            bool anythingToSay = riders.Count > 0 || (session?.TimoEntries ?? 0) > 0 || Math.Abs(today) >= 1;
            // The day high restarts at zero on the first refresh of a new day and only rises while
            // trading.
            if (_dayHighDay != DateTime.Today)
            {
                _dayHighDay = DateTime.Today;
                _dayHigh = 0;
            }
            if (trading)
                _dayHigh = Math.Max(_dayHigh, today);
            bool scoreDue = trading && TimoCalls.ScoreDue(DateTime.Now, _lastScoreAt, _lastScore, today, anythingToSay);
            // In live mode a due score waits for fresh account data: it is spoken only if a pull
            // finished within the last 5 seconds, and that stamp is used up by the call.
            if (scoreDue && _live && session != null)
            {
                if (_freshAt.HasValue && (DateTime.Now - _freshAt.Value).TotalSeconds <= 5)
                {
                    _freshAt = null;
                }
                else
                {
                    // Otherwise this refresh stays silent; only one pull is outstanding at a time,
                    // tracked by _freshAskedAt.
                    scoreDue = false;
                    if (!_freshAskedAt.HasValue)
                    {
                        _freshAskedAt = DateTime.Now;
                        // The callback is marshalled back to the window's dispatcher; success
                        // stamps _freshAt so a refresh within 5 seconds can speak, failure stamps
                        // _lastScoreAt so the due check restarts its interval.
                        bool asked = session.TimoFreshPull(ok =>
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _freshAskedAt = null;
                                if (ok)
                                    _freshAt = DateTime.Now;
                                else
                                    _lastScoreAt = DateTime.Now;
                            }));
                        });
                        // If no pull could be started, the data is treated as fresh now.
                        if (!asked)
                        {
                            _freshAskedAt = null;
                            _freshAt = DateTime.Now;
                        }
                    }
                    else if ((DateTime.Now - _freshAskedAt.Value).TotalSeconds > FreshWaitSeconds)
                    {
                        // A pull outstanding past FreshWaitSeconds is abandoned and the score
                        // interval restarts.
                        _freshAskedAt = null;
                        _lastScoreAt = DateTime.Now;
                    }
                }
            }
            if (scoreDue)
            {
                // The check-in key is built from rider symbols, the entry count and today; when
                // NothingNew says it matches the last saved check-in, the call is skipped and the
                // interval restarts, else the key is saved.
                string key = TimoCalls.CheckInKey(riders.Select(r => r?.Symbol), session?.TimoEntries ?? 0, today);
                string lastKey;
                DateTime? lastAt;
                LastCheckIn(out lastKey, out lastAt);
                if (TimoCalls.NothingNew(lastKey, lastAt, key, DateTime.Now))
                {
                    _lastScoreAt = DateTime.Now;
                    scoreDue = false;
                }
                else
                {
                    SaveCheckIn(key);
                }
            }
            if (scoreDue)
            {
                CalrarelTape.Sample sample = null;
                try { sample = session != null ? session.TimoTapeSamples().LastOrDefault() : null; } catch (Exception) { }
                // Trend compares against the previous call's values, so it must run before
                // _lastScore and _lastScoreSample are updated; the sample is only replaced when a
                // new one exists.
                string trend = TimoCalls.Trend(_lastScore, _lastScoreAt, today, _dayHigh, _lastScoreSample, sample, _scoreTurn);
                _lastScoreSample = sample ?? _lastScoreSample;
                string splitLine = null;
                try
                {
                    TimoDaySplit.Split split = TimoDaySplit.For(SplitNames(session, riders));
                    splitLine = TimoDaySplit.Line(split) ?? TimoDaySplit.AccountLine(split);
                    if (splitLine != null)
                    {
                        // The full split line is said once per day per account, guarded by a
                        // marker file; invalid file name characters are stripped from the account,
                        // so "A/B" becomes "AB", and a null account uses "account". After that
                        // day's first time, only the account line is used.
                        string told = Path.Combine(TimoPlayLog.Folder(),
                            "split-told-" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-"
                            + string.Concat((_account ?? "account").Split(Path.GetInvalidFileNameChars())) + ".said");
                        if (File.Exists(told))
                            splitLine = TimoDaySplit.AccountLine(split);
                        else
                            File.WriteAllText(told, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception) { }
                // Score is passed the turn before this increment, so the first call uses turn 0.
                _scoreTurn++;
                string openClosed = _lastDayScore != null && _lastDayScore.Names > 0
                    ? " " + TimoDayScore.OpenClosedLine(_lastDayScore.OpenUpDollars + _lastDayScore.OpenDownDollars, _lastDayScore.Closed)
                    : "";
                _scoreCalls.Add(new KeyValuePair<DateTime, string>(DateTime.Now,
                    (splitLine ?? TimoCalls.Score(today, riders, DateTime.Now, TimoPerson.Name, _scoreTurn - 1))
                    + openClosed + (trend != null ? " " + trend : "")));
                // After a score call only the single oldest entry is dropped when the count passes
                // 8.
                if (_scoreCalls.Count > 8)
                    _scoreCalls.RemoveAt(0);
                _lastScoreAt = DateTime.Now;
                _lastScore = today;
            }
            // Colour calls run at most every 3 seconds while trading; they can grow the list to 16
            // before trimming.
            if (trading && (DateTime.Now - _lastColor).TotalSeconds >= 3)
            {
                _lastColor = DateTime.Now;
                try
                {
                    List<TimoMatrix.Row> rows = session.TimoMatrixRows();
                    foreach (string call in _color.Watch(rows))
                        _scoreCalls.Add(new KeyValuePair<DateTime, string>(DateTime.Now, call));
                    while (_scoreCalls.Count > 16)
                        _scoreCalls.RemoveAt(0);
                    OfferSeats(state, rows);
                }
                catch (Exception) { }
            }
            ShowCar(riders);
            KeepChartShowing(riders);
            if (_showClosed)
                ShowClosed(session);
            if (_showOrders)
                ShowOrders(session);
            if (state.Running)
                SurfTick(riders);
            // Drive time is the gap since the previous refresh; the stamp moves on every refresh,
            // so time spent stopped is never added later.
            if (state.Running)
                TimoProgressStore.Drove(DateTime.Now - _lastDriveTick, today);
            _lastDriveTick = DateTime.Now;
            try { CloseFlow(session, state, riders); } catch (Exception) { }
            try { ShowStudyIfNew(session); } catch (Exception) { }
            // Either a paused session or paused speech makes the button offer Resume.
            _pause.Content = state.Paused || _speechPaused ? "▶ Resume" : "⏸ Pause";
            bool hedgeOn = session?.MoneyMachineSettings?.TimoHedge ?? false;
            _hedge.Content = hedgeOn ? "🛡 Hedge: On" : "🛡 Hedge: Off";
            _hedge.ToolTip = "Both sides: when the market turns down (Market Momentum red for 5 and 15 minutes) I short QQQ against our longs - about half of them - and cover when it comes back. Click to turn it " + (hedgeOn ? "off." : "on.");
            _pause.ToolTip = state.Paused
                ? "Back in the game - start taking trades again"
                : "No new trades for now. I keep guarding what's open and keep calling the game.";
            // While trading and paused, an update is added at most every 3 minutes; bullish is
            // null when there is no momentum or it is sample data.
            if (trading && state.Paused && (DateTime.Now - _pausedUpdateAt).TotalMinutes >= 3)
            {
                _pausedUpdateAt = DateTime.Now;
                MarketMomentum momentum = MomentumFeed.Latest;
                double? bullish = momentum == null || momentum.Sample ? null : momentum.Last5m?.BullishPercent;
                _scoreCalls.Add(new KeyValuePair<DateTime, string>(DateTime.Now,
                    TimoCalls.PausedUpdate(today, riders, bullish, _pausedTurn++)));
            }
            ShowPlays();
            _market.Text = MarketLine();
        }

        /// <summary>
        /// Rebuilds the feed chips only when the joined feed names change; a stopped or missing
        /// session gives an empty list, which hides the panel.
        /// </summary>
        private void ShowFeeds(MoneyMachineSessionClass session)
        {
            List<KeyValuePair<string, ArmedStrategy>> feeds = session != null && session.AutoTradingRunning
                ? session.TimoFeeds()
                : new List<KeyValuePair<string, ArmedStrategy>>();
            string shown = string.Join("|", feeds.Select(f => f.Key));
            if (shown == _feedsShown)
                return;
            _feedsShown = shown;
            _feeds.Children.Clear();
            _feeds.Visibility = feeds.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (feeds.Count == 0)
                return;
            TextBlock caption = Muted("Also picking from:", 11.5);
            caption.Margin = new Thickness(0, 2, 6, 0);
            _feeds.Children.Add(caption);
            foreach (KeyValuePair<string, ArmedStrategy> feed in feeds)
            {
                StackPanel chip = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 10, 2) };
                TextBlock name = new TextBlock { Text = feed.Key, FontSize = 11.5, FontWeight = FontWeights.SemiBold };
                name.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                chip.Children.Add(name);
                TextBlock remove = new TextBlock
                {
                    Text = " 2715",
                    FontSize = 11.5,
                    Cursor = Cursors.Hand,
                    ToolTip = "Take \"" + feed.Key + "\" off TIGmo - what it holds keeps its stops"
                };
                remove.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                // Copied to a local per feed so each chip's click removes its own feed.
                ArmedStrategy armed = feed.Value;
                remove.MouseLeftButtonUp += (s, e) =>
                {
                    try
                    {
                        session.TimoRemoveFeed(armed);
                        // Clearing the shown key forces the next refresh to rebuild the chips.
                        _feedsShown = null;
                    }
                    catch (Exception) { }
                };
                chip.Children.Add(remove);
                _feeds.Children.Add(chip);
            }
        }

        /// <summary>
        /// Empty unless momentum exists, is not sample data and has a session window; missing
        /// shorter windows print "-".
        /// </summary>
        private static string MarketLine()
        {
            MarketMomentum momentum = MomentumFeed.Latest;
            if (momentum == null || momentum.Sample || momentum.Session == null)
                return "";
            return "Market: " + Pct(momentum.Session) + " new highs all day  ·  " + Pct(momentum.Last15m) + " last 15 min  ·  " + Pct(momentum.Last5m) + " last 5 min";
        }

        /// <summary>
        /// The "0" format rounds to a whole percent, so 62.4 shows "62%".
        /// </summary>
        private static string Pct(MomentumWindow window)
        {
            if (window != null)
                return window.BullishPercent.ToString("0") + "%";
            return "-";
        }

        /// <summary>
        /// Builds the entry row: a symbol box, the add and RS buttons, then _addSide, which is
        /// moved into this row.
        /// </summary>
        private FrameworkElement AddRow()
        {
            DockPanel row = new DockPanel { Margin = new Thickness(0, 8, 0, 4) };
            TextBox symbol = new TextBox
            {
                Width = 110,
                FontSize = 12.5,
                Padding = new Thickness(6, 3, 6, 3),
                VerticalContentAlignment = VerticalAlignment.Center,
                CharacterCasing = CharacterCasing.Upper,
                MaxLength = 12,
                ToolTip = "Type a symbol and press Enter: TIGmo adds it and picks long or short itself"
            };
            Button addButton = new Button { Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(6, 0, 0, 0), ToolTip = symbol.ToolTip };
            StackPanel addContent = new StackPanel { Orientation = Orientation.Horizontal };
            FrameworkElement addMark = TimoMark.Element(14);
            addMark.Margin = new Thickness(0, 0, 5, 0);
            addContent.Children.Add(addMark);
            addContent.Children.Add(new TextBlock { Text = "+TIGmo", FontFamily = TimoMark.NameFont, VerticalAlignment = VerticalAlignment.Center });
            addButton.Content = addContent;
            addButton.SetResourceReference(StyleProperty, "Mc.Button");
            // Shared by both buttons: trims and upper-cases the text and clears the box; empty
            // input refocuses the box and returns null so nothing is sent.
            Func<string> take = () =>
            {
                string typed = (symbol.Text ?? "").Trim().ToUpperInvariant();
                if (typed.Length == 0)
                {
                    symbol.Focus();
                    return null;
                }
                symbol.Text = "";
                return typed;
            };
            Action go = () =>
            {
                string picked = take();
                if (picked == null)
                    return;
                // The static account is set immediately before the add is invoked; a null
                // AddToTimo handler makes the add a no-op.
                TimoAddWatch.NextAccount = _account;
                try
                {
                    CyleNia.TIProGUI.ChartV2.Host.TimoChart.AddToTimo?.Invoke(picked, new OwnerHandle(new WindowInteropHelper(this).Handle));
                }
                catch (Exception) { }
            };
            addButton.Click += (s, e) => go();
            symbol.KeyDown += (s, e) =>
            {
                // Enter adds the same way as the button and is marked handled.
                if (e.Key == Key.Return)
                {
                    go();
                    e.Handled = true;
                }
            };
            DockPanel.SetDock(symbol, Dock.Left);
            row.Children.Add(symbol);
            DockPanel.SetDock(addButton, Dock.Left);
            row.Children.Add(addButton);
            Button rsButton = new Button
            {
                Padding = new Thickness(10, 3, 10, 3),
                Margin = new Thickness(6, 0, 0, 0),
                ToolTip = "Type a symbol and press +TIGmo RS: I find its support and resistance on today's 5-minute candles and trade them in SIM - I buy at support or short at resistance, whichever comes first, and manage it all the way out"
            };
            StackPanel rsContent = new StackPanel { Orientation = Orientation.Horizontal };
            FrameworkElement rsMark = TimoMark.Element(14);
            rsMark.Margin = new Thickness(0, 0, 5, 0);
            rsContent.Children.Add(rsMark);
            rsContent.Children.Add(new TextBlock { Text = "+TIGmo RS", FontFamily = TimoMark.NameFont, VerticalAlignment = VerticalAlignment.Center });
            rsButton.Content = rsContent;
            rsButton.SetResourceReference(StyleProperty, "Mc.Button");
            rsButton.Click += (s, e) =>
            {
                string picked = take();
                if (picked != null)
                    TradeRs(picked);
            };
            DockPanel.SetDock(rsButton, Dock.Left);
            row.Children.Add(rsButton);
            _addSide.Margin = new Thickness(8, 0, 0, 0);
            _addSide.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(_addSide, Dock.Left);
            row.Children.Add(_addSide);
            // An empty last child takes the remaining width of the dock panel, so the docked items
            // stay at their natural sizes.
            row.Children.Add(new FrameworkElement());
            return row;
        }
    }
}
