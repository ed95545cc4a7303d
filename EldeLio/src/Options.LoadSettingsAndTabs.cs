/*
 * Fills the Options dialog from the stored user settings and keeps its tab pages, captions and
 * right-click handling in step with that dialog. LoadUserConfigSettings copies each value from
 * _userConfig into its control and also into the matching GuiEnvironment static, so other windows
 * see it without reading the dialog. CultureChanged re-reads every caption from the _phrases XML.
 * The tree-view click handler and ShowTabByName rebuild OptionsTabs from the full page list in
 * _temp, matching pages by caption or by name prefix. PreFilterMessage swallows right mouse button
 * messages, and setGridLines pushes the grid-line choice to every open grid window.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net.Sockets;
using CyleNia.XML;
using CyleNia.TIProGUI;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EldeLio
{
	/// <summary>Summary description for Options.</summary>
	public partial class Options : System.Windows.Forms.Form, ICultureListener, IMessageFilter
	{
        /// <summary>
        /// Most settings are set twice, once on a control and once on GuiEnvironment, so the rest
        /// of the program sees the value even if the dialog is never shown. Pass
        /// resetConnectionCombo as true to move the connection combo back to the factory that is
        /// currently in use.
        /// </summary>
        private void LoadUserConfigSettings(bool resetConnectionCombo = false)
        {
            TimeZoneInfo timeZone;

            if (resetConnectionCombo)
            {
                // Counts the items by hand because the loop walks the combo's items, not their
                // indexes. If no wrapper holds the active factory, the current selection stays as
                // it is.
                int i = 0;
                foreach (ConnectionFactoryWrapper connection in cboConnection.Items)
                {
                    if (connection.Factory == _connectionMaster.ConnectionBase.ConnectionFactory)
                    {
                        cboConnection.SelectedIndex = i;
                        break;
                    }

                    i++;
                }
            }

            // TIMEOUT
            if (_userConfig.HttpTimeout < TIMEOUT_STEP)
            {
                // Raises any stored timeout below one step up to TIMEOUT_STEP and writes it back
                // to the config, so the slider is never given a value under that floor. A stored
                // 0, for example, becomes TIMEOUT_STEP.
                _userConfig.HttpTimeout = TIMEOUT_STEP;
            }

            trackTimeout.Value = _userConfig.HttpTimeout;

            //AKA = LABEL FORMATING
            formatSecondsLabel();

            // Only the exact string "5" selects the second proxy type and enables the user name
            // and password boxes. Any other value, including null, selects the first type and
            // disables them.
            if (_userConfig.SocksVersion == "5")
            {
                cboProxyType.SelectedIndex = 1;
                txtUserName.Enabled = true;
                txtPassword.Enabled = true;
            }
            else
            {
                cboProxyType.SelectedIndex = 0;
                txtUserName.Enabled = false;
                txtPassword.Enabled = false;
            }

            txtHost.Text = _userConfig.SocksHost;
            txtPort.Text = _userConfig.SocksPort;
            txtUserName.Text = _userConfig.SocksUserName;
            txtPassword.Text = _userConfig.SocksPassword;

            // Any value other than ALWAYS or NEVER falls through to ASK, so the dialog always has
            // one layout choice checked and _layoutSelection set.
            if (_userConfig.Layouts == layouts.ALWAYS)
            {
                rdoAlways.Checked = true;
                _layoutSelection = layouts.ALWAYS;
            }
            else if (_userConfig.Layouts == layouts.NEVER)
            {
                rdoNever.Checked = true;
                _layoutSelection = layouts.NEVER;
            }
            else
            {
                rdoAsk.Checked = true;
                _layoutSelection = layouts.ASK;
            }

            chkOpenRelativeToMainWindow.Checked = _userConfig.OpenRelativeToMainWindow;
            GuiEnvironment.openRelativeToMainWindow = _userConfig.OpenRelativeToMainWindow;
            // Remembering the config window's location is the inverse of opening relative to the
            // main window, so exactly one of the two is on.
            GuiEnvironment.ConfigWindowRemembersLocation = !_userConfig.OpenRelativeToMainWindow;

            chkOpenInDockWindow.Checked = _userConfig.OpenInDockWindow;
            GuiEnvironment.openInDockWindow = _userConfig.OpenInDockWindow;

            chkShowDockedWindowInstructions.Checked = _userConfig.ShowDockedWindowInstructions;
            GuiEnvironment.showDockedWindowInstructions = _userConfig.ShowDockedWindowInstructions;

            chkAutosizeColumns.Checked = _userConfig.AutosizeColumns;
            GuiEnvironment.autosizeColumns = _userConfig.AutosizeColumns;

            chkIgnoreMinColumnSizes.Checked = _userConfig.IgnoreMinColumnSizes;
            GuiEnvironment.ignoreMinColumnSizes = _userConfig.IgnoreMinColumnSizes;

            timeZone = retrieveTZInfo();

            // A missing time zone and the local zone both select the same fixed list entry. Only a
            // different zone is selected as itself.
            if (timeZone == null || timeZone.Id == _local.Id)
            {
                lstTimeZone.SelectedIndex = 1;
            }
            else
            {
                lstTimeZone.SelectedItem = timeZone;
            }

            // FONT ITEMS
            cboFont.SelectedIndex = retrieveFontInfo(_userConfig.Fonts);
            // The size is cast to int before it is turned into text, so a fractional font size
            // such as 9.75 looks for the item "9".
            cboFontSize.SelectedItem = ((int)_userConfig.Fonts.Size).ToString();
            lblSample.Font = _userConfig.Fonts;
            GuiEnvironment.FontSettings = _userConfig.Fonts;

            _fontManager = new FontManager(this, DEFAULT_FONT_SIZE);

            // This is an exact comparison, so a font whose style combines Bold with another flag,
            // such as Italic, leaves the box unchecked.
            if (_userConfig.Fonts.Style == FontStyle.Bold)
            {
                checkBoxBold.Checked = true;
            }
            else
            {
                checkBoxBold.Checked = false;
            }

            chkShowGridLines.Checked = _userConfig.GridLines;
            GuiEnvironment.ShowGridLines = _userConfig.GridLines;

            chkHighlightRows.Checked = _userConfig.RowHighLight;
            GuiEnvironment.HighlightGridRow = _userConfig.RowHighLight;

            checkBoxSnapToGrid.Checked = _userConfig.SnapToGrid;
            GuiEnvironment.SnapToGrid = _userConfig.SnapToGrid;

            chkShowMilitaryTime.Checked = _userConfig.ShowMilitaryTime;
            GuiEnvironment.ShowMilitaryTime = _userConfig.ShowMilitaryTime;

            checkBoxUseSmallConfig.Checked = !_userConfig.UseSmallConfigWindow;

            checkBoxCSVLogger.Checked = _userConfig.CSVLogger;

            chkTwitter.Checked = _userConfig.StockTwitConnectTwitter;
            GuiEnvironment.stTwitter = _userConfig.StockTwitConnectTwitter = false;

            chkFaceBook.Checked = _userConfig.StockTwitConnectFaceBook = false;
            GuiEnvironment.stFacebook = _userConfig.StockTwitConnectFaceBook = false;

            chkLinkeIn.Checked = _userConfig.StockTwitConnectLinkedIn = false;
            GuiEnvironment.stLinkedIn = _userConfig.StockTwitConnectLinkedIn = false;

            // A true value means single-click linking and false means double-click, and
            // _integSupport keeps the same flag for the dialog.
            if (_userConfig.IntegrationSupport) // Single-click
            {
                rdoClick.Checked = true;
                _integSupport = true;
                GuiEnvironment.IntegrationSupportSingleClick = true;
            }
            else // Double-click
            {
                rdoDoubleClick.Checked = true;
                _integSupport = false;
                GuiEnvironment.IntegrationSupportSingleClick = false;
            }

            chkUpDownLinking.Checked = _userConfig.UseUpDownKeys;
            GuiEnvironment.IntegrationSupportUpDownKeys = _userConfig.UseUpDownKeys;

            checkBoxSurfing.Checked = _userConfig.SurfingEnabled;

            chkAutoReconnectBrokers.Checked = _userConfig.AutoReconnectBrokers;
            GuiEnvironment.AutoReconnectBrokers = _userConfig.AutoReconnectBrokers;

            // The two radio buttons are set as complements, so exactly one of them reflects the
            // stored choice.
            rbUseLastTradePrice.Checked = _userConfig.UseLastForPlCalculation;
            rbUseBidAsk.Checked = !_userConfig.UseLastForPlCalculation;
            GuiEnvironment.UseLastForPlCalculation = _userConfig.UseLastForPlCalculation;

            chkOEPShowOrderConfirmationPopup.Checked = _userConfig.OEPShowOrderConfirmationPopup;
            GuiEnvironment.OEPShowOrderConfirmationPopup = _userConfig.OEPShowOrderConfirmationPopup;

            LoadDefaultQuoatitySize();


            chkOEPOrderMatchPositions.Checked = _userConfig.OEPOrderMatchPositions;
            GuiEnvironment.OEPOrderMatchPositions = _userConfig.OEPOrderMatchPositions;

            // "N2" gives two decimals with the culture's group separator, for example 1500 becomes
            // "1,500.00" under en-US. Zero or negative values leave the box empty rather than
            // showing 0.00.
            txtOEPOrderIncrementDollars.Text = _userConfig.OEPOrderIncrementDollars > 0 ? _userConfig.OEPOrderIncrementDollars.ToString("N2") : "";
            GuiEnvironment.OEPOrderIncrementDollars = _userConfig.OEPOrderIncrementDollars;

            txtOEPOrderIncrementShares.Text = _userConfig.OEPOrderIncrementShares <= 0 ? "" : _userConfig.OEPOrderIncrementShares.ToString("N0");
            GuiEnvironment.OEPOrderIncrementShares = _userConfig.OEPOrderIncrementShares;

            // IndexOf returns -1 when the stored value is not one of the combo's items, and
            // setting SelectedIndex to -1 clears the selection instead of failing. The same rule
            // applies to every combo below.
            cboOEPDefaultOrderSide.SelectedIndex = cboOEPDefaultOrderSide.Items.IndexOf(_userConfig.OEPDefaultOrderSide);
            GuiEnvironment.OEPDefaultOrderSide = _userConfig.OEPDefaultOrderSide;

            cboOEPDefaultOrderType.SelectedIndex = cboOEPDefaultOrderType.Items.IndexOf(_userConfig.OEPDefaultOrderType);
            GuiEnvironment.OEPDefaultOrderType = _userConfig.OEPDefaultOrderType;

            cboOEPDefaultOrderPrice.SelectedIndex = cboOEPDefaultOrderPrice.Items.IndexOf(_userConfig.OEPDefaultOrderPrice);
            GuiEnvironment.OEPDefaultOrderPrice = _userConfig.OEPDefaultOrderPrice;

            txtOEPDefaultLimitPriceOffset.Text = _userConfig.OEPDefaultLimitPriceOffset > 0 ? _userConfig.OEPDefaultLimitPriceOffset.ToString("N2") : "";
            GuiEnvironment.OEPDefaultLimitPriceOffset = _userConfig.OEPDefaultLimitPriceOffset;

            cboOEPDefaultTIFSetting.SelectedIndex = cboOEPDefaultTIFSetting.Items.IndexOf(_userConfig.OEPDefaultTIFSetting);
            GuiEnvironment.OEPDefaultTIFSetting = _userConfig.OEPDefaultTIFSetting;

            txtOEPDefaultTIFCustomValue.Text = _userConfig.OEPDefaultTIFCustomValue <= 0 ? "" : _userConfig.OEPDefaultTIFCustomValue.ToString("N0");
            GuiEnvironment.OEPDefaultTIFCustomValue = _userConfig.OEPDefaultTIFCustomValue;

            cboOEPDefaultTIFCustomIncrement.SelectedIndex = cboOEPDefaultTIFCustomIncrement.Items.IndexOf(_userConfig.OEPDefaultTIFCustomIncrement);
            GuiEnvironment.OEPDefaultTIFCustomIncrement = _userConfig.OEPDefaultTIFCustomIncrement;

            chkOEPTIFFillAfterHours.Checked = _userConfig.OEPTIFFillAfterHours;
            GuiEnvironment.OEPTIFFillAfterHours = _userConfig.OEPTIFFillAfterHours;

            txtOEPDefaultTimeStopMinutes.Text = _userConfig.OEPDefaultTimeStopMinutes <= 0 ? "" : _userConfig.OEPDefaultTimeStopMinutes.ToString("N0");
            GuiEnvironment.OEPDefaultTimeStopMinutes = _userConfig.OEPDefaultTimeStopMinutes;

            cboOEPDefaultTimeStopSetting.SelectedIndex = cboOEPDefaultTimeStopSetting.Items.IndexOf(_userConfig.OEPDefaultTimeStopSetting);
            GuiEnvironment.OEPDefaultTimeStopSetting = _userConfig.OEPDefaultTimeStopSetting;

            txtOEPDefaultTimeStopDays.Text = _userConfig.OEPDefaultTimeStopDays <= 0 ? "" : _userConfig.OEPDefaultTimeStopDays.ToString("N0");
            GuiEnvironment.OEPDefaultTimeStopDays = _userConfig.OEPDefaultTimeStopDays;

            chkOEPStopLoss.Checked = _userConfig.OEPStopLoss;
            GuiEnvironment.OEPStopLoss = _userConfig.OEPStopLoss;

            txtOEPDefaultStopLossValue.Text = _userConfig.OEPDefaultStopLossValue > 0 ? _userConfig.OEPDefaultStopLossValue.ToString("N2") : "";
            GuiEnvironment.OEPDefaultStopLossValue = _userConfig.OEPDefaultStopLossValue;

            cboOEPDefaultStopLossType.SelectedIndex = cboOEPDefaultStopLossType.Items.IndexOf(_userConfig.OEPDefaultStopLossType);
            GuiEnvironment.OEPDefaultStopLossType = _userConfig.OEPDefaultStopLossType;

            chkOEPProfitTarget.Checked = _userConfig.OEPProfitTarget;
            GuiEnvironment.OEPProfitTarget = _userConfig.OEPProfitTarget;

            txtOEPDefaultProfitTargetValue.Text = _userConfig.OEPDefaultProfitTargetValue > 0 ? _userConfig.OEPDefaultProfitTargetValue.ToString("N2") : "";
            GuiEnvironment.OEPDefaultProfitTargetValue = _userConfig.OEPDefaultProfitTargetValue;

            cboOEPDefaultProfitTargetType.SelectedIndex = cboOEPDefaultProfitTargetType.Items.IndexOf(_userConfig.OEPDefaultProfitTargetType);
            GuiEnvironment.OEPDefaultProfitTargetType = _userConfig.OEPDefaultProfitTargetType;


            // For the maximum limits, zero or negative means no limit and the box shows "No Limit"
            // rather than staying empty as the other fields do.
            txtOEPOrderMaximumDollars.Text = _userConfig.OEPOrderMaximumDollars > 0 ? _userConfig.OEPOrderMaximumDollars.ToString("N2") : "No Limit";
            GuiEnvironment.OEPOrderMaximumDollars = _userConfig.OEPOrderMaximumDollars;

            txtOEPOrderMaximumShares.Text = _userConfig.OEPOrderMaximumShares <= 0 ? "No Limit" : _userConfig.OEPOrderMaximumShares.ToString("N0");
            GuiEnvironment.OEPOrderMaximumShares = _userConfig.OEPOrderMaximumShares;

            // The button lists are stored as JSON text and are only deserialized when the text is
            // not empty. Otherwise the GuiEnvironment lists keep whatever they already hold.
            // Malformed JSON makes DeserializeObject throw, and this method does not catch it.
            if (!string.IsNullOrEmpty(_userConfig.BPlusActiveButtons))
            {
                GuiEnvironment.BPlusActiveButtons = JsonConvert.DeserializeObject<List<QuickButtonSetup>>(_userConfig.BPlusActiveButtons);
            }

            if (!string.IsNullOrEmpty(_userConfig.BPlusCustomButtons))
            {
                GuiEnvironment.BPlusCustomButtons = JsonConvert.DeserializeObject<List<QuickButtonSetup>>(_userConfig.BPlusCustomButtons);
            }

            // These loads come after the deserialization above, so any list restored from the
            // config is already in GuiEnvironment when they run.
            LoadBPlusDefaultQuickButtonSetups();
            LoadBPlusActiveQuickButtonSetups();
            LoadBPlusCustomQuickButtonSetups();

            // One of the two upgrade radio buttons is always checked: all upgrades when beta
            // upgrades are on, production upgrades otherwise.
            if (_userConfig.ShowBetaUpgrades)
            {
                upgradeAllRadioButton.Checked = true;
            }
            else
            {
                upgradeProductionRadioButton.Checked = true;
            }
        }

        /// <summary>
        /// Also called on its own outside the full settings load, so it refreshes only the default
        /// quantity and its unit. It follows the same rules: empty text for zero or less, and no
        /// selection when the unit is not in the list.
        /// </summary>
        public void LoadDefaultQuoatitySize()
        {
            // The quantity is shown with two decimals, so 100 appears as "100.00".
            txtOEPDefaultOrderQuantity.Text = _userConfig.OEPDefaultOrderQuantity > 0 ? _userConfig.OEPDefaultOrderQuantity.ToString("N2") : "";
            GuiEnvironment.OEPDefaultOrderQuantity = _userConfig.OEPDefaultOrderQuantity;

            cboOEPDefaultOrderQuantityUnits.SelectedIndex = cboOEPDefaultOrderQuantityUnits.Items.IndexOf(_userConfig.OEPDefaultOrderQuantityUnits);
            GuiEnvironment.OEPDefaultOrderQuantityUnits = _userConfig.OEPDefaultOrderQuantityUnits;
        }

        public void UpdateUpgradeInfo(UpgradeInfo upgradeInfo)
        {
            if (upgradeInfo.UpgradeUrl == null)
            {
                upgradeNowButton.Enabled = false;
            }

            // The stored URL is kept for the upgrade button, and the button is enabled only when a
            // URL is present.
            _upgradeUrl = upgradeInfo.UpgradeUrl;
            upgradeNowButton.Enabled = upgradeInfo.UpgradeUrl != null;
            productionStatusLabel.Text = UpgradeInfo.ToString(upgradeInfo.ProductionState);
            betaStatusLabel.Text = UpgradeInfo.ToString(upgradeInfo.BetaState);
        }
        /// <summary>
        /// Measures the text's width in pixels using the program-wide font from GuiEnvironment
        /// rather than the form's own font. The Graphics object is created from this form and
        /// released before the width is returned.
        /// </summary>
        private float measureStringItems(string text)
        {
            Graphics graphics = this.CreateGraphics();
            SizeF stringSize = graphics.MeasureString(text, GuiEnvironment.FontSettings);
            graphics.Dispose();
            return (stringSize.Width);
        }
        /// <summary>
        /// Under the IMessageFilter contract, returning true stops a message from being dispatched.
        /// While this filter is installed, right button down, up and double-click are swallowed in
        /// both the client and non-client areas, and every other message passes on.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // WM_KEYDOWN is 256.
            // WM_KEYUP is 257.
            // WM_CHAR is 258
            // WM_IME_KEYDOWN is 656
            // WM_IME_KEYUP is 657
            // WM_IME_CHAR is 646

            // WM_MOUSEWHEEL is 522
            // WM_MOUSELEAVE is 675
            // WM_DESTROY is 2
            // WM_SHOWWINDOW is 24
            // WM_MOUSEMOVE is 0x0200 = 512

            if ((m.Msg == 0x00A4) || // WM_NCRBUTTONDOWN
                (m.Msg == 0x00A5) || // WM_NCRBUTTONUP
                (m.Msg == 0x00A6) // WM_NCRBUTTONDBLCLK
                )
            {
                return (true);
            }
            else if ((m.Msg == 0x204) || // WM_RBUTTONDOWN
               (m.Msg == 0x205) || // WM_RBUTTONUP
               (m.Msg == 0x0206)) // WM_RBUTTONDBLCLK
            {
                return (true);
            }

            return (false);
        }

        public void CultureChanged()
        {
            // Each caption is looked up by its phrase key in _phrases. The tab sheets and tree
            // nodes use the same keys, which keeps their texts equal, and the click handler relies
            // on that to match pages to nodes.
            Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "WINDOW_TITLE"), "TEXT", "***");
            GeneralTabSheet.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "GENERAL"), "TEXT", "***");
            ConnectionTabSheet.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "CONNECTION"), "TEXT", "***");
            TimeZoneTabSheet.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TIME_OPTIONS"), "TEXT", "***");
            LayoutsTabSheet.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "LAYOUT"), "TEXT", "***");

            // Tab Tree View
            PageTreeView.Nodes[0].Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "GENERAL"), "TEXT", "***"); //GENERAL
            // The node indexes must follow the tree's order. Moving a node in the designer without
            // changing these lines would give it the wrong caption.
            PageTreeView.Nodes[1].Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "CONNECTION"), "TEXT", "***"); //CONNECTION
            PageTreeView.Nodes[2].Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "LAYOUT"), "TEXT", "***"); //LAYOUT
            PageTreeView.Nodes[3].Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TIME_OPTIONS"), "TEXT", "***"); //TIME OPTIONS
            PageTreeView.Nodes[4].Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SOCIAL_NETWORKS"), "TEXT", "***"); //SOCIAL NETWORK
            // These captions are fixed English text rather than phrases. "Brokerage+" must stay
            // exactly this string, because both tab-switching methods compare against it.
            PageTreeView.Nodes[5].Text = "Upgrade";
            PageTreeView.Nodes[6].Text = "Brokerage+";
            // The eighth node is only renamed when it exists, so a tree built without it does not
            // throw an index error.
            if (PageTreeView.Nodes.Count > 7)
            {
                PageTreeView.Nodes[7].Text = "AI Trade Size";
            }

            //GENERAL TAB ITEMS
            label1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "INTEGRATION_SUPPORT"), "TEXT", "***");
            label2.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "INTEGRATION_1"), "TEXT", "***");
            rdoClick.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "CLICK_ALERT"), "TEXT", "***");
            rdoDoubleClick.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DOUBLE_CLICK_ALERT"), "TEXT", "***");
            chkUpDownLinking.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "UP_DOWN_KEYS_ALERT"), "TEXT", "***");

            label7.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "APPEARANCE"), "TEXT", "***");
            checkBoxUseSmallConfig.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SMALL_CONFIG"), "TEXT", "***");
            chkShowGridLines.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ALERT_GRID"), "TEXT", "***");
            chkHighlightRows.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "HIGHLIGHT_GRID_ROW"), "TEXT", "***");

            // GROUP BOX items
            btnCancel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "CANCEL"), "TEXT", "***");
            grpSample.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SAMPLE"), "TEXT", "***");

            // CONNECTION TAB ITEMS
            label8.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "HTTP_TUNNELING"), "TEXT", "***");
            label9.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "HTTP_TIMEOUT"), "TEXT", "***");
            label10.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "CONNECTION"), "TEXT", "***");
            label11.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SHORT"), "TEXT", "***");
            label12.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "LONG"), "TEXT", "***");
            label13.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SECONDS"), "TEXT", "***");
            label21.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SOCKS_PROXY"), "TEXT", "***");
            label22.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "HOST"), "TEXT", "***");
            label23.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "USER_NAME"), "TEXT", "***");
            label24.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "PORT"), "TEXT", "***");
            label25.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "PASSWORD"), "TEXT", "***");
            label26.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "PROXY_TYPE"), "TEXT", "***");
            label28.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "HTTP_OPTIONS"), "TEXT", "***");

            // LAYOUT TAB ITEMS
            label15.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SAVE_LAYOUT_ON_EXIT"), "TEXT", "***");
            rdoAlways.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ALWAYS"), "TEXT", "***");
            rdoNever.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "NEVER"), "TEXT", "***");
            rdoAsk.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ASK"), "TEXT", "***");
            label4.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "LOADING_LAYOUTS"), "TEXT", "***");
            chkOpenRelativeToMainWindow.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "OPEN_RELATIVE_TO_MAIN"), "TEXT", "***");
            label35.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "OPENING_WINDOWS"), "TEXT", "***");
            chkOpenInDockWindow.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "OPEN_IN_DOCK_WINDOW"), "TEXT", "***");

            // TIME ZONE TAB ITEMS
            label14.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TIME_ZONE"), "TEXT", "***");
            label6.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TZ_CHANGES"), "TEXT", "***");
            label5.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "MILITARY_TIME"), "TEXT", "***");
            chkShowMilitaryTime.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "MILITARY_TIME_CHECKBOX"), "TEXT", "***");

            // SOCIAL NETWORKS ITEMS
            lblConfigure.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "SOCIAL_NETWORKS_LABEL"), "TEXT", "***");
            textBox1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "TWITTER_CONFIG_INSTRUCTIONS"), "TEXT", "***");
            textBox2.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "LINKED_IN_CONFIG"), "TEXT", "***");
            chkTwitter.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ST_TWITTER"), "TEXT", "***");
            chkFaceBook.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ST_FACEBOOK"), "TEXT", "***");
            chkLinkeIn.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "ST_LINKEDIN"), "TEXT", "***");
        }
        /// <summary>
        /// Rebuilds the visible tabs from _temp, which holds every page. The "Brokerage+" node
        /// shows all pages whose Name starts with "BrokeragePlus", so it can show several tabs at
        /// once. Other nodes show the page whose caption equals the node text, and the "Charts"
        /// node is matched to ChartsTabSheet by name.
        /// </summary>
        private void PageTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Clear all current panels
            OptionsTabs.TabPages.Clear();

            // Loop through all our panels
            foreach (TabPage panel in _temp)
            {
                // The Brokerage+ test comes first, so those pages are added by name even if one of
                // their captions also equals the node text, and no page is added twice in one
                // pass.
                if (e.Node.Text == "Brokerage+" && panel.Name.StartsWith("BrokeragePlus"))
                {
                    OptionsTabs.TabPages.Add(panel);
                }
                // Check if our panel == whats clicked
                else if (panel.Text == e.Node.Text)
                {
                    OptionsTabs.TabPages.Add(panel);
                }
                else if (panel.Name == "ChartsTabSheet" && e.Node.Text == "Charts")
                {
                    OptionsTabs.TabPages.Add(panel);
                }
            }
        }

        /// <summary>
        /// Shows tab by name instead of selecting it. 
        /// Useful for knowing which tab to auto select when the configuration form loads.
        /// </summary>
        public void ShowTabByName(string tabName, string subTabName)
        {
            // Clear all current panels
            OptionsTabs.TabPages.Clear();

            // Loop through all our panels
            foreach (TabPage panel in _temp)
            {
                // Works like the tree click handler, but with no "Charts" rule, so a chart page is
                // only found here if its caption equals tabName.
                if (tabName == "Brokerage+" && panel.Name.StartsWith("BrokeragePlus"))
                {
                    OptionsTabs.TabPages.Add(panel);
                }
                // Check if our panel == whats clicked
                else if (panel.Text == tabName)
                {
                    OptionsTabs.TabPages.Add(panel);
                }
            }

            // For Brokerage+ the sub-tab name is put into the page key. For example, subTabName
            // "Orders" selects BrokeragePlusOrdersTabSheet.
            if (tabName == "Brokerage+" && !string.IsNullOrEmpty(subTabName))
            {                
                OptionsTabs.SelectedTab = OptionsTabs.TabPages["BrokeragePlus" + subTabName + "TabSheet"];
            }

            // Also select it in the tree view to show that it is active
            foreach (TreeNode node in PageTreeView.Nodes)
            {
                // The loop does not stop at the first match, so if several nodes have the same
                // text, the last one ends up selected.
                if (node.Text == tabName)
                {
                    PageTreeView.SelectedNode = node;
                }
            }
        }
        // Creates our default TabView
        private void setUpStartingTabPage()
        {
            // Hides every page listed here from the tab control. Pages not listed stay visible as
            // the starting view, and the removed pages can be shown again later from _temp.
            OptionsTabs.TabPages.Remove(ConnectionTabSheet);
            OptionsTabs.TabPages.Remove(TimeZoneTabSheet);
            OptionsTabs.TabPages.Remove(LayoutsTabSheet);
            OptionsTabs.TabPages.Remove(SocialNetworkTabSheet);
            OptionsTabs.TabPages.Remove(UpgradeTabSheet);
            OptionsTabs.TabPages.Remove(AITradeSizeTabSheet);
            OptionsTabs.TabPages.Remove(BrokeragePlusConnectTabSheet);
            OptionsTabs.TabPages.Remove(BrokeragePlusOrdersTabSheet);
            OptionsTabs.TabPages.Remove(BrokeragePlusQuickButtonsTabSheet);
            OptionsTabs.TabPages.Remove(BrokeragePlusCalculations);
        }

        public void setGridLines()
        {
            // Takes a snapshot with ToList before looping, so a form that opens or closes during a
            // refresh does not change the collection being looped over. Disposed forms are
            // skipped.
            foreach (Form grid in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                // Only forms that implement IGrid are refreshed, and other open windows are
                // ignored.
                if (grid as IGrid != null)
                {
                    (grid as IGrid).setGridLines();
                }
            }
        }

    }
}
