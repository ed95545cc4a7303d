using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Arrow buttons drawn over the ends of a horizontal scroller, shown only where there is more to scroll
    /// to in that direction.  A scroller whose content fits shows none.
    ///
    /// The wrap goes into whatever the scroller's parent is, so the host needs no restructuring.
    /// </summary>
    internal static class OverflowChevrons
    {
        private const double ButtonWidth = 22;

        /// <summary>
        /// Wraps <paramref name="scroll"/> in a grid with the two buttons.  The buttons take the scroller's
        /// margin, so they sit over its edges.
        /// </summary>
        public static Grid Wrap(ScrollViewer scroll)
        {
            // The scroller is the first child, so the buttons added after it draw on top.
            var wrap = new Grid { Children = { scroll } };
            var back = NewButton("‹", HorizontalAlignment.Left, scroll, -1);
            var ahead = NewButton("›", HorizontalAlignment.Right, scroll, +1);
            wrap.Children.Add(back);
            wrap.Children.Add(ahead);

            void Refresh()
            {
                // Only where the scroller can scroll horizontally and has somewhere to go.
                bool overflowable = scroll.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled
                    && scroll.ScrollableWidth > 0.5;

                Thickness m = scroll.Margin;
                // Each button copies the scroller's margin on its own side only, so it lines up
                // with the visible edge.
                back.Margin = new Thickness(m.Left, m.Top, 0, m.Bottom);
                ahead.Margin = new Thickness(0, m.Top, m.Right, m.Bottom);
                // Example: ScrollableWidth 300 and offset 0 shows only the forward arrow; offset
                // 300 shows only the back arrow.
                back.Visibility = overflowable && scroll.HorizontalOffset > 0.5 ? Visibility.Visible : Visibility.Collapsed;
                ahead.Visibility = overflowable && scroll.HorizontalOffset < scroll.ScrollableWidth - 0.5 ? Visibility.Visible : Visibility.Collapsed;
            }

            scroll.ScrollChanged += (s, e) => Refresh();
            scroll.SizeChanged += (s, e) => Refresh();
            // LayoutUpdated fires for any layout pass in the window, so Refresh runs often; it
            // only sets margins and visibility.
            scroll.LayoutUpdated += (s, e) => Refresh();
            Refresh();
            return wrap;
        }

        /// <summary>Wraps an already-placed scroller, where its host is there to be re-parented in.</summary>
        public static void WrapInPlace(ScrollViewer scroll)
        {
            // Only a scroller inside a Panel is moved; otherwise nothing changes and no wrap is
            // made.
            if (!(scroll.Parent is Panel host)) return;

            // Index and placement (grid, dock and canvas) are read before removing, so the wrap
            // takes the same slot and z-order.
            int at = host.Children.IndexOf(scroll);
            int row = Grid.GetRow(scroll), col = Grid.GetColumn(scroll);
            int rowSpan = Grid.GetRowSpan(scroll), colSpan = Grid.GetColumnSpan(scroll);
            Dock dock = DockPanel.GetDock(scroll);
            double left = Canvas.GetLeft(scroll), top = Canvas.GetTop(scroll);
            double right = Canvas.GetRight(scroll), bottom = Canvas.GetBottom(scroll);

            // The scroller must leave its old parent before Wrap can add it to the new grid.
            host.Children.Remove(scroll);
            var wrap = Wrap(scroll);
            Grid.SetRow(wrap, row);
            Grid.SetColumn(wrap, col);
            Grid.SetRowSpan(wrap, rowSpan);
            Grid.SetColumnSpan(wrap, colSpan);
            DockPanel.SetDock(wrap, dock);
            Canvas.SetLeft(wrap, left);
            Canvas.SetTop(wrap, top);
            Canvas.SetRight(wrap, right);
            Canvas.SetBottom(wrap, bottom);
            host.Children.Insert(at, wrap);
        }

        /// <summary>
        /// A click scrolls a little under the whole viewport (at least 40), so part of what was in view
        /// stays in view.
        /// </summary>
        private static Border NewButton(string glyph, HorizontalAlignment side, ScrollViewer scroll, int direction)
        {
            var text = new TextBlock
            {
                Text = glyph, FontSize = 16, FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, -2, 0, 0)
            };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

            var button = new Border
            {
                Width = ButtonWidth, HorizontalAlignment = side, VerticalAlignment = VerticalAlignment.Stretch,
                CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1), Cursor = Cursors.Hand,
                Child = text, Visibility = Visibility.Collapsed,
                ToolTip = direction < 0 ? "Scroll back" : "Scroll for more"
            };
            button.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            button.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            // Hover swaps resource references rather than brushes, so theme changes still apply.
            button.MouseEnter += (s, e) => button.SetResourceReference(Border.BackgroundProperty, "LineHoverBrush");
            button.MouseLeave += (s, e) => button.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            button.MouseLeftButtonDown += (s, e) =>
            {
                // Example: a 300-wide viewport steps 240; a 30-wide one still steps 40.
                double step = Math.Max(40, scroll.ViewportWidth * 0.8);
                scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + direction * step);
                // Marking the click handled keeps it from reaching the content underneath.
                e.Handled = true;
            };
            return button;
        }
    }
}
