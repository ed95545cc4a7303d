/*
 * Checks the desk's static rule helpers with fixed numbers: layout picking with a margin at each
 * width break, save batching over nested scopes, limit-order matrix scale, nudge, fill-now and
 * partner lookup, order life and origin texts, the protective stop and take-profit levels. Only
 * SaveBatch holds state, counted through the delegate it calls on its outermost close.
 */
using System;
using System.Collections.Generic;
using EvvoTia.BrokeragePlusV2;
using Xunit;

namespace Tests.BrokeragePlusV2
{
    /// <summary>
    /// The Brokerage Plus ver2 desk's own rules: the layout by width, the batched settings saves,
    /// the limit-order matrix, the protective stop and the take-a-gain levels.
    /// </summary>
    public class DeskRulesTests
    {
        [Fact]
        public void TheLayoutFollowsTheWidthWithRoomAtEachBreak()
        {
            // With no current layout there is no margin, so 1450, over the Wide break, is taken as
            // Wide at once.
            Assert.Equal(BPlusLayout.Wide, BPlusLayoutRules.Pick(1450, null));
            // From Medium, Wide needs 1440 + 24 and Compact needs under 720 - 24.
            Assert.Equal(BPlusLayout.Medium, BPlusLayoutRules.Pick(1450, BPlusLayout.Medium));
            // 1470 clears 1440 + 24 = 1464, so Medium gives way to Wide, where 1450 did not.
            Assert.Equal(BPlusLayout.Wide, BPlusLayoutRules.Pick(1470, BPlusLayout.Medium));
            // 710 is not under 720 - 24 = 696, so Medium holds; 690 is, so the next line drops to
            // Compact.
            Assert.Equal(BPlusLayout.Medium, BPlusLayoutRules.Pick(710, BPlusLayout.Medium));
            Assert.Equal(BPlusLayout.Compact, BPlusLayoutRules.Pick(690, BPlusLayout.Medium));
            // From Wide, a width just under the break stays Wide.
            Assert.Equal(BPlusLayout.Wide, BPlusLayoutRules.Pick(1430, BPlusLayout.Wide));

            // Only the exact "Auto" picks by width; a named layout is taken, anything else is Wide.
            Assert.Equal(BPlusLayout.Compact, BPlusLayoutRules.Resolve("Auto", 500, null));
            Assert.Equal(BPlusLayout.Medium, BPlusLayoutRules.Resolve("Medium", 500, null));
            // Resolve matches case, so lower-case "auto" and null both fall back to Wide.
            Assert.Equal(BPlusLayout.Wide, BPlusLayoutRules.Resolve("auto", 500, null));
            Assert.Equal(BPlusLayout.Wide, BPlusLayoutRules.Resolve(null, 500, null));
            // TicketDockWidth picks the narrow ticket at 700 and the wide one at 760.
            Assert.Equal(BPlusLayoutRules.TicketNarrowWidth, BPlusLayoutRules.TicketDockWidth(700));
            Assert.Equal(BPlusLayoutRules.TicketWideWidth, BPlusLayoutRules.TicketDockWidth(760));
        }

        [Fact]
        public void ABatchSavesOnceWhenItsOutermostScopeClosesAndOnlyIfAskedTo()
        {
            int saves = 0;
            // The delegate stands for the save, so saves counts how often the batch writes.
            var batch = new SaveBatch(() => saves++);
            // Outside any scope Hold returns false and leaves nothing pending.
            Assert.False(batch.Hold());

            // A scope in which Hold was never called closes without saving.
            using (batch.Begin()) { }
            Assert.Equal(0, saves);

            IDisposable outer = batch.Begin();
            IDisposable inner = batch.Begin();
            // Inside a scope Hold returns true and leaves a save pending for the outermost close.
            Assert.True(batch.Hold());
            inner.Dispose();
            // Closing the inner scope neither saves nor ends the batch while the outer scope is
            // open.
            Assert.Equal(0, saves);
            Assert.True(batch.Active);
            // A scope disposed twice ends the batch once.
            inner.Dispose();
            Assert.True(batch.Active);
            outer.Dispose();
            // The outer close runs the pending save exactly once and ends the batch.
            Assert.Equal(1, saves);
            Assert.False(batch.Active);
            // Disposing the outer scope again does not save a second time.
            outer.Dispose();
            Assert.Equal(1, saves);
        }

