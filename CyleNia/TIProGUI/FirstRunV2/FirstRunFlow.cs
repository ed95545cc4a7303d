using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// The first-run welcome: a window with the first steps the program offers (Holly AI
    /// signals, the assistant, Idea Surfing, the channel bar, the coach tour). It is offered
    /// once for each data folder (FIRST_RUN_DONE.txt there marks it); Rerun shows it again on
    /// request. When the welcome closes, the host hears that the steps ended.
    /// </summary>
    public static class FirstRunFlow
    {
        public const string DoneFile = "FIRST_RUN_DONE.txt";

        /// <summary>True when the welcome was already offered in the host's data folder.</summary>
        public static bool WasOffered(FirstRunHost host)
        {
            return host != null && !string.IsNullOrEmpty(host.DataDirectory) && File.Exists(Path.Combine(host.DataDirectory, DoneFile));
        }

        /// <summary>
        /// True when the welcome is to be offered: not yet offered here, and due by itself or
        /// asked for by the sandbox.
        /// </summary>
        public static bool IsDue(FirstRunHost host, bool welcomeDue)
        {
            return host != null && !WasOffered(host) && (welcomeDue || FirstRunSandbox.Active);
        }

        /// <summary>Shows the welcome; false when there is nothing to show it over.</summary>
        public static bool Offer(FirstRunHost host, bool skipTour, bool initiated)
        {
            if (host == null || host.Owner == null || host.Owner.IsDisposed)
            {
                return false;
            }
            MarkOffered(host);
            SupportUploadLogger.Log("FirstRunFlow - the welcome is offered (" + (initiated ? "by itself" : "asked for") + (skipTour ? ", without the tour" : "") + ")");
            using (Form welcome = Build(host, skipTour))
            {
                welcome.ShowDialog(host.Owner);
            }
            host.StepsEnded?.Invoke();
            return true;
        }

        /// <summary>Shows the welcome again (Take the Tour); false when it cannot be shown.</summary>
        public static bool Rerun(FirstRunHost host)
        {
            return Offer(host, false, false);
        }

        /// <summary>The guided start after the layout opened, when the welcome was never offered here.</summary>
        public static void ShowGetStarted(FirstRunHost host)
        {
            if (host != null && !WasOffered(host))
            {
                Offer(host, false, true);
            }
        }

        private static void MarkOffered(FirstRunHost host)
        {
            if (string.IsNullOrEmpty(host.DataDirectory))
            {
                return;
            }
            try
            {
                File.WriteAllText(Path.Combine(host.DataDirectory, DoneFile), DateTime.Now.ToString("u"));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("FirstRunFlow - the welcome could not be marked as offered", exception);
            }
        }

        private static Form Build(FirstRunHost host, bool skipTour)
        {
            Form welcome = new Form
            {
                Text = "Welcome",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterScreen,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Font = GuiEnvironment.FontSettings ?? Control.DefaultFont
            };
            FlowLayoutPanel steps = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(16), Dock = DockStyle.Fill };
            steps.Controls.Add(new Label { Text = "Welcome! Where would you like to start?", AutoSize = true, Margin = new Padding(0, 0, 0, 12) });
            AddStep(welcome, steps, "See the Holly AI signals", host.OpenHollySignals);
            AddStep(welcome, steps, "Ask the AI assistant", host.OpenAssistant);
            AddStep(welcome, steps, "Surf ideas", host.OpenIdeaSurfing);
            AddStep(welcome, steps, "Open the channel bar", host.OpenChannelBar);
            if (!skipTour)
            {
                AddStep(welcome, steps, "Take the tour", host.StartCoach);
            }
            Button close = new Button { Text = "Close", AutoSize = true, DialogResult = DialogResult.Cancel, Margin = new Padding(0, 12, 0, 0) };
            steps.Controls.Add(close);
            welcome.CancelButton = close;
            welcome.Controls.Add(steps);
            return welcome;
        }

        private static void AddStep(Form welcome, FlowLayoutPanel steps, string text, Action act)
        {
            if (act == null)
            {
                return;
            }
            Button step = new Button { Text = text, AutoSize = true, MinimumSize = new Size(240, 0) };
            step.Click += (s, e) =>
            {
                welcome.Close();
                try
                {
                    act();
                }
                catch (Exception exception)
                {
                    SupportUploadLogger.LogError("FirstRunFlow - the step " + text + " failed", exception);
                }
            };
            steps.Controls.Add(step);
        }
    }
}
