/*
 * Implements an order-entry window: the user fills in symbol, side, trade type, shares, prices, an
 * optional good-after time, account, strategy and OCA group, and Submit hands them to the chosen
 * account's broker through SubmitOrder. The host feeds the pick lists through the setter-only
 * Accounts, Strategies and OcaGroups properties and may set Instruments and Positions for the
 * price check and strategy lookup. Strategies is rebuilt into an ordered list with the two
 * discretionary entries (Id "1" and "-1") first. Editing the symbol or changing the side reselects
 * the strategy from that list, and Gen Signal raises TradeStrategySignalInitiated instead of
 * submitting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using System.Xml;

namespace EvvoTia
{
    public partial class TradeEntry : Form, ISaveLayout, IFont, ICultureListener
    {
        #region "Public Properties"



        #region "Exposed Properties"
        /// <summary>
        /// Key shared by the icon cache, SaveLayout and the restore rule in RegisterLayout; the
        /// saved layout and the restore rule must use the same value for the window to come back.
        /// </summary>
        private static readonly String FORM_TYPE = "TRADE_ENTRY";
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);
        WindowIconCache CyleNia.TIProGUI.ISaveLayout.WindowIconCache { get { return WindowIconCache; } }

        /// <summary>
        /// Binds without a ValueMember, so the combo's SelectedValue is the Account object itself,
        /// which is what buttonSubmit_Click casts it back to.
        /// </summary>
        public BindingList<Account> Accounts
        {
            set
            {
                comboBoxAccount.DataSource = value;
            }
        }
        /// <summary>
        /// Order matters: the list is stored before GetAndSortStrategyList reads it. After that,
        /// every ListChanged on it rebuilds the combo's contents.
        /// </summary>
        public BindingList<TradingStrategy> Strategies
        {
            set
            {
                _strategies = value;
                GetAndSortStrategyList();
                _strategies.ListChanged += value_ListChanged;
                AdjustStrategyDropDownWidth();
            }
        }

        /// <summary>
        /// Rebuilds _strategyList and rebinds the combo, so the current selection is replaced.
        /// Example: strategies {Id "5" Zeta, Id "1", Id "-1", Id "3" Alpha} become [Id "1", Id
        /// "-1", Alpha, Zeta]. Only the first strategy with Id "1" and the first with Id "-1" are
        /// kept; further ones with those Ids are dropped by the filter in the loop.
        /// </summary>
        private void GetAndSortStrategyList()
        {
            _strategyList = new List<TradingStrategy>();

            // Add in the two discretionary strategies to the top of the list.
            IEnumerable<TradingStrategy> sl = _strategies.ToList().Where(x => x.Id == "1");
            if (sl.Count() > 0)
            {
                _manualLong = sl.First();
                _strategyList.Add(_manualLong);
            }

            // The same strategy object is cached in _manualShort so SetDiscretionaryStrategy can
            // find its index later.
            sl = _strategies.ToList().Where(x => x.Id == "-1");
            if (sl.Count() > 0)
            {
                _manualShort = sl.First();
                _strategyList.Add(_manualShort);
            }

            foreach (var s in _strategies.ToList().OrderBy(x => x.Name))
            {
                if (s.Id != "1" && s.Id != "-1")
                {
                    _strategyList.Add(s);
                }
            }


            comboBoxStrategy.DataSource = _strategyList;
            AdjustStrategyDropDownWidth();
        }

        /// <summary>
        /// Keeps the drop-down in step with additions, removals and edits in the bound strategy
        /// list.
        /// </summary>
        private void value_ListChanged(object sender, ListChangedEventArgs e)
        {
            AdjustStrategyDropDownWidth();
            GetAndSortStrategyList();
        }

        /// <summary>
        /// The closed combo gets a fixed width from a sample label plus 20 pixels; only the opened
        /// list grows to the widest strategy name. With no strategies, or only empty names,
        /// maxWidth stays 0 and the DropDownWidth is left as it was.
        /// </summary>
        private void AdjustStrategyDropDownWidth()
        {
            comboBoxStrategy.Width = TextRenderer.MeasureText("Discretionary Short", comboBoxStrategy.Font).Width + 20;
            int maxWidth = 0;
            foreach (TradingStrategy strategy in _strategies)
            {
                int w = TextRenderer.MeasureText(strategy.Name, comboBoxStrategy.Font).Width;
                if (w > maxWidth)
                {
                    maxWidth = w;
                }
            }

            if (maxWidth > 0)
            {
                comboBoxStrategy.DropDownWidth = maxWidth;
            }
        }
        public String Symbol
        {
            get
            {
                return textBoxSymbol.Text;
            }
            set
            {
                textBoxSymbol.Text = value;
            }
        }
        public Decimal Shares
        {
            get
            {
                return numericUpDownShares.Value;
            }
            set
            {
                numericUpDownShares.Value = value;
            }
        }
        /// <summary>
        /// Reads and writes the combo's text; setting it selects the matching item and so raises
        /// SelectedIndexChanged, which reselects the strategy.
        /// </summary>
        public Boolean Buy
        {
            get
            {
                return comboBoxBuySell.Text == "Buy";
            }
            set
            {
                if (value)
                {
                    comboBoxBuySell.Text = "Buy";
                }
                else
                {
                    comboBoxBuySell.Text = "Sell";
                }
            }
        }

        /// <summary>
        /// Optional; when null, buttonSubmit_Click skips the immediate-execution check.
        /// </summary>
        public BindingList<Instrument> Instruments { get; set; }
        /// <summary>
        /// Optional; when null, the strategy always falls back to the discretionary long or short
        /// entry.
        /// </summary>
        public BindingList<Position> Positions { get; set; }

        public BindingList<OcaGroup> OcaGroups { set { comboBoxOcaGroup.DataSource = value; } }
        #endregion
        #region "Private Data Members"
        /// <summary>
        /// Display text to TradeType; its keys are what the trade-type combo shows, and the values
        /// are what SelectedValue returns.
        /// </summary>
        private Dictionary<String, TradeType> _tradeTypes = new Dictionary<string, TradeType>();

        private TradingStrategy _manualLong;
        private TradingStrategy _manualShort;
        private bool _pinned;

        private BindingList<TradingStrategy> _strategies = new BindingList<TradingStrategy>();
        private List<TradingStrategy> _strategyList = new List<TradingStrategy>();
        #endregion
        #region "Constructors"
        /// <summary>
        /// The controls exist only after InitializeComponent, so every control setup below must
        /// follow it. Setting the symbol and the Buy side here raises the change handlers before
        /// any strategies are bound, so their reselection finds nothing to select.
        /// </summary>
        public TradeEntry(String symbol = "")
        {
            // Define the trade types and add to to the combobox
            _tradeTypes.Add("Market", TradeType.Market);
            _tradeTypes.Add("Limit", TradeType.Limit);
            _tradeTypes.Add("Stop", TradeType.Stop);
            _tradeTypes.Add("Trailing Stop", TradeType.TrailingStop);

            InitializeComponent();

            // Set the symbol
            textBoxSymbol.Text = symbol;

            // Setup the TradeType ComboBox
            comboBoxTradeType.DataSource = new BindingSource(_tradeTypes, null);
            comboBoxTradeType.DisplayMember = "Key";
            comboBoxTradeType.ValueMember = "Value";
            // Sized to the longest trade-type label plus 20 pixels.
            comboBoxTradeType.Width = TextRenderer.MeasureText("Trailing Stop", comboBoxBuySell.Font).Width + 20;

            // Setup the Trade side combo box
            comboBoxBuySell.Items.Add("Buy");
            comboBoxBuySell.Items.Add("Sell");
            comboBoxBuySell.Text = "Buy";
            comboBoxBuySell.Width = TextRenderer.MeasureText("Sell", comboBoxBuySell.Font).Width + 20;

            // Setup the strategy drop down width
            comboBoxStrategy.Width = TextRenderer.MeasureText("All Strategies", comboBoxStrategy.Font).Width + 20;


            WindowIconCache.SetIcon(this);
            selectTheFont();
        }
        #endregion
        #region "Events"
        #region "Event Handlers"
        public void CultureChanged()
        { }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
        }
        /// <summary>
        /// SelectedValue is the dictionary value because of ValueMember "Value". Market and
        /// Trailing Stop leave both price fields disabled; each price field is enabled only for its
        /// own type.
        /// </summary>
        private void comboBoxTradeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Limit is disabled unless trade type is Limit
            TradeType t = comboBoxTradeType.SelectedValue as TradeType;
            numericUpDownLimitPrice.Enabled = (t == TradeType.Limit);

            // Stop is disabled unless trade type is Stop
            numericUpDownStopPrice.Enabled = (t == TradeType.Stop);
        }

        private void checkBoxGat_CheckedChanged(object sender, EventArgs e)
        {
            // Date and time pickers disabled until GAT is checked
            dateTimePickerGatDate.Enabled = checkBoxGat.Checked;
            dateTimePickerGatTime.Enabled = checkBoxGat.Checked;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Submission is silently skipped when no account is selected. The int cast is bounded by
        /// the shares control's maximum of 1,000,000. Both prices are passed whatever the trade
        /// type, so a disabled field still sends its last value.
        /// </summary>
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            Account a = comboBoxAccount.SelectedValue as Account;
            if (a == null)
            {
                return;
            }
            TradeType t = comboBoxTradeType.SelectedValue as TradeType;
            bool b = comboBoxBuySell.Text == "Buy";
            int q = (int)numericUpDownShares.Value;
            TradingStrategy strategy = comboBoxStrategy.SelectedValue as TradingStrategy;

            DateTime? gat = null;
            OcaGroup oca = null;

            // The combo accepts typed text, so any non-empty entry, chosen or typed, becomes a new
            // OcaGroup built from that text.
            if (comboBoxOcaGroup.Text != "")
            {
                oca = new OcaGroup(comboBoxOcaGroup.Text);
            }

            // Takes the date from one picker and the time of day from the other; milliseconds are
            // dropped.
            if (checkBoxGat.Checked)
            {
                // Create the new GAT
                gat = new DateTime(
                        dateTimePickerGatDate.Value.Year,
                        dateTimePickerGatDate.Value.Month,
                        dateTimePickerGatDate.Value.Day,
                        dateTimePickerGatTime.Value.Hour,
                        dateTimePickerGatTime.Value.Minute,
                        dateTimePickerGatTime.Value.Second
                    );
            }
            // Only Stop and Limit orders are checked. The check needs an instrument whose Symbol
            // equals the entered text exactly; without one the order goes through unchecked.
            if (t == TradeType.Stop || t == TradeType.Limit)
            {
                // Give them a way out in case they accidentially submit a trade that will fire immediately.
                if (Instruments != null)
                {
                    if (Instruments.ToList().Where(x => x.Symbol != null && x.Symbol == textBoxSymbol.Text).Count() > 0)
                    {
                        Instrument instr = Instruments.ToList().Where(x => x.Symbol == textBoxSymbol.Text).First();
                        if (TradeWillExecuteImmediately(instr, t, b, numericUpDownLimitPrice.Value, numericUpDownStopPrice.Value))
                        {
                            if (MessageBox.Show("It seems that this trade will execute immediately.  Are you sure this is correct?  Click OK to submit, or Cancel to cancel.", "Trade will execute immediately", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Picking either discretionary entry records the symbol and the server time on that
            // strategy object before the order is sent.
            if (strategy != null)
            {
                if (strategy.Id == "1" || strategy.Id == "-1")
                {
                    strategy.LastSymbol = textBoxSymbol.Text;
                    strategy.LastSignalTime = ServerFormats.Now;
                }
            }

            a.Broker.SubmitOrder(a, textBoxSymbol.Text, b, t, q, limitPrice: numericUpDownLimitPrice.Value, stopPrice: numericUpDownStopPrice.Value, strategy: strategy, goodAfterTime: gat, ocaGroup: oca);
        }

        private void ResetStrategy()
        {
            comboBoxStrategy.SelectedIndex = _strategyList.IndexOf(_manualLong);
        }

        /// <summary>
        /// Determines whether or not a trade submission will execute immediately or not.
        /// </summary>
        private bool TradeWillExecuteImmediately(Instrument instrument, TradeType tradeType, bool buy, decimal? limitPrice, decimal? stopPrice)
        {
            // A last price of 0 is treated as unknown, so no warning is given.
            if (instrument.Last == 0)
            {
                return false;
            }
            // Example: a buy limit at 10.00 with last 9.50 returns true because 9.50 < 10.00; a
            // buy stop at 10.00 with last 10.50 returns true because 10.50 > 10.00. An equal price
            // returns false for every case.
            if (buy)
            {
                if (tradeType == TradeType.Stop)
                {
                    if (stopPrice.HasValue && instrument.Last > stopPrice.Value)
                    {
                        return true;
                    }
                }

                if (tradeType == TradeType.Limit)
                {
                    if (limitPrice.HasValue && instrument.Last < limitPrice.Value)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (tradeType == TradeType.Stop)
                {
                    if (stopPrice.HasValue && instrument.Last < stopPrice.Value)
                    {
                        return true;
                    }
                }

                if (tradeType == TradeType.Limit)
                {
                    if (limitPrice.HasValue && instrument.Last > limitPrice.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
        #region "Register Layout"
        /// <summary>
        /// Adds a restore rule for TRADE_ENTRY windows; a saved window is recreated empty (no
        /// symbol) only when its saved CONNECTION names a connection master that can be found.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE,
            delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
            {
                IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION"));
                if (null != connectionMaster)
                {
                    XmlNode form = XmlHelper.Node(description, "CONTROL");
                    TradeEntry d = new TradeEntry();
                    d.StartPosition = FormStartPosition.CenterParent;
                    LayoutManager.RestoreBase(description, d, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                }
            });
        }

        public Boolean Pinned
        {
            get
            {
                return _pinned;
            }
            set
            {
                _pinned = value;
            }
        }

        /// <summary>
        /// Writes the base layout under FORM_TYPE, the key the restore rule in RegisterLayout is
        /// registered under.
        /// </summary>
        public void SaveLayout(XmlNode destination)
        {
            LayoutManager.SaveBase(destination, this, FORM_TYPE);
        }
        #endregion

        /// <summary>
        /// Raises no event when the symbol is empty or nothing is subscribed. The row carries
        /// SYMBOL and MANUALLY_INITIATED "1", and the selected strategy is passed as is, null when
        /// nothing is selected.
        /// </summary>
        private void buttonGenerateSignal_Click(object sender, EventArgs e)
        {
            if (textBoxSymbol.Text != "")
            {
                RowData signal = new RowData();
                signal.Data.Add("SYMBOL", textBoxSymbol.Text);
                signal.Data.Add("MANUALLY_INITIATED", "1");
                if (TradeStrategySignalInitiated != null)
                {
                    TradingStrategy strat = comboBoxStrategy.SelectedValue as TradingStrategy;
                    TradeStrategySignalInitiated(signal, strat);
                }
            }
        }

        private void comboBoxBuySell_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetStrategyBasedOnInput();
        }

        /// <summary>
        /// Picks the strategy of the first position in the symbol with non-zero shares. If that
        /// position has no strategy, the selection is left unchanged. If its strategy is not in
        /// _strategyList, IndexOf gives -1, which clears the selection.
        /// </summary>
        private void SetStrategyBasedOnInput()
        {
            if (textBoxSymbol.Text != "")
            {
                String symbol = textBoxSymbol.Text;
                if (Positions != null)
                {

                    IEnumerable<Position> posList = Positions.ToList().Where(x => x.Symbol == symbol && x.Shares != 0);
                    if (posList.Count() > 0)
                    {
                        Position p = posList.First();
                        if (p.Strategy != null)
                        {
                            // Set it to the correct strategy
                            comboBoxStrategy.SelectedIndex = _strategyList.IndexOf(p.Strategy);
                        }
                    }
                    else
                    {
                        SetDiscretionaryStrategy();
                    }
                }
                else
                {
                    SetDiscretionaryStrategy();
                }
            }
            else
            {
                SetDiscretionaryStrategy();
            }
        }

        /// <summary>
        /// Anything other than "Buy", including an empty side, selects the short entry. If the
        /// discretionary entry is missing, IndexOf returns -1 and the selection is cleared.
        /// </summary>
        private void SetDiscretionaryStrategy()
        {
            if (comboBoxBuySell.Text == "Buy")
            {
                comboBoxStrategy.SelectedIndex = _strategyList.IndexOf(_manualLong);
            }
            else
            {
                comboBoxStrategy.SelectedIndex = _strategyList.IndexOf(_manualShort);
            }
        }

        /// <summary>
        /// Runs on every keystroke, so the strategy follows the symbol as it is typed.
        /// </summary>
        private void textBoxSymbol_TextChanged(object sender, EventArgs e)
        {
            SetStrategyBasedOnInput();
        }
        #endregion
        public event TradeStrategySignalInitiatedHandler TradeStrategySignalInitiated;
        #endregion
    }
}
