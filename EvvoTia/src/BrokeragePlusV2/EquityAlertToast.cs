using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The small note that pops up in the corner of the screen when an equity alert line is
    /// crossed: a heading in the gain or loss colour and a line of text. It closes itself after
    /// a few seconds or when clicked.
    /// </summary>
    internal static class EquityAlertToast
    {
        /// <summary>
        /// The note closes itself this long after it is shown unless it is clicked first.
        /// </summary>
        private static readonly TimeSpan ShownFor = TimeSpan.FromSeconds(8);

        public static void Show(string heading, string body, bool good, System.Windows.Forms.IWin32Window owner, ResourceDictionary resources)
        {
            var title = new TextBlock { Text = heading ?? "", FontSize = 13.5, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
            title.SetResourceReference(TextBlock.ForegroundProperty, good ? "GainBrush" : "LossBrush");
            var text = new TextBlock { Text = body ?? "", FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            text.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            var column = new StackPanel();
            column.Children.Add(title);
            column.Children.Add(text);
            var face = new Border { Child = column, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1), Padding = new Thickness(14, 10, 14, 12) };
            face.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            face.SetResourceReference(Border.BorderBrushProperty, good ? "GainBrush" : "LossBrush");

            // WPF requires WindowStyle.None when AllowsTransparency is set. ShowActivated false
            // keeps keyboard focus in the window the user is working in.
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 340,
                Content = face,
            };
            // The brush references above are looked up by key through this window's resources, so
            // merging the given dictionary lets GainBrush, LossBrush and the others resolve.
            if (resources != null)
                window.Resources.MergedDictionaries.Add(resources);
            // The owner is a Windows Forms window, so it is attached by handle. An owned window
            // stays above its owner.
            if (owner != null)
                new WindowInteropHelper(window).Owner = owner.Handle;

            var timer = new DispatcherTimer { Interval = ShownFor };
            timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
            face.MouseLeftButtonUp += (s, e) => { timer.Stop(); window.Close(); };
            // ActualWidth and ActualHeight are known only after SizeToContent has laid the window
            // out, so it is placed here: 16 pixels in from the bottom-right corner of the work
            // area.
            window.Loaded += (s, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth - 16;
                window.Top = area.Bottom - window.ActualHeight - 16;
            };
            window.Show();
            // Started after Show, so the time counts from when the note appears.
            timer.Start();
        }
    }
}
