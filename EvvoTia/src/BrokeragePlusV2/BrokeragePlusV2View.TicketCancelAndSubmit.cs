/*
 * Handles the order ticket's cancel and submit actions. A caret menu switches between cancelling
 * one order and every order for the symbol, and raising a change on the cancel caption refreshes
 * its bound label. Cancelling normalises the symbol and keeps only open orders that are in scope
 * for the selected account. It adds their bracket orders, asks for confirmation unless auto-send
 * is on, and then cancels. Submitting validates the ticket, converts a dollar amount to shares,
 * checks whether the broker can send, and hands the order to the engine. A sent limit order is
 * recorded as symbol, side and price, and the single-order cancel uses that record to find it
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View : UserControl, INotifyPropertyChanged
    {
        #region order ticket / cancel

        /// <summary>Caption of the cancel button: the single-order mode or "Cancel All &lt;SYM&gt;".</summary>
        public string TicketCancelLabel
        {
            get
            {
                if (!_ticketCancelAllSymbol) return "Cancel Order";
                // The symbol is normalised the same way CancelOrder_Click does it, so the caption
                // names the symbol whose orders will be cancelled.
                return "Cancel All " + (TicketSymbolText ?? "").Trim().ToUpperInvariant();
            }
        }

        /// <summary>Cancels either the last limit order placed from this ticket or every open order for the symbol in the selected account. Unless auto-send is on, the orders are listed in a yes/no confirmation first.</summary>
        private void CancelOrder_Click(object sender, RoutedEventArgs e)
        {
            if (_robot == null) return;
            string symbol = (TicketSymbolText ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(symbol)) { TicketStatus = "Enter a symbol"; return; }
            Account account = TicketAccount?.Model;
            if (!OrderCancelScope.CanIdentify(account)) { TicketStatus = "Select an account"; return; }
            // Both modes start from this account-scoped list of open orders for the symbol.
            List<TradeOrder> quotedOrders = _robot.OpenOrders(symbol).Where(o => OrderCancelScope.InScope(o, account)).ToList();

            List<TradeOrder> orders;
            string confirmTitle;
            // The bracket expansion is filtered by scope again because an attached order may fall
            // outside the account. Distinct lists and counts an order once even when it is reached
            // from several quoted orders.
            if (_ticketCancelAllSymbol)
            {
                // "Cancel All <SYM> Orders" — every open order for this symbol, with its bracket orders.
                orders = quotedOrders
                    .SelectMany(o => _robot.WithBracketOrders(o))
                    .Where(o => OrderCancelScope.InScope(o, account))
                    .Distinct()
                    .ToList();
                confirmTitle = "Cancel All " + symbol + " Orders in " + TicketAccount.ShownName;
            }
            else
            {
                // The tuple is written by SubmitOrder. For example, ("AAPL", true, 150.25) with
                // the ticket on AAPL gives a predicate that matches open buy orders limited at
                // 150.25. For any other symbol the predicate is null.
                var last = _lastTicketLimitOrder;
                TicketCancelChoice.Choice choice = TicketCancelChoice.SingleOrder(
                    quotedOrders,
                    last.HasValue && last.Value.Item1 == symbol
                        ? (Func<TradeOrder, bool>)(o => o.Buy == last.Value.Item2 && o.LimitPrice == last.Value.Item3)
                        : null);
                // The status explains which account holds the order, and nothing is cancelled.
                if (choice.LastOrderIsElsewhere)
                {
                    TicketStatus = "Your last " + symbol + " order is not in " + TicketAccount.ShownName + " - switch to that account to cancel it";
                    return;
                }

                TradeOrder chosen = choice.Order;
                // When no order is chosen the list is empty, so the shared "No open orders"
                // message below is shown.
                orders = chosen == null ? new List<TradeOrder>() : _robot.WithBracketOrders(chosen).Where(o => OrderCancelScope.InScope(o, account)).ToList();
                confirmTitle = "Cancel Order in " + TicketAccount.ShownName;
            }

            if (orders.Count == 0)
            {
                TicketStatus = "No open orders for " + symbol + " in " + TicketAccount.ShownName;
                return;
            }
            if (!TicketAutoSend)
            {
                // Each line shows the limit price if there is one, otherwise the stop, otherwise
                // MKT. For example, a 1000-share buy limited at 150.25 with TicketDecimals 2 reads
                // "Buy 1,000 AAPL @ 150.25".
                string detail = string.Join("\n", orders.Select(o =>
                    (o.Buy ? "Buy " : "Sell ") + o.Shares.ToString("N0") + " " + symbol + " " +
                    (o.LimitPrice.HasValue ? "@ " + o.LimitPrice.Value.ToString("N" + TicketDecimals) :
                     (o.StopPrice.HasValue ? "stop " + o.StopPrice.Value.ToString("N" + TicketDecimals) : "MKT"))));
                string confirmBody = "Cancel " + (orders.Count == 1 ? "this order" : "these " + orders.Count + " orders") + " in " + TicketAccount.ShownName + "?\n\n" + detail;
                // Any answer other than Yes, including closing the box, leaves the orders
                // untouched.
                if (System.Windows.Forms.MessageBox.Show(OwnerWindow, confirmBody, confirmTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes) return;
            }
            _robot.CancelOrders(orders, TradeOrderSource.Robot);
            TicketStatus = "Canceling " + orders.Count + (orders.Count == 1 ? " order" : " orders") + " for " + symbol;
        }

        /// <summary>Opens a menu under the cancel button's caret to choose between cancelling the single order and all orders for the symbol.</summary>
        private void CancelMenuArrow_Click(object sender, RoutedEventArgs e)
        {
            // The menu needs a FrameworkElement as its placement target, so any other sender is
            // ignored.
            if (!(sender is FrameworkElement clicked)) return;
            ContextMenu menu = new ContextMenu { PlacementTarget = clicked, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            string symbolUpper = (TicketSymbolText ?? "").Trim().ToUpperInvariant();
            // The menu is rebuilt on each click, so the checkmarks show the current mode and the
            // second header uses the current symbol.
            MenuItem singleItem = new MenuItem { Header = "Cancel Order", IsCheckable = true, IsChecked = !_ticketCancelAllSymbol };
            singleItem.Click += (s, args) => SetCancelMode(false);
            MenuItem allItem = new MenuItem { Header = "Cancel All " + symbolUpper, IsCheckable = true, IsChecked = _ticketCancelAllSymbol };
            allItem.Click += (s, args) => SetCancelMode(true);
            menu.Items.Add(singleItem);
            menu.Items.Add(allItem);
            menu.IsOpen = true;
        }

        /// <summary>
        /// Stores the mode and raises a change for TicketCancelLabel so the bound caption follows
        /// the mode.
        /// </summary>
        private void SetCancelMode(bool allSymbol)
        {
            _ticketCancelAllSymbol = allSymbol;
            OnPropertyChanged(nameof(TicketCancelLabel));
        }

        // Resolve the current ticket to a share count: shares mode just reads the typed number, dollars mode converts it through the live quote.
        private bool TryResolveShares(out decimal shares)
        {
            shares = 0;
            // Text that does not parse, zero, and negative values all fail before any conversion.
            if (!decimal.TryParse(TicketQuantityText, out decimal raw) || raw <= 0) return false;
            if (TicketSizeMode == OffsetDollars)
            {
                // The cast drops fractional dollars, so 1500.75 is converted as 1500. A missing or
                // non-positive share count fails the resolve.
                decimal? computed = _ticketQuote.SharesFromDollars((int)raw);
                if (!computed.HasValue || computed.Value <= 0) return false;
                shares = computed.Value;
            }
            else shares = raw;
            return true;
        }

        // Builds the order from the ticket and hands it to the engine; a limit order needs a live price.
        private void SubmitOrder(bool isBuy, TradeType tradeType, decimal? price)
        {
            if (_robot == null) return;
            string symbol = (TicketSymbolText ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(symbol)) { TicketStatus = "Enter a symbol"; return; }
            // Only limit orders need a price; market orders pass with none.
            if (tradeType == TradeType.Limit && (!price.HasValue || price.Value <= 0)) { TicketStatus = "No live quote yet for " + symbol; return; }
            if (!TryResolveShares(out decimal shares)) { TicketStatus = "Enter a valid quantity"; return; }
            // The checks run in this order, so a bad quantity is reported before a missing
            // account.
            if (TicketAccount == null) { TicketStatus = "Select an account"; return; }
            OrderEntryModel order = new OrderEntryModel
            {
                Symbol = symbol,
                Buy = isBuy,
                Shares = shares,
                OrderAccount = TicketAccount.Model,
                TimeInForce = BaseTif(TicketTif),
                FillPrePostMarket = WantsPrePost(TicketTif) && tradeType == TradeType.Limit,
                TradeType = tradeType,
                Price = tradeType == TradeType.Limit ? price : (decimal?)null,
                AutoSend = TicketAutoSend,
            };
            // A non-null reason stops the send and is raised through TicketAlert rather than the
            // status line.
            string blocked = _robot.WhyCannotSend(TicketAccount.Model?.Broker);
            if (blocked != null) { TicketAlert((isBuy ? "Buy " : "Sell ") + symbol + " not sent: " + blocked + "."); return; }
            _robot.orderEntry_TradeSubmitted2(order);
            // The order is recorded only after it is submitted, so the single-order cancel can
            // match it by symbol, side and limit price.
            if (tradeType == TradeType.Limit && price.HasValue) { SetTicketLimitPrice(price.Value); _lastTicketLimitOrder = (symbol, isBuy, price.Value); }
            // price.Value is read only for limit orders, which the check above guarantees have a
            // positive price.
            TicketStatus = (isBuy ? "Buy " : "Sell ") + shares.ToString("N0") + " " + symbol + " " + (tradeType == TradeType.Limit ? "@ " + price.Value.ToString("N2") : "MKT") + " → " + TicketAccount.ShownName;
        }
        #endregion
    }
}
