namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The settings of an OddsMaker v2 test: how many days back, the side, the entry window and the
    /// exits tried.
    /// </summary>
    public class OmSettings
    {
        /// <summary>The days of history tested.</summary>
        public int Days { get; set; } = 1;

        public bool Long { get; set; } = true;

        /// <summary>Entries from this many minutes after the open ...</summary>
        public int EntryStartMinutes { get; set; }

        /// <summary>... until this many minutes after the open; not after the start for the whole day.</summary>
        public int EntryEndMinutes { get; set; }

        /// <summary>Take the profit at this gain in percent; null for none.</summary>
        public double? TargetPercent { get; set; }

        /// <summary>Stop at this loss in percent; null for none.</summary>
        public double? StopPercent { get; set; }

        /// <summary>Exit this many minutes after the entry; 0 to hold to the close exit.</summary>
        public int ExitAfterMinutes { get; set; } = 30;

        /// <summary>Exit this many minutes before the close (when not by time after the entry).</summary>
        public int ExitMinutesBeforeClose { get; set; } = 5;

        public OmSettings Copy()
        {
            return (OmSettings)MemberwiseClone();
        }
    }
}
