using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using CyleNia.TIProGUI.SymbolPlus;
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

        /// <summary>A row with a check mark when it is the current choice.</summary>
        private Button CheckRow(string label, string tip, bool chosen)
        {
            var row = new Button { Content = (chosen ? "✓  " : "     ") + label, Style = (Style)FindResource("MenuRow") };
            if (!string.IsNullOrEmpty(tip))
                row.ToolTip = tip;
            return row;
        }

        /// <summary>An account (or a mode: following the Positions tab, all accounts) of the orders account menu.</summary>
        private void AddAccountMenuItem(StackPanel list, string label, string tip, string value, string current, Popup popup)
        {
            Button row = CheckRow(label, tip, value == current);
            row.Click += (s, e) =>
            {
                popup.IsOpen = false;
                ordersAccountCombo.SelectedItem = value;
            };
            list.Children.Add(row);
        }

        /// <summary>A way of showing a positions tab (table, cards, tiles, bars); the choice is kept with the tab.</summary>
        private void AddPositionsViewRow(StackPanel list, Popup popup, ExtraPositionsPane pane, string label, PositionsView view, string tip)
        {
            Button row = CheckRow(label, tip, pane.View == view);
            row.Click += (s, e) =>
            {
                popup.IsOpen = false;
                if (pane.View == view)
                    return;
                pane.View = view;
                ApplyPositionsViewMode(pane);
                SaveDockLayout();
            };
            list.Children.Add(row);
        }

        /// <summary>How the symbol cell of the positions grids is drawn.</summary>
        private void AddSymbolLayoutRow(StackPanel list, Popup popup, string label, SymbolPlusLayout layout, string tip)
        {
            Button row = CheckRow(label, tip, SymbolLayout == layout);
            row.Click += (s, e) =>
            {
                popup.IsOpen = false;
                SetSymbolLayout(layout);
            };
            list.Children.Add(row);
        }

        /// <summary>Shows the one of a positions tab's four views (table, cards, tiles, bars) the tab is set to.</summary>
        private static void ApplyPositionsViewMode(ExtraPositionsPane pane)
        {
            void Show(UIElement element, PositionsView view)
            {
                if (element != null)
                    element.Visibility = pane.View == view ? Visibility.Visible : Visibility.Collapsed;
            }
            Show(pane.Grid, PositionsView.Table);
            Show(pane.Cards, PositionsView.Cards);
            Show(pane.Tiles, PositionsView.Tiles);
            Show(pane.BarsHost, PositionsView.Bars);
        }
    }
}
