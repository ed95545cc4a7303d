/*
 * Builds the Closed positions grid of the extra positions pane in code, wires its column chooser,
 * and keeps the user's column visibility and order in the app settings. BuildExtraClosedColumns
 * adds a fixed Symbol column and a set of toggleable columns. It records each toggleable one in
 * runtime.ClosedToggleableColumns as a (column, setting index, label) tuple, then applies saved
 * visibility, widths, saved order and sort properties in that sequence.
 * AppendExtraClosedColumnsToggle hands that same list to the chooser popup, whose callback
 * ApplyExtraClosedColumnVisibility updates one column and rewrites the comma-separated flag
 * string. A column is tied to its flag by its setting index, not by its position in the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using CyleNia.TIProGUI.SymbolPlus;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Closed-positions pane columns. All toggleable columns are pre-built and added to the
    /// grid; the column chooser shows or hides them and persists the chosen visibility as a
    /// comma-separated list in BrokeragePlusV2Settings.PositionsClosedColumnVisibility.
    /// </summary>
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps an Open-pane column label to the name of the row property it sorts by. A label with
        /// no case, such as "Exit" or "Dist From Exit", returns null. In this file it is reached
        /// only as the fallback of ExtraClosedSortPropertyForLabel.
        /// </summary>
        private static string ExtraPositionsSortPropertyForLabel(string label)
        {
            switch (label)
            {
                case "Side":              return "IsLong";
                case "Qty":               return "Quantity";
                case "Cost":              return "Exposure";
                case "Value":             return "MarketValue";
                case "Entry":             return "Entry";
                case "Today P&L":         return "TodayProfit";
                case "Unrealized":        return "UnrealizedProfit";
                case "Last":              return "Last";
                case "Bid":               return "Bid";
                case "Ask":               return "Ask";
                case "Change ($)":        return "ChangeFromTheClose";
                case "Change (%)":        return "ChangeFromTheClosePercent";
                case "+/- Pos ($)":       return "PositionPlusMinus";
                case "+/- Pos (%)":       return "PositionPlusMinusPercent";
                case "Max P&L":           return "MaxProfit";
                case "Min P&L":           return "MinProfit";
                case "Realized P&L":      return "RealizedProfit";
                case "Total P&L":         return "TotalProfit";
                case "Downside":          return "Downside";
                case "Upside":            return "Upside";
                case "Dist Exit":         return "DistanceFromExitPrice";
                case "Account":           return "AccountName";
                case "Stop":              return "WorkingStopPrice";
                case "Strategy":          return "StrategyName";
                case "Rel Vol":           return "RelativeVolume";
                case "Chg 5 Min":         return "ChangeFiveMinutes";
                case "Chg 15 Min":        return "ChangeFifteenMinutes";
                case "Chg 5 Min ($)":     return "ChangeFiveMinutesDollars";
                case "Chg 15 Min ($)":    return "ChangeFifteenMinutesDollars";
                default:                  return null;
            }
        }

        /// <summary>
        /// Adds every Closed column to the grid and fills the runtime maps that the chooser, sizing
        /// and sorting read. The steps run in order: build, apply saved flags, size, restore order,
        /// hook reorder saving, register sort properties.
        /// </summary>
        private void BuildExtraClosedColumns(DataGrid grid, ExtraPositionsPane runtime)
        {
            // Collapses the column and returns it, so the loop below can add each inPairs column
            // already hidden in a single expression.
            DataGridTemplateColumn Hidden(DataGridTemplateColumn col) { col.Visibility = Visibility.Collapsed; return col; }

            // Converters and styles are looked up once here and shared by every template built
            // below. FindResource throws if a key is missing, so a renamed resource fails the
            // whole build.
            var sideSoftBrushRes = (IValueConverter)FindResource("SideSoftBrush");
            var sideBrushRes = (IValueConverter)FindResource("SideBrush");
            var sideWidthRes = (IMultiValueConverter)FindResource("SideLabelWidth");
            // The Money converter is passed through CompactMoneyFor for this grid, and the result
            // is reused by Symbol, Today P&L, Realized P&L and the money columns.
            var money = CompactMoneyFor(grid, (IValueConverter)FindResource("Money"));
            var pnlBrush = (IValueConverter)FindResource("PnLBrush");
            // The current right-aligned header style wins when one is set; otherwise the
            // ColHeaderRight resource is used.
            var headerRight = _currentHeaderRightStyle ?? (Style)FindResource("ColHeaderRight");

            SymbolPlusLayout symbolLayout = SymbolLayout;

            // Builds a numeric column through PositionsColumns.Number. When a foreground converter
            // is given, it also binds the root element's Foreground to the same path. For example,
            // Dist From Exit colors DistanceFromExitPrice through pnlBrush. Without a converter
            // the text keeps its default color.
            DataGridTemplateColumn MakeColumn(string header, string bindingPath, string stringFormat,
                double minWidth, IValueConverter foreground = null)
            {
                DataGridTemplateColumn col = PositionsColumns.Number(header, bindingPath, minWidth, headerRight, stringFormat);
                // Guards against a column that came back without a cell template; the color
                // binding is then skipped.
                if (foreground != null && col.CellTemplate != null)
                {
                    var tb = (FrameworkElementFactory)col.CellTemplate.VisualTree;
                    tb.SetBinding(TextBlock.ForegroundProperty, new Binding(bindingPath) { Converter = foreground });
                }
                return col;
            }

            // Symbol is built through the shared PositionsSymbolCell.Template/MinWidth.
            var symbolColumn = new DataGridTemplateColumn
            {
                Header = "Symbol",
                MinWidth = PositionsSymbolCell.MinWidth(symbolLayout),
                CellTemplate = PositionsSymbolCell.Template(symbolLayout,
                    (IValueConverter)FindResource("SymbolLogoFallback"),
                    (IValueConverter)FindResource("SymbolLogoBrush"), money, pnlBrush),
            };
            // Symbol is never put in ClosedToggleableColumns, so the chooser and the saved flags
            // cannot hide it. Its width and sort property are set separately further down.
            grid.Columns.Add(symbolColumn);

            // Side column: a tinted badge whose label depends on the cell's width.
            var sideColumn = new DataGridTemplateColumn { Header = "Side", MinWidth = 42 };
            // Side badge: the Border's background and the text color both come from IsLong,
            // through two different converters.
            var sideCell = new FrameworkElementFactory(typeof(Border));
            sideCell.SetBinding(Border.BackgroundProperty, new Binding("IsLong") { Converter = sideSoftBrushRes });
            sideCell.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            sideCell.SetValue(Border.PaddingProperty, new Thickness(5, 1, 5, 1));
            sideCell.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            sideCell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var sideText = new FrameworkElementFactory(typeof(TextBlock));
            // The label is computed from IsLong and from the enclosing DataGridCell's ActualWidth.
            // When the column is resized, the binding re-runs and the SideLabelWidth converter can
            // choose a label that fits the new width.
            var sideMulti = new MultiBinding { Converter = sideWidthRes };
            sideMulti.Bindings.Add(new Binding("IsLong"));
            sideMulti.Bindings.Add(new Binding("ActualWidth")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1)
            });
            sideText.SetBinding(TextBlock.TextProperty, sideMulti);
            sideText.SetValue(TextBlock.FontSizeProperty, 10.0);
            sideText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            sideText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            sideText.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            sideText.SetBinding(TextBlock.ForegroundProperty, new Binding("IsLong") { Converter = sideBrushRes });
            sideCell.AppendChild(sideText);
            sideColumn.CellTemplate = new DataTemplate { VisualTree = sideCell };
            grid.Columns.Add(sideColumn);
            // Index 0 is the position of Side's flag in PositionsClosedColumnVisibility. These
            // indexes must stay fixed, or saved strings would show or hide the wrong columns. The
            // label keys the width table and the sort mapping below.
            runtime.ClosedToggleableColumns.Add((sideColumn, 0, "Side"));

            // Quantity is shown with N0, so no decimals. Last, Entry and Exit use N2.
            DataGridTemplateColumn qtyColumn = MakeColumn("Qty", "Quantity", "N0", 40);
            grid.Columns.Add(qtyColumn);
            runtime.ClosedToggleableColumns.Add((qtyColumn, 1, "Qty"));

            DataGridTemplateColumn lastColumn = MakeColumn("Last", "Last", "N2", 45);
            grid.Columns.Add(lastColumn);
            runtime.ClosedToggleableColumns.Add((lastColumn, 2, "Last"));

            DataGridTemplateColumn entryPriceColumn = MakeColumn("Entry", "Entry", "N2", 45);
            grid.Columns.Add(entryPriceColumn);
            runtime.ClosedToggleableColumns.Add((entryPriceColumn, 3, "Entry"));

            // Exit binds ExitPrice, which exists only on the Closed pane; its sort mapping is the
            // closed-specific "Exit" case.
            DataGridTemplateColumn exitPriceColumn = MakeColumn("Exit", "ExitPrice", "N2", 45);
            grid.Columns.Add(exitPriceColumn);
            runtime.ClosedToggleableColumns.Add((exitPriceColumn, 4, "Exit"));

            var todayPnLColumn = new DataGridTemplateColumn { Header = "Today P&L", MinWidth = 60, HeaderStyle = headerRight };
            var todayPnLText = new FrameworkElementFactory(typeof(TextBlock));
            todayPnLText.SetBinding(TextBlock.TextProperty, new Binding("TodayProfit") { Converter = money });
            todayPnLText.SetBinding(TextBlock.ForegroundProperty, new Binding("TodayProfit") { Converter = pnlBrush });
            todayPnLText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            todayPnLText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            todayPnLColumn.CellTemplate = new DataTemplate { VisualTree = todayPnLText };
            grid.Columns.Add(todayPnLColumn);
            // Today P&L is added to the grid before Realized P&L but takes flag index 8, after
            // Account's 7. The initial grid order follows add order; the saved flag follows the
            // index.
            runtime.ClosedToggleableColumns.Add((todayPnLColumn, 8, "Today P&L"));

            var realizedPnLColumn = new DataGridTemplateColumn { Header = "Realized P&L", MinWidth = 60, HeaderStyle = headerRight };
            var realizedPnLText = new FrameworkElementFactory(typeof(TextBlock));
            realizedPnLText.SetBinding(TextBlock.TextProperty, new Binding("RealizedProfit") { Converter = money });
            realizedPnLText.SetBinding(TextBlock.ForegroundProperty, new Binding("RealizedProfit") { Converter = pnlBrush });
            realizedPnLText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            realizedPnLText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            realizedPnLColumn.CellTemplate = new DataTemplate { VisualTree = realizedPnLText };
            grid.Columns.Add(realizedPnLColumn);
            runtime.ClosedToggleableColumns.Add((realizedPnLColumn, 5, "Realized P&L"));

            // The minimum width here is 70, but the width table below gives Dist From Exit 90.
            DataGridTemplateColumn distFromExitPriceColumn = MakeColumn("Dist From Exit", "DistanceFromExitPrice", "N2", 70, pnlBrush);
            grid.Columns.Add(distFromExitPriceColumn);
            runtime.ClosedToggleableColumns.Add((distFromExitPriceColumn, 6, "Dist From Exit"));

            // Account starts collapsed. It shows only when the saved flag at index 7 reads "True"
            // or the user turns it on in the chooser.
            var accountColumn = new DataGridTemplateColumn { Header = "Account", MinWidth = 80, Visibility = Visibility.Collapsed };
            var accountText = new FrameworkElementFactory(typeof(StackPanel));
            accountText.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            accountText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            accountText.SetValue(MarginProperty, new Thickness(14, 0, 0, 0));
            // Sim/live chip ahead of the account name.
            var simLiveBrushRes = (IValueConverter)FindResource("SimLiveBrush");
            var simLiveBorderBrushRes = (IValueConverter)FindResource("SimLiveBorderBrush");
            var simLiveForegroundRes = (IValueConverter)FindResource("SimLiveForeground");
            var simLiveTextRes = (IValueConverter)FindResource("SimLiveText");
            // The sim/live chip takes its background, border brush, text and text color from
            // IsSim, through four separate converters.
            var simChip = new FrameworkElementFactory(typeof(Border));
            simChip.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
            simChip.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            simChip.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
            simChip.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            simChip.SetBinding(Border.BackgroundProperty, new Binding("IsSim") { Converter = simLiveBrushRes });
            simChip.SetBinding(Border.BorderBrushProperty, new Binding("IsSim") { Converter = simLiveBorderBrushRes });
            var simChipText = new FrameworkElementFactory(typeof(TextBlock));
            simChipText.SetBinding(TextBlock.TextProperty, new Binding("IsSim") {Converter = simLiveTextRes });
            simChipText.SetValue(TextBlock.FontSizeProperty, 9.0);
            simChipText.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            simChipText.SetBinding(TextBlock.ForegroundProperty, new Binding("IsSim") { Converter = simLiveForegroundRes });
            simChip.AppendChild(simChipText);
            accountText.AppendChild(simChip);
            var accountName = new FrameworkElementFactory(typeof(TextBlock));
            // The displayed text is ShownAccountName, while sorting this column uses AccountName
            // through the "Account" mapping.
            accountName.SetBinding(TextBlock.TextProperty, new Binding("ShownAccountName"));
            // SetResourceReference keeps a dynamic reference, so the text follows TextMutedBrush
            // if that resource is replaced later.
            accountName.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            accountName.SetValue(TextBlock.FontSizeProperty, 10.0);
            accountText.AppendChild(accountName);
            accountColumn.CellTemplate = new DataTemplate { VisualTree = accountText };
            grid.Columns.Add(accountColumn);
            runtime.ClosedToggleableColumns.Add((accountColumn, 7, "Account"));

            IValueConverter percentText = (IValueConverter)FindResource("PercentText");

            // Money column: the same property drives both the formatted text (money converter) and
            // the color (pnlBrush).
            DataGridTemplateColumn MakeMoneyColumn(string header, string bindingPath, double minWidth)
            {
                var col = new DataGridTemplateColumn { Header = header, MinWidth = minWidth, HeaderStyle = headerRight };
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(bindingPath) { Converter = money });
                text.SetBinding(TextBlock.ForegroundProperty, new Binding(bindingPath) { Converter = pnlBrush });
                text.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                col.CellTemplate = new DataTemplate { VisualTree = text };
                return col;
            }

            // Percent column: text goes through the PercentText converter, and the color through
            // pnlBrush on the same property.
            DataGridTemplateColumn MakePercentColumn(string header, string bindingPath, double minWidth)
            {
                var col = new DataGridTemplateColumn { Header = header, MinWidth = minWidth, HeaderStyle = headerRight };
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(bindingPath) { Converter = percentText });
                text.SetBinding(TextBlock.ForegroundProperty, new Binding(bindingPath) { Converter = pnlBrush });
                text.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                col.CellTemplate = new DataTemplate { VisualTree = text };
                return col;
            }

            // Shows the given value; the matching percentage is in the tooltip.
            DataGridTemplateColumn MakeRatioColumn(string header, BindingBase valueBinding, string percentPath)
            {
                // Ratio columns have a fixed minimum width of 75 and no color binding. The caller
                // supplies the value binding, and the percent property is shown only in the
                // tooltip.
                var col = new DataGridTemplateColumn { Header = header, MinWidth = 75, HeaderStyle = headerRight };
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, valueBinding);
                text.SetBinding(ToolTipProperty, new Binding(percentPath) { Converter = percentText });
                text.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
                col.CellTemplate = new DataTemplate { VisualTree = text };
                return col;
            }

            // Unrealized reads two properties: MetricText is shown through CompactMoneyFor(grid,
            // null), and MetricValue drives the color. Its sort mapping, through the Open-pane
            // fallback, is UnrealizedProfit.
            DataGridTemplateColumn unrealizedColumn = new DataGridTemplateColumn { Header = "Unrealized", MinWidth = 60, HeaderStyle = headerRight };
            var unrealizedText = new FrameworkElementFactory(typeof(TextBlock));
            unrealizedText.SetBinding(TextBlock.TextProperty, new Binding("MetricText") { Converter = CompactMoneyFor(grid, null) });
            unrealizedText.SetBinding(TextBlock.ForegroundProperty, new Binding("MetricValue") { Converter = pnlBrush });
            unrealizedText.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            unrealizedText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            unrealizedColumn.CellTemplate = new DataTemplate { VisualTree = unrealizedText };

            (string Header, DataGridTemplateColumn Column)[] inPairs =
            {
                ("Cost",          MakeRatioColumn("Cost", new Binding("Exposure") { StringFormat = "{0:C0}" }, "ExposurePercent")),
                ("Value",         MakeRatioColumn("Value", new Binding("MarketValueText"), "MarketValuePercent")),
                ("Unrealized",    unrealizedColumn),
                ("Bid",           MakeColumn("Bid", "Bid", "N2", 45)),
                ("Ask",           MakeColumn("Ask", "Ask", "N2", 45)),
                ("Change ($)",    MakeMoneyColumn("Change ($)", "ChangeFromTheClose", 60)),
                ("Change (%)",    MakePercentColumn("Change (%)", "ChangeFromTheClosePercent", 60)),
                ("+/- Pos ($)",   MakeMoneyColumn("+/- Pos ($)", "PositionPlusMinus", 60)),
                ("+/- Pos (%)",   MakePercentColumn("+/- Pos (%)", "PositionPlusMinusPercent", 60)),
                ("Max P&L",       MakeMoneyColumn("Max P&L", "MaxProfit", 60)),
                ("Min P&L",       MakeMoneyColumn("Min P&L", "MinProfit", 60)),
                ("Total P&L",     MakeMoneyColumn("Total P&L", "TotalProfit", 60)),
                ("Downside",      MakeMoneyColumn("Downside", "Downside", 60)),
                ("Upside",        MakeMoneyColumn("Upside", "Upside", 60))
            };
            // Each pair takes flag index 9 plus its position, so Cost is 9, Value 10, up to Upside
            // at 22, and Strategy continues at 23. Inserting a pair here shifts every later index
            // and reassigns existing saved flags.
            for (int index = 0; index < inPairs.Length; index++)
            {
                grid.Columns.Add(Hidden(inPairs[index].Column));
                runtime.ClosedToggleableColumns.Add((inPairs[index].Column, 9 + index, inPairs[index].Header));
            }

            // Strategy starts collapsed and has no entry in the width table, so it is sized at the
            // fallback of 80.
            var strategyColumn = new DataGridTemplateColumn { Header = "Strategy", MinWidth = 70, Visibility = Visibility.Collapsed };
            var strategyText = new FrameworkElementFactory(typeof(TextBlock));
            strategyText.SetBinding(TextBlock.TextProperty, new Binding("StrategyName"));
            strategyText.SetValue(MarginProperty, new Thickness(10, 0, 4, 0));
            strategyText.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            strategyText.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            strategyText.SetValue(TextBlock.FontSizeProperty, 11.0);
            strategyText.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            // The tooltip repeats the full strategy name, because the cell text trims with an
            // ellipsis.
            strategyText.SetBinding(ToolTipProperty, new Binding("StrategyName"));
            strategyColumn.CellTemplate = new DataTemplate { VisualTree = strategyText };
            grid.Columns.Add(strategyColumn);
            runtime.ClosedToggleableColumns.Add((strategyColumn, 23, "Strategy"));

            // Passes every toggleable column with its label to MarkPrivateColumns. Symbol is not
            // in this list.
            MarkPrivateColumns(runtime.ClosedToggleableColumns.Select(t => (t.Column, t.Label)));

            // Saved visibility overrides the defaults.
            string[] closedVisibilityFlags = (BrokeragePlusV2Settings.Instance.PositionsClosedColumnVisibility ?? "").Split(',');
            // Only the exact text "True" shows a column; any other text at its index hides it. An
            // index past the end of the saved list keeps the visibility it was built with. For
            // example, a saved "True,False,True" shows Side, hides Qty, shows Last, and leaves
            // Entry onward as built.
            foreach (var toggle in runtime.ClosedToggleableColumns)
            {
                DataGridColumn col = toggle.Column;
                int settingIndex = toggle.SettingIndex;
                if (settingIndex < closedVisibilityFlags.Length)
                {
                    col.Visibility = closedVisibilityFlags[settingIndex] == "True"
                        ? Visibility.Visible : Visibility.Collapsed;
                }
                // else leave the pre-built default visibility untouched
            }

            // Sizing widths, looked up by column label.
            var closedWidthByLabel = new Dictionary<string, double>
            {
                ["Side"] = 42, ["Qty"] = 60, ["Last"] = 65, ["Entry"] = 65, ["Exit"] = 65,
                ["Today P&L"] = 85, ["Realized P&L"] = 90, ["Dist From Exit"] = 90,
                ["Account"] = 80,
                ["Cost"] = 110, ["Value"] = 110, ["Unrealized"] = 85, ["Bid"] = 65, ["Ask"] = 65,
                ["Change ($)"] = 80, ["Change (%)"] = 80, ["+/- Pos ($)"] = 85, ["+/- Pos (%)"] = 85, ["Max P&L"] = 85, ["Min P&L"] = 85,
                ["Total P&L"] = 85, ["Downside"] = 80, ["Upside"] = 80
            };
            // Symbol's width comes from PositionsSymbolCell.SizingWidth for the current layout. It
            // is both applied now and recorded in ColumnsForSizing for later resizing.
            runtime.ColumnsForSizing.Add((symbolColumn, PositionsSymbolCell.SizingWidth(symbolLayout)));
            SetColumnWidth(symbolColumn, PositionsSymbolCell.SizingWidth(symbolLayout));
            foreach (var toggle in runtime.ClosedToggleableColumns)
            {
                // Width is looked up by label, and a label missing from the table gets 80. The
                // same width is stored for later sizing and applied at once. After this loop, the
                // saved column order is restored and reorders are saved by declared index.
                double width = closedWidthByLabel.TryGetValue(toggle.Label, out double known) ? known : 80;
                runtime.ColumnsForSizing.Add((toggle.Column, width));
                SetColumnWidth(toggle.Column, width);
            }

            // Restore the saved Closed column order.
            ApplyColumnOrder(DeclaredColumns(grid), BrokeragePlusV2Settings.Instance.PositionsClosedColumnOrder);

            // Persist the user's arrangement, by declared index (a sorted column's header carries
            // its arrow, so the header text cannot name it).
            grid.ColumnReordered += (sender, args) => SavePositionsClosedColumnOrder(grid);

            // Symbol always sorts by "Symbol". ClosedBaseHeaderByColumn keeps each column's plain
            // label, because a sorted column's header text also carries its arrow.
            runtime.SortPropertyByColumn[symbolColumn] = "Symbol";
            runtime.ClosedBaseHeaderByColumn[symbolColumn] = "Symbol";
            foreach (var toggle in runtime.ClosedToggleableColumns)
            {
                string sortProperty = ExtraClosedSortPropertyForLabel(toggle.Label);
                // A null mapping leaves the column without a sort entry. Every label built above
                // currently maps, for example "Dist From Exit" to DistanceFromExitPrice and
                // "Strategy" to StrategyName.
                if (sortProperty != null) runtime.SortPropertyByColumn[toggle.Column] = sortProperty;
                runtime.ClosedBaseHeaderByColumn[toggle.Column] = toggle.Label;
            }
        }

        /// <summary>
        /// Checks the Closed-specific labels first, then falls back to the Open mapping. For
        /// example, "Exit" gives ExitPrice here, and "Total P&amp;L" reaches TotalProfit through
        /// the fallback. "Dist From Exit" is matched only here, since the Open mapping knows it as
        /// "Dist Exit".
        /// </summary>
        private static string ExtraClosedSortPropertyForLabel(string label)
        {
            switch (label)
            {
                case "Side":              return "IsLong";
                case "Qty":               return "Quantity";
                case "Last":              return "Last";
                case "Entry":             return "Entry";
                case "Exit":              return "ExitPrice";
                case "Realized P&L":      return "RealizedProfit";
                case "Dist From Exit":    return "DistanceFromExitPrice";
                case "Account":           return "AccountName";
            }
            // Other labels share the Open pane's mapping.
            return ExtraPositionsSortPropertyForLabel(label);
        }

        /// <summary>
        /// Puts the column-chooser toggle in column 1 of the pane header, keeps a reference to it
        /// on runtime, and adds the chooser popup to the same header grid. The popup lists
        /// runtime.ClosedToggleableColumns, which BuildExtraClosedColumns fills.
        /// </summary>
        private void AppendExtraClosedColumnsToggle(Grid headerGrid, ExtraPositionsPane runtime)
        {
            var closedColumnsToggle = new ToggleButton
            {
                Style = (Style)FindResource("PickerToggleCompact"),
                ToolTip = "Choose visible columns for Closed  (or right-click a column header)",
                Content = ColumnsIcon()
            };
            Grid.SetColumn(closedColumnsToggle, 1);
            headerGrid.Children.Add(closedColumnsToggle);
            runtime.ClosedColumnsToggle = closedColumnsToggle;

            // The popup reports each change as (column, setting index, visible). The callback
            // passes it on, with this pane's runtime, to ApplyExtraClosedColumnVisibility.
            var closedColumnsPopup = BuildColumnChooserPopup(closedColumnsToggle,
                "CLOSED COLUMNS", runtime.ClosedToggleableColumns, (column, settingIndex, visible) =>
                    ApplyExtraClosedColumnVisibility(runtime, column, settingIndex, visible));

            headerGrid.Children.Add(closedColumnsPopup);
        }

        /// <summary>
        /// Updates one column's visibility and writes the whole flag string back to the settings.
        /// Only the clicked index changes, apart from padding.
        /// </summary>
        private static void ApplyExtraClosedColumnVisibility(BrokeragePlusV2View.ExtraPositionsPane runtime,
            DataGridColumn column, int settingIndex, bool visible)
        {
            column.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            // Pad out to the clicked index from the setting's default list before writing the
            // clicked column's flag; indexes past the defaults are padded hidden.
            string[] defaults = ((string)BrokeragePlusV2Settings.Instance.Properties[nameof(BrokeragePlusV2Settings.PositionsClosedColumnVisibility)].DefaultValue ?? "").Split(',');
            // Starts from the current saved list, treating a null setting the same as an empty
            // string.
            var flags = new List<string>((BrokeragePlusV2Settings.Instance.PositionsClosedColumnVisibility ?? "").Split(','));
            while (flags.Count <= settingIndex) flags.Add(flags.Count < defaults.Length ? defaults[flags.Count] : "False");
            flags[settingIndex] = visible ? "True" : "False";
            BrokeragePlusV2Settings.Instance.PositionsClosedColumnVisibility = string.Join(",", flags);
            // Saves on every toggle, so each chooser click is persisted at once.
            BrokeragePlusV2Settings.Instance.Save();
        }
    }
}
