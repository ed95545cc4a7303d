using System;
using System.IO;
using System.Windows.Forms;

// MainForm.ConstructorCallbackTwins.cs is kept out of the build: it repeats members of other
// pieces (FrameRect of MainForm.GlobalSettingsAndIndexPanels.cs, CloseWindows of
// MainForm.WindowsMenuAndClosing.cs, and named twins of the lambdas in the MainForm
// constructor). These are its members that no other piece holds, copied here unchanged.
namespace EldeLio {
    public partial class MainForm {
        private static readonly TimeSpan MAX_GENERAL_INFO_AGE = new TimeSpan(8, 0, 0);
        private static readonly bool CoachStartsByItself = false;

        /// <summary>
        /// Content type defaults to a generic binary stream until a caller sets it.
        /// </summary>
        public class UploadFile {
            public UploadFile() {
                ContentType = "application/octet-stream";
            }
            public string Name { get; set; }
            public string Filename { get; set; }
            public string ContentType { get; set; }
            public Stream Stream { get; set; }
        }

        public struct WindowStateList {
            public IntPtr handle;
            public FormWindowState windowState;
        }

        private enum _Process_DPI_Awareness {
            Process_DPI_Unaware = 0,
            Process_System_DPI_Aware = 1,
            Process_Per_Monitor_DPI_Aware = 2
        }
    }
}
