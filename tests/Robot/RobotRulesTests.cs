/*
 * Exercises BrokerManager's share, stop, target and time-stop calculations, the ProfitSaveExit and
 * ReduceRiskExit rules, and a few profit, order and spread properties. Each test builds its inputs
 * directly: Row turns key/value pairs into a RowData, and Strategy makes a TradingStrategy with no
 * connection. RecordingBroker stands in for IBroker, so the exits' order changes can be read back
 * instead of reaching a broker. Two process-wide statics are changed here:
 * GuiEnvironment.DataDirectory is pointed at a temp folder in the constructor, and
 * Robot.FORMULA_FILTERS is replaced by the filter tests. Dispose puts both back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using EvvoTia;
using Xunit;

namespace Tests.RobotCore
{
    /// <summary>
    /// The Robot's order maths (BrokerManager: shares, stop, target) and its two advanced exits
    /// (ProfitSaveExit, ReduceRiskExit), which move a position's orders through its broker.
    /// </summary>
    public class RobotRulesTests : IDisposable
    {
        /// <summary>
        /// Captured at construction so Dispose can restore the shared static after the test has
        /// redirected it.
        /// </summary>
        private readonly string _oldDataDirectory = GuiEnvironment.DataDirectory;
        /// <summary>
        /// The Guid in "N" form makes the folder name unique per instance, so two test runs never
        /// share a log folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "robotrules-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keeps the list reference; the tests assign a new list rather than editing this one, so
        /// putting the reference back undoes them.
        /// </summary>
        private readonly List<Filter> _oldFilters = Robot.FORMULA_FILTERS;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and its own
        /// saved globals.
        /// </summary>
        public RobotRulesTests()
        {
            Directory.CreateDirectory(_folder);
            // The exits write their log lines under the data directory.
            GuiEnvironment.DataDirectory = _folder;
        }

        public void Dispose()
        {
            GuiEnvironment.DataDirectory = _oldDataDirectory;
            Robot.FORMULA_FILTERS = _oldFilters;
            // The recursive delete also removes whatever log files the exits wrote into the
            // folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A broker that records the orders it is asked to change and answers every other call
        /// with a default value.
        /// </summary>
        private class RecordingBroker : RealProxy
        {
            public readonly List<TradeOrder> Modified = new List<TradeOrder>();

            /// <summary>
            /// Building the proxy for typeof(IBroker) makes GetTransparentProxy castable to
            /// IBroker, and every member call on it arrives at Invoke.
            /// </summary>
            public RecordingBroker() : base(typeof(IBroker)) { }

            public IBroker Broker => (IBroker)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == "ModifyOrder")
                {
                    // Only ModifyOrder is recorded, and its first argument is taken to be the
                    // TradeOrder being changed.
                    Modified.Add((TradeOrder)call.Args[0]);
                }
                // Builds a default answer: value-type returns get their zero value, such as false
                // or 0, and reference or void returns get null.
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // void is excluded because Activator.CreateInstance cannot create it.
                object value = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                // No out arguments are returned (null, 0), and the call's own context is passed
                // back.
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Arguments alternate key, value, key, value; Row() with none gives an empty row.
        /// </summary>
        private static RowData Row(params object[] pairs)
        {
            RowData row = new RowData();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                row.Data[pairs[i]] = pairs[i + 1];
            }
            return row;
        }

        private static TradingStrategy Strategy(bool isLong)
        {
            // The cast selects the constructor overload that takes an IConnectionMaster, here with
            // null.
            return new TradingStrategy((CyleNia.TIProData.Interfaces.IConnectionMaster)null) { Long = isLong };
        }

        [Fact]
        public void SharesComeFromTheRowElseFromTheStrategysSizing()
        {
            TradingStrategy strategy = Strategy(true);
            strategy.PositionSizing = TradePositionSizing.FixedDollars;
            strategy.PositionSizeValue = 10000;
            // The row's TotalShares wins: FixedDollars at 20 would give 500, but 150 is returned.
            Assert.Equal(150m, BrokerManager.GetShares(Row("Price", 20.0, "TotalShares", 150.0), strategy, 0.01));
            // 10000 / 33.33 = 300.03.
            Assert.Equal(300m, BrokerManager.GetShares(Row("Price", 33.33), strategy, 0.01));
            // A row with no price yields zero shares, not an error.
            Assert.Equal(0m, BrokerManager.GetShares(Row(), strategy, 0.01));
            // A manual row is priced at its entry limit, unless the strategy says to use the last price.
            Assert.Equal(200m, BrokerManager.GetShares(Row("Price", 50.0, "MANUALLY_INITIATED", "1", "EntryLimitPrice", 40.0), strategy, 0.01));
            // The 200 above is 10000 / 50, the last price; with the last no longer the reference,
            // 10000 / 40 at the entry limit gives 250.
            strategy.UseLastAsReference = false;
            Assert.Equal(250m, BrokerManager.GetShares(Row("Price", 50.0, "MANUALLY_INITIATED", "1", "EntryLimitPrice", 40.0), strategy, 0.01));

            strategy.PositionSizing = TradePositionSizing.FixedShares;
            strategy.PositionSizeValue = 250.7m;
            // Fixed shares drop the fraction: 250.7 becomes 250.
            Assert.Equal(250m, BrokerManager.GetShares(Row("Price", 20.0), strategy, 0.01));

            // 500 risked over the 0.50 to the stop.
            strategy.PositionSizing = TradePositionSizing.BasedOnStopLoss;
            strategy.PositionSizeValue = 500;
            strategy.StopLossType = TradeStopLossType.Price;
            strategy.StopLossOffset = 0.5m;
            Assert.Equal(1000m, BrokerManager.GetShares(Row("Price", 20.0), strategy, 0.01));
        }

        [Fact]
        public void StopIsBelowALongAndAboveAShortByOffsetPercentOrFilter()
        {
            TradingStrategy strategy = Strategy(true);
            // A row's price wins, rounded down to the increment.
            Assert.Equal(18.23m, BrokerManager.GetStopPrice(Row("Price", 20.0, "StopLossPrice", 18.237), strategy, 0.01));

            strategy.StopLossType = TradeStopLossType.Price;
            strategy.StopLossPrice = 17.5m;
            // A strategy price is used as it stands.
            Assert.Equal(17.5m, BrokerManager.GetStopPrice(Row("Price", 20.0), strategy, 0.01));

            strategy.StopLossPrice = 0;
            strategy.StopLossOffset = 1;
            // With the price at zero the offset is used instead: 50 - 1 = 49.
            Assert.Equal(49m, BrokerManager.GetStopPrice(Row("Price", 50.0), strategy, 0.01));
            // With no price in the row there is nothing to offset from, so no stop is returned.
            Assert.Null(BrokerManager.GetStopPrice(Row(), strategy, 0.01));
            strategy.Long = false;
            // A short's stop sits above: 50 + 1 = 51.
            Assert.Equal(51m, BrokerManager.GetStopPrice(Row("Price", 50.0), strategy, 0.01));

            strategy.StopLossType = TradeStopLossType.Percent;
            strategy.StopLossOffset = 2;
            // Percent for a short: 50 × 1.02 = 51; for the long below, 50 × 0.98 = 49.
            Assert.Equal(51m, BrokerManager.GetStopPrice(Row("Price", 50.0), strategy, 0.01));
            strategy.Long = true;
            Assert.Equal(49m, BrokerManager.GetStopPrice(Row("Price", 50.0), strategy, 0.01));

            // A filter's value is a distance, or a percent when the filter's units say so.
            Robot.FORMULA_FILTERS = new List<Filter> { new Filter { InternalCode = "Pct", Units = "%" } };
            strategy.StopLossType = TradeStopLossType.Filter;
            strategy.StopLossFilter = "Range";
            // The filter's value is read from the row under "c_" plus its name; Range is not in
            // FORMULA_FILTERS, so 0.75 is a distance: 50 - 0.75 = 49.25.
            Assert.Equal(49.25m, BrokerManager.GetStopPrice(Row("Price", 50.0, "c_Range", 0.75), strategy, 0.01));
            // A missing filter value gives no stop.
            Assert.Null(BrokerManager.GetStopPrice(Row("Price", 50.0), strategy, 0.01));
            strategy.StopLossFilter = "Pct";
            // Pct's units are "%", so 4 means 4% of 50, which is 2: 50 - 2 = 48.
            Assert.Equal(48m, BrokerManager.GetStopPrice(Row("Price", 50.0, "c_Pct", 4.0), strategy, 0.01));
        }

        [Fact]
        public void TargetIsAboveALongAndBelowAShortByOffsetPercentOrFilter()
        {
            TradingStrategy strategy = Strategy(true);
            // The row's ProfitTargetPrice wins over the strategy.
            Assert.Equal(22.5m, BrokerManager.GetTargetPrice(Row("Price", 20.0, "ProfitTargetPrice", 22.5), strategy, 0.01));

            strategy.TargetType = TradeStopLossType.Price;
            strategy.TargetPrice = 25;
            Assert.Equal(25m, BrokerManager.GetTargetPrice(Row("Price", 20.0), strategy, 0.01));

            strategy.TargetPrice = 0;
            strategy.TargetOffset = 1.5m;
            // A long's target is above: 50 + 1.5 = 51.5; a short's is below: 48.5.
            Assert.Equal(51.5m, BrokerManager.GetTargetPrice(Row("Price", 50.0), strategy, 0.01));
            strategy.Long = false;
            Assert.Equal(48.5m, BrokerManager.GetTargetPrice(Row("Price", 50.0), strategy, 0.01));

            strategy.TargetType = TradeStopLossType.Percent;
            strategy.TargetOffset = 10;
            // Percent for a short: 50 × 0.90 = 45; for the long below, 50 × 1.10 = 55.
            Assert.Equal(45m, BrokerManager.GetTargetPrice(Row("Price", 50.0), strategy, 0.01));
            strategy.Long = true;
            Assert.Equal(55m, BrokerManager.GetTargetPrice(Row("Price", 50.0), strategy, 0.01));

            Robot.FORMULA_FILTERS = new List<Filter> { new Filter { InternalCode = "Pct", Units = "%" } };
            strategy.TargetType = TradeStopLossType.Filter;
            strategy.TargetFilter = "Range";
            // Range as a distance above a long: 50 + 0.75; then Pct as 4% below a short: 50 - 2 =
            // 48.
            Assert.Equal(50.75m, BrokerManager.GetTargetPrice(Row("Price", 50.0, "c_Range", 0.75), strategy, 0.01));
            strategy.TargetFilter = "Pct";
            strategy.Long = false;
            Assert.Equal(48m, BrokerManager.GetTargetPrice(Row("Price", 50.0, "c_Pct", 4.0), strategy, 0.01));
        }

        [Fact]
        public void ACloseTimeStopThatFallsOnAHolidayMovesOnOneBusinessDay()
        {
            TradingStrategy strategy = Strategy(true);
            strategy.TimeStopType = TradeTimeStopType.AtCloseDays;
            strategy.TimeStopDays = 3;
            // Finds the date a three-business-day close stop would land on, so it can be made the
            // only holiday.
            DateTime holiday = GuiEnvironment.AddBusinessDays(GuiEnvironment.GetMarketCloseLocalTime(), 3).Date;
            // The singleton's private holiday set is swapped by reflection; the finally block puts
            // the old set back for later tests.
            FieldInfo holidays = typeof(HolidayManager).GetField("_holidays", BindingFlags.NonPublic | BindingFlags.Instance);
            object oldHolidays = holidays.GetValue(HolidayManager.Instance());
            holidays.SetValue(HolidayManager.Instance(), new HashSet<DateTime> { holiday });
            try
            {
                // The stop date skips the holiday and lands one business day after it.
                Assert.Equal(GuiEnvironment.AddBusinessDays(holiday, 1), BrokerManager.GetTimeStopDate(null, strategy).Value.Date);
            }
            finally
            {
                holidays.SetValue(HolidayManager.Instance(), oldHolidays);
            }
        }

        /// <summary>
        /// Builds a position whose single stop order is submitted, and hands that order back so a
        /// test can change its price or fills.
        /// </summary>
        private static Position PositionWithStop(RecordingBroker broker, decimal shares, decimal averageCost, double smartStop, decimal stop, out TradeOrder stopOrder)
        {
            stopOrder = new TradeOrder { StopPrice = stop, Status = TradeOrderStatus.Submitted };
            Position position = new Position
            {
                Broker = broker.Broker,
                Shares = shares,
                AverageCost = averageCost,
                Instrument = new Instrument("MSFT", "STK") { SmartStop = smartStop, MinMove = 0.01 },
            };
            position.StopLossOrder.Add(stopOrder);
            return position;
        }

        [Fact]
        public void ProfitSaveRaisesTheStopByTiersOfTheSmartStopOneTierACall()
        {
            RecordingBroker broker = new RecordingBroker();
            TradeOrder stopOrder;
            // A long above 10: the tiers trigger at cost + 1/2, 1 and 2 SmartStops.
            Position position = PositionWithStop(broker, 100, 20, 1.0, 19, out stopOrder);
            ProfitSaveExit exit = new ProfitSaveExit(position);

            // 20.4 is 0.4 over the cost of 20, under the first tier at 20.5, so nothing is
            // modified.
            position.Instrument.Last = 20.4m;
            exit.Evaluate();
            Assert.Empty(broker.Modified);

            position.Instrument.Last = 23;
            exit.Evaluate();
            exit.Evaluate();
            exit.Evaluate();
            // 20 + 1/3 rounded down, then 20.50, then 21: one tier each call.
            Assert.Equal(new decimal?[] { 20.33m, 20.5m, 21m }, broker.Modified.ConvertAll(order => order.StopPrice));

            // Once the stop order has fills the exit is done.
            stopOrder.FilledShares = 10;
            exit.Evaluate();
            Assert.True(exit.Triggered);
            // After the fills, further calls change nothing, so the count stays at three.
            Assert.Equal(3, broker.Modified.Count);

            // A short at 10 or less has two tiers below the cost: trigger cost - (SmartStop - 0.05)
            // moves the stop to cost - SmartStop/3, trigger cost - 2 SmartStops to cost - SmartStop.
            RecordingBroker shortBroker = new RecordingBroker();
            position = PositionWithStop(shortBroker, -100, 5, 0.3, 5.4m, out stopOrder);
            exit = new ProfitSaveExit(position);
            position.Instrument.Last = 4.7m;
            exit.Evaluate();
            // The test writes the new stop back onto the order, as a broker would, before the
            // price moves on.
            stopOrder.StopPrice = 4.9m;
            // With cost 5 and SmartStop 0.3, the first trigger is 4.75 (stop to 4.90) and the
            // second is 4.40 (stop to 4.70); 4.3 passes it.
            position.Instrument.Last = 4.3m;
            exit.Evaluate();
            // The repeated call records nothing more, so only two stops appear.
            exit.Evaluate();
            Assert.Equal(new decimal?[] { 4.9m, 4.7m }, shortBroker.Modified.ConvertAll(order => order.StopPrice));
        }

        [Fact]
        public void ReduceRiskLetsALosingPositionsTimeStopGoNowAfterThreeQuartersOfItsTime()
        {
            RecordingBroker broker = new RecordingBroker();
            DateTime now = ServerFormats.Now;
            TradeOrder timeStop = new TradeOrder { GoodAfterTime = now.AddMinutes(10) };
            // The time stop is 10 minutes ahead and the position 50 minutes old, a 60-minute span
            // with 50 minutes gone, past three quarters.
            Position position = new Position { Broker = broker.Broker, Shares = 100, Created = now.AddMinutes(-50) };
            position.TimeStopOrder.Add(timeStop);
            ReduceRiskExit exit = new ReduceRiskExit(position);

            // 50 of 60 minutes have passed, but the position is not losing.
            position.UnrealizedProfit = 25;
            exit.Evaluate();
            Assert.Empty(broker.Modified);

            position.UnrealizedProfit = -25;
            exit.Evaluate();
            Assert.True(exit.Triggered);
            TradeOrder moved = Assert.Single(broker.Modified);
            // The time stop's GoodAfterTime is pulled in to a moment between the test's start and
            // now.
            Assert.InRange(moved.GoodAfterTime.Value, now, ServerFormats.Now);

            // Less than three quarters of the time gone.
            RecordingBroker early = new RecordingBroker();
            position.Broker = early.Broker;
            position.Created = now.AddMinutes(-20);
            // A new exit on a fresh broker, so nothing recorded earlier counts.
            new ReduceRiskExit(position).Evaluate();
            Assert.Empty(early.Modified);
        }

        [Fact]
        public void APartialSellBooksItsGainOnceInTheStrategysProfit()
        {
            TradingStrategy strategy = Strategy(true);
            Instrument aapl = new Instrument("AAPL", "STK") { Last = 11 };
            strategy.AddExecution(new TradeExecution { Instrument = aapl, IsBuy = true, Shares = 100, Price = 10 });
            strategy.AddExecution(new TradeExecution { Instrument = aapl, IsBuy = false, Shares = 40, Price = 12 });
            // 40 sold at 2 over the cost of 10, and 60 still held at 1 over it.
            Assert.Equal(80m, strategy.ClosedProfit);
            Assert.Equal(60m, strategy.OpenProfit);
        }

        [Fact]
        public void ASavedLimitOrderIsRestoredAsALimitOrder()
        {
            XmlDocument document = new XmlDocument();
            XmlElement node = (XmlElement)document.AppendChild(document.CreateElement("ORDER"));
            new TradeOrder { Instrument = new Instrument("AAPL", "STK"), Shares = 100, TradeType = TradeType.Limit }.Save(node);
            TradeOrder restored = new TradeOrder();
            restored.Restore(node);
            // Assert.Same compares references, so Restore must return the same TradeType.Limit
            // instance, not an equal copy.
            Assert.Same(TradeType.Limit, restored.TradeType);
        }

        [Fact]
        public void AnOpenPositionsTotalProfitHoldsWhatAPartialCloseRealized()
        {
            // 40 of 100 sold 2 over the cost books 80; the 60 held 1 over it show 60 open.
            Position position = new Position { Shares = 60, RealizedProfit = 80, UnrealizedProfit = 60 };
            // Total profit is realized plus unrealized: 80 + 60 = 140.
            Assert.Equal(140m, position.TotalProfit);
        }

        [Fact]
        public void ASignalsSpreadIsTheAskLessTheBid()
        {
            // 10.05 - 10.00 = 0.05.
            Assert.Equal(0.05m, new Signal { Bid = 10.00m, Ask = 10.05m }.Spread);
        }
    }
}
