/*
 * Pins down ServerFormats' conversions between time_t, UTC and the server's Eastern clock across
 * both daylight saving changes, along with its culture-independent number parsing and formatting.
 * Fixed instants and a forced German culture keep the results from depending on the machine
 * running the tests.
 */
using System;
using CyleNia.MiscSupport;
using Xunit;

namespace Tests.Foundation
{
    public class ServerFormatsTests
    {
        [Fact]
        public void TimeTRoundTripsAcrossTheDaylightSavingChanges()
        {
            // 2024-03-10 06:59:59 UTC is 01:59:59 EST; one second later it is 03:00:00 EDT.
            Assert.Equal(new DateTime(2024, 3, 10, 1, 59, 59), ServerFormats.FromTimeT(1710053999).Value);
            // This value is one second after the previous one, yet the clock reads an hour later,
            // because the skipped hour never appears.
            Assert.Equal(new DateTime(2024, 3, 10, 3, 0, 0), ServerFormats.FromTimeT(1710054000).Value);
            Assert.Equal(1710054000L, ServerFormats.ToTimeT(new DateTime(2024, 3, 10, 3, 0, 0)));

            // Every minute of the day of the autumn change, read on the server's clock and written
            // back, gives the same time_t (the repeated hour is read as standard time).
            long start = 1730606400; // 2024-11-03 04:00 UTC, midnight EDT
            // 1440 steps of 60 seconds cover the whole day of the autumn change.
            for (long timeT = start; timeT < start + 86400; timeT += 60)
            {
                DateTime server = ServerFormats.FromTimeT(timeT).Value;
                long back = ServerFormats.ToTimeT(server);
                bool repeatedHour = server.Hour == 1;
                // In the repeated hour, two time_t values show the same clock time, and ToTimeT
                // returns the standard-time one, 3600 seconds after the daylight reading.
                Assert.True(back == timeT || (repeatedHour && back == timeT + 3600), server + " gave " + back);
            }

            Assert.Null(ServerFormats.ToTimeT((DateTime?)null));
            // A DateTime already marked Utc converts directly, with no Eastern offset; midnight
            // gives a whole number of days since 1970.
            Assert.Equal(1704067200L, ServerFormats.ToTimeT(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void UtcTimesAreShownOnTheEasternClock()
        {
            // The summer pair is four hours apart and the winter pair five.
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), new DateTime(2024, 7, 1, 16, 0, 0, DateTimeKind.Utc).FromUtc());
            Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), ServerFormats.FromUtc(new DateTime(2024, 1, 15, 17, 0, 0)));
            Assert.Null(ServerFormats.FromUtc((DateTime?)null));
            Assert.Equal(new DateTime(2024, 1, 15, 17, 0, 0), new DateTime(2024, 1, 15, 12, 0, 0).ToUtc());
            Assert.Equal(DateTimeKind.Utc, new DateTime(2024, 1, 15, 12, 0, 0).ToUtc().Kind);
            // FromIANA reads the time in the named zone and returns it on the Eastern clock: 17:00
            // in London in summer is 12:00 Eastern.
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), ServerFormats.FromIANA(new DateTime(2024, 7, 1, 17, 0, 0), "Europe/London"));
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), ServerFormats.FromIANA(new DateTime(2024, 7, 1, 16, 0, 0), "UTC"));

            TimeSpan offset = ServerFormats.CurrentTimeZone.GetUtcOffset(DateTime.UtcNow);
            // Now must be within five seconds of UTC plus the zone's current offset, allowing for
            // the time between the two reads.
            Assert.True(Math.Abs((ServerFormats.Now - DateTime.UtcNow.Add(offset)).TotalSeconds) < 5);
        }

        [Fact]
        public void NumbersFromTheServerReadTheSameInEveryCulture()
        {
            System.Globalization.CultureInfo before = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.True(ServerFormats.TryParse("12.75", out double price));
                Assert.Equal(12.75, price);
                Assert.False(ServerFormats.TryParse("n/a", out price));

                decimal close = 3m;
                // A failed parse leaves the ref value unchanged, so the caller's starting value
                // serves as the fallback.
                Assert.False(ServerFormats.TryParse("", ref close));
                Assert.Equal(3m, close);
                Assert.True(ServerFormats.TryParse("101.5", ref close));
                Assert.Equal(101.5m, close);
                // Under de-DE the separator would be a comma; the output uses a point.
                Assert.Equal("0.5", ServerFormats.ToJavascriptString(0.5));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}
