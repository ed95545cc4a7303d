using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The small building blocks of the view's popup menus and its account cards.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>A row of a popup menu that runs <paramref name="action"/> when clicked.</summary>
        private Button MakeMenuRow(string text, Action action)
        {
            var button = new Button { Content = text, Style = (Style)FindResource("MenuRow") };
            button.Click += (s, e) => action?.Invoke();
            return button;
        }

        /// <summary>A popup menu row for an action on a popped-out pane.</summary>
        private Button ActionRow(string text, Action action)
        {
            return MakeMenuRow(text, action);
        }

        /// <summary>The small muted heading over a group of menu rows.</summary>
        private static TextBlock MenuHeader(string text)
        {
            var header = new TextBlock
            {
                Text = text,
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(10, 8, 10, 3),
                TextWrapping = TextWrapping.Wrap,
            };
            header.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            return header;
        }

        /// <summary>A notice card about an account, with the single button that closes it.</summary>
        private void TellAboutAccount(AccountCardSign sign, string head, string body)
        {
            ShowAccountCard(AccountCard.Notice(sign, head, body), null);
        }

        /// <summary>
        /// Shows an account card over the window, on a scrim, and runs <paramref name="onYes"/> when
        /// the card is answered yes. Any other answer (cancel, Escape, the close glyph) only closes it.
        /// </summary>
        private void ShowAccountCard(AccountCard card, Action onYes)
        {
            var scrim = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            card.Width = AccountCard.CardWidth;
            card.HorizontalAlignment = HorizontalAlignment.Center;
            card.VerticalAlignment = VerticalAlignment.Center;
            scrim.Children.Add(card);
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                Content = scrim,
            };
            window.Resources.MergedDictionaries.Add(Resources);
            System.Windows.Forms.Form owner = OwnerWindow;
            if (owner != null && !owner.IsDisposed)
            {
                new WindowInteropHelper(window).Owner = owner.Handle;
                window.Left = owner.Left;
                window.Top = owner.Top;
                window.Width = owner.Width;
                window.Height = owner.Height;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.SizeToContent = SizeToContent.WidthAndHeight;
            }
            card.Answered += yes =>
            {
                window.Close();
                window.Resources.MergedDictionaries.Clear();
                if (yes)
                    onYes?.Invoke();
            };
            window.Loaded += (s, e) => card.FocusFirst();
            window.Show();
        }
    }
}
