namespace CyleNia.TIProGUI.PerformanceMonitorV2
{
    /// <summary>
    /// One counted thing of the performance census: a window, or one grid of a window with its
    /// rows.
    /// </summary>
    public sealed class WindowCensusEntry
    {
        public WindowCensusEntry(WindowKind kind, string name, int rows)
        {
            Kind = kind;
            Name = name ?? "";
            Rows = rows;
        }

        public WindowKind Kind { get; }

        /// <summary>The window's (or grid's) name.</summary>
        public string Name { get; }

        /// <summary>The rows of the grid (0 for a window counted as a whole).</summary>
        public int Rows { get; }
    }
}
