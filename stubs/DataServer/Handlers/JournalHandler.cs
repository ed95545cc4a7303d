using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "journal": the trading journal of the signed-in user's accounts, computed from the fills of
    /// the Robot's trading log (ExecutionMessageHandler.ReadExecutions). Each account's positions
    /// are followed symbol by symbol at their average cost; a fill that makes a position smaller
    /// realizes (price - average cost) * shares, in the position's direction. A fill's day is its
    /// day in New York. accounts (window_id) answers API type="journal_accounts" with "accounts",
    /// the log's accounts comma separated; subscribe (account, "all" for every one; the month as
    /// year and month numbers, or month as yyyy-MM; window_id; streaming) answers once with API
    /// type="journal_update" UPDATE_TYPE="monthly_stats" whose MESSAGE (type, epoch, account) has
    /// the month (this_month, this_year), first_date (time_t of the first fill, 0 for none), and
    /// the month's days with fills (count; for each N: yearN, monthN, dayN, profitN (realized that
    /// day), total_profitN (realized up to that day's end), avg_profitN (profit per closing fill),
    /// executionsN, holdingsN (positions open at the day's end)), the day's cells naming three of
    /// them (dayconfig_*); then it stays open with no updates. unsubscribe is not answered;
    /// journal_get_stats_for_day (prototype "month M year Y day D") answers API
    /// type="journal_day_stats" with the day's positions (pc_* columns, pos_NAME rows: account,
    /// symbol, bought, sold, shares at the day's end, realized profit) and executions (ec_*
    /// columns, exec_NAME rows: time, account, symbol, side, shares, price, realized profit).
    /// PerformanceHandler answers "performance" the same way with its own update. The Robot's
    /// journal and performance windows (010's JournalData, JournalCalendarDay) ask the same under
    /// "journal_command" and "performance_command" (JournalCommandHandler,
    /// PerformanceCommandHandler).
    /// </summary>
    public class JournalHandler : ICommandHandler
    {
        private readonly string _command;
        private readonly ServerData _data;

        public JournalHandler(ServerData data)
            : this("journal", data)
        {
        }

        protected JournalHandler(string command, ServerData data)
        {
            _command = command;
            _data = data;
        }

        public string Command
        {
            get { return _command; }
        }

        /// <summary>A fill of the log with what it did to its position.</summary>
        protected class Fill
        {
            public ExecutionMessageHandler.Execution Execution;
            /// <summary>The fill's day in New York.</summary>
            public DateTime Day;
            /// <summary>The profit it realized; 0 for a fill that opened or added.</summary>
            public decimal Realized;
            /// <summary>True when it made a position smaller.</summary>
            public bool Closing;
            /// <summary>The position's shares after it (negative short).</summary>
            public decimal SharesAfter;
            /// <summary>The account's open positions after it.</summary>
            public int OpenPositions;
        }

        public void Handle(Request request)
        {
            if (request.Session.UserName == null)
            {
                request.ReplyError("not signed in");
                return;
            }
            XmlDocument answer = Request.NewApi();
            XmlElement api = answer.DocumentElement;
            api.SetAttribute("WINDOW_ID", request.Get("window_id"));
            switch (request.Get("subcommand"))
            {
                case "accounts":
                case "get_accounts":
                    api.SetAttribute("type", "journal_accounts");
                    api.SetAttribute("accounts", string.Join(",", ExecutionMessageHandler.ReadExecutions(_data, request.Session.UserName)
                        .Select(e => e.Account).Where(a => a != "").Distinct()));
                    break;
                case "subscribe":
                    api.SetAttribute("type", "journal_update");
                    api.SetAttribute("EPOCH", "0");
                    api.SetAttribute("ACCOUNT", request.Get("account"));
                    XmlElement message = answer.CreateElement("MESSAGE");
                    api.AppendChild(message);
                    string updateType = Update(message, request, Fills(request, request.Get("account")));
                    api.SetAttribute("UPDATE_TYPE", updateType);
                    message.SetAttribute("type", updateType);
                    message.SetAttribute("epoch", "0");
                    message.SetAttribute("account", request.Get("account"));
                    break;
                case "unsubscribe":
                    return;
                case "journal_get_stats_for_day":
                    api.SetAttribute("type", "journal_day_stats");
                    DayStats(api, request);
                    break;
                default:
                    request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                    return;
            }
            request.Reply(answer);
        }

        /// <summary>
        /// The fills of the account ("all" or empty for every account), oldest first, with what
        /// each did to its position.
        /// </summary>
        protected List<Fill> Fills(Request request, string account)
        {
            List<Fill> fills = new List<Fill>();
            Dictionary<string, decimal> shares = new Dictionary<string, decimal>();
            Dictionary<string, decimal> cost = new Dictionary<string, decimal>();
            foreach (ExecutionMessageHandler.Execution execution in ExecutionMessageHandler.ReadExecutions(_data, request.Session.UserName))
            {
                if (account != "" && account != "all" && execution.Account != account)
                    continue;
                string key = execution.Account + "\n" + execution.Symbol;
                decimal before = shares.ContainsKey(key) ? shares[key] : 0;
                decimal average = cost.ContainsKey(key) ? cost[key] : 0;
                decimal signed = execution.Buy ? execution.Shares : -execution.Shares;
                Fill fill = new Fill { Execution = execution, Day = PaperBook.MarketTime(execution.Utc).Date };
                if (before != 0 && Math.Sign(before) != Math.Sign(signed))
                {
                    decimal closed = Math.Min(Math.Abs(before), execution.Shares);
                    fill.Realized = (execution.Price - average) * closed * Math.Sign(before);
                    fill.Closing = true;
                }
                decimal after = before + signed;
                if (after == 0)
                    average = 0;
                else if (before == 0 || Math.Sign(after) != Math.Sign(before))
                    average = execution.Price;
                else if (Math.Abs(after) > Math.Abs(before))
                    average = (average * Math.Abs(before) + execution.Price * execution.Shares) / Math.Abs(after);
                shares[key] = after;
                cost[key] = average;
                fill.SharesAfter = after;
                fill.OpenPositions = shares.Count(p => p.Value != 0);
                fills.Add(fill);
            }
            return fills;
        }

        /// <summary>Fills in the first update of a subscription and gives its type.</summary>
        protected virtual string Update(XmlElement message, Request request, List<Fill> fills)
        {
            DateTime month;
            int year, monthNumber;
            if (int.TryParse(request.Get("year"), NumberStyles.Integer, CultureInfo.InvariantCulture, out year)
                && int.TryParse(request.Get("month"), NumberStyles.Integer, CultureInfo.InvariantCulture, out monthNumber)
                && year > 0 && monthNumber >= 1 && monthNumber <= 12)
                month = new DateTime(year, monthNumber, 1);
            else if (!DateTime.TryParseExact(request.Get("month"), "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month))
                month = DateTime.Today;
            message.SetAttribute("this_month", month.Month.ToString(CultureInfo.InvariantCulture));
            message.SetAttribute("this_year", month.Year.ToString(CultureInfo.InvariantCulture));
            message.SetAttribute("first_date", fills.Count == 0 ? "0" : PaperBook.TimeT(fills[0].Execution.Utc).ToString(CultureInfo.InvariantCulture));
            int count = 0;
            decimal total = 0;
            foreach (IGrouping<DateTime, Fill> day in fills.GroupBy(f => f.Day))
            {
                decimal profit = day.Sum(f => f.Realized);
                total += profit;
                if (day.Key.Year != month.Year || day.Key.Month != month.Month)
                    continue;
                count++;
                string n = count.ToString(CultureInfo.InvariantCulture);
                int closing = day.Count(f => f.Closing);
                message.SetAttribute("year" + n, day.Key.Year.ToString(CultureInfo.InvariantCulture));
                message.SetAttribute("month" + n, day.Key.Month.ToString(CultureInfo.InvariantCulture));
                message.SetAttribute("day" + n, day.Key.Day.ToString(CultureInfo.InvariantCulture));
                message.SetAttribute("profit" + n, Number(profit));
                message.SetAttribute("total_profit" + n, Number(total));
                message.SetAttribute("avg_profit" + n, Number(closing == 0 ? 0 : profit / closing));
                message.SetAttribute("executions" + n, day.Count().ToString(CultureInfo.InvariantCulture));
                message.SetAttribute("holdings" + n, day.Last().OpenPositions.ToString(CultureInfo.InvariantCulture));
            }
            message.SetAttribute("count", count.ToString(CultureInfo.InvariantCulture));
            string[][] cells =
            {
                new[] { "profit", "Profit", "profit", "Profit or loss realized that day" },
                new[] { "executions", "Fills", "0", "Executions that day" },
                new[] { "total_profit", "Total", "profit", "Profit or loss realized up to that day" },
            };
            message.SetAttribute("dayconfig_count", cells.Length.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < cells.Length; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                message.SetAttribute("dayconfig_name" + n, cells[i][0]);
                message.SetAttribute("dayconfig_display" + n, cells[i][1]);
                message.SetAttribute("dayconfig_format" + n, cells[i][2]);
                message.SetAttribute("dayconfig_tooltip" + n, cells[i][3]);
            }
            return "monthly_stats";
        }

        /// <summary>The day's positions and executions, their columns first.</summary>
        private void DayStats(XmlElement api, Request request)
        {
            string[] words = request.Get("prototype").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, int> prototype = new Dictionary<string, int>();
            for (int i = 0; i + 1 < words.Length; i += 2)
            {
                int value;
                if (int.TryParse(words[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    prototype[words[i]] = value;
            }
            List<Fill> fills = new List<Fill>();
            if (prototype.ContainsKey("year") && prototype.ContainsKey("month") && prototype.ContainsKey("day"))
            {
                DateTime day = DateTime.MinValue;
                try
                {
                    day = new DateTime(prototype["year"], prototype["month"], prototype["day"]);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                fills = Fills(request, "all").Where(f => f.Day == day).ToList();
            }

            Columns(api, "pc_", new[] { "account", "Account", "", "symbol", "Symbol", "", "bought", "Bought", "0", "sold", "Sold", "0",
                "shares", "Shares", "0", "profit", "Realized", "profit" });
            List<IGrouping<string, Fill>> positions = fills.GroupBy(f => f.Execution.Account + "\n" + f.Execution.Symbol).ToList();
            api.SetAttribute("position_count", positions.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < positions.Count; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                ExecutionMessageHandler.Execution first = positions[i].First().Execution;
                api.SetAttribute("pos_account" + n, first.Account);
                api.SetAttribute("pos_symbol" + n, first.Symbol);
                api.SetAttribute("pos_bought" + n, Number(positions[i].Where(f => f.Execution.Buy).Sum(f => f.Execution.Shares)));
                api.SetAttribute("pos_sold" + n, Number(positions[i].Where(f => !f.Execution.Buy).Sum(f => f.Execution.Shares)));
                api.SetAttribute("pos_shares" + n, Number(positions[i].Last().SharesAfter));
                api.SetAttribute("pos_profit" + n, Number(positions[i].Sum(f => f.Realized)));
            }

            Columns(api, "ec_", new[] { "time", "Time", "", "account", "Account", "", "symbol", "Symbol", "", "side", "Side", "",
                "shares", "Shares", "0", "price", "Price", "2", "profit", "Realized", "profit" });
            api.SetAttribute("execution_count", fills.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < fills.Count; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                ExecutionMessageHandler.Execution execution = fills[i].Execution;
                api.SetAttribute("exec_time" + n, PaperBook.MarketTime(execution.Utc).ToString("HH:mm:ss", CultureInfo.InvariantCulture));
                api.SetAttribute("exec_account" + n, execution.Account);
                api.SetAttribute("exec_symbol" + n, execution.Symbol);
                api.SetAttribute("exec_side" + n, execution.Buy ? "Buy" : "Sell");
                api.SetAttribute("exec_shares" + n, Number(execution.Shares));
                api.SetAttribute("exec_price" + n, Number(execution.Price));
                api.SetAttribute("exec_profit" + n, Number(fills[i].Realized));
            }
        }

        /// <summary>Columns given as name, heading, format triples, under the prefix (pc_, ec_).</summary>
        private static void Columns(XmlElement api, string prefix, string[] columns)
        {
            api.SetAttribute(prefix == "pc_" ? "position_column_count" : "execution_column_count", (columns.Length / 3).ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < columns.Length / 3; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                api.SetAttribute(prefix + "name" + n, columns[3 * i]);
                api.SetAttribute(prefix + "display" + n, columns[3 * i + 1]);
                api.SetAttribute(prefix + "format" + n, columns[3 * i + 2]);
            }
        }

        protected static string Number(decimal value)
        {
            return Math.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
