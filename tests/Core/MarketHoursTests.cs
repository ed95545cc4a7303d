/*
 * Checks GuiEnvironment's market-calendar helpers: weekend days counted as closed, business-day
 * arithmetic, session boundaries in the market time zone, minutes between optional times, and
 * conversion between UTC, market time and the local clock. All expected values are fixed, so the
 * tests do not depend on today's date. The conversion test touches the machine's local zone only
 * through a round trip back to UTC.
 */
using System;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    public class MarketHoursTests
    {
        [Fact]
        public void WeekendsAreClosedDaysAndBusinessDaysSkipThem()
        {
            // A Friday at half past nine in the morning. The two days after it are the weekend.
            DateTime friday = new DateTime(2026, 12, 11, 9, 30, 0);
            Assert.False(GuiEnvironment.IsMarketClosed(friday));
            Assert.True(GuiEnvironment.IsMarketClosed(friday.AddDays(1)));
            Assert.True(GuiEnvironment.IsMarketClosed(friday.AddDays(2)));

            // One business day after a Friday is the Monday, at the same time of day.
            Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), GuiEnvironment.AddBusinessDays(friday, 1));
            // Five business days from a Friday land on the next Friday, skipping one weekend.
            // Minus one goes back to the Thursday.
            Assert.Equal(new DateTime(2026, 12, 18, 9, 30, 0), GuiEnvironment.AddBusinessDays(friday, 5));
            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), GuiEnvironment.AddBusinessDays(friday, -1));
        }

        [Fact]
        public void TheSessionsOfADayFollowTheMarketHours()
        {
            DateTime day = new DateTime(2026, 12, 10);
            // Open is 9.5 hours into the day (9:30) and close is at 16:00 on the same day,
            // whatever time of day is passed in.
            Assert.Equal(day.AddHours(9.5), GuiEnvironment.GetMarketOpenInMarketTimeZone(day.AddHours(13)));
            Assert.Equal(day.AddHours(16), GuiEnvironment.GetMarketCloseInMarketTimeZone(day.AddHours(1)));

            // Pre-market ends at the open: 9:00 counts and 9:30 does not. Post-market starts
            // exactly at 16:00, and 23:00 still counts.
            Assert.True(GuiEnvironment.IsPreMarket(day.AddHours(9)));
            Assert.False(GuiEnvironment.IsPreMarket(day.AddHours(9.5)));
            Assert.False(GuiEnvironment.IsPostMarket(day.AddHours(15.99)));
            Assert.True(GuiEnvironment.IsPostMarket(day.AddHours(16)));
            Assert.True(GuiEnvironment.IsPostMarket(day.AddHours(23)));
        }

        [Fact]
        public void MinutesBetweenMissingTimesAreZero()
        {
            DateTime entry = new DateTime(2026, 12, 10, 10, 0, 0);
            Assert.Equal(90, GuiEnvironment.MinutesBetweenDates(entry, entry.AddMinutes(90)));
            // A null on either side gives 0 instead of throwing.
            Assert.Equal(0, GuiEnvironment.MinutesBetweenDates(entry, null));
            Assert.Equal(0, GuiEnvironment.MinutesBetweenDates(null, entry));
        }

        [Fact]
        public void MarketTimesConvertToTheUsersClockAndBack()
        {
            DateTime utc = new DateTime(2026, 7, 1, 14, 0, 0, DateTimeKind.Utc);
            // 14:00 UTC in July is 10:00 in New York (daylight saving time).
            Assert.Equal(new DateTime(2026, 7, 1, 10, 0, 0), GuiEnvironment.ToMarketTimeZone(utc));
            // 10:00 market time converted to the local zone and back to UTC must give the same
            // 14:00 UTC instant.
            DateTime local = GuiEnvironment.ConvertTimeCheckingKindProperty(new DateTime(2026, 7, 1, 10, 0, 0), GuiEnvironment.GetMarketTimeZone(), TimeZoneInfo.Local);
            Assert.Equal(utc, local.ToUniversalTime());
        }
    }
}
