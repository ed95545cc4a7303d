using System;
using System.Collections.Generic;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A fixed stock and a fixed morning, so "would have done" means the same
    /// thing every time it's opened and the section matches the picture on it.
    /// </summary>
    public static class MmRiskExample
    {
        /// <summary>One morning, the same shape for every stock below. A
        /// session of 78 five-minute bars; the example draws 56 of them, with
        /// the entry on bar eleven.
        /// </summary>
        public const int BarCount = 56;
        public const int EntryIndex = 11;
        public const int BarMinutes = 5;
        public const int SessionBars = 78;
        public const int MinimumBars = 12;

        /// <summary>Picks the last bars to show out of <paramref name="count"/>
        /// and where the entry bar sits among them. Fewer than a dozen bars
        /// shows nothing. A window of at least BarCount keeps the entry at
        /// EntryIndex; a shorter one puts it a fifth of the way in.
        /// </summary>
        public static bool ChooseWindow(int count, out int first, out int entry)
            => ChooseWindow(count, BarCount, out first, out entry);

        public static bool ChooseWindow(int count, int wanted, out int first, out int entry)
        {
            first = 0;
            entry = 0;
            if (count < MinimumBars) return false;
            // The window is never shorter than MinimumBars and never longer than what is
            // available; 30 bars with the default wanted shows all 30.
            int used = Math.Min(Math.Max(MinimumBars, wanted), count);
            first = count - used;
            entry = used >= BarCount
                ? EntryIndex
                : Math.Max(2, used / (BarCount / EntryIndex));
            return true;
        }

        /// <summary>
        /// The sample stocks, one per price range, each with the volatility
        /// and spread its example bars are built from (see <see cref="Bars"/>).
        /// </summary>
        public static readonly Stock[] Stocks =
        {
            new Stock { Key = "Small", Name = "low-float runner", Price = 4.20m,
                        Volatility = 0.016, Spread = 0.04m, LikeSymbol = "SOFI" },
            new Stock { Key = "Medium", Name = "mid-cap mover", Price = 48m,
                        Volatility = 0.0065, Spread = 0.03m, LikeSymbol = "UBER" },
            new Stock { Key = "Large", Name = "large-cap", Price = 185m,
                        Volatility = 0.0032, Spread = 0.05m, LikeSymbol = "AAPL" },
        };

        public sealed class Stock
        {
            public string Key;
            public string Name;
            public decimal Price;
            public double Volatility;
            public decimal Spread;
            public string LikeSymbol;
        }

        /// <summary>
        /// A typed symbol, trimmed and upper-cased, or null when it is empty,
        /// longer than twelve characters, or holds anything but letters,
        /// digits, dots, dashes and slashes (BRK.B, RDS-A).
        /// </summary>
        public static string CleanSymbol(string typed)
        {
            string symbol = (typed ?? "").Trim().ToUpperInvariant();
            // MinimumBars doubles here as the twelve-character limit on a symbol, so changing one
            // changes the other.
            if (symbol.Length == 0 || symbol.Length > MinimumBars) return null;
            foreach (var c in symbol)
            {
                if (char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '/') continue;
                return null;
            }
            return symbol;
        }

        /// <summary>
        /// A spread of a few hundredths of a percent of the price, and never
        /// under one cent.
        /// </summary>
        public static decimal TypicalSpread(decimal price)
            => Math.Max(0.01m, Math.Round(price * 0.0002m, 2));

        public static Stock Find(string key)
        {
            foreach (var stock in Stocks)
                if (stock.Key == key) return stock;
            // An unknown key falls back to the Medium stock rather than returning null.
            return Stocks[1];
        }

        // ------------------------------------------------------------- path

        /// <summary>
        /// Eleven bars climbing into the entry, then a drifting wave after
        /// it, with noise on every bar. The whole path is scaled so the entry
        /// bar closes exactly at the stock's price; a short mirrors it around
        /// that price. Seeded by price range, so the same stock always draws
        /// the same morning.
        /// </summary>
        internal static List<FocusCandle> Bars(Stock stock, bool isLong, DateTime start)
        {
            double price = (double)stock.Price;
            double volatility = stock.Volatility;
            // Each price range has a fixed, non-zero seed, so the Lehmer generator below always
            // draws the same morning for that stock.
            int seed = stock.Key == "Small" ? 7 : stock.Key == "Large" ? 23 : EntryIndex;
            double Next()
            {
                // This is a Park–Miller step. The product is taken in long so the multiplication
                // cannot overflow before the modulus, and the result stays between 1 and 2^31−2.
                seed = (int)(seed * 16807L % 2147483647L);
                return seed / 2147483647.0;
            }

            double Noise()
            {
                // Irwin-Hall height, so the tape breathes instead of
                // ticking up the same amount twenty times over.
                double sum = 0;
                for (int k = 0; k < 4; k++) sum += Next();
                // The sum of four uniforms has a mean of 2; subtracting 2 centres the noise on
                // zero, and dividing by 1.15 scales its spread.
                return (sum - 2) / 1.15;
            }

            var ticks = new double[BarCount];
            // The path starts about three volatilities below the price, so the climb up to the
            // entry has room to show.
            double p = price * (1 - volatility * 3);
            for (int i = 0; i < BarCount; i++)
            {
                double step = i < EntryIndex
                    ? volatility * 0.35
                    : Math.Sin(i / 7.0) * volatility * 0.25 + volatility * 0.05;
                p *= 1 + step + Noise() * volatility * (stock.Key == "Large" ? 0.8 : 1.0);
                ticks[i] = p;
            }

            // Rescaling every bar by one factor keeps the shape and makes the entry bar close
            // exactly at the stock's price.
            double fill = price / ticks[EntryIndex];
            for (int i = 0; i < ticks.Length; i++) ticks[i] *= fill;

            if (!isLong)
                // The mirror image on the far side of the entry: same noise,
                // same shape, a falling stock instead of a rising one.
                for (int i = 0; i < ticks.Length; i++) ticks[i] = 2 * price - ticks[i];

            var bars = new List<FocusCandle>();
            for (int i = 0; i < BarCount; i++)
            {
                // Each bar opens at the previous close, so the candles join without gaps; the
                // first bar opens at its own close.
                double open = i > 0 ? ticks[i - 1] : ticks[i];
                double close = ticks[i];
                double reach = price * volatility * 0.35;
                bars.Add(new FocusCandle
                {
                    Time = start.AddMinutes(i * BarMinutes),
                    Open = open,
                    Close = close,
                    High = Math.Max(open, close) + reach * (0.3 + Next()),
                    Low = Math.Min(open, close) - reach * (0.3 + Next())
                });
            }
            return bars;
        }
    }
}
