/*
 * A popup panel for picking one date and a time of day for a time stop and reporting them through
 * HidePopupAction. SetControlVisibility switches between a lone Add button and an Update/Remove
 * pair, and the constructor starts in the Add state. Add and Update both report the calendar's
 * selected date and the picker's value, leaving the caller to combine them, while Remove reports
 * two nulls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvvoTia
{
    public class TimeStopControl : UserControl
    {
        private Color _buttonBackColor;
        private Color _buttonForeColor;
        private bool _timeStopAdded = false;
        /// <summary>
        /// Receives the date and time on Add or Update and two nulls on Remove; HidePopup does
        /// nothing while it is unassigned.
        /// </summary>
        public Action<DateTime?, DateTime?> HidePopupAction;

        private IContainer components;
        private DateTimePicker timTimeStop;
        private MonthCalendar calTimeStop;
        private Button btnAddTimeStop;
        private Button btnUpdateTimeStop;
        private Button btnRemoveTimeStop;

        public TimeStopControl(Color buttonBackColor, Color buttonForeColor)
        {
            InitializeComponent();

            _buttonBackColor = buttonBackColor;
            _buttonForeColor = buttonForeColor;

            btnAddTimeStop.BackColor = _buttonBackColor;
            btnAddTimeStop.ForeColor = _buttonForeColor;
            btnUpdateTimeStop.BackColor = _buttonBackColor;
            btnUpdateTimeStop.ForeColor = _buttonForeColor;
            btnRemoveTimeStop.BackColor = _buttonBackColor;
            btnRemoveTimeStop.ForeColor = _buttonForeColor;

            SetControlVisibility(false);
        }

        /// <summary>
        /// Shows and enables Add alone when timeStopAdded is false, and Update and Remove together
        /// when true. The stored flag is read nowhere else in the control.
        /// </summary>
        public void SetControlVisibility(bool timeStopAdded)
        {
            _timeStopAdded = timeStopAdded;
            if (_timeStopAdded)
            {
                btnAddTimeStop.Enabled = false;
                btnAddTimeStop.Visible = false;
                btnUpdateTimeStop.Enabled = true;
                btnUpdateTimeStop.Visible = true;
                btnRemoveTimeStop.Enabled = true;
                btnRemoveTimeStop.Visible = true;
            }
            else
            {
                btnAddTimeStop.Enabled = true;
                btnAddTimeStop.Visible = true;
                btnUpdateTimeStop.Enabled = false;
                btnUpdateTimeStop.Visible = false;
                btnRemoveTimeStop.Enabled = false;
                btnRemoveTimeStop.Visible = false;
            }
        }

        public void SetDate(DateTime date)
        {
            calTimeStop.SelectionStart = date;
        }

        public void SetTime(DateTime time)
        {
            timTimeStop.Value = time;
        }

        private void HidePopup(DateTime? date, DateTime? time)
        {
            if (HidePopupAction != null)
                HidePopupAction(date, time);
        }

        private void btnAddTimeStop_Click(object sender, EventArgs e)
        {
            // The calendar supplies the chosen day, and the picker's value supplies the time of
            // day along with its own date part.
            HidePopup(calTimeStop.SelectionStart, timTimeStop.Value);
        }

        private void btnUpdateTimeStop_Click(object sender, EventArgs e)
        {
            HidePopup(calTimeStop.SelectionStart, timTimeStop.Value);
        }

        private void btnRemoveTimeStop_Click(object sender, EventArgs e)
        {
            HidePopup(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.timTimeStop = new DateTimePicker();
            this.calTimeStop = new MonthCalendar();
            this.btnAddTimeStop = new Button();
            this.btnUpdateTimeStop = new Button();
            this.btnRemoveTimeStop = new Button();
            this.SuspendLayout();
            // 
            // timTimeStop
            // 
            this.timTimeStop.Format = DateTimePickerFormat.Time;
            this.timTimeStop.Location = new Point(9, 174);
            this.timTimeStop.Name = "timTimeStop";
            this.timTimeStop.ShowUpDown = true;
            this.timTimeStop.Size = new Size(105, 20);
            this.timTimeStop.TabIndex = 2;
            // 
            // calTimeStop
            // 
            this.calTimeStop.Location = new Point(9, 9);
            this.calTimeStop.MaxSelectionCount = 1;
            this.calTimeStop.Name = "calTimeStop";
            this.calTimeStop.TabIndex = 3;
            // 
            // btnAddTimeStop
            // 
            this.btnAddTimeStop.BackColor = SystemColors.Control;
            this.btnAddTimeStop.FlatAppearance.BorderSize = 0;
            this.btnAddTimeStop.FlatStyle = FlatStyle.Flat;
            this.btnAddTimeStop.ForeColor = SystemColors.ControlText;
            this.btnAddTimeStop.Location = new Point(58, 200);
            this.btnAddTimeStop.Name = "btnAddTimeStop";
            this.btnAddTimeStop.Size = new Size(119, 23);
            this.btnAddTimeStop.TabIndex = 6;
            this.btnAddTimeStop.Text = "Add Time Stop";
            this.btnAddTimeStop.UseVisualStyleBackColor = false;
            this.btnAddTimeStop.Click += new EventHandler(this.btnAddTimeStop_Click);
            // 
            // btnUpdateTimeStop
            // 
            this.btnUpdateTimeStop.BackColor = SystemColors.Control;
            this.btnUpdateTimeStop.FlatAppearance.BorderSize = 0;
            this.btnUpdateTimeStop.FlatStyle = FlatStyle.Flat;
            this.btnUpdateTimeStop.ForeColor = SystemColors.ControlText;
            this.btnUpdateTimeStop.Location = new Point(9, 200);
            this.btnUpdateTimeStop.Name = "btnUpdateTimeStop";
            this.btnUpdateTimeStop.Size = new Size(110, 23);
            this.btnUpdateTimeStop.TabIndex = 7;
            this.btnUpdateTimeStop.Text = "Update Time Stop";
            this.btnUpdateTimeStop.UseVisualStyleBackColor = false;
            this.btnUpdateTimeStop.Visible = false;
            this.btnUpdateTimeStop.Click += new EventHandler(this.btnUpdateTimeStop_Click);
            // 
            // btnRemoveTimeStop
            // 
            this.btnRemoveTimeStop.BackColor = SystemColors.Control;
            this.btnRemoveTimeStop.FlatAppearance.BorderSize = 0;
            this.btnRemoveTimeStop.FlatStyle = FlatStyle.Flat;
            this.btnRemoveTimeStop.ForeColor = SystemColors.ControlText;
            this.btnRemoveTimeStop.Location = new Point(121, 200);
            this.btnRemoveTimeStop.Name = "btnRemoveTimeStop";
            this.btnRemoveTimeStop.Size = new Size(115, 23);
            this.btnRemoveTimeStop.TabIndex = 8;
            this.btnRemoveTimeStop.Text = "Remove Time Stop";
            this.btnRemoveTimeStop.UseVisualStyleBackColor = false;
            this.btnRemoveTimeStop.Visible = false;
            this.btnRemoveTimeStop.Click += new EventHandler(this.btnRemoveTimeStop_Click);
            // 
            // TimeStopControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnRemoveTimeStop);
            this.Controls.Add(this.btnUpdateTimeStop);
            this.Controls.Add(this.btnAddTimeStop);
            this.Controls.Add(this.calTimeStop);
            this.Controls.Add(this.timTimeStop);
            this.Name = "TimeStopControl";
            this.Size = new Size(246, 233);
            this.ResumeLayout(false);
        }
    }
}
