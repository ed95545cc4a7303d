using System;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Small pieces of the pane menus and the positions pane's look.</summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>A row of the "+" (add tab) menu: the same menu row as the pane menus use.</summary>
        private Button BuildAddPaneMenuItem(string text, Action action)
        {
            return MakeMenuRow(text, action);
        }

        /// <summary>
        /// Brings a positions pane's views up to its rows: the view chosen for the pane shows,
        /// the cards, tiles and bars get the rows of its status mode, and the bars are redrawn.
        /// </summary>
        private void UpdatePositionsLook(ExtraPositionsPane runtime)
        {
            if (runtime == null) return;
            ApplyPositionsViewMode(runtime);
            if (runtime.View != PositionsView.Table)
                SyncViewRows(runtime);
            RefreshPositionBars(runtime);
        }

        /// <summary>
        /// Where a checked column of the column chooser stands in the grid, left to right, so the
        /// checked ones list in the order they show; anything else goes last.
        /// </summary>
        private static int TickerOrderIndex(UIElement child)
        {
            DataGridColumn column = ((child as FrameworkElement)?.Tag as ColumnChoice)?.Column;
            return column != null && column.DisplayIndex >= 0 ? column.DisplayIndex : int.MaxValue;
        }
    }
}
