/*
 * Ranks symbols on top lists, reads last prices, connects the session to its window, journal and
 * books, and runs the paced engine's passes: quiet-time journal lines, copilot takeover of the
 * operator's shares, an optional QQQ hedge, throttled broker audits and per-symbol hands. The
 * passes share _moneyMachineSymbolPositions (what the session tracks), _positions (what the
 * account holds) and _journal, which AdoptEnvironment sets and most journal writers here use
 * without a null check. Hands live in _timoHands, which TimoHandOf and TimoHandsOffHeld load from
 * a daily file on first use each day and TimoSetHand saves after each change. A hands-off symbol
 * is dropped from tracking, and leaving hands-off adopts the account's shares again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using System.Linq;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        #region trading 101
        // Returns the symbol's rank on its sorted top list, or -1 when it is not (or not yet) ranked.
        private int GetTopListRowDataSymbolIndex(string symbol)
        {
            // A symbol with its own top list is ranked there; only without one does the lookup
            // fall back to the main list.
            var topListArm = ListFor(symbol);
            if (topListArm != null)
            {
                var findRows = topListArm.Rows;

                // Rows or a sort column that are not there yet mean no order can be built, so the
                // symbol counts as unranked.
                if (findRows == null || topListArm.SortColumn == null)
                {
                    return -1;
                }

                // The rank is the zero-based index in the sorted rows. For example, if the sorted
                // rows are ABC then XYZ, XYZ gets 1, and a symbol not on the list gets -1 from
                // FindIndex.
                return SortRows(findRows, topListArm.SortColumn, WorkDescending(topListArm.Config))
                    .FindIndex(x =>
                        CommonAlertFields.GetSymbol(x) == symbol);
            }

            // Without a list of its own, a symbol gets a rank on the main rows only when
            // SessionsListRanks allows it.
            bool sessionsListRanks = SessionsListRanks(symbol);

            if (!sessionsListRanks)
            {
                return -1;
            }
            // Ranked on the main top list.
            return _sortColumnInfo != null && _mainRows != null
                ? SortRows(_mainRows, _sortColumnInfo, WorkDescending(_config))
                    .FindIndex(x =>
                        CommonAlertFields.GetSymbol(x) == symbol)
                : -1;
        }

        private double? GetTopListServiceSymbolLastPrice(string symbol)
        {
            double? lastPrice = null;
            // The first non-null feed for the symbol is used. No feed leaves the price null.
            var _symbolTopListDataFeed = _symbolTopListDataFeeds.Find(
                x => x != null && x.Symbol == symbol);

            if (_symbolTopListDataFeed != null)
                lastPrice = _symbolTopListDataFeed.LastPrice;

            // A null price fails the comparison and stays null, and zero or negative becomes null,
            // so callers can fall back with ?? to the position's own prices.
            return lastPrice > 0 ? lastPrice : null;
        }
        #endregion

        /// <summary>
        /// Adopts the window, journal, positions, orders and accounts of a complete environment;
        /// without one, those of the classic Robot window that is open now (none when it is not).
        /// </summary>
        public void AdoptEnvironment(EvvoTia.MoneyMachine.Ports.MoneyMachineEnvironment environment)
        {
            // A null or incomplete environment is rebuilt from adapters around the open Robot
            // form. With no form, the method returns after clearing _robot, and the earlier
            // window, journal and books stay in place.
            if (environment == null || !environment.IsComplete)
            {
                _robot = RobotUtils.FindExistingRobotForm();
                if (_robot == null) return;
                environment = new EvvoTia.MoneyMachine.Ports.MoneyMachineEnvironment
                {
                    Window = new EvvoTia.MoneyMachine.Adapters.RobotWindow(_robot),
                    Positions = new EvvoTia.MoneyMachine.Adapters.RobotPositionBook(_robot),
                    Orders = new EvvoTia.MoneyMachine.Adapters.RobotOrderBook(_robot),
                    Accounts = new EvvoTia.MoneyMachine.Adapters.RobotAccountBook(_robot),
                    Journal = new EvvoTia.MoneyMachine.Adapters.RobotJournal(_robot)
                };
            }
            // All five collaborators are replaced together, so later passes never mix an old
            // journal with new books.
            _window = environment.Window;
            _journal = environment.Journal;
            _positions = environment.Positions;
            _orders = environment.Orders;
            _accounts = environment.Accounts;
        }

        // Seeds the entry settings from the Ver2 settings: the max stop percent always,
        // the entry pricing only while no entry order has been chosen.
        private void SeedEntrySettingsFromVer2()
        {
            // With no settings object there is nothing to seed, and the Ver2 settings are not
            // read.
            if (_moneyMachineSettings == null) return;
            try
            {
                var s = EvvoTia.BrokeragePlusV2.BrokeragePlusV2Settings.Instance;
                _moneyMachineSettings.MaxStopPercent = s.MmMaxStopPercent;
                // Once an entry order has been chosen, only MaxStopPercent is refreshed, and the
                // chosen entry pricing is kept.
                if (_moneyMachineSettings.EntryOrderChosen) return;
                EvvoTia.BrokeragePlusV2.SmartEntryPricing.ApplyVer2(_moneyMachineSettings, s);
            }
            catch (Exception x)
            {
                // _seedFailed makes the failure reach the journal once. This method never clears
                // it, so later failures are swallowed.
                if (!_seedFailed)
                {
                    _seedFailed = true;
                    _journal?.Write(_account, "Could not read the entry settings (" + x.Message
                        + ") - entries will go out as market orders until this is fixed.");
                }
            }
        }

        // Timo's pacer, created on first use from the strategy's pacing settings.
        private EvvoTia.BrokeragePlusV2.TimoPacer Timo(
            MoneyMachineSettingsClass strategy,
            DateTime now)
        {
            // The arguments are used only while _timo is null. After that, the same pacer is
            // returned whatever strategy or time is passed in. Spacing and start offset are
            // derived with the account name, and OpenWaitMinutes is 10 when there are no session
            // settings.
            if (_timo == null)
            {
                _timo = new EvvoTia.BrokeragePlusV2.TimoPacer(
                    new EvvoTia.BrokeragePlusV2.TimoPacing
                    {
                        SpacingSeconds = EvvoTia.BrokeragePlusV2.
                            TimoSpread.SpacingSeconds(strategy.TimoSpacingSeconds, _account?.Name),
                        StartOffsetSeconds = EvvoTia.BrokeragePlusV2.
                            TimoSpread.StartOffsetSeconds(_account?.Name),
                        WaveSize = strategy.TimoWaveSize,
                        WaveMinutes = strategy.TimoWaveMinutes,
                        StartSlots = strategy.TimoStartSlots,
                        MoreSlotEveryMinutes = strategy.TimoMoreSlotEveryMinutes,
                        OpenWaitMinutes = _moneyMachineSettings?.TimoOpenWaitMinutes ?? 10
                    },
                    now);
            }
            return _timo;
        }

        // One journal line explaining why a paced engine has not moved.
        private void TimoSayIfQuiet(MoneyMachineSettingsClass strategy, int namesOnList)
        {
            // Outside market hours the pacer is not created or asked.
            if (!GuiEnvironment.IsMarketOpenNow()) return;
            var nowMarket = GuiEnvironment.GetNowInMarketTimeZone();
            // QuietLine gets the names on the list and _timoUnfilled. A null answer means there is
            // nothing to say this time.
            var line = Timo(strategy, nowMarket).QuietLine(nowMarket, namesOnList, _timoUnfilled, 10);
            if (line == null) return;
            // The unfilled counter restarts after each line that is written.
            _timoUnfilled = 0;
            _journal.Write(_account, "TIGmo: " + line);
        }

        // Converts a market-time stamp to local time.
        private static DateTime? TimoLocal(DateTime? marketTime)
        {
            if (!marketTime.HasValue) return null;
            // Adds the current gap between the local and market clocks. For example, local 10:00
            // and market 13:00 give -3h, so a 14:30 market stamp becomes 11:30 local.
            return marketTime.Value + (DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone());
        }

        /// <summary>
        /// These status values can be read inside the assembly but set only within this class.
        /// </summary>
        internal int TimoNamesOnList { get; private set; }
        internal DateTime? TimoLastScan { get; private set; }
        internal string TimoWaitingWhy { get; private set; }
        internal DateTime? TimoNextChance { get; private set; }

        internal List<EvvoTia.BrokeragePlusV2.TimoStatus.Rider> TimoRiders()
        {
            // Works on a copy of the position list. Only open positions with an updated entry
            // price are listed, with EnteredAt shifted to local time the same way TimoLocal does
            // it.
            return _moneyMachineSymbolPositions
                .ToList()
                .Where(p => p != null && p.Open && p.EntryPriceUpdated)
                .Select(p => new EvvoTia.BrokeragePlusV2.TimoStatus.Rider
                {
                    Symbol = p.Symbol,
                    Shares = (double)Math.Abs(p.Shares),
                    Entry = (double)p.EntryPrice,
                    Last = (double)p.LastPrice,
                    Short = p.ShortPosition,
                    Profit = RecordProfit(p),
                    Strategy = p.StrategyName,
                    EnteredAt = p.EntryTime + (DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone()),
                    FromPerson = (p.StrategyName ?? "").StartsWith("One stock: ", StringComparison.OrdinalIgnoreCase)
                        || _timoFromPerson.Contains(p.Symbol ?? "")
                })
                .ToList();
        }

        // Takes over, as copilot, shares the operator opened on this account that no
        // session bought and no order of ours is working on. The first pass only
        // remembers what is already held.
        private void TimoCopilotPass()
        {
            // Runs only while auto trading with pacing on, with the books known and not in
            // guard-only mode.
            if (!_autoTradingRunning || _positions == null
                || !(_moneyMachineSettings?.TimoPacing ?? false) || _timoGuardOnly) return;

            // Only held positions with nonzero shares and a symbol count as candidates.
            var open = (_positions.Open(SessionAccount) ?? new List<Position>())
                .Where(p => p != null && 0m != p.Shares && !string.IsNullOrEmpty(p.Symbol))
                .ToList();
            // Symbols the session tracks or is exiting count as its own, compared without regard
            // to case.
            var mine = new HashSet<string>(_moneyMachineSymbolPositions.ToList()
                .Where(x => x != null)
                .Select(x => x.Symbol ?? ""), StringComparer.OrdinalIgnoreCase);
            foreach (var exiting in _exitingPositions.ToList())
            {
                if (exiting != null && !string.IsNullOrEmpty(exiting.Symbol))
                    mine.Add(exiting.Symbol);
            }
            var entering = new HashSet<string>(_enteringSymbolPositions.ToList(), StringComparer.OrdinalIgnoreCase);

            // The first pass only records outside symbols already held and returns. Those shares
            // are taken over only after they are gone and reappear.
            if (_timoCopilotKnown == null)
            {
                _timoCopilotKnown = new HashSet<string>(open
                    .Where(p => !mine.Contains(p.Symbol))
                    .Select(p => p.Symbol), StringComparer.OrdinalIgnoreCase);
                return;
            }
            // Forgetting symbols that are no longer held lets a later reopening of the same symbol
            // count as new.
            _timoCopilotKnown.RemoveWhere(s =>
                !open.Any(p => string.Equals(p.Symbol, s, StringComparison.OrdinalIgnoreCase)));

            foreach (var p in open)
            {
                if (mine.Contains(p.Symbol) || entering.Contains(p.Symbol) || _timoCopilotKnown.Contains(p.Symbol))
                    continue;
                // A working market order for the same share count, under either flag value, means
                // the shares are still in flight, so the symbol is left for the next pass.
                if (HasOpenOrder(p.Symbol, SessionUserAccountId, SessionBrokerInternalCode, true, Math.Abs(p.Shares), TradeType.Market)
                    || HasOpenOrder(p.Symbol, SessionUserAccountId, SessionBrokerInternalCode, false, Math.Abs(p.Shares), TradeType.Market))
                    continue;

                // The symbol is marked known before the ownership check, so it is weighed only
                // once even when another session keeps it.
                _timoCopilotKnown.Add(p.Symbol);
                var sessions = MoneyMachineEngineClass.Existing?.Sessions ?? new List<MoneyMachineSessionClass>();
                // Another running session on the same account name that holds the symbol keeps it.
                if (sessions.Any(s => s != null && !ReferenceEquals(s, this) && s.AutoTradingRunning
                    && s.Account?.Name == _account?.Name && s.HoldsOpen(p.Symbol)))
                    continue;

                AddNonManagedPosition(p);
                // Shares matching the pending hedge are the session's own QQQ short arriving. They
                // are adopted without a copilot line, and the pending mark is cleared.
                if (string.Equals(p.Symbol, _timoHedgePending, StringComparison.OrdinalIgnoreCase))
                {
                    _timoHedgePending = null;
                    continue;
                }
                // The journal line names the operator from TimoPerson, or "You" when no name is
                // set.
                var person = EvvoTia.MoneyMachine.TimoPerson.Name ?? "You";
                TimoPersonMark(p.Symbol);
                // A hands-off symbol is still marked and adopted, but no takeover line is written.
                if (!TimoHandsOff(p.Symbol))
                {
                    _journal.Write(_account, "TIGmo copilot: " + person + " just initiated " + p.Symbol
                        + " - I'm taking that over as copilot. "
                        + string.Format("{0:0} shares at ${1:0.00}; I manage it like my own, with a wide stop - move it with Stop $ any time.",
                            Math.Abs(p.Shares), p.AverageCost));
                }
            }
        }

        internal void TimoSay(string words)
        {
            // Blank words write nothing.
            if (string.IsNullOrWhiteSpace(words)) return;
            _journal.Write(_account, "TIGmo says: " + words);
        }

        // The hedge: on a fresh market-momentum reading, opens or closes one QQQ short
        // against the open long value, as TimoHedge decides.
        private void TimoHedgePass(EvvoTia.BrokeragePlusV2.MarketMomentum tide)
        {
            // The hedge runs only when enabled, not paused or closing, and during market hours.
            if (!(_moneyMachineSettings?.TimoHedge ?? false) || TimoPaused || TimoClosing
                || !GuiEnvironment.IsMarketOpenNow()) return;
            // Sample readings and readings five minutes old or more are ignored.
            if (tide == null || tide.Sample || (DateTime.Now - tide.Received).TotalMinutes >= 5) return;

            var QQQ = "QQQ";
            var open = _moneyMachineSymbolPositions.ToList()
                .Where(p => p != null && p.Open).ToList();
            var short_ = open.FirstOrDefault(p => p.ShortPosition
                && string.Equals(p.Symbol, QQQ, StringComparison.OrdinalIgnoreCase));
            // Each long position adds its absolute shares times the last price, or the entry price
            // when last is zero. For example, 100 shares with last 0 and entry 20 add 2000.
            double longValue = open.Where(p => !p.ShortPosition && p.EntryPriceUpdated)
                .Sum(p => (double)Math.Abs(p.Shares) * (p.LastPrice > 0 ? p.LastPrice : p.EntryPrice));

            var now = DateTime.Now;
            // The first argument is true for a pending hedge as well as a filled one, so an order
            // that has not filled yet is not opened a second time.
            var move = EvvoTia.BrokeragePlusV2.TimoHedge.Decide(
                short_ != null || _timoHedgePending != null,
                tide.Last5m?.BullishPercent, tide.Last15m?.BullishPercent,
                longValue, now, _timoHedgeMovedAt);

            if (move == EvvoTia.BrokeragePlusV2.TimoHedge.Move.Open)
            {
                // Sized from the current quote; no quote, no order.
                double quote = 0;
                try
                {
                    decimal bidQuote, askQuote, lastQuote, closeQuote;
                    // The last price is used, or the bid when last is not positive. A failed quote
                    // read leaves quote at 0.
                    if (_window != null && _window.TryGetQuote(QQQ, out bidQuote, out askQuote, out lastQuote, out closeQuote))
                        quote = (double)(lastQuote > 0 ? lastQuote : bidQuote);
                }
                catch (Exception ex) { ex.ToString(); }
                var shares = EvvoTia.BrokeragePlusV2.TimoHedge.Shares(longValue, quote);
                if (shares <= 0) return;
                // The move time and pending mark are set before the order goes out, so the next
                // pass and the copilot pass both see the hedge.
                _timoHedgeMovedAt = now;
                _timoHedgePending = QQQ;
                _journal.Write(_account, "TIGmo says: " + EvvoTia.
                    BrokeragePlusV2.TimoHedge.OpenLine(tide.Last5m.BullishPercent, shares, longValue));
                // The order is placed with the shares and quote just worked out.
                PlaceEntryOrder(QQQ, false, shares, quote, false);
            }
            else if (move == EvvoTia.BrokeragePlusV2.TimoHedge.Move.Close
                && short_ != null)
            {
                // Closing sets the move time too, which Decide receives on later passes.
                _timoHedgeMovedAt = now;
                _timoHedgePending = null;
                _journal.Write(_account, "TIGmo says: " + EvvoTia.
                    BrokeragePlusV2.TimoHedge.CloseLine(tide.Last5m?.BullishPercent));
                // The short is bought back for its absolute shares and marked closed at once. The
                // exit price comes from the feed or its last price, and is null if neither has
                // one.
                PlaceOrder(short_.Symbol, true, Math.Abs(short_.Shares));
                short_.ExitPrice = GetTopListServiceSymbolLastPrice(short_.Symbol)
                    ?? (short_.LastPrice > 0 ? (double?)short_.LastPrice : null);
                short_.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                short_.Open = false;
            }
        }

        private string TimoBrokerLabel
        {
            // The label is derived from the broker name and is null-tolerant through the ?. chain.
            get { return EvvoTia.BrokeragePlusV2.TimoAccountSwitch.BrokerLabel(_account?.Broker?.Name()); }
        }

        // Asks a live, connected broker that supports audits for its positions,
        // at most every half minute and one question at a time.
        private void TimoBrokerAuditPass()
        {
            // Only paced or live-guard sessions audit, and never while an earlier question is
            // unanswered.
            if ((!IsTimoSession && !TimoLiveGuard) || _timoAuditAsking) return;
            if (!EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode)) return;
            var broker = _account?.Broker;
            var audit = broker as IPositionAudit;
            // The broker must implement IPositionAudit and be connected.
            if (audit == null || !_account.Broker.IsConnected()) return;
            var now = DateTime.Now;
            // _timoAuditNext throttles asks to one every 30 seconds.
            if (now < _timoAuditNext) return;

            // The start line is attempted once per session object, and TimoSayOncePerDay is keyed
            // "audit".
            if (!_timoAuditSaidStart)
            {
                _timoAuditSaidStart = true;
                TimoSayOncePerDay("audit", EvvoTia.BrokeragePlusV2.CalrarelBrokerAudit.StartLine(TimoBrokerLabel));
            }
            // Both values are set before asking, so even a call that throws still waits half a
            // minute before the next try.
            _timoAuditAsking = true;
            _timoAuditNext = now.AddMinutes(0.5);
            try
            {
                audit.AuditPositions(found =>
                {
                    // The finally block frees the next ask whether or not handling the answer
                    // throws.
                    try { TimoBrokerAuditAnswer(audit, found); }
                    catch (Exception ex) { ex.ToString(); }
                    finally { _timoAuditAsking = false; }
                });
            }
            catch (Exception ex)
            {
                ex.ToString();
                _timoAuditAsking = false; // retried at the next periodic sweep
            }
        }

        internal TimoHand TimoHandOf(string symbol)
        {
            // Loading runs first, so a new day's file is read before any lookup.
            TimoHandsLoad();
            TimoHand hand;
            // An empty symbol or one with no stored hand counts as Full.
            if (string.IsNullOrEmpty(symbol) || !_timoHands.TryGetValue(symbol, out hand))
                return TimoHand.Full;
            return hand;
        }

        // The per-symbol hands are kept in one file per day and account.
        private string TimoHandsPath()
        {
            // Builds hands-yyyy-MM-dd-<account>.txt in the play-log folder, with invalid file-name
            // characters removed. For example, account "A/B" gives "AB", and no account gives
            // "account".
            return Path.Combine(EvvoTia.MoneyMachine.TimoPlayLog.Folder(),
                "hands-" + DateTime.Today.ToString("yyyy-MM-dd") + "-" + string.Concat((_account?.Name ?? "account")
                    .Split(Path.GetInvalidFileNameChars())) + ".txt");
        }
        private void TimoHandsLoad()
        {
            // Loading runs once per local day, and a new day clears the hands before reading that
            // day's file.
            if (_timoHandsLoaded == DateTime.Today) return;
            // The date is stamped before reading, so a failed read is not retried the same day.
            _timoHandsLoaded = DateTime.Today;
            _timoHands.Clear();
            try
            {
                var path = TimoHandsPath();
                if (!File.Exists(path)) return;
                foreach (var line in File.ReadAllLines(path))
                {
                    var kv = line.Split('=');
                    TimoHand h;
                    // Expects lines like SYMBOL=Off. Malformed lines and Full are skipped, and a
                    // later line for the same symbol overwrites an earlier one.
                    if (2 == kv.Length && Enum.TryParse(kv[1].Trim(), out h) && TimoHand.Full != h)
                        _timoHands[kv[0].Trim()] = h;
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }
        private void TimoHandsSave()
        {
            try
            {
                // The whole file is rewritten from memory. A failed write is swallowed, so the
                // change lives only in memory until the next save.
                File.WriteAllLines(TimoHandsPath(), _timoHands.Select(kv => kv.Key + "=" + kv.Value.ToString()));
            }
            catch (Exception ex) { ex.ToString(); }
        }

        private bool TimoStopOnly(string symbol)
        {
            // Any hand other than Full, or a paced position without a real stop, limits the symbol
            // to stop handling.
            return MoneyMachineSessionClass.TimoHand.Full != TimoHandOf(symbol) || TimoNoRealStop(symbol);
        }

        // An open paced position with neither a price-drop buffer nor a forced stop.
        private bool TimoNoRealStop(string symbol)
        {
            // Always false when pacing is off.
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || string.IsNullOrEmpty(symbol)) return false;
            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            // True when the drop buffer is zero and no forced stop was ever set on the position.
            return p != null && 0m == p.ForcedPriceDropBufferPercent && !p.ForcedStopPriceUpdated;
        }

        private bool TimoHandsOff(string symbol)
        {
            return MoneyMachineSessionClass.TimoHand.Off == TimoHandOf(symbol);
        }

        // Symbols set hands-off that the account still holds, in name order.
        internal List<string> TimoHandsOffHeld()
        {
            TimoHandsLoad();
            var held = _positions?.Open(SessionAccount) ?? new List<Position>();
            // Only Off hands whose symbol the account holds with nonzero shares are kept, sorted
            // without regard to case.
            return _timoHands
                .Where(kv => TimoHand.Off == kv.Value && held.Any(p => p != null && 0m != p.Shares
                    && string.Equals(p.Symbol, kv.Key, StringComparison.OrdinalIgnoreCase)))
                .Select(kv => kv.Key)
                .OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        internal Dictionary<string, EvvoTia.BrokeragePlusV2.TimoStatus.Rider> TimoHandsOffRiders()
        {
            var riders = new Dictionary<string, EvvoTia.BrokeragePlusV2.TimoStatus.Rider>(StringComparer.OrdinalIgnoreCase);
            var held = _positions?.Open(SessionAccount) ?? new List<Position>();
            foreach (var symbol in TimoHandsOffHeld())
            {
                var position = held.FirstOrDefault(x => x != null && 0m != x.Shares
                    && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
                // A symbol that the second read of held positions no longer finds maps to a null
                // rider.
                riders[symbol] = position == null
                    ? null
                    : EvvoTia.BrokeragePlusV2.TimoStatus.PersonRider(symbol,
                        (double)position.Shares, (double)position.AverageCost, (double)position.Last);
            }
            return riders;
        }

        internal double? TimoStopOf(string symbol)
        {
            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            // Null when the session has no open position for the symbol.
            return p != null ? p.ForcedStopPrice : null;
        }

        // Moves the stop of an open position to the operator's price, unless that
        // price would trigger right away. Returns the reason on refusal, else null.
        internal string TimoMoveStop(string symbol, double price)
        {
            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            if (p == null) return "TIGmo isn't holding " + symbol + " right now.";

            var last = GetTopListServiceSymbolLastPrice(symbol)
                ?? (p.LastPrice > 0 ? (double?)p.LastPrice : null);
            // With no known price, the stop is accepted without the check. Safe returns no value
            // when the stop is on the wrong side of the last price.
            if (last.HasValue
                && !EvvoTia.BrokeragePlusV2.TimoLetItRun.Safe(price, last.Value, p.ShortPosition).HasValue)
            {
                return "A stop at $" + price.ToString("0.00##") + " is " + (p.ShortPosition ? "under" : "over")
                    + " the price ($" + last.Value.ToString("0.00##") + ") - it would sell right now.";
            }

            // The trailing stop is switched off so it does not move the operator's price, and the
            // symbol is recorded in _timoStopByPerson.
            p.ForcedStopPrice = price;
            p.ForcedStopPriceUpdated = true;
            p.TrailingStopActivated = false;
            _timoStopByPerson.Add(symbol);
            _journal.Write(_account, "TIGmo says: you moved the " + symbol + " stop to $" + price.ToString("0.00##")
                + " - it stays there until you move it again.");
            // Null means the stop was moved.
            return null;
        }

        internal string TimoHoldPersonStop(string symbol, double price)
        {
            // Refuses unless this is a running paced session.
            if (!_autoTradingRunning || !IsTimoSession) return "TIGmo isn't running on this account.";
            if (string.IsNullOrEmpty(symbol) || price <= 0) return "No stop price.";
            // A hands-off symbol is first set to StopOnly, which through TimoSetHand adopts the
            // held shares before the stop is moved.
            if (TimoHandsOff(symbol))
                TimoSetHand(symbol, TimoHand.StopOnly);
            return TimoMoveStop(symbol, price);
        }

        internal bool TimoHoldsPersonStops
        {
            get { return _autoTradingRunning && IsTimoSession; }
        }

        // Sets and saves a symbol's hand. Hands-off lets go of the open position;
        // leaving hands-off takes the account's shares back as a non-managed position.
        internal void TimoSetHand(string symbol, TimoHand hand)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            var was = TimoHandOf(symbol);
            // Setting the same hand again neither saves nor writes to the journal.
            if (was == hand) return;

            // Full is stored as absence, which matches TimoHandsLoad skipping Full lines.
            if (TimoHand.Full == hand)
            {
                TimoHand removed;
                _timoHands.TryRemove(symbol, out removed);
            }
            else
            {
                _timoHands[symbol] = hand;
            }
            // Saved before the positions change, so the file holds the new hand even if later
            // steps fail.
            TimoHandsSave();

            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            // Going hands-off closes the session's record as a manual exit, priced from the feed,
            // then last, then entry, and drops any exiting entry for the symbol.
            if (TimoHand.Off == hand && p != null)
            {
                p.ExitPrice = GetTopListServiceSymbolLastPrice(symbol)
                    ?? (p.LastPrice > 0 ? p.LastPrice : p.EntryPrice);
                p.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                p.ManualExit = true;
                p.Open = false;
                _exitingPositions.RemoveAll(x => x != null
                    && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            }
            // Leaving hands-off with no open record adopts the account's nonzero shares again as a
            // non-managed position.
            if (TimoHand.Off != hand && TimoHand.Off == was && p == null)
            {
                var held = _positions?.Find(symbol, SessionAccount);
                if (held != null && 0m != held.Shares)
                    AddNonManagedPosition(held);
            }
            // The journal line is chosen from the hand's integer value.
            _journal.Write(_account, "TIGmo says: " + EvvoTia.BrokeragePlusV2.TimoHandLine.For(symbol, (int)hand));
        }
    }
}
