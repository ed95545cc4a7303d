/*
 * Checks the entry-date picker's calendar arithmetic: month grids that start on a chosen weekday
 * and stop at the calendar's ends, a page of day cells marked for month, today and the chosen day,
 * weekday headings, month steps clamped to the calendar, and 12-hour clock conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvvoTia.AddPositionV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>The Add a Position dialog's entry-date picker arithmetic.</summary>
    public class EntryPickerTests
    {
        [Fact]
        public void TheMonthGridStartsOnTheChosenWeekdayAndStopsAtTheCalendarsEnds()
        {
            // The first cell is the month's first day itself because that day falls on the start
            // weekday.
            IList<DateTime> march = EntryPickerMath.MonthCells(new DateTime(2026, 3, 17), DayOfWeek.Sunday);
            Assert.Equal(EntryPickerMath.Cells, march.Count);
            Assert.Equal(new DateTime(2026, 3, 1), march[0]);
            // With Monday as the start, the grid reaches back into the previous month.
            Assert.Equal(new DateTime(2026, 2, 23), EntryPickerMath.MonthCells(new DateTime(2026, 3, 1), DayOfWeek.Monday)[0]);
            // At the earliest date the grid starts there and reaches no further back.
            Assert.Equal(DateTime.MinValue, EntryPickerMath.MonthCells(DateTime.MinValue, DayOfWeek.Sunday)[0]);
            // The last month's grid is cut short and ends at the last representable day.
            IList<DateTime> last = EntryPickerMath.MonthCells(new DateTime(9999, 12, 5), DayOfWeek.Sunday);
            Assert.True(last.Count < EntryPickerMath.Cells);
            Assert.Equal(DateTime.MaxValue.Date, last[last.Count - 1]);

            // Today and the chosen day carry times, yet IsToday and IsChosen match on the date
            // alone.
            IList<CalendarDayCell> page = EntryPickerMath.Page(new DateTime(2026, 3, 17), DayOfWeek.Monday,
                new DateTime(2026, 3, 17, 9, 30, 0), new DateTime(2026, 3, 20, 15, 0, 0), CultureInfo.InvariantCulture);
            // The leading cell from the previous month is marked out of month but still shows its
            // day number.
            Assert.False(page[0].InMonth);
            Assert.Equal("23", page[0].Text);
            Assert.Equal(new DateTime(2026, 3, 17), page.Single(c => c.IsToday).Day);
            Assert.Equal(new DateTime(2026, 3, 20), page.Single(c => c.IsChosen).Day);
            Assert.Equal("Mo", EntryPickerMath.WeekdayHeads(CultureInfo.InvariantCulture, DayOfWeek.Monday)[0]);
        }

        [Fact]
        public void MonthStepsStayInsideTheCalendarAndTheClockReadsTwelveForNoonAndMidnight()
        {
            // Steps land on the 1st: ten months on from March wraps into the next year's January.
            Assert.Equal(new DateTime(2025, 1, 1), EntryPickerMath.StepMonth(new DateTime(2024, 3, 9), 10));
            // Starting from the 31st is fine, because the result is always a 1st.
            Assert.Equal(new DateTime(2023, 12, 1), EntryPickerMath.StepMonth(new DateTime(2024, 1, 31), -1));
            // Steps past either end of the calendar stop at its first or last month.
            Assert.Equal(new DateTime(9999, 12, 1), EntryPickerMath.StepMonth(new DateTime(9999, 11, 1), 5));
            Assert.Equal(new DateTime(1, 1, 1), EntryPickerMath.StepMonth(new DateTime(1, 2, 1), -5));

            // 0 and 12 both read 12, 13 reads 1, and -1 wraps to 11.
            Assert.Equal(12, EntryPickerMath.ClockHour(0));
            Assert.Equal(12, EntryPickerMath.ClockHour(12));
            Assert.Equal(1, EntryPickerMath.ClockHour(13));
            Assert.Equal(11, EntryPickerMath.ClockHour(-1));
            // 12 AM is hour 0, 12 PM is 12 and 1 PM is 13.
            Assert.Equal(0, EntryPickerMath.HourOfDay(12, false));
            Assert.Equal(12, EntryPickerMath.HourOfDay(12, true));
            Assert.Equal(13, EntryPickerMath.HourOfDay(1, true));
            Assert.True(EntryPickerMath.Uses24Hour(CultureInfo.InvariantCulture));
            Assert.False(EntryPickerMath.Uses24Hour(new CultureInfo("en-US")));
        }
    }
}
