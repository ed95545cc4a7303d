using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Shows the largest order a strategy may send: Shares, or Dollars, or both (0 for no limit
    /// of that kind). LargeView puts each limit on a line of its own; Valid false shows the
    /// limits in red.
    /// </summary>
    public class OrderMaxControl : UserControl
    {
        private readonly Label _status = new Label();
        private decimal _shares;
        private decimal _dollars;
        private bool _largeView;
        private bool _valid = true;
        private float? _origStatusFontSize;

        public OrderMaxControl()
        {
            _status.Dock = DockStyle.Fill;
            _status.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(_status);
            ShowLimits();
        }

        public decimal Shares
        {
            get { return _shares; }
            set { _shares = value; ShowLimits(); }
        }

        public decimal Dollars
        {
            get { return _dollars; }
            set { _dollars = value; ShowLimits(); }
        }

        public bool LargeView
        {
            get { return _largeView; }
            set { _largeView = value; ShowLimits(); }
        }

        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; ShowLimits(); }
        }

        /// <summary>
        /// The font of the limits.
        /// </summary>
        public Font StatusFont
        {
            get { return _status.Font; }
            set
            {
                if (_origStatusFontSize == null && value != null)
                {
                    _origStatusFontSize = value.Size;
                }
                _status.Font = value;
            }
        }

        /// <summary>
        /// The size of the first StatusFont set (the designer's), which a larger user font is
        /// added to.
        /// </summary>
        public float OrigStatusFontSize
        {
            get { return _origStatusFontSize ?? _status.Font.Size; }
        }

        private void ShowLimits()
        {
            string shares = _shares > 0 ? _shares.ToString("N0", CultureInfo.CurrentCulture) + " sh" : "";
            string dollars = _dollars > 0 ? _dollars.ToString("C0", CultureInfo.CurrentCulture) : "";
            string separator = _largeView ? "\n" : " / ";
            if (shares != "" && dollars != "")
            {
                _status.Text = shares + separator + dollars;
            }
            else
            {
                _status.Text = shares + dollars;
            }
            if (_status.Text == "")
            {
                _status.Text = "No limit";
            }
            _status.ForeColor = _valid ? ForeColor : Color.Red;
        }
    }
}
