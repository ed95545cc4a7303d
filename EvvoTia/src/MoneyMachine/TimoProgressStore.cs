using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;
using CyleNia.TIProGUI;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// How long she is working for him each day, and how each day ended.
    /// </summary>
    internal static class TimoProgressStore
    {
        private static readonly object Gate = new object();
        private static TimoProgress _progress;
        private static DateTime _savedAt = DateTime.MinValue;

        public static TimoProgress Get()
        {
            lock (Gate)
            {
                if (_progress != null) return _progress;

                bool unread = false;
                try
                {
                    string path = PathOf();
                    unread = File.Exists(path);
                    if (unread) _progress = JsonConvert.DeserializeObject<TimoProgress>(File.ReadAllText(path));
                    unread = unread && _progress == null;
                }
                catch (Exception ex) { ex.ToString(); }

                // A progress file that exists but could not be read is left untouched and read again next time.
                if (unread) return new TimoProgress();

                if (_progress == null)
                {
                    // Seeding runs only when there is no progress file, so it happens once.
                    _progress = new TimoProgress();
                    Seed(_progress);
                }
                return _progress;
            }
        }

        /// <summary>Called as the margin scan notices time passing.</summary>
        public static void Drove(TimeSpan span, double dayProfit)
        {
            // Spans of zero, negative or over five minutes are dropped, so a sleep or long gap
            // does not count as time worked.
            if (span <= TimeSpan.Zero || span > TimeSpan.FromMinutes(5)) return;

            TimoProgress p = Get();
            lock (Gate)
            {
                p.AddMinutes(DateTime.Today, span.TotalMinutes);
                // Each call overwrites the day's result with the latest profit.
                p.SetResult(DateTime.Today, dayProfit);
                // Writes at most once a minute; time added since the last write is lost unless
                // Save is called.
                if ((DateTime.Now - _savedAt).TotalSeconds >= 60) Save();
            }
        }

        public static void Save()
        {
            lock (Gate)
            {
                try
                {
                    if (_progress == null) return;
                    File.WriteAllText(PathOf(), JsonConvert.SerializeObject(_progress));
                    _savedAt = DateTime.Now;
                }
                catch (Exception ex) { ex.ToString(); }
            }
        }

        /// <summary>A day she drove before this counter existed should count for something.</summary>
        private static void Seed(TimoProgress p)
        {
            try
            {
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(PathOf()), "plays-*.jsonl"))
                {
                    // Files such as plays-2024-01-05.jsonl give the day; other names fail the
                    // exact parse and are skipped.
                    string name = Path.GetFileNameWithoutExtension(file).Substring("plays-".Length);
                    if (!DateTime.TryParseExact(name, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)) continue;

                    var plays = TimoPlayLog.On(day, "");
                    // Time from first to last play, capped at 390 minutes; a day with one play
                    // adds nothing.
                    if (plays.Count >= 2) p.AddMinutes(day, Math.Min(390, (plays[plays.Count - 1].At - plays[0].At).TotalMinutes));
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        private static string PathOf()
        {
            string dir = Path.Combine(string.IsNullOrEmpty(GuiEnvironment.DataDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : GuiEnvironment.DataDirectory, "TImo");
            // Creates the folder so both the write and the seeding directory scan find it.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "progress.json");
        }
    }
}
