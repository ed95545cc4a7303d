/*
 * Turns a short set of quick-start choices (side, exit preset, one or several positions, size)
 * into money-machine settings, and builds the clickable cards and animations that offer those
 * choices. Each card click stores one answer in a _mmHero field and calls BuildMmHero(false).
 * MmHeroWriteAnswers then compares every answer with the current settings and writes only the
 * values that differ. Custom ticker alert setups come from a pasted link, are filtered and stored
 * newline-joined in BrokeragePlusV2Settings, and then every positions ticker is restarted. Focus
 * chart panes are seeded from and saved to settings, and are also packed into and restored from a
 * pipe-separated string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Each comparison goes before its write, so an answer that already matches the settings
        /// causes no write, preset or snapshot.
        /// </summary>
        private void MmHeroWriteAnswers()
        {
            MoneyMachineSettingsClass settings = Ver2MoneyMachineSettingsOrDefaults;
            // A null TradeDirection counts as "Long", so picking Long against an unset direction
            // writes nothing.
            if ((settings.TradeDirection ?? "Long") != _mmHeroSide)
                MmVisSetField("TradeDirection", _mmHeroSide);

            // justStop means Stop is on and none of the other four exits are. fullKit means all
            // five are on and UseTradeWave is off. A mix such as Stop plus Take is neither, so the
            // preset is reapplied whichever card is selected.
            bool justStop = MmRiskExits.IsOn(MmExit.Stop, settings)
                && !new[] { MmExit.Take, MmExit.Trail, MmExit.ReEntry, MmExit.TimeDecay }.Any(e => MmRiskExits.IsOn(e, settings));
            bool fullKit = new[] { MmExit.Stop, MmExit.Take, MmExit.Trail, MmExit.ReEntry, MmExit.TimeDecay }.All(e => MmRiskExits.IsOn(e, settings))
                && !settings.UseTradeWave;
            if (_mmHeroAllOn ? !fullKit : !justStop)
                MmVisPreset(_mmHeroAllOn);

            // The mode is also written when the stored MmEntryMode is empty, so a first run stores
            // an explicit mode even if MmVisMode already matches.
            if (_mmHeroMode != MmVisMode || string.IsNullOrEmpty(BrokeragePlusV2Settings.Instance.MmEntryMode))
                MmVisSetMode(_mmHeroMode);

            // Several keeps a larger existing limit and raises smaller ones to 4:
            // MaxSymbolPositions 6 stays 6, and 2 becomes 4. One position always forces 1.
            int positions = _mmHeroSeveral ? Math.Max(4, settings.MaxSymbolPositions) : 1;
            if (settings.MaxSymbolPositions != positions)
                MmVisSetField("MaxSymbolPositions", positions.ToString(CultureInfo.InvariantCulture));
            // The settings are read again here instead of reusing settings, so values stored by
            // the calls above are seen. EntrySymbolPositions is only ever raised. For example,
            // with positions 4 and an entry value of 2, EntryRankFor(4) is written, but a value of
            // 5 is left alone.
            if (Ver2MoneyMachineSettingsOrDefaults.EntrySymbolPositions < positions)
                MmVisSetField("EntrySymbolPositions", MmDefaults.EntryRankFor(positions).ToString(CultureInfo.InvariantCulture));

            MoneyMachineSettingsClass current = Ver2MoneyMachineSettingsOrDefaults;
            // The hero size replaces the stored size only if the user picked it or no positive
            // size exists. For example, an unpicked 100 against a stored 250 changes nothing, but
            // against a stored 0 it becomes 100 shares.
            if (_mmHeroSize > 0 && (_mmHeroSizeChosen || current.PositionSize <= 0))
            {
                // A sizing mode other than Shares also triggers the write, even when the number
                // already matches.
                if (current.PositionSize != _mmHeroSize || current.PositionSizingMode != MMPositionSizing.Shares)
                {
                    MmVisSnapshot();
                    current.PositionSizingMode = MMPositionSizing.Shares;
                    current.PositionSize = _mmHeroSize;
                    SaveVer2MoneyMachineSettings(current);
                }
            }
        }

        /// <summary>
        /// Fades and slides each child of the panel into place in turn. Child n starts after 60 +
        /// 55·n ms, so child 0 starts at 60 ms and child 3 at 225 ms. Each child's RenderTransform
        /// is replaced, discarding any transform it already had.
        /// </summary>
        private static void MmHeroCascade(Panel panel)
        {
            int index = 0;
            foreach (UIElement element in panel.Children)
            {
                TimeSpan delay = TimeSpan.FromMilliseconds(60 + 55 * index++);
                // Setting the base opacity to 0 keeps each child hidden during its BeginTime
                // delay. Without it, children would flash visible before their fade starts.
                element.Opacity = 0;
                element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(420))
                {
                    BeginTime = delay,
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                });
                TranslateTransform slide = new TranslateTransform(0, 14);
                element.RenderTransform = slide;
                slide.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(14, 0, TimeSpan.FromMilliseconds(520))
                {
                    BeginTime = delay,
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                });
            }
        }

        /// <summary>
        /// Builds wrapped secondary text. The centred form also centres the block and limits its
        /// width to OrdersTableAt.
        /// </summary>
        private static TextBlock MmHeroMuted(string text, double size, Thickness margin, bool centred = true)
        {
            TextBlock block = new TextBlock
            {
                Text = text,
                FontSize = size,
                TextWrapping = TextWrapping.Wrap,
                Margin = margin,
                VerticalAlignment = VerticalAlignment.Center
            };
            if (centred)
            {
                block.TextAlignment = TextAlignment.Center;
                block.HorizontalAlignment = HorizontalAlignment.Center;
                block.MaxWidth = OrdersTableAt;
            }
            // The resource reference is dynamic, so the colour follows later changes to
            // TextMutedBrush.
            block.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            return block;
        }

        private static TextBlock MmHeroLabel(string text)
        {
            TextBlock block = new TextBlock
            {
                Text = text,
                FontSize = 10.5,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 8)
            };
            block.SetResourceReference(TextBlock.ForegroundProperty, "TextDimBrush");
            return block;
        }

        /// <summary>
        /// Builds one direction card in a three-column grid. Outer columns drop their outside gap:
        /// column 0 has a left margin of 0, column 2 a right margin of 0, and the middle column 5
        /// on each side. The brush argument is a resource key, used for the glyph and for the
        /// selected border.
        /// </summary>
        private void MmHeroSide(Grid host, int column, string side, string glyph, string title, string line, string brush)
        {
            bool selected = _mmHeroSide == side;
            StackPanel content = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };

            TextBlock glyphBlock = new TextBlock
            {
                Text = glyph,
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            glyphBlock.SetResourceReference(TextBlock.ForegroundProperty, brush);
            content.Children.Add(glyphBlock);

            TextBlock titleBlock = new TextBlock
            {
                Text = title,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 2, 0, 2)
            };
            titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            content.Children.Add(titleBlock);
            content.Children.Add(MmHeroMuted(line, 11.5, new Thickness(0), true));

            Border card = MmHeroChoice(content, selected, brush,
                new Thickness(column == 0 ? 0 : 5, 0, column == 2 ? 0 : 5, 0),
                new Thickness(10, TightTitleRow, 10, TightTitleRow));
            // The automation id includes the side value, so each card can be found separately.
            AutomationProperties.SetAutomationId(card, "MmHeroSide_" + side);
            card.MouseLeftButtonUp += (s, e) =>
            {
                // Marking the event handled stops it from bubbling to handlers on the card's
                // ancestors.
                e.Handled = true;
                _mmHeroSide = side;
                BuildMmHero(false);
            };
            Grid.SetColumn(card, column);
            host.Children.Add(card);
        }

        /// <summary>
        /// Builds one of the two exit-preset cards. Here the grid has two columns, so column 1
        /// drops its right margin.
        /// </summary>
        private void MmHeroExits(Grid host, int column, bool allOn, string title, string line)
        {
            bool selected = _mmHeroAllOn == allOn;
            StackPanel content = new StackPanel();
            // With LastChildFill off, the title stays at the left while the badge docks to the
            // right edge instead of stretching.
            DockPanel header = new DockPanel { LastChildFill = false };

            TextBlock titleBlock = new TextBlock
            {
                Text = (allOn ? "✦  " : "▢  ") + title,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold
            };
            titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            header.Children.Add(titleBlock);

            if (allOn)
            {
                TextBlock badge = new TextBlock
                {
                    Text = "RECOMMENDED",
                    FontSize = 9,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                badge.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
                DockPanel.SetDock(badge, Dock.Right);
                header.Children.Add(badge);
            }
            content.Children.Add(header);
            content.Children.Add(MmHeroMuted(line, 11.5, new Thickness(0, 3, 0, 0), false));

            Border card = MmHeroChoice(content, selected, "AccentBrush",
                new Thickness(column == 0 ? 0 : 5, 0, column == 1 ? 0 : 5, 0),
                new Thickness(14, 10, 14, NumberNeeds));
            AutomationProperties.SetAutomationId(card, allOn ? "MmHeroFullKit" : "MmHeroJustStop");
            card.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                _mmHeroAllOn = allOn;
                BuildMmHero(false);
            };
            Grid.SetColumn(card, column);
            host.Children.Add(card);
        }

        /// <summary>
        /// Builds the one-or-several card. It matches the exit cards in layout but has no badge and
        /// no automation id.
        /// </summary>
        private void MmHeroCount(Grid host, int column, bool several, string title, string line)
        {
            StackPanel content = new StackPanel();
            TextBlock titleBlock = new TextBlock
            {
                Text = title,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold
            };
            titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            content.Children.Add(titleBlock);
            content.Children.Add(MmHeroMuted(line, 11.5, new Thickness(0, 3, 0, 0), false));

            Border card = MmHeroChoice(content, _mmHeroSeveral == several, "AccentBrush",
                new Thickness(column == 0 ? 0 : 5, 0, column == 1 ? 0 : 5, 0),
                new Thickness(14, 10, 14, NumberNeeds));
            card.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                _mmHeroSeveral = several;
                BuildMmHero(false);
            };
            Grid.SetColumn(card, column);
            host.Children.Add(card);
        }

        /// <summary>
        /// Styles a card from a fixed on/off state. Selected cards get a 2 px border in the given
        /// brush on AccentBrushSoft; others get 1 px LineBrush on SurfaceBrush. on is captured when
        /// the card is built, so a new selection needs new cards, which the click handlers request
        /// through BuildMmHero(false).
        /// </summary>
        private static Border MmHeroChoice(UIElement child, bool on, string brush, Thickness margin, Thickness padding)
        {
            Border card = new Border
            {
                Child = child,
                CornerRadius = new CornerRadius(10),
                Padding = padding,
                Margin = margin,
                Cursor = Cursors.Hand,
                BorderThickness = new Thickness(on ? 2 : 1)
            };
            card.SetResourceReference(Border.BackgroundProperty, on ? "AccentBrushSoft" : "SurfaceBrush");
            card.SetResourceReference(Border.BorderBrushProperty, on ? brush : "LineBrush");

            ScaleTransform grow = new ScaleTransform(1, 1);
            card.RenderTransform = grow;
            // Scaling around the centre lets the card grow evenly on all sides rather than from
            // its top-left corner.
            card.RenderTransformOrigin = new Point(0.5, 0.5);

            // The hover animations have no From value, so each starts from the current animated
            // scale. A quick enter and leave reverses smoothly without jumping.
            card.MouseEnter += (s, e) =>
            {
                // Only unselected cards change border on hover, which keeps a selected card's
                // brush in place.
                if (!on)
                    card.SetResourceReference(Border.BorderBrushProperty, "LineHoverBrush");
                grow.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(1.03, TimeSpan.FromMilliseconds(EmptyStatusSectionHeight)));
                grow.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(1.03, TimeSpan.FromMilliseconds(EmptyStatusSectionHeight)));
            };
            card.MouseLeave += (s, e) =>
            {
                if (!on)
                    card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                grow.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(EmptyStatusSectionHeight)));
                grow.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(EmptyStatusSectionHeight)));
            };
            return card;
        }

        private static bool TickerCustom
        {
            // The comparison is exact and case-sensitive, so "custom" does not count.
            get { return BrokeragePlusV2Settings.Instance.TickerMode == "Custom"; }
        }

        /// <summary>
        /// A null setting gives an empty list, and blank lines are dropped, so list positions match
        /// the CustomN keys.
        /// </summary>
        private static List<string> CustomTickerConfigs()
        {
            return (BrokeragePlusV2Settings.Instance.TickerCustomConfigs ?? "")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
        }

        /// <summary>
        /// Yields Custom0 up to Custom(n−1), one key per stored config. TickerStrategyFor maps each
        /// key back to its config by that index.
        /// </summary>
        private static IEnumerable<string> CustomTickerKeys()
        {
            return Enumerable.Range(0, CustomTickerConfigs().Count).Select(i => "Custom" + i.ToString());
        }

        private static TickerStrategyInfo TickerStrategyFor(string key)
        {
            TickerStrategyInfo strategy;
            // Built-in strategies are checked first, so a built-in key always wins over the custom
            // parsing below.
            if (TickerStrategies.TryGetValue(key, out strategy))
                return strategy;

            List<string> configs = CustomTickerConfigs();
            int index;
            // The digits after the six-letter "Custom" prefix select a config. With three configs,
            // "Custom2" uses configs[2], while "Custom5" and "CustomX" fall through to null.
            if (key.StartsWith("Custom") && int.TryParse(key.Substring(6), out index) && index >= 0 && index < configs.Count)
            {
                return new TickerStrategyInfo
                {
                    AlertCodes = configs[index] + "&",
                    ExtraParams = "",
                    BullishLabel = "",
                    BearishLabel = ""
                };
            }
            return null;
        }

        /// <summary>
        /// Keeps a config only if it has at least one Sh_ part. Empty parts and parts starting with
        /// any listed prefix are removed, ignoring case. For example,
        /// "Sh_A=1&amp;sl_x=2&amp;&amp;MinP=5" becomes "Sh_A=1&amp;MinP=5", and "MinP=5" alone
        /// gives null.
        /// </summary>
        private static string CleanCustomConfig(string config)
        {
            if (string.IsNullOrWhiteSpace(config))
                return null;

            string[] drop = { "SL_", "SL=", "WN=", "show", "col_ver=", "form=", "X_" };
            List<string> parts = config.Split('&')
                .Where(part => part.Length > 0 && !drop.Any(prefix => part.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            if (!parts.Any(part => part.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase)))
                return null;
            return string.Join("&", parts);
        }

        private static string CustomTickerSummary(List<string> configs)
        {
            // Alerts are Sh_ parts and filters are parts starting with Min or Max, counted across
            // all configs. For "Sh_A&Sh_B&MinP=1" and "Sh_C", the summary reads "2 alert windows ·
            // 3 alerts, 1 filter".
            int alerts = configs.Sum(c => c.Split('&').Count(p => p.StartsWith("Sh_", StringComparison.OrdinalIgnoreCase)));
            int filters = configs.Sum(c => c.Split('&').Count(p =>
                p.StartsWith("Min", StringComparison.OrdinalIgnoreCase) || p.StartsWith("Max", StringComparison.OrdinalIgnoreCase)));
            // The filter clause is left out when no filter is counted.
            return (configs.Count == 1 ? "1 alert window" : configs.Count.ToString() + " alert windows")
                + " · " + alerts.ToString() + (alerts == 1 ? " alert" : " alerts")
                + (filters > 0 ? ", " + filters.ToString() + (filters == 1 ? " filter" : " filters") : "");
        }

        private void UpdateTickerCustomPanel()
        {
            // Returns early while the panel does not exist, so this is safe to call before the
            // controls are built.
            if (tickerCustomPanel == null)
                return;

            tickerCustomPanel.Visibility = TickerCustom ? Visibility.Visible : Visibility.Collapsed;
            List<string> configs = CustomTickerConfigs();
            // The saved link is copied into the box only when the box is empty, so text the user
            // has typed is kept.
            if (string.IsNullOrEmpty(tickerCustomLink.Text))
                tickerCustomLink.Text = BrokeragePlusV2Settings.Instance.TickerCustomLink ?? "";
            SetTickerCustomStatus(configs.Count == 0
                ? "Paste an alert window's collaboration link or a cloud link"
                : CustomTickerSummary(configs), false);
        }

        private void SetTickerCustomStatus(string text, bool error)
        {
            tickerCustomStatus.Text = text;
            // Errors use LossBrush; normal status text goes back to TextMutedBrush.
            tickerCustomStatus.SetResourceReference(TextBlock.ForegroundProperty, error ? "LossBrush" : "TextMutedBrush");
        }

        private void TickerCustomApply_Click(object sender, RoutedEventArgs e)
        {
            string link = (tickerCustomLink.Text ?? "").Trim();
            if (link.Length == 0)
            {
                SetTickerCustomStatus("Paste a link first", true);
                return;
            }

            // Links containing "Cloud.html" or "code=", in any case, are loaded through _robot
            // with a callback, and the return after it keeps them from also being parsed as a
            // query string.
            if (link.IndexOf("Cloud.html", StringComparison.OrdinalIgnoreCase) >= 0
                || link.IndexOf("code=", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SetTickerCustomStatus("Loading from the cloud…", false);
                _robot?.ImportCloudAlertConfigs(link, configs =>
                {
                    // A null result means the load failed; an empty list instead reaches
                    // ApplyCustomTickerConfigs and shows the "no alert window" message.
                    if (configs == null)
                    {
                        SetTickerCustomStatus("Couldn't load that cloud link", true);
                        return;
                    }
                    ApplyCustomTickerConfigs(link, configs, "That cloud item has no alert window");
                });
                return;
            }

            // Everything after the first '?' becomes the config, or the whole text if there is no
            // '?'. For example, "x?Sh_A=1&SL_b" gives "Sh_A=1&SL_b", which cleans to "Sh_A=1".
            int query = link.IndexOf('?');
            string config = query >= 0 ? link.Substring(query + 1) : link;
            ApplyCustomTickerConfigs(link, new List<string> { config }, "No alerts found in that link");
        }

        private void ApplyCustomTickerConfigs(string link, List<string> rawConfigs, string emptyMessage)
        {
            // Configs that fail CleanCustomConfig are dropped. If none are left, an error is shown
            // and the stored link and configs stay as they were.
            List<string> configs = rawConfigs.Select(CleanCustomConfig).Where(c => c != null).ToList();
            if (configs.Count == 0)
            {
                SetTickerCustomStatus(emptyMessage, true);
                return;
            }

            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.TickerCustomLink = link;
            // The settings are saved before the tickers restart. CustomTickerConfigs and
            // TickerStrategyFor read these settings, so the restart sees the new configs.
            settings.TickerCustomConfigs = string.Join("\n", configs);
            settings.Save();
            SetTickerCustomStatus(CustomTickerSummary(configs), false);
            RestartAllTickers();
        }

        private void RestartAllTickers()
        {
            // Each pane's feeds are stopped and its scope key and ticker cleared before the symbol
            // lists are synced and every positions ticker refreshed.
            foreach (ExtraPositionsPane pane in _extraPositionsPanes.Values)
            {
                StopAllExtraPositionsTickerFeeds(pane);
                pane.TickerScopeKey = null;
                pane.Ticker?.Reset();
            }
            SyncAccountSymbolLists();
            RefreshAllPositionsTickers();
        }

        private static void SeedFromSettings(FocusChartPane pane)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            // An unknown candle size falls back to "15". Zoom is stored as a value and looked up
            // in FocusZoomSteps, and a missing value falls back to index 4.
            pane.CandleSize = FocusCandleSizes.Contains(settings.FocusChartCandle) ? settings.FocusChartCandle : "15";
            int zoom = Array.IndexOf(FocusZoomSteps, settings.FocusChartZoom);
            pane.ZoomIndex = zoom < 0 ? 4 : zoom;
            // Only display options are seeded; pin state, symbol and symbol following are left at
            // the pane's own values.
            pane.ShowValueArea = settings.FocusChartShowValueArea;
            pane.ValueAreaByTime = settings.FocusChartValueAreaByTime;
            pane.ValueAreaSession = settings.FocusChartValueAreaSession;
            pane.ShowRegression = settings.FocusChartShowRegression;
            pane.ShowVwap = settings.FocusChartShowVwap;
            pane.ShowPremarket = settings.FocusChartShowPremarket;
            pane.ShowPostmarket = settings.FocusChartShowPostmarket;
        }

        private static void SaveAsSeed(FocusChartPane pane)
        {
            BrokeragePlusV2Settings settings = BrokeragePlusV2Settings.Instance;
            settings.FocusChartCandle = pane.CandleSize;
            // The seed stores the zoom value, not the index, so SeedFromSettings has to look it up
            // again.
            settings.FocusChartZoom = pane.Zoom;
            settings.FocusChartShowValueArea = pane.ShowValueArea;
            settings.FocusChartValueAreaByTime = pane.ValueAreaByTime;
            settings.FocusChartValueAreaSession = pane.ValueAreaSession;
            settings.FocusChartShowRegression = pane.ShowRegression;
            settings.FocusChartShowVwap = pane.ShowVwap;
            settings.FocusChartShowPremarket = pane.ShowPremarket;
            settings.FocusChartShowPostmarket = pane.ShowPostmarket;
            // Saved at once, so the next seeded pane uses these options.
            settings.Save();
        }

        private string EncodeFocusChart(string instanceId)
        {
            FocusChartPane pane;
            if (!_focusCharts.TryGetValue(instanceId, out pane))
                return "0||15|4|0000011";

            // There are five pipe-separated fields: the pin digit optionally followed by "L", the
            // symbol, the candle size, the zoom index, and seven 0/1 flags in a fixed order. For
            // example, a pinned pane on "ABC", candle "5", zoom 2, with only VWAP shown, gives
            // "1|ABC|5|2|0000100".
            return (pane.Pinned ? "1" : "0") + (pane.FollowLinkedSymbols ? "L" : "")
                + "|" + pane.Symbol
                + "|" + pane.CandleSize
                + "|" + pane.ZoomIndex.ToString()
                + "|" + (pane.ShowValueArea ? "1" : "0")
                + (pane.ValueAreaByTime ? "1" : "0")
                + (pane.ValueAreaSession ? "1" : "0")
                + (pane.ShowRegression ? "1" : "0")
                + (pane.ShowVwap ? "1" : "0")
                + (pane.ShowPremarket ? "1" : "0")
                + (pane.ShowPostmarket ? "1" : "0");
        }

        private static void DecodeFocusChart(string encoded, FocusChartPane pane)
        {
            if (string.IsNullOrEmpty(encoded))
                return;

            string[] fields = encoded.Split('|');
            // A string that is empty or does not have exactly five fields leaves the pane
            // unchanged.
            if (fields.Length != 5)
                return;

            pane.Pinned = fields[0].StartsWith("1");
            pane.FollowLinkedSymbols = fields[0].Contains("L");
            // Pinning wins, so "1L" decodes as pinned and not following linked symbols.
            if (pane.Pinned)
                pane.FollowLinkedSymbols = false;
            pane.Symbol = string.IsNullOrEmpty(fields[1]) ? null : fields[1];
            // An unknown candle size or an out-of-range zoom index keeps the pane's current value
            // rather than failing.
            if (FocusCandleSizes.Contains(fields[2]))
                pane.CandleSize = fields[2];

            int zoom;
            if (int.TryParse(fields[3], out zoom) && zoom >= 0 && zoom < FocusZoomSteps.Length)
                pane.ZoomIndex = zoom;

            string flags = fields[4];
            // A short flag field returns after the earlier fields have already been applied, so
            // the pane keeps its existing display flags.
            if (flags.Length < 7)
                return;
            pane.ShowValueArea = flags[0] == '1';
            pane.ValueAreaByTime = flags[1] == '1';
            pane.ValueAreaSession = flags[2] == '1';
            pane.ShowRegression = flags[3] == '1';
            pane.ShowVwap = flags[4] == '1';
            pane.ShowPremarket = flags[5] == '1';
            pane.ShowPostmarket = flags[6] == '1';
        }
    }
}
