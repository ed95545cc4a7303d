using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2 {
    // Half of a winning position is banked; the other half rides as a runner on
    // a wider trail that can never turn into a loss.
    public static class TimoRunner {

        // The runner's trail rides twice as wide as the normal one.
        public const double RunnerTrailFactor = 2.0;

        public static bool ShouldBank(bool timo, int profitTakesTaken,
            decimal shares, double entry, double last, bool isShort,
            bool alreadyRunner) {
            // Banks once per position only: at least two shares, valid positive prices, and no
            // earlier profit take or runner.
            if (!timo || alreadyRunner || profitTakesTaken > 0 || Math.Abs(shares) < 2m || !( entry > 0) || !( last > 0)) {
                return false;
            }
            // Only while in profit; equal to entry is not a gain.
            return isShort ? last < entry : last > entry;
        }

        // About half, but always at least one share banked and one kept.
        public static decimal BankShares(decimal shares) {
            decimal total = Math.Abs(shares);
            decimal half = Math.Floor(total / 2m);
            // 5 shares bank 2 and keep 3; 2 bank 1 and keep 1; 1 share would give 1 and keep none,
            // which ShouldBank prevents.
            return Math.Max(1m, Math.Min(half, total - 1m));
        }

        public static decimal RunnerTrailPercent(decimal trailPercent) {
            return trailPercent * 2m;
        }

        // The runner's stop never gives back the entry.
        public static double Floor(double entry, double bankPrice, double stopPercent, bool isShort) {
            // Negative stop percents count as zero. Long at entry 10, bank 11, 5%: max(10, 10.45)
            // = 10.45, never below entry.
            double stop = Math.Max(0, stopPercent) / 100;
            return isShort
                ? Math.Min(entry, bankPrice * (1 + stop))
                : Math.Max(entry, bankPrice * (1 - stop));
        }

        public static double Clamp(double trail, double floor, bool isShort) {
            // Long trails never drop under the floor and short trails never rise over it.
            return isShort ? Math.Min(trail, floor) : Math.Max(trail, floor);
        }

        public static bool StalePriceSaysNo(double brokerLast, double trail, bool isShort) {
            if (!(brokerLast > 0) || !(trail > 0)) {
                return false;
            }
            // A tenth-percent band so a broker price a hair past the trail is not taken as a
            // breach; a missing or zero price or trail never says no.
            return isShort ? brokerLast < trail * 0.999 : brokerLast > trail * 1.001;
        }

        private static string Price(double n) {
            // Sub-dollar prices get four decimals.
            return "$" + n.ToString(n < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }

        public static string BankLine(string symbol, decimal banked, decimal kept, double bankPrice,
            double gainDollars, double floor, bool isShort) {
            return symbol + " pulled back to my trail at " + Price(bankPrice) + ". I banked " +
                banked.ToString("0", CultureInfo.InvariantCulture) + " shares" +
                (gainDollars > 0 ? " (+$" + gainDollars.ToString("0.00", CultureInfo.InvariantCulture) + ")" : "") +
                " and I'm letting the other " + kept.ToString("0", CultureInfo.InvariantCulture) +
                " ride with a wider trail. They can't turn into a loss: the stop is " +
                (isShort ? "at " + Price(floor) + " or lower." : "at " + Price(floor) + " or better.");
        }
    }
}
