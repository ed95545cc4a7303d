/*
 * Saves a layout marked CLEAR_PREVIOUS with one top list into the server data's Cloud folder, and
 * opens a second top list straight through the layout manager. It then clicks Load from Cloud and
 * feeds the dialog the cloud link from a timer, which keeps ticking while the dialog's loop runs.
 * The test passes when the window opened first is disposed and the only remaining top list is the
 * shared one.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Main
{
    /// <summary>
    /// File > Load from Cloud in the signed-in program, with a shared layout of the data-server
    /// stand-in's cloud.
    /// </summary>
    [Collection("Windows")]
    public class LoadFromCloudTests
    {
        /// <summary>
        /// string.Format fills {0} with the WN value, so the two windows differ only in that name.
        /// </summary>
        private const string TOP_LIST = "<WINDOW FORM_TYPE=\"TOP_LIST_WINDOW\" Top=\"30\" Left=\"30\" Height=\"400\" Width=\"500\" WindowState=\"Normal\" CONFIG=\"sort=MaxFCP&amp;WN={0}\"><BASE Docked=\"False\" /></WINDOW>";

        [Fact]
        public void ALayoutThatClearsThePreviousWindowsClosesTheOpenOnes()
        {
            using (MainProgram program = new MainProgram().SignedIn())
            {
                string item = program.Data.FilePath("Cloud", "ClearsAll.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(item));
                File.WriteAllText(item, "<LAYOUT CLEAR_PREVIOUS=\"True\">" + string.Format(TOP_LIST, "Shared") + "</LAYOUT>");
                XmlDocument open = new XmlDocument();
                open.LoadXml("<LAYOUT>" + string.Format(TOP_LIST, "Open") + "</LAYOUT>");
                // Exactly one TopListForm is open after this, or Single below throws.
                LayoutManager.Instance().Restore(open.DocumentElement, false, false, false, "", "");
                TopListForm openBefore = Application.OpenForms.OfType<TopListForm>().Single();

                // The user pastes the link in the dialog and presses OK; the dialog closes when
                // the layout has come.
                Stopwatch watch = Stopwatch.StartNew();
                // The link is sent once, on the first tick that finds the dialog visible.
                bool asked = false;
                using (Timer timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        LoadFromCloud dialog = Application.OpenForms.OfType<LoadFromCloud>().FirstOrDefault(form => form.Visible);
                        if (dialog != null && !asked)
                        {
                            asked = true;
                            dialog.LoadLink(SaveToCloud.CLOUD_LINK_PREFIX + "ClearsAll");
                        }
                        else if (dialog != null && watch.ElapsedMilliseconds > MainProgram.WAIT_MS)
                        {
                            // After WAIT_MS (20000 ms) the dialog is closed so that the click
                            // returns and the assertions fail instead of hanging.
                            dialog.Close();
                        }
                    };
                    // The timer starts before the click so that its ticks run during the dialog.
                    timer.Start();
                    program.Item("loadFromCloudToolStripMenuItem").PerformClick();
                }

                Assert.True(MainProgram.PumpUntil(() => openBefore.IsDisposed), "the window open before was not closed");
                // Single throws if the old window is still listed or the layout opened more than
                // one top list.
                TopListForm shared = Application.OpenForms.OfType<TopListForm>().Single();
                Assert.Contains("WN=Shared", shared.GetConfigString());
            }
        }
    }
}
