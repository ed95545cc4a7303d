using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The company-logo layout (SymbolPlus) of the RowData grids and the row height it needs.
    /// </summary>
    public static class DataGridViewHelper
    {
        /// <summary>
        /// The space a row needs above its text for a logo placed over the symbol.
        /// </summary>
        private const int TWO_ROW_EXTRA = 18;
        private const int LOGO_ROW_MINIMUM = 24;
        private const int ROW_PADDING = 6;

        /// <summary>
        /// Turns the grid's double buffering on or off (a grid with many changing cells flickers
        /// without it); the property is not public.
        /// </summary>
        public static void DoubleBufferedDatagrid(this DataGridView grid, bool on)
        {
            typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(grid, on, null);
        }

        /// <summary>
        /// Gives every column of the grid the layout.
        /// </summary>
        public static void SetSymbolPlusLayout(DataGridView grid, DataCell.SymbolPlusLayoutType layout)
        {
            foreach (Column column in grid.Columns.OfType<Column>())
            {
                column.SymbolPlusLayout = layout;
            }
            grid.Invalidate();
        }

        /// <summary>
        /// Sets the row height the layout needs with the grid's font: the text alone, at least a
        /// logo's height with a logo, or two lines when the logo is above the symbol.
        /// </summary>
        public static void SetRowHeight(DataGridView grid, DataCell.SymbolPlusLayoutType layout)
        {
            int height = grid.Font.Height + ROW_PADDING;
            switch (layout)
            {
                case DataCell.SymbolPlusLayoutType.Normal:
                case DataCell.SymbolPlusLayoutType.LogoOnly:
                    height = System.Math.Max(height, LOGO_ROW_MINIMUM);
                    break;
                case DataCell.SymbolPlusLayoutType.OnTwoPhysicalRows:
                    height += TWO_ROW_EXTRA;
                    break;
            }
            grid.RowTemplate.Height = height;
            foreach (DataGridViewRow row in grid.Rows)
            {
                row.Height = height;
            }
        }
    }
}
