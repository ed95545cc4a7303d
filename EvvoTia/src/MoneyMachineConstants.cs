using System;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
  public static class MoneyMachineConstants
  {
    public const int STOP_MINUTES_BEFORE_CLOSE = 5;

    public const int EXIT_COUNTDOWN_SECONDS = 60;

    public const string MONEY_MACHINE_ENTRY_METHOD = "Money Machine";

    public const int TRADEWAVE_TIMEOUT_SECONDS = 5;

    /// <summary>
    /// Config fragment that sorts ascending, used for short setups.
    /// </summary>
    public const string SHORT_CONFIG_STRING = "sort=Min";

    // The latest time at which the Money Machine will still open new positions: an hour before
    // the end of post-market.
    public static DateTime LatestEntryLocalTime(DateTime now)
    {
      // Uses the session for now's date. Example: post-market ending 20:00 gives 19:00.
      TradingSession.Session session = TradingSession.Current(now);
      return session.PostEnd.AddHours(-1);
    }
  }
}
