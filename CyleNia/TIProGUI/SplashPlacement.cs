using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Where the splash and the main window open: on the screen where the main window was when
    /// the layout was saved (its WINDOW node of FORM_TYPE MAIN_FORM_TYPE), or on the screen the
    /// command line pinned (PinnedScreen), else on the primary screen.
    /// </summary>
    public static class SplashPlacement
    {
        /// <summary>The FORM_TYPE under which the main window saves itself in a layout.</summary>
        public const string MAIN_FORM_TYPE = "MAIN_FORM";

        /// <summary>
        /// The screen the command line pinned the program to; null for none.
        /// </summary>
        public static Screen PinnedScreen { get; set; }

        /// <summary>
        /// The saved bounds of the main window in a layout file; null when the file or the node
        /// is missing or unreadable.
        /// </summary>
        public static Rectangle? ReadSavedMainForm(string layoutFile)
        {
            try
            {
                if (string.IsNullOrEmpty(layoutFile) || !File.Exists(layoutFile))
                {
                    return null;
                }
                XmlDocument document = new XmlDocument();
                document.Load(layoutFile);
                XmlElement window = document.DocumentElement == null ? null
                    : document.DocumentElement.ChildNodes.OfType<XmlElement>()
                        .FirstOrDefault(node => node.Name == "WINDOW" && node.GetAttribute("FORM_TYPE") == MAIN_FORM_TYPE);
                int left;
                int top;
                int width;
                int height;
                if (window == null
                    || !int.TryParse(window.GetAttribute("Left"), NumberStyles.Integer, CultureInfo.InvariantCulture, out left)
                    || !int.TryParse(window.GetAttribute("Top"), NumberStyles.Integer, CultureInfo.InvariantCulture, out top))
                {
                    return null;
                }
                int.TryParse(window.GetAttribute("Width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out width);
                int.TryParse(window.GetAttribute("Height"), NumberStyles.Integer, CultureInfo.InvariantCulture, out height);
                return new Rectangle(left, top, width, height);
            }
            catch (XmlException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// The work area to open in: the pinned screen's, else that of the screen holding the
        /// saved main window of layoutFile, else the primary screen's.
        /// </summary>
        public static Rectangle WorkAreaFor(string layoutFile)
        {
            if (PinnedScreen != null)
            {
                return PinnedScreen.WorkingArea;
            }
            Rectangle? saved = ReadSavedMainForm(layoutFile);
            if (saved.HasValue)
            {
                Rectangle bounds = saved.Value;
                Point probe = new Point(bounds.Left + Math.Max(bounds.Width, 1) / 2, bounds.Top + Math.Max(bounds.Height, 1) / 2);
                Screen screen = Screen.AllScreens.FirstOrDefault(s => s.Bounds.Contains(probe) || s.Bounds.Contains(bounds.Location));
                if (screen != null)
                {
                    return screen.WorkingArea;
                }
            }
            return Screen.PrimaryScreen.WorkingArea;
        }

        /// <summary>
        /// The top left corner that centres size in area.
        /// </summary>
        public static Point CenterIn(Rectangle area, Size size)
        {
            return new Point(area.Left + (area.Width - size.Width) / 2, area.Top + (area.Height - size.Height) / 2);
        }
    }
}
