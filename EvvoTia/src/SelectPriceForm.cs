/*
 * Modal dialog that asks for one price for an instrument. The constructor fills the box and the
 * title from a positive last price and attaches a PopupChooser that gets the optional break-even
 * price. Add stores a valid value in Price and closes with OK. Add is the only code here that sets
 * the price, so callers should read it after an OK result.
 */
using System;
using CyleNia.MiscSupport;

namespace EvvoTia {
    public partial class SelectPriceForm : System.Windows.Forms.Form {

        private Instrument _instrument;
        private PopupChooser _popupChooser;
        private Nullable<decimal> _price;
        private Nullable<decimal> _breakEvenPrice;
        public Nullable<decimal> Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public SelectPriceForm(Instrument instrument, Nullable<decimal> breakEvenPrice = null) {
            this._breakEvenPrice = breakEvenPrice;
            this._instrument = instrument;
            InitializeComponent();
            MinimizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            WindowIconCache.SetIcon(this, false);

            // A last price of zero or below leaves the box empty and the title showing only the
            // symbol; "N2" formats 12.5 as "12.50".
            if (_instrument.Last > 0)
            {
                textBoxPrice.Text = _instrument.Last.ToString("N2");
            }
            
            if (_instrument.Last > 0M)
            {
                Text = _instrument.Symbol + " last price: " + _instrument.Last.ToString("N2");                
            }
            else
            {
                Text = _instrument.Symbol;
            }
            _popupChooser = new PopupChooser(textBoxPrice, _instrument, false, this._breakEvenPrice, false, (OrderEntry)null);
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void buttonAdd_Click(object sender, EventArgs e) {

            decimal numPrice = -1m;
            // A failed parse sets numPrice to 0, which the positive check rejects. For example,
            // "abc" gives 0 and shows the message, while "12.50" is stored and closes with OK.
            decimal.TryParse(textBoxPrice.Text, out numPrice);
            
            if (numPrice != -1m && numPrice > 0)
            {
                _price = numPrice;
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
                return;
            }
            
            System.Windows.Forms.MessageBox.Show("Price field doesn't look like a price.");
        }
    }
}
