using System;
using System.Globalization;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The OddsMaker's side, entry window and tested exits, as a Money Machine launch carries them.
    /// </summary>
    public class OmMmExits
    {
        /// <summary>Buys (true) or shorts.</summary>
        public bool Long { get; set; } = true;

        /// <summary>The entry window, in minutes after the open; an end not after the start means none.</summary>
        public int EntryStartMinutes { get; set; }
        public int EntryEndMinutes { get; set; }

        /// <summary>Use the tested exits in place of the Money Machine's own.</summary>
        public bool AsTested { get; set; }

        /// <summary>Exit this many minutes after the entry; 0 for none.</summary>
        public int ExitAfterMinutes { get; set; }

        /// <summary>Exit this many minutes before the close; 0 for none.</summary>
        public int ExitMinutesBeforeClose { get; set; }

        /// <summary>Exit at this gain in percent; null for none.</summary>
        public double? TargetPercent { get; set; }

        /// <summary>The tested run had no stop.</summary>
        public bool NoStop { get; set; }

        /// <summary>The stop in percent; null when none or a filter stop.</summary>
        public double? StopPercent { get; set; }

        /// <summary>The stop filter's code; empty for none.</summary>
        public string StopFilter { get; set; } = "";

        /// <summary>The start of the entry window on the day whose open is given.</summary>
        public DateTime EntryStart(DateTime open)
        {
            return open.AddMinutes(EntryStartMinutes);
        }

        /// <summary>The end of the entry window on the day whose open is given.</summary>
        public DateTime EntryEnd(DateTime open)
        {
            return open.AddMinutes(EntryEndMinutes);
        }

        /// <summary>The entry window in words ("entering 9:45 AM to 11:00 AM"); empty when there is none.</summary>
        public string EntryWords(DateTime open)
        {
            if (EntryEndMinutes <= EntryStartMinutes)
                return "";
            return "entering " + EntryStart(open).ToString("h:mm tt", CultureInfo.CurrentCulture) + " to " +
                EntryEnd(open).ToString("h:mm tt", CultureInfo.CurrentCulture);
        }
    }
}
