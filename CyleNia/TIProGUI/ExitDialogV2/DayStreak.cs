using System;
using System.Globalization;
using System.IO;

namespace CyleNia.TIProGUI.ExitDialogV2
{
    /// <summary>
    /// How many days in a row the program has been used, kept in DayStreak.txt in the data
    /// directory as "yyyy-MM-dd count". A day missed starts the streak again at 1.
    /// </summary>
    public static class DayStreak
    {
        public const string FILE_NAME = "DayStreak.txt";

        /// <summary>The streak as last recorded (0 when none was).</summary>
        public static int Days
        {
            get { return Read(out DateTime _); }
        }

        /// <summary>Counts today, once a day.</summary>
        public static void RecordToday()
        {
            RecordOn(DateTime.Today);
        }

        /// <summary>Counts the given day: the same day again changes nothing, the next day adds one.</summary>
        public static int RecordOn(DateTime day)
        {
            int days = Read(out DateTime last);
            day = day.Date;
            if (days > 0 && last == day)
            {
                return days;
            }
            days = days > 0 && last == day.AddDays(-1) ? days + 1 : 1;
            string file = FileName;
            if (file != null)
            {
                try
                {
                    File.WriteAllText(file, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + days);
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    SupportUploadLogger.LogError("DayStreak - the streak could not be saved", exception);
                }
            }
            return days;
        }

        private static string FileName
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FILE_NAME);
            }
        }

        private static int Read(out DateTime last)
        {
            last = DateTime.MinValue;
            string file = FileName;
            try
            {
                if (file == null || !File.Exists(file))
                {
                    return 0;
                }
                string[] parts = File.ReadAllText(file).Trim().Split(' ');
                if (parts.Length == 2
                    && DateTime.TryParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out last)
                    && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int days))
                {
                    return days;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("DayStreak - the streak could not be read", exception);
            }
            return 0;
        }
    }
}
