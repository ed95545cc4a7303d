using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using EvvoTia;
using EvvoTia.MoneyMachine.Ports;
using Tests.MoneyMachine;
using Tests.RobotTrading;
using Xunit;

namespace Tests.MoneyMachineOpenMarket
{
    /// <summary>
    /// A Money Machine set up from the program's own settings: the positions grid's settings form
    /// lists the paper account and the trading rules of the server's global settings; the session
    /// started on the "New Highs" rule by the grid's start button enters on the rule's alerts (the
    /// stand-in's market has two new highs) up to the rule's two positions, on the paper broker, and
    /// journals both fills.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineProgramSettingsTests : IDisposable
    {
        private readonly MoneyMachineGrid _mm;
        private readonly long _journalMark = MoneyMachineJournalLog.Latest;

        public MoneyMachineProgramSettingsTests()
        {
            // A program has one Money Machine engine, made on its connection: an earlier test's
            // (on that test's connection) goes.
            ForgetTheEngine();
            _mm = new MoneyMachineGrid();
        }

        private static void ForgetTheEngine()
        {
            typeof(MoneyMachineEngineClass).GetField("_shared", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            MoneyMachineEngineClass.Existing?.StopMoneyMachineSessions(null, true);
            RobotSession.Pump(500);
            _mm.Dispose();
            ForgetTheEngine();
        }

        [Fact]
        public void ASessionOnTheServersRuleEntersTwoPositionsOnThePaperBroker()
        {
            PositionsGrid grid = _mm.Grid;
            _mm.InSettingsForm(form =>
            {
                ComboBox account = MoneyMachineGrid.Control<ComboBox>(form, "comboBoxActiveAccount");
                Assert.EndsWith("|PAP", (string)((ComboBoxItem)account.SelectedItem).Tag);
                ComboBox strategy = MoneyMachineGrid.Control<ComboBox>(form, "comboBoxStrategy");
                Assert.Equal(new[] { "New Highs", "Strong Movers" }, strategy.Items.Cast<ComboBoxItem>().Select(i => i.ToString()));
                strategy.SelectedItem = strategy.Items.Cast<ComboBoxItem>().Single(i => (string)i.Tag == "NewHighs");
                MoneyMachineGrid.Control<ComboBox>(form, "comboBoxProfile").Text = "New highs";
                MoneyMachineGrid.Control<Button>(form, "buttonSaveAsNewProfile").PerformClick();
            });
            RobotSession.WaitFor(() => grid.MoneyMachineProfileId != 0, "the profile was not saved");

            MoneyMachineGrid.Control<Button>(grid, "buttonStartStopMoneyMachine").PerformClick();

            RobotSession.WaitFor(() => grid.MoneyMachineRunning, "the session did not start: " + string.Join("\n", _mm.Messages));
            Func<List<string>> held = () => RobotSession.Field<IEnumerable<Position>>(_mm.Session.Robot, "_positions")
                .Where(p => p.Shares != 0 && p.Account.Broker.InternalCode() == "PAP").Select(p => p.Symbol).OrderBy(s => s).ToList();
            RobotSession.WaitFor(() => held().Count == 2, "not two positions: " + string.Join(", ", held()) + "\n"
                + string.Join("\n", MoneyMachineJournalLog.Since(_journalMark).Select(l => l.Text)));
            Assert.Equal(new[] { "NVDA", "PLUG" }, held());
            // The session journals both paper fills and holds both positions as filled.
            MoneyMachineSessionClass session = MoneyMachineEngineClass.Existing.GetSessionByUserAccountID(_mm.Session.Robot.GetSimulatedAccount.UserAccountId, "PAP");
            Func<List<string>> filled = () => RobotSession.Field<List<MoneyMachineSymbolPositionClass>>(session, "_moneyMachineSymbolPositions")
                .Where(p => p != null && p.Open && p.EntryPriceUpdated).Select(p => p.Symbol).OrderBy(s => s).ToList();
            Func<string> journal = () => string.Join("\n", MoneyMachineJournalLog.Since(_journalMark).Select(l => l.Text));
            Assert.True(MoneyMachineDesk.Wait(() => filled().Count == 2 && journal().Contains("NVDA filled") && journal().Contains("PLUG filled"), 20000), journal());
            Assert.Equal(new[] { "NVDA", "PLUG" }, filled());
        }
    }
}
