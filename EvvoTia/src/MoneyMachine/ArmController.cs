using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.GuiEnvironment;
using CyleNia.TIProGUI.RealTimeStockRace;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Arms a window's strategy on an account through the Money Machine, and disarms it again.
    /// </summary>
    internal static class ArmController
    {
        /// <summary>
        /// What goes into FilterCode when nothing sorts the data: the machine wants a column to rank positions
        /// by, and "Price" is the one every window has.
        /// </summary>
        internal const string NoRankColumn = "Price";
        /// <summary>The Ver2 settings as they are stored, or null before anything has been saved there.</summary>
        public static MoneyMachineSettingsClass Ver2Settings { get { return ReadVer2Settings(out string unreadable); } }

        /// <summary>
        /// As <see cref="Ver2Settings"/>, but says why when the stored text will not read as settings, so an
        /// unreadable store is not mistaken for no settings at all.
        /// </summary>
        public static MoneyMachineSettingsClass ReadVer2Settings(out string unreadable)
        {
            unreadable = null;
            string json = BrokeragePlusV2Settings.Instance.MmSettingsJson;
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                var settings = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(json);
                // Text that parses to nothing, such as the JSON literal null, deserializes to null
                // without throwing.
                if (settings == null)
                    unreadable = "they are stored as nothing";
                LegacyStop.Normalize(settings);
                TradeWavePlan.SwitchOffWhilePutAway(settings);
                return settings;
            }
            catch (Exception ex) { unreadable = ex.Message; return null; }
        }

        /// <summary>
        /// True when this strategy could not enter anything at all - and says what it is missing: a cap of no
        /// positions, no rank that qualifies, a TI Wave without an entry rule, or a position size of zero.
        /// </summary>
        private static bool CannotEnter(MoneyMachineSettingsClass strategy, out string why)
        {
            var missing = new List<string>();
            if (strategy.MaxSymbolPositions <= 0)
                missing.Add("it may hold no positions at once");
            // With TI Wave on, entries come from the wave rule, so a rank of zero is not by itself
            // a reason to refuse.
            if (strategy.EntrySymbolPositions <= 0 && !strategy.UseTradeWave)
                missing.Add("no rank qualifies to be entered");
            // The wave needs at least one of its two close-above rules, or it has no way in.
            if (strategy.UseTradeWave && !strategy.TradeWaveCloseAboveTop && !strategy.TradeWaveCloseAboveBottom)
                missing.Add("the TI Wave has no entry rule (In: close above Top or Bottom)");
            if (strategy.PositionSize <= 0)
                missing.Add("each position is zero " + (MMPositionSizing.WholeShares == strategy.PositionSizingMode ? "shares" : "dollars"));
            why = missing.Count == 0 ? null :
                "this would not enter anything: " + string.Join(", and ", missing) + " - the cap and the rank are on the Money Machine panel (the gear on this strip)";
            return missing.Count > 0;
        }

        /// <summary>
        /// Prepares the strategy for a window, without arming anything. Returns null, with the reason in
        /// <paramref name="refused" />, when a strategy cannot be made.
        /// </summary>
        public static MoneyMachineSettingsClass BuildStrategy(ArmableWindow source, MoneyMachineSettingsClass basis, decimal size, bool shares, string side, decimal stop, string stopCode, out string refused, int? most = null, int? rankTop = null, EntryOrder entry = null)
        {
            refused = null;
            // Top lists can be armed without a configuration; every other kind needs one.
            if (source?.Kind != SourceKind.TopList && string.IsNullOrWhiteSpace(source?.Config))
            {
                refused = "this window has no strategy yet";
                return null;
            }
            if (basis == null)
            {
                refused = "there are no Money Machine settings to run it with - set them up on the Money Machine panel first (the gear on this strip), because stops, exits and timing are not something a window can answer";
                return null;
            }
            MoneyMachineSettingsClass strategy;
            try
            {
                // Round-tripping through JSON gives a separate copy, so the changes below never
                // touch the saved settings passed in as basis.
                strategy = JsonConvert.DeserializeObject<MoneyMachineSettingsClass>(JsonConvert.SerializeObject(basis));
            }
            catch (Exception ex) { refused = "those settings could not be read: " + ex.Message; return null; }
            strategy.Config = source.Config ?? "";
            strategy.RuleName = source.Title + "[FAKE STRATEGY]";
            strategy.UseAlertsForEntry = SourceKind.Alerts == source.Kind;
            strategy.UsePriceAlertsForEntry = false;
            strategy.UseRaceForEntry = SourceKind.Race == source.Kind;
            // The cast truncates toward zero: a size of 10.9 becomes 10, and 0.5 becomes 0, which
            // CannotEnter then refuses as a zero position.
            strategy.PositionSize = (int)size;
            strategy.PositionSizingMode = shares ? MMPositionSizing.WholeShares : MMPositionSizing.Dollars;
            strategy.TradeDirection = side;
            strategy.ForcedPriceDropBufferPercent = stop;
            strategy.CustomStopFilterCode = stopCode ?? "";
            // The stop is capped after it is set from the window, so a window cannot ask for more
            // than the configured maximum stop percent.
            MoneyMachineStops.CapFor(strategy, BrokeragePlusV2Settings.Instance.MmMaxStopPercent);
            if (SourceKind.TopList == source.Kind)
            {
                // A top list ranks on its own sort column. Other kinds fall back to NoRankColumn
                // only when the saved settings name no column.
                strategy.FilterCode = source.SortWireName ?? "";
                // A configuration that wants a sort column and has none is refused rather than given one.
                if (strategy.Config.Contains("[FILTER_CODE]") && string.IsNullOrWhiteSpace(strategy.FilterCode))
                {
                    refused = "this list does not say what it is sorted on, and its configuration needs one - click a column header to sort it, then try again";
                    return null;
                }
            }
            else if (string.IsNullOrWhiteSpace(strategy.FilterCode))
                strategy.FilterCode = NoRankColumn;
            // Missing, zero or negative overrides leave the saved cap and rank in place.
            if (most.HasValue && most.Value > 0)
                strategy.MaxSymbolPositions = most.Value;
            if (rankTop.HasValue && rankTop.Value > 0)
                strategy.EntrySymbolPositions = rankTop.Value;
            if (entry != null)
            {
                if (entry.Smart)
                {
                    // Smart pricing takes its values from the Brokerage Plus ver2 settings, not
                    // from this entry order. Only PrePost is taken from it.
                    EvvoTia.BrokeragePlusV2.SmartEntryPricing.ApplyVer2(strategy, BrokeragePlusV2Settings.Instance);
                    strategy.FillPrePostMarket = entry.PrePost;
                    strategy.EntryOrderChosen = true;
                }
                else
                {
                    strategy.UseLimitEntries = entry.Limit;
                    strategy.SmartEntries = false;
                    strategy.EntryLimitOffset = entry.Offset;
                    strategy.EntryLimitOffsetIsPercent = entry.OffsetIsPercent;
                    strategy.EntryLimitActiveSeconds = entry.ActiveSeconds;
                    // Pre- and post-market fills are only asked for with limit entries; a market
                    // entry never gets them.
                    strategy.FillPrePostMarket = entry.Limit && entry.PrePost;
                    strategy.EntryOrderChosen = true;
                }
            }
            // With TimoPacing, the saved size, sizing mode, side, stop and position cap
            // replace whatever this window asked for. Entry pricing and rankTop are still kept.
            // This runs after them so it wins.
            if (basis.TimoPacing)
            {
                strategy.PositionSize = basis.PositionSize;
                strategy.PositionSizingMode = basis.PositionSizingMode;
                strategy.TradeDirection = basis.TradeDirection;
                strategy.ForcedPriceDropBufferPercent = basis.ForcedPriceDropBufferPercent;
                strategy.CustomStopFilterCode = basis.CustomStopFilterCode;
                strategy.MaxSymbolPositions = basis.MaxSymbolPositions;
                strategy.RuleName = "TIGmo + " + source.Title;
            }
            // Last, because whether there is anything to enter depends on everything set above.
            if (CannotEnter(strategy, out string notworking))
            {
                refused = notworking;
                return null;
            }
            return strategy;
        }

        /// <summary>
        /// The source a window's strategy will be watched through, or null when there is nothing to watch.
        /// </summary>
        public static IMoneyMachineAlertSource SourceFor(ArmableWindow source)
        {
            if (source.Alerts && source.Stream != null)
                return new WindowAlertSource(source.Stream, source.Title);
            return null;
        }

        /// <summary>
        /// Builds the strategy for a window, asks for confirmation and starts it on the account.
        /// Returns null when it is armed, otherwise the reason it is not.
        /// </summary>
        public static string Start(IWin32Window owner, ArmableWindow source, Account account, decimal size, bool shares, string side, decimal stop, string stopCode, int? most = null, int? rankTop = null, EntryOrder entry = null)
        {
            var basis = ReadVer2Settings(out string unreadable);
            // A store that holds text which will not parse is reported, rather than treated like
            // no settings. Empty storage gives a null basis with no reason, and BuildStrategy
            // refuses that.
            if (unreadable != null)
                return "the Money Machine settings in Brokerage Plus ver2 are there but could not be read (" + unreadable + ") - set them again there, because this will not guess at stops";
            var strategy = BuildStrategy(source, basis, size, shares, side, stop, stopCode, out string refused, most, rankTop, entry);
            if (strategy == null)
                return refused;
            strategy.UserAccountId = account.UserAccountId;
            strategy.BrokerInternalCode = account.Broker.InternalCode();
            // Any reason the guard returns ends the start before a dialog is shown.
            if (LiveStartGuard.Refuse(strategy, account) is string noLoss)
                return noLoss;
            if (!MmStartDialog.Ask(owner, Privacy.ShownPrivacyName(account) + " is ready when you are.", Opening(source, account, side),
                new[] { WhenInWords(strategy), SizeInWords(strategy, shares), StopInWords(strategy.CustomStopFilterCode, MoneyMachineStops.CapStopPercent(strategy.ForcedPriceDropBufferPercent, strategy.MaxStopPercent)) },
                LiveStartGuard.NoStopWarning(strategy) +
                "It places orders on this account on its own, with no further confirmation. You're in charge - start it, or leave it for later."))
                return "cancelled";
            // A second, separate confirmation follows the start dialog; declining either one gives
            // "cancelled".
            if (!LiveStartGuard.Confirm(owner, strategy, account))
                return "cancelled";
            // Through the engine - never constructed here.
            var race = SourceKind.Race == source.Kind ? source.Window as IMoneyMachineRace : null;
            // The session reads its alert source as it starts: the account's stopped session is
            // handed this window's stream first, so it does not start on the last window's.
            var engine = MoneyMachineEngineClass.Shared(GuiEnvironment.FindConnectionMaster(""));
            var stopped = engine.GetSessionByUserAccountID(strategy.UserAccountId, strategy.BrokerInternalCode);
            if (stopped != null && !stopped.AutoTradingRunning)
                stopped.AlertSource = SourceFor(source);
            string status = engine.StartMoneyMachineSession(strategy, new ArmWindowHost(source.Window), race, ArmSurface.Environment(), null);
            var session = ArmSurface.SessionFor(account);
            // A start that reports "armed" is taken to have just appended its arm, so the newest
            // entry in Armed is the one tied to this window.
            if ("armed" == status && session != null && session.Armed.Count > 0)
            {
                ArmedWindows.Add(source.Window, session, session.Armed[session.Armed.Count - 1], strategy);
                return null;
            }
            // The engine can give its own reason after this prefix; only the text after it is
            // shown.
            if (status != null && status.StartsWith("notarmed: "))
                return status.Substring("notarmed: ".Length);
            // Any other status counts as a start only when the account's session is actually
            // running; otherwise the status word is translated for the user.
            if (session == null || !session.AutoTradingRunning)
                return "it did not start: " + ArmController.StartStatusInWords(status);
            // Running without an "armed" report means the session was started rather than armed.
            // The first arm, if any, is recorded.
            ArmedWindows.Add(source.Window, session, session.Armed.Count > 0 ? session.Armed[0] : null, strategy);
            return null;
        }

        /// <summary>
        /// What a status word means when someone has to be told why nothing started.
        /// </summary>
        internal static string StartStatusInWords(string status)
        {
            switch (status)
            {
                case "noconfig": return "this window has no strategy for it to run";
                case "accountnotfound": return "that account could not be found";
                case "pendingstart": return "it is waiting for its start time";
                case "notstarted": return "the market is closed today, or that account is already running";
                case "started": return "the Money Machine reported a start, but nothing is running on that account";
                case "savesettings": return "the strategy had no column to rank on, which the Money Machine needs before it starts - a strip should never send one without it, so please report this";
                case "": case null: return "no reason was given";
                default: return status;
            }
        }

        /// <summary>The first line of the start confirmation: who is about to trade and, where a side is known, which way.</summary>
        private static string Opening(ArmableWindow source, Account account, string side)
        {
            string of = string.IsNullOrWhiteSpace(source?.Title) ? "" : ", hunting " + source.Title;
            if (string.Equals("Long", side, StringComparison.OrdinalIgnoreCase)) return "A long open on " + Privacy.ShownPrivacyName(account) + of + ".";
            if (string.Equals("Short", side, StringComparison.OrdinalIgnoreCase)) return "A short open on " + Privacy.ShownPrivacyName(account) + of + ".";
            return "An open on " + Privacy.ShownPrivacyName(account) + of + " - long or short as the strategy says.";
        }

        /// <summary>"9:30 to 11:00 this morning" - the window the Money Machine will actually be open, in words.</summary>
        private static string WhenInWords(MoneyMachineSettingsClass strategy)
        {
            DateTime? from = strategy?.StartTime, to = strategy?.EntryCutoffTime;
            // "h:mm" carries no AM or PM, so the end time decides whether it reads as morning or
            // afternoon. For example, 9:30 to 11:00 gives "this morning".
            if (from.HasValue && to.HasValue) return from.Value.ToString("h:mm") + " to " + to.Value.ToString("h:mm") + " " + HalfOfDay(to.Value);
            if (to.HasValue) return "Entering until " + to.Value.ToString("h:mm tt");
            if (from.HasValue) return "Entering from " + from.Value.ToString("h:mm tt");
            return "Entering from now until you stop it";
        }

        private static string HalfOfDay(DateTime when) => when.Hour >= 12 ? "this afternoon" : "this morning";

        /// <summary>"Up to 1 trade, 10 shares each" - both numbers the strategy will really use.</summary>
        private static string SizeInWords(MoneyMachineSettingsClass strategy, bool shares)
        {
            int most = strategy?.MaxSymbolPositions ?? 0;
            decimal each = strategy?.PositionSize ?? 0;
            // One position reads "1 trade". Dollar sizes use the current culture's currency format
            // with no cents, for example 5000 becomes "$5,000" under en-US.
            return "Up to " + most + (1 == most ? " trade, " : " trades, ")
                + (MMPositionSizing.WholeShares == strategy?.PositionSizingMode ? each.ToString("#,0") + " shares" : each.ToString("C0")) + " each";
        }

        /// <summary>
        /// The stop column's long description, found among the known filters; falls back to the code itself.
        /// </summary>
        private static string StopColumnName(string code)
        {
            // This code is named directly rather than looked up among the filters.
            if ("SmartStopD" == code) return "SmartStop";
            // Null entries in the filter list are skipped. When nothing matches, or the
            // description is blank, the raw code is shown.
            Filter filter = AlertConfigSummary.Filters.FirstOrDefault(f => null != f && f.InternalCode == code);
            if (null != filter && !string.IsNullOrWhiteSpace(filter.LongDescription))
                return filter.LongDescription;
            return code;
        }

        /// <summary>"SmartStop steps in if one turns", or none - the protective stop is what bounds what a shot can cost.</summary>
        private static string StopInWords(string stopCode, decimal stop)
        {
            if (!string.IsNullOrWhiteSpace(stopCode))
                return StopColumnName(stopCode) + " steps in if one turns";
            // A stop column takes precedence over the percent. A percent of zero or less is shown
            // as no stop, and "0.##" prints 2.50 as 2.5.
            return stop > 0 ? "A " + stop.ToString("0.##") + "% stop steps in if one turns" : "No protective stop";
        }

        /// <summary>
        /// Arms a copy of the session's saved strategy over a source. <paramref name="rankTop"/> overrides the
        /// rank when given.
        /// </summary>
        public static string Arm(ArmableWindow source, MoneyMachineSessionClass session, decimal size, bool shares, string side, decimal stop, string stopCode, int? rankTop = null)
        {
            var strategy = BuildStrategy(source, session.MoneyMachineSettings, size, shares, side, stop, stopCode, out string refused, rankTop: rankTop);
            if (strategy == null)
                return refused;
            // Live access is checked first; loss limits are consulted only when live access gives
            // no reason.
            string noLoss = MoneyMachineLiveAccess.Refuse(session.MoneyMachineSettings?.BrokerInternalCode)
                ?? MoneyMachineLossLimits.RefuseStart(strategy, session.MoneyMachineSettings?.BrokerInternalCode);
            if (noLoss != null)
                return noLoss;
            if (!session.ArmNow(strategy, SourceFor(source), out string errmsg))
                return errmsg;
            // Only paced top lists are saved as feeds, keyed by account name. A failure to save
            // does not undo the arm, which has already happened.
            if (strategy.TimoPacing && SourceKind.TopList == source.Kind)
            {
                try
                {
                    var settings = BrokeragePlusV2Settings.Instance;
                    settings.TimoFeedsJson = TimoFeed.Add(settings.TimoFeedsJson, session.Account?.Name,
                        new TimoFeed.Saved { Title = source.Title, Config = strategy.Config, Sort = strategy.FilterCode });
                    settings.Save();
                }
                catch (Exception) { }
            }
            // ArmNow has succeeded by here, and its new arm is taken to be the last one in Armed.
            ArmedWindows.Add(source.Window, session, session.Armed[session.Armed.Count - 1], strategy);
            return null;
        }

        /// <summary>
        /// Disarms a single arm and forgets it.
        /// </summary>
        public static void Disarm(ArmedWindows.Entry entry)
        {
            if (null == entry)
                return;
            // The feed is removed before the arm is disarmed. Removal matches on account and
            // configuration, and a failed save is ignored so the disarm still happens.
            if (TimoFeed.IsFed(entry.Strategy?.RuleName))
            {
                try
                {
                    var settings = BrokeragePlusV2Settings.Instance;
                    settings.TimoFeedsJson = TimoFeed.Remove(settings.TimoFeedsJson, entry.Session?.Account?.Name, entry.Strategy?.Config, null);
                    settings.Save();
                }
                catch (Exception) { }
            }
            entry.Session.Disarm(entry.Armed);
            // The window is forgotten only after its arm has been disarmed on the session.
            ArmedWindows.Remove(entry.Window);
        }

        /// <summary>
        /// How <see cref="ArmController.Start"/> places entries.
        /// </summary>
        public sealed class EntryOrder
        {
            /// <summary>False is a market order; True is limit orders.</summary>
            public bool Limit;
            /// <summary>True applies the smart entry pricing; False applies the limit settings below.</summary>
            public bool Smart;
            /// <summary>The limit offset of the entry.</summary>
            public decimal Offset;
            /// <summary>That offset is per cent rather than cents a share.</summary>
            public bool OffsetIsPercent;
            /// <summary>How long the entry order stays open.</summary>
            public int ActiveSeconds;
            /// <summary>The entry may also fill in the pre-market and the post-market.</summary>
            public bool PrePost;
        }
    }
}
