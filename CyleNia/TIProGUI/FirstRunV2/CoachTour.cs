/*
 * Runs a guided tour in a small topmost coach window. The constructor builds a fixed, ordered list
 * of steps, one for each host callback that is set. Each press of Show me runs the current step
 * and moves the tour on. A matching menu pick through TakeAlertRow or TakeChannelRow does the
 * same. Steps that open windows store the new window in _lastWindow so the chart step can be
 * placed beside it. After the last step the coach closes itself; closing it any earlier reports
 * EndedEarly to the host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// The coach tour: a small coach window leads through the host's steps one by one (a top
    /// list, an alert window, a chart beside it, the channel bar, the assistant), each step
    /// opening its window when the person presses Show me. Closing the coach before the last
    /// step ends the tour early.
    /// </summary>
    public class CoachTour
    {
        /// <summary>
        /// AlertRow and ChannelRow mark the one step that a menu pick may complete through Take
        /// instead of the Show me button.
        /// </summary>
        private sealed class Step
        {
            public string Text;
            public Action Act;
            public bool AlertRow;
            public bool ChannelRow;
        }

        private readonly CoachHost _host;
        private readonly List<Step> _steps = new List<Step>();
        private Form _coach;
        private Label _text;
        /// <summary>
        /// Index of the next step to run. It equals _steps.Count once every step has run, which
        /// lets FormClosed tell a finished tour from one ended early.
        /// </summary>
        private int _index;
        /// <summary>
        /// Set only by the top list and alert steps; a null result keeps the earlier window.
        /// </summary>
        private Form _lastWindow;

        public CoachTour(CoachHost host)
        {
            _host = host ?? new CoachHost();
            // Only callbacks that are set add a step, so a tour has 0 to 5 steps and numbering
            // counts only these: with just OpenAlerts and OpenChart set, the chart is "Step 2 of
            // 2".
            if (_host.OpenTopList != null)
            {
                _steps.Add(new Step { Text = "A top list ranks the market's stocks live. Let's open one.", Act = () => _lastWindow = _host.OpenTopList() ?? _lastWindow });
            }
            if (_host.OpenAlerts != null)
            {
                _steps.Add(new Step { Text = "An alert window shows stocks the moment they do something. New > Alert Window opens one.", Act = () => _lastWindow = _host.OpenAlerts(null) ?? _lastWindow, AlertRow = true });
            }
            if (_host.OpenChart != null)
            {
                // With no window opened by an earlier step, the chart is placed beside the owner
                // instead.
                _steps.Add(new Step { Text = "A chart shows a stock's price. Here is one beside your window.", Act = () => _host.OpenChart("SPY", _lastWindow ?? _host.Owner) });
            }
            if (_host.OpenChannelBar != null)
            {
                _steps.Add(new Step { Text = "The channel bar opens ready-made sets of windows.", Act = _host.OpenChannelBar, ChannelRow = true });
            }
            if (_host.OpenAssistant != null)
            {
                _steps.Add(new Step { Text = "The AI assistant answers questions about the market.", Act = () => _host.OpenAssistant(null) });
            }
        }

        public bool IsRunning
        {
            get { return _coach != null && !_coach.IsDisposed; }
        }

        /// <summary>The number of the step shown (0 for the first).</summary>
        public int StepIndex
        {
            get { return _index; }
        }

        public void Start()
        {
            // A closed coach form is disposed, so a tour that ended can be started again here from
            // its first step.
            if (IsRunning || _steps.Count == 0)
            {
                return;
            }
            _index = 0;
            _coach = new Form
            {
                Text = "Coach",
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(360, 120),
                StartPosition = FormStartPosition.CenterScreen,
                Font = GuiEnvironment.FontSettings ?? Control.DefaultFont
            };
            _text = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button next = new Button { Text = "Show me", AutoSize = true };
            Button close = new Button { Text = "End tour", AutoSize = true };
            next.Click += (s, e) => DoStep();
            close.Click += (s, e) => _coach.Close();
            buttons.Controls.Add(next);
            buttons.Controls.Add(close);
            _coach.Controls.Add(_text);
            _coach.Controls.Add(buttons);
            _coach.FormClosed += (s, e) =>
            {
                // After the last step _index equals the count, so only an early close reaches
                // EndedEarly.
                if (_index < _steps.Count)
                {
                    _host.EndedEarly?.Invoke();
                }
            };
            ShowStep();
            _coach.Show(_host.Owner);
        }

        /// <summary>
        /// The person picked the alert window row of the menu: true (taken, the step is done)
        /// while the tour is at the alert step.
        /// </summary>
        public bool TakeAlertRow()
        {
            return Take(step => step.AlertRow);
        }

        /// <summary>As TakeAlertRow, for the channel bar row.</summary>
        public bool TakeChannelRow()
        {
            return Take(step => step.ChannelRow);
        }

        private bool Take(Func<Step, bool> isIt)
        {
            // False when the coach is closed, every step has run, or the current step is not the
            // flagged one; the pick is then left to the caller.
            if (!IsRunning || _index >= _steps.Count || !isIt(_steps[_index]))
            {
                return false;
            }
            DoStep();
            return true;
        }

        private void DoStep()
        {
            if (_index >= _steps.Count)
            {
                return;
            }
            // The index moves on before the action runs, so a step that throws is logged and
            // skipped rather than repeated.
            Step step = _steps[_index++];
            try
            {
                step.Act?.Invoke();
            }
            catch (Exception exception)
            {
                SupportUploadLogger.LogError("CoachTour - a step failed", exception);
            }
            if (_index >= _steps.Count)
            {
                _coach.Close();
            }
            else
            {
                ShowStep();
            }
        }

        private void ShowStep()
        {
            // Shows the step number from 1: with _index 1 of 5 steps the text reads "Step 2 of 5:
            // ...". It is only reached while _index is below the count.
            _text.Text = "Step " + (_index + 1) + " of " + _steps.Count + ": " + _steps[_index].Text;
        }
    }
}
