/*
 * A popup panel for choosing a time-in-force: Day, GTC, or Custom with a number and a unit of
 * Seconds, Minutes, Hours or Days, plus a pre/post market fill flag. Apply passes the selection to
 * HidePopupAction, the only way results leave the control, and sends nothing if no radio button is
 * checked. The _resetting flag is raised while code rather than the user changes the controls, so
 * the CheckedChanged handlers return at once. Callers preload state through SetType and the
 * properties, and ResetControls clears everything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvvoTia
{
    public class TimeInForceControl : UserControl
    {
        private Color _enabledButtonBackColor;
        private Color _enabledButtonForeColor;
        private Color _disabledButtonBackColor;
        private Color _disabledButtonForeColor;
        private bool _resetting = false;
        public Action<string, int, string, bool> HidePopupAction;

        private IContainer components;
        private RadioButton radDay;
        private RadioButton radGTC;
        private RadioButton radCustom;
        private TextBox txtCustomTimeValue;
        private ComboBox cboCustomTimeIncrement;
        private Button btnApply;
        private CheckBox chkFillPrePostMarket;
        private ContextMenuStrip contextMenuStrip1;

        public TimeInForceControl(Color enabledButtonBackColor, Color enabledButtonForeColor, Color disabledButtonBackColor, Color disabledButtonForeColor)
        {
            InitializeComponent();

            _enabledButtonBackColor = enabledButtonBackColor;
            _enabledButtonForeColor = enabledButtonForeColor;
            _disabledButtonBackColor = disabledButtonBackColor;
            _disabledButtonForeColor = disabledButtonForeColor;

            btnApply.BackColor = _enabledButtonBackColor;
            btnApply.ForeColor = _enabledButtonForeColor;

            // Selects Seconds, the first item, so Apply and CustomTimeIncrement have a selected
            // item to read.
            cboCustomTimeIncrement.SelectedIndex = 0;
        }

        public int CustomTimeValue
        {
            get
            {
                // TryParse leaves value at 0 when the text is empty or not a number, so an empty
                // box reads as 0.
                int.TryParse(txtCustomTimeValue.Text, out var value);
                return value;
            }
            set
            {
                txtCustomTimeValue.Text = value.ToString();
            }
        }

        public string CustomTimeIncrement
        {
            get
            {
                return cboCustomTimeIncrement.SelectedItem.ToString();
            }
            set
            {
                cboCustomTimeIncrement.SelectedIndex = cboCustomTimeIncrement.Items.IndexOf(value);
            }
        }

        public bool FillPrePostMarket
        {
            get
            {
                return chkFillPrePostMarket.Checked;
            }
            set
            {
                // Raising _resetting around the assignment makes
                // chkFillPrePostMarket_CheckedChanged treat the change as code-driven.
                _resetting = true;
                chkFillPrePostMarket.Checked = value;
                _resetting = false;
            }
        }

        public void SetFillPrePostMarket(bool enabled)
        {
            chkFillPrePostMarket.Enabled = enabled;
            // Disabling the box also unchecks it through the property, so a disabled box does not
            // stay checked; enabling it keeps the current value.
            if (!enabled && chkFillPrePostMarket.Checked)
                FillPrePostMarket = false;
        }

        public void SetType(string type)
        {
            // Strings are compared exactly and case-sensitively, and any other value leaves the
            // radio buttons as they were. Checking Custom here runs radCustom_CheckedChanged with
            // _resetting false, which enables the custom value and increment inputs.
            if (type == "GTC")
            {
                radGTC.Checked = true;
            }
            else if (type == "Day")
            {
                radDay.Checked = true;
            }
            else if (type == "Custom")
            {
                radCustom.Checked = true;
            }
        }

        public void ResetControls()
        {
            _resetting = true;

            // Unchecking all three leaves Apply with nothing to send until a type is chosen. The
            // custom inputs are disabled here directly because radCustom_CheckedChanged returns
            // early while _resetting is set.
            radDay.Checked = false;
            radGTC.Checked = false;
            radCustom.Checked = false;
            txtCustomTimeValue.Enabled = false;
            txtCustomTimeValue.Text = "15";
            cboCustomTimeIncrement.Enabled = false;
            chkFillPrePostMarket.Checked = false;

            _resetting = false;
        }

        private void radCustom_CheckedChanged(object sender, EventArgs e)
        {
            if (_resetting)
                return;
            if (radCustom.Checked)
            {
                txtCustomTimeValue.Enabled = true;
                cboCustomTimeIncrement.Enabled = true;
            }
            else
            {
                txtCustomTimeValue.Enabled = false;
                cboCustomTimeIncrement.Enabled = false;
            }
        }

        private void HidePopup(string type, int timeValue, string timeIncrement, bool fillPrePostMarket)
        {
            if (HidePopupAction != null)
                HidePopupAction(type, timeValue, timeIncrement, fillPrePostMarket);
        }

        private void radDay_CheckedChanged(object sender, EventArgs e)
        {
            if (_resetting)
                return;
        }

        private void radGTC_CheckedChanged(object sender, EventArgs e)
        {
            if (_resetting)
                return;
        }

        /// <summary>
        /// Marking the key handled drops it, so typed input is limited to digits and control keys
        /// such as Backspace.
        /// </summary>
        private void txtCustomTimeValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        private void chkFillPrePostMarket_CheckedChanged(object sender, EventArgs e)
        {
            if (_resetting)
                return;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Day and GTC send a time value of 0 and an empty increment. Custom sends the parsed
            // number and the selected unit, for example "30" with Minutes gives ("Custom", 30,
            // "Minutes", flag), and an empty box shows a message instead.
            if (radDay.Checked)
            {
                HidePopup("Day", 0, "", chkFillPrePostMarket.Checked);
            }
            else if (radGTC.Checked)
            {
                HidePopup("GTC", 0, "", chkFillPrePostMarket.Checked);
            }
            else if (radCustom.Checked)
            {
                if (!string.IsNullOrEmpty(txtCustomTimeValue.Text))
                {
                    var timeValue = 0;
                    int.TryParse(txtCustomTimeValue.Text, out timeValue);
                    HidePopup("Custom", timeValue, cboCustomTimeIncrement.SelectedItem.ToString(), chkFillPrePostMarket.Checked);
                }
                else
                {
                    MessageBox.Show("Enter a custom value.");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.radDay = new RadioButton();
            this.radGTC = new RadioButton();
            this.radCustom = new RadioButton();
            this.txtCustomTimeValue = new TextBox();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.cboCustomTimeIncrement = new ComboBox();
            this.btnApply = new Button();
            this.chkFillPrePostMarket = new CheckBox();
            this.SuspendLayout();
            // 
            // radDay
            // 
            this.radDay.AutoSize = true;
            this.radDay.Location = new Point(6, 3);
            this.radDay.Name = "radDay";
            this.radDay.Size = new Size(44, 17);
            this.radDay.TabIndex = 0;
            this.radDay.Text = "Day";
            this.radDay.UseVisualStyleBackColor = true;
            this.radDay.CheckedChanged += new EventHandler(this.radDay_CheckedChanged);
            // 
            // radGTC
            // 
            this.radGTC.AutoSize = true;
            this.radGTC.Location = new Point(6, 26);
            this.radGTC.Name = "radGTC";
            this.radGTC.Size = new Size(47, 17);
            this.radGTC.TabIndex = 1;
            this.radGTC.Text = "GTC";
            this.radGTC.UseVisualStyleBackColor = true;
            this.radGTC.CheckedChanged += new EventHandler(this.radGTC_CheckedChanged);
            // 
            // radCustom
            // 
            this.radCustom.AutoSize = true;
            this.radCustom.Location = new Point(6, 49);
            this.radCustom.Name = "radCustom";
            this.radCustom.Size = new Size(60, 17);
            this.radCustom.TabIndex = 2;
            this.radCustom.Text = "Custom";
            this.radCustom.UseVisualStyleBackColor = true;
            this.radCustom.CheckedChanged += new EventHandler(this.radCustom_CheckedChanged);
            // 
            // txtCustomTimeValue
            // 
            this.txtCustomTimeValue.ContextMenuStrip = this.contextMenuStrip1;
            this.txtCustomTimeValue.Enabled = false;
            this.txtCustomTimeValue.Location = new Point(6, 72);
            this.txtCustomTimeValue.Name = "txtCustomTimeValue";
            this.txtCustomTimeValue.Size = new Size(31, 20);
            this.txtCustomTimeValue.TabIndex = 3;
            this.txtCustomTimeValue.Text = "15";
            this.txtCustomTimeValue.KeyPress += new KeyPressEventHandler(this.txtCustomTimeValue_KeyPress);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(61, 4);
            // 
            // cboCustomTimeIncrement
            // 
            this.cboCustomTimeIncrement.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboCustomTimeIncrement.Enabled = false;
            this.cboCustomTimeIncrement.FlatStyle = FlatStyle.Flat;
            this.cboCustomTimeIncrement.FormattingEnabled = true;
            this.cboCustomTimeIncrement.Items.AddRange(new object[] {
                "Seconds",
                "Minutes",
                "Hours",
                "Days"});
            this.cboCustomTimeIncrement.Location = new Point(43, 72);
            this.cboCustomTimeIncrement.Name = "cboCustomTimeIncrement";
            this.cboCustomTimeIncrement.Size = new Size(82, 21);
            this.cboCustomTimeIncrement.TabIndex = 4;
            // 
            // btnApply
            // 
            this.btnApply.BackColor = SystemColors.Control;
            this.btnApply.FlatAppearance.BorderSize = 0;
            this.btnApply.FlatStyle = FlatStyle.Flat;
            this.btnApply.Location = new Point(6, 124);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new Size(119, 23);
            this.btnApply.TabIndex = 5;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = false;
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            // 
            // chkFillPrePostMarket
            // 
            this.chkFillPrePostMarket.AutoSize = true;
            this.chkFillPrePostMarket.Location = new Point(11, 100);
            this.chkFillPrePostMarket.Name = "chkFillPrePostMarket";
            this.chkFillPrePostMarket.Size = new Size(83, 17);
            this.chkFillPrePostMarket.TabIndex = 6;
            this.chkFillPrePostMarket.Text = "Fill Pre/Post";
            this.chkFillPrePostMarket.UseVisualStyleBackColor = true;
            this.chkFillPrePostMarket.CheckedChanged += new EventHandler(this.chkFillPrePostMarket_CheckedChanged);
            // 
            // TimeInForceControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chkFillPrePostMarket);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.cboCustomTimeIncrement);
            this.Controls.Add(this.txtCustomTimeValue);
            this.Controls.Add(this.radCustom);
            this.Controls.Add(this.radGTC);
            this.Controls.Add(this.radDay);
            this.Name = "TimeInForceControl";
            this.Size = new Size(133, 160);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
