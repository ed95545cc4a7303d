namespace EvvoTia.BrokeragePlusV2;

using System;
using System.Globalization;

/// <summary>
/// Says back when getting out was the right call: after the exit (the person's or Timo's own) the
/// stock moved against the old position by enough dollars and enough percent, within the watch
/// window, to be worth a note.
///
/// Pure: no settings, no broker session - the gating around it is the caller's.
/// </summary>
public static class TimoExitCheck
{
    /// <summary>The saved amount a note must be worth.</summary>
    public const double MinSavedDollars = 10.0;

    /// <summary>The move since the exit, in percent of the exit price, that makes the saving worth saying.</summary>
    public const double MinMovePercent = 1.0;

    /// <summary>How long after the exit, in minutes, the outcome still counts.</summary>
    public const double WatchMinutes = 60.0;

    /// <summary>How much being out was worth: per share how much better you had done to stay, times
    /// the shares. Positive means the exit was right.</summary>
    public static double Saved(bool wasShort, double exitPrice, double last, double shares)
    {
        // The negated comparisons also reject NaN, so a missing or bad quote yields no saving
        // rather than a NaN that would slip past the dollar check.
        if (!(exitPrice > 0) || !(last > 0)) return 0.0;
        // A short gains when the price rises after the exit; a long when it falls. Example: long
        // exit at 10.00, last 9.50, 40 shares gives 0.50 * 40 = 20 dollars saved.
        return (wasShort ? (last - exitPrice) : (exitPrice - last)) * Math.Abs(shares);
    }

    /// <summary>Is the outcome worth saying at all?</summary>
    public static bool WorthSaying(bool wasShort, double exitPrice, double last, double shares, double minutesSinceExit)
    {
        // Outside the watch window, or with a negative age, the outcome no longer counts whatever
        // the move.
        if (minutesSinceExit < 0 || minutesSinceExit > WatchMinutes) return false;
        if (!(exitPrice > 0)) return false;
        double saved = Saved(wasShort, exitPrice, last, shares);
        // Both floors must hold: 5 shares on a 10.00 exit need a 2.00 move to reach 10 dollars,
        // while 1000 shares reach it on 0.01 but still need 0.10 for one percent.
        double movePercent = Math.Abs(last - exitPrice) / exitPrice * 100.0;
        return saved >= MinSavedDollars && movePercent >= MinMovePercent;
    }

    /// <summary>
    /// Sub-dollar prices get four decimals so a penny stock's exit price does not round to a
    /// misleading figure.
    /// </summary>
    private static string P(double v) => "$" + v.ToString(v < 1.0 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);

    /// <summary>The note itself, worded for the person's exit or Timo's own.</summary>
    public static string Line(string symbol, bool byPerson, bool wasShort, double exitPrice, double last, double shares)
    {
        double saved = Saved(wasShort, exitPrice, last, shares);
        double move = Math.Abs(exitPrice - last);
        // Moves under a cent keep four decimals so the note never reads as a zero move.
        string movement = "$" + move.ToString(move >= 0.01 ? "0.00" : "0.0000", CultureInfo.InvariantCulture) + (wasShort ? " higher" : " lower");
        // The saving is said in whole dollars; a negative value is not screened out here, so
        // callers should gate on WorthSaying first.
        string s = "$" + Math.Round(saved).ToString("0", CultureInfo.InvariantCulture);
        return byPerson
            ? $"Great call on {symbol}: it's {movement} since you got out at {P(exitPrice)} - being out saved {s}."
            : $"Good exit on {symbol}: it's {movement} since I got out at {P(exitPrice)} - being out saved {s}.";
    }
}
