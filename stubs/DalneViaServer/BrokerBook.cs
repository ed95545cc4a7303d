using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalneVia.Models;
using Newtonsoft.Json.Linq;

namespace DalneViaServer
{
    /// <summary>
    /// One user's simulated brokerage for one broker and environment. The paper environment holds
    /// one cash account; the live environment holds none (the stand-in opens no live accounts).
    /// Orders are filled in full from the market's quotes: market orders at once at the ask (buy)
    /// or bid (sell), limit orders once the quote reaches the limit, stop orders once the last
    /// trade reaches the stop (a stop-limit then works as a limit). Every change goes out to the
    /// user's streaming sockets as order messages (type 61) and account messages (type 60).
    /// </summary>
    public sealed class BrokerBook
    {
        private const decimal STARTING_CASH = 100000m;

        private readonly string _userName;
        private readonly MarketBook _market;
        private readonly object _lock = new object();
        private readonly List<BrokerAccount> _accounts = new List<BrokerAccount>();
        private readonly Dictionary<string, decimal> _cash = new Dictionary<string, decimal>();
        private readonly HashSet<int> _triggeredStops = new HashSet<int>();
        private readonly List<SocketChannel> _channels = new List<SocketChannel>();
        private readonly DateTime _createdWhen = DateTime.UtcNow;
        private int _nextOrderId;
        private int _nextExecutionId;
        private int _nextMessageId;

        public BrokerBook(string userName, string broker, string environment, int sessionId, MarketBook market)
        {
            _userName = userName;
            _market = market;
            SessionId = sessionId;
            Instance = "standin-" + broker.ToLowerInvariant() + "-" + environment.ToLowerInvariant();

            if (environment.Equals("Paper", StringComparison.OrdinalIgnoreCase))
            {
                var identifier = broker.ToUpperInvariant() + "-PAPER-" + userName;
                _accounts.Add(new BrokerAccount
                {
                    account_identifier = identifier,
                    account_name = identifier,
                    account_key = identifier,
                    account_type = "CASH",
                    account_status = "ACTIVE",
                    account_description = "Paper account",
                    account_mode = "PAPER",
                    account_currency = "USD",
                    quote_mode = "REALTIME",
                    linked = true,
                    Positions = new List<BrokerPosition>(),
                    Orders = new List<BrokerOrder>()
                });
                _cash[identifier] = STARTING_CASH;
                UpdateAccountFigures(_accounts[0]);
            }
        }

        public int SessionId { get; }
        public string Instance { get; }
        public DateTime CreatedWhen => _createdWhen;

        /// <summary>
        /// A snapshot of the accounts with their positions and orders, taken under the lock.
        /// </summary>
        public JArray Accounts(bool linkedOnly)
        {
            lock (_lock)
            {
                foreach (var account in _accounts)
                    UpdateAccountFigures(account);
                return JArray.FromObject(_accounts.Where(a => !linkedOnly || a.linked));
            }
        }

        /// <summary>
        /// Marks the accounts named in the comma-separated list as linked and the others not.
        /// </summary>
        public void SaveLinkedAccounts(string accountIdentifiers)
        {
            var linked = new HashSet<string>((accountIdentifiers ?? "").Split(',').Select(a => a.Trim()));
            lock (_lock)
            {
                foreach (var account in _accounts)
                    account.linked = linked.Contains(account.account_identifier);
            }
        }

        /// <summary>
        /// Serves one streaming socket until the client closes it.
        /// </summary>
        public async Task Stream(SocketChannel channel)
        {
            lock (_lock)
            {
                _channels.Add(channel);
            }
            try
            {
                await channel.Run(null).ConfigureAwait(false);
            }
            finally
            {
                lock (_lock)
                {
                    _channels.Remove(channel);
                }
            }
        }

        public string Place(BrokerOrderRequest request)
        {
            var placed = 0;
            lock (_lock)
            {
                foreach (var order in request.Orders ?? new List<BrokerOrder>())
                {
                    var account = _accounts.FirstOrDefault(a => a.account_identifier == order.brokerAccountIdentifier);
                    order.id = ++_nextOrderId;
                    order.brokerOrderId = order.id.ToString();
                    order.tiUser = _userName;
                    order.createdWhen = order.updatedWhen = DateTime.UtcNow;
                    order.filledQuantity = 0;
                    order.comments = request.Macro;

                    var refusal = Refusal(order, account);
                    if (refusal != null)
                    {
                        order.orderStatus = "REJECTED";
                        order.errorMessage = refusal;
                        SendOrder("REJECTED", refusal, order);
                        continue;
                    }

                    account.Orders.Add(order);
                    order.orderStatus = "NEW";
                    SendOrder("NEW", "Order received", order);
                    if (!Work(account, order))
                    {
                        order.orderStatus = "OPEN";
                        SendOrder("OPEN", "Order working", order);
                    }
                    placed++;
                }
            }
            return placed + " order(s) placed";
        }

