using System;
using EvvoTia;
using Xunit;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// A Money Machine session armed on an alert window, started through MoneyMachineEngineClass
    /// as the positions grid starts it and joined to the open Robot, enters on the paper broker.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineSessionTests : IDisposable
    {
        private const double ENTRY = 50.0;
        private readonly MoneyMachineDesk _desk;

        public MoneyMachineSessionTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            _desk = new MoneyMachineDesk(dalneVia, ENTRY);
        }

        public void Dispose()
        {
            _desk.Dispose();
        }

        [Fact]
        public void AnAlertRowEntersAPositionOnThePaperBroker()
        {
            _desk.Start(_desk.Settings());

            _desk.Alert(ENTRY);

            Assert.True(_desk.JournalHas("Entering " + MoneyMachineDesk.SYMBOL + " from Alert."), string.Join("\n", _desk.Journal));
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 20000), "no fill: " + string.Join("\n", _desk.Journal));
        }

        [Fact]
        public void TheProtectiveStopExitsWhenThePriceFallsThroughIt()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.ForcedPriceDropBufferPercent = 2;
            _desk.Enter(settings);

            // 1% down stays above the 2% stop.
            _desk.SetPrice(ENTRY * 0.99);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 4000));

            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), string.Join("\n", _desk.Journal));
            Assert.Contains(_desk.Journal, l => l.StartsWith(MoneyMachineDesk.SYMBOL + " Long market position exited on Protective Stop"));
        }

        [Fact]
        public void TheTrailingStopFollowsTheRiseAndExitsOnThePullback()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TrailingStopPriceIncreaseActivationPercent = 2;
            settings.TrailingStopInitialPercent = 1;
            // A symbol off the ranks (an alert symbol has none) also exits on a 5% pullback from
            // its last price.
            settings.TrailingStopPullbackPercent = 5;
            _desk.Enter(settings);

            // 4% up activates the trail; the position stays while the price holds there.
            _desk.SetPrice(ENTRY * 1.04);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000));

            // Back to 1% up is well under the trail from the high.
            _desk.SetPrice(ENTRY * 1.01);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), string.Join("\n", _desk.Journal));
            Assert.Contains(_desk.Journal, l => l.StartsWith(MoneyMachineDesk.SYMBOL + " Long market position exited on Trailing Stop"));
        }

        [Fact]
        public void PastTheDailyLossCheckEntriesPauseUntilTheUserAnswers()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.DailyLossCheckDollars = 100;
            MoneyMachineSessionClass session = _desk.Enter(settings);

            // 100 shares 3% down is $150 lost, past the $100 check.
            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.LossChecks.Count > 0, 20000), string.Join("\n", _desk.Journal));
            Assert.Contains(_desk.Journal, l => l.Contains("new entries paused"));
            Assert.Equal(100, _desk.PaperShares);

            // Stop and close ends the session (the positions are marked to exit while the market
            // is open).
            _desk.LossChecks[0].StopAndCloseAll();
            Assert.False(session.AutoTradingRunning);
            Assert.Contains(_desk.Journal, l => l == "Stopping and closing every position for the day's loss.");
        }

        [Fact]
        public void AnAlertIsPassedOverWhileEverySeatIsTaken()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.MaxSymbolPositions = 0;
            _desk.Start(settings);

            _desk.Alert(ENTRY);

            Assert.True(_desk.JournalHas("All 0 positions are taken"), string.Join("\n", _desk.Journal));
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 0, 3000));
        }

        /// <summary>
        /// A session whose settings take entries from a top list (not alerts) streams its own list
        /// from the data server and enters the list's top row on the paper broker.
        /// </summary>
        [Fact]
        public void TheTopListsFirstRowEntersAPositionOnThePaperBroker()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.UseAlertsForEntry = false;
            settings.RuleName = "Test list";
            // The limit is priced from the Robot's last (the DalneVia market, which the desk keeps
            // half a per cent under the paper's price): 1% through the market reaches the paper.
            settings.EntryLimitOffset = -1;
            settings.EntryLimitOffsetIsPercent = true;
            // Only the test symbol is priced between 45 and 55 in the stand-in's market.
            settings.Config = "form=1&sort=Max[FILTER_CODE]&MinPrice=45&MaxPrice=55&count=5&show0=D_Symbol&show1=Price";
            _desk.Start(settings);

            Assert.True(_desk.JournalHas("Entering " + MoneyMachineDesk.SYMBOL + " from Top List."), string.Join("\n", _desk.Journal));
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 20000), "no fill: " + string.Join("\n", _desk.Journal));
        }
    }

    /// <summary>
    /// A session on the Alpaca Paper account (015 through the DalneVia stand-in) reads its entry's
    /// fill off the broker's order, so its protective stop acts there too.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineAlpacaSessionTests : IDisposable
    {
        private const double ENTRY = 50.0;
        private readonly MoneyMachineDesk _desk;

        public MoneyMachineAlpacaSessionTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            _desk = new MoneyMachineDesk(dalneVia, ENTRY, "APS");
        }

        public void Dispose()
        {
            _desk.Dispose();
        }

        [Fact]
        public void TheProtectiveStopExitsAnAlpacaPaperPosition()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.ForcedPriceDropBufferPercent = 2;
            // Limits 1% through the last price: the stand-in fills them at once at its walking quote.
            settings.EntryLimitOffset = -1;
            settings.EntryLimitOffsetIsPercent = true;
            _desk.Start(settings);
            _desk.Alert(ENTRY);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 20000), "no fill: " + string.Join("\n", _desk.Journal));
            Assert.True(_desk.JournalHas(MoneyMachineDesk.SYMBOL + " filled: Long 100 share(s)"), string.Join("\n", _desk.Journal));

            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), string.Join("\n", _desk.Journal));
            Assert.Contains(_desk.Journal, l => l.StartsWith(MoneyMachineDesk.SYMBOL + " Long market position exited on Protective Stop"));
        }
    }
}
