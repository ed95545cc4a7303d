/*
 * Runs the replay and prep side of a status window. It speaks a highlights line for the current
 * session and keeps a remembered overnight symbol list in settings. It also picks the corner
 * button's action from session state and drives a replay that reveals a spark curve in step with
 * speech bookmarks. SessionCurve picks the best payoff tape it can find and bends it to end on the
 * recap total. When the replay speech finishes uncancelled, OnSpeakDone offers a prep file, which
 * TellPrep shows in chat and speaks as a two-voice dialog. StartReplayCurve, RevealTo and
 * CountTick share _replaying, _replayClock, _revealFinal and _countTimer, all on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using EvvoTia.BrokeragePlusV2;
using CyleNia.ServerConnection;
using WF = System.Windows.Forms;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        /// <summary>
        /// Builds a highlights line from trades and tape since the session mark. It logs the line
        /// with its time in _scoreCalls, posts it to chat and speaks it. A null session does
        /// nothing.
        /// </summary>
        private void ShowHighlights(MoneyMachineSessionClass session)
        {
            if (null == session) return;
            DateTime from = TimoSessionMark.Start;
            // A trade counts if it entered after the mark, is still open, or exited after the
            // mark. So a position opened before the mark but closed after it is kept.
            var trades = session.TimoTrades()
                .Where(t => t.EnteredAt >= from || !t.ExitedAt.HasValue || t.ExitedAt.Value >= from).ToList();
            var whole = session.TimoTapeSamples().Where(s => s.At >= from).ToList();
            var facts = new TimoHighlights.Facts
            {
                Person = TimoPerson.Name,
                Trades = trades,
                Tape = whole,
                Overnight = session.TimoRiders().Select(r => r.Symbol).ToList(),
                Lessons = TimoExplain.WhatHappened(whole, trades, DateTime.Now).Lessons
            };
            // Only Out-lane rows add their SinceExit value, keyed by symbol; a repeated symbol
            // keeps the last row's value.
            foreach (TimoMatrix.Row row in session.TimoMatrixRows().Where(r => TimoMatrix.Lane.Out == r.Lane))
                facts.SinceExit[row.Symbol] = row.SinceExit;
            MarketMomentum mom = MomentumFeed.Latest;
            // MarketDay is set only from a non-sample momentum reading that carries session data;
            // otherwise it keeps its default.
            if (null != mom && !mom.Sample && null != mom.Session) facts.MarketDay = mom.Session.BullishPercent;
            string line = TimoHighlights.Tell(facts);
            _scoreCalls.Add(new KeyValuePair<DateTime, string>(DateTime.Now, line));
            AddChat(line, false);
            if (null == _voice) SetListening(true, true);
            Say(line);
        }

        /// <summary>
        /// Returns saved overnight symbols only when the stored value has exactly three '|' parts,
        /// its day differs from today, and its account matches _account or no account is set.
        /// Anything else, or an exception, gives an empty list. Example: "D1|ACC|AAPL,,MSFT" with
        /// today "D2" and account "ACC" gives [AAPL, MSFT], because empty entries are dropped.
        /// </summary>
        private List<string> OvernightFrom(string today)
        {
            try
            {
                // DAY|ACCOUNT|SYMBOLS
                string[] p = (BrokeragePlusV2Settings.Instance.TimoOvernight ?? "").Split('|');
                // A null setting becomes "", which splits into one part and fails the length
                // check.
                if (3 == p.Length && p[0] != today && (string.IsNullOrEmpty(_account) || p[1] == _account))
                    return p[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            catch (Exception e) { e.ToString(); }
            return new List<string>();
        }

        /// <summary>
        /// Writes the value into the shared settings instance and saves it. Any exception is caught
        /// and ignored.
        /// </summary>
        private static void SaveOvernight(string value)
        {
            try
            {
                BrokeragePlusV2Settings s = BrokeragePlusV2Settings.Instance;
                s.TimoOvernight = value;
                s.Save();
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// Caches the unwatched-positions message for five seconds through _unwatchedAt, so calls
        /// within that span return the stored string without a new lookup. The result is "" when
        /// the lookup returns null or throws; otherwise it is a newline, the line and a prompt.
        /// </summary>
        private string Unwatched()
        {
            if ((DateTime.Now - _unwatchedAt).TotalSeconds < 5) return _unwatched;

            // The timestamp is set before the lookup, so a lookup that throws is also not retried
            // for five seconds.
            _unwatchedAt = DateTime.Now;
            string line = null;
            try { line = CalrarelExitRules.Unwatched(BrokeragePlusV2View.TimoOpenIn(_account), _account, false); }
            catch (Exception e) { e.ToString(); }
            _unwatched = null == line ? "" : "\n" + line + " Press TIGmo Full Auto to pick them up.";
            return _unwatched;
        }

        /// <summary>
        /// Picks the idle message from the current market phase. Post-market and pre-market offer
        /// both replay and a start, Closed offers only replay, and any other phase gets the plain
        /// off message.
        /// </summary>
        private static string ParkedLine()
        {
            switch (BrokeragePlusV2View.TimoPhaseNow())
            {
                case TimoMarket.Phase.PostMarket:
                    return "TIGmo is parked - the market's closed. Press ▶ Replay for my last session, "
                        + "or TIGmo Full Auto to trade the post-market with limit orders.";
                case TimoMarket.Phase.PreMarket:
                    return "TIGmo is parked - it's the pre-market. Press ▶ Replay for yesterday, "
                        + "or TIGmo Full Auto to trade the pre-market or start at the open.";
                case TimoMarket.Phase.Closed:
                    return "TIGmo is parked - the market's closed. Press ▶ Replay for my last session.";
                default:
                    return "TIGmo is off. Press TIGmo Full Auto to start.";
            }
        }

        /// <summary>
        /// Opens the window through ShowFor with the start arguments empty, then queues TellStory
        /// at ApplicationIdle priority so it runs after pending layout and input. If _open is null
        /// afterwards, nothing is queued.
        /// </summary>
        public static void ShowReplay(WF.IWin32Window owner, string account, int sizeDollars,
            MmEntryMode mode, Func<MoneyMachineSessionClass> session, Action turnOff, bool fullDay,
            Action turnOn = null, Action cancelStart = null)
        {
            ShowFor(owner, account, sizeDollars, mode, session, turnOff, false, null, null, null, turnOn, cancelStart);
            TimoStatusWindow w = _open;
            w?.Dispatcher.BeginInvoke(new Action(() => w.TellStory(fullDay)),
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Driving always means turn off. A pending start means cancel start when a cancel callback
        /// exists, and no pending start means turn on when a turn-on callback exists. A missing
        /// callback falls back to turn off, and a failed pending lookup counts as not pending.
        /// </summary>
        private void ShowCornerButton(bool driving)
        {
            bool pending = false;
            try { pending = null != BrokeragePlusV2View.PendingOn(_account); }
            catch (Exception e) { e.ToString(); }
            CornerAct act = driving ? CornerAct.TurnOff
                : pending ? (null == _cancelStart ? CornerAct.TurnOff : CornerAct.CancelStart)
                : (null == _turnOn ? CornerAct.TurnOff : CornerAct.TurnOn);
            // Content, brush and tooltip are rewritten only when the action changes.
            if (_cornerAct == act) return;

            _cornerAct = act;
            _corner.Content = CornerAct.TurnOn == act ? "Turn on"
                : CornerAct.CancelStart == act ? "Cancel start" : "Turn off";
            // Turn on uses the gain brush; cancel start and turn off use the loss brush, and turn
            // off has no tooltip.
            _corner.SetResourceReference(Control.ForegroundProperty,
                CornerAct.TurnOn == act ? "GainBrush" : "LossBrush");
            _corner.ToolTip = CornerAct.TurnOn == act
                ? "Start TIGmo - the same start card as TIGmo Full Auto on the toolbar"
                : CornerAct.CancelStart == act ? "TIGmo is waiting for the open - call that start off" : null;
        }

        /// <summary>
        /// While the session is auto-trading, the toggle flips TimoPaused; otherwise it flips the
        /// speech pause. Pausing with a voice present also ends any replay and cancels queued
        /// speech.
        /// </summary>
        private void TogglePause()
        {
            MoneyMachineSessionClass s = null;
            try { s = _session?.Invoke(); }
            catch (Exception e) { e.ToString(); }
            bool driving = null != s && s.AutoTradingRunning;
            bool pausing = driving ? !s.TimoPaused : !_speechPaused;
            try
            {
                if (null != _voice)
                {
                    if (pausing) { _speechPaused = true; EndReplay(); _voice.CancelAll(); }
                    else _speechPaused = false;
                }
            }
            catch (Exception e) { e.ToString(); }
            if (driving)
            {
                s.TimoPaused = pausing;
                // Backdates _pausedUpdateAt by two minutes fifteen seconds (minus three minutes,
                // plus 45 seconds). At 10:00:00 it becomes 9:57:45.
                _pausedUpdateAt = DateTime.Now.AddMinutes(-3).AddSeconds(45);
            }
            else if (!pausing) _speechPaused = false;
            Refresh();
        }

        /// <summary>
        /// Handles bookmarks named "L" plus a line index; for example "L4" reveals the curve to
        /// _showLines[4].At. Other names or unparsable numbers are ignored. The work runs on the
        /// dispatcher and does nothing once the replay has stopped or the index is out of range.
        /// </summary>
        private void OnShowBookmark(string bookmark)
        {
            const string pre = "L";
            string val = bookmark ?? "";
            int i;
            if (!val.StartsWith(pre) || !int.TryParse(val.Substring(pre.Length), out i)) return;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_replaying || null == _showLines || i < 0 || i >= _showLines.Count) return;

                DateTime? at = _showLines[i].At;
                // A MaxValue line, the final reveal, is skipped while any later line still has a
                // real time. That keeps the final total hidden until the timed lines are done.
                if (DateTime.MaxValue == at && _showLines.Skip(i + 1).Any(l => l.At.HasValue && DateTime.MaxValue != l.At.Value))
                    return;

                // Lines with no time move neither the curve nor the label.
                if (!at.HasValue) return;
                RevealTo(at.Value);
                // Shows "REPLAY - FINAL" for the MaxValue marker, otherwise the clock time, such
                // as "REPLAY - 9:45 AM".
                _scoreLabel.Text = DateTime.MaxValue == at.Value
                    ? "REPLAY - FINAL" : "REPLAY - " + at.Value.ToString("h:mm tt");
            }));
        }

        /// <summary>
        /// Reacts only when the finished token is the current show prompt, compared by reference.
        /// The replay ends either way; prep and review are offered only when speech was not
        /// cancelled.
        /// </summary>
        private void OnSpeakDone(object token, bool cancelled)
        {
            if (null == token || token != _showPrompt) return;

            bool finished = !cancelled;
            this.Dispatcher.BeginInvoke(new Action(() => { EndReplay(); if (finished) { OfferPrep(); OfferReview(); } }));
        }

        /// <summary>
        /// Looks for prep-yyyy-MM-dd.json in a "TImo" folder under the GUI data directory, or under
        /// local application data when that is empty. It tries the next trading day first, then
        /// today, and the first file that parses wins. The invariant culture keeps the date digits
        /// fixed across locales, and any exception returns null.
        /// </summary>
        private static CalrarelPrep LoadPrep()
        {
            try
            {
                string folder = System.IO.Path.Combine(string.IsNullOrEmpty(CyleNia.TIProGUI.GuiEnvironment.DataDirectory)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    : CyleNia.TIProGUI.GuiEnvironment.DataDirectory, "TImo");
                foreach (DateTime day in new[] { CalrarelPrep.NextTradingDay(DateTime.Today), DateTime.Today })
                {
                    string file = System.IO.Path.Combine(folder, "prep-" + day.ToString("yyyy-MM-dd",
                        System.Globalization.CultureInfo.InvariantCulture) + ".json");
                    if (!File.Exists(file)) continue;

                    CalrarelPrep prep = CalrarelPrep.Parse(File.ReadAllText(file));
                    if (null != prep) return prep;
                }
            }
            catch (Exception e) { e.ToString(); }
            return null;
        }

        /// <summary>
        /// Fills _prepAsk with a question and two buttons and speaks the question; with no prep
        /// file nothing is shown. "Yes" hides the border and tells the prep, and "Not now" only
        /// hides it.
        /// </summary>
        private void OfferPrep()
        {
            CalrarelPrep prep = LoadPrep();
            if (null == prep) return;

            // Uses the prep's weekday name when its date is not today, e.g. "Monday"; a missing
            // day or today's date gives "today".
            string when = prep.Day.HasValue && DateTime.Today != prep.Day.Value.Date
                ? prep.Day.Value.ToString("dddd") : "today";
            string ask = "Want to see the prep for " + when + "?";

            _prepAsk.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            _prepAsk.BorderBrush = new SolidColorBrush(TimoMark.Brand);
            _prepAsk.BorderThickness = new Thickness(3, 0, 0, 0);
            var panel = new DockPanel();

            var yes = new Button { Content = "Yes, show me", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(8, 0, 0, 0) };
            yes.SetResourceReference(FrameworkElement.StyleProperty, "Mc.PrimaryButton");
            var no = new Button { Content = "Not now", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(8, 0, 0, 0) };
            no.SetResourceReference(FrameworkElement.StyleProperty, "Mc.Button");
            no.Click += (s, e) => _prepAsk.Visibility = Visibility.Collapsed;
            yes.Click += (s, e) => { _prepAsk.Visibility = Visibility.Collapsed; TellPrep(prep); };
            // Both buttons dock right and are added before the text, so "Yes" sits rightmost with
            // "Not now" beside it. The text, added last, fills the space left over.
            DockPanel.SetDock(yes, Dock.Right);
            DockPanel.SetDock(no, Dock.Right);
            panel.Children.Add(yes);
            panel.Children.Add(no);
            var line = new TextBlock
            {
                Text = ask, FontSize = 12.5, FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap
            };
            line.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            panel.Children.Add(line);

            _prepAsk.Child = panel;
            _prepAsk.Visibility = Visibility.Visible;
            Say(ask);
        }

        /// <summary>
        /// Writes each script line to chat with a speaker prefix. With a voice, it then clears the
        /// speech pause, cancels queued speech and speaks the whole script as one SSML dialog,
        /// using the host voice and an analyst voice derived from _style. Without a voice the prep
        /// is text only.
        /// </summary>
        private void TellPrep(CalrarelPrep prep)
        {
            List<TimoShow.Line> show = CalrarelPrep.Script(prep, TimoPerson.Name);
            foreach (TimoShow.Line l in show)
                AddChat((TimoShow.Who.Host == l.Who ? "TIGmo:  " : "Analyst:  ") + l.Text, false);

            if (null == _voice) return;

            try
            {
                _speechPaused = false;
                _voice.CancelAll();
                TimoVoice.Style analyst = TimoVoice.AnalystFor(_style);
                string analystVoice = _voice.VoiceFor(analyst);
                _voice.SpeakSsml(TimoVoice.SsmlDialog(show.Select(l => new KeyValuePair<bool, string>(
                    TimoShow.Who.Host == l.Who, l.Text)), _voice.VoiceName, _style, analystVoice, analyst));
            }
            catch (Exception e) { e.ToString(); }
        }

        // A session's payoff over a window, best source first: the live tape, the tape
        // recorded that day, a tape rebuilt earlier, then one rebuilt from fills and minutes.
        private List<CalrarelTape.Sample> SessionCurve(MoneyMachineSessionClass session, DateTime from, DateTime day,
            List<KeyValuePair<DateTime, string>> calls, List<TimoRecap.Name> names)
        {
            calls = calls ?? new List<KeyValuePair<DateTime, string>>();
            names = names ?? new List<TimoRecap.Name>();
            // The target total is the sum of each name's Today value.
            double total = names.Sum(n => n.Today);
            var live = new List<CalrarelTape.Sample>();
            try { live = (session?.TimoTapeSamples() ?? live).Where(s => s.At >= from).ToList(); }
            catch (Exception e) { e.ToString(); }

            // A tape needs at least two samples. With fewer live samples, the tape recorded for
            // that day and account is tried.
            if (live.Count < 2) live = TimoPlayLog.RecordedTapeOn(day, _account).Where(s => s.At >= from).ToList();
            // When recap names exist, the tape is bent to end on their total.
            if (live.Count >= 2) return names.Count > 0 ? EndOnTotal(live, total) : live;

            var own = TimoPlayLog.RebuiltTapeOn(day, _account).Where(s => s.At >= from).ToList();
            // With no names there is nothing to rebuild from, so the stored rebuilt tape is used
            // if it has two samples; otherwise the result is empty.
            if (names.Count == 0) return own.Count >= 2 ? own : new List<CalrarelTape.Sample>();

            var sources = BrokeragePlusV2View.TapeSourcesFor(_account, day);
            bool haveTicks = false;
            var sources2 = new Dictionary<string, CalrarelTapeRebuild.Source>(StringComparer.OrdinalIgnoreCase);
            foreach (TimoRecap.Name n in names)
            {
                CalrarelTapeRebuild.Source s;
                // A name missing from the sources gets an empty source, and a null symbol is keyed
                // as "".
                if (!sources.TryGetValue(n.Symbol ?? "", out s)) s = new CalrarelTapeRebuild.Source();
                // haveTicks turns true once any name has a fill or at least two minute bars.
                haveTicks |= s.Fills.Count > 0 || s.Minutes.Count >= 2;
                // A session leg needs a close.
                if (!n.Open && !s.ExitAt.HasValue && s.Fills.Count == 0)
                    s.ExitAt = LastMention(calls, n.Symbol);
                sources2[n.Symbol ?? ""] = s;
            }

            // With no fills or minutes to rebuild from, a stored rebuilt tape with two samples is
            // ended on the total and used.
            if (!haveTicks && own.Count >= 2) return EndOnTotal(own, total);

            // TIGmo may still be watching through its wind-down.
            bool windingDown = false;
            // Winding down means the session is still auto-trading, some name is still open, and
            // the day is today. An exception leaves it false.
            try { windingDown = null != session && session.AutoTradingRunning && names.Any(n => n.Open) && day.Date == DateTime.Today; }
            catch (Exception e) { e.ToString(); }
            var win = CalrarelTapeRebuild.Window(calls.Select(c => c.Key), sources2, from, DateTime.Now, windingDown);
            var rebuilt = CalrarelTapeRebuild.Rebuild(win.Key, win.Value, names, sources2);
            // Saves only a rebuild backed by fills or minutes, made while not winding down, whose
            // window starts at or before the day's midnight.
            if (haveTicks && !windingDown && from <= day.Date)
                TimoPlayLog.SaveRebuiltTape(_account, rebuilt);
            return rebuilt;
        }

        /// <summary>
        /// Needs a non-empty tape. A last total within 1.0 of the target is kept as is; for
        /// example, 250.40 against 251.10 differs by 0.70. Otherwise EndOn bends the totals, and
        /// each sample is copied with its bent total rounded to two places.
        /// </summary>
        private static List<CalrarelTape.Sample> EndOnTotal(List<CalrarelTape.Sample> tape, double total)
        {
            if (Math.Abs(tape[tape.Count - 1].Total - total) < 1.0) return tape;

            var bent = CalrarelTapeRebuild.EndOn(tape.Select(s => new KeyValuePair<DateTime, double>(s.At, s.Total)).ToList(), total);
            return tape.Select((s, i) => new CalrarelTape.Sample
            {
                At = s.At, Total = Math.Round(bent[i].Value, 2), BySymbol = s.BySymbol,
                Market5m = s.Market5m, Market15m = s.Market15m, MarketDay = s.MarketDay
            }).ToList();
        }

        /// <summary>
        /// Starts the replay clock where the curve's action begins, never before its first point,
        /// and sweeps toward the first spoken line's moment. A curve without both end times gets no
        /// clock and shows the final total at once.
        /// </summary>
        private void StartReplayCurve(List<TimoShow.Line> show)
        {
            _revealFinal = false;
            DateTime? fullFirst = _spark.FirstTime, fullLast = _spark.LastTime;
            if (!fullFirst.HasValue || !fullLast.HasValue) { _replayClock = null; ShowScore(_replayTotal, true); return; }

            DateTime start = TimoReplayClock.StartOfAction(_spark.Points());
            if (start < fullFirst.Value) start = fullFirst.Value;
            _replayClock = new TimoReplayClock(start, fullLast.Value);

            DateTime firstLine = TimoReplayClock.SweepTarget(start, fullLast.Value,
                TimoReplayClock.FirstMoment(show.Select(l => l.At)));
            _replayClock.GlideTo(firstLine, TimoReplayClock.Sweep, DateTime.Now);
            // Starts the timer only if it is not running, then draws a frame at once.
            if (!_countTimer.IsEnabled) _countTimer.Start();
            CountTick();
        }

        /// <summary>
        /// Glides the clock to a bookmark's time. The MaxValue marker sets _revealFinal so that
        /// CountTick shows the final total at the clock's end. Without a clock, only the final
        /// marker does anything, and it shows the total directly.
        /// </summary>
        private void RevealTo(DateTime at)
        {
            if (null == _replayClock)
            {
                if (DateTime.MaxValue == at) ShowScore(_replayTotal, true);
                return;
            }
            if (DateTime.MaxValue == at) _revealFinal = true;

            _replayClock.GlideTo(at, TimoReplayClock.Glide, DateTime.Now);
            if (!_countTimer.IsEnabled) _countTimer.Start();
            CountTick();
        }

        /// <summary>
        /// One timer frame: reveals the spark up to the clock's time and shows the curve value
        /// there. Once the final reveal reaches the end, it shows the full curve and _replayTotal
        /// instead. The timer stops when the replay ends, the clock is gone or the clock stops
        /// moving; RevealTo restarts it.
        /// </summary>
        private void CountTick()
        {
            if (!_replaying || null == _replayClock) { _countTimer.Stop(); return; }

            DateTime now = DateTime.Now;
            DateTime at = _replayClock.At(now);
            bool over = _revealFinal && _replayClock.AtEnd(now);
            _spark.Reveal(over ? DateTime.MaxValue : at);
            ShowScore(over ? _replayTotal : _spark.ValueAt(at), true);
            if (!_replayClock.Moving(now)) _countTimer.Stop();
        }
    }
}
