/*
 * Attaches a dropdown chooser to a TextBox in an order entry form. Clicking the box opens a
 * ContextMenuStrip of prices, share sizes, accounts, time-in-force values or exit times, and
 * picking an entry writes it back into the box and calls UpdateLabelStatus on the owning
 * OrderEntry or OrderEntryControl. Each constructor picks one mode by setting the instrument,
 * account, TIF, time-exit or shares fields and wires the same MouseDown, LostFocus and menu
 * Opened/Closed handlers; ShowPopupMenu builds the menu for that mode, and item_Click dispatches
 * on the menu item subclass. For prices, a one-second timer polls a flag set by the instrument's
 * InstrumentDataReady event and opens the menu once quotes exist. The _popupShown flag and the
 * Closed handler let a click on the box close an auto-closing menu without reopening it, and
 * opening the menu can stop SurfManager while pauseSurfing is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;

namespace EvvoTia
{
    /// <summary>
    /// Derives from Control, yet all its visible behavior goes through the supplied TextBox and its
    /// own ContextMenuStrip; the control itself is only the target passed to
    /// MiscHelper.InvokeIfRequired.
    /// </summary>
    public class PopupChooser : Control
    {
        /// <summary>
        /// The box every mode reads from and writes to; item_Click writes through each item's
        /// TextBox property, which ShowPopupMenu sets to this same box.
        /// </summary>
        TextBox _textBox = null;
        /// <summary>
        /// Source of the ladder center, the ask and bid tags and the data-ready wait; null in every
        /// non-price constructor.
        /// </summary>
        Instrument _instrument = null;
        /// <summary>
        /// Optional center for the price ladder. When set, it replaces text that parses as a
        /// number, and clicking a price item updates it, so the next opening centers on the last
        /// pick.
        /// </summary>
        decimal? _referencePoint = null;
        BindingList<Account> _accounts = null;
        /// <summary>
        /// Public field set by item_Click when an account is picked; the account constructors reset
        /// it to null.
        /// </summary>
        public Account SelectedAccount = null;
        /// <summary>
        /// Public field holding the chosen time-in-force string; starts as the defaultTIF given to
        /// the TIF constructor and is replaced by item_Click.
        /// </summary>
        public string SelectedTIF = null;
        /// <summary>
        /// Price offered as a Breakeven entry; for an OrderEntryControl owner, ShowPopupMenu
        /// overwrites it with that control's AverageCost on every opening.
        /// </summary>
        decimal? _breakEvenPrice = null;
        /// <summary>
        /// True when sizes are share counts and false for dollar amounts; shareSize_Click sets it
        /// from the SHARES/DOLLARS menu and passes it to the owner.
        /// </summary>
        private Boolean _sharesMode;
        /// <summary>
        /// The mode flags are tested in ShowPopupMenu in the order account, time in force, time
        /// exit, shares; the first true one decides the menu, and none set means the price ladder.
        /// </summary>
        private bool _accountMode;
        /// <summary>
        /// True while the menu is open on a chooser built with pauseSurfing; UnPauseSurfing will
        /// not restart surfing while it holds.
        /// </summary>
        private bool _remainPaused;
        /// <summary>
        /// Copied from the pauseSurfing constructor argument; when false, none of the surfing
        /// helpers touch SurfManager.
        /// </summary>
        private bool _pauseSurfing;
        /// <summary>
        /// Set by the InstrumentDataReady handler and polled by the one-second timer, which opens
        /// the deferred price menu once it turns true.
        /// </summary>
        private bool _instrumentDataReady;
        private bool _timeInForceMode;

        private bool _timeExitMode;
        /// <summary>
        /// One menu per chooser, cleared and refilled on every ShowPopupMenu call.
        /// </summary>
        ContextMenuStrip _contextMenuStrip = new ContextMenuStrip();
        /// <summary>
        /// When true, the price ladder starts with a Market entry whose Price is the -1 sentinel.
        /// </summary>
        bool _showMarket = true;

        /// <summary>
        /// Created for every instance but started only by the two price constructors; DisposeTimer
        /// stops it and nulls the field after the first tick that finds data ready.
        /// </summary>
        Timer _instrumentDataReadyTimer = new Timer();
        /// <summary>
        /// Each owner constructor sets one of these two fields. Every handler checks _orderEntry
        /// first, and the owners differ: only an OrderEntryControl limits opening to the left
        /// button, gets auto-closing share and price menus, and receives digit keys from the open
        /// menu.
        /// </summary>
        OrderEntry _orderEntry;
        OrderEntryControl _orderEntryControl;
        /// <summary>
        /// Defaults to an empty list so choosers in other modes never hold null here; the TIF
        /// constructor replaces it with the caller's list.
        /// </summary>
        List<string> _timeInForceList = new List<string>();
        /// <summary>
        /// True while an auto-closing menu opened for an OrderEntryControl is treated as attached
        /// to the box; ShowPopupMenu clears it and returns instead of rebuilding, so one click is
        /// absorbed.
        /// </summary>
        bool _popupShown = false;

        public Instrument Instrument { get => _instrument; set => _instrument = value; }
        public decimal? ReferencePoint { get => _referencePoint; set => _referencePoint = value; }
        public BindingList<Account> Accounts { get => _accounts; set => _accounts = value; }
        /// <summary>
        /// Reads the live Visible state of the menu rather than a stored flag.
        /// </summary>
        public bool ContextMenuIsVisible { get => _contextMenuStrip.Visible; }

        /// <summary>
        /// Create a control used for price
        /// </summary>
        /// <param name="textBox"></param>
        public PopupChooser(TextBox textBox, Instrument instrument, bool showMarket = true, decimal? breakEvenPrice = null, bool pauseSurfing = false, OrderEntry orderEntry = null)
        {
            _pauseSurfing = pauseSurfing;
            _breakEvenPrice = breakEvenPrice;
            _showMarket = showMarket;
            // With _sharesMode false and no other mode flag, ShowPopupMenu takes the price branch.
            _sharesMode = false;

            _textBox = textBox;

            // Price menus wait for instrument quotes: this timer checks once a second whether
            // InstrumentDataReady has fired, then opens the menu if the box still has focus.
            _instrumentDataReadyTimer.Interval = 1000;
            _instrumentDataReadyTimer.Tick += instrumentDataReadyTimer_Tick;
            _instrumentDataReadyTimer.Start();

            _instrument = instrument;
         
            // The handlers below reach whichever owner was supplied; with orderEntry null,
            // MouseDown opens nothing for this chooser.
            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;

            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;

            _orderEntry = orderEntry;
        }

        /// <summary>
        /// Create a control used for accounts
        /// </summary>
        /// <param name="textBox"></param>
        public PopupChooser(TextBox textBox, BindingList<Account> accounts, bool pauseSurfing = false, OrderEntry orderEntry = null)
        {
            _pauseSurfing = pauseSurfing;

            _textBox = textBox;
            _accounts = accounts;
            _instrument = null;
            SelectedAccount = null;
            // Account mode wins over every other mode in ShowPopupMenu, and its opening guard lets
            // account mode open without an instrument or reference point.
            _accountMode = true;

            _orderEntry = orderEntry;

            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;

        }

        /// <summary>
        /// Create a control used for time in force options
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="timeInForceList"></param>
        /// <param name="defaultTIF"></param>
        /// <param name="pauseSurfing"></param>
        /// <param name="orderEntry"></param>
        public PopupChooser(TextBox textBox, List<string> timeInForceList, string defaultTIF, bool pauseSurfing = false, OrderEntry orderEntry = null)
        {
            _pauseSurfing = pauseSurfing;

            _textBox = textBox;
            _timeInForceList = timeInForceList;
            // SelectedTIF already holds the default, so a caller can read a value before any pick
            // is made.
            _timeInForceMode = true;
            SelectedTIF = defaultTIF;

            _orderEntry = orderEntry;

            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;

        }

        /// <summary>
        /// Create a control used for shares from an OrderEntry form
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="orderEntry"></param>
        /// <param name="pauseSurfing"></param>
        public PopupChooser(TextBox textBox, OrderEntry orderEntry, bool pauseSurfing = false)
        {
            _pauseSurfing = pauseSurfing;

            // Shares mode for an OrderEntry owner builds an integer size ladder without position
            // entries. ShowPopupMenu's opening guard does not list shares mode, so Instrument or
            // ReferencePoint must be set for this menu to get past it.
            _sharesMode = true;

            _orderEntry = orderEntry;

            _textBox = textBox;
            
            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;
        }

        /// <summary>
        /// A three-argument call (textBox, orderEntry, bool) binds to the shares constructor above,
        /// because C# prefers the overload that needs no default values, so this one needs
        /// pauseSurfing written out. Passing false for timeExitMode leaves every mode flag clear,
        /// and ShowPopupMenu then stops at its opening guard unless ReferencePoint is set.
        /// </summary>
        public PopupChooser(TextBox textBox, OrderEntry orderEntry, bool timeExitMode, bool pauseSurfing = false)
        {
            _pauseSurfing = pauseSurfing;

            _orderEntry = orderEntry;

            _timeExitMode = timeExitMode;
            _textBox = textBox;

            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;
        }

        /// <summary>
        /// Same account setup as the OrderEntry variant, but picks are shown through
        /// GetAccountPrivacyName and also set the control's OrderAccount.
        /// </summary>
        public PopupChooser(TextBox textBox, BindingList<Account> accounts, bool pauseSurfing = false, OrderEntryControl orderEntryControl = null)
        {
            _pauseSurfing = pauseSurfing;

            _textBox = textBox;
            _accounts = accounts;
            _instrument = null;
            SelectedAccount = null;
            _accountMode = true;

            _orderEntryControl = orderEntryControl;

            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;

        }

        /// <summary>
        /// Unlike the OrderEntry price constructor, this one hooks PreviewKeyDown, and with this
        /// owner the price menu auto-closes and the breakeven comes from AverageCost.
        /// </summary>
        public PopupChooser(TextBox textBox, Instrument instrument, bool showMarket = true, decimal? breakEvenPrice = null, bool pauseSurfing = false, OrderEntryControl orderEntryControl = null)
        {
            _pauseSurfing = pauseSurfing;
            _breakEvenPrice = breakEvenPrice;
            _showMarket = showMarket;
            _sharesMode = false;

            _textBox = textBox;

            // Same deferred-open timer as the OrderEntry price constructor.
            _instrumentDataReadyTimer.Interval = 1000;
            _instrumentDataReadyTimer.Tick += instrumentDataReadyTimer_Tick;
            _instrumentDataReadyTimer.Start();

            _instrument = instrument;
            
            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;
            // Only the OrderEntryControl price and shares constructors hook this, and the handler
            // also checks _orderEntryControl.
            _contextMenuStrip.PreviewKeyDown += _contextMenuStrip_PreviewKeyDown;


            _orderEntryControl = orderEntryControl;
        }

        /// <summary>
        /// Shares mode for an OrderEntryControl: ShowPopupMenu adds position fractions from
        /// PositionShares above the size ladder, subject to the same opening guard as the
        /// OrderEntry shares mode.
        /// </summary>
        public PopupChooser(TextBox textBox, OrderEntryControl orderEntryControl, bool pauseSurfing = false)
        {
            _pauseSurfing = pauseSurfing;

            _sharesMode = true;

            _orderEntryControl = orderEntryControl;

            _textBox = textBox;
            
            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
            _contextMenuStrip.Opened += _contextMenuStrip_Opened;
            _contextMenuStrip.Closed += _contextMenuStrip_Closed;
            _contextMenuStrip.PreviewKeyDown += _contextMenuStrip_PreviewKeyDown;
        }

        private void _contextMenuStrip_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if(_orderEntryControl != null)
            {
                // allow a number to become textBox text so we do not lose tab key to close this menu
                string key = e.KeyCode.ToString();
                // Keys names are D0 to D9 and NumPad0 to NumPad9, so stripping the prefix leaves
                // the digit; other keys starting with D, such as Down or Delete, leave letters and
                // fail TryParse. Example: NumPad7 gives "7".
                if (key.StartsWith("NumPad") || key.StartsWith("D"))
                {
                    string keyVal = "";
                    if (key.StartsWith("NumPad"))
                    {
                        keyVal = key.Replace("NumPad", "");
                        
                    }
                    else if (key.StartsWith("D"))
                    {
                        keyVal = key.Replace("D", "");
                    }
                    if (int.TryParse(keyVal, out int myNum))
                    {
                        // The digit replaces the whole box text. The menu closes first so the box
                        // can take focus, and the caret goes after the digit so further typing
                        // appends.
                        _contextMenuStrip.Close();
                        _textBox.Text = keyVal;
                        _textBox.Focus();
                        _textBox.SelectionStart = _textBox.Text.Length;
                        _textBox.SelectionLength = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each one-second tick of the WinForms timer and does nothing until
        /// _instrumentDataReady is set.
        /// </summary>
        private void instrumentDataReadyTimer_Tick(object sender, EventArgs e)
        {
            // do not show the popup until the updated prices from TI Pro come through
            if (_instrumentDataReady)
            {
                MiscHelper.InvokeIfRequired(this, () =>
                {
                    // Opens only if the user is still in the box, so no menu appears over a field
                    // they have left.
                    if (_textBox.Focused)
                    {
                        ShowPopupMenu();
                    }
                });

                // The timer is torn down even when the box lost focus, so this deferred opening
                // happens at most once per chooser; later openings come from clicks on the box.
                DisposeTimer();
            }
        }

        /// <summary>
        /// Unhooks Tick before disposing and then nulls the field, so it can run only once; a
        /// second call would dereference null.
        /// </summary>
        private void DisposeTimer()
        {
            _instrumentDataReadyTimer.Stop();
            _instrumentDataReadyTimer.Tick -= instrumentDataReadyTimer_Tick;
            _instrumentDataReadyTimer.Dispose();
            _instrumentDataReadyTimer = null;
        }

        private void _contextMenuStrip_Opened(object sender, EventArgs e)
        {
            // Marks surfing as held for as long as the menu is open, then stops SurfManager if it
            // is running.
            if(_pauseSurfing)
            {
                _remainPaused = true;
                PauseSurfing();
            }
        }

        private void _contextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if(_pauseSurfing)
            {
                // Releases the hold so UnPauseSurfing may restart surfing; nothing here restarts
                // it.
                _remainPaused = false;
            }

            // If the cursor is over the box when the menu closes, _popupShown stays true and the
            // next ShowPopupMenu call only clears it and returns. With the cursor elsewhere, the
            // flag is cleared and the next click opens the menu normally.
            if(_popupShown)
            {
                // keep open until mouse leaves this control while the menu is open
                System.Drawing.Point mousePoint = _textBox.PointToClient(Cursor.Position);
                if (!_textBox.ClientRectangle.Contains(mousePoint))
                {
                    _popupShown = false;
                }

            }
        }

        void PauseSurfing()
        {
            var sm = SurfManager.Instance();
            // Acts only when the instance exists, this chooser was built with pauseSurfing, and
            // surfing is running.
            if (sm != null && _pauseSurfing && sm.IsRunning)
            {
                sm.Stop(true);
            }
        }

        bool IsSurfingPaused()
        {
            bool result = false;
            var sm = SurfManager.Instance();
            // With pauseSurfing false this always returns false, whatever SurfManager's state.
            if (sm != null && _pauseSurfing && sm.Paused)
            {
                result = true;
            }
            return result;
        }

        void UnPauseSurfing()
        {
            var sm = SurfManager.Instance();
            // Restarts with Start(false) only when SurfManager is paused and _remainPaused is
            // false, that is, once the menu has closed.
            if (sm != null && _pauseSurfing && !_remainPaused && sm.Paused)
            {
                sm.Start(false);
            }
        }

        private void _textBox_LostFocus(object sender, EventArgs e)
        {
            // Menus with AutoClose false would otherwise stay up after the user tabs away.
            if (_contextMenuStrip.Visible)
            {
                _contextMenuStrip.Close();
            }

            // The owner's label status is refreshed on every focus loss, whether or not a value
            // was picked.
            if(_orderEntry != null)
            {
                _orderEntry.UpdateLabelStatus();
            }
            else if(_orderEntryControl != null)
            {
                _orderEntryControl.UpdateLabelStatus();
            }

        }

        /// <summary>
        /// Load the control used for the Auto Trade panel Shares header
        /// </summary>
        /// <param name="textBox"></param>
        public PopupChooser(TextBox textBox)
        {
          
            // Shares mode with no owner and no menu Opened/Closed handlers; both owner fields stay
            // null, so textBox_MouseDown never opens a menu for it.
            _sharesMode = true;

            _textBox = textBox;
            
            _textBox.MouseDown += textBox_MouseDown;
            _textBox.LostFocus += _textBox_LostFocus;
        }

        void textBox_MouseDown(object sender, MouseEventArgs e)
        {
            // An OrderEntry owner opens on any button. An OrderEntryControl owner with a non-left
            // button falls through and, having no OrderEntry, does nothing.
            if(_orderEntryControl != null && e.Button == MouseButtons.Left)
            {
                // only show context with left click to allow right click paste
                ShowPopupMenu();
            }
            else if (_orderEntry != null)
            {
                ShowPopupMenu();
            }
        }

        /// <summary>
        /// Builds a two-item SHARES/DOLLARS menu with the current mode checked. Its items go to
        /// shareSize_Click rather than item_Click, so a pick changes the mode without writing to
        /// the box.
        /// </summary>
        void ShowSizeMenu()
        {
            _contextMenuStrip.Items.Clear();

            ShareSizeMenuItem item = new ShareSizeMenuItem()
            {
                Text = "SHARES",
                TextBox = _textBox
            };
            item.Click += shareSize_Click;
            item.Checked = _sharesMode;
            _contextMenuStrip.Items.Add(item);

            item = new ShareSizeMenuItem()
            {
                Text = "DOLLARS",
                TextBox = _textBox
            };
            item.Click += shareSize_Click;
            item.Checked = !_sharesMode;

            _contextMenuStrip.Items.Add(item);

            // Anchored at the middle of the box's width, unlike the other menus, which sit at its
            // right edge.
            _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width/2, (_textBox.Top - _contextMenuStrip.Height)/2));
            _contextMenuStrip.AutoClose = true;
            _textBox.Focus();
        }

        /// <summary>
        /// The mode comes from the item text, so any item other than SHARES means dollars; an
        /// OrderEntryControl owner also receives false as a second argument.
        /// </summary>
        private void shareSize_Click(object sender, EventArgs e)
        {
            ShareSizeMenuItem item = sender as ShareSizeMenuItem;

            if(item != null)
            {
                if(item.Text == "SHARES")
                {
                    _sharesMode = true;
                }
                else
                {
                    _sharesMode = false;
                }

                if(_orderEntry != null)
                {
                    _orderEntry.SetSizeMode(_sharesMode);
                }
                else if(_orderEntryControl != null)
                {
                    _orderEntryControl.SetSizeMode(_sharesMode, false);
                }
            }
        }

        /// <summary>
        /// Returns today's candidate exit times: 30-minute steps from the market open that are
        /// still in the future and before a cutoff five minutes ahead of the close, followed by the
        /// cutoff itself. Example with a 9:30 open and 16:00 close, at 14:10: 14:30, 15:00, 15:30,
        /// 15:55. After 15:55 the list is empty.
        /// </summary>
        private List<DateTime> TimeStopMinutesAfterOpenList()
        {
            List<DateTime> list = new List<DateTime>();

            DateTime marketOpenTime = GuiEnvironment.GetMarketOpenLocalTime();
            // do not allow exit very close to market close
            DateTime marketCloseTime = GuiEnvironment.GetMarketCloseLocalTime().AddMinutes(-5);

            DateTime now = ServerFormats.Now;

            for (DateTime time = marketOpenTime; time < marketCloseTime; time = time.AddMinutes(30))
            {
                if(time > now && time < marketCloseTime)
                {
                    // show only future times, in 30 minute steps from market open
                    list.Add(time);
                }
            }

            // The cutoff is added on its own because the 30-minute steps need not land on it, and
            // it is left out once it has passed.
            if(now < marketCloseTime)
            {
                list.Add(marketCloseTime);
            }

            return list;

        }

        /// <summary>
        /// Builds and shows the menu for the active mode, or closes it when it is already open.
        /// Every branch calls Focus on the box after Show so the user can keep typing into it.
        /// </summary>
        void ShowPopupMenu()
        {
            // With no instrument and no reference point, only account, TIF or time-exit mode can
            // open; shares mode is not in this test, so a shares chooser needs Instrument or
            // ReferencePoint set to pass.
            if (_instrument == null && _referencePoint == null && !_accountMode && !_timeInForceMode && !_timeExitMode)
            {
                return;
            }

            // A second click while the menu is up only closes it, so MouseDown acts as a toggle.
            if (_contextMenuStrip.Visible)
            {
                _contextMenuStrip.Close();
                return;
            }

            // Absorbs the one click flagged by the Closed handler; see _popupShown.
            if(_popupShown)
            {
                _popupShown = false;
                return;
            }

            // A zero Last means quotes have not arrived yet. The handler only sets
            // _instrumentDataReady, and the timer tick opens the menu later.
            if(_instrument != null && _instrument.Last == 0)
            {
                // wait for prices from TI Pro
                _instrument.InstrumentDataReady += _instrument_InstrumentDataReady;
                return;
            }

            _contextMenuStrip.Items.Clear();
            
            // Account, TIF and time-exit menus use AutoClose false, so they stay open until an
            // item is clicked, the box loses focus, or the box is clicked again.
            if(_accountMode)
            {
                int loopCount = 0;

                foreach (Account acct in this.Accounts)
                {
                    AccountMenuItem item = new AccountMenuItem();
                    // Items show PrivacyName; item_Click writes either this text or
                    // GetAccountPrivacyName into the box, depending on the owner.
                    item.Text = acct.PrivacyName;
                    item.TextBox = _textBox;
                    item.Account = acct;
                    item.Click += item_Click;
                    _contextMenuStrip.Items.Add(item);
                    loopCount++;
                }

                // Placed at the box's right edge; the list menus below use the same offset.
                _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));

                _contextMenuStrip.AutoClose = false;
                _textBox.Focus();

                return;

            }
            else if(_timeInForceMode)
            {
                int loopCount = 0;

                foreach (string tif in _timeInForceList)
                {
                    TIFMenuItem item = new TIFMenuItem();
                    // Text and TIF hold the same string, so the box shows exactly what SelectedTIF
                    // stores.
                    item.Text = tif;
                    item.TextBox = _textBox;
                    item.TIF = tif;
                    item.Click += item_Click;
                    _contextMenuStrip.Items.Add(item);
                    loopCount++;
                }

                _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));

                _contextMenuStrip.AutoClose = false;
                _textBox.Focus();
               
                return;
            }
            else if (_timeExitMode)
            {
                int loopCount = 0;

                foreach (DateTime time in TimeStopMinutesAfterOpenList())
                {
                    TimeExitItem item = new TimeExitItem();
                    // Uses AlertTimeShortFormat, the same format item_Click writes into the box.
                    item.Text = time.ToString(GuiEnvironment.AlertTimeShortFormat);
                    item.TextBox = _textBox;
                    item.TimeStopMinutesAfterOpen = time;
                    item.Click += item_Click;
                    _contextMenuStrip.Items.Add(item);
                    loopCount++;
                }

                _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));

                _contextMenuStrip.AutoClose = false;
                _textBox.Focus();

                return;
            }
            else if(_sharesMode)
            {
                // Only the OrderEntryControl branch adds position entries and keeps the menu
                // auto-closing with _popupShown set; the OrderEntry branch below builds the same
                // ladder with int and AutoClose false.
                if(_orderEntryControl != null)
                {
                    // show position size and fractions of position size
                    // include a chunk of sizes around the current size in textbox

                    decimal sizeToUse = _orderEntryControl.PositionShares;

                    // Fraction entries appear only for a positive position. Example:
                    // PositionShares 1000 gives 1,000, 500, 333 and 250; the 1/3 item keeps
                    // 333.333... as ShareSize, and N0 rounds it for display and for the text
                    // written on a pick.
                    if (sizeToUse > 0)
                    {
                        // allow quick add to position
                        ShareSizeMenuItem item = new ShareSizeMenuItem();
                        item.ShareSize = sizeToUse;
                        item.Text = sizeToUse.ToString("N0") + " (Position)";
                        
                        item.TextBox = _textBox;
                        item.Click += item_Click;
                        _contextMenuStrip.Items.Add(item);

                        decimal sizeToUse2 = sizeToUse / 2;
                        ShareSizeMenuItem item2 = new ShareSizeMenuItem();
                        item2.ShareSize = sizeToUse2;
                        item2.Text = sizeToUse2.ToString("N0") + " (1/2 Position)";
                        
                        item2.TextBox = _textBox;
                        item2.Click += item_Click;
                        _contextMenuStrip.Items.Add(item2);

                        decimal sizeToUse3 = sizeToUse / 3;
                        ShareSizeMenuItem item3 = new ShareSizeMenuItem();
                        item3.ShareSize = sizeToUse3;
                        item3.Text = sizeToUse3.ToString("N0")+ " (1/3 Position)";
                        
                        item3.TextBox = _textBox;
                        item3.Click += item_Click;
                        _contextMenuStrip.Items.Add(item3);

                        decimal sizeToUse4 = sizeToUse / 4;
                        ShareSizeMenuItem item4 = new ShareSizeMenuItem();
                        item4.ShareSize = sizeToUse4;
                        item4.Text = sizeToUse4.ToString("N0") + " (1/4 Position)";

                        item4.TextBox = _textBox;
                        item4.Click += item_Click;
                        _contextMenuStrip.Items.Add(item4);

                        _contextMenuStrip.Items.Add(new ToolStripSeparator());
                    }

                    // add preset list of sizes 
                    decimal shareSize = sizeToUse;
                    // Parsing allows thousands separators but no decimal point, so "1,200" parses
                    // and "12.5" fails. A failed parse sets shareSize to 0, which replaces the
                    // position default and then becomes 100.
                    if (_textBox.Text != "")
                    {
                        decimal.TryParse(_textBox.Text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out shareSize);
                    }

                    // Zero comes from an empty position with an empty box or from a failed parse,
                    // and falls back to 100.
                    if (shareSize == 0)
                    {
                        shareSize = 100;
                    }

                    int loopCount = 0;

                    // The ladder lists ten entries in steps of 100, counting down from startSize +
                    // 1000 and stopping above startSize. Example: 1,200 gives startSize 700 and
                    // entries 1,700 down to 800; 300 clamps startSize to 0 and gives 1,000 down to
                    // 100.
                    decimal startSize = shareSize - 500;

                    if(startSize < 0)
                    {
                        startSize = 0;
                    }

                    // endSize just for starting loop, list runs from 500 above to 500 below the current size
                    decimal endSize = startSize + 1000;

                    while (endSize > startSize)
                    {
                        ShareSizeMenuItem item = new ShareSizeMenuItem();
                        item.ShareSize = endSize;
                        item.Text = endSize.ToString("N0");
                       
                        item.TextBox = _textBox;
                        item.Click += item_Click;
                        _contextMenuStrip.Items.Add(item);
                        endSize = endSize - 100;
                        loopCount++;
                    }

                    _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));
                    _contextMenuStrip.AutoClose = true;
                    _textBox.Focus();

                    // Lets the Closed handler absorb the click that closes this auto-closing menu.
                    _popupShown = true;
                }
                else
                {
                    // add preset list of sizes 
                    int shareSize = 0;
                    if (_textBox.Text != "")
                    {
                        // Same parse and ladder as the decimal branch, using int; text with a
                        // decimal point fails and yields the 100 default.
                        int.TryParse(_textBox.Text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out shareSize);
                    }

                    if (shareSize == 0)
                    {
                        shareSize = 100;
                    }

                    int loopCount = 0;

                    int startSize = shareSize - 500;

                    if (startSize < 0)
                    {
                        startSize = 0;
                    }

                    // endSize just for starting loop, list runs from 500 above to 500 below the current size
                    int endSize = startSize + 1000;

                    while (endSize > startSize)
                    {
                        ShareSizeMenuItem item = new ShareSizeMenuItem();
                        item.ShareSize = endSize;
                        item.Text = endSize.ToString("N0");

                        item.TextBox = _textBox;
                        item.Click += item_Click;
                        _contextMenuStrip.Items.Add(item);
                        endSize = endSize - 100;
                        loopCount++;
                    }

                    _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));
                    // This branch leaves AutoClose false and does not set _popupShown, so a click
                    // on the box closes the menu by toggling.
                    _contextMenuStrip.AutoClose = false;
                    _textBox.Focus();
                }

                
            }
            else
            {
                // prices

                _contextMenuStrip.Items.Clear();

                // The Market entry comes first, flagged by Price -1, which item_Click turns into
                // the text MKT.
                if (_instrument != null && _showMarket)
                {
                    // allow market price option
                    PriceMenuItem marketItem = new PriceMenuItem();
                    marketItem.Price = -1;
                    marketItem.Text = "Market";
                    marketItem.TextBox = _textBox;
                    marketItem.Click += item_Click;
                    _contextMenuStrip.Items.Add(marketItem);
                }

                if(_orderEntryControl != null)
                {
                    // For an OrderEntryControl owner, AverageCost replaces the constructor's
                    // breakeven on every opening.
                    _breakEvenPrice = _orderEntryControl.AverageCost;
                }

                // breakevenprice
                if (_instrument != null && _breakEvenPrice != null)
                {
                    // The breakeven item carries the exact value and shows it with plain decimal
                    // ToString, not the N2/N4 rule used by the ladder.
                    PriceMenuItem item = new PriceMenuItem();
                    item.Price = _breakEvenPrice.Value;
                    item.Text = "Breakeven ($" + _breakEvenPrice.Value.ToString() + ")";
                    item.TextBox = _textBox;
                    item.Click += item_Click;
                    _contextMenuStrip.Items.Add(item);
                }

                decimal price = 0;

                // The center is chosen in this order. Text that parses as a decimal in the current
                // culture is kept unless ReferencePoint is set, and then the reference point wins.
                // Unparseable text uses the instrument's Last when positive, otherwise
                // ReferencePoint. A fallback value is written back into the box with two decimals.
                if(!decimal.TryParse(_textBox.Text, out price) && _instrument != null && _instrument.Last > 0)
                {
                    // If there is a last price use it in the popup, even if the ask or bid exists
                    // because we can use either by clicking the ask or bid
                    price = _instrument.Last;
                    _textBox.Text = price.ToString("N2");
                }
                else if(_referencePoint != null)
                {
                    price = _referencePoint.Value;
                    _textBox.Text = price.ToString("N2");
                }
                
                // break if not a price
                if (_instrument != null && price == 0)
                {
                    return;
                }

                // Ten entries start five cents above the center and step down one cent, or 0.0001
                // once an entry is below 1. Example: center 25.00 lists 25.05 down to 24.96 and
                // leaves endPrice at 24.95; center 0.50 lists 0.5500 down to 0.5491.
                decimal startPrice = price + .05M;

                decimal endPrice = startPrice;

                for (int loop = 10; loop > 0; loop--)
                {
                    PriceMenuItem item = new PriceMenuItem();
                    item.Price = endPrice;

                    if (item.Price < 1)
                    {
                        item.Text = endPrice.ToString("N4");
                    }
                    else
                    {
                        item.Text = endPrice.ToString("N2");
                    }

                    // An entry is tagged only when it equals Ask or Bid exactly as a decimal.
                    if (_instrument != null && endPrice == _instrument.Ask)
                    {
                        item.Text += " (ask)";
                    }
                    if (_instrument != null && endPrice == _instrument.Bid)
                    {
                        item.Text += " (bid)";
                    }

                    item.TextBox = _textBox;
                    item.Click += item_Click;
                    _contextMenuStrip.Items.Add(item);
                    if (item.Price < 1)
                    {
                        endPrice = endPrice - .0001M;
                    }
                    else
                    {
                        endPrice = endPrice - .01M;
                    }
                    
                    // Stops the ladder before it would list a negative price.
                    if (endPrice < 0)
                    {
                        break;
                    }
                }

                // An ask outside the ladder gets its own entry: above startPrice it is inserted at
                // the top, otherwise appended at the bottom. Example: against 25.05 to 24.96, an
                // ask of 25.20 goes first and 24.90 goes last.
                if (_instrument != null && _instrument.Ask > 0)
                {
                    // if the ask is higher or lower than this range, set it separately
                    if (_instrument.Ask > startPrice || _instrument.Ask < endPrice)
                    {
                        PriceMenuItem item = new PriceMenuItem();
                        item.Price = _instrument.Ask;

                        if (item.Price < 1)
                        {
                            item.Text = _instrument.Ask.ToString("N4") + " (ask)";
                        }
                        else
                        {
                            item.Text = _instrument.Ask.ToString("N2") + " (ask)";
                        }

                        item.TextBox = _textBox;
                        item.Click += item_Click;

                        if (_instrument.Ask > startPrice)
                        {
                            _contextMenuStrip.Items.Insert(0, item);
                        }
                        else
                        {
                            _contextMenuStrip.Items.Add(item);
                        }
                    }
                }

                if (_instrument != null && _instrument.Ask > 0)
                {
                    // The same outside-range placement is applied to the bid; e.g. a bid of 24.90
                    // against 25.05 to 24.96 is appended last.
                    if (_instrument.Bid > startPrice || _instrument.Bid < endPrice)
                    {
                        PriceMenuItem item = new PriceMenuItem();
                        item.Price = _instrument.Bid;

                        if (item.Price < 1)
                        {
                            item.Text = _instrument.Bid.ToString("N4") + " (bid)";
                        }
                        else
                        {
                            item.Text = _instrument.Bid.ToString("N2") + " (bid)";
                        }

                        item.TextBox = _textBox;
                        item.Click += item_Click;

                        if (_instrument.Bid > startPrice)
                        {
                            _contextMenuStrip.Items.Insert(0, item);
                        }
                        else
                        {
                            _contextMenuStrip.Items.Add(item);
                        }
                    }
                }

                _contextMenuStrip.Show(_textBox, new System.Drawing.Point(_textBox.Width, (_textBox.Top - _contextMenuStrip.Height) / 2));

                // OrderEntryControl price menus auto-close and set _popupShown; OrderEntry ones
                // stay open until a pick, a second click or a loss of focus.
                if(_orderEntryControl != null)
            {
                    _contextMenuStrip.AutoClose = true;
                    _popupShown = true;
                }
                else
                {
                    _contextMenuStrip.AutoClose = false;
                }
                _textBox.Focus();
            }
        }

        /// <summary>
        /// Only raises a flag; the timer tick does the UI work of opening the menu.
        /// </summary>
        private void _instrument_InstrumentDataReady(Instrument instrument)
        {
            _instrumentDataReady = true;
        }
        /// <summary>
        /// Closes the menu, then tries each item subclass in turn: account, TIF, share size, time
        /// exit, price. The matched item writes its value into its own TextBox, updates the
        /// chooser's stored selection where one exists, and calls UpdateLabelStatus on the owner.
        /// </summary>
        void item_Click(object sender, EventArgs e)
        {
            _contextMenuStrip.Close();

            AccountMenuItem accountItem = sender as AccountMenuItem;

            if( accountItem != null)
            {
                accountItem.TextBox.ForeColor = System.Drawing.SystemColors.WindowText;
                SelectedAccount = accountItem.Account;

                if(_orderEntry != null)
                {
                    accountItem.TextBox.Text = accountItem.Text;

                    _orderEntry.UpdateLabelStatus();
                }
                else if(_orderEntryControl != null)
                {
                    // The OrderEntryControl path asks the owner for the displayed name instead of
                    // reusing the item text, and sets OrderAccount after the status refresh.
                    accountItem.TextBox.Text = _orderEntryControl.GetAccountPrivacyName(accountItem.Account);

                    _orderEntryControl.UpdateLabelStatus();
                    _orderEntryControl.OrderAccount = SelectedAccount;
                }
            }
            else
            {
                TIFMenuItem tifItem = sender as TIFMenuItem;

                if (tifItem != null)
                {
                    tifItem.TextBox.Text = tifItem.Text;
                    SelectedTIF = tifItem.TIF;

                    if (_orderEntry != null)
                    {
                        _orderEntry.UpdateLabelStatus();
                    }
                    else if (_orderEntryControl != null)
                    {
                        _orderEntryControl.UpdateLabelStatus();
                    }
                }
                else
                {
                    ShareSizeMenuItem shareItem = sender as ShareSizeMenuItem;

                    if (shareItem != null)
                    {
                        // N0 rounds to whole units with the current culture's grouping; e.g. a
                        // ShareSize of 333.33 writes 333, and 1700 writes 1,700.
                        shareItem.TextBox.Text = shareItem.ShareSize.ToString("N0");

                        if (_orderEntry != null)
                        {
                            _orderEntry.UpdateLabelStatus();
                        }
                        else if (_orderEntryControl != null)
                        {
                            _orderEntryControl.UpdateLabelStatus();
                        }
                    }
                    else
                    {

                        TimeExitItem timeItem = sender as TimeExitItem;

                        // Time-exit picks take effect only with an OrderEntry owner; the box shows
                        // the time in AlertTimeShortFormat while TimeStop receives the full
                        // DateTime.
                        if (timeItem != null && _orderEntry != null)
                        {
                            timeItem.TextBox.Text = timeItem.TimeStopMinutesAfterOpen.ToString(GuiEnvironment.AlertTimeShortFormat);

                            if (_orderEntry != null)
                            {
                                _orderEntry.TimeStop = timeItem.TimeStopMinutesAfterOpen;
                                _orderEntry.UpdateLabelStatus();
                            }
                            else if (_orderEntryControl != null)
                            {
                                _orderEntryControl.TimeStop = timeItem.TimeStopMinutesAfterOpen;
                                _orderEntryControl.UpdateLabelStatus();
                            }

                        }
                        else
                        {

                            PriceMenuItem priceItem = sender as PriceMenuItem;

                            if (priceItem != null)
                            {
                                // -1 is the Market sentinel from ShowPopupMenu; the box gets MKT
                                // and ReferencePoint is left unchanged.
                                if (priceItem.Price == -1)
                                {
                                    priceItem.TextBox.Text = "MKT";
                                }
                                else
                                {
                                    // The same precision rule as the ladder: four decimals below
                                    // 1, two otherwise.
                                    if (priceItem.Price < 1)
                                    {
                                        priceItem.TextBox.Text = priceItem.Price.ToString("N4");
                                    }
                                    else
                                    {
                                        priceItem.TextBox.Text = priceItem.Price.ToString("N2");
                                    }

                                    // Only a reference point that is already set follows the pick,
                                    // so the next opening centers on this price; a null one stays
                                    // null.
                                    if (_referencePoint != null)
                                    {
                                        _referencePoint = priceItem.Price;
                                    }
                                }

                                if (_orderEntry != null)
                                {
                                    _orderEntry.UpdateLabelStatus();
                                }
                                else if (_orderEntryControl != null)
                                {
                                    _orderEntryControl.UpdateLabelStatus();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Menu item that carries its own target box and a price; a Price of -1 stands for the Market
    /// entry.
    /// </summary>
    public class PriceMenuItem : ToolStripMenuItem
    {
        public TextBox TextBox { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// Carries a size; the SHARES/DOLLARS toggle items reuse this type with ShareSize left at 0 and
    /// are told apart by Text.
    /// </summary>
    public class ShareSizeMenuItem : ToolStripMenuItem
    {
        public TextBox TextBox { get; set; }
        public decimal ShareSize { get; set; }
    }

    /// <summary>
    /// Carries the Account object so a pick can set SelectedAccount and OrderAccount, not just the
    /// displayed name.
    /// </summary>
    public class AccountMenuItem : ToolStripMenuItem
    {
        public TextBox TextBox { get; set; }
        public Account Account { get; set; }
    }

    /// <summary>
    /// Keeps the TIF string apart from Text, though ShowPopupMenu sets both to the same value.
    /// </summary>
    public class TIFMenuItem : ToolStripMenuItem
    {
        public TextBox TextBox { get; set; }
        public string TIF { get; set; }
    }
}
