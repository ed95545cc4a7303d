using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Stateful wrapper over a TI Pro <see cref="Account"/>. Bound by
    /// AccountRowControl; raises PropertyChanged on selection / status / sparkline changes.
    /// </summary>
    public class AccountRowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised on whichever thread raises the Model's own change events, since
        /// Model_PropertyChanged forwards them through RaiseAll.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public Account Model { get; }

        public AccountRowViewModel(Account model)
        {
            Model = model;
            // Forward live changes (account value, buying power, available funds, P&L) to the
            // view, so the value bar and the Div2 envelope track the balance sheet as it moves.
            Model.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Unhooks the event handler so the Model (which lives in TI Pro's global Account list
        /// forever) doesn't retain a reference to this ViewModel — and through it the WPF
        /// AccountRowControl subtree — after the rebuild that replaced it.
        /// </summary>
        public void Detach()
        {
            // Detach must be called once per constructor; each extra subscription would raise
            // every row notification twice.
            Model.PropertyChanged -= Model_PropertyChanged;
        }

        // --- selection state (drives ROW-11 rail highlight) -------------------------

        bool _isRailSelected;
        public bool IsRailSelected
        {
            get { return _isRailSelected; }
            set { if (_isRailSelected != value) { _isRailSelected = value; Notify("IsRailSelected"); } }
        }

        bool _isRailMuted;
        public bool IsRailMuted
        {
            get { return _isRailMuted; }
            set { if (_isRailMuted != value) { _isRailMuted = value; Notify("IsRailMuted"); } }
        }

        // --- activity (read-only, surfaced by the rail) -----------------------------

        /// <summary>
        /// The strategy name of this account's running Money Machine session, or empty.
        /// Read from the Money Machine window rather than inferred from positions: MM trades
        /// one symbol per session, so a position in that symbol need not be MM's, and two
        /// sessions could not share one row.
        /// </summary>
        public string MoneyMachineStrategy { get; set; } = "";

        /// <summary>
        /// True when a Money Machine session was running on this account when it was last
        /// seen. Remembered rather than read live, so the row keeps saying a session ran
        /// even after the Money Machine window has gone away.
        /// </summary>
        public bool MoneyMachineRunning { get; set; }
        public int OpenPositions { get; set; }

        // --- idle state (ROW-12) ----------------------------------------------------

        /// <summary>
        /// Idle = no Money Machine activity, no open positions, and no day P&L.
        /// </summary>
        public bool IsIdle => !MoneyMachineRunning && OpenPositions == 0 && _today == 0;

        // --- rail additions ---------------------------------------------------------

        /// <summary>
        /// Compact activity string for the rail's right slot:
        /// <c>MM {strategy} · N pos</c> when an active session is detected for this account,
        /// otherwise <c>N pos</c>.
        /// </summary>
        public string RailActivityText
        {
            get
            {
                // Singular and plural read the same here ("1 pos", "3 pos"); the branch keeps the
                // count format explicit.
                string pos = OpenPositions == 1 ? "1 pos" : OpenPositions + " pos";
                if (!MoneyMachineRunning) return pos;
                // A session can be running with no strategy name read yet, so the row says "MM
                // running · N pos" instead of leaving a gap.
                string name = string.IsNullOrEmpty(MoneyMachineStrategy)
                    ? "running"
                    : MoneyMachineStrategy;
                return "MM " + name + " · " + pos;
            }
        }

        /// <summary>
        /// Today's return as a signed percent of the balance before today's P&L.
        /// Computed from <see cref="Today"/> and the account value.
        /// </summary>
        public string TodayPercentText
        {
            get
            {
                // Example: account value 10,500 with Today 500 gives basis 10,000 and "+5.0%"; a
                // loss of 500 on 9,500 gives basis 10,000 and "-5.0%".
                double basis = Model.AccountValue - _today;
                // Divide by the balance the day started from, so that the basis plus its
                // return is the balance shown.
                if (basis <= 0) return "";
                // basis is positive here, so pct takes the sign of _today; the sign is added by
                // hand because the magnitude is formatted from Math.Abs.
                double pct = _today / basis * 100.0;
                string sign = pct > 0 ? "+" : (pct < 0 ? "-" : "");
                // Invariant culture keeps the decimal point a dot whatever the user's regional
                // settings.
                return sign + Math.Abs(pct).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "%";
            }
        }

        /// <summary>
        /// Equity formatted for the rail's centred second line, e.g. <c>$7.5K</c> or
        /// <c>-$18</c>.
        /// </summary>
        public string EquityShortText
        {
            get { return ShortMoney(Model.AccountValue); }
        }

        /// <summary>
        /// Example: 7,480 gives "$7.5K", -18 gives "-$18", 2,345,678 gives "$2.35M"; the sign is
        /// taken from v and the digits from its absolute value.
        /// </summary>
        internal static string ShortMoney(double v)
        {
            double a = Math.Abs(v);
            string digits;
            // Thresholds run largest first so each value falls into exactly one band; 999.6
            // formats as "$1000", not "$1K", because the K band starts at 1000 exactly.
            if (a >= 1e9) digits = (a / 1e9).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "B";
            else if (a >= 1e6) digits = (a / 1e6).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "M";
            else if (a >= 1000) digits = (a / 1000).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "K";
            else digits = a.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            return (v < 0 ? "-$" : "$") + digits;
        }

        public void RaiseAll()
        {
            // An empty property name tells WPF bindings that every property on the row has
            // changed, including the derived texts and IsIdle.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        // --- privacy ----------------------------------------------------------------
        //
        // Controller-owned values: they change between ticks, so they get their own
        // bindings, and RaisePrivacyChanged below is the only refresh.

        /// <summary>
        /// The effect applied to the row while accounts are blurred on screen.
        /// </summary>
        public Effect PrivacyEffect
        {
            // Read on every binding refresh; the value only changes on screen after
            // RaisePrivacyChanged.
            get { return Privacy.EffectFor(Model); }
        }

        public string ShownName
        {
            get { return Privacy.ShownName(Model); }
        }

        public void RaisePrivacyChanged()
        {
            // Only the two privacy properties are raised, so the rest of the row does not rebind
            // when the privacy mode flips.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("PrivacyEffect"));
                PropertyChanged(this, new PropertyChangedEventArgs("ShownName"));
            }
        }

        public string Name { get { return Model.Name; } }

        // --- 30-day equity sparkline (REC-9) ----------------------------------------
        //
        // Sparkline and SparklineBrush drive the sparkline line and its colour band.
        // Both are set by the controller.

        Geometry _sparkline;
        public Geometry Sparkline
        {
            get { return _sparkline; }
            // Compared by reference: a freshly built geometry with the same points still notifies,
            // and setting the same instance again does not.
            set { if (!ReferenceEquals(_sparkline, value)) { _sparkline = value; Notify("Sparkline"); } }
        }

        Brush _sparklineBrush;
        public Brush SparklineBrush
        {
            get { return _sparklineBrush; }
            set { if (!ReferenceEquals(_sparklineBrush, value)) { _sparklineBrush = value; Notify("SparklineBrush"); } }
        }

        // Connection state and whether there is anything to disconnect, for the connection
        // menu. The broker's own connection status is read at menu time, not snapshotted.
        public bool IsSim
        {
            // A missing broker is treated as simulated, so such an account counts as sim for
            // CanDelete and CanReset.
            get { return Model.Broker == null || Model.Broker.InternalCode() == "PAP"; }
        }

        public int UserAccountId
        {
            get { return Model.UserAccountId; }
        }

        /// <summary>
        /// Only simulated accounts with a user account id can be deleted.
        /// </summary>
        public bool CanDelete
        {
            // A zero UserAccountId means there is no user account to delete, even for a simulated
            // account.
            get { return IsSim && UserAccountId != 0; }
        }

        /// <summary>
        /// Offered for simulated accounts only.
        /// </summary>
        public bool CanReset
        {
            get { return IsSim; }
        }

        public bool IsConnected
        {
            // False when there is no broker at all, so a broker-less account reads as disconnected
            // as well as sim.
            get { return Model.Broker != null && Model.Broker.IsConnected(); }
        }

        double _today;
        /// <summary>
        /// Today's P&L in dollars, set by the controller. Drives the Div2 envelope's day
        /// span, the day percentage and the idle state.
        /// </summary>
        public double Today
        {
            get { return _today; }
            set
            {
                // Exact comparison: any change to the P&L, however small, raises all dependent
                // notifications.
                if (_today != value)
                {
                    _today = value;
                    Notify("Today");
                    // The day's basis is derived from Today, so the percentage moves with
                    // it; IsIdle goes false the moment the day has any activity.
                    Notify("TodayPercentText");
                    Notify("IsIdle");
                }
            }
        }

        public double AccountValue { get { return Model.AccountValue; } }

        public double BuyingPower { get { return Model.BuyingPower; } }

        public double AvailableFunds { get { return Model.AvailableFunds; } }

        public double UnrealizedProfit { get { return Model.UnrealizedProfit; } }

        public double RealizedProfit { get { return Model.RealizedProfit; } }

        /// <summary>
        /// Starts selected, so a new row is included by the filter until the user clears it.
        /// </summary>
        bool _isFilterSelected = true;
        public bool IsFilterSelected
        {
            get { return _isFilterSelected; }
            set { if (_isFilterSelected != value) { _isFilterSelected = value; Notify("IsFilterSelected"); } }
        }

        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Account state changed (e.g. AccountValue from the broker after connect, or a
            // P&L recompute): re-notify the whole row so the value bar redraws against the
            // fresh envelope.
            RaiseAll();
        }

        void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
