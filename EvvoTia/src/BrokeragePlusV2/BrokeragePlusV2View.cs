/*
 * Lets the chat assistant drive Money Machine sessions from the brokerage view. It can start a
 * one-stock plan in a chosen or SIM account, stop or hand over sessions, close SIM positions, and
 * build the account pickers. Most methods scan the shared static Register.Sessions list with
 * different filters: running, pending start, guard-only, or holding a Timo rule. Each filter
 * treats a missing register as an empty list. Account-facing methods read the view's Accounts
 * collection and the engine's brokers, and return plain sentences that callers show to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Returns a reply sentence rather than throwing. It picks an account, builds a plan,
        /// refuses if a Timo rule already runs there, then launches. Account choice: the driving
        /// session's account is reused when no other name is asked for and its broker is up.
        /// Otherwise it falls back to a SIM account by name. For example, with accountName null and
        /// nothing driving, the first visible paper account is used. A named SIM account that is
        /// missing yields null and the "can't trade" reply.
        /// </summary>
        internal string TimoTradeThisStart(string symbol, string accountName = null, int sizeDollars = 0, MmEntryMode mode = MmEntryMode.Black, bool timoPicksSide = false)
        {
            // Cleared first so any early return leaves TimoStartedIn null; it is set only once an
            // account is found.
            TimoStartedIn = null;
            MoneyMachineSessionClass driving = TimoSession();
            string drivingIn = driving?.Account?.Name;
            AccountRowViewModel account = null;
            if (!string.IsNullOrEmpty(drivingIn) && (string.IsNullOrEmpty(accountName) || accountName == drivingIn))
                account = Accounts.FirstOrDefault(a => a?.Model?.Broker != null && a.Name == drivingIn && BrokerUp(a.Model.Broker));
            if (account == null)
                account = TimoSimAccount(accountName, false);
            if (account == null)
            {
                if (!string.IsNullOrEmpty(accountName))
                    return "I can't trade " + symbol + " in " + TimoAccountLabel(accountName) + " right now - is it connected?";
                return "I need a SIM account to drive in, and SIM hasn't connected yet. Give it a few seconds and press Auto Trade again.";
            }
            TimoStartedIn = account.Name;
            bool live = MoneyMachineLossLimits.IsLive(account.Model.Broker.InternalCode());
            MoneyMachineSettingsClass plan;
            try
            {
                // Any ArgumentException from plan building is reported as having no stock, so
                // other plan errors are not told apart here.
                plan = TimoFullAuto.OneStockPlan(symbol, TimoStyle.Excitement);
            }
            catch (ArgumentException)
            {
                return "I need a stock on the chart to trade.";
            }
            TimoFullAuto.ApplyEntryMode(plan, mode);
            if (live)
                SmartEntryPricing.ApplyVer2(plan, "Market", 0m, false, 0, false, 0.06m, 0.5m, 10, 2m, false);
            // Zero or a negative size keeps the plan's own PositionSize.
            if (sizeDollars > 0)
                plan.PositionSize = sizeDollars;
            if (timoPicksSide)
            {
                MarketMomentum momentum = MomentumFeed.Latest;
                // Momentum counts only if it is real and under five minutes old. For example, data
                // received six minutes ago makes fresh false, so the side is "Long" whatever the
                // percentages. TimoTideSide is set either way.
                bool fresh = momentum != null && !momentum.Sample && (DateTime.Now - momentum.Received).TotalMinutes < 5;
                plan.TimoTideSide = true;
                plan.TradeDirection = fresh && TimoTide.StartShort(momentum.Session?.BullishPercent, momentum.Last15m?.BullishPercent, momentum.Last5m?.BullishPercent)
                    ? "Short"
                    : "Long";
            }
            string code = account.Model.Broker.InternalCode();
            // SameRule treats any two Timo rules as equal, so a different Timo rule already
            // running in this account and broker also lands here. No launch happens on this
            // branch.
            if (TimoAlreadyDriving(account.UserAccountId, code, plan.RuleName))
            {
                MoneyMachineSessionClass running = (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                    .FirstOrDefault(x => x?.MoneyMachineSettings != null && x.AutoTradingRunning
                        && x.MoneyMachineSettings.UserAccountId == account.UserAccountId
                        && x.MoneyMachineSettings.BrokerInternalCode == code);
                // Symbol match ignores case, so "aapl" finds an AAPL rider.
                TimoStatus.Rider rider = running?.TimoRiders()?.FirstOrDefault(r => string.Equals(r?.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
                if (rider != null)
                    return "I'm already in " + symbol + " in " + TimoAccountLabel(account.Name) + " - " + rider.Shares.ToString("N0") + " shares. Stop me from the Money Machine row.";
                if (!TimoAddWatch.IsNow(symbol))
                    return "I'm not holding " + symbol + " right now - I'll get back in when my setup comes.";
                // This reply depends only on TimoAddWatch.IsNow; nothing is launched here.
                return "Back in " + symbol + " now, in " + TimoAccountLabel(account.Name) + " (" + TimoAccountSwitch.Tag(live) + ") - I'm not holding it, so I'm getting in again.";
            }
            // Stamped before launch so the session lookups below, and TimoAlreadyDriving later,
            // can match on account id and broker code.
            plan.UserAccountId = account.UserAccountId;
            plan.BrokerInternalCode = code;
            string result = LaunchMoneyMachine(plan, account, new List<MoneyMachineSettingsClass>());
            // For the "armed" result, the first running session in the same account and broker
            // gets room for one more symbol.
            if (result == "armed")
            {
                MoneyMachineSessionClass armed = (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                    .FirstOrDefault(x => x?.MoneyMachineSettings != null && x.AutoTradingRunning
                        && x.MoneyMachineSettings.UserAccountId == account.UserAccountId
                        && x.MoneyMachineSettings.BrokerInternalCode == code);
                if (armed != null)
                    armed.MoneyMachineSettings.MaxSymbolPositions += 1;
            }
            // Only these three result codes count as success; every other code goes through
            // Explain.
            if (result == "started" || result == "pendingstart" || result == "armed")
                return "I'm on " + symbol + " in " + TimoAccountLabel(account.Name) + " (" + TimoAccountSwitch.Tag(live) + "), $" + plan.PositionSize.ToString("N0") + ". Watch it on the chart - my stop and profit legs are drawn there.";
            return "I didn't start: " + Explain(result);
        }

        /// <summary>
        /// Returns the local clock time of today's open plus DrainWidth minutes, but only while
        /// market time is still before it. Non-trading days, times at or after it, and any
        /// exception all give null. The gap is measured in market time and added to local now. For
        /// example, a 1h40m gap gives local now plus 1h40m.
        /// </summary>
        internal static DateTime? TimoOpenLocalIfBefore()
        {
            try
            {
                if (!CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenToday())
                    return null;
                DateTime now = CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                DateTime open = now.Date.AddHours(9).AddMinutes(DrainWidth);
                if (now >= open)
                    return null;
                return CyleNia.TIProGUI.GuiEnvironment.GetNowInLocalTimeZone() + (open - now);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds a session waiting for its start that is not yet running, matched by account name.
        /// An empty name returns null instead of matching sessions with no account.
        /// </summary>
        internal static MoneyMachineSessionClass PendingOn(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
                return null;
            return (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .FirstOrDefault(s => s != null && !s.AutoTradingRunning && s.PendingStart && accountName == s.Account?.Name);
        }

        internal static bool AnyPendingStart()
        {
            return (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .Any(s => s != null && !s.AutoTradingRunning && s.PendingStart);
        }

        /// <summary>
        /// An empty name falls back to TimoSession. A named account accepts any running session
        /// there that may drive or was chosen live. Unlike TimoSession, it does not skip guard-only
        /// sessions and does not require a Timo rule.
        /// </summary>
        internal static MoneyMachineSessionClass SessionOn(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
                return TimoSession();
            return (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .FirstOrDefault(s => s != null && s.AutoTradingRunning && accountName == s.Account?.Name
                    && (TimoFullAuto.MayDrive(s.MoneyMachineSettings) || s.TimoLiveByChoice));
        }

        /// <summary>
        /// Lists paper accounts with a broker that are not hidden. Empty names are dropped and
        /// duplicates collapse to one entry.
        /// </summary>
        internal List<string> TimoSimAccountNames()
        {
            return Accounts
                .Where(a => a?.Model?.Broker != null && TimoFullAuto.IsPaper(a.Model.Broker.InternalCode()) && !TimoAccountSwitch.Hidden(a.Name))
                .Select(a => a.Name)
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Uses the same SIM filter as TimoSimAccountNames. An empty name gives the first SIM. An
        /// unknown name gives null unless firstWhenMissing is true, in which case it also gives the
        /// first SIM.
        /// </summary>
        private AccountRowViewModel TimoSimAccount(string name, bool firstWhenMissing = false)
        {
            List<AccountRowViewModel> sims = Accounts
                .Where(a => a?.Model?.Broker != null && TimoFullAuto.IsPaper(a.Model.Broker.InternalCode()) && !TimoAccountSwitch.Hidden(a.Name))
                .ToList();
            if (string.IsNullOrEmpty(name))
                return sims.FirstOrDefault();
            AccountRowViewModel found = sims.FirstOrDefault(a => a.Name == name);
            if (found == null)
            {
                if (!firstWhenMissing)
                    return null;
                found = sims.FirstOrDefault();
            }
            return found;
        }

        /// <summary>
        /// Account name of the latest TimoTradeThisStart, or null if that call found no account.
        /// </summary>
        internal string TimoStartedIn { get; private set; }

        /// <summary>
        /// Looks for an undisposed Robot among the open WinForms forms.
        /// </summary>
        internal static bool TimoClassicOpen()
        {
            return System.Windows.Forms.Application.OpenForms.OfType<Robot>().Any(f => !f.IsDisposed);
        }

        /// <summary>
        /// Any exception reading settings becomes null, which IsLastLive then receives as the last
        /// live account.
        /// </summary>
        private static string LastLiveAccount()
        {
            try
            {
                return BrokeragePlusV2Settings.Instance.TimoLastLiveAccount;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first qualifying session in register order, skipping stopped and guard-only
        /// ones. A session that may not drive and was not chosen live still counts if it is pacing
        /// and its account is the last live one. A session qualifies if it paces or carries a Timo
        /// rule, either directly or in any armed strategy.
        /// </summary>
        internal static MoneyMachineSessionClass TimoSession()
        {
            foreach (MoneyMachineSessionClass session in Register?.Sessions ?? new List<MoneyMachineSessionClass>())
            {
                MoneyMachineSettingsClass settings = session?.MoneyMachineSettings;
                if (settings == null || !session.AutoTradingRunning || session.TimoGuardOnly)
                    continue;
                if (!TimoFullAuto.MayDrive(settings) && !session.TimoLiveByChoice)
                {
                    if (!settings.TimoPacing)
                        continue;
                    if (!TimoLiveSafety.IsLastLive(session.Account?.Name, LastLiveAccount()))
                        continue;
                }
                if (settings.TimoPacing || IsTimoRule(settings.RuleName))
                    return session;
                if (session.Armed != null
                    && session.Armed.Any((EvvoTia.MoneyMachine.ArmedStrategy a) => a?.Settings?.TimoPacing == true || IsTimoRule(a?.Settings?.RuleName)))
                    return session;
            }
            return null;
        }

        /// <summary>
        /// Collects the symbol of each one-stock armed strategy. Duplicates are kept, and a null
        /// session gives an empty list.
        /// </summary>
        internal static List<string> TimoPicks(MoneyMachineSessionClass session)
        {
            List<string> picks = new List<string>();
            if (session?.Armed == null)
                return picks;
            foreach (EvvoTia.MoneyMachine.ArmedStrategy armed in session.Armed)
            {
                if (armed?.Settings != null && MmOneStock.IsOneStock(armed.Settings))
                {
                    string symbol = MmOneStock.SymbolOf(armed.Settings);
                    if (!string.IsNullOrEmpty(symbol))
                        picks.Add(symbol);
                }
            }
            return picks;
        }

        private static bool IsTimoRule(string rule)
        {
            return TimoLineup.IsTimoRule(rule);
        }

        /// <summary>
        /// Snapshots the account's non-flat positions with a symbol. HasStop means any working stop
        /// exists. Guarded means one of those stops carries the guard order reference. An exception
        /// stops the scan and returns whatever was collected so far.
        /// </summary>
        internal static List<CalrarelExitRules.Open> TimoOpenIn(string accountName)
        {
            List<CalrarelExitRules.Open> open = new List<CalrarelExitRules.Open>();
            if (string.IsNullOrEmpty(accountName))
                return open;
            try
            {
                BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
                foreach (Position position in engine?.AllPositions() ?? new List<Position>())
                {
                    if (position.Shares == 0 || string.IsNullOrEmpty(position.Symbol))
                        continue;
                    if (position.Account?.Name != accountName)
                        continue;
                    List<TradeOrder> stops = engine.WorkingStops(position);
                    open.Add(new CalrarelExitRules.Open
                    {
                        Symbol = position.Symbol,
                        Shares = position.Shares,
                        HasStop = stops.Count > 0,
                        Guarded = stops.Any(o => o.OrderReference == "TIGmo Guard")
                    });
                }
            }
            catch (Exception)
            {
            }
            return open;
        }

        /// <summary>
        /// Today's exit states and overnight pickups are keyed by the market-time date formatted
        /// year-month-day, not the local date.
        /// </summary>
        internal static List<CalrarelExitRules.Open> TimoMineIn(string accountName)
        {
            return TimoLiveSafety.Mine(
                TimoOpenIn(accountName),
                EvvoTia.MoneyMachine.TimoPlayLog.ExitStatesToday(accountName),
                TimoSwing.ToPickUp(BrokeragePlusV2Settings.Instance.TimoOvernight, accountName,
                    CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone().ToString("yyyy-MM-dd")));
        }

        /// <summary>
        /// Checks in order: engine and name, then no live positions, then market open. A live
        /// position blocks everything, even when the market is closed. When nothing is open, a
        /// closed market still returns the closed-market reply.
        /// </summary>
        internal static string TimoCloseAllIn(string accountName)
        {
            BrokeragePlusV2Engine engine = BrokeragePlusV2Engine.Existing;
            if (engine == null || string.IsNullOrEmpty(accountName))
                return "SIM isn't connected yet - nothing was closed.";
            List<Position> positions = engine.AllPositions()
                .Where(p => p.Shares != 0 && p.Account?.Name == accountName)
                .ToList();
            if (positions.Any(p => !SessionIsSim(p.Account)))
                return TimoAccountLabel(accountName) + " is a live account - I close SIM only.";
            if (!CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())
                return "The market's closed, so a market order can't fill. They're still open - close them at the open, or with limit orders.";
            foreach (Position position in positions)
                engine.ApplyRapidPositionAction(position, -100d, CyleNia.TIProGUI.TradeOrderSource.MoneyMachine);
            if (positions.Count != 0)
                return "Closing " + string.Join(", ", positions.Select(p => p.Symbol)) + " at the market.";
            return "Nothing was open.";
        }

        /// <summary>
        /// An account or broker that is null counts as SIM; otherwise only the "PAP" code does.
        /// </summary>
        private static bool SessionIsSim(Account account)
        {
            return account?.Broker == null || account.Broker.InternalCode() == "PAP";
        }

        /// <summary>
        /// true maps to Close and false maps to Keep; Protect is reachable only through the rule
        /// overload.
        /// </summary>
        internal string TimoStop(bool cancelAll)
        {
            return TimoStop(cancelAll ? CalrarelExitRules.WhenIStop.Close : CalrarelExitRules.WhenIStop.Keep);
        }

        /// <summary>
        /// Stops the driving session plus every guard-only session, adding the driver once by
        /// reference. Returns null-free text even when nothing is driving.
        /// </summary>
        internal string TimoStop(CalrarelExitRules.WhenIStop rule)
        {
            MoneyMachineSessionClass driving = TimoSession();
            if (driving == null)
                return "TIGmo isn't driving.";
            List<MoneyMachineSessionClass> sessions = new List<MoneyMachineSessionClass> { driving };
            sessions.AddRange(TimoGuarding().Where(s => !ReferenceEquals(s, driving)));
            // Counts are taken before the loop so the reply describes what existed at the moment
            // of stopping. Guard stops are counted only for Protect.
            int orders = sessions.Sum(s => s.WorkingEntryCount);
            int positions = sessions.Sum(s => s.HeldPositionCount);
            int guarded = rule == CalrarelExitRules.WhenIStop.Protect ? sessions.Sum(s => s.TimoGuardCount) : 0;
            bool flatten = CalrarelExitRules.FlattenWhenStopped(rule);
            foreach (MoneyMachineSessionClass session in sessions)
            {
                // Keep leaves working orders in place and cancels the guard stops, so the
                // positions are handed back unprotected, as the Keep reply says.
                if (rule == CalrarelExitRules.WhenIStop.Keep)
                {
                    session.KeepWorkingOrdersOnStop = true;
                    session.TimoCancelGuards();
                }
                session.SetAllOpenPositionsToExit(flatten);
                session.StopAutoTrading(false);
            }
            RefreshMoneyMachine();
            if (rule == CalrarelExitRules.WhenIStop.Protect)
            {
                string left;
                // Example: 3 positions with 2 guarded gives "3 positions stay open; 2 of them have
                // my stop at the broker. Check the rest."
                if (positions == 0)
                    left = "Nothing is open.";
                else
                    left = Plural(positions, "position") + (positions == 1 ? " stays" : " stay") + " open"
                        + (guarded >= positions
                            ? " with my stop" + (positions == 1 ? "" : "s") + " at the broker - they work even with TI Pro closed."
                            : guarded > 0
                                ? "; " + guarded + " of them " + (guarded == 1 ? "has" : "have") + " my stop at the broker. Check the rest."
                                : ". My stops at the broker go out during market hours - check the Stop column.");
                return "TIGmo is off. " + (orders > 0 ? "I canceled " + Plural(orders, "open order") + ". " : "") + left;
            }
            if (rule == CalrarelExitRules.WhenIStop.Close)
                return "TIGmo is off. I canceled " + Plural(orders, "open order") + " and closed " + Plural(positions, "position") + ".";
            return "TIGmo is off. " + Plural(orders, "open order") + " and " + Plural(positions, "position") + " are yours now - nothing of mine is watching them, so set your own stops.";
        }

        /// <summary>
        /// Only a session still waiting for its start is affected. Stopping its timer cancels the
        /// start, and the tuple's flag tells whether anything was waiting.
        /// </summary>
        internal Tuple<bool, string> TimoCancelStart(string accountName)
        {
            MoneyMachineSessionClass pending = PendingOn(accountName);
            if (pending == null)
                return Tuple.Create(false, "TIGmo isn't waiting for the open.");
            pending.StopAutoTradingTimer();
            RefreshMoneyMachine();
            return Tuple.Create(true, "I won't start at the open in " + TimoAccountLabel(accountName) + ". Nothing had started, so nothing was closed or changed. Turn on starts me again.");
        }

        /// <summary>
        /// Example: Plural(1, "order") gives "1 order", and Plural(0, "order") gives "0 orders".
        /// </summary>
        private static string Plural(int n, string what)
        {
            return n + " " + what + (n == 1 ? "" : "s");
        }

        /// <summary>
        /// Sorts the rows into three groups. Live rows get a refusal. Closed SIM rows remember only
        /// the first symbol. Open SIM rows are taken over at once when a session runs in their
        /// account, or wait otherwise.
        /// </summary>
        internal void TimoSend(List<PositionRowViewModel> rows)
        {
            string classicWords = TimoFullAuto.ClassicOpenWords(TimoClassicOpen());
            if (classicWords != null)
            {
                EvvoTia.MoneyMachine.TimoCard.Tell(null, "Not yet.", classicWords);
                return;
            }
            List<string> replies = new List<string>();
            List<PositionRowViewModel> waiting = new List<PositionRowViewModel>();
            string closedSymbol = null;
            foreach (PositionRowViewModel row in rows ?? new List<PositionRowViewModel>())
            {
                if (row == null || string.IsNullOrEmpty(row.Symbol))
                    continue;
                if (!row.IsSim)
                    replies.Add(row.Symbol + " is in " + row.ShownAccountName + ", a live account - I drive SIM only for now.");
                else if (!row.IsOpen)
                    closedSymbol = closedSymbol ?? row.Symbol;
                else
                {
                    MoneyMachineSessionClass running = RunningIn(row.AccountName);
                    if (running != null)
                        replies.Add(running.TimoTakeOver(row.Symbol));
                    else
                        waiting.Add(row);
                }
            }
            // A single takeover reply gets the short title; any mix or count above one uses the
            // generic one.
            if (replies.Count > 0)
                EvvoTia.MoneyMachine.TimoCard.Tell(null,
                    replies.Count == 1 && replies[0].StartsWith("TIGmo took over") ? "It's mine now." : "Sent to TIGmo",
                    string.Join("\n\n", replies));
            // A closed row's symbol is charted only when no rows wait, because waiting rows take
            // the chart below.
            if (closedSymbol != null && waiting.Count == 0)
                CyleNia.TIProGUI.ChartV2.Host.TimoChart.TradeThis?.Invoke(closedSymbol, null);
            // Opens the first waiting symbol, then polls once a second for a running session in
            // that first row's account. All waiting rows are taken over by that one session, and
            // their replies are not shown.
            if (waiting.Count > 0)
            {
                CyleNia.TIProGUI.ChartV2.Host.TimoChart.TradeThis?.Invoke(waiting[0].Symbol, null);
                int tries = 0;
                DispatcherTimer poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                poll.Tick += (s, e) =>
                {
                    tries++;
                    MoneyMachineSessionClass running = RunningIn(waiting[0].AccountName);
                    // Keeps polling up to 30 ticks. If tries reaches 30 with no session, the timer
                    // stops and nothing is taken over.
                    if (running == null && tries < 30)
                        return;
                    poll.Stop();
                    if (running == null)
                        return;
                    foreach (PositionRowViewModel row in waiting)
                        running.TimoTakeOver(row.Symbol);
                };
                poll.Start();
            }
        }

        /// <summary>
        /// Any running session in the account qualifies, Timo rule or not; a null name matches
        /// sessions whose account name is null.
        /// </summary>
        private static MoneyMachineSessionClass RunningIn(string accountName)
        {
            return (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .FirstOrDefault(s => s != null && s.AutoTradingRunning && accountName == s.Account?.Name);
        }

        /// <summary>
        /// Builds a fresh wrapped tooltip each time it opens. An empty story sets Handled, which
        /// keeps the tooltip from showing.
        /// </summary>
        private void PositionRow_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            string story = (row?.DataContext as PositionRowViewModel)?.Story();
            if (string.IsNullOrEmpty(story))
            {
                e.Handled = true;
                return;
            }
            TextBlock text = new TextBlock
            {
                Text = story,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 380,
                FontSize = 12.5,
                LineHeight = BarFloor
            };
            row.ToolTip = new ToolTip { Content = text, Padding = new Thickness(10, 8, 10, 8) };
        }

        private bool TimoAlreadyDriving(int userAccountId, string code)
        {
            return TimoAlreadyDriving(userAccountId, code, "TIGmo Full Auto: Momentum");
        }

        /// <summary>
        /// Matches running sessions on account id and broker code. The wanted rule is then checked
        /// against the session's own rule and each armed strategy's rule.
        /// </summary>
        private bool TimoAlreadyDriving(int userAccountId, string code, string ruleName)
        {
            foreach (MoneyMachineSessionClass session in Register?.Sessions ?? new List<MoneyMachineSessionClass>())
            {
                if (session?.MoneyMachineSettings == null || !session.AutoTradingRunning
                    || session.MoneyMachineSettings.UserAccountId != userAccountId
                    || session.MoneyMachineSettings.BrokerInternalCode != code)
                    continue;
                if (SameRule(ruleName, session.MoneyMachineSettings.RuleName))
                    return true;
                if (session.Armed != null
                    && session.Armed.Any((EvvoTia.MoneyMachine.ArmedStrategy a) => SameRule(ruleName, a?.Settings?.RuleName)))
                    return true;
            }
            return false;
        }

        private static bool SameRule(string wanted, string rule)
        {
            // Two Timo rules always count as the same, so any running Timo rule blocks another;
            // plain equality also matches two nulls.
            return wanted == rule || (TimoLineup.IsTimoRule(wanted) && TimoLineup.IsTimoRule(rule));
        }

        internal static MoneyMachineSessionClass TimoGuardingIn(string accountName)
        {
            return TimoGuarding().FirstOrDefault(s => accountName == s.Account?.Name);
        }

        /// <summary>
        /// Guard-only running sessions; TimoStop and TimoGuardingIn both draw on this list.
        /// </summary>
        internal static List<MoneyMachineSessionClass> TimoGuarding()
        {
            return (Register?.Sessions ?? new List<MoneyMachineSessionClass>())
                .Where(s => s?.MoneyMachineSettings != null && s.AutoTradingRunning && s.TimoGuardOnly)
                .ToList();
        }

        /// <summary>
        /// Offers connected, unhidden, permitted accounts first, marking the driving one and those
        /// with a guard. Live brokers that are not connected are added as connect-only entries. A
        /// broker scan exception keeps the account choices already built.
        /// </summary>
        internal List<TimoAccountSwitch.Choice> TimoAccountChoices()
        {
            string current = TimoSession()?.Account?.Name;
            List<TimoAccountSwitch.Choice> choices = Accounts
                .Where(a => a?.Model?.Broker != null && !string.IsNullOrEmpty(a.Name) && BrokerUp(a.Model.Broker)
                    && !TimoAccountSwitch.Hidden(a.Name) && MoneyMachineLiveAccess.Offer(a.Model))
                .Select(a => new TimoAccountSwitch.Choice
                {
                    Name = a.Name,
                    Display = TimoAccountLabel(a.Name),
                    Live = MoneyMachineLossLimits.IsLive(a.Model.Broker.InternalCode()),
                    Current = a.Name == current,
                    Guarding = TimoGuardingIn(a.Name) != null
                })
                .ToList();
            try
            {
                foreach (IBroker broker in BrokeragePlusV2Engine.Existing?.AllBrokers ?? new List<IBroker>())
                {
                    string code = broker?.InternalCode();
                    if (!string.IsNullOrEmpty(code) && MoneyMachineLossLimits.IsLive(code) && !broker.IsConnected() && MoneyMachineLiveAccess.Offer(code))
                        choices.Add(new TimoAccountSwitch.Choice { Name = broker.Name(), Live = true, ConnectBroker = code });
                }
            }
            catch (Exception)
            {
            }
            return TimoAccountSwitch.Order(choices);
        }

        /// <summary>
        /// Display is the masked name for hidden accounts, the label for live ones, and null for
        /// visible SIM accounts. One try covers both loops, so an exception keeps only the options
        /// gathered before it.
        /// </summary>
        internal List<TimoStart.Option> TimoStartChoices()
        {
            List<TimoStart.Option> options = new List<TimoStart.Option>();
            try
            {
                foreach (AccountRowViewModel account in Accounts.Where(a => a?.Model?.Broker != null && !string.IsNullOrEmpty(a.Name)
                    && BrokerUp(a.Model.Broker) && MoneyMachineLiveAccess.Offer(a.Model)))
                {
                    string code = account.Model.Broker.InternalCode();
                    bool live = MoneyMachineLossLimits.IsLive(code);
                    bool hidden = Privacy.IsNameHidden(account.Model);
                    options.Add(new TimoStart.Option
                    {
                        Name = account.Name,
                        Display = hidden ? MmAccountShown(account.Name) : live ? TimoAccountLabel(account.Name) : null,
                        Live = live,
                        Broker = code,
                        Hidden = hidden
                    });
                }
                foreach (IBroker broker in BrokeragePlusV2Engine.Existing?.AllBrokers ?? new List<IBroker>())
                {
                    string code = broker?.InternalCode();
                    if (!string.IsNullOrEmpty(code) && MoneyMachineLossLimits.IsLive(code) && !broker.IsConnected() && MoneyMachineLiveAccess.Offer(code))
                        options.Add(new TimoStart.Option { Name = broker.Name(), Live = true, Broker = code, Connect = true });
                }
            }
            catch (Exception)
            {
            }
            return TimoStart.ForCard(options);
        }
    }
}
