using System;
using EvvoTia;
using Xunit;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// A Money Machine session whose settings take entries from a top list (not alerts), started
    /// through MoneyMachineEngineClass as the positions grid starts it, streams its own list from
    /// the data server and enters the list's top row on the paper broker.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineTopListTests : IDisposable
    {
        private const double ENTRY = 50.0;
        private readonly MoneyMachineDesk _desk;

        public MoneyMachineTopListTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            _desk = new MoneyMachineDesk(dalneVia, ENTRY);
        }

        public void Dispose()
        {
            _desk.Dispose();
        }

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
}
