using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// The frame of a modern view inside a WinForms window: a header with the icon and the
    /// window's title over the view, in the theme's colours.
    /// </summary>
    public class ModernFrame : DockPanel
    {
        private readonly TextBlock _title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) };
        private readonly ContentControl _body = new ContentControl();
        private FrameworkElement _view;

        public ModernFrame(ImageSource icon)
        {
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 4, 8, 4) };
            if (icon != null)
            {
                header.Children.Add(new Image { Source = icon, Width = 16, Height = 16 });
            }
            header.Children.Add(_title);
            _title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            SetResourceReference(BackgroundProperty, "BgBrush");
            SetDock(header, Dock.Top);
            Children.Add(header);
            Children.Add(_body);
            ModernThemeService.Register(Resources);
            ModernFontService.Register(Resources);
            Unloaded += (s, e) =>
            {
                ModernThemeService.Unregister(Resources);
                ModernFontService.Unregister(Resources);
            };
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        /// <summary>The view shown in the frame; null leaves the frame empty.</summary>
        public FrameworkElement View
        {
            get { return _view; }
            set
            {
                _view = value;
                _body.Content = value;
            }
        }
    }
}
