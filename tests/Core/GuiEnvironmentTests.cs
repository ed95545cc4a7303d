/*
 * Checks three GuiEnvironment services. The first tells open windows that implement
 * ICultureListener when the culture changes. The second places a new window beside its parent
 * while keeping it on the parent's screen. The third writes that same placement into the position
 * attributes of a layout's WINDOW element. Each test undoes what it changed in a finally block,
 * closing forms and putting the previous culture back, because the culture manager is shared by
 * the process.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using Xunit;

namespace Tests.Core
{
    [Collection("Windows")]
    public class GuiEnvironmentTests
    {
        private class LanguageWindow : Form, ICultureListener
        {
            /// <summary>
            /// Counts CultureChanged calls, so the test can require exactly one call per culture
            /// change.
            /// </summary>
            public int Changes;
            public void CultureChanged() { Changes++; }
        }

        [Fact]
        public void ChangingTheCultureTellsTheOpenListeners()
        {
            CultureInfo before = GuiEnvironment.CultureManager.Current;
            LanguageWindow window = new LanguageWindow();
            window.Show();
            try
            {
                // Setting Current both notifies the shown window once and sets the thread's UI
                // culture, as the two assertions check.
                GuiEnvironment.CultureManager.Current = CultureInfo.GetCultureInfo("de-DE");
                Assert.Equal(1, window.Changes);
                Assert.Equal("de", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            }
            finally
            {
                window.Close();
                GuiEnvironment.CultureManager.Current = before;
            }
        }

        [Fact]
        public void ANewWindowOpensBesideItsParentAndOnItsScreen()
        {
            Form parent = new Form { StartPosition = FormStartPosition.Manual };
            parent.Show();
            // With StartPosition set to Manual, the bounds set after Show are the ones the
            // placement starts from.
            parent.Bounds = new Rectangle(200, 150, 400, 300);
            Form child = new Form { Size = new Size(200, 100) };
            try
            {
                GuiEnvironment.SetWindowOpeningPosition(child, parent);
                Assert.Equal(FormStartPosition.Manual, child.StartPosition);
                // Beside means strictly right of and below the parent's top-left corner.
                Assert.True(child.Left > parent.Left && child.Top > parent.Top);

                // A window too big for the room right of its parent is pulled back onto the screen.
                Rectangle area = Screen.FromControl(parent).WorkingArea;
                // The parent's left edge sits 50 pixels from the screen's right edge, so a
                // 300-pixel-wide child cannot fit to its right. Placement must pull the child left
                // until its right edge lies inside the working area.
                parent.Left = area.Right - 50;
                child.Size = new Size(300, 100);
                GuiEnvironment.SetWindowOpeningPosition(child, parent);
                Assert.True(child.Right <= area.Right);
            }
            finally
            {
                parent.Close();
                child.Dispose();
            }
        }

        [Fact]
        public void TheOpeningPositionIsWrittenIntoAWindowLayout()
        {
            Form parent = new Form { StartPosition = FormStartPosition.Manual };
            parent.Show();
            parent.Bounds = new Rectangle(120, 80, 400, 300);
            XmlDocument layout = new XmlDocument();
            // The stored position of 900,900 gets replaced. The checks only require Left beyond
            // the parent's 120, Top beyond its 80, and Top below the old 900.
            layout.LoadXml("<LAYOUT><WINDOW FORM_TYPE='X' Top='900' Left='900' Width='200' Height='100'/></LAYOUT>");
            try
            {
                GuiEnvironment.SetWindowOpeningPositionXML(layout.DocumentElement, parent);
                XmlElement window = layout.DocumentElement["WINDOW"];
                Assert.True(int.Parse(window.GetAttribute("Left")) > 120);
                Assert.True(int.Parse(window.GetAttribute("Top")) > 80);
                Assert.True(int.Parse(window.GetAttribute("Top")) < 900);
            }
            finally
            {
                parent.Close();
            }
        }
    }
}
