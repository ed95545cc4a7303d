using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The TIGmo close-and-restart log: what was held and how it was guarded when the program
    /// closed, what was offered back at the next start, and how the restart card was answered.
    /// It is written with the program's other buffered logs ("TimoExit_" folder).
    /// </summary>
    internal static class TimoExitLog
    {
        private static readonly Lazy<BufferedDebugLogger> _logger =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("TimoExit_", 1000, true));

        /// <summary>Writes each line; a failing log never stops a close or a restart.</summary>
        public static void Write(IEnumerable<string> lines)
        {
            if (lines == null)
                return;
            try
            {
                foreach (string line in lines)
                    _logger.Value.Log("TIGmo", line ?? "");
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }
    }
}
