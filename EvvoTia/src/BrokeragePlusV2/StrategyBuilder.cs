/*
 * Edits one TradingStrategy through a six-page guided form: pages 0 to 4 hold the settings and
 * page 5 is a review with validation. Load copies the strategy's fields into the controls while
 * _loading keeps change handlers from redrawing, then shows page 0. Each change or navigation
 * calls Render, which shows the current page, hides rows that do not apply and rebuilds the help
 * text and review. Save runs only from the last page: Problems must return nothing, then Apply
 * writes the controls back into the same strategy object and Saved hands it to the host. The combo
 * box display strings double as the data mapping, so Load, Apply, Render and the validators all
 * compare against the same literals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// A guided editor for one strategy, with one page per step and a
    /// review page before saving.
    /// </summary>
    public partial class StrategyBuilder : UserControl
    {
        /// <summary>
        /// The strategy being edited in place; Apply writes into it and Saved passes this same
        /// reference. It stays null when Load receives null, and Apply then does nothing.
        /// </summary>
        private TradingStrategy _strategy;
        /// <summary>
        /// True only while Load fills the controls, so Field_Changed skips the many Render calls
        /// those assignments would trigger.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Only used by UpdateBadge, where it forces the "Draft" state.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Index of the visible page, 0 to 5; 5 is the review page, where Next becomes Save.
        /// </summary>
        private int _page;

        public event Action<TradingStrategy> Saved;
        public event Action Cancelled;
        /// <summary>
        /// These are fields, not events: Load reads whether each is set to decide if its button is
        /// shown, so assign them before calling Load.
        /// </summary>
        public Action ConfigureRequested;
        public Action CollaborateRequested;
        /// <summary>
        /// Account name to "is simulation": true when the account has no broker or its broker's
        /// InternalCode() is "PAP". Keyed by name, so a repeated name keeps the last account's
        /// value.
        /// </summary>
        private readonly Dictionary<string, bool> _simByAccount = new Dictionary<string, bool>();

        public StrategyBuilder()
        {
            InitializeComponent();
            // These display strings are compared literally elsewhere in this class; renaming one
            // means updating every comparison that uses it.
            FillCombo(capModeCombo, "Sent", "Filled");
            FillCombo(sizingCombo, "Fixed dollars", "Fixed shares", "Based on stop loss");
            FillCombo(orderCombo, "Market", "Limit", "Stop", "Stop limit");
            FillCombo(tifCombo, "DAY", "GTC");
            FillCombo(limitRefCombo, "Last price", "Formula");
            FillCombo(exitRefCombo, "Last price", "Entry fill price");
            // The three exit combos share one list, so LoadRisk, RiskType, CheckRisk, RenderRisk
            // and RiskText can treat them alike.
            foreach (var box in new[] { lossModeCombo, targetModeCombo, trailModeCombo })
            {
                FillCombo(box, "None", "Percent", "Dollars", "Formula");
            }
            FillCombo(holdCombo, "After a set duration", "At a time of day", "At a future market open",
                      "At a future market close", "No timed exit");
        }

        private static void FillCombo(ComboBox combo, params string[] items)
        {
            // Clearing first makes a repeated fill replace items rather than append duplicates.
            combo.Items.Clear();
            foreach (var item in items)
            {
                combo.Items.Add(item);
            }
        }

        /// <summary>Load a strategy (existing or new) into the pages.</summary>
        public void Load(TradingStrategy strategy, IList<Account> accounts, bool isNew)
        {
            _strategy = strategy;
            _isNew = isNew;
            // A null strategy returns before any control is touched or Render runs, so the pages
            // keep whatever they showed before.
            if (_strategy == null)
            {
                return;
            }
            // The finally block resets the flag even if filling a control throws, so change
            // handling is never left switched off.
            _loading = true;
            try
            {
                nameBox.Text = strategy.Name ?? "";
                accountCombo.Items.Clear();
                accountCombo.ItemTemplate = accountCombo.ItemTemplate ?? ShownAccountConverter.Template();
                _simByAccount.Clear();
                // A null account list is treated as empty.
                foreach (var account in accounts ?? new List<Account>())
                {
                    accountCombo.Items.Add(account.Name);
                    _simByAccount[account.Name] = account.Broker == null ||
                        account.Broker.InternalCode() == "PAP";
                }
                accountCombo.SelectedItem = strategy.AccountName;
                // When the strategy's account is missing from the list it is appended so the
                // selection survives; it gets no _simByAccount entry, so the badge shows "Account
                // unknown".
                if (accountCombo.SelectedItem == null && !string.IsNullOrEmpty(strategy.AccountName))
                {
                    accountCombo.Items.Add(strategy.AccountName);
                    accountCombo.SelectedItem = strategy.AccountName;
                }
                longButton.IsChecked = strategy.Long;
                shortButton.IsChecked = !strategy.Long;

                // Shown as clock times, while Apply writes back minutes from the open and the
                // close rather than these properties.
                startBox.Text = strategy.StartTime.ToString("HH:mm", CultureInfo.CurrentCulture);
                endBox.Text = strategy.EndTime.ToString("HH:mm", CultureInfo.CurrentCulture);
                onceCheck.IsChecked = strategy.OneDailyChancePerSymbol;
                existingCheck.IsChecked = strategy.AllowDuplicateOrders;
                capCheck.IsChecked = strategy.UseOrderThrottle;
                // A stored limit of zero or less is shown as 10.
                capBox.Text = (strategy.MaxDailyOrders > 0 ? strategy.MaxDailyOrders : 10)
                    .ToString(CultureInfo.CurrentCulture);
                capModeCombo.SelectedItem = strategy.UseSentOrderThrottling ? "Sent" : "Filled";
                customRouteCheck.IsChecked = strategy.UseCustomRoute;
                routeBox.Text = strategy.Route ?? "";

                // Any sizing other than shares or stop-loss based is shown as fixed dollars; the
                // entry type, time in force and timed exit below fall back the same way, to Limit,
                // DAY and no timed exit.
                sizingCombo.SelectedItem = strategy.PositionSizing == TradePositionSizing.Share ? "Fixed shares" :
                    (strategy.PositionSizing == TradePositionSizing.BasedOnStopLoss ? "Based on stop loss" : "Fixed dollars");
                // "N0" shows a whole number with group separators, for example 2500 as "2,500" in
                // an English culture; Number parses with NumberStyles.Number, which accepts those
                // separators.
                amountBox.Text = strategy.PositionSizeValue.ToString("N0", CultureInfo.CurrentCulture);
                orderCombo.SelectedItem = strategy.TradeEntryType == TradeEntryType.Market ? "Market" :
                    (strategy.TradeEntryType == TradeEntryType.Stop ? "Stop" :
                     (strategy.TradeEntryType == TradeEntryType.StopLimit ? "Stop limit" : "Limit"));
                tifCombo.SelectedItem = "GTC".Equals(strategy.TimeInForce, StringComparison.OrdinalIgnoreCase) ? "GTC" : "DAY";
                limitRefCombo.SelectedItem = strategy.TradeEntryLimitReference == TradeEntryLimitReference.Filter ?
                    "Formula" : "Last price";
                offsetBox.Text = strategy.LimitOrderOffset.ToString("0.####", CultureInfo.CurrentCulture);
                limitFilterBox.Text = strategy.LimitOrderFilter ?? "";
                stopEntryFilterBox.Text = strategy.EntryStopOrderFilter ?? "";
                // Seconds are split for the two boxes, for example 150 becomes 2 minutes and 30
                // seconds; any positive value turns the timeout on.
                timeoutCheck.IsChecked = strategy.LimitGoodForSeconds > 0;
                timeoutMinutesBox.Text = (strategy.LimitGoodForSeconds / 60).ToString(CultureInfo.CurrentCulture);
                timeoutSecondsBox.Text = (strategy.LimitGoodForSeconds % 60).ToString(CultureInfo.CurrentCulture);

                exitRefCombo.SelectedItem = strategy.UseLastAsReference ? "Last price" : "Entry fill price";
                LoadRisk(lossModeCombo, lossBox, lossFilterBox, strategy.StopLossType,
                         strategy.StopLossOffset, strategy.StopLossFilter);
                LoadRisk(targetModeCombo, targetBox, targetFilterBox, strategy.TargetType,
                         strategy.TargetOffset, strategy.TargetFilter);
                LoadRisk(trailModeCombo, trailBox, trailFilterBox, strategy.TrailingStopType,
                         strategy.TrailingStopOffset, strategy.TrailingStopFilter);
                holdCombo.SelectedItem = strategy.TimeStopType == TradeTimeStopType.TimeAfterSignal ? "After a set duration" :
                    (strategy.TimeStopType == TradeTimeStopType.TimeOfDay ? "At a time of day" :
                     (strategy.TimeStopType == TradeTimeStopType.AtOpenDays ? "At a future market open" :
                      (strategy.TimeStopType == TradeTimeStopType.AtCloseDays ? "At a future market close" : "No timed exit")));
                // The same floors Apply enforces (1, 0 and 1), so a stored zero shows as a usable
                // value.
                holdMinutesBox.Text = Math.Max(1, strategy.TimeStopDuration).ToString(CultureInfo.CurrentCulture);
                exitTimeBox.Text = Math.Max(0, strategy.TimeStopMinutesAfterOpen).ToString(CultureInfo.CurrentCulture);
                sessionsBox.Text = Math.Max(1, strategy.TimeStopDays).ToString(CultureInfo.CurrentCulture);

                // Visibility depends on whether the host set these actions before this call.
                configureButton.Visibility = ConfigureRequested != null ? Visibility.Visible : Visibility.Collapsed;
                collaborateButton.Visibility = CollaborateRequested != null ? Visibility.Visible : Visibility.Collapsed;
                RefreshSignalSummary();
            }
            finally
            {
                _loading = false;
            }
            // Rendering happens once, after the flag is cleared, so the first page appears with
            // every loaded value.
            _page = 0;
            Render();
        }

        private static void LoadRisk(ComboBox mode, SpinnerBox value, TextBox filter,
                                     TradeStopLossType type, decimal offset, string formula)
        {
            // Unrecognised stop types show as "None".
            mode.SelectedItem = type == TradeStopLossType.Formula ? "Formula" :
                (type == TradeStopLossType.Dollars ? "Dollars" :
                 (type == TradeStopLossType.Percentage ? "Percent" : "None"));
            value.Text = offset.ToString("0.####", CultureInfo.CurrentCulture);
            filter.Text = formula ?? "";
        }

        /// <summary>Read the pages back into the strategy being edited.</summary>
        private void Apply()
        {
            var s = _strategy;
            if (s == null)
            {
                return;
            }
            s.Name = nameBox.Text.Trim();
            s.Long = longButton.IsChecked == true;

            TimeSpan time;
            // The start and end times are written only when they parse; otherwise the strategy
            // keeps its earlier offsets.
            if (TryTime(startBox.Text, out time))
            {
                // Stored as minutes after the local market open, for example open 09:30 and start
                // 10:15 gives 45; a time before the open gives a negative number.
                s.StartTimeMinutesFromOpen = (int)Math.Round(
                    (time - GuiEnvironment.GetMarketOpenLocalTime().TimeOfDay).TotalMinutes);
            }
            if (TryTime(endBox.Text, out time))
            {
                // Stored as minutes before the local market close, for example close 16:00 and end
                // 15:50 gives 10.
                s.EndTimeMinutesFromClose = (int)Math.Round(
                    (GuiEnvironment.GetMarketCloseLocalTime().TimeOfDay - time).TotalMinutes);
            }
            s.OneDailyChancePerSymbol = onceCheck.IsChecked == true;
            s.AllowDuplicateOrders = existingCheck.IsChecked == true;
            s.UseOrderThrottle = capCheck.IsChecked == true;
            // Number returns -1 for unparsable text, so the floor turns it into 1; the cast then
            // drops any fraction, so 2.7 saves as 2.
            s.MaxDailyOrders = (int)Math.Max(1, Number(capBox));
            // Anything other than "Sent", including no selection, means filled-order throttling.
            s.UseSentOrderThrottling = capModeCombo.SelectedItem as string == "Sent";
            s.UseCustomRoute = customRouteCheck.IsChecked == true;
            s.Route = routeBox.Text.Trim();

            string sizing = sizingCombo.SelectedItem as string;
            s.PositionSizing = sizing == "Fixed shares" ? TradePositionSizing.Share :
                (sizing == "Based on stop loss" ? TradePositionSizing.BasedOnStopLoss : TradePositionSizing.Dollar);
            // Unparsable size gives -1 from Number and is stored as 0.
            s.PositionSizeValue = Math.Max(0m, Number(amountBox));

            string order = orderCombo.SelectedItem as string;
            s.TradeEntryType = order == "Market" ? TradeEntryType.Market :
                (order == "Stop" ? TradeEntryType.Stop :
                 (order == "Stop limit" ? TradeEntryType.StopLimit : TradeEntryType.Limit));
            // No selection is saved as "DAY".
            s.TimeInForce = (tifCombo.SelectedItem as string) ?? "DAY";
            s.TradeEntryLimitReference = limitRefCombo.SelectedItem as string == "Formula" ?
                TradeEntryLimitReference.Filter : TradeEntryLimitReference.LastTradePrice;
            decimal offset;
            // The offset is left unchanged when the text does not parse, and unlike other numbers
            // it is not clamped, so a negative offset is kept.
            if (decimal.TryParse(offsetBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out offset))
            {
                s.LimitOrderOffset = offset;
            }
            s.LimitOrderFilter = limitFilterBox.Text.Trim();
            s.EntryStopOrderFilter = stopEntryFilterBox.Text.Trim();
            // Total seconds are minutes × 60 + seconds, for example 2 and 30 gives 150; seconds
            // above 59 simply add on. Unparsable parts count as 0, and an unchecked box saves 0.
            s.LimitGoodForSeconds = timeoutCheck.IsChecked == true
                ? (int)Math.Max(0, Number(timeoutMinutesBox)) * 60 + (int)Math.Max(0, Number(timeoutSecondsBox)) : 0;

            s.UseLastAsReference = exitRefCombo.SelectedItem as string == "Last price";
            // Offsets below zero, including the -1 for unparsable text, are stored as 0.
            s.StopLossType = RiskType(lossModeCombo); s.StopLossOffset = Math.Max(0m, Number(lossBox));
            s.StopLossFilter = lossFilterBox.Text.Trim();
            s.TargetType = RiskType(targetModeCombo); s.TargetOffset = Math.Max(0m, Number(targetBox));
            s.TargetFilter = targetFilterBox.Text.Trim();
            s.TrailingStopType = RiskType(trailModeCombo); s.TrailingStopOffset = Math.Max(0m, Number(trailBox));
            s.TrailingStopFilter = trailFilterBox.Text.Trim();

            string hold = holdCombo.SelectedItem as string;
            s.TimeStopType = hold == "After a set duration" ? TradeTimeStopType.TimeAfterSignal :
                (hold == "At a time of day" ? TradeTimeStopType.TimeOfDay :
                 (hold == "At a future market open" ? TradeTimeStopType.AtOpenDays :
                  (hold == "At a future market close" ? TradeTimeStopType.AtCloseDays : TradeTimeStopType.Disabled)));
            // Same floors as Load uses, so a round trip keeps these values in range.
            s.TimeStopDuration = (int)Math.Max(1, Number(holdMinutesBox));
            s.TimeStopMinutesAfterOpen = (int)Math.Max(0, Number(exitTimeBox));
            s.TimeStopDays = (int)Math.Max(1, Number(sessionsBox));
        }

        private static TradeStopLossType RiskType(ComboBox mode)
        {
            // Inverse of the mapping in LoadRisk; no selection gives None.
            switch (mode.SelectedItem as string)
            {
                case "Percent": return TradeStopLossType.Percentage;
                case "Dollars": return TradeStopLossType.Dollars;
                case "Formula": return TradeStopLossType.Formula;
                default: return TradeStopLossType.None;
            }
        }

        /// <summary>
        /// Can return an account name that was not in the list passed to Load, since Load appends
        /// the strategy's own account.
        /// </summary>
        public string SelectedAccountName => accountCombo.SelectedItem as string;

        /// <summary>
        /// Public so the host can call it after the alert is configured; BuildReview reads
        /// signalCount.Text, so this must run for the review to show current counts.
        /// </summary>
        public void RefreshSignalSummary()
        {
            string config = _strategy?.MainAlerts?.Config ?? "";
            if (string.IsNullOrWhiteSpace(config))
            {
                signalSummary.Text = "No alert configured yet. Configure one before switching this strategy on.";
                signalSummary.ToolTip = null;
                signalCount.Text = "";
                return;
            }
            string name = AlertConfigSummary.Name(config);
            signalCount.Text = AlertConfigSummary.Counts(config);
            // With no name in the configuration, the summary falls back to a sentence built from
            // the counts.
            signalSummary.Text = string.IsNullOrWhiteSpace(name)
                ? "An alert with " + signalCount.Text + ", from the configuration."
                : name;
            signalSummary.ToolTip = config;
        }

        /// <summary>
        /// Fills the name only when the box is blank and the given name is not, so a typed name is
        /// never replaced.
        /// </summary>
        public void SetNameIfEmpty(string name)
        {
            if (string.IsNullOrWhiteSpace(nameBox.Text) && !string.IsNullOrWhiteSpace(name))
            {
                nameBox.Text = name.Trim();
            }
        }

        /// <summary>
        /// Returns one message per failed rule; an empty list means the form can be saved. Render
        /// shows these on the review page and Next_Click checks again before saving.
        /// </summary>
        private List<string> Problems()
        {
            var problems = new List<string>();
            if (string.IsNullOrWhiteSpace(nameBox.Text))
            {
                problems.Add("Add a strategy name.");
            }
            if (accountCombo.SelectedItem == null)
            {
                problems.Add("Choose an account.");
            }
            TimeSpan start, end;
            // Both times must parse before they are compared; the end must be strictly later, so
            // 09:30 to 09:30 fails.
            if (!TryTime(startBox.Text, out start) || !TryTime(endBox.Text, out end))
            {
                problems.Add("Enter entry times as HH:mm.");
            }
            else if (end <= start)
            {
                problems.Add("The entry end time must be later than the start time.");
            }
            // Unparsable text reads as -1 through Number, so it is caught by the same test.
            if (Number(amountBox) <= 0)
            {
                problems.Add("Enter a position size greater than zero.");
            }
            // The limit is checked only when the cap is switched on.
            if (capCheck.IsChecked == true && Number(capBox) < 1)
            {
                problems.Add("Enter an entry-order limit of at least 1.");
            }
            CheckRisk(problems, lossModeCombo, lossBox, lossFilterBox, "stop loss");
            CheckRisk(problems, targetModeCombo, targetBox, targetFilterBox, "profit target");
            CheckRisk(problems, trailModeCombo, trailBox, trailFilterBox, "trailing stop");
            string hold = holdCombo.SelectedItem as string;
            if (hold == "After a set duration" && Number(holdMinutesBox) < 1)
            {
                problems.Add("Enter a hold duration of at least 1 minute.");
            }
            // Only unparsable text, which Number turns into -1, can fail this check.
            if (hold == "At a time of day" && Number(exitTimeBox) < 0)
            {
                problems.Add("Enter the exit as minutes after the open.");
            }
            if ((hold == "At a future market open" || hold == "At a future market close") && Number(sessionsBox) < 1)
            {
                problems.Add("Enter at least 1 trading session ahead.");
            }
            return problems;
        }

        /// <summary>
        /// Percent and Dollars need a positive distance and Formula needs non-blank text; None is
        /// never checked.
        /// </summary>
        private static void CheckRisk(List<string> problems, ComboBox mode, SpinnerBox value,
                                      TextBox filter, string what)
        {
            string kind = mode.SelectedItem as string;
            if ((kind == "Percent" || kind == "Dollars") && Number(value) <= 0)
            {
                problems.Add("Enter a positive " + what + " distance.");
            }
            if (kind == "Formula" && string.IsNullOrWhiteSpace(filter.Text))
            {
                problems.Add("Enter a " + what + " formula.");
            }
        }

        /// <summary>
        /// -1 marks text that does not parse in the current culture; callers treat it as invalid or
        /// clamp it away.
        /// </summary>
        private static decimal Number(SpinnerBox box)
        {
            decimal value;
            return decimal.TryParse(box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value)
                ? value : -1;
        }

        private static bool TryTime(string text, out TimeSpan time)
        {
            // Format rules for clock times belong to SpinnerBox.TryTime; the validation message
            // asks for HH:mm.
            return SpinnerBox.TryTime(text, out time);
        }

        // ------------------------------------------------------------------
        // Navigation and change handling.
        // ------------------------------------------------------------------

        private void Spinner_Changed(object sender, EventArgs e)
        {
            // Adapts the spinner's EventArgs handler; Field_Changed never reads its arguments, so
            // null is passed.
            Field_Changed(sender, null);
        }

        private void Field_Changed(object sender, RoutedEventArgs e)
        {
            if (_loading)
            {
                return;
            }
            Render();
        }

        private void Side_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "Long" picks long and anything else short; both toggles are set so they
            // never disagree.
            bool isLong = (sender as FrameworkElement)?.Tag as string == "Long";
            longButton.IsChecked = isLong;
            shortButton.IsChecked = !isLong;
            // Redraws the side help and the stop-loss example, which depend on the side.
            Render();
        }

        private void Nav_Click(object sender, RoutedEventArgs e)
        {
            int page;
            // The page number comes from the sender's Tag; a Tag that does not parse leaves the
            // page unchanged but still redraws.
            if (int.TryParse((sender as FrameworkElement)?.Tag as string, out page))
            {
                _page = page;
            }
            Render();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Cannot go below the first page.
            _page = Math.Max(0, _page - 1);
            Render();
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // On pages 0 to 4 the button only advances; on page 5 it saves.
            if (_page < 5)
            {
                _page++;
                Render();
                return;
            }
            // Validation runs again at click time, so a save is refused even if the button state
            // is out of date.
            if (Problems().Count > 0)
            {
                return;
            }
            // Apply runs before Saved so the handler receives the strategy with the edited values.
            Apply();
            Saved?.Invoke(_strategy);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is reverted here; since Apply runs only on save, the strategy object is left
            // unchanged.
            Cancelled?.Invoke();
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            ConfigureRequested?.Invoke();
        }

        private void Collaborate_Click(object sender, RoutedEventArgs e)
        {
            CollaborateRequested?.Invoke();
        }

        /// <summary>
        /// Indexed by page number; Render shows the next page's name on the Next button, so entries
        /// 1 to 5 appear there.
        /// </summary>
        private static readonly string[] StepNames =
        {
            "Basics & signals", "Entry schedule", "Size & order", "Protection", "Timed exit", "Review"
        };

        private void Render()
        {
            // Only the page matching _page is visible, and the matching step toggle is checked.
            StackPanel[] pages = { page0, page1, page2, page3, page4, page5 };
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].Visibility = i == _page ? Visibility.Visible : Visibility.Collapsed;
            }
            ToggleButton[] stepButtons = { nav0, nav1, nav2, nav3, nav4, nav5 };
            for (int i = 0; i < stepButtons.Length; i++)
            {
                stepButtons[i].IsChecked = i == _page;
            }

            sideHelp.Text = longButton.IsChecked == true ? "Buy to enter, then sell to exit."
                                                         : "Sell short to enter, then buy back to exit.";
            // Optional rows appear only when their checkbox is on.
            capRow.Visibility = capCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            routeRow.Visibility = customRouteCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            timeoutRow.Visibility = timeoutCheck.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            string sizing = sizingCombo.SelectedItem as string;
            amountLabel.Text = sizing == "Fixed shares" ? "Shares per trade"
                : (sizing == "Based on stop loss" ? "Risk per trade ($)" : "Dollars per trade ($)");
            // The dollar example assumes a $20 share price: 1,000 dollars gives floor(1000 / 20) =
            // 50 shares. Unparsable text gives -1, clamped to 0.
            decimal amount = Number(amountBox);
            sizeExample.Text = sizing == "Fixed shares"
                ? "Each entry asks for " + Math.Max(0m, amount).ToString("0.##") + " shares; its dollar value moves with the price."
                : (sizing == "Based on stop loss"
                    ? "Size is worked out from the stop distance, so a wider stop buys fewer shares."
                    : "At $20 a share that is about " + Math.Floor(Math.Max(0m, amount) / 20m).ToString("N0")
                      + " shares. The real quantity depends on the entry price and rounding.");

            string entry = orderCombo.SelectedItem as string;
            // "Stop limit" sets both flags, so it shows both the limit and the stop-entry
            // settings.
            bool limited = entry == "Limit" || entry == "Stop limit";
            bool stopped = entry == "Stop" || entry == "Stop limit";
            limitBlock.Visibility = limited ? Visibility.Visible : Visibility.Collapsed;
            stopEntryBlock.Visibility = stopped ? Visibility.Visible : Visibility.Collapsed;
            limitFilterRow.Visibility = limitRefCombo.SelectedItem as string == "Formula" ? Visibility.Visible : Visibility.Collapsed;
            orderHelp.Text = entry == "Market"
                ? "A market order takes the fill it can get; the price may differ from the quote."
                : "Only the settings a " + (entry ?? "limit").ToLowerInvariant() + " order needs are shown.";

            RenderRisk(lossModeCombo, lossValueRow, lossValueLabel, lossFilterRow);
            RenderRisk(targetModeCombo, targetValueRow, targetValueLabel, targetFilterRow);
            RenderRisk(trailModeCombo, trailValueRow, trailValueLabel, trailFilterRow);
            lossExample.Text = LossExample();
            // The example line is collapsed when LossExample returns empty text, which it does for
            // None and Formula.
            lossExample.Visibility = string.IsNullOrEmpty(lossExample.Text) ? Visibility.Collapsed : Visibility.Visible;

            string hold = holdCombo.SelectedItem as string;
            holdDurationRow.Visibility = hold == "After a set duration" ? Visibility.Visible : Visibility.Collapsed;
            holdClockRow.Visibility = hold == "At a time of day" ? Visibility.Visible : Visibility.Collapsed;
            holdSessionsRow.Visibility = hold == "At a future market open" || hold == "At a future market close"
                ? Visibility.Visible : Visibility.Collapsed;
            holdExample.Text = HoldText();

            UpdateBadge();
            progressText.Text = "Step " + (_page + 1) + " of 6";
            backButton.IsEnabled = _page > 0;
            nextButton.Content = _page == 5 ? "Save strategy" : "Next: " + StepNames[_page + 1] + "  →";
            // Validation and the review cards are built only on the review page, so errors are not
            // shown while on other pages.
            if (_page == 5)
            {
                var problems = Problems();
                errorBox.Visibility = problems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                errorText.Text = string.Join("  ", problems);
                nextButton.IsEnabled = problems.Count == 0;
                nextButton.Opacity = problems.Count == 0 ? 1.0 : 0.5;
                BuildReview();
            }
            else
            {
                nextButton.IsEnabled = true;
                nextButton.Opacity = 1.0;
            }
        }

        /// <summary>
        /// The header says whether this is a draft, a switched-off saved
        /// strategy, or a running one - and whether the account behind it
        /// places real orders.
        /// </summary>
        private void UpdateBadge()
        {
            // A new strategy is always "Draft"; a saved one is "Running" only when TradingEnabled
            // is true.
            string state = _isNew ? "Draft" : (_strategy?.TradingEnabled == true ? "Running" : "Off");
            string account = accountCombo.SelectedItem as string;
            bool known = account != null, simulation;
            // An account not found in _simByAccount, such as one Load appended, is untracked and
            // uses the simulation brushes with "Account unknown".
            bool tracked = known && _simByAccount.TryGetValue(account, out simulation);
            bool sim = tracked && _simByAccount[account];
            modeBadgeText.Text = state + " · " + (!tracked ? "Account unknown" : (sim ? "Simulation" : "Live"));
            // Resource references, not fixed brushes, so the badge follows theme changes.
            modeBadgeText.SetResourceReference(TextBlock.ForegroundProperty,
                sim || !tracked ? "SimTextBrush" : "LiveTextBrush");
            modeBadge.SetResourceReference(Border.BackgroundProperty,
                sim || !tracked ? "SimBgBrush" : "LiveBgBrush");
            modeBadge.SetResourceReference(Border.BorderBrushProperty,
                sim || !tracked ? "SimLineBrush" : "LiveLineBrush");
        }

        /// <summary>
        /// Shows the distance row for Percent and Dollars and the formula row for Formula; while
        /// hidden, the label defaults to the percent wording.
        /// </summary>
        private static void RenderRisk(ComboBox mode, UIElement valueRow, TextBlock valueLabel, UIElement filterRow)
        {
            string kind = mode.SelectedItem as string;
            bool hasValue = kind == "Percent" || kind == "Dollars";
            valueRow.Visibility = hasValue ? Visibility.Visible : Visibility.Collapsed;
            filterRow.Visibility = kind == "Formula" ? Visibility.Visible : Visibility.Collapsed;
            valueLabel.Text = kind == "Dollars" ? "Distance ($)" : "Distance (%)";
        }

        /// <summary>
        /// Uses a $100 reference, where a percent distance equals the dollar distance: 2 gives a
        /// stop at 98.00 for long and 102.00 for short. Unparsable text reads as 0, giving 100.00.
        /// </summary>
        private string LossExample()
        {
            string kind = lossModeCombo.SelectedItem as string;
            if (kind != "Percent" && kind != "Dollars")
            {
                return "";
            }
            decimal value = Math.Max(0m, Number(lossBox));
            decimal distance = kind == "Percent" ? 100m * value / 100m : value;
            decimal stop = longButton.IsChecked == true ? 100m - distance : 100m + distance;
            return "On a $100 reference the stop sits at $" + stop.ToString("0.00") + ". That is the trigger, not a promised fill.";
        }

        private string HoldText()
        {
            // Applies the same floors as Apply, so the text matches the value that will be saved.
            switch (holdCombo.SelectedItem as string)
            {
                case "After a set duration":
                    return "Exit " + Math.Max(1m, Number(holdMinutesBox)).ToString("0") + " minutes after entry.";
                case "At a time of day":
                    return "Exit " + Math.Max(0m, Number(exitTimeBox)).ToString("0") + " minutes after the open.";
                case "At a future market open":
                    return "Exit at the open, " + Math.Max(1m, Number(sessionsBox)).ToString("0") + " session(s) ahead.";
                case "At a future market close":
                    return "Exit at the close, " + Math.Max(1m, Number(sessionsBox)).ToString("0") + " session(s) ahead.";
                default:
                    return "No time-based exit. The price rules still apply.";
            }
        }

        private string RiskText(ComboBox mode, SpinnerBox value, TextBox filter)
        {
            // Used only by BuildReview to summarise one exit rule; no selection reads as "off".
            switch (mode.SelectedItem as string)
            {
                case "Percent": return Number(value).ToString("0.##") + "%";
                case "Dollars": return "$" + Number(value).ToString("0.##");
                case "Formula":
                    return string.IsNullOrWhiteSpace(filter.Text) ? "formula (not set)" : filter.Text.Trim();
                default: return "off";
            }
        }

        private void BuildReview()
        {
            // Cards are rebuilt from scratch on every render of the review page, so edits made on
            // other pages always show up.
            reviewPanel.Children.Clear();
            // Each card passes the page index of the step it summarises, so its Edit button jumps
            // back there.
            AddReviewRow(0, "Strategy", nameBox.Text.Trim() + "\n"
                + (longButton.IsChecked == true ? "Long" : "Short") + " · "
                + ((accountCombo.SelectedItem as string) ?? "no account") + "\n"
                + (string.IsNullOrWhiteSpace(_strategy?.MainAlerts?.Config) ? "No alert configured." : signalCount.Text + " on the imported alert"));
            AddReviewRow(1, "Entries", startBox.Text + "–" + endBox.Text + "\n"
                + (onceCheck.IsChecked == true ? "Once per symbol per day." : "Repeat entries allowed.") + " "
                + (existingCheck.IsChecked == true ? "Existing positions allowed." : "Skips symbols already held.") + "\n"
                + (capCheck.IsChecked == true
                    ? "Stops after " + Number(capBox).ToString("0") + " entry orders are "
                      + ((capModeCombo.SelectedItem as string) ?? "sent").ToLowerInvariant() + "."
                    : "No entry-count limit.")
                + (customRouteCheck.IsChecked == true ? " Route: " + routeBox.Text.Trim() : ""));
            string entry = orderCombo.SelectedItem as string;
            // Only fixed shares are shown as a share count; both dollar and stop-loss-based sizing
            // are shown with a dollar sign.
            AddReviewRow(2, "Position & order",
                (sizingCombo.SelectedItem as string == "Fixed shares" ? Number(amountBox).ToString("0.##") + " shares" : "$" + Number(amountBox).ToString("N0")) + " per trade · "
                + entry + " · " + (tifCombo.SelectedItem as string)
                + (entry == "Limit" || entry == "Stop limit" ? "\nLimit from " + (limitRefCombo.SelectedItem as string ?? "").ToLowerInvariant() + ", offset " + offsetBox.Text : "")
                + (timeoutCheck.IsChecked == true ? "\nCancels unfilled after " + Number(timeoutMinutesBox).ToString("0") + "m "
                    + Number(timeoutSecondsBox).ToString("0") + "s." : ""));
            AddReviewRow(3, "Price exits", "Measured from the " + (exitRefCombo.SelectedItem as string ?? "").ToLowerInvariant() + "\n"
                + "Stop loss: " + RiskText(lossModeCombo, lossBox, lossFilterBox) + " · Target: "
                + RiskText(targetModeCombo, targetBox, targetFilterBox) + " · Trailing: "
                + RiskText(trailModeCombo, trailBox, trailFilterBox));
            AddReviewRow(4, "Timed exit", HoldText());
        }

        /// <summary>One review card, with an Edit link back to its page.</summary>
        private void AddReviewRow(int page, string title, string body)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            var edit = new Button
            {
                Content = "Edit", FontSize = 11, Padding = new Thickness(9, 4, 9, 4),
                VerticalAlignment = VerticalAlignment.Top,
                Style = (Style)FindResource("SbButton")
            };
            // The handler captures this card's page number and redraws after switching to it.
            edit.Click += delegate { _page = page; Render(); };
            DockPanel.SetDock(edit, Dock.Right);
            row.Children.Add(edit);
            var text = new StackPanel();
            var titleBlock = new TextBlock
            {
                Text = title, FontSize = 12.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 3)
            };
            titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            var bodyBlock = new TextBlock { Text = body, FontSize = 11.5, TextWrapping = TextWrapping.Wrap };
            bodyBlock.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            text.Children.Add(titleBlock);
            text.Children.Add(bodyBlock);
            row.Children.Add(text);
            var card = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(0, 0, 0, 10), Child = row
            };
            card.SetResourceReference(Border.BorderBrushProperty, "CardLineBrush");
            reviewPanel.Children.Add(card);
        }
    }
}
