using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ExitDialogV2;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// The main window's close with the save question (layout option 2): Cancel keeps the program
    /// running as it was.
    /// </summary>
    [Collection("Windows")]
    public class MainClosingTests
    {
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void ACancelledCloseKeepsTheHolidayTimerTheIndicesAndTheSymbolListHandler()
        {
            using (MainProgram program = new MainProgram().SignedIn())
            {
                ConfigSettings settings = (ConfigSettings)Field(program.Form, "_userConfigSettings");
                settings.Layouts = 2;
                Assert.True(MainProgram.PumpUntil(() => IndexManager.IsSubscribed), "subscribed");
                // A window opened since the start changes the layout, so the close asks.
                program.Click("channelBarToolStripMenuItem");
                // The question is asked only while the main window holds the focus.
                Assert.True(MainProgram.PumpUntil(() =>
                {
                    program.Form.Activate();
                    ((Control)Field(program.Form, "tickPanel")).Focus();
                    return program.Form.ContainsFocus;
                }), "focus");

                var opened = program.Click("exitToolStripMenuItem", dialog => Assert.IsType<ExitDialogWindow>(dialog));

                Assert.Contains("ExitDialogWindow", opened.Select(form => form.GetType().Name));
                Assert.False(program.Form.IsDisposed);
                Assert.True(((Timer)Field(program.Form, "_holidayTimer")).Enabled);
                Assert.True(IndexManager.IsSubscribed);
                Assert.NotNull(Field(GuiEnvironment.symbolListForm, "OnSymbolListFormCloseMinimized"));
            }
        }
    }
}
