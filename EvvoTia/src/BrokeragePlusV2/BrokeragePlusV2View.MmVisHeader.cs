/*
 * Builds the Money Machine banner's rows in code: the header row (links, account pill, direction
 * switch and entry-style switch), the headline with its size line and start button, four exit
 * tiles, and the stock row with its symbol box and example chips. Each Write method clears its
 * container and rebuilds it from the settings and the risk plan, so a call redraws rather than
 * patches. Taps never restyle an element in place; they hand off to MmVisSetField, MmVisSetMode,
 * MmVisOpenTarget, MmVisToggleExit, MmVisEditLine or MmVisUseExample. Shared state spans calls:
 * the picked account, _mmVisSymbol, _mmVisStock and the symbol box, which is built once and kept
 * across rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        // The banner's top row: links to the explainer and to Classic's full settings, then
        // the account a session started here trades, its direction and its entry style -
        // each a tap.
        private void MmVisWriteHeader(MoneyMachineSettingsClass s)
        {
            // Clearing first makes each call a full rebuild; without it every refresh would append
            // another set of links and pills beside the old ones.
            _mmVisHeader.Children.Clear();

            // The links, docked right.
            var links = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // MmLink takes the link text, its tooltip and the action to run on a tap.
            links.Children.Add(MmLink("How this works", "What the robot is, and the answers that set it up.", ShowMmHero));
            // The lambda defers the view switch until the tap, so building the header never
            // changes the view.
            links.Children.Add(MmLink("All settings", "Every setting, in Classic's numbered sections.", () => SetMmSettingsView(MmViewClassic)));
            DockPanel.SetDock(links, Dock.Right);
            _mmVisHeader.Children.Add(links);

            // The account pill: a live account's tag and border in the loss colour, a sim
            // account's tag in the gain colour.
            var mode = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            AccountRowViewModel account = MmVisAccount();
            // No account counts as not live, so the pill keeps the line colour and the start
            // button offers SIM.
            bool live = account != null && !account.IsSim;
            var accountName = new StackPanel { Orientation = Orientation.Horizontal };
            // When MmAccountShown gives null, for example because nothing is picked, the pill asks
            // for an account instead.
            var nameText = new TextBlock { Text = MmAccountShown(account) ?? "Pick an account", FontSize = TightTitleRow };
            nameText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            accountName.Children.Add(nameText);
            // The LIVE/SIM tag is left out without an account, so the pill claims no mode it can't
            // know.
            if (account != null)
            {
                var tag = new TextBlock { Text = "  " + (live ? "LIVE" : "SIM"), FontSize = TightTitleRow, FontWeight = FontWeights.SemiBold };
                // A resource reference rather than a fixed brush lets a theme change recolour the
                // tag without a rebuild.
                tag.SetResourceReference(TextBlock.ForegroundProperty, live ? "LossBrush" : "GainBrush");
                accountName.Children.Add(tag);
            }

            var accountPill = new Border
            {
                Child = accountName,
                CornerRadius = new CornerRadius(13),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12, 3, 12, 4),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "The account a session started here trades."
            };
            accountPill.SetResourceReference(Border.BorderBrushProperty, live ? "LossBrush" : "LineBrush");
            // Marking the event handled stops the click from bubbling to handlers on the header's
            // parents; the pill itself goes along with the "account" key.
            accountPill.MouseLeftButtonUp += (o, e) => { e.Handled = true; MmVisOpenTarget("account", accountPill); };
            mode.Children.Add(accountPill);

            // The direction switch: Long, Short or Strategy, the chosen one lit in its side's
            // colour - Long the gain colour, Short the loss colour, Strategy the accent.
            string side = string.IsNullOrWhiteSpace(s.TradeDirection) ? "Long" : s.TradeDirection;
            var sides = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (string choice in new[] { "Long", "Short", "Strategy" })
            {
                // The comparison is ordinal and case-sensitive, so "long" would not match "Long".
                bool on = choice == side;
                var word = new TextBlock { Text = choice, FontSize = TightTitleRow, FontWeight = on ? FontWeights.SemiBold : FontWeights.Normal };
                // The lit option takes its side's colour; every unlit option is muted.
                word.SetResourceReference(TextBlock.ForegroundProperty, on
                    ? ("Long" == choice ? "GainBrush" : "Short" == choice ? "LossBrush" : "AccentBrush")
                    : "TextMutedBrush");
                var opt = new Border { Child = word, Padding = new Thickness(12, 3, 12, 4), CornerRadius = new CornerRadius(11), Cursor = Cursors.Hand,
                    ToolTip = "Long" == choice ? "Buys, and sells to exit." : "Short" == choice ? "Shorts, and covers to exit." : "Each window's strategy picks the side." };
                // A transparent background, unlike a null one, keeps the whole padded area
                // hit-testable in WPF, so a tap on the padding still lands.
                if (on) opt.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft"); else opt.Background = Brushes.Transparent;
                // Each handler captures its own choice.
                string chosen = choice;
                // Tapping the already lit option writes nothing, so no redundant field change or
                // redraw is triggered.
                opt.MouseLeftButtonUp += (o, e) => { e.Handled = true; if (chosen != side) MmVisSetField("TradeDirection", chosen); };
                sides.Children.Add(opt);
            }
            var sidePill = new Border { Child = sides, CornerRadius = new CornerRadius(13), BorderThickness = new Thickness(1), Padding = new Thickness(1), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            sidePill.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            mode.Children.Add(sidePill);

            // The entry style switch: one option per entry mode, each with its ski sign; the
            // tooltip spells out the order it places.
            var orderPill = new StackPanel { Orientation = Orientation.Horizontal };
            // The lit pill is chosen from this snapshot, while the tap handler re-reads MmVisMode
            // when it fires.
            MmEntryMode chosenEntry = MmVisMode;
            // One pill per table row, in the table's order.
            foreach (MmEntryModes.Row row in MmEntryModes.Table)
            {
                bool on = row.Mode == chosenEntry;
                var option = new StackPanel { Orientation = Orientation.Horizontal };
                option.Children.Add(new MmSkiSign(row.Mode)
                {
                    Width = TightTitleRow, Height = TightTitleRow, VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0)
                });
                var word = new TextBlock { Text = row.Name, FontSize = TightTitleRow, FontWeight = on ? FontWeights.SemiBold : FontWeights.Normal };
                word.SetResourceReference(TextBlock.ForegroundProperty, on ? "TextBrush" : "TextMutedBrush");
                option.Children.Add(word);
                // The tooltip for a limit row reads, with an offset of 0.50 and a wait of 3, "… A
                // limit 0.5% behind the price, waiting up to 3 min …". The "0.##" format drops
                // trailing zeros. A non-limit row just says it is a market order.
                var pill = new Border
                {
                    Child = option,
                    Padding = new Thickness(10, 3, 11, 4),
                    CornerRadius = new CornerRadius(11),
                    Cursor = Cursors.Hand,
                    ToolTip = row.Sign + " · " + row.Name + ": " + row.Promise + "." + (row.Limit ? " A limit " + row.BaseOffsetPercent.ToString("0.##") + "% behind the price, waiting up to " + row.BaseWaitMinutes + " min - CyleNia fits it to each stock." : " A market order.")
                };
                if (on)
                    pill.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft");
                else
                    pill.Background = Brushes.Transparent;
                MmEntryMode entryMode = row.Mode;
                // A tap on the current mode does nothing; any other mode goes through
                // MmVisSetMode.
                pill.MouseLeftButtonUp += (o, e) => { e.Handled = true; if (entryMode != MmVisMode) MmVisSetMode(entryMode); };
                orderPill.Children.Add(pill);
            }
            // The outer border's 1-unit padding sets the inner pills just inside the ring, so a
            // lit pill's soft background doesn't cover the outline.
            var orderSwitch = new Border { Child = orderPill, CornerRadius = new CornerRadius(13), BorderThickness = new Thickness(1), Padding = new Thickness(1), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            orderSwitch.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            mode.Children.Add(orderSwitch);

            _mmVisHeader.Children.Add(mode);
        }

        // The banner's headline, the size line - or the ask for a size when none is set -
        // the start button, and the whole plan as a sentence on hover.
        private void MmVisWriteHeadline(MoneyMachineSettingsClass s, MmRiskPlan plan, MmFieldSourceMap sources)
        {
            AccountRowViewModel account = MmVisAccount();
            // Only a cap above one counts as a pool, so a cap of 0 or 1 gets the single-stock
            // headline.
            bool pool = s.MaxSymbolPositions > 1;
            // Three headlines: a pool says "each stock", a loaded symbol names it, and otherwise
            // the example's price is used, as in "a $12.00 stock" if Cash formats that way.
            _mmVisHeadline.Text = pool
                ? "This is how I'd trade each stock"
                : MmVisOnSymbol
                    ? "This is how I'd trade " + _mmVisSymbol
                    : "This is how I'd trade a " + MmRiskPlan.Cash(MmVisStock.Price) + " stock";
            _mmVisSizeLine.Inlines.Clear();
            // The ask is shown, and the size line below asks for an amount, when the size is zero
            // or negative. Both use the same test, so they stay in step.
            _mmVisSizeAsk.Visibility = s.PositionSize > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (s.PositionSize <= 0)
            {
                var ask = new Run("Set your size per trade - how many dollars in each trade?");
                ask.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
                _mmVisSizeLine.Inlines.Add(ask);
            }
            else
            {
                // The size in the accent colour, underlined, then the position cap.
                var size = new Run(MmHeroSizeWords(s)) { FontWeight = FontWeights.SemiBold, TextDecorations = TextDecorations.Underline };
                size.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
                _mmVisSizeLine.Inlines.Add(size);
                // The cap words: 3 gives ", up to 3 at once", 1 gives ", one at a time", and 0 or
                // less gives ", no cap set". With a cap of 0 the headline still reads as
                // single-stock.
                _mmVisSizeLine.Inlines.Add(new Run(s.MaxSymbolPositions > 0
                    ? (pool ? ", up to " + s.MaxSymbolPositions + " at once" : ", one at a time")
                    : ", no cap set"));
                var change = new Run("   ✎ Change amount");
                change.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
                _mmVisSizeLine.Inlines.Add(change);
            }

            // Start in SIM or, on a live account, set loose; shown on a symbol or when
            // trading several at once.
            bool live = account != null && !account.IsSim;
            // The wording follows the picked account, so a live account never gets the SIM label.
            _mmVisStart.Content = live ? "Set me loose ›" : "Start in SIM ›";
            // Hidden only on an example stock with a single position.
            _mmVisStart.Visibility = MmVisOnSymbol || pool ? Visibility.Visible : Visibility.Collapsed;
            _mmVisStart.ToolTip = live
                ? "Starts me on " + MmAccountShown(account) + " - real money. You'll see what's at stake before anything happens."
                : "Starts me on " + (MmAccountShown(account) ?? "your practice account") + " - practice money, real market. Stop me any time.";

            // The hover sentence combines the settings and plan with the global entry-order
            // settings. The time in force comes from the _mmTif box, and the lifted null
            // comparison yields "DAY" when the box is missing or empty.
            _mmVisHeadline.ToolTip = MmRiskSentence.Plain(MmRiskSentence.Build(s, plan, new MmRiskSentence.Context
            {
                AccountName = MmAccountShown(account),
                AccountIsLive = account != null && !account.IsSim,
                OrderType = BrokeragePlusV2Settings.Instance.MmEntryOrderType,
                MaxSpreadDollars = BrokeragePlusV2Settings.Instance.MmEntryMaxSpreadDollars,
                MaxSpreadPercent = BrokeragePlusV2Settings.Instance.MmEntryMaxSpreadPercent,
                FollowMinutes = BrokeragePlusV2Settings.Instance.MmEntryFollowMinutes,
                TimeInForce = _mmTif?.Text?.Length > 0 ? _mmTif.Text : "DAY",
                Sources = sources
            }));
        }

        // Four tiles: the risk per trade, the stop, the first take-profit and the trail; with
        // Trade Wave on, the exits are its to handle.
        private void MmVisWriteTiles(MoneyMachineSettingsClass s, MmRiskPlan plan, MmFieldSourceMap sources)
        {
            _mmVisTiles.Children.Clear();
            // With Trade Wave on, the take-profit and trail tiles show "Wave" and lose their
            // Auto/Custom glyph; the risk and stop tiles don't change.
            bool wave = s.UseTradeWave; // Trade Wave handles the exits
            // A dollar risk needs both a stop and a positive share count, else an em dash. With no
            // size set, a tap goes to "size" instead of "maxloss".
            _mmVisTiles.Children.Add(MmVisTile("Risk per trade", null, plan.HasStop && plan.Shares > 0 ? MmRiskPlan.Cash(plan.Risk) : "—", "LossBrush", plan.RiskSubline(), s.PositionSize <= 0 ? "size" : "maxloss"));
            // The basis under the stop reads "no stop" without a stop, a Smart Stop label (with
            // "fallback" when the plan lacks its value) under the Smart Stop filter, and "yours"
            // otherwise.
            string stopBasis = !plan.HasStop ? "no stop" : MmRiskAuto.IsSmartStop(s.CustomStopFilterCode) ? plan.SmartStopMissing ? "Smart Stop · fallback" : MmStopSmart : "yours";
            // A long stop sits below entry, so it gets "−", and a short stop "+". The glyph
            // appears only when there is a stop.
            _mmVisTiles.Children.Add(MmVisTile("Stop", plan.HasStop ? (bool?)sources.IsAuto(MmLevel.Stop) : null, plan.HasStop ? (plan.IsLong ? "−" : "+") + MmRiskPlan.Pct(plan.StopPercent) : "Off", "LossBrush", stopBasis, "stop"));
            // Only the first leg is shown; further legs are counted in the basis line.
            var first = plan.Legs.FirstOrDefault();
            // Example: a first leg of 4% selling 50% out of three legs on a long plan shows "+4%",
            // if Pct formats that way, over "sell 50% · 3 legs".
            _mmVisTiles.Children.Add(MmVisTile("Take profit", first != null && !wave ? (bool?)sources.IsAuto(MmLevel.Take1) : null, wave ? "Wave" : first == null ? "Off" : (plan.IsLong ? "+" : "−") + MmRiskPlan.Pct(first.GainPercent), "GainBrush", wave ? "wave handles exits" : first == null ? "tap to add" : "sell " + first.SellPercent.ToString("0.##") + "%" + (plan.Legs.Count > 1 ? " · " + plan.Legs.Count + " legs" : ""), "take1"));
            // The trail shows as Auto only if both its arm and its distance are Auto; one Custom
            // half makes the tile Custom.
            bool trailAuto = sources.IsAuto(MmLevel.TrailArm) && sources.IsAuto(MmLevel.TrailDistance);
            // Trailing from the stop shows multiples of the stop, for example an arm of 1.5 and a
            // distance of 0.75 as "1.5× · 0.75×". Otherwise both values are shown as percentages.
            _mmVisTiles.Children.Add(MmVisTile("Trail", plan.Trails && !wave ? (bool?)trailAuto : null, wave ? "Wave" : !plan.Trails ? "Off" : plan.TrailFromStop ? plan.TrailArmValue.ToString("0.##") + "× · " + plan.TrailDistanceValue.ToString("0.##") + "×" : MmRiskPlan.Pct(plan.TrailArmValue) + " · " + MmRiskPlan.Pct(plan.TrailDistanceValue), "RiskTrailBrush", wave ? "wave handles exits" : !plan.Trails ? "tap to add" : plan.TrailFromStop ? "arms · trails, of the stop" : "arms · trails", "trailArm"));
        }

        // One tile: label, an Auto or Custom glyph when the value has one, the value in its
        // brush, the basis underneath; a tap on an Off exit turns it on, else opens its editor.
        private Border MmVisTile(string label, bool? auto, string value, string valueBrush, string sub, string target)
        {
            var stack = new StackPanel();
            var labelLine = new StackPanel { Orientation = Orientation.Horizontal };
            var labelText = new TextBlock { Text = label, FontSize = 11 };
            labelText.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            labelLine.Children.Add(labelText);
            // A null auto means the value has no source to show, so no glyph is drawn; true draws
            // Auto and false draws Custom.
            if (auto != null)
            {
                Color ink = MmTokenColor(auto.Value ? "AccentBrush" : "CustomLockBrush");
                labelLine.Children.Add(new MmGlyph(auto.Value)
                {
                    Width = 11,
                    Height = 11,
                    Ink = new SolidColorBrush(ink),
                    Margin = new Thickness(6, 1, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = auto.Value ? "Auto: fitted for you · tap to type your own" : "Custom: yours, never moves · tap to go back to Auto"
                });
            }
            stack.Children.Add(labelLine);
            var number = new TextBlock { Text = value, FontSize = 24, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 2, 0, 0) };
            // The "Off" and "—" placeholders produced by the tile builders are dimmed whatever
            // brush was passed; "Wave" keeps its brush.
            number.SetResourceReference(TextBlock.ForegroundProperty, "Off" == value || "—" == value ? "TextDimBrush" : valueBrush);
            stack.Children.Add(number);
            var basis = new TextBlock { Text = sub, FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
            basis.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            stack.Children.Add(basis);

            var tile = new Border { Child = stack, CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 10, 14, 11), Margin = new Thickness(5, 0, 5, 0), Cursor = Cursors.Hand, BorderThickness = new Thickness(1) };
            tile.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            // The 1-unit border is reserved but transparent, so the hover colour can appear
            // without shifting the layout.
            tile.BorderBrush = Brushes.Transparent;
            tile.MouseEnter += (o, e) => tile.SetResourceReference(Border.BorderBrushProperty, "LineHoverBrush");
            tile.MouseLeave += (o, e) => tile.BorderBrush = Brushes.Transparent;
            tile.MouseLeftButtonUp += (o, e) =>
            {
                e.Handled = true;
                // Only the stop, take-profit and trail tiles ever show "Off". An Off stop opens
                // its editor rather than toggling. An Off take1 turns on the Take exit, and any
                // other Off tile, in practice the trail, turns on the Trail exit.
                if ("Off" == value && "stop" != target)
                    MmVisToggleExit("take1" == target ? MmExit.Take : MmExit.Trail);
                else
                    MmVisOpenTarget(target, tile);
            };
            return tile;
        }

        // The account picked in the account box.
        private AccountRowViewModel MmVisAccount() =>
            Accounts.FirstOrDefault(a => a.Name == _mmAccount?.SelectedItem as string);

        // An Auto or Custom badge for a level, in its tint; a tap opens that level's editor.
        private FrameworkElement MmVisPill(MmLevel level, bool auto)
        {
            Color hue = MmTokenColor(auto ? "AccentBrush" : "CustomLockBrush");
            Color mark = hue;
            // Only an Auto pill on a light theme is darkened; the border and wash keep the pure
            // tint in mark.
            if (auto && ThemePalette.Current.IsLight)
            {
                Color ink = MmTokenColor("TextBrush");
                hue = Color.FromRgb(Mix(hue.R, ink.R), Mix(hue.G, ink.G), Mix(hue.B, ink.B));
            }

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new MmGlyph(auto)
            {
                Width = 10,
                Height = 10,
                Ink = new SolidColorBrush(hue),
                Margin = new Thickness(0, 0, 3, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            content.Children.Add(new TextBlock
            {
                Text = auto ? "Auto" : "Custom", FontSize = 10, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(hue)
            });

            // The wash is the pure tint at alpha 36 out of 255, a faint fill behind the word.
            Border pill = new Border
            {
                Child = content, CornerRadius = new CornerRadius(9),
                BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(mark),
                Background = new SolidColorBrush(Color.FromArgb(36, mark.R, mark.G, mark.B)),
                Padding = new Thickness(6, 0, 7, 1), Margin = new Thickness(4, 0, 2, 0),
                Cursor = Cursors.Hand, ToolTip = auto
                    ? level == MmLevel.Stop || level == MmLevel.TrailArm || level == MmLevel.TrailDistance ? "Auto: Smart Stop for each stock · tap to type your own" : "Auto: a fixed default for now · tap to type your own"
                    : "Custom: never moves · tap to go back to Auto"
            };
            // MmRiskDrag.KeyOf turns the level into the key that MmVisEditLine opens, with the
            // pill as anchor.
            pill.MouseLeftButtonUp += (s, e) => { e.Handled = true; MmVisEditLine(MmRiskDrag.KeyOf(level), pill); };
            return pill;

            // Example: a tint of 200 toward an ink of 20 gives 200 + (−180 × 0.4) = 128. The
            // result always lies between the two bytes, so the cast can't overflow; the fraction
            // is truncated.
            byte Mix(byte fromTint, byte toInk) => (byte)(fromTint + (toInk - fromTint) * 0.4); // tint moved 40% of the way toward the text ink
        }

        // A theme token's colour as a Color, gray when it isn't a solid brush.
        private Color MmTokenColor(string key) => (TryFindResource(key) as SolidColorBrush)?.Color ?? Colors.Gray;

        // A chip that can be lit: the lit one's word and border in the given brush on the
        // soft accent background, the others muted.
        private Border MmVisToggleChip(string text, bool on, string brush, string tip)
        {
            var word = new TextBlock { Text = text, FontSize = 11.5, FontWeight = on ? FontWeights.SemiBold : FontWeights.Normal };
            word.SetResourceReference(TextBlock.ForegroundProperty, on ? brush : "TextMutedBrush");
            Border chip = new Border
            {
                Child = word, CornerRadius = new CornerRadius(11), BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 1, 10, 2), Margin = new Thickness(0, 2, 6, 2),
                Cursor = Cursors.Hand, ToolTip = tip
            };
            // The lit chip's border takes the same brush as its word; unlit chips get the plain
            // line colour.
            chip.SetResourceReference(Border.BorderBrushProperty, on ? brush : "LineBrush");
            if (on) chip.SetResourceReference(Border.BackgroundProperty, "AccentBrushSoft"); else chip.Background = Brushes.Transparent;
            return chip;
        }

        // The stock row: the symbol box, then the example stocks as chips, and the Smart
        // Stop note beneath - off Smart Stop, what the stop is instead.
        private void MmVisWriteStocks(MoneyMachineSettingsClass s, MmRiskPlan plan)
        {
            // Clearing also detaches the kept symbol box, so it can be added back below; a WPF
            // element can have only one parent.
            _mmVisStocks.Children.Clear();
            var lead = new TextBlock { Text = "Your stock", FontSize = 10.5, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };
            lead.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            _mmVisStocks.Children.Add(lead);

            // The same box instance comes back on every rebuild, so focus and any half-typed text
            // survive.
            _mmVisStocks.Children.Add(MmVisSymbolBox());
            // While the user is typing, the text is left alone; otherwise a redraw would overwrite
            // it.
            if (!_mmVisSymbolBox.IsKeyboardFocusWithin) _mmVisSymbolBox.Text = _mmVisSymbol ?? "";
            MmVisMarkSymbolBox(MmVisOnSymbol);

            var orWord = new TextBlock { Text = "or an example", FontSize = 10.5, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 6, 0) };
            orWord.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            _mmVisStocks.Children.Add(orWord);

            foreach (MmRiskExample.Stock stock in MmRiskExample.Stocks)
            {
                // An example chip is lit only when no symbol is loaded and its key is the current
                // example.
                Border chip = MmVisToggleChip(stock.Key + " " + MmRiskPlan.Money(stock.Price), !MmVisOnSymbol && stock.Key == _mmVisStock, "AccentBrush",
                    "Made-up example: a " + stock.Name + " at " + MmRiskPlan.Money(stock.Price) + ". Its Smart Stop is borrowed from " + stock.LikeSymbol + ", a real symbol at about that price.");
                string key = stock.Key;
                // The example is switched before the redraw, and the toast comes last so it reads
                // the new example and settings.
                chip.MouseLeftButtonUp += (o, e) => { e.Handled = true; MmVisUseExample(key); RefreshMmVisual(); MmVisToastMoved(); };
                _mmVisStocks.Children.Add(chip);
            }

            // The symbol the note speaks of: the shown symbol, else the example's stand-in.
            string pick = MmVisOnSymbol ? _mmVisSymbol : MmVisStock.LikeSymbol;
            // Off Smart Stop the note states the fixed stop or that there is none. On Smart Stop
            // it shows today's value, marked "(capped)" when the plan limits it. Without a value,
            // it shows the ForcedPriceDropBufferPercent fallback and names the symbol only when
            // _mmVisSmartPercent has an entry for it.
            string smartNote = !MmRiskAuto.IsSmartStop(s.CustomStopFilterCode)
                ? plan.HasStop
                    ? "Stop: Move against you, the same % on every stock."
                    : "No stop."
                : plan.UsesSmartStop
                    ? (MmVisOnSymbol ? pick + "'s Smart Stop today: " : "Smart Stop on this example: " + pick + "'s, ") + MmRiskPlan.Pct(plan.StopPercent) + (plan.Capped ? " (capped)" : "") + ". It is set per symbol at entry."
                    : "Smart Stop has no value " + (_mmVisSmartPercent.ContainsKey(pick) ? "for " + pick + " yet" : "yet") + " - showing the " + MmRiskPlan.Pct(s.ForcedPriceDropBufferPercent) + " it falls back to.";
            // A symbol note, when set, replaces the Smart Stop note.
            _mmVisSmartNote.Text = string.IsNullOrEmpty(_mmVisSymbolNote) ? smartNote : _mmVisSymbolNote;
        }

        // The symbol box, built once: Enter shows the typed symbol, Escape puts the shown
        // one back.
        private TextBox MmVisSymbolBox()
        {
            // Built once and reused; MmVisWriteStocks relies on that to keep typed text across
            // redraws.
            if (_mmVisSymbolBox != null) return _mmVisSymbolBox;
            _mmVisSymbolBox = new TextBox
            {
                Width = 74,
                FontSize = TightTitleRow,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                CharacterCasing = CharacterCasing.Upper,
                MaxLength = 12,
                Padding = new Thickness(6, 1, 6, 2),
                ToolTip = "Any symbol. Its last session's 5-minute bars and its own Smart Stop - how the robot would have handled it. Enter to show it."
            };
            _mmVisSymbolBox.SetResourceReference(Control.BackgroundProperty, "InsetBrush");
            _mmVisSymbolBox.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            _mmVisSymbolBox.SetResourceReference(TextBoxBase.CaretBrushProperty, "TextBrush");
            _mmVisSymbolBox.BorderThickness = new Thickness(1);
            _mmVisSymbolBox.KeyDown += (s, e) =>
            {
                // Enter hands the typed text to MmVisLoadSymbol. Escape restores the shown symbol,
                // or clears the box when none is shown, and drops focus.
                if (Key.Return == e.Key) { e.Handled = true; MmVisLoadSymbol(_mmVisSymbolBox.Text); }
                else if (Key.Escape == e.Key) { e.Handled = true; _mmVisSymbolBox.Text = _mmVisSymbol ?? ""; Keyboard.ClearFocus(); }
            };
            // Selecting everything on focus makes a new symbol replace the old one instead of
            // being appended to it.
            _mmVisSymbolBox.GotKeyboardFocus += (s, e) => _mmVisSymbolBox.SelectAll();
            return _mmVisSymbolBox;
        }

        // The box's ring: the accent while it holds a symbol on screen, the line colour else.
        private void MmVisMarkSymbolBox(bool on)
        {
            // Before the box exists this does nothing.
            _mmVisSymbolBox?.SetResourceReference(Control.BorderBrushProperty, on ? "AccentBrush" : "LineBrush");
        }

        // A toast naming the chosen example, its price, and the Auto levels that moved with
        // Smart Stop.
        private void MmVisToastMoved()
        {
            MmFieldSourceMap sources = MmSources();
            MoneyMachineSettingsClass s = Ver2MoneyMachineSettingsOrDefaults;
            var followed = new List<string>();
            // The stop counts as moved only when its Auto is on, its source is Auto and the stop
            // filter is Smart Stop.
            if (MmRiskAuto.IsOn(MmLevel.Stop, s) && sources.IsAuto(MmLevel.Stop) && MmRiskAuto.IsSmartStop(s.CustomStopFilterCode)) followed.Add("stop");
            // The trail is listed only after the stop, and only when it trails from the stop,
            // since its distances are then multiples of that stop.
            if (s.UseTrailingStop && s.TrailingStopFromStop && followed.Count > 0) followed.Add("trail");
            // Without any moved levels the toast just names the example and its price; otherwise
            // it adds, for example, "· moved with Smart Stop: stop, trail".
            MmVisToast("Example: " + MmVisStock.Key + " " + MmRiskPlan.Money(MmVisStock.Price) + (followed.Count > 0 ? " · moved with Smart Stop: " + string.Join(", ", followed) : ""));
        }
    }
}
