/*
 * Builds the floating popups for the Brokerage plus panels: a one-column action menu and a
 * single-value editor. Both use shared helpers that style inputs and cards from the host's
 * resources, with fixed colours when a key is missing. Show lays out a title, a main field with a
 * unit label or a [%|$] toggle, an optional hint, chooser and second field, and Apply/Cancel/Auto
 * buttons. Its local functions share the dollars flag and the boxes. Save validates both fields,
 * closes the popup, then calls the chooser, primary and secondary callbacks in that order, each
 * only when its value changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>One floating, focusable value editor shared by the risk and target pills. In Dollars
    /// mode the field holds a per-share dollar width beside a [%|$] toggle; Auto and Cancel are
    /// there while typing; Enter applies, Escape closes. No native dialog ever appears.</summary>
    public static class MmValueEditor
    {
        /// <summary>
        /// Resolves a themed brush by key. If the key is missing or holds something other than a
        /// Brush, the `as` cast yields null and a solid brush of the fallback colour is used.
        /// </summary>
        private static Brush B(FrameworkElement host, string key, Color fallback) =>
            host.TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);

        /// <summary>One dark, rounded surface for every floating Brokerage plus panel.</summary>
        internal static void Dress(FrameworkElement host, Control input)
        {
            input.Background = B(host, "InsetBrush", Color.FromRgb(11, 13, 18));
            input.Foreground = B(host, "TextBrush", Colors.White);
            input.BorderBrush = B(host, "LineBrush", Color.FromRgb(58, 67, 82));
            input.BorderThickness = new Thickness(1);
            input.Padding = new Thickness(6, 3, 6, 3);
            input.FontSize = 13;
            // The caret is painted in the foreground colour so it stays visible against the dark
            // inset background.
            if (input is TextBox tb) tb.CaretBrush = input.Foreground;
        }

        /// <summary>
        /// Wraps content in the shared rounded, shadowed card. MinWidth lets the card grow past the
        /// given width but never shrink below it.
        /// </summary>
        internal static Border Card(FrameworkElement host, UIElement child, double width)
        {
            return new Border
            {
                Child = child, Padding = new Thickness(10), CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1), MinWidth = width,
                Background = B(host, "ChromeBrush", Color.FromRgb(21, 26, 32)),
                BorderBrush = B(host, "LineBrush", Color.FromRgb(47, 55, 66)),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 18, ShadowDepth = 4, Opacity = 0.45 },
            };
        }

        /// <summary>
        /// Unlike B, FindResource throws if the FlatButton style is missing. The 6-pixel left
        /// margin spaces buttons placed side by side.
        /// </summary>
        private static Button Btn(FrameworkElement host, string text, Brush fg, Brush border, Brush? bg = null)
        {
            return new Button
            {
                Content = text, Style = (Style)host.FindResource("FlatButton"),
                Padding = new Thickness(10, 3, 10, 4), Margin = new Thickness(6, 0, 0, 0),
                Cursor = Cursors.Hand, FontSize = 12, Foreground = fg,
                BorderBrush = border, BorderThickness = new Thickness(1),
                Background = bg ?? B(host, "ButtonFillBrush", Color.FromRgb(15, 19, 24)),
            };
        }

        /// <summary>The shared single-button menu: one row per (label, action) pair, light hover
        /// from the quiet menu-row style, selection fires the action then closes. Returns the open
        /// popup; the caller keeps the reference if it needs to close it another way.</summary>
        public static MmFloat Menu(FrameworkElement host, FrameworkElement? anchor,
            IEnumerable<Tuple<string, Action>> items, double width)
        {
            // With no anchor, the popup is positioned against the host itself.
            var popup = new MmFloat(anchor ?? (FrameworkElement)host);
            var stack = new StackPanel();
            var rowStyle = host.TryFindResource("MenuRow") as Style;
            foreach (var item in items)
            {
                var row = new Button
                {
                    Content = item.Item1, HorizontalContentAlignment = HorizontalAlignment.Left,
                    Cursor = Cursors.Hand,
                };
                // The MenuRow style is used when the host defines one. Otherwise each row gets a
                // flat, transparent look built inline.
                if (rowStyle != null)
                {
                    row.Style = rowStyle;
                }
                else
                {
                    row.Background = Brushes.Transparent; row.BorderThickness = new Thickness(0);
                    row.Padding = new Thickness(8, 4, 8, 4);
                    row.Foreground = B(host, "TextBrush", Colors.White);
                }
                // Every row shares the same automation id, so UI tests tell rows apart by their
                // content.
                AutomationProperties.SetAutomationId(row, "MmMenuRow");
                // Copied into a local so each row's handler keeps its own action.
                var act = item.Item2;
                row.Click += (_, _) =>
                {
                    popup.IsOpen = false;
                    // Run after the popup has closed: actions such as Copy/Close/Minimize would
                    // otherwise touch the clipboard, start a drag, or restructure the panel while
                    // the menu is still open. Targets resolve their slot when the action runs.
                    host.Dispatcher.BeginInvoke(act);
                };
                stack.Children.Add(row);
            }

            // The card is attached before IsOpen is set, so the popup opens with its content in
            // place.
            popup.Child = Card(host, stack, width);
            popup.IsOpen = true;
            return popup;
        }

        public sealed class Options
        {
            public string Title;
            /// <summary>
            /// Also sets the starting text of the main field, rounded to the shown format.
            /// </summary>
            public decimal Value;            // percent mode, or the primary dollar amount
            public bool AllowDollars;        // show the %/$ toggle (risk width editor)
            public bool Whole;               // whole numbers only (max shares)
            /// <summary>
            /// When set, an exact zero is accepted as input even if the positive-number reader
            /// would reject it.
            /// </summary>
            public bool AllowOff;            // 0 means "off / none" (shares cap) rather than a rejection
            public decimal ExamplePrice;     // entry price for the dollar example
            public string DollarNote;
            public string Unit = "%";        // what the percent value is in at the R:R / exit-mix editors
            public string PercentHint = "Percent from entry";
            /// <summary>
            /// Inclusive upper bound checked in Save; for example, with 99, an entry of 100 is
            /// refused.
            /// </summary>
            public decimal ExtraMax = 100;   // ceiling for the secondary field: 100 for a %, 99 for an age
            public bool ShowAuto;            // also offer Auto right here, not only from the menu
            public bool IsAuto;
            public Action<decimal, bool>? Apply;
            public Action? Auto;
            public string? ExtraLabel;       // second field, e.g. the position’s own exit mix
            public decimal ExtraValue;
            public bool ExtraWhole;
            /// <summary>
            /// Called only when the parsed second value differs from ExtraValue.
            /// </summary>
            public Action<decimal>? ApplyExtra;   // second value, only when it changed
            public string[]? Choice;              // optional one-of chooser, e.g. exit shape: Fixed | Scaled
            public string? ChoiceValue;
            public Action<string>? ApplyChoice;
            /// <summary>
            /// In text mode no parsing happens: both fields go to ApplyText trimmed, and the
            /// numeric callbacks are never used.
            /// </summary>
            public bool TextMode;                 // both fields are free text (entry price, time range)
            public string? TextValue;
            public string? ExtraText;
            public Action<string, string>? ApplyText;
        }

        public static void Show(FrameworkElement host, FrameworkElement? anchor, Options o)
        {
            var popup = new MmFloat(anchor ?? (FrameworkElement)host);
            var stack = new StackPanel { Width = 250 };
            var text = B(host, "TextBrush", Colors.White);
            var dim = B(host, "TextDimBrush", Colors.Gray);
            var loss = B(host, "LossBrush", Colors.IndianRed);
            var line = B(host, "LineBrush", Colors.DimGray);
            var gold = B(host, "AccentBrush", Colors.Teal);
            var onGold = B(host, "BgBrush", Colors.Black);
            // Conversion keys off the Dollars mode, not the accent.
            bool dollars = false;

            stack.Children.Add(new TextBlock { Text = o.Title, FontWeight = FontWeights.SemiBold,
                FontSize = 12.5, Foreground = text });

            var box = new TextBox();
            Dress(host, box);
            // Formats in the current culture. "0.##" turns 2.456 into "2.46" and 2.5 into "2.5";
            // with Whole, "0" shows 12.6 as "13".
            box.Text = o.TextMode ? (o.TextValue ?? "") : o.Value.ToString(o.Whole ? "0" : "0.##", CultureInfo.CurrentCulture);
            TextBlock? hint = null;

            void Refresh()
            {
                // Text mode always shows the plain hint, whatever the dollars flag says.
                if (o.TextMode) { if (hint != null) hint.Text = o.PercentHint; return; }
                if (hint != null)
                    hint.Text = dollars
                        ? "Dollars per share from entry (example " + MmRiskPlan.Money(o.ExamplePrice) + ")"
                            + (string.IsNullOrEmpty(o.DollarNote) ? "" : ". " + o.DollarNote)
                        : o.PercentHint + (o.IsAuto && o.ShowAuto ? " · now Auto" : "");
            }

            hint = new TextBlock { FontSize = 11, Foreground = dim, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

            var inputRow = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            var unitLabel = new TextBlock { Text = o.Unit, Foreground = dim,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) };
            if (o.AllowDollars)
            {
                var units = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6, 0, 0, 0) };
                var pct = Btn(host, o.Unit, text, line);
                var usd = Btn(host, "$", text, line);
                pct.Margin = usd.Margin = new Thickness(0);

                // Repaints the toggle so the active unit is filled with the accent colour, then
                // refreshes the hint text.
                void Mode()
                {
                    pct.Background = dollars ? Brushes.Transparent : gold;
                    pct.Foreground = dollars ? text : onGold;
                    usd.Background = dollars ? gold : Brushes.Transparent;
                    usd.Foreground = dollars ? onGold : text;
                    Refresh();
                }
                // Does nothing if already in this mode. For the "x the stop" unit the text is kept
                // as typed. For other units it is converted through MmRiskUnits with the example
                // price before the flag flips.
                pct.Click += (_, _) => { if (!dollars) return; box.Text = o.Unit == "x the stop" ? box.Text : MmRiskUnits.Convert(box.Text, o.ExamplePrice, false); dollars = false; Mode(); };
                usd.Click += (_, _) => { if (dollars) return; box.Text = o.Unit == "x the stop" ? box.Text : MmRiskUnits.Convert(box.Text, o.ExamplePrice, true); dollars = true; Mode(); };
                units.Children.Add(pct); units.Children.Add(usd);
                DockPanel.SetDock(units, Dock.Right);
                inputRow.Children.Add(units);
                // Paints the initial percent-selected state and fills the hint.
                Mode();
            }
            else
            {
                // Without the toggle, a plain unit label is docked to the right instead.
                DockPanel.SetDock(unitLabel, Dock.Right);
                inputRow.Children.Add(unitLabel);
                Refresh();
            }
            // Added last, so the DockPanel's default last-child fill stretches the box across the
            // remaining width.
            inputRow.Children.Add(box);
            stack.Children.Add(inputRow);
            stack.Children.Add(hint);

            ComboBox? choice = null;
            if (o.Choice != null)
            {
                choice = new ComboBox { Margin = new Thickness(0, 6, 0, 0), FontSize = 12 };
                foreach (var c in o.Choice) choice.Items.Add(c);
                // If ChoiceValue is not among the items, the chooser opens with nothing selected.
                choice.SelectedItem = o.ChoiceValue;
                stack.Children.Add(choice);
            }
            TextBox? extra = null;
            if (!string.IsNullOrEmpty(o.ExtraLabel))
            {
                stack.Children.Add(new TextBlock { Text = o.ExtraLabel, FontSize = 11, Foreground = dim,
                    Margin = new Thickness(0, 8, 0, 2), TextWrapping = TextWrapping.Wrap });
                extra = new TextBox();
                Dress(host, extra);
                // The second field uses its own whole-number flag, independent of the main
                // field's.
                extra.Text = o.TextMode ? (o.ExtraText ?? "") : o.ExtraValue.ToString(o.ExtraWhole ? "0" : "0.##", CultureInfo.CurrentCulture);
                stack.Children.Add(extra);
            }

            // LastChildFill is off so the buttons keep their natural size. Apply is docked right
            // first and so is rightmost, with Cancel to its left and Auto on the far left.
            var actions = new DockPanel { Margin = new Thickness(0, 10, 0, 0), LastChildFill = false };
            var apply = Btn(host, "Apply", onGold, gold, gold);
            apply.FontWeight = FontWeights.Bold;
            var cancel = Btn(host, "Cancel", text, line);
            DockPanel.SetDock(apply, Dock.Right); DockPanel.SetDock(cancel, Dock.Right);
            actions.Children.Add(apply); actions.Children.Add(cancel);
            if (o.ShowAuto && o.Auto != null)
            {
                var auto = Btn(host, "✦ Auto", gold, gold);
                auto.Margin = new Thickness(0);
                auto.ToolTip = "Back to Auto";
                // Closes the popup and calls Auto directly; nothing typed in the fields is
                // applied.
                auto.Click += (_, _) => { popup.IsOpen = false; o.Auto!(); };
                DockPanel.SetDock(auto, Dock.Left);
                actions.Children.Add(auto);
            }
            stack.Children.Add(actions);

            // Captured after Dress, so clearing the error colour restores the themed border.
            Brush normalEdge = box.BorderBrush;
            // Validates on every keystroke and turns the border to the loss colour while the text
            // cannot be read.
            box.TextChanged += (_, _) => box.BorderBrush = TryRead(out _) ? normalEdge : loss;

            bool TryRead(out decimal value)
            {
                value = 0;
                if (o.TextMode) return true;
                // A leading dollar sign and surrounding spaces are stripped first, so "$0" and " 0
                // " count as off. Any other value falls through to the positive-number reader.
                if (o.AllowOff && decimal.TryParse((box.Text ?? "").Trim().TrimStart('$'), NumberStyles.Number,
                        CultureInfo.CurrentCulture, out value) && value == 0) return true;
                return MmRiskUnits.TryReadPositive(box.Text, out value);
            }

            void Save()
            {
                if (o.TextMode)
                {
                    popup.IsOpen = false;
                    o.ApplyText?.Invoke(box.Text?.Trim() ?? "", extra?.Text?.Trim() ?? "");
                    return;
                }
                // On an unreadable main value, the popup stays open with the field marked and
                // focused.
                if (!TryRead(out decimal v))
                {
                    box.BorderBrush = loss;
                    box.Focus();
                    return;
                }
                decimal exv = 0;
                // The second field is read with the same stripping rule and accepted from 0 to
                // ExtraMax inclusive. With no second field, this check passes and exv stays 0.
                bool extraOk = extra == null || (decimal.TryParse((extra.Text ?? "").Trim().TrimStart('$'), NumberStyles.Number,
                    CultureInfo.CurrentCulture, out exv) && exv >= 0 && exv <= o.ExtraMax);
                if (extra != null && !extraOk)
                {
                    extra.BorderBrush = loss; extra.Focus();
                    return;
                }
                // The popup closes only after both fields pass, and before any callback runs.
                popup.IsOpen = false;
                if (choice != null && o.ApplyChoice != null && (choice.SelectedItem as string) != o.ChoiceValue)
                    o.ApplyChoice(choice.SelectedItem as string);
                // Apply runs when the number changed or dollar mode is on. For example, with Value
                // 2 and "2" typed, nothing is sent in percent mode, but Apply(2, true) is sent
                // after switching to $.
                if (v != o.Value || dollars != false) o.Apply?.Invoke(v, dollars);
                if (extra != null && o.ApplyExtra != null && exv != o.ExtraValue) o.ApplyExtra(exv);
            }

            apply.Click += (_, _) => Save();
            // Cancel, like Escape, closes the popup without calling any callback.
            cancel.Click += (_, _) => popup.IsOpen = false;
            // The handler sits on the stack, so Enter and Escape work from either text box.
            // Marking the event handled keeps it from reaching the panel behind the popup.
            stack.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Return) { e.Handled = true; Save(); }
                else if (e.Key == Key.Escape) { e.Handled = true; popup.IsOpen = false; }
            };

            popup.Child = Card(host, stack, 250);
            // Focus must follow the deferred open: a synchronous focus call inside the click is
            // dropped by the popup's still-pending activation.
            popup.Opened += (_, _) => popup.FocusBox(box);
            popup.IsOpen = true;
        }
    }
}
