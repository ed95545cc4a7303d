using System;

namespace EvvoTia
{
  // Pure decision for the TESTED exit (time / minutes-before-close /
  // percent-gain). It takes the market time as a plain DateTime.
  public static class MoneyMachineTestedExit
  {
    /// <summary>
    /// Not read in this file.
    /// </summary>
    public const double HoldSeconds = 30.0;

    // How long the position has been open, measured from the fill when we
    // have one, otherwise from the entry.
    public static double HeldMinutes(MoneyMachineSymbolPositionClass position, DateTime nowInMarketTime)
    {
      return (nowInMarketTime - (position.EntryFilledTime ?? position.EntryTime)).TotalMinutes;
    }

    // Returns the trigger text or null when no TESTED condition trips.
    public static string Why(MoneyMachineSymbolPositionClass position, bool marketOpen, bool halted,
                             bool exiting, double heldMinutes, double minutesToClose, double? lastPrice)
    {
      // No decision until the entry price is confirmed, the market is open, trading is not halted,
      // and no exit is already under way.
      if (position == null || !position.Open || !position.EntryPriceUpdated || !marketOpen || halted || exiting)
        return null;

      // A value of zero or less disables a rule. The checks run in a fixed order, so the held-time
      // reason wins when several rules trip.
      if (position.TestedExitAfterMinutes > 0 && heldMinutes >= position.TestedExitAfterMinutes)
        return "held " + position.TestedExitAfterMinutes + " minutes";

      // minutesToClose > 0 keeps this rule from firing once the close has already passed.
      if (position.TestedExitMinutesBeforeClose > 0 && minutesToClose > 0
        && minutesToClose <= position.TestedExitMinutesBeforeClose)
        return position.TestedExitMinutesBeforeClose + " minutes before the close";

      if (position.TestedExitAtGainPercent > 0 && lastPrice.HasValue && position.EntryPrice > 0)
      {
        // Gain is signed by direction. Example: short at 50, last 48: gain 2, which is 4%, so a 4%
        // target trips.
        double gain = position.ShortPosition
          ? position.EntryPrice - lastPrice.Value
          : lastPrice.Value - position.EntryPrice;
        if (gain / position.EntryPrice * 100.0 >= (double)position.TestedExitAtGainPercent)
          return "target of " + position.TestedExitAtGainPercent.ToString("0.##") + "% reached";
      }
      return null;
    }

    // True while now is still before the strategy start time (today).
    public static bool BeforeEntryStart(MoneyMachineSettingsClass strategy, DateTime nowLocal)
    {
      // Compares time of day only; the date part of StartTime is ignored.
      return strategy?.StartTime != null && nowLocal.TimeOfDay < strategy.StartTime.Value.TimeOfDay;
    }
  }
}
