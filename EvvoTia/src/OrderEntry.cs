using System.Linq;
using System.Windows.Forms;

namespace EvvoTia
{
    /// <summary>
    /// The older order ticket, used where the newer one is turned off (ShowNewOrderEntryControl).
    /// It is the same ticket as OrderEntryControl; it raises its events with itself as an
    /// OrderEntry, and tells its host when the status line appears or goes, so the host can make
    /// room for it.
    /// </summary>
    public class OrderEntry : OrderEntryControl
    {
        private readonly Label _statusLabel;
        private bool _statusShown;

        public new event TradeSubmittedHandler TradeSubmitted;
        public new event SymbolEnteredHandler SymbolEntered;
        public event ShowStatusHandler ShowStatusChanged;

        public OrderEntry()
        {
            base.TradeSubmitted += control => TradeSubmitted?.Invoke(this);
            base.SymbolEntered += (control, symbol) => SymbolEntered?.Invoke(this, symbol);
            _statusLabel = Controls.Find("lblStatus", true).OfType<Label>().FirstOrDefault();
            if (_statusLabel != null)
            {
                _statusLabel.TextChanged += (sender, e) =>
                {
                    bool show = _statusLabel.Text != "";
                    if (show != _statusShown)
                    {
                        _statusShown = show;
                        ShowStatusChanged?.Invoke(this, show);
                    }
                };
            }
        }

        /// <summary>
        /// How much taller the ticket gets while the status line shows.
        /// </summary>
        public int LabelShowStatusHeight => _statusLabel?.Height ?? 20;

        /// <summary>
        /// Whether the ticket offers its expand button (in a window of its own).
        /// </summary>
        public bool EnableExpandButton { get; set; }

        /// <summary>
        /// Whether a stop entered on the ticket closes the position rather than opening one.
        /// </summary>
        public bool StopIsExit { get; set; }

        /// <summary>
        /// Clears the ticket's fields, the symbol too.
        /// </summary>
        public void ResetControls()
        {
            ResetFields();
        }
    }
}
