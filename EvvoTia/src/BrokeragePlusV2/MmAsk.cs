/*
 * Builds a borderless, rounded, shadowed modal window from the host's theme brushes and blocks
 * until it closes. Each button's click handler writes its index into a local that the method
 * returns after ShowDialog. Escape and dragging are wired on the window itself. The window's Win32
 * owner is set to the host's root window so that it centres over that window.
 */
using System;
 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Input;
 using System.Windows.Media;
 using System.Windows.Media.Effects;
 using System.Windows.Interop;
 using WpfButton = System.Windows.Controls.Button;
 using WpfControl = System.Windows.Controls.Control;
 using WpfCanvas = System.Windows.Controls.Canvas;
 using WpfColor = System.Windows.Media.Color;
 using WpfGrid = System.Windows.Controls.Grid;
 using WpfLabel = System.Windows.Controls.Label;
 using WpfOrientation = System.Windows.Controls.Orientation;
 using WpfPopup = System.Windows.Controls.Primitives.Popup;
 using WpfStackPanel = System.Windows.Controls.StackPanel;

namespace EvvoTia.BrokeragePlusV2
{
    // A themed dialog to take the place of MessageBox, owned by the top-level window of
    // the element it is shown from.
    static class MmAsk
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        // Returns the index of the button clicked, or -1 for Escape / the close box.
        public static int Show(System.Windows.FrameworkElement host, string title, string body, params string[] buttons)
        {
            // Each brush comes from the host's resources. The `as` cast gives null when a key is
            // missing or holds something other than a Brush, and the fixed brush is used instead.
            var bg = host.TryFindResource("ChromeBrush") as Brush ?? new SolidColorBrush(Color.FromRgb(0x15, 0x1A, 0x20));
            var text = host.TryFindResource("TextBrush") as Brush ?? new SolidColorBrush(Colors.White);
            var dim = host.TryFindResource("TextDimBrush") as Brush ?? new SolidColorBrush(Colors.Gray);
            var line = host.TryFindResource("LineBrush") as Brush ?? new SolidColorBrush(Colors.DimGray);
            var accent = host.TryFindResource("AccentBrush") as Brush ?? new SolidColorBrush(Colors.SteelBlue);
            var bgBrush = host.TryFindResource("BgBrush") as Brush ?? new SolidColorBrush(Colors.Black);

            // Starts at -1, so any close that does not go through a button click leaves -1 as the
            // result.
            int answer = -1;
            // WPF requires WindowStyle.None for AllowsTransparency. The transparent background
            // lets the Border's rounded corners and shadow show with no square frame behind them.
            var w = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = false
            };

            // The fixed width makes long titles and bodies wrap instead of widening the window
            // that SizeToContent sizes.
            var stack = new WpfStackPanel { Width = 380 };
            stack.Children.Add(new TextBlock
            {
                Text = title, FontSize = 16, FontWeight = FontWeights.SemiBold,
                Foreground = text, TextWrapping = TextWrapping.Wrap
            });
            stack.Children.Add(new TextBlock
            {
                Text = body, FontSize = 13, Foreground = dim,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0)
            });

            // No orientation is set, so the buttons stack vertically and each one after the first
            // sits 6 below the one above.
            var row = new WpfStackPanel { Margin = new Thickness(0, 18, 0, 0) };
            for (int i = 0; i < buttons.Length; i++)
            {
                // The loop variable is copied so that each click closure keeps its own value.
                // Without the copy, every button would report buttons.Length, for example 3 with
                // three buttons.
                int index = i;
                // The first button is the filled, semibold default, so Enter clicks it. With no
                // buttons, only Escape closes the window.
                bool primary = i == 0;
                var b = new WpfButton
                {
                    Content = buttons[i],
                    FontSize = 13,
                    FontWeight = primary ? FontWeights.SemiBold : FontWeights.Normal,
                    Padding = new Thickness(14, 7, 14, 8),
                    Margin = new Thickness(0, (i == 0) ? 0 : 6, 0, 0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = primary ? accent : System.Windows.Media.Brushes.Transparent,
                    Foreground = primary ? bgBrush : text,
                    BorderBrush = primary ? accent : line,
                    BorderThickness = new Thickness(1),
                    IsDefault = primary
                };
                // Locally set values such as Background and Foreground take precedence over the
                // style's setters, so the style changes the template but not these colours.
                var flat = host.TryFindResource("FlatButton") as Style;
                if (flat != null) b.Style = flat;
                b.Click += delegate { answer = index; w.Close(); };
                row.Children.Add(b);
            }
            stack.Children.Add(row);

            // The 16 margin leaves room inside the transparent window so the drop shadow is not
            // clipped at the edges.
            w.Content = new Border
            {
                Child = stack,
                Background = bg,
                BorderBrush = line,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(22, 18, 22, 20),
                Effect = new DropShadowEffect { BlurRadius = 24, ShadowDepth = 4, Opacity = 0.45 },
                Margin = new Thickness(16)
            };

            w.KeyDown += delegate(object s, System.Windows.Input.KeyEventArgs e) { if (e.Key == Key.Escape) { answer = -1; w.Close(); } };
            // DragMove throws InvalidOperationException when the left button is no longer down.
            // The exception is swallowed so that a click on the window simply does nothing.
            w.MouseLeftButtonDown += delegate { try { w.DragMove(); } catch (InvalidOperationException) { } };

            // When the host is not yet in a presented tree, source is null and the window opens
            // with no owner.
            var source = System.Windows.PresentationSource.FromVisual(host) as System.Windows.Interop.HwndSource;
            if (source != null)
                new System.Windows.Interop.WindowInteropHelper(w).Owner = GetAncestor(source.Handle, 2); // GA_ROOT

            // Blocks in a nested message loop, so the Click and KeyDown handlers set answer before
            // the next line reads it.
            w.ShowDialog();
            return answer;
        }
    }
}
