using System.Windows;
using System.Windows.Controls;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The styles of the modern controls, by key: "Mc.Button" and "Mc.PrimaryButton", in the
    /// theme's brushes (which the window's resources hold).
    /// </summary>
    public class ModernControlStyles : ResourceDictionary
    {
        public ModernControlStyles()
        {
            this["Mc.Button"] = ButtonStyle("SurfaceBrush", "TextBrush");
            this["Mc.PrimaryButton"] = ButtonStyle("AccentBrush", "BgBrush");
        }

        private static Style ButtonStyle(string background, string foreground)
        {
            Style style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension(background)));
            style.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(foreground)));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")));
            style.Setters.Add(new Setter(Control.FocusVisualStyleProperty, ModernFocus.Ring()));
            return style;
        }
    }
}
