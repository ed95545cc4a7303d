/*
 * Builds an order (symbol, side, quantity in shares or dollars, order type with its prices, time
 * in force, time stop and bracket legs), checks it and raises TradeSubmitted with this control,
 * whose public properties then carry the values. The user types into text boxes; each has a hidden
 * spinner beside it that copies the typed text on enter or hover, and writes a formatted value
 * back when stepped. Three drop-down popups edit time in force, time stop and brackets, and report
 * back through HidePopupAction callbacks to the public Hide methods. SetOrderFieldsToDefaults
 * fills defaults from GuiEnvironment at construction, after each send, on symbol change and from
 * the Reset Fields menu. The host pushes accounts, instruments, positions and order and execution
 * updates, which rewrite the status line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows.Forms;

using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;
using CyleNia.XML;

namespace EvvoTia
{
    public partial class OrderEntryControl : UserControl, IAcceptSymbolLinking, IOrderEntryControl
    {
        /// <summary>
        /// Symbol entry box created in code, not in the designer. Its symbolSelected event drives
        /// DoSymbolLookupEntered, and ValidateFields and SetTradeFields read the symbol back from
        /// it with GetSymbol.
        /// </summary>
        private SymbolLookupCombo _symbolLookup;
        
        /// <summary>
        /// Background of the whole control while no side is chosen; SetOrderMode swaps it for the
        /// buy or sell background below.
        /// </summary>
        private Color _controlBackColorNormal = Color.Linen;
        private Color _controlBackColorBuy = Color.FromArgb(152, 194, 152);
        private Color _controlBackColorSell = Color.FromArgb(222, 181, 181);

        /// <summary>
        /// Neutral colours for whichever of Buy, Sell or Send is not active.
        /// </summary>
        private Color _buttonBackColorNormal = Color.FromArgb(148, 148, 148);
        private Color _buttonForeColorNormal = Color.FromArgb(33, 33, 33);

        /// <summary>
        /// Buy button colours while buy mode is active. With no side chosen, Buy and Sell both keep
        /// their active colours.
        /// </summary>
        private Color _buyButtonBackColorSelected = Color.FromArgb(65, 132, 65);
        private Color _buyButtonForeColorSelected = Color.FromArgb(230, 230, 230);

        private Color _sellButtonBackColorSelected = Color.FromArgb(164, 86, 86);
        private Color _sellButtonForeColorSelected = Color.FromArgb(230, 230, 230);

        /// <summary>
        /// Send button colours once a side is chosen. The same pair is passed to the three popup
        /// controls so their highlight matches.
        /// </summary>
        private Color _sendButtonBackColorSelected = Color.FromArgb(44, 86, 104);
        private Color _sendButtonForeColorSelected = Color.FromArgb(230, 230, 230);

        /// <summary>
        /// The account box shows _accountForeColor only while no account is chosen (see
        /// ResetTextBoxAccount). Choosing an account switches it to the system window text colour.
        /// </summary>
        private Color _accountBackColor = Color.FromArgb(254, 254, 254);
        private Color _accountForeColor = Color.FromArgb(252, 46, 52);

        /// <summary>
        /// Quote label colours. The constructor applies them over the designer defaults.
        /// </summary>
        private Color _bidPriceBackColor = Color.FromArgb(214, 112, 113);
        private Color _bidPriceForeColor = Color.FromArgb(33, 33, 33);

        private Color _lastPriceBackColor = Color.FromArgb(136, 139, 140);
        private Color _lastPriceForeColor = Color.FromArgb(33, 33, 33);

        private Color _askPriceBackColor = Color.FromArgb(90, 182, 91);
        private Color _askPriceForeColor = Color.FromArgb(33, 33, 33);

        /// <summary>
        /// Control size remembered per font em size. The constructor records the first pair,
        /// OrderEntryControl_FontChanged reuses a stored size when a font size comes back, and
        /// UpdateDesiredWidth refreshes the entry for the current size.
        /// </summary>
        private Dictionary<Single, Size> _controlSizes = new Dictionary<float, Size>();

        /// <summary>
        /// Name under which OrderEntrySettings stores the saved time-in-force choices.
        /// </summary>
        private string _appInternalName = "OrderEntryControl";

        /// <summary>
        /// Order side. None disables Send; the public Buy setter only ever picks Buy or Sell.
        /// </summary>
        private enum OrderMode
        {
            None,
            Buy,
            Sell
        };

        /// <summary>
        /// Height as laid out by the designer, captured in the constructor.
        /// </summary>
        private int _originalHeight;
        /// <summary>
        /// Font in place when the control was built. The first font change puts it back on the
        /// symbol box, because _resetToOriginalFont is then cleared for good.
        /// </summary>
        private Font _originalFont;
        private bool _resetToOriginalFont;
        /// <summary>
        /// Set while SetOrderFieldsToDefaults changes cboOrderType, so
        /// cboOrderType_SelectedIndexChanged returns early. SetOrderMode then runs
        /// ComboOrderTypeSet once, after the side is known.
        /// </summary>
        private bool _settingOrderType;
        /// <summary>
        /// Set while txtQuantity_TextChanged writes filtered text back into the box, so that write
        /// does not run the filter again.
        /// </summary>
        private bool _settingQuantity;

        /// <summary>
        /// Current side. The colouring, validation, bracket defaults, Stp Lmt limit offset and time
        /// stop icon all read it.
        /// </summary>
        private OrderEntryControl.OrderMode _orderMode;

        /// <summary>
        /// Each popup is a ToolStripDropDown holding its control through a ToolStripControlHost;
        /// the constructor builds all three the same way.
        /// </summary>
        private TimeInForceControl _timeInForceControl;
        private ToolStripDropDown _timeInForcePopup;
        private ToolStripControlHost _timeInForceHost;
        /// <summary>
        /// Time-in-force choice as the popup reports it. "Custom" means a count
        /// (_timeInForceCustomTimeValue) of a unit (_timeInForceCustomTimeIncrement).
        /// SetTradeFields converts this into TimeInForce and LimitGoodForSeconds at send time.
        /// </summary>
        private string _timeInForceType;
        private int _timeInForceCustomTimeValue;
        private string _timeInForceCustomTimeIncrement;
        private bool _timeInForceFillPrePostMarket;

        private TimeStopControl _timeStopControl;
        private ToolStripDropDown _timeStopPopup;
        private ToolStripControlHost _timeStopHost;
        /// <summary>
        /// Date and time are stored apart because the popup returns them separately. A time stop
        /// counts as set only when both are non-null; SetTradeFields joins the date part of one
        /// with the time of day of the other.
        /// </summary>
        private DateTime? _timeStopDate;
        private DateTime? _timeStopTime;

        private BracketOrderControl _bracketOrderControl;
        private ToolStripDropDown _bracketOrderPopup;
        private ToolStripControlHost _bracketOrderHost;

        /// <summary>
        /// Bracket legs. SetBracketOrderFieldsToDefault computes the prices unless
        /// _isBracketOrderFieldsLocked is set. A price of 0 means none could be derived.
        /// </summary>
        private bool _addStopLoss;
        private string _stopLossOrderType;
        private decimal _stopLossStopPrice;

        private bool _addTargetOrder;
        private string _targetOrderType;
        private decimal _targetOrderPrice;

        /// <summary>
        /// Order type from cboOrderType, set only in ComboOrderTypeSet. It decides which boxes
        /// carry the price and the stop, and where the Price and StopPrice setters write.
        /// </summary>
        private TradeType _tradeType;

        /// <summary>
        /// Popup choosers attached to the account, price, stop and quantity boxes.
        /// ContextMenuIsVisible checks all four before surfing is paused or resumed.
        /// </summary>
        private PopupChooser _accountChooser;
        private PopupChooser _priceChooser;
        private PopupChooser _stopPriceChooser;
        private PopupChooser _sharesChooser;

        /// <summary>
        /// Stored time-in-force settings. LoadOrderEntrySettings reads them and
        /// HideTimeInForcePopup writes them. Their pre/post flag is reused whenever Limit is
        /// chosen.
        /// </summary>
        private OrderEntrySettings _orderEntrySettings;

        /// <summary>
        /// Order values that SetTradeFields fills just before TradeSubmitted and
        /// SetOrderFieldsToDefaults clears after it. _shares starts at 100 and holds the parsed
        /// quantity box; the Shares getter uses it only in share mode.
        /// </summary>
        private string _symbol = "";
        private decimal _shares = 100;
        /// <summary>
        /// True when the quantity box holds shares, false when it holds dollars. SetSizeMode and
        /// the Shares setter switch it.
        /// </summary>
        private bool _sizeIsShares = true;
        /// <summary>
        /// Position in the current symbol for the order account, looked up in SetFieldsToSymbol.
        /// Both are 0 and null when no position is found.
        /// </summary>
        private decimal _positionShares;
        private decimal? _averageCost;
        private decimal? _price;
        private decimal? _stopPrice;
        private string _timeInForce;
        /// <summary>
        /// Seconds a GTD order stays good; 0 for any other time in force.
        /// </summary>
        private int _limitGoodForSeconds;
        private DateTime? _timeStop;
        private DateTime? _goodUntilTime;

        private Instrument _instrument;
        private RowData _rowData;

        /// <summary>
        /// Account list assigned by the host through Accounts. AutoSelectAccount and
        /// ResetTextBoxAccount read it.
        /// </summary>
        private BindingList<Account> _accounts = new BindingList<Account>();
        /// <summary>
        /// _selectedAccount is what the host last chose through SelectedAccount. _orderAccount is
        /// the account the order goes to; ValidateFields, DoSymbolLookupEntered and SetTradeFields
        /// refresh it from the account chooser.
        /// </summary>
        private Account _selectedAccount = null;
        private Account _orderAccount = null;

        /// <summary>
        /// Tooltip texts are kept here because UpdateToolTips clears every tooltip and sets all
        /// three again from these fields.
        /// </summary>
        private string _picTimeStopToolTipText = "Time Stop (not set)";
        private string _picBracketOrderToolTipText = "Bracket Order (not set)";
        private string _cboTimeInForceToolTipText = "Time In Force (not set)";

        /// <summary>
        /// Symbol-linking settings exposed through LinkChannel and LinkEnabled; this code only
        /// stores them.
        /// </summary>
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;
        private bool _linkEnabled = true;

        /// <summary>
        /// When true, SetBracketOrderFieldsToDefault leaves the bracket prices alone. It is set
        /// once a popup edit changes either price, and cleared by Buy, Sell and
        /// SetOrderFieldsToDefaults.
        /// </summary>
        private bool _isBracketOrderFieldsLocked;

        /// <summary>
        /// SymbolEntered fires from DoSymbolLookupEntered with the new symbol. TradeSubmitted fires
        /// from btnSend_Click with this control, after validation passes and SetTradeFields has
        /// filled the order properties.
        /// </summary>
        public event SymbolEnteredHandler2 SymbolEntered;
        public event TradeSubmittedHandler2 TradeSubmitted;

        /// <summary>
        /// True only while DoSymbolLookupEntered runs. During that time ComboOrderTypeSet replaces
        /// a typed Limit or Stop price with a fresh default instead of keeping it.
        /// </summary>
        private bool _changingSymbol;
        /// <summary>
        /// Token and listener of the one-shot company-name request. StartTopListDataFeed and
        /// StopTopListDataFeed cancel and detach any earlier pair.
        /// </summary>
        private TopListRequest.Token _companyNameRequestToken = null;
        private CompanyNameRequest _companyNameListener = null;

        public OrderEntryControl()
        {
            // Designer setup comes first because every later step touches its controls.
            InitializeComponent();

            // Seeds the size cache with the designer size at the starting font size. It also keeps
            // the starting font so the first font change can restore it on the symbol box.
            _controlSizes.Add(this.Font.Size, this.Size);
            _originalFont = this.Font;
            _resetToOriginalFont = true;

            // Symbol lookup settings from the SYMBOL_LOOKUP node of the app config. Missing
            // entries give an empty URL and -1 for both numbers.
            string apiUrl = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.AppConfig, "SYMBOL_LOOKUP"), "API_URL", "");
            int symbolLimit = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.AppConfig, "SYMBOL_LOOKUP"), "SYMBOL_LIMIT", -1);
            int keyStrokePause = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.AppConfig, "SYMBOL_LOOKUP"), "KEYSTROKE_PAUSE", -1);

            _symbolLookup = new SymbolLookupCombo
            {
                ApiUrl = apiUrl,
                SymbolLimit = symbolLimit,
                KeyStrokePause = keyStrokePause,
                IsFlatStyle = true
            };

            // Added after InitializeComponent, so it sits outside the designer layout at the
            // top-left corner and comes first in tab order. It is in Controls before
            // ApplyMouseEvents runs, so it also gets the surf-pause mouse handlers.
            this.Controls.Add(_symbolLookup);
            _symbolLookup.Size = new Size(80, 21);
            _symbolLookup.Location = new Point(5, 5);
            _symbolLookup.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            _symbolLookup.TextBoxFont = this.Font;
            _symbolLookup.symbolSelected += DoSymbolLookupEntered;
            _symbolLookup.TabIndex = 0;
            _symbolLookup.UpdateSymbolSelectedOnComboboxSelection = true;

            txtAccount.BackColor = _accountBackColor;
            txtAccount.ForeColor = _accountForeColor;
            lblBidPrice.BackColor = _bidPriceBackColor;
            lblBidPrice.ForeColor = _bidPriceForeColor;
            lblLastPrice.BackColor = _lastPriceBackColor;
            lblLastPrice.ForeColor = _lastPriceForeColor;
            lblAskPrice.BackColor = _askPriceBackColor;
            lblAskPrice.ForeColor = _askPriceForeColor;

            // A wheel turn over a text box steps the hidden spinner beside it. The spinner's
            // ValueChanged handler then writes the new value back into the box.
            txtQuantity.MouseWheel += TxtQuantity_MouseWheel;
            txtPrice.MouseWheel += TxtPrice_MouseWheel;
            txtStop.MouseWheel += TxtStop_MouseWheel;
            txtLimit.MouseWheel += TxtLimit_MouseWheel;

            // The choosers start with null instruments; SetFieldsToSymbol gives each one the
            // instrument once a symbol is set.
            _accountChooser = new PopupChooser(txtAccount, _accounts, true, this);
            _priceChooser = new PopupChooser(txtPrice, (Instrument)null, false, (decimal?)null, true, this);
            _stopPriceChooser = new PopupChooser(txtStop, (Instrument)null, false, (decimal?)null, true, this);
            _sharesChooser = new PopupChooser(txtQuantity, this, true);

            // Saved time-in-force settings are loaded into the combo here.
            // SetOrderFieldsToDefaults at the end of the constructor then sets the same fields
            // from the GuiEnvironment defaults.
            _orderEntrySettings = new OrderEntrySettings(_appInternalName);
            LoadOrderEntrySettings();
            // Runs after the symbol box was added to Controls, so that box is included.
            ApplyMouseEvents();
            SetQuantityIncrement();

            _originalHeight = this.Height;

            // Each popup control reports its result through HidePopupAction, which calls the
            // matching public Hide method below. The drop-down and host are sized exactly to the
            // control, with AutoSize off and no margin or padding.
            _timeInForceControl = new TimeInForceControl(_sendButtonBackColorSelected, _sendButtonForeColorSelected, _buttonBackColorNormal, _buttonForeColorNormal);
            _timeInForceControl.HidePopupAction = (type, timeValue, timeIncrement, fillPrePostMarket) =>
            {
                HideTimeInForcePopup(type, timeValue, timeIncrement, fillPrePostMarket);
            };
            _timeInForcePopup = new ToolStripDropDown
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_timeInForceControl.Width, _timeInForceControl.Height)
            };
            _timeInForceHost = new ToolStripControlHost(_timeInForceControl)
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_timeInForceControl.Width, _timeInForceControl.Height)
            };
            _timeInForcePopup.Items.Add(_timeInForceHost);

            // Time stop popup, built the same way; its callback passes a date and a time, either
            // of which may be null.
            _timeStopControl = new TimeStopControl(_sendButtonBackColorSelected, _sendButtonForeColorSelected);
            _timeStopControl.HidePopupAction = (date, time) =>
            {
                HideTimeStopPopup(date, time);
            };
            _timeStopPopup = new ToolStripDropDown
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_timeStopControl.Width, _timeStopControl.Height)
            };
            _timeStopHost = new ToolStripControlHost(_timeStopControl)
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_timeStopControl.Width, _timeStopControl.Height)
            };
            _timeStopPopup.Items.Add(_timeStopHost);

            // Bracket popup, built the same way; its callback returns both legs with their types
            // and prices.
            _bracketOrderControl = new BracketOrderControl(_sendButtonBackColorSelected, _sendButtonForeColorSelected);
            _bracketOrderControl.HidePopupAction = (addStopLoss, stopLossOrderType, stopPrice, addTargetOrder, targetOrderType, targetOrderPrice) =>
            {
                HideBracketOrderPopup(addStopLoss, stopLossOrderType, stopPrice, addTargetOrder, targetOrderType, targetOrderPrice);
            };
            _bracketOrderPopup = new ToolStripDropDown
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_bracketOrderControl.Width, _bracketOrderControl.Height)
            };
            _bracketOrderHost = new ToolStripControlHost(_bracketOrderControl)
            {
                AutoSize = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                Size = new Size(_bracketOrderControl.Width, _bracketOrderControl.Height)
            };
            _bracketOrderPopup.Items.Add(_bracketOrderHost);

            // Runs last because it uses the time stop popup control and the spinners, which must
            // exist by now. It keeps the symbol.
            SetOrderFieldsToDefaults(false);
        }

        public string Symbol
        {
            get{ return _symbol; }
        }

        public decimal PositionShares
        {
            get { return _positionShares; }
        }

        public decimal? AverageCost
        {
            get { return _averageCost; }
        }

        public decimal? Price
        {
            get
            {
                return _price;
            }

            // Stores the limit price and shows it in the box that carries it: txtLimit for Stp
            // Lmt, txtPrice for other types. Values under 1 get four decimals, so 0.5 shows
            // "0.5000" and 12.5 shows "12.50". Null or 0 shows "Market". The box write goes
            // through MiscHelper.InvokeIfRequired.
            set
            {
                _price = value;
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    if (_price.HasValue && _price.Value != decimal.Zero)
                    {
                        if (_tradeType == TradeType.StopLimit)
                        {
                            if (_price.Value < 1.00M)
                                txtLimit.Text = _price.Value.ToString("N4");
                            else
                                txtLimit.Text = _price.Value.ToString("N2");
                        }
                        else
                        {
                            if (_price.Value < 1.00M)
                                txtPrice.Text = _price.Value.ToString("N4");
                            else
                                txtPrice.Text = _price.Value.ToString("N2");
                        }
                    }
                    else
                    {
                        if (_tradeType == TradeType.StopLimit)
                            txtLimit.Text = "Market";
                        else
                            txtPrice.Text = "Market";
                    }
                });
            }
        }

        public decimal? StopPrice
        {
            get { return _stopPrice; }

            // A Stop order's stop is its only price, so it goes into txtPrice; every other type
            // uses txtStop. Null shows the "Stop" placeholder. Unlike Price, 0 is shown as a
            // number ("0.0000", since 0 is below 1).
            set
            {
                _stopPrice = value;
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    if (_stopPrice.HasValue)
                    {
                        if (_tradeType == TradeType.Stop)
                        {
                            if (_stopPrice.Value < 1.00M)
                                txtPrice.Text = _stopPrice.Value.ToString("N4");
                            else
                                txtPrice.Text = _stopPrice.Value.ToString("N2");
                        }
                        else
                        {
                            if (_stopPrice.Value < 1.00M)
                                txtStop.Text = _stopPrice.Value.ToString("N4");
                            else
                                txtStop.Text = _stopPrice.Value.ToString("N2");
                        }
                    }
                    else
                    {
                        if (_tradeType == TradeType.Stop)
                            txtPrice.Text = "Stop";
                        else
                            txtStop.Text = "Stop";
                    }
                });
            }
        }

        public decimal? Shares
        {
            // In share mode this returns _shares as set by SetTradeFields or the setter. In dollar
            // mode it reads the box as whole dollars and converts them at the last price, e.g.
            // 1000 at 12.34 gives 81. Text that is not a whole number parses as 0 and gives 0
            // shares; no instrument or a last price of 0 gives null.
            get
            {
                if (_sizeIsShares)
                {
                    return _shares;
                }
                else
                {
                    int quantity = -1;
                    if (!string.IsNullOrWhiteSpace(txtQuantity.Text))
                    {
                        int.TryParse(txtQuantity.Text, out quantity);
                    }

                    return CalculateSharesFromQuantity(_instrument, quantity);
                }
            }

            set
            {
                // Null is ignored. Any value switches to share mode and selects "Shares" in the
                // combo through SetSizeMode.
                if (value != null)
                {
                    _sizeIsShares = true;
                    _shares = (decimal)value;
                    SetSizeMode(true);
                }
            }
        }

        public string TimeInForce
        {
            get { return _timeInForce; }
            set { _timeInForce = value; }
        }

        public int LimitGoodForSeconds
        {
            get { return _limitGoodForSeconds; }
            set { _limitGoodForSeconds = value; }
        }

        public DateTime? TimeStop
        {
            get { return _timeStop; }
            set { _timeStop = value; }
        }

        /// <summary>
        /// Worked out at each read: with time in force "GTD" and 300 good-for seconds, the result
        /// is the server clock now plus five minutes. Any other case gives null.
        /// </summary>
        public DateTime? GoodUntilTime
        {
            get
            {
                if (TimeInForce == "GTD" && _limitGoodForSeconds > 0)
                {
                    return ServerFormats.Now.AddSeconds(LimitGoodForSeconds);
                }
                return null;
            }
            set { _goodUntilTime = value; }
        }

        public TradeType TradeType
        {
            get { return _tradeType; }
        }

        public Instrument Instrument
        {
            get { return _instrument; }
            // Setting the instrument also takes its symbol. Then, through SetFieldsToSymbol, it
            // refreshes quotes, choosers, defaults and position data.
            set
            {
                _instrument = value;
                _symbol = value.Symbol;
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    SetFieldsToSymbol();
                });
            }
        }

        public RowData RowData
        {
            get { return _rowData; }
            set { _rowData = value; }
        }

        public Account SelectedAccount
        {
            // The host's account choice. Null goes through the reset path, which shows a prompt or
            // auto-picks an account.
            set
            {
                _selectedAccount = value;
                SetSelectedAccount(_selectedAccount);
            }
        }

        /// <summary>
        /// Clears the choice when the host has several accounts selected. It passes the
        /// multiple-accounts flag so ResetTextBoxAccount shows a prompt instead of auto-picking.
        /// </summary>
        public void MultipleAccountsSelected()
        {
            _selectedAccount = null;
            SetSelectedAccount(_selectedAccount, true);
        }

        public BindingList<Instrument> Instruments { get; set; }

        public BindingList<Position> Positions { get; set; }

        public BindingList<Account> Accounts
        {
            get { return _accounts; }
            // Replacing the list re-checks the shown account. UpdateAccountTextBox keeps the
            // chooser's selection only if that same account is in the new list.
            set
            {
                _accounts = value;
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    _accountChooser.Accounts = _accounts;
                    UpdateAccountTextBox();
                });
            }
        }

        public Account OrderAccount
        {
            get { return _orderAccount; }

            // Sets the order account directly, shows it in normal text colour and selects it in
            // the chooser. It leaves _selectedAccount alone.
            set
            {
                _orderAccount = value;
                txtAccount.ForeColor = SystemColors.WindowText;
                txtAccount.Text = GetAccountPrivacyName(_orderAccount);
                _accountChooser.SelectedAccount = _orderAccount;
            }
        }

        /// <summary>
        /// An account of the "PAP" broker with user account id 0 shows the fixed label "Paper
        /// Trading"; other accounts show their privacy name.
        /// </summary>
        public string GetAccountPrivacyName(Account account)
        {
            if (account.Broker != null && account.Broker.InternalCode() == "PAP" && account.UserAccountId == 0)
            {
                return "Paper Trading";
            }

            return account.PrivacyName;
        }

        public bool Buy
        {
            get { return _orderMode == OrderEntryControl.OrderMode.Buy; }
            // False picks Sell, never None. Only the field changes; the colours and fields that
            // SetOrderMode applies stay as they are.
            set {
                if (value)
                {
                    _orderMode = OrderEntryControl.OrderMode.Buy;
                }
                else
                {
                    _orderMode = OrderEntryControl.OrderMode.Sell;
                }
            }
        }

        /// <summary>
        /// Current pre/post flag. ComboOrderTypeSet clears it for every type but Limit.
        /// </summary>
        public bool FillPrePostMarket
        {
            get { return _timeInForceFillPrePostMarket; }
        }

        /// <summary>
        /// Wheel down steps the limit spinner down by its increment; when the value is below one
        /// increment it drops to Minimum. Wheel up steps up while the value is below Maximum. Each
        /// change reaches txtLimit through numLimit_ValueChanged.
        /// </summary>
        private void TxtLimit_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                if (numLimit.Value > numLimit.Minimum)
                {
                    if (numLimit.Value >= numLimit.Increment)
                        numLimit.Value = numLimit.Value - numLimit.Increment;
                    else
                        numLimit.Value = numLimit.Minimum;
                }
            }
            else if (e.Delta > 0)
            {
                if (numLimit.Value < numLimit.Maximum)
                    numLimit.Value = numLimit.Value + numLimit.Increment;
            }
        }

        /// <summary>
        /// Same stepping for the stop spinner, written back through numStop_ValueChanged.
        /// </summary>
        private void TxtStop_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                if (numStop.Value > numStop.Minimum)
                {
                    if (numStop.Value >= numStop.Increment)
                        numStop.Value = numStop.Value - numStop.Increment;
                    else
                        numStop.Value = numStop.Minimum;
                }
            }
            else if (e.Delta > 0)
            {
                if (numStop.Value < numStop.Maximum)
                    numStop.Value = numStop.Value + numStop.Increment;
            }
        }

        /// <summary>
        /// Same stepping for the price spinner.
        /// </summary>
        private void TxtPrice_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                if (numPrice.Value > numPrice.Minimum)
                {
                    if (numPrice.Value >= numPrice.Increment)
                        numPrice.Value = numPrice.Value - numPrice.Increment;
                    else
                        numPrice.Value = numPrice.Minimum;
                }
            }
            else if (e.Delta > 0)
            {
                if (numPrice.Value < numPrice.Maximum)
                    numPrice.Value = numPrice.Value + numPrice.Increment;
            }

            // Bracket prices derive from the order price, so they are recomputed after each wheel
            // turn unless locked.
            SetBracketOrderFieldsToDefault();
        }

        /// <summary>
        /// Same stepping for quantity. The step is whatever SetSizeMode or SetQuantityIncrement
        /// last set for shares or dollars.
        /// </summary>
        private void TxtQuantity_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                if (numQuantity.Value > numQuantity.Minimum)
                {
                    if (numQuantity.Value >= numQuantity.Increment)
                        numQuantity.Value = numQuantity.Value - numQuantity.Increment;
                    else
                        numQuantity.Value = numQuantity.Minimum;
                }
            }
            else if (e.Delta > 0)
            {
                if (numQuantity.Value < numQuantity.Maximum)
                    numQuantity.Value = numQuantity.Value + numQuantity.Increment;
            }
        }

        /// <summary>
        /// Copies the typed quantity into the hidden spinner, so the next wheel turn or arrow click
        /// starts from what the user typed. It runs when the box or the spinner gets focus and when
        /// the pointer enters the box.
        /// </summary>
        private void SetQuantityNumValue()
        {
            decimal val;

            // Only numbers inside the spinner's range are copied into it, because the Value setter
            // throws outside that range. An empty box or the "Quantity" placeholder is not copied:
            // as 0 it would come back into the box through numQuantity_ValueChanged.
            if (decimal.TryParse(txtQuantity.Text, out val) && val >= numQuantity.Minimum && val <= numQuantity.Maximum)
            {
                numQuantity.Value = val;
            }
        }

        private void numQuantity_Enter(object sender, EventArgs e)
        {
            SetQuantityNumValue();
        }

        /// <summary>
        /// N0 adds group separators, so 1500 arrives as "1,500". txtQuantity_TextChanged then
        /// strips the comma and the box holds "1500".
        /// </summary>
        private void numQuantity_ValueChanged(object sender, EventArgs e)
        {
            txtQuantity.Text = numQuantity.Value.ToString("N0");
            UpdateLabelStatus();
        }

        private void numPrice_ValueChanged(object sender, EventArgs e)
        {
            // RoundPrice picks two or four decimals by size, so 0.8512 shows "0.8512" and 12.5
            // shows "12.50".
            txtPrice.Text = RoundPrice(numPrice.Value);
            UpdateLabelStatus();
        }

        /// <summary>
        /// Spinner sync for the price box, run on focus and hover like SetQuantityNumValue.
        /// </summary>
        private void SetPriceNumValue()
        {
            decimal val;

            // An empty box or a placeholder is not copied: as 0 it would come back into the box
            // through numPrice_ValueChanged.
            if (decimal.TryParse(txtPrice.Text, out val) && val >= numPrice.Minimum && val <= numPrice.Maximum)
            {
                numPrice.Value = val;
                // Bracket prices follow the newly copied price unless they are locked.
                SetBracketOrderFieldsToDefault();
            }
        }

        private void numPrice_Enter(object sender, EventArgs e)
        {
            SetPriceNumValue();
        }

        private void numStop_ValueChanged(object sender, EventArgs e)
        {
            // The stop box always gets two decimals here, while price and limit go through
            // RoundPrice.
            txtStop.Text = numStop.Value.ToString("N2");
            UpdateLabelStatus();
        }

        private void SetStopNumValue()
        {
            decimal val;

            // An empty box or a placeholder is not copied: as 0 it would come back into the box
            // through numStop_ValueChanged.
            if (decimal.TryParse(txtStop.Text, out val) && val >= numStop.Minimum && val <= numStop.Maximum)
            {
                numStop.Value = val;
            }
        }

        private void numStop_Enter(object sender, EventArgs e)
        {
            SetStopNumValue();
        }

        private void numLimit_ValueChanged(object sender, EventArgs e)
        {
            txtLimit.Text = RoundPrice(numLimit.Value);
            UpdateLabelStatus();
        }

        private void SetLimitNumValue()
        {
            decimal val;

            // An empty box or a placeholder is not copied: as 0 it would come back into the box
            // through numLimit_ValueChanged.
            if (decimal.TryParse(txtLimit.Text, out val) && val >= numLimit.Minimum && val <= numLimit.Maximum)
            {
                numLimit.Value = val;
            }
        }

        private void numLimit_Enter(object sender, EventArgs e)
        {
            SetLimitNumValue();
        }

        /// <summary>
        /// Quote updates can still arrive for an instrument that is no longer current. Only the
        /// current symbol repaints the labels, on the UI thread.
        /// </summary>
        private void Instrument_InstrumentDataReady(Instrument instrument)
        {
            if (instrument.Symbol == _symbol)
            {
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    SetBidAskLastPrices(instrument);
                });
            }
        }

        // SetSelectedAccount should be run in the GUI thread only 
        private void SetSelectedAccount(Account selectedAccount, bool multipleAccountsSelected = false)
        {
            // A non-null account is shown by its display name and becomes both the chooser's
            // selection and the order account.
            if (_accountChooser != null && selectedAccount != null)
            {
                txtAccount.ForeColor = SystemColors.WindowText;
                txtAccount.Text = GetAccountPrivacyName(selectedAccount);
                _accountChooser.SelectedAccount = selectedAccount;
                _orderAccount = selectedAccount;
            }
            else
            {
                ResetTextBoxAccount(multipleAccountsSelected);
                _accountChooser.SelectedAccount = null;
                _orderAccount = null;
            }
        }

        /// <summary>
        /// After the list changes, the chooser's selection stays only if the same account, compared
        /// with ==, is still in the list. Otherwise, or with no selection, the box is reset.
        /// </summary>
        private void UpdateAccountTextBox()
        {
            if (_accountChooser.SelectedAccount != null)
            {
                foreach (Account account in _accounts)
                {
                    if (_accountChooser.SelectedAccount == account)
                    {
                        txtAccount.ForeColor = SystemColors.WindowText;
                        txtAccount.Text = GetAccountPrivacyName(account);
                        _accountChooser.SelectedAccount = account;
                        _orderAccount = account;
                        return;
                    }
                }

                ResetTextBoxAccount();
                _accountChooser.SelectedAccount = null;
                _orderAccount = null;
            }
            else
            {
                ResetTextBoxAccount();
                return;
            }
        }

        /// <summary>
        /// The warning colour is set first. If an account is auto-picked, the OrderAccount setter
        /// replaces it with normal text. Otherwise the box reads "ACCOUNT" when the list has
        /// entries and "NOT CONNECTED" when it is empty.
        /// </summary>
        private void ResetTextBoxAccount(bool multipleAccountsSelected = false)
        {
            txtAccount.ForeColor = _accountForeColor;
            Account autoSelectedAccount = AutoSelectAccount();

            if (autoSelectedAccount != null && !multipleAccountsSelected)
            {
                OrderAccount = autoSelectedAccount;
            }
            else
            {
                if (Accounts.Count > 0)
                {
                    txtAccount.Text = "ACCOUNT";
                }
                else
                {
                    txtAccount.Text = "NOT CONNECTED";
                }
            }
        }

        /// <summary>
        /// Picks a paper account only when no other broker is connected. A connected account with
        /// either of the two simulated-trading names becomes the candidate, and the last one wins.
        /// Any connected account whose broker code is not "PAP" makes the result null. So
        /// [simulated connected, other connected] gives null, and [simulated connected, other
        /// disconnected] gives the simulated account.
        /// </summary>
        private Account AutoSelectAccount()
        {
            List<Account> accounts = Accounts.ToList<Account>();
            Account autoSelectedAccount = null;
            bool autoTrading = false;

            foreach (Account account in accounts)
            {
                if ((account.Name == "Simulated Trading Default" || account.Name == "TI Paper Trading") && account.Broker.IsConnected())
                    autoSelectedAccount = account;

                if (account.Broker.InternalCode() != "PAP" && account.Broker.IsConnected())
                {
                    autoSelectedAccount = null;
                    autoTrading = true;
                }
            }

            if (autoTrading)
                return null;

            return autoSelectedAccount;
        }

        /// <summary>
        /// Loads the stored choice into the popup; the custom value and unit are passed only when
        /// set. The pre/post option is enabled only for Limit orders. The popup opens under the
        /// combo with focus on its control.
        /// </summary>
        private void ShowTimeInForcePopup()
        {
            _timeInForceControl.SetType(_timeInForceType);

            if (_timeInForceCustomTimeValue > 0)
                _timeInForceControl.CustomTimeValue = _timeInForceCustomTimeValue;

            if (!String.IsNullOrEmpty(_timeInForceCustomTimeIncrement))
                _timeInForceControl.CustomTimeIncrement = _timeInForceCustomTimeIncrement;

            _timeInForceControl.FillPrePostMarket = _timeInForceFillPrePostMarket;

            if (_tradeType == TradeType.Limit)
                _timeInForceControl.SetFillPrePostMarket(true);
            else
                _timeInForceControl.SetFillPrePostMarket(false);

            _timeInForcePopup.Show(cboTimeInForce, 0, cboTimeInForce.Height);
            _timeInForcePopup.Focus();
            _timeInForceControl.Focus();
        }

        // Time in force has been selected in the time in force popup. 
        public void HideTimeInForcePopup(string type, int timeValue, string timeIncrement, bool fillPrePostMarket)
        {
            // Hides first, then keeps the choice in fields and saves it, so a control built later
            // loads it through LoadOrderEntrySettings.
            _timeInForcePopup.Hide();

            _timeInForceType = type;
            _timeInForceCustomTimeValue = timeValue;
            _timeInForceCustomTimeIncrement = timeIncrement;
            _timeInForceFillPrePostMarket = fillPrePostMarket;

            _orderEntrySettings.TimeInForceType = _timeInForceType;
            _orderEntrySettings.TimeInForceCustomTimeValue = _timeInForceCustomTimeValue.ToString();
            _orderEntrySettings.TimeInForceCustomTimeIncrement = _timeInForceCustomTimeIncrement;
            _orderEntrySettings.TimeInForceFillPrePostMarket = _timeInForceFillPrePostMarket;
            _orderEntrySettings.Save();

            // The combo is a DropDownList, whose Text can only show an entry in its list, so a new
            // type is added first.
            if (cboTimeInForce.Items.IndexOf(type) < 0)
                cboTimeInForce.Items.Add(type);

            cboTimeInForce.Text = type;
            SetTimeInForceTooltip();

            // The status line is rebuilt last so it picks up the pre/post flag.
            SetSendButtonColor();
            UpdateLabelStatus();
        }

        /// <summary>
        /// The popup opens on the stored date and time when each is set, under the time stop icon.
        /// </summary>
        private void ShowTimeStopPopup()
        {
            if (_timeStopDate != null)
                _timeStopControl.SetDate((DateTime)_timeStopDate);

            if (_timeStopTime != null)
                _timeStopControl.SetTime((DateTime)_timeStopTime);

            _timeStopPopup.Show(picTimeStop, 0, picTimeStop.Height);
            _timeStopPopup.Focus();
            _timeStopControl.Focus();
        }

        // Date and Time have been selected in the time stop popup.
        // Either of which can be null.
        public void HideTimeStopPopup(DateTime? date, DateTime? time)
        {
            // Only when both are non-null does the tooltip show them, with short date "d" and
            // short time "t" formats, and the popup shows its fields. If one is missing the stop
            // counts as not set, though the other value stays in its field.
            _timeStopPopup.Hide();

            _timeStopDate = date;
            _timeStopTime = time;

            if (_timeStopDate != null && _timeStopTime != null)
            {
                _picTimeStopToolTipText = "Time Stop Date: " + ((DateTime)_timeStopDate).ToString("d") +
                        ", Time: " + ((DateTime)_timeStopTime).ToString("t");

                _timeStopControl.SetControlVisibility(true);
            }
            else
            {
                _picTimeStopToolTipText = "Time Stop (not set)";
                _timeStopControl.SetControlVisibility(false);
            }

            UpdateToolTips();
            SetTimeStopImage();
        }

        /// <summary>
        /// Pushes the current bracket legs into the popup before showing it under the bracket icon.
        /// </summary>
        private void ShowBrackOrderPopup()
        {
            _bracketOrderControl.AddStopLoss = _addStopLoss;
            _bracketOrderControl.StopLossOrderType = _stopLossOrderType;
            _bracketOrderControl.StopPrice = _stopLossStopPrice;
            _bracketOrderControl.AddTargetOrder = _addTargetOrder;
            _bracketOrderControl.TargetOrderType = _targetOrderType;
            _bracketOrderControl.TargetOrderPrice = _targetOrderPrice;

            _bracketOrderPopup.Show(picBracketOrder, 0, picBracketOrder.Height);
            _bracketOrderPopup.Focus();
            _bracketOrderControl.Focus();
        }

        // Stop Loss Order and Target Order have been selected in the bracket order popup.
        // If the fields are changed, lock them from automatic update.
        public void HideBracketOrderPopup(bool addStopLoss, string stopLossOrderType, decimal stopPrice, bool addTargetOrder, string targetOrderType, decimal targetOrderPrice)
        {
            // The lock test compares the popup's prices with the stored ones before they are
            // overwritten. Once locked it stays locked until Buy, Sell or a reset. Example: stored
            // stop 19.00 and returned 18.50 locks it, so later price changes keep 18.50.
            _bracketOrderPopup.Hide();

            _isBracketOrderFieldsLocked = (_isBracketOrderFieldsLocked || (_stopLossStopPrice != stopPrice || _targetOrderPrice != targetOrderPrice));

            _addStopLoss = addStopLoss;
            _stopLossOrderType = stopLossOrderType;
            _stopLossStopPrice = stopPrice;
            _addTargetOrder = addTargetOrder;
            _targetOrderType = targetOrderType;
            _targetOrderPrice = targetOrderPrice;

            SetBracketOrderTooltip();
            SetBracketOrderImage();

            SetSendButtonColor();
        }

        /// <summary>
        /// Lists the enabled legs, e.g. "Bracket Order: Stop Loss: Stop Price: 19.00 Target Order:
        /// Limit Price: 21.00".
        /// </summary>
        private void SetBracketOrderTooltip()
        {
            if (_addStopLoss || _addTargetOrder)
            {
                _picBracketOrderToolTipText = "Bracket Order:" +
                    (_addStopLoss ? string.Format(" Stop Loss: {0}: {1}", _stopLossOrderType, _stopLossStopPrice) : "") +
                    (_addTargetOrder ? string.Format(" Target Order: {0} Price: {1}", _targetOrderType, _targetOrderPrice) : "");
            }
            else
            {
                _picBracketOrderToolTipText = "Bracket Order (not set)";
            }

            UpdateToolTips();
        }

        /// <summary>
        /// The highlight depends only on whether a side is chosen. The text-change handlers call
        /// this so it is applied again after edits.
        /// </summary>
        private void SetSendButtonColor()
        {
            if (_orderMode == OrderEntryControl.OrderMode.Buy || _orderMode == OrderEntryControl.OrderMode.Sell)
            {
                btnSend.BackColor = _sendButtonBackColorSelected;
                btnSend.ForeColor = _sendButtonForeColorSelected;
            }
            else
            {
                btnSend.BackColor = _buttonBackColorNormal;
                btnSend.ForeColor = _buttonForeColorNormal;
            }
        }

        /// <summary>
        /// None disables Send. In None both side buttons keep their active colours and Send goes
        /// neutral.
        /// </summary>
        private void SetOrderMode(OrderEntryControl.OrderMode orderMode)
        {
            _orderMode = orderMode;

            if (_orderMode == OrderEntryControl.OrderMode.None)
            {
                btnSend.Enabled = false;
            }
            else
            {
                btnSend.Enabled = true;
            }

            // Applies the order type before colouring, so type-dependent defaults such as the Stp
            // Lmt limit offset use the new side.
            ComboOrderTypeSet();

            if (_orderMode == OrderEntryControl.OrderMode.None)
            {
                BackColor = _controlBackColorNormal;

                btnBuy.BackColor = _buyButtonBackColorSelected;
                btnBuy.ForeColor = _buyButtonForeColorSelected;

                btnSell.BackColor = _sellButtonBackColorSelected;
                btnSell.ForeColor = _sellButtonForeColorSelected;

                btnSend.BackColor = _buttonBackColorNormal;
                btnSend.ForeColor = _buttonForeColorNormal;
            }
            else if (_orderMode == OrderEntryControl.OrderMode.Buy)
            {
                BackColor = _controlBackColorBuy;
                btnBuy.BackColor = _buyButtonBackColorSelected;
                btnBuy.ForeColor = _buyButtonForeColorSelected;
                btnSell.BackColor = _buttonBackColorNormal;
                btnSell.ForeColor = _buttonForeColorNormal;
                SetSendButtonColor();
            }
            else if (_orderMode == OrderEntryControl.OrderMode.Sell)
            {
                BackColor = _controlBackColorSell;
                btnSell.BackColor = _sellButtonBackColorSelected;
                btnSell.ForeColor = _sellButtonForeColorSelected;
                btnBuy.BackColor = _buttonBackColorNormal;
                btnBuy.ForeColor = _buttonForeColorNormal;
                SetSendButtonColor();
            }
        }

        /// <summary>
        /// Choosing a side unlocks the bracket prices and recomputes them for the new direction:
        /// stop below the price for buys, above for sells. It also recolours the time stop icon.
        /// </summary>
        private void btnBuy_Click(object sender, EventArgs e)
        {
            SetOrderMode(OrderMode.Buy);
            _isBracketOrderFieldsLocked = false;
            SetBracketOrderFieldsToDefault();
            SetTimeStopImage();
        }

        /// <summary>
        /// Mirror of btnBuy_Click for the sell side.
        /// </summary>
        private void btnSell_Click(object sender, EventArgs e)
        {
            SetOrderMode(OrderMode.Sell);
            _isBracketOrderFieldsLocked = false;
            SetBracketOrderFieldsToDefault();
            SetTimeStopImage();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: side, account, symbol,
        /// quantity, prices, time in force, bracket legs, maximums. A message box is shown only
        /// when prompt is true.
        /// </summary>
        private bool ValidateFields(bool prompt)
        {
            if (_orderMode == OrderEntryControl.OrderMode.None)
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Select Buy or Sell.").ShowDialog();
                }
                return false;
            }

            // Falls back to the chooser's selection when no order account is set yet.
            if (_orderAccount == null)
                _orderAccount = _accountChooser.SelectedAccount;

            if (_orderAccount == null)
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Select an Account.").ShowDialog();
                }
                return false;
            }

            // _symbol is refreshed from the lookup box at validation time.
            _symbol = _symbolLookup.GetSymbol();

            if (string.IsNullOrEmpty(_symbol))
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Enter a Symbol.").ShowDialog();
                }
                return false;
            }

            if (txtQuantity.Text == "Quantity" || string.IsNullOrEmpty(txtQuantity.Text))
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Enter a Valid Quantity.").ShowDialog();
                }
                return false;
            }

            decimal shares;

            // Parsed with invariant culture, allowing group separators and a decimal point. Text
            // that fails leaves 0, which the check below rejects.
            decimal.TryParse(txtQuantity.Text, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out shares);

            // With fractional trading the quantity is rounded to the account's decimals with
            // banker's rounding, so 0.125 at two decimals becomes 0.12; anything under the minimum
            // becomes 0. Without it the fraction is cut off, so 2.7 becomes 2 and 0.4 becomes 0,
            // which fails below.
            if (OrderAccount != null && OrderAccount.FractionalTrading != null && OrderAccount.FractionalTrading.Enabled)
            {
                shares = Math.Round(shares, OrderAccount.FractionalTrading.Decimals, MidpointRounding.ToEven);

                if (shares < OrderAccount.FractionalTrading.MinimumShares)
                {
                    shares = 0;
                }
            }
            else
            {
                shares = (int)shares;
            }

            if (shares <= 0)
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Enter a Valid Quantity.").ShowDialog();
                }
                return false;
            }

            // For Stp Lmt both the stop and the limit box must parse to a positive number. A
            // "Stop" or "Limit" placeholder fails parsing, leaves 0 and is rejected.
            if (cboOrderType.SelectedItem.ToString() == "Stp Lmt")
            {
                if (string.IsNullOrEmpty(txtStop.Text))
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Enter a Valid Stop Price.").ShowDialog();
                    }
                    return false;
                }
                else
                {
                    double stop;
                    double.TryParse(txtStop.Text, out stop);

                    if (stop <= 0)
                    {
                        if (prompt)
                        {
                            new OkForm("Order Entry", "Enter a Valid Stop Price.").ShowDialog();
                        }
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(txtLimit.Text))
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Enter a Valid Limit Price.").ShowDialog();
                    }
                    return false;
                }
                else
                {
                    double limit;
                    double.TryParse(txtLimit.Text, out limit);

                    if (limit <= 0)
                    {
                        if (prompt)
                        {
                            new OkForm("Order Entry", "Enter a Valid Limit Price.").ShowDialog();
                        }
                        return false;
                    }
                }
            }
            else
            {
                // Other types check only txtPrice, where "Market" passes as it is. A Limit or Stop
                // order still on the "Price" or "Stop" placeholder parses as 0 and is rejected.
                if (string.IsNullOrEmpty(txtPrice.Text))
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Enter a Valid Price.").ShowDialog();
                    }
                    return false;
                }
                else if (txtPrice.Text != "Market")
                {
                    double price;
                    double.TryParse(txtPrice.Text, out price);

                    if (price <= 0)
                    {
                        if (prompt)
                        {
                            new OkForm("Order Entry", "Enter a Valid Price.").ShowDialog();
                        }
                        return false;
                    }
                }
            }

            // A time-in-force type must be chosen; its value is not compared with the order type
            // here.
            if (string.IsNullOrEmpty(_timeInForceType))
            {
                if (prompt)
                {
                    new OkForm("Order Entry", "Select a Time In Force (TIF).").ShowDialog();
                }
                return false;
            }

            if (!ValidateBracketOrder(prompt))
            {
                return false;
            }

            if (!ValidateOrderMaximums(prompt))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing is checked unless a dollar or share maximum above 0 is configured.
        /// </summary>
        private bool ValidateOrderMaximums(bool prompt)
        {
            if (GuiEnvironment.OEPOrderMaximumDollars > 0 || GuiEnvironment.OEPOrderMaximumShares > 0)
            {
                decimal price;

                price = 0;

                // The price used: the limit box for Stp Lmt, the last trade for Market, txtPrice
                // (limit or stop) for the rest. Unparsable text leaves 0.
                if (_tradeType == TradeType.StopLimit)
                {
                    if (!string.IsNullOrWhiteSpace(txtLimit.Text))
                    {
                        decimal.TryParse(txtLimit.Text, out price);
                    }
                }
                else if (_tradeType == TradeType.Market)
                {
                    // A market order is valued at the last trade, or 0 when no instrument is set.
                    price = _instrument != null ? _instrument.Last : 0;
                }
                else if (!string.IsNullOrWhiteSpace(txtPrice.Text))
                {
                    decimal.TryParse(txtPrice.Text, out price);
                }

                decimal shares = 0;

                if (!string.IsNullOrWhiteSpace(txtQuantity.Text))
                {
                    // The quantity may hold thousands separators and a decimal point.
                    decimal.TryParse(txtQuantity.Text, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out shares);
                }

                decimal value;

                // In share mode the order value is price times quantity, e.g. 200 at 50.00 gives
                // 10,000, which fails a 5,000 dollar maximum. In dollar mode the quantity is
                // already the value. The share maximum compares the parsed quantity as typed.
                if (_sizeIsShares)
                {
                    value = price * shares;
                }
                else
                {
                    value = shares;
                }

                if (GuiEnvironment.OEPOrderMaximumDollars > 0 && value > GuiEnvironment.OEPOrderMaximumDollars)
                {
                    if (prompt)
                    {
                        new OrderEntryWarningForm("Order Total $" + value.ToString("N2") +
                            " Exceeds the Maximum Allowed of $" + GuiEnvironment.OEPOrderMaximumDollars.ToString("N2") + ".").ShowDialog();
                    }
                    return false;
                }

                if (GuiEnvironment.OEPOrderMaximumShares > 0 && shares > GuiEnvironment.OEPOrderMaximumShares)
                {
                    if (prompt)
                    {
                        new OrderEntryWarningForm("Order Shares " + shares.ToString("N0") +
                            " Exceeds the Maximum Allowed of " + GuiEnvironment.OEPOrderMaximumShares.ToString("N0") + ".").ShowDialog();
                    }
                    return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Only Market orders (priced at the last trade) and Limit orders are checked. With no
        /// instrument, or for Stop and Stp Lmt, the check passes.
        /// </summary>
        private bool ValidateBracketOrder(bool prompt)
        {
            decimal price;

            if (_instrument == null)
            {
                return true;
            }

            if (_tradeType == TradeType.Market)
            {
                price = _instrument.Last;
            }
            else if (_tradeType == TradeType.Limit)
            {
                decimal.TryParse(txtPrice.Text, out price);
            }
            else
            {
                return true;
            }

            // Buy legs must straddle the price with the stop below and the target above. A 20.00
            // limit accepts stop 19.00 and target 21.00 but rejects a stop of 20.00. Sell reverses
            // both tests.
            if (_orderMode == OrderEntryControl.OrderMode.Buy)
            {
                if (_addStopLoss && _stopLossStopPrice >= price)
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Stop Loss Price should be less than " + ((_tradeType == TradeType.Market) ? "Last" : "Limit") + " Price.").ShowDialog();
                    }
                    return false;
                }

                if (_addTargetOrder && _targetOrderPrice <= price)
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Target Order Price should be greater than " + ((_tradeType == TradeType.Market) ? "Last" : "Limit") + " Price.").ShowDialog();
                    }
                    return false;
                }
            }
            else if (_orderMode == OrderEntryControl.OrderMode.Sell)
            {
                if (_addStopLoss && _stopLossStopPrice <= price)
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Stop Loss Price should be greater than " + ((_tradeType == TradeType.Market) ? "Last" : "Limit") + " Price.").ShowDialog();
                    }
                    return false;
                }

                if (_addTargetOrder && _targetOrderPrice >= price)
                {
                    if (prompt)
                    {
                        new OkForm("Order Entry", "Target Order Price should be less than " + ((_tradeType == TradeType.Market) ? "Last" : "Limit") + " Price.").ShowDialog();
                    }
                    return false;
                }
            }

            return true;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // The confirmation comes before validation, so an order the user confirmed can still
            // be stopped by a validation message.
            if (GuiEnvironment.OEPShowOrderConfirmationPopup)
            {
                if (new YesNoForm("Order Entry", "Are you sure you want to place this order?").ShowDialog() != DialogResult.Yes)
                {
                    return;
                }
            }

            if (!ValidateFields(true))
            {
                return;
            }

            // SetTradeFields writes the parsed values into the properties that TradeSubmitted
            // handlers read and rewrites the boxes; the status line is then rebuilt from those
            // boxes.
            SetTradeFields();
            UpdateLabelStatus();

            // Raised only with a subscriber and a set order account.
            if (TradeSubmitted != null && OrderAccount != null)
                TradeSubmitted.Invoke(this);

            // The order fields go back to defaults, but the symbol and instrument stay.
            SetOrderFieldsToDefaults(false);
        }

        private void picTimeStop_Click(object sender, EventArgs e)
        {
            ShowTimeStopPopup();
        }

        private void picBracketOrder_Click(object sender, EventArgs e)
        {
            ShowBrackOrderPopup();
        }

        /// <summary>
        /// On a Market order a quote click first switches to Limit. That index change runs
        /// ComboOrderTypeSet, and the clicked bid then overwrites the default price it wrote.
        /// Without an instrument nothing changes.
        /// </summary>
        private void lblBidPrice_Click(object sender, EventArgs e)
        {
            if (cboOrderType.SelectedItem.ToString() == "Market" && _instrument != null)
                cboOrderType.SelectedIndex = cboOrderType.Items.IndexOf("Limit");

            if (cboOrderType.SelectedItem.ToString() != "Market" && _instrument != null)
            {
                txtPrice.Text = RoundPrice(_instrument.Bid);
                UpdateLabelStatus();
            }
        }

        private void SetPrice(string labelText)
        {
            if (labelText.Contains(Environment.NewLine))
            {
                txtPrice.Text = labelText.Substring(labelText.IndexOf(Environment.NewLine) + 1);
            }
        }

        /// <summary>
        /// Same as the bid click, with the last trade price.
        /// </summary>
        private void lblLastPrice_Click(object sender, EventArgs e)
        {
            if (cboOrderType.SelectedItem.ToString() == "Market" && _instrument != null)
                cboOrderType.SelectedIndex = cboOrderType.Items.IndexOf("Limit");

            if (cboOrderType.SelectedItem.ToString() != "Market" && _instrument != null)
            {
                txtPrice.Text = RoundPrice(_instrument.Last);
                UpdateLabelStatus();
            }
        }

        /// <summary>
        /// Same as the bid click, with the ask price.
        /// </summary>
        private void lblAskPrice_Click(object sender, EventArgs e)
        {
            if (cboOrderType.SelectedItem.ToString() == "Market" && _instrument != null)
                cboOrderType.SelectedIndex = cboOrderType.Items.IndexOf("Limit");

            if (cboOrderType.SelectedItem.ToString() != "Market" && _instrument != null)
            {
                txtPrice.Text = RoundPrice(_instrument.Ask);
                UpdateLabelStatus();
            }
        }

        /// <summary>
        /// The combo's own list is kept at DropDownHeight 1 by the designer; a click opens the
        /// time-in-force popup instead.
        /// </summary>
        private void cboTimeInForce_Click(object sender, EventArgs e)
        {
            ShowTimeInForcePopup();
        }

        private void cboTimeInForce_Enter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Skipped while SetOrderFieldsToDefaults sets the type; SetOrderMode applies it right
        /// after.
        /// </summary>
        private void cboOrderType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settingOrderType)
                return;

            ComboOrderTypeSet();
            SetSendButtonColor();
            UpdateLabelStatus();
        }

        /// <summary>
        /// For the chosen type it sets _tradeType, shows the matching boxes, fills placeholders or
        /// default prices and sets the pre/post flag. Only Limit restores the flag from saved
        /// settings. With no selection nothing changes.
        /// </summary>
        private void ComboOrderTypeSet()
        {
            if (cboOrderType.SelectedIndex >= 0)
            {
                // Market
                if (cboOrderType.SelectedItem.ToString() == "Market")
                {
                    // Market locks the price box to "Market" and disables its spinner; the stop
                    // and limit boxes go back to their placeholders.
                    _tradeType = TradeType.Market;
                    SetStopLimitVisibility(false);
                    txtPrice.Text = "Market";
                    txtPrice.Enabled = false;
                    numPrice.Enabled = false;
                    txtStop.Text = "Stop";
                    txtLimit.Text = "Limit";

                    _timeInForceFillPrePostMarket = false;
                    SetTimeInForceTooltip();
                }

                // Limit
                else if (cboOrderType.SelectedItem.ToString() == "Limit")
                {
                    // A typed price is kept unless the box holds a placeholder or a symbol change
                    // is under way. The default comes from the configured source when that source
                    // is not "None" and the instrument has a last price above 0; otherwise the box
                    // shows "Price".
                    if (string.IsNullOrEmpty(txtPrice.Text) || txtPrice.Text == "Market" || txtPrice.Text == "Price" || txtPrice.Text == "Stop" || _changingSymbol)
                    {
                        if (GuiEnvironment.OEPDefaultOrderPrice != "None" && _instrument != null && _instrument.Last > 0)
                        {
                            txtPrice.Text = RoundPrice(GetDefaultOrderInstrumentPrice());
                        }
                        else
                            txtPrice.Text = "Price";
                    }

                    _tradeType = TradeType.Limit;
                    SetStopLimitVisibility(false);
                    txtStop.Text = "Stop";
                    txtLimit.Text = "Limit";

                    _timeInForceFillPrePostMarket = _orderEntrySettings.TimeInForceFillPrePostMarket;
                    SetTimeInForceTooltip();
                }

                // Stop Limit
                else if (cboOrderType.SelectedItem.ToString() == "Stp Lmt")
                {
                    // Example with source Last, last 10.00 and offset 0.05: the stop is 10.00, and
                    // the limit is 9.95 for a buy, 10.05 for a sell and 10.00 with no side.
                    if (GuiEnvironment.OEPDefaultOrderPrice != "None" && _instrument != null && _instrument.Last > 0)
                    {
                        txtStop.Text = RoundPrice(GetDefaultOrderInstrumentPrice());

                        decimal limit = 0;

                        // With an offset of 0 the limit stays 0 and shows the "Limit" placeholder.
                        if (GuiEnvironment.OEPDefaultLimitPriceOffset != 0)
                        {
                            if (_orderMode == OrderEntryControl.OrderMode.Buy)
                                limit = GetDefaultOrderInstrumentPrice() - GuiEnvironment.OEPDefaultLimitPriceOffset;
                            else if (_orderMode == OrderEntryControl.OrderMode.Sell)
                                limit = GetDefaultOrderInstrumentPrice() + GuiEnvironment.OEPDefaultLimitPriceOffset;
                            else
                                limit = GetDefaultOrderInstrumentPrice();
                        }

                        if (limit > 0)
                            txtLimit.Text = RoundPrice(limit);
                        else
                            txtLimit.Text = "Limit";
                    }
                    else
                    {
                        txtStop.Text = "Stop";
                        txtLimit.Text = "Limit";
                    }

                    _tradeType = TradeType.StopLimit;
                    SetStopLimitVisibility(true);

                    _timeInForceFillPrePostMarket = false;
                    SetTimeInForceTooltip();
                }

                // Stop
                else if (cboOrderType.SelectedItem.ToString() == "Stop")
                {
                    // Same rules as Limit, but txtPrice carries the stop price and its placeholder
                    // is "Stop".
                    if (string.IsNullOrEmpty(txtPrice.Text) || txtPrice.Text == "Market" || txtPrice.Text == "Price" || txtPrice.Text == "Stop" || _changingSymbol)
                    {
                        if (GuiEnvironment.OEPDefaultOrderPrice != "None" && _instrument != null && _instrument.Last > 0)
                        {
                            txtPrice.Text = RoundPrice(GetDefaultOrderInstrumentPrice());
                        }
                        else
                            txtPrice.Text = "Stop";
                    }

                    _tradeType = TradeType.Stop;
                    SetStopLimitVisibility(false);
                    txtStop.Text = "Stop";
                    txtLimit.Text = "Limit";

                    _timeInForceFillPrePostMarket = false;
                    SetTimeInForceTooltip();
                }

                else
                    SetStopLimitVisibility(false);
            }
        }

        /// <summary>
        /// Returns last, bid or ask as OEPDefaultOrderPrice says, and 0 for any other value.
        /// Callers check that _instrument is set first.
        /// </summary>
        private decimal GetDefaultOrderInstrumentPrice()
        {
            decimal price;

            price = 0;

            if (GuiEnvironment.OEPDefaultOrderPrice == "Last")
            {
                price = _instrument.Last;
            }
            else if (GuiEnvironment.OEPDefaultOrderPrice == "Bid")
            {
                price = _instrument.Bid;
            }
            else if (GuiEnvironment.OEPDefaultOrderPrice == "Ask")
            {
                price = _instrument.Ask;
            }

            return price;
        }

        /// <summary>
        /// Stp Lmt swaps the single price box and its spinner for the stop and limit pairs in the
        /// same row. Hidden boxes are also disabled.
        /// </summary>
        private void SetStopLimitVisibility(bool showLimit)
        {
            if (showLimit)
            {
                txtPrice.Enabled = false;
                txtPrice.Visible = false;
                numPrice.Enabled = false;
                numPrice.Visible = false;
                txtStop.Enabled = true;
                txtStop.Visible = true;
                numStop.Enabled = true;
                numStop.Visible = true;
                txtLimit.Enabled = true;
                txtLimit.Visible = true;
                numLimit.Enabled = true;
                numLimit.Visible = true;
            }
            else
            {
                txtPrice.Enabled = true;
                txtPrice.Visible = true;
                numPrice.Enabled = true;
                numPrice.Visible = true;
                txtStop.Enabled = false;
                txtStop.Visible = false;
                numStop.Enabled = false;
                numStop.Visible = false;
                txtLimit.Enabled = false;
                txtLimit.Visible = false;
                numLimit.Enabled = false;
                numLimit.Visible = false;
            }
        }

        /// <summary>
        /// Without fractional trading only digits and control keys pass; anything else beeps and is
        /// dropped. With it every character passes here and txtQuantity_TextChanged keeps only
        /// digits and points.
        /// </summary>
        private void txtQuantity_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                if (OrderAccount == null || OrderAccount.FractionalTrading == null || !OrderAccount.FractionalTrading.Enabled)
                {
                    SystemSounds.Beep.Play();
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyChar == 13)
            {
                // Enter is swallowed because the designer makes these boxes Multiline, where it
                // would add a line break.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts digits, control keys and one decimal point; a second point is refused while the
        /// box already has one.
        /// </summary>
        private void txtStop_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == '.' && txtStop.Text.Contains("."))
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == 13)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same key rules for the limit box.
        /// </summary>
        private void txtLimit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == '.' && txtLimit.Text.Contains("."))
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == 13)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same key rules for the price box.
        /// </summary>
        private void txtPrice_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == '.' && txtPrice.Text.Contains("."))
            {
                e.Handled = true;
                return;
            }
            else if (e.KeyChar == 13)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Turns an order update for this control's symbol and side into a status line. Cancels and
        /// rejects prefix the current text; submissions rebuild it.
        /// </summary>
        public void UpdatedTradeOrder(TradeOrder tradeOrder)
        {
            string symbol;
            decimal price;
            decimal stopPrice;
            bool limit;
            decimal shares;
            bool buy;

            symbol = tradeOrder.Symbol;
            shares = tradeOrder.Shares;
            buy = tradeOrder.Buy;

            // -1 marks "no price" for LabelStatus. Limit orders also set the limit flag so the
            // line says LIMIT whatever the type combo shows.
            price = -1;
            stopPrice = -1;
            limit = false;

            if (tradeOrder.TradeType == TradeType.Market)
            {
                price = -1;
                stopPrice = -1;
            }
            else if (tradeOrder.TradeType == TradeType.Limit)
            {
                price = (tradeOrder.LimitPrice != null) ? (decimal)tradeOrder.LimitPrice : -1;
                stopPrice = -1;
                limit = true;
            }
            else if (tradeOrder.TradeType == TradeType.StopLimit)
            {
                price = (tradeOrder.LimitPrice != null) ? (decimal)tradeOrder.LimitPrice : -1;
                stopPrice = (tradeOrder.StopPrice != null) ? (decimal)tradeOrder.StopPrice : -1;
            }
            else if (tradeOrder.TradeType == TradeType.Stop)
            {
                price = -1;
                stopPrice = (tradeOrder.StopPrice != null) ? (decimal)tradeOrder.StopPrice : -1;
            }
            else
            {
                // For other trade types the prices come from the boxes. Text that fails parsing
                // gives 0, which is mapped to -1 like a blank box.
                if (!string.IsNullOrWhiteSpace(txtPrice.Text) && txtPrice.Text != "Market")
                {
                    decimal.TryParse(txtPrice.Text, out price);
                }

                if (price == 0)
                    price = -1;

                if (!string.IsNullOrWhiteSpace(txtStop.Text))
                {
                    decimal.TryParse(txtStop.Text, out stopPrice);
                }

                if (stopPrice == 0)
                    stopPrice = -1;
            }


            // Cancel and reject notices match on both symbol and side. Submission notices below
            // match on both as well.
            if (tradeOrder.Status == TradeOrderStatus.Canceled && _symbol == symbol && Buy == buy)
            {
                // The prefix goes in front of the existing text, which then reads e.g. "CANCELLED
                // BUYING 100 SHARES ...".
                lblStatus.Text = "CANCELLED " + lblStatus.Text;
            }
            else if (tradeOrder.Status == TradeOrderStatus.Rejected && _symbol == symbol && Buy == buy)
            {
                lblStatus.Text = "REJECTED " + lblStatus.Text;
            }
            else
            {
                // Submission notices need a current symbol.
                if (_symbol != "")
                {
                    if (tradeOrder.Status == TradeOrderStatus.Submitted && (_symbol == symbol && Buy == buy))
                    {
                        string prefix = "BUYING ";

                        if (!buy)
                        {
                            prefix = "SELLING ";
                        }

                        LabelStatus(prefix, shares, price, stopPrice, limit);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the "Preparing order" line from the boxes. Any text that fails parsing, such as
        /// a placeholder or "Market", gives 0, which becomes -1.
        /// </summary>
        public void UpdateLabelStatus()
        {
            decimal limitPrice = -1;
            decimal.TryParse(txtPrice.Text, out limitPrice);

            if (limitPrice == 0)
                limitPrice = -1;

            decimal stop = -1;
            decimal.TryParse(txtStop.Text, out stop);

            if (stop == 0)
                stop = -1;

            // A numeric stop box means a Stp Lmt order, so the limit is read from txtLimit instead
            // of txtPrice.
            if (stop > -1)
            {
                limitPrice = -1;
                decimal.TryParse(txtLimit.Text, out limitPrice);

                if (limitPrice == 0)
                    limitPrice = -1;
            }

            // The quantity must parse as a whole number with separators ("1,000" gives 1000).
            // Otherwise it stays 0 or below and the line is cleared.
            int shares = -1;

            if (!string.IsNullOrWhiteSpace(txtQuantity.Text))
            {
                int.TryParse(txtQuantity.Text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out shares);
            }

            if (shares <= 0)
            {
                lblStatus.Text = "";
                return;
            }

            string prefix = "Preparing order for ";

            LabelStatus(prefix, shares, limitPrice, stop);
        }

        /// <summary>
        /// In share mode a positive value is shown in parentheses, e.g. 100 shares at 12.50 gives
        /// "($1,250) ". A price of -1 makes the product negative, so nothing is shown.
        /// </summary>
        private void LabelStatus(string prefix, decimal shares, decimal price, decimal stopPrice, bool limit = false)
        {
            var val = shares * price;

            if (_sizeIsShares)
            {
                string approx = "";

                if (val > 0)
                {
                    approx = "($" + val.ToString("N0") + ") ";
                }

                // "at Market" appears only when the price box says Market and neither a price nor
                // a stop was given.
                if (txtPrice.Text == "Market" && stopPrice == -1 && price == -1)
                {
                    lblStatus.Text = prefix + shares.ToString("N0") + " SHARES  of " + _symbol.ToUpper() + " at Market";
                }
                else if (stopPrice > -1)
                {
                    if (price > -1)
                        lblStatus.Text = prefix + shares.ToString("N0") + " SHARES " + approx + "of " + _symbol.ToUpper() + " at STOP $" + stopPrice.ToString() + " LIMIT $" + price.ToString();
                    else
                        lblStatus.Text = prefix + shares.ToString("N0") + " SHARES " + approx + "of " + _symbol.ToUpper() + " at STOP $" + stopPrice.ToString();
                }
                else if (price > -1)
                {
                    // A price alone reads as LIMIT for the Limit type or when the caller sets the
                    // limit flag, and as STOP for the Stop type. For other types the line keeps
                    // its previous text.
                    if (_tradeType == TradeType.Limit || limit)
                        lblStatus.Text = prefix + shares.ToString("N0") + " SHARES " + approx + "of " + _symbol.ToUpper() + " at LIMIT $" + price.ToString();
                    else if (_tradeType == TradeType.Stop)
                        lblStatus.Text = prefix + shares.ToString("N0") + " SHARES " + approx + "of " + _symbol.ToUpper() + " at STOP $" + price.ToString();
                }
            }
            else if (_instrument == null || _instrument.Last == 0)
            {
                // Dollar mode cannot convert without a last price, so the line is cleared.
                lblStatus.Text = "";
            }
            else
            {
                // Dollars are parsed again from the box and converted at the last price: 1,000 at
                // 12.34 gives 81 shares. This figure replaces the shares argument.
                int quantity = -1;

                if (!string.IsNullOrWhiteSpace(txtQuantity.Text))
                {
                    int.TryParse(txtQuantity.Text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out quantity);
                }

                shares = 0;

                if (quantity != 1)
                    shares = (decimal)Math.Floor(quantity / _instrument.Last);

                if (txtPrice.Text == "Market")
                {
                    lblStatus.Text = prefix + quantity.ToString("N0") + " DOLLARS of " + _symbol.ToUpper() + " at Market";
                }
                else if (stopPrice > -1)
                {
                    if (price > -1)
                        lblStatus.Text = prefix + quantity.ToString("N0") + " DOLLARS (" + shares.ToString("N0") + " shares) of " + _symbol.ToUpper() + " at STOP $" + stopPrice.ToString() + " LIMIT $" + price.ToString();
                    else
                        lblStatus.Text = prefix + quantity.ToString("N0") + " DOLLARS (" + shares.ToString("N0") + " shares) of " + _symbol.ToUpper() + " at STOP $" + stopPrice.ToString();
                }
                else if (price > -1)
                {
                    if (_tradeType == TradeType.Limit)
                        lblStatus.Text = prefix + quantity.ToString("N0") + " DOLLARS (" + shares.ToString("N0") + " shares) of " + _symbol.ToUpper() + " at LIMIT $" + price.ToString();
                    else if (_tradeType == TradeType.Stop)
                        lblStatus.Text = prefix + quantity.ToString("N0") + " DOLLARS (" + shares.ToString("N0") + " shares) of " + _symbol.ToUpper() + " at STOP $" + price.ToString();
                }
            }

            // The pre/post suffix is added in both modes.
            if (_timeInForceFillPrePostMarket)
            {
                lblStatus.Text += " Filling Pre/Post";
            }
        }

        private void ShowHideLabelStatus()
        {
            if (lblStatus.Visible)
            {
                lblStatus.Visible = false;
                Height = btnSend.Height;
            }
            else
            {
                lblStatus.Visible = true;
                Height = _originalHeight;
            }
        }

        /// <summary>
        /// The designer wires this to ClientSizeChanged, SizeChanged and Resize. It keeps the
        /// status strip as wide as the control.
        /// </summary>
        private void OrderEntryControl_SizeChanged(object sender, EventArgs e)
        {
            if (this.Width != lblStatus.Width)
            {
                lblStatus.Width = this.Width;
            }
        }

        /// <summary>
        /// The width is the right edge of Send, 498 + 67 = 565 at the designer layout. The cached
        /// size for this font size is updated to match.
        /// </summary>
        private void UpdateDesiredWidth()
        {
            this.Width = btnSend.Location.X + btnSend.Width;

            if (_controlSizes.ContainsKey(this.Font.Size))
            {
                _controlSizes[this.Font.Size] = this.Size;
            }

            if (this.Width != lblStatus.Width)
            {
                lblStatus.Width = Width;
            }
        }

        /// <summary>
        /// fromControl is true when cboQuantityType's own handler calls this, so the combo index is
        /// not set again. The increment changes only when the matching option is above 0; otherwise
        /// the previous increment stays.
        /// </summary>
        public void SetSizeMode(bool sharesMode, bool fromControl = false)
        {
            if (sharesMode)
            {
                _sizeIsShares = true;

                if (GuiEnvironment.OEPOrderIncrementShares > 0)
                {
                    numQuantity.Increment = GuiEnvironment.OEPOrderIncrementShares;
                }

                if (!fromControl)
                    cboQuantityType.SelectedIndex = cboQuantityType.Items.IndexOf("Shares");
            }
            else
            {
                _sizeIsShares = false;

                if (GuiEnvironment.OEPOrderIncrementDollars > 0)
                {
                    numQuantity.Increment = GuiEnvironment.OEPOrderIncrementDollars;
                }

                if (!fromControl)
                    cboQuantityType.SelectedIndex = cboQuantityType.Items.IndexOf("Dollars");

            }
        }

        /// <summary>
        /// Two decimals for 1 and above or exactly 0, four below 1, with midpoints rounded away
        /// from zero: 12.345 gives "12.35", 0.12345 gives "0.1235" and 0 gives "0.00".
        /// </summary>
        public static string RoundPrice(decimal price)
        {
            if (price >= 1 || price == 0)
            {
                price = Math.Round(price, 2, MidpointRounding.AwayFromZero);
                return price.ToString("N2");
            }
            else
            {
                price = Math.Round(price, 4, MidpointRounding.AwayFromZero);
                return price.ToString("N4");
            }
        }

        /// <summary>
        /// A null instrument shows zeros. The "\n" puts the caption and the price on two lines.
        /// </summary>
        private void SetBidAskLastPrices(Instrument instrument)
        {
            if (instrument != null)
            {
                lblBidPrice.Text = "Bid\n" + RoundPrice(instrument.Bid);
                lblAskPrice.Text = "Ask\n" + RoundPrice(instrument.Ask);
                lblLastPrice.Text = "Last\n" + RoundPrice(instrument.Last);
            }
            else
            {
                lblBidPrice.Text = "Bid\n" + RoundPrice(0);
                lblAskPrice.Text = "Ask\n" + RoundPrice(0);
                lblLastPrice.Text = "Last\n" + RoundPrice(0);
            }
        }

        /// <summary>
        /// When the last price is still 0, this waits in 10 ms steps, at most 100 times (about one
        /// second), until last, ask and bid are all non-zero.
        /// </summary>
        private void SetFieldsToSymbol()
        {
            if (_instrument != null && _instrument.Last == 0)
            {
                var spinCt = 0;
                Stopwatch sw = new Stopwatch();
                sw.Start();

                /* Have trouble getting the price to load when creating an order.
                   So when creating an order we spin wait for the values to come back.*/
                for (; spinCt < 100 && (_instrument.Last == 0 || _instrument.Ask == 0 || _instrument.Bid == 0); spinCt++)
                {
                    Thread.Sleep(10);
                }

                sw.Stop();
            }

            SetBidAskLastPrices(_instrument);

            // Removing before adding leaves exactly one subscription, even when the same
            // instrument is set twice.
            _instrument.InstrumentDataReady -= Instrument_InstrumentDataReady;
            _instrument.InstrumentDataReady += Instrument_InstrumentDataReady;
            // The choosers get the instrument for their price and share lists.
            _priceChooser.Instrument = _instrument;
            _stopPriceChooser.Instrument = _instrument;
            _sharesChooser.Instrument = _instrument;
            _symbolLookup.SetSymbol(_symbol, false, false);
            /* Symbol selection will reset all order fields. */
            SetOrderFieldsToDefaults(false);
            // The status line is cleared for the new symbol.
            lblStatus.Text = "";

            // A position matches on symbol, non-zero shares and the same order account; the first
            // match is used.
            var position = Positions.ToList().Where(x => x.Symbol == _symbol && x.Shares != 0 && x.Account == OrderAccount);

            if (position.Count() > 0)
            {
                Position pos = position.First();
                _positionShares = pos.Shares;
                // The average cost is rounded like RoundPrice: two decimals at 1 and above, so
                // 12.3456 gives 12.35; four decimals below 1.
                _averageCost = (pos.AverageCost >= 1 || pos.AverageCost == 0) ? Math.Round(pos.AverageCost, 2) : Math.Round(pos.AverageCost, 4);

                // Matching positions fills the quantity with the position's absolute size, so a
                // short of -300 gives "300" shares. This runs after the defaults above, so it
                // overrides the default quantity.
                if (GuiEnvironment.OEPOrderMatchPositions && Math.Abs(pos.Shares) != 0)
                {
                    txtQuantity.Text = Math.Abs(pos.Shares).ToString("N0");
                    cboQuantityType.SelectedIndex = cboQuantityType.Items.IndexOf("Shares");
                }
            }
            else
            {
                _positionShares = 0;
                _averageCost = null;
            }
        }

        /// <summary>
        /// _changingSymbol stays set for the whole call, SymbolEntered handlers included, and the
        /// finally clears it even if a handler throws.
        /// </summary>
        private void DoSymbolLookupEntered(string symbol)
        {
            _changingSymbol = true;

            try
            {
                // Without subscribers a symbol entry changes nothing here.
                if (SymbolEntered != null)
                {
                    SymbolEntered.Invoke(this, symbol);

                    /* symbol change over */
                    if (CyleNia.TIProData.StringExtensions.HasValue(symbol))
                    {
                        // For a non-empty symbol, after the handlers ran: re-read the account from
                        // the chooser, request the company name, then refresh the Send colour and
                        // the status line.
                        _orderAccount = _accountChooser.SelectedAccount;
                        StartTopListDataFeed();
                        SetSendButtonColor();
                        UpdateLabelStatus();
                    }
                }
            }
            finally
            {
                _changingSymbol = false;
            }
        }

        /// <summary>
        /// Detaches from the lookup box, the company-name listener and the instrument so none of
        /// them reaches this control again.
        /// </summary>
        public void Cleanup()
        {
            _symbolLookup.symbolSelected -= DoSymbolLookupEntered;
            _symbolLookup.UnsubscribeEvents();

            if (_companyNameListener != null)
            {
                _companyNameListener.CompanyNameReceived -= Listener_CompanyNameReceived;
                _companyNameListener = null;
            }

            if (_instrument != null)
                _instrument.InstrumentDataReady -= Instrument_InstrumentDataReady;
        }

        /// <summary>
        /// Cancels any earlier request and detaches its listener before starting a new one, so only
        /// one name request is live.
        /// </summary>
        private void StartTopListDataFeed()
        {
            if (_companyNameRequestToken != null)
            {
                _companyNameRequestToken.Cancel();
                _companyNameRequestToken = null;
            }

            if (_companyNameListener != null)
            {
                _companyNameListener.CompanyNameReceived -= Listener_CompanyNameReceived;
                _companyNameListener = null;
            }
            _companyNameListener = new CompanyNameRequest(Symbol);

            _companyNameListener.CompanyNameReceived += Listener_CompanyNameReceived;
            // Streaming single-symbol top list, outside market hours included, with one extra
            // column. It is sent only when a robot form exists.
            TopListRequest request = new TopListRequest();
            request.SingleSymbol = Symbol;
            request.Streaming = true;
            request.OutsideMarketHours = true;
            request.AddExtraColumn("D_Name");
            
            var robot = RobotUtils.FindExistingRobotForm();

            if (robot != null)
            {
                _companyNameRequestToken = request.Send(robot.ConnectionMaster.SendManager, _companyNameListener, Symbol);
            }
        }

        private void StopTopListDataFeed()
        {
            if (_companyNameRequestToken != null)
            {
                _companyNameRequestToken.Cancel();
                _companyNameRequestToken = null;
            }

            if (_companyNameListener != null)
            {
                _companyNameListener.CompanyNameReceived -= Listener_CompanyNameReceived;
                _companyNameListener = null;
            }
        }

        /// <summary>
        /// Replies for another symbol, or while no instrument is set, are ignored.
        /// </summary>
        private void Listener_CompanyNameReceived(string symbol, string companyName, DateTime? start, DateTime? end)
        {
            if (symbol == Symbol && Instrument != null)
            {
                MiscHelper.InvokeIfRequired(this, delegate ()
                {
                    // On the UI thread the parent form's title gets the company name, then the
                    // feed stops because one reply is enough.
                    OrderEntryForm orderEntryForm = this.Parent as OrderEntryForm;

                    if (orderEntryForm != null)
                    {
                        orderEntryForm.Text = "Order Entry - " + companyName;
                    }

                    StopTopListDataFeed();
                });
            }
        }

        /// <summary>
        /// The placeholder is cleared on entry so typing starts in an empty box.
        /// </summary>
        private void txtQuantity_Enter(object sender, EventArgs e)
        {
            if (txtQuantity.Text == "Quantity")
                txtQuantity.Text = "";

            SetQuantityNumValue();
        }

        /// <summary>
        /// An empty box gets its placeholder back, which ValidateFields treats as missing.
        /// </summary>
        private void txtQuantity_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtQuantity.Text))
                txtQuantity.Text = "Quantity";
        }

        private void txtStop_Enter(object sender, EventArgs e)
        {
            if (txtStop.Text == "Stop")
                txtStop.Text = "";

            SetStopNumValue();
        }

        private void txtStop_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtStop.Text))
                txtStop.Text = "Stop";
        }

        private void txtLimit_Enter(object sender, EventArgs e)
        {
            if (txtLimit.Text == "Limit")
                txtLimit.Text = "";

            SetLimitNumValue();
        }

        private void txtLimit_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtLimit.Text))
                txtLimit.Text = "Limit";
        }

        /// <summary>
        /// The placeholder depends on the type: "Stop" for Stop orders, "Price" for the others.
        /// "Market" stays, as the box is then disabled. SelectAll lets typing replace the value.
        /// </summary>
        private void txtPrice_Enter(object sender, EventArgs e)
        {
            if ((cboOrderType.SelectedItem.ToString() == "Stop" && txtPrice.Text == "Stop") ||
                (cboOrderType.SelectedItem.ToString() != "Stop" && txtPrice.Text == "Price"))
            {
                txtPrice.Text = "";
            }

            txtPrice.SelectAll();
            SetPriceNumValue();
        }

        /// <summary>
        /// An empty box gets the placeholder for the current type, and the spinner is synced again.
        /// </summary>
        private void txtPrice_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPrice.Text))
            {
                if (cboOrderType.SelectedItem.ToString() == "Market")
                    txtPrice.Text = "Market";
                else if (cboOrderType.SelectedItem.ToString() == "Stop")
                    txtPrice.Text = "Stop";
                else
                    txtPrice.Text = "Price";
            }

            SetPriceNumValue();
        }

        private void txtQuantity_TextChanged(object sender, EventArgs e)
        {
            if (_settingQuantity)
                return;

            // The guard flag stops this assignment from re-entering the handler. Pasted commas are
            // stripped, so "1,000" becomes "1000"; the "Quantity" placeholder is kept.
            string filtered = new string(txtQuantity.Text.Where(c => char.IsDigit(c) || c == '.').ToArray());

            if (txtQuantity.Text != filtered && txtQuantity.Text != "Quantity")
            {
                _settingQuantity = true;
                txtQuantity.Text = filtered;
                _settingQuantity = false;
            }

            // The Send colour refresh runs on every change, the filtered write included.
            SetSendButtonColor();
        }

        /// <summary>
        /// Turns the boxes into the public order properties just before TradeSubmitted fires.
        /// </summary>
        private void SetTradeFields()
        {
            _symbol = _symbolLookup.GetSymbol();

            // RowData is kept only while it belongs to the symbol being sent.
            if (RowData != null && _symbol != CommonAlertFields.GetSymbol(RowData, ""))
                RowData = null;

            decimal price = -1;
            decimal stopPrice = -1;

            // Source boxes per type: Stp Lmt takes the limit from txtLimit and the stop from
            // txtStop; Stop takes the stop from txtPrice; the others take the price from txtPrice
            // and the stop from txtStop, where the placeholder gives 0 and so null.
            if (_tradeType == TradeType.StopLimit)
            {
                if (!string.IsNullOrWhiteSpace(txtLimit.Text))
                {
                    decimal.TryParse(txtLimit.Text, out price);
                }

                if (!string.IsNullOrWhiteSpace(txtStop.Text))
                {
                    decimal.TryParse(txtStop.Text, out stopPrice);
                }
            }
            else if (_tradeType == TradeType.Stop)
            {
                if (!string.IsNullOrWhiteSpace(txtPrice.Text))
                {
                    decimal.TryParse(txtPrice.Text, out stopPrice);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(txtPrice.Text))
                {
                    decimal.TryParse(txtPrice.Text, out price);
                }

                if (!string.IsNullOrWhiteSpace(txtStop.Text))
                {
                    decimal.TryParse(txtStop.Text, out stopPrice);
                }
            }

            // Price is set before StopPrice. For a Stop order, Price null first writes "Market"
            // into txtPrice, then StopPrice overwrites it with the stop, e.g. 25.5 shows "25.50".
            // For Stp Lmt the two go to txtLimit and txtStop.
            if (price != -1 && price != 0)
                Price = price;
            else
                Price = null;

            if (stopPrice != -1 && stopPrice != 0)
                StopPrice = stopPrice;
            else
                StopPrice = null;

            // -1 stays when the box is blank and a failed parse gives 0. Both end as _shares 0
            // and, in share mode, the "Quantity" placeholder.
            decimal shares = -1;

            if (!string.IsNullOrWhiteSpace(txtQuantity.Text))
            {
                decimal.TryParse(txtQuantity.Text, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out shares);
            }

            // Same rounding and cutting as ValidateFields.
            if (OrderAccount != null && OrderAccount.FractionalTrading != null && OrderAccount.FractionalTrading.Enabled)
                shares = Math.Round(shares, OrderAccount.FractionalTrading.Decimals, MidpointRounding.ToEven);
            else
                shares = (int)shares;

            if (shares != -1)
                _shares = shares;
            else
                _shares = 0;

            if (_shares == 0 && _sizeIsShares)
                txtQuantity.Text = "Quantity";

            // Custom becomes GTD with a count of seconds: 5 Minutes gives 300, 2 Hours gives 7200,
            // 1 Days gives 86400. Other types are upper-cased and get 0 seconds.
            if (!string.IsNullOrWhiteSpace(_timeInForceType))
            {
                if (_timeInForceType == "Custom")
                {
                    TimeInForce = "GTD";

                    if (_timeInForceCustomTimeIncrement == "Seconds")
                        LimitGoodForSeconds = _timeInForceCustomTimeValue;

                    if (_timeInForceCustomTimeIncrement == "Minutes")
                        LimitGoodForSeconds = _timeInForceCustomTimeValue * 60;

                    if (_timeInForceCustomTimeIncrement == "Hours")
                        LimitGoodForSeconds = _timeInForceCustomTimeValue * 60 * 60;

                    if (_timeInForceCustomTimeIncrement == "Days")
                        LimitGoodForSeconds = _timeInForceCustomTimeValue * 60 * 60 * 24;
                }
                else
                {
                    TimeInForce = _timeInForceType.ToUpper();
                    LimitGoodForSeconds = 0;
                }
            }

            // The date part plus the time of day: a date three days ahead and a time of 15:45 give
            // that day at 15:45.
            if (_timeStopDate != null && _timeStopTime != null)
            {
                DateTime timeStopDate = ((DateTime)_timeStopDate).Date;
                TimeStop = timeStopDate.Add(((DateTime)_timeStopTime).TimeOfDay);
            }
            else
            {
                TimeStop = null;
            }

            // The chooser's selection is the account the order goes to.
            _orderAccount = _accountChooser.SelectedAccount;
        }

        /// <summary>
        /// Resets every field; dontResetSymbol keeps the symbol and the instrument.
        /// </summary>
        protected void ResetFields(bool dontResetSymbol = false)
        {
            if (!dontResetSymbol)
            {
                _symbol = "";
                _symbolLookup.SetSymbol(_symbol, true, false);
            }

            _timeStopControl.SetControlVisibility(false);
            _picTimeStopToolTipText = "Time Stop (not set)";
            _picBracketOrderToolTipText = "Bracket Order (not set)";
            UpdateToolTips();

            // Index 0 is "Shares" and "Market". The order type change is not guarded, so when the
            // index changes SelectedIndexChanged runs ComboOrderTypeSet.
            cboQuantityType.SelectedIndex = 0;
            cboOrderType.SelectedIndex = 0;
            txtQuantity.Text = "Quantity";

            if (cboOrderType.SelectedItem.ToString() == "Market")
                txtPrice.Text = "Market";
            else
                txtPrice.Text = "Price";

            txtStop.Text = "Stop";
            txtLimit.Text = "Limit";
            lblStatus.Text = "";

            if (!dontResetSymbol && _instrument != null)
            {
                _instrument.InstrumentDataReady -= Instrument_InstrumentDataReady;
                _instrument = null;
                SetBidAskLastPrices(_instrument);
            }

            _price = null;
            _stopPrice = null;
            _shares = 100;
            _sizeIsShares = true;
            _limitGoodForSeconds = 0;
            _timeInForce = null;
            _timeStop = null;
            _goodUntilTime = null;
            _rowData = null;
            _timeStopDate = null;
            _timeStopTime = null;
            _addStopLoss = false;
            _stopLossOrderType = "";
            _stopLossStopPrice = 0;
            _addTargetOrder = false;
            _targetOrderType = "";
            _targetOrderPrice = 0;
        }

        /// <summary>
        /// Called from the constructor, after each send and on a symbol change with false, and from
        /// the Reset Fields menu with true. resetSymbol also drops the instrument and zeroes the
        /// quotes.
        /// </summary>
        private void SetOrderFieldsToDefaults(bool resetSymbol, bool dontSetOrderType = false)
        {
            if (resetSymbol)
            {
                _symbol = "";
                _symbolLookup.SetSymbol(_symbol, true, false);
            }

            if (resetSymbol && _instrument != null)
            {
                _instrument.InstrumentDataReady -= Instrument_InstrumentDataReady;
                _instrument = null;
                SetBidAskLastPrices(_instrument);
            }

            // Quantity units are chosen by the configured name.
            if (!string.IsNullOrEmpty(GuiEnvironment.OEPDefaultOrderQuantityUnits))
                cboQuantityType.SelectedIndex = cboQuantityType.Items.IndexOf(GuiEnvironment.OEPDefaultOrderQuantityUnits);
            else
                cboQuantityType.SelectedIndex = 0;

            // dontSetOrderType keeps the quantity and the order type; the side, time in force,
            // time stop and brackets still reset.
            if (!dontSetOrderType)
            {
                if (GuiEnvironment.OEPDefaultOrderQuantity > 0)
                    txtQuantity.Text = GuiEnvironment.OEPDefaultOrderQuantity.ToString("N0");
                else
                    txtQuantity.Text = "Quantity";
            }

            // The setting writes "Stop Limit" where the combo item says "Stp Lmt". The guard makes
            // SetOrderMode below apply the type once.
            if (!dontSetOrderType && !string.IsNullOrEmpty(GuiEnvironment.OEPDefaultOrderType))
            {
                _settingOrderType = true;
                cboOrderType.SelectedIndex = cboOrderType.Items.IndexOf(GuiEnvironment.OEPDefaultOrderType.Replace("Stop Limit", "Stp Lmt"));
                _settingOrderType = false;
            }

            // Side from the setting; any other value gives None. SetOrderMode also applies the
            // order type.
            switch (GuiEnvironment.OEPDefaultOrderSide)
            {
                case "Buy":
                    SetOrderMode(OrderMode.Buy);
                    break;
                case "Sell":
                    SetOrderMode(OrderMode.Sell);
                    break;
                default:
                    SetOrderMode(OrderMode.None);
                    break;
            }

            // Bracket defaults are computed last so they see the final side, type and price text.
            SetTimeInForceFieldsToDefaults();
            SetTimeStopFieldsToDefaults();

            _isBracketOrderFieldsLocked = false;
            SetBracketOrderFieldsToDefault();

            // The order values are cleared; the quantity box and _shares are left as they are.
            _price = null;
            _stopPrice = null;
            _limitGoodForSeconds = 0;
            _timeInForce = null;
            _timeStop = null;
            _goodUntilTime = null;
            _rowData = null;
        }

        /// <summary>
        /// Takes the GuiEnvironment defaults and overrides whatever LoadOrderEntrySettings loaded.
        /// The type is added to the combo list when missing.
        /// </summary>
        private void SetTimeInForceFieldsToDefaults()
        {
            _timeInForceType = GuiEnvironment.OEPDefaultTIFSetting;
            _timeInForceCustomTimeValue = GuiEnvironment.OEPDefaultTIFCustomValue;
            _timeInForceCustomTimeIncrement = GuiEnvironment.OEPDefaultTIFCustomIncrement;
            _timeInForceFillPrePostMarket = GuiEnvironment.OEPTIFFillAfterHours;

            if (cboTimeInForce.Items.IndexOf(_timeInForceType) < 0)
                cboTimeInForce.Items.Add(_timeInForceType);

            cboTimeInForce.Text = _timeInForceType;
            SetTimeInForceTooltip();
        }

        /// <summary>
        /// With 0 default minutes the time stop is off.
        /// </summary>
        private void SetTimeStopFieldsToDefaults()
        {
            if (GuiEnvironment.OEPDefaultTimeStopMinutes > 0)
            {
                DateTime marketOpen = GuiEnvironment.GetMarketOpenLocalTime(null);
                DateTime marketClose = GuiEnvironment.GetMarketCloseLocalTime(null);

                // After Open with 15 minutes and an open of 9:30 gives 9:45; Before Close with 15
                // minutes and a close of 16:00 gives 15:45.
                if (GuiEnvironment.OEPDefaultTimeStopSetting == "After Open")
                    _timeStopTime = marketOpen.AddMinutes(GuiEnvironment.OEPDefaultTimeStopMinutes);
                else if (GuiEnvironment.OEPDefaultTimeStopSetting == "Before Close")
                    _timeStopTime = marketClose.AddMinutes(GuiEnvironment.OEPDefaultTimeStopMinutes * -1);

                // The date is today plus the default days, or today when there are none.
                if (GuiEnvironment.OEPDefaultTimeStopDays > 0)
                    _timeStopDate = DateTime.Now.Date.AddDays(GuiEnvironment.OEPDefaultTimeStopDays);
                else
                    _timeStopDate = DateTime.Now.Date;

                _timeStopControl.SetControlVisibility(true);

                _picTimeStopToolTipText = "Time Stop Date: " + ((DateTime)_timeStopDate).ToString("d") +
                        ", Time: " + ((DateTime)_timeStopTime).ToString("t");
            }
            else
            {
                _timeStopDate = null;
                _timeStopTime = null;
                _timeStopControl.SetControlVisibility(false);
                _picTimeStopToolTipText = "Time Stop (not set)";
            }

            UpdateToolTips();
            SetTimeStopImage();
        }

        /// <summary>
        /// The icon shows the side only when both date and time are set; otherwise it stays
        /// neutral.
        /// </summary>
        private void SetTimeStopImage()
        {
            if (_timeStopDate != null && _timeStopTime != null)
            {
                if (_orderMode == OrderEntryControl.OrderMode.Buy)
                    picTimeStop.Image = Properties.Resources.TimeStopBuy;
                else if (_orderMode == OrderEntryControl.OrderMode.Sell)
                    picTimeStop.Image = Properties.Resources.TimeStopSell;
                else
                    picTimeStop.Image = Properties.Resources.TimeStopNeutral;
            }
            else
            {
                picTimeStop.Image = Properties.Resources.TimeStopNeutral;
            }
        }

        /// <summary>
        /// Locked prices are left alone. Both legs take their price from the last trade for Market
        /// orders with an instrument, otherwise from txtPrice when it parses; placeholder text
        /// gives no price and a leg price of 0.
        /// </summary>
        public void SetBracketOrderFieldsToDefault()
        {
            if (_isBracketOrderFieldsLocked)
                return;

            if (GuiEnvironment.OEPStopLoss)
            {
                _addStopLoss = true;
                _stopLossOrderType = "Stop Price";

                decimal price;
                bool hasPrice = false;

                // Each leg needs a price above 0 and a non-zero default value; otherwise its price
                // is 0.
                if (_tradeType == TradeType.Market && _instrument != null)
                {
                    price = _instrument.Last;
                    hasPrice = true;
                }
                else if (decimal.TryParse(txtPrice.Text, out price))
                {
                    hasPrice = true;
                }

                if (price > 0 && hasPrice)
                {
                    if (GuiEnvironment.OEPDefaultStopLossValue != 0)
                    {
                        if (_orderMode == OrderEntryControl.OrderMode.Buy)
                        {
                            // Type "$" is an absolute offset; any other type is a percentage. A
                            // buy at 20.00 gives a stop of 19.00 with 5 percent and 19.50 with "$"
                            // 0.50. A sell at 20.00 with 5 percent gives 21.00. No side gives 0.
                            if (GuiEnvironment.OEPDefaultStopLossType == "$")
                                _stopLossStopPrice = price - GuiEnvironment.OEPDefaultStopLossValue;
                            else
                                _stopLossStopPrice = Math.Round(price - price * (GuiEnvironment.OEPDefaultStopLossValue / 100M), 2);
                        }
                        else if (_orderMode == OrderEntryControl.OrderMode.Sell)
                        {
                            if (GuiEnvironment.OEPDefaultStopLossType == "$")
                                _stopLossStopPrice = price + GuiEnvironment.OEPDefaultStopLossValue;
                            else
                                _stopLossStopPrice = Math.Round(price + price * (GuiEnvironment.OEPDefaultStopLossValue / 100M), 2);
                        }
                        else
                        {
                            _stopLossStopPrice = 0;
                        }

                        // Clamped at 0, so a buy at 3.00 with a "$" 5 offset gives 0, not -2.
                        _stopLossStopPrice = Math.Max(_stopLossStopPrice, 0);
                    }
                    else
                    {
                        _stopLossStopPrice = 0;
                    }
                }
                else
                {
                    _stopLossStopPrice = 0;
                }
            }
            else
            {
                _addStopLoss = false;
                _stopLossOrderType = "";
                _stopLossStopPrice = 0;
            }

            // The target mirrors the stop.
            if (GuiEnvironment.OEPProfitTarget)
            {
                _addTargetOrder = true;
                _targetOrderType = "Limit";

                decimal price;
                bool hasPrice = false;

                if (_tradeType == TradeType.Market && _instrument != null)
                {
                    price = _instrument.Last;
                    hasPrice = true;
                }
                else if (decimal.TryParse(txtPrice.Text, out price))
                {
                    hasPrice = true;
                }

                if (price > 0 && hasPrice)
                {
                    if (GuiEnvironment.OEPDefaultProfitTargetValue != 0)
                    {
                        // A buy at 20.00 with 5 percent gives a target of 21.00; a sell gives
                        // 19.00.
                        if (_orderMode == OrderEntryControl.OrderMode.Buy)
                        {
                            if (GuiEnvironment.OEPDefaultProfitTargetType == "$")
                                _targetOrderPrice = price + GuiEnvironment.OEPDefaultProfitTargetValue;
                            else
                                _targetOrderPrice = Math.Round(price + price * (GuiEnvironment.OEPDefaultProfitTargetValue / 100M), 2);
                        }
                        else if (_orderMode == OrderEntryControl.OrderMode.Sell)
                        {
                            if (GuiEnvironment.OEPDefaultProfitTargetType == "$")
                                _targetOrderPrice = price - GuiEnvironment.OEPDefaultProfitTargetValue;
                            else
                                _targetOrderPrice = Math.Round(price - price * (GuiEnvironment.OEPDefaultProfitTargetValue / 100M), 2);
                        }
                        else
                        {
                            _targetOrderPrice = 0;
                        }

                        _targetOrderPrice = Math.Max(_targetOrderPrice, 0);
                    }
                    else
                    {
                        _targetOrderPrice = 0;
                    }
                }
                else
                {
                    _targetOrderPrice = 0;
                }
            }
            else
            {
                _addTargetOrder = false;
                _targetOrderType = "";
                _targetOrderPrice = 0;
            }

            // The tooltip and the icon are refreshed so both show the result.
            SetBracketOrderTooltip();
            SetBracketOrderImage();
        }

        /// <summary>
        /// One icon for each combination of enabled legs.
        /// </summary>
        private void SetBracketOrderImage()
        {
            if (_addStopLoss && _addTargetOrder)
                picBracketOrder.Image = Properties.Resources.BracketOrderFull;
            else if (_addStopLoss)
                picBracketOrder.Image = Properties.Resources.BracketOrderStop;
            else if (_addTargetOrder)
                picBracketOrder.Image = Properties.Resources.BracketOrderTarget;
            else
                picBracketOrder.Image = Properties.Resources.BracketOrder;
        }

        /// <summary>
        /// The combo's own change passes fromControl, so SetSizeMode does not set the index again.
        /// </summary>
        private void cboQuantityType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboQuantityType.SelectedItem.ToString() == "Shares")
                SetSizeMode(true, true);
            else
                SetSizeMode(false, true);

            SetSendButtonColor();
            UpdateLabelStatus();
        }

        /// <summary>
        /// Executions for the current symbol and side rewrite the status line as BOUGHT or SOLD at
        /// the execution price.
        /// </summary>
        public void UpdatedExecution(TradeExecution tradeExecution)
        {
            string symbol = tradeExecution.Symbol;
            decimal price = (decimal)tradeExecution.Price;
            decimal stopPrice = (decimal)tradeExecution.StopPrice;
            decimal shares = tradeExecution.Shares;
            bool buy = tradeExecution.IsBuy;

            // The update is skipped when there is no symbol, or when either the symbol or the
            // side differs.
            if (_symbol == "" || (_symbol != symbol || Buy != buy))
                return;

            string prefix = "BOUGHT ";

            if (!buy)
            {
                prefix = "SOLD ";
            }

            LabelStatus(prefix, shares, price, stopPrice);
        }

        /// <summary>
        /// Text changes in these boxes only refresh the Send colour.
        /// </summary>
        private void txtPrice_TextChanged(object sender, EventArgs e)
        {
            SetSendButtonColor();
        }

        private void txtAccount_TextChanged(object sender, EventArgs e)
        {
            SetSendButtonColor();
        }

        private void txtStop_TextChanged(object sender, EventArgs e)
        {
            SetSendButtonColor();
        }

        private void txtLimit_TextChanged(object sender, EventArgs e)
        {
            SetSendButtonColor();
        }

        /// <summary>
        /// Symbol linking from another window: stores the symbol and row, then takes the same path
        /// as a symbol typed into the lookup box.
        /// </summary>
        public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow)
        {
            _symbol = symbol;
            RowData = rowData;
            DoSymbolLookupEntered(_symbol);
        }

        public string CurrentSymbol()
        {
            return _symbol;
        }

        public string LinkChannel
        {
            get { return _linkChannel; }
            set { _linkChannel = value; }
        }

        public bool LinkEnabled
        {
            get { return _linkEnabled; }
            set { _linkEnabled = value; }
        }

        /// <summary>
        /// Each bracket leg is reported as price-based when enabled and as none otherwise; both
        /// filters are fixed to "Price".
        /// </summary>
        public TradeStopLossType StopLossTradeStopLossType
        {
            get
            {
                if (_addStopLoss)
                    return TradeStopLossType.Price;

                return TradeStopLossType.None;
            }
        }

        public decimal StopLossStopPrice
        {
            get { return _stopLossStopPrice; }
        }

        public string StopLossFilter
        {
            get { return "Price"; }
        }

        public TradeStopLossType TargetOrderTradeStopLossType
        {
            get
            {
                if (_addTargetOrder)
                    return TradeStopLossType.Price;

                return TradeStopLossType.None;
            }
        }

        public decimal TargetOrderPrice
        {
            get { return _targetOrderPrice; }
        }

        public string TargetOrderFilter
        {
            get { return "Price"; }
        }

        private void OrderEntryControl_MouseEnter(object sender, EventArgs e)
        {
            PauseSurfing();
        }

        private void OrderEntryControl_MouseLeave(object sender, EventArgs e)
        {
            UnPauseSurfing();
        }

        /// <summary>
        /// Surfing pauses while the pointer is over the control and resumes when it leaves. Both
        /// steps are skipped while a chooser menu is open, so opening one leaves surfing as it was.
        /// </summary>
        private void PauseSurfing()
        {
            SurfManager surfManager = SurfManager.Instance();

            if (surfManager != null && !ContextMenuIsVisible() && surfManager.IsRunning)
                surfManager.Stop(true);
        }

        private void UnPauseSurfing()
        {
            SurfManager surfManager = SurfManager.Instance();

            if (surfManager != null && !ContextMenuIsVisible() && surfManager.Paused)
                surfManager.Start(false);
        }

        /// <summary>
        /// True when any of the four choosers has its menu showing.
        /// </summary>
        private bool ContextMenuIsVisible()
        {
            return _priceChooser.ContextMenuIsVisible || _stopPriceChooser.ContextMenuIsVisible || _sharesChooser.ContextMenuIsVisible || _accountChooser.ContextMenuIsVisible;
        }

        /// <summary>
        /// Only children in Controls at the time of the call get the handlers.
        /// </summary>
        private void ApplyMouseEvents()
        {
            this.MouseLeave += OrderEntryControl_MouseLeave;
            this.MouseEnter += OrderEntryControl_MouseEnter;

            foreach (Control control in this.Controls)
            {
                control.MouseEnter += OrderEntryControl_MouseEnter;
                control.MouseLeave += OrderEntryControl_MouseLeave;
            }
        }

        /// <summary>
        /// The menu reset also clears the symbol and the instrument.
        /// </summary>
        private void resetFieldsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetOrderFieldsToDefaults(true);
        }

        /// <summary>
        /// The saved custom value is text; a failed parse gives 0, which ShowTimeInForcePopup
        /// treats as unset.
        /// </summary>
        private void LoadOrderEntrySettings()
        {
            _timeInForceType = _orderEntrySettings.TimeInForceType;

            int customTimeValue = 0;
            int.TryParse(_orderEntrySettings.TimeInForceCustomTimeValue, out customTimeValue);
            _timeInForceCustomTimeValue = customTimeValue;

            _timeInForceCustomTimeIncrement = _orderEntrySettings.TimeInForceCustomTimeIncrement;
            _timeInForceFillPrePostMarket = _orderEntrySettings.TimeInForceFillPrePostMarket;

            if (cboTimeInForce.Items.IndexOf(_timeInForceType) < 0)
                cboTimeInForce.Items.Add(_timeInForceType);

            cboTimeInForce.Text = _timeInForceType;
            SetTimeInForceTooltip();
        }

        /// <summary>
        /// Example: "Time In Force Type: Custom 5 Minutes, Fill Pre/Post Market". Tooltips are
        /// rebuilt only when the text changes.
        /// </summary>
        private void SetTimeInForceTooltip()
        {
            string toolTipText = "Time In Force Type: " + _timeInForceType +
                (_timeInForceType == "Custom" ? string.Format(" {0} {1}", _timeInForceCustomTimeValue, _timeInForceCustomTimeIncrement) : "") +
                (_timeInForceFillPrePostMarket ? ", Fill Pre/Post Market" : "");

            if (toolTipText != _cboTimeInForceToolTipText)
            {
                _cboTimeInForceToolTipText = toolTipText;
                UpdateToolTips();
            }
        }

        /// <summary>
        /// RemoveAll drops every tooltip, so all three are set again from their fields.
        /// </summary>
        private void UpdateToolTips()
        {
            toolTip1.RemoveAll();
            toolTip1.SetToolTip(picTimeStop, _picTimeStopToolTipText);
            toolTip1.SetToolTip(picBracketOrder, _picBracketOrderToolTipText);
            toolTip1.SetToolTip(cboTimeInForce, _cboTimeInForceToolTipText);
        }

        private void txtQuantity_Click(object sender, EventArgs e)
        {
        }

        private void txtStop_Click(object sender, EventArgs e)
        {
        }

        private void txtLimit_Click(object sender, EventArgs e)
        {
        }

        private void txtPrice_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hovering syncs the spinner, so a wheel turn starts from the typed value.
        /// </summary>
        private void txtQuantity_MouseEnter(object sender, EventArgs e)
        {
            SetQuantityNumValue();
        }

        private void txtStop_MouseEnter(object sender, EventArgs e)
        {
            SetStopNumValue();
        }

        private void txtPrice_MouseEnter(object sender, EventArgs e)
        {
            SetPriceNumValue();
        }

        private void txtLimit_MouseEnter(object sender, EventArgs e)
        {
            SetLimitNumValue();
        }

        /// <summary>
        /// When the parent form is a WindowDocumentDock, the form above it owns the options window,
        /// opened at its order settings.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form parentForm = this.ParentForm;

            if (parentForm is WindowDocumentDock)
                parentForm = parentForm.ParentForm;

            GuiEnvironment.ShowOptionsForm.Invoke(parentForm, "Brokerage+", "Orders");
        }

        private void debugToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Labels follow the new font. Spinners stay 17 px wide so only their arrows show beside
        /// the boxes.
        /// </summary>
        private void OrderEntryControl_FontChanged(object sender, EventArgs e)
        {
            foreach (Control control in this.Controls)
            {
                Label label = control as Label;

                if (label != null)
                    label.Font = this.Font;

                NumericUpDown numericUpDown = control as NumericUpDown;

                if (numericUpDown != null)
                    numericUpDown.Width = 17;
            }

            // The first font change puts the original font back on the symbol box; later changes
            // skip this, because the flag is cleared for good.
            if (_originalFont != this.Font && _resetToOriginalFont)
                _symbolLookup.Font = _originalFont;

            _resetToOriginalFont = false;
            _symbolLookup.TextBoxFont = this.Font;
            _symbolLookup.Size = new Size(_symbolLookup.TextBoxWidth, _symbolLookup.TextBoxHeight);

            // A font size seen before gets its stored size back; a new one records the current
            // size. UpdateDesiredWidth then sets the width from the Send button.
            if (_controlSizes.ContainsKey(this.Font.Size))
            {
                Size size;

                if (_controlSizes.TryGetValue(this.Font.Size, out size))
                    this.Size = size;
            }
            else
            {
                _controlSizes.Add(this.Font.Size, this.Size);
            }

            UpdateDesiredWidth();
        }

        /// <summary>
        /// A step of 1 share when no increment is configured.
        /// </summary>
        public void SetQuantityIncrement()
        {
            if (GuiEnvironment.OEPOrderIncrementShares > 0)
                numQuantity.Increment = GuiEnvironment.OEPOrderIncrementShares;
            else
                numQuantity.Increment = 1;
        }

        /// <summary>
        /// Whole shares the dollars buy at the last price, rounded down: 500 at 33.00 gives 15.
        /// Without an instrument or a last price it returns null.
        /// </summary>
        public static decimal? CalculateSharesFromQuantity(Instrument instrument, int dollars)
        {
            if (instrument == null || instrument.Last == 0)
                return null;

            if (dollars != 1)
                return Math.Floor(dollars / instrument.Last);

            return null;
        }

        /// <summary>
        /// Signature shared by the listener event and Listener_CompanyNameReceived.
        /// </summary>
        private delegate void CompanyNameReceivedHandler(string symbol, string companyName, DateTime? start, DateTime? end);

        /// <summary>
        /// Top-list listener that only uses row data; disconnect and metadata calls are ignored.
        /// </summary>
        private class CompanyNameRequest : TopListRequest.Listener
        {
            public event CompanyNameReceivedHandler CompanyNameReceived;
            public string Symbol { get; set; }

            public CompanyNameRequest(string symbol)
            {
                Symbol = symbol;
            }

            public void OnDisconnect(TopListRequest.Token token) {}

            public void OnMetaData(TopListRequest.Token token) {}

            /// <summary>
            /// Takes the company name from the first row and raises the event only when it is
            /// non-empty, passing start and end through.
            /// </summary>
            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                if (rows.Count > 0)
                {
                    var companyName = CommonAlertFields.GetCompanyName(rows[0], "");
                    if (!String.IsNullOrEmpty(companyName))
                    {
                        if (CompanyNameReceived != null)
                            CompanyNameReceived(Symbol, companyName, start, end);
                    }
                }
            }
        }
    }
}
