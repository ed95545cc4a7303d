/*
 * Sends a strategy built from an OddsMaker test to a Money Machine session or to TIGmo, and offers
 * the account list for picking where it goes. ListAccounts connects simulated trading, waits for
 * it, then builds the picker list along with the saved defaults in words. Start reads the saved
 * settings and builds a strategy from the alert config, then lays the tested entry window and
 * exits over it. It then either arms a session already running on the account, waits on a
 * one-minute Windows Forms timer while the market is closed, or starts through the Brokerage Plus
 * view. Each outcome reaches the caller only through Finish, which calls the launch's Done
 * callback. The Waiting map is shared state: it holds at most one pending timer per account name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.GuiEnvironment;
using CyleNia.TIProGUI.OddsMakerV2;

namespace EvvoTia.MoneyMachine
{
    // Hands an OddsMaker strategy to the Money Machine. The user picks the account and the size in the
    // OddsMaker; the entry window, the exits and the direction come from the strategy.
    public static class OddsMakerToMoneyMachine
    {
        // The accounts the OddsMaker's picker offers, simulated first, with the Money Machine's defaults in words.
        // The simulated account is connected first, so the list is read once it is there.
        public static void ListAccounts(IConnectionMaster connectionMaster, Action<OmMmAccounts> done)
        {
            // Without a callback there is nowhere to deliver the list, so nothing is connected
            // either.
            if (done == null) return;
            var engine = BrokeragePlusV2Engine.Shared(connectionMaster);
            engine.ConnectSimulatedTrading();
            // All the work runs inside the wait callback, and any exception there becomes
            // list.Error, so done is still called with a list.
            OddsMakerSimLaunch.WaitForSim(engine, () =>
            {
                var list = new OmMmAccounts();
                try
                {
                    // Accounts the live-access check refuses are dropped; the rest sort with
                    // simulated ones first (key 0 before 1), then by name ignoring case, so a sim
                    // "zeta" comes before "Alpha" and "beta".
                    var accounts = Connected(engine).Where(a => MoneyMachineLiveAccess.Offer(a))
                        .OrderBy(a => StrategyOrderGateway.IsSimAccount(a) ? 0 : 1)
                        .ThenBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase);
                    foreach (var account in accounts)
                        list.Accounts.Add(new OmMmAccount { Name = account.Name, Display = Privacy.ShownName(account), IsSim = StrategyOrderGateway.IsSimAccount(account), Running = ArmSurface.SessionFor(account) != null });
                    OmMmAccounts.PickDefault(list.Accounts, "TI Paper Trading");
                    var settings = ArmController.ReadVer2Settings(out var readError);
                    // A read error wins over everything else; settings that are absent without an
                    // error only set NoDefaults, so the picker can ask for defaults.
                    if (readError != null) list.Error = "Your Money Machine settings could not be read (" + readError + "). Set them again in Brokerage Plus › Money Machine.";
                    else if (settings == null) list.NoDefaults = true;
                    else
                    {
                        list.SizeWords = SizeWords(settings);
                        list.ExitWords = ExitWords(settings);
                        list.Current = new OmMmDefaults { Dollars = settings.PositionSizingMode == MMPositionSizing.Dollars, Size = settings.PositionSize, MaxAtOnce = settings.MaxSymbolPositions };
                        // Current is filled even when the size or the count is zero or less, so
                        // the saved values can be shown while NoDefaults asks for new ones.
                        if (settings.PositionSize <= 0 || settings.MaxSymbolPositions <= 0) list.NoDefaults = true;
                    }
                    // The no-account message is set only when no earlier error is set, so a
                    // settings error is not overwritten.
                    if (list.Accounts.Count == 0 && list.Error == null)
                        list.Error = "No trading account is connected yet. Open Brokerage Plus and connect one (TI Paper Trading needs no setup).";
                }
                catch (Exception ex) { list.Error = "Could not list the accounts: " + ex.Message; }
                done(list);
            });
        }

        /// <summary>
        /// Sends a launch from the OddsMaker: checks the saved settings and the account, builds the
        /// strategy and picks a way to run it, reporting each outcome through Finish.
        /// </summary>
        public static void Start(IConnectionMaster connectionMaster, OmMmLaunch launch, Action showWindow)
        {
            if (launch == null) return;
            // The TIGmo path skips the account and saved-settings checks below; it has its own.
            if (launch.ToTimo) { StartWithTimo(launch); return; }
            try
            {
                var settings = ArmController.ReadVer2Settings(out var readError);
                if (readError != null) { Finish(launch, false, false, "Your Money Machine settings could not be read (" + readError + ").", null); return; }
                if (settings == null) { Finish(launch, false, false, "Set up your Money Machine defaults first: Brokerage Plus › Money Machine.", null); return; }
                // The picked account is matched by exact, case-sensitive name among accounts that
                // are connected now, so one that disconnected after picking is refused.
                var account = Connected(BrokeragePlusV2Engine.Shared(connectionMaster)).FirstOrDefault(a => a.Name == launch.AccountName);
                if (account == null) { Finish(launch, false, false, "The account " + Privacy.ShownName(launch.AccountName) + " is not connected.", null); return; }
                var exits = launch.Exits ?? new OmMmExits();
                // The size and the shares flag come from the saved settings, the direction from
                // the exits, and a blank launch name becomes a fixed title.
                var strategy = ArmController.BuildStrategy(new ArmableWindow { Title = string.IsNullOrWhiteSpace(launch.Name) ? "OddsMaker strategy" : launch.Name, Config = launch.AlertConfig, Kind = SourceKind.Alerts },
                    settings, settings.PositionSize, settings.PositionSizingMode == MMPositionSizing.Shares,
                    exits.Long ? "Long" : "Short", settings.ForcedPriceDropBufferPercent, settings.CustomStopFilterCode, out var problem);
                if (strategy == null) { Finish(launch, false, false, "The Money Machine can't take it: " + problem + ".", null); return; }
                // A null filter code is stored as an empty string.
                if (strategy.FilterCode == null) strategy.FilterCode = "";
                // Applied after BuildStrategy, so the tested entry window and exits override what
                // was derived from the settings.
                Apply(strategy, exits);
                strategy.UserAccountId = account.UserAccountId;
                strategy.BrokerInternalCode = account.Broker.InternalCode();
                // A Money Machine already running on this account takes the strategy as it is.
                var existing = ArmSurface.SessionFor(account);
                // A running session takes the strategy straight away, even with the market closed,
                // because this branch returns before the market check.
                if (existing != null)
                {
                    BrokeragePlusV2View.SeedEntrySettings(strategy);
                    showWindow?.Invoke();
                    BrokeragePlusV2View.Existing?.ShowMoneyMachineSettings();
                    if (existing.ArmNow(strategy, null, out var armProblem)) Finish(launch, true, false, "Sent: it joined the Money Machine running on " + Privacy.ShownName(account) + ".", null);
                    else Finish(launch, false, false, "The Money Machine on " + Privacy.ShownName(account) + " can't take it: " + armProblem + ".", null);
                    return;
                }
                // With the market closed it waits for the next open.
                if (MarketClosedNow()) { Schedule(connectionMaster, launch, showWindow, account.Name); return; }
                showWindow?.Invoke();
                var view = BrokeragePlusV2View.Existing;
                // The view can still be missing if showWindow did not create it.
                if (view == null) { Finish(launch, false, false, "Brokerage Plus did not open.", null); return; }
                var result = view.StartMoneyMachineFromOddsMaker(strategy, out var started);
                // The view answers "started" or "pendingstart"; any other answer reports the
                // view's own text through started. A pending start shows StartTime as, for
                // example, "9:45 AM".
                if ("started" == result) Finish(launch, true, false, "Sent: the Money Machine is trading it on " + Privacy.ShownName(account) + ".", null);
                else if ("pendingstart" == result) Finish(launch, true, true, "Sent: the Money Machine starts it on " + Privacy.ShownName(account) + " at " + strategy.StartTime.Value.ToString("h:mm tt", CultureInfo.CurrentCulture) + ".", null);
                else Finish(launch, false, false, "The Money Machine on " + Privacy.ShownName(account) + " " + started, null);
            }
            catch (Exception ex) { Finish(launch, false, false, "Could not send it: " + ex.Message, null); }
        }

        // Saves the size, in dollars or in shares, and the count at once as the Money Machine's defaults;
        // null when saved, else what went wrong.
        public static string SaveDefaults(OmMmDefaults defaults)
        {
            // A null request and a request that fails its own Problem check are both turned away
            // before any settings are read or written.
            if (defaults == null) return "Nothing to save.";
            var problem = defaults.Problem();
            if (problem != null) return problem;
            try
            {
                // The read error is ignored; when nothing can be read, a fresh settings object is
                // used, and the saved JSON then holds that object's other values.
                var settings = ArmController.ReadVer2Settings(out _) ?? new MoneyMachineSettingsClass();
                settings.PositionSizingMode = defaults.Dollars ? MMPositionSizing.Dollars : MMPositionSizing.Shares;
                settings.PositionSize = defaults.Size;
                settings.MaxSymbolPositions = defaults.MaxAtOnce;
                // The entry count follows the count at once.
                if (settings.EntrySymbolPositions < defaults.MaxAtOnce) settings.EntrySymbolPositions = defaults.MaxAtOnce;
                // The whole settings object is stored as JSON, saved, and then reloaded by an open
                // Brokerage Plus view so that it does not keep the older copy.
                BrokeragePlusV2Settings.Instance.MmSettingsJson = JsonConvert.SerializeObject(settings);
                BrokeragePlusV2Settings.Instance.Save();
                BrokeragePlusV2View.Existing?.ReloadMoneyMachineSettings();
                return null;
            }
            catch (Exception ex) { return "Could not save them: " + ex.Message; }
        }

        /// <summary>
        /// Closed means there is no session today, or the current time is at or past today's close;
        /// before the open on a trading day this returns false.
        /// </summary>
        static bool MarketClosedNow()
        {
            if (!GuiEnvironment.IsMarketOpenToday()) return true;
            var now = GuiEnvironment.GetNowInMarketTimeZone();
            return ServerFormats.Now >= GuiEnvironment.GetMarketCloseLocalTime(now);
        }

        /// <summary>
        /// After the close on a trading day the open is looked up for the next date, otherwise for
        /// the current moment; it is shown as a short weekday and time such as "Tue 9:30 AM".
        /// </summary>
        static string NextOpenWords()
        {
            var now = GuiEnvironment.GetNowInMarketTimeZone();
            var open = GuiEnvironment.GetMarketOpenLocalTime(GuiEnvironment.IsMarketOpenToday() ? now.Date.AddDays(1) : now);
            return open.ToString("ddd h:mm tt", CultureInfo.CurrentCulture);
        }

        // One pending wait per account.
        static readonly Dictionary<string, Timer> Waiting = new Dictionary<string, Timer>();

        static void Schedule(IConnectionMaster connectionMaster, OmMmLaunch launch, Action showWindow, string accountName)
        {
            // A new wait replaces an earlier one for the same account, so only the latest launch
            // for that account is started at the open.
            if (Waiting.TryGetValue(accountName, out var previous)) { previous.Stop(); previous.Dispose(); Waiting.Remove(accountName); }
            // 60000 ms is one minute between checks.
            var timer = new Timer { Interval = 60000 };
            timer.Tick += (s, e) =>
            {
                // Checks again every minute; the first tick with the market open hands it over.
                if (MarketClosedNow()) return;
                // The entry is cleared before Start runs, so the account has no stale timer while
                // the launch is handled again.
                timer.Stop(); timer.Dispose(); Waiting.Remove(accountName);
                // Start repeats every check with the same launch, so changes to the settings or
                // the account since scheduling are picked up, and the launch's Done is called a
                // second time.
                Start(connectionMaster, launch, showWindow);
            };
            Waiting[accountName] = timer;
            timer.Start();
            // The entry is removed only if it is still this timer, so cancelling an older launch
            // cannot drop a newer wait for the account.
            Action cancel = () => { timer.Stop(); timer.Dispose(); if (Waiting.TryGetValue(accountName, out var running) && running == timer) Waiting.Remove(accountName); };
            Finish(launch, true, true, "Scheduled: the market is closed, so it starts on " + Privacy.ShownName(accountName) + " at the next open (" + NextOpenWords() + "). Keep TI Pro running until then.", cancel);
        }

        // The entry window is the OddsMaker's own when it has one. With the tested exits ticked, the tested
        // exits and stop replace the Money Machine's trailing stop, profit steps and time-decay exit.
        internal static void Apply(MoneyMachineSettingsClass strategy, OmMmExits exits)
        {
            var open = GuiEnvironment.GetMarketOpenLocalTime(null);
            Apply(strategy, exits, open, BrokeragePlusV2Settings.Instance.MmMaxStopPercent);
        }

        /// <summary>
        /// The entry window is set only when its end minute is after its start minute; otherwise
        /// the strategy keeps the times it was built with.
        /// </summary>
        public static void Apply(MoneyMachineSettingsClass strategy, OmMmExits exits, DateTime open, decimal maxStopPercent)
        {
            if (exits.EntryEndMinutes > exits.EntryStartMinutes)
            {
                strategy.StartTime = exits.EntryStart(open);
                strategy.EntryCutoffTime = exits.EntryEnd(open);
            }
            // Without tested exits, only the entry window is changed.
            if (!exits.AsTested) return;
            strategy.TestedExitAfterMinutes = exits.ExitAfterMinutes;
            strategy.TestedExitMinutesBeforeClose = exits.ExitMinutesBeforeClose;
            // With no target, the gain exit is 0.
            strategy.TestedExitAtGainPercent = exits.TargetPercent.HasValue ? (decimal)exits.TargetPercent.Value : 0;
            // Stop precedence: no stop, then a percent stop, then a stop filter; when none is
            // given, the stop from the settings stays.
            if (exits.NoStop)
            {
                strategy.ForcedPriceDropBufferPercent = 0;
                strategy.CustomStopFilterCode = "";
            }
            else if (exits.StopPercent.HasValue)
            {
                strategy.ForcedPriceDropBufferPercent = (decimal)exits.StopPercent.Value;
                strategy.CustomStopFilterCode = "";
            }
            else if (!string.IsNullOrEmpty(exits.StopFilter))
            {
                // A stop filter leaves the percent buffer from the settings in place.
                strategy.CustomStopFilterCode = exits.StopFilter;
            }
            // no stop instruction: the Money Machine's own stop settings, already in the settings
            strategy.UseTrailingStop = false;
            strategy.TrailingStopFromStop = false;
            strategy.ProfitTakeGainPercent1 = strategy.ProfitTakeGainPercent2 = strategy.ProfitTakeGainPercent3 = 0;
            strategy.ProfitTakeSizePercent1 = strategy.ProfitTakeSizePercent2 = strategy.ProfitTakeSizePercent3 = 0;
            strategy.TimeDecayExitAfterMinutes = 0;
            // The stop cap is applied last, after the stop has been chosen.
            MoneyMachineStops.CapFor(strategy, maxStopPercent);
        }

        // What TIGmo says when it adds the strategy to its lineup.
        public static string TimoAddLine(string person, string name, bool isLong, string hours, int trades, double profitFactor, bool testedExits)
        {
            return (string.IsNullOrWhiteSpace(person) ? "OK" : person.Trim()) + ", I'm adding '" + name + "' to my lineup, " + (isLong ? "buying" : "shorting") +
                (string.IsNullOrEmpty(hours) ? "" : ", " + hours) +
                (trades > 0 ? ", from the OddsMaker's " + trades.ToString("N0", CultureInfo.InvariantCulture) + " trades" : "") +
                (profitFactor > 0 && !double.IsInfinity(profitFactor) ? ", profit factor " + profitFactor.ToString("0.00", CultureInfo.InvariantCulture) : "") +
                (testedExits ? " - with the exits it was tested with." : " - with my own exits: my stop, profit steps and trail.");
        }
        /// <summary>
        /// Adds the strategy to a running TIGmo session; the session's account must have the broker
        /// code "PAP", and others are refused.
        /// </summary>
        static void StartWithTimo(OmMmLaunch launch)
        {
            try
            {
                var session = BrokeragePlusV2View.TimoSession();
                if (session == null || !session.AutoTradingRunning || session.MoneyMachineSettings == null)
                { Finish(launch, false, false, "Turn TIGmo on first, then send it: it joins TIGmo's lineup.", null); return; }
                var account = session.Account;
                if (account?.Broker == null || "PAP" != account.Broker.InternalCode())
                { Finish(launch, false, false, "TIGmo takes OddsMaker strategies in SIM for now. Switch TIGmo to a SIM account, then send it.", null); return; }
                var exits = launch.Exits ?? new OmMmExits();
                // Tested exits start from the Money Machine's settings, else from a copy of TIGmo's own.
                MoneyMachineSettingsClass settings;
                // Tested exits are laid over the saved Money Machine settings. Otherwise a JSON
                // round trip copies TIGmo's settings, so building the strategy does not change the
                // session's own object.
                if (exits.AsTested)
                {
                    settings = ArmController.ReadVer2Settings(out var readError);
                    if (settings == null)
                    { Finish(launch, false, false, "Your Money Machine settings could not be read" + (readError != null ? " (" + readError + ")" : "") + ".", null); return; }
                }
                else settings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(JsonConvert.SerializeObject(session.MoneyMachineSettings));
                var window = new ArmableWindow { Title = string.IsNullOrWhiteSpace(launch.Name) ? "OddsMaker strategy" : launch.Name, Config = launch.AlertConfig, Kind = SourceKind.Alerts };
                var strategy = ArmController.BuildStrategy(window,
                    settings, (decimal)session.MoneyMachineSettings.PositionSize, false,
                    exits.Long ? "Long" : "Short", settings.ForcedPriceDropBufferPercent, settings.CustomStopFilterCode, out var problem);
                if (strategy == null) { Finish(launch, false, false, "TIGmo can't take it: " + problem + ".", null); return; }
                if (strategy.FilterCode == null) strategy.FilterCode = "";
                Apply(strategy, exits);
                // TIGmo trades its own size.
                strategy.PositionSize = session.MoneyMachineSettings.PositionSize;
                strategy.TimoPacing = true;
                strategy.UserAccountId = account.UserAccountId;
                strategy.BrokerInternalCode = account.Broker.InternalCode();
                if (!session.ArmNow(strategy, null, out var armProblem))
                { Finish(launch, false, false, "TIGmo can't take it: " + armProblem + ".", null); return; }
                // TIGmo announces the strategy only after arming has succeeded; the hours come
                // from the entry window measured from today's open.
                session.TimoSay(TimoAddLine(TimoPerson.Name, window.Title, exits.Long, exits.EntryWords(GuiEnvironment.GetMarketOpenLocalTime(null)), launch.Trades, launch.ProfitFactor, exits.AsTested));
                Finish(launch, true, false, "Sent: TIGmo added it to its lineup in " + Privacy.ShownName(account) + ".", null);
            }
            catch (Exception ex) { Finish(launch, false, false, "Could not send it to TIGmo: " + ex.Message, null); }
        }

        // The accounts whose broker is connected.
        static List<Account> Connected(BrokeragePlusV2Engine engine)
        {
            // Null accounts and accounts whose broker is not connected are skipped; the result is
            // a new list.
            return engine.AccountsList.Where(a => a?.Broker != null && a.Broker.IsConnected()).ToList();
        }

        // The Money Machine's settings in words, for the window's line.
        static string SizeWords(MoneyMachineSettingsClass s)
        {
            // For example, shares mode with 100 gives "100 shares", and dollars mode with 5000
            // gives "$5,000" in a US culture.
            var many = s.PositionSizingMode == MMPositionSizing.Shares ? s.PositionSize.ToString("N0", CultureInfo.CurrentCulture) + " shares" : "$" + s.PositionSize.ToString("N0", CultureInfo.CurrentCulture);
            // One at once gives "Up to 1 trade at once, $5,000 each"; any other count uses
            // "trades".
            return "Up to " + s.MaxSymbolPositions + (1 == s.MaxSymbolPositions ? " trade" : " trades") + " at once, " + many + " each";
        }

        // The Money Machine's exits in words: the stops, the profit steps and the out-before-the-close.
        static string ExitWords(MoneyMachineSettingsClass s)
        {
            var words = new List<string>();
            // A custom stop filter wins over the percent buffer; "SmartStopD" is shown as
            // "SmartStop".
            if (!string.IsNullOrWhiteSpace(s.CustomStopFilterCode)) words.Add((s.CustomStopFilterCode == "SmartStopD" ? "SmartStop" : s.CustomStopFilterCode) + " stop");
            else if (s.ForcedPriceDropBufferPercent > 0) words.Add(s.ForcedPriceDropBufferPercent.ToString("0.##", CultureInfo.CurrentCulture) + "% stop");
            else words.Add("no stop");
            if (s.UseTrailingStop) words.Add("trailing stop");
            var steps = new List<string>();
            // Zero profit steps are dropped, so steps of 3, 0 and 6 with a 2.5 percent stop and a
            // trail read "2.5% stop · trailing stop · profit takes at 3%, 6% · out before the
            // close".
            foreach (var p in new[] { s.ProfitTakeGainPercent1, s.ProfitTakeGainPercent2, s.ProfitTakeGainPercent3 })
                if (p > 0) steps.Add(p.ToString("0.##", CultureInfo.CurrentCulture) + "%");
            if (steps.Count > 0) words.Add("profit takes at " + string.Join(", ", steps));
            // This part is added whatever the settings say.
            words.Add("out before the close");
            return string.Join(" · ", words);
        }

        /// <summary>
        /// This is the only way a result reaches the caller; a launch without Done gets none, and
        /// launch itself must not be null.
        /// </summary>
        static void Finish(OmMmLaunch launch, bool sent, bool pending, string message, Action cancel = null)
        {
            launch.Done?.Invoke(new OmMmLaunchResult { Sent = sent, Pending = pending, Message = message, Cancel = cancel });
        }
    }
}
