/*
 * Three test classes each take a signed-in program from a SignedInProgram class fixture and drive
 * its windows. MainProgram.Click opens a window from a menu item and returns the forms it opened.
 * Each test closes its windows so that they do not linger in the program the class shares.
 * ChooseNewHighsAndLows fills the alert configuration window for both OddsMaker tests. The global
 * GuiEnvironment.BeakerOpensOddsMakerClassic decides whether the Strategy Lab's first item opens
 * the classic window or the v2 window, so each OddsMaker test sets it before clicking.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChannelBarV2;
using CyleNia.TIProGUI.LimitAlerts;
using CyleNia.TIProGUI.OddsMakerClassic;
using CyleNia.TIProGUI.OddsMakerV2;
using CyleNia.TIProGUI.PriceAlertsV2;
using Xunit;

namespace Tests.Main
{
    /// <summary>Price Alerts v2 in the signed-in program.</summary>
    [Collection("Windows")]
    public class PriceAlertsV2Tests : IClassFixture<SignedInProgram>
    {
        /// <summary>
        /// Shared by all the tests of the class through the fixture.
        /// </summary>
        private readonly MainProgram _program;

        public PriceAlertsV2Tests(SignedInProgram fixture)
        {
            _program = fixture.Program;
        }

        [Fact]
        public void APriceAlertAddedInV2IsSeenTriggeredAndAnAlertThatGoesOffBringsTheWindowBack()
        {
            // Single() requires that the click opened exactly one Price Alerts v2 window.
            PriceAlertsWindowV2 window = MainProgram.Click(_program.ItemWithText("New Price Alerts v2")).OfType<PriceAlertsWindowV2>().Single();
            FlowLayoutPanel entry = window.Controls.OfType<FlowLayoutPanel>().Single();
            DataGridView table = window.Controls.OfType<DataGridView>().Single();
            // The entry panel's first text box takes the symbol and its last text box the price,
            // and the combo's second entry is chosen before Add is clicked.
            entry.Controls.OfType<TextBox>().First().Text = "AAPL";
            entry.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
            entry.Controls.OfType<TextBox>().Last().Text = "1000";
            entry.Controls.OfType<Button>().Single().PerformClick();

            // AAPL is below 1000 dollars: the alert goes off at the stand-in's next check.
            Assert.True(MainProgram.PumpUntil(() => table.Rows.Cast<DataGridViewRow>().Any(row =>
                (row.Tag as LimitAlert)?.Symbol == "AAPL" && (string)row.Cells["Status"].Value == LimitAlert.TRIGGERED)), "the alert was not seen triggered");

            // With the window closed, an alert that goes off opens it again, showing the alert.
            window.Close();
            // Adds the MSFT alert directly through the message manager while no window is open, so
            // only the alert going off can bring a window back.
            GuiEnvironment.LimitAlertsMessageManager.Add("MSFT", 1000, false);
            PriceAlertsWindowV2 opened = null;
            // The assignment inside the lambda keeps the found window for the Visible check and
            // the Close call that follow.
            Assert.True(MainProgram.PumpUntil(() => (opened = PriceAlertsWindowV2.FindOpen()) != null
                && opened.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Any(row => (row.Tag as LimitAlert)?.Symbol == "MSFT"
                    && (row.Tag as LimitAlert).Status == LimitAlert.TRIGGERED)), "no Price Alerts v2 window showed the MSFT alert");
            Assert.True(opened.Visible);
            opened.Close();
        }

    }

    /// <summary>The channel bar v2 and the OddsMaker v2 without the paid service, in the signed-in program.</summary>
    [Collection("Windows")]
    public class ChannelBarAndOddsMakerRefusalTests : IClassFixture<SignedInProgram>
    {
        private readonly MainProgram _program;

        public ChannelBarAndOddsMakerRefusalTests(SignedInProgram fixture)
        {
            _program = fixture.Program;
        }

        [Fact]
        public void TheChannelBarShowsTheChannelListOfTheProductFile()
        {
            XmlDocument product = new XmlDocument();
            product.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorthAmerica.xml"));
            // Reads the TEXT attribute of CHANNEL_BAR_LIST from the product file. When the node is
            // absent, the ?. yields null, which the next assertion rejects.
            string list = product.SelectSingleNode("/*/NEW_MENU/PHRASES/CHANNEL_BAR_LIST/@TEXT")?.Value;
            Assert.False(string.IsNullOrEmpty(list));

            ChannelBarWindowV2 bar = MainProgram.Click(_program.ItemWithText("Channel Bar v2")).OfType<ChannelBarWindowV2>().Single();
            try
            {
                Assert.Equal(new Uri(list).ToString(), bar.Controls.OfType<LinkLabel>().Single().Text);
            }
            finally
            {
                // Closed in finally, so a failed assertion does not leave the bar open in the
                // shared program.
                bar.Close();
            }
        }

        [Fact]
        public void TheOddsMakerShowsTheRefusalOfAnAccountWithoutTheService()
        {
            // Makes the Strategy Lab's first item open the v2 window.
            GuiEnvironment.BeakerOpensOddsMakerClassic = false;
            ToolStripItem oddsMakerItem = _program.Item("strategyLabToolStripMenuItem").DropDownItems[0];
            OddsMakerWindowV2 window = MainProgram.Click(oddsMakerItem).OfType<OddsMakerWindowV2>().Single();
            try
            {
                TableLayoutPanel layout = window.Controls.OfType<OddsMakerV2Panel>().Single().Controls.OfType<TableLayoutPanel>().Single();
                Button choose = layout.Controls.OfType<Button>().First(button => button.Text == "Choose alerts...");
                // The Choose button is not a ToolStripItem, so a ToolStripButton whose click
                // presses it lets MainProgram.Click answer the configuration window with
                // ChooseNewHighsAndLows.
                MainProgram.Click(new ToolStripButton(null, null, (sender, e) => choose.PerformClick()), StrategyLabTests.ChooseNewHighsAndLows);
                layout.Controls.OfType<FlowLayoutPanel>().SelectMany(panel => panel.Controls.OfType<Button>()).First(button => button.Text == "Run").PerformClick();

                // The run's outcome is shown in the layout's last control.
                Control results = layout.Controls[layout.Controls.Count - 1];
                // The test waits for the panel's stopped text that follows the refusal, and on a
                // timeout the message shows what the panel reads.
                Assert.True(MainProgram.PumpUntil(() => results.Text == OddsMakerV2Panel.StoppedText), "the panel shows " + results.Text);
            }
            finally
            {
                window.Close();
            }
        }
    }

    /// <summary>The classic OddsMaker, for an account granted the OddsMaker.</summary>
    [Collection("Windows")]
    public class StrategyLabTests : IClassFixture<SignedInProgram>
    {
        private readonly MainProgram _program;

        public StrategyLabTests(SignedInProgram fixture)
        {
            _program = fixture.Program;
        }

        /// <summary>In the alert configuration window: New high and New low, then OK.</summary>
        internal static void ChooseNewHighsAndLows(Form configWindow)
        {
            // The alert list is the first CheckedListBox in the configuration window's single
            // TableLayoutPanel.
            CheckedListBox alerts = configWindow.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<CheckedListBox>().First();
            // The alert types arrive after the window opens, so the test waits until the list
            // holds more than two of them.
            Assert.True(MainProgram.PumpUntil(() => alerts.Items.Count > 2), "the alert types did not come");
            // FindIndex gives -1 for a name that is not listed, and SetItemChecked then throws,
            // which fails the test.
            foreach (string name in new[] { "New high", "New low" })
                alerts.SetItemChecked(alerts.Items.Cast<object>().ToList().FindIndex(item => item.ToString() == name), true);
            ((Button)configWindow.AcceptButton).PerformClick();
        }

        [Fact]
        public void TheClassicOddsMakerTestsTwoAlertsAndShowsTheTradesAndTheProfit()
        {
            // Grants the OddsMaker to the shared trader before the window is opened.
            _program.Data.Grant("trader", "oddsmaker");
            // As Options > BeakerOpensOddsMakerClassic sets it.
            GuiEnvironment.BeakerOpensOddsMakerClassic = true;
            // The try/finally puts the global flag back to false even when an assertion fails.
            try
            {
                ToolStripItem oddsMakerItem = _program.Item("strategyLabToolStripMenuItem").DropDownItems[0];
                OddsMakerClassicWindow window = MainProgram.Click(oddsMakerItem).OfType<OddsMakerClassicWindow>().Single();
                ToolStrip tools = window.Controls.OfType<ToolStrip>().Single();
                // Choose alerts opens the configuration window, which the handler fills and
                // accepts before the run starts.
                MainProgram.Click(tools.Items.Cast<ToolStripItem>().First(item => item.Text == "Choose alerts..."), ChooseNewHighsAndLows);
                tools.Items.Cast<ToolStripItem>().First(item => item.Text == "Run").PerformClick();

                OddsMakerResults results = null;
                // The results come in a window of their own, which the assignment captures once it
                // opens.
                Assert.True(MainProgram.PumpUntil(() => (results = Application.OpenForms.OfType<OddsMakerResults>().FirstOrDefault()) != null), "no results window");
                DataGridView trades = results.Controls.OfType<DataGridView>().Single();
                Assert.True(trades.Rows.Count >= 2, trades.Rows.Count + " trades");
                // Matches, for example, "12 trades, ... total -34.50 $": a count, then anything,
                // then a signed number with dots or commas and a dollar sign at the end.
                Assert.Matches(@"^\d+ trades, .*total -?[\d.,]+ \$$", results.Controls.OfType<Label>().Single().Text);
                // The OddsMaker window's own label has to report the trade count and a profit as
                // well.
                Assert.Matches(@"^\d+ trades, .* profit ", window.Controls.OfType<Label>().Single().Text);
                results.Close();
                window.Close();
            }
            finally
            {
                // Resetting the flag to false leaves other tests of the shared program opening the
                // v2 window.
                GuiEnvironment.BeakerOpensOddsMakerClassic = false;
            }
        }
    }
}
