/*
 * Keeps one book's accounts, orders, positions and executions in public lists, and prices every
 * order through the MarketData given to the constructor. Evaluate makes repeated passes over the
 * working orders until a pass changes nothing, so a parent that fills or is cancelled in one pass
 * frees or cancels its children in the next. Fill updates the position through Apply with shares
 * signed by side, adds an execution, then sends order, execution, position and account messages
 * before cancelling the rest of the OCA group. Each message flattens a list into attributes
 * numbered from 1, followed by a count. Account and execution ids come from static counters shared
 * by every book.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// One user's simulated trading (PaperHandler): accounts, orders, positions and executions,
    /// kept while the stand-in runs. Orders fill at the price MarketData.PriceAt gives when they are
    /// looked at (Evaluate): market orders at once, limits when the price reaches the limit, stops
    /// when it reaches the stop (then at the price, or as a limit for a stop limit), trailing stops
    /// when the price comes back by the distance from its best since the order was placed. An
    /// order with a parent waits until the parent fills (and is cancelled with it); a fill cancels
    /// the other working orders of its OCA group. An order waits for its good-after time and is
    /// cancelled after its good-till time (GTD) or at the end of its day (DAY); one that may not
    /// trade outside regular hours waits for them (9:30 to 16:00 New York time, weekdays).
    /// Every change is told to the user's listeners as the messages PaperManager reads. All members
    /// are used under Lock.
    /// </summary>
    public class PaperBook
    {
        public const double STARTING_VALUE = 100000;
        public const string DEFAULT_ACCOUNT_NAME = "Simulated Trading Default";

        public class Account
        {
            public int Id;
            public string Name;
            public double StartingValue;
            public long Created;
            public long Updated;
        }

        public class Order
        {
            public int AccountId;
            public int LocalId;
            public string Symbol;
            public double Shares;
            public double OriginalShares;
            public bool IsLong;
            public string OrderType;
            public double? LimitPrice;
            public double? StopPrice;
            public double? StopDistance;
            public double? TrailBest;
            public bool StopTriggered;
            public string OcaGroup = "";
            public string TimeInForce = "";
            public long GoodTillTime;
            public long GoodAfterTime;
            public string ReferenceId = "";
            public string ParentId = "";
            public bool OutsideRth;
            public string EntryMethod = "";
            public string Status = "submitted";
            public double FillPrice;
            public long Created;
            public long FillTime;
            public string ErrorReason = "";
            public int ErrorCode;

            public bool Working
            {
                get { return Status == "submitted" || Status == "presubmitted"; }
            }
        }

        public class Position
        {
            public int AccountId;
            public string Symbol;
            public double Shares;
            public double AverageCost;
            public double Bought;
            public double Sold;
            public double ClosedProfit;
            public long Created;
            public string EntryMethod = "";
        }

        public class Execution
        {
            public string Id;
            public int AccountId;
            public int OrderId;
            public string Symbol;
            public double Shares;
            public bool IsLong;
            public double Price;
            public long Time;
            public double ClosedProfit;
            public string EntryMethod = "";
        }

        private static int _nextAccountId;
        private static int _nextExecutionId;

        private readonly MarketData _market;
        private readonly List<Request> _listeners = new List<Request>();

        public PaperBook(MarketData market)
        {
            _market = market;
            Accounts.Add(NewAccount(DEFAULT_ACCOUNT_NAME, STARTING_VALUE));
        }

        public readonly object Lock = new object();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<Order> Orders = new List<Order>();
        public readonly List<Position> Positions = new List<Position>();
        public readonly List<Execution> Executions = new List<Execution>();
        public readonly HashSet<string> Feed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True while a listener of the book is still open.</summary>
        public bool IsListened
        {
            get
            {
                _listeners.RemoveAll(l => l.IsCancelled);
                return _listeners.Count > 0;
            }
        }

        public void AddListener(Request listener)
        {
            _listeners.Add(listener);
        }

        /// <summary>Closes the listeners that came on this connection.</summary>
        public void RemoveListeners(Session session)
        {
            _listeners.RemoveAll(l => l.Session == session);
        }

        /// <summary>Sends a message to every open listener.</summary>
        public void Tell(XmlDocument message)
        {
            foreach (Request listener in _listeners.ToList())
                listener.Reply(message);
        }

        public Account NewAccount(string name, double value)
        {
            long now = TimeT(DateTime.UtcNow);
            return new Account
            {
                Id = System.Threading.Interlocked.Increment(ref _nextAccountId),
                Name = name,
                StartingValue = value,
                Created = now,
                Updated = now,
            };
        }

        /// <summary>The id PaperManager gives its next order: one past every local id used.</summary>
        public int NextOrderId
        {
            get { return Orders.Count == 0 ? 1 : Orders.Max(o => o.LocalId) + 1; }
        }

        public double? Last(string symbol)
        {
            return _market.PriceAt(symbol, DateTime.UtcNow);
        }

        /// <summary>
        /// Looks at every working order at the prices of now: fills, triggers, expiries and the
        /// children of filled or cancelled parents, telling the listeners of each change.
        /// </summary>
        public void Evaluate()
        {
            DateTime utc = DateTime.UtcNow;
            long now = TimeT(utc);
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (Order order in Orders.Where(o => o.Working).ToList())
                {
                    if (!order.Working)
                        continue;
                    Order parent = order.ParentId == "" ? null : Orders.FirstOrDefault(o => o.AccountId == order.AccountId && o.LocalId.ToString(CultureInfo.InvariantCulture) == order.ParentId);
                    if (parent != null && parent.Status == "cancelled")
                    {
                        Finish(order, "cancelled", "parent order cancelled");
                        changed = true;
                        continue;
                    }
                    bool held = parent != null && parent.Status != "filled";
                    string status = held ? "presubmitted" : "submitted";
                    if (order.Status != status)
                    {
                        order.Status = status;
                        Tell(OrderStatus(order));
                    }
                    if (held)
                        continue;
                    if ((order.GoodTillTime > 0 && now > order.GoodTillTime)
                        || (order.TimeInForce == "DAY" && MarketDay(FromTimeT(order.Created)) != MarketDay(utc)))
                    {
                        Finish(order, "cancelled", "expired");
                        changed = true;
                        continue;
                    }
                    if ((order.GoodAfterTime > 0 && now < order.GoodAfterTime) || (!order.OutsideRth && !IsRegularHours(utc)))
                        continue;
                    double? last = Last(order.Symbol);
                    if (last == null)
                        continue;
                    double? fill = FillPrice(order, last.Value);
                    if (fill != null)
                    {
                        Fill(order, fill.Value, now);
                        changed = true;
                    }
                }
            }
        }

        /// <summary>The price the order fills at now, or null while it waits.</summary>
        private static double? FillPrice(Order order, double last)
        {
            switch (order.OrderType)
            {
                case "market":
                    return last;
                case "limit":
                    return Reaches(order.IsLong, last, order.LimitPrice) ? last : (double?)null;
                case "stop":
                    return Triggered(order.IsLong, last, order.StopPrice) ? last : (double?)null;
                case "stoplimit":
                    if (!order.StopTriggered)
                        order.StopTriggered = Triggered(order.IsLong, last, order.StopPrice);
                    return order.StopTriggered && Reaches(order.IsLong, last, order.LimitPrice) ? last : (double?)null;
                case "trailingstop":
                    if (order.StopDistance == null)
                        return null;
                    // A buy trails the lowest price since it was placed, a sell the highest.
                    order.TrailBest = order.TrailBest == null ? last
                        : order.IsLong ? Math.Min(order.TrailBest.Value, last) : Math.Max(order.TrailBest.Value, last);
                    double stop = order.IsLong ? order.TrailBest.Value + order.StopDistance.Value : order.TrailBest.Value - order.StopDistance.Value;
                    return Triggered(order.IsLong, last, stop) ? last : (double?)null;
                default:
                    return null;
            }
        }

        /// <summary>A buy limit is reached at or below it, a sell limit at or above it.</summary>
        private static bool Reaches(bool isLong, double last, double? limit)
        {
            return limit != null && (isLong ? last <= limit.Value : last >= limit.Value);
        }

        /// <summary>A buy stop triggers at or above it, a sell stop at or below it.</summary>
        private static bool Triggered(bool isLong, double last, double? stop)
        {
            return stop != null && (isLong ? last >= stop.Value : last <= stop.Value);
        }

        /// <summary>Ends a working order (cancelled, rejected) and tells the listeners.</summary>
        public void Finish(Order order, string status, string reason)
        {
            order.Status = status;
            order.ErrorReason = reason ?? "";
            Tell(OrderStatus(order));
        }

        private void Fill(Order order, double price, long now)
        {
            order.Status = "filled";
            order.FillPrice = price;
            order.FillTime = now;
            Position position = PositionOf(order.AccountId, order.Symbol, now);
            double closed = Apply(position, order.IsLong ? order.Shares : -order.Shares, price);
            if (position.EntryMethod == "")
                position.EntryMethod = order.EntryMethod;
            Execution execution = new Execution
            {
                Id = "E" + System.Threading.Interlocked.Increment(ref _nextExecutionId).ToString(CultureInfo.InvariantCulture),
                AccountId = order.AccountId,
                OrderId = order.LocalId,
                Symbol = order.Symbol,
                Shares = order.Shares,
                IsLong = order.IsLong,
                Price = price,
                Time = now,
                ClosedProfit = closed,
                EntryMethod = order.EntryMethod,
            };
            Executions.Add(execution);
            Tell(OrderStatus(order));
            Tell(ExecutionReport(new[] { execution }, false));
            Tell(PositionList("position", new[] { position }, false));
            Tell(AccountUpdate(Accounts.FirstOrDefault(a => a.Id == order.AccountId)));
            if (order.OcaGroup != "")
            {
                foreach (Order other in Orders.Where(o => o != order && o.Working && o.AccountId == order.AccountId && o.OcaGroup == order.OcaGroup).ToList())
                    Finish(other, "cancelled", "OCA group filled");
            }
        }

        public Position PositionOf(int accountId, string symbol, long now)
        {
            Position position = Positions.FirstOrDefault(p => p.AccountId == accountId && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
            if (position == null)
            {
                position = new Position { AccountId = accountId, Symbol = symbol.ToUpperInvariant(), Created = now };
                Positions.Add(position);
            }
            return position;
        }

        /// <summary>
        /// Adds signed shares at a price to a position and answers the profit closed: shares that
        /// reduce the position close at the price against the average cost; shares beyond it, or
        /// added to it, open at the price.
        /// </summary>
        public static double Apply(Position position, double shares, double price)
        {
            double closed = 0;
            if (shares > 0)
                position.Bought += shares;
            else
                position.Sold -= shares;
            if (position.Shares != 0 && Math.Sign(shares) != Math.Sign(position.Shares))
            {
                double closing = Math.Min(Math.Abs(shares), Math.Abs(position.Shares)) * Math.Sign(position.Shares);
                closed = (price - position.AverageCost) * closing;
                position.ClosedProfit += closed;
                position.Shares -= closing;
                shares += closing;
                if (position.Shares == 0)
                    position.AverageCost = 0;
            }
            if (shares != 0)
            {
                position.AverageCost = (position.AverageCost * position.Shares + price * shares) / (position.Shares + shares);
                position.Shares += shares;
            }
            return closed;
        }

        #region Messages

        /// <summary>A message: an API element with the type.</summary>
        public static XmlDocument Message(string type)
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", type);
            return document;
        }

        public XmlDocument OrderStatus(Order order)
        {
            XmlDocument document = Message("order_status");
            SetOrder(document.DocumentElement, order, "");
            return document;
        }

        public XmlDocument OrderList(IEnumerable<Order> orders)
        {
            XmlDocument document = Message("orders");
            int n = 0;
            foreach (Order order in orders)
                SetOrder(document.DocumentElement, order, (++n).ToString(CultureInfo.InvariantCulture));
            document.DocumentElement.SetAttribute("count", Text(n));
            return document;
        }

        private static void SetOrder(XmlElement api, Order order, string n)
        {
            api.SetAttribute("local_id" + n, Text(order.LocalId));
            api.SetAttribute("account_id" + n, Text(order.AccountId));
            api.SetAttribute("symbol" + n, order.Symbol);
            api.SetAttribute("shares" + n, Text(order.Shares));
            api.SetAttribute("original_shares" + n, Text(order.OriginalShares));
            api.SetAttribute("is_long" + n, order.IsLong ? "1" : "0");
            api.SetAttribute("order_type" + n, order.OrderType);
            api.SetAttribute("status" + n, order.Status);
            api.SetAttribute("reference_id" + n, order.ReferenceId);
            api.SetAttribute("oca_group" + n, order.OcaGroup);
            api.SetAttribute("entry_method" + n, order.EntryMethod);
            api.SetAttribute("created" + n, Text(order.Created));
            if (order.ParentId != "")
                api.SetAttribute("parent_id" + n, order.ParentId);
            if (order.LimitPrice != null)
                api.SetAttribute("limit_price" + n, Text(order.LimitPrice.Value));
            if (order.StopPrice != null)
                api.SetAttribute("stop_price" + n, Text(order.StopPrice.Value));
            if (order.StopDistance != null)
                api.SetAttribute("stop_distance" + n, Text(order.StopDistance.Value));
            if (order.GoodAfterTime > 0)
                api.SetAttribute("good_after_time" + n, Text(order.GoodAfterTime));
            if (order.GoodTillTime > 0)
                api.SetAttribute("good_till_time" + n, Text(order.GoodTillTime));
            if (order.Status == "filled")
            {
                api.SetAttribute("fill_price" + n, Text(order.FillPrice));
                api.SetAttribute("fill_time" + n, Text(order.FillTime));
            }
            if (order.ErrorReason != "")
            {
                api.SetAttribute("error_reason" + n, order.ErrorReason);
                api.SetAttribute("error_code" + n, Text(order.ErrorCode));
            }
        }

        public XmlDocument PositionList(string type, IEnumerable<Position> positions, bool includesAll)
        {
            XmlDocument document = Message(type);
            XmlElement api = document.DocumentElement;
            int n = 0;
            foreach (Position position in positions)
            {
                string i = (++n).ToString(CultureInfo.InvariantCulture);
                double last = Last(position.Symbol) ?? position.AverageCost;
                api.SetAttribute("symbol" + i, position.Symbol);
                api.SetAttribute("account_id" + i, Text(position.AccountId));
                api.SetAttribute("shares" + i, Text(position.Shares));
                api.SetAttribute("avg_open_price" + i, Text(position.AverageCost));
                api.SetAttribute("bought_shares" + i, Text(position.Bought));
                api.SetAttribute("sold_shares" + i, Text(position.Sold));
                api.SetAttribute("open_profit" + i, Text((last - position.AverageCost) * position.Shares));
                api.SetAttribute("closed_profit" + i, Text(position.ClosedProfit));
                api.SetAttribute("today_realized_profit" + i, Text(position.ClosedProfit));
                api.SetAttribute("previous_day_profit" + i, "0");
                api.SetAttribute("last" + i, Text(last));
                api.SetAttribute("market_value" + i, Text(last * position.Shares));
                api.SetAttribute("created" + i, Text(position.Created));
                api.SetAttribute("entry_method" + i, position.EntryMethod);
            }
            api.SetAttribute("count", Text(n));
            if (includesAll)
                api.SetAttribute("includes_all", "true");
            return document;
        }

        public XmlDocument ExecutionReport(IEnumerable<Execution> executions, bool includesAll)
        {
            XmlDocument document = Message("execution_report");
            XmlElement api = document.DocumentElement;
            int n = 0;
            foreach (Execution execution in executions)
            {
                string i = (++n).ToString(CultureInfo.InvariantCulture);
                api.SetAttribute("id" + i, execution.Id);
                api.SetAttribute("symbol" + i, execution.Symbol);
                api.SetAttribute("shares" + i, Text(execution.Shares));
                api.SetAttribute("is_long" + i, execution.IsLong ? "1" : "0");
                api.SetAttribute("order_id" + i, Text(execution.OrderId));
                api.SetAttribute("account_id" + i, Text(execution.AccountId));
                api.SetAttribute("fill_price" + i, Text(execution.Price));
                api.SetAttribute("commissions" + i, "0");
                api.SetAttribute("closed_profit" + i, Text(execution.ClosedProfit));
                api.SetAttribute("entry_method" + i, execution.EntryMethod);
                api.SetAttribute("fill_time" + i, Text(execution.Time));
            }
            api.SetAttribute("count", Text(n));
            if (includesAll)
                api.SetAttribute("includes_all", "true");
            return document;
        }

        /// <summary>
        /// An account's values: value is the starting value plus the closed and open profit,
        /// buying power in use the value of its positions, and the buying power and available
        /// funds what is left.
        /// </summary>
        private Dictionary<string, string> Values(Account account)
        {
            double closed = 0, open = 0, inUse = 0;
            foreach (Position position in Positions.Where(p => p.AccountId == account.Id))
            {
                double last = Last(position.Symbol) ?? position.AverageCost;
                closed += position.ClosedProfit;
                open += (last - position.AverageCost) * position.Shares;
                inUse += Math.Abs(last * position.Shares);
            }
            double value = account.StartingValue + closed + open;
            return new Dictionary<string, string>
            {
                { "name", account.Name },
                { "value", Text(value) },
                { "buying_power", Text(value - inUse) },
                { "buying_power_in_use", Text(inUse) },
                { "available_funds", Text(value - inUse) },
                { "open_profit", Text(open) },
                { "closed_profit", Text(closed) },
            };
        }

        public XmlDocument AccountsUpdate()
        {
            XmlDocument document = Message("accounts_update");
            int n = 0;
            foreach (Account account in Accounts)
            {
                string i = (++n).ToString(CultureInfo.InvariantCulture);
                foreach (KeyValuePair<string, string> value in Values(account))
                    document.DocumentElement.SetAttribute(value.Key + i, value.Value);
                document.DocumentElement.SetAttribute("user_account_id" + i, Text(account.Id));
            }
            document.DocumentElement.SetAttribute("count", Text(n));
            return document;
        }

        public XmlDocument AccountUpdate(Account account)
        {
            XmlDocument document = Message("account_update");
            if (account == null)
                return document;
            account.Updated = TimeT(DateTime.UtcNow);
            foreach (KeyValuePair<string, string> value in Values(account))
                document.DocumentElement.SetAttribute(value.Key, value.Value);
            document.DocumentElement.SetAttribute("id", Text(account.Id));
            document.DocumentElement.SetAttribute("created", Text(account.Created));
            document.DocumentElement.SetAttribute("updated", Text(account.Updated));
            return document;
        }

        /// <summary>The quote message of the feed's symbols that have prices, or null for none.</summary>
        public XmlDocument Quotes(IEnumerable<string> symbols)
        {
            XmlDocument document = Message("quote");
            int n = 0;
            foreach (string symbol in symbols)
            {
                double? last = Last(symbol);
                if (last == null)
                    continue;
                string i = (++n).ToString(CultureInfo.InvariantCulture);
                document.DocumentElement.SetAttribute("symbol" + i, symbol.ToUpperInvariant());
                document.DocumentElement.SetAttribute("last" + i, Text(last.Value));
            }
            document.DocumentElement.SetAttribute("count", Text(n));
            return n == 0 ? null : document;
        }

        #endregion

        #region Time

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static TimeZoneInfo _newYork;

        public static long TimeT(DateTime utc)
        {
            return (long)(utc - Epoch).TotalSeconds;
        }

        public static DateTime FromTimeT(long timeT)
        {
            return Epoch.AddSeconds(timeT);
        }

        /// <summary>The time in New York, where the market keeps its hours.</summary>
        public static DateTime MarketTime(DateTime utc)
        {
            if (_newYork == null)
            {
                try
                {
                    _newYork = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
                }
                catch (Exception)
                {
                    _newYork = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                }
            }
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), _newYork);
        }

        /// <summary>A time in New York as UTC.</summary>
        public static DateTime MarketTimeToUtc(DateTime marketTime)
        {
            MarketTime(DateTime.UtcNow);
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(marketTime, DateTimeKind.Unspecified), _newYork);
        }

        private static DateTime MarketDay(DateTime utc)
        {
            return MarketTime(utc).Date;
        }

        /// <summary>True from 9:30 to 16:00 New York time on a weekday that is not a market holiday.</summary>
        public static bool IsRegularHours(DateTime utc)
        {
            DateTime time = MarketTime(utc);
            if (time.DayOfWeek == DayOfWeek.Saturday || time.DayOfWeek == DayOfWeek.Sunday || HolidaysHandler.Holidays(time.Year).Contains(time.Date))
                return false;
            return time.TimeOfDay >= new TimeSpan(9, 30, 0) && time.TimeOfDay < new TimeSpan(16, 0, 0);
        }

        #endregion

        public static string Text(double value)
        {
            return Math.Round(value, 4).ToString(CultureInfo.InvariantCulture);
        }

        public static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
