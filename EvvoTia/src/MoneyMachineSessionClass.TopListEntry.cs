/*
 * Decides which rows of a scanned top list become new position entries, and sizes each entry. Rows
 * are sorted by the chosen column and, when pacing is on, reordered. Each row is then either
 * recorded with a refusal reason through TimoSaw, parked as a watched bargain, or marked as
 * entering and claimed. A claimed row is handed to an asynchronous halt lookup whose callback
 * places the entry or drops it. The pass uses the session's shared sets and dictionaries keyed by
 * symbol, including the entering, halted, extended, wide-bid, lane-pending and bargain
 * collections, so what one row or pass stores changes how later rows and later passes are treated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Runs one entry pass over a top-list snapshot for one strategy. The armed argument may be
        /// null; when present, its name is added to the journal lines and rows it refuses to claim
        /// are skipped. The entry cap is entryCount when TradeWave is off, or
        /// CommittedPositionCount against SessionMaxPositions when it is on.
        /// </summary>
        private void EnterFromTopList(MoneyMachineSettingsClass strategy, List<RowData> rows, ColumnInfo sortColumn, string config, MoneyMachine.ArmedStrategy armed)
        {
            // A missing strategy, row list or sort column ends the pass before anything is
            // journaled or counted.
            if (strategy == null || rows == null || sortColumn == null)
                return;

            // WorkDescending(config) supplies the sort direction, so the same rows can come out in
            // either order depending on the config string.
            List<RowData> sortedRows = SortRows(rows, sortColumn, WorkDescending(config));

            // WeightedTop is passed EntrySymbolPositions, the account name and the minutes between
            // DateTime.Today and the market-zone clock; for example, a clock reading 10:30 on that
            // day gives 630.
            if (strategy.TimoPacing)
                sortedRows = TimoSpread.WeightedTop(sortedRows, strategy.EntrySymbolPositions, _account?.Name, (long)(GuiEnvironment.GetNowInMarketTimeZone() - DateTime.Today).TotalMinutes);

            // TimoWatchFirst runs after the weighting, so it reorders the list that WeightedTop
            // already produced.
            if (strategy.TimoPacing)
                sortedRows = TimoWatchFirst(sortedRows);

            int entryCount = 0;
            // Passed by ref into SkipThisExistingPosition. It is subtracted from entryCount at the
            // bottom of every pass and then reset, so each skip is subtracted once.
            int skippedSymbolCount = 0;
            // The Started line is matched by the Finished line at the end of the method; the early
            // returns at the null guard and at the pause or closing branch write no Finished line.
            _journal.Write(_account, string.Format("Started Processing {0} rows for entries{1}.", sortedRows.Count, armed == null ? "" : " from " + armed.Name));

            // The live-guard timestamp is set on every pass, paced or not, before any row is
            // looked at.
            if (TimoLiveGuard)
                TimoLastScan = DateTime.Now;

            if (strategy.TimoPacing)
            {
                // These list statistics are refreshed on every paced pass, even when the pass then
                // stops at the pause or closing branch.
                TimoNamesOnList = sortedRows.Count;
                TimoLastScan = DateTime.Now;
                TimoSayIfQuiet(strategy, sortedRows.Count);
                // Open positions are collected case-insensitively, with null symbols treated as
                // empty strings, so a row counts as new only when no open position matches its
                // symbol in any letter case.
                HashSet<string> held = new HashSet<string>(
                    _moneyMachineSymbolPositions.ToList()
                        .Where(p => p != null && p.Open)
                        .Select(p => p.Symbol ?? ""),
                    StringComparer.OrdinalIgnoreCase);
                TimoNewNamesOnList = sortedRows.Count(r => !held.Contains(r.GetSymbol("") ?? ""));
                DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
                // Decide is given the current committed count and the session maximum; a refusal
                // stores its reason and next chance, and an approval clears both to null. The
                // decision only feeds this status and does not stop the loop.
                var decision = Timo(strategy, now).Decide(now, CommittedPositionCount, SessionMaxPositions, 0);
                TimoWaitingWhy = decision.MayEnter ? null : decision.Why;
                TimoNextChance = !decision.MayEnter ? TimoLocal(decision.NextChance) : null;
            }

            // True only while the market is open and TimoMinutesSinceOpen has reached 360.
            bool afterSixAmUp = GuiEnvironment.IsMarketOpenNow() && TimoMinutesSinceOpen() >= 360;
            // When pacing is paused, closing, or past the 360-minute mark, every row is recorded
            // as ClosingTime (closing or past the mark) or Paused, the pass is closed with
            // TimoSawPassDone, and no row is entered.
            if (strategy.TimoPacing && (TimoPaused || TimoClosing || afterSixAmUp))
            {
                foreach (RowData rr in sortedRows)
                    TimoSaw(strategy, rr.GetSymbol(""), TimoClosing || afterSixAmUp ? TimoMatrix.WhyNot.ClosingTime : TimoMatrix.WhyNot.Paused, sortedRows, rr);
                TimoSawPassDone(strategy, sortedRows);
                return;
            }

            // Rows that leave by continue skip the counter update at the bottom, so only rows that
            // reach the bottom move entryCount and the rank given to later rows.
            foreach (RowData row in sortedRows)
            {
                string symbol = row.GetSymbol("");
                double lastPrice = row.GetPrice(0);

                // The c_FCP value is cached per symbol for every paced row, before any gate can
                // skip it.
                if (strategy.TimoPacing && !string.IsNullOrEmpty(symbol))
                {
                    double? fcp = RowValue(row, "c_FCP");
                    if (fcp.HasValue)
                        _timoFcp[symbol] = fcp.Value;
                }

                if (strategy.TimoPacing && !string.IsNullOrEmpty(symbol))
                {
                    double? rv = RowValue(row, "c_RV");
                    // Only a positive c_RV replaces the cached value, so a zero or missing reading
                    // keeps the last good one.
                    if (rv.HasValue && rv.Value > 0)
                        _timoRv[symbol] = rv.Value;
                }

                // Rows from a rule whose name starts with "TIGmo shorts:" are marked in
                // _timoBigCapSeen whether or not they are entered.
                if ((strategy.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal) && !string.IsNullOrEmpty(symbol))
                    _timoBigCapSeen[symbol] = true;

                // A row the armed strategy may not claim is recorded as OtherList and skipped.
                if (armed != null && ClaimRefused(armed, symbol))
                {
                    TimoSaw(strategy, symbol, TimoMatrix.WhyNot.OtherList, sortedRows, row);
                    continue;
                }

                // The lookup compares symbols with Equals, so it matches on exact case.
                MoneyMachineSymbolPositionClass moneyMachinePosition = _moneyMachineSymbolPositions.Find(p => p.Symbol.Equals(symbol));

                // The cap is (no TradeWave and entryCount below EntrySymbolPositions) or
                // (TradeWave and committed below session maximum). SkipThisExistingPosition is
                // called only when the cap and the no-position test both pass, so only those rows
                // can raise skippedSymbolCount.
                if ((!strategy.UseTradeWave && entryCount < strategy.EntrySymbolPositions || strategy.UseTradeWave && CommittedPositionCount < SessionMaxPositions) &&
                    moneyMachinePosition == null && !SkipThisExistingPosition(symbol, ref skippedSymbolCount))
                {
                    bool reEntryAllowed = false;
                    // AllowPositionReEntry reports through reEntryAllowed whether this is a
                    // permitted re-entry. A refusal is overridden when TimoAddNow is true for the
                    // symbol.
                    bool allow = AllowPositionReEntry(symbol, lastPrice, ref reEntryAllowed, strategy);
                    if (!allow && TimoAddNow(strategy, symbol))
                        allow = true;

                    // Without TradeWave, a permitted re-entry may go past SessionMaxPositions;
                    // with TradeWave the session maximum always holds.
                    if ((!strategy.UseTradeWave && (CommittedPositionCount < SessionMaxPositions || reEntryAllowed)) ||
                        (strategy.UseTradeWave && CommittedPositionCount < SessionMaxPositions))
                    {
                        // fullShares keeps the size from EntryShares, before any halving, scaling
                        // or lane sizing, so the floor cap further down is measured from it.
                        decimal shares = EntryShares(strategy, (decimal)lastPrice, symbol);
                        decimal fullShares = shares;
                        bool takeFloor = false;
                        decimal? watchReach = null;
                        if (shares <= 0)
                        {
                            // The reason is PriceTooHigh when the symbol is in _skippedTooDear,
                            // DayLossPause when entries are paused for loss, and PriceTooHigh
                            // otherwise.
                            TimoSaw(strategy, symbol, _skippedTooDear.Contains(symbol) ? TimoMatrix.WhyNot.PriceTooHigh : _entriesPausedForLoss ? TimoMatrix.WhyNot.DayLossPause : TimoMatrix.WhyNot.PriceTooHigh, sortedRows, row);
                            continue;
                        }

                        // The rank is fixed here from rows counted so far; for example, after two
                        // counted rows the third candidate gets rank 3.
                        int rank = entryCount + 1;

                        bool hasOpenOrder = HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, shares, EntryTradeType);
                        bool isEntering = _enteringSymbolPositions.Contains(symbol);
                        bool haltedThisSession = _haltedSymbols.Contains(symbol);
                        bool backedOff = EntryBackedOff(symbol) && !TimoAddNow(strategy, symbol);
                        // Blocked rows are reported here but do not leave the loop. The later
                        // gates each test the same five flags, so a blocked row still reaches the
                        // halt note and the halted cleanup at the end.
                        if (!allow || hasOpenOrder || isEntering || haltedThisSession || backedOff)
                        {
                            SayWhyNotEntered(symbol, allow, hasOpenOrder, isEntering, haltedThisSession, backedOff);
                            // Refusal order: not allowed (ComebacksUsed if those are spent, else
                            // WaitingToComeBack), then an open order or entering, then Halted, and
                            // DidNotFill for a backed-off symbol.
                            TimoSaw(strategy, symbol,
                                !allow ? (TimoComebacksUsed(symbol) ? TimoMatrix.WhyNot.ComebacksUsed : TimoMatrix.WhyNot.WaitingToComeBack) :
                                hasOpenOrder || isEntering ? TimoMatrix.WhyNot.OrderWorking :
                                haltedThisSession ? TimoMatrix.WhyNot.Halted : TimoMatrix.WhyNot.DidNotFill,
                                sortedRows, row);
                        }
                        // The spread test runs only for paced rows that passed every flag and
                        // failed TimoSpreadOkHere.
                        if (strategy.TimoPacing && allow && !hasOpenOrder && !isEntering && !haltedThisSession && !backedOff && !TimoSpreadOkHere(symbol, strategy))
                        {
                            double? spread = TimoSpreadDollars(symbol);
                            bool bigCapNow = TimoBigCap(symbol, strategy);
                            // A wide spread is fatal for a big cap, or on a live broker code when
                            // LiveTooWide holds. Otherwise the symbol goes into _timoWideBid,
                            // which sends it to a bargain watch further down instead of an entry
                            // at market.
                            if (bigCapNow || (MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode) && TimoSpread.LiveTooWide(spread)))
                            {
                                // TimoSpreadSayOk gates the journal line, so the message is
                                // written only when that check allows, while the skip happens
                                // every time.
                                if (TimoSpreadSayOk(symbol))
                                    _journal.Write(_account, "TIGmo says: " + (bigCapNow
                                        ? TimoSpread.BigCapTooWideLine(symbol, TimoEntryShort(strategy))
                                        : TimoSpread.TooWideLine(symbol, TimoEntryShort(strategy))));
                                _timoWideBid.Remove(symbol);
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.Spread, sortedRows, row);
                                continue;
                            }
                            _timoWideBid.Add(symbol);
                        }
                        else if (strategy.TimoPacing)
                            _timoWideBid.Remove(symbol);
                        if (haltedThisSession)
                            TimoNoteHalted(symbol);

                        // Runs for paced strategies and for unpaced ones whose settings have
                        // TimoTideSide set, and only when all five flags are clear.
                        if (((!strategy.TimoPacing && _moneyMachineSettings?.TimoTideSide == true) || strategy.TimoPacing) && allow && !hasOpenOrder && !isEntering && !haltedThisSession && !backedOff)
                        {
                            if (strategy.TimoPacing && TimoMeterHolds(strategy))
                            {
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.MeterAgainst, sortedRows, row);
                                continue;
                            }
                            if (strategy.TimoPacing && MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode) && TimoSpread.TooThinForLive(lastPrice, RowValue(row, "c_TV"), TimoSpreadPercent(symbol)) != null)
                            {
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.TooThinForLive, sortedRows, row);
                                continue;
                            }
                            // When shorts are being created and the add side is not refused, a
                            // short that would come from any settings other than _timoBigCapShorts
                            // is refused while that big-cap strategy exists and _timoBigCapCheap
                            // is false.
                            if (_createShortPositions && TimoAddSide(strategy, symbol) != false && _timoBigCapShorts != null && !_timoBigCapCheap &&
                                !object.ReferenceEquals(strategy, _timoBigCapShorts.Settings))
                            {
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.ShortsOnBigCaps, sortedRows, row);
                                continue;
                            }
                            double? fcp = RowValue(row, "c_FCP");
                            TimoPullback.Read timoPullback = null;
                            TimoPullback.Lane timoLane = TimoPullback.Lane.None;
                            // A lane chosen on an earlier pass is reused only if it is at most 2
                            // minutes old; older entries are ignored here and removed further down
                            // when no pullback is taken.
                            if (_timoLanePending.TryGetValue(symbol, out var pending) && (DateTime.Now - pending.At).TotalMinutes <= 2)
                            {
                                timoPullback = pending.Read;
                                timoLane = pending.Lane;
                            }
                            // waitForTurn also guarantees that fcp is non-null. The later
                            // fcp.Value reads all sit behind this flag.
                            bool waitForTurn = timoPullback == null && GuiEnvironment.IsMarketOpenNow() && fcp != null;
                            // The thirds lane is tried only for long, non-reversing, non-add rows
                            // whose pivot has not been used yet.
                            if (waitForTurn && !_createShortPositions && !TimoEntryShort(strategy) && !TimoReverseNow() && !TimoAddNow(strategy, symbol) && !TimoPivotUsed(symbol))
                            {
                                List<TimoBar> thirdsBars = TimoBarsFor(symbol);
                                TimoPullback.Read thirdsRead = thirdsBars == null ? null
                                    : TimoThirds.Read(symbol, thirdsBars, lastPrice, TimoNowSec());
                                decimal thirdDollars = TimoThirds.ThirdDollars((decimal)strategy.PositionSize, strategy.MaxLossPerTradeDollars);
                                // reachable is 0 unless the thirds read is Go. For example, 10
                                // shares per third at this price and 2 levels reached give
                                // thirdsTotal 20 and Bought 2; a total below 1 leaves the row
                                // waiting for a turn.
                                int reachable = thirdsRead?.State == TimoPullback.State.Go
                                    ? TimoThirds.LevelsReached(thirdsRead.Extreme.Value, lastPrice) : 0;
                                decimal thirdsTotal = TimoThirds.SharesFor(thirdDollars, lastPrice) * reachable;
                                if (thirdsTotal >= 1)
                                {
                                    timoPullback = thirdsRead;
                                    timoLane = TimoPullback.Lane.Thirds;
                                    waitForTurn = false;
                                    // TimoPivotUse is recorded before the plan is stored, so
                                    // TimoPivotUsed blocks this lane for the symbol on later
                                    // passes.
                                    TimoPivotUse(symbol);
                                    _timoThirdsPlan[symbol] = new CalrarelThirdsPlan
                                    {
                                        Shares = thirdsTotal, Dollars = thirdDollars, Bought = reachable
                                    };
                                }
                            }
                            // When TimoWashedOut holds for an entry-short strategy and no add is
                            // pending, the row is always recorded as MeterAgainst and skipped. A
                            // bargain watch may also be set up first.
                            if (TimoEntryShort(strategy) && TimoWashedOut() && !TimoAddNow(strategy, symbol))
                            {
                                TimoSayWashedOut();
                                // A null fcp fails the > 0 test. The number of bargains is held
                                // below the free slots: with a session maximum of 5 and 3
                                // committed, at most 2 may be watched. The watch uses half the
                                // shares, at least 1.
                                if (fcp > 0 && !(strategy.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal)
                                    && !_timoBargains.ContainsKey(symbol) && _timoBargains.Count <
                                        Math.Max(0, SessionMaxPositions - CommittedPositionCount))
                                    TimoWatchBargain(strategy, symbol, false, lastPrice, TimoDiscountReach(strategy, symbol, lastPrice), Math.Max(1, Math.Floor(shares * 0.5m)), null, 0, "washout_long");
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.MeterAgainst, sortedRows, row);
                                continue;
                            }
                            // The premium lane applies to short tide-side rows with a day change
                            // of at least DefaultPremium.MinDayPct, a price of at least 5, and no
                            // halt today.
                            if (waitForTurn && (_moneyMachineSettings?.TimoTideSide ?? false) && _createShortPositions
                                && fcp.Value >= TimoPullback.DefaultPremium.MinDayPct && lastPrice >= 5 && !TimoHaltedToday(symbol))
                            {
                                List<TimoBar> premBars = TimoBarsFor(symbol);
                                TimoPullback.Read premium = premBars == null ? null
                                    : TimoPullback.PremiumRead(symbol, premBars, lastPrice, fcp, TimoNowSec(), null);
                                if (premium?.State == TimoPullback.State.Go)
                                {
                                    timoPullback = premium;
                                    timoLane = TimoPullback.Lane.Premium;
                                }
                            }
                            if ((_moneyMachineSettings?.TimoTideSide ?? false) && _createShortPositions
                                && TimoAddSide(strategy, symbol) != false)
                            {
                                if (TimoNoShortToday(symbol))
                                {
                                    TimoSaw(strategy, symbol, TimoMatrix.WhyNot.DidNotFill, sortedRows, row);
                                    continue;
                                }
                                // ShortRefusal is given the sort column's value for this row; a
                                // null WireName or missing value reaches it as null.
                                TimoMatrix.WhyNot? shortNo = TimoTide.ShortRefusal(lastPrice,
                                    RowValue(row, sortColumn?.WireName), TimoHaltedToday(symbol),
                                    TimoMinutesSinceOpen());
                                // ShortNotFalling is waived when the premium lane was chosen, or
                                // for a big cap whose TimoMove15 is at most -0.15.
                                if (shortNo == TimoMatrix.WhyNot.ShortNotFalling && TimoPullback.Lane.Premium == timoLane)
                                    shortNo = null;
                                if (shortNo == TimoMatrix.WhyNot.ShortNotFalling && TimoBigCap(symbol, strategy))
                                {
                                    double? move15 = TimoMove15(symbol, lastPrice);
                                    if (move15.HasValue && move15.Value <= -0.15)
                                        shortNo = null;
                                }
                                if (shortNo != null)
                                {
                                    // A ShortTooCheap refusal is also recorded as a short that did
                                    // not fill, before the row is skipped.
                                    if (shortNo == TimoMatrix.WhyNot.ShortTooCheap)
                                        TimoShortDidNotFill(symbol, true, true);
                                    TimoSaw(strategy, symbol, shortNo.Value, sortedRows, row);
                                    continue;
                                }
                            }
                            // Entry-short strategies with no pullback lane and not below the floor
                            // get a discount reach, which turns the entry into a bargain watch
                            // further down.
                            if (TimoEntryShort(strategy) && timoPullback == null && !TimoBelowFloor(strategy))
                                watchReach = TimoDiscountReach(strategy, symbol, lastPrice);
                            var addNow = TimoAddNow(strategy, symbol);
                            var belowFloor = TimoBelowFloor(strategy);
                            // Long pullback judging needs a day change of at least 3; missing bars
                            // leave the row waiting for a setup.
                            if (waitForTurn && !addNow && !_createShortPositions && fcp.Value >= 3)
                            {
                                List<TimoBar> tapBars = TimoBarsFor(symbol);
                                if (tapBars == null)
                                {
                                    TimoSaw(strategy, symbol, TimoMatrix.WhyNot.WaitingForSetup, sortedRows, row);
                                    continue;
                                }
                                TimoPlay.Clock clock = TimoPlay.ClockAt(TimoMinutesSinceOpen());
                                TimoPullback.Decision verdict = TimoPullback.JudgeLong(symbol, tapBars,
                                    lastPrice, fcp, TimoNowSec(), _moneyMachineSettings?.TimoTideSide ?? false);
                                switch (verdict.Verdict)
                                {
                                    case TimoPullback.Verdict.Go:
                                        // A Go that the clock refuses still enters at floor size
                                        // when below the floor; otherwise it is announced once per
                                        // symbol and skipped as LateDayNeedsBigPullback.
                                        if (!TimoPlay.ClockAllows(clock, verdict.Read, verdict.Lane) && belowFloor)
                                            takeFloor = true;
                                        else if (!TimoPlay.ClockAllows(clock, verdict.Read, verdict.Lane))
                                        {
                                            TimoSayOnce("clock-" + symbol, TimoPlay.ClockWaitLine(symbol, clock));
                                            TimoSaw(strategy, symbol, TimoMatrix.WhyNot.LateDayNeedsBigPullback, sortedRows, row);
                                            continue;
                                        }
                                        timoPullback = verdict.Read;
                                        timoLane = verdict.Lane;
                                        break;
                                    // At the high, a starter read that is Go becomes a breakout
                                    // only if the runner book allows it. The size is then shares
                                    // times RECORD_COUNT/100, floored, and at least 1. When the
                                    // starter is refused, the row takes the floor when below it,
                                    // or else a discount watch.
                                    case TimoPullback.Verdict.AtHigh:
                                        TimoPullback.Read tap = TimoPlay.Starter(symbol, tapBars,
                                            lastPrice, TimoNowSec(), clock, TimoFlowNow().Kind);
                                        if (TimoPullback.State.Go == tap.State)
                                        {
                                            TimoRunnerBook book = TimoRunnerStore.Book();
                                            TimoRunnerBook.Likeness like = book.Like(TimoFingerprintOf(row));
                                            if (!TimoRunnerBook.StarterAllowed(like))
                                            {
                                                if (belowFloor)
                                                    takeFloor = true;
                                                else
                                                    watchReach = TimoDiscountReach(strategy, symbol, lastPrice);
                                            }
                                            else
                                            {
                                                if (like != null)
                                                    tap.Words += " " + TimoRunnerBook.LikeLine(like, book.Runners.Count);
                                                timoPullback = tap;
                                                timoLane = TimoPullback.Lane.Breakout;
                                                shares = Math.Max(1, Math.Floor(shares * (RECORD_COUNT / 100m)));
                                            }
                                        }
                                        else if (belowFloor)
                                            takeFloor = true;
                                        else
                                            watchReach = TimoDiscountReach(strategy, symbol, lastPrice);
                                        break;
                                    case TimoPullback.Verdict.BelowVwap:
                                    case TimoPullback.Verdict.Stalled:
                                        // BelowVwap and Stalled are each announced once per symbol
                                        // and skipped; a stall also records a called top with the
                                        // minutes since the high. Any other verdict passes through
                                        // the switch with nothing set.
                                        TimoSayOnce(verdict.Verdict + "-" + symbol, verdict.Words);
                                        TimoSaw(strategy, symbol,
                                            verdict.Verdict == TimoPullback.Verdict.BelowVwap ? TimoMatrix.WhyNot.FailedUnderVwap : TimoMatrix.WhyNot.StalledTop,
                                            sortedRows, row);
                                        if (verdict.Verdict == TimoPullback.Verdict.Stalled)
                                            TimoTopCalled(strategy, symbol, lastPrice, verdict.MinutesSinceHigh);
                                        continue;
                                }
                                // When a long needs a turn, only a Go verdict whose turn
                                // TurnIsEnough accepts may continue.
                                if (!TimoReverseNow() && TimoOpposite.LongNeedsTurn(TimoMinutesSinceOpen(), fcp, TimoTops().Topped(symbol)))
                                {
                                    if (verdict.Verdict != TimoPullback.Verdict.Go || !TimoOpposite.TurnIsEnough(verdict.Read, verdict.Lane))
                                    {
                                        TimoSaw(strategy, symbol, TimoMatrix.WhyNot.LateDayNeedsBigPullback, sortedRows, row);
                                        continue;
                                    }
                                }
                            }
                            // The previous day move, if any, feeds DayMove. A null result keeps
                            // the old stored value, but the volume scale is written every time.
                            double? last = _timoDayMove.TryGetValue(symbol, out var earlier) ? (double?)earlier : null;
                            double? dayMove = TimoTide.DayMove(last, fcp);
                            if (dayMove != null)
                                _timoDayMove[symbol] = dayMove.Value;
                            _timoVolScale[symbol] = TimoTide.VolScale(dayMove);
                            if (TimoTide.Extended(dayMove) && !addNow)
                            {
                                // An extended long is skipped unless its sort column value is
                                // positive; a missing value counts as not positive.
                                if (!_createShortPositions && !(RowValue(row, sortColumn?.WireName) > 0))
                                {
                                    TimoSaw(strategy, symbol, TimoMatrix.WhyNot.ExtendedNotRising, sortedRows, row);
                                    continue;
                                }
                                // Extended entries are halved, floored, and kept at least 1 share;
                                // for example, 75 shares become 37.
                                shares = Math.Max(1, Math.Floor(shares * 0.5m));
                                MoneyMachineSymbolPositionClass winner = TimoWinnerRunningAgain(symbol, lastPrice);
                                if (winner != null)
                                {
                                    _timoExtended.Remove(symbol);
                                    _timoWinnerBackPending[symbol] = winner;
                                }
                                else if (timoPullback == null && _timoExtended.Add(symbol))
                                {
                                    if (CalrarelLiveMarketOnly)
                                        _timoExtendedPending[symbol] = fcp ?? dayMove.Value;
                                    else
                                        _journal.Write(_account, "TIGmo says: " + TimoTide.ExtendedLine(symbol, fcp ?? dayMove.Value, _createShortPositions, shares));
                                }
                            }
                            else
                                _timoExtended.Remove(symbol);

                            // A pullback lane takes the symbol out of the extended set, so the
                            // halving note and tide scaling treat it as a lane entry, and
                            // TimoTakeLane decides the final size.
                            if (timoPullback != null)
                            {
                                _timoExtended.Remove(symbol);
                                shares = TimoTakeLane(strategy, symbol, lastPrice, shares, timoPullback, timoLane);
                            }
                            else
                                _timoLanePending.TryRemove(symbol, out _);

                            var reading = MomentumFeed.Latest;
                            // A momentum reading counts only if it is not a sample and is under 5
                            // minutes old; otherwise liveMarket is null.
                            var recentMomentum = reading != null && !reading.Sample &&
                                                 (DateTime.Now - reading.Received).TotalMinutes < 5
                                ? reading
                                : null;
                            double? liveMarket = recentMomentum?.Last15m?.BullishPercent;
                            decimal tideScale = TimoTide.ReviewSizeFactor(lastPrice, _createShortPositions, liveMarket);
                            // Tide scaling is skipped for extended symbols, which were already
                            // halved, and for the thirds lane, which has its own plan. For
                            // example, 100 shares at a factor of 0.6 become 60.
                            if (tideScale < 1m && !_timoExtended.Contains(symbol) && TimoPullback.Lane.Thirds != timoLane)
                                shares = Math.Max(1, Math.Floor(shares * tideScale));
                            // MarketDay is filled only when the 15-minute reading exists, so the
                            // two market fields are either both present or MarketDay is null.
                            _timoEntryFacts[symbol] = new CalrarelEntryFacts
                            {
                                At = DateTime.Now,
                                ChangePercent = fcp,
                                SpreadPercent = TimoSpreadPercent(symbol),
                                List = strategy.RuleName,
                                Market15m = liveMarket,
                                MarketDay = liveMarket == null ? (double?)null : recentMomentum.Session?.BullishPercent,
                                Extended = _timoExtended.Contains(symbol),
                                MinutesSinceOpen = TimoMinutesSinceOpen()
                            };
                        }

                        // A waiting add proceeds only on a Go turn. A missing c_FCP is treated as
                        // 3.0, and closed market or missing bars count as no setup.
                        if (shares > 0 && allow && !hasOpenOrder && !isEntering && !haltedThisSession && !backedOff && TimoAddWaiting(strategy, symbol))
                        {
                            var bars = TimoBarsFor(symbol);
                            var change = RowValue(row, "c_FCP");
                            TimoPullback.Lane through = TimoPullback.Lane.None;
                            var pullback = bars == null || !GuiEnvironment.IsMarketOpenNow() ? null : TimoPullback.Turn(symbol, bars,
                                lastPrice, change ?? 3.0, TimoNowSec(), _createShortPositions, out through);
                            if (pullback?.State != TimoPullback.State.Go)
                            {
                                TimoSaw(strategy, symbol, TimoMatrix.WhyNot.WaitingForSetup, sortedRows, row);
                                continue;
                            }
                            TimoAddWatch.Done(_account?.Name, symbol);
                            _timoExtended.Remove(symbol);
                            shares = TimoTakeLane(strategy, symbol, lastPrice, shares, pullback, through);
                        }

                        // The final entry gate repeats the five-flag test, so a blocked row only
                        // reaches the halted cleanup in the else branch.
                        if (shares > 0 && allow && !hasOpenOrder && !isEntering && !haltedThisSession && !backedOff)
                        {
                            // A symbol already watched as a bargain is left to that watch unless
                            // an add is pending.
                            if (strategy.TimoPacing && _timoBargains.ContainsKey(symbol) && !TimoAddNow(strategy, symbol))
                                continue;
                            if (TimoAddNow(strategy, symbol))
                                _timoWatchMissed.TryRemove(symbol, out _);
                            if (TimoChaseHolds(strategy, symbol, lastPrice, TimoEntryShort(strategy), TimoAddNow(strategy, symbol)))
                                continue;
                            bool turnProven = false;
                            // When pacing refuses this row, it and every row after it are recorded
                            // as Pacing and the pass ends. TimoSawPassDone still runs after the
                            // loop.
                            if (strategy.TimoPacing && !TimoMayEnter(symbol, strategy, out turnProven))
                            {
                                for (int i = sortedRows.IndexOf(row); i < sortedRows.Count; i++)
                                    TimoSaw(strategy, sortedRows[i].GetSymbol(""), TimoMatrix.WhyNot.Pacing, sortedRows, sortedRows[i]);
                                break;
                            }
                            bool barelyMissed = false;
                            if (watchReach != null && !TimoAddNow(strategy, symbol))
                            {
                                // After two or more misses on a watch, the watch is dropped and
                                // the row enters now at half size, at least 1 share; the flag is
                                // stored further down in _timoNoDipPending.
                                if (_timoWatchMissed.TryGetValue(symbol, out var misses) && misses >= 2)
                                {
                                    watchReach = null;
                                    shares = Math.Max(1, Math.Floor(shares * 0.5m));
                                    _timoWatchMissed.TryRemove(symbol, out _);
                                    barelyMissed = true;
                                }
                            }
                            if (strategy.TimoPacing && !TimoAddNow(strategy, symbol))
                            {
                                // The wide-swing skip is not applied when a lane for the symbol is
                                // pending.
                                if (!_timoLanePending.ContainsKey(symbol) && TimoSwingTooWide(strategy, symbol, lastPrice))
                                    continue;
                                bool buy = TimoEntryShort(strategy);
                                List<TimoBar> chaseBars = TimoBarsFor(symbol);
                                double? ceiling = TimoNoChase.Place(chaseBars, lastPrice);
                                // When the price is chasing, the floor and turn shortcuts are
                                // cancelled and the row becomes a watch. Its reach is the larger
                                // of the discount reach and the reach needed to leave the top.
                                if (TimoNoChase.Chasing(buy, ceiling))
                                {
                                    TimoSayOnce("nochase-" + symbol, TimoNoChase.Line(symbol, buy, ceiling.Value));
                                    _timoExtended.Remove(symbol);
                                    _timoWideBid.Remove(symbol);
                                    takeFloor = turnProven = false;
                                    decimal reachWas = TimoDiscountReach(strategy, symbol, lastPrice);
                                    double? gone = TimoNoChase.ReachToLeaveTop(chaseBars, lastPrice, buy);
                                    watchReach = gone.HasValue ? Math.Max(reachWas, (decimal)gone.Value) : reachWas;
                                }
                            }
                            // Any remaining watch reach turns the entry into a bargain watch at
                            // the current size, and the row is skipped.
                            if (watchReach != null && !TimoAddNow(strategy, symbol))
                            {
                                if (strategy.TimoPacing)
                                    _timo?.NotSent(_timoEnteredAt);
                                TimoWatchBargain(strategy, symbol, TimoEntryShort(strategy), lastPrice, watchReach.Value, shares, null, 0, null);
                                continue;
                            }
                            // Reaching this point means the row enters now, so any resting
                            // discount for the symbol is cleared.
                            _timoDiscountRest.TryRemove(symbol, out _);
                            if (strategy.TimoPacing && !TimoAddNow(strategy, symbol))
                            {
                                if (_timoExtended.Contains(symbol) || _timoWideBid.Contains(symbol))
                                {
                                    // A wide-bid symbol that is not extended asks for half the
                                    // spread as a percent of price, at least 0.05; for example, a
                                    // 0.10 spread at a price of 20 gives 0.25. An unknown spread
                                    // counts as 0.04. Extended symbols ask 1.0, and the last
                                    // argument is 180 versus 600.
                                    bool favourite = !_timoExtended.Contains(symbol);
                                    double? spread = TimoSpreadDollars(symbol);
                                    double tradable = spread ?? 0.04;
                                    decimal ask = favourite
                                        ? (decimal)Math.Max(0.05, tradable / 2 / Math.Max(0.01, lastPrice) * 100)
                                        : 1.0m;
                                    _timo?.NotSent(_timoEnteredAt);
                                    TimoWatchBargain(strategy, symbol, TimoEntryShort(strategy), lastPrice, ask, shares,
                                        null, favourite ? 180 : 600, null);
                                    continue;
                                }
                            }
                            if (strategy.TimoPacing && (takeFloor || turnProven) && watchReach == null && !TimoAddNow(strategy, symbol))
                            {
                                // Floor entries are capped at TimoFloor.Size of the original
                                // EntryShares size, never raised.
                                shares = Math.Min(shares, TimoFloor.Size(fullShares));
                                if (!TimoReverseNow())
                                    TimoSayOnce("floor-" + symbol, TimoFloor.Line(symbol, _createShortPositions));
                            }
                            if (barelyMissed)
                                _timoNoDipPending[symbol] = DateTime.Now;
                            // The symbol is marked entering and claimed before the asynchronous
                            // halt lookup. Later rows and passes therefore see isEntering and
                            // cannot start a second entry while the callback is pending.
                            _enteringSymbolPositions.Add(symbol);
                            TakeClaim(strategy, symbol);

                            if (strategy.TimoPacing)
                                TimoKeepEntryFacts(symbol, null, null, null);

                            if (strategy.UseTradeWave)
                            {
                                // Existing entering TradeWave records get the new rank; otherwise
                                // a record is added with Entered false.
                                TradeWaveSymbolPosition tradeWavePosition = _enteringTradeWavePositions.Find(p => p.Symbol.Equals(symbol));
                                if (tradeWavePosition != null)
                                    tradeWavePosition.Rank = rank;
                                else
                                    _enteringTradeWavePositions.Add(new TradeWaveSymbolPosition {Symbol = symbol, Rank = rank, Entered = false});
                            }

                            // server-side halts and resumes
                            DalneVia.Clients.MarketData.MarketDataClient.Instance.GetHaltsResumes(symbol, true, p =>
                            {
                                // A symbol found in _haltedSymbols when the lookup returns is
                                // dropped from both lists and not entered.
                                if (this._haltedSymbols.FindAll(s => s.Equals(symbol)).FirstOrDefault() != null)
                                {
                                    _enteringSymbolPositions.RemoveAll(s => s.Equals(symbol));
                                    _haltedSymbols.RemoveAll(s => s.Equals(symbol));
                                }
                                else
                                {
                                    // Re-entry permission is passed on only for non-TradeWave
                                    // strategies.
                                    EnterAfterHaltCheck(symbol, rank, shares, lastPrice, strategy, reEntryAllowed && !strategy.UseTradeWave, "Top List");
                                }
                            });
                        }
                        else if (_haltedSymbols.Contains(symbol))
                        {
                            // A halted symbol that could not enter is taken out of the entering
                            // list so later passes can consider it again.
                            _enteringSymbolPositions.RemoveAll(s => s.Equals(symbol));
                        }
                    }
                }

                entryCount++;
                // Subtracting the skips here keeps skipped existing positions from using up entry
                // slots; for example, a counted row with one skip leaves entryCount unchanged.
                entryCount -= skippedSymbolCount;
                skippedSymbolCount = 0;
            }

            // Closes the paced pass for rows entered, skipped or cut off by the pacing break.
            if (strategy.TimoPacing)
                TimoSawPassDone(strategy, sortedRows);

            _journal.Write(_account, string.Format("Finished Processing {0} rows for entries{1}.", sortedRows.Count, armed == null ? "" : " from " + armed.Name));
        }
    }
}
