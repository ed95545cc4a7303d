/*
 * Runs the Options form's drawing of the page tree, its test for unsaved edits, its close
 * handling, and its font choice and the scaling of the layout to the font. ChangesMade compares
 * each control against _userConfig or the live GuiEnvironment values, and Options_FormClosing
 * calls it to decide whether closing needs confirmation. A confirmed discard reloads the settings
 * and writes the original trade-sizing globals back. selectTheFont records the design positions of
 * two tab sheets on its first call and restores them on later calls, then scales by the font
 * factor and grows the window. btnFontTest_Click and the closing handler both use the
 * _fontTestTimer field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using CyleNia.TIProGUI;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EldeLio
{
    public partial class Options : Form, ICultureListener, IMessageFilter
    {
        /// <summary>
        /// Owner-draws each page entry in a row 40 pixels tall, with the icon at the left edge and
        /// the text 45 pixels in. A selected node swaps the colours: the tree's ForeColor fills the
        /// row and the text is drawn in white. Unselected nodes use a white fill with ForeColor
        /// text.
        /// </summary>
        private void PageTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.IsSelected)
            {
                e.Graphics.FillRectangle((Brush)new SolidBrush(PageTreeView.ForeColor), e.Bounds);
                e.Graphics.DrawImage(IconList.Images[e.Node.SelectedImageIndex], e.Bounds.X, e.Bounds.Y);
                // The vertical offset centres the text in the 40-pixel row using integer division.
                // For example, a font height of 13 gives (40 - 13) / 2 = 13.
                e.Graphics.DrawString(e.Node.Text, Font, Brushes.White, (float)(e.Bounds.X + 45), (float)(e.Bounds.Y + (40 - Font.Height) / 2));
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);
                e.Graphics.DrawImage(IconList.Images[e.Node.ImageIndex], e.Bounds.X, e.Bounds.Y);
                e.Graphics.DrawString(e.Node.Text, Font, (Brush)new SolidBrush(PageTreeView.ForeColor), (float)(e.Bounds.X + 45), (float)(e.Bounds.Y + (40 - Font.Height) / 2));
            }
        }

        /// <summary>
        /// Returns true at the first setting whose control value differs from the stored
        /// configuration, so the checks end at the first difference. The final false means every
        /// check matched.
        /// </summary>
        private bool ChangesMade()
        {
            ConnectionFactoryWrapper selectedItem = this.cboConnection.SelectedItem as ConnectionFactoryWrapper;
            // The connection counts as changed only when an item is selected and its factory is a
            // different object from the live connection's factory. The cast to object makes this a
            // reference comparison.
            if (selectedItem != null && (object)this._connectionMaster.ConnectionBase.ConnectionFactory != (object)selectedItem.Factory)
                return true;
            if ((long)this._userConfig.HttpTimeout != (long)this.trackTimeout.Value)
                return true;
            if (this._userConfig.Layouts != this._layoutSelection)
                return true;
            if (this._userConfig.OpenRelativeToMainWindow != this.chkOpenRelativeToMainWindow.Checked)
                return true;
            if (this._userConfig.OpenInDockWindow != this.chkOpenInDockWindow.Checked)
                return true;
            if (this._userConfig.ShowDockedWindowInstructions != this.chkShowDockedWindowInstructions.Checked)
                return true;
            if (this._userConfig.AutosizeColumns != this.chkAutosizeColumns.Checked)
                return true;
            if (this._userConfig.IgnoreMinColumnSizes != this.chkIgnoreMinColumnSizes.Checked)
                return true;
            if (this._userConfig.SocksHost != this.txtHost.Text)
                return true;
            if (this._userConfig.SocksPort != this.txtPort.Text)
                return true;
            if (this._userConfig.SocksUserName != this.txtUserName.Text)
                return true;
            if (this._userConfig.SocksPassword != this.txtPassword.Text)
                return true;
            // The proxy combo maps to a stored version string: index 0 must match "4", and any
            // other index must match "5".
            if (this.cboProxyType.SelectedIndex == 0 && this._userConfig.SocksVersion != "4")
                return true;
            if (this.cboProxyType.SelectedIndex != 0 && this._userConfig.SocksVersion != "5")
                return true;
            if (this._userConfig.TimeZone != this._tzID)
                return true;
            if (this._userConfig.GridLines != this.chkShowGridLines.Checked)
                return true;
            if (this._userConfig.RowHighLight != this.chkHighlightRows.Checked)
                return true;
            if (this._userConfig.SnapToGrid != this.checkBoxSnapToGrid.Checked)
                return true;
            if (this._userConfig.ShowMilitaryTime != this.chkShowMilitaryTime.Checked)
                return true;
            if (this._userConfig.UseSmallConfigWindow == this.checkBoxUseSmallConfig.Checked)
                return true;
            if (this._userConfig.IntegrationSupport != this._integSupport)
                return true;
            if (this._userConfig.UseUpDownKeys != this.chkUpDownLinking.Checked)
                return true;
            if (this._userConfig.SurfingEnabled != this.checkBoxSurfing.Checked)
                return true;
            if (this._userConfig.AutoReconnectBrokers != this.chkAutoReconnectBrokers.Checked)
                return true;
            if (this._userConfig.UseLastForPlCalculation != this.rbUseLastTradePrice.Checked)
                return true;
            if (this._userConfig.OEPShowOrderConfirmationPopup != this.chkOEPShowOrderConfirmationPopup.Checked)
                return true;
            // Each numeric text box that fails to parse is treated as zero. An empty quantity box
            // with a stored 0 is therefore no change, while the same empty box with a stored 100
            // is a change.
            decimal result1;
            if (decimal.TryParse(this.txtOEPDefaultOrderQuantity.Text, out result1))
            {
                if (this._userConfig.OEPDefaultOrderQuantity != result1)
                    return true;
            }
            else if (this._userConfig.OEPDefaultOrderQuantity != Decimal.Zero)
                return true;
            // A combo with no selection is skipped, so it can never report a change on its own.
            if (this.cboOEPDefaultOrderQuantityUnits.SelectedItem != null && this._userConfig.OEPDefaultOrderQuantityUnits != this.cboOEPDefaultOrderQuantityUnits.SelectedItem.ToString())
                return true;
            if (this._userConfig.OEPOrderMatchPositions != this.chkOEPOrderMatchPositions.Checked)
                return true;
            if (decimal.TryParse(this.txtOEPOrderIncrementDollars.Text, out result1))
            {
                if (this._userConfig.OEPOrderIncrementDollars != result1)
                    return true;
            }
            else if (this._userConfig.OEPOrderIncrementDollars != Decimal.Zero)
                return true;
            int result2;
            if (int.TryParse(this.txtOEPOrderIncrementShares.Text, out result2))
            {
                if (this._userConfig.OEPOrderIncrementShares != result2)
                    return true;
            }
            else if (this._userConfig.OEPOrderIncrementShares != 0)
                return true;
            if (this.cboOEPDefaultOrderSide.SelectedItem != null && this._userConfig.OEPDefaultOrderSide != this.cboOEPDefaultOrderSide.SelectedItem.ToString())
                return true;
            if (this.cboOEPDefaultOrderType.SelectedItem != null && this._userConfig.OEPDefaultOrderType != this.cboOEPDefaultOrderType.SelectedItem.ToString())
                return true;
            if (this.cboOEPDefaultOrderPrice.SelectedItem != null && this._userConfig.OEPDefaultOrderPrice != this.cboOEPDefaultOrderPrice.SelectedItem.ToString())
                return true;
            if (decimal.TryParse(this.txtOEPDefaultLimitPriceOffset.Text, out result1))
            {
                if (this._userConfig.OEPDefaultLimitPriceOffset != result1)
                    return true;
            }
            else if (this._userConfig.OEPDefaultLimitPriceOffset != Decimal.Zero)
                return true;
            if (this.cboOEPDefaultTIFSetting.SelectedItem != null && this._userConfig.OEPDefaultTIFSetting != this.cboOEPDefaultTIFSetting.SelectedItem.ToString())
                return true;
            if (int.TryParse(this.txtOEPDefaultTIFCustomValue.Text, out result2))
            {
                if (this._userConfig.OEPDefaultTIFCustomValue != result2)
                    return true;
            }
            else if (this._userConfig.OEPDefaultTIFCustomValue != 0)
                return true;
            if (this.cboOEPDefaultTIFCustomIncrement.SelectedItem != null && this._userConfig.OEPDefaultTIFCustomIncrement != this.cboOEPDefaultTIFCustomIncrement.SelectedItem.ToString())
                return true;
            if (this._userConfig.OEPTIFFillAfterHours != this.chkOEPTIFFillAfterHours.Checked)
                return true;
            if (int.TryParse(this.txtOEPDefaultTimeStopMinutes.Text, out result2))
            {
                if (this._userConfig.OEPDefaultTimeStopMinutes != result2)
                    return true;
            }
            else if (this._userConfig.OEPDefaultTimeStopMinutes != 0)
                return true;
            if (this.cboOEPDefaultTimeStopSetting.SelectedItem != null && this._userConfig.OEPDefaultTimeStopSetting != this.cboOEPDefaultTimeStopSetting.SelectedItem.ToString())
                return true;
            if (int.TryParse(this.txtOEPDefaultTimeStopDays.Text, out result2))
            {
                if (this._userConfig.OEPDefaultTimeStopDays != result2)
                    return true;
            }
            else if (this._userConfig.OEPDefaultTimeStopDays != 0)
                return true;
            if (this._userConfig.OEPStopLoss != this.chkOEPStopLoss.Checked)
                return true;
            if (decimal.TryParse(this.txtOEPDefaultStopLossValue.Text, out result1))
            {
                if (this._userConfig.OEPDefaultStopLossValue != result1)
                    return true;
            }
            else if (this._userConfig.OEPDefaultStopLossValue != Decimal.Zero)
                return true;
            if (this.cboOEPDefaultStopLossType.SelectedItem != null && this._userConfig.OEPDefaultStopLossType != this.cboOEPDefaultStopLossType.SelectedItem.ToString())
                return true;
            if (this._userConfig.OEPProfitTarget != this.chkOEPProfitTarget.Checked)
                return true;
            if (decimal.TryParse(this.txtOEPDefaultProfitTargetValue.Text, out result1))
            {
                if (this._userConfig.OEPDefaultProfitTargetValue != result1)
                    return true;
            }
            else if (this._userConfig.OEPDefaultProfitTargetValue != Decimal.Zero)
                return true;
            if (this.cboOEPDefaultProfitTargetType.SelectedItem != null && this._userConfig.OEPDefaultProfitTargetType != this.cboOEPDefaultProfitTargetType.SelectedItem.ToString())
                return true;
            if (decimal.TryParse(this.txtOEPOrderMaximumDollars.Text, out result1))
            {
                if (this._userConfig.OEPOrderMaximumDollars != result1)
                    return true;
            }
            else if (this._userConfig.OEPOrderMaximumDollars != Decimal.Zero)
                return true;
            if (int.TryParse(this.txtOEPOrderMaximumShares.Text, out result2))
            {
                if (this._userConfig.OEPOrderMaximumShares != result2)
                    return true;
            }
            else if (this._userConfig.OEPOrderMaximumShares != 0)
                return true;
            // The quick-button lists are compared by serializing the current GuiEnvironment lists
            // to JSON and matching the strings against the stored JSON. Any edit to those live
            // lists therefore shows up here, and so does any difference in property order or
            // formatting.
            if (this._userConfig.BPlusActiveButtons != JsonConvert.SerializeObject(GuiEnvironment.BPlusActiveButtons))
                return true;
            if (this._userConfig.BPlusCustomButtons != JsonConvert.SerializeObject(GuiEnvironment.BPlusCustomButtons))
                return true;
            if (_userConfig.CSVLogger != checkBoxCSVLogger.Checked)
                return true;
            // The trade-sizing checks compare against the live GuiEnvironment values, not
            // _userConfig.
            if (AITradeSizeChangesMade() == true)
                return true;
            if (MMTradeSizeChangesMade() == true)
                return true;

            //test fonts
            if (cboFont.SelectedIndex >= 0)
            {
                // Any failure here, such as no size being selected or size text that is not a
                // number, is swallowed, and the font is then not reported as changed.
                try
                {
                    float fontSize = float.Parse(cboFontSize.SelectedItem.ToString());
                    FontCbo fc = (FontCbo)cboFont.SelectedItem;

                    //patch - Microsoft Sans Serif 8pt is the same as 8.25pt
                    if ((fc.ComboFont.Name == "Microsoft Sans Serif") && (fontSize == 8))
                        fontSize = DEFAULT_FONT_SIZE;

                    // Only the family name of the combo item's font is compared. The item's own
                    // 12-point preview size and style play no part; the size comes from the size
                    // combo and the style comes from the bold checkbox.
                    if ((_userConfig.Fonts.Name != fc.ComboFont.Name) ||
                        (_userConfig.Fonts.Size != fontSize) ||
                        (_userConfig.Fonts.Style != selectedFontStyle()))
                    {
                        return true;
                    }
                }
                catch { }
            }

            if (this._userConfig.ShowBetaUpgrades != this.upgradeAllRadioButton.Checked)
                return true;
            return false;
        }

        /// <summary>
        /// Reports a change when the checked sizing radio button does not match
        /// GuiEnvironment.AiPositionSizingType, or when a parsed amount differs from its global.
        /// Unlike ChangesMade, a box whose text does not parse is ignored rather than treated as
        /// zero.
        /// </summary>
        private bool AITradeSizeChangesMade()
        {
            //test trade sizing
            if ((radioButtonSharesPerTrade.Checked) &&
                (GuiEnvironment.AiPositionSizingType != AiPositionSizing.Shares))
            {
                return true;
            }
            if ((radioButtonDollarsPerTrade.Checked) &&
                (GuiEnvironment.AiPositionSizingType != AiPositionSizing.Dollars))
            {
                return true;
            }
            if ((radioButtonRiskBased.Checked) && 
                GuiEnvironment.AiPositionSizingType != AiPositionSizing.Risk)
            {
                return true;
            }

            double dollarsPerTrade;
            if (double.TryParse(textBoxDollarsPerTrade.Text, out dollarsPerTrade))
            {
                // The double comparison is exact, so "100" against a stored 100.0 is equal, and
                // any other parsed value counts as a change.
                if (GuiEnvironment.AiDollarsPerTrade != dollarsPerTrade)
                {
                    return true;
                }
            }

            int sharesPerTrade;
            if (int.TryParse(textBoxSharesPerTrade.Text, out sharesPerTrade))
            {
                if (GuiEnvironment.AiSharesPerTrade != sharesPerTrade)
                {
                    return true;
                }
            }

            double riskDollars;
            if (double.TryParse(textBoxRiskBased.Text, out riskDollars))
            {
                if (GuiEnvironment.AiRiskDollars != riskDollars)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the market-maker sizing mode against its two radio buttons, then the numeric
        /// size. The global is converted to decimal so it compares with NumericUpDown.Value in the
        /// same type.
        /// </summary>
        private bool MMTradeSizeChangesMade()
        {
            //test trade sizing
            if (radioButtonMMPositionSizeModeDollars.Checked == true &&
               GuiEnvironment.MMPositionSizingMode != MMPositionSizing.Dollars)
                return true;

            if (radioButtonMMPositionSizeModeShares.Checked == true &&
                GuiEnvironment.MMPositionSizingMode != MMPositionSizing.Shares)
                return true;

            if (numericMMPositionSize.Value != Convert.ToDecimal(GuiEnvironment.MMPositionSize))
                return true;

            return false;
        }

        /// <summary>
        /// Has three outcomes. If the dialog result is OK or nothing changed, the form closes after
        /// cleanup. If the result is Cancel with changes and the user confirms the discard,
        /// settings are restored and the form closes. In every other case the close is cancelled
        /// and the form stays open.
        /// </summary>
        private void Options_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK || !this.ChangesMade())
            {
                // The form is registered with Application as a message filter. Removing it keeps
                // the closed form from still seeing every message in the application loop.
                Application.RemoveMessageFilter((IMessageFilter)this);
                // The timer is stopped and its Tick handler unhooked so fontTestTimer_Tick cannot
                // fire after the form closes. This cleanup runs only while the timer is enabled.
                if (_fontTestTimer != null && _fontTestTimer.Enabled == true)
                {
                    _fontTestTimer.Stop();
                    _fontTestTimer.Tick -= fontTestTimer_Tick;
                    _fontTestTimer = null;
                }
                PageTreeView.Focus();
            }
            else if ((DialogResult == DialogResult.Cancel) &&
                     (new YesNoForm("Options", "Do you want to discard your changes?").ShowDialog() == DialogResult.Yes))
            {
                // Reloads the control values from the saved configuration. The six assignments
                // after it put back the trade-sizing globals captured in the original* fields,
                // since these checks read the live globals rather than _userConfig.
                LoadUserConfigSettings(true);
                GuiEnvironment.AiPositionSizingType = originalAiPositionSizingType;
                GuiEnvironment.AiDollarsPerTrade = originalAiDollarsPerTrade;
                GuiEnvironment.AiSharesPerTrade = originalAiSharesPerTrade;
                GuiEnvironment.AiRiskDollars = originalAiRiskDollars;
                GuiEnvironment.MMPositionSize = originalMMPositionSize;
                GuiEnvironment.MMPositionSizingMode = originalMMPositionSizingMode;
                // The tooltip shown beside the risk box is hidden so it does not stay on screen
                // after the form closes.
                toolTip1.Hide(textBoxRiskBased);
                Application.RemoveMessageFilter((IMessageFilter)this);
                //if received cancelled, stop fonttimer
                if (_fontTestTimer != null && _fontTestTimer.Enabled == true)
                {
                    _fontTestTimer.Stop();
                    _fontTestTimer.Tick -= fontTestTimer_Tick;
                    _fontTestTimer = null;
                }
                PageTreeView.Focus();
            }
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Fills the font combo with installed families that support the Regular style and that
        /// FontManager does not forbid. Each item holds a 12-point font in Bold, or in Italic when
        /// Bold is unavailable. ChangesMade reads only the family name from these items.
        /// </summary>
        private void loadFontCombo()
        {
            FontFamily[] fontFamilies = FontFamily.Families;

            FontStyle fontStyle;
            foreach (FontFamily family in fontFamilies)
            {
                if (family.IsStyleAvailable(FontStyle.Bold))
                {
                    fontStyle = FontStyle.Bold;
                }
                else
                {
                    fontStyle = FontStyle.Italic;
                }

                if (family.IsStyleAvailable(FontStyle.Regular) && !FontManager.isFontForbidden(family.Name))
                {
                    cboFont.Items.Add(new FontCbo(new System.Drawing.Font(family.Name, 12.0f, fontStyle, GraphicsUnit.Point)));
                }
            }
        }
        

        public void selectTheFont()
        {
            // Putting back the size saved on the previous call lets this method start from the
            // pre-growth size, so repeated calls do not keep enlarging the window.
            if (_saveSize != null)
                this.Size = (Size) _saveSize;

            base.Font = GuiEnvironment.FontSettings;

            //this is for all the controls on the option window
            foreach (Control c in this.Controls)
            {
                Type value = c.GetType();
                // The _temp list goes through _fontManager once for each TabControl found directly
                // on the form.
                if (value.Name == "TabControl")
                    for (int i = 0; i < _temp.Count; i++)
                        _fontManager.selectTheFont(_temp[i]);

            }

            cboFont.Font = GuiEnvironment.FontSettings;
            label32.Font = GuiEnvironment.FontSettings;
            label33.Font = GuiEnvironment.FontSettings;

            // Built from Font.Name after base.Font has been set to FontSettings, so this is the
            // configured family in bold at the configured size.
            System.Drawing.Font tempFont = new System.Drawing.Font(Font.Name, (float)GuiEnvironment.FontSettings.Size, System.Drawing.FontStyle.Bold);
            labelRiskHelp.Font = tempFont;
            lblConfigure.Font = tempFont;

            //trade sizing
            labelAiTradeSizeHeading.Font = tempFont;

            label1.Font = tempFont;
            label7.Font = tempFont;
            label17.Font = tempFont;
            label8.Font = tempFont;
            label28.Font = tempFont;

            label21.Font = tempFont;
            label15.Font = tempFont;
            label4.Font = tempFont;
            label14.Font = tempFont;
            label5.Font = tempFont;
            label35.Font = tempFont;
            label37.Font = tempFont;
            label38.Font = tempFont;
            label39.Font = tempFont;
            // A regular font 1.5 points smaller than the form font. For example, a 9-point setting
            // gives 7.5.
            System.Drawing.Font tempFont2 = new System.Drawing.Font(Font.Name, (float)(Font.Size - 1.5), System.Drawing.FontStyle.Regular);
            label41.Font = tempFont;
            label42.Font = tempFont;
            label43.Font = tempFont;
            label44.Font = tempFont;
            label45.Font = tempFont;
            label46.Font = GuiEnvironment.FontSettings;
            label47.Font = GuiEnvironment.FontSettings;
            label48.Font = GuiEnvironment.FontSettings;
            label49.Font = GuiEnvironment.FontSettings;
            label50.Font = GuiEnvironment.FontSettings;
            label51.Font = GuiEnvironment.FontSettings;
            label52.Font = GuiEnvironment.FontSettings;
            lblDefaultPrice.Font = GuiEnvironment.FontSettings;
            lblLimitPrice.Font = GuiEnvironment.FontSettings;
            label54.Font = GuiEnvironment.FontSettings;
            label55.Font = GuiEnvironment.FontSettings;
            label56.Font = GuiEnvironment.FontSettings;
            label57.Font = GuiEnvironment.FontSettings;
            label58.Font = GuiEnvironment.FontSettings;
            lblOEPDefaultStopLossType.Font = GuiEnvironment.FontSettings;
            lblOEPDefaultProfitTargetType.Font = GuiEnvironment.FontSettings;
            label61.Font = GuiEnvironment.FontSettings;
            label62.Font = GuiEnvironment.FontSettings;

            chkOEPOrderMatchPositions.Font = tempFont2;
            chkOEPTIFFillAfterHours.Font = tempFont2;

            // On the first call the list is empty, so the else branch records each control's
            // design-time top, left, width and height. Later calls restore these values by index
            // before scaling, which relies on the sheet keeping the same controls in the same
            // order.
            if (_brokeragePlusOrdersTabSheetControls.Count > 0)
            {
                int cidx = 0;
                foreach (Control c in BrokeragePlusOrdersTabSheet.Controls)
                {
                    c.Top = _brokeragePlusOrdersTabSheetControls[cidx].Top;
                    c.Left = _brokeragePlusOrdersTabSheetControls[cidx].Left;
                    if ((c is TextBox) || (c is ComboBox))
                        c.Width = _brokeragePlusOrdersTabSheetControls[cidx].Width;
                    cidx++;
                }
            }
            else
            {
                foreach (Control c in BrokeragePlusOrdersTabSheet.Controls)
                {
                    _brokeragePlusOrdersTabSheetControls.Add(new BPlusOptionsControlLocationSize()
                    { Top = c.Top, Left = c.Left, Width = c.Width, Height = c.Height });
                }
            }

            // A factor above 1 enlarges the layout. A factor of 1 or less leaves the restored
            // design positions as they are, so the layout never shrinks.
            double f = GuiEnvironment.GetFontAdjustFactor(Font);
            if (f > 1)
            {
                foreach (Control c in BrokeragePlusOrdersTabSheet.Controls)
                {
                    // Convert.ToInt32 rounds halves to even. With f = 1.25, for example, a width
                    // of 100 becomes 125 and a left of 10 becomes 12.5, which rounds to 12.
                    if ((c is TextBox) || (c is ComboBox))
                        c.Width = Convert.ToInt32(Convert.ToDouble(c.Width) * f);

                    if ((c is TextBox) || (c is ComboBox) ||
                        (c is CheckBox) || (c is PictureBox) || 
                        ((c is Label) && (!string.IsNullOrEmpty(((Label)c).Text))))
                    {
                        c.Left = Convert.ToInt32(Convert.ToDouble(c.Left) * f);
                        c.Top = Convert.ToInt32(Convert.ToDouble(c.Top) * f);
                    }
                    else if ((c is Label) && (string.IsNullOrEmpty(((Label)c).Text)))
                        c.Top = Convert.ToInt32(Convert.ToDouble(c.Top) * f);
                }
            }
            label59.Font = tempFont;
            label60.Font = tempFont;
            label63.Font = tempFont;

            // Uses the same snapshot-and-restore scheme for the quick-buttons sheet. Here buttons,
            // panels and split containers have both their width and height restored and scaled.
            if (_brokeragePlusQuickButtonsTabSheetControls.Count > 0)
            {
                int cidx = 0;
                foreach (Control c in BrokeragePlusQuickButtonsTabSheet.Controls)
                {
                    c.Top = _brokeragePlusQuickButtonsTabSheetControls[cidx].Top;
                    c.Left = _brokeragePlusQuickButtonsTabSheetControls[cidx].Left;
                    if ((c is System.Windows.Forms.Button) || 
                        (c is Panel) || (c is SplitContainer))
                    {
                        c.Width = _brokeragePlusQuickButtonsTabSheetControls[cidx].Width;
                        c.Height = _brokeragePlusQuickButtonsTabSheetControls[cidx].Height;
                    }
                    cidx++;
                }
            }
            else
            {
                foreach (Control c in BrokeragePlusQuickButtonsTabSheet.Controls)
                {
                    _brokeragePlusQuickButtonsTabSheetControls.Add(new BPlusOptionsControlLocationSize()
                    { Top = c.Top, Left = c.Left, Width = c.Width, Height = c.Height });
                }
            }

            if (f > 1)
            {
                foreach (Control c in BrokeragePlusQuickButtonsTabSheet.Controls)
                {
                    if ((c is System.Windows.Forms.Button) ||
                        (c is Panel) || (c is SplitContainer))
                    {
                        c.Width = Convert.ToInt32(Convert.ToDouble(c.Width) * f);
                        c.Height = Convert.ToInt32(Convert.ToDouble(c.Height) * f);
                    }

                    if ((c is System.Windows.Forms.Button) ||
                        (c is Panel) || (c is SplitContainer) ||
                        ((c is Label) && (!string.IsNullOrEmpty(((Label)c).Text))))
                    {
                        c.Left = Convert.ToInt32(Convert.ToDouble(c.Left) * f);
                        c.Top = Convert.ToInt32(Convert.ToDouble(c.Top) * f);
                    }
                    else if ((c is Label) && (string.IsNullOrEmpty(((Label)c).Text)))
                        c.Top = Convert.ToInt32(Convert.ToDouble(c.Top) * f);
                }
            }

            // The size is saved after the restore but before AdjustOptionsWindowSize grows the
            // window, so the next call can return to this size.
            _saveSize = Size;

            AdjustOptionsWindowSize();
            // The three quick-button setups are reloaded after the layout is rescaled.
            LoadBPlusDefaultQuickButtonSetups();
            LoadBPlusActiveQuickButtonSetups();
            LoadBPlusCustomQuickButtonSetups();

            adjustHashtagsControls();
        }

        /// <summary>
        /// Sets the hashtag panel's geometry from fixed design values. Each value is multiplied by
        /// the font factor only when that factor exceeds 1, so a smaller font never shrinks the
        /// layout. For example, with f = 1.5 the panel becomes 321 high, and its width is 637.5,
        /// which rounds to the even 638.
        /// </summary>
        private void adjustHashtagsControls()
        {
            double f = GuiEnvironment.GetFontAdjustFactor(Font);
            var tempFont = new System.Drawing.Font(Font.Name, (float)Font.Size, System.Drawing.FontStyle.Bold);

            #region heashtags panel
            // panelHastagConfig
            this.panelHastagConfig.Height = ( f > 1) ? Convert.ToInt32(Convert.ToDouble(214) * f) : 214;
            this.panelHastagConfig.Width = (f > 1) ? Convert.ToInt32(Convert.ToDouble(425) * f) : 425;

            //label68
            label68.Font = tempFont;

            //label70
            this.label70.Font = Font;

            //label71
            this.label71.Font = Font;

            //picTooltip4
            picTooltip4.Left = label68.Right + 5;
            // The left edge uses label68.Right after label68's new bold font is assigned, so this
            // line must stay after that assignment if the label sizes itself to its text.
            picTooltip4.Top = (f > 1) ? Convert.ToInt32(Convert.ToDouble(12) * f) : 12;

            //pnActiveHashtags
            this.pnActiveHashtags.Font = Font;

            //pnDefaultHashtags
            this.pnDefaultHashtags.Font = Font;

            // The two hashtag panes share these width, top and height values. The default pane is
            // set apart only by its left of 247 (scaled).
            int width = (f > 1) ? Convert.ToInt32(Convert.ToDouble(178) * f) : 178;
            int top = (f > 1) ? Convert.ToInt32(Convert.ToDouble(33) * f) : 33;
            int height = (f > 1) ? Convert.ToInt32(Convert.ToDouble(150) * f) : 150;
            int th = (f > 1) ? Convert.ToInt32(Convert.ToDouble(22) * f) : 22;
            int tHeight = (f > 1) ? Convert.ToInt32(Convert.ToDouble(92) * f) : 92;
            int buttonTop = (f > 1) ? Convert.ToInt32(Convert.ToDouble(118) * f) : 118;
            int buttonWidth = (f > 1) ? Convert.ToInt32(Convert.ToDouble(94) * f) : 94;
            int buttonHeight = (f > 1) ? Convert.ToInt32(Convert.ToDouble(23) * f) : 23;
            int buttonLeft = (f > 1) ? Convert.ToInt32(Convert.ToDouble(75) * f) : 75;

            // pnActiveHashtags
            pnActiveHashtags.Width = width;
            pnActiveHashtags.Height = height;
            pnActiveHashtags.Top = top;


            // tbHashtags
            tbHashtags.Top = th;
            tbHashtags.Height = tHeight;

            // pnDefaultHashtags
            pnDefaultHashtags.Width = width;
            pnDefaultHashtags.Height = height;
            pnDefaultHashtags.Left = (f > 1) ? Convert.ToInt32(Convert.ToDouble(247) * f) : 247;
            pnDefaultHashtags.Top = top;

            //tbDefaultHashtags
            tbDefaultHashtags.Top = th;
            tbDefaultHashtags.Height = tHeight;

            // btnModify
            btnModify.Top = buttonTop;
            btnModify.Height = buttonHeight;
            btnModify.Width = buttonWidth;
            btnModify.Left = buttonLeft;

            // btnResetToDefault
            btnResetToDefault.Top = buttonTop;
            btnResetToDefault.Width = buttonWidth;
            btnResetToDefault.Height = buttonHeight;
            btnResetToDefault.Left = buttonLeft;


            #endregion
        }

        /// <summary>
        /// Only ever grows the window, widening or heightening it when a marker control's edge
        /// extends past the tab control's client area. The added margins are 25, 50 and 10 pixels.
        /// For example, a combo with Right 610 in a client width of 600 widens the form by 35.
        /// </summary>
        private void AdjustOptionsWindowSize()
        {
            if (cboOEPDefaultOrderQuantityUnits.Right > OptionsTabs.ClientSize.Width)
                this.Width += cboOEPDefaultOrderQuantityUnits.Right - OptionsTabs.ClientSize.Width + 25;
            if (txtOEPOrderMaximumDollars.Bottom > OptionsTabs.ClientSize.Height)
                Height += txtOEPOrderMaximumDollars.Bottom - OptionsTabs.ClientSize.Height + 50;
            if (butCreateNewQuickButton.Right > OptionsTabs.ClientSize.Width)
                this.Width += butCreateNewQuickButton.Right - OptionsTabs.ClientSize.Width + 10;
        }
        
        /// <summary>
        /// Rebuilds the sample label in the chosen family with the current bold style. The size
        /// comes from the size combo, or from the configured font size when no size is selected.
        /// </summary>
        private void cboFont_SelectedIndexChanged(object sender, EventArgs e)
        {
            FontCbo fc = (FontCbo)cboFont.SelectedItem;
            float fontSize;

            if (cboFontSize.SelectedItem != null)
                fontSize = float.Parse(cboFontSize.SelectedItem.ToString());
            else
                fontSize = GuiEnvironment.FontSettings.Size;

            lblSample.Font = new System.Drawing.Font(fc.ComboFont.Name, fontSize, selectedFontStyle());
        }

        private void cboFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the sample's current family and changes only its size and style. This requires
            // a selected size item, or Parse fails.
            lblSample.Font = new System.Drawing.Font(lblSample.Font.Name, float.Parse(cboFontSize.SelectedItem.ToString()), selectedFontStyle());
        }

        private void grpSample_Layout(object sender, LayoutEventArgs e)
        {
            // Centres the sample using integer division. For example, a group 300 wide with a
            // label 101 wide gives a left of 99.
            lblSample.Location = new System.Drawing.Point((grpSample.Width - lblSample.Width) / 2, (grpSample.Height - lblSample.Height) / 2);
        }

        private void Options_Resize(object sender, EventArgs e)
        {
            lblSample.Location = new System.Drawing.Point((grpSample.Width - lblSample.Width) / 2, (grpSample.Height - lblSample.Height) / 2);
            toolTip1.Hide(textBoxRiskBased);
        }

        private void trackTimeout_Scroll(object sender, EventArgs e)
        {
            // Snaps the value to a multiple of TIMEOUT_STEP, rounding up when the remainder is 250
            // or more. With a hypothetical step of 1000, a value of 3300 becomes 4000, while 3200
            // becomes 3000.
            if (trackTimeout.Value % TIMEOUT_STEP >= 250)
            {
                trackTimeout.Value = (trackTimeout.Value / TIMEOUT_STEP * TIMEOUT_STEP) + TIMEOUT_STEP;
            }
            else
            {
                trackTimeout.Value = (trackTimeout.Value / TIMEOUT_STEP * TIMEOUT_STEP);
            }

            formatSecondsLabel();
        }

        private void formatSecondsLabel()
        {
            // Treats the track value as thousandths of a second and shows one decimal place. For
            // example, 2500 is displayed as "2.5".
            double valueInSec = (double)(trackTimeout.Value) / 1000.0;
            label29.Text = String.Format("{0:0.0}", valueInSec);
        }


        private void cboProxyType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // User name and password are enabled only for index 1, which ChangesMade saves as
            // version "5". Index 0 maps to "4" and disables the credential fields.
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

        private void btnTwitterConfig_Click(object sender, EventArgs e)
        {
            oAuthTwitter oauth = new oAuthTwitter();

            // The stored token and secret are cleared before the dialog opens, so the previous
            // credentials are gone even if authorization is then abandoned.
            _socialSettings.oAuthTokenTwitter = "";
            _socialSettings.oAuthTokenSecretTwitter = "";

            TwitterForm tf = new TwitterForm(oauth, _socialSettings);

            // An error is shown only when the dialog returns Abort and the OAuth object recorded
            // an exception. The message text is built with a fresh SocialSettings rather than the
            // form's own settings.
            if (tf.ShowDialog() == DialogResult.Abort)
            {
                if (oauth.LastException != null)
                {
                    string msg = TwitterRequest.ProcessError(oauth.LastException, new SocialSettings());

                    MessageBox.Show(this, msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnLinkedInConfig_Click(object sender, EventArgs e)
        {
            oAuthLinkedIn linkedin = new oAuthLinkedIn();

            // The token is authorized first and then exchanged for an access token. This handler
            // does not store the result.
            linkedin.authorizeToken();

            linkedin.getAccessToken();
        }

        private void checkBoxBold_CheckedChanged(object sender, EventArgs e)
        {
            // Applies the new bold state to the sample while keeping its family and size. It needs
            // a selected size item.
            lblSample.Font = new System.Drawing.Font(lblSample.Font.Name, float.Parse(cboFontSize.SelectedItem.ToString()), selectedFontStyle());
        }

        /// <summary>
        /// Maps the checkbox to exactly one of Bold or Regular. The sample preview and the font
        /// check in ChangesMade both use this, so they always agree on the style.
        /// </summary>
        private System.Drawing.FontStyle selectedFontStyle()
        {
            if (checkBoxBold.Checked == true)
                return System.Drawing.FontStyle.Bold;
            else
                return System.Drawing.FontStyle.Regular;
        }

        private void btnFontTest_Click(object sender, EventArgs e)
        {
            // The button's caption is the on/off state. A caption of exactly "Start Font Test"
            // starts the test, and anything else stops it.
            if (btnFontTest.Text.Equals("Start Font Test"))
            {
                btnFontTest.Text = "Stop Font Test";
                // Each start resets the index to 1 and creates a new one-second timer. Stopping
                // unhooks the Tick handler and drops the timer so a later start begins from a
                // fresh one.
                _index = 1;

                _fontTestTimer = new System.Windows.Forms.Timer();
                _fontTestTimer.Interval = 1000;
                _fontTestTimer.Tick += fontTestTimer_Tick;
                _fontTestTimer.Start();
            }
            else
            {
                _fontTestTimer.Stop();

                _index = 1;
                _fontTestTimer.Tick -= fontTestTimer_Tick;
                _fontTestTimer = null;

                btnFontTest.Text = "Start Font Test";
            }
        }
    }
}
