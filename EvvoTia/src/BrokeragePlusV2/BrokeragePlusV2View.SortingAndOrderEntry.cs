using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        #region Core plugin view behavior

        // ---- Header sort ---------------------------------------------------
        // A double-click on a header sorts by that column (descending); a
        // second double-click on the same column flips it to ascending.

        private void GridColumnHeader_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridColumnHeader header) || header.Column == null)
            {
                return;
            }

            DataGrid owner = FindAncestor<DataGrid>(header);
            if (owner == null)
            {
                return;
            }
            bool isAccountsGrid = owner == accountsGrid;
            ExtraPositionsPane extraPane = isAccountsGrid
                ? null
                : _extraPositionsPanes.Values.FirstOrDefault(p => p.Grid == owner || p.ClosedGrid == owner);
            bool isClosedGrid = extraPane != null && extraPane.ClosedGrid == owner;
            // Only the accounts grid and registered extra panes map columns to properties; any
            // other grid gets a null property and the click falls through unhandled.
            string sortProperty = isAccountsGrid
                ? AccountsSortPropertyFor(header.Column)
                : (extraPane != null && extraPane.SortPropertyByColumn.TryGetValue(header.Column, out string extraProperty) ? extraProperty : null);
            if (string.IsNullOrEmpty(sortProperty))
            {
                return;
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(owner.ItemsSource);
            if (view == null)
            {
                return;
            }

            // First double-click on a column sorts descending; only a second click on the same
            // column, while it is still descending, flips to ascending. Any other state, including
            // an ascending sort on this column, returns to descending.
            ListSortDirection direction = ListSortDirection.Descending;
            if (view.SortDescriptions.Count > 0
                && view.SortDescriptions[0].PropertyName == sortProperty
                && view.SortDescriptions[0].Direction == ListSortDirection.Descending)
            {
                direction = ListSortDirection.Ascending;
            }

            // Drop any leftover sorts first so the header click is the only
            // sort criterion.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(sortProperty, direction));
            }
            EnableLiveSort(view, sortProperty);

            // Scroll back to the top once the re-sorted grid has been laid
            // out. Background priority: the sort's arrange work runs first.
            ScrollViewer sv = FindDescendant<ScrollViewer>(owner);
            if (sv != null)
            {
                Dispatcher.BeginInvoke((Action)(() => sv.ScrollToTop()),
                    System.Windows.Threading.DispatcherPriority.Background);
            }

            if (isAccountsGrid)
            {
                _accountsSortColumn = header.Column;
                _accountsSortDirection = direction;
                UpdateAccountsSortIndicators();
            }
            else if (isClosedGrid)
            {
                extraPane.ClosedSortColumn = header.Column;
                extraPane.ClosedSortDirection = direction;
                UpdateExtraPositionsSortIndicators(extraPane);
                // The closed lane has its own view: the sort has to travel to
                // it too.
                SyncViewRows(extraPane);
            }
            else if (extraPane != null)
            {
                extraPane.SortColumn = header.Column;
                extraPane.SortDirection = direction;
                UpdateExtraPositionsSortIndicators(extraPane);
                // Replays the pane's recorded sort onto its view.
                SyncViewRows(extraPane);

                // Only the open-positions lane persists its sort. Accounts and closed-lane sorts
                // last for the session only.
                BrokeragePlusV2Settings.Instance.PositionsSortProperty = sortProperty;
                BrokeragePlusV2Settings.Instance.PositionsSortDirection = direction.ToString();
                BrokeragePlusV2Settings.Instance.Save();
            }

            // Set only when a sort was applied; the early returns leave the event for other
            // handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Re-writes every extra positions grid's header with its base caption and the live
        /// ▲/▼ on the sorted column - same convention as UpdateAccountsSortIndicators.
        /// </summary>
        private void UpdateExtraPositionsSortIndicators(ExtraPositionsPane pane)
        {
            {
                // Base captions come from the stored map so the arrow is never appended twice; a
                // column missing from the map falls back to its current header, which may already
                // carry an arrow.
                foreach (DataGridColumn column in pane.Grid.Columns)
                {
                    string baseText = pane.BaseHeaderByColumn.TryGetValue(column, out string stored)
                        ? stored
                        : column.Header as string ?? string.Empty;
                    string text = baseText;
                    if (column == pane.SortColumn)
                    {
                        // A non-breaking space keeps the arrow on the same line as the caption
                        // when the header wraps.
                        text += pane.SortDirection == ListSortDirection.Ascending ? "\u00a0▲" : "\u00a0▼";
                    }

                    column.Header = text;
                }
            }

            // A pane without a closed lane only has its open grid re-labelled.
            if (pane.ClosedGrid == null)
            {
                return;
            }

            foreach (DataGridColumn column in pane.ClosedGrid.Columns)
            {
                string baseText = pane.ClosedBaseHeaderByColumn.TryGetValue(column, out string stored)
                    ? stored
                    : column.Header as string ?? string.Empty;
                string text = baseText;
                if (column == pane.ClosedSortColumn)
                {
                    text += pane.ClosedSortDirection == ListSortDirection.Ascending ? "\u00a0▲" : "\u00a0▼";
                }

                column.Header = text;
            }
        }

        /// <summary>
        /// Re-writes the Accounts grid's headers with the live ▲/▼ on the
        /// sorted column. Base captions come from AccountsHeaderLabels so the
        /// label text never compounds.
        /// </summary>
        private void UpdateAccountsSortIndicators()
        {
            for (int i = 0; i < accountsGrid.Columns.Count; i++)
            {
                DataGridColumn column = accountsGrid.Columns[i];
                // Columns past the label table keep their current header text as the base.
                string baseText = i < AccountsHeaderLabels.Length
                    ? AccountsHeaderLabels[i]
                    : column.Header as string ?? string.Empty;
                string text = baseText;
                if (column == _accountsSortColumn)
                {
                    text += _accountsSortDirection == ListSortDirection.Ascending ? "\u00a0▲" : "\u00a0▼";
                }

                column.Header = text;
            }
        }

        /// <summary>
        /// Maps an accounts-grid column to its account property. Returns
        /// null for columns without a sortable property - those headers
        /// do nothing on double-click.
        /// </summary>
        private string AccountsSortPropertyFor(DataGridColumn column)
        {
            if (column == colAcctName) return "Name";
            if (column == colAcctValue) return "AccountValue";
            if (column == colAcctBuyingPower) return "BuyingPower";
            if (column == colAcctAvailableFunds) return "AvailableFunds";
            if (column == colAcctUnrealized) return "UnrealizedProfit";
            if (column == colAcctRealized) return "RealizedProfit";
            if (column == colAcctStatus) return "IsConnected";
            return null;
        }

        #endregion
        #region Order ticket behavior and QuadaRo-style order entry

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            TicketIsBuy = true;
        }

        private void SellButton_Click(object sender, RoutedEventArgs e)
        {
            TicketIsBuy = false;
        }

        private void SellBid_Click(object sender, RoutedEventArgs e)
        {
            SubmitOrder(false, TradeType.Limit, _ticketQuote.Bid);
        }

        private void BuyAsk_Click(object sender, RoutedEventArgs e)
        {
            SubmitOrder(true, TradeType.Limit, _ticketQuote.Ask);
        }

        /// <summary>
        /// The button names are the reverse of what they do: "join bid" buys, "join ask" sells,
        /// both as limits at that quote.
        /// </summary>
        private void JoinBid_Click(object sender, RoutedEventArgs e)
        {
            // QuadaRo's "bid" join: BUY at the Bid.
            SubmitOrder(true, TradeType.Limit, _ticketQuote.Bid);
        }

        private void JoinAsk_Click(object sender, RoutedEventArgs e)
        {
            // QuadaRo's "ask" join: SELL at the Ask.
            SubmitOrder(false, TradeType.Limit, _ticketQuote.Ask);
        }

        private void SellMarket_Click(object sender, RoutedEventArgs e)
        {
            SubmitOrder(false, TradeType.Market, null);
        }

        private void BuyMarket_Click(object sender, RoutedEventArgs e)
        {
            SubmitOrder(true, TradeType.Market, null);
        }

        private void LimitOrder_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the limit-price entry; closing it also clears the typed price.
            bool open = !TicketAwaitingLimitPrice;
            TicketAwaitingLimitPrice = open;
            if (!open)
            {
                TicketLimitPriceText = "";
                return;
            }

            // Pre-filled from the last price only when one exists; otherwise the box stays as it
            // was.
            if (_ticketQuote.Last > 0m)
            {
                SetTicketLimitPrice(_ticketQuote.Last);
            }
            // Focus waits for Loaded priority so the box is visible and can take focus.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ticketLimitPriceBox.Focus();
                ticketLimitPriceBox.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void SetTicketLimitPrice(decimal price)
        {
            // Zero or negative prices, such as a missing quote, leave the box unchanged.
            if (price <= 0m)
            {
                return;
            }
            TicketLimitPriceText = TicketPrice(price);
        }

        private void TicketBidChip_Click(object sender, MouseButtonEventArgs e)
        {
            SetTicketLimitPrice(_ticketQuote.Bid);
        }

        private void TicketAskChip_Click(object sender, MouseButtonEventArgs e)
        {
            SetTicketLimitPrice(_ticketQuote.Ask);
        }

        private void LimitPriceStep_Click(object sender, RoutedEventArgs e)
        {
            // ± one tick at the ticket's own precision (.0001 when it shows
            // four decimals). Steps from the box's value, or the last price
            // when the box is empty or not a price.
            decimal step = TicketDecimals == 4 ? 0.0001m : 0.01m;
            // Uses the current culture's number format. A box holding zero or junk steps from the
            // last price instead.
            if (!decimal.TryParse(TicketLimitPriceText, out decimal current) || current <= 0m)
            {
                current = _ticketQuote.Last;
            }
            bool down = (sender as FrameworkElement)?.Tag as string == "down";
            // Clamped to one tick so stepping down never reaches zero; for example 0.01 minus 0.01
            // stays at 0.01. With no last price either, a step down gives one tick.
            SetTicketLimitPrice(Math.Max((down ? current - step : current + step), step));
        }

        private void SubmitLimitOrder_Click(object sender, RoutedEventArgs e)
        {
            // Zero or negative limits are refused here rather than sent.
            if (!decimal.TryParse(TicketLimitPriceText, out decimal limit) || limit <= 0m)
            {
                TicketStatus = "Enter a limit price";
                return;
            }
            SubmitOrder(TicketIsBuy, TradeType.Limit, limit);
        }

        private void QuickQuantity_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement button) || !(button.Tag is string quantity))
            {
                return;
            }

            // The tag text is copied as is; the buttons' tags are expected to hold the quantity.
            TicketQuantityText = quantity;
        }

        private void StopCell_Click(object sender, MouseButtonEventArgs e)
        {
            // Closed positions get no stop editor.
            var row = (sender as FrameworkElement)?.DataContext as PositionRowViewModel;
            if (row == null || !row.IsOpen)
            {
                return;
            }

            // Open the editor as the router finishes this click, so the click
            // itself does not land in the freshly opened editor.
            var anchor = (FrameworkElement)sender;
            Dispatcher.BeginInvoke((Action)(() => OpenStopEditor(row, anchor)),
                System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// A stop price as text: up to four decimals for prices of $5 and
        /// under, two above.
        /// </summary>
        private string StopEditorPrice(decimal value)
        {
            // For example 3.5 shows as "3.50" and 3.1234 as "3.1234"; 12.345 shows as "12.35".
            // Zero and negatives use two decimals.
            return value.ToString(value > 0m && value <= 5m ? "0.00##" : "0.00");
        }

        private void OpenStopEditor(PositionRowViewModel row, FrameworkElement anchor)
        {
            // A flat position has no side to protect, so there is nothing to edit.
            if (_robot == null || row == null || row.Model.Shares == 0m)
            {
                return;
            }

            // Re-opening for this row while its own save is still on the wire
            // must not read as "the trader closed it".
            _stopEditorCloseTimer?.Stop();
            _stopEditorFinishing = false;

            _stopEditorRow = row;
            // All working stops for the position; the first is the one edited.
            var working = _robot.WorkingStops(row.Model);
            _stopEditorExisting = working.FirstOrDefault();

            // The sign of Shares is the side: positive is long, negative is short.
            bool isLong = row.Model.Shares > 0m;
            decimal shares = Math.Abs(row.Model.Shares);
            decimal last = row.Model.Last;
            stopEditorTitle.Text = (_stopEditorExisting != null ? "Manage stop · " : "Add stop · ") + row.Symbol;
            stopEditorPosition.Text = row.ShownAccountName + " · " + (isLong ? "Long " : "Short ") + shares.ToString("N0");
            // Nothing is drawn when the price is absent.
            stopEditorLast.Text = last > 0m ? "Last $" + StopEditorPrice(last) : "";

            stopEditorExisting.Visibility = _stopEditorExisting != null
                ? Visibility.Visible : Visibility.Collapsed;

            // With no working stop of our own, a stop held by TIGmo is shown
            // instead; a working stop always takes precedence.
            bool tigmo = _stopEditorExisting == null && row.MoneyMachineStopPrice.HasValue;
            stopEditorTimo.Visibility = tigmo ? Visibility.Visible : Visibility.Collapsed;
            if (tigmo)
            {
                stopEditorTitle.Text = "TIGmo's stop · " + row.Symbol;
                stopEditorTimoText.Text = "TIGmo is holding a stop at $" + StopEditorPrice(row.MoneyMachineStopPrice.Value)
                    + " - nothing is at the broker. Cancel it and the trade is yours: no stop, and TIGmo won't sell any of it.";
            }

            // Every open starts in edit mode, whatever mode was used last.
            stopModeEdit.IsChecked = true;

            if (_stopEditorExisting != null)
            {
                var working2 = _stopEditorExisting;
                stopEditorExistingText.Text = "Working stop: $"
                    + StopEditorPrice(working2.StopPrice ?? 0m)
                    + (working2.TradeType == TradeType.StopLimit && working2.LimitPrice.HasValue
                        ? " limit $" + StopEditorPrice(working2.LimitPrice.Value) : "")
                    + " · " + working2.Shares.ToString("N0")
                    + " shares · " + (string.IsNullOrEmpty(working2.TimeInForce) ? "GTC" : working2.TimeInForce.ToUpperInvariant())
                    + (working.Count > 1 ? "  (+" + (working.Count - 1) + " more)" : "");
                // Index 1 is stop-limit, 0 is stop-market; StopEditorType_SelectionChanged reads
                // the same indices.
                stopEditorType.SelectedIndex = working2.TradeType == TradeType.StopLimit ? 1 : 0;
                stopEditorStopPrice.Text = working2.StopPrice.HasValue
                    ? StopEditorPrice(working2.StopPrice.Value) : "";
                stopEditorLimitPrice.Text = working2.LimitPrice.HasValue
                    ? StopEditorPrice(working2.LimitPrice.Value) : "";
                // A stop's own size pre-fills the quantity, which can differ from the position
                // size.
                stopEditorQty.Text = working2.Shares.ToString("0");
                SetStopEditorTifChoices(working2.TimeInForce);
            }
            else
            {
                stopEditorType.SelectedIndex = 0;
                stopEditorStopPrice.Text = "";
                stopEditorLimitPrice.Text = "";
                stopEditorQty.Text = shares.ToString("0");
                // A fresh stop defaults to DAY.
                SetStopEditorTifChoices("DAY");
            }
            stopEditorSmartText.Text = MmStopSmart;
            stopEditorSmartButton.IsEnabled = true;

            stopEditorSubmitText.Text = _stopEditorExisting != null ? "Update stop" : "Place stop";
            // Tighten defaults to 50%; a choice left over from an earlier
            // open would tighten the wrong amount on Enter.
            stopTighten50.IsChecked = true;
            stopTightenCustomPct.Text = "";
            stopTightenCustomRow.Visibility = Visibility.Collapsed;
            // Called with nulls to apply the mode's panel visibility now; the handler ignores its
            // arguments.
            StopMode_Click(null, null);
            ShowStopEditorMessage(null);

            stopEditorPopup.PlacementTarget = anchor;
            stopEditorPopup.IsOpen = true;
            // Focus waits for Loaded priority because the popup's content has just been opened.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                stopEditorStopPrice.Focus();
                stopEditorStopPrice.SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Fills the TIF box with DAY and GTC, then any other value the stop
        /// rode in on, and selects the current one (GTC when none is given).
        /// </summary>
        private void SetStopEditorTifChoices(string current)
        {
            string live = string.IsNullOrEmpty(current) ? "GTC" : current.ToUpperInvariant();
            stopEditorTif.Items.Clear();
            // An unusual TIF from the broker, such as one outside DAY and GTC, is added as a third
            // choice so it can stay selected.
            foreach (string tif in new[] { "DAY", "GTC" }.Concat(live == "DAY" || live == "GTC" ? Array.Empty<string>() : new[] { live }))
            {
                stopEditorTif.Items.Add(new ComboBoxItem { Content = tif, IsSelected = tif == live });
            }
        }

        /// <summary>
        /// Sets the editor's one status line and shows it. A null or empty
        /// string hides the line.
        /// </summary>
        private void ShowStopEditorMessage(string text)
        {
            stopEditorMessage.Text = text ?? "";
            stopEditorMessage.Visibility = string.IsNullOrEmpty(text)
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private void StopEditorClose_Click(object sender, RoutedEventArgs e)
        {
            stopEditorPopup.IsOpen = false;
        }

        private void StopEditorSmart_Click(object sender, RoutedEventArgs e)
        {
            var row = _stopEditorRow;
            if (row == null || row.Model.Shares == 0m)
            {
                return;
            }
            decimal last = row.Model.Last;
            if (last <= 0m)
            {
                ShowStopEditorMessage("No last price for " + row.Symbol + " - nothing to measure a stop from.");
                return;
            }

            // The button stays disabled until the answer arrives, so only one request is in flight
            // at a time.
            stopEditorSmartButton.IsEnabled = false;
            stopEditorSmartText.Text = "Asking…";
            ShowStopEditorMessage(null);

            bool isLong = row.Model.Shares > 0m;
            // The callback also runs when the editor is closed or moved to another row; it always
            // re-enables the button first.
            SmartStopLookup.Fetch(Dispatcher, new[] { row.Symbol }, answers =>
            {
                stopEditorSmartButton.IsEnabled = true;
                stopEditorSmartText.Text = MmStopSmart;
                // Only if this is still the editor's row - the trader may have
                // moved on to another name.
                if (_stopEditorRow != row || !stopEditorPopup.IsOpen)
                {
                    return;
                }
                if (!answers.TryGetValue(row.Symbol, out double d) || d <= 0d)
                {
                    ShowStopEditorMessage("Smart Stop has no value for " + row.Symbol + " - enter a price, or use a percentage.");
                    return;
                }
                // The price is measured from the last price captured before the request, not from
                // the price when the answer arrives.
                decimal? price = SmartStopLookup.StopPriceFor(isLong, last, d);
                if (!price.HasValue)
                {
                    ShowStopEditorMessage("Smart Stop's $" + d.ToString("0.00") + " would put the stop at or through zero.");
                    return;
                }
                // Rounded away from the market, so the stop never lands closer than the Smart Stop
                // distance.
                stopEditorStopPrice.Text = StopEditorPrice(RoundStopToTick(isLong, price.Value, last));
                ShowStopEditorMessage("Smart Stop: $" + d.ToString("0.00") + " from $" + StopEditorPrice(last) + ".");
            }, 6d);
        }

        /// <summary>
        /// Works a maximum dollar loss back into a stop price: risk / shares
        /// a share from the last price, below it for a long and above it for
        /// a short.
        /// </summary>
        private void StopEditorRisk_Click(object sender, RoutedEventArgs e)
        {
            if (_stopEditorRow == null || _stopEditorRow.Model.Shares == 0m)
            {
                return;
            }
            // A leading "$" is tolerated; the amount parses with the current culture.
            if (!decimal.TryParse((stopEditorRiskAmount.Text ?? "").Trim().TrimStart('$'),
                NumberStyles.Number, CultureInfo.CurrentCulture, out decimal risk) || risk <= 0m)
            {
                ShowStopEditorMessage("Enter how much you are willing to lose, in dollars.");
                return;
            }
            // The quantity box's value when it holds one, else the whole
            // position.
            if (!decimal.TryParse(stopEditorQty.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal shares) || shares <= 0m)
            {
                shares = Math.Abs(_stopEditorRow.Model.Shares);
            }

            Position model = _stopEditorRow.Model;
            bool isLong = model.Shares > 0m;
            decimal last = model.Last;
            if (last <= 0m)
            {
                ShowStopEditorMessage("No price for " + _stopEditorRow.Symbol + " - nothing to measure a loss against.");
                return;
            }

            // For example a $500 risk over 1,000 shares long at $20.00 gives $0.50 a share, so the
            // stop is $19.50.
            decimal price = RiskStop(isLong, last, shares, risk);
            if (price <= 0m)
            {
                ShowStopEditorMessage("$" + risk.ToString("N0") + " over " + shares.ToString("N0") + " shares puts the stop at or through zero.");
                return;
            }
            // Rounding away from the market can only widen the loss by under a tick a share, never
            // narrow it.
            price = RoundStopToTick(isLong, price, last);
            // A stop on the wrong side of the market is an order that fires
            // the moment it is placed: refuse, do not type nonsense back.
            if (isLong ? price >= last : price <= last)
            {
                ShowStopEditorMessage("$" + risk.ToString("N0") + " over " + shares.ToString("N0") + " shares is less than a tick a share - too close to " + StopEditorPrice(last) + " to place.");
                return;
            }
            stopEditorStopPrice.Text = StopEditorPrice(price);
            ShowStopEditorMessage("$" + risk.ToString("N0") + " over " + shares.ToString("N0") + " shares is $"
                + (risk / shares).ToString("0.00##") + " a share from $" + StopEditorPrice(last)
                + ". A stop triggers here; it does not promise this fill.");
        }

        /// <summary>
        /// The stop price that loses exactly `risk` on `shares` if it is
        /// taken: `risk / shares` away from `from`, the stop on the far side
        /// of the trade. 0 when there is nothing to measure against.
        /// </summary>
        private static decimal RiskStop(bool isLong, decimal from, decimal shares, decimal risk)
        {
            if (shares <= 0m || from <= 0m || risk <= 0m)
            {
                return 0m;
            }
            // Shares is positive here, so the division cannot fail.
            decimal perShare = risk / shares;
            return isLong ? from - perShare : from + perShare;
        }

        /// <summary>
        /// Rounds a stop price to the tick, away from the market (down for a
        /// long, up for a short). The tick is $0.0001 for prices of $5 and
        /// under and $0.01 above.
        /// </summary>
        private static decimal RoundStopToTick(bool isLong, decimal price, decimal last)
        {
            // The tick follows the last price, not the stop price, so a $5.20 stock with a stop
            // below $5 still rounds to cents.
            decimal tick = last > 0m && last <= 5m ? 0.0001m : 0.01m;
            // For example a long at $19.5067 floors to $19.50, and a short at $20.123 ceils to
            // $20.13.
            return isLong ? Math.Floor(price * (1m / tick)) / (1m / tick)
                          : Math.Ceiling(price * (1m / tick)) / (1m / tick);
        }

        private void StopEditorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can fire while the XAML is still loading, before the limit row exists.
            if (stopEditorLimitRow != null)
            {
                stopEditorLimitRow.Visibility = stopEditorType.SelectedIndex == 1
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Mode: the edit mode shows the price fields, "Tighten" shows the
        // percentage choices and the preview.
        private void StopMode_Click(object sender, RoutedEventArgs e)
        {
            // Tighten mode needs a working stop; without one the price fields show even if the
            // Tighten radio is checked.
            bool tighten = stopModeTighten.IsChecked == true && _stopEditorExisting != null;
            stopEditorTightenPanel.Visibility = tighten ? Visibility.Visible : Visibility.Collapsed;
            stopEditorFields.Visibility = tighten ? Visibility.Collapsed : Visibility.Visible;
            ShowStopEditorMessage(null);
            if (tighten)
            {
                UpdateTightenPreview(resnapshotLast: true);
            }
        }

        // The custom box only shows, and gets focus, when its radio is the
        // one picked.
        private void StopTightenPct_Click(object sender, RoutedEventArgs e)
        {
            bool custom = stopTightenCustom.IsChecked == true;
            stopTightenCustomRow.Visibility = custom ? Visibility.Visible : Visibility.Collapsed;
            UpdateTightenPreview(resnapshotLast: true);
            if (custom)
            {
                stopTightenCustomPct.Focus();
                stopTightenCustomPct.SelectAll();
            }
        }

        private void StopTightenCustomPct_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (stopTightenCustom?.IsChecked == true)
            {
                UpdateTightenPreview(resnapshotLast: true);
            }
        }

        /// <summary>
        /// The picked percentage, or null when the custom box holds nothing
        /// usable.
        /// </summary>
        private decimal? TightenPercent()
        {
            const int p25 = 25;
            // The 50% choice takes its value from MomentumNotesHeldCap rather than a literal.
            int p50 = MomentumNotesHeldCap;
            const int p75 = 75;
            if (stopTighten25.IsChecked == true) return p25;
            if (stopTighten50.IsChecked == true) return p50;
            if (stopTighten75.IsChecked == true) return p75;
            // Custom values must be strictly between 0 and 100; a trailing "%" is allowed.
            if (decimal.TryParse((stopTightenCustomPct.Text ?? "").Trim().TrimEnd('%'), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal pct)
                && pct > 0m && pct < 100m)
            {
                return pct;
            }
            return null;
        }

        private void UpdateTightenPreview(bool resnapshotLast)
        {
            // Cleared first so a stale preview can never be submitted when this returns early.
            _tightenNewStop = null;
            if (_stopEditorRow == null || _stopEditorExisting == null || !_stopEditorExisting.StopPrice.HasValue)
            {
                return;
            }
            Position model = _stopEditorRow.Model;
            bool isLong = model.Shares > 0m;
            decimal current = _stopEditorExisting.StopPrice.Value;
            // Take a fresh price snapshot when asked to, or when there is none
            // yet, so the number holds still while the trader is reading it.
            if (resnapshotLast || _tightenLast <= 0m)
            {
                _tightenLast = model.Last;
            }

            stopTightenCurrent.Text = "$" + StopEditorPrice(current);
            TradeOrder working = _stopEditorExisting;
            stopTightenSummary.Text = working.Shares.ToString("N0") + " shares · "
                + (working.TradeType == TradeType.StopLimit ? "Stop limit" : "Stop market")
                + " · " + (string.IsNullOrEmpty(working.TimeInForce) ? "GTC" : working.TimeInForce.ToUpperInvariant());

            decimal? pct = TightenPercent();
            decimal cushion = isLong ? _tightenLast - current : current - _tightenLast;
            // No usable pick, no price, or no distance left: the preview shows a dash and there is
            // nothing to submit.
            if (!pct.HasValue || _tightenLast <= 0m || cushion <= 0m)
            {
                stopTightenNew.Text = "—";
                // The warning appears only when there is a price and the market has reached the
                // stop; a bad pick just shows the dash.
                if (_tightenLast > 0m && cushion <= 0m)
                {
                    ShowStopEditorMessage("The market is already at or through the stop - there's no distance to tighten.");
                }
                return;
            }

            decimal? tightened = TightenedStop(isLong, current, _tightenLast, pct.Value);
            if (!tightened.HasValue)
            {
                // A pick this small does not move the stop a whole tick; say so
                // rather than silently changing nothing.
                stopTightenNew.Text = "—";
                ShowStopEditorMessage("That percentage doesn't move the stop by a whole tick.");
                return;
            }
            _tightenNewStop = tightened;
            stopTightenNew.Text = "$" + StopEditorPrice(tightened.Value);
            ShowStopEditorMessage(null);
        }

        /// <summary>
        /// A working stop pulled toward the market by <paramref name="pct"/>
        /// percent of the distance between it and <paramref name="last"/>,
        /// rounded to the tick away from the market. The tick is $0.0001 for
        /// prices of $5 and under and $0.01 above. Null when the market is
        /// already at or past the stop, or the pick is too small to clear a
        /// tick.
        /// </summary>
        private static decimal? TightenedStop(bool isLong, decimal current, decimal last, decimal pct)
        {
            // Cushion is the distance from the stop to the market on the protected side; zero or
            // less means the market is at or past the stop.
            decimal cushion = isLong ? last - current : current - last;
            if (last <= 0m || cushion <= 0m || pct <= 0m)
            {
                return null;
            }
            // The same tick rule as RoundStopToTick: 10000 steps to the dollar at $5 and under,
            // 100 above.
            decimal scale = last <= 5m ? 10000m : 100m;
            decimal moved = cushion * pct / 100m;
            // For example a long stop at $19.00 with last $20.00 at 50% moves $0.50 to $19.50; at
            // 0.4% it moves $0.004, floors back to $19.00 and returns null.
            decimal price = isLong
                ? Math.Floor((current + moved) * scale) / scale
                : Math.Ceiling((current - moved) * scale) / scale;
            return price == current ? (decimal?)null : price;
        }

        // Stop sheet for several selected positions at once.
        private void OpenBulkStopEditor(List<PositionRowViewModel> rows, FrameworkElement anchor)
        {
            if (_robot == null)
            {
                return;
            }
            _stopBulkCloseTimer?.Stop();
            _stopBulkFinishing = false;

            // Closed rows are dropped. Each entry keeps all of its working stops; the Stop it
            // reports is read below.
            _bulkStops = rows
                .Where(r => r.IsOpen)
                .Select(r => new BulkStopEntry { Row = r, Stops = _robot.WorkingStops(r.Model) })
                .ToList();
            // Rows with no stop count as skipped only for tightening; Add mode can still act on
            // them.
            int withStop = _bulkStops.Count(b => b.Stop != null);
            int withoutStop = _bulkStops.Count - withStop;

            stopBulkTitle.Text = "Manage stops · " + _bulkStops.Count + " selected";
            stopBulkSubtitle.Text = withStop + " with stops"
                + (withoutStop > 0 ? " · " + withoutStop + " without (skipped)" : "");

            // Every open starts from the defaults: tighten by 50%, add by
            // percentage, risk per position, no replacing.
            stopBulk50.IsChecked = true;
            stopBulkCustomPct.Text = "";
            stopBulkCustomRow.Visibility = Visibility.Collapsed;
            stopBulkAddCustomPct.Text = "";
            stopBulkAddCustomRow.Visibility = Visibility.Collapsed;
            stopBulkRiskAmount.Text = "";
            stopBulkRiskRow.Visibility = Visibility.Collapsed;
            stopBulkAddPercent.IsChecked = true;
            stopBulkRiskEach.IsChecked = true;
            stopBulkAddReplace.IsChecked = false;
            // Smart Stop answers from an earlier open are dropped so they cannot be applied to a
            // new selection.
            _bulkSmartStops.Clear();
            _bulkSmartAsked = false;
            _bulkSmartPending = false;

            // Nothing to tighten on a selection with no stops at all: open on
            // "Add stop" rather than on a mode with nothing to preview.
            if (withStop == 0 && withoutStop > 0)
            {
                stopBulkModeAdd.IsChecked = true;
            }
            else
            {
                stopBulkModeTighten.IsChecked = true;
            }
            // Called with nulls to apply the chosen mode's panels and preview.
            StopBulkMode_Click(null, null);

            stopBulkPopup.PlacementTarget = anchor;
            stopBulkPopup.IsOpen = true;
        }

        private bool BulkAddMode => stopBulkModeAdd?.IsChecked == true;
        private bool BulkAddSmart => stopBulkAddSmart?.IsChecked == true;
        private bool BulkAddRisk => stopBulkAddRisk?.IsChecked == true;
        private bool BulkAddReplace => stopBulkAddReplace?.IsChecked == true;
        private void StopBulkAddReplace_Click(object sender, RoutedEventArgs e)
        {
            UpdateBulkPreview();
        }

        /// <summary>
        /// The dollar amount the trader is willing to lose, or null while the
        /// box holds nothing usable.
        /// </summary>
        private decimal? BulkRiskAmount()
        {
            // A leading "$" is allowed; zero, negative or unparsable amounts give null.
            if (decimal.TryParse((stopBulkRiskAmount.Text ?? "").Trim().TrimStart('$'),
                NumberStyles.Number, CultureInfo.CurrentCulture, out decimal v) && v > 0m)
            {
                return v;
            }
            return null;
        }

        /// <summary>
        /// One row's dollar risk: the same amount on every row when the risk
        /// is per position, or the row's share of the total when the risk is
        /// for the whole selection.
        /// </summary>
        private decimal BulkRiskFor(BulkStopEntry b, decimal risk)
        {
            // Anything other than "total" being checked, including a missing control, means the
            // same risk on every row.
            if (stopBulkRiskTotal?.IsChecked != true)
            {
                return risk;
            }
            // Split by each row's value at its own last price, summed over
            // exactly the rows that would act. Returns 0 when there is no
            // value to split by.
            decimal book = _bulkStops
                .Where(x => BulkWillAct(x))
                .Sum(x => Math.Abs(x.Row.Model.Shares) * x.Last);
            decimal rowValue = Math.Abs(b.Row.Model.Shares) * b.Last;
            return book > 0m && rowValue > 0m ? risk * rowValue / book : 0m;
        }

        /// <summary>
        /// The rows that get an order at all. Priceless and share-less rows
        /// are skipped outright, and so is any row that already has a stop
        /// while "Replace" is unticked.
        /// </summary>
        private bool BulkWillAct(BulkStopEntry b)
        {
            // A row that already has a stop acts only when Replace is ticked.
            return b != null && b.Row.Model.Shares != 0m && b.Last > 0m
                && (b.Stop == null || BulkAddReplace);
        }
        #endregion
    }
}
