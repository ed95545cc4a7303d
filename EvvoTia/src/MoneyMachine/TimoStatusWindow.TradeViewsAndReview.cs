/*
 * Handles the per-trade view and the offer of a review after the close. LoadViewTrades rebuilds
 * the shared fields _viewDay, _viewCalls, _viewTape and _viewTrades from the play log, the live
 * session and the broker tape sources. AskForTrade, StepTrade and ShowSymbolTrade then choose an
 * index into _viewTrades, and ShowTrade draws that one trade. BackToTotal sets _viewIndex back to
 * -1 and redraws the whole session. ShowExtremes builds the best/worst strip, falling back to the
 * last logged session when nothing is live, with 30-second caches for that fallback.
 * MaybeOfferReviewAfterClose runs a check at most once a minute and shows the review card once
 * something is worth offering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        /// <summary>
        /// Returns the cached curve if it was built less than 30 seconds ago, otherwise rebuilds it
        /// from the last logged day. For example, calls at 10:00:00 and 10:00:20 get the same list,
        /// and a call at 10:00:31 rebuilds it.
        /// </summary>
        private List<CalrarelTape.Sample> ParkedCurve()
        {
            if ((DateTime.Now - _parkedCurveAt).TotalSeconds < 30) return _parkedCurve;
            // The stamp is set before the try, so a failing rebuild is not retried on every call
            // within the next 30 seconds.
            _parkedCurveAt = DateTime.Now;
            try
            {
                var calls = TimoPlayLog.LastDay(_account);
                // With no log entries, an empty curve is cached and returned.
                if (calls.Count == 0) return _parkedCurve = new List<CalrarelTape.Sample>();
                var day = calls[0].At.Date;
                // Only entries that TimoCalls.Call recognises become dots on the curve.
                var dots = calls.Where(p => TimoCalls.Call(p.Call) != null)
                                .Select(p => new KeyValuePair<DateTime, string>(p.At, p.Call)).ToList();
                // Per-symbol day names are fetched only when the logged day is today; an older day
                // gets an empty list.
                var today = day == DateTime.Today
                    ? BrokeragePlusV2View.DayNamesFor(_account, day)
                    : new List<TimoRecap.Name>();
                // No live session is passed, so the curve comes only from the logged day.
                _parkedCurve = SessionCurve(null, day, day, dots, today);
            }
            catch (Exception ex) { ex.ToString(); _parkedCurve = new List<CalrarelTape.Sample>(); }
            return _parkedCurve;
        }

        /// <summary>
        /// Adds five chips to the shared _tradeChips panel and returns that panel. The four step
        /// chips go through StepTrade, so they work even before a question has loaded any trades.
        /// </summary>
        private FrameworkElement TradeChips()
        {
            _tradeChips.Children.Add(Chip("◀ Back to total", "The whole session's P/L again (or say \"back\")", BackToTotal, chart: true));
            _tradeChips.Children.Add(Chip("Best", "The day's biggest winner", () => StepTrade(TimoTradeView.Kind.Best), false));
            _tradeChips.Children.Add(Chip("Worst", "The day's biggest loser", () => StepTrade(TimoTradeView.Kind.Worst), false));
            _tradeChips.Children.Add(Chip("‹ Prev", "The trade before this one", () => StepTrade(TimoTradeView.Kind.Previous), false));
            _tradeChips.Children.Add(Chip("Next ›", "The next trade", () => StepTrade(TimoTradeView.Kind.Next), false));
            return _tradeChips;
        }

        /// <summary>
        /// Returns false when the question is not a trade request, leaving it for other handlers.
        /// Returns true once it has answered in chat. "Back" counts only while a single trade is
        /// shown, that is when _viewIndex is 0 or more.
        /// </summary>
        bool AskForTrade(string question)
        {
            // Trades are reloaded first so that Parse can match the symbols traded that day.
            LoadViewTrades();
            var req = TimoTradeView.Parse(question, _viewTrades.Select(t => t.Symbol));
            if (req.Kind == TimoTradeView.Kind.None) return false;
            if (req.Kind == TimoTradeView.Kind.Back && _viewIndex < 0) return false;
            // The question is echoed into chat only after it is known to be handled here.
            AddChat(question, fromCustomer: true);
            if (req.Kind == TimoTradeView.Kind.Back)
            {
                BackToTotal();
                // Today reads as "day" and any other day as its weekday name, e.g. "Back to the
                // whole Friday."
                AddChat("Back to the whole " + (_viewDay == DateTime.Today ? "day" : _viewDay.ToString("dddd")) + ".", fromCustomer: false);
                return true;
            }
            if (_viewTrades.Count == 0) { AddChat("No trades to show yet - once TIGmo trades, ask me again.", fromCustomer: false); return true; }
            // Pick works relative to the current _viewIndex and gives -1 when the requested symbol
            // is not in the list.
            int index = TimoTradeView.Pick(req, _viewTrades, _viewIndex);
            if (index < 0)
            {
                AddChat("I didn't trade " + req.Symbol + (_viewDay == DateTime.Today ? " today." : " that day.")
                        + " Traded: " + string.Join(", ", _viewTrades.Select(t => t.Symbol)) + ".", fromCustomer: false);
                return true;
            }
            // say: true also posts the headline in chat and speaks it.
            ShowTrade(index, say: true);
            return true;
        }

        /// <summary>
        /// Loads trades only when the list is empty, so chip clicks reuse the current list; a pick
        /// of -1 is ignored silently.
        /// </summary>
        void StepTrade(TimoTradeView.Kind kind)
        {
            if (_viewTrades.Count == 0) LoadViewTrades();
            int index = TimoTradeView.Pick(new TimoTradeView.Request { Kind = kind }, _viewTrades, _viewIndex);
            if (index >= 0) ShowTrade(index, say: false);
        }

        /// <summary>
        /// Fills _viewDay, _viewCalls, _viewTape and _viewTrades in that order, because the time
        /// lookup below reads _viewDay and _viewCalls. Any exception is swallowed, which can leave
        /// some fields from the previous load.
        /// </summary>
        void LoadViewTrades()
        {
            try
            {
                MoneyMachineSessionClass active = null;
                // A missing or throwing session getter leaves active null, and the broker view is
                // used instead.
                try { active = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
                var calls = TimoPlayLog.LastDay(_account);
                // With no log entries the view falls back to today.
                _viewDay = calls.Count > 0 ? calls[0].At.Date : DateTime.Today;
                _viewCalls = calls.Where(p => TimoCalls.Call(p.Call) != null)
                                  .Select(p => new KeyValuePair<DateTime, string>(p.At, p.Call)).ToList();
                // For today, the live session's names are preferred, with the broker view used
                // when the session is null or returns null.
                var today = _viewDay == DateTime.Today
                    ? active?.TimoDayNames(_viewDay) ?? BrokeragePlusV2View.DayNamesFor(_account, _viewDay)
                    : new List<TimoRecap.Name>();
                _viewTape = SessionCurve(active, _viewDay, _viewDay, _viewCalls, today);
                // With no names, the last tape sample's per-symbol values stand in, so a day with
                // tape but no name list still yields trades.
                if (today.Count == 0 && _viewTape.Count > 0)
                    today = _viewTape[_viewTape.Count - 1].BySymbol
                        .Select(kv => new TimoRecap.Name { Symbol = kv.Key, Today = kv.Value }).ToList();
                var sources = BrokeragePlusV2View.TapeSourcesFor(_account, _viewDay);
                var live = new List<CalrarelTrade>();
                try { live = active?.TimoTrades() ?? live; } catch (Exception ex) { ex.ToString(); }
                // Day receives a lookup from a symbol to its first entry and last exit, each
                // filled from the first source that has it.
                _viewTrades = TimoTradeView.Day(today, symbol => {
                    // Live trades match case-insensitively and must have been entered on the view
                    // day.
                    var mine = live.Where(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase)
                                               && t.EnteredAt.Date == _viewDay).ToList();
                    DateTime? first = mine.Count > 0 ? mine.Min(t => t.EnteredAt) : (DateTime?)null;
                    // A last exit is taken only when every matching trade has exited. For example,
                    // with one of two trades still open, last stays null and falls through to the
                    // tape source's exit, then to the last "S" mark.
                    DateTime? last = mine.Count > 0 && mine.All(t => t.ExitedAt.HasValue)
                        ? mine.Max(t => t.ExitedAt) : (DateTime?)null;
                    CalrarelTapeRebuild.Source source;
                    if (sources.TryGetValue(symbol, out source))
                    {
                        // Tape fills supply the entry time only when the live trades gave none.
                        if (first == null && source.Fills.Count > 0) first = source.Fills.Min(f => f.At);
                        if (last == null) last = source.ExitAt;
                    }
                    var marks = TimoTradeView.Marks(_viewCalls, symbol);
                    // The first "B" mark and the last "S" mark from the logged calls are the final
                    // fallbacks.
                    first = first ?? marks.Where(m => "B" == m.Letter).Select(m => (DateTime?)m.At).FirstOrDefault();
                    last = last ?? marks.Where(m => "S" == m.Letter).Select(m => (DateTime?)m.At).LastOrDefault();
                    return new KeyValuePair<DateTime?, DateTime?>(first, last);
                });
                // An index past the end of a shrunken list is reset to -1, meaning the whole day.
                if (_viewIndex >= _viewTrades.Count) _viewIndex = -1;
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Uses the live session's trades since the session mark. When there are none and nothing
        /// is running, it uses the parked trades from the last logged day, reloaded at most every
        /// 30 seconds.
        /// </summary>
        void ShowExtremes(MoneyMachineSessionClass session, bool running)
        {
            var trades = new List<TimoTradeView.Trade>();
            bool parked = false;
            if (session != null)
            {
                try { trades = TimoTradeView.FromRecords(session.TimoTrades(), TimoSessionMark.Start); } catch (Exception ex) { ex.ToString(); }
            }
            if (trades.Count == 0 && !running)
            {
                if ((DateTime.Now - _parkedTradesAt).TotalSeconds >= 30)
                {
                    _parkedTradesAt = DateTime.Now;
                    LoadViewTrades();
                    // ToList keeps the parked list separate from _viewTrades, which
                    // ShowSymbolTrade may append to.
                    _parkedTrades = _viewTrades.ToList();
                }
                trades = _parkedTrades;
                parked = true;
            }
            var extremes = TimoTradeView.Extremes(trades);
            // The key joins label, symbol and money for each extreme, with an "L|" prefix for
            // parked figures. The strip is rebuilt only when this text changes.
            string shown = (parked ? "L|" : "") + string.Join("|", extremes.Select(s => s.Key + s.Value.Symbol + TimoCalls.Money(s.Value.Profit, true)));
            if (shown == _extremesShown) return;
            _extremesShown = shown;
            _extremes.Children.Clear();
            _extremes.Visibility = extremes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var item in extremes)
            {
                var trade = item.Value;
                var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 18, 0),
                                            Cursor = Cursors.Hand, Background = Brushes.Transparent,
                                            ToolTip = "Show " + trade.Symbol + " on its own - Back to total returns" };
                var label = new TextBlock { Text = item.Key.ToUpperInvariant() + "  ", FontSize = 10.5, FontWeight = FontWeights.SemiBold,
                                            VerticalAlignment = VerticalAlignment.Center };
                label.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                var sym = new TextBlock { Text = trade.Symbol + " ", FontSize = 12.5, FontWeight = FontWeights.Bold,
                                          VerticalAlignment = VerticalAlignment.Center };
                sym.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var money = new TextBlock { Text = TimoCalls.Money(trade.Profit, true) + (trade.Open ? " open" : ""),
                                            FontSize = 12.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
                // Colour follows whole units: a profit of 1 or more shows as gain, -1 or less as
                // loss, and anything between, e.g. 0.40, in plain text colour.
                money.SetResourceReference(TextBlock.ForegroundProperty, trade.Profit >= 1 ? "GainBrush" : trade.Profit <= -1 ? "LossBrush" : "TextBrush");
                line.Children.Add(label);
                line.Children.Add(sym);
                line.Children.Add(money);
                // Each line's click handler captures its own symbol and trade.
                var symbol = trade.Symbol;
                line.MouseLeftButtonUp += (o, e) => ShowSymbolTrade(symbol, trade);
                _extremes.Children.Add(line);
            }
            // The "LAST SESSION" tag is added only when parked figures are on show.
            if (parked && extremes.Count > 0)
            {
                var tag = Muted("LAST SESSION", 10);
                tag.VerticalAlignment = VerticalAlignment.Center;
                _extremes.Children.Add(tag);
            }
        }

        /// <summary>
        /// Reloads the trades and finds the symbol case-insensitively. A symbol that is missing
        /// gets the clicked trade appended so it can still be shown; one that is found takes the
        /// clicked profit, so the chart matches the strip.
        /// </summary>
        void ShowSymbolTrade(string symbol, TimoTradeView.Trade fallback)
        {
            LoadViewTrades();
            int index = _viewTrades.FindIndex(x => string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && fallback != null) { _viewTrades.Add(fallback); index = _viewTrades.Count - 1; }
            else if (index >= 0 && fallback != null) _viewTrades[index].Profit = fallback.Profit;
            if (index >= 0) ShowTrade(index, say: false);
        }

        /// <summary>
        /// Ignores an out-of-range index. A running replay is ended, and its speech cancelled,
        /// before the chart switches.
        /// </summary>
        void ShowTrade(int index, bool say)
        {
            if (index < 0 || index >= _viewTrades.Count) return;
            if (_replaying) { try { _voice?.CancelAll(); } catch (Exception ex) { ex.ToString(); } EndReplay(); }
            _viewIndex = index;
            var trade = _viewTrades[index];
            var marks = TimoTradeView.Marks(_viewCalls, trade.Symbol);
            // The curve for the trade is taken from _viewTape, and the text passed with it goes to
            // the spark chart alongside that curve.
            var curve = TimoTradeView.Curve(trade, _viewTape);
            _spark.SetTrade(curve, marks, "No minute-by-minute record was kept for this trade - the result is the account's.");
            string headline = TimoTradeView.Headline(trade, _viewTrades);
            // The score is shown as running and the return line is hidden.
            ShowScore(trade.Profit, running: true);
            _returnLine.Visibility = Visibility.Collapsed;
            // Builds the label from the rank and the position, e.g. "AAPL - TRADE  ·  2 OF 5" when
            // Rank gives null for a closed trade.
            _scoreLabel.Text = (trade.Symbol + " - " + (TimoTradeView.Rank(trade, _viewTrades)
                ?? (trade.Open ? "still open" : "trade"))).ToUpperInvariant() + "  ·  " + (index + 1) + " OF " + _viewTrades.Count;
            string times = TimoTradeView.Times(trade);
            string why = TimoTradeView.Why(_viewCalls, trade.Symbol);
            // Empty parts are skipped, and the info line is hidden when both parts are empty.
            _tradeInfo.Text = string.Join("  ·  ", new[] { times, why }.Where(s => !string.IsNullOrEmpty(s)));
            _tradeInfo.Visibility = _tradeInfo.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            _tradeChips.Visibility = Visibility.Visible;
            if (say)
            {
                AddChat(headline + "." + (times.Length > 0 ? " " + times + "." : "")
                        + (why != null ? " " + why : "") + " Say \"back\" for the whole day.", fromCustomer: false);
                Say(TimoTradeView.Spoken(trade, _viewTrades));
            }
        }

        /// <summary>
        /// Returns to the whole session by clearing the single-trade state and chart. _sparkAt is
        /// reset to the earliest possible time before Refresh runs; a failing Refresh is swallowed.
        /// </summary>
        void BackToTotal()
        {
            _viewIndex = -1;
            _tradeInfo.Visibility = Visibility.Collapsed;
            _tradeChips.Visibility = Visibility.Collapsed;
            _spark.SetData(new List<CalrarelTape.Sample>());
            _sparkAt = DateTime.MinValue;
            try { Refresh(); } catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Loads the tuning before the review, so trades are judged against the current rules. day
        /// receives the day of the last logged trades.
        /// </summary>
        TimoReview.Result LoadReview(out DateTime day)
        {
            TimoTuningStore.EnsureLoaded();
            var trades = TimoPlayLog.LastTrades(_account, out day);
            return TimoReview.Review(trades, TimoTuning.Current, 3);
        }

        /// <summary>
        /// Checks at most once every 60 seconds, and not at all once an offer has been made today.
        /// </summary>
        private void MaybeOfferReviewAfterClose()
        {
            var now = DateTime.Now;
            if ((now - _reviewCheckedAt).TotalSeconds < 60 || _reviewOfferedFor == DateTime.Today) return;
            _reviewCheckedAt = now;
            try
            {
                var phase = BrokeragePlusV2View.TimoPhaseNow();
                // Goes on in post-market, or when the market is closed and the market-time hour is
                // 16 or later. Closed at 9:00 market time returns here.
                if (phase != TimoMarket.Phase.PostMarket)
                    if (TimoMarket.Phase.Closed != phase || CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone().Hour < 16) return;
                MoneyMachineSessionClass session = null;
                try { session = _session?.Invoke(); } catch (Exception ex) { ex.ToString(); }
                // Holds off only while auto-trading still runs in post-market with positions held.
                if (session != null && session.AutoTradingRunning
                    && TimoMarket.Phase.PostMarket == phase                    && session.HeldPositionCount > 0) return;
                // Requires trades logged today.
                if (TimoPlayLog.TradesOn(DateTime.Today, _account).Count == 0) return;
                OfferReview();
            }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Does nothing while the card is already visible or the review is empty. _reviewOfferedFor
        /// is set only once something is offered, so an empty review lets later checks try again.
        /// </summary>
        private void OfferReview()
        {
            if (_reviewCard.Visibility == Visibility.Visible) return;
            var review = LoadReview(out var day);
            if (review.Count == 0) return;
            _reviewOfferedFor = DateTime.Today;

            string when = day.Date == DateTime.Today ? "today" : day.ToString("dddd");
            string line = "Want my trade review for " + when + "? " + review.Headline
                        + (review.Suggestions.Count > 0 ? " I have " + (1 == review.Suggestions.Count ? "one rule change" : review.Suggestions.Count + " rule changes") + " to suggest." : "");
            StyleCard(_reviewCard);
            var row = new DockPanel();
            var yes = CardButton("Show me", primary: true);
            var later = CardButton("Not now", primary: false);
            later.Click += (s, e) => _reviewCard.Visibility = Visibility.Collapsed;
            yes.Click += (s, e) => ShowReview(fresh: false);
            // Both buttons dock right, and "Show me" is added first so it sits rightmost. The
            // text, added last, fills the remaining width.
            DockPanel.SetDock(yes, Dock.Right);
            DockPanel.SetDock(later, Dock.Right);
            row.Children.Add(yes);
            row.Children.Add(later);
            var text = new TextBlock { Text = line, FontSize = 12.5, FontWeight = FontWeights.SemiBold,
                                       VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            row.Children.Add(text);
            _reviewCard.Child = row;
            _reviewCard.Visibility = Visibility.Visible;
            Say("Want my trade review for " + when + "?");
        }
    }
}
