using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The ledger, resolved into positions.
    ///
    /// Fills are grouped per symbol in time order. Each position carries the
    /// profit banked on shares already sold and the open profit of the shares
    /// still held, marked at the last price.
    /// </summary>
    public static class TimoCampaign
    {
        /// <summary>
        /// A buy becomes a NEW position after the account has been flat this
        /// long in the symbol.
        /// </summary>
        public const double IdleDays = 14;

        public sealed class Fill
        {
            public string Symbol;
            public bool IsBuy;
            public double Shares;
            public double Price;
            public DateTime At;
            public double? M5, M15, MDay;
            public string Kind = "fill";
        }

        public sealed class Board
        {
            public string Symbol;
            public double Shares;
            /// <summary>Profit from shares already closed.</summary>
            public double Banked;
            public double AverageCost;
            public double MoneyIn, MoneyOut;
            /// <summary>
            /// False for an open position that has no usable last price: no
            /// unrealized number is shown for it.
            /// </summary>
            public bool Priced;
            /// <summary>Shares * (last price - average cost).</summary>
            public double Open;
            public DateTime FirstAt;
            public double FirstPrice;
            public double Total { get { return Banked + Open; } }
            public double? NetCost
            {
                // Money in minus money out, spread over the shares still held; banked profit
                // lowers it. For example 100 in at $10, 50 out at $12: (1000 - 600) / 50 = $8.
                // Null when flat.
                get { return Shares > 1e-9 ? (double?)((MoneyIn - MoneyOut) / Shares) : null; }
            }
        }

        static string Key(Fill f)
        {
            // The symbol is case-folded, the time is taken to the second, and shares and price to
            // four decimals, so fills that differ only below those precisions count as the same.
            return (f.Symbol ?? "").ToUpperInvariant() + "|"
                 + f.At.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "|"
                 + f.IsBuy + "|"
                 + f.Shares.ToString("0.####", CultureInfo.InvariantCulture) + "|"
                 + f.Price.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The incoming fills that are not already in the ledger. Matching is
        /// by count: each ledgered fill absorbs one identical incoming fill, so
        /// two genuine identical fills are both kept when only one is ledgered.
        /// </summary>
        public static List<Fill> NewOnes(IEnumerable<Fill> ledger, IEnumerable<Fill> incoming)
        {
            var seen = new Dictionary<string, int>();
            // Only real fills are counted as ledgered; seed entries never absorb an incoming fill.
            foreach (var f in (ledger ?? Enumerable.Empty<Fill>()).Where(x => x != null && "fill" == x.Kind))
            {
                string k = Key(f);
                int n; seen[k] = seen.TryGetValue(k, out n) ? n + 1 : 1;
            }
            var novel = new List<Fill>();
            foreach (var f in incoming ?? Enumerable.Empty<Fill>())
            {
                // Incoming fills with no symbol, or with zero or negative shares or price, are
                // dropped and never returned as new.
                if (f == null || string.IsNullOrEmpty(f.Symbol) || f.Shares <= 0 || f.Price <= 0) continue;
                string k = Key(f);
                int n;
                // Each ledger copy absorbs one incoming copy. With two ledgered and three incoming
                // identical fills, one is returned.
                if (seen.TryGetValue(k, out n) && n > 0) { seen[k] = n - 1; continue; }
                novel.Add(f);
            }
            return novel;
        }

        /// <summary>
        /// What an account HELD before today. A seed fill covers the shares the
        /// ledger does not explain: a long is priced at the broker's average
        /// cost, falling back to the close; a short at the close, falling back
        /// to the cost. It is written in the ledger as what it is: a seed.
        /// </summary>
        public sealed class Held
        {
            public string Symbol;
            public double Shares;
            public double Cost;
            public double Close;
        }

        /// <summary>
        /// The shares the ledger says are in the account before `day`.
        /// </summary>
        public static double SharesBefore(IEnumerable<Fill> ledger, string symbol, DateTime day)
        {
            // Buys add and sells subtract, counting only fills strictly before `day`; seeds
            // written earlier are included.
            return (ledger ?? Enumerable.Empty<Fill>())
                .Where(f => f != null && f.At < day && string.Equals(f.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .Sum(f => f.IsBuy ? f.Shares : -f.Shares);
        }

        public static List<Fill> Seeds(IEnumerable<Fill> ledger, IEnumerable<Held> heldBeforeToday, DateTime today)
        {
            var ledgerList = (ledger ?? Enumerable.Empty<Fill>()).Where(f => f != null).ToList();
            var seeds = new List<Fill>();
            foreach (var h in heldBeforeToday ?? Enumerable.Empty<Held>())
            {
                if (h == null || string.IsNullOrEmpty(h.Symbol)) continue;
                // Only the shares the ledger does not already explain get seeded; the difference
                // can be negative, which gives a short seed.
                double shares = h.Shares - SharesBefore(ledgerList, h.Symbol, today);
                if (Math.Abs(shares) < 1e-6) continue;
                double price = shares > 0
                    ? (h.Cost > 0 ? h.Cost : h.Close)
                    : (h.Close > 0 ? h.Close : h.Cost);
                // When neither cost nor close is positive, nothing is seeded for that symbol.
                if (price <= 0) continue;
                seeds.Add(new Fill
                {
                    Symbol = h.Symbol, IsBuy = shares > 0, Shares = Math.Abs(shares), Price = price,
                    At = today.AddSeconds(-1),  // before every real fill of the day, whatever their clocks say
                    Kind = "seed"
                });
            }
            return seeds;
        }

        /// <summary>
        /// One board per symbol: the latest position, with the profit banked
        /// on its sells and the open profit of what is still held. A buy after
        /// the account has been flat for IdleDays starts a new position.
        /// </summary>
        public static List<Board> Score(IEnumerable<Fill> ledger, Func<string, double?> lastFor)
        {
            var boards = new List<Board>();
            // Sorting by time comes before grouping, so each symbol's fills are walked in time
            // order.
            foreach (var g in (ledger ?? Enumerable.Empty<Fill>())
                .Where(f => f != null && !string.IsNullOrEmpty(f.Symbol) && f.Shares > 0 && f.Price > 0)
                .OrderBy(f => f.At)
                .GroupBy(f => f.Symbol.ToUpperInvariant()))
            {
                Board b = null;
                double cost = 0;      // $ out, of the shares still in hand
                // Shares sold beyond what is held are not opened as a short; they wait for later
                // buys to cover them.
                double candidate = 0; // shares sold beyond the position, not yet covered
                DateTime? flatSince = null;
                foreach (var f in g)
                {
                    double left = f.Shares;
                    if (f.IsBuy)
                    {
                        // a buy covers shares sold beyond the position before
                        // it opens anything
                        double cover = Math.Min(left, candidate);
                        candidate -= cover;
                        left -= cover;
                        // A buy used up entirely on covering changes neither the position nor the
                        // flat clock.
                        if (left <= 1e-9) continue;
                        // a new campaign opens after the account has been flat
                        // for IdleDays
                        bool gap = b == null
                            || (flatSince != null && (f.At - flatSince.Value).TotalDays >= IdleDays);
                        if (gap)
                        {
                            b = new Board { Symbol = g.Key, FirstPrice = f.Price, FirstAt = f.At };
                            // The old board is dropped, not added, so only each symbol's latest
                            // position is returned.
                            cost = 0;
                        }
                        flatSince = null;
                        b.Shares += left;
                        b.MoneyIn += left * f.Price;
                        cost += left * f.Price;
                    }
                    else
                    {
                        // a sell closes the open position first; what is left
                        // over waits for a later buy to cover it
                        double closes = b == null ? 0 : Math.Min(left, b.Shares);
                        if (closes > 1e-9)
                        {
                            // Average cost of the shares in hand. For example 100 at $10 and 100
                            // at $12 is $11; selling 50 at $13 banks 50 * 2 = $100 and takes $550
                            // off cost.
                            double avg = cost / b.Shares;
                            b.Banked += closes * (f.Price - avg);
                            b.MoneyOut += closes * f.Price;
                            cost -= closes * avg;
                            b.Shares -= closes;
                            // Snapping to zero stops float residue from keeping a position open,
                            // and it starts the flat clock.
                            if (b.Shares <= 1e-9) { b.Shares = 0; cost = 0; flatSince = f.At; }
                        }
                        candidate += left - closes;
                    }
                }

                if (b != null)
                {
                    b.AverageCost = b.Shares > 0 ? cost / b.Shares : 0;
                    double? px = b.Shares > 0 && lastFor != null ? lastFor(g.Key) : null;
                    // A flat board always counts as priced. An open one is priced only when a
                    // positive last price is known.
                    b.Priced = b.Shares == 0 || (px != null && px > 0);
                    b.Open = b.Shares > 0 && px != null && px > 0 ? b.Shares * (px.Value - b.AverageCost) : 0;
                    boards.Add(b);
                }
            }
            return boards;
        }
    }
}
