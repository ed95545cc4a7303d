/*
 * Checks the wording MomentumText builds for the caption and footer from a momentum state, a
 * reading and a current time passed in, along with its helpers for times, ages and market words.
 */
using System;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MarketMomentumV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>Market Momentum v2's caption and footer, which say how fresh the reading on screen is.</summary>
    public class MomentumTextTests
    {
        [Fact]
        public void TheCaptionAndFooterSayHowFreshTheReadingIs()
        {
            // The clock is fixed at 11:00, so a reading three minutes old prints as 10:57.
            DateTime now = new DateTime(2026, 3, 9, 11, 0, 0);
            var reading = new MarketMomentum { AsOf = now.AddMinutes(-3), Received = now.AddMinutes(-3), MarketState = " PreMarket " };
            Assert.Equal("", MomentumText.CaptionNote(MomentumState.Live, reading, now));
            Assert.Equal("Last reading 10:57", MomentumText.CaptionNote(MomentumState.Stale, reading, now));
            Assert.Equal("No new reading", MomentumText.CaptionNote(MomentumState.Resuming, null, now));
            Assert.Equal("Market pre-market · as of 10:57", MomentumText.Footer(MomentumState.Live, reading, now));
            Assert.Equal("No new reading for 3 min · last at 10:57", MomentumText.Footer(MomentumState.Stale, reading, now));
            // The extra 45 changes the stale footer from the reading's age to seconds of silence
            // from the feed.
            Assert.Equal("Nothing from the feed for 45 s · last reading 10:57", MomentumText.Footer(MomentumState.Stale, reading, now, 45));

            reading.AsOf = now.AddDays(-1);
            reading.MarketState = "regularHalfDay";
            // AsOf moved back a day prints as yesterday, while the three minutes still come from
            // Received, which was left unchanged.
            Assert.Equal("Market open, half day · as of yesterday 11:00 · no new bar for 3 min", MomentumText.Footer(MomentumState.Quiet, reading, now));
            Assert.Equal("Mar 2 11:00", MomentumText.When(now.AddDays(-7), now));
            // A negative age prints as zero seconds.
            Assert.Equal("0 s", MomentumText.Age(TimeSpan.FromSeconds(-5)));
            Assert.Equal("2 h", MomentumText.Age(TimeSpan.FromHours(2)));
            Assert.Equal("odd", MomentumText.MarketWord(" ODD "));
        }
    }
}
