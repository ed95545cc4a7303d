/*
 * Checks rules of the charting and trading types on fixed inputs, with no server. Each test builds
 * small values, calls one static method or helper, and compares the result with numbers worked out
 * by hand. No test depends on another. The race tests share the Row helper, which builds a row
 * holding only a symbol and a change.
 */
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.TIProGUI.OddsMakerV2;
using CyleNia.TIProGUI.RealTimeStockRace;
using CyleNia.TIProGUI.SymbolPlus;
using Xunit;

namespace Tests.Charting
{
    /// <summary>
    /// The rules of the charting and trading types: the one-cancels-the-other of a Trade RS pair, its
    /// protective stop, support and resistance, nice axis ticks, a new alert window's columns, the
    /// race order and the OddsMaker's default account.
    /// </summary>
    public class ChartingRulesTests
    {
        [Theory]
        [InlineData("Submitted", 0, 100, RsLegState.Working)]
        [InlineData("PartiallyFilled", 40, 100, RsLegState.Partial)]
        [InlineData("Submitted", 100, 100, RsLegState.Filled)]
        [InlineData("Canceled", 0, 100, RsLegState.Cancelled)]
        [InlineData("Rejected", 0, 100, RsLegState.Rejected)]
        public void ALegsStateComesFromItsStatusAndFill(string status, double filled, double shares, RsLegState expected)
        {
            // A fill equal to the shares outranks the status, so a Submitted leg with 100 of 100
            // filled counts as Filled, while 40 of 100 gives Partial.
            Assert.Equal(expected, RsOco.StateOf(status, filled, shares));
        }

        [Fact]
        public void AFilledBuyCancelsTheWorkingShortAndIsProtected()
        {
            // The arguments are the buy leg's state and filled shares, then the short leg's.
            RsOcoAction action = RsOco.Decide(RsLegState.Filled, 100, RsLegState.Working, 0);

            Assert.True(action.CancelShort);
            Assert.False(action.CancelBuy);
            Assert.True(action.ProtectBuy);
            Assert.False(action.BothFilled);
        }

        [Fact]
        public void ALegNeverSentCancelsNothing()
        {
            // Even with the short still working, a rejected buy cancels neither leg.
            RsOcoAction action = RsOco.Decide(RsLegState.Rejected, 0, RsLegState.Working, 0);

            Assert.False(action.CancelShort);
            Assert.False(action.CancelBuy);
        }

        [Fact]
        public void TwoFilledLegsAreBothFilled()
        {
            // A partial fill of 30 on the short is enough for BothFilled once the buy is filled.
            Assert.True(RsOco.Decide(RsLegState.Filled, 100, RsLegState.Partial, 30).BothFilled);
        }

        [Fact]
        public void TheStopIsTheWiderOfPercentAndMinimumButNoWiderThanTheCap()
        {
            var defaults = new RsTradeDefaults { StopPercent = 1, StopMinimumDollars = 0.5, MaxStopPercent = 4 };

            // For a buy at 20, 1% is 0.20 and the 0.50 minimum is wider, so the stop is 19.50. For
            // a short at 100, 1% is 1.00, which is wider than 0.50, so the stop sits above at 101.
            Assert.Equal(19.5, RsTradePlan.StopFor(20, true, defaults));
            Assert.Equal(101, RsTradePlan.StopFor(100, false, defaults));
            defaults.StopMinimumDollars = 10;
            // A 10 dollar minimum would be 10% of 100, past the 4% cap, so the cap's 4 dollars
            // gives 96. A fresh RsTradeDefaults gives no stop.
            Assert.Equal(96, RsTradePlan.StopFor(100, true, defaults));
            Assert.Null(RsTradePlan.StopFor(100, true, new RsTradeDefaults()));
        }

        [Fact]
        public void SupportAndResistanceAreTheRunsLowAndHighWithTheirTouches()
        {
            var bars = new List<ChartBar>
            {
                new ChartBar { Low = 10.00, High = 10.50 },
                new ChartBar { Low = 10.20, High = 11.00 },
                new ChartBar { Low = 10.005, High = 10.80 },
                new ChartBar { Low = 10.40, High = 10.995 },
                new ChartBar { Low = 10.30, High = 10.60 }
            };

            // The lowest low, 10.00, is touched again at 10.005, and the highest high, 11.00,
            // again at 10.995, giving two touches each.
            SupportResistanceResult? found = SupportResistance.Find(bars, 0, bars.Count - 1);

            Assert.True(found.HasValue);
            Assert.Equal(10.00, found.Value.Support.Price);
            Assert.Equal(2, found.Value.Support.Touches);
            Assert.Equal(11.00, found.Value.Resistance.Price);
            Assert.Equal(2, found.Value.Resistance.Touches);
            // The first four bars already hold those lows and highs, yet no result is expected for
            // that shorter run.
            Assert.Null(SupportResistance.Find(bars, 0, 3));
        }

        [Fact]
        public void NiceTicksAreOneTwoOrFiveTimesAPowerOfTen()
        {
            var scale = new NiceScale(99.98, 100.02);
            scale.SetMaxTicks(5);

            // The range 99.98 to 100.02 spans 0.04, so with at most five ticks the spacing is 0.01
            // and the minimum already lies on it. Values are compared to ten decimals because they
            // are doubles.
            Assert.Equal(0.01, scale.GetTickSpacing(), 10);
            Assert.Equal(99.98, scale.GetNiceMin(), 10);

            var wide = new NiceScale(3, 97);
            wide.SetMaxTicks(5);
            // From 3 to 97 the span is 94, so the spacing grows to 20 and the minimum rounds down
            // to 0.
            Assert.Equal(20, wide.GetTickSpacing(), 10);
            Assert.Equal(0, wide.GetNiceMin(), 10);
        }

