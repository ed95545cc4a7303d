using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace DataServer
{
    /// <summary>
    /// "quadaro_command": a plain simulation of the QuadaRo broker for 003's QuadaRoManager, one book
    /// for each signed-in user and environment ("Paper", "Live"), each with one account that starts
    /// at STARTING_VALUE. Nothing reaches a broker: orders fill at MarketData.PriceAt.
    /// Subcommands: connect (data = BrokerConnectRequest) stays open as the stream and answers
    /// "authorized", then every change (order_response, position_response, account_response) and a
    /// ping every PING_INTERVAL_MS; get_portfolio answers portfolio_response (the account with its
    /// positions and the day's orders); new_order and modify_order (data =
    /// BrokerOrderRequestWrapper) and cancel_order (order_id) answer the order's order_response;
    /// reset and disconnect close the connection's streams. Every answer is JSON
    /// {"MessageType", "Data"}. Orders: market orders fill at once; limit orders when the price
    /// reaches the limit; stop orders (and trailing stops, TrailingStop.Amount or Percent from the
    /// best price since they went to work) when the price reaches the stop; stop-limit orders turn
    /// into limit orders at the stop. A good-after time (TimeActivationRules) holds an order back,
    /// an expiration ends it (EXP). OSO children wait (DON) until their parent fills; the children
    /// of a BRK group, like the orders of one OcaGroupName, cancel each other when one fills.
    /// Status codes are QuadaRo's: ACK, OPN, UCH, DON, FLL, CAN, EXP, REJ. Without a signed-in user
    /// the answer is server_disconnect.
    /// </summary>
    public class QuadaRoHandler : ICommandHandler
    {
        public const int CLOCK_INTERVAL_MS = 1000;
        public const int PING_INTERVAL_MS = 10000;
        public const decimal STARTING_VALUE = 100000m;

        private readonly MarketData _market;
        private readonly Dictionary<string, Book> _books = new Dictionary<string, Book>(StringComparer.OrdinalIgnoreCase);
        private Thread _clock;

        public QuadaRoHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "quadaro_command"; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            if (user == null)
            {
                request.Reply(Message("server_disconnect", null));
                return;
            }
            string subcommand = request.Get("subcommand");
            XElement data = ParseJson(request.Get("data"));
            string environment = subcommand == "connect" ? Text(data, "environment") : request.Get("environment");
            if (environment == "")
                environment = "Paper";

            Book book = BookOf(user, environment);
            lock (book)
            {
                Evaluate(book);
                switch (subcommand)
                {
                    case "connect":
                        book.Listeners.Add(request);
                        request.Reply(Message("authorized", null));
                        StartClock();
                        break;
                    case "reset":
                    case "disconnect":
                        book.Listeners.RemoveAll(l => l.Session == request.Session);
                        break;
                    case "get_portfolio":
                        request.Reply(Message("portfolio_response", new List<object> { AccountJson(book, true) }));
                        break;
                    case "new_order":
                        NewOrder(book, request, data);
                        break;
                    case "modify_order":
                        ModifyOrder(book, request, data);
                        break;
                    case "cancel_order":
                        CancelOrder(book, request);
                        break;
                    default:
                        request.ReplyError("unknown subcommand: " + subcommand);
                        break;
                }
            }
        }

        private Book BookOf(string user, string environment)
        {
            lock (_books)
            {
                Book book;
                if (!_books.TryGetValue(user + "|" + environment, out book))
                {
                    book = new Book
                    {
                        AccountId = (environment.Equals("Live", StringComparison.OrdinalIgnoreCase) ? "QRL" : "QRS") + "-" + user.ToUpperInvariant(),
                    };
                    _books[user + "|" + environment] = book;
                }
                return book;
            }
        }

        private void NewOrder(Book book, Request request, XElement data)
        {
            var requests = Items(data, "Orders").ToList();
            if (requests.Count == 0)
            {
                request.ReplyError("no orders");
                return;
            }
            Order first = null;
            foreach (XElement orderRequest in requests)
            {
                Order order = Place(book, orderRequest, data, null, null);
                if (first == null)
                    first = order;
                else
                    Push(book, Message("order_response", OrderJson(order)));
            }
            request.Reply(Message("order_response", OrderJson(first)));
            Evaluate(book);
        }

        /// <summary>
        /// One order of a request and, waiting under it, its OSO children.
        /// </summary>
        private Order Place(Book book, XElement orderRequest, XElement wrapper, Order parent, string groupType)
        {
            DateTime now = DateTime.UtcNow;
            var order = new Order
            {
                OrderId = (++book.LastOrderId).ToString(CultureInfo.InvariantCulture),
                AccountId = Text(orderRequest, "AccountID"),
                Symbol = Text(orderRequest, "Symbol").Trim().ToUpperInvariant(),
                Quantity = Number(orderRequest, "Quantity") ?? 0,
                RequestedType = Text(orderRequest, "OrderType"),
                TradeAction = Text(orderRequest, "TradeAction").ToUpperInvariant(),
                LimitPrice = Number(orderRequest, "LimitPrice"),
                StopPrice = Number(orderRequest, "StopPrice"),
                StrategyName = Text(wrapper, "StrategyName"),
                EntryMethod = Text(wrapper, "EntryMethod"),
                OcaGroupName = Text(wrapper, "OcaGroupName"),
                CreatedAt = now,
                UpdatedAt = now,
                ParentOrderId = parent == null ? "" : parent.OrderId,
                GroupType = groupType ?? "",
            };
            if (order.AccountId == "" && parent != null)
                order.AccountId = parent.AccountId;
            XElement timeInForce = orderRequest.Element("TimeInForce");
            order.Duration = Text(timeInForce, "Duration");
            order.Expiration = Date(timeInForce, "Expiration");
            XElement advanced = orderRequest.Element("AdvancedOptions");
            order.GoodAfter = Items(advanced, "TimeActivationRules").Select(r => Date(r, "TimeUtc")).FirstOrDefault(t => t != null);
            XElement trailing = advanced == null ? null : advanced.Element("TrailingStop");
            order.TrailAmount = Number(trailing, "Amount");
            order.TrailPercent = Number(trailing, "Percent");
            // The children of a BRK group cancel each other; they are one OCA group.
            if (groupType == "BRK" && order.OcaGroupName == "")
                order.OcaGroupName = "BRK-" + parent.OrderId;

            string refusal = null;
            if (order.AccountId != book.AccountId)
                refusal = "Unknown account " + order.AccountId;
            else if (order.Quantity <= 0)
                refusal = "The quantity must be above zero";
            else if (Price(order.Symbol) == null)
                refusal = "Unknown symbol " + order.Symbol;
            else if (!new[] { "MARKET", "LIMIT", "STOPMARKET", "STOPLIMIT" }.Contains(order.RequestedType.ToUpperInvariant()))
                refusal = "Unknown order type " + order.RequestedType;
            else if (!new[] { "BUY", "SELL", "SELLSHORT", "BUYTOCOVER" }.Contains(order.TradeAction))
                refusal = "Unknown trade action " + order.TradeAction;
            else if ((order.LimitPrice == null && order.RequestedType.ToUpperInvariant().Contains("LIMIT")) ||
                     (order.StopPrice == null && order.TrailAmount == null && order.TrailPercent == null && order.RequestedType.ToUpperInvariant().StartsWith("STOP")))
                refusal = "The order's price is missing";
            if (refusal != null)
            {
                order.Status = "REJ";
                order.ErrorMessage = refusal;
            }
            else
            {
                order.Status = parent == null ? "ACK" : "DON";
            }
            book.Orders.Add(order);

            if (refusal == null)
            {
                foreach (XElement group in Items(orderRequest, "OSOs"))
                {
                    string type = Text(group, "Type");
                    foreach (XElement child in Items(group, "Orders"))
                        Push(book, Message("order_response", OrderJson(Place(book, child, wrapper, order, type))));
                }
            }
            return order;
        }

        private void ModifyOrder(Book book, Request request, XElement data)
        {
            XElement change = Items(data, "Orders").FirstOrDefault();
            Order order = change == null ? null : book.Orders.FirstOrDefault(o => o.OrderId == Text(change, "OrderID"));
            if (order == null)
            {
                request.ReplyError("no such order");
                return;
            }
            if (!order.Working && order.Status != "DON")
            {
                order.ErrorMessage = "The order is no longer working";
                request.Reply(Message("order_response", OrderJson(order)));
                return;
            }
            decimal quantity = Number(change, "Quantity") ?? order.Quantity;
            if (quantity > order.Executed)
                order.Quantity = quantity;
            if (Text(change, "OrderType") != "")
                order.RequestedType = Text(change, "OrderType");
            order.LimitPrice = Number(change, "LimitPrice") ?? order.LimitPrice;
            order.StopPrice = Number(change, "StopPrice") ?? order.StopPrice;
            XElement advanced = change.Element("AdvancedOptions");
            DateTime? goodAfter = Items(advanced, "TimeActivationRules").Select(r => Date(r, "TimeUtc")).FirstOrDefault(t => t != null);
            if (goodAfter != null)
                order.GoodAfter = goodAfter;
            order.ErrorMessage = "";
            if (order.Status != "DON")
                order.Status = "UCH";
            order.UpdatedAt = DateTime.UtcNow;
            request.Reply(Message("order_response", OrderJson(order)));
            Evaluate(book);
        }

        private void CancelOrder(Book book, Request request)
        {
            Order order = book.Orders.FirstOrDefault(o => o.OrderId == request.Get("order_id"));
            if (order == null)
            {
                request.ReplyError("no such order");
                return;
            }
            if (order.Working || order.Status == "DON")
                Cancel(book, order, "CAN", false);
            else
                order.ErrorMessage = "The order is no longer working";
            request.Reply(Message("order_response", OrderJson(order)));
        }

        /// <summary>
        /// Ends an order and the children still waiting under it. The order's own answer is left to
        /// the caller when reported is false.
        /// </summary>
        private void Cancel(Book book, Order order, string status, bool report)
        {
            order.Status = status;
            order.CanceledAt = order.UpdatedAt = DateTime.UtcNow;
            if (report)
                Push(book, Message("order_response", OrderJson(order)));
            foreach (Order child in book.Orders.Where(o => o.ParentOrderId == order.OrderId && o.Status == "DON").ToList())
                Cancel(book, child, "CAN", true);
        }

        private void StartClock()
        {
            lock (_books)
            {
                if (_clock != null)
                    return;
                _clock = new Thread(Tick) { IsBackground = true, Name = "QuadaRo clock" };
                _clock.Start();
            }
        }

        private void Tick()
        {
            DateTime lastPing = DateTime.UtcNow;
            while (true)
            {
                Thread.Sleep(CLOCK_INTERVAL_MS);
                bool ping = (DateTime.UtcNow - lastPing).TotalMilliseconds >= PING_INTERVAL_MS;
                if (ping)
                    lastPing = DateTime.UtcNow;
                List<Book> books;
                lock (_books)
                    books = _books.Values.ToList();
                foreach (Book book in books)
                {
                    lock (book)
                    {
                        book.Listeners.RemoveAll(l => l.IsCancelled || l.Session.HasEnded);
                        if (book.Listeners.Count == 0)
                            continue;
                        Evaluate(book);
                        if (ping)
                            Push(book, Message("ping", null));
                    }
                }
            }
        }

        /// <summary>
        /// Works every order against the price now: activates, expires, triggers and fills.
        /// </summary>
        private void Evaluate(Book book)
        {
            DateTime now = DateTime.UtcNow;
            bool changed = true;
            // Filling an order can put its children to work, which may fill at once in turn.
            while (changed)
            {
                changed = false;
                foreach (Order order in book.Orders.Where(o => o.Working).ToList())
                {
                    if (!order.Working)
                        continue;
                    if (order.Expiration != null && order.Expiration.Value <= now)
                    {
                        Cancel(book, order, "EXP", true);
                        continue;
                    }
                    if (order.GoodAfter != null && order.GoodAfter.Value > now)
                        continue;
                    decimal? price = Price(order.Symbol);
                    if (price == null)
                        continue;
                    if (order.Status == "ACK" || order.Status == "UCH")
                    {
                        order.Status = "OPN";
                        order.UpdatedAt = now;
                        Push(book, Message("order_response", OrderJson(order)));
                    }
                    decimal? fillPrice = FillPrice(order, price.Value);
                    if (fillPrice == null)
                        continue;
                    Fill(book, order, fillPrice.Value, now);
                    changed = true;
                }
            }
        }

        /// <summary>
        /// The price the order fills at now, or null while it waits.
        /// </summary>
        private static decimal? FillPrice(Order order, decimal price)
        {
            string type = order.RequestedType.ToUpperInvariant();
            if (type == "MARKET")
                return price;
            if (type == "LIMIT")
                return LimitReached(order, price) ? price : (decimal?)null;
            if (order.TrailAmount != null || order.TrailPercent != null)
            {
                // The stop follows the best price since the order went to work.
                order.BestPrice = order.BestPrice == null ? price
                    : order.Buys ? Math.Min(order.BestPrice.Value, price) : Math.Max(order.BestPrice.Value, price);
                decimal distance = order.TrailAmount ?? Math.Round(order.BestPrice.Value * order.TrailPercent.Value / 100, 2);
                order.StopPrice = order.Buys ? order.BestPrice.Value + distance : order.BestPrice.Value - distance;
            }
            bool stopReached = order.Triggered || (order.Buys ? price >= order.StopPrice : price <= order.StopPrice);
            if (!stopReached)
                return null;
            if (type == "STOPMARKET")
                return price;
            // A stop-limit order is a limit order once its stop has been reached.
            order.Triggered = true;
            return LimitReached(order, price) ? price : (decimal?)null;
        }

        private static bool LimitReached(Order order, decimal price)
        {
            return order.Buys ? price <= order.LimitPrice : price >= order.LimitPrice;
        }

        private void Fill(Book book, Order order, decimal price, DateTime now)
        {
            decimal quantity = order.Quantity - order.Executed;
            Position position;
            if (!book.Positions.TryGetValue(order.Symbol, out position))
            {
                position = new Position { Symbol = order.Symbol, EntryAt = now };
                book.Positions[order.Symbol] = position;
            }
            decimal realized = position.Apply(order.Buys ? quantity : -quantity, price, now);
            book.Realized += realized;

            order.AveragePrice = order.Executed == 0 ? price
                : (order.AveragePrice.Value * order.Executed + price * quantity) / (order.Executed + quantity);
            order.Executed += quantity;
            order.Realized = (order.Realized ?? 0) + realized;
            order.Status = "FLL";
            order.ExecutedAt = order.UpdatedAt = now;
            Push(book, Message("order_response", OrderJson(order)));

            // One of an OCA group filled: the others still working are cancelled.
            if (order.OcaGroupName != "")
            {
                foreach (Order other in book.Orders.Where(o => o != order && o.Working && o.OcaGroupName == order.OcaGroupName).ToList())
                    Cancel(book, other, "CAN", true);
            }
            // The children waiting for this order go to work.
            foreach (Order child in book.Orders.Where(o => o.ParentOrderId == order.OrderId && o.Status == "DON"))
            {
                child.Status = "ACK";
                child.UpdatedAt = now;
                Push(book, Message("order_response", OrderJson(child)));
            }
            Push(book, Message("position_response", PositionJson(book, position)));
            Push(book, Message("account_response", AccountJson(book, false)));
        }

        private decimal? Price(string symbol)
        {
            double? price = _market.PriceAt(symbol, DateTime.UtcNow);
            return price == null ? (decimal?)null : (decimal)price.Value;
        }

        private static void Push(Book book, byte[] message)
        {
            foreach (Request listener in book.Listeners.ToList())
                listener.Reply(message);
        }

        private Dictionary<string, object> AccountJson(Book book, bool withHoldings)
        {
            decimal unrealized = 0;
            decimal gross = 0;
            foreach (Position position in book.Positions.Values)
            {
                decimal price = Price(position.Symbol) ?? position.AverageOpenPrice;
                unrealized += (price - position.AverageOpenPrice) * position.Shares;
                gross += Math.Abs(price * position.Shares);
            }
            decimal value = STARTING_VALUE + book.Realized + unrealized;
            var account = new Dictionary<string, object>
            {
                { "Identifier", book.AccountId },
                { "Name", book.AccountId },
                { "Key", book.AccountId },
                { "Type", "Margin" },
                { "Currency", "USD" },
                { "Status", "Active" },
                { "Value", value },
                { "BuyingPower", Math.Max(0, value * 4 - gross) },
                { "BuyingPowerInUse", gross },
                { "AvailableFunds", Math.Max(0, value - gross / 4) },
                { "RealizedProfitLoss", book.Realized },
                { "UnrealizedProfitLoss", unrealized },
                { "Linked", true },
            };
            if (withHoldings)
            {
                DateTime dayStart = DateTime.UtcNow.Date;
                account["BrokerPositions"] = book.Positions.Values
                    .Where(p => p.Shares != 0 || p.LastExitAt >= dayStart)
                    .Select(p => (object)PositionJson(book, p)).ToList();
                account["BrokerOrders"] = book.Orders
                    .Where(o => o.Working || o.Status == "DON" || o.UpdatedAt >= dayStart)
                    .Select(o => (object)OrderJson(o)).ToList();
            }
            return account;
        }

        private Dictionary<string, object> PositionJson(Book book, Position position)
        {
            decimal price = Price(position.Symbol) ?? position.AverageOpenPrice;
            return new Dictionary<string, object>
            {
                { "AccountId", book.AccountId },
                { "PositionId", book.AccountId + "-" + position.Symbol },
                { "SecurityType", "STK" },
                { "ConversionRate", 1 },
                { "Symbol", position.Symbol },
                { "Side", position.Shares < 0 ? "Short" : "Long" },
                { "Shares", position.Shares },
                { "SharesBought", position.SharesBought },
                { "SharesSold", position.SharesSold },
                { "AverageOpenPrice", position.AverageOpenPrice },
                { "CostBasis", position.AverageOpenPrice * position.Shares },
                { "MarketValue", price * position.Shares },
                { "MarkToMarketPrice", price },
                { "UnrealizedProfitLoss", (price - position.AverageOpenPrice) * position.Shares },
                { "RealizedProfitLoss", position.Realized },
                { "LastTradePrice", price },
                { "EntryAt", position.EntryAt },
                { "LastExitAt", position.LastExitAt },
            };
        }

        private static Dictionary<string, object> OrderJson(Order order)
        {
            string type = order.RequestedType.ToUpperInvariant();
            bool trailing = order.TrailAmount != null || order.TrailPercent != null;
            return new Dictionary<string, object>
            {
                { "AccountId", order.AccountId },
                { "SecurityType", "STK" },
                { "Currency", "USD" },
                { "OrderId", order.OrderId },
                { "OrderNumber", order.OrderId },
                { "ParentOrderId", order.ParentOrderId },
                { "LocalOrderId", order.OrderId },
                { "TradeAction", order.TradeAction },
                { "PositionAction", order.TradeAction == "BUY" || order.TradeAction == "SELLSHORT" ? "OPEN" : "CLOSE" },
                { "Symbol", order.Symbol },
                { "TimeInForce", order.Duration },
                { "OrderType", trailing ? "TRAILING_STOP_CNST" : type == "STOPLIMIT" ? "STOP_LIMIT" : order.RequestedType },
                { "GroupType", order.GroupType },
                { "OcaGroupName", order.OcaGroupName },
                { "Routing", "Intelligent" },
                { "EntryMethod", order.EntryMethod },
                { "Status", order.Status },
                { "QuantityOrdered", order.Quantity },
                { "QuantityExecuted", order.Executed },
                { "QuantityRemaining", order.Working || order.Status == "DON" ? order.Quantity - order.Executed : 0 },
                { "LimitPrice", order.LimitPrice },
                { "StopPrice", order.StopPrice },
                { "OffsetType", trailing ? (order.TrailAmount != null ? "AMOUNT" : "PERCENT") : null },
                { "OffsetValue", order.TrailAmount ?? order.TrailPercent },
                { "AverageExecutionPrice", order.AveragePrice },
                { "CommissionFee", 0 },
                { "RealizedProfitLoss", order.Realized },
                { "StrategyName", order.StrategyName },
                { "ErrorMessage", order.ErrorMessage },
                { "GoodTillTime", order.Expiration },
                { "GoodAfterTime", order.GoodAfter },
                { "CreatedAt", order.CreatedAt },
                { "ExecutedAt", order.ExecutedAt },
                { "CanceledAt", order.CanceledAt },
                { "UpdatedAt", order.UpdatedAt },
            };
        }

        private static byte[] Message(string messageType, object data)
        {
            var message = new Dictionary<string, object> { { "MessageType", messageType }, { "Data", data } };
            var text = new StringBuilder();
            WriteJson(text, message);
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        /// <summary>
        /// JSON text of dictionaries, lists, text, numbers, flags and times (UTC, without a zone,
        /// as QuadaRo sends them).
        /// </summary>
        private static void WriteJson(StringBuilder text, object value)
        {
            if (value == null)
            {
                text.Append("null");
            }
            else if (value is string)
            {
                text.Append('"');
                foreach (char c in (string)value)
                {
                    if (c == '"' || c == '\\')
                        text.Append('\\').Append(c);
                    else if (c < ' ')
                        text.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        text.Append(c);
                }
                text.Append('"');
            }
            else if (value is bool)
            {
                text.Append((bool)value ? "true" : "false");
            }
            else if (value is DateTime)
            {
                text.Append('"').Append(((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)).Append('"');
            }
            else if (value is IDictionary<string, object>)
            {
                text.Append('{');
                bool first = true;
                foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)value)
                {
                    if (!first)
                        text.Append(',');
                    first = false;
                    WriteJson(text, pair.Key);
                    text.Append(':');
                    WriteJson(text, pair.Value);
                }
                text.Append('}');
            }
            else if (value is IEnumerable)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                        text.Append(',');
                    first = false;
                    WriteJson(text, item);
                }
                text.Append(']');
            }
            else
            {
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The JSON text as the framework's JSON reader gives it: an element a member, with a
        /// type attribute; an array's entries are "item" elements. Null for no text.
        /// </summary>
        private static XElement ParseJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        private static IEnumerable<XElement> Items(XElement parent, string name)
        {
            XElement list = parent == null ? null : parent.Element(name);
            return list == null ? Enumerable.Empty<XElement>() : list.Elements("item");
        }

        private static string Text(XElement parent, string name)
        {
            XElement element = parent == null ? null : parent.Element(name);
            return element == null || (string)element.Attribute("type") == "null" ? "" : element.Value;
        }

        private static decimal? Number(XElement parent, string name)
        {
            decimal value;
            return decimal.TryParse(Text(parent, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (decimal?)null;
        }

        private static DateTime? Date(XElement parent, string name)
        {
            DateTime value;
            return DateTime.TryParse(Text(parent, name), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value) ? value : (DateTime?)null;
        }

        /// <summary>One user's account in one environment.</summary>
        private class Book
        {
            public string AccountId;
            public long LastOrderId = 1000;
            public decimal Realized;
            public readonly List<Order> Orders = new List<Order>();
            public readonly Dictionary<string, Position> Positions = new Dictionary<string, Position>(StringComparer.OrdinalIgnoreCase);
            public readonly List<Request> Listeners = new List<Request>();
        }

        private class Order
        {
            public string OrderId;
            public string AccountId;
            public string Symbol;
            public string TradeAction;
            public string RequestedType;
            public string Duration;
            public string StrategyName;
            public string EntryMethod;
            public string OcaGroupName;
            public string ParentOrderId;
            public string GroupType;
            public string Status;
            public string ErrorMessage = "";
            public decimal Quantity;
            public decimal Executed;
            public decimal? AveragePrice;
            public decimal? LimitPrice;
            public decimal? StopPrice;
            public decimal? TrailAmount;
            public decimal? TrailPercent;
            public decimal? BestPrice;
            public decimal? Realized;
            public bool Triggered;
            public DateTime? Expiration;
            public DateTime? GoodAfter;
            public DateTime CreatedAt;
            public DateTime UpdatedAt;
            public DateTime? ExecutedAt;
            public DateTime? CanceledAt;

            public bool Buys
            {
                get { return TradeAction == "BUY" || TradeAction == "BUYTOCOVER"; }
            }

            /// <summary>At the market (ACK, OPN, UCH): not waiting for a parent, not ended.</summary>
            public bool Working
            {
                get { return Status == "ACK" || Status == "OPN" || Status == "UCH"; }
            }
        }

        private class Position
        {
            public string Symbol;
            public decimal Shares;
            public decimal AverageOpenPrice;
            public decimal SharesBought;
            public decimal SharesSold;
            public decimal Realized;
            public DateTime EntryAt;
            public DateTime? LastExitAt;

            /// <summary>
            /// Adds signed shares bought (+) or sold (-) at the price; answers the profit realized.
            /// </summary>
            public decimal Apply(decimal shares, decimal price, DateTime now)
            {
                if (shares > 0)
                    SharesBought += shares;
                else
                    SharesSold -= shares;
                decimal realized = 0;
                if (Shares == 0 || Math.Sign(Shares) == Math.Sign(shares))
                {
                    if (Shares == 0)
                        EntryAt = now;
                    AverageOpenPrice = (AverageOpenPrice * Math.Abs(Shares) + price * Math.Abs(shares)) / (Math.Abs(Shares) + Math.Abs(shares));
                    Shares += shares;
                }
                else
                {
                    decimal closed = Math.Min(Math.Abs(shares), Math.Abs(Shares));
                    realized = (price - AverageOpenPrice) * closed * Math.Sign(Shares);
                    Shares += shares;
                    LastExitAt = now;
                    if (Shares == 0)
                        AverageOpenPrice = 0;
                    else if (Math.Sign(Shares) == Math.Sign(shares))
                    {
                        // The order went past flat: the rest is a new position at this price.
                        AverageOpenPrice = price;
                        EntryAt = now;
                    }
                }
                Realized += realized;
                return realized;
            }
        }
    }
}
