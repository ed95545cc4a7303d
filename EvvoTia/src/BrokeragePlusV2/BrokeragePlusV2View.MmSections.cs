/*
 * Builds the money machine settings editor as a column of numbered, collapsible section cards
 * inside a scroll box, with a drag grip below it, and fits that editor and the session grid to the
 * pane around them. MmSection creates each card, registers its MmGroup in _mmGroups, and puts the
 * group in the returned wrapper's Tag. A click on any header closes every other group, opens or
 * closes its own, and saves which header is open. BuildSessionSettings must assign
 * _mmSettingsScroll before it calls MmSettingsGrip, because the grip and its handlers read that
 * field. MmFitLayout caches the row count and the pane height so repeated calls do little work,
 * and MmOutsidePlan adds up the desired heights of the pane's other children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {
        // The settings editor: every section is a card whose header opens and
        // closes it, with the rows of that section underneath.
        private System.Windows.FrameworkElement BuildSessionSettings()
        {
            // Reset the counter so the sections built below are numbered 01, 02 and so on every
            // time. MmSection pre-increments it, so the first section gets 1. Without the reset, a
            // rebuild would carry on counting from the last build.
            _mmSectionSeq = 0;

            StackPanel panel = new StackPanel { Margin = new System.Windows.Thickness(0, 6, 0, 0) };

            // The basic rows go into a list because BuildMoneyMachineEntryFields returns several
            // rows that are appended in one go. The list then becomes the params array for
            // MmSection.
            List<System.Windows.FrameworkElement> basics = new List<System.Windows.FrameworkElement>();
            basics.Add(MmFieldRow("Start on", "The account a session on this strategy runs against.", _mmAccount));
            basics.Add(MmWhole("PositionSize", "Default size", "The size a new session starts with. The Money Machine strip on a window has its own size box, and once you change it there, the strip's number is what that session trades - this one is just where it begins. Dollars per position, or shares, whichever the field beside it says. Zero buys nothing.", 100, true, 1));
            basics.Add(MmChoice("PositionSizingMode", "Size in", "A total dollar amount of shares, or a number of shares.", new[] { OffsetDollars, "Shares" }));
            basics.Add(MmWhole("MaxSymbolPositions", "Most at once", "The session's cap, shared by everything it trades. The engine enters while held < this, so a cap of zero never enters. Live: a running session obeys a change at its next entry.", 1, false, 1));
            basics.Add(MmWhole("EntrySymbolPositions", "Enter if ranked in top", "A symbol ranked below this is not entered, so a top of zero never enters - unless TI Wave is on, which ignores the ranking. It decides what goes IN: a position you already hold keeps the same stop whatever its rank does. The one exception is a race set to exit by rank, where lowering this number does exit positions ranked below it; anywhere else, changing it exits nothing. Live.", 1, false, 1));
            basics.AddRange(BuildMoneyMachineEntryFields());
            // The card is kept in a local because the red note is appended to this section's body
            // further down, after every section exists.
            StackPanel entry = MmSection("Default order information", s => MmSizeSummary(s), basics.ToArray());

            panel.Children.Add(entry);

            // The summary falls back to "Long" for a blank direction and to fixed words for
            // missing times. For example, a blank direction, no start and a 15:30 cut-off gives
            // "Long · from the open to 15:30".
            panel.Children.Add(MmSection("Direction and timing", s => (string.IsNullOrWhiteSpace(s.TradeDirection) ? "Long" : s.TradeDirection) + " · " + (s.StartTime.HasValue ? s.StartTime.Value.ToString("HH:mm") : "from the open") + " to " + (s.EntryCutoffTime.HasValue ? s.EntryCutoffTime.Value.ToString("HH:mm") : "no cut-off"),
                MmChoice("TradeDirection", "Trade", "Long buys and sells to exit; Short does the reverse. Strategy takes the side from the top list's own config.", new[] { "Long", "Short", "Strategy" }),
                MmTime("StartTime", "Start at", "Leave blank to begin as soon as the market is open. A time in the future means Start arms the session and it waits."),
                MmTime("EntryCutoffTime", "Stop entering at", "No new positions after this. Blank means no cut-off at all. Exits carry on regardless - this is not a close-everything time. Live.")));

            // Here the summary depends on where the stop comes from. A blank custom code means the
            // percentage stop. Anything else names the column, or the Smart Stop label, followed
            // by the cap text.
            panel.Children.Add(MmSection("Protective stop",
                s =>
                {
                    if (string.IsNullOrWhiteSpace(s.CustomStopFilterCode))
                    {
                        // A percentage of zero or less reads "off". Otherwise the MmPct text is
                        // shown, and " · floor " plus the MmMoney text is added only when the
                        // dollar floor is above zero.
                        return MmNum(s.ForcedPriceDropBufferPercent) <= 0m
                            ? "off"
                            : MmPct(s.ForcedPriceDropBufferPercent) + (MmNum(s.ForcedPriceDropMinimumDollars) > 0m ? " · floor " + MmMoney(s.ForcedPriceDropMinimumDollars) : "");
                    }
                    // The internal Smart Stop code is swapped for its display label, while any
                    // other code is shown as typed. The cap wording is appended only in this
                    // branch, not for the percentage stop.
                    return (MmStopSmartCode == s.CustomStopFilterCode ? MmStopSmart : s.CustomStopFilterCode) + MmStopCapInWords();
                },
                MmStopSource(
                    "Stop comes from",
                    "Move against you (%), CyleNia' own Smart Stop, or one of your own columns - each of the last two says per symbol how far the stop should be from the entry, in dollars. Either replaces the percentage for every position, and the trailing stop trails by the same distance. It is read once, when the position opens."),
                BuildMoneyMachineStopCapField(),
                MmNumber("ForcedPriceDropBufferPercent", MmStopPercent, "Measured from the entry price: a drop for a long, a rise for a short. This is THE stop: a position gets it from the moment it opens, whatever its rank, and it holds until the trailing stop arms and takes over. Zero switches it off - though a profit take that moves the stop to breakeven, or a max loss, still stops you. A session that both enters AND exits by a race is the exception: the race decides those exits and this is not consulted. This is the red stop on a chart, and a Smart Stop column, the strip's stop box and a stop you drag on the chart all write this same number.", 0.25),
                MmNumber("ForcedPriceDropMinimumDollars", "...but at least ($)", "A floor in dollars, so a cheap stock does not get an absurdly tight stop. Zero means no floor.", 0.05),
                MmWhole("ForcedExitReentryTimeoutMinutes", "Wait to re-enter (min)", "How long a symbol stopped out on the protective stop, or on the max loss, is left alone before it can be entered again. Zero does not mean 'no wait': it means that symbol is left alone for the rest of the session. Two kinds of exit do not use this clock - a trailing stop-out comes back on price rather than on time, and a TI Wave position follows TI Wave's own wait, where zero really does mean no wait. A stop that reverses into the opposite position instead is not a stop-out and is not held."),
                MmNumber("MaxLossPerTradeDollars", "Never lose more than ($) a trade", "Each entry buys fewer shares when its stop would risk more than this, and a position whose open loss reaches it is closed whatever its stop says - a gap, a trail that has not armed, a TI Wave between candles. Zero is off. A gap or a halt can still pass it.", 5),
                MmToggle("ProtectiveStopReverse", "Reverse instead", "Instead of going flat, take the opposite position. Never on a max-loss exit, which is the floor under everything and is always taken; never while TI Wave is on, because the wave owns those exits; and never outside regular hours, where the exit can go out but the new position cannot."),
                MmWhole("ProtectiveStopReverseTimes", "...at most (times)", "How many reversals one symbol is allowed.")));

            // The trailing summary has three outcomes. It reads "off" when trailing is disabled.
            // In stop-multiple mode it shows both multiples in "0.##" form, so 2 and 1 read "arms
            // at 2x the stop · trails 1x". In percentage mode it also reads "off" whenever either
            // percentage is zero, even with trailing switched on.
            StackPanel trailing = MmSection("Trailing stop", s =>
                !s.UseTrailingStop ? "off" : s.TrailingStopFromStop
                    ? "arms at " + MmNum(s.TrailingStopActivationMultiple).ToString("0.##") + "x the stop · trails " + MmNum(s.TrailingStopTrailMultiple).ToString("0.##") + "x"
                    : 0m == MmNum(s.TrailingStopPriceIncreaseActivationPercent) || 0m == MmNum(s.TrailingStopInitialPercent)
                        ? "off"
                        : "arms " + MmPct(s.TrailingStopPriceIncreaseActivationPercent) + " · trails " + MmPct(s.TrailingStopInitialPercent),
                MmToggle("UseTrailingStop", "Trail at all", "Off, a position is held to the protective stop and the exits below. Nothing else in this section applies."),
                MmToggle("TrailingStopFromStop", "Measure from the stop", "Set the two numbers below as multiples of the protective stop instead of as percentages of the entry price. A 0.55% stop with 2x and 1x arms the trail once the position is up 1.1% and then trails 0.55% behind. Works with a typed percentage or a column - either way the stop has a distance."),
                MmNumber("TrailingStopActivationMultiple", "Arms at (x the stop)", "How far in your favor, counted in stops, before the trail switches on. 2 means up twice what you are risking. Only used while Measure from the stop is on.", 0.25),
                MmNumber("TrailingStopTrailMultiple", "Trails at (x the stop)", "How far behind the price the armed trail sits, counted in stops. 1 trails the same distance it stops at. Only used while Measure from the stop is on.", 0.25),
                MmNumber("TrailingStopPriceIncreaseActivationPercent", "Arms in your favor (%)", "How far the price has to move your way before the trail switches on. Ignored while Measure from the stop is on.", 0.25),
                MmNumber("TrailingStopInitialPercent", "Trails by (%)", "How far behind the price the stop sits once it has armed. It stays there - the trail does not tighten. Ignored while Measure from the stop is on.", 0.25),
                MmToggle("TrailingStopReverse", "Reverse instead", "Instead of going flat, take the opposite position. Never on a max-loss exit, which is the floor under everything and is always taken; never while TI Wave is on, because the wave owns those exits; and never outside regular hours, where the exit can go out but the new position cannot."),
                MmWhole("TrailingStopReverseTimes", "...at most (times)", "How many reversals one symbol is allowed."));
            // The note is created here with no text and kept in _mmTrailNote, so text can be set
            // on it outside this method.
            _mmTrailNote = new System.Windows.Controls.TextBlock { FontSize = 10.5, Margin = new System.Windows.Thickness(0, 4, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap };
            _mmTrailNote.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextDimBrush");
            // The note is added to the trailing section's own body, so it shows and hides with
            // that card.
            MmSectionBody(trailing).Children.Add(_mmTrailNote);
            panel.Children.Add(trailing);

            // The profit-taking card builds itself. Because section numbers follow build order,
            // its place here fixes the numbers of every section after it.
            panel.Children.Add(MmProfitTaking());

            // Any value of zero or less shows as "any price".
            panel.Children.Add(MmSection("Re-entry", s => MmNum(s.ReEntryAboveExitPricePercent) <= 0m ? "any price" : MmPct(s.ReEntryAboveExitPricePercent) + " past the exit",
                MmNumber("ReEntryAboveExitPricePercent", "Re-enter (%) past the exit", "After a trailing-stop exit, wait for the price to come back this far past where you got out.", 0.25),
                MmToggle("ReEntryExceedsMaxPositions", "May exceed the cap", "A re-entry may take the session past Most positions at once."),
                MmWhole("ManualExitReentryTimeoutMinutes", "Wait after a manual exit (min)", "How long a symbol you closed by hand is left alone before the session may take it again.")));

            // The minutes are shown whole, in "0" format, and a value of zero or less reads "off".
            panel.Children.Add(MmSection("Time-decay notification", s => MmNum(s.TimeDecayExitAfterMinutes) <= 0m ? "off" : MmNum(s.TimeDecayExitAfterMinutes).ToString("0") + " min",
                MmWhole("TimeDecayExitAfterMinutes", "Give up on a flat one (min)", "How long a position that has not made the gain below is held. Zero switches this off."),
                MmNumber("TimeDecayExitRequiredGainPercent", "Gain to keep it (%)", "Percent it must be up by then to survive.", 0.25),
                MmNumber("TimeDecayExitRequiredGainDollars", "...or ($)", "Dollars it must be up by then to survive.", 0.05),
                MmWhole("TimeDecayExitPromptTimeoutSeconds", "Ask first (sec)", "Show a prompt this long before exiting anyway. Zero exits without asking.", 5),
                MmWhole("TimeDecayExitReentryTimeoutMinutes", "Wait to re-enter (min)", "How long a symbol dropped this way is left alone.")));

            // The summary text for this card comes entirely from TradeWavePlan.Summary.
            StackPanel wave = MmSection("TI Wave", s => TradeWavePlan.Summary(s),
                MmToggle("UseTradeWave", "Use TI Wave", "Entries and exits follow the wave bands instead of rank alone."),
                MmWaveStyles(),
                MmWaveSentence(),
                MmWaveLiveNote(),
                MmChoice("TradeWaveTimeFrame", "Candles", "The candle size the wave is measured on.", new[] { "1m", "2m", "3m", "5m", "10m", "15m", "30m", "60m", "Day", "Week", "Month" }),
                MmWaveBand(true, "In: close above", "Which edge of the wave a candle must close above to enter. One or the other - picking one turns the other off."),
                MmWaveBand(false, "Out: close below", "Which edge a candle must close below to exit. One or the other."),
                MmWaveFineTune(
                    MmToggle("TradeWaveCloseAboveTop", "Enter: close above top", "A candle closing above the top of the wave is an entry. One of the raw flags behind the In chooser above - both edges at once means either edge, which the chooser cannot show."),
                    MmToggle("TradeWaveCloseAboveBottom", "Enter: close above bottom", "A candle closing above the bottom of the wave is an entry."),
                    MmToggle("TradeWaveCloseBelowTop", "Exit: close below top", "A candle closing below the top of the wave is an exit."),
                    MmToggle("TradeWaveCloseBelowBottom", "Exit: close below bottom", "A candle closing below the bottom of the wave is an exit."),
                    MmNumber("TradeWaveExcludeDistanceAboveTopPercent", "Skip if (%) past the wave", "Too far extended to enter. Zero to ignore. Live.", 0.25),
                    MmNumber("TradeWaveExcludeDistanceBetweenBands", "Skip if bands closer ($)", "Too tight to mean anything. Zero to ignore. Live.", 0.05),
                    MmWhole("TradeWaveReentryTimeoutMinutes", "Wait to re-enter (min)", "How long a symbol exited by the wave is left alone. Zero lets it straight back in. Live."),
                    MmToggle("TradeWavePreMarket", "Include pre-market", "Count pre-market candles towards the wave."),
                    MmToggle("TradeWavePostMarket", "Include post-market", "Count post-market candles towards the wave.")));
            // MmSection stores the group in the wrapper's Tag, so this cast recovers the wave
            // card's group and keeps it in _mmWaveGroup for use elsewhere.
            _mmWaveGroup = wave.Tag as MmGroup;
            panel.Children.Add(wave);

            // The summary always names the close-on-stop choice and adds " · adopts yours" only
            // when adoption is on.
            panel.Children.Add(MmSection("Housekeeping", s => (s.ExitPositionsOnStop ? "closes on stop" : "leaves positions") + (s.AutoAddManualPositions ? " · adopts yours" : ""),
                MmToggle("ExitPositionsOnStop", "Close positions on stop", "Stop closes what it opened rather than leaving it to you. Live."),
                MmToggle("AutoAddManualPositions", "Adopt manual positions", "A position you take yourself on this account joins the session and is managed by it. Live.")));

            // The summary reads "off" only when both limits are zero or less. With a check of 100
            // and no hard stop it shows "asks at -" and the money text. When both are set, the two
            // parts are joined by " · ".
            panel.Children.Add(MmSection("Daily loss",
                s =>
                    MmNum(s.DailyLossCheckDollars) <= 0m && MmNum(s.DailyLossHardStopDollars) <= 0m
                        ? "off"
                        : (MmNum(s.DailyLossCheckDollars) > 0m ? "asks at -" + MmMoney(s.DailyLossCheckDollars) : "") +
                          (MmNum(s.DailyLossCheckDollars) > 0m && MmNum(s.DailyLossHardStopDollars) > 0m ? " · " : "") +
                          (MmNum(s.DailyLossHardStopDollars) > 0m ? "stops at -" + MmMoney(s.DailyLossHardStopDollars) : ""),
                MmNumber("DailyLossCheckDollars", "Check with me if down ($)", "When the session's trades are down this much today, realized plus open, it stops entering and asks: keep going, stop new trades, stop and close all, or reverse. No answer in two minutes means stop new trades. Zero is off. Live.", 25),
                MmNumber("DailyLossHardStopDollars", "Stop and close all at ($)", "Down this much and the session closes everything and stops, without asking. Zero is off. Live.", 25)));

            // The red note is made only after all sections exist, so it lands last in the first
            // section's body, after the entry fields. It starts empty.
            _mmDeadNote = new System.Windows.Controls.TextBlock { FontSize = 10.5, Margin = new System.Windows.Thickness(0, 6, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap };
            _mmDeadNote.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "LossBrush");
            MmSectionBody(entry).Children.Add(_mmDeadNote);

            // The legend sits outside every card, so it stays visible whichever section is open.
            TextBlock legend = new TextBlock { FontSize = 10.5, Margin = new System.Windows.Thickness(0, 8, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap };
            legend.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextDimBrush");
            legend.Text = "Changes save as you make them and apply to the next Start. The few marked Live also reach a session already running; the rest cannot, because the engine copies them onto a position as it opens it, or reads them once when the top list starts.";
            panel.Children.Add(legend);

            // The 320 cap is only a starting height. It is replaced by the pane-size rule below,
            // or by a height the operator has dragged. Horizontal scrolling is turned off so the
            // wrap panels wrap to the available width instead of growing sideways.
            _mmSettingsScroll = new System.Windows.Controls.ScrollViewer
            {
                Content = panel,
                MaxHeight = 320,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
                Margin = new System.Windows.Thickness(0, 2, 0, 0)
            };

            // Until the operator has dragged the divider, the settings take a share of
            // the pane's height; a dragged height replaces this.
            if (_paneMoneyMachine != null)
            {
                // This handler stops working once a dragged height exists (_mmSettingsHeight > 0),
                // so a pane resize never undoes the operator's choice.
                _paneMoneyMachine.SizeChanged += (s2, e2) =>
                {
                    if (_mmSettingsHeight > 0)
                        return;
                    // The scroll box gets 40% of the pane, but never less than
                    // EmptyStatusSectionHeight. A 600-high pane gives 240. A 100-high pane gives
                    // 40, which is raised to EmptyStatusSectionHeight if that is larger.
                    _mmSettingsScroll.MaxHeight = Math.Max(EmptyStatusSectionHeight, e2.NewSize.Height * 0.40);
                };
            }

            // These three calls run only after every MmSection has been built and registered, so
            // they act on the complete set of cards.
            ApplySectionsOpen();
            RestoreOpenSection();
            MmShowOrHideWaveSection(Ver2MoneyMachineSettingsOrDefaults);

            // The final stack holds the visual on top, then the settings scroll box, then the
            // grip.
            StackPanel gripped = new StackPanel();
            gripped.Children.Add(BuildMmVisual());
            gripped.Children.Add(_mmSettingsScroll);
            // This call has to come after _mmSettingsScroll is assigned. MmSettingsGrip applies a
            // saved height to that scroll box straight away, and its drag handlers read and write
            // it.
            _mmGrip = MmSettingsGrip();
            gripped.Children.Add(_mmGrip);
            return gripped;
        }

        /// <summary>
        /// Fits the strip and the settings to the pane they sit in, and only when the
        /// row count or the pane height changes, unless forced. Without the visual the
        /// grid takes the rest of the pane; with it, the grid is capped to at most four
        /// rows and the divider is hidden.
        /// </summary>
        private void MmFitLayout(bool force = false)
        {
            // Row index 2 is written below, so a pane with fewer than three row definitions is
            // left untouched.
            if (_paneMoneyMachine == null || _moneyMachineGrid == null || _paneMoneyMachine.RowDefinitions.Count < 3)
                return;

            // The strip layout is used only when the visual is switched on and its scroll box has
            // been built.
            bool room = MmVisualOn && _mmVisualScroll != null;
            int rows = _moneyMachineRows.Count;

            // The early return skips work only in strip mode, and only when both the row count and
            // the pane height are unchanged. Heights within 0.5 count as the same. The no-visual
            // branch is always reapplied.
            if (!force && rows == _mmFitRows && Math.Abs(_paneMoneyMachine.ActualHeight - _mmFitPane) < 0.5 && room)
                return;
            // The cache is updated before branching, so a later strip-mode call compares against
            // this call's values even if this call took the no-visual path.
            _mmFitRows = rows;
            _mmFitPane = _paneMoneyMachine.ActualHeight;

            // Without the visual, the grid is shown without a height cap, its row takes the
            // leftover star space, and the divider grip is shown.
            if (!room)
            {
                _moneyMachineGrid.Visibility = System.Windows.Visibility.Visible;
                _moneyMachineGrid.MaxHeight = double.PositiveInfinity;
                _paneMoneyMachine.RowDefinitions[2].Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                if (_mmGrip != null)
                    _mmGrip.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // The grid height is 34 plus one HeroCardHeight per row, counting at most four rows,
            // plus 2. Three rows give 36 + 3 × HeroCardHeight, and six rows are held to four
            // cards, with the rest reached by scrolling inside the grid.
            double hero = rows == 0 ? 0 : 34 + System.Math.Min(rows, 4) * HeroCardHeight + 2;
            // With no rows, the grid is collapsed and capped at zero, so it takes no space.
            _moneyMachineGrid.Visibility = rows == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            _moneyMachineGrid.MaxHeight = rows == 0 ? 0 : hero;
            // An Auto row lets the grid take only its capped height, instead of stretching to fill
            // the pane as the star row does.
            _paneMoneyMachine.RowDefinitions[2].Height = System.Windows.GridLength.Auto;
            if (_mmGrip != null)
                _mmGrip.Visibility = System.Windows.Visibility.Collapsed;
            // The row height and the cap have just changed, so the pane is asked to measure again
            // and apply them.
            _paneMoneyMachine.InvalidateMeasure();
        }

        /// <summary>
        /// The height the pane needs outside the visual's scroll box: the status line,
        /// the session grid when visible, and however much the settings want past what
        /// the visual's scroll box wants.
        /// </summary>
        private double MmOutsidePlan()
        {
            // With no pane or no visual scroll box there is nothing to measure, and the result is
            // 0.
            if (_paneMoneyMachine == null || _mmVisualScroll == null)
                return 0;
            // The status line and the settings are found by child position, 0 and 1. If the pane's
            // children are reordered, this sums the wrong elements.
            var status = _paneMoneyMachine.Children.Count > 0 ? _paneMoneyMachine.Children[0] as System.Windows.FrameworkElement : null;
            var settings = _paneMoneyMachine.Children.Count > 1 ? _paneMoneyMachine.Children[1] as System.Windows.FrameworkElement : null;
            // The session grid counts only while it is visible, so a collapsed grid adds nothing.
            double through = _moneyMachineGrid != null && _moneyMachineGrid.Visibility == System.Windows.Visibility.Visible
                ? _moneyMachineGrid.DesiredSize.Height : 0;
            // Only the part of the settings taller than the visual's scroll box counts. For
            // example, status 20, settings 300, visual scroll 250 and grid 100 give 20 + 50 + 100
            // = 170. Settings shorter than the scroll box add 0. DesiredSize is used, so the
            // result is only meaningful after a measure pass.
            return (status == null ? 0 : status.DesiredSize.Height)
                + Math.Max(0, (settings == null ? 0 : settings.DesiredSize.Height) - _mmVisualScroll.DesiredSize.Height)
                + through;
        }

        /// <summary>
        /// The thumb below the settings scrollbox, so the operator can give the
        /// settings more of the free space or less of it. The height never goes
        /// below 90, and the dragged height is saved.
        /// </summary>
        private System.Windows.FrameworkElement MmSettingsGrip()
        {
            // The transparent background makes the whole 9-pixel strip respond to the mouse. With
            // no background, only the small bar would.
            var grip = new Border
            {
                Height = 9,
                Cursor = System.Windows.Input.Cursors.SizeNS,
                Background = System.Windows.Media.Brushes.Transparent,
                ToolTip = "Drag to give the settings more or less of the panel."
            };
            var bar = new Rectangle { Height = 2, Width = 34, RadiusX = 1, RadiusY = 1, Opacity = 0.5,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            bar.SetResourceReference(Shape.FillProperty, "TextDimBrush");
            grip.Child = bar;

            // These locals are captured by the three handlers below and hold one drag's starting
            // point between mouse events.
            bool dragging = false;
            double fromY = 0, fromHeight = 0;
            grip.MouseLeftButtonDown += (s, e) =>
            {
                dragging = true;
                // The position is taken relative to the whole view, not the grip. The grip moves
                // as the box resizes, so a grip-relative position would drift during the drag.
                fromY = e.GetPosition(this).Y;
                fromHeight = _mmSettingsScroll.ActualHeight;
                // Capturing the mouse keeps MouseMove and the button release coming to the grip
                // after the pointer leaves its 9-pixel strip.
                grip.CaptureMouse();
                bar.Opacity = 1;
            };
            grip.MouseMove += (s, e) =>
            {
                if (!dragging)
                    return;
                // The new height is the start height plus the drag distance, clamped at 90.
                // Starting at 200 and dragging up 150 gives 50, which becomes 90. Once this value
                // is positive, the pane's proportional sizing stops.
                _mmSettingsHeight = Math.Max(90, fromHeight + (e.GetPosition(this).Y - fromY));
                _mmSettingsScroll.MaxHeight = _mmSettingsHeight;
            };
            grip.MouseLeftButtonUp += (s, e) =>
            {
                if (!dragging)
                    return;
                dragging = false;
                grip.ReleaseMouseCapture();
                bar.Opacity = 0.5;
                // The height is saved only when the button is released, not on every mouse move.
                BrokeragePlusV2Settings.Instance.MmSettingsHeight = _mmSettingsHeight;
                BrokeragePlusV2Settings.Instance.Save();
            };

            // A saved height is applied straight away.
            if (_mmSettingsHeight > 0)
                _mmSettingsScroll.MaxHeight = _mmSettingsHeight;
            return grip;
        }

        /// <summary>
        /// One money machine section: a card with a number, title and summary. The header
        /// is a button that opens and closes it (opening closes the rest).
        /// </summary>
        private System.Windows.Controls.StackPanel MmSection(
            string header,
            System.Func<MoneyMachineSettingsClass, string> summary,
            params System.Windows.FrameworkElement[] fields)
        {
            // The group holds the summary function and the header text. The header text is also
            // what gets saved as the open section.
            MmGroup group = new MmGroup { Summary = summary, Header = header };
            // The fields body starts collapsed, so every card is built closed.
            group.Fields = new StackPanel { Margin = new Thickness(34, 6, TightTitleRow, 10), Visibility = System.Windows.Visibility.Collapsed };
            // Adjacent rows tagged as fields share one wrap panel; any other row ends the run.
            WrapPanel run = null;
            foreach (System.Windows.FrameworkElement f in fields)
            {
                // Consecutive field-tagged rows are grouped into one WrapPanel. For example, A, B
                // (fields), C (other), D (field) becomes a wrap of A and B, then C on its own,
                // then a new wrap holding D. Equals is called on FieldTag, so a row with a null
                // Tag is simply not a field.
                if (FieldTag.Equals(f.Tag))
                {
                    if (run == null)
                    {
                        run = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
                        group.Fields.Children.Add(run);
                    }
                    run.Children.Add(f);
                }
                else
                {
                    run = null;
                    group.Fields.Children.Add(f);
                }
            }

            // The section gets the next sequence number, shown with two digits, so 3 reads "03".
            group.Chevron = new System.Windows.Controls.TextBlock { Text = (group.Seq = ++_mmSectionSeq).ToString("00"), FontSize = 9.5, Width = 20, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            group.Chevron.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextDimBrush");
            group.Title = new System.Windows.Controls.TextBlock { Text = header, FontSize = CaptionRow, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            group.Title.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextBrush");
            // The summary sits in an Auto column to the right of the star-sized leader. If it gets
            // too long, it is cut off with an ellipsis.
            group.Value = new System.Windows.Controls.TextBlock { FontSize = NumberNeeds, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0), TextTrimming = System.Windows.TextTrimming.CharacterEllipsis };
            group.Value.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextDimBrush");
            var chipText = new System.Windows.Controls.TextBlock { Text = "Editing", FontSize = 10 };
            chipText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "AccentBrush");
            group.Chip = new Border { Child = chipText, BorderThickness = new Thickness(1), CornerRadius = new System.Windows.CornerRadius(3), Padding = new Thickness(5, 0, 5, 1), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, Visibility = System.Windows.Visibility.Collapsed };
            group.Chip.SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "AccentBrushBorder");
            // The leader is a faint line in the star column, filling the gap between the title and
            // the summary.
            var leader = new Rectangle { Height = 1, Margin = new Thickness(10, 0, 10, 0), Opacity = 0.35, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            leader.SetResourceReference(Shape.FillProperty, "GridLineBrush");
            group.Leader = leader;
            group.Arrow = new System.Windows.Controls.TextBlock { Text = "›", FontSize = CaptionRow, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
            group.Arrow.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextDimBrush");

            var head = new System.Windows.Controls.Grid();
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            head.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });
            Grid.SetColumn(group.Chevron, 0); head.Children.Add(group.Chevron);
            Grid.SetColumn(group.Title, 1); head.Children.Add(group.Title);
            Grid.SetColumn(leader, 2); head.Children.Add(leader);
            group.Value.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Grid.SetColumn(group.Value, 3); head.Children.Add(group.Value);
            Grid.SetColumn(group.Chip, 4); head.Children.Add(group.Chip);
            Grid.SetColumn(group.Arrow, 5); head.Children.Add(group.Arrow);

            // The transparent background lets a click anywhere on the header row reach the
            // handler, not only a click on its text.
            group.HeadRow = new Border
            {
                Child = head,
                MinHeight = 29,
                Padding = new Thickness(8, 0, 8, 0),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = System.Windows.Media.Brushes.Transparent
            };
            group.HeadRow.SetResourceReference(Border.BorderBrushProperty, "GridLineBrush");

            var stack = new StackPanel();
            stack.Children.Add(group.HeadRow);
            stack.Children.Add(group.Fields);
            group.Shell = new Border { Child = stack, BorderThickness = new Thickness(2, 0, 0, 0), Margin = new Thickness(0, 1, 0, 0) };
            // The group is registered before the click handler exists, so every header's handler
            // can reach every group through _mmGroups, including groups built later.
            _mmGroups.Add(group);
            MmSetGroupOpen(group, false);

            group.HeadRow.MouseLeftButtonUp += (s, e) =>
            {
                // The new state is read before the other groups are closed, so clicking an open
                // card closes it and clicking a closed card opens it.
                bool now = !group.IsOpen;
                foreach (MmGroup other in _mmGroups)
                {
                    if (other != group)
                        MmSetGroupOpen(other, false);
                }
                MmSetGroupOpen(group, now);
                // Settings are reloaded only when a card opens, so its fields show current values.
                // Closing a card does not reload anything.
                if (now)
                    LoadSessionSettings();
                MmShowOrHideWaveSection(Ver2MoneyMachineSettingsOrDefaults);
                MmSettleScroll(now ? group : null);
                // The opened card's header is saved, or an empty string when the click closes the
                // card.
                BrokeragePlusV2Settings.Instance.MmOpenSection = now ? group.Header : "";
                BrokeragePlusV2Settings.Instance.Save();
            };

            // The group rides on the wrapper's Tag. This is how callers, such as the wave section
            // above, get the group back from the returned panel.
            var wrapper = new StackPanel { Tag = group };
            wrapper.Children.Add(group.Shell);
            group.Wrapper = wrapper;
            return wrapper;
        }
    }
}
