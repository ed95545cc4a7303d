using System.Linq;
using System.Windows.Forms;
using EvvoTia;
using Tests.Main;
using Xunit;

namespace Tests.MainRobot
{
    /// <summary>
    /// The Robot's Order Entry window (New > Order Entry of Brokerage Plus, opened from the main
    /// program's New menu): its ticket shows for a user the data server says is subscribed to
    /// the OddsMaker (login's oddsmaker_available, which the main form hands to the layout
    /// manager), its marketing panel covers it otherwise.
    /// </summary>
    [Collection("Windows")]
    public class OrderEntryWindowTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheOrderEntryWindowShowsItsTicketOnlyToASubscriber(bool subscribed)
        {
            using (MainProgram program = new MainProgram())
            {
                program.Data.Grant("trader", "robot");
                if (subscribed)
                    program.Data.Grant("trader", "oddsmaker");
                program.SignedIn();
                ToolStripMenuItem brokeragePlus = program.Menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "newToolStripMenuItem")
                    .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Brokerage Plus");
                MainProgram.Click(brokeragePlus);
                Robot robot = Application.OpenForms.OfType<Robot>().Single();

                MainProgram.Click(robot.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "New")
                    .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Order Entry"));
                OrderEntryForm window = Application.OpenForms.OfType<OrderEntryForm>().Single();
                Control marketing = window.Controls.Find("pnlMarketing", false).Single();
                Control ticket = window.ShowNewOrderEntryControl ? (Control)window.OrderEntryControl : window.OrderEntry;
                // The control in front is the first of the window's controls.
                Assert.Equal(subscribed ? ticket : marketing, window.Controls[0]);
            }
        }
    }
}
