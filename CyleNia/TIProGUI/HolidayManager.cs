using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The days on which the market is closed although they are weekdays. The list comes from the
    /// server ("command get_holidays"; the answer is an API element with one HOLIDAY child a day,
    /// its date attribute written yyyy-MM-dd in the market's time zone). The main window asks
    /// again every midnight; each answer replaces the list. Until the first answer no weekday
    /// counts as a holiday.
    /// </summary>
    public class HolidayManager
    {
        private static readonly HolidayManager _instance = new HolidayManager();

        public static HolidayManager Instance()
        {
            return _instance;
        }

        private readonly object _lock = new object();
        private HashSet<DateTime> _holidays = new HashSet<DateTime>();

        /// <summary>
        /// Asks the server for the holidays through the main connection.
        /// </summary>
        public void RequestHolidays()
        {
            IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster("");
            ISendManager sendManager = connectionMaster == null ? null : connectionMaster.SendManager;
            if (sendManager == null)
            {
                return;
            }
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "get_holidays"), Response);
        }

        private void Response(byte[] body, object clientId)
        {
            XmlDocument document = XmlHelper.Get(body);
            if (document == null || document.DocumentElement == null || document.DocumentElement.Name != "API"
                || document.DocumentElement.GetAttribute("type") == "error")
            {
                return;
            }
            SetHolidays(HolidaysFrom(document.DocumentElement));
        }

        /// <summary>
        /// The dates of the HOLIDAY children of an answer; unreadable dates are skipped.
        /// </summary>
        internal static IEnumerable<DateTime> HolidaysFrom(XmlNode api)
        {
            foreach (XmlElement holiday in XmlHelper.Enum(api))
            {
                DateTime date;
                if (holiday.Name == "HOLIDAY"
                    && DateTime.TryParseExact(holiday.GetAttribute("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    yield return date;
                }
            }
        }

        internal void SetHolidays(IEnumerable<DateTime> holidays)
        {
            HashSet<DateTime> days = new HashSet<DateTime>();
            foreach (DateTime day in holidays)
            {
                days.Add(day.Date);
            }
            lock (_lock)
            {
                _holidays = days;
            }
        }

        /// <summary>
        /// True when the market does not open at all on the calendar day of date: a weekend or
        /// a holiday of the market. Only the date counts, not the time or the time zone.
        /// </summary>
        public bool IsMarketClosed(DateTime date)
        {
            DateTime marketDate = date.Date;
            if (marketDate.DayOfWeek == DayOfWeek.Saturday || marketDate.DayOfWeek == DayOfWeek.Sunday)
            {
                return true;
            }
            lock (_lock)
            {
                return _holidays.Contains(marketDate.Date);
            }
        }
    }
}
