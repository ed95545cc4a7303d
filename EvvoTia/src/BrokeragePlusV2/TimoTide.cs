/*
 * Picks the long or short side from the share of stocks making new highs over the day, 15 minutes
 * and 5 minutes. It also holds the sizing, re-entry and flip checks, and the chat lines that
 * explain each one. Decide is the core: after a calm period since the last flip it reports a
 * switch to short, a switch to long, or null for no change. StartShort, HoldNewEntries, StartLine,
 * CheckLine and PreOpenPlan reuse the same thresholds, so the messages match the decisions.
 * Nothing here keeps state between calls. The caller passes in the current side, the last flip
 * time and the readings, and some checks read their limits from TimoTuning.Current instead of the
 * constants declared here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2 {
  // Market-regime logic, kept pure so the side decision can be tested offline.
  public static class TimoTide {

    // The calm tide: below 40 on the 15-minute average with the day under 50 is a sell
    // market; above 55 is a buy market. Between - or with no data yet - stays put.
    public const double ShortBelow15m = 40;
    /// <summary>
    /// A normal turn to short also needs the all-day reading under 50; a hard turn does not.
    /// </summary>
    public const double ShortBelowDay = 50;
    public const double LongAbove15m = 55;
    /// <summary>
    /// For this many minutes after the last flip, Decide reports no change whatever the readings.
    /// </summary>
    public const double CalmMinutes = 15;
    // The fast tide: the 5-minute average, confirmed by the 15-minute one.
    public const double ShortBelow5m = 30;
    public const double ShortConfirm15m = 45;
    public const double LongAbove5m = 70;
    public const double LongConfirm15m = 50;
    /// <summary>
    /// A hard turn needs the 15-minute reading under 30 and the 5-minute reading under 35, and then
    /// it goes short regardless of the day.
    /// </summary>
    public const double HardTurn15m = 30;
    public const double HardTurn5m = 35;
    public const double WashedOutPercent = 15;
    public const int ShortMissesBeforeBigCaps = 2;
    public const double ShortMinPrice = 5;
    public const double ExtendedPercent = 30;
    public const int ExtendedRestSeconds = 600;
    /// <summary>
    /// This is a fraction of the entry price: at a $20 entry the band is $0.02.
    /// </summary>
    public const double BreakevenBand = 0.001;
    public const double FlipCheckMinutes = 20;
    public const double LockAtPercent = 1.5;
    /// <summary>
    /// VolScale divides the day's absolute move by this and clamps the result to 1..MaxVolScale.
    /// </summary>
    public const double BaseMovePercent = 10;
    public const double MaxVolScale = 5;

    public static readonly decimal WashedOutLongSize = 0.5M;
    public static readonly decimal ExtendedSizeFactor = 0.5M;
    public static readonly decimal ExtendedReachPercent = 1.0M;

    /// <summary>
    /// Both readings must be present; a missing 5-minute reading can never trigger a hard turn.
    /// </summary>
    public static bool HardTurnDown(double? m15, double? m5) {
      return m15.HasValue && m5.HasValue && m15.Value < HardTurn15m && m5.Value < HardTurn5m;
    }

    /// <summary>
    /// Returns true to switch to short, false to switch to long, and null to stay put. For example,
    /// long with day 45, m15 38 and 20 minutes since the flip goes short. With the day at 55
    /// instead it stays put, unless m15 is under 30 and m5 is under 35.
    /// </summary>
    public static bool? Decide(bool shortNow, double? day, double? m15, DateTime now, DateTime lastFlip, double? m5 = null) {
      if (!m15.HasValue) return null;
      // The calm check comes before any reading, so even a hard turn is held back within 15
      // minutes of the last flip.
      if ((now - lastFlip).TotalMinutes < CalmMinutes) return null;
      // The fast rule can go short while the 15-minute reading is still above 40: m5 28 with m15
      // 42 counts as short.
      bool shortByFast = m5.HasValue && m5.Value < ShortBelow5m && m15.Value < ShortConfirm15m;
      bool longByFast = m5.HasValue && m5.Value > LongAbove5m && m15.Value > LongConfirm15m;
      bool shortOverall = m15.Value < ShortBelow15m || shortByFast;
      bool longOverall = m15.Value > LongAbove15m || longByFast;
      if (!shortNow && HardTurnDown(m15, m5)) return true;
      if (!shortNow && day.HasValue && day.Value < ShortBelowDay && shortOverall) return true;
      // Switching back to long ignores the day reading. When already long, a long signal changes
      // nothing and gives null.
      if (shortNow && longOverall) return false;
      return null;
    }

    /// <summary>
    /// Both readings must be present and at or below 15%.
    /// </summary>
    public static bool WashedOut(double? m15, double? m5) {
      return m15.HasValue && m5.HasValue
             && m15.Value <= WashedOutPercent && m5.Value <= WashedOutPercent;
    }
    public static string WashedOutLine(double? m5) {
      return "The market's on its lows"
             + (m5.HasValue ? " - only " + Pct(m5.Value) + " of stocks making new highs" : "")
             + ". That's a tough place to start new shorts, so I'm bargain hunting longs"
             + " instead - bids a swing under the strong names, half size.";
    }

    /// <summary>
    /// Stops new entries on the current side when the readings already favour the other side.
    /// Unlike Decide, it has no day condition and no calm period: while long, m15 at 38 holds new
    /// buys even ten minutes after a flip.
    /// </summary>
    public static bool HoldNewEntries(bool shortNow, double? m15, double? m5) {
      if (!m15.HasValue) return false;
      if (!shortNow) return m15.Value < ShortBelow15m || (m5.HasValue && m5.Value < ShortBelow5m && m15.Value < ShortConfirm15m);
      return m15.Value > LongAbove15m || (m5.HasValue && m5.Value > LongAbove5m && m15.Value > LongConfirm15m);
    }

    /// <summary>
    /// An entry on the opposite side to the session's entries is judged by its own side's readings;
    /// otherwise the session's existing hold flag decides.
    /// </summary>
    public static bool HoldsEntry(bool entryShort, bool sessionEntriesShort,
                                  bool sessionHold, double? m15, double? m5) {
      return entryShort != sessionEntriesShort
             ? HoldNewEntries(entryShort, m15, m5)
             : sessionHold;
    }
    public static string HoldLine(bool shortNow, double m15, double? m5) {
      if (!shortNow)
        return "The market's turned down - only " + Pct(m15) + " of stocks made new highs in the last 15 minutes"
               + (m5.HasValue ? ", " + Pct(m5.Value) + " in the last 5" : "")
               + ". That's opportunity on the short side - no new buys into that, I'm hunting shorts."
               + " What I hold keeps its stops.";
      return "The market's turning up - " + Pct(m15) + " of stocks made new highs in the last 15 minutes"
             + (m5.HasValue ? ", " + Pct(m5.Value) + " in the last 5" : "")
             + ". That's opportunity on the long side - no new shorts into that, I'm hunting longs."
             + " What I hold keeps its stops.";
    }
    public static string HoldOverLine(bool shortNow, double m15) {
      return "The market's back to " + Pct(m15) + " making new highs over 15 minutes - I'm " + (shortNow ? "shorting" : "buying") + " again.";
    }

    // Shorts that keep failing to fill move to the big caps, where borrows work.
    public static bool IsBigCaps(string config) {
      // A case-insensitive substring match on the config text; null or empty means not big caps.
      return !string.IsNullOrEmpty(config)
             && config.IndexOf("WN=Big+Cap+Players", StringComparison.OrdinalIgnoreCase) >= 0;
    }
    public static bool MoveShortsToBigCaps(bool shortNow, string leadConfig, int shortMisses, bool alreadyMoved) {
      // Moves only while short, only once, only if the lead config is not already big caps, and
      // only after at least two unfilled shorts.
      return shortNow && !alreadyMoved && !IsBigCaps(leadConfig) && shortMisses >= ShortMissesBeforeBigCaps;
    }
    public static string ShortMissLine(string symbol, int misses) {
      // The miss count is appended only from the second miss on.
      return symbol + "'s short didn't fill - small caps like this often have no shares to borrow."
             + (misses < ShortMissesBeforeBigCaps ? "" : " That's " + misses.ToString() + ".");
    }
    public static string BigCapShortsLine(int misses) {
      return "My last " + misses.ToString() + " shorts didn't fill - most brokers can't lend momentum names like these."
             + " I'm moving my shorts to the big caps: the Big Cap Players down the most since the open."
             + " They're easy to borrow and the spreads are a penny.";
    }
    public static string BigCapShortsOffLine() {
      return "Back on the long side, so I'm done shorting the big caps - back to the momentum names.";
    }

    public static bool StartShort(double? day, double? m15, double? m5 = null) {
      // Passing DateTime.MinValue as the last flip means the calm period has always passed. With
      // shortNow false, only a turn to short can come back true, and a null result reads as false.
      return Decide(false, day, m15, DateTime.Now, DateTime.MinValue, m5).GetValueOrDefault();
    }

    /// <summary>
    /// Checks run in order and the first match wins: too cheap, too early in the session at a low
    /// price, halted today, then not falling. A price of 0 or less skips both price checks. A
    /// missing rank value counts as not falling. Null means no refusal.
    /// </summary>
    public static TimoMatrix.WhyNot? ShortRefusal(double price, double? rankValue, bool haltedToday, double? minutesSinceOpen = null) {
      TimoTuning tuning = TimoTuning.Current;
      if (price > 0 && price < tuning.ShortMinPrice)
        return TimoMatrix.WhyNot.ShortTooCheap;
      if (price > 0 && tuning.EarlyShortMinutes > 0 && minutesSinceOpen.HasValue
          && minutesSinceOpen.Value >= 0 && minutesSinceOpen.Value < tuning.EarlyShortMinutes
          && price < tuning.EarlyShortMinPrice)
        return TimoMatrix.WhyNot.ShortTooEarly;
      if (haltedToday)
        return TimoMatrix.WhyNot.ShortHaltedToday;
      if (!rankValue.HasValue || rankValue.Value >= 0)
        return TimoMatrix.WhyNot.ShortNotFalling;
      return null;
    }

    /// <summary>
    /// Keeps the largest absolute change seen so far: before 12 with a change of -18 gives 18, and
    /// a missing change keeps 12.
    /// </summary>
    public static double? DayMove(double? seenBefore, double? changeFromClosePercent) {
      double? moveNow = changeFromClosePercent.HasValue
        ? Math.Abs(changeFromClosePercent.Value)
        : (double?)null;
      if (!seenBefore.HasValue) return moveNow;
      if (!moveNow.HasValue) return seenBefore;
      return Math.Max(seenBefore.Value, moveNow.Value);
    }

    /// <summary>
    /// Returns null unless the order came in under 90% of the requested dollars. For example,
    /// $1,000 asked and 80 shares at $10 is $800, under $900, so reasons are gathered.
    /// </summary>
    public static string WhySmaller(string symbol, decimal sizeDollars, decimal? fullShares, decimal? riskShares,
                                    decimal? swing, decimal? maxLoss, double? dayMove, decimal shares, double price) {
      if (shares <= 0 || price <= 0 || sizeDollars <= 0) return null;
      double inDollars = (double)shares * price;
      if (inDollars >= (double)sizeDollars * 0.9) return null;
      List<string> reasons = new List<string>();
      // The risk reason needs the risk-based share count below the full count, with swing and max
      // loss both given.
      if (riskShares.HasValue && fullShares.HasValue && riskShares.Value < fullShares.Value
          && swing.HasValue && maxLoss.HasValue)
        reasons.Add("It swings a lot, and I won't risk more than " + Money((double)maxLoss.Value) + " on one trade.");
      // This uses the fixed 30% constant, not the tuned extended percent used by Extended.
      if (dayMove.HasValue && Math.Abs(dayMove.Value) >= ExtendedPercent)
        reasons.Add((reasons.Count == 0 ? "It's" : "And it's") + " already moved "
                    + Pct(Math.Abs(dayMove.Value)) + " today, so I'm going half size.");
      // An order that is smaller for a reason not listed here produces no message.
      if (reasons.Count == 0) return null;
      return "I went smaller than your " + Money((double)sizeDollars) + " on " + symbol + ". "
             + string.Join(" ", reasons) + " That's about " + Money(inDollars) + " in.";
    }

    private static string Money(double d) {
      // Rounds to whole dollars with thousands separators: 1234.6 becomes "$1,235".
      return "$" + Math.Round(d).ToString("N0", CultureInfo.InvariantCulture);
    }
    private static string Money2(double d) {
      return "$" + d.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public static string ModeLine(bool startShort, bool bothSides, bool swing = false, DateTime? at = null) {
      string side = startShort ? "short" : "long";
      return TimoVariety.Moment(at, "mode", new string[] {
               "ValdeRio here - I'm looking at the market, and based on what I see I'm going to play the " + side + " side",
               "I've had a good look at the market, and I'm playing the " + side + " side",
               "Here's my read on the market: I'm starting on the " + side + " side",
               "From what the market's showing me, the " + side + " side is the play" })
             + (swing ? ", swing style" : "")
             + (bothSides ? ", and I'll switch if the market turns." : ".")
             + " "
             + (startShort
                ? TimoVariety.Moment(at, "bargain", new string[] {
                    "Bargain hunting is on - I sell the bounces, never chase the drop.",
                    "I'm bargain hunting - selling the bounces, not chasing the drop.",
                    "As always, I short the bounces - no chasing the drop." })
                : TimoVariety.Moment(at, "bargain", new string[] {
                    "Bargain hunting is on - I buy the dips, never chase the high.",
                    "I'm bargain hunting - buying the dips, not chasing the high.",
                    "As always, I shop for dips - no chasing the high." }));
    }

    public static string StartLine(bool live, double? day, double? m15, double? m5, bool bothSides, bool startShort,
                                   DateTime? restoredAt = null) {
      // Without a live 15-minute reading, none of the thresholds can be quoted, so only the chosen
      // side is reported.
      if (!live || !m15.HasValue)
        return "Checking Market Momentum: I can't get a live read yet, so I'm starting " + (startShort ? "short" : "long")
               + (bothSides ? ", and I'll switch the moment the market says otherwise." : ".");
      string read = "Checking Market Momentum first. "
                    + (m5.HasValue
                       ? "In the last 5 minutes, " + Pct(m5.Value) + " of stocks have been making new highs - " + Pct(m15.Value) + " over 15 minutes"
                       : "Over the last 15 minutes, " + Pct(m15.Value) + " of stocks have been making new highs")
                    + (day.HasValue ? ", and " + Pct(day.Value) + " all day" : "") + ". ";
      // A side restored from earlier in the session is reported with its switch time instead of
      // being decided again.
      if (restoredAt.HasValue)
        return read + "I switched to the " + (startShort ? "short" : "long") + " side at "
               + restoredAt.Value.ToString("h:mm tt", CultureInfo.InvariantCulture) + ", and I'm staying there.";
      // Longs-only mode still buys but runs StartShort to warn when the market reads as weak.
      if (!bothSides)
        return read + "You've asked me for longs only, so I'm buying"
               + (StartShort(day, m15, m5) ? " - but I'll be picky, because the market is weak." : ".");
      if (startShort)
        return read + "Sellers are in charge, so I'm starting on the short side - that means we make money when stocks fall.";
      // Uses the same long test as Decide's longOverall.
      if (m15.Value > LongAbove15m || (m5.HasValue && m5.Value > LongAbove5m && m15.Value > LongConfirm15m))
        return read + "Buyers are in charge, so I'm starting long - buying the stocks that are running.";
      return read + "It's mixed, so I'm starting long, and I'll switch to shorting if the sellers take over.";
    }

    /// <summary>
    /// True only when the earlier exit was at a profit and the price has since gone further the
    /// same way. Long entry 10, exit 11 and last 11.5 gives true.
    /// </summary>
    public static bool RunningPastExit(bool isShort, double entry, double exit, double last) {
      if (entry <= 0 || exit <= 0 || last <= 0) return false;
      bool exitInProfit = isShort ? exit < entry : exit > entry;
      bool pastExit = isShort ? last < exit : last > exit;
      return exitInProfit && pastExit;
    }

    public static string BackIntoLine(string symbol, DateTime? at) {
      return TimoVariety.Moment(at, "backinto", new string[] {
        "Getting back into " + symbol + ".",
        "Getting back into " + symbol + " - we know this one.",
        "Getting back into " + symbol + ". Not our first time in this one." });
    }

    public static string WinnerBackLine(string symbol, double exit, double last, bool isShort, decimal shares) {
      return symbol + " paid us and it's running again - " + Cap2(last) + " now, past the " + Cap2(exit) + " I got out at. "
             + (isShort ? "Shorting " : "Buying ") + shares.ToString("N0", CultureInfo.InvariantCulture)
             + " at market, half size: when momentum this big goes my way, I stay with it.";
    }

    /// <summary>
    /// A long stopped at or below entry plus the band, now above entry plus the band. For entry 20
    /// the band is 0.02: exit 19.90 and last 20.05 gives true.
    /// </summary>
    public static bool ShakenOut(bool isShort, double entry, double exit, double last) {
      if (entry <= 0 || exit <= 0 || last <= 0) return false;
      double band = entry * BreakevenBand;
      bool stoppedNearEntry = isShort ? exit >= entry - band : exit <= entry + band;
      bool backPastEntry = isShort ? last < entry - band : last > entry + band;
      return stoppedNearEntry && backPastEntry;
    }

    public static string ShakeoutLine(string symbol, double entry, double last) {
      return symbol + " is back past my " + Cap2(entry) + " entry (" + Cap2(last)
             + " now) after stopping me out - a candidate again, first in line when it qualifies.";
    }

    /// <summary>
    /// Only long losses qualify (exit below entry). The price must reach the flip price and also be
    /// at or under the low since exit, which is skipped when that low is 0 or less.
    /// </summary>
    public static bool FlipNow(double entry, double exit, double last, double lowSinceExit) {
      if (entry <= 0 || exit <= 0 || last <= 0 || exit >= entry) return false;
      return last <= FlipPrice(entry, exit) && (lowSinceExit <= 0 || last <= lowSinceExit);
    }

    /// <summary>
    /// Projects the same loss again below the exit: entry 10 and exit 9 give 8.
    /// </summary>
    public static double FlipPrice(double entry, double exit) {
      return exit - (entry - exit);
    }

    /// <summary>
    /// Stop 4% and down 2% gives true; a stop of 0 never counts.
    /// </summary>
    public static bool LosingForSwitch(double downPercent, double stopPercent) {
      return stopPercent > 0 && downPercent >= 0.5 * stopPercent;
    }

    public static string FlipWatchLine(string symbol, double entry, double exit) {
      return symbol + " stopped me out at " + Cap2(exit) + " (in at " + Cap2(entry)
             + "). It stays on my watch with fresh potential: if it comes back past my entry and qualifies,"
             + " it's first in line to buy again; if it fails another " + Money2(entry - exit) + " to "
             + Cap2(FlipPrice(entry, exit)) + " and is still making new lows, I short it.";
    }

    public static string FlipLine(string symbol, double entry, double exit, double last, decimal shares) {
      return symbol + " failed - stopped me out at " + Cap2(exit) + " and it's still falling, " + Cap2(last)
             + " now, a full stop lower. Flipping short: " + shares.ToString("N0", CultureInfo.InvariantCulture)
             + " at market, half size, once.";
    }

    public static string FlipOffLine(string symbol, double exit, double last) {
      return symbol + " failed - stopped me out at " + Cap2(exit) + " and still falling, " + Cap2(last)
             + " now. I'd flip it short, but we're playing longs only, so I'm staying out.";
    }

    public static string FlipCheckLine(string symbol, double flippedAt, double now, decimal shares) {
      // This is the short's profit: flipped at 8, now 7.5 and 100 shares is $50 ahead. Within
      // ±$0.50 it counts as even.
      double ahead = (flippedAt - now) * (double)shares;
      return "Flip check: " + symbol + " short from " + Cap2(flippedAt) + ", now " + Cap2(now) + " - "
             + (ahead >= 0.5 ? "the flip is ahead " + Money(ahead) + ": the right call."
                : ahead <= -0.5 ? "the flip is behind " + Money(-ahead) + ": staying out would have been better."
                : "about even.");
    }

    public static string NoFlipCheckLine(string symbol, double entry, double exit, double now) {
      // At or above entry is tested first, so a price that is both above entry and below the flip
      // price cannot occur here.
      string where = now >= entry
        ? "back above my " + Cap2(entry) + " entry - a shakeout, not a failure"
        : now <= FlipPrice(entry, exit)
          ? "below the flip price, but it never gave me the confirmed new low"
          : "between the stop and my entry - no clear call either way yet";
      return "Flip check: " + symbol + " hasn't flipped (stopped at " + Cap2(exit) + "); now " + Cap2(now) + ", " + where + ". Still watching.";
    }

    private static string Cap2(double p) {
      // Prices under $1 show four decimals: 0.5 becomes "$0.5000".
      return "$" + p.ToString(p < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Works in both directions and reads the tuned threshold, not the ExtendedPercent constant.
    /// </summary>
    public static bool Extended(double? changeFromClosePercent) {
      return changeFromClosePercent.HasValue
             && Math.Abs(changeFromClosePercent.Value) >= TimoTuning.Current.ExtendedPercent;
    }

    /// <summary>
    /// The cheap-price check comes first. Either rule halves the size, and the two never combine to
    /// a quarter.
    /// </summary>
    public static decimal ReviewSizeFactor(double price, bool isShort, double? market15m) {
      TimoTuning tuning = TimoTuning.Current;
      if (tuning.HalfSizeUnderPrice > 0 && price > 0 && price < tuning.HalfSizeUnderPrice)
        return 0.5M;
      if (tuning.HalfSizeAgainstTide > 0 && AgainstTide(isShort, market15m))
        return 0.5M;
      return 1M;
    }

    public static bool AgainstTide(bool isShort, double? market15m) {
      if (!market15m.HasValue) return false;
      // A short is against the tide above 60, a long below 40; no reading counts as not against.
      return isShort ? market15m.Value > 60 : market15m.Value < ShortBelow15m;
    }

    public static string ExtendedLiveLine(string symbol, double changeFromClosePercent, decimal shares) {
      return symbol + " is " + (changeFromClosePercent >= 0 ? "up " : "down ")
             + Math.Round(Math.Abs(changeFromClosePercent)).ToString("0", CultureInfo.InvariantCulture)
             + "% today - extended, so half size (" + shares.ToString("0", CultureInfo.InvariantCulture)
             + " shares), at market: on a live account I never leave an order resting.";
    }

    public static string ExtendedLine(string symbol, double changeFromClosePercent, bool isShort, decimal shares) {
      return symbol + " is " + (changeFromClosePercent >= 0 ? "up " : "down ")
             + Math.Round(Math.Abs(changeFromClosePercent)).ToString("0", CultureInfo.InvariantCulture)
             + "% today - extended, so half size (" + shares.ToString("0", CultureInfo.InvariantCulture)
             + " shares) and no chasing: a limit " + (isShort ? "above the offer" : "below the bid")
             + ", waiting for a spike to come to me. Better to miss it than to lose.";
    }

    /// <summary>
    /// Locks once the gain reaches the larger of the tuned lock percent times volScale (at least 1)
    /// and stopPercent. Lock 1.5 with volScale 2 needs 3%, and a stop of 4% raises that to 4%. Long
    /// entry 10 at last 10.45 is a 4.5% gain, so it locks.
    /// </summary>
    public static bool LockNow(double entry, double last, bool isShort, bool locked, double volScale = 1, double stopPercent = 0) {
      if (locked || entry <= 0 || last <= 0) return false;
      double gainPercent = (isShort ? entry - last : last - entry) / entry * 100;
      return gainPercent >= Math.Max(TimoTuning.Current.LockAtPercent * Math.Max(1, volScale), Math.Max(0, stopPercent));
    }

    /// <summary>
    /// A 25% day gives 2.5, a 60% day is capped at 5, and a 4% day stays at 1.
    /// </summary>
    public static double VolScale(double? changeFromClosePercent) {
      if (!changeFromClosePercent.HasValue) return 1;
      double scale = Math.Abs(changeFromClosePercent.Value) / BaseMovePercent;
      return Math.Max(1, Math.Min(MaxVolScale, scale));
    }

    public static string Banked(int winners, double winnings, int losers, double losses) {
      // Money amounts are shown as absolute values, so losses appear without a sign.
      string cashing = winners > 0
        ? "cashing in " + (winners == 1 ? "the winner" : winners.ToString() + " winners") + " for " + TimoCalls.Money(Math.Abs(winnings), false)
        : null;
      string cutting = losers > 0
        ? "cutting " + (losers == 1 ? "the loser" : losers.ToString() + " losers") + " for " + TimoCalls.Money(Math.Abs(losses), false)
        : null;
      // The leading space lets callers append the result directly; with nothing banked it adds
      // nothing.
      if (cashing == null && cutting == null) return "";
      return " Before I flip, I'm " + string.Join(" and ", new string[] { cashing, cutting }.Where(x => x != null)) + ".";
    }

    public static string SwitchTo(bool toShort) {
      if (!toShort) return "So I'm switching back to buying: new trades go long again.";
      return "So I'm switching sides: from here, new trades are shorts on the gainers that are starting to fade - we make money if they keep falling.";
    }

    public static string ShortLine(double? day, double m15, string banked, double? m5 = null) {
      // When the 15-minute reading is not itself under 40, the turn came from the 5-minute side,
      // so the text leads with the 5-minute figure.
      return "Here's a big one: the market just turned down. "
             + (m5.HasValue && m15 >= ShortBelow15m
                ? "In the last 5 minutes only " + Pct(m5.Value) + " of stocks made new highs - " + Pct(m15) + " over 15 minutes"
                : "Only " + Pct(m15) + " of stocks made new highs in the last 15 minutes")
             + (day.HasValue ? ", and " + Pct(day.Value) + " all day" : "") + ". " + SwitchTo(true) + banked;
    }

    public static string PreOpenPlan(double? day, double? m15, bool bothSides, int openWaitMinutes = 10) {
      // Without a 15-minute reading there is no plan text, and the caller gets null.
      if (!m15.HasValue) return null;
      string read = Pct(m15.Value) + " of stocks making new highs in the last 15 minutes"
                    + (day.HasValue ? ", " + Pct(day.Value) + " all day" : "");
      string wait = openWaitMinutes > 0
        ? "I'll watch the first " + openWaitMinutes.ToString() + " minutes of the open to get a real feel, then start based on what's happening"
        : "You've earned the opening bell, so I start right at the open";
      // Called without a 5-minute reading, so only the 15-minute and day rule can predict a short
      // here.
      if (StartShort(day, m15, null))
        return "Right now new lows are in control before the open: only " + read + ". " + wait
               + (bothSides ? " - if it holds, on the short side, fading the gainers that roll over." : " - and with longs only, I'll be picky: only names still rising.");
      if (m15.Value > LongAbove15m)
        return "Right now new highs are in control before the open: " + read + ". " + wait + " - if it holds, long on the momentum names.";
      return "Right now the market is mixed before the open: " + read + ". " + wait
             + (bothSides ? " - long or short, whichever side takes over." : " - long, on the names that are moving.");
    }

    public static string CheckLine(bool live, double? m15, double? day, bool shortNow, double? ageMinutes) {
      string side = shortNow ? "short" : "long";
      if (!live || !m15.HasValue)
        return "Market check: no live Market Momentum reading"
               + (ageMinutes.HasValue ? " (last one " + Math.Round(ageMinutes.Value).ToString("0", CultureInfo.InvariantCulture) + " min old)" : "")
               + " - staying " + side + " until I can see it again.";
      // The weakness note uses HoldNewEntries without the 5-minute reading, so it only fires when
      // the 15-minute reading is under 40.
      string next = shortNow
        ? "I go long again above " + Pct(LongAbove15m) + " (or the 5 minutes over " + Pct(LongAbove5m) + ")."
        : "I go short below " + Pct(ShortBelow15m) + " (or the 5 minutes under " + Pct(ShortBelow5m) + ") with the day under "
          + Pct(ShortBelowDay) + " - or whatever the day, under " + Pct(HardTurn15m) + " with the 5 minutes under " + Pct(HardTurn5m) + "."
          + (HoldNewEntries(false, m15, null) ? " Not buying anything new while it's this weak." : "");
      return "Market check: " + Pct(m15.Value) + " making new highs in the last 15 minutes"
             + (day.HasValue ? ", " + Pct(day.Value) + " all day" : "") + " - staying " + side + ". " + next;
    }

    public static string LongLine(double m15, string banked) {
      return "Good news: the market's come back - " + Pct(m15) + " of stocks made new highs in the last 15 minutes. " + SwitchTo(false) + banked;
    }

    private static string Pct(double v) {
      // Math.Round rounds halves to even, so 40.5 prints as "40%" and 41.5 as "42%".
      return Math.Round(v).ToString("0", CultureInfo.InvariantCulture) + "%";
    }
  }
}
