/*
 * Runs the strategy trades window's private filter method by reflection over four fixed trades and
 * checks which symbols it keeps. Filter builds the form without running its constructor, passes
 * the trade list and the filter names, and maps the result to symbols so the assertions compare
 * letters in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AIStrategyWindow;
using CyleNia.TIProGUI.AI;
using Xunit;

namespace Tests.AI
{
    /// <summary>
    /// The filters of the strategy trades window (its filter list's names), applied as the window
    /// applies them to the trades it holds.
    /// </summary>
    public class StrategyTradesFiltersTests
    {
        /// <summary>
        /// Open or closed follows ExitTime: A and C leave it unset and pass Open Positions, while B
        /// and D set it and pass Closed Positions.
        /// </summary>
        private static readonly StrategyTrade LongOpen = new StrategyTrade { Symbol = "A", IsLong = true, FullRiskProfit = 50 };
        private static readonly StrategyTrade LongClosed = new StrategyTrade { Symbol = "B", IsLong = true, FullRiskProfit = -20, ExitTime = DateTime.Today };
        /// <summary>
        /// No FullRiskProfit is set here, so C keeps the type's default and both profit filters
        /// leave it out.
        /// </summary>
        private static readonly StrategyTrade ShortOpen = new StrategyTrade { Symbol = "C", IsLong = false };
        private static readonly StrategyTrade ShortClosed = new StrategyTrade { Symbol = "D", IsLong = false, FullRiskProfit = 10, ExitTime = DateTime.Today };

        private static List<string> Filter(params string[] filters)
        {
            // The rules need no window state, so the form is not built (no window is shown).
            object form = FormatterServices.GetUninitializedObject(typeof(StrategyTradesForm));
            // The method is found by its name string, so renaming it leaves compute null and
            // Invoke fails.
            MethodInfo compute = typeof(StrategyTradesForm).GetMethod("computeFilteredStrategyTrades", BindingFlags.Instance | BindingFlags.NonPublic);
            List<StrategyTrade> trades = new List<StrategyTrade> { LongOpen, LongClosed, ShortOpen, ShortClosed };
            return ((List<StrategyTrade>)compute.Invoke(form, new object[] { trades, filters.ToList() })).Select(t => t.Symbol).ToList();
        }

        [Fact]
        public void FiltersAreCombinedSoATradeMustPassEach()
        {
            // With no filter names, all four trades come back in input order.
            Assert.Equal(new[] { "A", "B", "C", "D" }, Filter());
            Assert.Equal(new[] { "A" }, Filter("All Long Strategies", "Open Positions"));
            Assert.Equal(new[] { "D" }, Filter("All Short Strategies", "Closed Positions"));
        }

        [Fact]
        public void AnyProfitableAndAnyLosingLeaveOutTradesWithoutAProfitYet()
        {
            // A (50) and D (10) count as profitable and B (-20) as losing, while C appears in
            // neither.
            Assert.Equal(new[] { "A", "D" }, Filter("Any Profitable Trades"));
            Assert.Equal(new[] { "B" }, Filter("Any Losing Trades"));
        }
    }
}
