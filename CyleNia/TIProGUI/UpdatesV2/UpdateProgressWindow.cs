using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.UpdatesV2
{
    /// <summary>
    /// The card shown while a new version downloads before the start. The download fills the
    /// first <c>downloadShare</c> percent of the bar (a delta update leaves the rest for
    /// applying the deltas). Report and Finish may be called from any thread; Finish closes
    /// the card.
    /// </summary>
    public class UpdateProgressWindow : Form
    {
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Top, Height = 18, Minimum = 0, Maximum = 100 };
        private readonly Label _label = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleLeft };
        private readonly int _downloadShare;
        private bool _finished;

        public UpdateProgressWindow(string version, int downloadShare)
        {
            _downloadShare = Math.Max(1, Math.Min(100, downloadShare));
            Text = "Updating";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 90);
            Padding = new Padding(16);
            _label.Text = "Downloading version " + version + "...";
            Controls.Add(_bar);
            Controls.Add(_label);
            Shown += (s, e) =>
            {
                if (_finished)
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        /// <summary>The value the bar shows (0 to 100).</summary>
        public int Progress
        {
            get { return _bar.Value; }
        }

        /// <summary>The download has reached percent (0 to 100).</summary>
        public void Report(int percent)
        {
            int value = Math.Max(0, Math.Min(100, percent)) * _downloadShare / 100;
            OnUiThread(() => _bar.Value = Math.Max(_bar.Value, value));
        }

        /// <summary>The download ended (or the wait did): the card closes.</summary>
        public void Finish()
        {
            OnUiThread(() =>
            {
                _finished = true;
                if (Visible)
                {
                    DialogResult = DialogResult.OK;
                }
            });
        }

        private void OnUiThread(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            try
            {
                if (IsHandleCreated && InvokeRequired)
                {
                    BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
