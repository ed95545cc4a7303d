using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Which links are paper-trading links that always connect at startup,
    /// which others connect by their saved setting, and when a link that is
    /// down is due another attempt.
    /// </summary>
    public static class SimAlwaysOn
    {
        /// <summary>The code of the paper-trading link.</summary>
        public const string SimCode = "PAP";

        /// <summary>
        /// The request interval a retry counts against.
        /// </summary>
        public const double RetryIntervalSeconds = 5.0;

        public static bool IsSim(string code) { return IsSim(code, SimCodes); }

        /// <summary>
        /// Whether <paramref name="code"/> is one of <paramref name="simCodes"/>.
        /// </summary>
        public static bool IsSim(string code, ICollection<string> simCodes)
        {
            // Membership uses the collection's own comparer, which for the default array is
            // case-sensitive.
            return !string.IsNullOrEmpty(code) && simCodes != null && simCodes.Contains(code);
        }

        /// <summary>
        /// Whether this link is configured to be connected at startup: paper is
        /// always; anything else only when auto-reconnect is on and the code is
        /// in the saved comma-separated list.
        /// </summary>
        public static bool ConnectAtStartup(string code, string savedList, bool autoReconnect,
                                            ICollection<string> simCodes) {
            if (string.IsNullOrEmpty(code)) return false;
            // Paper links connect whatever the auto-reconnect flag or the saved list says.
            if (IsSim(code, simCodes)) return true;
            if (!autoReconnect || string.IsNullOrEmpty(savedList)) return false;
            // Entries are trimmed, so "PAP, ABC" still matches "ABC". The match is exact and
            // case-sensitive, and empty entries never match because empty codes were rejected
            // above.
            return savedList.Split(',').Select(s => s.Trim()).Contains(code);
        }

        /// <summary>
        /// Which of the loaded codes should be connected when the extension
        /// starts — paper traders always, the rest by their saved on/off
        /// setting.
        /// </summary>
        public static List<string> ToConnectAtStartup(IEnumerable<string> loadedCodes, string savedList,
                                                      bool autoReconnect, ICollection<string> simCodes) {
            // Keeps the order of loadedCodes, and keeps duplicates if the input has them.
            return (loadedCodes ?? Enumerable.Empty<string>())
                .Where(code => ConnectAtStartup(code, savedList, autoReconnect, simCodes))
                .ToList();
        }

        /// <summary>
        /// Whether a link that is down is due another connection attempt —
        /// <see cref="FeedBackoff.OverdueAfter"/> of its failed attempts so far
        /// and <see cref="RetryIntervalSeconds"/> of request interval.
        /// </summary>
        public static bool RetryDue(int failedAttempts, double secondsSinceLastAttempt) {
            // A NaN elapsed time would compare false anyway; the explicit check states that an
            // unknown time never triggers a retry.
            if (double.IsNaN(secondsSinceLastAttempt)) return false;
            // With a 5 s interval the waits run from 15 s after the first failure up to 150 s
            // after nine or more.
            return secondsSinceLastAttempt >= FeedBackoff.OverdueAfter(failedAttempts, RetryIntervalSeconds);
        }

        /// <summary>
        /// The codes treated as paper trading when no other set is given.
        /// </summary>
        public static readonly string[] SimCodes = { "PAP" };
    }
}