        [Fact]
        public void TheMatrixScaleWidensAtOnceAndShrinksWithRoomToSpare()
        {
            // A value of 2.5 on scale 1 widens it to 3, and -2.5 does the same, so only the size
            // counts.
            Assert.Equal(3, LimitOrderMatrixMath.PercentScale(1, 2.5));
            Assert.Equal(3, LimitOrderMatrixMath.PercentScale(1, -2.5));
            // On scale 5, 1.7 leaves enough room to shrink to 3, but 4 does not, so the next line
            // stays at 5.
            Assert.Equal(3, LimitOrderMatrixMath.PercentScale(5, 1.7));
            Assert.Equal(5, LimitOrderMatrixMath.PercentScale(5, 4));
            Assert.Equal(50, LimitOrderMatrixMath.PercentScale(1, 400));
            // Beyond the scale an order pins to the edge; no scale puts it on the middle line.
            Assert.Equal(0, LimitOrderMatrixMath.Y(9, 3, 50, 50));
            Assert.Equal(50, LimitOrderMatrixMath.Y(9, 0, 50, 50));
            // A 30-day span is shown through a 7-day window.
            Assert.Equal(TimeSpan.FromDays(7), LimitOrderMatrixMath.TimeWindow(TimeSpan.FromDays(30)));
        }

        [Fact]
        public void MatrixHoldsMoveALimitByTheTickGridAndNeverPastThePrice()
        {
            // 0.3% of 50 is 0.15; closer stops at the last price, further goes the other way.
            Assert.Equal(50.10m, LimitOrderMatrixMath.Nudge(true, 50m, 50.10m, true));
            // Further on a buy lowers the limit by the whole step: 50 - 0.15 = 49.85.
            Assert.Equal(49.85m, LimitOrderMatrixMath.Nudge(true, 50m, 50.10m, false));
            // Closer with no last price gives null, but further still moves (next line).
            Assert.Null(LimitOrderMatrixMath.Nudge(true, 50m, null, true));
            // A sell moves further by rising: 50 + 0.15 = 50.15.
            Assert.Equal(50.15m, LimitOrderMatrixMath.Nudge(false, 50m, null, false));
            // Below a dollar the step keeps four places: 0.3% of 0.50 is 0.0015, giving 0.5015.
            Assert.Equal(0.5015m, LimitOrderMatrixMath.Nudge(false, 0.50m, 0.40m, false));

            // Fill Now goes half a percent through the quote, rounded outward onto the tick.
            Assert.Equal(20.10m, LimitOrderMatrixMath.MarketableLimit(true, 19.9m, 20m, null));
            Assert.Equal(19.90m, LimitOrderMatrixMath.MarketableLimit(false, 20m, 20.1m, null));
            // A zero third price falls back to the fourth: 10 × 1.005 = 10.05.
            Assert.Equal(10.05m, LimitOrderMatrixMath.MarketableLimit(true, null, 0m, 10m));
            Assert.Null(LimitOrderMatrixMath.MarketableLimit(true, null, null, null));

            // Cancel moves no price, so there is no hold target.
            Assert.Null(LimitOrderMatrixMath.HoldTarget(OrdersHeaderText.MatrixAction.Cancel, true, 20m, 19.9m, 20m, 20m));
            // A Fill Now never lowers a buy.
            Assert.Null(LimitOrderMatrixMath.HoldTarget(OrdersHeaderText.MatrixAction.FillNow, true, 25m, 19.9m, 20m, 20m));
            // A buy at 19 is raised to the Fill Now price, 20.10.
            Assert.Equal(20.10m, LimitOrderMatrixMath.HoldTarget(OrdersHeaderText.MatrixAction.FillNow, true, 19m, 19.9m, 20m, 20m));
            // Closer steps a buy at 19 up by 0.3%: 19.057, rounded onto the tick as 19.06.
            Assert.Equal(19.06m, LimitOrderMatrixMath.HoldTarget(OrdersHeaderText.MatrixAction.Closer, true, 19m, 19.9m, 20m, 20m));
        }

