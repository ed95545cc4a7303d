using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrokerInterfaceMibeVio
{
    /// <summary>
    /// Raises ClipboardUpdate when the clipboard's text changes, while it is alive (the verifier
    /// code box uses it to take a code copied from the authorization page). The clipboard is
    /// looked at on the UI thread every half second; text that was there at the start counts as
    /// seen.
    /// </summary>
    public sealed class ClipboardNotification : IDisposable
    {
        private readonly Timer _timer;
        private string _lastText;

        public event EventHandler ClipboardUpdate;

        public ClipboardNotification()
        {
            _lastText = ReadText();
            _timer = new Timer { Interval = 500 };
            _timer.Tick += (s, e) =>
            {
                var text = ReadText();
                if (text == null || text == _lastText) return;
                _lastText = text;
                ClipboardUpdate?.Invoke(this, EventArgs.Empty);
            };
            _timer.Start();
        }

        private static string ReadText()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText(TextDataFormat.Text) : "";
            }
            catch (ExternalException)
            {
                // Another program holds the clipboard: try again on the next tick.
                return null;
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
