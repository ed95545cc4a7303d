/*
 * Tests saving and restoring window layouts through LayoutManager, using NoteWindow, a test form
 * that saves itself and is rebuilt through a registered rule. The tests cover a round trip through
 * a file, closing open windows before a restore, a restore that carries on past a window with no
 * rule or a failing rule, and duplicating a window. The constructor registers the rule and closes
 * notes left open. Dispose closes notes and deletes the temporary file, so each test starts with
 * no note windows open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// A window that saves itself the way the program's windows do: SaveBase, then its own
    /// settings, and a restore rule that rebuilds it through RestoreBase.
    /// </summary>
    internal class NoteWindow : Form, ISaveLayout
    {
        public const string FORM_TYPE = "TEST_NOTE_WINDOW";
        /// <summary>
        /// One icon cache, shared by every NoteWindow and exposed through the interface property.
        /// </summary>
        private static readonly WindowIconCache _icon = new WindowIconCache(FORM_TYPE);

        public string Note { get; set; }
        public bool Pinned { get; set; }
        public WindowIconCache WindowIconCache => _icon;

        public void SaveLayout(XmlNode parent)
        {
            // SaveBase writes the common window node under parent. The note text and pin state are
            // added to it as attributes, which the restore rule reads back.
            XmlElement node = (XmlElement)LayoutManager.SaveBase(parent, this, FORM_TYPE);
            node.SetAttribute("NOTE", Note);
            node.SetAttribute("PINNED", Pinned.ToString());
        }

        public static void RegisterLayout()
        {
            // Rule keyed by FORM_TYPE. A NOTE of "fail" throws, which the failure test uses to
            // show that one broken window does not stop the others.
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, (description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID) =>
            {
                XmlElement node = (XmlElement)description;
                if (node.GetAttribute("NOTE") == "fail")
                {
                    throw new InvalidOperationException("broken window");
                }
                // bool.Parse throws if PINNED is missing, so every layout node of this kind must
                // carry it, as the test layouts do.
                NoteWindow window = new NoteWindow { Note = node.GetAttribute("NOTE"), Pinned = bool.Parse(node.GetAttribute("PINNED")) };
                // RestoreBase gives the new window its saved size and shows it, as the round-trip
                // test checks.
                LayoutManager.RestoreBase(description, window, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            });
        }
    }

    [Collection("Windows")]
    public class LayoutManagerTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "core-layout-" + Guid.NewGuid().ToString("N") + ".LTI");

        public LayoutManagerTests()
        {
            NoteWindow.RegisterLayout();
            CloseNotes();
        }

        public void Dispose()
        {
            CloseNotes();
            File.Delete(_file);
        }

        private static void CloseNotes()
        {
            // ToList copies the list first, because closing a form removes it from
            // Application.OpenForms.
            foreach (NoteWindow window in Application.OpenForms.OfType<NoteWindow>().ToList())
            {
                window.Close();
                window.Dispose();
            }
        }

        private static NoteWindow[] OpenNotes()
        {
            // Disposed windows are filtered out in case they are still listed.
            return Application.OpenForms.OfType<NoteWindow>().Where(w => !w.IsDisposed).ToArray();
        }

        [Fact]
        public void SavedLayoutFileIsRestoredThroughTheRegisteredRule()
        {
            NoteWindow original = new NoteWindow { Note = "watch AAPL", Pinned = true, StartPosition = FormStartPosition.Manual };
            original.Show();
            // The bounds are set after Show with a manual start position, so the saved size is
            // exactly 300 by 200.
            original.Bounds = new Rectangle(40, 50, 300, 200);
            LayoutManager.Instance().SaveAll(_file);
            CloseNotes();

            bool? closedOldWindows = null;
            // Records the flag the completion event passes. With clear-previous on, the test
            // expects true.
            LayoutRestoreCompleteHandler complete = closed => closedOldWindows = closed;
            LayoutManager.Instance().LayoutRestoreComplete += complete;
            try
            {
                // Restore returns the loaded root node, which must be LAYOUT.
                XmlNode loaded = LayoutManager.Instance().Restore(_file, true, false, "", "", -100, true, true, false);
                Assert.Equal("LAYOUT", loaded.Name);
            }
            finally
            {
                LayoutManager.Instance().LayoutRestoreComplete -= complete;
            }

            NoteWindow restored = Assert.Single(OpenNotes());
            Assert.Equal("watch AAPL", restored.Note);
            Assert.True(restored.Pinned);
            Assert.Equal(new Size(300, 200), restored.Size);
            Assert.True(restored.Visible);
            Assert.True(closedOldWindows);
        }

        [Fact]
        public void ClearPreviousClosesTheOpenWindowsBeforeRestoring()
        {
            new NoteWindow { Note = "old" }.Show();
            XmlDocument layout = new XmlDocument();
            layout.LoadXml("<LAYOUT><WINDOW FORM_TYPE='TEST_NOTE_WINDOW' NOTE='new' PINNED='False' Top='10' Left='10' Width='200' Height='150' WindowState='Normal'/></LAYOUT>");

            // The second argument is true, so the old note is closed and only the restored note
            // remains.
            LayoutManager.Instance().Restore(layout.DocumentElement, true, false, false, "", "", -100, false);

            Assert.Equal(new[] { "new" }, OpenNotes().Select(w => w.Note).ToArray());
        }

        [Fact]
        public void AWindowThatFailsOrHasNoRuleDoesNotStopTheOthers()
        {
            XmlDocument layout = new XmlDocument();
            layout.LoadXml("<LAYOUT>" +
                "<WINDOW FORM_TYPE='NO_SUCH_WINDOW'/>" +
                "<WINDOW FORM_TYPE='TEST_NOTE_WINDOW' NOTE='fail' PINNED='False'/>" +
                "<WINDOW FORM_TYPE='TEST_NOTE_WINDOW' NOTE='kept' PINNED='False' Width='200' Height='150'/>" +
                "</LAYOUT>");

            // The window with no rule and the window whose rule throws are both passed over, and
            // the third window still opens.
            LayoutManager.Instance().Restore(layout.DocumentElement, false, false, false, "", "", -200, false);

            Assert.Equal(new[] { "kept" }, OpenNotes().Select(w => w.Note).ToArray());
        }

        [Fact]
        public void DuplicateOpensACopyBesideTheOriginal()
        {
            NoteWindow original = new NoteWindow { Note = "copy me", StartPosition = FormStartPosition.Manual };
            original.Show();
            original.Bounds = new Rectangle(100, 100, 250, 180);

            // Duplicate opens a second note with the same text at a different location.
            LayoutManager.Instance().Duplicate(original);

            NoteWindow copy = Assert.Single(OpenNotes().Where(w => w != original));
            Assert.Equal("copy me", copy.Note);
            Assert.NotEqual(original.Location, copy.Location);
        }
    }
}
