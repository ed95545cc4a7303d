using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // #125: a FLUSH EXAMPLE - one long buy below the stock's day high while the
    // dump was still going, captured the instant it is made. Calrarel: the trades
    // that don't look good "is what I wanna see grabbed the same time, because
    // that will train the AI to recognize those trades AND see their outcome -
    // which would be great, because I would know the low price was missed".
    //
    // This is NOT a rule and NOT an alert: the buy is recorded with its
    // context so it can be graded afterwards (did it get a second shot? did
    // it find the bottom afterwards?) without squinting at a chart. Nothing
    // here buys, sells or changes a stop.
    public sealed class CalrarelFlushExample
    {
        public const double MinOffHighPercent = 15.0; // below this a pullback, not a flush

        public string Id;             // symbol-time-shares@price
        public string Symbol;
        public DateTime At;
        public double Price, Shares;
        public int Lot;

        // The context the machine must not have to look up again on grade day.
        public double DayHigh, DayLow;           // today's, including the price asked
        public double OffHigh, OverLow;          // percent off high / over low
        public int MinutesSinceHigh, MinutesSinceLow, MinutesSinceOpen;
        public double? Fcp, Fop, VwapDist, Rd, R5m, R15m;

        // Relative volume at the capture, null when it isn't known - a
        // missing number stays missing.
        public double? Rv;

        //   VolumeDryUp    volume over the last five minutes against the
        //                  average over the run from the high down to the
        //                  low (< 1 = gone quiet).
        //   FlushSpike     the biggest minute from the high on against the
        //                  average up to and including the high.
        //   NewLowsLast5   how many of the last five checked minutes after
        //                  the high made a FRESH day low - a stock still
        //                  making lows isn't done yet.
        //   HigherLow      at least three minutes after the flush low, and
        //                  the last three all hold above it.
        //   Retests        later minutes that came back within 2% of the low -
        //                  a flush that keeps failing below a spot is a shelf.
        public double? VolumeDryUp, FlushSpike;
        public int NewLowsLast5, Retests;
        public bool HigherLow;

        // Outcome from the day's minutes AFTER the capture - null until they
        // exist (grade day), and null when the day's data stops first.
        public double? MaxUp, MaxDown, After30, After60, AtClose;
        public int? MinutesToMaxUp;

        public static string IdFor(string symbol, DateTime at, double shares, double price)
        {
            return (symbol ?? "").ToUpperInvariant() + "-" + at.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                + "-" + shares.ToString("0", CultureInfo.InvariantCulture) + "@"
                + price.ToString("0.####", CultureInfo.InvariantCulture);
        }

        // Reads the context from the day's minutes up to the capture - the
        // position readings come from CalrarelTradeRecord, so the trade records
        // and the flush examples agree on what "the open" and "the range" are.
        public static CalrarelFlushExample Read(string symbol, DateTime at, long atSec,
            double price, double shares, int lot, IList<TimoBar> today,
            double? prevClose = null, double? rv = null)
        {
            // Fewer than three bars can't show a high, a run down and a low.
            if (today == null || today.Count < 3 || price <= 0) return null;
            // Only minutes fully closed by the capture count; the minute still forming is left
            // out.
            var bars = today.Where(x => x.T + 60 <= atSec).ToList();
            if (bars.Count < 3) return null;
            // A last closed minute more than three minutes before the capture means the bars are
            // stale for this moment.
            if (atSec - (bars[bars.Count - 1].T + 60) > 180) return null; // not today's tape

            // Day high over the closed minutes, or the quote itself when it
            // reads above them.
            int hi = 0; for (int i = 1; i < bars.Count; i++) if (bars[i].H > bars[hi].H) hi = i;
            double high = Math.Max(bars[hi].H, price);
            int hiIdx = hi;
            // The low is searched only from the high onward, so it is the bottom of this flush,
            // not an earlier low of the day.
            int lo = hi; for (int i = hi; i < bars.Count; i++) if (bars[i].L < bars[lo].L) lo = i;
            double low = Math.Min(bars[lo].L, price);
            // For example, a high of 10.00 and a price of 8.00 is 20% off the high, which counts
            // as a flush; 8.60 is only 14% off and is refused.
            double offHigh = (high - price) / high * 100;
            if (offHigh < MinOffHighPercent) return null; // a pullback, not a flush

            var fe = new CalrarelFlushExample
            {
                Id = IdFor(symbol, at, shares, price), Symbol = symbol, At = at,
                Price = price, Shares = shares, Lot = lot,
                DayHigh = high, DayLow = Math.Min(low, bars.Min(x => x.L)),
                OffHigh = Math.Round(offHigh, 2),
                OverLow = Math.Round((price - low) / low * 100, 2),
                MinutesSinceHigh = (int)((atSec - bars[hi].T) / 60),
                MinutesSinceLow = (int)((atSec - bars[lo].T) / 60),
                MinutesSinceOpen = (int)((atSec - bars[0].T) / 60),
                Rv = rv,
                Fcp = prevClose is null || prevClose <= 0 ? (double?)null
                    : Math.Round((price - prevClose.Value) / prevClose.Value * 100, 2),
                Fop = TimoTradeRecord.FromOpen(bars, price),
                VwapDist = TimoTradeRecord.VwapDistance(bars, price),
                Rd = TimoTradeRecord.RangePosition(bars, price),
                R5m = TimoTradeRecord.RangePosition(bars, price, 5),
                R15m = TimoTradeRecord.RangePosition(bars, price, 15),
            };

            // The flush: the bars from the high down to the low.
            var run = bars.Skip(hiIdx).Take(lo - hiIdx + 1).ToList();
            // The run always holds at least the high bar, so a zero average means there was no
            // volume, not that the run is empty.
            double runAvg = run.Count > 0 ? run.Average(x => x.V) : 0;
            if (runAvg > 0)
                fe.VolumeDryUp = Math.Round(bars.Skip(Math.Max(0, bars.Count - 5)).Average(x => x.V) / runAvg, 2);
            var all = bars.Take(hiIdx + 1).ToList();
            double allAvg = all.Count > 0 ? all.Average(x => x.V) : 0;
            // The spike divides by the average volume up to and including the high, so a flush on
            // heavier minutes reads above 1.
            if (allAvg > 0) fe.FlushSpike = Math.Round(bars.Skip(hiIdx).Max(x => x.V) / allAvg, 2);

            double runLow = double.MaxValue;
            // The running low starts at the open, so "fresh" means a new low for the whole day,
            // not just since the high.
            for (int i = 0; i < bars.Count; i++)
            {
                bool fresh = bars[i].L < runLow;
                runLow = Math.Min(runLow, bars[i].L);
                // Only the last five bars that also come after the high are counted, so the count
                // is between 0 and 5.
                if (fresh && i >= bars.Count - 5 && i > hiIdx) fe.NewLowsLast5++;
            }
            fe.HigherLow = bars.Count - 1 - lo >= 3
                && bars.Skip(bars.Count - 3).All(x => x.L > low * 1.002);
            for (int i = lo + 1; i < bars.Count; i++)
                if (bars[i].L <= low * 1.02) fe.Retests++;
            return fe;
        }

        // The outcome from the same symbol's minutes after the capture.
        // Whatever the day's data doesn't reach stays null.
        public void ReadOutcome(IList<TimoBar> today, long atSec)
        {
            if (today == null || Price <= 0) return;
            // This includes the minute the capture fell in, which Read left out as still open.
            var after = today.Where(x => x.T + 60 > atSec).ToList();
            if (after.Count == 0) return;
            Func<double, double> pct = p => Math.Round((p - Price) / Price * 100, 2);
            // If several bars share the same top high, the ordering is stable, so the earliest of
            // them is taken.
            var top = after.OrderByDescending(x => x.H).First();
            MaxUp = pct(top.H);
            MaxDown = pct(after.Min(x => x.L));
            // A top inside the capture minute would come out negative; it is clamped to 0.
            MinutesToMaxUp = (int)Math.Max(0, (top.T - atSec) / 60);
            // The first minute starting at least 30 (then 60) minutes after the capture. It stays
            // null when the data ends before that.
            int i30 = after.FindIndex(x => x.T >= atSec + 1800);
            int i60 = after.FindIndex(x => x.T >= atSec + 3600);
            After30 = i30 >= 0 ? (double?)pct(after[i30].C) : null;
            After60 = i60 >= 0 ? (double?)pct(after[i60].C) : null;
            // AtClose is the last minute available, which is the close only when the day's data
            // runs to it.
            AtClose = pct(after[after.Count - 1].C);
        }

        public JObject ToJson(string kind, string account)
        {
            var j = new JObject
            {
                ["kind"] = kind, ["id"] = Id, ["account"] = account ?? "",
                ["symbol"] = Symbol,
                ["at"] = At.ToString("o", CultureInfo.InvariantCulture),
                ["price"] = Price, ["shares"] = Shares, ["lot"] = Lot,
                ["dayHigh"] = DayHigh, ["dayLow"] = DayLow,
                ["offHigh"] = OffHigh, ["overLow"] = OverLow,
                ["minSinceHigh"] = MinutesSinceHigh, ["minSinceLow"] = MinutesSinceLow,
                ["minSinceOpen"] = MinutesSinceOpen,
                ["newLowsLast5"] = NewLowsLast5, ["higherLow"] = HigherLow, ["retests"] = Retests,
            };
            // Missing readings are left out of the JSON rather than written as null or 0.
            Action<string, double?> add = (k, v) => { if (v.HasValue) j[k] = v.Value; };
            add("fcp", Fcp); add("fop", Fop); add("vwapDist", VwapDist);
            add("rd", Rd); add("r5m", R5m); add("r15m", R15m); add("rv", Rv);
            add("volumeDryUp", VolumeDryUp); add("flushSpike", FlushSpike);
            add("maxUp", MaxUp); add("maxDown", MaxDown);
            add("after30", After30); add("after60", After60); add("atClose", AtClose);
            if (MinutesToMaxUp.HasValue) j["minToMaxUp"] = MinutesToMaxUp.Value;
            return j;
        }

        public string SavedLine()
        {
            return "saved your " + Symbol + " buy at $" + Price.ToString("0.00##", CultureInfo.InvariantCulture)
                + " as a flush example - " + Math.Round(OffHigh).ToString("0", CultureInfo.InvariantCulture)
                + "% off its high" + (Lot > 1 ? ", buy " + Lot + " in it today" : "")
                + ". I'm learning which lows you buy.";
        }
    }
}
