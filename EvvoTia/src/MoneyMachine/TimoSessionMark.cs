using System;
using System.Globalization;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// When her day began.
    ///
    /// Her balance arrives as the total of everything that happened that day — the trades she
    /// finished this morning, not only the ones she makes between the opening bell and the close —
    /// so her opening and her closing cannot both come off it. What this marks is the start of her
    /// day, and the close is simply the latest of the two.
    /// </summary>
    internal static class TimoSessionMark
    {
        /// <summary>
        /// The raw setting last parsed, so the string is reparsed only when it changes.
        /// </summary>
        private static string _parsedFrom;
        private static DateTime? _parsed;

        public static DateTime Start
        {
            get
            {
                try
                {
                    string mark = BrokeragePlusV2Settings.Instance.TimoSessionStart;
                    if (!string.IsNullOrEmpty(mark))
                    {
                        if (!string.Equals(mark, _parsedFrom, StringComparison.Ordinal))
                        {
                            _parsedFrom = mark;
                            _parsed = DateTime.TryParse(mark, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime when)
                                      ? (DateTime?)when : null;
                        }
                        // A mark from an earlier day is ignored, so each day starts at midnight
                        // until marked again.
                        if (_parsed != null && _parsed.Value.Date == DateTime.Today) return _parsed.Value;
                    }
                }
                catch (Exception ex) { ex.ToString(); }

                // Midnight today is the fallback for an empty, unparsable or stale mark, or any
                // failure.
                return DateTime.Today;
            }
        }

        /// <summary>
        /// Whether his own log holds any play from today.
        /// </summary>
        public static bool PlayedToday()
        {
            return TimoPlayLog.Today("").Count > 0;
        }

        /// <summary>
        /// Marks the day. What is marked is its beginning, not its close.
        /// </summary>
        public static void Begin(bool fresh)
        {
            try
            {
                BrokeragePlusV2Settings set = BrokeragePlusV2Settings.Instance;
                if (fresh)
                {
                    // Round-trip format, which the RoundtripKind parse in Start reads back.
                    set.TimoSessionStart = DateTime.Now.ToString("o");
                }
                else if (Start == DateTime.Today && string.IsNullOrEmpty(set.TimoSessionStart))
                {
                    // Only when nothing is stored at all; an existing mark, even a stale one, is
                    // left alone.
                    set.TimoSessionStart = DateTime.Today.ToString("o");
                }
                set.Save();
            }
            catch (Exception ex) { ex.ToString(); }
        }
    }
}