        [Fact]
        public void AnOrdersPartnerIsTheNearestWorkingOppositeOrderOnTheSameSymbolAndAccount()
        {
            DateTime t = new DateTime(2026, 3, 2, 10, 0, 0);
            var orders = new List<Tuple<string, string, bool, bool, DateTime>>
            {
                Tuple.Create("AAPL", "A1", true, true, t),
                Tuple.Create("aapl", "A1", false, true, t.AddMinutes(30)),
                Tuple.Create("AAPL", "A1", false, true, t.AddMinutes(5)),
                Tuple.Create("AAPL", "A2", false, true, t.AddMinutes(1)),
                Tuple.Create("AAPL", "A1", false, false, t),
            };
            // The five selectors hand PartnerIndex each tuple's items in order.
            Func<int, int> partner = i => LimitOrderMatrixMath.PartnerIndex(orders, i, o => o.Item1, o => o.Item2, o => o.Item3, o => o.Item4, o => o.Item5);
            // Order 0 has candidates 1 and 2, since 3 is on another account and 4 is not working;
            // 2 is 5 minutes away against 30, so it wins.
            Assert.Equal(2, partner(0));
            // Order 1 pairs with 0 although its symbol is lower case, so symbols are compared
            // without case.
            Assert.Equal(0, partner(1));
            Assert.Equal(-1, partner(3));
            // A non-working order gets no partner, and an index past the list gives -1 rather than
            // throwing.
            Assert.Equal(-1, partner(4));
            Assert.Equal(-1, partner(9));
        }

        [Fact]
        public void AnOrdersLifeIsToldFromItsTimeInForce()
        {
            DateTime now = new DateTime(2026, 3, 2, 15, 0, 0);
            // At 3 PM a day order runs to 4 PM, 1 h away; with the second argument true and no
            // time in force the end moves to 8 PM, 5 h away.
            Assert.Equal("Open until 4:00 PM today - 1 h left", LimitOrderMatrixMath.LifeText("day", false, null, now));
            Assert.Equal("Open until 8:00 PM today - 5 h left", LimitOrderMatrixMath.LifeText(null, true, null, now));
            // Time in force is read without case ("day", "DAY", "ioc"); at 5 PM the day order's
            // session is over.
            Assert.Equal("A day order - today's session is over", LimitOrderMatrixMath.LifeText("DAY", false, null, now.AddHours(2)));
            Assert.Equal("Its good-till date has passed", LimitOrderMatrixMath.LifeText("GTD", false, now.AddMinutes(-1), now));
            // A GTD with no date only names its time in force.
            Assert.Equal("Time in force: GTD", LimitOrderMatrixMath.LifeText("GTD", false, null, now));
            Assert.Equal("Fills at once or not at all", LimitOrderMatrixMath.LifeText("ioc", false, null, now));
            // A buy at 50 with the price at 49.5 has been gone through by 0.50, which is 1.0% of
            // 50.
            Assert.Equal("The price went through it by $0.50 (1.0%) - check it", LimitOrderMatrixMath.AwayText(true, 50m, 49.5m));
            Assert.Equal("No live price yet", LimitOrderMatrixMath.AwayText(true, 50m, null));
        }

