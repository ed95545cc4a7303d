/*
 * Shows a fixed modal dialog with one price field and OK/Cancel buttons, titled with the button
 * name and symbol. The caller reads Price after the dialog closes.
 */
using System;
using System.Windows.Forms;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// Asks for the price of a quick button order when the button says "Prompt" or no quote is
    /// at hand. It starts from the position's last price, else the given last price.
    /// </summary>
    public class OrderPriceForm : Form
    {
        /// <summary>
        /// The range is 0 to 1,000,000 in cent steps; the starting value is clamped into it below.
        /// </summary>
        private readonly NumericUpDown _priceBox = new NumericUpDown { Width = 120, DecimalPlaces = 2, Minimum = 0, Maximum = 1000000, Increment = 0.01m };

        public OrderPriceForm(QuickButtonSetup quickButtonSetup, Position position, string symbol, decimal? last)
        {
            // A position's symbol wins over the symbol argument, and an empty string is used when
            // neither is given.
            string orderSymbol = position?.Symbol ?? symbol ?? "";
            Text = (quickButtonSetup?.ButtonName ?? "Order") + " - " + orderSymbol;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // A position price of 0 or less falls through to the given last price, else 0. With no
            // position and a null last, the box starts at 0 and Price is null unless the user
            // types a value.
            decimal start = position != null && position.Last > 0 ? position.Last : last ?? 0;
            if (start > _priceBox.Maximum)
            {
                start = _priceBox.Maximum;
            }
            // Clamping to the range matters because NumericUpDown throws when Value lies outside
            // Minimum and Maximum.
            _priceBox.Value = Math.Max(0, start);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            string side = quickButtonSetup?.OrderSide ?? "";
            string type = quickButtonSetup?.OrderType ?? "";
            // Trim drops the leading space when side or type is empty, e.g. " price" becomes
            // "price".
            layout.Controls.Add(new Label { Text = (side + " " + type + " price").Trim(), AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(_priceBox, 1, 0);
            // Right-to-left flow puts Cancel, added first, at the far right with OK to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 1);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            // Enter confirms and Escape cancels, and each button's DialogResult closes the dialog.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The price entered; null when it is zero.
        /// </summary>
        public decimal? Price => _priceBox.Value > 0 ? _priceBox.Value : (decimal?)null;
    }
}
