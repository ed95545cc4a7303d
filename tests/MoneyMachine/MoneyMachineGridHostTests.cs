using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using EvvoTia;
using EvvoTia.MoneyMachine.Ports;
using Tests.RobotTrading;
using Tests.MoneyMachine;
using Xunit;

namespace Tests.MoneyMachineOpenMarket
{
    /// <summary>
    /// The classic Robot's host of the Money Machine (the positions grid's PositionsGridHost): a
    /// session started on the settings saved through the grid's settings form, with the grid's
    /// host, as the grid's start button starts it, tells the grid what it does. The settings form
    /// takes start times only within the session under way, so these run with the clock in
    /// market hours.
    /// </summary>
    [Collection("DalneVia")]
    public class MoneyMachineGridHostTests : IDisposable
    {
        private readonly MoneyMachineGrid _mm = new MoneyMachineGrid();

        public void Dispose()
        {
            MoneyMachineEngineClass.Existing?.StopMoneyMachineSessions(null, true);
            _mm.Dispose();
        }

        /// <summary>
        /// Starts the grid's session as its start button does (StartStopMoneyMachine: the engine
        /// with the grid's settings and host). The engine starts at once only while the market is
        /// open; at other times the test takes the session's own start step, as its start timer
        /// does when the start time comes, which then tells the host.
        /// </summary>
        private MoneyMachineSessionClass StartFromTheGrid()
        {
            PositionsGrid grid = _mm.Grid;
            MoneyMachineSettingsClass settings = MoneyMachineGrid.Control<MoneyMachineSettingsClass>(grid, "_moneyMachineSettings");
            IMoneyMachineHost host = MoneyMachineGrid.Control<IMoneyMachineHost>(grid, "_moneyMachineHost");
            MoneyMachineEngineClass engine = grid.MoneyMachineEngine;
            string result = engine.StartMoneyMachineSession(settings, host, null, null, null);
            MoneyMachineSessionClass session = engine.GetSessionByUserAccountID(settings.UserAccountId, settings.BrokerInternalCode);
            if (result == "started")
            {
                grid.MoneyMachineStarted();
            }
            else
            {
                result = (string)typeof(MoneyMachineSessionClass).GetMethod("StartAutoTradingOnAccount", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(session, new object[] { null });
                Assert.Equal("started", result);
                host.SessionStarted();
            }
            return session;
        }

        /// <summary>
        /// The session waits for its broker while it is disconnected (its entries hold off until
        /// the broker is back), so a disconnect leaves it running and the grid showing it so.
        /// </summary>
        [Fact]
        public void ABrokerDisconnectLeavesTheGridsSessionRunning()
        {
            PositionsGrid grid = _mm.Grid;
            DateTime open = GuiEnvironment.GetMarketOpenLocalTime();
            _mm.InSettingsForm(form =>
            {
                ComboBox strategy = MoneyMachineGrid.Control<ComboBox>(form, "comboBoxStrategy");
                strategy.SelectedItem = strategy.Items.Cast<ComboBoxItem>().Single(i => (string)i.Tag == "NewHighs");
                MoneyMachineGrid.Control<DateTimePicker>(form, "dateTimePickerStartTime").Value = open;
                MoneyMachineGrid.Control<DateTimePicker>(form, "dateTimePickerEntryCutoffTime").Value = open.AddHours(5);
                MoneyMachineGrid.Control<ComboBox>(form, "comboBoxProfile").Text = "Grid host";
                MoneyMachineGrid.Control<Button>(form, "buttonSaveAsNewProfile").PerformClick();
            });
            long mark = MoneyMachineJournalLog.Latest;
            MoneyMachineSessionClass session = StartFromTheGrid();
            RobotSession.WaitFor(() => grid.MoneyMachineRunning, "the grid does not show the session running");
            Assert.Equal("RUNNING", MoneyMachineGrid.Control<Label>(grid, "labelMoneyMachineStatus").Text);

            session.Account.Broker.Disconnect();
            RobotSession.WaitFor(() => MoneyMachineJournalLog.Since(mark).Any(l => l.Text == "Account Broker Disconnected."), "the session heard of no disconnect");
            RobotSession.Pump(1000);

            Assert.True(session.AutoTradingRunning, string.Join("\n", MoneyMachineJournalLog.Since(mark).Select(l => l.Text).Concat(_mm.Messages)));
            Assert.True(grid.MoneyMachineRunning);
            Assert.Equal("RUNNING", MoneyMachineGrid.Control<Label>(grid, "labelMoneyMachineStatus").Text);
        }
    }
}
