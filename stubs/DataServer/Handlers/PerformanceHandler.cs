using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "performance": the performance figures of the signed-in user's accounts, asked for as the
    /// journal is and computed from the same fills (see JournalHandler). The subscription's one
    /// update (UPDATE_TYPE="performance") lays out two headings (perfconfig_header*) and their
    /// fields (perfconfig_name, _display, _heading, _format), each field's value under
    /// its own name: today's realized profit and fills (today in New York), and over every fill
    /// the realized profit, the closing fills (trades), the share of them that won, the average
    /// and largest win and loss, and the best and worst day.
    /// </summary>
    public class PerformanceHandler : JournalHandler
    {
        public PerformanceHandler(ServerData data)
            : base("performance", data)
        {
        }

        protected PerformanceHandler(string command, ServerData data)
            : base(command, data)
        {
        }

        protected override string Update(XmlElement message, Request request, List<Fill> fills)
        {
            DateTime today = PaperBook.MarketTime(DateTime.UtcNow).Date;
            List<decimal> trades = fills.Where(f => f.Closing).Select(f => f.Realized).ToList();
            List<decimal> wins = trades.Where(t => t > 0).ToList();
            List<decimal> losses = trades.Where(t => t < 0).ToList();
            List<decimal> days = fills.GroupBy(f => f.Day).Select(d => d.Sum(f => f.Realized)).ToList();
            string[] headings = { "Today", "All Trades" };
            object[][] fields =
            {
                new object[] { "today_profit", "Profit", 1, "profit", fills.Where(f => f.Day == today).Sum(f => f.Realized) },
                new object[] { "today_trades", "Fills", 1, "0", (decimal)fills.Count(f => f.Day == today) },
                new object[] { "total_gain", "Profit", 2, "profit", trades.Sum() },
                new object[] { "trades", "Trades", 2, "0", (decimal)trades.Count },
                new object[] { "win_rate", "Win Rate", 2, "p1", trades.Count == 0 ? 0 : 100m * wins.Count / trades.Count },
                new object[] { "avg_win", "Average Win", 2, "dollar", wins.Count == 0 ? 0 : wins.Average() },
                new object[] { "avg_loss", "Average Loss", 2, "dollar", losses.Count == 0 ? 0 : losses.Average() },
                new object[] { "largest_win", "Largest Win", 2, "dollar", wins.Count == 0 ? 0 : wins.Max() },
                new object[] { "largest_loss", "Largest Loss", 2, "dollar", losses.Count == 0 ? 0 : losses.Min() },
                new object[] { "best_day", "Best Day", 2, "profit", days.Count == 0 ? 0 : days.Max() },
                new object[] { "worst_day", "Worst Day", 2, "profit", days.Count == 0 ? 0 : days.Min() },
            };
            message.SetAttribute("perfconfig_headers", headings.Length.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < headings.Length; i++)
                message.SetAttribute("perfconfig_header" + (i + 1).ToString(CultureInfo.InvariantCulture), headings[i]);
            message.SetAttribute("perfconfig_fields", fields.Length.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < fields.Length; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                string name = (string)fields[i][0];
                message.SetAttribute("perfconfig_name" + n, name);
                message.SetAttribute("perfconfig_display" + n, (string)fields[i][1]);
                message.SetAttribute("perfconfig_heading" + n, ((int)fields[i][2]).ToString(CultureInfo.InvariantCulture));
                message.SetAttribute("perfconfig_format" + n, (string)fields[i][3]);
                message.SetAttribute(name, Number((decimal)fields[i][4]));
            }
            return "performance";
        }
    }
}
