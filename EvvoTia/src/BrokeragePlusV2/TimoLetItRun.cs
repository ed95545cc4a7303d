using System;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2 {
  // While an entry keeps making new highs, the stop is held rather than moved.
  public static class TimoLetItRun {
    public static bool MakingNewHighs(TimoOpportunity.Mark mark, DateTime enteredAt,
                                      DateTime now, int stallMinutes) {
      return mark != null && mark.BestAt.HasValue
        && mark.BestAt.Value > enteredAt
        && (now - mark.BestAt.Value).TotalMinutes < Math.Max(1, stallMinutes);
    }
    public static bool Streaking(TimoOpportunity.Mark mark, DateTime enteredAt,
                                 DateTime now, int stallMinutes) {
      return MakingNewHighs(mark, enteredAt, now, stallMinutes);
    }

    // the share of the gain between entry and best price that the stop keeps
    public const double KeepShare = 0.5;
    public static double? KeepHalfStop(double entry, double? bestPrice, bool isShort,
                                       bool atBreakevenOrBetter) {
      // Only for positions at breakeven or better with a known positive best price.
      if (!atBreakevenOrBetter || entry <= 0 || !bestPrice.HasValue || bestPrice.Value <= 0)
        return null;
      double gain = isShort ? entry - bestPrice.Value : bestPrice.Value - entry;
      if (gain <= 0) return null;
      // Keeps half the best gain: long entry 10, best 12 gives a stop at 11. Rounded to 4 places
      // for sub-dollar prices.
      return Math.Round(isShort ? entry - gain * KeepShare : entry + gain * KeepShare, 4);
    }

    // A stop only counts on the safe side of the last price: under it for a long,
    // over it for a short.
    public static double? Safe(double? stop, double last, bool isShort) {
      // A stop equal to the last price is rejected too, so the order never triggers immediately.
      if (!stop.HasValue || last <= 0 || (isShort ? stop.Value <= last : stop.Value >= last))
        return null;
      return stop;
    }

    // A stop only ever tightens: higher for a long, lower for a short.
    public static bool Better(double? oldStop, double newStop, bool isShort) {
      // With no existing stop, any new stop counts as better.
      return !oldStop.HasValue || (isShort ? newStop < oldStop.Value : newStop > oldStop.Value);
    }

    public static bool KeepThroughSwitch(double openProfit, TimoOpportunity.Mark mark, DateTime enteredAt,
                                         DateTime now, int stallMinutes) {
      // Only profitable positions that are still making new highs stay open through a side switch.
      return openProfit > 0 && MakingNewHighs(mark, enteredAt, now, stallMinutes);
    }

    public static string KeptLine(string symbol, double stop) {
      return "ValdeRio says: " + symbol + " is still making new highs, so I'm letting it run - my stop is at $"
             + stop.ToString("0.00##", CultureInfo.InvariantCulture) + " to keep the gain.";
    }
  }
}
