/*
 * Copies the choices made on the Options form into two places: the shared GuiEnvironment state
 * that running windows read, and the _userConfig object that holds the user's settings. It then
 * tells already-open windows to reapply grid lines, row highlight, snap-to-grid and font. Several
 * radio button handlers only record a choice in a field (_integSupport, _layoutSelection, _tzID),
 * and btnSave_Click reads those fields rather than the controls. The time zone list mixes
 * TimeZoneInfo objects with one local-time text entry, and both the lookup and the selection
 * handler map that entry to _local. When the form is shown, Options_VisibleChanged fills the font
 * controls from _userConfig.Fonts and positions the connection controls against the current font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EldeLio
{
    public partial class Options : Form, ICultureListener, IMessageFilter
    {
        /// <summary>
        /// The ToList call fixes the list before the loop, so a form opening or closing during a
        /// SetSnapToGrid call does not disturb the walk. Forms that are not ISnapToGrid are passed
        /// over. The value sent is whatever GuiEnvironment.SnapToGrid holds, which is why
        /// btnSave_Click sets it just before calling this.
        /// </summary>
        public void SetSnapToGrid()
        {
            // PURPOSE: loops through open forms so that we may set them to their default modes

            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                //reset them to their default modes

                ISnapToGrid snapable = form as ISnapToGrid; // Skips the main window, for this reason the main window listens to the event, can be used to skip any other window.
                if (snapable != null)
                {
                    snapable.SetSnapToGrid(GuiEnvironment.SnapToGrid);
                }
            }
        }

        /// <summary>
        /// Walks the same fixed snapshot as SetSnapToGrid, but chooseRowSelect takes no argument.
        /// For that reason btnSave_Click sets GuiEnvironment.HighlightGridRow before calling this.
        /// </summary>
        public void setRowHighlight()
        {
            // PURPOSE: loops through open forms so that we may set them to their default modes

            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                //reset them to their default modes
                    
                IRowSelect rowSelect = form as IRowSelect; // Skips the main window, for this reason the main window listens to the event, can be used to skip any other window.
                if (rowSelect != null)
                {
                    rowSelect.chooseRowSelect();
                }
            }
        }

        /// <summary>
        /// CheckedChanged fires on both check and uncheck, so the Checked test ignores the event
        /// from the button being left. _integSupport true is what
        /// GuiEnvironment.IntegrationSupportSingleClick receives on save.
        /// </summary>
        private void rdoClick_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoClick.Checked)
            {
                _integSupport = true;
            }
        }

        /// <summary>
        /// The double-click counterpart stores false. Because of the Checked test, only the button
        /// that becomes checked writes the field.
        /// </summary>
        private void rdoDoubleClick_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoDoubleClick.Checked)
            {
                _integSupport = false;
            }
        }
        /// <summary>
        /// Returns the position of the first combo item whose font name equals f.Name. Only the
        /// name is compared, so size and style play no part. For example, items named A, B and C
        /// with f named B give 1. If nothing matches it returns -1; the caller puts that into
        /// SelectedIndex, which clears the selection and later makes btnSave_Click skip the font
        /// update.
        /// </summary>
        private int retrieveFontInfo(System.Drawing.Font f)
        {

            int selectedIndex = 0;
            foreach (object o in cboFont.Items)
            {
                FontCbo font = (FontCbo)o;
                if (font.ComboFont.Name == f.Name)
                {
                    return selectedIndex;
                }
                selectedIndex = selectedIndex + 1;

            }
            return -1;

        }
        /// <summary>
        /// Scans every entry and keeps the last one whose Id equals _userConfig.TimeZone, returning
        /// null if none matches. When the saved Id is _local's Id, both the local-time text entry
        /// and a system zone with that Id can match, and either way the result is _local.
        /// </summary>
        private TimeZoneInfo retrieveTZInfo()
        {
            TimeZoneInfo tzInfo = null;
            foreach (object o in lstTimeZone.Items)
            {
                TimeZoneInfo option;
                // This is an exact type comparison, so the local-time entry added by
                // loadTimeZoneTab, which is not a TimeZoneInfo, is treated as _local.
                if (typeof(TimeZoneInfo) != o.GetType())
                {
                    option = _local; 
                }
                else
                {
                    option = (TimeZoneInfo)o;
                }
                if (option.Id == _userConfig.TimeZone)
                {
                    if (_userConfig.TimeZone == _local.Id)
                    {
                        tzInfo = _local;
                    }
                    else
                    {
                        tzInfo = option;
                    }
                }
            }
            return tzInfo;
        }

        /// <summary>
        /// Builds the list in a fixed order: first a zone found by an Id read from _timeZone, then
        /// the local-time text, then every system zone. If that first lookup throws, for example
        /// when no zone has the Id, the empty catch drops it and the list starts with the
        /// local-time entry, so list positions are not fixed. Entries are appended, never replaced.
        /// </summary>
        private void loadTimeZoneTab()
        {
            try
            {
                TimeZoneInfo utc = TimeZoneInfo.FindSystemTimeZoneById(_timeZone.Node("TIME").PropertyForCulture("TEXT", "***"));
                lstTimeZone.Items.Add(utc);
            }
            catch
            {
            }

            // The text is added as it is, not as a TimeZoneInfo. retrieveTZInfo and
            // lstTimeZone_SelectedIndexChanged recognise it by its type.
            lstTimeZone.Items.Add(_phrases.Node("LOCAL_TIME").PropertyForCulture("TEXT", "***"));
            foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones())
            {  
                lstTimeZone.Items.Add(zone);

            }
        }

        /// <summary>
        /// A selected item that is not a TimeZoneInfo is read as the local-time text entry. Every
        /// other selected item is cast straight to TimeZoneInfo.
        /// </summary>
        private void lstTimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Only _tzID changes here. _userConfig.TimeZone takes the value when btnSave_Click
            // runs, so nothing is stored until save.
            if (lstTimeZone.SelectedItem != null && !(lstTimeZone.SelectedItem is TimeZoneInfo))
            {
                _tzID = _local.Id;
                return;
            }
            TimeZoneInfo t = (TimeZoneInfo)lstTimeZone.SelectedItem;
            _tzID = t.Id;
        }

        /// <summary>
        /// _layoutSelection codes are 0 for this button, 1 for rdoNever and 2 for rdoAsk.
        /// btnSave_Click copies the code into _userConfig.Layouts.
        /// </summary>
        private void rdoAlways_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoAlways.Checked)
            {
                _layoutSelection = 0;

            }

        }

        private void rdoNever_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoNever.Checked)
            {
                _layoutSelection = 1;
            }
        }

        /// <summary>
        /// As with the other two, the write happens only when this button becomes checked, so the
        /// uncheck event of the previous choice leaves the code alone.
        /// </summary>
        private void rdoAsk_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoAsk.Checked)
            {
                _layoutSelection = 2;
            }

        }

        /// <summary>
        /// Enables the controls that fit the chosen factory. HTTP gets the timeout slider and no
        /// proxy fields, while SOCKS gets proxy type, host and port but not the timeout. The two
        /// checks are separate, so a factory reporting both ends in the SOCKS state, and one
        /// reporting neither leaves every control as it was.
        /// </summary>
        private void cboConnection_SelectedIndexChanged(object sender, EventArgs e)
        {
            ConnectionFactoryWrapper connection = (ConnectionFactoryWrapper)cboConnection.SelectedItem;
            if (connection.Factory.UsesHTTP())
            {
                cboProxyType.Enabled = false;
                txtHost.Enabled = false;
                txtPassword.Enabled = false;
                txtPort.Enabled = false;
                txtUserName.Enabled = false;
                trackTimeout.Enabled = true;

            }
            if (connection.Factory.UsesSocks())
            {
                cboProxyType.Enabled = true;
                txtHost.Enabled = true;
                txtPort.Enabled = true;
                trackTimeout.Enabled = false;
                // Proxy type index 1, which save stores as version 5, turns user name and password
                // on. Any other index turns them off.
                if (cboProxyType.SelectedIndex == 1)
                {
                    txtUserName.Enabled = true;
                    txtPassword.Enabled = true;
                }
                else
                {
                    txtUserName.Enabled = false;
                    txtPassword.Enabled = false;
                }
            }

        }

        /// <summary>
        /// Copies every setting in one pass and then sets DialogResult to OK. Text fields that fail
        /// to parse store 0, and combo boxes with no selection store a fixed default text. An
        /// exception outside the font block stops the remaining steps before DialogResult is set,
        /// so the later settings are not stored.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            //saving connection
            ConnectionFactoryWrapper connection = cboConnection.SelectedItem as ConnectionFactoryWrapper;
            // A null selection, or an item of another type, leaves the connection factory and the
            // saved connection unchanged.
            if (connection != null)
            {
                _connectionMaster.ConnectionBase.ConnectionFactory = connection.Factory;
                _connectionHelper.SaveConnection(connection.ToString());
            }

            // save HTTP timeout
            HttpConnection.Timeout = trackTimeout.Value;
            _userConfig.HttpTimeout = trackTimeout.Value;
            //save layout setting
            _userConfig.Layouts = _layoutSelection;
            // These two are kept opposite: checking the box turns window location memory off.
            GuiEnvironment.openRelativeToMainWindow = chkOpenRelativeToMainWindow.Checked;
            GuiEnvironment.ConfigWindowRemembersLocation = !chkOpenRelativeToMainWindow.Checked;
            _userConfig.OpenRelativeToMainWindow = chkOpenRelativeToMainWindow.Checked;
            GuiEnvironment.openInDockWindow = chkOpenInDockWindow.Checked;
            _userConfig.OpenInDockWindow = chkOpenInDockWindow.Checked;
            GuiEnvironment.showDockedWindowInstructions = chkShowDockedWindowInstructions.Checked;
            _userConfig.ShowDockedWindowInstructions = chkShowDockedWindowInstructions.Checked;
            GuiEnvironment.autosizeColumns = chkAutosizeColumns.Checked;
            _userConfig.AutosizeColumns = chkAutosizeColumns.Checked;
            GuiEnvironment.ignoreMinColumnSizes = chkIgnoreMinColumnSizes.Checked;
            _userConfig.IgnoreMinColumnSizes = chkIgnoreMinColumnSizes.Checked;
            //Save connection setting
            _userConfig.SocksHost = txtHost.Text;
            _userConfig.SocksPort = txtPort.Text;
            _userConfig.SocksUserName = txtUserName.Text;
            _userConfig.SocksPassword = txtPassword.Text;

            // Index 0 stores SOCKS version 4. Any other index stores 5, including -1 when nothing
            // is selected.
            if (cboProxyType.SelectedIndex == 0)
            {
                _userConfig.SocksVersion = "4";
            }
            else
            {
                _userConfig.SocksVersion = "5";
            }

            // The static TcpIpConnection values are read back from _userConfig after it is filled,
            // so both hold the same text.
            TcpIpConnection.SocksUsername = _userConfig.SocksUserName;
            TcpIpConnection.SocksPassword = _userConfig.SocksPassword;
            TcpIpConnection.SocksAddress = _userConfig.SocksHost;
            TcpIpConnection.SocksPort = _userConfig.SocksPort;
            TcpIpConnection.SetSocksVersion(_userConfig.SocksVersion);

            // The login manager is reset only after the factory and every SOCKS value above are
            // written, so it runs with them already in place.
            _connectionMaster.LoginManager.HardReset();

            //save time zone settings
            _userConfig.TimeZone = _tzID;

            // Each GuiEnvironment flag is set before its broadcast call, because SetSnapToGrid
            // passes GuiEnvironment.SnapToGrid as it stands at that moment.
            GuiEnvironment.ShowGridLines = chkShowGridLines.Checked;
            _userConfig.GridLines = chkShowGridLines.Checked;
            //save grid lines, row highlight and snap to grid
            setGridLines();

            GuiEnvironment.HighlightGridRow = chkHighlightRows.Checked;
            _userConfig.RowHighLight = chkHighlightRows.Checked;
            setRowHighlight();

            GuiEnvironment.SnapToGrid = checkBoxSnapToGrid.Checked;
            _userConfig.SnapToGrid = checkBoxSnapToGrid.Checked;
            SetSnapToGrid();

            _userConfig.ShowMilitaryTime = chkShowMilitaryTime.Checked;
            GuiEnvironment.ApplyShowMilitaryTime(_userConfig.ShowMilitaryTime);

            // The checkbox is inverted: checked selects the traditional config window and
            // unchecked the small one. The matching factory becomes
            // ConfigWindowWrapper.DefaultFactory.
            _userConfig.UseSmallConfigWindow = !checkBoxUseSmallConfig.Checked;
            GuiEnvironment.SmallConfigWindow = !checkBoxUseSmallConfig.Checked;
            if (_userConfig.UseSmallConfigWindow)
                ConfigWindowWrapper.DefaultFactory = new ConfigWindowWrapper.Factory(SmallConfigWindowWrapper.Factory);
            else
                ConfigWindowWrapper.DefaultFactory = new ConfigWindowWrapper.Factory(TraditionalConfigWindowWrapper.Factory);

            // Save user input for integration support.
            GuiEnvironment.IntegrationSupportSingleClick = _integSupport;
            _userConfig.IntegrationSupport = _integSupport;
            GuiEnvironment.IntegrationSupportUpDownKeys = chkUpDownLinking.Checked;
            _userConfig.UseUpDownKeys = chkUpDownLinking.Checked;

            
            _userConfig.SurfingEnabled = checkBoxSurfing.Checked;

            //save settings for the social media feeds settings
            GuiEnvironment.stTwitter = chkTwitter.Checked = false;
            _userConfig.StockTwitConnectTwitter = chkTwitter.Checked = false;
            GuiEnvironment.stFacebook = chkFaceBook.Checked = false;
            _userConfig.StockTwitConnectFaceBook = chkFaceBook.Checked = false;
            GuiEnvironment.stLinkedIn = chkLinkeIn.Checked = false;
            _userConfig.StockTwitConnectLinkedIn = chkLinkeIn.Checked = false;

            //save auto reconnect setting for brokers
            GuiEnvironment.AutoReconnectBrokers = chkAutoReconnectBrokers.Checked;
            _userConfig.AutoReconnectBrokers = chkAutoReconnectBrokers.Checked;

            // save revert to last value setting for profit and loss calculations
            GuiEnvironment.UseLastForPlCalculation = rbUseLastTradePrice.Checked;
            _userConfig.UseLastForPlCalculation = rbUseLastTradePrice.Checked;

            // save OEP default settings
            GuiEnvironment.OEPShowOrderConfirmationPopup = chkOEPShowOrderConfirmationPopup.Checked;
            _userConfig.OEPShowOrderConfirmationPopup = chkOEPShowOrderConfirmationPopup.Checked;

            // decimalResult and intResult are reused by every parse below. Parsing follows the
            // current culture's number format, and empty or unreadable text gives 0M; for example,
            // 12.5 stores 12.5 and abc stores 0.
            decimal decimalResult;
            if (decimal.TryParse(txtOEPDefaultOrderQuantity.Text, out decimalResult))
            {
                GuiEnvironment.OEPDefaultOrderQuantity = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultOrderQuantity = 0M;
            }
            _userConfig.OEPDefaultOrderQuantity = GuiEnvironment.OEPDefaultOrderQuantity;

            // The item's ToString text is stored, so the saved value is whatever the item
            // displays. With no selection, Shares is used.
            if (cboOEPDefaultOrderQuantityUnits.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultOrderQuantityUnits = cboOEPDefaultOrderQuantityUnits.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultOrderQuantityUnits = "Shares";
            }
            _userConfig.OEPDefaultOrderQuantityUnits = GuiEnvironment.OEPDefaultOrderQuantityUnits;

            GuiEnvironment.OEPOrderMatchPositions = chkOEPOrderMatchPositions.Checked;
            _userConfig.OEPOrderMatchPositions = chkOEPOrderMatchPositions.Checked;

            if (decimal.TryParse(txtOEPOrderIncrementDollars.Text, out decimalResult))
            {
                GuiEnvironment.OEPOrderIncrementDollars = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPOrderIncrementDollars = 0M;
            }
            _userConfig.OEPOrderIncrementDollars = GuiEnvironment.OEPOrderIncrementDollars;

            int intResult;
            // int.TryParse rejects fractions, so 10.5 entered here stores 0, not 10.
            if (int.TryParse(txtOEPOrderIncrementShares.Text, out intResult))
            {
                GuiEnvironment.OEPOrderIncrementShares = intResult;
            }
            else
            {
                GuiEnvironment.OEPOrderIncrementShares = 0;
            }
            _userConfig.OEPOrderIncrementShares = GuiEnvironment.OEPOrderIncrementShares;

            if (cboOEPDefaultOrderSide.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultOrderSide = cboOEPDefaultOrderSide.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultOrderSide = "Neutral";
            }
            _userConfig.OEPDefaultOrderSide = GuiEnvironment.OEPDefaultOrderSide;

            if (cboOEPDefaultOrderType.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultOrderType = cboOEPDefaultOrderType.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultOrderType = "Market";
            }
            _userConfig.OEPDefaultOrderType = GuiEnvironment.OEPDefaultOrderType;

            if (cboOEPDefaultOrderPrice.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultOrderPrice = cboOEPDefaultOrderPrice.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultOrderPrice = "Last";
            }
            _userConfig.OEPDefaultOrderPrice = GuiEnvironment.OEPDefaultOrderPrice;

            if (decimal.TryParse(txtOEPDefaultLimitPriceOffset.Text, out decimalResult))
            {
                GuiEnvironment.OEPDefaultLimitPriceOffset = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultLimitPriceOffset = 0M;
            }
            _userConfig.OEPDefaultLimitPriceOffset = GuiEnvironment.OEPDefaultLimitPriceOffset;

            if (cboOEPDefaultTIFSetting.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultTIFSetting = cboOEPDefaultTIFSetting.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultTIFSetting = "Day";
            }
            _userConfig.OEPDefaultTIFSetting = GuiEnvironment.OEPDefaultTIFSetting;

            if (int.TryParse(txtOEPDefaultTIFCustomValue.Text, out intResult))
            {
                GuiEnvironment.OEPDefaultTIFCustomValue = intResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultTIFCustomValue = 0;
            }
            _userConfig.OEPDefaultTIFCustomValue = GuiEnvironment.OEPDefaultTIFCustomValue;

            if (cboOEPDefaultTIFCustomIncrement.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultTIFCustomIncrement = cboOEPDefaultTIFCustomIncrement.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultTIFCustomIncrement = "Minutes";
            }
            _userConfig.OEPDefaultTIFCustomIncrement = GuiEnvironment.OEPDefaultTIFCustomIncrement;

            GuiEnvironment.OEPTIFFillAfterHours = chkOEPTIFFillAfterHours.Checked;
            _userConfig.OEPTIFFillAfterHours = chkOEPTIFFillAfterHours.Checked;

            if (int.TryParse(txtOEPDefaultTimeStopMinutes.Text, out intResult))
            {
                GuiEnvironment.OEPDefaultTimeStopMinutes = intResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultTimeStopMinutes = 0;
            }
            _userConfig.OEPDefaultTimeStopMinutes = GuiEnvironment.OEPDefaultTimeStopMinutes;

            if (cboOEPDefaultTimeStopSetting.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultTimeStopSetting = cboOEPDefaultTimeStopSetting.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultTimeStopSetting = "After Open";
            }
            _userConfig.OEPDefaultTimeStopSetting = GuiEnvironment.OEPDefaultTimeStopSetting;

            if (int.TryParse(txtOEPDefaultTimeStopDays.Text, out intResult))
            {
                GuiEnvironment.OEPDefaultTimeStopDays = intResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultTimeStopDays = 0;
            }
            _userConfig.OEPDefaultTimeStopDays = GuiEnvironment.OEPDefaultTimeStopDays;

            GuiEnvironment.OEPStopLoss = chkOEPStopLoss.Checked;
            _userConfig.OEPStopLoss = chkOEPStopLoss.Checked;

            if (decimal.TryParse(txtOEPDefaultStopLossValue.Text, out decimalResult))
            {
                GuiEnvironment.OEPDefaultStopLossValue = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultStopLossValue = 0M;
            }
            _userConfig.OEPDefaultStopLossValue = GuiEnvironment.OEPDefaultStopLossValue;

            if (cboOEPDefaultStopLossType.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultStopLossType = cboOEPDefaultStopLossType.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultStopLossType = "$";
            }
            _userConfig.OEPDefaultStopLossType = GuiEnvironment.OEPDefaultStopLossType;

            GuiEnvironment.OEPProfitTarget = chkOEPProfitTarget.Checked;
            _userConfig.OEPProfitTarget = chkOEPProfitTarget.Checked;

            if (decimal.TryParse(txtOEPDefaultProfitTargetValue.Text, out decimalResult))
            {
                GuiEnvironment.OEPDefaultProfitTargetValue = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPDefaultProfitTargetValue = 0M;
            }
            _userConfig.OEPDefaultProfitTargetValue = GuiEnvironment.OEPDefaultProfitTargetValue;

            if (cboOEPDefaultProfitTargetType.SelectedItem != null)
            {
                GuiEnvironment.OEPDefaultProfitTargetType = cboOEPDefaultProfitTargetType.SelectedItem.ToString();
            }
            else
            {
                GuiEnvironment.OEPDefaultProfitTargetType = "$";
            }
            _userConfig.OEPDefaultProfitTargetType = GuiEnvironment.OEPDefaultProfitTargetType;

            if (decimal.TryParse(txtOEPOrderMaximumDollars.Text, out decimalResult))
            {
                GuiEnvironment.OEPOrderMaximumDollars = decimalResult;
            }
            else
            {
                GuiEnvironment.OEPOrderMaximumDollars = 0M;
            }
            _userConfig.OEPOrderMaximumDollars = GuiEnvironment.OEPOrderMaximumDollars;

            if (int.TryParse(txtOEPOrderMaximumShares.Text, out intResult))
            {
                GuiEnvironment.OEPOrderMaximumShares = intResult;
            }
            else
            {
                GuiEnvironment.OEPOrderMaximumShares = 0;
            }
            _userConfig.OEPOrderMaximumShares = GuiEnvironment.OEPOrderMaximumShares;

            UpdateOrderEntryControls();
            UpdatePositionsGridControls();
            // Both button collections are turned into JSON text with Newtonsoft, so _userConfig
            // holds strings rather than the collections themselves.
            _userConfig.BPlusActiveButtons = Newtonsoft.Json.JsonConvert.SerializeObject(GuiEnvironment.BPlusActiveButtons);
            _userConfig.BPlusCustomButtons = Newtonsoft.Json.JsonConvert.SerializeObject(GuiEnvironment.BPlusCustomButtons);
            
            
            // Only the CSV logger flag is also written to _userConfig here; the private-list
            // warning goes to GuiEnvironment alone.
            GuiEnvironment.WarnOnPrivateList = chkWarnOnPrivateList.Checked;
            GuiEnvironment.CSVLogger = checkBoxCSVLogger.Checked;
            _userConfig.CSVLogger = checkBoxCSVLogger.Checked;

            ApplyAITradeSize();

            // Index -1 (no match found on show) skips the font update entirely.
            if (cboFont.SelectedIndex >= 0)
            {
                // oInvestigate names the step in progress so the error box says which one threw.
                // For example, a null cboFontSize.SelectedItem throws on ToString and the message
                // reads get font size.
                string oInvestigate = "";
                try
                {
                    oInvestigate = "get font size";
                    // float.Parse throws on text it cannot read, and the catch below reports it as
                    // the font size step.
                    float fontSize = float.Parse(cboFontSize.SelectedItem.ToString());

                    oInvestigate = "get selected font";
                    FontCbo newFont = (FontCbo)(cboFont.SelectedItem);

                    oInvestigate = "avoid bad defaults";
                    // This one font name at size 8 is replaced by DEFAULT_FONT_SIZE, so that exact
                    // pair is never stored.
                    if ((newFont.ComboFont.Name == "Microsoft Sans Serif") && fontSize == 8)
                    {
                        fontSize = DEFAULT_FONT_SIZE;
                    }
                    oInvestigate = "store new font";
                    // The same Font object is given to both _userConfig.Fonts and
                    // GuiEnvironment.FontSettings.
                    _userConfig.Fonts =
                        new Font(newFont.ComboFont.Name, fontSize, selectedFontStyle(), GraphicsUnit.Point);
                    GuiEnvironment.FontSettings = _userConfig.Fonts;


                    oInvestigate = "Change font for already-open forms...";

                    // Each IFont form rereads the font through selectTheFont. The form named
                    // MainForm gets back the size it had before the call, so a font change does
                    // not resize it.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                    {
                        Size tempSiz = new Size();
                        tempSiz = form.Size;
                        IFont iFont = form as IFont; // This will skip all non BMS forms. 
                        if (iFont != null)
                        {
                            iFont.selectTheFont();
                            //change the font on all the open forms

                            if (form.Name == "MainForm")
                            {
                                form.Size = tempSiz;
                            }
                        }

                    }



                }
                catch (Exception x)
                {
                    // The exception is caught and shown, and the save carries on, so the settings
                    // after this block are still stored.
                    MessageBox.Show("Error setting the font (" + oInvestigate + "): " + x);
                }

            }

            // The beta upgrade flag follows the all-upgrades radio button.
            _userConfig.ShowBetaUpgrades = upgradeAllRadioButton.Checked;
            // Keeps the non-blank lines that pass ValidateHashtag. If the kept list differs from
            // GuiEnvironment.DefaultHashtags in count, or has an entry that is not a default, it
            // becomes the user's list. Otherwise both lists are cleared, so a list equal to the
            // defaults is stored as empty. For example, with defaults a and b, lines b and a clear
            // the lists, while lines a and c are saved.
            var hashtags = tbHashtags.Lines.Where(line => !string.IsNullOrWhiteSpace(line) && TwitterHelper.ValidateHashtag(line)).ToList();
            if (hashtags.Count != GuiEnvironment.DefaultHashtags.Count || hashtags.Any(validhashtag => !GuiEnvironment.DefaultHashtags.Contains(validhashtag)))
            {
                // ToList gives each holder its own list, so a later change to one list does not
                // show in the other.
                _userConfig.UserHashTags = hashtags.ToList();
                GuiEnvironment.TwitterHashtags = _userConfig.UserHashTags.ToList();
            }
            else
            {
                _userConfig.UserHashTags.Clear();
                GuiEnvironment.TwitterHashtags.Clear();
            }

            // The ?. means nothing happens when no handler is attached. Listeners receive the
            // saved quantity, its units and the text Options as the source.
            GuiEnvironment.OnDefaultTradeSizeUpdated?.Invoke(GuiEnvironment.OEPDefaultOrderQuantity, GuiEnvironment.OEPDefaultOrderQuantityUnits, "Options");
            AiDataManager.Instance().ResendLastUpdates(); //resend AI with trade size updated

            UpdateCharts();

            // DialogResult is set last, so it is reached only when every step above finished
            // without an uncaught exception.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Each open, undisposed Charts form refreshes its browser chart styles. An exception from
        /// one chart is caught, so the rest are still updated.
        /// </summary>
        private void UpdateCharts()
        {

            // Update embedded charts
            List<Charts> openCharts = Application.OpenForms.OfType<Charts>().ToList().Where(x => !x.IsDisposed).ToList();
            if (openCharts.Count > 0)
            {
                foreach (Charts chart in openCharts)
                {
                    try
                    {
                        chart.UpdateBrowserChartStyles();
                    }
                    catch (Exception e)
                    {
                        var trace = e.StackTrace;
                    }

                }
            }
        }

        /// <summary>
        /// Only the show path does work. It registers the form as a message filter and fills the
        /// font combo if it is empty. It then selects the saved font, size and bold state, shrinks
        /// the form to the screen's working area when it is taller, and places controls from label
        /// widths that depend on the font.
        /// </summary>
        private void Options_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                Application.AddMessageFilter(this);
                if (cboFont.Items.Count == 0)
                    loadFontCombo();

                //set the combo box and style for the Fonts
                cboFont.SelectedIndex = retrieveFontInfo(_userConfig.Fonts);
                // The cast truncates, so a saved 9.75 point font looks for the item 9.
                cboFontSize.SelectedItem = ((int)_userConfig.Fonts.Size).ToString();
                // The comparison is exact, so Bold combined with Italic leaves the box unchecked.
                if (_userConfig.Fonts.Style == System.Drawing.FontStyle.Bold)
                {
                    checkBoxBold.Checked = true;
                }
                else
                {
                    checkBoxBold.Checked = false;
                }
                selectTheFont();

                //This is a fix for the problem of the Options screen being cut off on smaller resolutions (1024x768). The Options screen will resize and shrink the Options tabs smaller to fit to the smaller screens.
                Screen scr = Screen.FromControl(this);
                // For example, a working area 728 high and a form 800 high give a form of 718,
                // tabs of 568 and a tree of 618, with both buttons 5 below the tabs.
                if (Height > scr.WorkingArea.Height)
                {
                    Rectangle screen = scr.WorkingArea;
                    Size = new Size(Size.Width, screen.Height - 10);
                    OptionsTabs.Height = this.Height - 150;
                    PageTreeView.Height = this.Height - 100;
                    btnSave.Top = OptionsTabs.Bottom + 5;
                    btnCancel.Top = btnSave.Top;
                }

                //This repositions the Options window so the controls align correctly.  Need to do this if the Font changes.  
                label11.Left = label9.Right + 5;
                // Each control is placed from the right edge of the one before it, so label11 must
                // move before trackTimeout, and trackTimeout before label12.
                trackTimeout.Left = label11.Right + 2;
                label12.Left = trackTimeout.Right + 2;
                //----------------------
                label29.Left = trackTimeout.Left + trackTimeout.Width / 5;
                // label13 follows label29, which sits a fifth of the way along the slider; a
                // slider at Left 100 and Width 200 puts label29 at 140. label20 then goes just
                // below label29.
                label13.Left = label29.Right + 5;
                label20.Top = label29.Bottom + 5;

                //expand the text boxes horizontally if the string is longer than the default length
                //I won't get the length for the trackTimeout because the bar is differently aligned than the other labels

                Size textBoxSize = TextRenderer.MeasureText(textBoxLength, GuiEnvironment.FontSettings);

                // All four proxy text boxes take the width of textBoxLength measured in the
                // current font, so a larger font widens them.
                txtHost.Width = textBoxSize.Width;
                txtPort.Width = textBoxSize.Width;
                txtUserName.Width = textBoxSize.Width;
                txtPassword.Width = textBoxSize.Width;

                cboProxyType.Left = label26.Right + 10;
                // label24 starts at the slider's midpoint, so Left 100 and Width 200 give 200, and
                // label25 lines up with it.
                label24.Left = trackTimeout.Right - trackTimeout.Width / 2;
                label25.Left = label24.Left;

                // Text boxes are placed after their labels' right edges, so these lines must
                // follow the label moves above.
                txtHost.Left = label22.Right + 10;
                txtPort.Left = label24.Right + 10;
                txtUserName.Left = label23.Right + 10;
                txtPassword.Left = label25.Right + 10;

                SetAiTradeSettingsFromCurrent();
                SetMMTradeSettingsFromCurrent();

                LayoutManager.MakeFullyVisible(this, null);
            }

        }

    }
}
