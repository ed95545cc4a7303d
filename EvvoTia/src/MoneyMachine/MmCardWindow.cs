using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The card the Money Machine and TIGmo talk to the user with: a heading, prose and facts in
    /// a body, inputs, and a row of buttons, built in code. The card holds the brushes and button
    /// styles its pieces name ("TextBrush", "Mc.PrimaryButton", ...); its background is the
    /// theme's "BgBrush", which ModernWindowHost gives it with the theme's text brushes.
    /// </summary>
    public abstract class MmCardWindow : Window
    {
        private readonly StackPanel _body;
        private readonly StackPanel _buttons;

        protected MmCardWindow(string title)
        {
            Title = title ?? "";
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Icon = TimoMark.Icon();
            SetResourceReference(BackgroundProperty, "BgBrush");

            Resources["TextBrush"] = new SolidColorBrush(Color.FromRgb(0x1F, 0x25, 0x2E));
            Resources["TextMutedBrush"] = new SolidColorBrush(Color.FromRgb(0x6B, 0x72, 0x80));
            Resources["GainBrush"] = new SolidColorBrush(Color.FromRgb(0x1E, 0x8E, 0x3E));
            Resources["LossBrush"] = new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28));
            Resources["LineBrush"] = new SolidColorBrush(Color.FromRgb(0xD6, 0xDA, 0xE0));
            Resources["AccentBrush"] = new SolidColorBrush(TimoMark.Brand);
            Resources["Mc.Button"] = ButtonStyle(Brushes.White, (Brush)Resources["TextBrush"]);
            Resources["Mc.PrimaryButton"] = ButtonStyle(new SolidColorBrush(TimoMark.Brand), Brushes.White);
            Resources["Mc.DangerButton"] = ButtonStyle((Brush)Resources["LossBrush"], Brushes.White);
            Resources["Mc.RowButton"] = ButtonStyle(Brushes.Transparent, (Brush)Resources["AccentBrush"]);

            _body = new StackPanel { Margin = new Thickness(20, 16, 20, 8) };
            _buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(20, 8, 20, 16)
            };
            var root = new DockPanel();
            DockPanel.SetDock(_buttons, Dock.Bottom);
            root.Children.Add(_buttons);
            root.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 620 });
            Content = root;
        }

        /// <summary>Text as a card shows it: never null.</summary>
        public static string Shown(string text)
        {
            return text ?? "";
        }

        /// <summary>Adds the heading.</summary>
        internal TextBlock Head(string text, string brushKey)
        {
            var head = Text(text, brushKey, 16);
            head.FontWeight = FontWeights.SemiBold;
            head.Margin = new Thickness(0, 0, 0, 8);
            AddToBody(head);
            return head;
        }

        /// <summary>Adds a paragraph.</summary>
        internal TextBlock Prose(string text, string brushKey)
        {
            var prose = Text(text, brushKey, 12.5);
            prose.Margin = new Thickness(0, 0, 0, 8);
            if (!string.IsNullOrEmpty(text))
            {
                AddToBody(prose);
            }
            return prose;
        }

        /// <summary>Adds a bulleted fact.</summary>
        internal TextBlock Fact(string text)
        {
            var fact = Text("•  " + Shown(text), "TextBrush", 12.5);
            fact.Margin = new Thickness(6, 0, 0, 4);
            AddToBody(fact);
            return fact;
        }

        /// <summary>Adds a caption and a text box under it; returns the box.</summary>
        internal TextBox AddInput(string caption, string brushKey)
        {
            AddToBody(Text(caption, brushKey, 12));
            var box = new TextBox { Margin = new Thickness(0, 4, 0, 8), Padding = new Thickness(4, 2, 4, 2), FontSize = 13 };
            AddToBody(box);
            return box;
        }

        /// <summary>
        /// Adds a button to the row: the primary one is the default (Enter) and stands out, a
        /// danger one is red. The action runs on click.
        /// </summary>
        internal Button AddButton(string text, bool primary, bool danger, Action onClick)
        {
            var button = new Button
            {
                Content = Shown(text),
                MinWidth = 90,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(12, 5, 12, 5),
                IsDefault = primary
            };
            button.SetResourceReference(StyleProperty, danger ? "Mc.DangerButton" : primary ? "Mc.PrimaryButton" : "Mc.Button");
            button.Click += (s, e) => onClick?.Invoke();
            _buttons.Children.Add(button);
            return button;
        }

        /// <summary>Adds any element to the body.</summary>
        internal void AddToBody(UIElement element)
        {
            if (element != null)
            {
                _body.Children.Add(element);
            }
        }

        private TextBlock Text(string text, string brushKey, double size)
        {
            var block = new TextBlock { Text = Shown(text), FontSize = size, TextWrapping = TextWrapping.Wrap };
            block.SetResourceReference(TextBlock.ForegroundProperty, brushKey ?? "TextBrush");
            return block;
        }

        private static Style ButtonStyle(Brush background, Brush foreground)
        {
            var style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Control.BackgroundProperty, background));
            style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(0xC8, 0xCD, 0xD4))));
            return style;
        }
    }
}
