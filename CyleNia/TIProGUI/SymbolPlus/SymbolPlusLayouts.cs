namespace CyleNia.TIProGUI.SymbolPlus
{
    /// <summary>
    /// The sizes of the symbol cell layouts, in device-independent pixels.
    /// </summary>
    public static class SymbolPlusLayouts
    {
        /// <summary>The height of a one-line row.</summary>
        public const double OneLineRow = 22;

        /// <summary>The height of a two-line row.</summary>
        public const double TwoLineRow = 36;

        /// <summary>The row height a layout needs.</summary>
        public static double RowHeight(SymbolPlusLayout layout)
        {
            return layout == SymbolPlusLayout.NormalNoLogo || layout == SymbolPlusLayout.NoLogo ? TwoLineRow : OneLineRow;
        }

        /// <summary>The size of the logo in a layout; 0 for the layouts that draw none.</summary>
        public static double LogoPixels(SymbolPlusLayout layout)
        {
            switch (layout)
            {
                case SymbolPlusLayout.TextOnly:
                case SymbolPlusLayout.NoLogo:
                    return 0;
                case SymbolPlusLayout.NormalNoLogo:
                    return 28;
                default:
                    return 18;
            }
        }
    }
}
