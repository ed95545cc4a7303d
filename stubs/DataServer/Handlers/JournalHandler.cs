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
                    api.SetAttribute("type", "journal_accounts");
                    break;
                case "subscribe":
                    api.SetAttribute("type", "journal_update");
                    api.SetAttribute("EPOCH", "0");
                    api.SetAttribute("ACCOUNT", request.Get("account"));
                    XmlElement message = answer.CreateElement("MESSAGE");
                    api.AppendChild(message);
                    api.SetAttribute("UPDATE_TYPE", Update(message, request));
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
            if (!DateTime.TryParseExact(request.Get("month"), "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out month))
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
