/*
 * Builds the positions pane's views other than the table: a message for an empty table, card and
 * tile views, and a bars chart view. Cards and tiles share one builder and differ only in target
 * width, row panel type and template detail. Each builder makes a fresh TileRows over
 * runtime.ViewRows, stores it on the pane, and feeds it the scroller's width as that width
 * changes. A click on a card, tile or bar is mapped back to a PositionRowViewModel, selected in
 * runtime.Grid when the grid holds it, and passed to FollowSelection. Every root element built
 * here starts collapsed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The positions pane's other views beside the table: cards, tiles and bars, and the
    /// message shown while the pane holds no open position. Cards and tiles show the pane's
    /// view rows (SyncViewRows) in rows of as many as fit; a click selects the position.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Width each card aims for; TileRows uses it to count how many cards fit in one row.
        /// </summary>
        private const double CardTarget = 232;
        private const double TileTarget = 150;

        /// <summary>The message over the open table while it has no rows.</summary>
        private static FrameworkElement BuildPositionsEmptyState()
        {
            // Hit testing is off so the message never takes clicks meant for the table behind it.
            var text = new TextBlock
            {
                Text = "No open positions",
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
            // A resource reference rather than a fixed brush, so the text follows a theme change.
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return text;
        }

        private FrameworkElement BuildPositionCards(ExtraPositionsPane runtime)
        {
            // A new TileRows on each build replaces any earlier one stored on the pane.
            runtime.CardRows = new TileRows(runtime.ViewRows, CardTarget);
            return BuildTileView(runtime, runtime.CardRows, CardTarget, true);
        }

        private FrameworkElement BuildPositionTiles(ExtraPositionsPane runtime)
        {
            runtime.TileRows = new TileRows(runtime.ViewRows, TileTarget);
            return BuildTileView(runtime, runtime.TileRows, TileTarget, false);
        }

        /// <summary>Rows of cards (or tiles) in a scroller; the column count follows the width.</summary>
        private FrameworkElement BuildTileView(ExtraPositionsPane runtime, TileRows rows, double target, bool cards)
        {
            // Each row lays its items out on the same target width that TileRows counted with.
            var rowPanel = new FrameworkElementFactory(cards ? typeof(TilePanel) : typeof(SmallTilePanel));
            // Each item of rows.Rows is itself a collection, so the row control binds its whole
            // data context ("." ) as ItemsSource.
            var row = new FrameworkElementFactory(typeof(ItemsControl));
            row.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("."));
            row.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(rowPanel));
            row.SetValue(ItemsControl.ItemTemplateProperty, PositionTileTemplate(cards));

            var list = new ItemsControl
            {
                ItemsSource = rows.Rows,
                ItemTemplate = new DataTemplate { VisualTree = row },
                Margin = new Thickness(6)
            };
            var scroller = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = list,
                Visibility = Visibility.Collapsed
            };
            // The 12 taken off is the list's margin of 6 on each side; for example, a 476-wide
            // scroller gives rows a width of 464.
            scroller.SizeChanged += (s, e) => rows.SetWidth(e.NewSize.Width - 12);
            // A click on a card selects its position in the table, so the Rapid bar acts on it.
            list.PreviewMouseLeftButtonUp += (s, e) =>
            {
                // OriginalSource is the innermost element hit, whose inherited DataContext is the
                // card's row model; a click in a gap between cards gets a row collection instead,
                // so the cast fails and the click is ignored.
                var picked = (e.OriginalSource as FrameworkElement)?.DataContext as PositionRowViewModel;
                if (picked == null || runtime.Grid == null) return;
                // Without Ctrl the click replaces the selection; with Ctrl it adds to it.
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    runtime.Grid.SelectedItems.Clear();
                // Only rows the grid holds are selected, but FollowSelection still runs for the
                // picked row.
                if (runtime.Grid.Items.Contains(picked))
                    runtime.Grid.SelectedItems.Add(picked);
                FollowSelection(picked, runtime);
            };
            return scroller;
        }

        /// <summary>A tile row: columns on the tiles' narrower target width.</summary>
        private sealed class SmallTilePanel : TilePanel
        {
            public SmallTilePanel()
            {
                // Set in the constructor because the panel is made from a type by the
                // ItemsPanelTemplate, so no target can be passed in.
                Target = TileTarget;
            }
        }

        /// <summary>One position as a card (symbol, side, size, price and value, P&amp;L) or as a
        /// tile (symbol, size and P&amp;L).</summary>
        private static DataTemplate PositionTileTemplate(bool card)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            // Cards get 10 padding and tiles 8; the margin, corner and brushes are the same for
            // both.
            border.SetValue(Border.PaddingProperty, new Thickness(card ? 10 : 8));
            border.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
            border.SetValue(FrameworkElement.CursorProperty, Cursors.Hand);
            border.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

            var stack = new FrameworkElementFactory(typeof(StackPanel));
            border.AppendChild(stack);

            var head = new FrameworkElementFactory(typeof(DockPanel));
            // The side label is docked right and added before the symbol, so the symbol, as the
            // last child, fills the rest of the head.
            var side = Text("SideLabel", 10, "TextMutedBrush");
            side.SetValue(DockPanel.DockProperty, Dock.Right);
            head.AppendChild(side);
            var symbol = Text("Symbol", card ? 14 : 12, "TextBrush");
            symbol.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            head.AppendChild(symbol);
            stack.AppendChild(head);

            stack.AppendChild(Text("QuantityText", 11, "TextMutedBrush"));
            if (card)
            {
                // Only cards show the price and value lines; tiles go from the quantity straight
                // to the P&L.
                stack.AppendChild(Pair("CardPriceLabel", "CardPriceText"));
                stack.AppendChild(Pair("CardValueLabel", "CardValueText"));
            }
            var profit = new FrameworkElementFactory(typeof(TextBlock));
            // TotalProfit is bound twice: MoneyConverter formats the text and PnLBrushConverter
            // picks its colour.
            profit.SetBinding(TextBlock.TextProperty, new Binding("TotalProfit") { Converter = new MoneyConverter() });
            profit.SetBinding(TextBlock.ForegroundProperty, new Binding("TotalProfit") { Converter = new PnLBrushConverter() });
            // Double literals are needed here because a factory's SetValue checks the value's type
            // against the double FontSize property.
            profit.SetValue(TextBlock.FontSizeProperty, card ? 16.0 : 13.0);
            profit.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            profit.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 0));
            stack.AppendChild(profit);
            return new DataTemplate { VisualTree = border };

            // Local helper: a text block bound to one path, with a size and a themed foreground.
            FrameworkElementFactory Text(string path, double size, string brushKey)
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                text.SetValue(TextBlock.FontSizeProperty, size);
                text.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
                return text;
            }

            // The value is docked right and added first, so the label fills the space left of it.
            FrameworkElementFactory Pair(string labelPath, string valuePath)
            {
                var line = new FrameworkElementFactory(typeof(DockPanel));
                line.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 3, 0, 0));
                var value = Text(valuePath, 11, "TextBrush");
                value.SetValue(DockPanel.DockProperty, Dock.Right);
                line.AppendChild(value);
                line.AppendChild(Text(labelPath, 9, "TextMutedBrush"));
                return line;
            }
        }

        /// <summary>
        /// The bars view: a head with the title, the total and the overall/today switch, a
        /// caption with the gains and losses, and the chart; a click on a bar selects that
        /// position.
        /// </summary>
        private Grid BuildPositionBars(ExtraPositionsPane runtime)
        {
            // Three rows: the head, the caption, and the chart filling whatever height remains.
            var host = new Grid { Margin = new Thickness(10, 6, 10, 6), Visibility = Visibility.Collapsed };
            host.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            host.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            host.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var head = new DockPanel();
            // The flag is false for Overall and true for Today; both buttons are kept on the pane
            // so UpdateBarsModeButtons can restyle them.
            runtime.BarsOverallButton = MakeBarsModeButton("Overall", runtime, false);
            runtime.BarsTodayButton = MakeBarsModeButton("Today", runtime, true);
            var modes = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            modes.Children.Add(runtime.BarsOverallButton);
            modes.Children.Add(runtime.BarsTodayButton);
            // The modes are docked right and added before the title row, so the title row fills
            // the rest of the head.
            DockPanel.SetDock(modes, Dock.Right);
            head.Children.Add(modes);
            runtime.BarsTitle = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            runtime.BarsTitle.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            // The total gets no foreground here, unlike the title.
            runtime.BarsTotal = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 12, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
            titleRow.Children.Add(runtime.BarsTitle);
            titleRow.Children.Add(runtime.BarsTotal);
            head.Children.Add(titleRow);
            host.Children.Add(head);

            var caption = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 6) };
            runtime.BarsCaption = new TextBlock { FontSize = 10 };
            runtime.BarsCaption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            runtime.BarsGains = new TextBlock { FontSize = 10, Margin = new Thickness(10, 0, 0, 0) };
            runtime.BarsLosses = new TextBlock { FontSize = 10, Margin = new Thickness(8, 0, 0, 0) };
            caption.Children.Add(runtime.BarsCaption);
            caption.Children.Add(runtime.BarsGains);
            caption.Children.Add(runtime.BarsLosses);
            Grid.SetRow(caption, 1);
            host.Children.Add(caption);

            // The chart reports a click by symbol; the first view row with that symbol is the one
            // picked.
            runtime.Bars = new PositionBarsChart();
            runtime.Bars.RowClicked += symbol =>
            {
                PositionRowViewModel picked = runtime.ViewRows.FirstOrDefault(r => r.Symbol == symbol);
                if (picked == null) return;
                if (runtime.Grid != null)
                {
                    // Unlike the card click, a bar click always replaces the selection and ignores
                    // Ctrl.
                    runtime.Grid.SelectedItems.Clear();
                    if (runtime.Grid.Items.Contains(picked))
                        runtime.Grid.SelectedItems.Add(picked);
                }
                FollowSelection(picked, runtime);
                // The chart is redrawn after the selection changes.
                RefreshPositionBars(runtime);
            };
            Grid.SetRow(runtime.Bars, 2);
            host.Children.Add(runtime.Bars);
            // Sets the mode buttons' look for the current mode before the view is first shown.
            UpdateBarsModeButtons(runtime);
            return host;
        }
    }
}
