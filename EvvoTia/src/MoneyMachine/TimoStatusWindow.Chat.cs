/*
 * Runs the chat panel and a few status lines of the status window. TradeRs asks a chart source for
 * 5-minute bars and races the reply against a 5-second timer. It then turns today's bars into
 * support and resistance prices for the chart host's callback. Ask sends each question down the
 * first route that applies: a review, a direct answer from facts, a trade request, saved study
 * results, or the AI. For the AI route, a facts reply is shown first and then overwritten as AI
 * text arrives. The `_asking` flag is shared between Ask and the AI callbacks, and AddChat keeps
 * only the newest twelve bubbles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using CyleNia.TIProGUI.ChartV2;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;
using WinForms = System.Windows.Forms;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        void TradeRs(string symbol)
        {
            // Wraps this WPF window's native handle so the WinForms-style cards shown below are
            // owned by this window.
            WinForms.IWin32Window owner = new OwnerHandle(new WindowInteropHelper(this).Handle);

            // Either piece can be missing; an exception from MakeSource is swallowed and treated
            // the same as no source.
            var hand = CyleNia.TIProGUI.ChartV2.Host.TimoChart.TradeRsWithTimo;
            IChartDataSource source = null;
            try { source = TimoChartPane.MakeSource?.Invoke(); } catch (Exception first) { first.ToString(); }
            if (hand == null || source == null)
            {
                // When only the host callback is missing, a source was still created and must be
                // disposed here.
                try { source?.Dispose(); } catch (Exception boom) { boom.ToString(); }
                TimoCard.Tell(owner, "Not yet.", "I couldn't read the chart server just now. Press +TIGmo RS again in a moment.");
                return;
            }

            // `answered` lets only the first caller of finish act, whether that is the timer, the
            // bar callback or a failed request. Later calls return at once, so the source is
            // disposed and the card shown just once.
            bool answered = false;
            var giveUp = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            Action<List<ChartBar>> finish = bars =>
            {
                if (answered) return;
                answered = true;
                giveUp.Stop();
                try { source.Dispose(); } catch (Exception boom) { boom.ToString(); }

                // Null means timeout, a failed or empty result, or a request that threw.
                if (bars == null)
                {
                    TimoCard.Tell(owner, "Not yet.", "I couldn't read the chart server just now. Press +TIGmo RS again in a moment.");
                    return;
                }
                // Levels are taken from bars at or after today's open time; no value means there
                // was not enough to find both levels.
                var levels = TimoRs.TodaysLevels(bars, TimoChartPane.TodaysOpenTimeT());
                if (!levels.HasValue)
                {
                    TimoCard.Tell(owner, "Not yet.", TimoRs.NoLevels(symbol));
                    return;
                }
                // The callback takes the support price first, then the resistance price.
                try { hand(symbol, levels.Value.Support.Price, levels.Value.Resistance.Price, owner); }
                catch (Exception first) { first.ToString(); }
            };
            // The timer starts before the request, so a request that never calls back still ends
            // in the "Not yet." card after five seconds.
            giveUp.Tick += (s, e) => finish(null);
            giveUp.Start();

            try
            {
                // Asks for 200 rows of 5-minute bars without extended hours. The reply is
                // marshalled to the dispatcher, and a failed result is mapped to null before
                // finish sees it.
                source.RequestBars(new BarsRequest
                {
                    Symbol = symbol,
                    Minutes = 5,
                    Extended = false,
                    RowCount = 200,
                }, result => Dispatcher.BeginInvoke((Action)(() => finish(result == null || result.Failed ? null : result.Bars))));
            }
            catch (Exception boom)
            {
                boom.ToString();
                // A request that throws at once ends immediately instead of waiting out the timer.
                finish(null);
            }
        }

        /// <summary>
        /// Right-docked children stack from the right in add order, so Ask sits rightmost, then
        /// Coach, then "What happened?". `_question` is added last and fills the remaining width.
        /// </summary>
        FrameworkElement AskRow()
        {
            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            var send = new Button { Content = "Ask", MinWidth = 64, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(6, 0, 0, 0) };
            send.SetResourceReference(FrameworkElement.StyleProperty, "Mc.PrimaryButton");
            send.Click += (s, e) => Ask(_question.Text);
            DockPanel.SetDock(send, Dock.Right);
            row.Children.Add(send);

            var coach = new Button { Content = "Coach", MinWidth = 64, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(6, 0, 0, 0) };
            coach.SetResourceReference(FrameworkElement.StyleProperty, "Mc.Button");
            coach.ToolTip = "Coach TIGmo: \"good entry IPST\", \"bad exit\", \"watch BAK pullback, limit 1.27\". I keep every note with what I saw at that moment, act on a watch, and study the rest tonight.";
            coach.Click += (s, e) => Coach(_question.Text);
            DockPanel.SetDock(coach, Dock.Right);
            row.Children.Add(coach);

            var what = new Button { Content = "What happened?", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(6, 0, 0, 0) };
            what.SetResourceReference(FrameworkElement.StyleProperty, "Mc.Button");
            what.Click += (s, e) => Ask("What happened?");
            DockPanel.SetDock(what, Dock.Right);
            row.Children.Add(what);

            // Enter submits the box; marking the key handled stops it from going on to other
            // handlers.
            _question.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) { Ask(_question.Text); e.Handled = true; } };
            _question.ToolTip = "Ask TIGmo anything about today - \"why are we down?\", \"why did you sell HTZ?\"";
            row.Children.Add(_question);
            return row;
        }

        /// <summary>
        /// Echoes the note and clears the box before checking for a session, so a note typed while
        /// stopped still appears in the chat with the "Start me first" reply.
        /// </summary>
        void Coach(string note)
        {
            note = (note ?? "").Trim();
            if (note.Length == 0) return;

            MoneyMachineSessionClass session = null;
            try { session = _session?.Invoke(); } catch (Exception boom) { boom.ToString(); }
            _question.Text = "";
            AddChat(note, true);
            if (session == null)
            {
                AddChat("Start me first - I take coaching while I'm driving.", false);
                return;
            }

            string reply = null;
            // No extra context is passed as the second argument; a throw leaves reply null, and
            // the fallback text is shown instead.
            try { reply = session.TimoCoachNote(note, null, TimoPerson.Name); } catch (Exception boom) { boom.ToString(); }
            AddChat(reply ?? "I couldn't take that note just now - try again in a moment.", false);
        }

        /// <summary>
        /// `_asking` blocks only AI questions still in flight; review, direct-fact and trade routes
        /// return before it is set.
        /// </summary>
        void Ask(string question)
        {
            question = (question ?? "").Trim();
            if (question.Length == 0 || _asking) return;

            // A review request opens the review view rather than producing a chat answer.
            if (TimoReview.IsAsk(question))
            {
                _question.Text = "";
                AddChat(question, true);
                ShowReview(true);
                return;
            }

            // Built once and used both for the direct answer and, further down, as part of the AI
            // context.
            var known = AnswerFacts();
            TimoAnswers.Reply direct = null;
            try { direct = TimoAnswers.Answer(question, known); } catch (Exception boom) { boom.ToString(); }
            if (direct != null)
            {
                _question.Text = "";
                AddChat(question, true);
                AddChat(direct.Text, false);
                // Finds the first view trade with the answer's symbol, ignoring case; -1 means
                // nothing is selected.
                int index = direct.ShowSymbol == null ? -1 : _viewTrades.FindIndex(t => string.Equals(t.Symbol, direct.ShowSymbol, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) ShowTrade(index, false);
                Say(direct.Spoken ?? direct.Text);
                // The memory entry is tagged "facts: " plus the answer's topic, which separates it
                // from AI answers.
                TimoAsk.Remember(_account, question, null, TimoAnswers.Context(known), direct.Text, "facts: " + direct.Topic);
                return;
            }

            // A true result means the trade request was handled elsewhere; only the box is
            // cleared.
            if (AskForTrade(question))
            {
                _question.Text = "";
                return;
            }

            // Set before the study branch; that branch clears it when it answers, otherwise the AI
            // completion callback clears it.
            _asking = true;
            _question.Text = "";
            MoneyMachineSessionClass session = null;
            try { session = _session?.Invoke(); } catch (Exception boom) { boom.ToString(); }

            // Matches whole words only: "what did you learn?" or "what did you study?" match, but
            // "learning" does not, because no word boundary follows "learn".
            if (Regex.IsMatch(question, @"\b(learn(ed|t)?|stud(y|ied)|adjust)\b", RegexOptions.IgnoreCase))
            {
                // Makes sure today's study exists for this account, and also for the last live
                // account when that is a different account.
                TimoStudyStore.StudyIfMissing(DateTime.Today, _account, session?.TimoLive ?? false);
                string liveAccount = null;
                try { liveAccount = BrokeragePlusV2Settings.Instance.TimoLastLiveAccount; } catch (Exception boom) { boom.ToString(); }
                if (!string.IsNullOrEmpty(liveAccount) && !string.Equals(liveAccount, _account, StringComparison.OrdinalIgnoreCase))
                    TimoStudyStore.StudyIfMissing(DateTime.Today, liveAccount, true);

                TimoStudy.Result study = null;
                // Tries today first, then each earlier day, up to ten days back (eleven loads at
                // most), and stops at the first study found.
                for (int back = 0; study == null && back <= 10; back++)
                    study = TimoStudyStore.Load(DateTime.Today.AddDays(-back), _account);
                // Falls back to the session's last study when nothing recent was stored.
                if (study == null) study = session?.TimoLastStudy;
                if (study != null)
                {
                    AddChat(question, true);
                    AddChat(study.Spoken, false);
                    ShowStudy(study);
                    _asking = false;
                    return;
                }
            }

            // Journal calls come first; when there are none, the view's calls are formatted as
            // "h:mm text" instead.
            var plays = RecentPlays();
            if (plays.Count == 0)
                plays = _viewCalls.Select(c => c.Key.ToString("h:mm") + " " + c.Value).ToList();
            string market = MarketLine();
            string context;
            // Open trades get no exit time. A closed trade without an exit time uses its entry
            // time, and a trade without an entry time uses the viewed day.
            var facts = TimoAsk.Facts(session, out context, plays, known.Trades.Select(t => new CalrarelTrade
            {
                Symbol = t.Symbol,
                Profit = t.Profit,
                EnteredAt = t.EnteredAt ?? _viewDay,
                ExitedAt = t.Open ? null : (t.ExitedAt ?? t.EnteredAt),
            }).ToList(), _viewTape);
            context = context + "\n" + TimoAnswers.Context(known);
            if (market.Length > 0)
                context = context + "\nMARKET MOMENTUM NOW (share of names making new highs): " + market + "\n";

            AddChat(question, true);
            // The facts text is shown at once as a placeholder; the returned TextBlock is
            // rewritten in place by the AI callbacks.
            var answer = AddChat(facts.Text(), false);
            TimoAsk.AskAi(question, context,
                text => Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Partial replies that look like a config are ignored, so the previous text
                    // stays visible.
                    if (!TimoAnswers.LooksLikeConfig(text)) answer.Text = Privacy.Scrub(text);
                })),
                (text, error) => Dispatcher.BeginInvoke((Action)(() =>
                {
                    // The completion callback clears the busy flag. A config-looking reply is
                    // replaced by the facts answer, and a null reply keeps the placeholder.
                    _asking = false;
                    bool scan = TimoAnswers.LooksLikeConfig(text);
                    if (scan) answer.Text = TimoAnswers.Instead(known);
                    else if (text != null) answer.Text = Privacy.Scrub(text);
                    TimoAsk.Remember(_account, question, facts, context, answer.Text,
                        scan ? "facts (the AI answered with a scan)" : text != null ? "ai" : "facts" + (error != null ? " (" + error + ")" : ""));
                })));
        }

        /// <summary>
        /// The outer try returns whatever facts were filled before a failure, so callers always get
        /// an object.
        /// </summary>
        TimoAnswers.Facts AnswerFacts()
        {
            var facts = new TimoAnswers.Facts();
            try
            {
                LoadViewTrades();
                MoneyMachineSessionClass session = null;
                try { session = _session?.Invoke(); } catch (Exception boom) { boom.ToString(); }
                bool running = false;
                try { running = session != null && session.AutoTradingRunning; } catch (Exception boom) { boom.ToString(); }
                facts.Live = running;
                facts.Day = _viewDay;
                facts.Trades = _viewTrades.ToList();
                facts.Calls = _viewCalls.ToList();

                var account = BrokeragePlusV2View.HoldingsFor(_account);
                // While auto-trading, holdings come from the session's riders. Each rider takes
                // its stop from the account holding with the same symbol, ignoring case, or null
                // if there is none.
                if (running)
                {
                    var riders = new List<TimoStatus.Rider>();
                    // If TimoRiders throws, the empty list stays, giving no holdings.
                    try { riders = session.TimoRiders(); } catch (Exception boom) { boom.ToString(); }
                    facts.Holdings = riders.Select(r => new TimoAnswers.Holding
                    {
                        Symbol = r.Symbol,
                        Shares = r.Shares,
                        Short = r.Short,
                        Profit = r.Profit,
                        Stop = account.FirstOrDefault(h => string.Equals(h.Symbol, r.Symbol, StringComparison.OrdinalIgnoreCase))?.Stop,
                    }).ToList();
                }
                else
                {
                    facts.Holdings = account;
                }

                MoneyMachineSettingsClass settings = null;
                try { settings = session?.MoneyMachineSettings; } catch (Exception boom) { boom.ToString(); }
                // Without session settings the rules are described from the momentum plan in
                // Excitement style, with hedging taken from the brokerage setting.
                if (settings == null)
                {
                    settings = TimoFullAuto.MomentumPlan(TimoStyle.Excitement);
                    settings.TimoHedge = BrokeragePlusV2Settings.Instance.TimoBothSides;
                }
                facts.Rules = TimoAnswers.Rules.From(settings, AskMinutesBeforeClose, CloseOutMinutesBeforeClose);
                try { facts.Rules.Swing = session != null && session.TimoSwingOn; } catch (Exception boom) { boom.ToString(); }
                facts.Mode = _mode;
                try
                {
                    // Ready names and stance are only asked for while auto-trading runs.
                    if (session != null && session.AutoTradingRunning)
                    {
                        string stance;
                        facts.Ready = session.TimoReadyNames(out stance);
                        facts.Stance = stance;
                    }
                }
                catch (Exception boom) { boom.ToString(); }
            }
            catch (Exception boom) { boom.ToString(); }
            return facts;
        }

        /// <summary>
        /// Customer bubbles sit on the right with a 60-pixel left margin; TIGmo's sit on the left
        /// with a 30-pixel right margin. Text is scrubbed before display. The TextBlock is returned
        /// so Ask can rewrite it later.
        /// </summary>
        TextBlock AddChat(string text, bool fromCustomer)
        {
            var bubble = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(fromCustomer ? 60 : 0, 0, fromCustomer ? 0 : 30, 6),
                HorizontalAlignment = fromCustomer ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left,
            };
            bubble.SetResourceReference(Border.BackgroundProperty, fromCustomer ? "InsetBrush" : "SurfaceBrush");
            var line = new TextBlock { Text = Privacy.Scrub(text), FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
            line.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            bubble.Child = line;
            // Only twelve bubbles are kept; adding a thirteenth removes the oldest.
            _chat.Children.Add(bubble);
            while (_chat.Children.Count > 12) _chat.Children.RemoveAt(0);
            (_chat.Parent as ScrollViewer)?.ScrollToEnd();
            return line;
        }

        /// <summary>
        /// Reads journal entries from 4000 before Latest (never below zero). It keeps lines that
        /// are not routine, fall after the session start and belong to this account.
        /// </summary>
        List<string> RecentPlays()
        {
            var plays = new List<string>();
            var lines = MoneyMachineJournalLog.Since(Math.Max(0L, MoneyMachineJournalLog.Latest - 4000))
                .Where(l => !l.Routine && l.At >= TimoSessionMark.Start && l.Account == _account);
            foreach (var line in lines)
            {
                string call = TimoCalls.Call(line.Text, null);
                // Lines that TimoCalls does not recognize as a call are skipped.
                if (call == null) continue;
                string entry = line.At.ToString("h:mm") + " " + call;
                // Only back-to-back repeats are dropped: the same call twice in one minute gives
                // one entry, but it is kept again after a different entry.
                if (plays.Count == 0 || plays[plays.Count - 1] != entry) plays.Add(entry);
            }
            return plays;
        }

        /// <summary>
        /// Builds the mode badge: a mode sign beside a bold title and a short muted line, with the
        /// mode's promise as its tooltip.
        /// </summary>
        static FrameworkElement ModeBadge(MmEntryMode mode)
        {
            var badge = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(8, 3, 10, 3), Margin = new Thickness(12, 2, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
            badge.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new BrokeragePlusV2View.MmSkiSign(mode) { Width = 14, Height = 14, Margin = new Thickness(0, 0, 7, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center });
            var words = new StackPanel();
            var title = new TextBlock { Text = TimoFullAuto.ModeTitle(mode), FontSize = 11.5, FontWeight = FontWeights.Bold };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            words.Children.Add(title);
            words.Children.Add(Muted(TimoFullAuto.ModeShort(mode), 10));
            row.Children.Add(words);
            badge.Child = row;
            badge.ToolTip = TimoFullAuto.ModePromise(mode);
            return badge;
        }

        /// <summary>
        /// Shows a result only while driving with a session. Live mode uses capital trades and also
        /// needs the account's day profit, or the line is hidden. Any exception hides it too.
        /// </summary>
        void ShowReturnOnCapital(MoneyMachineSessionClass session, bool driving, double? accountDay)
        {
            TimoCapital.Result result = null;
            if (driving && session != null)
            {
                try
                {
                    var trades = _live ? (IEnumerable<CalrarelTrade>)session.TimoCapitalTrades() : session.TimoTrades();
                    // Only trades entered today count.
                    result = TimoCapital.For(trades.Where(t => t.EnteredAt.Date == DateTime.Today), DateTime.Now);
                    if (_live)
                        result = accountDay.HasValue ? TimoCapital.WithDayProfit(result, accountDay.Value) : null;
                }
                catch (Exception boom)
                {
                    boom.ToString();
                    result = null;
                }
            }
            if (result == null)
            {
                _returnLine.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            _returnLine.Text = TimoCapital.Line(result) + (_live ? " · whole account" : "");
            _returnLine.ToolTip = TimoCapital.Explain(result);
            // A zero return is coloured as a gain.
            _returnLine.SetResourceReference(TextBlock.ForegroundProperty, result.ReturnPercent >= 0 ? "GainBrush" : "LossBrush");
            _returnLine.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// `mine` holds today's trade symbols that are not the person's, plus rider symbols not
        /// from the person. Held overnight wins over everything, so a name held overnight and
        /// traded today counts as Overnight.
        /// </summary>
        List<TimoDaySplit.Name> SplitNames(MoneyMachineSessionClass session, List<TimoStatus.Rider> riders)
        {
            var mine = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var trade in session?.TimoTrades() ?? new List<CalrarelTrade>())
            {
                if (trade != null && trade.Symbol != null && trade.EnteredAt.Date == DateTime.Today
                    && session?.TimoIsPersonsTrade(trade.Symbol) != true)
                    mine.Add(trade.Symbol);
            }
            foreach (var rider in riders ?? new List<TimoStatus.Rider>())
            {
                if (rider != null && rider.Symbol != null && !rider.FromPerson)
                    mine.Add(rider.Symbol);
            }
            return BrokeragePlusV2View.DayNamesFor(_account, DateTime.Today).Select(n => new TimoDaySplit.Name
            {
                Symbol = n.Symbol,
                Today = n.Today,
                Shares = n.Shares,
                Kind = n.HeldOvernight ? TimoDaySplit.Kind.Overnight : mine.Contains(n.Symbol) ? TimoDaySplit.Kind.Tigmo : TimoDaySplit.Kind.PersonToday,
            }).ToList();
        }

        /// <summary>
        /// Shows "-" when not running. The colour changes only at 0.5 or more either way, so 0.3
        /// stays in the plain text colour.
        /// </summary>
        void ShowOpen(double open, bool running)
        {
            _openScore.Text = running ? TimoDayScore.Cents(open) : "-";
            _openScore.SetResourceReference(TextBlock.ForegroundProperty, open >= 0.5 ? "GainBrush" : open <= -0.5 ? "LossBrush" : "TextBrush");
        }

        /// <summary>
        /// A profit is shown even when stopped if it is at least half a cent either way. Colour
        /// needs a whole unit, so 0.75 shows in the plain colour.
        /// </summary>
        void ShowScore(double profit, bool running)
        {
            _score.Text = running || Math.Abs(profit) >= 0.005 ? TimoDayScore.Cents(profit) : "-";
            _score.SetResourceReference(TextBlock.ForegroundProperty, profit >= 1 ? "GainBrush" : profit <= -1 ? "LossBrush" : "TextBrush");
        }
    }
}
