using System;
using System.Collections.Generic;

namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>How the program is doing.</summary>
    public enum PerformanceHealth
    {
        Good,
        Busy,
        Poor
    }

    /// <summary>One reading of the performance monitor.</summary>
    public sealed class PerformanceSample
    {
        public DateTime Time { get; set; }
        /// <summary>Share of one processor the process used since the last reading (0 to 100 a processor).</summary>
        public double CpuPercent { get; set; }
        public long WorkingSetMB { get; set; }
        /// <summary>How long the UI thread took to answer; null while it has not answered.</summary>
        public TimeSpan? UiDelay { get; set; }
        /// <summary>The last ping to the server; null before any.</summary>
        public TimeSpan? Ping { get; set; }
        public List<WindowCensusEntry> Census { get; set; } = new List<WindowCensusEntry>();

        public int GridRows
        {
            get
            {
                int rows = 0;
                foreach (WindowCensusEntry entry in Census)
                {
                    rows += entry.Rows;
                }
                return rows;
            }
        }

        /// <summary>
        /// Poor when the UI thread answers after a second or more, or the ping takes five seconds
        /// or more; Busy at a quarter of that, or above 80% processor; else Good.
        /// </summary>
        public PerformanceHealth Health
        {
            get
            {
                double ui = UiDelay?.TotalMilliseconds ?? 0;
                double ping = Ping?.TotalMilliseconds ?? 0;
                if (ui >= 1000 || ping >= 5000)
                {
                    return PerformanceHealth.Poor;
                }
                if (ui >= 250 || ping >= 1250 || CpuPercent >= 80)
                {
                    return PerformanceHealth.Busy;
                }
                return PerformanceHealth.Good;
            }
        }
    }
}
