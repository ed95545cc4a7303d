using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "get_holidays": the weekdays on which the US stock market is closed, this year's and next
    /// year's, as API with a HOLIDAY date="yyyy-MM-dd" child a day. They are worked out by the
    /// market's rules: New Year's Day, Independence Day, Juneteenth (from 2022) and Christmas on
    /// their dates (Saturday holidays moved to the Friday before, except New Year's Day, and
    /// Sunday ones to the Monday after); Martin Luther King Jr. Day and Washington's Birthday on
    /// the third Monday of January and February; Good Friday; Memorial Day on the last Monday of
    /// May; Labor Day on the first Monday of September; Thanksgiving on the fourth Thursday of
    /// November.
    /// </summary>
    public class HolidaysHandler : ICommandHandler
    {
        public HolidaysHandler(ServerData data)
        {
        }

        public string Command
        {
            get { return "get_holidays"; }
        }

        public void Handle(Request request)
        {
            XmlDocument answer = Request.NewApi();
            int year = DateTime.Today.Year;
            foreach (DateTime day in Holidays(year).Concat(Holidays(year + 1)))
            {
                XmlElement holiday = answer.CreateElement("HOLIDAY");
                holiday.SetAttribute("date", day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                answer.DocumentElement.AppendChild(holiday);
            }
            request.Reply(answer);
        }

        /// <summary>The market holidays of a year, in date order.</summary>
        public static List<DateTime> Holidays(int year)
        {
            List<DateTime> days = new List<DateTime>();
            DateTime newYear = new DateTime(year, 1, 1);
            if (newYear.DayOfWeek != DayOfWeek.Saturday)
                days.Add(Observed(newYear));
            days.Add(NthWeekday(year, 1, DayOfWeek.Monday, 3));
            days.Add(NthWeekday(year, 2, DayOfWeek.Monday, 3));
            days.Add(Easter(year).AddDays(-2));
            DateTime memorial = new DateTime(year, 5, 31);
            while (memorial.DayOfWeek != DayOfWeek.Monday)
                memorial = memorial.AddDays(-1);
            days.Add(memorial);
            if (year >= 2022)
                days.Add(Observed(new DateTime(year, 6, 19)));
            days.Add(Observed(new DateTime(year, 7, 4)));
            days.Add(NthWeekday(year, 9, DayOfWeek.Monday, 1));
            days.Add(NthWeekday(year, 11, DayOfWeek.Thursday, 4));
            days.Add(Observed(new DateTime(year, 12, 25)));
            days.Sort();
            return days;
        }

        private static DateTime Observed(DateTime day)
        {
            if (day.DayOfWeek == DayOfWeek.Saturday)
                return day.AddDays(-1);
            if (day.DayOfWeek == DayOfWeek.Sunday)
                return day.AddDays(1);
            return day;
        }

        private static DateTime NthWeekday(int year, int month, DayOfWeek weekday, int n)
        {
            DateTime day = new DateTime(year, month, 1);
            while (day.DayOfWeek != weekday)
                day = day.AddDays(1);
            return day.AddDays(7 * (n - 1));
        }

        /// <summary>Easter Sunday of the Gregorian calendar (the anonymous Gregorian algorithm).</summary>
        private static DateTime Easter(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int d = b / 4;
            int e = b % 4;
            int f = (b + 8) / 25;
            int g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4;
            int k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31;
            int day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
