/*
 * Drives two popups over the positions list. In the bulk popup, every control that changes a
 * setting calls UpdateBulkPreview, which refreshes each entry in _bulkStops, works out its NewStop
 * once, redraws the rows and sets the button counts. The Add and Tighten buttons then act only on
 * entries whose NewStop is set, while Cancel acts on every listed stop. With the Smart Stop basis,
 * distances are fetched asynchronously; the preview shows a pending state until the callback
 * stores the answers and redraws. The per-row editor checks the typed prices and quantity, then
 * places, modifies, tightens or cancels a single stop. Both popups finish the same way: a
 * finishing flag blocks further clicks, the done text is shown, and a 900 ms timer closes the
 * popup and clears the flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    /// <summary>
    /// The per-row stop editor: a popup for placing, changing, tightening or cancelling a position's
    /// stop. And the bulk stop popup, which tightens or cancels the stops of the listed positions, or
    /// adds a stop under each - by a percentage, an amount at risk or Smart Stop's distance.
    /// </summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// The percentage for the bulk add - 1/2/3 or whatever is typed in.
        /// </summary>
        private decimal? BulkAddPercent()
        {
            // The preset radio buttons are checked in order and the first checked one wins.
            // Otherwise the typed text is used: "2.5%" is trimmed and loses its trailing percent
            // signs, then parses as 2.5 in the current culture. Only values strictly between 0 and
            // 100 are accepted; anything else gives null, which the preview shows as "—".
            if (stopBulkAdd1.IsChecked == true) return 1m;
            if (stopBulkAdd2.IsChecked == true) return 2m;
            if (stopBulkAdd3.IsChecked == true) return 3m;
            var pct = (stopBulkAddCustomPct.Text ?? "").Trim().TrimEnd('%');
            return decimal.TryParse(pct, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture, out var v) && v > 0 && v < 100 ? v : (decimal?)null;
        }

        /// <summary>
        /// Switches the bulk popup between tightening the stops there are and adding new ones.
        /// </summary>
        private void StopBulkMode_Click(object sender, RoutedEventArgs e)
        {
            // The two panels and the two action buttons are swapped as pairs, so exactly one of
            // each pair is visible for the current mode.
            var adding = BulkAddMode;
            stopBulkTightenPanel.Visibility = adding ? Visibility.Collapsed : Visibility.Visible;
            stopBulkAddPanel.Visibility = adding ? Visibility.Visible : Visibility.Collapsed;
            stopBulkTightenButton.Visibility = adding ? Visibility.Collapsed : Visibility.Visible;
            stopBulkAddButton.Visibility = adding ? Visibility.Visible : Visibility.Collapsed;
            stopBulkColCurrent.Text = adding ? "Last" : "Current";
            // This sentence is built first so that both the risk footnote and the percent footnote
            // can include it.
            var existing = BulkAddReplace
                ? "Positions that already have a stop have it moved to the same price, keeping their own type, size and time in force."
                : "Positions that already have a stop are listed and left alone.";
            stopBulkFootnote.Text = !adding
                ? "Each stop moves toward its own last price, as of when you picked the percentage."
                : BulkAddRisk
                    ? "Risk is measured from each position's last price - what can be lost from now, not what it is down so far. A stop triggers at this price; it does not promise this fill. " + existing
                    : existing + " New stops are stop market, DAY, for the whole position.";
            // The Count > 0 check stops an empty list from matching "every position has a stop",
            // since 0 == 0.
            var withStop = _bulkStops.Count(b => b.Stop != null);
            ShowStopBulkMessage(adding
                ? (withStop == _bulkStops.Count && _bulkStops.Count > 0 ? "Every selected position already has a stop." : null)
                : (withStop == 0 ? "None of the selected positions has a working stop." : null));
            // The Smart Stop basis needs fetched distances. FetchBulkSmartStops refreshes the
            // preview itself, so the plain refresh below is skipped.
            if (adding && BulkAddSmart)
            {
                FetchBulkSmartStops();
                return;
            }
            UpdateBulkPreview();
        }

        /// <summary>
        /// Picks what a bulk-added stop is measured by - a percentage, an amount at risk or Smart Stop.
        /// </summary>
        private void StopBulkBasis_Click(object sender, RoutedEventArgs e)
        {
            // Percent is the fallback basis when neither Smart Stop nor risk is chosen. The custom
            // text row is shown only when both the percent basis and the custom radio are
            // selected.
            var byPercent = !BulkAddSmart && !BulkAddRisk;
            stopBulkAddPctRow.Visibility = byPercent ? Visibility.Visible : Visibility.Collapsed;
            stopBulkAddCustomRow.Visibility = byPercent && stopBulkAddCustom.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            stopBulkRiskRow.Visibility = BulkAddRisk ? Visibility.Visible : Visibility.Collapsed;
            if (BulkAddSmart) FetchBulkSmartStops();
            else UpdateBulkPreview();
            // Focus is set after the refresh, so the user can type over the whole amount straight
            // away.
            if (BulkAddRisk) { stopBulkRiskAmount.Focus(); stopBulkRiskAmount.SelectAll(); }
        }

        /// <summary>
        /// Every keystroke in the risk amount redoes the preview, so the list always matches the
        /// text in the box.
        /// </summary>
        private void StopBulkRisk_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateBulkPreview();
        }

        /// <summary>
        /// Toggling the spread option changes the stops that BulkRiskFor produces, so the list is
        /// redrawn.
        /// </summary>
        private void StopBulkRiskSpread_Click(object sender, RoutedEventArgs e)
        {
            UpdateBulkPreview();
        }

        private void StopBulkAddPct_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors StopBulkPct_Click, but for the add-mode percentages: the custom row appears
            // only with its radio, and its text box gets focus and a full selection.
            var custom = stopBulkAddCustom.IsChecked == true;
            stopBulkAddCustomRow.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
            UpdateBulkPreview();
            if (custom) { stopBulkAddCustomPct.Focus(); stopBulkAddCustomPct.SelectAll(); }
        }

        private void StopBulkAddCustomPct_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null-conditional guards against this handler firing before stopBulkAddCustom is
            // set. The list is redrawn only when the custom radio is on, because BulkAddPercent
            // ignores the text otherwise.
            if (stopBulkAddCustom?.IsChecked == true) UpdateBulkPreview();
        }

        /// <summary>
        /// Collect Smart Stop's figure for every distinct symbol BEFORE any order is placed (a line
        /// without one is skipped, not given a bad stop), then calculate off that.
        /// </summary>
        private void FetchBulkSmartStops()
        {
            // Only entries that BulkWillAct accepts are asked about, and each symbol is asked
            // once, even if it appears on several lines.
            var symbols = _bulkStops.Where(BulkWillAct).Select(b => b.Row.Symbol).Distinct().ToList();
            // The lookup runs at most once while _bulkSmartAsked is set; later calls just redraw
            // from the stored answers. An empty symbol list has nothing to ask.
            if (_bulkSmartAsked || symbols.Count == 0)
            {
                UpdateBulkPreview();
                return;
            }
            // Pending is set before the redraw, so lines show "…" and the add button reads "Asking
            // Smart Stop…" while the answers are awaited.
            _bulkSmartAsked = true;
            _bulkSmartPending = true;
            UpdateBulkPreview();
            // The callback replaces the stored distances with the answers it receives, so any
            // symbol missing from them later shows "no value". It redraws only if the popup is
            // still open.
            SmartStopLookup.Fetch(Dispatcher, symbols, answers =>
            {
                _bulkSmartPending = false;
                _bulkSmartStops.Clear();
                foreach (var pair in answers) _bulkSmartStops[pair.Key] = pair.Value;
                if (stopBulkPopup.IsOpen) UpdateBulkPreview();
            }, 6);
        }

        /// <summary>
        /// Null if there is nothing valid to do - the caller reports which it is.
        /// </summary>
        private decimal? BulkAddStopFor(BulkStopEntry b, out string why)
        {
            // why is the short text shown in the new-stop cell, and WhyDetail is its tooltip. Both
            // are cleared first so that an earlier explanation does not linger. The bases are
            // tried in order: Smart Stop, then risk, then percent.
            why = null;
            b.WhyDetail = null;
            var isLong = b.Row.Model.Shares > 0;
            // Every basis measures from the last price, so a line without one is refused before
            // any basis is tried.
            if (b.Last <= 0)
            {
                why = "no price";
                b.WhyDetail = "No last price for " + b.Row.Symbol + " yet, so there is nothing to measure a stop from.";
                return null;
            }
            if (BulkAddSmart)
            {
                // A missing or non-positive distance shows "…" while the fetch is pending, with no
                // tooltip. After the fetch it reads "no value" and explains why.
                if (!_bulkSmartStops.TryGetValue(b.Row.Symbol, out var distance) || distance <= 0)
                {
                    why = _bulkSmartPending ? "…" : "no value";
                    if (!_bulkSmartPending)
                        b.WhyDetail = "Smart Stop has no distance for " + b.Row.Symbol + " - it is not a figure every symbol has.";
                    return null;
                }
                // A null result from StopPriceFor is reported as "too wide", with the distance and
                // the last price in the tooltip.
                var stop = SmartStopLookup.StopPriceFor(isLong, b.Last, distance);
                if (stop == null)
                {
                    why = "too wide";
                    b.WhyDetail = "Smart Stop's $" + distance.ToString("0.00") + " a share is more than " + b.Row.Symbol
                        + "'s $" + StopEditorPrice(b.Last) + ", so the stop would sit at or below zero.";
                    return null;
                }
                // The Smart Stop price is rounded onto the tick relative to the last price before
                // it is shown or sent.
                return RoundStopToTick(isLong, stop.Value, b.Last);
            }
            if (BulkAddRisk)
            {
                var risk = BulkRiskAmount();
                if (risk == null)
                {
                    why = "—";
                    return null;
                }
                // The absolute share count makes short positions work the same way. A zero count
                // is refused, so RiskStop is never asked to spread the amount over no shares.
                var shares = Math.Abs(b.Row.Model.Shares);
                if (shares <= 0) { why = "no shares"; return null; }
                var perShare = BulkRiskFor(b, risk.Value);
                if (perShare <= 0) { why = "—"; return null; }
                var stop = RiskStop(isLong, b.Last, shares, perShare);
                // A stop at or below zero means the amount allowed is more than the whole position
                // is worth. For example, 100 shares at $50 are worth $5,000, so an amount of
                // $20,000 shows "max $5,000".
                if (stop <= 0)
                {
                    var value = b.Last * shares;
                    why = "max $" + value.ToString("N0");
                    b.WhyDetail = b.Row.Symbol + " is worth $" + value.ToString("N0") + " ("
                        + shares.ToString("N0") + " at $" + StopEditorPrice(b.Last)
                        + "), which is less than the $" + perShare.ToString("N0")
                        + " allowed for it. Even a fall to zero would not lose that much, so there is no stop"
                        + " price that risks it.";
                    return null;
                }
                var rounded = RoundStopToTick(isLong, stop, b.Last);
                // A small amount spread over many shares can round onto the last price itself. A
                // long stop must end strictly below the last price and a short stop strictly above
                // it.
                if (isLong ? rounded >= b.Last : rounded <= b.Last)
                {
                    why = "too close";
                    b.WhyDetail = "$" + perShare.ToString("N0") + " over " + shares.ToString("N0")
                        + " shares is less than a tick a share, so the stop rounds onto $"
                        + StopEditorPrice(b.Last) + " itself.";
                    return null;
                }
                return rounded;
            }
            var pct = BulkAddPercent();
            if (pct == null)
            {
                why = "—";
                return null;
            }
            // For example, a long at $20 with 2% gives 20 × 0.98 = $19.60, and a short gives 20 ×
            // 1.02 = $20.40.
            var raw = isLong ? b.Last * (1 - pct.Value / 100) : b.Last * (1 + pct.Value / 100);
            if (raw <= 0)
            {
                why = "through zero";
                return null;
            }
            // ROUNDED ONTO THE TICK, and then CHECKED against the price again - both matter for a
            // small price
            var stopPrice = RoundStopToTick(isLong, raw, b.Last);
            // After rounding, a stop at zero, or at or past the last price on the wrong side, is
            // refused as "too close" rather than sent.
            if (stopPrice <= 0 || (isLong ? stopPrice >= b.Last : stopPrice <= b.Last))
            {
                why = "too close";
                return null;
            }
            return stopPrice;
        }

        /// <summary>
        /// The percentage for the bulk tighten - 25/50/75 or whatever is typed in.
        /// </summary>
        private decimal? BulkPercent()
        {
            // Parsed the same way as BulkAddPercent, including the strict range between 0 and 100,
            // but for the tighten presets and the tighten custom box.
            if (stopBulk25.IsChecked == true) return 25m;
            if (stopBulk50.IsChecked == true) return 50m;
            if (stopBulk75.IsChecked == true) return 75m;
            var pct = (stopBulkCustomPct.Text ?? "").Trim().TrimEnd('%');
            return decimal.TryParse(pct, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture, out var v) && v > 0 && v < 100 ? v : (decimal?)null;
        }

        /// <summary>
        /// Rebuilds the bulk list - each position's current stop (or last price) and the one it
        /// becomes - and the counts on the buttons.
        /// </summary>
        private void UpdateBulkPreview()
        {
            var percent = BulkPercent();          // null while a typed percentage is half-entered
            var adding = BulkAddMode;
            // The rows are rebuilt from scratch on every call rather than updated in place.
            stopBulkList.Children.Clear();
            // The new price is worked out ONCE per line, then counted, and the button switches on
            // only if the count is not zero - so the count never disagrees with what will be done
            foreach (var b in _bulkStops)
            {
                // The first pass refreshes every entry's last price and clears its NewStop. Lines
                // that the second pass skips ("has stop", "no stop", "—") therefore keep a null
                // NewStop and are never acted on.
                b.Last = b.Row.Model.Last;
                b.NewStop = null;
                b.WhyDetail = null;
            }
            foreach (var b in _bulkStops)
            {
                string now;
                if (adding)
                {
                    // When adding without replacing, a position that already has a stop gets no
                    // new price and is only listed.
                    if (b.Stop != null && !BulkAddReplace) now = "has stop";
                    else
                    {
                        var s = BulkAddStopFor(b, out var why);
                        b.NewStop = s;
                        now = s != null ? "$" + StopEditorPrice(s.Value) : why;
                    }
                }
                else if (b.Stop?.StopPrice == null) now = "no stop";
                else if (percent == null) now = "—";
                else
                {
                    // The tightened price depends on the side, the current stop price, the
                    // refreshed last price and the percentage. A null result shows "no room" and
                    // leaves the line inactive.
                    b.NewStop = TightenedStop(b.Row.Model.Shares > 0, b.Stop.StopPrice.Value, b.Last, percent.Value);
                    now = b.NewStop != null ? "$" + StopEditorPrice(b.NewStop.Value) : "no room";
                }
                // There are three columns: the symbol takes the remaining width, the current or
                // last price uses PaneMinHeight as its width, and the new stop is 90 wide.
                var line = new Grid { Margin = new Thickness(0, 3, 0, 3) };
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(PaneMinHeight) });
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                // A line with no new stop is muted, so everything except the symbol uses the muted
                // brush.
                var muted = b.NewStop == null;
                // This local function captures line and muted, so each cell it makes is styled and
                // placed on the current row.
                TextBlock Cell(string text, int col, bool strong)
                {
                    var cell = new TextBlock
                    {
                        Text = text,
                        FontSize = strong ? 12.5 : 11.5,
                        TextAlignment = col == 0 ? TextAlignment.Left : TextAlignment.Right
                    };
                    if (strong) cell.FontWeight = FontWeights.SemiBold;
                    // THE NEW STOP is the one colour on the whole line, so the eye goes straight to it
                    if (col == 2 && !muted)
                        cell.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(242, 201, 138));
                    else cell.SetResourceReference(TextBlock.ForegroundProperty,
                        muted && col > 0 ? "TextMutedBrush" : "TextBrush");
                    // The cell is placed in its column and added to the row here. It is returned
                    // so the caller can attach a tooltip.
                    Grid.SetColumn(cell, col);
                    line.Children.Add(cell);
                    return cell;
                }
                // More than one stop of ours on a symbol is rare, so say what the count means when it
                // is more than one
                Cell(b.Row.Symbol + (b.Stops.Count > 1 ? "  (+" + (b.Stops.Count - 1) + ")" : ""), 0, true).ToolTip =
                    b.Stops.Count > 1 ? "Tighten changes the newest stop only; Cancel cancels all " + b.Stops.Count : null;
                // In add mode, column 1 shows the last price the new stop is measured from. In
                // tighten mode, it shows the current stop price. Either reads "—" when there is no
                // value.
                Cell(adding ? b.Last > 0 ? "$" + StopEditorPrice(b.Last) : "—" : b.Stop?.StopPrice != null ? "$" + StopEditorPrice(b.Stop.StopPrice.Value) : "—", 1, false);
                // Only an empty cell says why - when one IS filled in, that price is the whole story
                Cell(now, 2, !muted).ToolTip = muted ? b.WhyDetail : null;
                // The finished row is appended to the list only after all three cells are in it.
                stopBulkList.Children.Add(line);
            }
            // hasStopCount counts the lines that will actually act, while stopCount counts every
            // stop. For example, two lines, one holding three stops, give "Cancel 4 stops" but at
            // most "Tighten 2 stops".
            var hasStopCount = _bulkStops.Count(b => b.NewStop != null);
            var stopCount = _bulkStops.Sum(b => b.Stops.Count);
            stopBulkTightenText.Text = "Tighten " + hasStopCount + (hasStopCount == 1 ? " stop" : " stops");
            stopBulkCancelText.Text = "Cancel " + stopCount + (stopCount == 1 ? " stop" : " stops");
            stopBulkTightenButton.IsEnabled = hasStopCount > 0;
            stopBulkCancelButton.IsEnabled = stopCount > 0;
            // In add mode the button text names what it is waiting for: the Smart Stop answers, a
            // valid amount, or otherwise the count to add or set.
            if (adding)
            {
                // Say what the button is waiting for, so each live state has its own line
                if (BulkAddSmart && _bulkSmartPending) stopBulkAddText.Text = "Asking Smart Stop…";
                else if (BulkAddRisk && BulkRiskAmount() == null) stopBulkAddText.Text = "Enter an amount";
                else stopBulkAddText.Text = (BulkAddReplace ? "Set " : "Add ") + hasStopCount + (hasStopCount == 1 ? " stop" : " stops");
                // Like the other buttons, the add button is enabled only when at least one line
                // has a price, so a click never does nothing.
                stopBulkAddButton.IsEnabled = hasStopCount > 0;
            }
        }

        /// <summary>
        /// "Add stop" / "Set stop" - places a stop under every position that does not have one, or,
        /// when replacing, moves the stop that is already there.
        /// </summary>
        private void StopBulkAddStops_Click(object sender, RoutedEventArgs e)
        {
            // While the popup is finishing, repeated clicks are ignored so that no order is sent
            // twice.
            if (_robot == null || _stopBulkFinishing) return;
            // The entries to act on are snapshotted once, so the counts and the row updates below
            // use the same set.
            var moving = _bulkStops.Where(x => x.NewStop != null && x.Row.Model.Shares != 0).ToList();
            int placed = 0, moved = 0;
            foreach (var b in moving)
            {
                // The size is the absolute share count, so a short position gets a stop for its
                // full size too.
                var shares = Math.Abs(b.Row.Model.Shares);
                if (b.Stop == null)
                {
                    // A position with no stop gets a new stop market order for the whole position,
                    // DAY, with no limit price.
                    _robot.PlaceStop(b.Row.Model, TradeType.Stop, b.NewStop.Value, null, shares, "DAY");
                    placed++;
                    continue;
                }
                // An existing stop keeps its own time in force in upper case, or GTC when it has
                // none. A stop limit moves its limit by the same distance as the stop: a stop at
                // 48 with a limit of 47.50, moved to 49, gets a limit of 48.50.
                string time = string.IsNullOrEmpty(b.Stop.TimeInForce) ? "GTC" : b.Stop.TimeInForce.ToUpperInvariant();
                decimal? limitPrice = b.Stop.TradeType == TradeType.StopLimit && b.Stop.LimitPrice != null && b.Stop.StopPrice != null
                    ? b.Stop.LimitPrice.Value + (b.NewStop.Value - b.Stop.StopPrice.Value) : null;
                // The existing stop keeps its own type and share count; only the prices change.
                _robot.ModifyStop(b.Stop, b.Row.Model, b.Stop.TradeType, b.NewStop.Value, limitPrice, b.Stop.Shares, time);
                moved++;
            }
            // If nothing was sent, the popup stays open and shows no done text.
            if (!moving.Any()) return;
            var added = placed + moved;
            // The rows show the new stop price straight away rather than waiting for an order
            // update.
            foreach (var b in moving) b.Row.WorkingStopPrice = b.NewStop;
            // The wording depends on the mix: "placed" when none were moved, "moved" when none
            // were placed, and "set" for both.
            FinishStopBulk(moved == 0 ? "✓ " + added + (added == 1 ? " stop placed" : " stops placed")
                : placed == 0 ? "✓ " + added + (added == 1 ? " stop moved" : " stops moved")
                : "✓ " + added + " stops set", stopBulkAddText);
        }

        private void ShowStopBulkMessage(string text)
        {
            // Null or empty text hides the message line entirely, so it takes up no space.
            stopBulkMessage.Text = text ?? "";
            stopBulkMessage.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Close with nothing having been sent.</summary>
        private void StopBulkClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing here sends nothing; any previewed prices are simply dropped.
            stopBulkPopup.IsOpen = false;
        }

        private void StopBulkPct_Click(object sender, RoutedEventArgs e)
        {
            // In the custom case, the text row is shown and focused with its text selected, so a
            // new percentage can be typed over it.
            var custom = stopBulkCustom.IsChecked == true;
            stopBulkCustomRow.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
            UpdateBulkPreview();
            if (custom) { stopBulkCustomPct.Focus(); stopBulkCustomPct.SelectAll(); }
        }

        private void StopBulkCustomPct_TextChanged(object sender, TextChangedEventArgs e)
        {
            // As in the add-mode handler, the null-conditional covers an early TextChanged, and
            // typed text matters only while the custom radio is on.
            if (stopBulkCustom?.IsChecked == true) UpdateBulkPreview();
        }

        /// <summary>
        /// "Tighten N stops" - moves every working stop listed to the price worked out for it,
        /// giving each one the same time in force it already has.
        /// </summary>
        private void StopBulkTighten_Click(object sender, RoutedEventArgs e)
        {
            // The same guard as the add handler: there must be a robot, and nothing is sent while
            // finishing.
            if (_robot == null || _stopBulkFinishing) return;
            int count = 0;
            // Only b.Stop is changed on each line, not the other stops in b.Stops, as the symbol
            // tooltip warns.
            foreach (var b in _bulkStops.Where(x => x.NewStop != null && x.Row.Model.Shares != 0))
            {
                var stop = b.Stop;
                var price = b.NewStop.Value;
                // A stop limit moves its limit by the same distance as the stop, just as in the
                // add and editor paths.
                decimal? limitPrice = stop.TradeType == TradeType.StopLimit && stop.LimitPrice != null && stop.StopPrice != null
                    ? stop.LimitPrice.Value + (price - stop.StopPrice.Value) : null;
                var time = string.IsNullOrEmpty(stop.TimeInForce) ? "GTC" : stop.TimeInForce.ToUpperInvariant();
                _robot.ModifyStop(stop, b.Row.Model, stop.TradeType, price, limitPrice, stop.Shares, time);
                // The row shows the tightened price straight away.
                b.Row.WorkingStopPrice = price;
                count++;
            }
            // If nothing was sent, the popup stays open.
            if (count > 0) FinishStopBulk("✓ " + count + (count == 1 ? " stop tightened" : " stops tightened"), stopBulkTightenText);
        }

        /// <summary>
        /// "Cancel N stops" - sends a cancel for every working stop under the positions listed.
        /// </summary>
        private void StopBulkCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null || _stopBulkFinishing) return;
            // The stops of all listed entries, including extra stops on one symbol, are flattened
            // into one list and sent as a single cancel request.
            var stops = _bulkStops.SelectMany(b => b.Stops).ToList();
            if (stops.Count == 0) return;
            _robot.CancelOrders(stops, TradeOrderSource.AutoStopPeggingExt);
            // Every listed row's working stop price is cleared, because every one of its stops was
            // just cancelled.
            foreach (var b in _bulkStops) b.Row.WorkingStopPrice = null;
            FinishStopBulk("✓ " + stops.Count + (stops.Count == 1 ? " cancel sent" : " cancels sent"), stopBulkCancelText);
        }

        /// <summary>
        /// Once a stop has been sent, the popup shows what was done, ignores further clicks and
        /// closes after a beat.
        /// </summary>
        private void FinishStopBulk(string doneText, TextBlock label)
        {
            // The flag is raised before anything else, so the three bulk action handlers return at
            // once until the timer fires. The label passed in is the clicked button's text, which
            // becomes the done message.
            _stopBulkFinishing = true;
            ShowStopBulkMessage(null);
            label.Text = doneText;
            // A timer left over from an earlier finish is stopped, so only the newest one closes
            // the popup.
            _stopBulkCloseTimer?.Stop();
            var close = _stopBulkCloseTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(900)
            };
            // The Tick handler stops its own timer so it fires once. It then closes the popup and
            // clears the flag, so the popup works again when it is next opened.
            close.Tick += (s, _) => { close.Stop(); stopBulkPopup.IsOpen = false; _stopBulkFinishing = false; };
            close.Start();
        }

        /// <summary>Fill the size box with the whole position.</summary>
        private void StopEditorAll_Click(object sender, RoutedEventArgs e)
        {
            // The absolute value is used so a short position fills in a positive size; the "0"
            // format writes it without decimals.
            if (_stopEditorRow != null) stopEditorQty.Text = System.Math.Abs(_stopEditorRow.Model.Shares).ToString("0");
        }

        private void StopEditorField_KeyDown(object sender, KeyEventArgs e)
        {
            // Return submits as if the button were clicked, and Escape closes without sending.
            // Marking the key handled stops further processing of it.
            if (e.Key == Key.Return) { StopEditorSubmit_Click(sender, e); e.Handled = true; }
            else if (e.Key == Key.Escape) { stopEditorPopup.IsOpen = false; e.Handled = true; }
        }

        private void StopEditorCancelTimoStop_Click(object sender, RoutedEventArgs e)
        {
            // The session lookup needs both the account and the broker. Without either, or without
            // a matching session, a message is shown and nothing changes.
            if (_stopEditorRow == null || _stopEditorFinishing) return;
            var p = _stopEditorRow.Model;
            var session = p?.Account == null || p.Broker == null
                ? null
                : Register?.GetSessionByUserAccountID(p.Account.UserAccountId, p.Broker.InternalCode());
            if (session == null) { ShowStopEditorMessage("TIGmo isn't running on this account."); return; }
            // If the call throws, its message is shown and the row and editor are left untouched.
            try { session.TimoSetHand(_stopEditorRow.Model.Symbol, MoneyMachineSessionClass.TimoHand.Off); }
            catch (Exception ex) { ShowStopEditorMessage("Not cancelled: " + ex.Message); return; }
            // Only after success is the row's MoneyMachineStopPrice cleared and the TIGmo section
            // hidden.
            _stopEditorRow.MoneyMachineStopPrice = null;
            stopEditorTimo.Visibility = Visibility.Collapsed;
            FinishStopEditor("✓ TIGmo's stop cancelled");
        }

        private void StopEditorCancelStop_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null || _stopEditorExisting == null || _stopEditorRow == null || _stopEditorFinishing) return;
            // The single stop is sent as a one-element list to the same cancel call the bulk popup
            // uses.
            _robot.CancelOrders(new[] { _stopEditorExisting }, TradeOrderSource.AutoStopPeggingExt);
            _stopEditorRow.WorkingStopPrice = null;
            // The editor stops referring to the cancelled order, so it no longer counts as an
            // existing stop.
            _stopEditorExisting = null;
            FinishStopEditor("✓ Cancel sent");
        }

        /// <summary>
        /// Once an order has been sent, the editor shows what was done, ignores further clicks and
        /// closes after a beat.
        /// </summary>
        private void FinishStopEditor(string doneText)
        {
            // Works like FinishStopBulk, but always writes into the submit button's text.
            _stopEditorFinishing = true;
            ShowStopEditorMessage(null);
            stopEditorSubmitText.Text = doneText;
            _stopEditorCloseTimer?.Stop();
            var close = _stopEditorCloseTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(900)
            };
            close.Tick += (s, _) => { close.Stop(); stopEditorPopup.IsOpen = false; _stopEditorFinishing = false; };
            close.Start();
        }

        private void StopEditorSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Every action needs the robot and a row, and nothing is sent while the editor is
            // finishing.
            if (_robot == null || _stopEditorRow == null || _stopEditorFinishing) return;
            var position = _stopEditorRow.Model;
            // A position with zero shares has no side and nothing to protect, so it is refused
            // before any parsing.
            if (position.Shares == 0) { ShowStopEditorMessage("This position is closed."); return; }
            var isLong = position.Shares > 0;
            var held = Math.Abs(position.Shares);

            // The tighten branch runs only when there is an existing stop and tighten mode is
            // chosen. It uses _tightenNewStop, keeps the stop's type, size and time in force, and
            // ignores the typed fields.
            if (_stopEditorExisting != null && stopModeTighten.IsChecked == true)
            {
                if (_tightenNewStop == null) { ShowStopEditorMessage("Pick how much to tighten the stop."); return; }
                var stop = _stopEditorExisting;
                decimal price = _tightenNewStop.Value;
                // A stop limit moves both figures by the same distance, not leaving the limit where
                // it was.
                decimal? movedLimit = stop.TradeType == TradeType.StopLimit && stop.LimitPrice != null && stop.StopPrice != null
                    ? stop.LimitPrice.Value + (price - stop.StopPrice.Value) : null;
                var time = string.IsNullOrEmpty(stop.TimeInForce) ? "GTC" : stop.TimeInForce.ToUpperInvariant();
                _robot.ModifyStop(stop, position, stop.TradeType, price, movedLimit, stop.Shares, time);
                _stopEditorRow.WorkingStopPrice = price;
                FinishStopEditor("✓ Stop tightened");
                return;
            }

            // Index 1 in the type box means stop limit; any other selection places a stop market.
            var stopLimit = stopEditorType.SelectedIndex == 1;
            // The time in force is the selected item's text, with DAY when nothing usable is
            // selected.
            var time2 = (stopEditorTif.SelectedItem as ComboBoxItem)?.Content as string ?? "DAY";
            if (!decimal.TryParse(stopEditorStopPrice.Text, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.CurrentCulture, out var stopPrice) || stopPrice <= 0)
            {
                ShowStopEditorMessage("Enter a stop price."); return;
            }
            decimal? limitPrice = null;
            // A limit price is read and required only for a stop limit; a stop market sends null.
            if (stopLimit)
            {
                if (!decimal.TryParse(stopEditorLimitPrice.Text, System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.CurrentCulture, out var lp) || lp <= 0)
                { ShowStopEditorMessage("Enter a limit price for the stop limit."); return; }
                limitPrice = lp;
            }
            // The quantity is capped at the shares held. For example, with 100 held, entering 150
            // is refused with a message.
            if (!decimal.TryParse(stopEditorQty.Text, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.CurrentCulture, out var shares) || shares <= 0)
            { ShowStopEditorMessage("Enter a quantity."); return; }
            if (shares > held) { ShowStopEditorMessage("Quantity is more than the " + held.ToString("N0") + " shares held."); return; }
            // The side check runs only when a last price is known. For a long at $25, a stop at
            // $25.10 is refused; for a short, it must be above $25.
            var last = position.Last;
            if (last > 0 && (isLong ? stopPrice >= last : stopPrice <= last))
            {
                ShowStopEditorMessage("For a " + (isLong ? "long" : "short") + " position the stop goes " + (isLong ? "below" : "above")
                    + " the last price ($" + StopEditorPrice(last) + ").");
                return;
            }
            var type = stopLimit ? TradeType.StopLimit : TradeType.Stop;
            bool modifying = _stopEditorExisting != null;
            // Changing an existing stop's type is allowed only with DAY or GTC; any other time in
            // force is refused with a message.
            if (modifying && type != _stopEditorExisting.TradeType && time2 != "DAY" && time2 != "GTC")
            { ShowStopEditorMessage("Can't change the type of a " + time2 + " stop here - cancel it and place a new one."); return; }

            // An existing stop is modified to the typed type, prices, size and time in force.
            // Otherwise a new stop is placed with them.
            if (modifying)
                _robot.ModifyStop(_stopEditorExisting, position, type, stopPrice, limitPrice, shares, time2);
            else
                _robot.PlaceStop(position, type, stopPrice, limitPrice, shares, time2);
            // The row shows the new stop price straight away, before the editor closes.
            _stopEditorRow.WorkingStopPrice = stopPrice;
            FinishStopEditor(modifying ? "✓ Stop updated" : "✓ Stop placed");
        }
    }
}
