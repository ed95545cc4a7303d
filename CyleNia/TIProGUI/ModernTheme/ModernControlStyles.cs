using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The styles of the modern controls, by key: "Mc.Button", "Mc.PrimaryButton" and "Mc.RowButton"
    /// (transparent, in the accent colour); "Mc.Menu" (a
    /// ContextMenu), "Mc.MenuItem", "Mc.MenuSeparator" (a Separator) and "Mc.Muted" (a TextBlock's
    /// faint text), in the theme's brushes (which the window's resources hold).
    /// </summary>
    public class ModernControlStyles : ResourceDictionary
    {
        public ModernControlStyles()
        {
            this["Mc.Button"] = ButtonStyle("SurfaceBrush", "TextBrush");
            this["Mc.PrimaryButton"] = ButtonStyle("AccentBrush", "BgBrush");
            this["Mc.RowButton"] = ButtonStyle(null, "AccentBrush");
            Style menu = BrushStyle(typeof(ContextMenu), Control.BackgroundProperty, "SurfaceBrush");
            menu.Setters.Add(new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")));
            this["Mc.Menu"] = menu;
            this["Mc.MenuItem"] = BrushStyle(typeof(MenuItem), Control.ForegroundProperty, "TextBrush");
            this["Mc.MenuSeparator"] = BrushStyle(typeof(Separator), Control.BackgroundProperty, "BorderBrush");
            this["Mc.Muted"] = BrushStyle(typeof(TextBlock), TextBlock.ForegroundProperty, "TextMutedBrush");
        }

        /// <summary>A button in the theme's brushes; with no background brush it is transparent.</summary>
        private static Style ButtonStyle(string background, string foreground)
        {
            Style style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Control.BackgroundProperty,
                background == null ? (object)Brushes.Transparent : new DynamicResourceExtension(background)));
            style.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(foreground)));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")));
            style.Setters.Add(new Setter(Control.FocusVisualStyleProperty, ModernFocus.Ring()));
            return style;
        }

        private static Style BrushStyle(Type type, DependencyProperty property, string brush)
        {
            Style style = new Style(type);
            style.Setters.Add(new Setter(property, new DynamicResourceExtension(brush)));
            return style;
        }
    }
}
