using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// The journal calendar of the Robot: the Calendar widget asks the server's journal
    /// (journal_command) for its accounts, subscribes to the month and builds a JournalCalendar
    /// from the month's statistics. The per-day profit bars and the performance window's charts
    /// are DataVisualization Charts, which Mono does not implement (only the chart stand-in in
    /// stubs/DataVisualization lets them be built); the tests check the journal data the calendar
    /// is built from.
    /// </summary>
    [Collection("DalneVia")]
    public class JournalTests : IDisposable
    {
        private readonly RobotSession _session = new RobotSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        private static JournalCalendar Shown(Calendar calendar)
        {
            return calendar.Controls.OfType<JournalCalendar>().SingleOrDefault();
        }

        [Fact]
        public void TheCalendarShowsTheMonthOfTheJournal()
        {
            _session.OpenRobot();
            Calendar calendar = _session.OpenWidget<Calendar>(BrokerManagerWidget.Calendar);

            RobotSession.WaitFor(() => Shown(calendar) != null, "no month from the journal");
            DateTime now = DateTime.Now;
            Assert.Equal(now.ToString("MMMM") + " " + now.Year, RobotSession.Field<Label>(Shown(calendar), "_titleLabel").Text);
        }

        /// <summary>
        /// A month's statistics as the journal sends them: numbered day entries, and the extra
        /// per-day columns it names in dayconfig_*.
        /// </summary>
        private static void Receive(Calendar calendar, string type, string values)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<MESSAGE " + values + " />");
            typeof(Calendar).GetMethod("_journalDataMain_JournalUpdateReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(calendar, new object[] { null, document.DocumentElement, 0, "all", "", type });
        }

        [Fact]
        public void AMonthsStatisticsBecomeTheCalendarsDays()
        {
            _session.OpenRobot();
            Calendar calendar = _session.OpenWidget<Calendar>(BrokerManagerWidget.Calendar);
            RobotSession.WaitFor(() => Shown(calendar) != null, "no month from the journal");

            Receive(calendar, "monthly_stats", "this_month='3' this_year='2026' first_date='0' count='3' dayconfig_count='1'"
                + " dayconfig_name1='fees' year1='2026' month1='3' day1='2' profit1='120.5' executions1='4' fees1='1.25'"
                + " year2='2026' month2='3' day2='3' profit2='-80' executions2='2' fees2='0.5'"
                + " year3='0' month3='3' day3='4' profit3='999'");
            // Handled on the window's thread, the message rebuilds the calendar before it returns.
            JournalCalendar month = Shown(calendar);
            List<JournalDay> days = RobotSession.Field<List<JournalDay>>(month, "_journalDays");

            // The entry without a year is left out.
            Assert.Equal(new[] { 2, 3 }, days.Select(d => d.Day.Day));
            Assert.Equal(4, days[0].TradeCount);
            Assert.Equal("0.5", days[1].FieldData.GetAsString("fees", ""));
            Assert.Equal(120.5, month.MostProfitableDayProfit);
            Assert.Equal(-80, month.LeastProfitableDayProfit);
            Assert.Equal("March 2026", RobotSession.Field<Label>(month, "_titleLabel").Text);
        }
    }
}
