/*
 * Implements the automated-trading helpers that enter, short, reverse into or skip symbols, and
 * writes their lines to the session journal. One path enters watched symbols when their price
 * reaches a support or resistance line. Another notes trades the user closed. Top calls are kept
 * in a dated per-account file, and each called symbol may be shorted once a day. The reverse mode
 * is decided day by day, with a reverse book that is saved only when its text changes. Backup
 * names are ranked by their moves and handed to a bargain watch. The entry paths share
 * _enteringSymbolPositions, the position cap and TakeClaim before CreateSymbolPosition, and
 * several day-keyed caches reset when the date changes.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Speech.Synthesis;
using System.Web;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Markup;
using EvvoTia.MoneyMachine.Ports;
using WeifenLuo.WinFormsUI.Docking;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using TIWpf = System.Windows.Controls;
using TIWpfMedia = System.Windows.Media;
using static CyleNia.TIProData.TopListRequest;
using System.Web.UI;
using System.Windows.Forms;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : Listener
    {
        /// <summary>
        /// Enters a watched symbol long or short once its price reaches the watched support or resistance line.
        /// </summary>
        private void TimoRsPass()
        {
            // Nothing runs while auto trading is off or the market is closed, so watches simply
            // wait.
            if (!_autoTradingRunning || !GuiEnvironment.IsMarketOpenNow()) return;
            List<KeyValuePair<String, CalrarelRsWatch>> watches;
            // The watches are copied under the lock, and the loop walks the copy, so removing
            // entries from _timoRs inside the loop cannot disturb the enumeration.
            lock (_timoRs)
            {
                watches = _timoRs.ToList();
            }
            if (watches.Count == 0) return;
            // While the session is closing, every watch is dropped rather than entered.
            if (TimoClosing)
            {
                lock (_timoRs)
                {
                    _timoRs.Clear();
                }
                return;
            }
            foreach (KeyValuePair<String, CalrarelRsWatch> pair in watches)
            {
                String symbol = pair.Key;
                CalrarelRsWatch watch = pair.Value;
                // A symbol already held in an open position ends its watch; the symbol match
                // ignores case.
                if (_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open && String.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                {
                    lock (_timoRs)
                    {
                        _timoRs.Remove(symbol);
                    }
                    continue;
                }
                double? last = GetTopListServiceSymbolLastPrice(symbol);
                // Without a positive last price the watch is kept and tried again on the next
                // pass.
                if (!last.HasValue || last.Value <= 0) continue;
                EvvoTia.BrokeragePlusV2.TimoRs.Side side = EvvoTia.BrokeragePlusV2.TimoRs.Decide(watch.Support, watch.Resistance, last.Value);
                // None means the price has reached neither line yet, so the watch stays in place.
                if (side == EvvoTia.BrokeragePlusV2.TimoRs.Side.None) continue;
                // A pause, a halt, an entry already under way or a full position cap all skip the
                // symbol but keep its watch, so it can still fire later.
                if (TimoPaused || _haltedSymbols.Contains(symbol) || _enteringSymbolPositions.Contains(symbol)) continue;
                if (HeldPositionCount + WorkingEntryCount >= PositionCap) continue;
                MoneyMachineSettingsClass strategy = _moneyMachineSettings;
                // Shares are the position size divided by the price, rounded down; for example
                // 5000 / 37.5 = 133.33, which gives 133.
                decimal shares = Math.Floor((decimal)strategy.PositionSize / (decimal)last.Value);
                if (strategy.MaxLossPerTradeDollars > 0m)
                {
                    // The loss cap treats 2% of the price as the risk per share; at a last of 50
                    // that is 1.00 a share, and SharesWithinMaxLoss can only lower the count.
                    shares = Math.Min(shares, EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.SharesWithinMaxLoss(shares, (decimal)(last.Value * 0.02), strategy.MaxLossPerTradeDollars));
                }
                // A price too high for even one share skips the symbol, and the watch is kept.
                if (shares < 1m) continue;
                Boolean shortIt = side == EvvoTia.BrokeragePlusV2.TimoRs.Side.Short;
                lock (_timoRs)
                {
                    // The watch is removed before the order is created, so it fires only once.
                    _timoRs.Remove(symbol);
                }
                // The line names the level that was hit: resistance for a short, support for a
                // long.
                _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoRs.InLine(symbol, side, shortIt ? watch.Resistance : watch.Support, last.Value, shares));
                TimoKeepEntryFacts(symbol, shortIt ? "rs_short" : "rs_long", strategy.RuleName, last);
                _timoExtended.Remove(symbol);
                // Marking the symbol as entering before CreateSymbolPosition makes this pass and
                // the top-call short skip it until the entry settles.
                _enteringSymbolPositions.Add(symbol);
                TakeClaim(strategy, symbol);
                CreateSymbolPosition(symbol, 0, shares, last.Value, false, strategy, shortIt, false);
            }
        }

        /// <summary>
        /// Looks at trades the user closed recently and writes a line when the price since then is worth mentioning.
        /// </summary>
        private void TimoExitCheckPass()
        {
            // Runs only in a Timo session during market hours.
            if (!IsTimoSession || !GuiEnvironment.IsMarketOpenNow()) return;
            DateTime nowTime = DateTime.Now;
            foreach (EvvoTia.BrokeragePlusV2.CalrarelTrade trade in TimoTrades())
            {
                // Only finished trades with an exit price and time, whose reason is exactly "you
                // closed it", are looked at.
                if (trade == null || trade.Open || !trade.Exit.HasValue || !trade.ExitedAt.HasValue || String.IsNullOrEmpty(trade.Symbol) || !String.Equals(trade.Why, "you closed it", StringComparison.Ordinal)) continue;
                // The time since the exit is measured in minutes, and the same figure is passed to
                // WorthSaying.
                double minutes = (nowTime - trade.ExitedAt.Value).TotalMinutes;
                if (minutes > TimoCancelWaitSeconds) continue;
                // Symbol plus entry ticks identifies a single trade, so a symbol traded twice a
                // day can get one line for each trade, and _timoGoodExitSaid stops any repeat.
                String key = trade.Symbol + "|" + trade.EnteredAt.Ticks;
                if (_timoGoodExitSaid.Contains(key)) continue;
                double? price = GetTopListServiceSymbolLastPrice(trade.Symbol);
                // When the top-list price is missing, the broker position's last price is used
                // instead.
                if (!price.HasValue || price.Value <= 0)
                {
                    Position position = GetPosition(trade.Symbol, SessionUserAccountId, SessionBrokerInternalCode);
                    if (position != null && position.Last > 0m) price = (double)position.Last;
                }
                if (!price.HasValue || price.Value <= 0) continue;
                // Nothing is recorded when the move is not worth saying, so the trade is checked
                // again on later passes while it stays within the time window.
                if (!EvvoTia.BrokeragePlusV2.TimoExitCheck.WorthSaying(trade.Short, trade.Exit.Value, price.Value, trade.Shares, minutes)) continue;
                _timoGoodExitSaid.Add(key);
                Boolean youClosedIt = String.Equals(trade.Why, "you closed it", StringComparison.Ordinal);
                _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoExitCheck.Line(trade.Symbol, youClosedIt, trade.Short, trade.Exit.Value, price.Value, trade.Shares));
            }
        }

        /// <summary>
        /// The date uses the invariant culture, so the file name does not depend on the machine's
        /// locale; without an account name, "account" stands in the name.
        /// </summary>
        private String TimoTopsPath()
        {
            return System.IO.Path.Combine(MoneyMachine.TimoPlayLog.Folder(), "tops-" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-" + (_account?.Name ?? "account") + ".txt");
        }

        /// <summary>
        /// Loads the day's tops on first use and again when the date changes; a missing file gives
        /// an empty Tops, and a read failure does too.
        /// </summary>
        private EvvoTia.BrokeragePlusV2.TimoOpposite.Tops TimoTops()
        {
            if (_timoTops == null || _timoTopsDay != DateTime.Today)
            {
                _timoTopsDay = DateTime.Today;
                // Clearing the shorted set on a new day lets each symbol be top-shorted once per
                // day.
                _timoTopShorted.Clear();
                try
                {
                    String path = TimoTopsPath();
                    _timoTops = System.IO.File.Exists(path)
                        ? EvvoTia.BrokeragePlusV2.TimoOpposite.Tops.FromLines(System.IO.File.ReadAllLines(path))
                        : new EvvoTia.BrokeragePlusV2.TimoOpposite.Tops();
                }
                catch (Exception e)
                {
                    e.ToString();
                    _timoTops = new EvvoTia.BrokeragePlusV2.TimoOpposite.Tops();
                }
            }
            return _timoTops;
        }

        private void TimoTopCalled(MoneyMachineSettingsClass strategy, String symbol, double last, int minutesSinceHigh)
        {
            EvvoTia.BrokeragePlusV2.TimoOpposite.Tops tops = TimoTops();
            // The file is rewritten only when Call reports a change, so a repeated call costs no
            // disk write.
            if (tops.Call(symbol, DateTime.Now))
            {
                try { System.IO.File.WriteAllLines(TimoTopsPath(), tops.ToLines()); }
                catch (Exception e) { e.ToString(); }
            }
            // Shorting a top call needs TimoTideSide switched on; with no settings it counts as
            // off.
            if (!(_moneyMachineSettings?.TimoTideSide ?? false)) return;
            if (!EvvoTia.BrokeragePlusV2.TimoOpposite.TopShortAllowed(
                EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode), last, TimoHaltedToday(symbol))) return;
            // The tide gate sees the market first: on a market that does not fit, the call is written down and nothing is shorted.
            EvvoTia.BrokeragePlusV2.MarketMomentum momentum = EvvoTia.BrokeragePlusV2.MomentumFeed.Latest;
            // Momentum counts only when it is real data rather than a sample and was received less
            // than five minutes ago; missing or stale momentum does not block the short.
            if (momentum != null && !momentum.Sample && (DateTime.Now - momentum.Received).TotalMinutes < 5 && !EvvoTia.BrokeragePlusV2.TimoOpposite.TopShortFitsMarket(momentum.Last15m?.BullishPercent, momentum.Last5m?.BullishPercent))
            {
                // HashSet.Add returns false for a symbol already added, so the held line is
                // written once per symbol, and only when the fifteen-minute bullish percent is
                // known; the short is skipped either way.
                if (_timoTopShortHeldSaid.Add(symbol) && momentum.Last15m?.BullishPercent is double b)
                {
                    _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoOpposite.TopShortHeldLine(symbol, b));
                }
                return;
            }
            // The shorted set keeps this to one top short per symbol per day, even if later checks
            // stop the entry.
            if (_timoTopShorted.Contains(symbol) || TimoPaused || TimoClosing || _haltedSymbols.Contains(symbol) || _enteringSymbolPositions.Contains(symbol)) return;
            if (_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open && String.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase))) return;
            if (HeldPositionCount + WorkingEntryCount >= PositionCap) return;
            // A null strategy falls back to the session's settings.
            strategy = strategy ?? _moneyMachineSettings;
            if (TimoSwingTooWide(strategy, symbol, last)) return;
            // Top shorts take half size; for example 5000 / 30 = 166.67, times 0.5 is 83.33, which
            // gives 83 shares.
            decimal shares = Math.Floor((decimal)strategy.PositionSize / (decimal)last * 0.5m);
            if (shares < 1m) return;
            _timoTopShorted.Add(symbol);
            TimoKeepEntryFacts(symbol, "top_call_short", strategy.RuleName, last);
            _timoExtended.Remove(symbol);
            _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoOpposite.TopShortLine(symbol, minutesSinceHigh, shares));
            _enteringSymbolPositions.Add(symbol);
            TakeClaim(strategy, symbol);
            CreateSymbolPosition(symbol, 0, shares, last, false, strategy, true, true);
        }

        /// <summary>
        /// Scores today's finished regular trades on the session's current side, leaving out
        /// reversed trades, top calls and symbols that TimoIsPersons flags; the play log is read
        /// first, and the in-memory trades are used only when the log yields none.
        /// </summary>
        private EvvoTia.BrokeragePlusV2.TimoOpposite.Shadow TimoRegularScore()
        {
            List<EvvoTia.BrokeragePlusV2.CalrarelTrade> trades = new List<EvvoTia.BrokeragePlusV2.CalrarelTrade>();
            try
            {
                foreach (EvvoTia.BrokeragePlusV2.TimoReview.Trade t in EvvoTia.MoneyMachine.TimoPlayLog.TradesOn(DateTime.Today, _account?.Name ?? ""))
                {
                    if (t == null || t.Reversed || t.TopCall || !t.ExitedAt.HasValue || t.Short != _createShortPositions || TimoIsPersons(t.Symbol)) continue;
                    trades.Add(new EvvoTia.BrokeragePlusV2.CalrarelTrade
                    {
                        Symbol = t.Symbol,
                        Short = t.Short,
                        Shares = t.Shares,
                        Entry = t.Entry,
                        Exit = t.Exit,
                        Profit = t.Profit,
                        EnteredAt = t.EnteredAt,
                        ExitedAt = t.ExitedAt
                    });
                }
            }
            catch (Exception e)
            {
                // A failure partway through the log keeps the trades read so far, so the in-memory
                // fallback is used only when nothing at all was read.
                e.ToString();
            }
            if (trades.Count == 0)
            {
                trades = TimoTrades()
                    .Where(t => t != null && !t.Open && !t.Reversed && !t.TopCall && !TimoIsPersons(t.Symbol) && t.ExitedAt.HasValue
                                && t.ExitedAt.Value.Date == DateTime.Today && t.Short == _createShortPositions)
                    .ToList();
            }
            return EvvoTia.BrokeragePlusV2.TimoOpposite.Score(trades);
        }

        private Boolean TimoReverseLive()
        {
            return EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode);
        }

        private Boolean TimoReverseNow()
        {
            // Reversing needs TimoPacing switched on and an open market.
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || !GuiEnvironment.IsMarketOpenNow()) return false;
            // A new trading day resets the day's reverse state.
            if (_timoReverseDay != DateTime.Today)
            {
                _timoReverseDay = DateTime.Today;
                _timoReverseOff = _timoReverseStartSaid = _timoReversePivotSaid = _timoReverseByResults = _timoReverseByScorecard = _timoClockHeldSaid = false;
                _timoScorecardLost = null;
                _timoResultsLost = null;
                _timoDayBest = 0;
                _timoReversingNow.Clear();
                _timoReverseBook = null;
            }
            // An Off book latches _timoReverseOff for the rest of the day, because only a day
            // change clears it.
            if (TimoReverseBookNow().Off) _timoReverseOff = true;
            if (_timoReverseOff) return false;
            // Once a scorecard loss has been recorded, the answer is fixed: reverse only while the
            // session trades the side that lost.
            if (_timoScorecardLost.HasValue) return _timoScorecardLost.Value == _createShortPositions;
            if (!TimoReverseLive())
            {
                // A broker that is not live decides by results alone.
                return EvvoTia.BrokeragePlusV2.TimoReverse.ResultsReverseHolds(_timoReverseByResults, _timoResultsLost, _createShortPositions);
            }
            // A live session that enters short never reverses.
            if (_createShortPositions) return false;
            EvvoTia.BrokeragePlusV2.MarketMomentum momentum = EvvoTia.BrokeragePlusV2.MomentumFeed.Latest;
            // Fresh momentum that holds new long entries also holds the reverse.
            if (momentum != null && !momentum.Sample && (DateTime.Now - momentum.Received).TotalMinutes < 5
                && EvvoTia.BrokeragePlusV2.TimoTide.HoldNewEntries(!_createShortPositions, momentum.Last15m?.BullishPercent, momentum.Last5m?.BullishPercent)) return false;
            // The scorecard check comes before the clock, so a good regular score keeps the
            // session on its own side.
            if (EvvoTia.BrokeragePlusV2.TimoReverse.ScorecardSaysStay(TimoRegularScore())) return false;
            return EvvoTia.BrokeragePlusV2.TimoReverse.Active(TimoMinutesSinceOpen(), _timoReverseOff);
        }

        private Boolean TimoWasReversed(MoneyMachineSymbolPositionClass p)
        {
            // A null position counts as not reversed.
            return p != null && p.TimoReversed;
        }

        private String TimoReverseBookPath()
        {
            return System.IO.Path.Combine(MoneyMachine.TimoPlayLog.Folder(), "reverse-" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-" + (_account?.Name ?? "account") + ".txt");
        }

        /// <summary>
        /// Loaded once and then cached; TimoReverseNow nulls the cache on a new day, so the next
        /// call reads that day's file, and a read failure leaves an empty book.
        /// </summary>
        private EvvoTia.BrokeragePlusV2.TimoReverse.Book TimoReverseBookNow()
        {
            if (_timoReverseBook == null)
            {
                try
                {
                    String path = TimoReverseBookPath();
                    _timoReverseBook = System.IO.File.Exists(path)
                        ? EvvoTia.BrokeragePlusV2.TimoReverse.Book.FromLines(System.IO.File.ReadAllLines(path))
                        : new EvvoTia.BrokeragePlusV2.TimoReverse.Book();
                }
                catch (Exception e)
                {
                    e.ToString();
                    _timoReverseBook = new EvvoTia.BrokeragePlusV2.TimoReverse.Book();
                }
                // The text just loaded is kept joined with "|", so TimoReverseBookSave can tell
                // whether anything changed since.
                _timoReverseBookSaved = String.Join("|", _timoReverseBook.ToLines());
            }
            return _timoReverseBook;
        }

        private void TimoReverseBookSave()
        {
            try
            {
                String lines = String.Join("|", TimoReverseBookNow().ToLines());
                // An unchanged book is not rewritten, and the stored text is updated only after a
                // write succeeds, so a failed write is tried again on the next save.
                if (lines == _timoReverseBookSaved) return;
                System.IO.File.WriteAllLines(TimoReverseBookPath(), TimoReverseBookNow().ToLines());
                _timoReverseBookSaved = lines;
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// The symbol's move from its first bar's open, in percent.
        /// </summary>
        private double? TimoDayMoveFromOpen(String symbol, double last)
        {
            List<EvvoTia.BrokeragePlusV2.TimoBar> bars = TimoBarsFor(symbol);
            double open = bars != null && bars.Count > 0 ? bars[0].O : 0;
            // No bars, or an open or last that is not positive, gives null; the negated comparison
            // also rejects NaN. For example, an open of 20 and a last of 21 give 5.0.
            if (!(open > 0) || !(last > 0)) return null;
            return (last - open) / open * 100.0;
        }

        private Dictionary<String, double?> TimoBackupMoves(out Dictionary<String, double> lasts)
        {
            // Callers that need no fifteen-bar moves get them discarded here.
            return TimoBackupMoves(out lasts, out Dictionary<String, double?> last15);
        }

        /// <summary>
        /// Each backup's move from the day open, using the last print and falling back to the last bar's close,
        /// and its move over the last fifteen bars.
        /// </summary>
        private Dictionary<String, double?> TimoBackupMoves(out Dictionary<String, double> lasts, out Dictionary<String, double?> last15)
        {
            // All three maps ignore the case of the symbol.
            Dictionary<String, double?> moves = new Dictionary<String, double?>(StringComparer.OrdinalIgnoreCase);
            Dictionary<String, double?> move15 = new Dictionary<String, double?>(StringComparer.OrdinalIgnoreCase);
            last15 = move15;
            lasts = new Dictionary<String, double>(StringComparer.OrdinalIgnoreCase);
            foreach (String backup in EvvoTia.BrokeragePlusV2.TimoReverse.Backups)
            {
                List<EvvoTia.BrokeragePlusV2.TimoBar> bars = TimoBarsFor(backup);
                double? last = GetTopListServiceSymbolLastPrice(backup);
                // Without a usable last print, the last bar's close stands in.
                if ((!last.HasValue || last.Value <= 0) && bars != null && bars.Count > 0) last = bars[bars.Count - 1].C;
                // Only names with a usable price enter lasts, and TimoEnterBackup skips any backup
                // missing from it.
                if (last.HasValue && last.Value > 0) lasts[backup] = last.Value;
                double open = bars != null && bars.Count > 0 ? bars[0].O : 0;
                moves[backup] = open > 0 && last.HasValue && last.Value > 0 ? (last.Value - open) / open * 100.0 : (double?)null;
                // Needs more than 15 bars and compares against the close 15 bars before the last
                // one; with 20 bars that is index 4, and a close of 10 against a last of 10.3
                // gives 3%.
                double prior = bars != null && bars.Count > 15 ? bars[bars.Count - 16].C : 0;
                move15[backup] = prior > 0 && last.HasValue && last.Value > 0 ? (last.Value - prior) / prior * 100.0 : (double?)null;
            }
            return moves;
        }

        private void TimoReverseOnBackup(String symbol, MoneyMachineSettingsClass strategy)
        {
            // A reverse backup is always a short, without the going-now fallback.
            TimoEnterBackup(strategy, true, (backup, shares) => EvvoTia.BrokeragePlusV2.TimoReverse.BackupLine(symbol, backup, shares), false, false, "reverse_backup");
        }

        /// <summary>
        /// Picks a backup name and puts it on a bargain watch for entry. Returns false when no name qualified.
        /// </summary>
        private Boolean TimoEnterBackup(MoneyMachineSettingsClass strategy, Boolean shortIt, Func<String, decimal, String> line, Boolean goingNow = false, Boolean onlyGoingNow = false, String rule = null)
        {
            strategy = strategy ?? _moneyMachineSettings;
            Dictionary<String, double> lasts;
            Dictionary<String, double?> moves = TimoBackupMoves(out lasts, out Dictionary<String, double?> last15);
            // The skip set covers the session's open positions, symbols being entered and the
            // broker's open positions; a failure reading the broker's list leaves only the first
            // two.
            HashSet<String> skip = new HashSet<String>(_moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open).Select(x => x.Symbol), StringComparer.OrdinalIgnoreCase);
            foreach (String symbol in _enteringSymbolPositions.ToList()) skip.Add(symbol);
            try
            {
                foreach (Position position in _positions?.Open(SessionAccount) ?? new List<Position>()) if (position?.Symbol != null) skip.Add(position.Symbol);
            }
            catch (Exception e) { e.ToString(); }
            foreach (String backup in EvvoTia.BrokeragePlusV2.TimoReverse.Backups)
            {
                // Backups with no price, halted today, or, for a short, marked no-short today are
                // skipped too.
                if (!lasts.ContainsKey(backup) || TimoHaltedToday(backup) || (shortIt && TimoNoShortToday(backup))) skip.Add(backup);
            }
            // onlyGoingNow skips the first pick entirely; otherwise shorts use PickBackup and
            // longs use PickStrongest on the day moves.
            String symbol2 = onlyGoingNow ? null : (shortIt ? EvvoTia.BrokeragePlusV2.TimoReverse.PickBackup(moves, skip) : EvvoTia.BrokeragePlusV2.TimoFloor.PickStrongest(moves, skip));
            // When goingNow is set and the first pick finds nothing, the fifteen-bar moves get a
            // second pick.
            if (symbol2 == null && goingNow) symbol2 = EvvoTia.BrokeragePlusV2.TimoFloor.PickGoingNow(last15, skip, shortIt);
            if (symbol2 == null) return false;
            double last = lasts[symbol2];
            // Backups take half size and use the same 2% risk per share as other entries when a
            // loss cap is set.
            decimal shares = Math.Floor((decimal)strategy.PositionSize / (decimal)last * 0.5m);
            if (strategy.MaxLossPerTradeDollars > 0m)
            {
                shares = Math.Min(shares, EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.SharesWithinMaxLoss(
                    shares, (decimal)last * 0.02m, strategy.MaxLossPerTradeDollars));
            }
            if (shares < 1m) return false;
            if (!EvvoTia.BrokeragePlusV2.TimoSpread.BigCapSpreadOk(TimoSpreadDollars(symbol2))) return false;
            if (TimoPaused || TimoClosing || _timoGuardOnly || EntriesPausedForLoss(symbol2) || BrokerDownForEntry(symbol2)) return false;
            // A symbol already waiting on its bargain watch gets no second watch.
            if (_timoBargains.ContainsKey(symbol2)) return false;
            // The entry itself is left to the bargain watch; the line text is built now, with the
            // chosen name and share count.
            TimoWatchBargain(strategy, symbol2, shortIt, last, 0.3m, shares, line(symbol2, shares), 0, rule);
            return true;
        }

        /// <summary>
        /// Below the no-loss floor, tries a backup entry the other way: at most one try every ten seconds,
        /// and none for a minute after an entry was placed.
        /// </summary>
        private void TimoFloorOtherSidePass(Boolean entriesShort, double? market5m = null)
        {
            // Acts only below the no-loss floor and while the book hold is off.
            if (!TimoBelowFloor(_moneyMachineSettings) || _timoBookHold) return;
            if (!_timoMeterHold && !entriesShort) return;
            if ((DateTime.Now - _timoFloorOtherAt).TotalSeconds < TimoCancelWaitSeconds) return;
            // The try time is stamped before the attempt, so a failed attempt still waits ten
            // seconds before the next one.
            if ((DateTime.Now - _timoFloorTriedAt).TotalSeconds < 10) return;
            _timoFloorTriedAt = DateTime.Now;
            bool otherWay = _timoMeterHold ? !entriesShort : true;
            // The pass goes on only when otherWay is true, meaning a short backup entry: with the
            // meter hold that needs long entries, without it short ones.
            if (!otherWay) return;
            // A washed-out day gets no floor entry.
            if (TimoWashedOut()) return;
            try
            {
                Boolean modeShort = TimoAddGoesShort;
                // The line depends on whether the entry's way matches TimoAddGoesShort:
                // OtherSideLine when it does, AgainstModeLine when it does not.
                Func<Boolean, Func<String, decimal, String>> lines = way => (backup, shares) => way == modeShort
                    ? EvvoTia.BrokeragePlusV2.TimoFloor.OtherSideLine(backup, way)
                    : EvvoTia.BrokeragePlusV2.TimoFloor.AgainstModeLine(backup, way);
                // goingNow is true here, so the fifteen-bar pick can be used as a fallback; the
                // rule name records the side.
                Boolean right = TimoEnterBackup(_moneyMachineSettings, otherWay, lines(otherWay), true, false, otherWay ? "floor_short" : "floor_long");
                Boolean tried = !otherWay;
                if (!right && tried && EvvoTia.BrokeragePlusV2.TimoFloor.OtherWayOk(tried, market5m))
                    right = TimoEnterBackup(_moneyMachineSettings, tried, lines(tried), true, true, tried ? "floor_short" : "floor_long");
                // Only a successful entry starts the longer wait checked above.
                if (right) _timoFloorOtherAt = DateTime.Now;
            }
            catch (Exception e) { e.ToString(); }
        }

        /// <summary>
        /// A marker file per key, day and account decides the prefix: the first time, the line is
        /// "TIGmo says:", and after that "TIGmo journal:"; the line is written every time.
        /// </summary>
        private void TimoSayOncePerDay(String key, String line)
        {
            Boolean firstTime = true;
            try
            {
                String marker = System.IO.Path.Combine(MoneyMachine.TimoPlayLog.Folder(), "said-" + key + "-" + DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "-" + (_account?.Name ?? "account") + ".said");
                firstTime = !System.IO.File.Exists(marker);
                if (firstTime) System.IO.File.WriteAllText(marker, DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception e) { e.ToString(); }
            _journal.Write(_account, (firstTime ? "TIGmo says: " : "TIGmo journal: ") + line);
        }

        /// <summary>
        /// Writes the lessons line at most once per day per account; the marker is written before
        /// the journal line, and any failure means no line at all.
        /// </summary>
        private void TimoLessonsOnce(Boolean live)
        {
            try
            {
                String marker = System.IO.Path.Combine(MoneyMachine.TimoPlayLog.Folder(), "lessons-" + DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "-" + (_account?.Name ?? "account") + ".said");
                if (System.IO.File.Exists(marker)) return;
                System.IO.File.WriteAllText(marker, DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture));
                _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoReverse.LessonsLine(live, DateTime.Today));
            }
            catch (Exception e) { e.ToString(); }
        }

    }
}
