using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2 {
  // No buying a long at the top 15% of the day's range, and no shorting at the
  // bottom 15%.
  public static class TimoNoChase {
    /// <summary>
    /// The short side mirrors this value: at or below 15% counts as chasing.
    /// </summary>
    public const double TopOfRangePercent = 85; // place of the day's range
    // at or above this means "at the top"
    // A day's swing this many times the stop is too wide for an entry.
    public const double SwingTooWideTimes = 2.5;
    public static bool SwingTooWide(double? swingPercent, double maxStopPercent) {
      return swingPercent.HasValue && maxStopPercent > 0
             && swingPercent.Value > maxStopPercent * SwingTooWideTimes;
    }
    // the refusal reason, naming both numbers
    public static string SwingTooWideLine(string symbol, double swingPercent,
                                          double maxStopPercent) {
      return symbol + " swings about " + Math.Round(swingPercent).ToString("0", CultureInfo.InvariantCulture)
             + "% today - far more than my " + maxStopPercent.ToString("0.#", CultureInfo.InvariantCulture)
             + "% stop can hold, so it's not a normal entry for me: a stop that tight gets"
             + " shaken out in seconds.";
    }

    public static double? Place(IList<TimoBar> bars, double last) {
      return TimoTradeRecord.RangePosition(bars, last); // the session's own place
    }

    public static bool Chasing(bool isShort, double? place) {
      if (!place.HasValue) return false;
      // An unknown place never blocks an entry.
      return isShort ? place.Value <= 100 - TopOfRangePercent : place.Value >= TopOfRangePercent;
    }

    // How far, in percent of the last price, the price must move to leave the
    // chase zone; 0 when it is already out.
    public static double? ReachToLeaveTop(IList<TimoBar> bars, double last, bool isShort) {
      if (bars == null || bars.Count == 0 || last <= 0) return null;
      // Folds the last price into the range so a fresh high or low counts before a bar records it.
      double high = Math.Max(last, bars.Max(b => b.H));
      double low = Math.Min(last, bars.Min(b => b.L));
      // A flat range has no meaningful edge, so it returns null.
      if (high <= low) return null;
      double edge = isShort
        ? low + (high - low) * (100 - TopOfRangePercent) / 100.0
        : low + (high - low) * TopOfRangePercent / 100.0;
      double pct = (isShort ? edge - last : last - edge) / last * 100.0;
      // Adds 0.1 point of margin so the target lands just outside the zone. For example, range 10
      // to 20 gives an edge at 18.5; a long at 19.5 needs about 5.13 + 0.1 = 5.23%.
      return pct > 0 ? Math.Round(pct + 0.1, 2) : 0;
    }

    public static string Line(string symbol, bool isShort, double place) {
      return symbol + " is at the " + (isShort ? "bottom" : "top") + " of its day ("
             + place.ToString("0", CultureInfo.InvariantCulture)
             + "% of the range) - I don't chase it there. I'm watching for a "
             + (isShort ? "bounce" : "dip") + " to my price.";
    }
  }
}
