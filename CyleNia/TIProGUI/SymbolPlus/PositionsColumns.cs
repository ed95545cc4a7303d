/*
 * Builds the number columns of the WPF positions grids: each is a template column whose cell is a
 * right-aligned TextBlock bound one-way to a path, and the same path is used for sorting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyleNia.TIProGUI.SymbolPlus
{
    /// <summary>
    /// Columns of the positions grids.
    /// </summary>
    public static class PositionsColumns
    {
        /// <summary>
        /// A right-aligned number column: a TextBlock bound to bindingPath with the format, under the
        /// header style given.
        /// </summary>
        public static DataGridTemplateColumn Number(string header, string bindingPath, double minWidth, Style headerStyle, string stringFormat)
        {
            // The factory describes the TextBlock, so the DataTemplate builds a separate one for
            // each cell.
            var text = new FrameworkElementFactory(typeof(TextBlock));
            // OneWay because the cell only shows the value; a null or empty format leaves the
            // default text conversion.
            var binding = new Binding(bindingPath) { Mode = BindingMode.OneWay };
            if (!string.IsNullOrEmpty(stringFormat))
                binding.StringFormat = stringFormat;
            text.SetBinding(TextBlock.TextProperty, binding);
            text.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            // TextAlignment aligns the text inside the block, while HorizontalAlignment puts the
            // block itself against the cell's right edge.
            text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0));
            // A template column has no binding of its own, so SortMemberPath is what lets the grid
            // sort on this column.
            return new DataGridTemplateColumn
            {
                Header = header,
                MinWidth = minWidth,
                HeaderStyle = headerStyle,
                SortMemberPath = bindingPath,
                CellTemplate = new DataTemplate { VisualTree = text }
            };
        }
    }
}
