/*
 * A fixture signs one program in, and xUnit shares it among all tests of the class, passing it
 * through the constructor and disposing it after the last one. Each test clicks a menu item
 * through MainProgram.Click, which closes the modal windows it meets and returns every window that
 * appeared, and then checks a window type, a title or a setting. Windows a test opens are closed
 * in finally blocks, since the shared program keeps them open for the next test otherwise.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Main
{
    /// <summary>The main program, signed in to the data-server stand-in, for the menu tests.</summary>
    public sealed class SignedInProgram : IDisposable
    {
        public SignedInProgram()
        {
            // SignedIn pumps messages until the account status item turns green and throws after
            // WAIT_MS, which fails every test of the class.
            Program = new MainProgram().SignedIn();
        }

        public MainProgram Program { get; }

        public void Dispose()
        {
            // Closes the other open forms, throws the main form away, stops the server and deletes
            // the test's folders.
            Program.Dispose();
        }
    }

    /// <summary>
    /// The main window's menu commands, clicked as the user does in the signed-in program: each
    /// opens its window (closed again by the test).
    /// </summary>
    [Collection("Windows")]
    public class MainMenuTests : IClassFixture<SignedInProgram>
    {
        private readonly MainProgram _program;

        public MainMenuTests(SignedInProgram fixture)
        {
            _program = fixture.Program;
        }

        /// <summary>
        /// Each row pairs a menu item's Name with the bare type name expected among the opened
        /// windows, compared through GetType().Name.
        /// </summary>
        [Theory]
        // File
        [InlineData("loadFromCloudToolStripMenuItem", "LoadFromCloud")]
        [InlineData("loadLayoutToolStripMenuItem", "DialogForm")]
        [InlineData("loadWindowToolStripMenuItem", "DialogForm")]
        [InlineData("saveLayoutToolStripMenuItem", "DialogForm")]
        // New: the classic windows
        [InlineData("newAlertWindowToolStripMenuItem", "ConfigWindow")]
        [InlineData("newTopListWindowMenuItem", "ConfigWindow")]
        [InlineData("newMultiStrategyWindowToolStripMenuItem", "MultiStrategy")]
        [InlineData("newSingleStockToolStripMenuItem", "EnhancedSingleStockDockWindow")]
        [InlineData("newCompareCountWindowToolStripMenuItem", "CompareCountConfig")]
        [InlineData("newChartWindowtoolStripMenuItem", "Charts")]
        [InlineData("newLimitAlertsToolStripMenuItem", "LimitAlertsForm")]
        [InlineData("channelBarToolStripMenuItem", "ChannelBarForm")]
        [InlineData("newDockWindowToolStripMenuItem", "MainDockForm")]
        [InlineData("newRealTimeStockRaceToolStripMenuItem", "RaceLauncherForm")]
        // Tools
        [InlineData("optionsToolStripMenuItem", "OptionsWindowV2")]
        [InlineData("externalLinkingToolStripMenuItem", "ExternalLinking")]
        [InlineData("symbolListsToolStripMenuItem", "SymbolListForm")]
        [InlineData("symbolLinkingChannelsToolStripMenuItem", "SymbolLinkingChannelsForm")]
        // Help
        [InlineData("aboutToolStripMenuItem", "AboutBox")]
        // Account
        [InlineData("loginToolStripMenuItem1", "LoginWindow")]
        [InlineData("userNotificationsToolStripMenuItem", "UserNotificationsForm")]
        public void TheCommandOpensItsWindow(string item, string window)
        {
            var opened = _program.Click(item);
            try
            {
                // Contains, not equality, because Click returns every new window, so extra ones
                // the command opens do not fail the test.
                Assert.Contains(window, opened.Select(form => form.GetType().Name));
            }
            finally
            {
                // Modal windows were already closed by Click; only the ones still alive are closed
                // here.
                foreach (Form form in opened.Where(form => !form.IsDisposed))
                    form.Close();
            }
        }

        [Fact]
        public void ANewTopListStartsFromTheProgramsDefaultStrategy()
        {
            // The check runs inside whileOpen because Click closes the modal ConfigWindow
            // afterwards; named stays false if no window came or the text did not appear within
            // WAIT_MS.
            bool named = false;
            // The window fills its boxes once the server's definitions have come.
            _program.Click("newTopListWindowMenuItem", form => named = form is ConfigWindow
                && MainProgram.PumpUntil(() => ControlTree.All(form).OfType<TextBox>().Any(box => box.Text == "Top List")));
            Assert.True(named);
        }

        [Fact]
        public void ANewNextGenStockRaceIsTitledByItsName()
        {
            var opened = _program.Click("newNextGenStockRaceToolStripMenuItem");
            try
            {
                // Single throws unless exactly one TopListWindowV2 came from the click.
                Assert.Equal("Stock Race", opened.OfType<CyleNia.TIProGUI.TopListV2.TopListWindowV2>().Single().Text);
            }
            finally
            {
                foreach (Form form in opened.Where(form => !form.IsDisposed))
                    form.Close();
            }
        }

        [Fact]
        public void SaveToCloudAsksForAName()
        {
            var opened = _program.Click("saveToCloudToolStripMenuItem");
            // Matched by window title, not by type.
            Assert.Contains("Save to Cloud", opened.Select(form => form.Text));
        }

        [Fact]
        public void ResetFontPutsTheDefaultFontBack()
        {
            // A 14-point serif font first, so the check passes only if the click changed the size
            // back.
            GuiEnvironment.FontSettings = new Font(FontFamily.GenericSerif, 14);
            _program.Click("fontToolStripMenuItem1");
            Assert.Equal(GuiEnvironment.DEFAULT_FONTSIZE, GuiEnvironment.FontSettings.Size);
        }

        [Fact]
        public void TheWindowsMenuListsTheOpenWindowsAndClosesThem()
        {
            // First picks the ChannelBarForm among the opened windows and throws if none came.
            Form channelBar = _program.Click("channelBarToolStripMenuItem").First(form => form is ChannelBarForm);
            ToolStripMenuItem windows = _program.Item("windowsToolStripMenuItem");
            windows.ShowDropDown();
            // The result is ignored: if no items appear within 2000 ms, First below throws.
            MainProgram.PumpUntil(() => windows.DropDownItems.Count > 0, 2000);
            ToolStripMenuItem list = windows.DropDownItems.OfType<ToolStripMenuItem>().First(item => item.Text == "Window List");
            // The Window List submenu lists window titles, so the channel bar's Text must be among
            // them.
            Assert.Contains(channelBar.Text, list.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
            // The static Click overload presses the item with the same timer that closes modal
            // windows.
            MainProgram.Click(windows.DropDownItems.OfType<ToolStripMenuItem>().First(item => item.Text == "Close All"));
            windows.HideDropDown();
            // A closed or a hidden channel bar both count.
            Assert.True(channelBar.IsDisposed || !channelBar.Visible);
        }
    }
}
