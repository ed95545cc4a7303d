/*
 * Builds the table of caption and box rows, fills each box from the given filters, and on OK
 * replaces the stored filters with ones read from the boxes. AddRow is what InitializeComponent
 * uses for each row, so rows appear in the order it is called. The rest of the program reads the
 * outcome through getFilterValuesObject, which always reads from _result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomClassLibrary
{
    /// <summary>
    /// The Customize dialog of an RBI/GBI window: the window's name and its filter limits, one
    /// text box each. A box left blank sets no limit. Preview windows have no position in range
    /// column, so their dialog hides the two range limits. OK builds a new FilterValues from the
    /// boxes; Cancel leaves the window's filters as they were.
    /// </summary>
    public class RBIGBIConfig : Form
    {
        /// <summary>
        /// Starts as the given filters and is replaced only in btnOK_Click, so after Cancel or
        /// closing the window the original filters are read back.
        /// </summary>
        private FilterValues _result;
        private readonly bool _isPreview;

        private TableLayoutPanel tableLayoutPanel1;
        private TextBox txtWindowName;
        private TextBox txtMinPrice;
        private TextBox txtMaxPrice;
        private TextBox txtMinVolToday;
        private TextBox txtMinAvDailyVolume;
        private TextBox txtMinVolumePercent;
        private TextBox txtMinPosInRange;
        private TextBox txtMaxPosInRange;
        private Label lblMinPosInRange;
        private Label lblMaxPosInRange;
        private Button btnOK;
        private Button btnCancel;

        /// <param name="filterValues">The window's current filters, shown in the boxes.</param>
        /// <param name="isPreview">True for a preview window: the range limits are hidden.</param>
        public RBIGBIConfig(FilterValues filterValues, bool isPreview)
        {
            _result = filterValues;
            _isPreview = isPreview;
            // Must run before the boxes are filled below, because it creates them.
            InitializeComponent();

            txtWindowName.Text = filterValues.getWindowName();
            txtMinPrice.Text = AsText(filterValues.getMinPrice());
            txtMaxPrice.Text = AsText(filterValues.getMaxPrice());
            txtMinVolToday.Text = AsText(filterValues.getMinVolToday());
            txtMinAvDailyVolume.Text = AsText(filterValues.getMinAvDailyVolume());
            txtMinVolumePercent.Text = AsText(filterValues.getMinVolumePercent());
            txtMinPosInRange.Text = AsText(filterValues.getMinPosInRange());
            txtMaxPosInRange.Text = AsText(filterValues.getMaxPosInRange());

            // Only visibility changes: the range boxes still hold the given values, but
            // btnOK_Click ignores them for a preview.
            lblMinPosInRange.Visible = !isPreview;
            txtMinPosInRange.Visible = !isPreview;
            lblMaxPosInRange.Visible = !isPreview;
            txtMaxPosInRange.Visible = !isPreview;
        }

        /// <summary>
        /// The filters to use: after OK the new ones from the boxes, otherwise the ones given.
        /// </summary>
        public FilterValues getFilterValuesObject()
        {
            return _result.getFilterValuesObject();
        }

        /// <summary>
        /// An unset limit (NaN) shows as an empty box.
        /// </summary>
        private static string AsText(double value)
        {
            // ToString uses the current culture, so 1.5 may show as "1,5" where a comma is the
            // decimal separator.
            return double.IsNaN(value) ? "" : value.ToString();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            FilterValues result = new FilterValues();
            result.setWindowName(txtWindowName.Text);
            // Trim turns a box holding only spaces into an empty string; the window name above is
            // passed untrimmed.
            result.setMinPrice(txtMinPrice.Text.Trim());
            result.setMaxPrice(txtMaxPrice.Text.Trim());
            result.setMinVolToday(txtMinVolToday.Text.Trim());
            result.setMinAvDailyVolume(txtMinAvDailyVolume.Text.Trim());
            result.setMinVolumePercent(txtMinVolumePercent.Text.Trim());
            // The hidden range limits of a preview window stay unset.
            result.setMinPosInRange(_isPreview ? "" : txtMinPosInRange.Text.Trim());
            result.setMaxPosInRange(_isPreview ? "" : txtMaxPosInRange.Text.Trim());
            // Swapping _result here is what makes getFilterValuesObject return the new filters
            // after OK.
            _result = result;
            DialogResult = DialogResult.OK;
            Close();
        }

        private TextBox AddRow(string caption, out Label label)
        {
            label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            TextBox textBox = new TextBox { Width = 160, Anchor = AnchorStyles.Left | AnchorStyles.Right };
            // RowCount++ yields the old count as this row's index and grows the table by one, so
            // from an empty table the window name lands in row 0, the max range in row 7, and the
            // buttons in row 8.
            int row = tableLayoutPanel1.RowCount++;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel1.Controls.Add(label, 0, row);
            tableLayoutPanel1.Controls.Add(textBox, 1, row);
            return textBox;
        }

        /// <summary>
        /// The shared unused label takes the captions of rows whose visibility never changes.
        /// </summary>
        private void InitializeComponent()
        {
            Label unused;
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.AutoSize = true;
            this.txtWindowName = AddRow("Window Name", out unused);
            this.txtMinPrice = AddRow("Min Price ($)", out unused);
            this.txtMaxPrice = AddRow("Max Price ($)", out unused);
            this.txtMinVolToday = AddRow("Min Today's Volume (Shares)", out unused);
            this.txtMinAvDailyVolume = AddRow("Min Average Daily Volume (Shares / Day)", out unused);
            this.txtMinVolumePercent = AddRow("Min Volume Percent (%)", out unused);
            this.txtMinPosInRange = AddRow("Min Position in Range (%)", out this.lblMinPosInRange);
            this.txtMaxPosInRange = AddRow("Max Position in Range (%)", out this.lblMaxPosInRange);
            // 
            // btnOK
            // 
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.Add(this.btnCancel);
            buttons.Controls.Add(this.btnOK);
            int buttonRow = this.tableLayoutPanel1.RowCount++;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(buttons, 0, buttonRow);
            this.tableLayoutPanel1.SetColumnSpan(buttons, 2);
            // 
            // RBIGBIConfig
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(420, 300);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RBIGBIConfig";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Customize RBI and GBI";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
