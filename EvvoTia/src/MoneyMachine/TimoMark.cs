using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// TIGmo's mark: its brand colour and name font, the round badge drawn in code, the window
    /// icon made from it, and the plain title bar its frameless windows use.
    /// </summary>
    internal static class TimoMark
    {
        /// <summary>The brand colour.</summary>
        public static readonly Color Brand = Color.FromRgb(0x2E, 0x7D, 0xF6);

        /// <summary>The font TIGmo's name is set in.</summary>
        public static readonly FontFamily NameFont = new FontFamily("Segoe UI Semibold");

        /// <summary>The badge, size pixels across: a brand-coloured disc with a white "T".</summary>
        public static FrameworkElement Element(double size)
        {
            var grid = new Grid { Width = size, Height = size };
            grid.Children.Add(new Ellipse { Fill = new SolidColorBrush(Brand) });
            grid.Children.Add(new TextBlock
            {
                Text = "T",
                Foreground = Brushes.White,
                FontFamily = NameFont,
                FontSize = Math.Max(6, size * 0.62),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });
            return grid;
        }

        /// <summary>The badge rendered as a 32-pixel window icon.</summary>
        public static ImageSource Icon()
        {
            const int size = 32;
            FrameworkElement badge = Element(size);
            badge.Measure(new Size(size, size));
            badge.Arrange(new Rect(0, 0, size, size));
            var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(badge);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>Takes the system frame off a window; TitleBar gives it one back.</summary>
        public static void Frameless(Window window)
        {
            window.WindowStyle = WindowStyle.None;
            window.AllowsTransparency = false;
        }

        /// <summary>A title bar for a frameless window: the badge, the title, drag to move, and a close button.</summary>
        public static FrameworkElement TitleBar(Window window, string title)
        {
            var bar = new DockPanel { Height = 30, Background = new SolidColorBrush(Color.FromArgb(24, Brand.R, Brand.G, Brand.B)) };
            var close = new Button { Content = "✕", Width = 30, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            close.Click += (s, e) => window.Close();
            DockPanel.SetDock(close, Dock.Right);
            bar.Children.Add(close);
            FrameworkElement badge = Element(16);
            badge.Margin = new Thickness(8, 0, 6, 0);
            bar.Children.Add(badge);
            bar.Children.Add(new TextBlock { Text = title ?? "", FontFamily = NameFont, VerticalAlignment = VerticalAlignment.Center });
            bar.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed) window.DragMove();
            };
            return bar;
        }
    }
}
