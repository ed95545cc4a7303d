using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>The focus ring of the modern controls.</summary>
    public static class ModernFocus
    {
        /// <summary>A focus visual style: a rounded ring in the accent colour just outside the control.</summary>
        public static Style Ring()
        {
            FrameworkElementFactory ring = new FrameworkElementFactory(typeof(Rectangle));
            ring.SetValue(Shape.StrokeThicknessProperty, 2.0);
            ring.SetValue(Rectangle.RadiusXProperty, 4.0);
            ring.SetValue(Rectangle.RadiusYProperty, 4.0);
            ring.SetValue(FrameworkElement.MarginProperty, new Thickness(-2));
            ring.SetResourceReference(Shape.StrokeProperty, "AccentBrush");
            Style style = new Style(typeof(Control));
            style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(Control)) { VisualTree = ring }));
            return style;
        }
    }
}