        [Fact]
        public void AnOrdersOriginPrefersTheMoneyMachineMarkThenTheStrategyMark()
        {
            // The first flag wins over the second; with neither set, the third decides between
            // Unknown and Manual.
            Assert.Equal(LimitOrderMatrixMath.OrderOrigin.MoneyMachine, LimitOrderMatrixMath.OriginOf(true, true, true));
            Assert.Equal(LimitOrderMatrixMath.OrderOrigin.Strategy, LimitOrderMatrixMath.OriginOf(false, true, true));
            Assert.Equal(LimitOrderMatrixMath.OrderOrigin.Unknown, LimitOrderMatrixMath.OriginOf(false, false, true));
            Assert.Equal(LimitOrderMatrixMath.OrderOrigin.Manual, LimitOrderMatrixMath.OriginOf(false, false, false));
            // A blank strategy name falls back to "alert strategy", and the position's strategy is
            // trimmed before it is shown.
            Assert.Equal("Strategy: alert strategy", LimitOrderMatrixMath.OriginText(LimitOrderMatrixMath.OrderOrigin.Strategy, " ", null));
            Assert.Equal("Origin unknown - its position's strategy is Gap", LimitOrderMatrixMath.OriginText(LimitOrderMatrixMath.OrderOrigin.Unknown, null, " Gap "));
        }

        [Fact]
        public void TheProtectiveStopSitsOffTheEntryAtLeastTheMinimumAway()
        {
            Assert.True(ProtectiveStopPrice.Applies(0m, true, false));
            Assert.False(ProtectiveStopPrice.Applies(2m, true, true));
            Assert.False(ProtectiveStopPrice.Applies(0m, false, false));

            // With true the stop sits above the entry: 20 + 5% = 21; a minimum of 2 pushes it to
            // 22.
            Assert.Equal(21.0, ProtectiveStopPrice.FromPercent(true, 20.0, 5m, 0m), 6);
            Assert.Equal(22.0, ProtectiveStopPrice.FromPercent(true, 20.0, 5m, 2m), 6);
            // With false the stop sits below: 50 - 1% = 49.5, and a minimum of 2 pushes it to 48.
            Assert.Equal(49.5, ProtectiveStopPrice.FromPercent(false, 50.0, 1m, 0m), 6);
            Assert.Equal(48.0, ProtectiveStopPrice.FromPercent(false, 50.0, 1m, 2m), 6);
            // Under the minimum the floor would go below zero, so the percent stop stays.
            Assert.Equal(0.76, ProtectiveStopPrice.FromPercent(false, 0.80, 5m, 1m), 6);
        }

        [Fact]
        public void ATakeLevelSellsItsShareButAlwaysLeavesOneHeld()
        {
            Assert.False(MoneyMachineTakeLevels.IsConfigured(3m, 0m));
            // A 3% level is 10.3 on one side of 10 and 9.7 on the other.
            Assert.Equal(10.3m, MoneyMachineTakeLevels.LevelPrice(10m, 3m, true));
            Assert.Equal(9.7m, MoneyMachineTakeLevels.LevelPrice(10m, 3m, false));
            // 9.6 is past 9.7 and counts as reached; 10.2 falls short of 10.3.
            Assert.True(MoneyMachineTakeLevels.HasReached(10m, 9.6m, false, 3m));
            Assert.False(MoneyMachineTakeLevels.HasReached(10m, 10.2m, true, 3m));
            // A zero first argument gives a 0% gain instead of dividing by zero.
            Assert.Equal(0m, MoneyMachineTakeLevels.GainPercentAt(0m, 5m, true));

            Assert.Equal(1m, MoneyMachineTakeLevels.PlannedShares(1m, 10m));
            Assert.Equal(50m, MoneyMachineTakeLevels.SharesToSell(100m, 50m, 100m));
            // With only 30 held, selling 50 is cut to 29 so one share stays.
            Assert.Equal(29m, MoneyMachineTakeLevels.SharesToSell(100m, 50m, 30m));
            Assert.True(MoneyMachineTakeLevels.IsTaken(0, 1));
            Assert.False(MoneyMachineTakeLevels.IsTaken(1, 1));
        }
    }
}
