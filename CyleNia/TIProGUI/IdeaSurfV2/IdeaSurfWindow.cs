/*
 * A small tool window for Idea Surfing: two spin boxes edit GuiEnvironment's seconds between surfs
 * and items per window, and a button toggles IdeaSurfer. Only one instance exists at a time, held
 * in a static field that Open reuses and the FormClosed handler clears. The button text follows
 * IdeaSurfer.RunningChanged, which is unsubscribed on close so the singleton stops calling the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.IdeaSurfV2
{
    /// <summary>
    /// The Idea Surfing window: play or pause, how many seconds between surfs and how many
    /// items each window shows. One window at a time.
    /// </summary>
    public class IdeaSurfWindow : Form
    {
        private static IdeaSurfWindow _open;

        private readonly Button _play = new Button { AutoSize = true };
        private readonly NumericUpDown _seconds = new NumericUpDown { Minimum = 1, Maximum = 600 };
        private readonly NumericUpDown _items = new NumericUpDown { Minimum = 1, Maximum = 50 };

        private IdeaSurfWindow()
        {
            Text = "Idea Surfing";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 120);
            Font = GuiEnvironment.FontSettings ?? Font;

            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = "Seconds between surfs", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(_seconds, 1, 0);
            table.Controls.Add(new Label { Text = "Items per window", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(_items, 1, 1);
            table.Controls.Add(_play, 1, 2);
            Controls.Add(table);

            // timeBetweenSurfs is in milliseconds. It is shown in whole seconds and clamped to 1
            // to 600, so 2500 shows 2 and 0 shows 1. The clamp also keeps NumericUpDown from
            // throwing on an out-of-range value.
            _seconds.Value = Math.Max(_seconds.Minimum, Math.Min(_seconds.Maximum, GuiEnvironment.timeBetweenSurfs / 1000));
            _items.Value = Math.Max(_items.Minimum, Math.Min(_items.Maximum, GuiEnvironment.surfingItemsPerWindow));
            // The handlers are attached only after the first values are set, so filling the boxes
            // does not write back to the settings. A change of 5 seconds stores 5000.
            _seconds.ValueChanged += (s, e) => GuiEnvironment.timeBetweenSurfs = (int)_seconds.Value * 1000;
            _items.ValueChanged += (s, e) => GuiEnvironment.surfingItemsPerWindow = (int)_items.Value;
            _play.Click += (s, e) => IdeaSurfer.Instance.Toggle();
            // The running flag passed in is ignored; ShowState reads IsRunning itself.
            Action<bool> changed = running => ShowState();
            IdeaSurfer.Instance.RunningChanged += changed;
            FormClosed += (s, e) =>
            {
                IdeaSurfer.Instance.RunningChanged -= changed;
                _open = null;
            };
            ShowState();
        }

        /// <summary>Opens the window, or brings the open one forward.</summary>
        public static void Open(Form owner)
        {
            if (_open == null || _open.IsDisposed)
            {
                _open = new IdeaSurfWindow();
                if (owner != null && !owner.IsDisposed)
                {
                    _open.StartPosition = FormStartPosition.Manual;
                    // Places the window just below the owner, 40 pixels in from its left edge.
                    _open.Location = new Point(owner.Left + 40, owner.Bottom);
                }
                _open.Show(owner);
            }
            // This runs for a new window and for one already open alike, restoring a minimized
            // window before bringing it forward.
            _open.WindowState = FormWindowState.Normal;
            _open.BringToFront();
        }

        private void ShowState()
        {
            _play.Text = IdeaSurfer.Instance.IsRunning ? "Pause" : "Play";
        }
    }
}
