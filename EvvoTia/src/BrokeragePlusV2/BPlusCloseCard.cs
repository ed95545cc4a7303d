/*
 * Builds and runs a borderless modal card that asks what to do when closing while Brokerage Plus
 * is still connected. The constructor stacks a badge, title, body text and an optional warning box
 * into one panel, then adds the three answer buttons and a corner close button. Clicking an answer
 * button records its choice in Choice and closes the window. Escape and the corner button close
 * without recording anything, so Choice keeps its default value. Ask creates the card, shows it
 * modally through ModernWindowHost, and then converts Choice into a Windows Forms dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CyleNia.TIProGUI.ModernTheme;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Asked on closing while Brokerage Plus is still connected. There are three answers: keep it
    /// connected, disconnect, or don't close.
    /// </summary>
    public class BPlusCloseCard : Window
    {
        /// <summary>
        /// The width is fixed and only the height follows the content.
        /// </summary>
        public const double CardWidth = 360;

        private readonly StackPanel _content;

        /// <summary>
        /// Only the answer buttons set this. It is read after the card has closed.
        /// </summary>
        public BPlusCloseChoice Choice { get; private set; }

        public Button KeepButton { get; }
        public Button DisconnectButton { get; }
        public Button StayButton { get; }

        /// <summary>null when no warning is shown.</summary>
        public string WarningText { get; }

        public BPlusCloseCard(int connected, bool trading)
        {
            // This is computed first because the warning box further down is only built when the
            // text is non-null.
            WarningText = BPlusCloseQuestion.Warning(trading);

            Title = "Close Brokerage Plus";
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Height follows the content, so a card with a warning box or a long wrapped body
            // grows taller at this fixed width.
            SizeToContent = SizeToContent.Height;
            Width = CardWidth;
            ShowInTaskbar = false;
            // Resource references, unlike one-time lookups, keep these brushes tied to the theme
            // resources if they change while the card is open.
            SetResourceReference(BackgroundProperty, "ChromeBrush");
            SetResourceReference(BorderBrushProperty, "LineBrush");
            BorderThickness = new Thickness(1);
            UseLayoutRounding = true;

            var mark = new TextBlock
            {
                Text = "\uE71B", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 20,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            mark.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            var badge = new Border
            {
                Width = 48, Height = 48, CornerRadius = new CornerRadius(24),
                HorizontalAlignment = HorizontalAlignment.Center, Child = mark
            };
            badge.SetResourceReference(Border.BackgroundProperty, "RowSelectedWashBrush");

            var title = new TextBlock
            {
                Text = "Close Brokerage Plus?", FontSize = 18, FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 16, 0, 0)
            };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

            var body = new TextBlock
            {
                Text = BPlusCloseQuestion.Body(connected), FontSize = 13, TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            };
            body.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");

            _content = new StackPanel { Margin = new Thickness(28, 28, 28, 24) };
            _content.Children.Add(badge);
            _content.Children.Add(title);
            _content.Children.Add(body);

            // With no trading warning the box is left out entirely and no empty space is reserved
            // for it.
            if (WarningText != null)
            {
                var warnGlyph = new TextBlock
                {
                    Text = "\uE7BA", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 13,
                    Margin = new Thickness(0, 1, 8, 0)
                };
                warnGlyph.SetResourceReference(TextBlock.ForegroundProperty, "LossBrush");
                var warnText = new TextBlock
                {
                    Text = WarningText, FontSize = 12, TextWrapping = TextWrapping.Wrap
                };
                warnText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");

                var warning = new DockPanel();
                DockPanel.SetDock(warnGlyph, Dock.Left);
                warning.Children.Add(warnGlyph);
                warning.Children.Add(warnText);

                var warnBox = new Border
                {
                    Child = warning, CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(12, 9, 12, 10), Margin = new Thickness(0, 16, 0, 0)
                };
                warnBox.SetResourceReference(Border.BackgroundProperty, "LossSoftBrush");
                _content.Children.Add(warnBox);
            }

            KeepButton = Answer(BPlusCloseQuestion.KeepLabel(connected), primary: true,
                BPlusCloseChoice.KeepConnected);
            // Enter picks Keep, and the Loaded handler also puts focus on it, so the safest answer
            // is the easiest one to take.
            KeepButton.IsDefault = true;
            KeepButton.Margin = new Thickness(0, 22, 0, 0);
            DisconnectButton = Answer(BPlusCloseQuestion.DisconnectLabel(connected), primary: false,
                BPlusCloseChoice.Disconnect);
            DisconnectButton.Margin = new Thickness(0, 8, 0, 0);
            // When trading is true, the Disconnect label is painted in the loss colour, matching
            // the warning box shown in that case.
            if (trading)
            {
                DisconnectButton.SetResourceReference(ForegroundProperty, "LossBrush");
            }
            _content.Children.Add(KeepButton);
            _content.Children.Add(DisconnectButton);

            // Its transparent background and border make it read as a text link rather than a
            // third full button.
            StayButton = Answer("Don't close", primary: false, BPlusCloseChoice.StayOpen);
            StayButton.Margin = new Thickness(0, 4, 0, 0);
            StayButton.Background = Brushes.Transparent;
            StayButton.BorderBrush = Brushes.Transparent;
            StayButton.SetResourceReference(ForegroundProperty, "TextMutedBrush");
            _content.Children.Add(StayButton);

            var x = new Button
            {
                Content = "\uE8BB", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 10,
                Width = 30, Height = 30, Padding = new Thickness(0), Margin = new Thickness(0, 8, 8, 0),
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
                ToolTip = "Don't close (Esc)", IsTabStop = false
            };
            x.SetResourceReference(StyleProperty, "Mc.RowButton");
            x.SetResourceReference(ForegroundProperty, "TextDimBrush");
            x.BorderBrush = Brushes.Transparent;
            // Closing here sets no Choice. Ask then reports whatever ToDialogResult makes of the
            // default choice.
            x.Click += (s, e) => Close();

            var root = new Grid();
            root.Children.Add(_content);
            root.Children.Add(x);
            Content = root;

            // DragMove may only be called while the left button is held down, so the check guards
            // that call. Dragging any empty part of the card moves the window.
            MouseLeftButtonDown += (s, e) => { if (e.LeftButton == MouseButtonState.Pressed) DragMove(); };
            PreviewKeyDown += (s, e) =>
            {
                // Marking the key handled stops Escape from reaching any other handler after the
                // window closes.
                if (e.Key == Key.Escape) { e.Handled = true; Close(); }
            };
            // Focus and the animation wait for Loaded because the visual tree and layout must
            // exist first.
            Loaded += (s, e) => { KeepButton.Focus(); Rise(); };
        }

        /// <summary>
        /// Shows the card modally over its owner and returns the answer as a dialog result.
        /// </summary>
        public static System.Windows.Forms.DialogResult Ask(System.Windows.Forms.IWin32Window owner,
            int connected, bool trading)
        {
            var card = new BPlusCloseCard(connected, trading);
            ModernWindowHost.ShowDialog(card, owner);
            // ShowDialog blocks until the card closes, so Choice already holds the final answer
            // here.
            return BPlusCloseQuestion.ToDialogResult(card.Choice);
        }

        private Button Answer(string text, bool primary, BPlusCloseChoice choice)
        {
            var b = new Button
            {
                Content = text, FontSize = 13, HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(14, 9, 14, 9), FocusVisualStyle = ModernFocus.Ring()
            };
            // The primary flag only selects between the two theme button styles.
            b.SetResourceReference(StyleProperty, primary ? "Mc.PrimaryButton" : "Mc.Button");
            // Each button's lambda captures its own choice, so one helper serves all three
            // answers.
            b.Click += (s, e) =>
            {
                Choice = choice;
                Close();
            };
            return b;
        }

        /// <summary>Slides the content up into place when client-area animation is enabled.</summary>
        private void Rise()
        {
            // When the system turns client-area animation off, the content appears in place right
            // away.
            if (!SystemParameters.ClientAreaAnimation)
            {
                return;
            }

            // The content starts 8 units low and eases up to 0 over 180 ms. The transform sits on
            // _content only, so the corner button does not move.
            var slide = new TranslateTransform(0, 8);
            _content.RenderTransform = slide;
            slide.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, TimeSpan.FromMilliseconds(180))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
        }
    }
}
