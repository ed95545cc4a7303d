/*
 * Paces automatic entries and holds the fixed numbers and wording for a full-auto momentum plan. A
 * TimoPacer is built from TimoPacing knobs and a start time. Decide answers each candidate entry
 * by checking, in turn, an opening wait, the position cap, a slot ramp, a wave limit and spacing.
 * Callers record each sent entry with Entered and undo an unsent one with NotSent, because the
 * wave, spacing and quiet checks read only that recorded history. TimoFullAuto turns one of two
 * TimoStyleNumbers presets into MoneyMachineSettingsClass plans, finds the running session allowed
 * to drive automatically, and builds the labels and greetings shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia.MoneyMachine;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Pacing knobs read by TimoPacer. The defaults equal the Smart preset's pacing numbers, plus a
    /// 10-minute open wait. A zero or negative spacing, wave size, wave length, ramp step or open
    /// wait turns off that check.
    /// </summary>
    public sealed class TimoPacing
    {
        /// <summary>
        /// Seconds added after the open wait ends; a negative value counts as zero. It has no
        /// effect when OpenWaitMinutes is not positive, because OpenWaitEnds then returns null.
        /// </summary>
        public int StartOffsetSeconds { get; set; }
        public int SpacingSeconds { get; set; } = 45;
        public int WaveSize { get; set; } = 2;
        public int WaveMinutes { get; set; } = 5;
        public int StartSlots { get; set; } = 2;
        public int MoreSlotEveryMinutes { get; set; } = 5;
        public int OpenWaitMinutes { get; set; } = 10;
    }

    /// <summary>
    /// Result of Decide: whether to enter, a user-facing reason, and when a retry could succeed.
    /// NextChance is null when no time can be given, as with a full book.
    /// </summary>
    public struct TimoDecision
    {
        public bool MayEnter;
        public string Why;
        public DateTime? NextChance;

        public static TimoDecision Go()
        {
            // Why is an empty string rather than null, and NextChance stays null.
            return new TimoDecision { MayEnter = true, Why = "" };
        }

        public static TimoDecision Wait(string why, DateTime? next)
        {
            return new TimoDecision { MayEnter = false, Why = why, NextChance = next };
        }
    }

    public sealed class TimoPacer
    {
        readonly TimoPacing _pacing;
        readonly DateTime _start;
        /// <summary>
        /// Recorded entry times in call order, not necessarily time order. Entered trims old ones,
        /// so this is recent history only, not the whole session.
        /// </summary>
        readonly List<DateTime> _entries = new List<DateTime>();
        /// <summary>
        /// Entries recorded minus those undone by NotSent. It is never trimmed, so EntryCount can
        /// exceed the number of times left in _entries.
        /// </summary>
        int _entryCount;
        /// <summary>
        /// Latest recorded entry, which QuietLine uses to measure idle time; null means it measures
        /// from _start instead.
        /// </summary>
        DateTime? _lastEntry;
        /// <summary>
        /// When QuietLine last produced a message. Entered clears it so the next idle stretch may
        /// speak as soon as it is long enough.
        /// </summary>
        DateTime? _lastQuietSaid;

        public TimoPacer(TimoPacing pacing, DateTime start)
        {
            // A null pacing falls back to the defaults of TimoPacing.
            _pacing = pacing ?? new TimoPacing();
            _start = start;
        }

        public int EntryCount { get { return _entryCount; } }

        /// <summary>
        /// Slots grow by one every MoreSlotEveryMinutes from the ramp start, beginning at
        /// StartSlots (at least 1) and capped at maxPositions. Example: start 2, every 5 minutes,
        /// 12 minutes in gives 2 + 2 = 4. A nonpositive step returns the full maxPositions at once.
        /// </summary>
        public int SlotsAllowed(DateTime now, int maxPositions)
        {
            // Checked before the step test, so a negative cap returns 0 instead of being returned
            // as is.
            if (maxPositions <= 0)
                return 0;
            if (_pacing.MoreSlotEveryMinutes <= 0)
                return maxPositions;
            // Minutes before the ramp start clamp to 0, so no extra slots are added early. Floor
            // adds a slot only when a full step completes: 14.9 minutes with a 5-minute step gives
            // 2.
            int extraSlots = (int)Math.Floor(Math.Max(0, (now - RampStart(now)).TotalMinutes) / _pacing.MoreSlotEveryMinutes);
            // Max(1, StartSlots) keeps at least one slot even when StartSlots is 0 or negative;
            // Min then caps the result at maxPositions.
            return Math.Min(maxPositions, Math.Max(1, _pacing.StartSlots) + extraSlots);
        }

        /// <summary>
        /// Time of day when the open wait ends: 9:30 plus OpenWaitMinutes plus the start offset, on
        /// now's date. Null when there is no wait.
        /// </summary>
        public DateTime? OpenWaitEnds(DateTime now)
        {
            if (_pacing.OpenWaitMinutes <= 0)
                return null;
            // Uses now's own date and a fixed 9:30 open on any day of the week. Example: a
            // 10-minute wait with a 30-second offset ends at 9:40:30.
            DateTime open = now.Date.AddHours(9).AddMinutes(30 + _pacing.OpenWaitMinutes);
            return open.AddSeconds(Math.Max(0, _pacing.StartOffsetSeconds));
        }

        /// <summary>
        /// A pacer started before the open wait ends ramps from the wait's end once that time has
        /// passed; otherwise it ramps from its own start time.
        /// </summary>
        DateTime RampStart(DateTime now)
        {
            DateTime? open = OpenWaitEnds(now);
            // Example: a pacer started at 9:00 with the wait ending at 9:40 counts from 9:40, so
            // at 9:50 with a 5-minute step it has StartSlots + 2. A pacer started at 10:15 counts
            // from 10:15.
            return open != null && _start < open.Value && now >= open.Value ? open.Value : _start;
        }

        /// <summary>
        /// Checks run in order: open wait, full book, slot ramp, wave limit, spacing. The first one
        /// that blocks gives the reason and the next time to try.
        /// </summary>
        public TimoDecision Decide(DateTime now, int committed, int maxPositions, int floor = 0)
        {
            DateTime? open = OpenWaitEnds(now);
            DateTime marketOpen = now.Date.AddHours(9).AddMinutes(30);
            // Blocks only between 9:30 and the wait's end. Before 9:30 this check passes and the
            // later checks still run.
            if (open != null && now >= marketOpen && now < open.Value)
                return TimoDecision.Wait(string.Format("getting a feel for the open - I start after the first {0} minutes", _pacing.OpenWaitMinutes), open);
            // No next time is given, since only a drop in committed can free a slot and the pacer
            // does not track exits.
            if (committed >= maxPositions)
                return TimoDecision.Wait(string.Format("all {0} positions are taken", maxPositions), null);

            // Below the floor, the slot ramp is lifted to the floor and the wave check is skipped,
            // so the book can fill to the floor quickly.
            bool belowFloor = committed < Math.Min(floor, maxPositions);
            int slotsAllowed = SlotsAllowed(now, maxPositions);
            // With the default floor of 0, belowFloor is false for any nonnegative committed.
            // Example: floor 4, max 7, committed 2, ramp 3 gives 4 slots, so the entry passes the
            // slot check.
            if (belowFloor)
                slotsAllowed = Math.Max(slotsAllowed, Math.Min(floor, maxPositions));
            // Cannot fire below the floor, because slotsAllowed was lifted above committed. It
            // also cannot fire with a nonpositive ramp step, because SlotsAllowed then returned
            // maxPositions and the full-book check already caught that case.
            if (committed >= slotsAllowed)
            {
                DateTime rampStart = RampStart(now);
                // Next slot time is the ramp start plus one step per slot past StartSlots.
                // Example: start 2, 3 slots allowed, 5-minute step gives ramp start + 10 minutes.
                DateTime nextSlot = rampStart.AddMinutes(_pacing.MoreSlotEveryMinutes * (slotsAllowed - Math.Max(1, _pacing.StartSlots) + 1));
                // The message reports slotsAllowed, not committed, as the number open so far.
                return TimoDecision.Wait(string.Format("working in slowly - {0} of {1} positions open so far", slotsAllowed, maxPositions), nextSlot);
            }

            if (!belowFloor && _pacing.WaveSize > 0 && _pacing.WaveMinutes > 0)
            {
                DateTime windowStart = now.AddMinutes(-_pacing.WaveMinutes);
                // Only entries strictly after the window start count. The list is sorted because
                // stored times follow call order, and the wave index below needs time order.
                List<DateTime> recent = _entries.Where(t => t > windowStart).OrderBy(t => t).ToList();
                if (recent.Count >= _pacing.WaveSize)
                {
                    // The wave clears once the oldest of the last WaveSize entries leaves the
                    // window. Example: size 2, entries at 10:01 and 10:03, 5 minutes gives 10:08.
                    DateTime windowOpens = recent[recent.Count - _pacing.WaveSize];
                    DateTime next = windowOpens.AddMinutes(_pacing.WaveMinutes);
                    // The reported count can exceed WaveSize when more entries than that fall
                    // inside the window.
                    return TimoDecision.Wait(string.Format("{0} entries in the last {1} minutes - letting them settle", recent.Count, _pacing.WaveMinutes), next);
                }
            }

            if (_pacing.SpacingSeconds > 0 && _entries.Count > 0)
            {
                // Max rather than the last element, since stored times need not be in order.
                // Spacing still applies below the floor.
                DateTime lastAny = _entries.Max();
                DateTime next = lastAny.AddSeconds(_pacing.SpacingSeconds);
                if (now < next)
                    return TimoDecision.Wait(string.Format("spacing entries {0} seconds apart", _pacing.SpacingSeconds), next);
            }

            return TimoDecision.Go();
        }

        /// <summary>
        /// Returns an idle message at most once every quietMinutes, and only after that long
        /// without an entry. Otherwise it returns null.
        /// </summary>
        public string QuietLine(DateTime now, int namesOnList, int unfilled, int quietMinutes = 10)
        {
            // A nonpositive quietMinutes turns quiet messages off entirely.
            if (quietMinutes <= 0)
                return null;
            // With no entry yet, idle time runs from the pacer's start. The same happens after
            // NotSent removes the only stored entry.
            DateTime since = _lastEntry ?? _start;
            double idle = (now - since).TotalMinutes;
            // Example: quietMinutes 10 and the last entry at 10:00. At 10:07 this returns null; at
            // 10:12 it says 12 minutes and records 10:12, so the next message comes no earlier
            // than 10:22.
            if (idle < quietMinutes)
                return null;
            if (_lastQuietSaid != null && (now - _lastQuietSaid.Value).TotalMinutes < quietMinutes)
                return null;

            _lastQuietSaid = now;
            // Reasons are checked in order: an empty list wins even when unfilled is positive,
            // then unfilled orders, then the general case.
            string why = namesOnList <= 0
                ? "the list is empty - nothing meets it right now"
                : unfilled > 0
                    ? unfilled + (1 == unfilled ? " entry" : " entries") + " didn't fill"
                    : "the list has " + namesOnList + (1 == namesOnList ? " name" : " names") + " but none got through";
            // The cast truncates, so 12.9 idle minutes is shown as 12.
            return "I haven't gotten into anything for " + (int)idle + " minutes - " + why + ".";
        }

        /// <summary>
        /// Undoes the record of an entry whose order was not sent; the latest match is removed. An
        /// unknown time is ignored.
        /// </summary>
        public void NotSent(DateTime enteredAt)
        {
            // Matches the exact DateTime value, so the caller must pass the same time it gave to
            // Entered. An entry already trimmed by Entered is not found, and _entryCount stays
            // unchanged.
            int at = _entries.LastIndexOf(enteredAt);
            if (at < 0)
                return;
            _entries.RemoveAt(at);
            _entryCount = Math.Max(0, _entryCount - 1);
            // The last stored element is the latest by call order. With none left, QuietLine
            // measures from the pacer's start again.
            _lastEntry = _entries.Count > 0 ? _entries[_entries.Count - 1] : (DateTime?)null;
        }

        /// <summary>
        /// Records an entry at now. Clearing _lastQuietSaid means the next quiet message waits only
        /// for a fresh idle stretch, not for the old message's interval.
        /// </summary>
        public void Entered(DateTime now)
        {
            _entries.Add(now);
            _entryCount++;
            _lastEntry = now;
            _lastQuietSaid = null;
            // Keeps twice the wave window of history, at least 2 minutes, which is more than the
            // wave check ever reads.
            DateTime keep = now.AddMinutes(-Math.Max(1, _pacing.WaveMinutes) * 2);
            _entries.RemoveAll(t => t < keep);
        }
    }

    /// <summary>
    /// Preset numbers for one style. MomentumPlan copies them into settings, and Greeting and
    /// AtOnceLabel quote some of them, so changing a value changes both the plan and the wording.
    /// </summary>
    public sealed class TimoStyleNumbers
    {
        public TimoStyle Style;
        public string EntryOrderType;
        public int StartSlots;
        public int MoreSlotEveryMinutes;
        public int WaveSize;
        public int WaveMinutes;
        public int SpacingSeconds;
        public int MaxPositions;
        public int EntryRank;
        public decimal MaxLossPerTrade;
        public decimal DailyLossCheck;
        public decimal DailyLossHardStop;
        public int StallMinutes;
        public decimal ComebackPercent;
    }

    /// <summary>
    /// The two presets are single shared objects with writable fields, so a change to one is seen
    /// by every later call here.
    /// </summary>
    public static class TimoFullAuto
    {
        /// <summary>
        /// DrivingPaperSession also compares a session's rule name against this value to recognize
        /// full-auto plans, so changing it changes which sessions are found.
        /// </summary>
        public const string RuleName = "TIGmo Full Auto: Momentum";
        public const string RankCode = "PUp15";
        public const string MomentumConfig =
            "form=1&sort=Max[FILTER_CODE]&MinFCP=5&MinRV=1.5&MinTV=500000&MinPrice=1&MaxPrice=50" +
            "&XN=on&X_NYSE=on&X_AMEX=on&X_ARCA=on&WN=TIGmo+Full+Auto+-+Momentum" +
            "&show0=D_Symbol&show1=Price&show2=FCP&show3=PUp15&show4=TV&show5=RV&show6=&col_ver=1&count=25";

        /// <summary>
        /// Dollar amount per position, used as PositionSize under fixed-dollar sizing.
        /// </summary>
        public const int SizeDollars = 1000;

        /// <summary>
        /// A picked value of 0 means use the style's default maximum.
        /// </summary>
        public static int MaxAtOnce(int picked, TimoStyle style)
        {
            // Example: picked 0 with Smart gives 7; picked 10 gives 10 for either style.
            return picked > 0 ? picked : Numbers(style).MaxPositions;
        }

        public static void ApplyAtOnce(MoneyMachineSettingsClass s, int picked, TimoStyle style)
        {
            // A pick of 0 leaves the settings untouched, matching MaxAtOnce, where 0 means the
            // style's own maximum.
            if (s == null || picked <= 0)
                return;
            s.MaxSymbolPositions = picked;
            // Start slots stay between 1 and the picked maximum, so the ramp cannot begin above
            // the cap.
            s.TimoStartSlots = Math.Min(Math.Max(1, s.TimoStartSlots), picked);
        }

        public static string AtOnceLabel(int picked)
        {
            // For 0, the label quotes both presets' maximums, 17 and 7 with the current numbers.
            // Excitement is paired with SIM because StyleFor gives Smart only to live accounts.
            return picked > 0 ? picked + " at once" : "TIGmo's pick (" + Excitement.MaxPositions + " SIM, " + Smart.MaxPositions + " live)";
        }

        public static readonly TimoStyleNumbers Excitement = new TimoStyleNumbers
        {
            Style = TimoStyle.Excitement,
            EntryOrderType = "Market",
            StartSlots = 3,
            MoreSlotEveryMinutes = 3,
            WaveSize = 3,
            WaveMinutes = 5,
            SpacingSeconds = 20,
            MaxPositions = 17,
            EntryRank = 25,
            MaxLossPerTrade = 50,
            DailyLossCheck = 300,
            DailyLossHardStop = 0,
            StallMinutes = 8,
            ComebackPercent = 0.5m
        };

        public static readonly TimoStyleNumbers Smart = new TimoStyleNumbers
        {
            Style = TimoStyle.Smart,
            EntryOrderType = "Smart",
            StartSlots = 2,
            MoreSlotEveryMinutes = 5,
            WaveSize = 2,
            WaveMinutes = 5,
            SpacingSeconds = 45,
            MaxPositions = 7,
            EntryRank = 25,
            MaxLossPerTrade = 50,
            DailyLossCheck = 300,
            DailyLossHardStop = 600,
            StallMinutes = 12,
            ComebackPercent = 0.75m
        };

        /// <summary>
        /// Choice 0 stands for the style default, as handled by MaxAtOnce, ApplyAtOnce and
        /// AtOnceLabel.
        /// </summary>
        public static readonly int[] AtOnceChoices = { 0, 3, 5, 7, 10, 17, 25, 40 };

        public static TimoStyleNumbers Numbers(TimoStyle style)
        {
            // Every style other than Smart gets the Excitement numbers.
            return TimoStyle.Smart == style ? Smart : Excitement;
        }

        public static TimoStyle StyleFor(bool live)
        {
            return live ? TimoStyle.Smart : TimoStyle.Excitement;
        }

        public static bool IsPaper(string brokerInternalCode)
        {
            // Exact, case-sensitive comparison with a fixed code, so a null code gives false.
            return "PAP" == brokerInternalCode;
        }

        /// <summary>
        /// Only paper-broker accounts may be driven automatically.
        /// </summary>
        public static bool MayDrive(MoneyMachineSettingsClass settings)
        {
            // Null settings pass a null code and so give false.
            return IsPaper(settings?.BrokerInternalCode);
        }

        public static MoneyMachineSessionClass PaperSessionOn(IEnumerable<MoneyMachineSessionClass> sessions, string accountName)
        {
            // Null sessions are skipped, and the account name must match exactly. The first match
            // in enumeration order wins.
            return (sessions ?? Enumerable.Empty<MoneyMachineSessionClass>()).FirstOrDefault(s =>
                null != s && s.AutoTradingRunning && MayDrive(s.MoneyMachineSettings) && accountName == s.Account?.Name);
        }

        /// <summary>
        /// First running paper session that has pacing on or uses the full-auto rule, either itself
        /// or through an armed plan.
        /// </summary>
        public static MoneyMachineSessionClass DrivingPaperSession(IEnumerable<MoneyMachineSessionClass> sessions)
        {
            foreach (MoneyMachineSessionClass s in sessions ?? Enumerable.Empty<MoneyMachineSessionClass>())
            {
                MoneyMachineSettingsClass settings = s?.MoneyMachineSettings;
                // A null session gives null settings, so the later reads of s only run when s is
                // not null.
                if (null == settings || !s.AutoTradingRunning || !MayDrive(settings))
                    continue;
                if (settings.TimoPacing || RuleName == settings.RuleName)
                    return s;
                // Armed plans are checked only when the session's own settings do not qualify. A
                // null plan or null settings never qualifies.
                if (null != s.Armed && s.Armed.Any(a => (a?.Settings?.TimoPacing ?? false) || RuleName == a?.Settings?.RuleName))
                    return s;
            }
            return null;
        }

        public static string ClassicOpenWords(bool classicIsOpen)
        {
            // Null means there is no blocking message to show.
            return classicIsOpen ? "Close Brokerage Plus (classic) before opening Brokerage Plus ver2." : null;
        }

        /// <summary>
        /// Builds the full-auto momentum plan: long only, fixed dollar size, with limits and pacing
        /// taken from the style's numbers. Only the Excitement style hedges.
        /// </summary>
        public static MoneyMachineSettingsClass MomentumPlan(TimoStyle style = TimoStyle.Excitement)
        {
            TimoStyleNumbers n = Numbers(style);
            // Starts from the default plan and then overrides fields, so any default not set below
            // carries through unchanged.
            MoneyMachineSettingsClass s = MmDefaults.NewPlan();
            s.RuleName = RuleName;
            s.Config = MomentumConfig;
            s.FilterCode = RankCode;
            s.TradeDirection = "Long";
            s.PositionSizingMode = CyleNia.TIProGUI.GuiEnvironment.MMPositionSizing.FIXED_POSITION_SIZE_DOLLARS;
            s.PositionSize = SizeDollars;
            s.MaxSymbolPositions = n.MaxPositions;
            s.EntrySymbolPositions = n.EntryRank;
            s.MaxLossPerTradeDollars = n.MaxLossPerTrade;
            s.DailyLossCheckDollars = n.DailyLossCheck;
            s.DailyLossHardStopDollars = n.DailyLossHardStop;
            // The order type comes from the style; every other pricing argument is the same for
            // both styles.
            SmartEntryPricing.ApplyVer2(s, n.EntryOrderType, 0m, false, 0, false, 0.06m, 0.5m, 10, 2m, false);
            s.EntryOrderChosen = true;

            s.TimoPacing = true;
            s.TimoStartSlots = n.StartSlots;
            s.TimoMoreSlotEveryMinutes = n.MoreSlotEveryMinutes;
            s.TimoWaveSize = n.WaveSize;
            s.TimoWaveMinutes = n.WaveMinutes;
            s.TimoSpacingSeconds = n.SpacingSeconds;
            s.TimoOpportunityCost = true;
            s.TimoStallMinutes = n.StallMinutes;
            s.TimoComebackPercent = n.ComebackPercent;
            // Hedging is on only for Excitement; any other style gets false.
            s.TimoHedge = style == TimoStyle.Excitement;
            return s;
        }

        public static void ApplyEntryMode(MoneyMachineSettingsClass s, MmEntryMode mode)
        {
            if (s == null)
                return;
            MmEntryModes.Terms terms = MmEntryModes.For(mode, null, true);
            // Every mode except Blue enters at market. Blue uses a limit order at the mode's
            // offset that waits at least one minute.
            if (terms.Market || EntersAtMarket(mode))
                SmartEntryPricing.ApplyVer2(s, "Market", 0m, false, 0, false, 0.06m, 0.5m, 10, 2m, false);
            else
                SmartEntryPricing.ApplyVer2(s, "Limit", terms.OffsetPercent, true, Math.Max(1, terms.WaitMinutes) * 60, false, 0.06m, 0.5m, 10, 2m, false);
            // Set after either branch. The limit branch passes the wait in seconds with a
            // one-minute minimum, so a 3-minute wait becomes 180 and a 0-minute wait becomes 60.
            s.EntryOrderChosen = true;
        }

        public static bool EntersAtMarket(MmEntryMode mode)
        {
            // Only Blue returns false.
            return MmEntryMode.Blue != mode;
        }

        public static void ApplyExtendedHours(MoneyMachineSettingsClass s)
        {
            if (s == null)
                return;
            // Uses the Smart order type with its own pricing arguments, different from
            // MomentumPlan's, and also turns on passive entry outside regular hours.
            SmartEntryPricing.ApplyVer2(s, "Smart", 0m, false, 0, true, 0.25m, 0.6m, 10, 2m, false);
            s.EntryPassiveOffHours = true;
            s.EntryOrderChosen = true;
        }

        /// <summary>
        /// The mode text helpers below share one pattern: Black first, then Blue, and any other
        /// mode gets the big-cap wording.
        /// </summary>
        public static string RunName(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "Momentum"
                : MmEntryMode.Blue == mode ? "Strong movers"
                : "Big Cap Players";
        }

        public static string RunLine(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "Stocks up 10% or more on heavy volume. Fast and jumpy - the black diamond."
                : MmEntryMode.Blue == mode ? "Up 4% to 15% today on 1.5x volume, $5 and up - moving, not ripping."
                : "Big-cap names from CyleNia' list, moving today. Long the ones up most since the open, short the ones down most when the market turns.";
        }

        public static string RunTag(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "Black diamond · fast"
                : MmEntryMode.Blue == mode ? "Blue square · steady"
                : "Green circle · big caps";
        }

        public static string ModeName(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "Black diamond - Excitement"
                : MmEntryMode.Blue == mode ? "Blue square - Steady"
                : "Green circle - Big caps";
        }

        public static string ModeTitle(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "BLACK DIAMOND MODE"
                : MmEntryMode.Blue == mode ? "BLUE SQUARE MODE"
                : "GREEN CIRCLE MODE";
        }

        public static string ModeShort(MmEntryMode mode)
        {
            return MmEntryMode.Black == mode ? "Excitement · market orders"
                : MmEntryMode.Blue == mode ? "Steady · close limits"
                : "Big caps · market orders";
        }

        public static string ModePromise(MmEntryMode mode)
        {
            // Only Black has fixed text; the other modes are described from their entry terms.
            return MmEntryMode.Black == mode ? "Market orders - when it's time, I'm in. Pure action."
                : MmEntryModes.Describe(MmEntryModes.For(mode, null, true), true) + ". Fewer fills, better prices.";
        }

        /// <summary>
        /// The single-symbol plan uses one position and turns off pacing, opportunity cost and
        /// hedging, since those only matter with many names.
        /// </summary>
        public static MoneyMachineSettingsClass OneStockPlan(string symbol, TimoStyle style = TimoStyle.Excitement)
        {
            // Starts from MomentumPlan and then MmOneStock.Apply. The assignments after these
            // calls win over anything either one set.
            MoneyMachineSettingsClass s = MomentumPlan(style);
            MmOneStock.Apply(s, symbol);
            s.MaxSymbolPositions = 1;
            s.EntrySymbolPositions = 1;
            s.TimoPacing = false;
            s.TimoOpportunityCost = false;
            s.TimoHedge = false;
            return s;
        }

        public static string OneStockGreeting(string symbol, DateTime marketTime, bool marketOpen, TimoStyle style = TimoStyle.Excitement)
        {
            // Excitement is worded as SIM, and any other style as real money.
            string where = TimoStyle.Excitement == style ? "in SIM" : "with real money";
            string entry = TimoStyle.Excitement == style ? "a market order" : "a Smart entry";
            if (!marketOpen)
                return "The market is closed. I'll trade " + symbol + " for you " + where + " the moment it opens - " + entry + " to get in, then I manage the "
                    + "stop, the profit legs and the trail.";
            return "I'll trade " + symbol + " for you " + where + ", starting now: " + entry + " to get in, then I manage the stop, the profit legs and the trail. "
                + "Watch it on the chart.";
        }

        public static string HeroTitle(bool returning, string person, DateTime localNow)
        {
            if (!returning)
                return "Hey, I'm TIGmo.";
            int hour = localNow.Hour;
            // Hours 4 to 11 give morning and 12 to 16 afternoon; every other hour, midnight to 3
            // included, gives evening. Example: 3:30 gives Good evening.
            string part = hour >= 4 && hour < 12 ? "Good morning" : hour >= 12 && hour < 17 ? "Good afternoon" : "Good evening";
            // A blank or whitespace name is left out, and a given name is trimmed.
            return string.IsNullOrWhiteSpace(person) ? part + "." : part + ", " + person.Trim() + ".";
        }

        public static string Greeting(DateTime marketTime, bool marketOpen, TimoStyle style = TimoStyle.Excitement, TimeSpan localMinusMarket = default(TimeSpan), int openWaitMinutes = 10)
        {
            TimoStyleNumbers n = Numbers(style);
            string where = TimoStyle.Excitement == style ? "in SIM" : "with real money";
            // Start slots of 3 or 2 are written as words; any other count is written as digits.
            string firstGroup = 3 == n.StartSlots ? "three" : 2 == n.StartSlots ? "two" : n.StartSlots.ToString();
            if (!marketOpen)
            {
                // The opening time is given only before 9:30 on a weekday; weekends and
                // after-hours get the closed wording.
                bool weekday = marketTime.TimeOfDay < new TimeSpan(9, 30, 0) && marketTime.DayOfWeek != DayOfWeek.Saturday && DayOfWeek.Sunday != marketTime.DayOfWeek;
                return (weekday ? "The market opens at " + TimoMarket.YourTime(9, 30, localMinusMarket) + ". " : "The market is closed. ")
                    + "I'm set on the momentum names " + where + (openWaitMinutes > 0 ? " - I'll watch the first " + openWaitMinutes + " minutes of the open, then start: " : " and I'll start the moment it opens - ")
                    + firstGroup
                    + " trades first, never all at once.";
            }

            TimeSpan now = marketTime.TimeOfDay;
            // The bands read the market clock at 10:00, 11:30, 14:00 and 15:30. With marketOpen
            // true, a time before 9:30 still gets the opening-half-hour text.
            string when = now < new TimeSpan(10, 0, 0) ? "It's the opening half hour - the fastest part of the day."
                : now < new TimeSpan(11, 30, 0) ? "It's the morning session."
                : now < new TimeSpan(14, 0, 0) ? "It's midday - momentum is usually quieter now."
                : now < new TimeSpan(15, 30, 0) ? "It's the afternoon."
                : "It's the last half hour - I'll be careful starting anything new.";
            // These numbers come from the style preset, not from the session's settings, so a
            // picked at-once count does not show here.
            return when + " I'm on the momentum names " + where + ": " + firstGroup + " trades first, one more slot every " + n.MoreSlotEveryMinutes + " minutes, up to "
                + n.MaxPositions + ". Every trade has a stop.";
        }
    }
}
