/*
 * Runs the daily loss check as a modal WinForms dialog and acts on the answer only after it
 * closes. Show builds the dialog from a LossCheckRequest, whose text shows the day's loss, the
 * open positions and the next check. Each choice button stores one of the request's actions in
 * _chosen and closes the dialog. A one-second timer counts down SecondsToRespond and, at zero,
 * stores StopNewTrades and closes. Once ShowDialog returns, Show runs the stored action, and
 * StopNewTrades stands in when nothing was stored.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The daily loss check: the day's loss has reached the check, and the user chooses to keep
    /// going (the next check moves up), stop new trades, stop and close everything, or reverse.
    /// With no answer in time, new trades stop.
    /// </summary>
    internal sealed class MmLossCheckDialog : Form
    {
        private readonly LossCheckRequest _request;
        private readonly Timer _countdown;
        private readonly Label _clock;
        private int _secondsLeft;
        private Action _chosen;

        /// <summary>Shows the check for the request; the chosen action runs once the dialog closes.</summary>
        public static void Show(IWin32Window owner, LossCheckRequest request)
        {
            // A null request shows nothing and runs no action.
            if (request == null)
            {
                return;
            }
            using (var dialog = new MmLossCheckDialog(request))
            {
                // Closing with the window's close box stores no choice, so the fallback below runs
                // StopNewTrades. The action runs after the modal loop ends but before the dialog
                // is disposed.
                dialog.ShowDialog(owner);
                (dialog._chosen ?? request.StopNewTrades)?.Invoke();
            }
        }

        private MmLossCheckDialog(LossCheckRequest request)
        {
            _request = request;
            Text = "Money Machine - daily loss check";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false };
            layout.Controls.Add(new Label
            {
                AutoSize = true,
                MaximumSize = new Size(420, 0),
                Font = new Font(Font, FontStyle.Bold),
                Text = (request.IsLive ? "LIVE " : "") + (request.AccountName ?? "") + ": down " + Money(request.LossToday)
                    + " today, at the " + Money(request.CheckAt) + " check."
            });
            layout.Controls.Add(new Label
            {
                AutoSize = true,
                MaximumSize = new Size(420, 0),
                Text = request.OpenPositions + (request.OpenPositions == 1 ? " position" : " positions") + " open, "
                    + Money(request.OpenProfit) + " open profit. Keep going and the next check is at "
                    + Money(request.NextCheckAt) + "."
            });
            // Left empty here; ShowClock fills it once the seconds are known.
            _clock = new Label { AutoSize = true };
            layout.Controls.Add(_clock);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, WrapContents = false };
            buttons.Controls.Add(Choice("Keep going", request.KeepGoing));
            Button stop = Choice("Stop new trades", request.StopNewTrades);
            buttons.Controls.Add(stop);
            buttons.Controls.Add(Choice("Stop and close all", request.StopAndCloseAll));
            // The reverse choice needs both a target name and an action; with either missing, only
            // the three other buttons appear.
            if (!string.IsNullOrEmpty(request.ReverseTo) && request.Reverse != null)
            {
                buttons.Controls.Add(Choice("Reverse to " + request.ReverseTo, request.Reverse));
            }
            layout.Controls.Add(buttons);
            Controls.Add(layout);
            // Enter and Escape both land on "Stop new trades", so a stray key press never keeps
            // trading going or closes positions.
            AcceptButton = stop;
            CancelButton = stop;

            // With SecondsToRespond at zero or below, the timer never starts, the clock stays
            // blank, and the dialog waits for a button.
            _secondsLeft = request.SecondsToRespond;
            _countdown = new Timer { Interval = 1000 };
            _countdown.Tick += (s, e) => Tick();
            ShowClock();
            if (_secondsLeft > 0)
            {
                _countdown.Start();
            }
        }

        private Button Choice(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) =>
            {
                // The action is stored, not run; Show invokes it after the dialog has closed.
                _chosen = action;
                Close();
            };
            return button;
        }

        private void Tick()
        {
            // One tick per 1000 ms interval. With 30 seconds to respond, the 30th tick brings the
            // count to 0 and picks StopNewTrades.
            _secondsLeft--;
            ShowClock();
            if (_secondsLeft <= 0)
            {
                _countdown.Stop();
                _chosen = _request.StopNewTrades;
                Close();
            }
        }

        private void ShowClock()
        {
            _clock.Text = _secondsLeft > 0 ? "New trades stop in " + _secondsLeft + " s unless you choose." : "";
        }

        private static string Money(decimal value)
        {
            // The sign is placed before the dollar sign and digits are grouped in the invariant
            // culture, so -1234.5 shows as "-$1,234.50".
            return (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("#,0.00", CultureInfo.InvariantCulture);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The countdown timer is owned by the dialog, so it is released here.
                _countdown?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
