/*
 * Builds the open-positions grid: a fixed Symbol column first, then 29 toggleable columns made by
 * local factory helpers and listed in setting-index order. Each toggleable column is recorded in
 * the runtime pane with its index and label. The saved visibility strings are read by index, while
 * widths, sort properties and base headers are looked up by label, so renaming a header changes
 * all three lookups. Saved column order is applied only after every column is in the grid and
 * sized. The static tables here key columns by setting index or label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyleNia.TIProGUI.SymbolPlus;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The open positions grid's columns and the index tables that go with them. The setting
    /// index of each toggleable column is its place in PositionsColumnVisibility, and follows
    /// the order of the labels in ExtraPositionsSortPropertyForLabel (Side 0 ... Chg 15 Min ($)
    /// 28); the setting's default shows the first seven, Account and Stop.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>Setting indexes of the columns the symbol-column feed fills (Rel Vol and the
        /// 5 and 15 minute changes).</summary>
        private static readonly int[] FedColumnIndices = { 24, 25, 26, 27, 28 };

        /// <summary>Labels of the columns that tell an account's size (shares and dollar amounts):
        /// they blur with the account's privacy.</summary>
        private static readonly HashSet<string> PrivateColumnLabels = new HashSet<string>
        {
            "Qty", "Cost", "Value", "Today P&L", "Unrealized", "Realized P&L", "Total P&L",
            "+/- Pos ($)", "Max P&L", "Min P&L", "Downside", "Upside"
        };

        /// <summary>Widths the open columns are sized from, by label; others take 80.</summary>
        private static readonly Dictionary<string, double> OpenWidthByLabel = new Dictionary<string, double>
        {
            ["Side"] = 42, ["Qty"] = 60, ["Cost"] = 110, ["Value"] = 110, ["Entry"] = 65, ["Today P&L"] = 85,
            ["Unrealized"] = 85, ["Last"] = 65, ["Bid"] = 65, ["Ask"] = 65, ["Change ($)"] = 80, ["Change (%)"] = 80,
            ["+/- Pos ($)"] = 85, ["+/- Pos (%)"] = 85, ["Max P&L"] = 85, ["Min P&L"] = 85, ["Realized P&L"] = 90,
            ["Total P&L"] = 85, ["Downside"] = 80, ["Upside"] = 80, ["Dist Exit"] = 80, ["Account"] = 80,
            ["Stop"] = 75, ["Strategy"] = 90
        };

        /// <summary>
        /// Builds every open-grid column and adds it to the grid, then applies the saved
        /// visibility, widths and order, and records sort properties and base headers.
        /// </summary>
        private void BuildExtraPositionsColumns(DataGrid grid, ExtraPositionsPane runtime)
        {
            // Row hooks are attached before any column exists, so they are in place when the grid
            // starts making rows.
            HookPositionRows(grid);
            // One money converter, got through CompactMoneyFor for this grid, is shared by the
            // symbol cell and every money-valued Converted column.
            var money = CompactMoneyFor(grid, (IValueConverter)FindResource("Money"));
            var pnlBrush = (IValueConverter)FindResource("PnLBrush");
            var percentText = (IValueConverter)FindResource("PercentText");
            // A header style already set in _currentHeaderRightStyle takes precedence over the
            // ColHeaderRight resource; every right-aligned column built below gets this same
            // style.
            var headerRight = _currentHeaderRightStyle ?? (Style)FindResource("ColHeaderRight");
            // The layout is read once, so the symbol column's MinWidth, template and sizing width
            // all come from the same layout.
            SymbolPlusLayout symbolLayout = SymbolLayout;

            var symbolColumn = new DataGridTemplateColumn
            {
                Header = "Symbol",
                MinWidth = PositionsSymbolCell.MinWidth(symbolLayout),
                CellTemplate = PositionsSymbolCell.Template(symbolLayout,
                    (IValueConverter)FindResource("SymbolLogoFallback"),
                    (IValueConverter)FindResource("SymbolLogoBrush"), money, pnlBrush),
            };
            // The Symbol column is added before the toggleable ones and is not put in
            // ToggleableColumns, so this method never hides it and it gets no setting index.
            grid.Columns.Add(symbolColumn);

            // Records the column as right-aligned in the runtime and hands it back, so a column
            // can be built and registered in one expression.
            DataGridTemplateColumn Right(DataGridTemplateColumn column)
            {
                runtime.RightAlignedColumns.Add(column);
                return column;
            }

            // A null format is passed for properties that are already text, such as
            // RelativeVolumeText. When a foreground converter is given, it colours the cell from
            // the same path, as Dist Exit does with pnlBrush.
            DataGridTemplateColumn Number(string header, string path, string format, double minWidth, IValueConverter foreground = null)
            {
                // The cast to FrameworkElementFactory below only works because the template from
                // PositionsColumns.Number is built from a factory visual tree.
                DataGridTemplateColumn column = PositionsColumns.Number(header, path, minWidth, headerRight, format);
                if (foreground != null)
                    ((FrameworkElementFactory)column.CellTemplate.VisualTree)
                        .SetBinding(TextBlock.ForegroundProperty, new Binding(path) { Converter = foreground });
                return Right(column);
            }

            // Both text and colour bind to the same property through different converters. For
            // example, Change (%) formats ChangeFromTheClosePercent with percentText and colours
            // it with pnlBrush.
            DataGridTemplateColumn Converted(string header, string path, IValueConverter text, IValueConverter foreground, double minWidth)
            {
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding(path) { Converter = text });
                if (foreground != null)
                    cell.SetBinding(TextBlock.ForegroundProperty, new Binding(path) { Converter = foreground });
                cell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                cell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                return Right(new DataGridTemplateColumn
                {
                    Header = header, MinWidth = minWidth, HeaderStyle = headerRight,
                    CellTemplate = new DataTemplate { VisualTree = cell }
                });
            }

            // Shows the value; the matching share of the account is in the tooltip.
            DataGridTemplateColumn Ratio(string header, BindingBase value, string percentPath)
            {
                // The value comes in as a whole binding rather than a path, so Cost can carry its
                // own StringFormat ({0:C0}) while Value binds preformatted text.
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, value);
                cell.SetBinding(ToolTipProperty, new Binding(percentPath) { Converter = percentText });
                cell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                cell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                return Right(new DataGridTemplateColumn
                {
                    Header = header, MinWidth = 75, HeaderStyle = headerRight,
                    CellTemplate = new DataTemplate { VisualTree = cell }
                });
            }

            // Text columns are left-aligned with a muted colour and are not registered as
            // right-aligned. Without a tooltip path, the tooltip repeats the text, so a value cut
            // short by the ellipsis can still be read in full.
            DataGridTemplateColumn Text(string header, string path, string tooltipPath, double minWidth)
            {
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding(path));
                cell.SetBinding(ToolTipProperty, new Binding(tooltipPath ?? path));
                cell.SetValue(MarginProperty, new Thickness(10, 0, 4, 0));
                cell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                cell.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
                cell.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                return new DataGridTemplateColumn
                {
                    Header = header, MinWidth = minWidth,
                    CellTemplate = new DataTemplate { VisualTree = cell }
                };
            }

            // The side badge and the account chip look as they do in the closed grid.
            var sideSoftBrush = (IValueConverter)FindResource("SideSoftBrush");
            var sideBrush = (IValueConverter)FindResource("SideBrush");
            // The side text is worked out from both IsLong and the width of the enclosing
            // DataGridCell, so the label is recomputed whenever the column is resized.
            var sideWidth = (IMultiValueConverter)FindResource("SideLabelWidth");
            var sideCell = new FrameworkElementFactory(typeof(Border));
            sideCell.SetBinding(Border.BackgroundProperty, new Binding("IsLong") { Converter = sideSoftBrush });
            sideCell.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            sideCell.SetValue(Border.PaddingProperty, new Thickness(5, 1, 5, 1));
            sideCell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            sideCell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var sideText = new FrameworkElementFactory(typeof(TextBlock));
            var sideMulti = new MultiBinding { Converter = sideWidth };
            sideMulti.Bindings.Add(new Binding("IsLong"));
            // FindAncestor with level 1 binds to the nearest DataGridCell above the text block,
            // which is the cell this badge sits in.
            sideMulti.Bindings.Add(new Binding("ActualWidth")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1)
            });
            sideText.SetBinding(TextBlock.TextProperty, sideMulti);
            sideText.SetValue(TextBlock.FontSizeProperty, 10.0);
            sideText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            sideText.SetBinding(TextBlock.ForegroundProperty, new Binding("IsLong") { Converter = sideBrush });
            sideCell.AppendChild(sideText);
            // The side badge is centred, so this column is not passed through Right.
            var sideColumn = new DataGridTemplateColumn { Header = "Side", MinWidth = 42, CellTemplate = new DataTemplate { VisualTree = sideCell } };

            var accountCell = new FrameworkElementFactory(typeof(StackPanel));
            accountCell.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            accountCell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            accountCell.SetValue(MarginProperty, new Thickness(14, 0, 0, 0));
            // The chip's fill, border, text and text colour all come from IsSim through four
            // separate converters.
            var simChip = new FrameworkElementFactory(typeof(Border));
            simChip.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
            simChip.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            simChip.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
            simChip.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            simChip.SetBinding(Border.BackgroundProperty, new Binding("IsSim") { Converter = (IValueConverter)FindResource("SimLiveBrush") });
            simChip.SetBinding(Border.BorderBrushProperty, new Binding("IsSim") { Converter = (IValueConverter)FindResource("SimLiveBorderBrush") });
            var simChipText = new FrameworkElementFactory(typeof(TextBlock));
            simChipText.SetBinding(TextBlock.TextProperty, new Binding("IsSim") { Converter = (IValueConverter)FindResource("SimLiveText") });
            simChipText.SetValue(TextBlock.FontSizeProperty, 9.0);
            simChipText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            simChipText.SetBinding(TextBlock.ForegroundProperty, new Binding("IsSim") { Converter = (IValueConverter)FindResource("SimLiveForeground") });
            simChip.AppendChild(simChipText);
            accountCell.AppendChild(simChip);
            var accountName = new FrameworkElementFactory(typeof(TextBlock));
            accountName.SetBinding(TextBlock.TextProperty, new Binding("ShownAccountName"));
            accountName.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            accountName.SetValue(TextBlock.FontSizeProperty, 10.0);
            accountCell.AppendChild(accountName);
            // Like Side, this column is left out of RightAlignedColumns; its 14-pixel left margin
            // insets the chip from the cell edge.
            var accountColumn = new DataGridTemplateColumn { Header = "Account", MinWidth = 80, CellTemplate = new DataTemplate { VisualTree = accountCell } };

            // The stop cell opens the stop editor for its row.
            var stopCell = new FrameworkElementFactory(typeof(TextBlock));
            stopCell.SetBinding(TextBlock.TextProperty, new Binding("StopText"));
            stopCell.SetBinding(ToolTipProperty, new Binding("StopTooltip"));
            stopCell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            stopCell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            stopCell.SetValue(CursorProperty, Cursors.Hand);
            // The handler is added on the factory, so each cell the template makes gets its own
            // StopCell_Click handler.
            stopCell.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(StopCell_Click));
            // The MinWidth here is 60, but the column is sized at 75 from OpenWidthByLabel further
            // down.
            var stopColumn = Right(new DataGridTemplateColumn
            {
                Header = "Stop", MinWidth = 60, HeaderStyle = headerRight,
                CellTemplate = new DataTemplate { VisualTree = stopCell }
            });

            var unrealizedCell = new FrameworkElementFactory(typeof(TextBlock));
            // Text comes from MetricText, colour from MetricValue, as in the closed grid.
            unrealizedCell.SetBinding(TextBlock.TextProperty, new Binding("MetricText") { Converter = CompactMoneyFor(grid, null) });
            unrealizedCell.SetBinding(TextBlock.ForegroundProperty, new Binding("MetricValue") { Converter = pnlBrush });
            unrealizedCell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            unrealizedCell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var unrealizedColumn = Right(new DataGridTemplateColumn
            {
                Header = "Unrealized", MinWidth = 60, HeaderStyle = headerRight,
                CellTemplate = new DataTemplate { VisualTree = unrealizedCell }
            });

            // In setting-index order.
            DataGridTemplateColumn[] columns =
            {
                sideColumn,
                Number("Qty", "Quantity", "N0", 40),
                Ratio("Cost", new Binding("Exposure") { StringFormat = "{0:C0}" }, "ExposurePercent"),
                Ratio("Value", new Binding("MarketValueText"), "MarketValuePercent"),
                Number("Entry", "Entry", "N2", 45),
                Converted("Today P&L", "TodayProfit", money, pnlBrush, 60),
                unrealizedColumn,
                Number("Last", "Last", "N2", 45),
                Number("Bid", "Bid", "N2", 45),
                Number("Ask", "Ask", "N2", 45),
                Converted("Change ($)", "ChangeFromTheClose", money, pnlBrush, 60),
                Converted("Change (%)", "ChangeFromTheClosePercent", percentText, pnlBrush, 60),
                Converted("+/- Pos ($)", "PositionPlusMinus", money, pnlBrush, 60),
                Converted("+/- Pos (%)", "PositionPlusMinusPercent", percentText, pnlBrush, 60),
                Converted("Max P&L", "MaxProfit", money, pnlBrush, 60),
                Converted("Min P&L", "MinProfit", money, pnlBrush, 60),
                Converted("Realized P&L", "RealizedProfit", money, pnlBrush, 60),
                Converted("Total P&L", "TotalProfit", money, pnlBrush, 60),
                Converted("Downside", "Downside", money, pnlBrush, 60),
                Converted("Upside", "Upside", money, pnlBrush, 60),
                Number("Dist Exit", "DistanceFromExitPrice", "N2", 60, pnlBrush),
                accountColumn,
                stopColumn,
                Text("Strategy", "StrategyName", null, 70),
                Number("Rel Vol", "RelativeVolumeText", null, 50),
                Number("Chg 5 Min", "ChangeFiveMinutesText", null, 60),
                Number("Chg 15 Min", "ChangeFifteenMinutesText", null, 60),
                Number("Chg 5 Min ($)", "ChangeFiveMinutesDollarsText", null, 60),
                Number("Chg 15 Min ($)", "ChangeFifteenMinutesDollarsText", null, 60),
            };
            // Only an entry that is exactly "True" shows its column. An index past the end of the
            // saved list is hidden, so a saved list of 23 entries leaves Strategy and the five fed
            // columns (indexes 23 to 28) collapsed.
            string[] visible = PositionsColumnVisibilityValues();
            for (int index = 0; index < columns.Length; index++)
            {
                // Every header in the array is a plain string, and that string becomes the label
                // key used for widths, privacy and sorting.
                string label = (string)columns[index].Header;
                grid.Columns.Add(columns[index]);
                // The loop counter is stored as the setting index, so the array position and the
                // setting index stay the same thing.
                runtime.ToggleableColumns.Add((columns[index], index, label));
                columns[index].Visibility = index < visible.Length && visible[index] == "True" ? Visibility.Visible : Visibility.Collapsed;
            }
            // Privacy marking receives the label with each column, so a column is matched to
            // PrivateColumnLabels only if its header text is exactly as written there.
            MarkPrivateColumns(runtime.ToggleableColumns.Select(t => (t.Column, t.Header)));

            // The symbol column is sized from its layout and registered for later resizing, just
            // as the toggleable columns are below.
            runtime.ColumnsForSizing.Add((symbolColumn, PositionsSymbolCell.SizingWidth(symbolLayout)));
            SetColumnWidth(symbolColumn, PositionsSymbolCell.SizingWidth(symbolLayout));
            foreach (var toggle in runtime.ToggleableColumns)
            {
                // A label missing from the table is sized at 80. For example, Qty gets 60, while
                // Rel Vol, which is not in the table, gets 80.
                double width = OpenWidthByLabel.TryGetValue(toggle.Header, out double known) ? known : 80;
                runtime.ColumnsForSizing.Add((toggle.Column, width));
                SetColumnWidth(toggle.Column, width);
            }

            // Order is applied last, after all 30 columns are in the grid, so the saved order can
            // place any of them.
            ApplyColumnOrder(DeclaredColumns(grid), BrokeragePlusV2Settings.Instance.PositionsColumnOrder);

            runtime.SortPropertyByColumn[symbolColumn] = "Symbol";
            runtime.BaseHeaderByColumn[symbolColumn] = "Symbol";
            foreach (var toggle in runtime.ToggleableColumns)
            {
                // A label with no sort property gets no entry in SortPropertyByColumn, but every
                // column still records its base header.
                string sortProperty = ExtraPositionsSortPropertyForLabel(toggle.Header);
                if (sortProperty != null) runtime.SortPropertyByColumn[toggle.Column] = sortProperty;
                runtime.BaseHeaderByColumn[toggle.Column] = toggle.Header;
            }
            // The symbol-column feed runs while any column it fills shows.
            SyncSymbolColumnFeed();
        }
    }
}
