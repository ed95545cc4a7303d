using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // The swing-Suggest stop, as its own piece of arithmetic (#143a): a
    // Person's own trade needs it WITHOUT opening the trade-plan window -
    // Calrarel: "it still has to put in the stop when I fill it otherwise". This
    // owns the NUMBERS: what swing is a real one, how much elbow room a
    // heavier day gets, and the momentum case with a cap. Calrarel's standing
    // ask: keep them as functions because more rules will be added.
    public static class CalrarelSwingGuess
    {
        // Never tighter than 2%, or twice the stock's median range per
        // five-minute piece of the last hour, whichever is wider.
        public const double FloorPercent = 2.0;
        public const double Ranges = 2.0;
        public const int LookbackMinutes = 60;
        public const int PieceMinutes = 5;
        public const int LeastPieces = 3;             // less than this is a guess, not a swing

        // Stocks with more people on them need more room: 8% more per unit
        // of relative volume above 1, at most half again.
        public const double RoomPerRv = 0.08;
        public const double MostRoom = 1.5;

        // The momentum case (Calrarel: "find a cap below but no more than 6
        // percent"): a stock under $20 moving 10% or more on the day, with
        // both the day's move AND the relative volume known.
        public const double MomentumUnder = 20.0;
        public const double MomentumDayMove = 10.0;

        // A Person's own trade never gets a stop tighter than this.
        public const double PersonsLeastPercent = 8.0;

        // The swing stop in percent of the last price, null when there are
        // too few full five-minute pieces to call a swing.
        public static double? Percent(IList<TimoBar> bars, double last)
        {
            if (bars == null || last <= 0) return null;
            // Only the last 60 minutes are used, or the whole list if it is shorter.
            var recent = bars.Skip(Math.Max(0, bars.Count - LookbackMinutes)).ToList();
            var ranges = new List<double>();
            // Pieces are laid from the oldest recent bar on, and a trailing partial piece is
            // dropped; 58 bars give 11 pieces.
            for (int start = 0; start + PieceMinutes <= recent.Count; start += PieceMinutes)
            {
                double hi = double.MinValue, lo = double.MaxValue;
                for (int i = start; i < start + PieceMinutes; i++)
                {
                    hi = Math.Max(hi, recent[i].H);
                    lo = Math.Min(lo, recent[i].L);
                }
                // A flat piece or one with no price is skipped, and skipped pieces don't count
                // toward LeastPieces.
                if (hi > lo && lo > 0) ranges.Add((hi - lo) / last * 100);
            }
            if (ranges.Count < LeastPieces) return null; // not enough to call a swing

            ranges.Sort();
            // With an even count, the median is the mean of the two middle values.
            double median = ranges.Count % 2 == 1
                ? ranges[ranges.Count / 2]
                : (ranges[ranges.Count / 2 - 1] + ranges[ranges.Count / 2]) / 2;
            // For example, a median of 1.5% gives 3%, while a median of 0.8% gives 1.6%, which is
            // raised to the 2% floor.
            return Math.Round(Math.Max(FloorPercent, median * Ranges), 2);
        }

        // The elbow-room factor the swing stop sits behind, from relative
        // volume: 1.0 up to 1x, then RoomPerRv per unit above it, capped at
        // MostRoom.
        public static double RvRoom(double? relativeVolume)
        {
            if (relativeVolume == null || relativeVolume.Value <= 1.0) return 1.0;
            // For example, RV 3 gives 1.16; the cap of 1.5 is reached at RV 7.25.
            return Math.Min(MostRoom, 1.0 + (relativeVolume.Value - 1.0) * RoomPerRv);
        }

        // Calrarel's momentum case: a stock under $20, moving >= 10% on the day,
        // with the RV known, gets 4, 5 or 6 percent by its RV (3x, 5x, 10x);
        // 0 otherwise.
        public static double MomentumFloor(double price, double? dayPercent, double? relativeVolume)
        {
            if (price <= 0 || price >= MomentumUnder) return 0;
            // The absolute value makes a 10% drop qualify just as a 10% rise does.
            if (dayPercent == null || Math.Abs(dayPercent.Value) < MomentumDayMove) return 0;
            if (relativeVolume == null) return 0;
            double rv = relativeVolume.Value;
            if (rv >= 10) return 6;
            if (rv >= 5) return 5;
            if (rv >= 3) return 4;
            return 0;
        }

        // Own-trade exits (#143a): a Person's own long has no Smart Stop
        // required, but it DOES have a stop - the wider of its swing and its
        // Smart Stop, never under PersonsLeastPercent.
        public static double PersonsStop(double? swingPercent, double? smartStopPercent)
        {
            // A missing value reads as 0, so with both null the stop is the 8% floor.
            return Math.Max(PersonsLeastPercent,
                Math.Max(swingPercent.GetValueOrDefault(), smartStopPercent.GetValueOrDefault()));
        }

        public static string PersonsLine(string symbol, double percent)
        {
            return symbol + ": your own trade - a wide " + percent.ToString("0.#")
                + "% stop, not a tight one; move it with Stop $ if you want it elsewhere.";
        }

        // The stock has no Smart Stop and not enough bars to measure a
        // swing: the trade says so plainly and waits for a real stop.
        public static string NoStopYetLine(string symbol)
        {
            return symbol + " has no stop yet - no Smart Stop and not enough bars to"
                + " measure its swing, and I never guess one. It goes in the moment"
                + " a real one is known; set your own any time with Stop $.";
        }

        public static string RealStopLine(string symbol, double percent, bool fromSmartStop)
        {
            return symbol + " has a real stop now: " + percent.ToString("0.#")
                + "%, from its " + (fromSmartStop ? "Smart Stop" : "own swing") + ".";
        }

        public static string WiderLine(string symbol, double wasPercent, double swingPercent)
        {
            return symbol + ": a " + wasPercent.ToString("0.#")
                + "% stop sits inside its normal wiggle today - its own swing is "
                + swingPercent.ToString("0.#") + "%, so that's the stop.";
        }

        public static string Line(string symbol, string column, double percent)
        {
            return symbol + ": no " + column + " value yet - its own swing today says "
                + percent.ToString("0.#") + "%, so that's the stop (not a flat 2%).";
        }
    }
}
