using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A question with Yes and No buttons; ShowDialog gives DialogResult.Yes or No (closing
    /// the window answers No).
    /// </summary>
    public class YesNoForm : Form
    {
        public YesNoForm(string title, string message)
        {
            MessageDialogLayout.Build(this, title, message,
                new Button { Text = "Yes", DialogResult = DialogResult.Yes },
                new Button { Text = "No", DialogResult = DialogResult.No });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.Cancel || DialogResult == DialogResult.None)
            {
                DialogResult = DialogResult.No;
            }
            base.OnFormClosing(e);
        }
    }
}
