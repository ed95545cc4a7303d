using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvvoTia.AddPositionV2
{
    /// <summary>One cell of the picker's six-by-seven day grid.</summary>
    public sealed class CalendarDayCell
    {
        /// <summary>The day this cell stands for.</summary>
        public DateTime Day { get; set; }

        /// <summary>The day of the month, for the cell's text.</summary>
        public string Text { get; set; }

        /// <summary>False on the leading and trailing cells that belong to a neighbouring month.</summary>
        public bool InMonth { get; set; }

        /// <summary>True on today's cell.</summary>
        public bool IsToday { get; set; }

        /// <summary>True on the cell the entry date currently stands on.</summary>
        public bool IsChosen { get; set; }
    }

    /// <summary>
    /// The entry-date picker's arithmetic: month alignment and stepping, the 42-cell month grid, the
    /// 12/24-hour clock conversions, and the weekday heads.
    /// </summary>
    public static class EntryPickerMath
    {
        /// <summary>Six weeks of seven days: every month at every start of week needs no more.</summary>
        public const int Cells = 42;

        /// <summary>The first day of <paramref name="day"/>'s month, at midnight.</summary>
        public static DateTime MonthOf(DateTime day)
        {
            return new DateTime(day.Year, day.Month, 1);
        }

        /// <summary>
        /// The 42 days of the grid shown for <paramref name="month"/>, starting at the chosen week's
        /// beginning. The leading days before the month are the previous month's, the trailing the
        /// next month's: every cell is filled, and the ones that are not this month's say so in
        /// <see cref="CalendarDayCell.InMonth"/> rather than being left blank.
        /// </summary>
        public static IList<DateTime> MonthCells(DateTime month, DayOfWeek firstDayOfWeek)
        {
            DateTime first = MonthOf(month);
            // Days from the week's start to the 1st, 0 to 6; a month starting on Wednesday under a
            // Sunday start gives (3 - 0 + 7) % 7 = 3.
            int lead = ((int)first.DayOfWeek - (int)firstDayOfWeek + 7) % 7;

            // At January of year 1 there are no earlier days to step back to, so the grid starts
            // on the 1st itself and the leading cells are lost.
            DateTime start = first.Ticks >= TimeSpan.FromDays(lead).Ticks
                ? first.AddDays(-lead)
                : first;

            List<DateTime> cells = new List<DateTime>(Cells);
            // The list may hold fewer than 42 cells at either end of DateTime's range, so callers
            // must not assume a full grid.
            for (int i = 0; i < Cells; ++i)
            {
                // A day beyond what DateTime can hold is not a cell: the grid stops short of it,
                // which matters only at December 9999.
                if ((DateTime.MaxValue.Date - start) < TimeSpan.FromDays(i))
                    break;
                cells.Add(start.AddDays(i));
            }
            return cells;
        }

        /// <summary>
        /// The grid for <paramref name="month"/> with each cell's text and flags resolved against
        /// <paramref name="today"/>, the chosen day and the culture.
        /// </summary>
        public static IList<CalendarDayCell> Page(DateTime month, DayOfWeek firstDayOfWeek,
            DateTime today, DateTime? chosen, CultureInfo culture)
        {
            DateTime shown = MonthOf(month);
            List<CalendarDayCell> cells = new List<CalendarDayCell>(Cells);
            // Days are whole dates at midnight, so today and the chosen day are compared by their
            // Date parts.
            foreach (DateTime day in MonthCells(shown, firstDayOfWeek))
            {
                cells.Add(new CalendarDayCell
                {
                    Day = day,
                    Text = day.Day.ToString(culture ?? CultureInfo.CurrentCulture),
                    InMonth = day.Year == shown.Year && day.Month == shown.Month,
                    IsToday = day == today.Date,
                    IsChosen = chosen.HasValue && day == chosen.Value.Date,
                });
            }
            return cells;
        }

        /// <summary>
        /// The seven column heads: the culture's shortest day names, starting at
        /// <paramref name="firstDayOfWeek"/>.
        /// </summary>
        public static string[] WeekdayHeads(CultureInfo culture, DayOfWeek firstDayOfWeek)
        {
            string[] names = (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.ShortestDayNames;
            string[] heads = new string[7];
            for (int i = 0; i < 7; ++i)
                heads[i] = names[((int)firstDayOfWeek + i) % 7];
            return heads;
        }

        /// <summary>
        /// <paramref name="month"/> moved by <paramref name="months"/>, clamped to DateTime's own range
        /// rather than thrown at it: a click past December 9999 simply goes no further.
        /// </summary>
        public static DateTime StepMonth(DateTime month, int months)
        {
            DateTime shown = MonthOf(month);
            // Months counted from year 0; March 2024 is 2024*12 + 2 = 24290, and stepping 10 gives
            // 24300, which is January 2025.
            int total = shown.Year * 12 + shown.Month - 1 + months;
            const int first = 1 * 12 + 1 - 1;
            const int last = 9999 * 12 + 12 - 1;
            // The bounds are January of year 1 and December 9999, so out-of-range steps stop at
            // the edge instead of throwing.
            total = Math.Max(first, Math.Min(last, total));
            return new DateTime(total / 12, total % 12 + 1, 1);
        }

        /// <summary>
        /// True when the culture writes time 24-hour: its long-time pattern has an 'H' hour and no
        /// 'h' hour.
        /// </summary>
        public static bool Uses24Hour(CultureInfo culture)
        {
            string pattern = (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.LongTimePattern ?? "";
            // Patterns holding both 'h' and 'H' count as 12-hour.
            return pattern.IndexOf('h') < 0 && pattern.IndexOf('H') >= 0;
        }

        /// <summary>The clock face's hour for a 24-hour hour: 00 and 12 both read 12.</summary>
        public static int ClockHour(int hourOfDay)
        {
            int hour = hourOfDay % 12;
            // Negative hours are folded into 1 to 11 rather than returned as they stand.
            return hour < 0 ? hour + 12 : hour == 0 ? 12 : hour;
        }

        /// <summary>The 24-hour hour for a clock-face hour and its meridiem.</summary>
        public static int HourOfDay(int clockHour, bool pm)
        {
            // Clock hour 12 becomes 0, so 12 AM is hour 0 and 12 PM is hour 12.
            int hour = clockHour % 12;
            return pm ? hour + 12 : hour;
        }
    }
}
