/*
 * Lets the automated driver take over positions the user opened, re-adopt positions it kept
 * overnight, close out or keep positions at the end of the day, and manage the broker-side guard
 * stops. Other threads can queue symbols with TimoTakeOverSoon, and TimoTakeOverPending later
 * drains that queue into TimoTakeOver. TimoCloseBackstop sets the closing flag and builds the keep
 * list, which can include the default choice from TimoCloseNoAnswer. TimoCloseNoAnswer saves the
 * kept names to the overnight setting, and TimoOvernightPickUpPass reads them back for the next
 * market date. The members share the driven-position list, the exiting and in-flight profit-take
 * records, and the day stamps _timoBackstopDay and _timoCloseOutDay, which decide whether the
 * backstop still has to apply the no-answer default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProGUI;
using CyleNia.TIProData;

namespace EvvoTia
{

    public partial class MoneyMachineSessionClass : CyleNia.TIProData.TopListRequest.Listener
    {
        /// <summary>
        /// Callers queue symbols here and TimoTakeOverPending drains them later; the list is
        /// changed only under its own lock. A null sequence adds nothing. Empty symbols are
        /// skipped, and so are case-insensitive duplicates, so "abc" and "ABC" are queued only
        /// once.
        /// </summary>
        internal void TimoTakeOverSoon(System.Collections.Generic.IEnumerable<string> symbols)
        {
            lock (_timoTakeOverSoon)
                foreach (string s in symbols ?? new string[0])
                    if (!string.IsNullOrEmpty(s) && !_timoTakeOverSoon.Contains(s, System.StringComparer.OrdinalIgnoreCase))
                        _timoTakeOverSoon.Add(s);
        }

        /// <summary>
        /// Re-adopts positions recorded as held overnight for this account and today's market date,
        /// and finishes once for each run. A symbol the session already drives is skipped. A symbol
        /// with a nonzero-share open position in the account is taken over. Any other symbol keeps
        /// the pass alive so later calls can try again.
        /// </summary>
        private void TimoOvernightPickUpPass()
        {
            if (_timoPickUpDone || !_autoTradingRunning || !IsTimoSession || _positions == null || _account == null)
                return;
            DateTime now = DateTime.Now;
            // MinValue means the pick-up window has not started. The first call that gets past the
            // guard sets a five-minute deadline, and later calls keep that deadline.
            if (_timoPickUpUntil == DateTime.MinValue)
                _timoPickUpUntil = now.AddMinutes(5);
            string overnight = BrokeragePlusV2.BrokeragePlusV2Settings.Instance.TimoOvernight;
            string accountName = _account.Name;
            DateTime marketNow = GuiEnvironment.GetNowInMarketTimeZone();
            // The date key is the market-time-zone date in yyyy-MM-dd form, the same form
            // TimoCloseNoAnswer gets from the backstop when it saves the overnight list.
            List<string> toPickUp = BrokeragePlusV2.TimoSwing.ToPickUp(overnight, accountName, marketNow.ToString("yyyy-MM-dd"));
            List<Position> open = _positions.Open(SessionAccount) ?? new List<Position>();
            bool stillMissing = false;
            foreach (string symbol in toPickUp)
            {
                if (_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open
                    && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (open.Any(p => p != null && p.Shares != 0
                    && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                    TimoTakeOver(symbol);
                else
                    stillMissing = true;
            }
            // Suppose two symbols are listed and one has not yet shown up among the open
            // positions. stillMissing is then true and the pass repeats on later calls, until that
            // position appears or the five minutes run out.
            if (!stillMissing || now > _timoPickUpUntil)
                _timoPickUpDone = true;
        }

        /// <summary>
        /// When auto trading is stopped or no positions exist, the queue is left alone for a later
        /// call. Otherwise the queue is copied and cleared under the lock, so any symbol queued
        /// during the takeovers waits for the next pass.
        /// </summary>
        private void TimoTakeOverPending()
        {
            if (!_autoTradingRunning || _positions == null)
                return;
            List<string> pending;
            lock (_timoTakeOverSoon)
            {
                pending = _timoTakeOverSoon.ToList();
                _timoTakeOverSoon.Clear();
            }
            foreach (string symbol in pending)
            {
                // The returned message is discarded, and an exception for one symbol is swallowed
                // so the rest of the batch still runs.
                try
                {
                    TimoTakeOver(symbol);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns a message for the user, or null for an empty symbol. The checks run in order:
        /// permission to drive, live guard, running, already driven, and finally an open position
        /// with nonzero shares, matched case-insensitively.
        /// </summary>
        internal string TimoTakeOver(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return null;
            if (!TimoMayDrive)
                return "I drive SIM only, or a live account you moved me into - " + (_account?.Name ?? "that account") + " isn't one of those.";
            // While the live guard is on, a takeover is always refused with the safety line, even
            // when a matching position exists.
            if (TimoLiveGuard)
                return BrokeragePlusV2.TimoLiveSafety.NotTakenLine(symbol);
            if (!_autoTradingRunning)
                return "TIGmo isn't driving in " + _account?.Name + " right now.";
            if (_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                return symbol + " is already mine - I'm driving it.";
            Position position = (_positions?.Open(SessionAccount) ?? new List<Position>())
                .FirstOrDefault(p => p != null && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase) && p.Shares != 0);
            if (position == null)
                return "There's no open " + symbol + " position in " + _account?.Name + " for me to take over.";
            // A successful takeover hands the position to AddNonManagedPosition and records the
            // same message in the journal that it returns. For example, Shares -200 and
            // AverageCost 12.5 read as "200 shares at $12.50", because the absolute value drops
            // the short sign.
            AddNonManagedPosition(position);
            string line = "TIGmo took over " + symbol + " from you - " + Math.Abs(position.Shares).ToString("0")
                + " shares at $" + position.AverageCost.ToString("0.00") + ". My stop, profit steps and trail are on it now.";
            _journal.Write(_account, line);
            return line;
        }

        /// <summary>
        /// Raises the symbol-position limit on the session settings and returns
        /// SessionMaxPositions. When no settings exist, when more is zero or negative, or when
        /// driving is not allowed, it changes nothing and returns the current value. The seat count
        /// in the journal is read after the increment.
        /// </summary>
        internal int TimoAddSeats(int more)
        {
            if (_moneyMachineSettings == null || more <= 0 || !TimoMayDrive)
                return SessionMaxPositions;
            _moneyMachineSettings.MaxSymbolPositions += more;
            _journal.Write(_account, string.Format("TIGmo says: {0} seats now - {1} more names can come in.", SessionMaxPositions, more));
            return SessionMaxPositions;
        }

        internal bool TimoClosing
        {
            get => _timoClosing;
            set
            {
                // A write is ignored when driving is not allowed or the value is unchanged, so the
                // journal line appears once per change to true. Changing back to false writes
                // nothing; the backstop does that at the start of a new day.
                if (!TimoMayDrive || _timoClosing == value)
                    return;
                _timoClosing = value;
                if (value)
                    _journal.Write(_account, "TIGmo says: we're heading into the close - no new trades for the rest of the day.");
            }
        }

        /// <summary>
        /// This reads the global setting, so it is true in any session. TimoSwingOn also requires a
        /// Timo session.
        /// </summary>
        internal bool TimoSwingChosen => BrokeragePlusV2.BrokeragePlusV2Settings.Instance.TimoSwing;

        internal bool TimoSwingOn => IsTimoSession && TimoSwingChosen;

        /// <summary>
        /// Sells part of each named position the session drives and returns the symbols it acted
        /// on. It does nothing while stopped, while the market is closed, or when symbols is null,
        /// and it sees each symbol once whatever its case.
        /// </summary>
        internal List<string> TimoTakeHalfOff(IEnumerable<string> symbols)
        {
            List<string> taken = new List<string>();
            if (!_autoTradingRunning || !GuiEnvironment.IsMarketOpenNow() || symbols == null)
                return taken;
            foreach (string symbol in symbols.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                MoneyMachineSymbolPositionClass position = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.EntryPriceUpdated
                    && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
                // A position is skipped when its entry is unconfirmed, its symbol is halted, an
                // exit is already recorded, or a profit take is in flight. A second call therefore
                // cannot sell again while the first order is still outstanding.
                if (position == null || _haltedSymbols.Contains(position.Symbol)
                    || _exitingPositions.Find(x => x != null && x.Symbol == position.Symbol) != null
                    || _profitTakesInFlight.ContainsKey(position.Symbol))
                    continue;
                // A position needs at least two shares; BankShares decides how many of them to
                // sell.
                decimal shares = Math.Abs(position.Shares);
                if (shares < 2)
                    continue;
                decimal bank = BrokeragePlusV2.TimoRunner.BankShares(shares);
                double? last = GetTopListServiceSymbolLastPrice(position.Symbol);
                // The price used is the top-list last price when it is positive, otherwise the
                // position's own LastPrice.
                double price = last.HasValue && last.Value > 0 ? last.Value : position.LastPrice;
                _exitingPositions.Add(new ExitingSymbolPosition { Symbol = position.Symbol, Time = DateTime.Now, TradeWave = false });
                // The in-flight record holds the shares expected to remain after the sale. For
                // example, 100 shares with 50 banked expects 50.
                _profitTakesInFlight[position.Symbol] = new ProfitTakeInFlight { Sent = DateTime.Now, Expected = shares - bank };
                // Math.Max raises the count to at least 1 and never lowers a higher count.
                position.ProfitTakesTaken = Math.Max(position.ProfitTakesTaken, 1);
                _profitTakesCount++;
                PlaceOrder(position.Symbol, position.ShortPosition, bank);
                // For a long entered at 10 and priced at 12 with 50 banked, this adds +100. A
                // short with the same prices adds -100. Nothing is added when no positive price is
                // known.
                if (price > 0)
                    position.TakenProfitDollars += (position.ShortPosition ? -1 : 1) * (price - position.EntryPrice) * (double)bank;
                _journal.Write(_account, "TIGmo says: half off the table in " + position.Symbol + " - sold " + bank.ToString()
                    + " of " + shares.ToString() + ", " + (shares - bank).ToString() + " riding overnight on its stop.");
                taken.Add(position.Symbol);
            }
            return taken;
        }

        /// <summary>
        /// A one-shot notice. The flag is cleared and saved before the rules line is written. Any
        /// failure is swallowed, and if Save throws, the line is not written for that call.
        /// </summary>
        private void TimoSayStyleRulesIfNew()
        {
            try
            {
                BrokeragePlusV2.BrokeragePlusV2Settings settings = BrokeragePlusV2.BrokeragePlusV2Settings.Instance;
                if (!settings.TimoStyleRulesToSay)
                    return;
                settings.TimoStyleRulesToSay = false;
                settings.Save();
                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoSwing.RulesLine(TimoSwingChosen));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the default close choice when the user gave no answer. The choice allows keeping
        /// positions only when swing is chosen and the live guard is off. Riders and their profits
        /// go to Keep, which returns the names to hold. The journal line is written only when
        /// riders exist.
        /// </summary>
        private List<string> TimoCloseNoAnswer(string today)
        {
            BrokeragePlusV2.TimoCloseChoice.Choice choice = BrokeragePlusV2.TimoCloseChoice.NoAnswer(TimoSwingChosen && !TimoLiveGuard);
            List<BrokeragePlusV2.TimoStatus.Rider> riders = TimoRiders();
            List<string> kept = BrokeragePlusV2.TimoCloseChoice.Keep(choice,
                BrokeragePlusV2.TimoCloseChoice.NoAnswerNames(false, null,
                    riders.Select(r => new KeyValuePair<string, double>(r.Symbol, r.Profit))));
            if (riders.Count > 0)
                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoCloseChoice.NoAnswerLine(choice, kept));
            // Kept names overwrite the overnight setting for this date and account, which is the
            // list TimoOvernightPickUpPass reads next time. A failed save is swallowed, and the
            // names are still returned.
            if (kept.Count > 0)
            {
                try
                {
                    BrokeragePlusV2.BrokeragePlusV2Settings settings = BrokeragePlusV2.BrokeragePlusV2Settings.Instance;
                    settings.TimoOvernight = BrokeragePlusV2.TimoSwing.Overnight(today, _account?.Name ?? "", kept);
                    settings.Save();
                }
                catch (Exception)
                {
                }
            }
            return kept;
        }

        /// <summary>
        /// Uses the current market-open state; the other overload lets the caller supply that
        /// state.
        /// </summary>
        internal List<string> TimoCloseOut(ICollection<string> keep)
            => TimoCloseOut(keep, GuiEnvironment.IsMarketOpenNow());

        internal List<string> TimoCloseOut(ICollection<string> keep, bool marketOpen)
        {
            List<string> closed = new List<string>();
            List<string> staying = new List<string>();
            // Nothing is closed, and an empty list is returned, when driving is not allowed, the
            // session is not running, or the market is closed.
            if (!TimoMayDrive || !_autoTradingRunning || !marketOpen)
                return closed;
            // This stamp is set even when nothing ends up closed. TimoCloseBackstop compares it
            // with its own day to see whether today's close-out has already run, and if so it does
            // not add the no-answer default.
            _timoCloseOutDay = GuiEnvironment.GetNowInMarketTimeZone().ToString("yyyy-MM-dd");
            // The caller's keep list first passes through the live-safety filter, then goes into a
            // case-insensitive set.
            HashSet<string> kept = new HashSet<string>(BrokeragePlusV2.TimoLiveSafety.Kept(TimoLiveGuard, keep), StringComparer.OrdinalIgnoreCase);
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open))
            {
                if (kept.Contains(position.Symbol ?? ""))
                    continue;
                // Positions whose hand rule keeps them at the close are left open and named
                // separately in the journal.
                if (BrokeragePlusV2.TimoHandLine.StaysAtClose((int)TimoHandOf(position.Symbol)))
                {
                    staying.Add(position.Symbol);
                    continue;
                }
                // When the entry was confirmed, the full absolute size is exited, and the exit
                // price is estimated from the last price or LastPrice, or left null when neither
                // is positive. Otherwise the unfilled entry order is cancelled. Either way the
                // position is marked closed locally right away, without waiting for a fill.
                if (position.EntryPriceUpdated)
                {
                    PlaceOrder(position.Symbol, position.ShortPosition, Math.Abs(position.Shares));
                    double? last = GetTopListServiceSymbolLastPrice(position.Symbol);
                    position.ExitPrice = last.HasValue && last.Value > 0
                        ? last
                        : (position.LastPrice > 0 ? position.LastPrice : (double?)null);
                    position.ExitTime = now;
                }
                else
                {
                    CancelOpenOrder(position.Symbol, !position.ShortPosition, Math.Abs(position.Shares));
                }
                position.Open = false;
                closed.Add(position.Symbol);
            }
            // Only kept symbols that still have an open driven position are named as held
            // overnight.
            string holding = string.Join(", ", kept.Where(s => _moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open && x.Symbol == s)));
            // For example, with nothing closed, nothing held and nothing staying, the line reads
            // "final bell - nothing to close; we're flat overnight."
            _journal.Write(_account, "TIGmo says: final bell - "
                + (closed.Count > 0 ? "I'm out of " + string.Join(", ", closed) + " for the day" : "nothing to close")
                + (holding.Length > 0
                    ? "; holding " + holding + " overnight, and I'll manage them again at the open."
                    : staying.Count > 0 ? "." : "; we're flat overnight.")
                + (staying.Count > 0 ? " " + BrokeragePlusV2.TimoHandLine.YoursAtClose(staying) : ""));
            return closed;
        }

        /// <summary>
        /// True when the session settings or any armed strategy has pacing turned on.
        /// </summary>
        private bool IsTimoSession
        {
            get
            {
                if (_moneyMachineSettings?.TimoPacing ?? false)
                    return true;
                IReadOnlyList<MoneyMachine.ArmedStrategy> armed = Armed;
                return armed != null && armed.Any(a => a?.Settings?.TimoPacing ?? false);
            }
        }

        /// <summary>
        /// Before an exit is sent, this records when the exit for the symbol was sent and cancels
        /// the broker guard stops for that symbol on the same side as the exit. It needs the window
        /// to provide guard stops. Errors in cancelling are swallowed, but the timestamp stays
        /// recorded.
        /// </summary>
        private void TimoGuardOffFor(string symbol, bool exitIsBuy)
        {
            if (!IsTimoSession)
                return;
            MoneyMachine.Ports.IMoneyMachineGuardStops guards = _window as MoneyMachine.Ports.IMoneyMachineGuardStops;
            if (guards == null || _account == null)
                return;
            lock (_timoExitSentAt)
                _timoExitSentAt[symbol] = DateTime.Now;
            try
            {
                foreach (BrokeragePlusV2.CalrarelExitRules.Guard guard in guards.GuardStops(_account)
                    .Where(x => string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase) && x.Buy == exitIsBuy))
                    guards.CancelGuard(_account, guard.Id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In a simulated session this cancels every guard stop for the account, not just those on
        /// driven symbols. The guard list is copied before cancelling, and errors are swallowed.
        /// </summary>
        private void TimoGuardPass()
        {
            if (!IsTimoSession || !SessionIsSim || _account == null || _positions == null)
                return;
            MoneyMachine.Ports.IMoneyMachineGuardStops guards = _window as MoneyMachine.Ports.IMoneyMachineGuardStops;
            if (guards == null)
                return;
            try
            {
                foreach (BrokeragePlusV2.CalrarelExitRules.Guard guard in guards.GuardStops(_account).ToList())
                    guards.CancelGuard(_account, guard.Id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels only the guards on symbols with an open driven position, and returns how many it
        /// cancelled. If an error stops the loop part way, the count and the journal line cover the
        /// guards cancelled before it. For example, 1 reads "stop" and 3 reads "stops".
        /// </summary>
        internal int TimoCancelGuards()
        {
            MoneyMachine.Ports.IMoneyMachineGuardStops guards = _window as MoneyMachine.Ports.IMoneyMachineGuardStops;
            if (guards == null || _account == null)
                return 0;
            HashSet<string> mine = new HashSet<string>(
                _moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open).Select(x => x.Symbol),
                StringComparer.OrdinalIgnoreCase);
            int cancelled = 0;
            try
            {
                foreach (BrokeragePlusV2.CalrarelExitRules.Guard guard in guards.GuardStops(_account).Where(g => mine.Contains(g.Symbol)))
                {
                    guards.CancelGuard(_account, guard.Id);
                    cancelled++;
                }
            }
            catch (Exception)
            {
            }
            if (cancelled > 0)
                _journal.Write(_account, "TIGmo says: \"keep holding\" - I took my " + cancelled.ToString() + " stop"
                    + (cancelled == 1 ? "" : "s") + " off at the broker. The positions are yours.");
            return cancelled;
        }

        /// <summary>
        /// Counts every guard stop for the account. It returns 0 when there is no guard window, no
        /// account, or an error.
        /// </summary>
        internal int TimoGuardCount
        {
            get
            {
                MoneyMachine.Ports.IMoneyMachineGuardStops guards = _window as MoneyMachine.Ports.IMoneyMachineGuardStops;
                if (guards == null || _account == null)
                    return 0;
                try
                {
                    return guards.GuardStops(_account).Count;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        private void TimoCloseBackstop()
        {
            // Because && binds tighter than ||, this returns when the session is neither a Timo
            // session nor live-guarded, or when it is not running.
            if (!IsTimoSession && !TimoLiveGuard || !_autoTradingRunning)
                return;
            DateTime now = GuiEnvironment.GetNowInMarketTimeZone();
            // The backstop fired on an earlier day, and the market is now open before 15:45 market
            // time. Clearing the day and the closing flag lets the backstop fire again today.
            if (_timoBackstopDay != null && _timoBackstopDay != now.ToString("yyyy-MM-dd")
                && GuiEnvironment.IsMarketOpenNow() && now.TimeOfDay < new TimeSpan(15, 45, 0))
            {
                _timoBackstopDay = null;
                TimoClosing = false;
            }
            // Under the live guard the day passed is null, so an earlier firing does not hold back
            // this check.
            if (!BrokeragePlusV2.CalrarelExitRules.CloseOutBackstopNow(now, GuiEnvironment.IsMarketOpenNow(),
                TimoLiveGuard ? null : _timoBackstopDay, GuiEnvironment.GetMarketCloseInMarketTimeZone()))
                return;
            _timoBackstopDay = now.ToString("yyyy-MM-dd");
            TimoClosing = true;
            List<string> keep = BrokeragePlusV2.TimoLiveSafety.Kept(TimoLiveGuard,
                BrokeragePlusV2.CalrarelExitRules.KeptToday(BrokeragePlusV2.BrokeragePlusV2Settings.Instance.TimoOvernight, _account?.Name, now));
            // When TimoCloseOut already ran today, its day equals the backstop day and the
            // no-answer default is skipped. Otherwise the default's kept names join the list, and
            // they are also saved as the overnight list.
            if (_timoCloseOutDay != _timoBackstopDay)
                keep = keep.Union(TimoCloseNoAnswer(_timoBackstopDay), StringComparer.OrdinalIgnoreCase).ToList();
            // When every open driven position is in the keep list, nothing is closed.
            if (!_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open
                && !keep.Contains(x.Symbol, StringComparer.OrdinalIgnoreCase)))
                return;
            TimoCloseOut(keep);
        }

        /// <summary>
        /// The getter also reports paused while guard-only is on. The setter changes only
        /// _timoPaused, so setting it false does not leave guard-only. Writes are ignored when
        /// driving is not allowed or the value is unchanged, and each real change writes one
        /// journal line.
        /// </summary>
        internal bool TimoPaused
        {
            get => _timoPaused || _timoGuardOnly;
            set
            {
                if (!TimoMayDrive || _timoPaused == value)
                    return;
                _timoPaused = value;
                _journal.Write(_account, value
                    ? "TIGmo is paused - no new trades. I'm still guarding every stop and profit take, and I'll keep telling you what happens."
                    : "TIGmo is back in the game - looking for trades again!");
            }
        }

        /// <summary>
        /// This setter does not check permission to drive. Leaving guard-only clears the stopping
        /// flag and _timoCopilotKnown, so a later guard-only period can finish again through
        /// CheckTimoGuardDone.
        /// </summary>
        internal bool TimoGuardOnly
        {
            get => _timoGuardOnly;
            set
            {
                if (_timoGuardOnly == value)
                    return;
                _timoGuardOnly = value;
                if (!value)
                {
                    _timoGuardStopping = false;
                    _timoCopilotKnown = null;
                }
            }
        }

        internal bool TimoLiveByChoice { get; set; }

        /// <summary>
        /// Worked out again on every read from the live choice and the broker code, so it follows
        /// changes to either one.
        /// </summary>
        internal bool TimoLiveGuard
            => BrokeragePlusV2.TimoLiveSafety.Guards(TimoLiveByChoice, _moneyMachineSettings?.BrokerInternalCode);

        internal bool TimoSavesItsDay
            => BrokeragePlusV2.TimoLiveSafety.SavesItsDay(IsTimoSession, TimoLiveByChoice, _moneyMachineSettings?.BrokerInternalCode);

        internal bool TimoOwnsThisSession
            => IsTimoSession || TimoLiveGuard || (_moneyMachineSettings?.TimoTideSide ?? false);

        /// <summary>
        /// The add helpers below apply only when the strategy has pacing or tide side turned on, or
        /// the live guard is on, and the add watch lists the symbol for this account.
        /// </summary>
        private bool TimoAddApplies(MoneyMachineSettingsClass strategy, string symbol)
            => (strategy?.TimoPacing == true || strategy?.TimoTideSide == true || TimoLiveGuard)
                && BrokeragePlusV2.TimoAddWatch.IsFor(_account?.Name, symbol, TimoLiveGuard);

        private bool TimoAddNow(MoneyMachineSettingsClass strategy, string symbol)
            => TimoAddApplies(strategy, symbol) && BrokeragePlusV2.TimoAddWatch.IsNow(symbol);

        /// <summary>
        /// Returns null when the add rules do not apply, so callers cannot mistake that case for a
        /// side.
        /// </summary>
        private bool? TimoAddSide(MoneyMachineSettingsClass strategy, string symbol)
        {
            if (!TimoAddApplies(strategy, symbol))
                return null;
            return BrokeragePlusV2.TimoAddWatch.SideFor(symbol);
        }

        private bool TimoAddWaiting(MoneyMachineSettingsClass strategy, string symbol)
            => TimoAddApplies(strategy, symbol) && BrokeragePlusV2.TimoAddWatch.Waiting(_account?.Name, symbol);

        /// <summary>
        /// The add is marked taken only when the rules apply; otherwise the call does nothing.
        /// </summary>
        private void TimoAddUsed(MoneyMachineSettingsClass strategy, string symbol)
        {
            if (TimoAddApplies(strategy, symbol))
                BrokeragePlusV2.TimoAddWatch.Taken(symbol);
        }

        /// <summary>
        /// Only a live-guarded session can block entries here. The last argument is the number of
        /// minutes from 9:30 to today's close, so a 16:00 close gives 390 and a 13:00 close gives
        /// 210.
        /// </summary>
        private bool TimoLiveEntryBlocked
        {
            get
            {
                if (!TimoLiveGuard)
                    return false;
                bool paused = TimoPaused;
                bool closing = TimoClosing;
                bool marketOpen = GuiEnvironment.IsMarketOpenNow();
                double minutesSinceOpen = TimoMinutesSinceOpen();
                DateTime close = GuiEnvironment.GetMarketCloseInMarketTimeZone();
                DateTime today = GuiEnvironment.GetNowInMarketTimeZone().Date;
                return BrokeragePlusV2.TimoLiveSafety.EntryBlocked(paused, closing, marketOpen, minutesSinceOpen,
                    (close - today.AddHours(9.5)).TotalMinutes);
            }
        }

        /// <summary>
        /// Clears the live choice in memory and the start flag on the settings object; the settings
        /// are not saved here.
        /// </summary>
        private void TimoForgetLiveStart()
        {
            TimoLiveByChoice = false;
            if (_moneyMachineSettings != null)
                _moneyMachineSettings.TimoLiveStart = false;
        }

        /// <summary>
        /// Ends a guard-only run when GuardDone accepts the held and working counts, or when it is
        /// past 16:00 market time with the market closed and nothing held. It waits while any exit
        /// is still pending. The stopping flag is set before the stop is queued, so repeated calls
        /// queue it only once.
        /// </summary>
        private void CheckTimoGuardDone()
        {
            if (!_timoGuardOnly || _timoGuardStopping || !_autoTradingRunning)
                return;
            bool afterClose = !GuiEnvironment.IsMarketOpenNow()
                && GuiEnvironment.GetNowInMarketTimeZone().TimeOfDay >= new TimeSpan(16, 0, 0);
            if (!(BrokeragePlusV2.TimoAccountSwitch.GuardDone(HeldPositionCount, WorkingEntryCount) || afterClose && HeldPositionCount == 0)
                || _exitingPositions.Count > 0)
                return;
            _timoGuardStopping = true;
            _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoAccountSwitch.GuardFinished(_account?.Name ?? "this account"));
            // The queued action checks guard-only again. If guard-only was turned off in the
            // meantime, it clears the stopping flag and leaves trading running.
            _host.BeginInvoke(new Action(() =>
            {
                if (!_timoGuardOnly)
                {
                    _timoGuardStopping = false;
                    return;
                }
                StopAutoTrading(false);
                _host.SetRunning(false);
            }));
        }

        /// <summary>
        /// Reports 0 when no pacing object exists.
        /// </summary>
        internal int TimoEntries => _timo == null ? 0 : _timo.EntryCount;
        internal int CommittedCount => CommittedPositionCount;
        internal int PositionCap => SessionMaxPositions;

        /// <summary>
        /// The entry floor is active only for a pacing strategy that is not paused while the market
        /// is open, and only when TimoFloor.Active agrees. The open wait defaults to 10 minutes
        /// when there are no session settings.
        /// </summary>
        private bool TimoBelowFloor(MoneyMachineSettingsClass strategy) => strategy != null
            && strategy.TimoPacing
            && !TimoPaused
            && GuiEnvironment.IsMarketOpenNow()
            && BrokeragePlusV2.TimoFloor.Active(CommittedPositionCount,
                TimoMinutesSinceOpen(), _moneyMachineSettings?.TimoOpenWaitMinutes ?? 10,
                TimoClosing, _entriesPausedForLoss);

        /// <summary>
        /// A convenience overload that throws away the out value of the full check.
        /// </summary>
        private bool TimoMayEnter(string symbol, MoneyMachineSettingsClass strategy)
        {
            bool ignored;
            return TimoMayEnter(symbol, strategy, out ignored);
        }
    }
}
