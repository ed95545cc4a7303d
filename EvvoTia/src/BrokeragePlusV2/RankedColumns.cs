namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Priority-driven column fitting for the watchlist. Columns are
    /// dropped in a fixed priority order (lowest-value first) until the
    /// remaining columns fit the available width, so the least useful data
    /// goes first.</summary>
    public static class RankedColumns
    {
        /// <summary>All columns are kept while they fit in <paramref name="available"/>.
        /// Otherwise columns are removed starting at the front of
        /// <paramref name="dropOrder"/> (an array of column indexes into
        /// <paramref name="minWidths"/>, ordered lowest-priority-first) until the
        /// sum of the kept minimum widths fits. Returns a per-column keep flag.</summary>
        public static bool[] Fit(double available, double[] minWidths, int[] dropOrder)
        {
            // Every column starts kept and counted, so an empty minWidths returns an empty array.
            bool[] keep = new bool[minWidths.Length];
            double total = 0;
            for (int c = 0; c < minWidths.Length; c++) { keep[c] = true; total += minWidths[c]; }
            foreach (int i in dropOrder)
            {
                // The check comes before each drop, so nothing is removed once the total fits. For
                // example, widths 50,30,20 in 70 with order [2,0] drop 20 (80), then 50 (30).
                if (total <= available) break;
                // Out-of-range or repeated indexes are skipped. If the order runs out first, the
                // result can still be too wide.
                if (i >= 0 && i < keep.Length && keep[i]) { keep[i] = false; total -= minWidths[i]; }
            }
            return keep;
        }
    }
}
