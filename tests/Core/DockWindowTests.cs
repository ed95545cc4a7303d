/*
 * Checks that a window added to a dock window is saved into a layout file and comes back inside a
 * dock window of the same name, and that restoring outside dock-panel mode leaves it floating. The
 * constructor registers the note window's restore rule and closes leftover dock windows and notes.
 * Dispose does the same and also deletes the temporary layout file, so each test starts with no
 * dock windows open and none focused. Both tests use the process-wide LayoutManager singleton and
 * Application.OpenForms. The shared xUnit collection keeps them from running in parallel with the
 * other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class DockWindowTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps each test's layout file apart from the files of
        /// other tests.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "core-dock-" + Guid.NewGuid().ToString("N") + ".LTI");

        public DockWindowTests()
        {
            NoteWindow.RegisterLayout();
            CloseAll();
        }

        public void Dispose()
        {
            CloseAll();
            File.Delete(_file);
        }

        private static void CloseAll()
        {
            // Dock windows are closed through the manager first, then any note window still open
            // on its own. ToList copies the list because closing a form changes
            // Application.OpenForms while it is being enumerated.
            LayoutManager.Instance().CloseDockPanelForms(false);
            foreach (Form form in Application.OpenForms.OfType<NoteWindow>().ToList())
            {
                form.Close();
                form.Dispose();
            }
            // Reset so that a test reading DockPanelFormFocused sees the dock it created, not one
            // left over from an earlier test.
            LayoutManager.Instance().DockPanelFormFocused = null;
        }

        [Fact]
        public void ADockedWindowComesBackIntoItsDockWindow()
        {
            LayoutManager manager = LayoutManager.Instance();
            NoteWindow note = new NoteWindow { Note = "docked", Text = "Docked note" };
            // The last argument "7" is read back at the end as the ID of the WindowDocumentDock
            // that wraps the restored note.
            LayoutManager.AddFormToDockPanelForm(note, note.Text, "TestDock", "Test Dock", "7");

            MainDockForm dock = manager.DockPanelFormFocused;
            Assert.NotNull(dock);
            Assert.Equal("TestDock", dock.Name);
            Assert.Contains(note, dock.ChildForms);
            Assert.IsType<WindowDocumentDock>(note.ParentForm);
            Assert.False(string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(note)));

            // The check runs on the XML read back from disk, so the file itself must hold a dock
            // panel entry.
            manager.SaveAll(_file);
            Assert.True(manager.ContainsDockPanelForm(manager.GetXmlFromFile(_file)));

            // Closing the dock windows disposes the note inside them, so the note found after
            // restoring is a new instance.
            manager.CloseDockPanelForms(false);
            Assert.Empty(manager.MainDockFormList);
            Assert.True(note.IsDisposed);

            // Restored in dock-panel mode. The dock comes back under its saved name, TestDock, not
            // the main-dock name passed here.
            manager.Restore(_file, true, true, "MainDockForm", "Main Dock", 0, true, true, false);
            MainDockForm restored = manager.MainDockFormList.Single();
            Assert.Equal("TestDock", restored.Name);
            NoteWindow back = restored.ChildForms.OfType<NoteWindow>().Single();
            Assert.Equal("docked", back.Note);
            Assert.Equal("7", ((WindowDocumentDock)back.ParentForm).ID);
        }

        [Fact]
        public void OutsideDockPanelModeADockedWindowFloats()
        {
            LayoutManager manager = LayoutManager.Instance();
            LayoutManager.AddFormToDockPanelForm(new NoteWindow { Note = "floating" }, "Note", "TestDock", "Test Dock");
            manager.SaveAll(_file);
            manager.CloseDockPanelForms(false);

            // The same file restored with dock-panel mode off. The note opens as a top-level form
            // with no parent and no dock window ID.
            manager.Restore(_file, true, false, "", "", 0, true, true, false);
            // Disposed notes that may still be listed are skipped.
            NoteWindow back = Application.OpenForms.OfType<NoteWindow>().Single(w => !w.IsDisposed);
            Assert.Null(back.ParentForm);
            Assert.Null(GuiEnvironment.GetDockWindowID(back));
            Assert.Equal("floating", back.Note);
        }
    }
}
