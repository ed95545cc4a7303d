/*
 * Connects the positions grid's trade buttons to order actions. A single selected position can
 * fill the open trade entry forms and this control's OrderEntry with an order on the closing side.
 * Button enabled state and colours are set from market hours, and either the built-in
 * Flatten/Half/Double/Reverse/Limit Out buttons or a row of custom quick buttons built from
 * GuiEnvironment.BPlusActiveButtons is shown. Clicks are turned into ModifyPosition, CancelOrders,
 * ModifyPositionQuickButton or CreatePositionQuickButton calls for the rows concerned. The state
 * they share is _customQuickButtonsLoaded, the "CustomQuickButton{index}" names and the
 * QuickButtonSetup in each button's Tag, so LoadCustomQuickButtons must run before the enable
 * logic can find custom buttons or clicks can reach buttonCustom_Click.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using EvvoTia.Properties;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia {
    public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed {

        /// <summary>
        /// Acts only when exactly one grid row is selected and its RowData holds a Position under
        /// "object"; otherwise nothing changes. The symbol, the absolute size and the side opposite
        /// the position are copied into every open TradeEntry form and into OrderEntry, so the
        /// prepared order would close a long or short.
        /// </summary>
        private void LinkToTradeEntryForms() {
            // Share count given to OrderEntry when the position is flat; the TradeEntry branch
            // below uses its own literal 100 for the same case.
            int positionSizeToUseForSharesOnEntry = 100;

            //Check to see if the user has selected a single symbol in the positions grid...
            if (dataGridView1.SelectedRows.Count == 1) {
                //Get the DataBoundItem for source
                RowData source = dataGridView1.SelectedRows[0].DataBoundItem as RowData;
                if (source != null && source.Data.ContainsKey("object")) {
                    Position position = source.Data["object"] as Position;
                    if (position != null) {
                        // ToList takes a snapshot of the undisposed open forms, so forms opening
                        // or closing during the loop do not disturb it. The OrderEntry assignments
                        // further down sit inside this loop, so they run once per open form of any
                        // type, writing the same values each time.
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList()) {
                            //If a trade entry form is open, fill in the position's details.
                            TradeEntry TradeEntryForm = form as TradeEntry;
                            if (TradeEntryForm != null) {
                                TradeEntryForm.Symbol = position.Symbol;

                                // A short position has negative Shares, so Math.Abs gives the
                                // size: -250 fills in 250. A flat position (0) falls back to 100
                                // shares.
                                if (position.Shares != 0) {
                                    TradeEntryForm.Shares = Math.Abs(position.Shares);
                                } else {
                                    TradeEntryForm.Shares = 100;
                                }

                                // Long (Shares > 0) gets a sell to exit; a short gets a buy, and a
                                // flat position (0) also lands on buy.
                                if (position.Shares > 0) {
                                    TradeEntryForm.Buy = false;
                                } else {
                                    TradeEntryForm.Buy = true;
                                }
                            }

                            //Fill in the linked order entry control...
                            this.OrderEntry.Instrument = position.Instrument;

                            // StopIsExit is set to false only when a position exists; for a flat
                            // position it keeps whatever value it had.
                            if (position.Shares != 0) {
                                this.OrderEntry.Shares = Math.Abs(position.Shares);
                                this.OrderEntry.StopIsExit = false;
                            } else {
                                this.OrderEntry.Shares = positionSizeToUseForSharesOnEntry;
                            }

                            // The price is seeded from the instrument's Last, and the stop price
                            // is cleared so a stop from an earlier fill-in does not carry over to
                            // this symbol.
                            this.OrderEntry.Price = position.Instrument.Last;
                            this.OrderEntry.StopPrice = null;

                            //A long position is exited with a sell, anything else with a buy
                            if (position.Shares > 0) {
                                this.OrderEntry.Buy = false;
                            } else {
                                this.OrderEntry.Buy = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once while _positionsLoading is set. In custom mode the enabled argument is
        /// ignored: only quick buttons applying to "Selected Positions" are touched, with Market
        /// ones greyed and disabled outside market hours and all others enabled. In default mode
        /// the four market buttons follow enabled only while the market is open, and Limit Out
        /// follows enabled at all times.
        /// </summary>
        private void SetTradeButtonsEnabledStatus(bool enabled) {
            if (_positionsLoading) return;

            if (_customQuickButtonsLoaded) {
                //Making sure the custom quickbuttons are defined...
                int index = 0;
                // index advances for every entry, not only "Selected Positions" ones, so it
                // matches the numbering LoadCustomQuickButtons gave every button in the same list
                // order.
                foreach (QuickButtonSetup quickButtonSetup in GuiEnvironment.BPlusActiveButtons) {
                    if (quickButtonSetup.OrderApplyTo == "Selected Positions") {
                        Button customButton = null;                        

                        // searchAllChildren is false, so only the panel's direct children are
                        // searched for the name.
                        List<Control> resultControls = flowLayoutPanelButtons.Controls.Find(string.Format("CustomQuickButton{0}", index), false).ToList();

                        //There should only be one result...
                        if (resultControls.Count > 0 && resultControls[0] is Button) {
                            customButton = resultControls[0] as Button;
                        }

                        //If the button is found...
                        if (customButton != null) {
                            //Setup order ...
                            if (quickButtonSetup.OrderType == "Market") {
                                // A Market order needs an open market. The closed state uses
                                // DarkGray on Black, the same look LoadCustomQuickButtons gives
                                // selected-position buttons when it creates them.
                                if (GuiEnvironment.IsMarketOpenNow()) {
                                    customButton.BackColor = quickButtonSetup.BackgroundColor;
                                    customButton.ForeColor = quickButtonSetup.TextColor;
                                    customButton.Enabled = true;
                                } else {
                                    customButton.BackColor = Color.DarkGray;
                                    customButton.ForeColor = Color.Black;
                                    customButton.Enabled = false;
                                }
                            } else {
                                // Non-market types, for example Limit, are enabled with their
                                // configured colours regardless of market hours.
                                customButton.BackColor = quickButtonSetup.BackgroundColor;
                                customButton.ForeColor = quickButtonSetup.TextColor;
                                customButton.Enabled = true;
                            }
                        }
                    }

                    index++;
                }
            } else {
                // While the market is open the four buttons follow enabled and get the matching
                // colour set. Outside market hours they are disabled and greyed even when enabled
                // is true.
                if (GuiEnvironment.IsMarketOpenNow()) {
                    buttonFlatten.Enabled = enabled;
                    buttonHalf.Enabled = enabled;
                    buttonDouble.Enabled = enabled;
                    buttonReverse.Enabled = enabled;

                    if (enabled) {
                        SetTradeButtonsEnabledColors();
                    } else {
                        SetTradeButtonsDisabledColors();
                    }
                } else {
                    buttonFlatten.Enabled = false;
                    buttonHalf.Enabled = false;
                    buttonDouble.Enabled = false;
                    buttonReverse.Enabled = false;
                    SetTradeButtonsDisabledColors();
                }

                // Limit Out is not tied to market hours and always follows the enabled argument.
                buttonLimitOut.Enabled = enabled;
            }
        }

        /// <summary>
        /// Does nothing when BPlusActiveButtons is empty, leaving the default buttons and
        /// _customQuickButtonsLoaded unchanged. Otherwise it takes the five default buttons out of
        /// the panel without disposing them, so their fields still refer to live controls. It then
        /// disposes any earlier custom buttons and builds one new button per setup, so calling it
        /// again rebuilds the row from the current list.
        /// </summary>
        public void LoadCustomQuickButtons() {
            //Loading the quickbuttons...
            if (GuiEnvironment.BPlusActiveButtons.Count > 0) {
                //Remove the default buttons...
                if (flowLayoutPanelButtons.Controls.Contains(buttonFlatten)) {
                    flowLayoutPanelButtons.Controls.Remove(buttonFlatten);
                }

                if (flowLayoutPanelButtons.Controls.Contains(buttonHalf)) {
                    flowLayoutPanelButtons.Controls.Remove(buttonHalf);
                }

                if (flowLayoutPanelButtons.Controls.Contains(buttonDouble)) {
                    flowLayoutPanelButtons.Controls.Remove(buttonDouble);
                }

                if (flowLayoutPanelButtons.Controls.Contains(buttonReverse)) {
                    flowLayoutPanelButtons.Controls.Remove(buttonReverse);
                }

                if (flowLayoutPanelButtons.Controls.Contains(buttonLimitOut)) {
                    flowLayoutPanelButtons.Controls.Remove(buttonLimitOut);
                }


                //Get the list of controls to be deleted.
                List<Control> deleteControls = new List<Control>();
                // Matching buttons are gathered into a separate list first, because removing them
                // while enumerating Controls would change the collection being iterated.
                foreach (Control flowControl in flowLayoutPanelButtons.Controls) {
                    if (flowControl is Button && ((Button)flowControl).Name.StartsWith("CustomQuickButton")) {
                        deleteControls.Add(flowControl);
                    }
                }

                //Remove the controls...
                foreach(Control control in deleteControls) {
                    flowLayoutPanelButtons.Controls.Remove(control);
                    // Custom buttons are disposed once removed because nothing else refers to
                    // them, unlike the default buttons above.
                    control.Dispose();
                }

                //create the new quick buttons...                                
                //Adjust for font size
                double adjustFactor = GuiEnvironment.GetFontAdjustFactor(this.Font);

                // Sizes scale only when the font factor exceeds 1. At a factor of 1.25, Left
                // becomes Convert.ToInt32(3.75) = 4, the size becomes 75 x 29 (23 × 1.25 = 28.75
                // rounds to 29), and the vertical step becomes 36 (29 × 1.25 = 36.25). At a factor
                // of 1 or less, the base values 3, 60 x 23 and 29 are used.
                int yPosition = 1;
                int index = 0;
                foreach (CyleNia.TIProGUI.QuickButtonSetup quickButtonSetup in GuiEnvironment.BPlusActiveButtons) {
                    // Buttons for "Selected Positions" start grey and disabled until
                    // SetTradeButtonsEnabledStatus enables them; every other scope starts enabled
                    // in its own colours. Tag keeps the setup so buttonCustom_Click can read it
                    // back, and the indexed name is how SetTradeButtonsEnabledStatus finds the
                    // button again.
                    Button button = new Button() {
                        Name = string.Format("CustomQuickButton{0}", index),
                        Text = quickButtonSetup.ButtonName,
                        BackColor = quickButtonSetup.OrderApplyTo != "Selected Positions" ? quickButtonSetup.BackgroundColor : Color.DarkGray,
                        ForeColor = quickButtonSetup.OrderApplyTo != "Selected Positions" ? quickButtonSetup.TextColor : Color.Black,
                        Enabled = quickButtonSetup.OrderApplyTo != "Selected Positions" ? true : false,
                        FlatStyle = FlatStyle.Standard,
                        Top = yPosition,
                        Left = adjustFactor > 1 ? Convert.ToInt32(3d * adjustFactor) : 3,
                        Size = new Size(adjustFactor > 1 ? Convert.ToInt32(60d * adjustFactor) : 60, adjustFactor > 1 ? Convert.ToInt32(23d * adjustFactor) : 23),
                        Tag = quickButtonSetup
                    };

                    button.Click += buttonCustom_Click;

                    flowLayoutPanelButtons.Controls.Add(button);
                    // SetChildIndex puts each button at child position index, so the custom
                    // buttons lead the panel in list order ahead of any other children still
                    // present.
                    flowLayoutPanelButtons.Controls.SetChildIndex(button, index);

                    yPosition += adjustFactor > 1 ? Convert.ToInt32(29 * adjustFactor) : 29;

                    index++;
                }

                // From here on SetTradeButtonsEnabledStatus uses custom mode; this method never
                // sets the flag back to false.
                _customQuickButtonsLoaded = true;
            }
        }

        /// <summary>
        /// Applies one quick button setup to the Position in one row, and does nothing unless that
        /// Position and ModifyPosition are both non-null. A setup whose name, quantity, units,
        /// side, type and default price all match a built-in button, with DefaultButton set,
        /// repeats that built-in button's steps; any other setup goes to ModifyPositionQuickButton.
        /// Every branch needs a robot form with no pending action for the position. If a built-in
        /// signature matches while an action is pending, the custom branch is also refused, so
        /// nothing is sent.
        /// </summary>
        private void CreateQuickButtonOrderFromRowData(RowData rowData, QuickButtonSetup quickButtonSetup) {
            Position position = rowData.Data["object"] as Position;
            Robot robot = RobotUtils.FindExistingRobotForm();

            if (position != null && ModifyPosition != null) {
                if (quickButtonSetup.ButtonName == "Flatten" && 
                    quickButtonSetup.OrderQuantity == 1 && 
                    quickButtonSetup.OrderQuantityUnits == "Position" && 
                    quickButtonSetup.OrderSide == "Sell" && 
                    quickButtonSetup.OrderType == "Market" && 
                    quickButtonSetup.OrderDefaultPrice == "Last" && 
                    quickButtonSetup.DefaultButton &&
                    robot != null &&
                    !robot.PendingActionForPosition(position)) {
                    //Flatten button type
                    var matchingOrders = (from i in _orders.ToList()
                                           where (i.Instrument == position.Instrument &&
                                                 ((position.Shares > 0 && !i.Buy) || (position.Shares < 0 && i.Buy)) &&
                                                 i.TradeType == TradeType.Market &&
                                                 i.GoodAfterTime == null &&
                                                 (i.Status == TradeOrderStatus.Submitted))
                                          select i);

                    // The query keeps submitted market orders with no good-after time on the same
                    // instrument and on the closing side: sell orders for a long, buy orders for a
                    // short. For a flat position neither side test holds, so nothing matches and
                    // no prompt appears.
                    if (matchingOrders.Count() > 0) {
                        if (MessageBox.Show(
                            string.Format("There is an existing unfilled exit order for {0}.  Are you sure you want to enter another one?", position.Symbol),
                            "Exiting Exit Order",
                            MessageBoxButtons.YesNo
                        ) == System.Windows.Forms.DialogResult.No) {
                            // This return leaves only the current row, so callers looping over
                            // several rows go on to the next one.
                            return;
                        }
                    }

                    SendMessage(string.Format("Flattening position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                    // Working orders on the instrument are cancelled before the flatten request is
                    // made.
                    if (CancelOrders != null) {
                        CancelOrders(position.Instrument, TradeOrderSource.ButtonFlatten);
                    }

                    ModifyPosition(position, -100, TradeOrderSource.ButtonFlatten);
                } else if (quickButtonSetup.ButtonName == "1/2" && 
                    quickButtonSetup.OrderQuantity == 1 && 
                    quickButtonSetup.OrderQuantityUnits == "1/2 Pos." && 
                    quickButtonSetup.OrderSide == "Sell" && 
                    quickButtonSetup.OrderType == "Market" && 
                    quickButtonSetup.OrderDefaultPrice == "Last" && 
                    quickButtonSetup.DefaultButton &&
                    robot != null &&
                    !robot.PendingActionForPosition(position)) {
                    //Half button type
                    decimal halfShares = Robot.GetShares(position, -50);

                    // Unlike Flatten, this duplicate test ignores side and matches on order size.
                    // halfShares comes from Robot.GetShares with the same -50 that is later handed
                    // to ModifyPosition.
                    var matchingOrders = (from i in _orders.ToList()
                                           where (i.Instrument == position.Instrument &&
                                                  i.Shares == halfShares &&
                                                  i.TradeType == TradeType.Market &&
                                                  i.GoodAfterTime == null &&
                                                  (i.Status == TradeOrderStatus.Submitted))
                                          select i);

                    if (matchingOrders.Count() > 0) {
                        if (MessageBox.Show(
                            string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", halfShares.ToString(), position.Symbol),
                            "Exiting Exit Order",
                            MessageBoxButtons.YesNo
                        ) == System.Windows.Forms.DialogResult.No) {
                            // Declining leaves this position unchanged; the caller still processes
                            // any remaining rows.
                            return;
                        }
                    }

                    SendMessage(string.Format("Halfing position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                    // Half does not call CancelOrders, so existing orders on the instrument stay
                    // in place.
                    ModifyPosition(position, -50, TradeOrderSource.ButtonHalf);
                } else if (quickButtonSetup.ButtonName == "Double" && 
                    quickButtonSetup.OrderQuantity == 1 && 
                    quickButtonSetup.OrderQuantityUnits == "Position" && 
                    quickButtonSetup.OrderSide == "Buy" && 
                    quickButtonSetup.OrderType == "Market" && 
                    quickButtonSetup.OrderDefaultPrice == "Last" && 
                    quickButtonSetup.DefaultButton &&
                    robot != null &&
                    !robot.PendingActionForPosition(position)) {
                    //Double button type
                    decimal doubleShares = Robot.GetShares(position, 100);

                    // The duplicate test compares order size against Robot.GetShares(position,
                    // 100), the same figure passed to ModifyPosition below.
                    var matchingOrders = (from i in _orders.ToList()
                                           where (i.Instrument == position.Instrument &&
                                                  i.Shares == doubleShares &&
                                                  i.TradeType == TradeType.Market &&
                                                  i.GoodAfterTime == null &&
                                                  (i.Status == TradeOrderStatus.Submitted))
                                          select i);

                    if (matchingOrders.Count() > 0) {
                        if (MessageBox.Show(
                            string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", doubleShares.ToString(), position.Symbol),
                            "Exiting Exit Order",
                            MessageBoxButtons.YesNo
                        ) == System.Windows.Forms.DialogResult.No) {
                            return;
                        }
                    }

                    SendMessage(string.Format("Doubling position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                    // Double, like Half, leaves existing orders uncancelled.
                    ModifyPosition(position, 100, TradeOrderSource.ButtonDouble);
                } else if (quickButtonSetup.ButtonName == "Reverse" && 
                    quickButtonSetup.OrderQuantity == 2 && 
                    quickButtonSetup.OrderQuantityUnits == "Position" && 
                    quickButtonSetup.OrderSide == "Reverse" && 
                    quickButtonSetup.OrderType == "Market" && 
                    quickButtonSetup.OrderDefaultPrice == "Last" && 
                    quickButtonSetup.DefaultButton &&
                    robot != null &&
                    !robot.PendingActionForPosition(position)) {
                    //Reverse button type
                    decimal reverseShares = Robot.GetShares(position, -200);

                    // The size to match is Robot.GetShares(position, -200), the figure later
                    // handed to ModifyPosition for the reverse.
                    var matchingOrders = (from i in _orders.ToList()
                                           where (i.Instrument == position.Instrument &&
                                                  i.Shares == reverseShares &&
                                                  i.TradeType == TradeType.Market &&
                                                  i.GoodAfterTime == null &&
                                                  (i.Status == TradeOrderStatus.Submitted))
                                          select i);

                    if (matchingOrders.Count() > 0) {
                        if (MessageBox.Show(
                            string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", reverseShares.ToString(), position.Symbol),
                            "Exiting Exit Order",
                            MessageBoxButtons.YesNo
                        ) == System.Windows.Forms.DialogResult.No) {
                            return;
                        }
                    }

                    SendMessage(string.Format("Reversing position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                    //Remove the time stop, stop loss, and target orders from the position to prevent mass confusion...
                    position.TimeStopOrder = new List<TradeOrder>();
                    // Fresh empty lists are assigned rather than null, so code reading these
                    // members still finds a list, now with no entries.
                    position.StopLossOrder = new List<TradeOrder>();
                    position.TargetOrder = new List<TradeOrder>();

                    // The cancel runs after the lists are cleared and before the reverse request,
                    // matching the order buttonReverse_Click uses.
                    if (CancelOrders != null) {
                        CancelOrders(position.Instrument, TradeOrderSource.ButtonReverse);
                    }

                    ModifyPosition(position, -200, TradeOrderSource.ButtonReverse);
                } else if (ModifyPositionQuickButton != null &&
                    robot != null &&
                    !robot.PendingActionForPosition(position)) {
                    //quickButtonSetup is a CUSTOM quick button...
                    ModifyPositionQuickButton(position, quickButtonSetup, TradeOrderSource.QuickButtonPositionGrid);
                }                
            }
        }

        /// <summary>
        /// Reads the QuickButtonSetup from the clicked button's Tag and records a use case named
        /// after the button. It then dispatches on OrderApplyTo: selected rows, long rows, short
        /// rows, all rows, or the symbol and account in OrderEntryControl. An OrderApplyTo value
        /// outside these five only records the use.
        /// </summary>
        private void buttonCustom_Click(object sender, EventArgs e) {
            Button SenderButton = sender as Button;

            if (SenderButton != null) {
                CyleNia.TIProGUI.QuickButtonSetup quickButtonSetup = SenderButton.Tag as CyleNia.TIProGUI.QuickButtonSetup;

                if (quickButtonSetup != null) {
                    // The dialog is built with the selected-row count for every click, although it
                    // is shown only for the built-in Limit Out setup.
                    LimitOutForm limitOutForm = new LimitOutForm(this.SelectedPositionCount());

                    //Record a usage since we did take an action...
                    GuiEnvironment.RecordUseCase(string.Format("Robot.Main.PositionsGrid.{0}", quickButtonSetup.ButtonName), _sendManager);

                    if (quickButtonSetup.OrderApplyTo == "Selected Positions") {
                        if (quickButtonSetup.ButtonName == "Limit Out" && 
                            quickButtonSetup.OrderQuantity == 1 && 
                            quickButtonSetup.OrderQuantityUnits == "Position" && 
                            quickButtonSetup.OrderSide == "Sell" && 
                            quickButtonSetup.OrderType == "Limit" && 
                            quickButtonSetup.OrderDefaultPrice == "Prompt" && 
                            quickButtonSetup.DefaultButton) {
                            //Limit Out button type
                            if (limitOutForm.ShowDialog() != DialogResult.OK) {
                                return;
                            }

                            // One offset from a single dialog is applied to every selected
                            // position through SubmitLimitExitOrders; cancelling the dialog sends
                            // nothing.
                            SubmitLimitExitOrders(limitOutForm.LimitOffset);
                        } else {
                            // Each selected row is handled separately, so declining a duplicate
                            // prompt for one row does not stop the others.
                            foreach (DataGridViewRow selectedRow in dataGridView1.SelectedRows) {
                                var source = selectedRow.DataBoundItem as RowData;

                                if (source != null) {
                                    CreateQuickButtonOrderFromRowData(source, quickButtonSetup);
                                }
                            }
                        }
                    } else if (quickButtonSetup.OrderApplyTo == "Long Positions") {
                        // The rows are copied to a list first, and only rows whose Position has
                        // Shares > 0 are used; flat positions match neither the long nor the short
                        // filter.
                        foreach (DataGridViewRow selectedRow in dataGridView1.Rows.OfType<DataGridViewRow>().ToList()) {
                            var source = selectedRow.DataBoundItem as RowData;

                            if (source != null && source.Data.ContainsKey("object")) {
                                Position position = source.Data["object"] as Position;

                                if (position != null && position.Shares > 0) {
                                    CreateQuickButtonOrderFromRowData(source, quickButtonSetup);
                                }
                            }
                        }
                    } else if (quickButtonSetup.OrderApplyTo == "Short Positions") {
                        foreach (DataGridViewRow selectedRow in dataGridView1.Rows.OfType<DataGridViewRow>().ToList()) {
                            var source = selectedRow.DataBoundItem as RowData;

                            if (source != null && source.Data.ContainsKey("object")) {
                                Position position = source.Data["object"] as Position;

                                // Shares < 0 picks out shorts only.
                                if (position != null && position.Shares < 0) {
                                    CreateQuickButtonOrderFromRowData(source, quickButtonSetup);
                                }
                            }
                        }
                    } else if (quickButtonSetup.OrderApplyTo == "All Positions") {
                        // Every row with RowData is passed on, flat positions included. Unlike the
                        // long and short branches, this one does not check for an "object" key
                        // first.
                        foreach (DataGridViewRow selectedRow in dataGridView1.Rows.OfType<DataGridViewRow>().ToList()) {
                            var source = selectedRow.DataBoundItem as RowData;

                            if (source != null) {                                
                                CreateQuickButtonOrderFromRowData(source, quickButtonSetup);
                            }
                        }
                    } else if (quickButtonSetup.OrderApplyTo == "Symbol Linking") {
                        // fakePositionRowData wraps a single found position so the same per-row
                        // method used for grid rows can be reused.
                        string SelectedSymbol = null;
                        Position symbolPosition = null;
                        RowData fakePositionRowData = new RowData();

                        if (this.OrderEntryControl != null) {
                            SelectedSymbol = this.OrderEntryControl.Symbol;

                            // Needs both an account and a non-empty symbol. The query keeps open
                            // (Shares != 0) positions for that symbol and account, and First takes
                            // the earliest if there are several.
                            if (this.OrderEntryControl.OrderAccount != null && !string.IsNullOrEmpty(SelectedSymbol)) {
                                //Get the open position for the selected symbol and account...
                                var positions = from i in Positions.ToList()
                                                where i.Symbol == SelectedSymbol && i.Shares != 0 && i.Account == this.OrderEntryControl.OrderAccount
                                                select i;

                                if (positions.Count() > 0) {
                                    symbolPosition = positions.First();
                                    fakePositionRowData.Data.Add("object", symbolPosition);
                                }

                                // With an open position the setup is applied to it; with none, the
                                // CreatePositionQuickButton delegate, if one is set, is asked to
                                // open the position together with the quick button order.
                                if (symbolPosition != null && fakePositionRowData != null) {                                    
                                    CreateQuickButtonOrderFromRowData(fakePositionRowData, quickButtonSetup);
                                } else {
                                    if (CreatePositionQuickButton != null) {
                                        //No open position, so let the delegate create the position and the custom quick button order
                                        CreatePositionQuickButton(SelectedSymbol, this.OrderEntryControl.OrderAccount, quickButtonSetup, TradeOrderSource.QuickButtonPositionGrid);
                                    }
                                }
                            } else {
                                // Shown when the account is null or the symbol is empty. If
                                // OrderEntryControl itself is null the click does nothing further.
                                MessageBox.Show(this, "A symbol and account must be selected in Order Entry.", "Order Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Flattens each selected row whose Position exists, given that ModifyPosition is set and
        /// the robot form is found with no pending action. A duplicate closing-side market order
        /// raises a prompt, and answering No returns from the whole handler, so later selected rows
        /// are not processed. Otherwise the step is logged, orders on the instrument are cancelled,
        /// and ModifyPosition is called with -100.
        /// </summary>
        private void buttonFlatten_Click(object sender, EventArgs e) {
            //Record a usage since we did take an action...
            GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.Flatten", _sendManager);
            Robot robot = RobotUtils.FindExistingRobotForm();

            foreach (DataGridViewRow dataGridRow in dataGridView1.SelectedRows) {
                var source = dataGridRow.DataBoundItem as RowData;

                if (source != null) {
                    // Data["object"] is read without a ContainsKey check, unlike
                    // LinkToTradeEntryForms.
                    Position position = source.Data["object"] as Position;

                    if (position != null && ModifyPosition != null && robot != null && !robot.PendingActionForPosition(position)) {
                        var matchingOrders = (from i in _orders.ToList()
                                               where (i.Instrument == position.Instrument &&
                                                     ((position.Shares > 0 && !i.Buy) || (position.Shares < 0 && i.Buy)) &&
                                                     i.TradeType == TradeType.Market &&                                                     
                                                     i.GoodAfterTime == null &&
                                                     (i.Status == TradeOrderStatus.Submitted))
                                              select i);

                        if (matchingOrders.Count() > 0) {
                            if (MessageBox.Show(
                                string.Format("There is an existing unfilled exit order for {0}.  Are you sure you want to enter another one?", position.Symbol),
                                "Exiting Exit Order",
                                MessageBoxButtons.YesNo
                            ) == System.Windows.Forms.DialogResult.No) {
                                return;
                            }
                        }

                        SendMessage(string.Format("Flattening position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                        if (CancelOrders != null) {
                            CancelOrders(position.Instrument, TradeOrderSource.ButtonFlatten);
                        }

                        // Same call and order source as the built-in Flatten branch of
                        // CreateQuickButtonOrderFromRowData, so both paths send an identical
                        // request.
                        ModifyPosition(position, -100, TradeOrderSource.ButtonFlatten);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Flatten, except the duplicate test matches orders of size
        /// Robot.GetShares(position, -50) on either side, and no orders are cancelled before
        /// ModifyPosition is called with -50. Declining a prompt ends the loop over selected rows.
        /// </summary>
        private void buttonHalf_Click(object sender, EventArgs e) {
            //Record a usage since we did take an action...
            GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.Half", _sendManager);
            Robot robot = RobotUtils.FindExistingRobotForm();

            foreach (DataGridViewRow dataGridRow in dataGridView1.SelectedRows) {
                var source = dataGridRow.DataBoundItem as RowData;

                if (source != null) {
                    Position position = source.Data["object"] as Position;

                    if (position != null && ModifyPosition != null && robot != null && !robot.PendingActionForPosition(position)) {
                        decimal halfShares = Robot.GetShares(position, -50);

                        var matchingOrders = (from i in _orders.ToList()
                                               where (i.Instrument == position.Instrument &&
                                                      i.Shares == halfShares &&
                                                      i.TradeType == TradeType.Market &&
                                                      i.GoodAfterTime == null &&
                                                      (i.Status == TradeOrderStatus.Submitted))
                                              select i);

                        if (matchingOrders.Count() > 0) {
                            if (MessageBox.Show(
                                string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", halfShares.ToString(), position.Symbol),
                                "Exiting Exit Order",
                                MessageBoxButtons.YesNo
                            ) == System.Windows.Forms.DialogResult.No) {
                                return;
                            }
                        }

                        SendMessage(string.Format("Halfing position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                        ModifyPosition(position, -50, TradeOrderSource.ButtonHalf);
                    }
                }
            }
        }

        /// <summary>
        /// Like Half, but the size is Robot.GetShares(position, 100), ModifyPosition receives 100,
        /// and the source is ButtonDouble. Existing orders are not cancelled, and declining a
        /// prompt ends the loop.
        /// </summary>
        private void buttonDouble_Click(object sender, EventArgs e) {
            //Record a usage since we did take an action...
            GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.Double", _sendManager);
            Robot robot = RobotUtils.FindExistingRobotForm();

            foreach (DataGridViewRow dataGridRow in dataGridView1.SelectedRows) {
                var source = dataGridRow.DataBoundItem as RowData;

                if (source != null) {
                    Position position = source.Data["object"] as Position;

                    if (position != null && ModifyPosition != null && robot != null && !robot.PendingActionForPosition(position)) {
                        decimal doubleShares = Robot.GetShares(position, 100);

                        var matchingOrders = (from i in _orders.ToList()
                                               where (i.Instrument == position.Instrument &&
                                                      i.Shares == doubleShares &&
                                                      i.TradeType == TradeType.Market &&
                                                      i.GoodAfterTime == null &&
                                                      (i.Status == TradeOrderStatus.Submitted))
                                              select i);

                        if (matchingOrders.Count() > 0) {
                            if (MessageBox.Show(
                                string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", doubleShares.ToString(), position.Symbol),
                                "Exiting Exit Order",
                                MessageBoxButtons.YesNo
                            ) == System.Windows.Forms.DialogResult.No) {
                                return;
                            }
                        }

                        SendMessage(string.Format("Doubling position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                        ModifyPosition(position, 100, TradeOrderSource.ButtonDouble);
                    }
                }
            }
        }

        /// <summary>
        /// Like Double, but sized with Robot.GetShares(position, -200). The position's time stop,
        /// stop loss and target lists are emptied and its instrument's orders cancelled before
        /// ModifyPosition receives -200. Declining a prompt ends the loop over selected rows.
        /// </summary>
        private void buttonReverse_Click(object sender, EventArgs e) {
            //Record a usage since we did take an action...
            GuiEnvironment.RecordUseCase("Robot.Main.PositionsGrid.Reverse", _sendManager);
            Robot robot = RobotUtils.FindExistingRobotForm();

            foreach (DataGridViewRow dataGridRow in dataGridView1.SelectedRows) {
                var source = dataGridRow.DataBoundItem as RowData;

                if (source != null) {
                    Position position = source.Data["object"] as Position;

                    if (position != null && ModifyPosition != null && robot != null && !robot.PendingActionForPosition(position)) {
                        decimal reverseShares = Robot.GetShares(position, -200);

                        var matchingOrders = (from i in _orders.ToList()
                                               where (i.Instrument == position.Instrument &&
                                                      i.Shares == reverseShares &&
                                                      i.TradeType == TradeType.Market &&
                                                      i.GoodAfterTime == null &&
                                                      (i.Status == TradeOrderStatus.Submitted))
                                              select i);

                        if (matchingOrders.Count() > 0) {
                            if (MessageBox.Show(
                                string.Format("There is an existing unfilled exit order for {0} shares of {1}.  Are you sure you want to enter another one?", reverseShares.ToString(), position.Symbol),
                                "Exiting Exit Order",
                                MessageBoxButtons.YesNo
                            ) == System.Windows.Forms.DialogResult.No) {
                                return;
                            }
                        }

                        SendMessage(string.Format("Reversing position in {0} (currently {1} shares)", position.Symbol, position.Shares.ToString()), "PositionsGrid");

                        //Remove the time stop, stop loss, and target orders from the position to prevent mass confusion...
                        position.TimeStopOrder = new List<TradeOrder>();
                        // The lists are replaced on the Position before CancelOrders runs, the
                        // same sequence as the Reverse branch in
                        // CreateQuickButtonOrderFromRowData.
                        position.StopLossOrder = new List<TradeOrder>();
                        position.TargetOrder = new List<TradeOrder>();

                        if (CancelOrders != null) {
                            CancelOrders(position.Instrument, TradeOrderSource.ButtonReverse);
                        }

                        ModifyPosition(position, -200, TradeOrderSource.ButtonReverse);
                    }
                }
            }
        }
    }
}
