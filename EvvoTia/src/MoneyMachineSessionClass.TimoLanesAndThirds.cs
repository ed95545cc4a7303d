/*
 * Handles per-symbol pacing checks, lane reads at entry and the three-entry thirds lane for the
 * session. TimoTakeLane stores a pending lane read and sizes the order when an order is sent. At
 * fill, TimoApplyLane moves that read onto the position, and TimoApplyPlay sets the exit plan.
 * TimoThirdsPass runs on each pass to keep thirds stops, sell on the clock and add thirds. The
 * chase and swing guards read minute bars that TimoBarsFor fetches in the background into the
 * _timoBars cache. The person-call list lives in a text file per day and account, and several
 * per-day sets clear themselves when the date changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProData;

using EvvoTia.MoneyMachine.Ports;
using EvvoTia.MoneyMachine.Adapters;
using EvvoTia.MoneyMachine;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : CyleNia.TIProData.TopListRequest.Listener
    {
        #region MoneyMachineRegion

        /// <summary>
        /// Returns true at most once per symbol per day, and at most once every three minutes
        /// across all symbols. The set of symbols already said is cleared on the first call of a
        /// new day.
        /// </summary>
        private bool TimoSpreadSayOk(string symbol)
        {
            if (_timoSpreadSaidDay != DateTime.Today)
            {
                _timoSpreadSaidDay = DateTime.Today;
                _timoSpreadSaid.Clear();
            }
            // The three-minute gap is shared by all symbols. If A was said at 10:00, a call for B
            // at 10:02 returns false and does not record B, so B can still be said at 10:03 or
            // later.
            if (_timoSpreadSaid.Contains(symbol) || (DateTime.Now - _timoSpreadSaidAt).TotalMinutes < 3) return false;
            _timoSpreadSaid.Add(symbol);
            _timoSpreadSaidAt = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Spread is ask minus bid from the window's quote, for example bid 10.00 and ask 10.03
        /// give 0.03. The result is null when there is no window or quote, when the bid is not
        /// positive, when ask is below bid, or when the call throws.
        /// </summary>
        private double? TimoSpreadDollars(string symbol)
        {
            try
            {
                decimal bid, ask, bidSize, askSize;
                if (_window != null && _window.TryGetQuote(symbol, out bid, out ask, out bidSize, out askSize) && bid > decimal.Zero && ask >= bid) return (double)(ask - bid);
            }
            catch (Exception ex) { ex.ToString(); }
            return null;
        }

        /// <summary>
        /// An empty or unlisted symbol gets a neutral scale of 1.
        /// </summary>
        private double TimoVolScaleOf(string symbol) { double v; return string.IsNullOrEmpty(symbol) || !_timoVolScale.TryGetValue(symbol, out v) ? 1 : v; }

        /// <summary>
        /// The momentum floor for a stop, from the name's FCP and RV reads when they are held.
        /// </summary>
        private double TimoStopFloor(string symbol, double price)
        {
            // Each read is passed as null when the symbol is empty or has no held value, so
            // MomentumFloor works only from the reads that exist.
            double fcp, rv;
            return BrokeragePlusV2.CalrarelSwingGuess.MomentumFloor(price, string.IsNullOrEmpty(symbol) || !_timoFcp.TryGetValue(symbol, out fcp) ? (double?)null : (double?)fcp, string.IsNullOrEmpty(symbol) || !_timoRv.TryGetValue(symbol, out rv) ? (double?)null : (double?)rv);
        }

        /// <summary>
        /// RV is realized volatility today as a percent. The room it gives, from the
        /// name's RV read when one is held.
        /// </summary>
        private double TimoRvRoom(string symbol)
        {
            double rv;
            // A missing or empty symbol passes null, so RvRoom decides the room with no RV read.
            return BrokeragePlusV2.CalrarelSwingGuess.RvRoom(string.IsNullOrEmpty(symbol) || !_timoRv.TryGetValue(symbol, out rv) ? (double?)null : (double?)rv);
        }

        private bool TimoChaseHolds(MoneyMachineSettingsClass strategy, string symbol, double price, bool isShort, bool personNow)
        {
            // Nothing is held back while auto trading is off.
            if (!_autoTradingRunning) return false;
            // The spike guard's Covers call decides whether this trade is checked at all, given
            // pacing or the live guard, the side, whether a person placed it and the symbol. The
            // bars are checked only when it is covered.
            if (!BrokeragePlusV2.CalrarelSpikeGuard.Covers(strategy?.TimoPacing == true || TimoLiveGuard, isShort, personNow, symbol)) return false;
            return TimoChaseBlocks(symbol, price);
        }

        private bool TimoChaseBlocks(string symbol, double price)
        {
            var bars = TimoBarsFor(symbol);
            // With no bars, GetOrAdd keeps the first time the symbol was seen without them.
            // HoldsForBars then decides from how long that wait has lasted.
            if (bars == null || bars.Count == 0)
            {
                var since = _timoChaseNoBars.GetOrAdd(symbol, DateTime.Now);
                return BrokeragePlusV2.CalrarelSpikeGuard.HoldsForBars(since, DateTime.Now);
            }
            DateTime absent;
            // Once bars arrive, the no-bars mark is dropped, so a later gap starts a fresh wait.
            _timoChaseNoBars.TryRemove(symbol, out absent);
            // Bar times are epoch seconds, so the current time is read in the same unit.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var read = BrokeragePlusV2.CalrarelSpikeGuard.Check(bars, now, price);
            if (read == BrokeragePlusV2.CalrarelSpikeGuard.Chase.None) return false;
            var line = BrokeragePlusV2.CalrarelSpikeGuard.Line(symbol, read, bars, now, price, t => DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime);
            // now / 1800 is a half-hour bucket, so the same symbol's chase line goes into the
            // journal at most once per bucket. The key changes at each multiple of 1800 seconds.
            if (!string.IsNullOrEmpty(line)) TimoSayOnce("chase-" + symbol + "-" + now / 1800, line);
            return true;
        }

        private void TimoSayOnce(string key, string line)
        {
            bool fresh;
            // Add both tests and records the key under the lock, so only one caller writes a given
            // line.
            lock (_timoChartSaid) fresh = _timoChartSaid.Add(key);
            if (fresh) _journal.Write(_account, "TIGmo says: " + line);
        }

        /// <summary>
        /// Today's minute bars for a symbol from the chart source, asked at most once per
        /// keep window; null until an answer under two minutes old is held.
        /// </summary>
        private System.Collections.Generic.List<BrokeragePlusV2.TimoBar> TimoBarsFor(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return null;
            DateTime asked = DateTime.Now;
            CalrarelBarsHeld held;
            _timoBars.TryGetValue(symbol, out held);
            DateTime tried;
            // A request is sent only when there are no held bars younger than the keep window and
            // no recent ask within it. The ask time is recorded before requesting, so a pending or
            // failed answer is not re-asked on every call.
            if (!(held != null && (asked - held.At).TotalSeconds < TimoBarsKeepSeconds) && !(_timoBarsAsked.TryGetValue(symbol, out tried) && (asked - tried).TotalSeconds < TimoBarsKeepSeconds))
            {
                _timoBarsAsked[symbol] = asked;
                try
                {
                    // The source is made on first need. If MakeSource is null, no request goes out
                    // and the next call tries again.
                    if (_timoBarSource == null) _timoBarSource = TimoChartPane.MakeSource?.Invoke();
                    // The open is read before the request, so the callback filters against the
                    // open of the day the request was made.
                    var open = TimoTodaysOpenTimeT();
                    _timoBarSource?.RequestBars(new BarsRequest { Symbol = symbol, Minutes = 1, Extended = false, RowCount = 400 }, result =>
                    {
                        try
                        {
                            if (result == null || result.Failed || result.Bars == null) return;
                            var all = result.Bars.Select(b => new BrokeragePlusV2.TimoBar(b.TimeT, b.Open, b.High, b.Low, b.Close, b.Volume)).ToList();
                            // Bars list only bars at or after the open. All keeps the whole pull
                            // for the swing guess.
                            var today = all.Where(b => b.T >= open).ToList();
                            _timoBars[symbol] = new CalrarelBarsHeld { At = DateTime.Now, Bars = today, All = all };
                        }
                        catch (Exception ex) { ex.ToString(); }
                    });
                }
                catch (Exception ex) { ex.ToString(); }
            }
            // Returns what was held when the call began, not what this request may bring later, so
            // the first call for a symbol gives null. Held bars older than two minutes give null
            // whatever the keep window is.
            return (held != null && held.Bars != null && held.Bars.Count > 0 && (asked - held.At).TotalMinutes < 2) ? held.Bars : null;
        }

        /// <summary>
        /// Whether a name's trade came from a person's call: today's saved list, or a
        /// stop-only hand.
        /// </summary>
        internal bool TimoIsPersonsTrade(string symbol) { return TimoIsPersons(symbol); }

        private bool TimoIsPersons(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return false;
            // Loads today's list first, so a new day never reads yesterday's names.
            TimoPersonsLoad();
            return _timoFromPerson.Contains(symbol) || TimoHand.StopOnly == TimoHandOf(symbol);
        }

        private string TimoPersonsPath()
        {
            // The name holds today's date and the account name with invalid file-name characters
            // split out and rejoined. With no account, the name uses "account".
            return Path.Combine(TimoPlayLog.Folder(), "persons-" + DateTime.Today.ToString("yyyy-MM-dd") + "-" + string.Concat((_account?.Name ?? "account").Split(Path.GetInvalidFileNameChars())) + ".txt");
        }

        private void TimoPersonsLoad()
        {
            // The day is marked before reading, so the file is read at most once a day. A read
            // error leaves the set empty until the next day.
            if (_timoPersonsLoaded == DateTime.Today) return;
            _timoPersonsLoaded = DateTime.Today;
            _timoFromPerson.Clear();
            try
            {
                var path = TimoPersonsPath();
                if (File.Exists(path)) foreach (var line in File.ReadAllLines(path)) if (!string.IsNullOrWhiteSpace(line)) _timoFromPerson.Add(line.Trim());
            }
            catch (Exception ex) { ex.ToString(); }
        }

        private void TimoPersonMark(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            TimoPersonsLoad();
            // A symbol already in the set is not appended again, so the file holds each name once.
            if (!_timoFromPerson.Add(symbol)) return;
            try { File.AppendAllLines(TimoPersonsPath(), new[] { symbol }); }
            catch (Exception ex) { ex.ToString(); }
        }

        /// <summary>
        /// Under pacing, refuses a name whose recent swing is too wide for the strategy's
        /// max stop, and says so once per name.
        /// </summary>
        private bool TimoSwingTooWide(MoneyMachineSettingsClass strategy, string symbol, double price)
        {
            double maxStop = (double)(strategy?.MaxStopPercent ?? 0);
            // Not paced, no max stop or no price means nothing is refused.
            if (strategy?.TimoPacing != true || maxStop <= 0 || price <= 0) return false;
            var swing = BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(symbol), price);
            if (!BrokeragePlusV2.TimoNoChase.SwingTooWide(swing, maxStop)) return false;
            // TryAdd succeeds only the first time for a symbol, so the journal line is written
            // once while the entry stays.
            if (_timoSwingTooWideSaid.TryAdd(symbol, 0)) _journal.Write(_account, "TIGmo journal: " + BrokeragePlusV2.TimoNoChase.SwingTooWideLine(symbol, swing.Value, maxStop));
            return true;
        }

        /// <summary>
        /// Bars for the swing guess: today's bars when there are enough, else the whole
        /// held pull while it is fresh.
        /// </summary>
        private System.Collections.Generic.List<BrokeragePlusV2.TimoBar> TimoSwingBarsFor(string symbol)
        {
            var asked = TimoBarsFor(symbol);
            // Fifteen or more of today's bars are enough on their own. Otherwise the whole pull is
            // used if it is under two minutes old, else today's short or null list.
            if (asked != null && asked.Count >= 15) return asked;
            CalrarelBarsHeld held;
            _timoBars.TryGetValue(symbol, out held);
            return held != null && held.All != null && held.All.Count > 0 && (DateTime.Now - held.At).TotalMinutes < 2 ? held.All : asked;
        }

        /// <summary>
        /// Today's 9:30am America/New_York as epoch seconds; the start of the UTC day
        /// when the time zone cannot be read.
        /// </summary>
        private static long TimoTodaysOpenTimeT()
        {
            try
            {
                // The zone id is the Windows one; where it cannot be found, the catch below uses
                // the UTC day. Converting 9:30 Eastern to UTC follows daylight time, so a summer
                // open is 13:30 UTC.
                var et = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                var now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, et);
                var open = now.Date.AddHours(9).AddMinutes(30);
                var utc = TimeZoneInfo.ConvertTimeToUtc(open, et);
                var span = utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return (long)span.TotalSeconds;
            }
            catch (Exception) { var d = DateTime.UtcNow.Date; var span = d - new DateTime(1970, 1, 1); return (long)span.TotalSeconds; }
        }

        /// <summary>
        /// Current time in the same epoch seconds as bar times and the open.
        /// </summary>
        private static long TimoNowSec() { var d = DateTime.UtcNow; return (long)(d - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        /// <summary>The usual stop as a percent: the custom stop filter's read capped at the max stop, else the strategy's drop buffer.</summary>
        private double TimoUsualStopPercent(MoneyMachineSettingsClass strategy, string symbol, double price)
        {
            var code = strategy?.CustomStopFilterCode;
            double dollars;
            // Example: a custom stop of 0.50 dollars at price 20 is 2.5 percent, which is then
            // capped at the strategy's max stop. A failed, empty or non-positive read falls back
            // to the drop buffer.
            if (!string.IsNullOrWhiteSpace(code) && price > 0 && TryCustomStop(code, symbol, out dollars) && dollars > 0)
                return (double)BrokeragePlusV2.MoneyMachineStops.CapStopPercent((decimal)(dollars / price * 100.0), strategy.MaxStopPercent);
            return (double)(strategy?.ForcedPriceDropBufferPercent ?? 0);
        }

        /// <summary>Records the lane read for the fill and sizes the order to the read's stop.</summary>
        private decimal TimoTakeLane(MoneyMachineSettingsClass strategy, string symbol, double price, decimal shares, BrokeragePlusV2.TimoPullback.Read read, BrokeragePlusV2.TimoPullback.Lane lane)
        {
            // The read is stored before sizing and overwrites any earlier pending read for the
            // symbol, so TimoApplyLane sees the newest one at fill.
            _timoLanePending[symbol] = new CalrarelLanePending { Read = read, Lane = lane, At = DateTime.Now };
            if (BrokeragePlusV2.TimoPullback.Lane.Thirds == lane)
            {
                CalrarelThirdsPlan asked;
                // A thirds plan gives its own share count and skips stop-based sizing. A null
                // symbol is looked up under the empty key.
                if (_timoThirdsPlan.TryGetValue(symbol ?? string.Empty, out asked)) return asked.Shares;
            }
            // With no stop on the read, or no price, the incoming share count stands.
            if (read?.Stop == null || price <= 0) return shares;
            double usual = TimoUsualStopPercent(strategy, symbol, price);
            double pct = BrokeragePlusV2.TimoPullback.StopPercentFor(price, read.Stop.Value, usual, (double)(strategy?.MaxStopPercent ?? 0));
            // The read's stop percent is bounded by the usual stop and the max stop, then the
            // shares are rescaled from the usual stop to that percent.
            return BrokeragePlusV2.TimoPullback.SharesForStop(shares, usual, pct);
        }

        /// <summary>
        /// Keep a held thirds name on the thirds' own rules: the stop sits at the thirds'
        /// sell level, and no trailing stop or bracket targets stay in the way.
        /// </summary>
        private void TimoThirdsKeep(MoneyMachineSymbolPositionClass p)
        {
            if (p == null || BrokeragePlusV2.TimoPullback.Lane.Thirds != p.TimoLane || p.TimoThirdsHigh <= 0) return;
            double stop = BrokeragePlusV2.TimoThirds.SellLevel(p.TimoThirdsHigh, p.TimoScaleCuts);
            // A stop the person set is left alone.
            if (!_timoStopByPerson.Contains(p.Symbol ?? string.Empty)) { p.ForcedStopPrice = stop; p.ForcedStopPriceUpdated = true; }
            // Example: entry 10.00 and thirds stop 9.40 give a buffer of 6.00 percent. The buffer
            // is left as is when entry is at or below the stop.
            if (p.EntryPrice > 0 && p.EntryPrice > stop) p.ForcedPriceDropBufferPercent = (decimal)Math.Round((p.EntryPrice - stop) / p.EntryPrice * 100.0, 2);
            p.ForcedPriceDropMinimumDollars = decimal.Zero;
            p.UseTrailingStop = false;
            p.ProfitTakeGainPercent1 = p.ProfitTakeGainPercent2 = p.ProfitTakeGainPercent3 = decimal.Zero;
            p.ProfitTakeSizePercent1 = p.ProfitTakeSizePercent2 = p.ProfitTakeSizePercent3 = decimal.Zero;
        }

        /// <summary>
        /// The time-based sell and the add-on for the three-entry lane.
        /// </summary>
        private void TimoThirdsPass(DateTime now)
        {
            // Runs for a Play Coach session, or when the strategy's tide side is on.
            if (!IsTimoSession && _moneyMachineSettings?.TimoTideSide != true) return;
            // Only open, filled long positions in the thirds lane that have a high are handled.
            foreach (var p in _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open && x.EntryPriceUpdated && x.EntryPrice > 0 && BrokeragePlusV2.TimoPullback.Lane.Thirds == x.TimoLane && x.TimoThirdsHigh > 0 && !x.ShortPosition))
            {
                string symbol = p.Symbol;
                // The broker's average cost is the entry when the share counts agree.
                var held = GetPosition(symbol, SessionUserAccountId, SessionBrokerInternalCode);
                // The broker's cost replaces the entry only when absolute share counts match, so a
                // partly filled add-on does not skew it.
                if (held != null && held.AverageCost > 0 && Math.Abs(held.Shares) == Math.Abs(p.Shares)) p.EntryPrice = (double)held.AverageCost;
                TimoThirdsKeep(p);
                // Stop-only names keep the thirds stop but get no clock sell or add-on.
                if (TimoStopOnly(symbol)) continue;
                var last = GetTopListServiceSymbolLastPrice(symbol);
                // Falls back to the position's own last price when the top list has none.
                if (last == null || last <= 0) last = p.LastPrice > 0 ? (double?)p.LastPrice : null;
                if (last == null) continue;
                // Tracks the lowest price seen since the thirds began.
                if (p.TimoThirdsLow <= 0 || last.Value < p.TimoThirdsLow) p.TimoThirdsLow = last.Value;
                // Skips a name that is halted, already exiting, or has a full-size market order
                // open on either side, so no second order is stacked.
                if (_haltedSymbols.Contains(symbol) || _exitingPositions.Find(x => x != null && x.Symbol == symbol) != null || HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, true, Math.Abs(p.Shares), TradeType.Market) || HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, false, Math.Abs(p.Shares), TradeType.Market)) continue;
                double shares = (double)Math.Abs(p.Shares);
                // Example: 100 shares, entry 10.00, last 10.50 and 20 already taken give 20 + 50 =
                // 70.
                double booked = p.TakenProfitDollars + (last.Value - p.EntryPrice) * shares;
                bool timeUp = BrokeragePlusV2.TimoThirds.TimeUp(p.EntryFilledTime ?? p.EntryTime, now);
                // The clock runs from the fill time, or from the entry time when no fill time is
                // set.
                var clock = BrokeragePlusV2.TimoThirds.ClockCall(p.EntryFilledTime ?? p.EntryTime, now, last.Value > p.EntryPrice, p.TimoThirdsRunning);
                if (BrokeragePlusV2.TimoThirds.Clock.Run == clock) { p.TimoThirdsRunning = true; _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoThirds.RunLine(symbol)); }
                if (BrokeragePlusV2.TimoThirds.Clock.Sell == clock && TimoMayExitNow(p))
                {
                    _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoThirds.TimeLine(symbol, booked));
                    // The whole position is sold at market and marked closed at once, with the
                    // last price as its exit.
                    PlaceOrder(symbol, false, Math.Abs(p.Shares));
                    p.ExitPrice = last.Value; p.ExitTime = now; p.Open = false;
                    p.TimoOpportunityExit = true;
                    _totalTradeDurationSeconds += (GuiEnvironment.MinutesBetweenDates(p.EntryTime, p.ExitTime) * 60);
                    continue;
                }
                // The add-on: buy the thirds the price has reached, until three are in or time is up.
                if (p.TimoThirdsBought >= 3 || p.TimoScaleCuts > 0 || timeUp) continue;
                if (TimoPaused || TimoClosing) continue;
                int step = BrokeragePlusV2.TimoThirds.LevelsReached(p.TimoThirdsHigh, last.Value);
                // Example: one third bought and three levels reached give count 2, so two thirds'
                // worth of shares are bought at once.
                if (step <= p.TimoThirdsBought) continue;
                int count = step - p.TimoThirdsBought;
                decimal qty = BrokeragePlusV2.TimoThirds.SharesFor(p.TimoThirdsDollars, last.Value) * count;
                // Too few dollars for one share still marks the levels as bought, so they are not
                // tried again.
                if (qty < 1) { p.TimoThirdsBought = step; continue; }
                p.TimoThirdsBought = step;
                _journal.Write(_account, string.Format("{0} adding {1} share(s) at market - third {2} of 3 (TIGmo thirds).", symbol, qty, step));
                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoThirds.AddLine(symbol, step, last.Value, BrokeragePlusV2.TimoThirds.StopFor(p.TimoThirdsHigh)));
                PlaceOrder(symbol, true, qty);
            }
        }

        private bool TimoPivotUsed(string symbol)
        {
            // The used set clears on a new day, and a null symbol checks the empty key.
            if (_timoPivotDay != DateTime.Today) { _timoPivotUsed.Clear(); _timoPivotDay = DateTime.Today; }
            return _timoPivotUsed.Contains(symbol ?? string.Empty);
        }

        /// <summary>
        /// An empty symbol is never recorded.
        /// </summary>
        private void TimoPivotUse(string symbol) { if (!string.IsNullOrEmpty(symbol)) _timoPivotUsed.Add(symbol); }

        /// <summary>
        /// Carry the pending lane read onto the position at fill, once. The pending read
        /// expires at two minutes and must be on the position's side.
        ///
        /// A THIRDS read sets up the thirds seat from the read's high and pullback; any
        /// other lane sets the stop from the read.
        /// </summary>
        private void TimoApplyLane(MoneyMachineSymbolPositionClass position, MoneyMachineSettingsClass strategy, double entryPrice)
        {
            if (position == null) return;
            // The lane is reset first, so a fill with no usable pending read ends in no lane.
            position.TimoLane = BrokeragePlusV2.TimoPullback.Lane.None;
            position.TimoLaneTarget = null;
            CalrarelLanePending pending;
            // TryRemove takes the pending read off even if it is then rejected, so a read is used
            // at most once.
            if (!_timoLanePending.TryRemove(position.Symbol ?? string.Empty, out pending) || pending?.Read == null) return;
            if ((DateTime.Now - pending.At).TotalMinutes > 2 || pending.Read.Short != position.ShortPosition) return;
            position.TimoLane = pending.Lane;
            position.TimoLaneTarget = pending.Read.Target;
            if (BrokeragePlusV2.TimoPullback.Lane.Thirds == pending.Lane)
            {
                CalrarelThirdsPlan bought;
                _timoThirdsPlan.TryRemove(position.Symbol ?? string.Empty, out bought);
                position.TimoLaneTarget = null;
                // A read with no high leaves the high at 0, and TimoThirdsKeep then does nothing.
                position.TimoThirdsHigh = pending.Read.Extreme ?? 0;
                position.TimoThirdsLow = pending.Read.Pullback ?? entryPrice;
                // The first fill counts as at least one third bought.
                position.TimoThirdsBought = Math.Max(1, bought?.Bought ?? 1);
                position.TimoThirdsDollars = bought?.Dollars ?? 0;
                // FirstCut works out the first scale cut from the thirds high and the entry price.
                position.TimoScaleCuts = BrokeragePlusV2.TimoThirds.FirstCut(position.TimoThirdsHigh, entryPrice);
                TimoThirdsKeep(position);
                _journal.Write(_account, "TIGmo says: " + pending.Read.Words);
                return;
            }
            if (pending.Read.Stop != null && entryPrice > 0)
            {
                // Other lanes fall back to the position's current buffer as the usual stop.
                double stopPct = BrokeragePlusV2.TimoPullback.Lane.Pivot == pending.Lane
                    // The pivot seat takes the read's stop with no usual-stop fallback.
                    ? BrokeragePlusV2.TimoPullback.StopPercentFor(entryPrice, pending.Read.Stop.Value, 0, (double)(strategy?.MaxStopPercent ?? 0))
                    : BrokeragePlusV2.TimoPullback.StopPercentFor(entryPrice, pending.Read.Stop.Value, (double)position.ForcedPriceDropBufferPercent, (double)(strategy?.MaxStopPercent ?? 0));
                position.ForcedPriceDropBufferPercent = (decimal)stopPct;
                position.ForcedPriceDropMinimumDollars = decimal.Zero;
                // A trailing stop starts at the same percent as the read's stop.
                if (position.UseTrailingStop) position.TrailingStopInitialPercent = (decimal)stopPct;
            }
            _journal.Write(_account, "TIGmo says: " + pending.Read.Words);
        }

        private Dictionary<string, double> TimoFingerprintOf(RowData row)
        {
            var values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var code in BrokeragePlusV2.TimoRunnerBook.FingerprintCodes)
            {
                var read = RowValue(row, "c_" + code);
                // Keys match case-insensitively, and codes that are missing or NaN are left out.
                if (read != null && !double.IsNaN(read.Value)) values[code] = read.Value;
            }
            return values;
        }

        private BrokeragePlusV2.TimoPlay.Flow TimoFlowNow()
        {
            try
            {
                // Only today's tape samples are read, with a noise level from the count of held
                // positions. Any error gives an empty flow.
                return BrokeragePlusV2.TimoPlay.Read(_timoTape.Samples().Where(s => s != null && s.At.Date == DateTime.Today).Select(s => new KeyValuePair<DateTime, double>(s.At, s.Total)).ToList(), BrokeragePlusV2.TimoSeats.Noise(HeldPositionCount), DateTime.Now);
            }
            catch (Exception ex) { ex.ToString(); return new BrokeragePlusV2.TimoPlay.Flow(); }
        }

        /// <summary>
        /// Sets the exit plan on a position: thirds keep their own rules, and a paced
        /// opportunity-cost trade gets a floored stop and a scaled exit sized by the
        /// tape's flow.
        /// </summary>
        private void TimoApplyPlay(MoneyMachineSymbolPositionClass position, MoneyMachineSettingsClass strategy, double price = 0)
        {
            if (position == null) return;
            if (BrokeragePlusV2.TimoPullback.Lane.Thirds == position.TimoLane)
            {
                // The thirds carry their own exit.
                position.TimoInR = false;
                TimoThirdsKeep(position);
                return;
            }
            // A paced trade with no stop percent and no forced stop price gets no R plan.
            if (strategy?.TimoPacing == true && position.ForcedPriceDropBufferPercent <= decimal.Zero && !position.ForcedStopPriceUpdated) { position.TimoInR = false; return; }
            if (strategy?.TimoPacing == true && position.TimoOpportunityCost)
            {
                // Floor the stop for the entry price.
                var llex = position.EntryPrice > 0 ? position.EntryPrice : price;
                var floored = BrokeragePlusV2.TimoPlay.FloorStopPercent(position.ForcedPriceDropBufferPercent, llex, strategy.MaxStopPercent);
                // The floor only raises the stop percent, and lifts the trailing start to match
                // when it is lower.
                if (floored > position.ForcedPriceDropBufferPercent) { position.ForcedPriceDropBufferPercent = floored; if (position.UseTrailingStop && position.TrailingStopInitialPercent < floored) position.TrailingStopInitialPercent = floored; }
            }
            position.TimoInR = false;
            // The scaled exit is only for paced opportunity-cost trades.
            if (strategy?.TimoPacing != true || !position.TimoOpportunityCost) return;
            // A strategy with its own tested exit keeps it.
            if (strategy.TestedExitAtGainPercent > 0 || strategy.TestedExitAfterMinutes > 0 || strategy.TestedExitMinutesBeforeClose > 0) return;
            var r = position.ForcedPriceDropBufferPercent;
            if (r <= decimal.Zero) return;

            // The tape's flow picks the sell split; the gains come from the stop percent.
            var flow = TimoFlowNow();
            var split = BrokeragePlusV2.TimoPlay.SplitFor(flow.Kind);
            var gains = BrokeragePlusV2.TimoPlay.GainsFor(r);
            position.ProfitTakeGainPercent1 = gains[0];
            position.ProfitTakeSizePercent1 = split.Sell1;
            position.ProfitTakeGainPercent2 = gains[1];
            position.ProfitTakeSizePercent2 = split.Sell2;
            // The third target is cleared, so the plan has two sells and a rest.
            position.ProfitTakeGainPercent3 = 0;
            position.ProfitTakeSizePercent3 = 0;
            position.ProfitTakeMinimumGainDollars1 = position.ProfitTakeMinimumGainDollars2 = position.ProfitTakeMinimumGainDollars3 = 0;
            if (position.UseTrailingStop)
            {
                // Example: r = 2 gives trailing activation at 5 percent and a trailing start at 4
                // percent.
                position.TrailingStopPriceIncreaseActivationPercent = r * 2.5m;
                position.TrailingStopInitialPercent = r * 2;
            }
            position.TimoInR = true;
            // Stop-only names get the plan silently.
            if (!TimoStopOnly(position.Symbol)) _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoPlay.PlanLine(position.Symbol, split, flow, r));
        }
        #endregion MoneyMachineRegion
    }
}
