using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrokerInterfaceMibeVio.UI
{
    /// <summary>
    /// The cue that the broker may have refused an exit's price, shown where the trader is
    /// already looking.
    ///
    /// Borderless, topmost, no activation steal, keeps the latest lines, and closes when
    /// clicked; it signals that the page needs a look and never blocks with a modal.
    /// </summary>
    internal sealed class ExitRefusedNotice : Form
    {
        private const int MaxLines = 6;
        private const int Bar = 5;

        private static ExitRefusedNotice _open;

        private readonly Label _title;
        private readonly Label _body;
        private readonly Label _hint;

        /// <summary>
        /// Shows the cue, or folds another line into the one already on screen.
        /// </summary>
        public static void Post(string text)
        {
            // Any form that is still alive and has a window handle will do as the marshalling
            // target; with none open, the event is dropped silently, since there is no UI thread
            // to show it on.
            var ui = Application.OpenForms.Cast<Form>()
                .FirstOrDefault(x => !x.IsDisposed && x.IsHandleCreated);
            if (ui == null)
                return;

            var stamped = DateTime.Now.ToString("HH:mm:ss") + "  " + text;

            try
            {
                // BeginInvoke lets Post be called from any thread without waiting, and ShowOn then
                // runs on the UI thread, which owns the single shared notice.
                ui.BeginInvoke(new Action(() => ShowOn(ui, stamped)));
            }
            catch (InvalidOperationException)
            {
                // The handle went away between the check above and the invoke; this is only
                // a cue.
            }
        }

        private static void ShowOn(Form owner, string text)
        {
            // Only one notice exists at a time. A closed or disposed one counts as gone, so the
            // next event builds a fresh notice.
            if (_open == null || _open.IsDisposed)
            {
                _open = new ExitRefusedNotice();
                _open.Add(text);
                // The notice is placed before Show, so it appears in the corner from the start.
                _open.PlaceNear(owner);
                _open.Show();
                return;
            }

            _open.Add(text);
            _open.PlaceNear(owner);   // The notice has grown by a line.
        }

        private readonly List<string> _lines = new List<string>();

        private ExitRefusedNotice()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;

            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(24, 33, 44);
            ForeColor = Color.FromArgb(230, 237, 243);
            Font = new Font("Segoe UI", 9.75f);
            Text = "Check an E*TRADE exit";

            var inset = Scaled(12);
            // The left padding also covers the accent bar, so text never sits on top of it.
            Padding = new Padding(Scaled(Bar) + inset, inset, inset, inset);

            _title = new Label
            {
                AutoSize = true,
                Text = "Check an E*TRADE exit",
                Font = new Font(Font, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 138, 138),
                Margin = new Padding(0, 0, 0, Scaled(6))
            };

            _body = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(Scaled(420), 0),
                Margin = new Padding(0)
            };

            _hint = new Label
            {
                AutoSize = true,
                Text = "Click to close",
                ForeColor = Color.FromArgb(154, 167, 180),
                Margin = new Padding(0, Scaled(8), 0, 0)
            };

            var stack = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
                Margin = new Padding(0)
            };
            stack.Controls.Add(_title);
            stack.Controls.Add(_body);
            stack.Controls.Add(_hint);
            Controls.Add(stack);

            // Each label covers part of the form and takes its own clicks, so every surface closes
            // the notice.
            foreach (Control control in new Control[] { this, stack, _title, _body, _hint })
                control.Click += (s, e) => Close();
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

                // Showing or clicking the notice must not take focus away from the trader's
                // screen, and it stays out of the task switcher.
                cp.ExStyle |= 0x08000000  // WS_EX_NOACTIVATE
                            | 0x00000080; // WS_EX_TOOLWINDOW

                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var accent = new SolidBrush(Color.FromArgb(229, 72, 77)))
                e.Graphics.FillRectangle(accent, 0, 0, Scaled(Bar), Height);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // This clears the shared reference only when it still points at this notice, so
            // closing a stale notice never drops the live one.
            if (ReferenceEquals(_open, this))
                _open = null;

            base.OnFormClosed(e);
        }

        private void Add(string text)
        {
            _lines.Add(text);
            // The oldest lines go first. With MaxLines at 6, a seventh post removes the first,
            // leaving lines 2 to 7.
            while (_lines.Count > MaxLines)
                _lines.RemoveAt(0);

            // A blank line separates the stamped lines.
            _body.Text = string.Join(Environment.NewLine + Environment.NewLine, _lines);
            Invalidate();   // The accent bar is as tall as the notice, so as tall as it now is.
        }

        private void PlaceNear(Form owner)
        {
            // The layout has to be up to date before the preferred size is read, or the position
            // would be worked out from the size before the new line was added.
            PerformLayout();

            var area = Screen.FromControl(owner).WorkingArea;
            var margin = Scaled(16);
            // The size is measured on the screen that holds the owner, so re-placing after each
            // line keeps the bottom-right corner fixed as the notice grows upward.
            var size = GetPreferredSize(Size.Empty);

            Location = new Point(
                area.Right - size.Width - margin,
                area.Bottom - size.Height - margin);
        }

        private int Scaled(int pixels)
        {
            // Sizes above are given at 96 DPI; scale them to the DPI this window draws at.
            return (int)Math.Round(pixels * DeviceDpi / 96d);
        }
    }
}
