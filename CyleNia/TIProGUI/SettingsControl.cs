using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Two section headings, one above the other (TopPanelLabel, BottomPanelLabel). Clicking one
    /// marks it as chosen and tells the owner through ShowSettingsSection: false for the top
    /// section, true for the bottom one.
    /// </summary>
    public class SettingsControl : UserControl
    {
        /// <summary>
        /// Shows a section: moveUp is true for the bottom one.
        /// </summary>
        public delegate void ShowSettingsSectionDelegate(bool moveUp);

        private readonly Label _top = new Label();
        private readonly Label _bottom = new Label();

        public SettingsControl()
        {
            foreach (Label label in new[] { _bottom, _top })
            {
                label.Dock = DockStyle.Top;
                label.Height = 28;
                label.TextAlign = ContentAlignment.MiddleLeft;
                label.Cursor = Cursors.Hand;
                label.Padding = new Padding(6, 0, 0, 0);
                Controls.Add(label);
            }
            _top.Click += (sender, e) => Choose(false);
            _bottom.Click += (sender, e) => Choose(true);
            Mark(false);
        }

        /// <summary>
        /// Called when the user picks a section.
        /// </summary>
        public ShowSettingsSectionDelegate ShowSettingsSection { get; set; }

        public string TopPanelLabel
        {
            get { return _top.Text; }
            set { _top.Text = value; }
        }

        public string BottomPanelLabel
        {
            get { return _bottom.Text; }
            set { _bottom.Text = value; }
        }

        private void Choose(bool moveUp)
        {
            Mark(moveUp);
            ShowSettingsSection?.Invoke(moveUp);
        }

        private void Mark(bool bottomChosen)
        {
            _top.Font = new Font(Font, bottomChosen ? FontStyle.Regular : FontStyle.Bold);
            _bottom.Font = new Font(Font, bottomChosen ? FontStyle.Bold : FontStyle.Regular);
            _top.BackColor = bottomChosen ? BackColor : SystemColors.ControlLight;
            _bottom.BackColor = bottomChosen ? SystemColors.ControlLight : BackColor;
        }
    }
}
