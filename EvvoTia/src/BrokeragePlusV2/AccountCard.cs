/*
 * Builds a centered, shadowed dialog card in code, stacked top to bottom: a sign circle, a title,
 * optional body and note text, a subclass's own rows, the answer buttons, then a subclass's own
 * buttons, with a close glyph laid over the top-right. The constructor calls the virtual hooks
 * AddFields, HasOwnButtons and AddButtons while it builds, so overrides run before the subclass's
 * own constructor body. Each built-in way to answer (Go, Cancel or OK, Enter, Esc, the close
 * glyph, Dismiss) ends in Choose, which keeps only the first answer and raises Answered once.
 * Colours are dynamic resource references, so the card follows whichever brushes the hosting
 * resources supply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Markup;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A Grid with two layers in its single cell, the shadow shape and the face drawn over it, so
    /// both take the same size.
    /// </summary>
    public class AccountCard : Grid
    {
        /// <summary>
        /// Applied as MaxWidth only, so the card can still be narrower than this when its host is.
        /// </summary>
        public const double CardWidth = 360;
        public string HeadText { get; }
        public string BodyText { get; }
        public string NoteText { get; }
        public AccountCardSign Sign { get; }
        protected readonly StackPanel Body;                                   // the column the card is made of - a subclass appends its rows here

        /// <summary>
        /// Go is set only when the card has a go label, and Cancel only with it; subclasses may
        /// replace either through the protected setters.
        /// </summary>
        public Button GoButton { get; protected set; }
        /// <summary>
        /// Holds Cancel on a confirmation, OK on a card with no go label and no buttons of its own,
        /// and otherwise stays null.
        /// </summary>
        public Button BackButton { get; protected set; }
        public Button CloseButton { get; }
        public Border Face { get; }

        /// <summary>
        /// Raised at most once per card, and with true only from the go button.
        /// </summary>
        public event Action<bool> Answered;
        /// <summary>
        /// Null until the first answer, then fixed; Choose uses it as its once-only guard.
        /// </summary>
        public bool? Answer { get; private set; }

        /// <summary>
        /// Protected, so outside code gets cards from Notice, Confirm or a subclass. A null goLabel
        /// selects the layout without Go and Cancel.
        /// </summary>
        protected AccountCard(AccountCardSign sign, string head, string body, string note, string goLabel)
        {
            Sign = sign;
            HeadText = head;
            BodyText = body;
            NoteText = note;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            MaxWidth = CardWidth;
            Margin = new Thickness(12);
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            Focusable = false;

            var shadow = new Border                   // a rounded shape behind the face, carrying its shadow
            {
                CornerRadius = new CornerRadius(10),
                IsHitTestVisible = false,
                Effect = new DropShadowEffect { BlurRadius = 20, ShadowDepth = 4, Opacity = 0.45, Color = Colors.Black },
            };
            // The shadow layer needs a filled background for the effect to cast from; the face
            // added later covers it.
            shadow.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            Children.Add(shadow);

            Body = new StackPanel { Margin = new Thickness(24, 24, 24, 20) };
            // The order of the Add calls is the top-to-bottom order on screen.
            Body.Children.Add(MakeSign(sign));

            var title = new TextBlock { Text = head, FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 14, 0, 0) };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            Body.Children.Add(title);

            // A null or empty body adds no row at all, so its 6-pixel top margin disappears with
            // it.
            if (!string.IsNullOrEmpty(body))
            {
                var blurb = new TextBlock { Text = body, FontSize = 12.5, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 6, 0, 0) };
                blurb.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                Body.Children.Add(blurb);
            }

            // The note sits in an inset box and, like the body, is left out entirely when null or
            // empty.
            if (!string.IsNullOrEmpty(note))
            {
                var message = new TextBlock { Text = note, FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
                message.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                var box = new Border { Child = message, CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(1), Padding = new Thickness(12, 8, 12, 9), Margin = new Thickness(0, 14, 0, 0) };
                box.SetResourceReference(Border.BackgroundProperty, "InsetBrush");
                box.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                Body.Children.Add(box);
            }

            // Runs inside the base constructor, before a subclass's constructor body, so an
            // override cannot rely on fields that body sets.
            AddFields(Body);                                // a page's own rows, above its buttons

            // Only null selects the notice layout; an empty string still produces a Go button with
            // no text.
            if (goLabel != null)
            {
                // Go is the only button that answers true, filled with LossBrush and white text.
                GoButton = MakeButton(goLabel, "LossBrush", true);
                GoButton.Margin = new Thickness(0, 20, 0, 0);
                GoButton.Click += (s, e) => Choose(true);
                Body.Children.Add(GoButton);

                // Cancel uses ButtonFillBrush with the theme text brush; its click is wired below
                // together with OK.
                BackButton = MakeButton("Cancel", "ButtonFillBrush", false);
                BackButton.Margin = new Thickness(0, 8, 0, 0);
            }
            else if (!HasOwnButtons)
            {
                // No buttons of its own and not a confirmation: the card still wants ONE way to answer.
                BackButton = MakeButton("OK", "AccentBrush", true);
                BackButton.Margin = new Thickness(0, 20, 0, 0);
            }

            // Shared wiring for Cancel and OK: both answer false, and Cancel lands below Go
            // because Go was added first.
            if (BackButton != null)
            {
                BackButton.Click += (s, e) => Choose(false);
                Body.Children.Add(BackButton);
            }
            // Called after the answer buttons are in Body, so a page's own buttons appear below
            // them.
            AddButtons(Body);

            // Kept out of the tab order; Esc reaches the same Dismiss from the keyboard.
            CloseButton = new Button
            {
                Content = "\uE8BB",                                 // ChromeClose
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 9,
                Width = 28, Height = 28,
                Margin = new Thickness(0, 6, 6, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                ToolTip = "Close (Esc)",
                IsTabStop = false,
                Style = GlyphStyle,
            };
            CloseButton.Click += (s, e) => Dismiss();

            // Body and CloseButton share one cell, so the glyph's alignment places it over the
            // body's top-right corner.
            var inside = new Grid();
            inside.Children.Add(Body);
            inside.Children.Add(CloseButton);

            Face = new Border
            {
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                Child = inside,
            };
            Face.SetResourceReference(Border.BackgroundProperty, "ChromeBrush");
            Face.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            // Added after the shadow, so it draws on top of it.
            Children.Add(Face);

            // Enter on a focused button of this card is that button's click; otherwise it is the card's Enter.
            PreviewKeyDown += (s, e) =>
            {
                // Esc is checked first and always answers false, even when Go has focus.
                if (Key.Escape == e.Key) { e.Handled = true; Dismiss(); return; }
                // Every other key passes through untouched.
                if (Key.Return != e.Key) { return; }
                // Marking Return handled in the preview stage keeps the focused control from also
                // acting on it, so a button's click is raised once, below.
                e.Handled = true;
                // Only a button inside this card is clicked; focus anywhere else, or on a
                // non-button here, goes to Enter.
                if (Keyboard.FocusedElement is Button held && IsAncestorOf(held))
                { held.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); return; }
                Enter();
            };
            // Loaded can fire again if the card is removed and re-added, which replays the rise.
            Loaded += (s, e) => Rise();
        }

        // A page's fields go between the body and the buttons. None by default.
        protected virtual void AddFields(StackPanel body) { }

        // A card that supplies its own buttons says so here, and gets no "OK".
        protected virtual bool HasOwnButtons { get { return false; } }

        // A page's own buttons, below the answer buttons.
        protected virtual void AddButtons(StackPanel body) { }
        /// <summary>
        /// By default Enter answers false like Cancel or OK; a subclass overrides it to give Enter
        /// another meaning.
        /// </summary>
        protected virtual void Enter() { Choose(false); }

        /// <summary>
        /// For hosts closing the card; after an earlier answer it changes nothing.
        /// </summary>
        public void Dismiss() { Choose(false); }

        /// <summary>
        /// Focuses Cancel or OK, never Go, so a stray Enter answers false; without a BackButton
        /// nothing gets focus unless a subclass overrides this.
        /// </summary>
        public virtual void FocusFirst() { if (null != BackButton) { BackButton.Focus(); } }

        // ONE ANSWER ONLY: the first one binds, later ones are ignored.
        protected void Choose(bool yes)
        {
            if (Answer.HasValue) { return; }
            Answer = yes;
            // Answer is bound before the event, so a handler that reads it or calls Choose again
            // sees the recorded value.
            Answered?.Invoke(yes);
        }

        static FrameworkElement MakeSign(AccountCardSign sign)
        {
            // Warning and Add each have their own glyph, and every other sign shares the third
            // one.
            string glyph = AccountCardSign.Warning == sign ? "\uE7BA" : AccountCardSign.Add == sign ? "\uE710" : "\uE946";
            // Only Warning uses the loss brushes; every other sign uses the accent brushes.
            string key = AccountCardSign.Warning == sign ? "LossBrush" : "AccentBrush";
            var symbol = new TextBlock { Text = glyph, FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            symbol.SetResourceReference(TextBlock.ForegroundProperty, key);
            // A 44 by 44 border with corner radius 22 renders as a full circle.
            var circle = new Border { Width = 44, Height = 44, CornerRadius = new CornerRadius(22), HorizontalAlignment = HorizontalAlignment.Center, Child = symbol };
            circle.SetResourceReference(Border.BackgroundProperty, AccountCardSign.Warning == sign ? "LossSoftBrush" : "AccentBrushSoft");
            return circle;
        }

        // An answer button with hover, press and focus rings.
        protected static Button MakeButton(string text, string fill, bool filled)
        {
            // Stretch makes every answer button span the full width of the body.
            var b = new Button { Content = text, FontSize = 12.5, FontWeight = filled ? FontWeights.SemiBold : FontWeights.Normal, Padding = new Thickness(14, 8, 14, 9), HorizontalAlignment = HorizontalAlignment.Stretch, Style = AnswerStyle };
            b.SetResourceReference(Button.BackgroundProperty, fill);
            // Filled buttons get fixed white text; the rest follow the theme text brush.
            if (filled) { b.Foreground = Brushes.White; } else { b.SetResourceReference(Button.ForegroundProperty, "TextBrush"); }
            return b;
        }

        /// <summary>
        /// Both styles are parsed on first use and then shared by every card.
        /// </summary>
        static Style _answerStyle;
        static Style _glyphStyle;
        /// <summary>
        /// Replaces the button template with a rounded fill taken from Background and an overlay
        /// named shade that lightens on hover and darkens on press, plus 45% opacity when disabled;
        /// the focus ring is a 2-pixel accent border 3 pixels outside the button.
        /// </summary>
        static Style AnswerStyle => _answerStyle ?? (_answerStyle = (Style)XamlReader.Parse(
            "<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>"
          + "<Setter Property='Cursor' Value='Hand' />"
          + "<Setter Property='FocusVisualStyle'><Setter.Value><Style TargetType='Control'><Setter Property='Template'><Setter.Value><ControlTemplate>"
          + "<Border Margin='-3' CornerRadius='8' BorderThickness='2' BorderBrush='{DynamicResource AccentBrush}' />"
          + "</ControlTemplate></Setter.Value></Setter></Style></Setter.Value></Setter>"
          + "<Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'>"
          + "<Grid><Border Background='{TemplateBinding Background}' CornerRadius='6' />"
          + "<Border x:Name='shade' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' CornerRadius='6' Background='Transparent' />"
          + "<ContentPresenter Margin='{TemplateBinding Padding}' HorizontalAlignment='Center' VerticalAlignment='Center' /></Grid>"
          + "<ControlTemplate.Triggers>"
          + "<Trigger Property='IsMouseOver' Value='True'><Setter TargetName='shade' Property='Background' Value='#1FFFFFFF' /></Trigger>"
          + "<Trigger Property='IsPressed' Value='True'><Setter TargetName='shade' Property='Background' Value='#26000000' /></Trigger>"
          + "<Trigger Property='IsEnabled' Value='False'><Setter Property='Opacity' Value='0.45' /></Trigger>"
          + "</ControlTemplate.Triggers></ControlTemplate></Setter.Value></Setter></Style>"));

        // The corner close glyph - no border or fill until the mouse is over it.
        static Style GlyphStyle => _glyphStyle ?? (_glyphStyle = (Style)XamlReader.Parse(
            "<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='Button'>"
          + "<Setter Property='Cursor' Value='Hand' />"
          + "<Setter Property='Foreground' Value='{DynamicResource TextDimBrush}' />"
          + "<Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'>"
          + "<Border x:Name='bg' Background='Transparent' CornerRadius='5'>"
          + "<ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center' /></Border>"
          + "<ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'>"
          + "<Setter TargetName='bg' Property='Background' Value='{DynamicResource AccentBrushSoft}' />"
          + "<Setter Property='Foreground' Value='{DynamicResource TextBrush}' /></Trigger></ControlTemplate.Triggers>"
          + "</ControlTemplate></Setter.Value></Setter></Style>"));

        /// <summary>
        /// Slides the card up 8 pixels while fading it in over 160 ms, eased out; when the system
        /// turns client-area animation off the card simply appears in place at full opacity.
        /// </summary>
        void Rise()
        {
            if (!SystemParameters.ClientAreaAnimation) { return; }
            var offset = new TranslateTransform(0, 8);
            RenderTransform = offset;
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            // With only a target value, the animation runs from the transform's current 8 down to
            // 0.
            offset.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, TimeSpan.FromMilliseconds(160)) { EasingFunction = ease });
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(160)) { EasingFunction = ease });
        }

        /// <summary>
        /// Built directly as the base class, so HasOwnButtons is false and the card always gets the
        /// single OK button answering false.
        /// </summary>
        public static AccountCard Notice(AccountCardSign sign, string head, string body)
        {
            return new AccountCard(sign, head, body, null, null);
        }

        /// <summary>
        /// Always a Warning card with Go and Cancel, unless goLabel is null, which gives the OK
        /// layout instead.
        /// </summary>
        public static AccountCard Confirm(string head, string body, string note, string goLabel)
        {
            return new AccountCard(AccountCardSign.Warning, head, body, note, goLabel);
        }
    }
}
