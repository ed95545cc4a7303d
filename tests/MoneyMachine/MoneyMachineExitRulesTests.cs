using System;
using System.Linq;
using CyleNia.TIProGUI;
using EvvoTia;
using EvvoTia.MoneyMachine.Ports;
using Tests.MoneyMachine;
using Xunit;

namespace Tests.MoneyMachineOpenMarket
{
    /// <summary>
    /// The exit rules that act only while the New York market is open (this group runs with the
    /// clock inside market hours): a session armed on an alert window, started as the positions
    /// grid starts it and joined to the open Robot, enters on the paper broker from an alert row
    /// and leaves the position by each rule.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineExitRulesTests : IDisposable
    {
        private const double ENTRY = 50.0;
        private const string SYMBOL = MoneyMachineDesk.SYMBOL;
        private readonly MoneyMachineDesk _desk;
        private readonly Tests.DalneVia.DalneViaStandIn _dalneVia;

        public MoneyMachineExitRulesTests(Tests.DalneVia.DalneViaStandIn dalneVia)
        {
            Assert.True(GuiEnvironment.IsMarketOpenNow(), "this group runs with the clock inside market hours");
            _dalneVia = dalneVia;
            _desk = new MoneyMachineDesk(dalneVia, ENTRY);
        }

        public void Dispose()
        {
            _desk.Dispose();
        }

        private string JournalText => string.Join("\n", _desk.Journal);

        /// <summary>The open position of an entry from one alert.</summary>
        private MoneyMachineSymbolPositionClass Enter(MoneyMachineSettingsClass settings)
        {
            return _desk.Enter(settings).MoneyMachineSymbolPositions.First(p => p != null && p.Symbol == SYMBOL && p.Open);
        }

        [Fact]
        public void TimeDecayExitsAPositionThatHasNotMadeItsGainInTime()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TimeDecayExitAfterMinutes = 2;
            settings.TimeDecayExitRequiredGainPercent = 2;
            // No prompt: the exit goes out at once.
            settings.TimeDecayExitPromptTimeoutSeconds = 0;
            MoneyMachineSymbolPositionClass position = Enter(settings);

            // 1% up is short of the 2% asked, but two minutes have not passed yet.
            _desk.SetPrice(ENTRY * 1.01);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000), JournalText);

            // Entered three minutes ago, as the engine stamps its entries (market time).
            position.EntryTime = GuiEnvironment.GetNowInMarketTimeZone().AddMinutes(-3);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long market position exited on Time Decay with 100 share(s).");
            Assert.True(position.TimeDecayExit);
        }

        [Fact]
        public void ALateHaltCheckOfAnOlderTradeLeavesTheNewerOneAlone()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TimeDecayExitAfterMinutes = 2;
            settings.TimeDecayExitRequiredGainPercent = 2;
            settings.TimeDecayExitPromptTimeoutSeconds = 30;
            MoneyMachineSymbolPositionClass position = Enter(settings);

            // The halt check of a trade past its time is held up (the DalneVia market is busy).
            var release = new System.Threading.ManualResetEventSlim();
            var held = new System.Threading.ManualResetEventSlim();
            new System.Threading.Thread(() => { lock (_dalneVia.Market.Lock) { held.Set(); release.Wait(); } }) { IsBackground = true }.Start();
            held.Wait();
            position.EntryTime = GuiEnvironment.GetNowInMarketTimeZone().AddMinutes(-3);
            Assert.True(_desk.JournalHas("Processing 1 Open Positions for Time Decay exits."), JournalText);
            MoneyMachineDesk.Wait(() => false, 3000);

            // Its answer comes after a newer trade began, under settings that exit without asking.
            position.EntryTime = GuiEnvironment.GetNowInMarketTimeZone();
            settings.TimeDecayExitPromptTimeoutSeconds = 0;
            release.Set();
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 5000), JournalText);
            Assert.Empty(_desk.ExitPrompts);
        }

        [Fact]
        public void TheTimeDecayPromptTightensTheStopHalfwayToThePrice()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TimeDecayExitAfterMinutes = 2;
            settings.TimeDecayExitRequiredGainPercent = 2;
            settings.TimeDecayExitPromptTimeoutSeconds = 30;
            settings.ForcedPriceDropBufferPercent = 4;
            MoneyMachineSymbolPositionClass position = Enter(settings);

            position.EntryTime = GuiEnvironment.GetNowInMarketTimeZone().AddMinutes(-3);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.ExitPrompts.Count > 0, 20000), JournalText);
            ExitPromptRequest prompt;
            lock (_desk.ExitPrompts) prompt = _desk.ExitPrompts[0];
            Assert.Equal(SYMBOL, prompt.Symbol);
            Assert.True(prompt.IsLong);
            Assert.Equal(100, prompt.Shares);
            Assert.Equal(3, prompt.MinutesInPosition);
            // Asked, not exited.
            Assert.Equal(100, _desk.PaperShares);

            // The 4% stop (48) moves halfway up to the price.
            prompt.TightenStop();
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " tightening Stop by 50% on Time Decay.");
            Assert.InRange(position.ForcedStopPrice.Value, 48.8, 49.1);

            // 3% down is above the old stop and under the tightened one.
            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long market position exited on Protective Stop with 100 share(s).");
        }

        [Fact]
        public void ATakeLevelSellsItsPartAndTheRestExitsAtBreakeven()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.ProfitTakeGainPercent1 = 2;
            settings.ProfitTakeSizePercent1 = 40;
            Enter(settings);

            _desk.SetPrice(ENTRY * 1.01);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000), JournalText);

            // 3% up passes the 2% level: 40% of the entry's 100 shares go.
            _desk.SetPrice(ENTRY * 1.03);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 60, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " up 3% - profit take 1 of 3: sold 40 of 100 share(s), 60 still running.");
            Assert.True(_desk.JournalHas(SYMBOL + " protective stop moved to breakeven at 50."), JournalText);

            // Back under the entry, the rest leaves on the stop moved to breakeven.
            _desk.SetPrice(ENTRY * 0.99);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long market position exited on Protective Stop with 60 share(s).");
        }

        [Fact]
        public void ATradePastItsMaxLossExitsOnTheLossLimit()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.MaxLossPerTradeDollars = 100;
            MoneyMachineSymbolPositionClass position = Enter(settings);

            // 100 shares 1% down is $50 lost, inside the $100 a trade may lose.
            _desk.SetPrice(ENTRY * 0.99);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000), JournalText);

            // 3% down is $150.
            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l.StartsWith(SYMBOL + " down ") && l.EndsWith(" one trade may lose - exiting."));
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long market position exited on Max Loss with 100 share(s).");
            // A symbol that hit its loss cap is not traded the other way.
            Assert.True(position.NeverReverse);
        }

        [Fact]
        public void PastTheDailyHardStopEveryPositionClosesAndTheSessionStops()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.DailyLossHardStopDollars = 100;
            settings.ExitPositionsOnStop = false;
            MoneyMachineSessionClass session = _desk.Start(settings);
            _desk.Alert(ENTRY);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 100, 20000), "no fill: " + JournalText);

            // 100 shares 3% down is $150 lost today, past the $100 hard stop.
            _desk.SetPrice(ENTRY * 0.97);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l.Contains("past the hard stop of") && l.EndsWith("closing every position and stopping."));
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long market position exited with 100 share(s).");
            Assert.False(session.AutoTradingRunning);
        }

        [Fact]
        public void ATestedExitLeavesAtItsGainTarget()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TestedExitAtGainPercent = 2;
            Enter(settings);

            _desk.SetPrice(ENTRY * 1.01);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000), JournalText);

            _desk.SetPrice(ENTRY * 1.03);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long position exited as tested (target of 2% reached) with 100 share(s).");
        }

        [Fact]
        public void ATestedExitLeavesOnceHeldItsMinutes()
        {
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TestedExitAfterMinutes = 5;
            MoneyMachineSymbolPositionClass position = Enter(settings);
            Assert.NotNull(position.EntryFilledTime);
            Assert.False(MoneyMachineDesk.Wait(() => _desk.PaperShares != 100, 4000), JournalText);

            // Filled six minutes ago, as the engine stamps the fill (market time).
            position.EntryFilledTime = GuiEnvironment.GetNowInMarketTimeZone().AddMinutes(-6);
            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long position exited as tested (held 5 minutes) with 100 share(s).");
        }

        [Fact]
        public void ATestedExitLeavesItsMinutesBeforeTheClose()
        {
            // The clock of this group stands at 15:30 UTC, 10:30 or 11:30 in New York: at most 330
            // minutes before the close.
            MoneyMachineSettingsClass settings = _desk.Settings();
            settings.TestedExitMinutesBeforeClose = 400;
            Enter(settings);

            Assert.True(MoneyMachineDesk.Wait(() => _desk.PaperShares == 0, 20000), JournalText);
            Assert.Contains(_desk.Journal, l => l == SYMBOL + " Long position exited as tested (400 minutes before the close) with 100 share(s).");
        }
    }
}