        [Fact]
        public void ANewAlertWindowGetsTheDefaultColumnsOnlyWhenItsConfigNamesNone()
        {
            // NotConfigured gets the five default columns, while a config that already shows
            // columns comes back unchanged.
            Assert.Equal("form=1&show0=D_Symbol&show1=Price&show2=FCP&show3=TV&show4=RV&col_ver=1",
                AlertConfigColumns.ForANewWindow(AlertConfigColumns.NotConfigured));
            Assert.Equal("form=1&show0=D_Symbol&show1=Price&col_ver=1",
                AlertConfigColumns.ForANewWindow("form=1&show0=D_Symbol&show1=Price&col_ver=1"));
        }

        [Fact]
        public void RacersAreOrderedByHowFarTheyMovedSinceTheStart()
        {
            var startingLine = new Dictionary<string, double>();
            // This first call fills startingLine with each symbol's first value: A 5, B 1, C 3.
            RealTimeStockRaceForm.Rank(new[] { Row("A", 5), Row("B", 1), Row("C", 3) }, "c_FCP", TopListSortType.Max, startingLine);

            List<RowData> later = RealTimeStockRaceForm.Rank(new[] { Row("A", 5.5), Row("B", 4), Row("C", 2) }, "c_FCP", TopListSortType.Max, startingLine);
            List<RowData> lows = RealTimeStockRaceForm.Rank(new[] { Row("A", 5.5), Row("B", 4), Row("C", 2) }, "c_FCP", TopListSortType.Min, startingLine);

            // Progress is the change since the start: B rose 3, A rose 0.5 and C fell 1. So Max
            // gives B, A, C, and Min puts C first.
            Assert.Equal(new[] { "B", "A", "C" }, later.Select(r => r.GetAsString("c_D_Symbol")).ToArray());
            Assert.Equal(3.0, (double)later[0].Data[RealTimeStockRaceForm.ProgressKey], 10);
            Assert.Equal("C", lows[0].GetAsString("c_D_Symbol"));
        }

        [Fact]
        public void TheDefaultAccountIsARunningOneThenTheNamedOneThenASimulatedOne()
        {
            var accounts = new List<OmMmAccount>
            {
                new OmMmAccount { Name = "Live" },
                new OmMmAccount { Name = "Sim 2", IsSim = true },
                new OmMmAccount { Name = "TI Paper Trading", IsSim = true }
            };

            // The name matches regardless of case, and with no running account the named one wins.
            OmMmAccounts.PickDefault(accounts, "ti paper trading");
            Assert.Equal("TI Paper Trading", accounts.Single(a => a.IsDefault).Name);

            accounts[0].Running = true;
            // A running account outranks the named one.
            OmMmAccounts.PickDefault(accounts, "TI Paper Trading");
            Assert.Equal("Live", accounts.Single(a => a.IsDefault).Name);

            accounts[0].Running = false;
            OmMmAccounts.PickDefault(accounts, "Nobody");
            // With nothing running and no name match, the first simulated account is picked, not
            // the live one.
            Assert.Equal("Sim 2", accounts.Single(a => a.IsDefault).Name);
        }

        [Fact]
        public void ATestsProfitFactorIsTheWinnersDollarsOverTheLosers()
        {
            // Row D has no Profit $ value and is left out, so three trades count. Winners of 1.5
            // and 0.5 over the 0.5 loss give a profit factor of 4 and a net profit of 1.5.
            OmResults results = OmResults.FromCsv("Symbol,Entry Time,Entry Price,Exit Time,Exit Price,Exit Reason,Profit $,Profit %\r\n" +
                "A,t,10,t,11,Timeout,1.5,15\r\nB,t,10,t,9.5,Stop,-0.5,-5\r\nC,t,10,t,10.5,Target,0.5,5\r\nD,t,bad,t,bad,x,,\r\n");

            Assert.Equal(3, results.Trades);
            Assert.Equal(2, results.Winners);
            Assert.Equal(1.5, results.ProfitDollars, 10);
            Assert.Equal(4, results.ProfitFactor, 10);
            // With a winner and no losers, the factor is positive infinity.
            Assert.True(double.IsPositiveInfinity(OmResults.FromCsv("Profit $\n1\n").ProfitFactor));
        }

        [Fact]
        public void ATradeRsPlanIsSizedByDollarsOverThePriceAndRefusesAnUpsideDownRange()
        {
            // 1000 dollars buys 50 shares at the 20 buy level and 40 at the 25 short level, and
            // the symbol is upper-cased.
            RsTradePlan plan = RsTradePlan.For("abc", 20, 25, RsEntryMode.AtLevels, new RsTradeDefaults { SizeInDollars = true, Size = 1000 });

            Assert.Equal("ABC", plan.Symbol);
            Assert.Equal(50, plan.Buy.Shares);
            Assert.Equal(40, plan.Short.Shares);
            Assert.True(plan.IsPair);
            // A buy level above the short level leaves nothing sendable, and null defaults are
            // accepted.
            Assert.False(RsTradePlan.For("ABC", 25, 20, RsEntryMode.AtLevels, null).AnySendable);
            Assert.True(RsTradePlan.IsRsGroup(RsTradePlan.NewGroup("ABC")));
        }

        private static RowData Row(string symbol, double change)
        {
            var row = new RowData();
            // These keys match the column names passed to Rank and read back through GetAsString.
            row.Data["c_D_Symbol"] = symbol;
            row.Data["c_FCP"] = change;
            return row;
        }
    }
}
