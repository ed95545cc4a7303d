using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // Keeps three trades working.
    //
    // When a trade closes inside the entry window and there's still room, Timo
    // takes a half size one on the strongest (or weakest) of the big names, going
    // the way it's already moving.
    //
    // Only as far as three.
    public static class TimoFloor
    {
        public const int Floor = 3;

        public static readonly decimal SizeFactor = 0.5m;

        public enum Hold
        {
            None,
            LastHalfHour,
            LossLimit,
            MeterAgainst,
            LateDayPullbacks,
            ReEntryWait,
            NothingMoving
        }

        // 30 minutes to the close the floor stops filling.
        public const int StopMinutesBeforeClose = 30;
        // The regular session, open to close, in minutes.
        public const int SessionMinutes = 390;
        // How often the other-side mode goes looking, in seconds.
        public const int OtherSideEverySeconds = 60;
        // A big name has to be moving at least this much to fill the floor.
        public const double GoingNowPercent = 0.15;
        // The last half hour of the session: no new entries.
        public static bool EntriesClosed(bool timoSession, bool closing, bool marketOpen, double minutesSinceOpen)
        {
            // 360 minutes is 390 minus the 30-minute stop, so entries close at the same point
            // where Active stops filling.
            return timoSession && (closing || (marketOpen && minutesSinceOpen >= 360.0));
        }

        public static bool Active(int committed, double? minutesSinceOpen, int openWaitMinutes,
            bool closing, bool lossPaused)
        {
            // No reading of time since open means not active, rather than guessing.
            if (committed >= Floor || closing || lossPaused || !minutesSinceOpen.HasValue) return false;
            var m = minutesSinceOpen.Value;
            // Active only from openWaitMinutes up to minute 360, upper end excluded.
            return m >= openWaitMinutes && m < SessionMinutes - StopMinutesBeforeClose;
        }

        // Half of the earlier size, rounded down, never below one share.
        public static decimal Size(decimal shares)
        {
            // Zero or negative sizes come back unchanged.
            if (shares <= 0) return shares;
            var half = Math.Floor(shares * SizeFactor);
            // 7 shares gives 3; 1 share gives 1, since floor 0 is raised to one. Min keeps the
            // result from exceeding the input.
            return Math.Max(1m, Math.Min(shares, half));
        }

        // The strongest backup that's rising from the open and isn't already taken.
        public static string PickStrongest(
            IDictionary<string, double?> changeFromOpen,
            ICollection<string> taken)
        {
            if (changeFromOpen == null) return null;
            string best = null;
            double bestValue = 0;
            // Ties keep the earlier name in Backups order, since only a strictly larger change
            // replaces the best.
            foreach (var sym in TimoReverse.Backups)
            {
                if (taken != null && taken.Contains(sym)) continue;
                double? ch;
                // Only names up from the open count; a missing or zero change is skipped.
                if (!changeFromOpen.TryGetValue(sym, out ch) || !ch.HasValue || ch.Value <= 0) continue;
                if (best == null || ch.Value > bestValue) { best = sym; bestValue = ch.Value; }
            }
            return best;
        }

        // The big name moving furthest the given way over the last 15 minutes,
        // at least GoingNowPercent, and not already taken.
        public static string PickGoingNow(
            IDictionary<string, double?> last15,
            ICollection<string> taken,
            bool shortIt)
        {
            if (last15 == null) return null;
            string best = null;
            double bestValue = 0;
            foreach (var sym in TimoReverse.Backups)
            {
                if (taken != null && taken.Contains(sym)) continue;
                double? c;
                if (!last15.TryGetValue(sym, out c) || !c.HasValue) continue;
                // Flipping the sign for shorts lets one threshold test both sides: a -0.2 move
                // qualifies a short at 0.15.
                var going = shortIt ? -c.Value : c.Value;
                if (going < GoingNowPercent) continue;
                if (best == null || going > bestValue) { best = sym; bestValue = going; }
            }
            return best;
        }

        // The market reading has to agree with the side: above 35 for a long,
        // below 65 for a short. No reading is no objection.
        public static bool OtherWayOk(bool shortIt, double? market5m)
        {
            if (!market5m.HasValue) return true;
            // Both bounds are strict: a reading of exactly 35 blocks a long and 65 blocks a short.
            return shortIt ? market5m.Value < 65.0 : market5m.Value > 35.0;
        }

        // First hold reason that applies: the loss limit, the last half hour, the
        // meter against the trade, the late-day pullback standard, waiting to
        // re-enter, then "nothing's moving".
        public static Hold Why(int committed, double? minutesSinceOpen, bool lossPaused,
            bool meterHold, bool longSide, IEnumerable<TimoMatrix.WhyNot> passedOver)
        {
            // None when the floor is full or the time is outside the session, so HoldLine says
            // nothing.
            if (committed >= Floor || !minutesSinceOpen.HasValue
                || minutesSinceOpen.Value < 0 || minutesSinceOpen.Value >= SessionMinutes) return Hold.None;
            // Order sets which reason wins: the loss limit outranks the last half hour, which
            // outranks the meter.
            if (lossPaused) return Hold.LossLimit;
            if (minutesSinceOpen.Value >= SessionMinutes - StopMinutesBeforeClose) return Hold.LastHalfHour;
            if (meterHold) return Hold.MeterAgainst;

            var list = (passedOver ?? Enumerable.Empty<TimoMatrix.WhyNot>()).ToList();
            var fresh = list.Count(w => TimoMatrix.WhyNot.LateDayNeedsBigPullback == w || TimoMatrix.WhyNot.AtHighWaitingForDip == w);
            var emptyBars = list.Count(w => TimoMatrix.WhyNot.WaitingToComeBack == w || TimoMatrix.WhyNot.ComebacksUsed == w);
            // At least as many as the re-entry waits, not strictly more: one each is enough.
            if (longSide && minutesSinceOpen.Value >= 240 && fresh > 0 && fresh >= emptyBars) return Hold.LateDayPullbacks;
            if (emptyBars > 0)
                return Hold.ReEntryWait;

            return Hold.NothingMoving;
        }

        public static string HoldLine(Hold h, int held, DateTime? day = null)
        {
            // Negative held counts show as 0.
            var count = Math.Max(0, held).ToString() + " of " + Floor.ToString();
            switch (h)
            {
                case Hold.LastHalfHour:
                    return "30 minutes to the close - no new trades now, I'm managing what I have.";
                case Hold.LossLimit:
                    return "I've hit the day's loss limit, so no new trades today - I'm managing what I have.";
                case Hold.MeterAgainst:
                    return TimoVariety.Daily(day, "meter", new[] {
                        "The market's moving against my side right now, so I'm holding at " + count + " - I add the moment it turns.",
                        "The market's leaning the other way for now, so I'm holding at " + count + " - the moment it turns, I add."
                    });
                case Hold.LateDayPullbacks:
                    return "It's after 1:30 - I only buy pullbacks that turn up now, and everything on my list is at its high, so I'm holding at " + count + " until one dips.";
                case Hold.ReEntryWait:
                    return TimoVariety.Daily(day, "reentry", new[] {
                        "I'm waiting to get back into the names I just left - a breakout or a pullback that turns - so I'm at " + count + " for now.",
                        "I'm at " + count + " while I wait for the names I just left to set up again - a breakout, or a pullback that turns."
                    });
                case Hold.NothingMoving:
                    return TimoVariety.Daily(day, "nothing", new[] {
                        "Nothing on my lists is moving my way right now, so I'm at " + count + " - I'm watching for the next one.",
                        "It's a quiet stretch on my lists, so I'm at " + count + " - ready for the next real move."
                    });
                default:
                    return null;
            }
        }

        // A half-size trade against the mode the strategy is in.
        public static string AgainstModeLine(string symbol, bool isShort)
        {
            return isShort
                ? "I'm in long mode, but nothing's rising and the market's slipping - so to keep three working I'm taking a half-size short in " + symbol + ", the weakest of the big names right now."
                : "I'm in short mode, but nothing's falling and the market's moving up - so to keep three working I'm taking a half-size long in " + symbol + ", the strongest of the big names right now.";
        }

        public static string OtherSideLine(string symbol, bool isShort)
        {
            return isShort
                ? "The market's selling off - that's our opportunity! Playing the downside: half size short in " + symbol + ", the weakest of the big names right now."
                : "The market's moving higher - that's our opportunity! Riding it: half size long in " + symbol + ", the strongest of the big names right now.";
        }

        public static string Line(string symbol, bool isShort)
        {
            return "Keeping three trades working: half size " + (isShort ? "short" : "long")
                + " in " + symbol + ", going the way it's moving.";
        }
    }
}
