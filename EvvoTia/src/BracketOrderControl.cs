/*
 * Implements a small popup panel where the user can opt into a stop-loss order and a target order,
 * each with an order type and a price. Each price lives in a multiline text box paired with a
 * narrow NumericUpDown: typing or entering the box copies its parsed value into the spinner, and
 * spinner changes (arrows or mouse wheel over the box) write the value back as two-decimal text.
 * Placeholder words "Stop" and "Price" fill an empty box and parse as 0. Apply validates the
 * checked sections and reports all six choices through HidePopupAction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace EvvoTia
{
    public partial class BracketOrderControl : UserControl
    {
        private Color _buttonBackColor;
        private Color _buttonForeColor;

        /// <summary>
        /// Receives, in order, add-stop flag, stop type, stop price, add-target flag, target type
        /// and target price. It is raised only by Apply after validation passes, and nothing
        /// happens when it is unassigned.
        /// </summary>
        public Action<bool, string, decimal, bool, string, decimal> HidePopupAction;

        public bool AddStopLoss
        {
            get { return chkAddStopLoss.Checked; }
            set { chkAddStopLoss.Checked = value; }
        }

        public string StopLossOrderType
        {
            // The constructor selects index 0, so a selection exists until a setter clears it.
            get { return cboStopLossOrderType.SelectedItem.ToString(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A value not in the list makes IndexOf return -1, which clears the selection;
                    // null or empty leaves the current selection unchanged.
                    cboStopLossOrderType.SelectedIndex = cboStopLossOrderType.Items.IndexOf(value);
                }
            }
        }

        public decimal StopPrice
        {
            get
            {
                // A failed parse, such as the "Stop" placeholder, leaves result at 0, so 0 means
                // "no price".
                decimal.TryParse(txtStopPrice.Text, out decimal result);
                return result;
            }
            set
            {
                // Zero or negative values show the placeholder, matching the getter's treatment of
                // unparseable text as 0.
                if (value > 0)
                {
                    txtStopPrice.Text = OrderEntryControl.RoundPrice(value);
                }
                else
                {
                    txtStopPrice.Text = "Stop";  // Default placeholder text
                }
            }
        }

        public bool AddTargetOrder
        {
            get { return chkAddTargetOrder.Checked; }
            set { chkAddTargetOrder.Checked = value; }
        }

        public string TargetOrderType
        {
            // Depends on a selection in the same way as StopLossOrderType.
            get { return cboTargetOrderType.SelectedItem.ToString(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    cboTargetOrderType.SelectedIndex = cboTargetOrderType.Items.IndexOf(value);
                }
            }
        }

        public decimal TargetOrderPrice
        {
            get
            {
                decimal.TryParse(txtTargetOrderPrice.Text, out decimal result);
                return result;
            }
            set
            {
                if (value > 0)
                {
                    txtTargetOrderPrice.Text = OrderEntryControl.RoundPrice(value);
                }
                else
                {
                    txtTargetOrderPrice.Text = "Price";  // Default placeholder text
                }
            }
        }

        public BracketOrderControl(Color buttonBackColor, Color buttonForeColor)
        {
            InitializeComponent();

            _buttonBackColor = buttonBackColor;
            _buttonForeColor = buttonForeColor;

            // Applied after InitializeComponent so these colors replace the designer's
            // SystemColors defaults.
            btnApply.BackColor = _buttonBackColor;
            btnApply.ForeColor = _buttonForeColor;

            // Pre-select the first item of each dropdown
            cboStopLossOrderType.SelectedIndex = 0;
            cboTargetOrderType.SelectedIndex = 0;

            // The wheel is wired here so scrolling over a text box steps its paired spinner.
            txtStopPrice.MouseWheel += TxtStopPrice_MouseWheel;
            txtTargetOrderPrice.MouseWheel += TxtTargetOrderPrice_MouseWheel;

        }

        /// <summary>
        /// Steps numTargetOrderPrice by its Increment of 0.01, clamped to Minimum (0 by default)
        /// and Maximum 100000; the ValueChanged handler then rewrites the text. Example: 12.34 and
        /// one notch down gives 12.33 and text "12.33". Only the sign of Delta counts, so each
        /// event moves one step whatever its size.
        /// </summary>
        private void TxtTargetOrderPrice_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                // Scroll down - Decrease the value
                if (numTargetOrderPrice.Value > numTargetOrderPrice.Minimum)
                {
                    numTargetOrderPrice.Value = Math.Max(numTargetOrderPrice.Value - numTargetOrderPrice.Increment, numTargetOrderPrice.Minimum);
                }
            }
            else if (e.Delta > 0)
            {
                // Scroll up - Increase the value
                if (numTargetOrderPrice.Value < numTargetOrderPrice.Maximum)
                {
                    numTargetOrderPrice.Value = Math.Min(numTargetOrderPrice.Value + numTargetOrderPrice.Increment, numTargetOrderPrice.Maximum);
                }
            }
        }

        /// <summary>
        /// Same stepping and clamping as the target handler, applied to numStopPrice and
        /// txtStopPrice.
        /// </summary>
        private void TxtStopPrice_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                // Scroll down - Decrease the value
                if (numStopPrice.Value > numStopPrice.Minimum)
                {
                    numStopPrice.Value = Math.Max(numStopPrice.Value - numStopPrice.Increment, numStopPrice.Minimum);
                }
            }
            else if (e.Delta > 0)
            {
                // Scroll up - Increase the value
                if (numStopPrice.Value < numStopPrice.Maximum)
                {
                    numStopPrice.Value = Math.Min(numStopPrice.Value + numStopPrice.Increment, numStopPrice.Maximum);
                }
            }
        }

        private void HidePopup(bool addStopLoss, string stopLossOrderType, decimal stopPrice, bool addTargetOrder, string targetOrderType, decimal targetOrderPrice)
        {

            if (HidePopupAction != null)
            {
                HidePopupAction(addStopLoss, stopLossOrderType, stopPrice, addTargetOrder, targetOrderType, targetOrderPrice);
            }
        }

        /// <summary>
        /// The text boxes are parsed again rather than read through the properties, but both give 0
        /// for placeholder or invalid text. Only checked sections are validated, so an unchecked
        /// section still passes its 0 or stale price. On the first failure a message is shown and
        /// the method returns without raising HidePopupAction.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            decimal.TryParse(txtStopPrice.Text, out decimal stopPrice);
            decimal.TryParse(txtTargetOrderPrice.Text, out decimal targetPrice);

            // Validation logic
            if (chkAddStopLoss.Checked && stopPrice <= 0)
            {
                MessageBox.Show("Enter a valid Stop Loss: Stop Price.");
                return;
            }

            if (chkAddTargetOrder.Checked && targetPrice <= 0)
            {
                MessageBox.Show("Enter a valid Target Order: Price.");
                return;
            }

            // SelectedItem is read directly, so both combo boxes need a selection here.
            HidePopup(
                chkAddStopLoss.Checked,
                cboStopLossOrderType.SelectedItem.ToString(),
                stopPrice,
                chkAddTargetOrder.Checked,
                cboTargetOrderType.SelectedItem.ToString(),
                targetPrice
            );
        }

        /// <summary>
        /// Only digits, '.', and control characters get through, and a second '.' is blocked by
        /// checking the existing text.
        /// </summary>
        private void txtStopPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Allow numeric inputs and control keys (like backspace)
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true; // Suppress keypress
            }
            else if (e.KeyChar == '.' && txtStopPrice.Text.Contains('.'))
            {
                // Prevent multiple decimal points
                e.Handled = true;
            }
            else if (e.KeyChar == (char)Keys.Enter)
            {
                // Ignore Enter key
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same filtering as txtStopPrice_KeyPress, applied to the target price box.
        /// </summary>
        private void txtTargetOrderPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Allow numeric inputs and control keys (like backspace)
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true; // Suppress keypress
            }
            else if (e.KeyChar == '.' && txtTargetOrderPrice.Text.Contains('.'))
            {
                // Prevent multiple decimal points
                e.Handled = true;
            }
            else if (e.KeyChar == (char)Keys.Enter)
            {
                // Ignore Enter key
                e.Handled = true;
            }
        }

        private void cboStopLossOrderType_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the placeholder so typing starts from an empty box, then syncs the spinner so
        /// arrows and wheel continue from the typed value.
        /// </summary>
        private void txtStopPrice_Enter(object sender, EventArgs e)
        {
            if (txtStopPrice.Text == "Stop")
            {
                txtStopPrice.Text = "";
            }

            // Check if the txtStopPrice value is within the range of numStopPrice for setting numStopPrice
            SetStopPriceNumValue();
        }

        /// <summary>
        /// Puts the placeholder back when the box is left empty, which the StopPrice getter reads
        /// as 0.
        /// </summary>
        private void txtStopPrice_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtStopPrice.Text))
            {
                txtStopPrice.Text = "Stop";
            }
        }

        /// <summary>
        /// Target counterpart of txtStopPrice_Enter, using the "Price" placeholder.
        /// </summary>
        private void txtTargetOrderPrice_Enter(object sender, EventArgs e)
        {
            if (txtTargetOrderPrice.Text == "Price")
            {
                txtTargetOrderPrice.Text = "";
            }

            // Check if the txtTargetOrderPrice value is within the range of numTargetOrderPrice for setting numTargetOrderPrice
            SetTargetOrderPriceNumValue();
        }

        /// <summary>
        /// Target counterpart of txtStopPrice_Leave.
        /// </summary>
        private void txtTargetOrderPrice_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtTargetOrderPrice.Text))
            {
                txtTargetOrderPrice.Text = "Price";
            }
        }

        private void txtStopPrice_Click(object sender, EventArgs e)
        {
        }

        private void txtTargetOrderPrice_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Syncs before the spinner's own arrows are used, since the user may have typed into the
        /// text box since the last sync.
        /// </summary>
        private void numStopPrice_Enter(object sender, EventArgs e)
        {
            // Check if the txtStopPrice value is within the range of numStopPrice for setting numStopPrice
            SetStopPriceNumValue();
        }

        private void numStopPrice_ValueChanged(object sender, EventArgs e)
        {
            // "N2" uses the current culture and adds group separators, for example 1234.5 gives
            // "1,234.50"; decimal.TryParse in the same culture reads that back.
            txtStopPrice.Text = numStopPrice.Value.ToString("N2"); // Display with 2 decimal places
        }

        private void numTargetOrderPrice_Enter(object sender, EventArgs e)
        {
            // Check if the txtTargetOrderPrice value is within the range of numTargetOrderPrice for setting numTargetOrderPrice
            SetTargetOrderPriceNumValue();
        }

        private void numTargetOrderPrice_ValueChanged(object sender, EventArgs e)
        {
            txtTargetOrderPrice.Text = numTargetOrderPrice.Value.ToString("N2"); // Display with 2 decimal places
        }

        /// <summary>
        /// NumericUpDown.Value throws outside Minimum..Maximum, so only in-range prices are copied;
        /// for example, 150000 is skipped and the spinner keeps its old value. Unparseable text
        /// counts as 0, which is in range. Setting an equal value raises no ValueChanged, so the
        /// text is rewritten only when the value changes.
        /// </summary>
        private void SetStopPriceNumValue()
        {
            decimal stopPrice = 0;
            decimal.TryParse(txtStopPrice.Text, out stopPrice);
            if (stopPrice >= numStopPrice.Minimum && stopPrice <= numStopPrice.Maximum)
            {
                numStopPrice.Value = stopPrice;
            }
        }

        /// <summary>
        /// Target counterpart of SetStopPriceNumValue, with the same range guard.
        /// </summary>
        private void SetTargetOrderPriceNumValue()
        {
            decimal targetOrderPrice = 0;
            decimal.TryParse(txtTargetOrderPrice.Text, out targetOrderPrice);
            if (targetOrderPrice >= numTargetOrderPrice.Minimum && targetOrderPrice <= numTargetOrderPrice.Maximum)
            {
                numTargetOrderPrice.Value = targetOrderPrice;
            }
        }

        /// <summary>
        /// Syncing on hover lets the wheel step from the current text even when the box does not
        /// have focus.
        /// </summary>
        private void txtStopPrice_MouseEnter(object sender, EventArgs e)
        {
            SetStopPriceNumValue();
        }

        /// <summary>
        /// Target counterpart of txtStopPrice_MouseEnter.
        /// </summary>
        private void txtTargetOrderPrice_MouseEnter(object sender, EventArgs e)
        {
            SetTargetOrderPriceNumValue();
        }
    }
}
