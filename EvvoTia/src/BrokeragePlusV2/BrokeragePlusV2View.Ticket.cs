/*
 * Holds the trade ticket's state as bound properties, and each setter raises a change notification
 * only when the value really changes. The quantity, size mode and account setters also push chart
 * trade defaults to _robot, and the account setter moves _newTicket to the new account. The quote
 * display values are worked out from _ticketQuote and the robot's latest full quote. They do not
 * notify on their own, so RaiseTicketQuoteChanged must be called after the quote changes.
 * SetTicketSymbol is the single path for loading a symbol: the symbol box, links from order and
 * execution rows, and links from other windows all go through it, and BroadcastSymbolLink sends
 * symbols to linked windows.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using CefSharp;
using DalneVia.Clients.MarketData;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.TradeTicket;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2View
    {

        /// <summary>
        /// Typing only changes the text. A quote is attached only when SetTicketSymbol runs, for
        /// example when Return is pressed in the symbol box.
        /// </summary>
        public string TicketSymbolText
        {
            get
            {
                return _ticketSymbolText;
            }
            set
            {
                if (_ticketSymbolText == value) return;
                _ticketSymbolText = value;
                OnPropertyChanged(nameof(TicketSymbolText));
            }
        }

        public string TicketQuantityText
        {
            get
            {
                return _ticketQuantityText;
            }
            set
            {
                if (_ticketQuantityText == value) return;
                _ticketQuantityText = value;
                OnPropertyChanged(nameof(TicketQuantityText));
                // Each quantity edit goes straight through to the chart trade defaults.
                PushChartTradeDefaults();
            }
        }

        public bool TicketIsBuy
        {
            get
            {
                return _ticketIsBuy;
            }
            set
            {
                if (_ticketIsBuy == value) return;
                _ticketIsBuy = value;
                OnPropertyChanged(nameof(TicketIsBuy));
            }
        }

        /// <summary>
        /// Does nothing without a robot. The quantity is copied only when it parses as a positive
        /// decimal, so "", "abc" or "0" leave the robot's last quantity in place; "250" sets it to
        /// 250. The dollars flag is updated every time. The account is copied only when one is set,
        /// so clearing the ticket account does not clear the robot's account.
        /// </summary>
        private void PushChartTradeDefaults()
        {
            if (_robot == null) return;
            if (decimal.TryParse(TicketQuantityText, out var q) && q > 0) _robot.ChartTradeQuantity = q;
            _robot.ChartTradeQuantityIsDollars = TicketSizeMode == OffsetDollars;

            if (TicketAccount != null) _robot.ChartTradeAccount = TicketAccount.Model;
        }

        /// <summary>
        /// With no ticket account, the follow tracker is reset so the next check can pick one. The
        /// callback takes a name from the active pane's accounts and sets it as the ticket account.
        /// It returns false when no account has that name, which leaves the ticket unchanged.
        /// </summary>
        private void FollowViewedAccountWithTicket()
        {
            if (_robot == null || Accounts.Count == 0) return;
            if (TicketAccount == null) _ticketFollow.Reset();
            var grid = ActivePositionsPane();
            if (grid == null) return;
            _ticketFollow.Check(EffectiveAccounts(grid), name =>
            {
                var account = Accounts.FirstOrDefault(a => a.Name == name);
                if (account == null) return false;
                TicketAccount = account;
                return true;
            });
        }

        public AccountRowViewModel TicketAccount
        {
            get { return _ticketAccount; }
            set
            {
                if (_ticketAccount == value) return;
                _ticketAccount = value;
                OnPropertyChanged(nameof(TicketAccount));
                PushChartTradeDefaults();

                // _newTicket is moved only when the new account has a key and that key differs
                // from the ticket's current one. A null account or a null key leaves _newTicket on
                // its old account.
                var key = EngineTradingBackend.KeyOf(value?.Model);
                if (_newTicket != null && key != null && key != _newTicket.AccountKey)
                {
                    _newTicket.SetAccount(key);
                }
                // Rail tiles are restyled on every real change of the account.
                MarkRailTiles();
            }
        }

        public string TicketSizeMode
        {
            get { return _ticketSizeMode; }
            set
            {
                if (_ticketSizeMode == value) return;
                _ticketSizeMode = value;
                OnPropertyChanged(nameof(TicketSizeMode));
                PushChartTradeDefaults();
            }
        }

        public string TicketLimitPriceText
        {
            get
            {
                return _ticketLimitPriceText;
            }
            set
            {
                if (_ticketLimitPriceText == value) return;
                _ticketLimitPriceText = value;
                OnPropertyChanged(nameof(TicketLimitPriceText));
            }
        }

        /// <summary>
        /// Takes the first word of the label, so "GTC Pre" gives "GTC". A null or empty label gives
        /// "DAY".
        /// </summary>
        private static string BaseTif(string label)
        {
            return string.IsNullOrEmpty(label) ? "DAY" : label.Split(' ')[0];
        }
        /// <summary>
        /// True when "Pre" appears anywhere in the label, in any case, so "GTC Pre" and "day pre"
        /// both match. A null label gives false.
        /// </summary>
        private static bool WantsPrePost(string label)
        {
            return label != null && label.IndexOf("Pre", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string TicketTif
        {
            get
            {
                return _ticketTif;
            }
            set
            {
                if (_ticketTif == value) return;
                _ticketTif = value;
                OnPropertyChanged(nameof(TicketTif));
            }
        }

        public bool TicketAutoSend
        {
            get
            {
                return _ticketAutoSend;
            }
            set
            {
                if (_ticketAutoSend == value) return;
                _ticketAutoSend = value;
                OnPropertyChanged(nameof(TicketAutoSend));
            }
        }

        public bool TicketAwaitingLimitPrice
        {
            get
            {
                return _ticketAwaitingLimitPrice;
            }
            set
            {
                if (_ticketAwaitingLimitPrice == value) return;
                _ticketAwaitingLimitPrice = value;
                OnPropertyChanged(nameof(TicketAwaitingLimitPrice));
            }
        }
        public string TicketStatus
        {
            get { return _ticketStatus; }
            set
            {
                if (_ticketStatus == value) return;
                _ticketStatus = value;
                // Any plain assignment clears the error flag, so ordinary status text is shown in
                // the muted style.
                _ticketStatusIsError = false;
                OnPropertyChanged(nameof(TicketStatus));
                ApplyTicketStatusLook();
            }
        }

        /// <summary>
        /// The flag is set after the assignment because the setter clears it. The look is applied
        /// again to show the error style. If the text was already the same, the setter returns
        /// early, but the error style is still applied.
        /// </summary>
        private void TicketAlert(string text)
        {
            TicketStatus = text;
            _ticketStatusIsError = true;
            ApplyTicketStatusLook();
        }

        /// <summary>
        /// Returns early until both template parts exist and a palette is available. The box is
        /// collapsed when the status is blank or whitespace.
        /// </summary>
        private void ApplyTicketStatusLook()
        {
            if (this.ticketStatusBox == null || this.ticketStatus == null) return;
            var palette = ThemePalette.Current;
            if (palette == null) return;

            bool any = !string.IsNullOrWhiteSpace(_ticketStatus);
            this.ticketStatusBox.Visibility = any ? Visibility.Visible : Visibility.Collapsed;

            if (_ticketStatusIsError)
            {
                this.ticketStatusBox.Background = palette["OrderRejectedTileBg"];
                this.ticketStatusBox.BorderBrush = palette["OrderRejectedTileLine"];
                this.ticketStatusBox.Padding = new Thickness(6, 4, 6, 4);
                this.ticketStatus.Foreground = palette["LossBrush"];
                this.ticketStatus.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                this.ticketStatusBox.Background = Brushes.Transparent;
                this.ticketStatusBox.BorderBrush = Brushes.Transparent;
                this.ticketStatusBox.Padding = new Thickness(0);
                this.ticketStatus.Foreground = palette["TextMutedBrush"];
                this.ticketStatus.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Prices with a last trade above 0 and up to 5 get four decimals, and all others get two.
        /// A last of 3.2 shows as "3.2000", and a last of 0 or 12 uses two places.
        /// </summary>
        private int TicketDecimals
        {
            get { return _ticketQuote.Last > 0 && _ticketQuote.Last <= 5 ? 4 : 2; }
        }
        private string TicketPrice(decimal value)
        {
            // The "N" format adds group separators for the current culture; in en-US, 1234.5 with
            // two decimals gives "1,234.50".
            return value.ToString("N" + TicketDecimals);
        }

        /// <summary>
        /// The symbol is trimmed and upper-cased the same way SetTicketSymbol does, so the lookup
        /// matches what was loaded. A null symbol is treated as "".
        /// </summary>
        private TradeQuote TicketFullQuote
            => _robot?.LatestQuote((TicketSymbolText ?? "").Trim().ToUpperInvariant());
        public string TicketBidText => _ticketQuote.Bid > 0 ? TicketPrice(_ticketQuote.Bid) : "—";
        public string TicketAskText => _ticketQuote.Ask > 0 ? TicketPrice(_ticketQuote.Ask) : "—";
        public string TicketLastText => _ticketQuote.Last > 0 ? "$" + TicketPrice(_ticketQuote.Last) : "—";
        /// <summary>
        /// Empty when there is no full quote or no positive previous close. Clicking the change
        /// text switches between percent and dollars. The sign is added by hand to the absolute
        /// value, so -1.234 shows as "-1.23%" and -0.5 as "-$0.50".
        /// </summary>
        public string TicketChangeText
        {
            get
            {
                var q = TicketFullQuote;
                if (q == null || q.PreviousClosePrice <= 0) return "";
                if (!_ticketShowChangeDollars)
                    return (q.PercentChange < 0 ? "-" : "") + Math.Abs(q.PercentChange).ToString("N2") + "%";
                return (q.DollarChange < 0 ? "-$" : "$") + Math.Abs(q.DollarChange).ToString("N2");
            }
        }

        public double TicketChangeValue
        {
            // Gives only the direction: -1 for a loss, 1 for no change or a gain, and 0 when there
            // is no full quote.
            get { var q = TicketFullQuote; return q != null ? (q.DollarChange < 0 ? -1 : 1) : 0; }
        }

        private void TicketChange_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _ticketShowChangeDollars = !_ticketShowChangeDollars;
            OnPropertyChanged(nameof(TicketChangeText));
        }

        /// <summary>
        /// Uses participant sizes from the full quote when there is one, and falls back to the
        /// attached quote's bid and ask sizes otherwise.
        /// </summary>
        private int TicketBidParticipantSize => TicketFullQuote?.BidParticipantSize ?? _ticketQuote.BidSize;
        private int TicketAskParticipantSize => TicketFullQuote?.AskParticipantSize ?? _ticketQuote.AskSize;
        /// <summary>
        /// The bid's share of the combined size, for example 300 against 100 gives 0.75. When both
        /// sizes are 0 it is 0.5, so the two bars are drawn equal.
        /// </summary>
        private double TicketBidShare
        {
            get
            {
                double total = TicketBidParticipantSize + TicketAskParticipantSize;
                return total > 0 ? TicketBidParticipantSize / total : 0.5;
            }
        }
        /// <summary>
        /// The two bar heights always add up to TicketBarMaxHeight.
        /// </summary>
        public double TicketBidBarHeight => TicketBidShare * TicketBarMaxHeight;
        public double TicketAskBarHeight => (1 - TicketBidShare) * TicketBarMaxHeight;
        public string TicketBidCountText { get { var t = TicketFullQuote; return (t?.BidParticipantCount ?? 0).ToString("N0"); } }
        public string TicketAskCountText { get { var t = TicketFullQuote; return (t?.AskParticipantCount ?? 0).ToString("N0"); } }

        /// <summary>
        /// These flags need a positive last, bid and ask. They are true when the last trade is at
        /// or through the bid, or at or through the ask.
        /// </summary>
        public bool TicketLastAtBid => _ticketQuote.Last > 0 && _ticketQuote.Bid > 0 && _ticketQuote.Ask > 0 && _ticketQuote.Last <= _ticketQuote.Bid;
        public bool TicketLastAtAsk => _ticketQuote.Last > 0 && _ticketQuote.Bid > 0 && _ticketQuote.Ask > 0 && _ticketQuote.Last >= _ticketQuote.Ask;
        public string TicketBidSizeText { get { return TicketBidParticipantSize.ToString("N0"); } }
        public string TicketAskSizeText { get { return TicketAskParticipantSize.ToString("N0"); } }

        public string TicketSpreadText
        {
            get
            {
                // An em dash is shown unless both sides are positive. A leading zero is dropped,
                // so a spread of 0.05 shows as ".05", while 1.25 is shown unchanged.
                if (_ticketQuote.Bid <= 0 || _ticketQuote.Ask <= 0) return "—";
                string spread = TicketPrice(_ticketQuote.Ask - _ticketQuote.Bid);
                return spread.StartsWith("0.") ? spread.Substring(1) : spread;
            }
        }

        /// <summary>
        /// Every quote-derived property the view binds to must be listed here, or it will show
        /// stale values after a quote change.
        /// </summary>
        private void RaiseTicketQuoteChanged()
        {
            OnPropertyChanged(nameof(TicketBidText));
            OnPropertyChanged(nameof(TicketAskText));
            OnPropertyChanged(nameof(TicketLastText));
            OnPropertyChanged(nameof(TicketChangeText));
            OnPropertyChanged(nameof(TicketChangeValue));
            OnPropertyChanged(nameof(TicketLastAtBid));
            OnPropertyChanged(nameof(TicketLastAtAsk));
            OnPropertyChanged(nameof(TicketBidSizeText));
            OnPropertyChanged(nameof(TicketAskSizeText));
            OnPropertyChanged(nameof(TicketBidCountText));
            OnPropertyChanged(nameof(TicketAskCountText));
            OnPropertyChanged(nameof(TicketBidBarHeight));
            OnPropertyChanged(nameof(TicketAskBarHeight));
            OnPropertyChanged(nameof(TicketSpreadText));
            OnPropertyChanged(nameof(TicketCancelLabel));
        }
        /// <summary>
        /// Blank symbols, or calls made before the robot exists, are ignored. The symbol is
        /// normalized before the quote is attached.
        /// </summary>
        private void SetTicketSymbol(string symbol, AccountRowViewModel account = null)
        {
            if (string.IsNullOrWhiteSpace(symbol) || _robot == null) return;
            symbol = symbol.Trim().ToUpperInvariant();
            _ticketQuote.Attach(_robot.GetInstrument(symbol, "STK"));
            TicketSymbolText = symbol;

            // A new symbol clears the old limit price, the wait for a limit price and the status,
            // so nothing from the previous symbol carries over.
            TicketLimitPriceText = "";

            TicketAwaitingLimitPrice = false;

            // The account is replaced only when one is passed in, so symbol-only calls keep the
            // current account.
            if (account != null) TicketAccount = account;

            TicketStatus = "";
            RaiseTicketQuoteChanged();
            // Notification happens after the quote is attached, and the follow step runs last with
            // the final symbol and account.
            FollowWithNewTicket(symbol, account);
        }
        private void TicketSymbolBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return) SetTicketSymbol(TicketSymbolText);
        }
        private void TicketSymbolBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the current focus and mouse
            // handling, which would otherwise move the caret and drop the selection.
            this.Dispatcher.BeginInvoke((System.Action)(() => ticketSymbolBox.SelectAll()));
        }
        private bool AnyPositionsGridHasSelection()
        {
            // For a pane with no grid, the null-conditional comparison is false, so that pane
            // counts as having no selection.
            return _extraPositionsPanes.Values.Any(p => p.Grid?.SelectedItems.Count > 0);
        }
        private void SymbolLink_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var dataContext = (sender as System.Windows.FrameworkElement)?.DataContext;
            // The row's DataContext is tried first as an order row and then as an execution row.
            // The account is read from whichever of the two matched.
            var symbol = (dataContext as OrderRowViewModel)?.Symbol
                       ?? (dataContext as ExecutionRowViewModel)?.Symbol;
            if (string.IsNullOrWhiteSpace(symbol)) return;

            var account = (dataContext as OrderRowViewModel)?.Model.Account               ?? (dataContext as ExecutionRowViewModel)?.Model.Account;
            LinkOrderSymbol(symbol, account);
            // Marked handled so the click stops at the symbol link after it has been acted on.
            e.Handled = true;
        }
        private void LinkOrderSymbol(string symbol, Account account)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return;
            // The link runs through FollowCard for the "Orders" card. The ticket is loaded with
            // the matching account, if there is one, and then the symbol is sent to linked windows
            // and focused.
            FollowCard("Orders", symbol, () =>
            {
                SetTicketSymbol(symbol, account == null ? null : Accounts.FirstOrDefault(a => a.Model == account));
                BroadcastSymbolLink(symbol, null);
                FocusSymbol(symbol, account);
            });
        }
        /// <summary>
        /// Returns null when the row or its data is missing. Otherwise it writes trade keys into
        /// the row model's RowData object and returns that same object. The temporary stop-loss
        /// keys are added only when there is both a stop price and an account.
        /// </summary>
        private RowData PositionLinkData(PositionRowViewModel row)
        {
            var data = row?.Model?.RowData;
            if (data == null) return null;
            data.Data["IS_TRADE"] = "1";
            if (!string.IsNullOrEmpty(row.Model.Account?.Name))
                data.Data["Account"] = row.Model.Account.Name;
            var stop = row.MoneyMachineStopPrice;
            if (stop != null && row.Model.Account != null)
            {
                data.Data["TEMPORARY_STOP_LOSS_PRICE"] = (double)stop.Value;
                data.Data["TEMPORARY_STOP_LOSS_ACCOUNT"] = row.Model.Account.Name;
            }
            return data;
        }
        private void BroadcastSymbolLink(string symbol, RowData rowData)
        {
            if (string.IsNullOrWhiteSpace(symbol) || _robot == null) return;
            // Sends only when hosted in a BrokeragePlusV2Window, because the window's link channel
            // is needed. An empty exchange is sent when no symbol details are available.
            if (!(this.HostForm is BrokeragePlusV2Window window)) return;
            var detail = _robot.ConnectionMaster?.SymbolDetailsCacheManager?.Request(symbol);
            string exchange = detail?.Exchange ?? "";
            GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", this.HostForm, rowData, false,
                "", false, window.LinkChannel, GuiEnvironment.GetDockWindowID(this.HostForm));
        }
        /// <summary>
        /// An incoming link loads the symbol without changing the ticket account, and then focuses
        /// it.
        /// </summary>
        public void ReceiveSymbolLink(string symbol, RowData rowData, string sourceWindow)
        {
            SetTicketSymbol(symbol, null);
            FocusLinkedSymbol(symbol);
        }
        public string CurrentLinkedSymbol => TicketSymbolText;
        /// <summary>
        /// Checks the start node itself first, then walks up the visual tree only. Returns null if
        /// no node of type T is found.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject start) where T : DependencyObject
        {
            for (DependencyObject node = start; node != null; node = VisualTreeHelper.GetParent(node))
                if (node is T found) return found;
            return null;
        }
        /// <summary>
        /// A depth-first search in child order that returns the first match. The root itself is
        /// never checked.
        /// </summary>
        private static T FindDescendant<T>(DependencyObject root) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T found) return found;
                var deeper = FindDescendant<T>(child);
                if (deeper != null) return deeper;
            }
            return null;
        }
    }
}
