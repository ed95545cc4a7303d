using System;
using System.Windows.Forms;
using CyleNia.MiscSupport;

namespace EvvoTia
{
    /// <summary>
    /// Asks when a position's time stop fires: the time of day (today, or the next day when that
    /// time has passed) after which a market order closes the position.
    /// </summary>
    public class TimeStopAddForm : Form
    {
        private readonly DateTimePicker _timePicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };

        public TimeStopAddForm(string symbol)
        {
            Text = "Add Time Stop - " + symbol;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _timePicker.Value = DateTime.Now.AddMinutes(30);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = "Close the position after", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(_timePicker, 1, 0);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 1);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The next moment, from now, at the chosen time of day.
        /// </summary>
        public DateTime GoodAfterTime => NextAt(DateTime.Now, _timePicker.Value.TimeOfDay);

        public static DateTime NextAt(DateTime now, TimeSpan timeOfDay)
        {
            DateTime at = now.Date + timeOfDay;
            return at > now ? at : at.AddDays(1);
        }
    }
}
