using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// An invisible window owned by the main window: no border, no taskbar entry, one pixel,
    /// off the screen. It lives as long as the main window.
    /// </summary>
    public class HiddenForm : Form
    {
        public HiddenForm(Form mainForm)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(1, 1);
            Location = new Point(-32000, -32000);
            Opacity = 0;
            Text = "";
            MainForm = mainForm;
            if (mainForm != null)
            {
                Owner = mainForm;
                mainForm.FormClosed += (s, e) => Close();
            }
        }

        public Form MainForm { get; }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}
