/*
 * Drives the Robot window's strategy grid and editor the way a user would, and checks what reaches
 * the Robot's UserStrategies and its saved layout. Each test opens a Robot and the strategy widget
 * through its own RobotSession, which Dispose tears down. A WhenShown callback fills in the
 * editor, so it must be registered before the menu click that shows the form. The last two tests
 * turn an old alert-window element into a strategy by reflection, where an entry time of 1 hour 15
 * minutes becomes 75 and 2 hours becomes 120.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// The strategy list (StrategyGrid) and the strategy editor (TradingStrategyForm) in the
    /// Robot window: a strategy added through "New Trading Strategy...", edited through "Edit
    /// Trading Strategy...", saved with the window's layout and loaded back by a new window.
    /// </summary>
    [Collection("DalneVia")]
    public class StrategyTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh session.
        /// </summary>
        private readonly RobotSession _session = new RobotSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        private static ToolStripMenuItem MenuItem(StrategyGrid grid, string text)
        {
            // Matches the exact menu text, ellipsis included, and Single throws if no item or more
            // than one item has that text.
            return RobotSession.Field<ContextMenuStrip>(grid, "contextMenuStrip1").Items
                .OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        /// <summary>The mouse over the row of a strategy, as the grid's menu items expect.</summary>
        private static void Hover(StrategyGrid grid, string name)
        {
            DataGridView view = RobotSession.Field<DataGridView>(grid, "dataGridView1");
            // Finds the row through the TradingStrategy stored under "object" in the row's
            // RowData, so two strategies with the same name make Single throw.
            int row = view.Rows.Cast<DataGridViewRow>()
                .Single(r => ((TradingStrategy)((RowData)r.DataBoundItem).Data["object"]).Name == name).Index;
            // Column 0 is enough, because only the row index picks the strategy.
            RobotSession.Raise(view, "OnCellMouseEnter", new DataGridViewCellEventArgs(0, row));
        }

        [Fact]
        public void AStrategyIsAddedEditedSavedAndLoadedBack()
        {
            Robot robot = _session.OpenRobot();
            StrategyGrid grid = _session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies);

            // These values must be set before OK: "Go short" is read back as Long == false, and
            // the risk units are read back as PositionSizeValue.
            _session.WhenShown<TradingStrategyForm>(form =>
            {
                RobotSession.Field<TextBox>(form, "textBoxName").Text = "Gap up";
                RobotSession.Field<RadioButton>(form, "radioButtonGoShort").Checked = true;
                RobotSession.Field<NumericUpDown>(form, "numericUpDownRiskUnits").Value = 250;
                RobotSession.Field<Button>(form, "buttonOk").PerformClick();
            });
            MenuItem(grid, "New Trading Strategy...").PerformClick();
            // Single also shows that the window's own strategies are not among UserStrategies.
            TradingStrategy added = robot.UserStrategies.Single();
            Assert.Equal("Gap up", added.Name);
            Assert.False(added.Long);
            Assert.Equal(250, added.PositionSizeValue);

            // Without hovering first, the Edit item has no row to open.
            Hover(grid, "Gap up");
            _session.WhenShown<TradingStrategyForm>(form =>
            {
                Assert.Equal("Gap up", RobotSession.Field<TextBox>(form, "textBoxName").Text);
                RobotSession.Field<TextBox>(form, "textBoxName").Text = "Gap up, edited";
                RobotSession.Field<Button>(form, "buttonOk").PerformClick();
            });
            MenuItem(grid, "Edit Trading Strategy...").PerformClick();
            // Editing renames the same strategy in place rather than adding a second one.
            Assert.Equal("Gap up, edited", robot.UserStrategies.Single().Name);

            XmlDocument layout = new XmlDocument();
            // SaveLayout writes under this root, and Restore later reads back the first node under
            // it.
            layout.AppendChild(layout.CreateElement("LAYOUT"));
            robot.SaveLayout(layout.DocumentElement);
            // The two discretionary strategies the window makes for itself are not saved.
            Assert.Single(layout.SelectNodes("//TRADING_STRATEGIES/TRADING_STRATEGY"));
            // The first Robot is disposed before a second one is built on the same master.
            robot.Dispose();

            Robot loaded = new Robot(_session.Master);
            _session.Robot = loaded;
            loaded.Restore(layout.DocumentElement.FirstChild, true, false);
            TradingStrategy back = loaded.UserStrategies.Single();
            Assert.Equal("Gap up, edited", back.Name);
            // The same Id shows that loading restored the saved strategy rather than making a new
            // one.
            Assert.Equal(added.Id, back.Id);
            Assert.False(back.Long);
            Assert.Equal(250, back.PositionSizeValue);
        }

        [Fact]
        public void AZeroStopLossOffsetIsQuestionedAndTheEditorStaysOpen()
        {
            Robot robot = _session.OpenRobot();
            StrategyGrid grid = _session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies);
            string question = null;
            bool stillOpen = false;
            _session.WhenShown<TradingStrategyForm>(form =>
            {
                RobotSession.Field<TextBox>(form, "textBoxName").Text = "Fade";
                // The third stop-loss entry; with it, a zero offset draws the question when OK is
                // pressed.
                RobotSession.Field<ComboBox>(form, "comboBoxStopLoss").SelectedIndex = 2;
                RobotSession.Field<NumericUpDown>(form, "numericUpDownStopOffset").Value = 0;
                // Asked whether to change the zero offset: yes, so the editor stays open.
                _session.AnswerMessageBox("Yes", text => question = text);
                RobotSession.Field<Button>(form, "buttonOk").PerformClick();
                // Visible is read before the test closes the form, because answering Yes leaves
                // the editor open.
                stillOpen = form.Visible;
                form.Close();
            });
            MenuItem(grid, "New Trading Strategy...").PerformClick();

            Assert.Equal("Stop Loss Offset Is Zero", question);
            Assert.True(stillOpen);
            // Nothing is added, since OK did not go through.
            Assert.Empty(robot.UserStrategies);
        }

        [Fact]
        public void AnOldAlertWindowFromTheCloudKeepsItsEntryHours()
        {
            _session.OpenRobot();
            XmlDocument item = new XmlDocument();
            // The start is 1 hour and 15 minutes, so 60 + 15 = 75; the end is 2 hours with no
            // minutes, so 120.
            item.LoadXml("<ITEM><LAYOUT><WINDOW FORM_TYPE=\"ALERT_WINDOW\" CONFIG=\"form=0&amp;Sh_NHP=on\"><ODDSMAKER"
                + " TXT_ENTRY_HOURS_START=\"1\" TXT_ENTRY_MINUTES_START=\"15\" TXT_ENTRY_HOURS_END=\"2\" /></WINDOW></LAYOUT></ITEM>");
            // Brokerage Plus ver2's strategy store, which reads a cloud item's old alert windows.
            Type store = typeof(Robot).Assembly.GetType("EvvoTia.BrokeragePlusV2.StrategyStore");
            // StrategyStore is built with the master and two nulls.
            object v2 = Activator.CreateInstance(store, _session.Master, null, null);
            // One window in the item yields one strategy, which Single checks.
            TradingStrategy strategy = ((System.Collections.Generic.List<TradingStrategy>)store.GetMethod("FromCloudItem")
                .Invoke(v2, new object[] { item.DocumentElement })).Single();
            // ?. lets this pass when the strategy has no MainAlerts.
            strategy.MainAlerts?.Stop();
            Assert.Equal(75, strategy.StartTimeMinutesFromOpen);
            Assert.Equal(120, strategy.EndTimeMinutesFromClose);
        }

        /// <summary>An imported alert window's entry window counts its hours field as 60 minutes each.</summary>
        [Fact]
        public void AnImportedAlertWindowsEntryHoursAreCountedInMinutes()
        {
            _session.OpenRobot();
            StrategyGrid grid = _session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies);
            XmlDocument layout = new XmlDocument();
            // The attributes come in a different order and the end minutes are an explicit 0, yet
            // the results are still 75 and 120.
            layout.LoadXml("<WINDOW FORM_TYPE=\"ALERT_WINDOW\" CONFIG=\"Sh_NHP=on&amp;WN=Highs\">" +
                "<ODDSMAKER TXT_ENTRY_MINUTES_START=\"15\" TXT_ENTRY_HOURS_START=\"1\" TXT_ENTRY_MINUTES_END=\"0\" TXT_ENTRY_HOURS_END=\"2\" /></WINDOW>");

            // A non-public instance method, called by name with the WINDOW element.
            TradingStrategy strategy = (TradingStrategy)typeof(StrategyGrid).GetMethod("ConvertAlertsToTradingStrategy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { layout.DocumentElement });
            strategy.MainAlerts.Stop();
            Assert.Equal(75, strategy.StartTimeMinutesFromOpen);
            Assert.Equal(120, strategy.EndTimeMinutesFromClose);
        }
    }
}
