using System;
using System.Globalization;
using System.IO;
using CyleNia.TIProGUI.Messaging;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// The catch-up for people back after some days away: Begin notes when the program last
    /// ran (LAST_RUN.txt in the data directory) and records this start; ShowOnce greets a
    /// person away for AwayDays or more (or anyone when Forced), once a start.
    /// </summary>
    public static class WhileAwayRecap
    {
        public const string FILE_NAME = "LAST_RUN.txt";
        public const int AwayDays = 7;

        private static bool _shown;

        /// <summary>The recap is shown whatever the time away (the WHILE_AWAY switch).</summary>
        public static bool Forced { get; set; }

        /// <summary>How long the program had not run before this start; null when not known.</summary>
        public static TimeSpan? Away { get; private set; }

        public static void Begin(string dataDirectory)
        {
            if (string.IsNullOrEmpty(dataDirectory))
            {
                return;
            }
            string file = Path.Combine(dataDirectory, FILE_NAME);
            try
            {
                if (File.Exists(file) && DateTime.TryParseExact(File.ReadAllText(file).Trim(), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime last))
                {
                    Away = DateTime.Now - last;
                }
                File.WriteAllText(file, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("WhileAwayRecap - the last run could not be read or written", exception);
            }
        }

        /// <summary>True when the recap is to be shown for this much time away.</summary>
        public static bool IsDue(TimeSpan? away, bool forced)
        {
            return forced || (away.HasValue && away.Value.TotalDays >= AwayDays);
        }

        public static void ShowOnce(FirstRunHost host)
        {
            if (_shown || !IsDue(Away, Forced))
            {
                return;
            }
            _shown = true;
            int days = Away.HasValue ? (int)Away.Value.TotalDays : 0;
            MessageCenter.Post(null, "Welcome back",
                (days > 0 ? "You were away " + days + " days. " : "") + "Your windows are as you left them; New has what's been added.",
                host?.OpenHollySignals == null ? null : "Holly AI signals", host?.OpenHollySignals);
        }
    }
}
