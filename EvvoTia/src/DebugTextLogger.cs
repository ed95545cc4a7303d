using System;

namespace EvvoTia
{
    /// <summary>
    /// The program's debug log: lines from anywhere (the robot, the Money Machine sessions, the
    /// paper broker), each stamped with the time and the type of its source, appended at once to
    /// a dated file in the data directory ("DebugText_yyyyMMdd.log") by a BufferedDebugLogger.
    /// </summary>
    public static class DebugTextLogger
    {
        private static readonly Lazy<BufferedDebugLogger> _logger =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("DebugText_", 1000, true));

        /// <summary>Logs one line from the source.</summary>
        public static void Log(object source, string text)
        {
            _logger.Value.Log(source, text);
        }
    }
}
