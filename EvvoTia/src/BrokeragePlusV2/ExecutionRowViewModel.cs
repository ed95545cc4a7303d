/*
 * Wraps one TradeExecution for a grid row, forwarding its changes and exposing display-ready text,
 * brushes and detail cells. The constructor subscribes to the model's PropertyChanged, and Detach
 * must be called when the row is dropped. Until then, the model's event keeps a reference to this
 * view model. The privacy-dependent values are computed when read. The owner therefore calls
 * RaisePrivacyChanged whenever the privacy state changes. Expanding the detail area raises
 * notifications for every property derived from it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace EvvoTia.BrokeragePlusV2 {
    /// <summary>
    /// The per-row presentation layer over a <see cref="TradeExecution"/>: the same
    /// forwarding/derived-display shape as <see cref="OrderRowViewModel"/>, minus every
    /// order-status concern — executions are fills, not live orders.
    /// </summary>
    public class ExecutionRowViewModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public TradeExecution Model { get; }

        public ExecutionRowViewModel(TradeExecution model) {
            Model = model;
            // While this handler is attached, the model holds a reference to this view model, so
            // Detach is its required counterpart.
            Model.PropertyChanged += Model_PropertyChanged;
        }

        public void Detach() {
            Model.PropertyChanged -= Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // An empty property name tells bindings that every property changed, because derived
            // values such as PriceText or DetailSegments depend on model fields under other names.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Same blur rule as <see cref="OrderRowViewModel.PrivacyEffect"/>, applied to the
        /// execution's account.
        /// </summary>
        public Effect PrivacyEffect => Privacy.EffectFor(Model.Account);

        public string ShownAccountName => Privacy.ShownName(Model.Account);

        /// <summary>
        /// DetailSegments is raised here as well, because its account cell shows ShownAccountName.
        /// </summary>
        public void RaisePrivacyChanged() {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrivacyEffect)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShownAccountName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailSegments)));
        }

        public string Symbol => Model.Symbol;
        public string Side => Model.IsBuy ? "Buy" : "Sell";
        public bool IsBuy => Model.IsBuy;
        public decimal Shares => Model.Shares;
        public double Price => Model.Price;
        /// <summary>
        /// The "tt" designator follows the current culture; in en-US, 14:05:09 becomes "2:05:09
        /// PM".
        /// </summary>
        public string FillTimeText => Model.FillTime.ToString("h:mm:ss tt");

        /// <summary>Same side-pill mapping as <see cref="OrderRowViewModel"/>.</summary>
        public Brush SideBadgeBackground =>
            (Brush)new OrderSideBadgeBgConverter().Convert(IsBuy, null, null, CultureInfo.CurrentCulture);
        public Brush SideBadgeForeground =>
            (Brush)new OrderSideBadgeFgConverter().Convert(IsBuy, null, null, CultureInfo.CurrentCulture);

        /// <summary>Pre-formatted text for the row's cells.</summary>
        public string SharesText => Shares.ToString("N0");
        /// <summary>
        /// N4 always shows four decimals, so a price of 12.5 becomes "$12.5000" with the current
        /// culture's separators.
        /// </summary>
        public string PriceText => "$" + Price.ToString("N4");
        public string AccountName => Model.Account == null ? "" : Model.Account.Name;
        public string StrategyName => Model.StrategyName ?? "";
        public string ExecId => Model.ExecId;
        public string OrderId => Model.OrderId;

        public System.Windows.Visibility DetailVisibility => IsDetailExpanded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        /// <summary>
        /// The theme's AccentBrushSelect while expanded, else transparent — mirrors
        /// <see cref="OrderRowViewModel.DetailRingBackground"/>.
        /// </summary>
        public System.Windows.Media.Brush DetailRingBackground => IsDetailExpanded ? ThemePalette.Current["AccentBrushSelect"] : Brushes.Transparent;

        /// <summary>
        /// A new list is built on every read. Empty IDs show a dash, and the account cell tests the
        /// raw AccountName but displays the privacy-filtered name.
        /// </summary>
        public List<OrderDetailSegment> DetailSegments =>
            new List<OrderDetailSegment> {
                new OrderDetailSegment("Execution ID", string.IsNullOrEmpty(ExecId) ? "—" : ExecId),
                new OrderDetailSegment("Order ID", string.IsNullOrEmpty(OrderId) ? "—" : OrderId),
                new OrderDetailSegment("Account", string.IsNullOrEmpty(AccountName) ? "—" : ShownAccountName),
            };

        private bool _isDetailExpanded;
        /// <summary>
        /// Same inline expanded-detail concept as <see cref="OrderRowViewModel.IsDetailExpanded"/>.
        /// </summary>
        public bool IsDetailExpanded {
            get => _isDetailExpanded;
            set {
                // Returning early on an unchanged value avoids sending redundant notifications.
                if (_isDetailExpanded == value) {
                    return;
                }
                _isDetailExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDetailExpanded)));
                // DetailVisibility and DetailRingBackground are derived from the flag, so they
                // must be raised too or their bindings would go stale.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailVisibility)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailRingBackground)));
            }
        }
    }
}
