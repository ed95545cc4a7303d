using System;
using System.Globalization;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "journal": the trading journal of the signed-in user's accounts. The stand-in keeps no trades,
    /// so the journal is empty. accounts (window_id) answers API type="journal_accounts" with no
    /// ACCOUNT; subscribe (account, month as yyyy-MM, window_id; streaming) answers once with API
    /// type="journal_update" UPDATE_TYPE="monthly_stats" whose MESSAGE has the month (this_month,
    /// this_year), first_date 0 and no days (count 0, dayconfig_count 0), and then stays open with no
    /// updates. PerformanceHandler answers "performance" the same way with its own update.
    /// The Robot's journal and performance windows (010's JournalData, JournalCalendarDay) ask the
    /// same under "journal_command" and "performance_command" (JournalCommandHandler,
    /// PerformanceCommandHandler): get_accounts answers an empty accounts list; subscribe gives the
    /// month as year and month numbers, and the MESSAGE carries the update's type, epoch and account
    /// too; unsubscribe is not answered; journal_get_stats_for_day answers a day with no position and
    /// no execution columns or rows.
    /// </summary>
    public class JournalHandler : ICommandHandler
    {
        private readonly string _command;

        public JournalHandler(ServerData data)
            : this("journal")
        {
        }

        protected JournalHandler(string command)
        {
            _command = command;
        }

        public string Command
        {
            get { return _command; }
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
                    api.SetAttribute("accounts", "");
                    break;
                case "subscribe":
                    api.SetAttribute("type", "journal_update");
                    api.SetAttribute("EPOCH", "0");
                    api.SetAttribute("ACCOUNT", request.Get("account"));
                    XmlElement message = answer.CreateElement("MESSAGE");
                    api.AppendChild(message);
                    string updateType = Update(message, request);
                    api.SetAttribute("UPDATE_TYPE", updateType);
                    message.SetAttribute("type", updateType);
                    message.SetAttribute("epoch", "0");
                    message.SetAttribute("account", request.Get("account"));
                    break;
                case "unsubscribe":
                    return;
                case "journal_get_stats_for_day":
                    api.SetAttribute("type", "journal_day_stats");
                    api.SetAttribute("position_column_count", "0");
                    api.SetAttribute("execution_column_count", "0");
                    api.SetAttribute("position_count", "0");
                    api.SetAttribute("execution_count", "0");
                    break;
                default:
                    request.ReplyError("unknown subcommand: " + request.Get("subcommand"));
                    return;
            }
            request.Reply(answer);
        }

        /// <summary>Fills in the first update of a subscription and gives its type.</summary>
        protected virtual string Update(XmlElement message, Request request)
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
            message.SetAttribute("first_date", "0");
            message.SetAttribute("count", "0");
            message.SetAttribute("dayconfig_count", "0");
            return "monthly_stats";
        }
    }
}
