using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.SymbolPlus;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What goes in the SYMBOL column of the positions grid
    /// </summary>
    public static class PositionsSymbolCell
    {
        public const SymbolPlusLayout Default = SymbolPlusLayout.Normal;

        /// <summary>
        /// The saved name, back into one
        /// </summary>
        public static SymbolPlusLayout FromSetting(string saved)
        {
            // A null, empty or blank setting gives Default rather than failing.
            if (string.IsNullOrWhiteSpace(saved)) return Default;
            // The match ignores case and surrounding spaces, so a hand-edited setting still reads.
            // An unknown name gives Default.
            if (!Enum.TryParse(saved.Trim(), true, out SymbolPlusLayout layout)) return Default;
            // Anything ordered after NoLogo in the enum falls back to Default, so the check
            // depends on NoLogo staying the last layout this cell accepts. Enum.TryParse also
            // accepts numeric text, so this bound matters for that too.
            return layout <= SymbolPlusLayout.NoLogo ? layout : Default;
        }

        /// <summary>
        /// What gets saved - the enum's own NAME, so the setting stays readable
        /// </summary>
        public static string ToSetting(SymbolPlusLayout layout) { return (layout == SymbolPlusLayout.Normal ? SymbolPlusLayout.Table : layout).ToString(); }

        /// <summary>
        /// Does this layout draw the company's own logo
        /// </summary>
        public static bool ShowsLogo(SymbolPlusLayout layout) { return layout != SymbolPlusLayout.TextOnly && layout != SymbolPlusLayout.NoLogo; }

        /// <summary>
        /// Is this one of the layouts that take TWO lines - with the price
        /// </summary>
        public static bool IsTwoLine(SymbolPlusLayout layout) { return layout == SymbolPlusLayout.NormalNoLogo || layout == SymbolPlusLayout.NoLogo; }

        /// <summary>
        /// The body row's floor for this layout - ZERO for every single-line one, so the column holds its old one-line size
        /// </summary>
        public static double RowFloor(SymbolPlusLayout layout) { return IsTwoLine(layout) ? SymbolPlusLayouts.RowHeight(layout) : 0; }

        /// <summary>
        /// The logo's OWN size in this layout
        /// </summary>
        public static double LogoSize(SymbolPlusLayout layout) { return SymbolPlusLayouts.LogoPixels(layout); }

        /// <summary>
        /// Does it draw the symbol as TEXT - the logo-only layout draws none
        /// </summary>
        public static bool ShowsText(SymbolPlusLayout layout) { return layout != SymbolPlusLayout.TableOnly; }

        /// <summary>
        /// The width the cell is sized to for this layout
        /// </summary>
        public static double SizingWidth(SymbolPlusLayout layout) { return layout == SymbolPlusLayout.TableOnly ? 46 : layout == SymbolPlusLayout.TextOnly ? 64 : layout == SymbolPlusLayout.NormalNoLogo ? 150 : layout == SymbolPlusLayout.NoLogo ? 112 : 80; }

        /// <summary>
        /// The narrowest width the cell has to hold
        /// </summary>
        public static double MinWidth(SymbolPlusLayout layout) { return layout == SymbolPlusLayout.TableOnly ? 34 : layout == SymbolPlusLayout.NormalNoLogo ? 104 : layout == SymbolPlusLayout.NoLogo ? 84 : 72; }

        /// <summary>
        /// The layout as a cell TEMPLATE
        /// </summary>
        /// <param name="logoFallback">symbol -> Border.Background: the tint behind the logo</param>
        /// <param name="logoBrush">symbol -> the brush that draws the logo</param>
        public static FrameworkElementFactory Build(SymbolPlusLayout layout, IValueConverter logoFallback, IValueConverter logoBrush, IValueConverter money = null, IValueConverter pnlBrush = null)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 0, 0, 0));

            //the dot that marks the position in focus
            var their = new FrameworkElementFactory(typeof(Ellipse));
            their.SetValue(FrameworkElement.WidthProperty, 5d);
            their.SetValue(FrameworkElement.HeightProperty, 5d);
            their.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 2, 0));
            their.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            // DynamicResourceExtension is used so the dot follows a theme swap at run time.
            their.SetValue(Shape.FillProperty, new DynamicResourceExtension("AccentBrush"));
            their.SetValue(FrameworkElement.ToolTipProperty, "Focus - the Chart and P&L Detail follow this position");
            their.SetBinding(UIElement.VisibilityProperty, new Binding("FocusDot"));
            panel.AppendChild(their);

            //the logo, over a tinted backing
            if (ShowsLogo(layout))
            {
                var well = new FrameworkElementFactory(typeof(Grid));
                // Two-line layouts take a fixed logo size from their own layout. Single-line ones
                // follow the shared SymbolLogoSize resource, so they change with it.
                if (IsTwoLine(layout))
                {
                    well.SetValue(FrameworkElement.WidthProperty, LogoSize(layout));
                    well.SetValue(FrameworkElement.HeightProperty, LogoSize(layout));
                }
                else
                {
                    well.SetValue(FrameworkElement.WidthProperty, new DynamicResourceExtension("SymbolLogoSize"));
                    well.SetValue(FrameworkElement.HeightProperty, new DynamicResourceExtension("SymbolLogoSize"));
                }
                // With no text after it, the logo needs no right gap. Otherwise the logo-only cell
                // would carry 6 pixels of empty space.
                well.SetValue(FrameworkElement.MarginProperty, ShowsText(layout) ? new Thickness(0, 0, 6, 0) : new Thickness(0));
                well.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                // The logo-only layout shows no symbol text, so the symbol moves to the tooltip to
                // stay readable.
                if (!ShowsText(layout)) well.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Symbol"));

                // The tinted backing is added before the logo, so it sits underneath it in the
                // Grid. Swapping the two would hide the logo behind the tint.
                var disk = new FrameworkElementFactory(typeof(Border));
                disk.SetValue(Border.CornerRadiusProperty, Ver2Logo.Corner);
                disk.SetBinding(Border.BackgroundProperty, new Binding("Symbol") { Converter = logoFallback });
                well.AppendChild(disk);

                var image = new FrameworkElementFactory(typeof(Rectangle));
                image.SetValue(Rectangle.RadiusXProperty, 1.5);
                image.SetValue(Rectangle.RadiusYProperty, 1.5);
                image.SetBinding(Shape.FillProperty, new Binding("Symbol") { Converter = logoBrush });
                well.AppendChild(image);

                panel.AppendChild(well);
            }
            //two lines: the symbol and price over the day's change
            if (IsTwoLine(layout))
            {
                var stack = new FrameworkElementFactory(typeof(StackPanel));
                stack.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
                stack.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

                var first = new FrameworkElementFactory(typeof(StackPanel));
                first.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                var symbol = new FrameworkElementFactory(typeof(TextBlock));
                symbol.SetBinding(TextBlock.TextProperty, new Binding("Symbol"));
                symbol.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                first.AppendChild(symbol);

                var last = new FrameworkElementFactory(typeof(TextBlock));
                last.SetBinding(TextBlock.TextProperty, new Binding("LastText"));
                last.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
                last.SetValue(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMutedBrush"));
                first.AppendChild(last);
                stack.AppendChild(first);

                var detail = new FrameworkElementFactory(typeof(StackPanel));
                detail.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                var change = new FrameworkElementFactory(typeof(TextBlock));
                var the_figure = new Binding("ChangeFromTheClose");
                // Without a converter, the raw value is shown unformatted.
                if (money != null) the_figure.Converter = money;
                change.SetBinding(TextBlock.TextProperty, the_figure);
                change.SetValue(TextBlock.FontSizeProperty, 11d);
                // Both change figures take their colour from the same converter. Without one, they
                // keep the default foreground.
                if (pnlBrush != null) change.SetBinding(TextBlock.ForegroundProperty, new Binding("ChangeFromTheClose") { Converter = pnlBrush });
                detail.AppendChild(change);

                var changePct = new FrameworkElementFactory(typeof(TextBlock));
                // The format puts a sign on gains and losses and shows zero unsigned. For example,
                // 1.5 shows as "(+1.50%)", -0.25 as "(-0.25%)" and 0 as "(0.00%)".
                changePct.SetBinding(TextBlock.TextProperty, new Binding("ChangeFromTheClosePercent") { StringFormat = "({0:+0.00;-0.00;0.00}%)" });
                changePct.SetValue(TextBlock.FontSizeProperty, 11d);
                changePct.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
                if (pnlBrush != null) changePct.SetBinding(TextBlock.ForegroundProperty, new Binding("ChangeFromTheClosePercent") { Converter = pnlBrush });
                detail.AppendChild(changePct);
                stack.AppendChild(detail);
                panel.AppendChild(stack);
            }
            //one line: just the symbol
            else if (ShowsText(layout))
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding("Symbol"));
                text.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                panel.AppendChild(text);
            }
            return panel;
        }

        /// <summary>
        /// A TEMPLATE HOLDS EXACTLY ONE ROOT - this one is the panel
        /// </summary>
        public static DataTemplate Template(SymbolPlusLayout layout, IValueConverter logoFallback, IValueConverter logoBrush, IValueConverter money = null, IValueConverter pnlBrush = null)
        {
            // The same factory tree is built fresh for each call, so templates for different
            // layouts never share nodes.
            return new DataTemplate { VisualTree = Build(layout, logoFallback, logoBrush, money, pnlBrush) };
        }

        /// <summary>
        /// In the MENU's own order
        /// </summary>
        public static readonly (SymbolPlusLayout Layout, string Name, string Detail)[] Choices = new[]
        {
            (SymbolPlusLayout.Normal, "Symbol/Logo", "The company's logo, then the symbol - one line"),
            (SymbolPlusLayout.TextOnly, "Symbol only", "Just the symbol, for the tightest rows"),
            (SymbolPlusLayout.TableOnly, "Logo only", "The logo alone - the symbol is on its tooltip"),
            (SymbolPlusLayout.NormalNoLogo, "Normal", "Logo, symbol and price, with the day's change under them - TALLER ROWS"),
            (SymbolPlusLayout.NoLogo, "No Logo", "Symbol and price, with the day's change under them - TALLER ROWS"),
        };
    }
}
