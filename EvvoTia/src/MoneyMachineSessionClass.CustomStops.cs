/*
 * Records dollar stop values that scan rows carry in a calc column, keyed by filter code and
 * symbol, and turns them into percent stops on positions as they open. Rows enter through
 * NoteCustomStops into the locked _customStops map, and WaitingForStop, ApplyCustomStop and
 * TimoSwingStopPass read it back through TryCustomStop. Under TimoPacing a bar-swing measure,
 * relative-volume room and a floor can widen that value before the strategy cap trims it. The file
 * also keeps per-symbol top-list price feeds, restarting them when prices stop arriving. A
 * five-second timer notices a frozen scan or silent prices, retries every open position's feed and
 * raises alarms until prices return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        void TopListRequest.Listener.OnDisconnect(TopListRequest.Token requestToken)
        {
            // Only the token of the current request is resent, so a disconnect from a replaced
            // request is ignored. The new token takes the field, so the next disconnect still
            // matches it.
            if (ReferenceEquals(requestToken, _requestToken))
                _requestToken = requestToken.GetRequest().Send(_sendManager, this, null);
        }

        /// <summary>
        /// Create a data feed for the symbol in each main row if one isn't already requested.
        /// </summary>
        private void CreateSymbolTopListDataFeeds()
        {
            foreach (RowData row in _mainRows)
            {
                // A feed counts as present only when it has a request token, so a feed without one
                // does not stop a new feed being created for that symbol.
                if (_symbolTopListDataFeeds.Find(x => x != null && x.Symbol == CommonAlertFields.GetSymbol(row, "") && x.SymbolRequestToken != null) is null)
                    CreateSymbolTopListDataFeed(CommonAlertFields.GetSymbol(row, ""), CommonAlertFields.GetPrice(row, 0.0));
            }
        }

        /// <summary>
        /// Keep the dollar value of every stop filter in play, for the session's strategy
        /// and for every armed one.
        /// </summary>
        public void NoteCustomStops(IEnumerable<RowData> rows)
        {
            // A set, so a code shared by the session strategy and several armed strategies is read
            // once per call. The default string comparer is ordinal, so codes differing only in
            // case are read separately.
            var codes = new System.Collections.Generic.HashSet<string>();

            if (!string.IsNullOrWhiteSpace(_moneyMachineSettings?.CustomStopFilterCode))
                codes.Add(_moneyMachineSettings!.CustomStopFilterCode!);

            // The loop runs over a ToList copy of the armed strategies, not over _armed itself.
            foreach (EvvoTia.MoneyMachine.ArmedStrategy armed in _armed.ToList())
            {

                if (!string.IsNullOrWhiteSpace(armed?.Settings?.CustomStopFilterCode))
                    codes.Add(armed!.Settings!.CustomStopFilterCode!);
            }

            foreach (string code in codes)

                NoteCustomStops(rows, code);
        }


        /// <summary>
        /// Keep the dollar value of the named calc for every symbol in these rows.
        /// </summary>
        private void NoteCustomStops(IEnumerable<RowData> rows, string code)
        {
            // A blank code or null rows records nothing, and earlier values stay as they were.
            if (string.IsNullOrWhiteSpace(code) || rows is null)

                return;

            // The column name always carries the "c_" prefix. Code "ATR" reads column "c_ATR", and
            // "c_ATR" is read as given. StopKey strips the prefix, so both store under the same
            // key.
            string name = code.StartsWith("c_") ? code : "c_" + code;

            foreach (RowData row in rows.ToList())
            {
                if (row is null)

                    continue;

                string symbol = CommonAlertFields.GetSymbol(row, "");

                if (string.IsNullOrEmpty(symbol))

                    continue;

                // A missing column reads as 0.0, and only positive values are stored. Zero or
                // negative readings never overwrite an earlier value, so the last positive value
                // for a symbol stays until a newer positive one replaces it.
                double dollars = row.GetAsDouble(name, 0.0);

                if (dollars > 0)
                    lock (_customStops)
                        _customStops[StopKey(code, symbol)] = dollars;
            }
        }


        /// <summary>
        /// The dollar value of the named calc on this symbol, if it has been seen.
        /// </summary>
        private bool TryCustomStop(string? code, string symbol, out double dollars)
        {
            // The out value is set before any early return, so callers see 0 whenever false comes
            // back.
            dollars = 0;

            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrEmpty(symbol))

                return false;

            // Takes the same lock as the writer in NoteCustomStops. A stored value must also be
            // above zero for this to return true.
            lock (_customStops)

                return _customStops.TryGetValue(StopKey(code!, symbol), out dollars) && dollars > 0;
        }


        /// <summary>
        /// The key drops a leading "c_", so StopKey("c_ATR", "ABC") and StopKey("ATR", "ABC") both
        /// give "ATR|ABC". Readers and writers then meet whichever form of the code they hold.
        /// </summary>
        private static string StopKey(string code, string symbol) => (code.StartsWith("c_") ? code.Substring(2) : code) + "|" + symbol;


        /// <summary>
        /// How a strategy's stop is worded, for the journal.
        /// </summary>
        private string StopInWords()
        {
            // A missing settings object reads as no code and a 0 percent buffer, which falls
            // through to the no-stop wording.
            string? code = _moneyMachineSettings?.CustomStopFilterCode;
            decimal percent = _moneyMachineSettings?.ForcedPriceDropBufferPercent ?? 0;

            // With a code and TimoPacing, the wording names the code and the stock's own swing,
            // with no percent fallback. The check is repeated below for the non-pacing case.
            if (!string.IsNullOrWhiteSpace(code)) {
            	if (_moneyMachineSettings?.TimoPacing == true) {
                return code + ", per symbol, in dollars - or the stock's own measured swing; never a guessed stop";
            }
            }

            // A code without TimoPacing names the percent used when the calc has no value. A 2.5m
            // buffer prints as "2.5%".
            if (!string.IsNullOrWhiteSpace(code))

                return code + ", per symbol, in dollars - " + percent.ToString("0.##") + "% where it says nothing";

            // With no code, only a positive percent gives a stop wording.
            if (percent > 0)

                return percent.ToString("0.##") + "% of the entry price";

            return "nothing - there is no protective stop";
        }


        /// <summary>
        /// Whether a signal should wait, up to ten seconds, for the stop value of this symbol.
        /// </summary>
        private bool WaitingForStop(string symbol, MoneyMachineSettingsClass? strategy)
        {
            // The wait needs a stop code on the strategy and a symbol. Without either, a signal
            // never waits.
            string? code = strategy?.CustomStopFilterCode;

            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrEmpty(symbol))

                return false;
				
            // Once a value is known, the symbol's wait record is dropped, so a later miss starts a
            // fresh ten-second window.
            if (TryCustomStop(code, symbol, out _)) {

                _awaitingStop.Remove(symbol);

                return false;
            }
            
            DateTime now = GuiEnvironment.GetNowInLocalTimeZone();

            // The first miss records the time and waits. Later misses keep waiting until ten
            // seconds have passed: first at 09:30:00 waits, 09:30:07 waits, 09:30:10 does not. The
            // record stays, so misses after that never wait until a value appears.
            if (!_awaitingStop.TryGetValue(symbol, out DateTime first)) {

                _awaitingStop[symbol] = now;

                return true;
            }

            return (now - first).TotalSeconds < 10;
        }


        /// <summary>
        /// Put this position's own stop measurement on it, from its own stop indicator.
        /// Keeps the strategy's percentage when there is no indicator to ask.
        /// </summary>
        private void ApplyCustomStop(MoneyMachineSymbolPositionClass? position, MoneyMachineSettingsClass? strategy, double entryPrice)
        {
            // The stop is chosen along one of three paths. The first is the TimoPacing person
            // path, which blends swing and indicator. The second is no recorded value, which uses
            // swing or keeps the existing percent. The third is a recorded dollar value, converted
            // to a percent of entry and then widened or capped.
            string? code = strategy?.CustomStopFilterCode;

            if (position is null || entryPrice <= 0)

                return;

            // MaxLossPerTradeDollars is zeroed first, so only the percent set here protects the
            // position.
            if (_moneyMachineSettings?.TimoPacing == true && TimoIsPersons(position.Symbol)) {
                position.MaxLossPerTradeDollars = 0;
                double? people = BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(position.Symbol), entryPrice);
                // The indicator dollars become a percent of entry: $0.50 on a $10.00 entry gives
                // 5%.
                double? indicator = TryCustomStop(code, position.Symbol, out double d) ? d / entryPrice * 100.0 : (double?)null;
                // With neither a bar swing nor an indicator value, the position's stops are
                // cleared rather than guessed.
                if (people is null && indicator is null) {
                    TimoNoStopYet(position);

                    return;
                }
                // A null strategy gives a 0 cap to CapStopPercent.
                decimal personsStop = BrokeragePlusV2.MoneyMachineStops.CapStopPercent((decimal)BrokeragePlusV2.CalrarelSwingGuess.PersonsStop(people, indicator), strategy?.MaxStopPercent ?? 0);
                position.ForcedPriceDropBufferPercent = personsStop;
                // Every branch here that sets a percent also zeroes the minimum-dollar drop
                // alongside it.
                position.ForcedPriceDropMinimumDollars = 0;
                if (position.UseTrailingStop)

                    position.TrailingStopInitialPercent = personsStop;

                _journal.Write(_account, BrokeragePlusV2.CalrarelSwingGuess.PersonsLine(position.Symbol, (double)personsStop));

                return;
            }

            // Outside the person path, a strategy without a stop code leaves the position's stops
            // untouched.
            if (string.IsNullOrWhiteSpace(code))

                return;

            // No value has been seen for this symbol. Only under TimoPacing is a bar swing tried
            // in its place.
            if (!TryCustomStop(code, position.Symbol, out double dollars)) {

                double? swing = _moneyMachineSettings?.TimoPacing == true ? BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(position.Symbol), entryPrice) : null;

                // Under TimoPacing, a missing swing clears the stop instead of falling back to the
                // strategy percent.
                if (swing is null && _moneyMachineSettings?.TimoPacing == true) {

                    TimoNoStopYet(position);

                    return;
                }

                if (swing is not null) {
                    // The swing times the relative-volume room, or the floor if larger, and then
                    // capped. For example a 4% swing, 1.25 room and 3% floor give 5% before the
                    // cap.
                    decimal stop = BrokeragePlusV2.MoneyMachineStops.CapStopPercent((decimal)Math.Max(swing.Value * TimoRvRoom(position.Symbol), TimoStopFloor(position.Symbol, entryPrice)), strategy?.MaxStopPercent ?? 0);

                    position.ForcedPriceDropBufferPercent = stop;
                    position.ForcedPriceDropMinimumDollars = 0;
                    if (position.UseTrailingStop)

                        position.TrailingStopInitialPercent = stop;

                    _journal.Write(_account, BrokeragePlusV2.CalrarelSwingGuess.Line(position.Symbol, code, (double)stop));

                    return;
                }

                // Without TimoPacing the swing is always null. The position keeps its current
                // percent, and the journal reports it.
                _journal.Write(_account, position.Symbol + ": no " + code + " value yet - stopping at " + position.ForcedPriceDropBufferPercent.ToString("0.##") + "% instead.");
                return;
            }

            // For example $0.40 on an $8.00 entry gives 5%.
            decimal percentOfStop = (decimal)(dollars / entryPrice * 100.0);
            double? barSwing = _moneyMachineSettings?.TimoPacing == true ? BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(position.Symbol), entryPrice) : null;

            // A wider bar swing replaces the indicator percent. Dollars are recomputed so the
            // journal line matches: 6.5% on $8.00 gives $0.52.
            if (barSwing is not null && (decimal)barSwing.Value > percentOfStop) {
                _journal.Write(_account, BrokeragePlusV2.CalrarelSwingGuess.WiderLine(position.Symbol, (double)percentOfStop, barSwing.Value));

                percentOfStop = (decimal)barSwing.Value;
                dollars = (double)percentOfStop / 100.0 * entryPrice;
            }

            if (_moneyMachineSettings?.TimoPacing == true) {
                double rv = TimoRvRoom(position.Symbol);

                // Room above 1 multiplies the stop. A room of 1.3 turns 5% into 6.5%, logged as
                // "30% more room".
                if (rv > 1) {
                    _journal.Write(_account, position.Symbol + ": relative volume " + _timoRv[position.Symbol].ToString("0.0") + "x - " + ((rv - 1) * 100).ToString("0") + "% more room on the stop.");
                    percentOfStop *= (decimal)rv;
                    dollars = (double)percentOfStop / 100.0 * entryPrice;
                }

                decimal floor = (decimal)TimoStopFloor(position.Symbol, entryPrice);

                // The floor only ever raises the stop, and dollars follow it again.
                if (floor > percentOfStop) {
                    _journal.Write(_account, position.Symbol + ": a busy small momentum stock - its stop is at least " + floor.ToString("0") + "%, not " + percentOfStop.ToString("0.#") + "%.");
                    percentOfStop = floor;
                    dollars = (double)percentOfStop / 100.0 * entryPrice;
                }
            }

            // The cap is applied after all widening, so it bounds the final value.
            // StopCappedAtPercent holds the cap only when it cut the value, otherwise 0. The
            // journal still shows the uncapped dollars and percent, plus a "capped at" note.
            decimal cap = strategy?.MaxStopPercent ?? 0;
            decimal stop0 = BrokeragePlusV2.MoneyMachineStops.CapStopPercent(percentOfStop, cap);
            bool capped = BrokeragePlusV2.MoneyMachineStops.WasCapped(percentOfStop, cap);

            position.ForcedPriceDropBufferPercent = stop0;
            position.ForcedPriceDropMinimumDollars = 0;
            position.StopCappedAtPercent = capped ? cap : 0;

            // A trailing position starts its trail at the same percent as the fixed stop.
            if (position.UseTrailingStop)

                position.TrailingStopInitialPercent = stop0;

            _journal.Write(_account, position.Symbol + ": " + code + " stop $" + dollars.ToString("0.00") + " from $" + entryPrice.ToString("0.00") + " - " + percentOfStop.ToString("0.##") + "%" + (capped ? ", capped at " + cap.ToString("0.##") + "%" : "") + (position.UseTrailingStop ? ", trailing the same." : "."));
        }


        /// <summary>
        /// Clears the percent, minimum-dollar and initial trailing stops together.
        /// </summary>
        private void TimoNoStopYet(MoneyMachineSymbolPositionClass position)
        {
            position.ForcedPriceDropBufferPercent = 0;
            position.ForcedPriceDropMinimumDollars = 0;
            position.TrailingStopInitialPercent = 0;

            // HashSet.Add returns false for a symbol already in the set, so this line is written
            // once per symbol while the set holds it.
            if (_timoNoStopSaid.Add(position.Symbol))

                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.CalrarelSwingGuess.NoStopYetLine(position.Symbol));
        }


        /// <summary>
        /// Give every live pullback position a stop of its own, from its own stock.
        /// </summary>
        private void TimoSwingStopPass()
        {
            // Runs only for TimoPacing sessions.
            if (_moneyMachineSettings?.TimoPacing != true)

                return;

            // Only open positions with a confirmed positive entry price qualify. The forced stop
            // price must not be updated, the trail not activated and no profit taken. The Pivot
            // and Thirds lanes are left out.
            foreach (MoneyMachineSymbolPositionClass p in _moneyMachineSymbolPositions.FindAll(x => x is not null && x.Open && x.EntryPriceUpdated && x.EntryPrice > 0 && !x.ForcedStopPriceUpdated && !x.TrailingStopActivated && x.ProfitTakesTaken == 0 && BrokeragePlusV2.TimoPullback.Lane.Pivot != x.TimoLane && BrokeragePlusV2.TimoPullback.Lane.Thirds != x.TimoLane)) {
                double? people = BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(p.Symbol), p.EntryPrice);
                string? code = _moneyMachineSettings?.CustomStopFilterCode;
                double? indicator = TryCustomStop(code, p.Symbol, out double d) ? d / p.EntryPrice * 100.0 : (double?)null;
                // Taken before any change, it marks a position that had no percent stop. That
                // decides the formula, the skip rule, the journal wording and the smart trail
                // below.
                bool people0 = p.ForcedPriceDropBufferPercent == 0;

                if (people is null && indicator is null)

                    continue;

                // A person symbol blends both sources. A position without a stop takes the larger
                // source, with a missing one read as 0, times the room, floored. A position that
                // has a stop is widened only from its bar swing.
                if (TimoIsPersons(p.Symbol))
                    people = BrokeragePlusV2.CalrarelSwingGuess.PersonsStop(people, indicator);
                else if (people0)

                    // No protective stop yet - put one on this pass.
                    people = Math.Max(Math.Max(people.GetValueOrDefault(), indicator.GetValueOrDefault()) * TimoRvRoom(p.Symbol), TimoStopFloor(p.Symbol, p.EntryPrice));
                else {

                    if (people is null)

                        continue;

                    // A busy day gets a wider stop, never a tighter one.
                    people = Math.Max(people.Value * TimoRvRoom(p.Symbol), TimoStopFloor(p.Symbol, p.EntryPrice));
                }

                // The session strategy's MaxStopPercent caps the result here, not an armed
                // strategy's.
                decimal stop = BrokeragePlusV2.MoneyMachineStops.CapStopPercent((decimal)people, _moneyMachineSettings?.MaxStopPercent ?? 0);

                // An existing stop is replaced only when the new one is more than 0.01 points
                // wider, so this pass never tightens. With 4.00% held, 4.01% is skipped and 4.02%
                // applies.
                if (!people0 && stop <= p.ForcedPriceDropBufferPercent + 0.01m)

                    continue;

                // A first stop is announced as a real stop, noting whether the indicator was
                // available. A widening is logged as old percent to new.
                _journal.Write(_account, people0 ? "TIGmo says: " + BrokeragePlusV2.CalrarelSwingGuess.RealStopLine(p.Symbol, (double)stop, indicator is not null) : BrokeragePlusV2.CalrarelSwingGuess.WiderLine(p.Symbol, (double)p.ForcedPriceDropBufferPercent, (double)stop));

                p.ForcedPriceDropBufferPercent = stop;
                p.ForcedPriceDropMinimumDollars = 0;

                if (p.UseTrailingStop)

                    p.TrailingStopInitialPercent = stop;

                // Only where the position had no protective stop before.
                if (people0)

                    ApplySmartTrail(p, _moneyMachineSettings);
            }
        }


        /// <summary>
        /// Measure the trail from the real stop.
        /// </summary>
        /// <remarks>
        /// It arms at a multiple of the stop and trails at a multiple of it; the user's own multiples win.
        /// </remarks>
        private void ApplySmartTrail(MoneyMachineSymbolPositionClass position, MoneyMachineSettingsClass? strategy)
        {
            // Needs TrailingStopFromStop on the strategy, a trailing position and a positive fixed
            // stop. Otherwise the trail settings stay as they were.
            if (position is null || strategy?.TrailingStopFromStop != true || !position.UseTrailingStop)

                return;

            decimal stop = position.ForcedPriceDropBufferPercent;

            if (stop <= 0)

                return;

            // Multiples that are zero or negative fall back to 2 and 1. A 3% stop then arms at 6%
            // and trails at 3%.
            decimal arm = strategy!.TrailingStopActivationMultiple > 0 ? strategy.TrailingStopActivationMultiple : 2m;
            decimal trail = strategy.TrailingStopTrailMultiple > 0 ? strategy.TrailingStopTrailMultiple : 1m;

            // Both trail settings derive from the current fixed percent, so this runs after that
            // percent is set.
            position.TrailingStopPriceIncreaseActivationPercent = stop * arm;
            position.TrailingStopInitialPercent = stop * trail;

            _journal.Write(_account, position.Symbol + ": trail measured from the stop - arms at " + (stop * arm).ToString("0.##") + "% (" + arm.ToString("0.##") + " x " + stop.ToString("0.##") + "%), trails at " + (stop * trail).ToString("0.##") + "% (" + trail.ToString("0.##") + " x).");
        }


        /// <summary>
        /// A live row carries no price - say so and ask for it again.
        /// </summary>
        private void TimoPriceMissing(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))

                return;

            // Outside a Timo session and without the live guard, each call writes the journal line
            // with no throttle and no retry.
            if (!IsTimoSession && !TimoLiveGuard) {

                _journal.Write(_account, symbol + " Last Price is null in Toplist Data Feed.");

                return;
            }

            DateTime now = DateTime.Now;

            // Keeps the first time the price went missing. The watchdog removes the entry once a
            // positive price is read again.
            _timoPriceMissingSince.TryAdd(symbol, now);

            // Once every two minutes is enough to tell a person.
            if (!_timoPriceMissingSaid.TryGetValue(symbol, out DateTime said) || (now - said).TotalMinutes >= 2) {

                // The journal line is limited to once per two minutes per symbol. The retry below
                // is attempted on every call, and TimoRetryFeed throttles it.
                _timoPriceMissingSaid[symbol] = now;

                _journal.Write(_account, symbol + " Last Price is null in Toplist Data Feed - asking for it again.");
            }

            TimoRetryFeed(symbol);
        }


        /// <summary>
        /// Ask for a symbol's price again, and never again often.
        /// </summary>
        /// <remarks>
        /// The symbol's feeds are stopped and taken out first, then a new one is started.
        /// The wait is on the attempt rather than the good price.
        /// </remarks>
        private void TimoRetryFeed(string symbol)
        {
            DateTime now = DateTime.Now;

            // The throttle counts from the last attempt, not the last good price. A retry that
            // fails still blocks the next one for TimoCancelWaitSeconds.
            if (_timoFeedRetriedAt.TryGetValue(symbol, out DateTime last) && (now - last).TotalSeconds < TimoCancelWaitSeconds)

                return;

            _timoFeedRetriedAt[symbol] = now;

            try {

                // The matching feeds are copied with ToList, so each can be stopped and removed
                // from the list inside the loop.
                foreach (SymbolTopListDataFeed feed in _symbolTopListDataFeeds.Where(x => x is not null && x.Symbol == symbol).ToList()) {

                    feed.StopTopListDataFeed();
                    _symbolTopListDataFeeds.Remove(feed);
                }

                MoneyMachineSymbolPositionClass? p = _moneyMachineSymbolPositions.Find(x => x is not null && x.Symbol == symbol && x.Open);

                // The new feed is seeded with the open position's last price if positive, else its
                // entry price, else 0.
                CreateSymbolTopListDataFeed(symbol, p is not null && p.LastPrice > 0 ? p.LastPrice : (p?.EntryPrice ?? 0));
            }

            catch (Exception e) { e.ToString(); }
        }


        /// <summary>
        /// Start the standing check while a live-rules session runs.
        /// </summary>
        private void TimoWatchdogStart()
        {
            // Starts only for TimoPacing or the live guard. An existing timer blocks a second one.
            if ((_moneyMachineSettings?.TimoPacing != true && !TimoLiveGuard) || _timoWatchdog is not null)

                return;

            // Ticks every five seconds. The work runs on a timer thread, so exceptions are caught
            // there, and work that touches feeds or positions goes through _host.Invoke.
            _timoWatchdog = new System.Timers.Timer(5000) { AutoReset = true };
            _timoWatchdog.Elapsed += (s, e) => { try { TimoWatchdogTick(); } catch (Exception x) { x.ToString(); } };
            _timoWatchdog.Enabled = true;
        }


        private void TimoWatchdogStop()
        {
            try {

                // Stopping also resets the blind and broker flags, the audit count and both alarm
                // times, so a later start begins clear.
                if (_timoWatchdog is not null) { _timoWatchdog.Enabled = false; _timoWatchdog.Dispose(); }
            }

            catch (Exception e) { e.ToString(); }

            _timoWatchdog = null;
            _timoBlind = false;
            _timoBrokerQuiet = false;
            _timoAuditFails = 0;
            _timoBlindAlarmAt = null;
            _timoBrokerAlarmAt = null;
        }


        /// <summary>
        /// One standing check.
        /// </summary>
        private void TimoWatchdogTick()
        {
            // Does nothing while auto trading is off or the market is closed.
            if (!_autoTradingRunning || !GuiEnvironment.IsMarketOpenNow())

                return;

            // Time of day needs no feed, so the closeout backstop runs whether or not prices are coming.
            // Live trading only.
            if (TimoLiveGuard && BrokeragePlusV2.CalrarelExitRules.CloseOutBackstopNow(GuiEnvironment.GetNowInMarketTimeZone(), true, null, GuiEnvironment.GetMarketCloseInMarketTimeZone()))

                _host.Invoke(new Action(() => { if (Interlocked.CompareExchange(ref _processingData, 1, 0) != 0)

                        return;

                    // CompareExchange takes _processingData only when it is 0, so the backstop is
                    // skipped while another pass holds it. The finally block always releases it.
                    try { TimoCloseBackstop(); } finally { Interlocked.Exchange(ref _processingData, 0); } }));

            DateTime now = DateTime.Now;
            // A snapshot of open positions with confirmed entries, used for every check in this
            // tick.
            List<MoneyMachineSymbolPositionClass> open = _moneyMachineSymbolPositions.ToList().Where(x => x is not null && x.Open && x.EntryPriceUpdated).ToList();

            foreach (MoneyMachineSymbolPositionClass p in open) {

                // A positive price from the top-list service clears the symbol's missing-since
                // time, ending its silence.
                double? q = GetTopListServiceSymbolLastPrice(p.Symbol);

                if (q.HasValue && q > 0)

                    _timoPriceMissingSince.TryRemove(p.Symbol, out _);
            }

            // A scan that has stopped running, before the cutoff.
            bool scanFrozen = TimoLastScan is not null && !PastCutoff(_moneyMachineSettings) && (now - TimoLastScan.Value).TotalSeconds >= OrphanEntrySeconds;

            // Open positions whose prices have stopped coming.
            List<string> deaf = open.Where(p => _timoPriceMissingSince.TryGetValue(p.Symbol, out DateTime since) && (now - since).TotalSeconds >= TimoGuardQuietSeconds).Select(p => p.Symbol).ToList();

            // Blind means a frozen scan or at least one open position silent for
            // TimoGuardQuietSeconds. A frozen scan is one whose last run is OrphanEntrySeconds old
            // before the cutoff. While blind, every open position's feed is retried on each tick,
            // within the retry throttle.
            if (scanFrozen || deaf.Count > 0) {

                // Ask again for every open position's price.
                _host.Invoke(new Action(() => { foreach (MoneyMachineSymbolPositionClass p in open)

                    TimoRetryFeed(p.Symbol); }));

                // The blind line is written once on entering the state, and the start time is kept
                // for the durations reported later.
                if (!_timoBlind) {

                    _timoBlind = true;
                    _timoBlindSince = now;

                    _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoWatchdog.BlindLine(open.Count, scanFrozen, deaf));
                }

                // Alarms need open positions and AlarmDue against the last alarm time, so repeats
                // are spaced out.
                if (open.Count > 0 && BrokeragePlusV2.TimoWatchdog.AlarmDue(_timoBlindAlarmAt, now)) {

                    _timoBlindAlarmAt = now;

                    BrokeragePlusV2.TimoWatchdog.RaiseAlarm(BrokeragePlusV2.TimoWatchdog.BlindAlarmHeading(now - _timoBlindSince), BrokeragePlusV2.TimoWatchdog.BlindAlarmBody(open.Select(p => p.Symbol).ToList()), false);
                }
            }

            else if (_timoBlind) {

                // On recovery, the back line is always journaled. The back alarm is raised only if
                // a blind alarm went out.
                _timoBlind = false;

                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoWatchdog.BackLine(now - _timoBlindSince, open.Count));

                if (_timoBlindAlarmAt is not null)

                    BrokeragePlusV2.TimoWatchdog.RaiseAlarm(BrokeragePlusV2.TimoWatchdog.BackAlarmHeading, BrokeragePlusV2.TimoWatchdog.BackLine(now - _timoBlindSince, open.Count), good: true);

                _timoBlindAlarmAt = null;
            }
        }


        /// <summary>
        /// Everything TIGmo's books say, plain, for the journal.
        /// </summary>
        internal List<string> TimoExitSnapshot()
        {
            // A failure partway adds an error line, and the lines built so far are still returned.
            List<string> lines = new List<string>();

            try {

                bool live = EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode);

                lines.Add("Session " + (_account?.Name ?? "?") + " (" + (live ? "LIVE" : "SIM") + "): " + (_autoTradingRunning ? "running" : "not running") + (PendingStart ? ", armed for the open" : "") + ", " + (_createShortPositions ? "short" : "long") + " side" + (TimoReverseNow() ? ", reverse on" : "") + (_timoBlind ? ", BLIND (no prices)" : "") + ", " + _moneyMachineSettings?.RuleName + ", $" + (_moneyMachineSettings?.PositionSize ?? 0) + " a trade");

                foreach (MoneyMachineSymbolPositionClass p in _moneyMachineSymbolPositions.ToList().Where(x => x is not null && x.Open))
                    lines.Add("  Holding " + p.Symbol + ": " + (p.ShortPosition ? "short " : "long ") + Math.Abs(p.Shares).ToString("0") + " @ " + p.EntryPrice.ToString("0.00##") + (p.EntryPriceUpdated ? "" : " (fill not confirmed)") + ", last " + (GetTopListServiceSymbolLastPrice(p.Symbol) is double q ? q.ToString("0.00##") : "unknown") + ", stop " + (BrokeragePlusV2.TimoMatrixMarks.SoftStopOf(p) is double st ? st.ToString("0.00##") + " (held by TIGmo, not at the broker)" : "none") + (_timoFromPerson.Contains(p.Symbol ?? "") ? ", the person's own trade" : ""));

                foreach (KeyValuePair<string, MoneyMachineSessionClass.CalrarelBargainWatch> b in _timoBargains.ToList())
                    lines.Add("  Watching " + b.Key + ": " + (b.Value.Short ? "short at " : "buy at ") + b.Value.Target.ToString("0.00##") + " for " + b.Value.Shares.ToString("0") + " shares, until " + b.Value.Until.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " - not at the broker");

                // A null positions source gives an empty list. Only broker positions with nonzero
                // shares are listed.
                Position[] known = (_positions?.Open(SessionAccount) ?? new List<Position>()).Where(x => x is not null && x.Shares != 0).ToArray();

                if (known.Length > 0) lines.Add("  Broker shows: " + string.Join(", ", known.Select(x => x.Symbol + " " + x.Shares.ToString("0"))));
            }

            catch (Exception e) { lines.Add("  (snapshot failed: " + e.Message + ")"); }

            return lines;
        }


        /// <summary>
        /// Whether the market has washed out right now - read, never assumed.
        /// </summary>
        private bool TimoWashedOut()
        {
            // The momentum reading must exist, be live rather than a sample, and be under five
            // minutes old before its bullish percents are judged.
            var m = BrokeragePlusV2.MomentumFeed.Latest;

            return m is not null && !m.Sample && (DateTime.Now - m.Received).TotalMinutes < 5 && BrokeragePlusV2.TimoTide.WashedOut(m.Last15m?.BullishPercent, m.Last5m?.BullishPercent);
        }


        /// <summary>
        /// Whether this position is still making new highs - the on/off switch for not trimming yet.
        /// </summary>
        private bool TimoStreaking(MoneyMachineSymbolPositionClass p) => BrokeragePlusV2.TimoLetItRun.Streaking(p.TimoMark, p.EntryTime, GuiEnvironment.GetNowInMarketTimeZone(), p.TimoStallMinutes);


        /// <summary>
        /// Say the market has washed out in the session log, and not too often.
        /// </summary>
        /// <remarks>
        /// Per session, not per symbol: the market breadth is one number for everything.
        /// </remarks>
        private void TimoSayWashedOut()
        {
            // Returns without writing until the minutes since the last line reach the
            // TimoGuardQuietSeconds value.
            if ((DateTime.Now - _timoWashedSaidAt).TotalMinutes < TimoGuardQuietSeconds)

                return;

            _timoWashedSaidAt = DateTime.Now;

            _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoTide.WashedOutLine(BrokeragePlusV2.MomentumFeed.Latest?.Last5m?.BullishPercent));
        }


        /// <summary>
        /// Read-only view of the watchdog's blind flag.
        /// </summary>
        internal bool TimoBlind => _timoBlind;


        /// <summary>
        /// Start a data feed for the symbol unless one is already requested.
        /// </summary>
        private void EnsurePriceFeed(string symbol, double lastPrice)
        {
            if (string.IsNullOrEmpty(symbol))

                return;

            // Uses the same test as CreateSymbolTopListDataFeeds: only a feed with a request token
            // counts as present.
            if (_symbolTopListDataFeeds.Find(x => x != null && x.Symbol == symbol && x.SymbolRequestToken != null) is not null)

                return;

            CreateSymbolTopListDataFeed(symbol, lastPrice);
        }


        /// <summary>
        /// Adds a feed on every call with no duplicate check, so callers test for an existing feed
        /// first. The feed is listed before it starts, so lookups see it immediately.
        /// </summary>
        public void CreateSymbolTopListDataFeed(string symbol, double lastPrice)
        {
            SymbolTopListDataFeed feed = new SymbolTopListDataFeed();

            _symbolTopListDataFeeds.Add(feed);
            feed.StartTopListDataFeed(symbol, lastPrice, this);
        }
    }
}
