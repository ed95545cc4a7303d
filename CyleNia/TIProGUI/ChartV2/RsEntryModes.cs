using System.Linq;

namespace CyleNia.TIProGUI.ChartV2
{
    /// <summary>
    /// The entry modes of Trade RS, with their names and where each rests the limits.
    /// </summary>
    public static class RsEntryModes
    {
        public static readonly RsEntryModeRow[] Rows =
        {
            new RsEntryModeRow { Mode = RsEntryMode.AtLevels, Name = "At the levels", Detail = "Buy at support, short at resistance", Offset = 0 },
            new RsEntryModeRow { Mode = RsEntryMode.Inside, Name = "Just inside", Detail = "A little inside the range, to fill sooner", Offset = 0.001 },
            new RsEntryModeRow { Mode = RsEntryMode.Outside, Name = "Just outside", Detail = "A little past the levels, for a better price", Offset = -0.001 }
        };

        /// <summary>The row of a mode; the first row for an unknown one.</summary>
        public static RsEntryModeRow RowFor(RsEntryMode mode)
        {
            return Rows.FirstOrDefault(r => r.Mode == mode) ?? Rows[0];
        }

        /// <summary>
        /// The limit price of a side in a mode: the buy moves up from support and the short down from
        /// resistance when inside, the other way when outside.
        /// </summary>
        public static double PriceFor(RsEntryMode mode, double level, bool isBuy)
        {
            double offset = RowFor(mode).Offset;
            return RsTradePlan.Round(isBuy ? level * (1 + offset) : level * (1 - offset));
        }
    }
}
