/*
 * Builds the first-open panel that asks for a stock symbol and a per-trade amount, and optionally
 * for side, exit kit, entry mode and how many trades run at once, then either hands the stock to
 * the viewer or steps aside. BuildMmHero clears and refills the panel from the _mmHero* fields on
 * every call, so each chip or link click stores its choice in a field and calls BuildMmHero(false)
 * to redraw the highlights. The panel, the symbol TextBox and its hint are created once and reused
 * across rebuilds. Typing in the symbol box does not rebuild: MmHeroSyncSymbol updates the hint
 * and the button label, and MmHeroClearSay hides any refusal message. MmHeroGo checks for a
 * symbol, writes the answers through MmHeroWrite, loads the symbol if the viewer is not already on
 * it, and hides the panel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// FIRST OPEN: a robot that introduces itself and asks the only question
    /// that matters - which stock?
    ///
    /// "Show me the plan first" loads the stock into the one SHARED viewer
    /// before the robot steps aside.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Rebuilds every child of the panel from the current fields; intro true also plays
        /// MmHeroCascade at the end, which the click handlers avoid by passing false when they
        /// redraw.
        /// </summary>
        private void BuildMmHero(bool intro)
        {
            // The panel and its KeyDown handler are created only on the first call, so rebuilds do
            // not attach the handler again.
            if (_mmHero == null)
            {
                // Focusable lets the panel receive the Escape and Return keys, and a null
                // FocusVisualStyle keeps focus from drawing a rectangle around it.
                _mmHero = new StackPanel
                {
                    MaxWidth = 720,
                    Margin = new Thickness(16, 18, 16, 18),
                    Focusable = true,
                    FocusVisualStyle = null,
                };
                AutomationProperties.SetAutomationId(_mmHero, "MmHero");
                _mmHero.KeyDown += (s, e) =>
                {
                    // Escape hides the panel without loading anything, the same as the Skip link;
                    // marking it handled stops the key from reaching parent elements.
                    if (e.Key == Key.Escape)
                    {
                        HideMmHero(false);
                        e.Handled = true;
                        return;
                    }
                    // Return takes the same path as the "Show me the plan first" link, not the
                    // Click handler of the Go button.
                    if (e.Key == Key.Return)
                    {
                        MmHeroGo();
                        e.Handled = true;
                    }
                };
            }
            StackPanel panel = _mmHero;
            // Everything below is rebuilt from fields; only the symbol box survives between calls
            // and is re-attached further down.
            panel.Children.Clear();

            TextBlock robot = new TextBlock
            {
                Text = MmRobotName.ToUpperInvariant(),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            robot.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            panel.Children.Add(robot);

            TextBlock title = new TextBlock
            {
                Text = "I am the Money Machine.",
                FontSize = 30,
                FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0),
            };
            title.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            AutomationProperties.SetAutomationId(title, "MmHeroTitle");
            panel.Children.Add(title);

            TextBlock hello = new TextBlock
            {
                Text = "I'm your personal trading robot.",
                FontSize = 18,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0),
            };
            hello.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            panel.Children.Add(hello);
            panel.Children.Add(MmHeroMuted(
                "I automate all the tricky parts of advanced risk management, and getting in and out.",
                14, new Thickness(0, 8, 0, 6), true));

            // The account chip appears only when MmVisAccount returns an account.
            AccountRowViewModel account = MmVisAccount();
            if (account != null)
            {
                bool live = !account.IsSim;
                // Picking needs the account selector to exist and hold more than one item; with a
                // single account the chip has no hand cursor, no tooltip and no click handler.
                bool canPick = _mmAccount != null && _mmAccount.Items.Count > 1;
                Border chip = new Border
                {
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(14, 4, 14, 5),
                    BorderThickness = new Thickness(1),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 6, 0, 0),
                    Cursor = canPick ? Cursors.Hand : null,
                    ToolTip = canPick ? "Pick another account" : null,
                };
                // Live accounts get the loss colour on the border and the text as a warning; sim
                // accounts use the neutral line colour.
                chip.SetResourceReference(Border.BorderBrushProperty, live ? "LossBrush" : "LineHoverBrush");
                chip.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
                TextBlock chipText = new TextBlock
                {
                    Text = (live
                            ? "I'll trade in " + MmAccountShown(account) + " · LIVE · real money. You'll type LIVE to confirm."
                            : "I'll trade in " + MmAccountShown(account) + " · SIM · practice money, real market.")
                        + (canPick ? "  ▾" : ""),
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                };
                chipText.SetResourceReference(TextBlock.ForegroundProperty, live ? "LossBrush" : "TextBrush");
                chip.Child = chipText;
                if (canPick)
                {
                    chip.MouseLeftButtonUp += (s, e) =>
                    {
                        e.Handled = true;
                        // Opens a menu anchored at the chip, listing the selector's items with the
                        // current one marked and names formatted by MmAccountShown; a pick updates
                        // the selector, then rebuilds so the chip text shows the new account.
                        MmVisMenu(chip,
                            _mmAccount.Items.Cast<string>().ToArray(),
                            _mmAccount.SelectedItem as string,
                            pick =>
                            {
                                _mmAccount.SelectedItem = pick;
                                BuildMmHero(false);
                            },
                            new Func<string, string>(MmAccountShown));
                    };
                }
                panel.Children.Add(chip);
            }

            panel.Children.Add(MmHeroLabel("TELL ME WHICH STOCK, AND I'LL SET THE LEVELS"));
            StackPanel symbolRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            // The TextBox, its hint and their Grid are made once and kept in fields, so the typed
            // text survives every rebuild.
            if (_mmHeroSymbol == null)
            {
                _mmHeroSymbol = new TextBox
                {
                    Width = 120,
                    FontSize = 16,
                    FontWeight = FontWeights.SemiBold,
                    CharacterCasing = CharacterCasing.Upper,
                    MaxLength = 12,
                    TextAlignment = TextAlignment.Center,
                    Padding = new Thickness(8, 4, 8, 5),
                    BorderThickness = new Thickness(1),
                };
                _mmHeroSymbol.SetResourceReference(Control.BackgroundProperty, "InsetBrush");
                _mmHeroSymbol.SetResourceReference(Control.ForegroundProperty, "TextBrush");
                _mmHeroSymbol.SetResourceReference(Control.BorderBrushProperty, "AccentBrush");
                _mmHeroSymbol.SetResourceReference(TextBoxBase.CaretBrushProperty, "TextBrush");
                AutomationProperties.SetAutomationId(_mmHeroSymbol, "MmHeroSymbol");
                // Selecting all on focus means typing replaces the previous symbol instead of
                // adding to it.
                _mmHeroSymbol.GotKeyboardFocus += (s, e) => _mmHeroSymbol.SelectAll();

                // The hint sits in the same Grid cell on top of the TextBox; with hit testing off,
                // clicks on it go through to the box.
                _mmHeroSymbolHint = new TextBlock
                {
                    Text = "Symbol",
                    FontSize = 13,
                    IsHitTestVisible = false,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                _mmHeroSymbolHint.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
                AutomationProperties.SetAutomationId(_mmHeroSymbolHint, "MmHeroSymbolHint");

                _mmHeroSymbolBox = new Grid();
                _mmHeroSymbolBox.Children.Add(_mmHeroSymbol);
                _mmHeroSymbolBox.Children.Add(_mmHeroSymbolHint);
                // Text changes only refresh the hint and button label and clear the message,
                // without a rebuild, so the gainer chip highlight follows typed text only after
                // the next rebuild.
                _mmHeroSymbol.TextChanged += (s, e) =>
                {
                    MmHeroSyncSymbol();
                    MmHeroClearSay();
                };
            }
            (_mmHeroSymbolBox.Parent as Panel)?.Children.Remove(_mmHeroSymbolBox);
            symbolRow.Children.Add(_mmHeroSymbolBox);
            panel.Children.Add(symbolRow);

            // The gainer row is skipped entirely when MmGainers.Known is empty.
            List<MmGainers.Gainer> gainers = MmGainers.Known;
            if (gainers.Count > 0)
            {
                WrapPanel gainerRow = new WrapPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 10, 0, 0),
                };
                TextBlock gainerLead = new TextBlock
                {
                    Text = "or one of today's biggest gainers",
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0),
                };
                gainerLead.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
                gainerRow.Children.Add(gainerLead);
                foreach (MmGainers.Gainer gainer in gainers)
                {
                    StackPanel gainerContent = new StackPanel { Orientation = Orientation.Horizontal };
                    TextBlock gainerSymbol = new TextBlock
                    {
                        Text = gainer.Symbol,
                        FontSize = 12.5,
                        FontWeight = FontWeights.SemiBold,
                    };
                    gainerSymbol.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                    gainerContent.Children.Add(gainerSymbol);
                    TextBlock gainerChange = new TextBlock
                    {
                        Text = "  +" + gainer.ChangePercent.ToString("0.#") + "%",
                        FontSize = 12,
                    };
                    gainerChange.SetResourceReference(TextBlock.ForegroundProperty, "GainBrush");
                    gainerContent.Children.Add(gainerChange);

                    // A chip is highlighted when the trimmed box text matches its symbol in any
                    // letter case.
                    bool gainerChosen = string.Equals(_mmHeroSymbol.Text?.Trim(), gainer.Symbol,
                        StringComparison.OrdinalIgnoreCase);
                    Border gainerChip = new Border
                    {
                        Child = gainerContent,
                        CornerRadius = new CornerRadius(13),
                        BorderThickness = new Thickness(1),
                        Padding = new Thickness(11, 3, 11, 4),
                        Margin = new Thickness(0, 0, 6, 0),
                        Cursor = Cursors.Hand,
                    };
                    gainerChip.SetResourceReference(Border.BorderBrushProperty, gainerChosen ? "AccentBrush" : "LineBrush");
                    if (gainerChosen)
                        gainerChip.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft");
                    else
                        gainerChip.Background = Brushes.Transparent;
                    // The symbol is copied to a local so each chip's handler captures its own
                    // value.
                    string symbol = gainer.Symbol;
                    gainerChip.MouseLeftButtonUp += (s, e) =>
                    {
                        e.Handled = true;
                        // Setting Text raises TextChanged first, which updates the button label
                        // and clears the message, and the rebuild then highlights this chip.
                        _mmHeroSymbol.Text = symbol;
                        BuildMmHero(false);
                    };
                    gainerRow.Children.Add(gainerChip);
                }
                panel.Children.Add(gainerRow);
            }
            panel.Children.Add(MmHeroMuted(
                "I'll draw my plan on its last session and show you how that day would have gone.",
                12.5, new Thickness(0, 10, 0, 0), true));

            panel.Children.Add(MmHeroLabel("HOW MUCH PER TRADE?"));
            WrapPanel sizes = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center };
            // Preset amounts from MmHeroSizes; a chip is highlighted only when it equals
            // _mmHeroSize exactly.
            foreach (int size in MmHeroSizes)
            {
                bool sizeChosen = size == _mmHeroSize;
                TextBlock sizeText = new TextBlock
                {
                    Text = "$" + size.ToString("#,0", CultureInfo.CurrentCulture),
                    FontSize = 13.5,
                    FontWeight = sizeChosen ? FontWeights.SemiBold : FontWeights.Normal,
                };
                sizeText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                Border sizeChip = new Border
                {
                    Child = sizeText,
                    CornerRadius = new CornerRadius(14),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(16, 5, 16, 6),
                    Margin = new Thickness(3, 0, 3, 0),
                    Cursor = Cursors.Hand,
                };
                sizeChip.SetResourceReference(Border.BorderBrushProperty, sizeChosen ? "AccentBrush" : "LineBrush");
                if (sizeChosen)
                    sizeChip.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft");
                else
                    sizeChip.Background = Brushes.Transparent;
                // Each chip gets an automation id built from its amount, for example
                // "MmHeroSize1000".
                AutomationProperties.SetAutomationId(sizeChip, "MmHeroSize" + size.ToString());
                int pick = size;
                sizeChip.MouseLeftButtonUp += (s, e) =>
                {
                    e.Handled = true;
                    _mmHeroSize = pick;
                    // The chosen flag records that the user picked an amount, separately from the
                    // amount itself.
                    _mmHeroSizeChosen = true;
                    BuildMmHero(false);
                };
                sizes.Children.Add(sizeChip);
            }
            panel.Children.Add(sizes);

            StackPanel typeRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0),
            };
            typeRow.Children.Add(MmHeroMuted("or type an amount", 12, new Thickness(0, 0, 8, 0), false));
            // Only a positive amount that is not a preset goes back into the box: with 750 and no
            // 750 chip the box shows "750", while a preset or zero leaves it empty.
            bool typed = _mmHeroSize > 0 && !MmHeroSizes.Contains(_mmHeroSize);
            // The first callback only stores the amount and the chosen flag; the second also
            // rebuilds, so the preset chips drop their highlight.
            typeRow.Children.Add(MmAmountBox(this,
                typed ? _mmHeroSize.ToString(CultureInfo.InvariantCulture) : "",
                n =>
                {
                    _mmHeroSize = n;
                    _mmHeroSizeChosen = true;
                },
                n =>
                {
                    _mmHeroSize = n;
                    _mmHeroSizeChosen = true;
                    BuildMmHero(false);
                },
                null));
            panel.Children.Add(typeRow);
            // With no amount set, the panel shows the current saved or default size in words
            // instead.
            if (_mmHeroSize <= 0)
            {
                panel.Children.Add(MmHeroMuted(
                    "Now: " + MmHeroSizeWords(Ver2MoneyMachineSettingsOrDefaults) + ". Tap one to change it.",
                    12, new Thickness(0, 6, 0, 0), true));
            }

            // Only the exact strings "Short" and "Strategy" change the wording; any other value
            // reads as long.
            string sideWords = _mmHeroSide == "Short" ? "short"
                : _mmHeroSide == "Strategy" ? "the side each strategy picks"
                : "long";
            // Only the text before the first '-' of the entry mode's Promise is used, lower-cased;
            // a Promise of "Right away - at market" would read "right away".
            MmEntryModes.Row entry = MmEntryModes.RowFor(_mmHeroMode);
            TextBlock summary = new TextBlock
            {
                Text = "I'll trade " + sideWords + ", "
                    + (_mmHeroSeveral ? "several at once" : "one at a time") + ", "
                    + entry.Promise.Split('-')[0].Trim().ToLowerInvariant()
                    + " (" + entry.Sign.ToLowerInvariant() + "), with "
                    + (_mmHeroAllOn ? "every exit on Auto" : "just a stop") + ".  "
                    + (_mmHeroMore ? "Hide ‹" : "Change how I trade ›"),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                FontSize = 12,
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 0),
            };
            summary.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            summary.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                _mmHeroMore = !_mmHeroMore;
                BuildMmHero(false);
            };
            panel.Children.Add(summary);

            if (_mmHeroMore)
            {
                panel.Children.Add(MmHeroLabel("WHICH WAY DO I TRADE?"));
                Grid sides = new Grid();
                // Three equal star columns, one for each side card.
                for (int n = 0; n < 3; n++)
                    sides.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                MmHeroSide(sides, 0, "Long", "↑", "Buy", "Profit when they go up", "GainBrush");
                MmHeroSide(sides, 1, "Short", "↓", "Short", "Profit when they go down", "LossBrush");
                MmHeroSide(sides, 2, "Strategy", "⇅", "Let the strategy pick", "Each window's own side", "AccentBrush");
                panel.Children.Add(sides);

                panel.Children.Add(MmHeroLabel("HOW DO I GET OUT?"));
                Grid exits = new Grid();
                exits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                exits.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The bool picks which exit setting each card stands for: false is stop only, true
                // is every exit on Auto.
                MmHeroExits(exits, 0, false, "Just a stop", "One safety net on every trade. Nothing else.");
                MmHeroExits(exits, 1, true, "The full kit",
                    "Safety net, cash in winnings, trailing stop, second chance and patience timer - all on Auto.");
                panel.Children.Add(exits);

                panel.Children.Add(MmHeroLabel("HOW DO I GET IN?"));
                Grid entries = new Grid();
                for (int n = 0; n < 3; n++)
                    entries.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Column drives both the Grid column and the margins, so the first cell has no
                // left gap, the third no right gap, and neighbours sit 10 apart.
                int column = 0;
                foreach (MmEntryModes.Row row in MmEntryModes.Table)
                {
                    StackPanel rowContent = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                    rowContent.Children.Add(new MmSkiSign(row.Mode)
                    {
                        Width = 22,
                        Height = 22,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    });
                    TextBlock rowName = new TextBlock
                    {
                        Text = row.Name,
                        FontSize = 14,
                        FontWeight = FontWeights.SemiBold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 6, 0, 2),
                    };
                    rowName.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                    rowContent.Children.Add(rowName);
                    rowContent.Children.Add(MmHeroMuted(row.Promise, 11.5, new Thickness(0), true));
                    // The cell is highlighted when its mode matches _mmHeroMode.
                    Border rowCell = MmHeroChoice(rowContent, _mmHeroMode == row.Mode, "AccentBrush",
                        new Thickness(column == 0 ? 0 : 5, 0, column == 2 ? 0 : 5, 0),
                        new Thickness(10, 12, 10, 12));
                    // The mode is copied to a local so each cell's handler captures its own row.
                    MmEntryMode mode = row.Mode;
                    rowCell.MouseLeftButtonUp += (s, e) =>
                    {
                        e.Handled = true;
                        _mmHeroMode = mode;
                        BuildMmHero(false);
                    };
                    Grid.SetColumn(rowCell, column++);
                    entries.Children.Add(rowCell);
                }
                panel.Children.Add(entries);

                panel.Children.Add(MmHeroLabel("HOW MANY AT ONCE?"));
                Grid count = new Grid();
                count.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                count.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The bool is the value for several-at-once: false runs one stock at a time, true
                // runs several.
                MmHeroCount(count, 0, false, "One at a time", "One stock, start to finish, then the next.");
                MmHeroCount(count, 1, true, "Several at once", "Up to 4 at a time, from a window's list or your alerts.");
                panel.Children.Add(count);
            }

            StackPanel pills = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 18, 0, 0),
            };
            // Two Stop pills, the first built with true and the second with false, frame the
            // sentence about fitted and user-set levels.
            pills.Children.Add(MmVisPill(MmLevel.Stop, true));
            pills.Children.Add(MmHeroMuted(" fits each stock for you.  Drag a line or type a value and it's ",
                12.5, new Thickness(4, 0, 0, 0), false));
            pills.Children.Add(MmVisPill(MmLevel.Stop, false));
            pills.Children.Add(MmHeroMuted(" - yours, and it never moves.", 12.5, new Thickness(0), false));
            // The whole sentence, pills included, is made not hit-testable so clicks on it do
            // nothing.
            foreach (UIElement child in pills.Children)
                child.IsHitTestVisible = false;
            panel.Children.Add(pills);

            Button go = new Button
            {
                Style = (Style)FindResource("FlatButton"),
                FontSize = 14.5,
                FontWeight = FontWeights.SemiBold,
                Padding = new Thickness(36, 9, 36, 10),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 22, 0, 0),
                Cursor = Cursors.Hand,
            };
            // The button is kept in a field so MmHeroSyncSymbol can relabel it while the user
            // types.
            _mmHeroGo = go;
            go.SetResourceReference(Control.BackgroundProperty, "AccentBrush");
            go.SetResourceReference(Control.ForegroundProperty, "BgBrush");
            AutomationProperties.SetAutomationId(go, "MmHeroGo");
            // The button goes to MmHeroStart, while the Return key and the "Show me the plan
            // first" link go to MmHeroGo.
            go.Click += (s, e) => MmHeroStart();
            panel.Children.Add(go);
            // Called here because the button has only just been made; earlier sync calls return
            // before setting the label while _mmHeroGo is null.
            MmHeroSyncSymbol();

            // The message block reference is reset on every rebuild and set again only when a
            // message is pending, so MmHeroClearSay never hides a block that was thrown away.
            _mmHeroSayText = null;
            if (!string.IsNullOrEmpty(_mmHeroSay))
            {
                TextBlock say = MmHeroMuted(_mmHeroSay, 12.5, new Thickness(0, 10, 0, 0), true);
                say.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
                panel.Children.Add(say);
                _mmHeroSayText = say;
            }

            TextBlock look = new TextBlock
            {
                Text = "Show me the plan first",
                FontSize = 12.5,
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 12, 0, 0),
            };
            look.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            AutomationProperties.SetAutomationId(look, "MmHeroLook");
            look.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                MmHeroGo();
            };
            panel.Children.Add(look);

            TextBlock skip = new TextBlock
            {
                Text = "Skip, I know my way around",
                FontSize = 12,
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 12, 0, 0),
            };
            skip.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            AutomationProperties.SetAutomationId(skip, "MmHeroSkip");
            skip.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                HideMmHero(false);
            };
            panel.Children.Add(skip);

            // The entrance animation runs only when the panel is opened as an intro, not on the
            // rebuilds caused by clicks.
            if (intro)
                MmHeroCascade(panel);
        }

        /// <summary>
        /// Shows the hint when the box is empty or whitespace, then names the cleaned symbol on the
        /// button only in one-at-a-time mode; when CleanSymbol returns null, or in several mode,
        /// the label is just "Set me loose".
        /// </summary>
        private void MmHeroSyncSymbol()
        {
            if (_mmHeroSymbolHint != null)
                _mmHeroSymbolHint.Visibility = string.IsNullOrWhiteSpace(_mmHeroSymbol?.Text)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            // Returns early during the first build, before the Go button exists; the hint has
            // already been updated by then.
            if (_mmHeroGo == null)
                return;
            string symbol = MmRiskExample.CleanSymbol(_mmHeroSymbol?.Text);
            _mmHeroGo.Content = _mmHeroSeveral || symbol == null ? "Set me loose" : "Set me loose on " + symbol;
        }

        /// <summary>
        /// Does nothing when no message is pending; otherwise it clears the message so the next
        /// rebuild leaves it out, and collapses the block already on screen.
        /// </summary>
        private void MmHeroClearSay()
        {
            if (string.IsNullOrEmpty(_mmHeroSay))
                return;
            _mmHeroSay = null;
            if (_mmHeroSayText != null)
                _mmHeroSayText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// One-at-a-time mode needs a usable symbol and refuses without one, also clearing
        /// _mmStartFromPlan; several-at-once mode skips the check.
        /// </summary>
        private void MmHeroGo()
        {
            if (!_mmHeroSeveral && MmRiskExample.CleanSymbol(_mmHeroSymbol?.Text) == null)
            {
                _mmStartFromPlan = false;
                MmHeroRefuse("Tell me which stock first.");
                return;
            }
            // Answers are written before the viewer loads, so the load sees the user's choices.
            MmHeroWrite();
            string symbol = MmRiskExample.CleanSymbol(_mmHeroSymbol?.Text);
            // The symbol is loaded only when it differs from the viewer's current one or the
            // viewer is not on symbol mode; in several mode with an empty box nothing is loaded.
            if (symbol != null && (symbol != _mmVisSymbol || !MmVisOnSymbol))
                MmVisLoadSymbol(symbol);
            // Passes true here, unlike Escape and Skip, which hide with false.
            HideMmHero(true);
        }

        /// <summary>
        /// Keeps _mmHeroWriting true only while MmHeroWriteAnswers runs; the finally block lowers
        /// it again even if that call throws.
        /// </summary>
        private void MmHeroWrite()
        {
            _mmHeroWriting = true;
            try
            {
                MmHeroWriteAnswers();
            }
            finally
            {
                _mmHeroWriting = false;
            }
        }
    }
}
