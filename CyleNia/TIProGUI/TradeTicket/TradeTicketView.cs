/*
 * Builds a ticket form in code and trades through the backend it reads from TradingBackend.Current
 * each time the control is loaded. Loaded runs Attach, which hooks the backend's Changed event,
 * fills the accounts, subscribes to the symbol's quote and runs Refresh to show the position and
 * working orders; Unloaded and Dispose run Detach, which undoes all of that. SetSymbol, Send and
 * Cancel all end in Refresh. Quotes come in through the backend's callback and are queued onto the
 * UI thread, where ShowQuote displays them and passes each one on through QuoteReceived, which the
 * time-and-sales drawer listens to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyleNia.TIProData;

namespace CyleNia.TIProGUI.TradeTicket
{
    /// <summary>
    /// The trade ticket: symbol, account, side, shares, market or limit, time in force; the symbol's
    /// quote, position and working orders; Send and Cancel. It trades through TradingBackend.Current.
    /// Built in code in its plainest form.
    /// </summary>
    public class TradeTicketView : UserControl, IDisposable
    {
        /// <summary>Says which exchange a symbol trades on; null until UseAppSymbolInfo.</summary>
        private static Func<string, string> _exchangeOf;

        /// <summary>
        /// Upper casing only changes what is typed; SetSymbol upper-cases again, so a symbol passed
        /// in by a caller is normalized too.
        /// </summary>
        private readonly TextBox _symbol = new TextBox { MinWidth = 80, CharacterCasing = CharacterCasing.Upper };
        private readonly ComboBox _account = new ComboBox { MinWidth = 160 };
        private readonly RadioButton _buy = new RadioButton { Content = "Buy", IsChecked = true, GroupName = "side", Margin = new Thickness(0, 0, 8, 0) };
        private readonly RadioButton _sell = new RadioButton { Content = "Sell", GroupName = "side" };
        /// <summary>
        /// Request parses this with the current culture; text that does not parse gives 0 shares,
        /// which TicketOrderPlanner.Problem refuses.
        /// </summary>
        private readonly TextBox _shares = new TextBox { MinWidth = 60, Text = "100" };
        private readonly RadioButton _market = new RadioButton { Content = "Market", GroupName = "kind", Margin = new Thickness(0, 0, 8, 0) };
        /// <summary>
        /// Limit is the default type, but the limit price stays blank until ShowQuote fills it from
        /// the first quote's last trade.
        /// </summary>
        private readonly RadioButton _limit = new RadioButton { Content = "Limit", IsChecked = true, GroupName = "kind" };
        private readonly TextBox _limitPrice = new TextBox { MinWidth = 60 };
        /// <summary>
        /// Request falls back to "DAY" when nothing is selected.
        /// </summary>
        private readonly ComboBox _tif = new ComboBox { ItemsSource = new[] { "DAY", "GTC" }, SelectedIndex = 0 };
        private readonly CheckBox _prePost = new CheckBox { Content = "Pre/post market" };
        private readonly Button _send = new Button { Content = "Send", Padding = new Thickness(12, 2, 12, 2) };
        private readonly TextBlock _quote = new TextBlock();
        private readonly TextBlock _position = new TextBlock();
        /// <summary>
        /// Extended selection lets one Cancel click take several orders; Refresh stores each
        /// order's id in its item's Tag.
        /// </summary>
        private readonly ListBox _orders = new ListBox { MinHeight = 40, SelectionMode = SelectionMode.Extended };
        private readonly Button _cancel = new Button { Content = "Cancel selected", Padding = new Thickness(8, 2, 8, 2) };
        private readonly TextBlock _status = new TextBlock { TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// Null until Attach finds a backend and again unusable after Detach unhooks it; every
        /// action checks it first.
        /// </summary>
        private ITradingBackend _backend;
        private IDisposable _quoteSubscription;
        /// <summary>
        /// The symbol the live quote subscription is for, so Subscribe does nothing when asked
        /// again for the same symbol.
        /// </summary>
        private string _subscribedSymbol;

        public TradeTicketView()
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(Row("Symbol", _symbol));
            panel.Children.Add(Row("Account", _account));
            panel.Children.Add(Row("Side", Across(_buy, _sell)));
            panel.Children.Add(Row("Shares", _shares));
            panel.Children.Add(Row("Type", Across(_market, _limit)));
            panel.Children.Add(Row("Limit", _limitPrice));
            panel.Children.Add(Row("Time in force", _tif));
            panel.Children.Add(_prePost);
            panel.Children.Add(_send);
            panel.Children.Add(_quote);
            panel.Children.Add(_position);
            panel.Children.Add(_orders);
            panel.Children.Add(_cancel);
            panel.Children.Add(_status);
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            // A typed symbol takes effect only on leaving the box, pressing Return, or Send, which
            // applies it first.
            _symbol.LostFocus += (s, e) => SetSymbol(_symbol.Text);
            _symbol.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) SetSymbol(_symbol.Text); };
            // Position and working orders belong to one account, so changing the account redoes
            // them.
            _account.SelectionChanged += (s, e) => Refresh();
            _send.Click += (s, e) => SendNow();
            _cancel.Click += (s, e) => CancelSelected();
            // The backend is bound on Loaded rather than here, so a ticket created before a
            // backend exists picks it up once shown.
            Loaded += (s, e) => Attach();
            Unloaded += (s, e) => Detach();
        }

        /// <summary>
        /// Has every ticket show the exchange of its symbol from the program's symbol details.
        /// </summary>
        public static void UseAppSymbolInfo()
        {
            // The lookup runs on every quote; with no connection or no cached details it yields
            // null and the quote line shows no exchange.
            _exchangeOf = symbol =>
            {
                SymbolDetailsCacheManager details = ConnectionMaster.First?.SymbolDetailsCacheManager;
                return details?.Request(symbol)?.Exchange;
            };
        }

        /// <summary>Each quote the ticket gets, on the UI thread.</summary>
        public event Action<TicketQuote> QuoteReceived;

        /// <summary>The symbol the ticket trades.</summary>
        public string Symbol { get; private set; } = "";

        /// <summary>The key of the chosen account; null when none.</summary>
        public string AccountKey
        {
            // Null when nothing is selected.
            get { return (_account.SelectedItem as TicketAccount)?.Key; }
        }

        /// <summary>Chooses the account with this key, when the backend has it.</summary>
        public void SetAccount(string key)
        {
            // Matches by key rather than by object, so a selection survives LoadAccounts replacing
            // the list with new items.
            TicketAccount account = _account.Items.OfType<TicketAccount>().FirstOrDefault(a => a.Key == key);
            if (account != null)
                _account.SelectedItem = account;
        }

        /// <summary>Trades another symbol: its quote, position and orders follow.</summary>
        public void SetSymbol(string symbol)
        {
            // For example " aapl " becomes "AAPL"; the box is rewritten even when the symbol is
            // unchanged so it shows the normalized form.
            symbol = (symbol ?? "").Trim().ToUpperInvariant();
            _symbol.Text = symbol;
            if (symbol == Symbol)
                return;
            Symbol = symbol;
            Subscribe();
            Refresh();
        }

        /// <summary>The order the fields describe.</summary>
        public TicketOrderRequest Request()
        {
            decimal shares;
            decimal limit;
            // NumberStyles.Number allows thousands separators, so "1,000" under an en-US culture
            // parses to 1000.
            decimal.TryParse(_shares.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out shares);
            bool isLimit = _limit.IsChecked == true;
            // A market order always gets a null LimitPrice; a limit order gets null when the text
            // does not parse, which Problem reports as a missing limit price.
            return new TicketOrderRequest
            {
                Symbol = Symbol,
                AccountKey = AccountKey,
                Buy = _buy.IsChecked == true,
                Shares = shares,
                Kind = isLimit ? TicketOrderKind.Limit : TicketOrderKind.Market,
                LimitPrice = isLimit && decimal.TryParse(_limitPrice.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out limit) ? limit : (decimal?)null,
                TimeInForce = _tif.SelectedItem as string ?? "DAY",
                PrePost = _prePost.IsChecked == true
            };
        }

        private void SendNow()
        {
            // Applies text still in the box so the order uses it and the quote and lists follow
            // it.
            SetSymbol(_symbol.Text);
            TicketOrderRequest request = Request();
            string problem = TicketOrderPlanner.Problem(request);
            if (problem != null)
            {
                // A refused check sends nothing; the reason is shown in the status line.
                _status.Text = problem;
                return;
            }
            if (_backend == null)
            {
                _status.Text = "No broker connected";
                return;
            }
            // Whether sent or refused, the backend's message is shown; Refresh then lists any new
            // working order.
            TicketSendResult result = _backend.Send(request);
            _status.Text = result.Message;
            Refresh();
        }

        private void CancelSelected()
        {
            if (_backend == null)
                return;
            // Items whose Tag is not a string are skipped; with nothing selected an empty list
            // still goes to the backend.
            List<string> ids = _orders.SelectedItems.OfType<ListBoxItem>().Select(i => i.Tag as string).Where(id => id != null).ToList();
            _backend.Cancel(ids);
            Refresh();
        }

        private void Attach()
        {
            _backend = TradingBackend.Current;
            if (_backend == null)
            {
                _status.Text = "Trading is not available: no broker is loaded.";
                return;
            }
            _backend.Changed += Backend_Changed;
            LoadAccounts();
            // An account already chosen is kept across reloads; otherwise the backend's default is
            // tried, and SetAccount ignores a key it cannot find.
            if (AccountKey == null)
                SetAccount(_backend.DefaultAccountKey);
            Subscribe();
            Refresh();
        }

        private void Detach()
        {
            if (_backend != null)
                _backend.Changed -= Backend_Changed;
            // Clearing the subscribed symbol makes the next Attach subscribe afresh for the same
            // symbol.
            _quoteSubscription?.Dispose();
            _quoteSubscription = null;
            _subscribedSymbol = null;
        }

        private void Backend_Changed()
        {
            // BeginInvoke queues the reload onto the UI thread rather than running it inside the
            // backend's event.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                LoadAccounts();
                Refresh();
            }));
        }

        private void LoadAccounts()
        {
            // The key is taken before the item list is replaced and reapplied afterwards, matched
            // on the new items.
            string key = AccountKey;
            _account.ItemsSource = _backend?.Accounts?.ToList() ?? new List<TicketAccount>();
            if (key != null)
                SetAccount(key);
        }

        private void Subscribe()
        {
            if (_backend == null || Symbol == _subscribedSymbol)
                return;
            _quoteSubscription?.Dispose();
            _quoteSubscription = null;
            _subscribedSymbol = Symbol;
            _quote.Text = "";
            // An empty symbol leaves no subscription and a cleared quote line; each quote is
            // queued to the UI thread before ShowQuote runs.
            if (Symbol.Length > 0)
                _quoteSubscription = _backend.SubscribeQuote(Symbol, q => Dispatcher.BeginInvoke((Action)(() => ShowQuote(q))));
        }

        private void ShowQuote(TicketQuote quote)
        {
            if (quote == null)
                return;
            string exchange = _exchangeOf?.Invoke(Symbol);
            _quote.Text = Symbol + (string.IsNullOrEmpty(exchange) ? "" : " (" + exchange + ")") +
                "  Bid " + quote.Bid.ToString("0.00##", CultureInfo.CurrentCulture) + " x " + quote.BidSize +
                "  Ask " + quote.Ask.ToString("0.00##", CultureInfo.CurrentCulture) + " x " + quote.AskSize +
                "  Last " + quote.Last.ToString("0.00##", CultureInfo.CurrentCulture);
            // Only a blank limit field is filled, and only from a positive last price, so a price
            // the user typed is never overwritten.
            if (string.IsNullOrWhiteSpace(_limitPrice.Text) && quote.Last > 0)
                _limitPrice.Text = quote.Last.ToString("0.00##", CultureInfo.CurrentCulture);
            // Raised after the display is updated, on the UI thread.
            QuoteReceived?.Invoke(quote);
        }

        /// <summary>Shows the position and the working orders of the symbol in the chosen account.</summary>
        private void Refresh()
        {
            // Cleared first so that with no backend or no symbol the ticket shows nothing stale.
            _orders.Items.Clear();
            _position.Text = "";
            if (_backend == null || Symbol.Length == 0)
                return;
            TicketPosition position = _backend.GetPosition(Symbol, AccountKey);
            // Shares of -50 read "Short 50"; the profit is shown in the current culture's currency
            // format.
            _position.Text = position == null ? "No position"
                : (position.Shares > 0 ? "Long " : "Short ") + Math.Abs(position.Shares).ToString("0.####", CultureInfo.CurrentCulture) +
                  " at " + position.AverageCost.ToString("0.00##", CultureInfo.CurrentCulture) +
                  ", today " + position.TodayProfit.ToString("C", CultureInfo.CurrentCulture);
            foreach (TicketWorkingOrder order in _backend.WorkingOrders(Symbol, AccountKey))
            {
                // When both prices are set the limit is shown, not the stop; with neither the
                // order reads as market.
                string price = order.LimitPrice.HasValue ? " limit " + order.LimitPrice.Value.ToString("0.00##", CultureInfo.CurrentCulture)
                    : order.StopPrice.HasValue ? " stop " + order.StopPrice.Value.ToString("0.00##", CultureInfo.CurrentCulture) : " market";
                _orders.Items.Add(new ListBoxItem
                {
                    Content = (order.Buy ? "Buy " : "Sell ") + order.Shares.ToString("0.####", CultureInfo.CurrentCulture) + price +
                        (order.CancelTakesProtective ? " (cancelling also drops " + order.ProtectiveSaid + ")" : ""),
                    Tag = order.OrderId
                });
            }
        }

        /// <summary>
        /// Disposing does the same as unloading: unhooks the backend and ends the quote
        /// subscription.
        /// </summary>
        public void Dispose()
        {
            Detach();
        }

        private static FrameworkElement Row(string label, UIElement field)
        {
            // The label docks left at a fixed 90 units and the field, added last, fills the rest
            // of the row.
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var text = new TextBlock { Text = label, Width = 90, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(text, Dock.Left);
            row.Children.Add(text);
            row.Children.Add(field);
            return row;
        }

        private static FrameworkElement Across(params UIElement[] items)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement item in items)
                panel.Children.Add(item);
            return panel;
        }
    }
}
