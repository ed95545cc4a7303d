using System;
using System.Text;

namespace DalneVia.Clients.MarketData
{
    /// <summary>
    /// Turns an exception into the one short line the connection log prints. A
    /// failure often shows up wrapped as "Unable to connect to the remote
    /// server" with the real reason a level or two down, so only logging
    /// ex.Message left the operator with a sentence and nothing to act on.
    ///
    /// Each level's message is trimmed, empty ones are skipped, and a message
    /// that repeats the one just before it is written only once.
    /// </summary>
    public static class FailureText
    {
        public const int MaxLevels = 5;
        public const int MaxLength = 400;
        public const string Separator = ": ";

        /// <summary>"" for a null exception, so a caller can pass the catch variable straight in.</summary>
        public static string Describe(Exception ex)
        {
            if (ex == null) return "";
            var parts = new StringBuilder();
            string last = null;
            int level = 0;
            // Walks at most MaxLevels exceptions down the InnerException chain; deeper causes are
            // dropped.
            for (Exception e = ex; e != null && level < MaxLevels; e = e.InnerException)
            {
                level++;
                string m = SafeMessage(e);
                // Only an exact repeat of the previous kept message is skipped, so A: B: A still
                // prints all three.
                if (m.Length == 0 || m == last) continue;
                if (parts.Length > 0) parts.Append(Separator);
                parts.Append(m);
                last = m;
            }
            // When every level had an empty or failing message, the type name keeps the line from
            // being blank.
            string line = parts.Length == 0 ? ex.GetType().Name : parts.ToString();
            // Cut to 397 characters plus "..." so the result is exactly MaxLength, 400, when
            // trimmed.
            return line.Length <= MaxLength ? line : line.Substring(0, MaxLength - 3) + "...";
        }

        /// <summary>
        /// Message is virtual, so Describe runs subclass code on a background
        /// thread. One that throws would take the reader or the pump down with
        /// it, so a level that throws is read as saying nothing.
        /// </summary>
        private static string SafeMessage(Exception level)
        {
            try
            {
                string m = level.Message;
                // A null message is treated like an empty one and skipped by the caller.
                return m == null ? "" : m.Trim();
            }
            catch (Exception)
            {
                // Catches anything from a throwing Message getter, so Describe itself never throws
                // from it.
                return "";
            }
        }
    }
}
