using CyleNia.Logging;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The trace of account and position bookkeeping (accounts forgotten, brokers connecting and
    /// dropping) that explains why a position came or went.
    /// </summary>
    internal static class PositionLog
    {
        public static void Log(object owner, string text)
        {
            TILogger.Information(text, owner?.GetType().Name ?? "PositionLog");
        }
    }
}
