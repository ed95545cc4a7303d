using System;
using System.Drawing;
using System.Windows.Forms;

namespace EldeLio
{
    /// <summary>
    /// The small panel that the trading extension puts on the main window's menu strip
    /// (IMainProgram.AddPanelToToolBar): one button starts live trading with a broker, the
    /// other simulated trading.
    /// </summary>
    public class BrokeragePlusStartPanel : UserControl
    {
        private readonly Button _liveButton = new Button();
        private readonly Button _simButton = new Button();

        public BrokeragePlusStartPanel()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Margin = new Padding(0);
            Padding = new Padding(0);
            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            SetUp(_liveButton, "Live", Color.FromArgb(0, 128, 0));
            SetUp(_simButton, "Sim", Color.FromArgb(0, 90, 160));
            _liveButton.Click += (sender, e) => ClickLive?.Invoke(this, e);
            _simButton.Click += (sender, e) => ClickSim?.Invoke(this, e);
            buttons.Controls.Add(_liveButton);
            buttons.Controls.Add(_simButton);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The user asked for live trading.
        /// </summary>
        public event EventHandler ClickLive;

        /// <summary>
        /// The user asked for simulated trading.
        /// </summary>
        public event EventHandler ClickSim;

        private static void SetUp(Button button, string text, Color color)
        {
            button.Text = text;
            button.AutoSize = true;
            button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderColor = color;
            button.ForeColor = color;
            button.Margin = new Padding(1, 0, 1, 0);
            button.Padding = new Padding(0);
        }
    }
}
