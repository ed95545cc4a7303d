using System;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// Calendar helpers for month views that show whole weeks, Sunday to Saturday.
    /// </summary>
    public static class TimeAndDate
    {
        /// <summary>
        /// The Sunday on or before the date (the time of day is dropped).
        /// </summary>
        public static DateTime SundayOfWeek(this DateTime date)
        {
            return date.Date.AddDays(-(int)date.DayOfWeek);
        }

        /// <summary>
        /// The Saturday on or after the date, which ends its week (the time of day is dropped).
        /// </summary>
        public static DateTime SaturdayOfWeek(this DateTime date)
        {
            return date.Date.AddDays(DayOfWeek.Saturday - date.DayOfWeek);
        }

        /// <summary>
        /// The Saturday that ends the last week of the date's month: the month's last day when
        /// that is a Saturday, else the Saturday after it.
        /// </summary>
        public static DateTime SaturdayOfLastWeek(this DateTime date)
        {
            DateTime lastDay = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            return lastDay.AddDays(DayOfWeek.Saturday - lastDay.DayOfWeek);
        }
    }
}