        public string Modify(BrokerOrderRequest request)
        {
            var modified = 0;
            lock (_lock)
            {
                foreach (var change in request.Orders ?? new List<BrokerOrder>())
                {
                    var (account, order) = FindWorking(change.brokerOrderId);
                    if (order == null)
                    {
                        SendOrder("ERROR", "Order " + change.brokerOrderId + " is not working", change);
                        continue;
                    }
                    order.limitPrice = change.limitPrice;
                    order.stopPrice = change.stopPrice;
                    if (change.orderedQuantity.GetValueOrDefault() > 0)
                        order.orderedQuantity = change.orderedQuantity;
                    order.term = change.term ?? order.term;
                    order.priceType = change.priceType ?? order.priceType;
                    order.goodAfterTime = change.goodAfterTime;
                    order.goodTillTime = change.goodTillTime;
                    order.ocaGroup = change.ocaGroup;
                    order.updatedWhen = DateTime.UtcNow;
                    order.orderStatus = "OPEN";
                    SendOrder("ORDER_MODIFIED", "Order modified", order);
                    Work(account, order);
                    modified++;
                }
            }
            return modified + " order(s) modified";
        }

        public string Cancel(BrokerOrderRequest request)
        {
            var cancelled = 0;
            lock (_lock)
            {
                foreach (var change in request.Orders ?? new List<BrokerOrder>())
                {
                    var (_, order) = FindWorking(change.brokerOrderId);
                    if (order == null)
                    {
                        SendOrder("ERROR", "Order " + change.brokerOrderId + " is not working", change);
                        continue;
                    }
                    order.orderStatus = "CANCELED";
                    order.updatedWhen = DateTime.UtcNow;
                    SendOrder("CANCELED", "Order cancelled", order);
                    cancelled++;
                }
            }
            return cancelled + " order(s) cancelled";
        }

        /// <summary>
        /// Tries every working order against the current quotes.
        /// </summary>
        public void WorkOrders()
        {
            lock (_lock)
            {
                foreach (var account in _accounts)
                {
                    foreach (var order in account.Orders.Where(IsWorking).ToList())
                        Work(account, order);
                }
            }
        }

        private string Refusal(BrokerOrder order, BrokerAccount account)
        {
            if (account == null)
                return "Unknown account " + order.brokerAccountIdentifier;
            if (_market.Find(order.symbol) == null)
                return "No market for symbol " + order.symbol;
            if (order.orderedQuantity.GetValueOrDefault() <= 0)
                return "Quantity must be above zero";
            switch (PriceType(order))
            {
                case "market":
                    return null;
                case "limit":
                    return order.limitPrice.HasValue ? null : "A limit order needs a limit price";
                case "stop":
                    return order.stopPrice.HasValue ? null : "A stop order needs a stop price";
                case "stop_limit":
                    return order.stopPrice.HasValue && order.limitPrice.HasValue ? null : "A stop-limit order needs a stop and a limit price";
                default:
                    return "Price type " + order.priceType + " is not supported";
            }
        }

        private static string PriceType(BrokerOrder order)
        {
            return (order.priceType ?? "market").ToLowerInvariant();
        }

