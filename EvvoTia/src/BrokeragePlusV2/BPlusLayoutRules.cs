namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// How BP2's body follows its own width: Compact below one break, Medium between, Wide above the other,
    /// with a small allowance so a window near a break does not flip back and forth.  Pure rules, no UI.
    /// </summary>
    public static class BPlusLayoutRules
    {
        /// <summary>Below this width the layout is Compact.</summary>
        public const double CompactBelow = 720d;

        /// <summary>From this width on the layout is Wide; between the two breaks it is Medium.</summary>
        public const double WideFrom = 1440d;

        /// <summary>
        /// How far past a break the width must go before the layout leaves its current one.
        /// </summary>
        public const double Hysteresis = 24d;

        /// <summary>Below this height the layout counts as short.</summary>
        public const double ShortBelow = 600d;

        /// <summary>
        /// The setting value that hands the choice to Pick; it is matched case-sensitively.
        /// </summary>
        public const string Auto = "Auto";

        /// <summary>The ticket dock's fixed widths, wide and narrow.</summary>
        public const double TicketWideWidth = 360d, TicketNarrowWidth = 300d;

        /// <summary>Below this pane width the ticket takes the narrow width.</summary>
        public const double NarrowTicketBelow = 760d;

        /// <summary>
        /// Picks the layout for <paramref name="width"/>.  When the plain pick differs from
        /// <paramref name="current"/>, the breaks shift by <see cref="Hysteresis"/>: moving to a larger layout
        /// needs the width that far past the break, moving to a smaller one needs it that far below.
        /// </summary>
        public static BPlusLayout Pick(double width, BPlusLayout? current)
        {
            var raw = At(width, 0);
            // With no current layout, or when the plain pick agrees, the breaks are not shifted.
            if (current == null || current == raw) return raw;

            // Example: from Medium, width 1450 picks Wide plainly, but Wide now needs 1440 + 24 =
            // 1464, so it stays Medium; from Medium, width 710 needs below 720 - 24 = 696 for
            // Compact, so it stays Medium.
            var shift = raw > current.Value ? Hysteresis : -Hysteresis;
            return At(width, shift);
        }

        private static BPlusLayout At(double width, double shift)
        {
            if (width < CompactBelow + shift) return BPlusLayout.Compact;
            if (width < WideFrom + shift) return BPlusLayout.Medium;
            return BPlusLayout.Wide;
        }

        /// <summary>Resolves the layout setting: Auto picks by width, Compact and Medium are taken as they
        /// are, and any other value is Wide.</summary>
        public static BPlusLayout Resolve(string setting, double width, BPlusLayout? current)
        {
            if (setting == Auto) return Pick(width, current);
            if (setting == nameof(BPlusLayout.Compact)) return BPlusLayout.Compact;
            if (setting == nameof(BPlusLayout.Medium)) return BPlusLayout.Medium;
            // Anything unmatched, including null, an empty string or a different case, falls
            // through to Wide.
            return BPlusLayout.Wide;
        }

        public static bool IsShort(double height) => height < ShortBelow;

        /// <summary>The ticket dock's width for a pane of <paramref name="width"/>: narrow below
        /// <see cref="NarrowTicketBelow"/>, so it stays clearly smaller than what sits beside it.</summary>
        public static double TicketDockWidth(double width) => width < NarrowTicketBelow ? TicketNarrowWidth : TicketWideWidth;
    }
}
