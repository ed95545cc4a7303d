using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    /// <summary>
    /// TIGmo's bookkeeping of the list pass (what it saw and why it passed), its pacing gate, the
    /// plan it shows for a position, and the sweeps over entries and exits that went astray.
    /// </summary>
    public partial class MoneyMachineSessionClass
    {
        /// <summary>
        /// Notes why a listed name was passed over on this pass. The first reason given for a
        /// name in a pass is the one kept; TimoSawPassDone hands the pass to the board.
        /// </summary>
        private void TimoSaw(MoneyMachineSettingsClass strategy, string symbol, TimoMatrix.WhyNot why,
            List<RowData> rows, RowData row)
        {
            if (string.IsNullOrEmpty(symbol) || _timoSeenPass.ContainsKey(symbol))
            {
                return;
            }
            double last = GetTopListServiceSymbolLastPrice(symbol) ?? 0;
            decimal bid = 0, ask = 0, quoteLast = 0, tick = 0;
            try { _window?.TryGetQuote(symbol, out bid, out ask, out quoteLast, out tick); } catch (Exception ex) { ex.ToString(); }
            _timoSeenPass[symbol] = new TimoMatrix.Seen
            {
                Symbol = symbol,
                Why = why,
                Rank = rows == null || row == null ? 0 : rows.IndexOf(row) + 1,
                TopN = strategy?.EntrySymbolPositions ?? 0,
                Last = last > 0 ? last : (double)quoteLast,
                Bid = (double)bid,
                Ask = (double)ask,
                Seats = Math.Max(0, SessionMaxPositions - CommittedPositionCount),
                NextChance = TimoNextChance,
                MaxLoss = (double)(strategy?.MaxLossPerTradeDollars ?? 0m),
                SizeDollars = strategy?.PositionSize ?? 0,
                At = DateTime.Now,
                Strategy = strategy?.RuleName
            };
        }

        /// <summary>
        /// Says why the floor of three holds is not filled (once a run, until the reason goes),
        /// and keeps the line the board draws.
        /// </summary>
        private void TimoFloorHoldSay(List<TimoMatrix.WhyNot> passedOver)
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false))
            {
                return;
            }
            int committed = CommittedPositionCount;
            _timoFloorMet = committed >= TimoFloor.Floor;
            TimoFloor.Hold hold = TimoFloor.Why(committed, TimoMinutesSinceOpen(), _entriesPausedForLoss,
                _timoMeterHold, !_createShortPositions, passedOver);
            _timoFloorHoldLast = hold;
            TimoHoldLine = TimoFloor.HoldLine(hold, committed);
            if (TimoFloor.Hold.None == hold)
            {
                _timoHoldSaidThisRun = false;
                return;
            }
            if (!_timoHoldSaidThisRun && TimoHoldLine != null)
            {
                _timoHoldSaidThisRun = true;
                _journal?.Write(_account, "TIGmo says: " + TimoHoldLine);
            }
        }

        /// <summary>
        /// The pacing gate for one name. A name whose pullback lane turned within the last two
        /// minutes has proven its turn and may go ahead of the pacing. A name let through takes
        /// its pacing slot now (at _timoEnteredAt); the entry gives it back with NotSent when it
        /// turns into a watch instead of an order.
        /// </summary>
        private bool TimoMayEnter(string symbol, MoneyMachineSettingsClass strategy, out bool turnProven)
        {
            turnProven = false;
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            TimoPacer pacer = Timo(strategy, now);
            TimoDecision decision = pacer.Decide(now, CommittedPositionCount, SessionMaxPositions,
                TimoBelowFloor(strategy) ? TimoFloor.Floor : 0);
            TimoNextChance = decision.NextChance;
            CalrarelLanePending pending;
            if (!decision.MayEnter)
            {
                if (string.IsNullOrEmpty(symbol) || !_timoLanePending.TryGetValue(symbol, out pending)
                    || pending == null || (DateTime.Now - pending.At).TotalMinutes > 2)
                {
                    _timoLastWhy = decision.Why;
                    return false;
                }
                turnProven = true;
            }
            _timoEnteredAt = now;
            pacer.Entered(now);
            return true;
        }

        /// <summary>
        /// Whether the clock's sell may go now: not while the person holds the name or only its
        /// stop is TIGmo's, not while halted, and not while an exit is already on its way.
        /// </summary>
        private bool TimoMayExitNow(MoneyMachineSymbolPositionClass p)
        {
            if (p == null || !p.Open || !p.EntryPriceUpdated)
            {
                return false;
            }
            string symbol = p.Symbol ?? "";
            return !TimoHandsOff(symbol) && !TimoStopOnly(symbol) && !_haltedSymbols.Contains(symbol)
                && _exitingPositions.Find(x => x != null && x.Symbol == symbol) == null
                && !HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, p.ShortPosition, Math.Abs(p.Shares), TradeType.Market)
                && CanSendExitNow();
        }

        /// <summary>
        /// The plan for a held name as the board and the positions grid tell it: the stop, the
        /// next take, the trail, when a stalled hold is sold and when an aged one is tightened;
        /// for a closed name, the price that brings it back. Null when the session never had it.
        /// </summary>
        internal CalrarelStory.Plan TimoPlanFor(string symbol)
        {
            var p = _moneyMachineSymbolPositions.ToList().LastOrDefault(x => x != null
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                return null;
            }
            var plan = new CalrarelStory.Plan();
            if (!p.Open)
            {
                if (p.ExitPrice.HasValue)
                {
                    plan.ComeBackAt = TimoOpportunity.ComeBackPrice(!p.ShortPosition, p.ExitPrice.Value,
                        _moneyMachineSettings?.TimoComebackPercent ?? 0.5m);
                }
                return plan;
            }
            plan.Stop = ChartStopOf(p);
            plan.StopIsBreakeven = plan.Stop.HasValue && Math.Abs(plan.Stop.Value - p.EntryPrice) < 0.005;
            var takes = new[] { p.ProfitTakeGainPercent1, p.ProfitTakeGainPercent2, p.ProfitTakeGainPercent3 }
                .Where(g => g > 0).ToList();
            plan.TakeCount = takes.Count;
            if (p.ProfitTakesTaken < takes.Count)
            {
                plan.TakeNumber = p.ProfitTakesTaken + 1;
                double gain = (double)takes[p.ProfitTakesTaken] / 100.0;
                plan.NextTake = p.ShortPosition ? p.EntryPrice * (1 - gain) : p.EntryPrice * (1 + gain);
            }
            plan.Trailing = p.TrailingStopActivated;
            DateTime entered = p.EntryFilledTime ?? p.EntryTime;
            if (p.TimoOpportunityCost && (_moneyMachineSettings?.TimoStallMinutes ?? 0) > 0)
            {
                plan.StallAt = TimoOpportunity.StallAt(p.TimoMark, entered, _moneyMachineSettings.TimoStallMinutes);
            }
            if ((_moneyMachineSettings?.TimeDecayExitAfterMinutes ?? 0) > 0)
            {
                plan.TimeDecayAt = entered.AddMinutes(_moneyMachineSettings.TimeDecayExitAfterMinutes);
            }
            return plan;
        }

        /// <summary>
        /// The day's names as the recap tells them: each symbol once, open or not, its profit
        /// today, what it banked, and whether it came from an earlier day.
        /// </summary>
        internal List<TimoRecap.Name> TimoDayNames(DateTime day)
        {
            var names = new List<TimoRecap.Name>();
            var positions = _moneyMachineSymbolPositions.ToList()
                .Where(p => p != null && (p.Open || (p.ExitTime.HasValue && p.ExitTime.Value.Date == day.Date)))
                .ToList();
            foreach (var group in positions.GroupBy(p => p.Symbol ?? "", StringComparer.OrdinalIgnoreCase))
            {
                double realized = 0, today = 0, shares = 0;
                bool open = false, overnight = false;
                foreach (var p in group)
                {
                    double price = p.Open ? p.LastPrice : (p.ExitPrice ?? p.LastPrice);
                    double profit = price > 0 && p.EntryPrice > 0
                        ? (p.ShortPosition ? p.EntryPrice - price : price - p.EntryPrice) * (double)Math.Abs(p.Shares) : 0;
                    profit += p.TakenProfitDollars;
                    today += profit;
                    if (p.Open)
                    {
                        open = true;
                        shares += (double)p.Shares;
                    }
                    else
                    {
                        realized += profit;
                    }
                    overnight |= p.EntryTime.Date < day.Date;
                }
                names.Add(new TimoRecap.Name
                {
                    Symbol = group.Key,
                    Open = open,
                    Today = Math.Round(today, 2),
                    Realized = open && realized == 0 ? (double?)null : Math.Round(realized, 2),
                    HeldOvernight = overnight,
                    Shares = shares
                });
            }
            return names;
        }

        /// <summary>
        /// The opportunity-cost rule: a held name that never got going, gave back most of its
        /// gain, stalled at its high or stayed a loser too long is let go at market, so its seat
        /// goes to a name that moves.
        /// </summary>
        private void TimoOpportunityPass()
        {
            int stallMinutes = _moneyMachineSettings?.TimoStallMinutes ?? 0;
            if (_moneyMachineSettings == null || !_moneyMachineSettings.TimoOpportunityCost || stallMinutes <= 0)
            {
                return;
            }
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            foreach (var p in _moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open && x.EntryPriceUpdated && x.TimoOpportunityCost))
            {
                double last = p.LastPrice;
                if (last <= 0 || p.EntryPrice <= 0)
                {
                    continue;
                }
                double shares = (double)Math.Abs(p.Shares);
                double profit = (p.ShortPosition ? p.EntryPrice - last : last - p.EntryPrice) * shares;
                double cost = p.EntryPrice * shares;
                TimoOpportunity.Track(p.TimoMark, profit, cost, now, last, !p.ShortPosition);
                var verdict = TimoOpportunity.Judge(p.TimoMark, p.EntryFilledTime ?? p.EntryTime, now, stallMinutes,
                    profit, cost, p.ProfitTakesTaken);
                if (TimoOpportunity.Verdict.Keep == verdict || !TimoMayExitNow(p)
                    || !ExitMayGo(p, OutageExitKind.ProfitTake, last, null, -1))
                {
                    continue;
                }
                _journal?.Write(_account, "TIGmo says: letting " + p.Symbol + " go - " + TimoOpportunity.Why(verdict) + ".");
                _exitingPositions.Add(new ExitingSymbolPosition { Symbol = p.Symbol, Time = DateTime.Now, TradeWave = false });
                PlaceOrder(p.Symbol, p.ShortPosition, Math.Abs(p.Shares));
                p.ExitPrice = last;
                p.ExitTime = now;
                _totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(p.EntryTime, p.ExitTime) * 60.0;
                p.Open = false;
            }
        }

        /// <summary>
        /// Entries that went astray: an entry that filled at the broker but never reached the
        /// local book within OrphanEntrySeconds is sold directly; one that neither filled nor
        /// still works is let go, and its seat freed.
        /// </summary>
        private void ReleaseOrphanedEntries()
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || _positions == null)
            {
                return;
            }
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            foreach (var p in _moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open && !x.EntryPriceUpdated))
            {
                if ((now - p.EntryTime).TotalSeconds < OrphanEntrySeconds)
                {
                    continue;
                }
                Position held = _positions.Find(p.Symbol, SessionAccount);
                if (held != null && held.Shares != 0)
                {
                    _journal?.Write(_account, "TIGmo says: " + p.Symbol + " filled but never showed up in my book - selling it directly.");
                    PlaceOrder(p.Symbol, held.Shares < 0, Math.Abs(held.Shares));
                }
                else if (_orders != null && _orders.HasAnyWorkingOrder(p.Symbol, SessionAccount))
                {
                    continue;
                }
                else
                {
                    _journal?.Write(_account, "TIGmo says: the " + p.Symbol + " entry never filled - I let it go.");
                }
                p.Open = false;
                _enteringSymbolPositions.RemoveAll(s => s == p.Symbol);
            }
        }

        /// <summary>
        /// Exits that went astray: a position closed here whose shares are still at the broker,
        /// with no order working, gets its exit sent again after AbandonedExitSeconds.
        /// </summary>
        private void RecoverAbandonedExits()
        {
            if (_positions == null || _orders == null)
            {
                return;
            }
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            var openSymbols = new HashSet<string>(_moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open).Select(x => x.Symbol ?? ""));
            foreach (var p in _moneyMachineSymbolPositions.ToList().Where(x => x != null && !x.Open && x.EntryPriceUpdated && x.ExitTime.HasValue))
            {
                if (openSymbols.Contains(p.Symbol ?? "") || (now - p.ExitTime.Value).TotalSeconds < AbandonedExitSeconds
                    || (now - p.ExitTime.Value).TotalMinutes > 30)
                {
                    continue;
                }
                Position held = _positions.Find(p.Symbol, SessionAccount);
                if (held == null || held.Shares == 0 || (held.Shares < 0) != p.ShortPosition
                    || _orders.HasAnyWorkingOrder(p.Symbol, SessionAccount) || !CanSendExitNow())
                {
                    continue;
                }
                lock (_timoExitSentAt)
                {
                    DateTime sent;
                    if (_timoExitSentAt.TryGetValue(p.Symbol, out sent) && (DateTime.Now - sent).TotalSeconds < AbandonedExitSeconds)
                    {
                        continue;
                    }
                    _timoExitSentAt[p.Symbol] = DateTime.Now;
                }
                _journal?.Write(_account, p.Symbol + ": the exit did not go through - " + Math.Abs(held.Shares).ToString("0") + " share(s) still held, sending it again.");
                PlaceOrder(p.Symbol, p.ShortPosition, Math.Abs(held.Shares));
            }
        }

        /// <summary>The closure of a trend exit: the symbol, its session and its open position.</summary>
        private sealed class TradeWaveExitScope
        {
            public string symbol;

            public MoneyMachineSessionClass cso;

            public MoneyMachineSymbolPositionClass openSymbolPosition;
        }

        private sealed partial class eu
        {
            public TradeWaveExitScope csy;

            public double? lastPrice;
        }
    }
}