        private static bool IsBuy(BrokerOrder order)
        {
            return (order.orderAction ?? "").StartsWith("BUY", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsWorking(BrokerOrder order)
        {
            return order.orderStatus == "NEW" || order.orderStatus == "OPEN";
        }

        private (BrokerAccount, BrokerOrder) FindWorking(string brokerOrderId)
        {
            foreach (var account in _accounts)
            {
                var order = account.Orders.FirstOrDefault(o => o.brokerOrderId == brokerOrderId && IsWorking(o));
                if (order != null)
                    return (account, order);
            }
            return (null, null);
        }

        /// <summary>
        /// Expires, fills or leaves one working order. Returns true when the order stopped working.
        /// </summary>
        private bool Work(BrokerAccount account, BrokerOrder order)
        {
            var now = DateTime.UtcNow;
            if (order.goodTillTime.HasValue && order.goodTillTime.Value < now)
            {
                order.orderStatus = "EXPIRED";
                order.updatedWhen = now;
                SendOrder("EXPIRED", "Order expired", order);
                return true;
            }
            if (order.goodAfterTime.HasValue && order.goodAfterTime.Value > now)
                return false;

            decimal last, bid, ask;
            lock (_market.Lock)
            {
                var quote = _market.Find(order.symbol);
                last = quote.Last;
                bid = quote.Bid;
                ask = quote.Ask;
            }

            var buy = IsBuy(order);
            var type = PriceType(order);
            if (type == "stop" || type == "stop_limit")
            {
                var reached = buy ? last >= order.stopPrice : last <= order.stopPrice;
                if (reached)
                    _triggeredStops.Add(order.id);
                if (!_triggeredStops.Contains(order.id))
                    return false;
                if (type == "stop_limit")
                    type = "limit";
            }

            var price = buy ? ask : bid;
            if (type == "limit" && (buy ? price > order.limitPrice : price < order.limitPrice))
                return false;

            Fill(account, order, price);
            return true;
        }

        private void Fill(BrokerAccount account, BrokerOrder order, decimal price)
        {
            var now = DateTime.UtcNow;
            var quantity = order.orderedQuantity.GetValueOrDefault() - order.filledQuantity.GetValueOrDefault();
            var signed = IsBuy(order) ? quantity : -quantity;

            _cash[account.account_identifier] -= signed * price;
            var position = account.Positions.FirstOrDefault(p => p.symbol == order.symbol);
            if (position == null)
            {
                position = new BrokerPosition
                {
                    id = order.id,
                    ti_user = _userName,
                    broker_account_identifier = account.account_identifier,
                    broker_position_id = order.symbol,
                    security_type = order.securityType ?? "EQ",
                    symbol = order.symbol,
                    average_open_price = price,
                    realized_profit_loss = 0,
                    shares_bought = 0,
                    shares_sold = 0,
                    opening_order_id = order.brokerOrderId,
                    entry_when = now
                };
                account.Positions.Add(position);
            }
            else if (Math.Sign(position.shares) == Math.Sign(signed))
            {
                // Adding to the position averages the price in.
                position.average_open_price = (position.average_open_price * Math.Abs(position.shares) + price * quantity) / (Math.Abs(position.shares) + quantity);
            }
            else
            {
                // Reducing takes profit on the closed part; going through zero opens the rest anew.
                var closed = Math.Min(Math.Abs(position.shares), quantity);
                position.realized_profit_loss += (price - position.average_open_price) * closed * Math.Sign(position.shares);
                position.last_exit_when = now;
                if (quantity > Math.Abs(position.shares))
                {
                    position.average_open_price = price;
                    position.entry_when = now;
                    position.opening_order_id = order.brokerOrderId;
                }
            }
            position.shares += signed;
            if (signed > 0)
                position.shares_bought += quantity;
            else
                position.shares_sold += quantity;
            position.side = position.shares >= 0 ? "LONG" : "SHORT";
            position.last_trade = price;
            // A flat position stays for the day with its realized profit and bought/sold counts.
            if (position.shares == 0)
                position.flattened_when = now;

            order.executionId = ++_nextExecutionId;
            order.executionQuantity = quantity;
            order.filledQuantity = order.orderedQuantity;
            order.averageExecutionPrice = price;
            order.price = price;
            order.estimatedCommission = 0;
            order.executedWhen = order.updatedWhen = now;
            order.orderStatus = "FILLED";
            _triggeredStops.Remove(order.id);

            SendOrder("FILL", "Order filled", order);
            UpdateAccountFigures(account);
            Send(new AccountMessage("Account updated", now, "UPDATED", account));
        }

        /// <summary>
        /// Drops the flat positions of earlier days; the realized profit is that of the positions
        /// kept. Values the positions at the last trade: cash plus market value gives the account
        /// value; the cash left is both the buying power and the available funds.
        /// </summary>
        private void UpdateAccountFigures(BrokerAccount account)
        {
            account.Positions.RemoveAll(p => p.shares == 0 && p.flattened_when < DateTime.UtcNow.Date);
            account.realized_profit_loss = (double)account.Positions.Sum(p => p.realized_profit_loss.GetValueOrDefault());
            decimal marketValue = 0, unrealized = 0;
            foreach (var position in account.Positions)
            {
                var quote = _market.Find(position.symbol);
                if (quote != null)
                {
                    lock (_market.Lock)
                    {
                        position.last_trade = quote.Last;
                    }
                }
                position.market_value = position.last_trade * position.shares;
                position.cost_basis = position.average_open_price * position.shares;
                marketValue += position.market_value.GetValueOrDefault();
                unrealized += (position.last_trade - position.average_open_price.GetValueOrDefault()) * position.shares;
            }
            var cash = _cash[account.account_identifier];
            account.account_value = (double)(cash + marketValue);
            account.buying_power = (double)cash;
            account.available_funds = (double)cash;
            account.unrealized_profit_loss = (double)unrealized;
        }

        private void SendOrder(string action, string message, BrokerOrder order)
        {
            Send(new OrderMessage(message, DateTime.UtcNow, action, order) { MessageId = ++_nextMessageId });
        }

        /// <summary>
        /// The message is written out at once, under the caller's lock, so later changes to the
        /// order or account do not show in it.
        /// </summary>
        private void Send(object message)
        {
            foreach (var channel in _channels)
            {
                _ = channel.Send(message);
            }
        }
    }
}
