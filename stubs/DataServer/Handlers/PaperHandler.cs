using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "paper_command": simulated trading for 009's PaperManager (the Legacy service;
    /// PaperTradingHandler answers "paper_trading_command", the New one, from a book of its own).
    /// Each signed-in user has a PaperBook, with one account to begin with ("Simulated Trading
    /// Default", PaperBook.STARTING_VALUE). Without a signed-in user the answer is type
    /// "unauthorized". Subcommands (answers are API elements whose type PaperManager reads):
    /// paper_add_listener (streaming) answers next_order_id, accounts_update and the day's
    /// execution_report (includes_all), then every change (order_status, execution_report,
    /// position, account_update), a quote of the feed's symbols every FEED_INTERVAL_MS and a
    /// paper_ping every PING_INTERVAL_MS; paper_remove_listener closes the connection's listeners;
    /// paper_list_orders answers orders (the working ones and the day's others);
    /// paper_list_positions answers positions (includes_all); paper_add_order (symbol, shares,
    /// order_type, is_long, oca_group, time_in_force, good_till_time, good_after_time, account_id,
    /// local_id, reference_id, parent_id, limit_price, stop_price, stop_distance, outside_rth,
    /// entry_method) places an order, or changes the working order of that local id, and answers
    /// its order_status (rejected for an unknown account or symbol, or no shares);
    /// paper_cancel_order (id, account_id) cancels a working order and answers its order_status;
    /// paper_add_position (symbol, shares, is_long, avg_price, entry_time, account_id,
    /// entry_method) adds shares to a position and answers position; paper_add_account (name,
    /// value) and paper_remove_account (account_id) answer accounts_update and remove_account;
    /// paper_clear_account empties the default account (its orders, positions and executions) and
    /// answers account_clear; paper_start_feed (symbol) adds the symbol to the feed and answers its
    /// quote. Orders fill as PaperBook describes, from MarketData.PriceAt.
    /// </summary>
    public class PaperHandler : ICommandHandler
    {
        public const int FEED_INTERVAL_MS = 1000;
        public const int PING_INTERVAL_MS = 10000;

        private readonly string _command;
        private readonly MarketData _market;
        private readonly Dictionary<string, PaperBook> _books = new Dictionary<string, PaperBook>(StringComparer.OrdinalIgnoreCase);
        private Thread _clock;
        private int _listenersAdded;

        public PaperHandler(ServerData data)
            : this(data, "paper_command")
        {
        }

        protected PaperHandler(ServerData data, string command)
        {
            _command = command;
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return _command; }
        }

        public void Handle(Request request)
        {
            string user = request.Session.UserName;
            if (user == null)
            {
                XmlDocument refused = PaperBook.Message("unauthorized");
                refused.DocumentElement.SetAttribute("auth_message", "Sign in to use Simulated Trading.");
                request.Reply(refused);
                return;
            }
            PaperBook book;
            lock (_books)
            {
                if (!_books.TryGetValue(user, out book))
                {
                    book = new PaperBook(_market);
                    _books[user] = book;
                }
            }
            string subcommand = request.Get("subcommand");
            if (subcommand == "paper_add_listener")
            {
                lock (book.Lock)
                {
                    book.Evaluate();
                    AddListener(book, request);
                }
                Interlocked.Increment(ref _listenersAdded);
                StartClock();
                return;
            }
            lock (book.Lock)
            {
                book.Evaluate();
                switch (subcommand)
                {
                    case "paper_remove_listener":
                        book.RemoveListeners(request.Session);
                        break;
                    case "paper_list_orders":
                        long dayStart = PaperBook.TimeT(DateTime.UtcNow.Date);
                        request.Reply(book.OrderList(book.Orders.Where(o => o.Working || o.Created >= dayStart)));
                        break;
                    case "paper_list_positions":
                        request.Reply(book.PositionList("positions", book.Positions, true));
                        break;
                    case "paper_add_order":
                        AddOrder(book, request);
                        break;
                    case "paper_cancel_order":
                        CancelOrder(book, request);
                        break;
                    case "paper_add_position":
                        AddPosition(book, request);
                        break;
                    case "paper_add_account":
                        book.Accounts.Add(book.NewAccount(request.Get("name"), Number(request, "value") ?? PaperBook.STARTING_VALUE));
                        request.Reply(book.AccountsUpdate());
                        break;
                    case "paper_remove_account":
                        RemoveAccount(book, request);
                        break;
                    case "paper_clear_account":
                        ClearAccount(book, request);
                        break;
                    case "paper_start_feed":
                        string symbol = request.Get("symbol").Trim().ToUpperInvariant();
                        if (symbol != "")
                            book.Feed.Add(symbol);
                        XmlDocument quote = book.Quotes(new[] { symbol });
                        if (quote == null)
                            request.ReplyError("no quote for " + symbol);
                        else
                            request.Reply(quote);
                        break;
                    default:
                        request.ReplyError("unknown subcommand: " + subcommand);
                        break;
                }
            }
        }

        private void AddListener(PaperBook book, Request request)
        {
            book.AddListener(request);
            XmlDocument next = PaperBook.Message("next_order_id");
            next.DocumentElement.SetAttribute("next_order_id", PaperBook.Text(book.NextOrderId));
            request.Reply(next);
            request.Reply(book.AccountsUpdate());
            long dayStart = PaperBook.TimeT(DateTime.UtcNow.Date);
            request.Reply(book.ExecutionReport(book.Executions.Where(e => e.Time >= dayStart), true));
        }

        private static void AddOrder(PaperBook book, Request request)
        {
            int accountId = Int(request, "account_id");
            int localId = Int(request, "local_id");
            PaperBook.Order order = book.Orders.FirstOrDefault(o => o.AccountId == accountId && o.LocalId == localId);
            bool isNew = order == null;
            if (order != null && !order.Working)
            {
                request.Reply(book.OrderStatus(order));
                return;
            }
            if (isNew)
            {
                order = new PaperBook.Order
                {
                    AccountId = accountId,
                    LocalId = localId,
                    Created = PaperBook.TimeT(DateTime.UtcNow),
                };
            }
            order.Symbol = request.Get("symbol").Trim().ToUpperInvariant();
            order.Shares = Number(request, "shares") ?? 0;
            if (isNew)
                order.OriginalShares = order.Shares;
            order.IsLong = request.Get("is_long") == "1";
            order.OrderType = request.Get("order_type");
            order.OcaGroup = request.Get("oca_group");
            order.TimeInForce = request.Get("time_in_force").ToUpperInvariant();
            order.GoodTillTime = order.TimeInForce == "GTD" ? Int(request, "good_till_time") : 0;
            order.GoodAfterTime = Int(request, "good_after_time");
            order.ReferenceId = request.Get("reference_id");
            order.ParentId = request.Get("parent_id");
            order.LimitPrice = Number(request, "limit_price");
            order.StopPrice = Number(request, "stop_price");
            order.StopDistance = Number(request, "stop_distance");
            order.OutsideRth = request.Get("outside_rth") == "1";
            order.EntryMethod = request.Get("entry_method");
            if (isNew)
                book.Orders.Add(order);
            string refusal = null;
            if (!book.Accounts.Any(a => a.Id == accountId))
                refusal = "no such account";
            else if (order.Shares <= 0)
                refusal = "no shares";
            else if (book.Last(order.Symbol) == null)
                refusal = "no quote for " + order.Symbol;
            else if (!new[] { "market", "limit", "stop", "stoplimit", "trailingstop" }.Contains(order.OrderType))
                refusal = "unknown order type " + order.OrderType;
            if (refusal != null)
            {
                order.Status = "rejected";
                order.ErrorReason = refusal;
                order.ErrorCode = 1;
                request.Reply(book.OrderStatus(order));
                return;
            }
            PaperBook.Order parent = order.ParentId == "" ? null
                : book.Orders.FirstOrDefault(o => o.AccountId == accountId && o.LocalId.ToString(CultureInfo.InvariantCulture) == order.ParentId);
            order.Status = parent != null && parent.Status != "filled" ? "presubmitted" : "submitted";
            request.Reply(book.OrderStatus(order));
            book.Evaluate();
        }

        private static void CancelOrder(PaperBook book, Request request)
        {
            int accountId = Int(request, "account_id");
            int localId = Int(request, "id");
            PaperBook.Order order = book.Orders.FirstOrDefault(o => o.AccountId == accountId && o.LocalId == localId);
            if (order == null)
            {
                request.ReplyError("no order " + localId);
                return;
            }
            if (order.Working)
            {
                order.Status = "cancelled";
                order.ErrorReason = "";
            }
            request.Reply(book.OrderStatus(order));
            book.Evaluate();
        }

        private static void AddPosition(PaperBook book, Request request)
        {
            int accountId = Int(request, "account_id");
            string symbol = request.Get("symbol").Trim().ToUpperInvariant();
            double shares = Number(request, "shares") ?? 0;
            double? price = Number(request, "avg_price");
            if (!book.Accounts.Any(a => a.Id == accountId) || symbol == "" || shares <= 0 || price == null)
            {
                request.ReplyError("no account, symbol, shares or price");
                return;
            }
            DateTime entryTime;
            long created = DateTime.TryParse(request.Get("entry_time"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out entryTime)
                ? PaperBook.TimeT(entryTime.ToUniversalTime()) : PaperBook.TimeT(DateTime.UtcNow);
            PaperBook.Position position = book.PositionOf(accountId, symbol, created);
            PaperBook.Apply(position, request.Get("is_long") == "1" ? shares : -shares, price.Value);
            if (position.EntryMethod == "")
                position.EntryMethod = request.Get("entry_method");
            request.Reply(book.PositionList("position", new[] { position }, false));
        }

        private static void RemoveAccount(PaperBook book, Request request)
        {
            int accountId = Int(request, "account_id");
            PaperBook.Account account = book.Accounts.FirstOrDefault(a => a.Id == accountId);
            XmlDocument answer = PaperBook.Message("remove_account");
            answer.DocumentElement.SetAttribute("account_id", PaperBook.Text(accountId));
            // The default account stays: the Robot always has one account to trade in.
            bool removed = account != null && account.Name != PaperBook.DEFAULT_ACCOUNT_NAME;
            if (removed)
            {
                book.Accounts.Remove(account);
                book.Orders.RemoveAll(o => o.AccountId == accountId);
                book.Positions.RemoveAll(p => p.AccountId == accountId);
                book.Executions.RemoveAll(e => e.AccountId == accountId);
            }
            answer.DocumentElement.SetAttribute("success", removed ? "1" : "0");
            request.Reply(answer);
        }

        private static void ClearAccount(PaperBook book, Request request)
        {
            PaperBook.Account account = book.Accounts.First(a => a.Name == PaperBook.DEFAULT_ACCOUNT_NAME);
            book.Orders.RemoveAll(o => o.AccountId == account.Id);
            book.Positions.RemoveAll(p => p.AccountId == account.Id);
            book.Executions.RemoveAll(e => e.AccountId == account.Id);
            account.StartingValue = PaperBook.STARTING_VALUE;
            XmlDocument answer = PaperBook.Message("account_clear");
            answer.DocumentElement.SetAttribute("account_id", PaperBook.Text(account.Id));
            request.Reply(answer);
        }

        /// <summary>
        /// Runs while any book has a listener: fills orders as prices move, sends the feeds'
        /// quotes and the pings.
        /// </summary>
        private void StartClock()
        {
            lock (_books)
            {
                if (_clock != null)
                    return;
                _clock = new Thread(Tick);
                _clock.IsBackground = true;
                _clock.Start();
            }
        }

        private void Tick()
        {
            DateTime lastPing = DateTime.UtcNow;
            while (true)
            {
                int added = Volatile.Read(ref _listenersAdded);
                Thread.Sleep(FEED_INTERVAL_MS);
                bool ping = (DateTime.UtcNow - lastPing).TotalMilliseconds >= PING_INTERVAL_MS;
                if (ping)
                    lastPing = DateTime.UtcNow;
                List<PaperBook> books;
                lock (_books)
                    books = _books.Values.ToList();
                bool listened = false;
                foreach (PaperBook book in books)
                {
                    try
                    {
                        lock (book.Lock)
                        {
                            if (!book.IsListened)
                                continue;
                            listened = true;
                            book.Evaluate();
                            XmlDocument quotes = book.Quotes(book.Feed);
                            if (quotes != null)
                                book.Tell(quotes);
                            if (ping)
                                book.Tell(PaperBook.Message("paper_ping"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The data folder went away (the server is stopping).
                        Console.Error.WriteLine("DataServer: " + _command + " clock: " + ex.Message);
                    }
                }
                lock (_books)
                {
                    // A listener added since this round began keeps the clock going.
                    if (!listened && added == _listenersAdded)
                    {
                        _clock = null;
                        return;
                    }
                }
            }
        }

        private static int Int(Request request, string key)
        {
            double? value = Number(request, key);
            return value == null ? 0 : (int)value.Value;
        }

        private static double? Number(Request request, string key)
        {
            double value;
            return double.TryParse(request.Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }
    }
}
