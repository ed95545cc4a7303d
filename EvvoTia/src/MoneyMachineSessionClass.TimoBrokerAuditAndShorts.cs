using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Forms;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using CyleNia;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static CyleNia.TIProGUI.Column;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        // TIGmo's audit pull. done fires when the broker's answer is back and
        // has been applied.
        internal bool TimoFreshPull(System.Action<bool> done)
        {
            // Returns false without calling done when this isn't a TIGmo session, an audit is
            // already out, or there is no callback, so only one audit is ever in flight.
            if (!IsTimoSession || _timoAuditAsking || done == null) { return false; }
            if (!EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.IsLive(
                _moneyMachineSettings?.BrokerInternalCode)) { return false; }
            var broker = _account?.Broker;
            var audit = broker as IPositionAudit;
            if (audit == null || !_account.Broker.IsConnected()) { return false; }
            // Set before the request goes out, so a second call during the wait is turned away; it
            // is cleared in the callback or when the request itself throws.
            _timoAuditAsking = true;
            try
            {
                audit.AuditPositions(found =>
                {
                    // The in-flight flag is cleared in finally before done runs, so done may start
                    // the next pull straight away.
                    try { TimoBrokerAuditAnswer(audit, found); }
                    catch (Exception ex) { ex.ToString(); }
                    finally { _timoAuditAsking = false; }
                    // done gets true when the broker returned a list at all, even an empty or
                    // unusable one; null means no answer came back.
                    try { done(found != null); } catch (Exception ex) { ex.ToString(); }
                });
                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();
                // The callback will never run once AuditPositions throws, so the flag has to be
                // cleared here or every later pull would be refused.
                _timoAuditAsking = false;
                return false;
            }
        }

        private void TimoBrokerAuditAnswer(IPositionAudit audit,
            List<AuditedHolding> found)
        {
            if (!_autoTradingRunning) { return; }
            // Shares the _processingData gate with the other data work, so positions are never
            // corrected while another pass is changing them. When the gate is taken, the answer is
            // dropped and the next audit is pulled forward to ten seconds from now instead of
            // waiting.
            if (Interlocked.CompareExchange(ref _processingData, 1, 0) != 0)
            {
                _timoAuditNext = DateTime.Now.AddSeconds(10);
                return;
            }
            try { TimoBrokerAuditApply(audit, found); }
            finally { Interlocked.Exchange(ref _processingData, 0); }
        }

        // The broker has answered, so reset its silent-time. If it had been
        // silent long enough for a warning, say it is back.
        private void TimoBrokerHeard()
        {
            // Any answer at all resets the silence count, so it takes two silent audits in a row
            // to count as quiet again.
            _timoAuditFails = 0;
            if (!_timoBrokerQuiet) { return; }
            _timoBrokerQuiet = false;
            _journal.Write(_account, "TIGmo says: " +
                TimoWatchdog.BrokerBackLine(TimoBrokerLabel, DateTime.Now - _timoBrokerQuietSince));
            if (_timoBrokerAlarmAt != null)
            {
                // The alarm went off, so the all-clear is raised the same way.
                TimoWatchdog.RaiseAlarm(TimoWatchdog.BackAlarmHeading,
                    TimoWatchdog.BrokerBackLine(TimoBrokerLabel, DateTime.Now - _timoBrokerQuietSince), true);
            }
            // Cleared even when no alarm went off, so the next quiet spell can raise its first
            // alarm straight away.
            _timoBrokerAlarmAt = null;
        }

        private void TimoBrokerAuditApply(IPositionAudit audit,
            List<AuditedHolding> found)
        {
            string accountName = _account?.Name ?? "";
            // Works on a snapshot, so the live list can change while the comparison runs.
            var open = _moneyMachineSymbolPositions.ToList()
                .Where(x => x != null && x.Open
                    && !string.IsNullOrEmpty(x.Symbol)).ToList();
            if (!CalrarelBrokerAudit.Answered(found, accountName))
            {
                // No usable answer: nothing is corrected from it.
                _timoAuditPending = new List<CalrarelBrokerAudit.Fix>();
                // The could-not-check line is written once per run of failed audits and only while
                // something is open; a good answer re-arms it.
                if (open.Count > 0 && !_timoAuditSaidFailed)
                {
                    _timoAuditSaidFailed = true;
                    _journal.Write(_account, "TIGmo says: " +
                        CalrarelBrokerAudit.CouldNotLine(TimoBrokerLabel));
                }
                // Only silence counts toward the quiet-broker warning and the
                // alarm; any other answer means the broker was heard.
                if (CalrarelBrokerAudit.NoAnswer(found, accountName))
                {
                    _timoAuditFails++;
                    // Two silent audits in a row are needed before the broker counts as quiet, so
                    // a single dropped reply is never reported.
                    if (_timoAuditFails >= 2
                        && !_timoBrokerQuiet)
                    {
                        _timoBrokerQuiet = true;
                        // Set only on the change to quiet, so the time shown in the warning and
                        // the all-clear runs from the first quiet moment.
                        _timoBrokerQuietSince = DateTime.Now;
                        _journal.Write(_account, "TIGmo says: " +
                            TimoWatchdog.BrokerQuietLine(TimoBrokerLabel,
                                open.Count));
                    }
                    // The alarm is raised only while positions are at stake, and AlarmDue paces
                    // repeats from the last alarm time.
                    if (_timoBrokerQuiet && open.Count > 0
                        && TimoWatchdog.AlarmDue(_timoBrokerAlarmAt,
                            DateTime.Now))
                    {
                        _timoBrokerAlarmAt = DateTime.Now;
                        TimoWatchdog.RaiseAlarm(
                            TimoWatchdog.BrokerAlarmHeading(TimoBrokerLabel,
                                DateTime.Now - _timoBrokerQuietSince),
                            TimoWatchdog.BrokerAlarmBody(
                                open.Select(x => x.Symbol).ToList()), false);
                    }
                }
                else { TimoBrokerHeard(); }
                return;
            }
            _timoAuditSaidFailed = false;
            TimoBrokerHeard();
            // Case-insensitive, so broker symbols match ours whatever their case.
            var truth = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in found.Where(x => x != null && !x.NotAnswered
                && string.Equals(x.Account, accountName, StringComparison.OrdinalIgnoreCase)))
            {
                int old;
                // Adds up several holdings in one symbol, for example 100 and -30 shares make 70.
                truth[h.Symbol] = (truth.TryGetValue(h.Symbol, out old) ? old : 0) + h.Shares;
            }
            var now = GuiEnvironment.GetNowInMarketTimeZone();
            var shown = new List<CalrarelBrokerAudit.Shown>();
            foreach (var p in open)
            {
                bool entering = !p.EntryPriceUpdated;
                shown.Add(new CalrarelBrokerAudit.Shown
                {
                    Symbol = p.Symbol,
                    Shares = (int)Math.Abs(p.Shares) * (p.ShortPosition ? -1 : 1),
                    Entering = entering,
                    // An entry's age runs from when the order was placed.
                    AgeSeconds = entering
                        ? (now - p.EntryTime).TotalSeconds : double.MaxValue,
                    OrderWorking = _orders != null
                        && (_orders.HasAnyOpenOrder(p.Symbol, SessionAccount)
                            || (entering && _orders.HasAnyWorkingOrder(p.Symbol, SessionAccount))),
                    // A filled entry counts as just filled while its fill time
                    // (or its entry time, when there is none) is recent.
                    JustFilled = !entering && (now -
                        (p.EntryFilledTime ?? p.EntryTime)).TotalSeconds
                            < TimoCancelWaitSeconds,
                });
            }
            // OnlyShown narrows the broker's holdings to the symbols we show, so holdings we never
            // opened are not compared.
            var fixes = CalrarelBrokerAudit.Compare(shown,
                CalrarelBrokerAudit.OnlyShown(truth, shown));
            // Two-audit confirmation: a fix must be repeated to be believed.
            // The rest wait for the next audit.
            var sure = CalrarelBrokerAudit.Confirmed(_timoAuditPending, fixes);
            // Fixes seen for the first time wait here; the next audit is pulled forward to ten
            // seconds so they can be confirmed quickly.
            _timoAuditPending = fixes.Where(f => !sure.Contains(f)).ToList();
            if (_timoAuditPending.Count > 0)
            {
                _timoAuditNext = DateTime.Now.AddSeconds(10);
            }
            foreach (var f in sure)
            {
                if (CalrarelBrokerAudit.Kind.SideDiffers == f.Kind)
                {
                    // A wrong-side holding is only reported, never corrected, and only once per
                    // symbol.
                    if (_timoAuditSaidSide.Add(f.Symbol))
                    {
                        _journal.Write(_account, "TIGmo says: " +
                            CalrarelBrokerAudit.Line(f, TimoBrokerLabel));
                    }
                    continue;
                }
                // A failed correction at the broker still lets our own books be brought in line
                // below.
                try { audit.CorrectPosition(_account, f.Symbol, f.BrokerShares); }
                catch (Exception ex) { ex.ToString(); }
                // Searched on the live list, not the snapshot, so the change lands on the position
                // in use now.
                var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open
                    && string.Equals(x.Symbol, f.Symbol, StringComparison.OrdinalIgnoreCase));
                if (p != null)
                {
                    if (0 == f.BrokerShares)
                    {
                        // The broker says the position isn't there at all -
                        // close ours to match.
                        double? tgmo = GetTopListServiceSymbolLastPrice(f.Symbol);
                        // Exit time and price are set together with Open, so the closed trade
                        // always carries both.
                        p.Open = false;
                        p.ExitTime = now;
                        // An unfilled entry exits at its entry price; otherwise the
                        // service's last price, then our own last read, then the entry.
                        p.ExitPrice = !p.EntryPriceUpdated
                            ? p.EntryPrice
                            : (tgmo ?? (p.LastPrice > 0d ? p.LastPrice : p.EntryPrice));
                        // A confirmed entry is kept - its shares are the record
                        // of the fill
                        if (!p.EntryPriceUpdated) { p.Shares = 0m; }
                        // Clears every entering trace of the symbol so it is not waited on as a
                        // fill.
                        _enteringSymbolPositions.RemoveAll(x =>
                            string.Equals(x, f.Symbol, StringComparison.OrdinalIgnoreCase));
                        _enteringTradeWavePositions.RemoveAll(x =>
                            x != null && string.Equals(x.Symbol, f.Symbol,
                                StringComparison.OrdinalIgnoreCase));
                        _entryNotSeen.Remove(f.Symbol);
                    }
                    else
                    {
                        p.Shares = f.BrokerShares;
                        // The side follows the broker's sign, so a corrected count of -50 also
                        // turns the position into a short.
                        p.ShortPosition = f.BrokerShares < 0;
                    }
                }
                _journal.Write(_account, "TIGmo says: " +
                    CalrarelBrokerAudit.Line(f, TimoBrokerLabel));
            }
        }

        // TIGmo found that one of his shorts could not be taken. Once enough
        // misses (or a refusal) are seen, the rest of the day's shorts are
        // moved to the backup list, and a message says why.
        private void TimoShortDidNotFill(string symbol, bool refused = false,
            bool tooCheap = false)
        {
            // Applies only when pacing and tide-side are both on and shorts are being made at all.
            if (!(_moneyMachineSettings?.TimoPacing ?? false)
                || !(_moneyMachineSettings?.TimoTideSide ?? false)
                || !_createShortPositions) { return; }
            string backupFile = TimoBackupList.Current(BrokeragePlusV2Settings.Instance.TimoBackupListConfig);
            string backupName = TimoBackupList.NameOf(backupFile);
            // Stops here when a backup drive is armed or already asked for, or when the running
            // list is the big-caps list or the backup list itself, so shorts are never moved twice
            // or onto the list they run from.
            if (_timoBigCapShorts != null || _timoBigCapAsked
                || TimoTide.IsBigCaps(_moneyMachineSettings.Config)
                || string.Equals(_moneyMachineSettings.Config, backupFile, StringComparison.OrdinalIgnoreCase))
            { return; }
            // A refusal is conclusive: it counts as enough misses at once.
            if (refused) { _timoShortMisses = Math.Max(_timoShortMisses + 1, 2); }
            else { _timoShortMisses++; }
            // One plain line for the miss; a refusal says its own thing below.
            if (!refused)
            {
                _journal.Write(_account, "TIGmo says: " +
                    TimoTide.ShortMissLine(symbol, _timoShortMisses));
            }
            if (!TimoTide.MoveShortsToBigCaps(_createShortPositions, _moneyMachineSettings.Config,
                _timoShortMisses, false)) { return; }
            try
            {
                var backup = new TimoLineup.Strategy
                {
                    Id = "backup-shorts",
                    Rev = 1,
                    Name = backupName,
                    Config = backupFile,
                    Rank = "FCP",
                    Short = true,
                };
                // The style follows whether the broker code is a live one, so a paper account gets
                // the paper style.
                bool realMoney = MoneyMachineLossLimits.IsLive(_moneyMachineSettings.BrokerInternalCode);
                var plan = TimoLineup.PlanFor(backup, BrokeragePlusV2.TimoFullAuto.StyleFor(realMoney), false);
                plan.RuleName = "TIGmo shorts: " + backupName;
                // Kept so the line written on the way back can name the list.
                _timoBackupName = backupName;
                plan.TradeDirection = "Short";
                plan.UserAccountId = _moneyMachineSettings.UserAccountId;
                plan.BrokerInternalCode = _moneyMachineSettings.BrokerInternalCode;
                plan.PositionSize = _moneyMachineSettings.PositionSize;
                plan.PositionSizingMode = _moneyMachineSettings.PositionSizingMode;
                plan.TimoHedge = false;
                plan.TimoTideSide = _moneyMachineSettings.TimoTideSide;
                // No waiting at the open.
                plan.TimoOpenWaitMinutes = 0;
                SmartEntryPricing.ApplyVer2(plan,
                    "Market",
                    0m, false, 0, false,
                    0.06m, 0.5m,
                    10, 2m, false);
                plan.EntryOrderChosen = true;
                // Set before the window-thread call, so a second miss before it runs cannot queue
                // another move.
                _timoBigCapAsked = true;
                _timoBigCapCheap = tooCheap;
                _host.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Checked again on the window thread, because shorts may have been turned
                        // off or the move called off while the call was queued.
                        if (!_createShortPositions || !_timoBigCapAsked) { return; }
                        string armMessage;
                        if (!ArmNow(plan, null, out armMessage))
                        {
                            // Cleared on failure, so a later miss can try the move again.
                            _timoBigCapAsked = false;
                            _journal.Write(_account, "TIGmo: couldn't move my shorts to the backup list - " +
                                armMessage + ".");
                            return;
                        }
                        // Found by reference to this plan, so the drive just armed is the one that
                        // will be taken off later.
                        _timoBigCapShorts = _armed.Find(a => a != null && ReferenceEquals(a.Settings, plan));
                        _journal.Write(_account, "TIGmo says: " + (tooCheap
                            ? TimoBackupList.TooCheapLine(plan.RuleName.Replace("TIGmo shorts: ", ""))
                            : TimoBackupList.MoveLine(symbol,
                                plan.RuleName.Replace("TIGmo shorts: ", ""))));
                    }
                    catch (Exception exx) { exx.ToString(); }
                }));
            }
            catch (Exception ex) { ex.ToString(); }
        }

        // TIGmo's ear to the broker's own word: rejected orders on the Orders
        // list. An order-type refusal is retried with a limit; a refused short
        // is not tried again today, and a refused entry is left alone.
        private void TimoShortRefusalPass()
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false)) { return; }
            string accountName = _account?.Name;
            if (string.IsNullOrEmpty(accountName)) { return; }
            // Only rejections from the last three minutes count, so old ones on the list are not
            // acted on after a restart.
            DateTime floor = ServerFormats.Now.AddMinutes(-3);
            List<TradeOrder> orders = BrokeragePlusV2Engine.Existing?.OrdersList?.ToList()
                ?? new List<TradeOrder>();
            foreach (var o in orders)
            {
                if (o == null || TradeOrderStatus.Rejected != o.Status) { continue; }
                if (o.Account?.Name != accountName) { continue; }
                if (o.Updated < floor) { continue; }
                if (string.IsNullOrEmpty(o.Symbol)) { continue; }
                // Order id, symbol and creation time make the key, so each rejection is handled
                // only once.
                string key = o.OrderId + "|" + o.Symbol + "|" + o.Created.Ticks;
                if (!_timoRefusalsSeen.Add(key)) { continue; }
                // The broker refused the order type, not the symbol: an exit
                // from a held position goes out again as a limit.
                if (TimoSpread.OrderTypeRefusal(o.ErrorReason))
                {
                    MoneyMachineSymbolPositionClass typed = _moneyMachineSymbolPositions.ToList()
                        .FirstOrDefault(x => x != null && x.EntryPriceUpdated
                            && x.ShortPosition == o.Buy
                            && string.Equals(x.Symbol, o.Symbol, StringComparison.OrdinalIgnoreCase));
                    var held = _positions?.Find(o.Symbol, SessionAccount);
                    if (typed != null && held != null && 0m != held.Shares)
                    {
                        lock (_timoLimitOnly) { _timoLimitOnly.Add(o.Symbol); }
                        // Never sends more than is held: an order for 0 shares falls back to the
                        // held amount, for example 0 with 80 held sends 80.
                        decimal send = Math.Min(Math.Abs(o.Shares > 0m ? o.Shares : held.Shares), Math.Abs(held.Shares));
                        _journal.Write(_account, "TIGmo says: " + TimoBrokerSaid() +
                            " takes only limit orders on " + o.Symbol +
                            " - getting out with a limit through the market instead.");
                        PlaceOrder(o.Symbol, o.Buy, send);
                        continue;
                    }
                }
                // An entry the broker refused: an open, unfilled position of
                // ours on the order's side in that symbol.
                MoneyMachineSymbolPositionClass entry = _moneyMachineSymbolPositions.ToList()
                    .FirstOrDefault(x => x != null && x.Open
                        && !x.EntryPriceUpdated && x.ShortPosition != o.Buy
                        && string.Equals(x.Symbol, o.Symbol, StringComparison.OrdinalIgnoreCase));
                // An order-type refusal that matches no held exit comes down here and is tried as
                // a refused entry.
                if (entry == null) { continue; }   // not ours, or not an entry
                entry.Open = false;
                entry.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                _enteringSymbolPositions.RemoveAll(x => x == entry.Symbol);
                _enteringTradeWavePositions.RemoveAll(x => x != null && x.Symbol == entry.Symbol);
                _entryNotSeen.Remove(entry.Symbol);
                DateTime when = GuiEnvironment.GetNowInMarketTimeZone();
                // Only the first order-type refusal per symbol gets a limit retry; a second one is
                // treated as a plain refusal.
                if (TimoSpread.OrderTypeRefusal(o.ErrorReason) && _timoTypeRetried.Add(entry.Symbol))
                {
                    // Once per symbol: the next try goes out as a limit.
                    lock (_timoLimitOnly) { _timoLimitOnly.Add(entry.Symbol); }
                    _journal.Write(_account, "TIGmo says: " + TimoBrokerSaid() +
                        " takes only limit orders on " + entry.Symbol +
                        " - trying again with a limit at the ask.");
                    continue;
                }
                if (entry.ShortPosition)
                {
                    // Keyed by date, so the ban lapses when the day changes.
                    _timoNoShortToday[entry.Symbol] = when.Date;
                    // One line, the first time; further refusals stay quiet.
                    if (_timoRefusedSaid.Add(entry.Symbol))
                    {
                        _journal.Write(_account, "TIGmo says: " + TimoBrokerSaid() +
                            " won't let me short " + entry.Symbol +
                            " - I won't try shorting it again today, but I can still buy it.");
                    }
                }
                else
                {
                    // The back-off ends at the next midnight, so it covers the rest of the day.
                    _entryBackoff[entry.Symbol] = when.Date.AddDays(1);
                    if (_timoRefusedSaid.Add(entry.Symbol))
                    {
                        _journal.Write(_account, "TIGmo says: " + TimoBrokerSaid() +
                            " refused my order in " + entry.Symbol +
                            ", so I'm not in it. I'll leave " + entry.Symbol + " alone for the rest of the day.");
                    }
                }
                // Only a refused short adds to the misses, and only when no backup move is armed
                // or pending.
                if (entry.ShortPosition && _createShortPositions && _timoBigCapShorts == null
                    && !_timoBigCapAsked)
                {
                    TimoShortDidNotFill(entry.Symbol, refused: true);
                }
            }
        }

        private bool TimoLimitOnly(string symbol)
        {
            // Null or empty symbols are never limit-only.
            if (string.IsNullOrEmpty(symbol)) { return false; }
            // Read under the same lock every write runs under.
            lock (_timoLimitOnly) { return _timoLimitOnly.Contains(symbol); }
        }

        // The broker's name as the trader knows it.
        private string TimoBrokerSaid()
        {
            string name = null;
            try { name = _account?.Broker?.Name(); } catch (Exception ex) { ex.ToString(); }
            // Without a name, the broker is called "The broker".
            if (string.IsNullOrWhiteSpace(name)) { return "The broker"; }
            // Spaces and case are ignored, so "E Trade" and "mibevio" both come out as E*TRADE.
            return name.Replace(" ", "").Equals("MibeVio", StringComparison.OrdinalIgnoreCase)
                ? "E*TRADE" : name;
        }
        // TIGmo's list of drives running beside the main one: the title
        // shown for each, and the drive itself.
        internal List<KeyValuePair<string, EvvoTia.MoneyMachine.ArmedStrategy>> TimoFeeds()
        {
            // Works on a snapshot, so arming or disarming during the call does not break it.
            return _armed.ToList()
                .Where(a => a != null && TimoFeed.IsFed(a.Settings?.RuleName))
                .Select(a => new KeyValuePair<string, EvvoTia.MoneyMachine.ArmedStrategy>(
                    TimoFeed.TitleOf(a.Settings.RuleName), a))
                .ToList();
        }

        // Off the board and out of the saved set - the armed drive goes.
        internal void TimoRemoveFeed(EvvoTia.MoneyMachine.ArmedStrategy armed)
        {
            if (armed == null) { return; }
            string title = TimoFeed.TitleOf(armed.Settings?.RuleName);
            try
            {
                var settings = BrokeragePlusV2Settings.Instance;
                // The saved record is removed first, so even when the disarm fails the list is not
                // brought back after a restart.
                settings.TimoFeedsJson = TimoFeed.Remove(settings.TimoFeedsJson,
                    _account?.Name, armed.Settings?.Config, title);
                settings.Save();
            }
            catch (Exception ex) { ex.ToString(); }
            // And off the saved drives too.
            try
            {
                EvvoTia.MoneyMachine.ArmedWindows.RemoveArmed(armed);
            }
            catch (Exception ex) { ex.ToString(); }
            // The off line is written only when the drive was actually disarmed.
            if (Disarm(armed))
            {
                _journal.Write(_account, "TIGmo says: " + TimoFeed.OffLine(title));
            }
        }

        // The day's feeds, brought back after a restart - once per session.
        // Each saved list not already armed is armed on the window thread.
        private void TimoFeedRestorePass()
        {
            if (_timoFeedsRestored || !(_moneyMachineSettings?.TimoPacing ?? false)
                || _host == null) { return; }
            // Set before any list is armed, so a failed restore is not retried in this session.
            _timoFeedsRestored = true;
            foreach (var saved in TimoFeed.For(BrokeragePlusV2Settings.Instance.TimoFeedsJson,
                _account?.Name))
            {
                if (saved == null || string.IsNullOrWhiteSpace(saved.Config)) { continue; }
                // Matches by exact config, so a list already running is not armed twice.
                if (_armed.ToList().Any(a => a != null
                    && string.Equals(a.Settings?.Config, saved.Config, StringComparison.Ordinal)))
                {
                    continue;   // That one is already armed
                }
                MoneyMachineSettingsClass plan;
                try
                {
                    // A JSON round trip gives an independent copy of the main settings, so the
                    // changes below never touch the main drive.
                    plan = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(
                        JsonConvert.SerializeObject(_moneyMachineSettings));
                }
                catch (Exception ex) { ex.ToString(); continue; }
                plan.Config = saved.Config;
                plan.FilterCode = saved.Sort ?? "";
                plan.RuleName = "TIGmo + " + saved.Title;
                // Alerts, price alerts, the race and hedging are all off for restored lists.
                plan.UseAlertsForEntry = false;
                plan.UsePriceAlertsForEntry = false;
                plan.UseRaceForEntry = false;
                plan.TimoHedge = false;
                // Copied out so the queued call uses this loop's title.
                string title = saved.Title;
                _host.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Skipped when trading has stopped before the queued call runs.
                        if (!_autoTradingRunning) { return; }
                        string armMessage;
                        if (ArmNow(plan, null, out armMessage))
                        {
                            _journal.Write(_account, "TIGmo says: " + TimoFeed.WatchingLine(title));
                        }
                        else
                        {
                            _journal.Write(_account, "TIGmo: couldn't bring back your \"" + title
                                + "\" list - " + armMessage + ".");
                        }
                    }
                    catch (Exception ex) { ex.ToString(); }
                }));
            }
        }

        // TIGmo's way back from the backup list. The miss count is reset even
        // when no backup drive is armed.
        private void TimoBigCapShortsOff()
        {
            // Everything is reset before the disarm is queued, so a new miss right after starts
            // counting from zero.
            _timoShortMisses = 0;
            _timoBigCapAsked = false;
            var were = _timoBigCapShorts;
            _timoBigCapShorts = null;
            // With no backup drive armed, only the counters are reset.
            if (were == null) { return; }
            _host.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (Disarm(were))
                    {
                        _journal.Write(_account, "TIGmo says: " + TimoBackupList.BackLine(
                            _timoBackupName ?? "the backup list"));
                    }
                }
                catch (Exception ex) { ex.ToString(); }
            }));
        }
    }
}
