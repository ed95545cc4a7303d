/*
 * Handles the options form's events for quick buttons, tab drawing, order-entry defaults, the
 * hashtag panel and market-maker position sizing. Quick button handlers change the GuiEnvironment
 * button lists and then reload the matching views. Order type and default price changes both pass
 * through SetLimitPriceOffsetVisibility, which decides whether the limit offset box is shown.
 * UpdateOrderEntryControls and UpdatePositionsGridControls push current settings to the controls
 * of the first open Robot form. Several text boxes fall back to a placeholder or default text when
 * left empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using EvvoTia;

namespace EldeLio
{
    public partial class Options : Form, ICultureListener, IMessageFilter
    {
        #region private event handlers

        /// <summary>
        /// The setup to duplicate comes from the clicked label's Tag, and the handler does nothing
        /// unless it holds a QuickButtonSetup. The dialog edits a copy with DefaultButton cleared,
        /// so the result is treated as a custom button; it is added to BPlusCustomButtons only when
        /// the dialog returns OK, and Cancel leaves every list unchanged.
        /// </summary>
        private void BPlusDefaultQuickButtonDuplicateLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag != null && ((Label)sender).Tag is QuickButtonSetup customQuickButtonSetup)
            {
                QuickButtonSetup duplicateQuickButton = customQuickButtonSetup.Copy();
                duplicateQuickButton.DefaultButton = false;

                using (QuickButtonForm quickButtonForm = new QuickButtonForm("Duplicate ", duplicateQuickButton))
                {
                    if (quickButtonForm.ShowDialog() == DialogResult.OK)
                    {
                        GuiEnvironment.BPlusCustomButtons.Add(quickButtonForm.QuickButtonSetup);
                        LoadBPlusCustomQuickButtonSetups();
                    }
                }
            }
        }

        /// <summary>
        /// On Yes the active list is emptied and refilled with the default buttons in their listed
        /// order; BPlusCustomButtons is not touched. All three views are reloaded afterwards
        /// because each one reads from these lists.
        /// </summary>
        private void butRestoreDefaultQuickButtons_Click(object sender, EventArgs e)
        {
            YesNoForm yesNoForm = new YesNoForm("Options", "Restore Default Quick Buttons?");
            if (yesNoForm.ShowDialog() == DialogResult.Yes)
            {
                GuiEnvironment.BPlusActiveButtons.Clear();

                foreach (QuickButtonSetup quickButtonSetup in GuiEnvironment.BPlusDefaultButtons)
                {
                    GuiEnvironment.BPlusActiveButtons.Add(quickButtonSetup);
                }

                LoadBPlusActiveQuickButtonSetups();
                LoadBPlusCustomQuickButtonSetups();
                LoadBPlusDefaultQuickButtonSetups();
            }
        }

        /// <summary>
        /// Owner-draws each tab header: the selected tab gets a dark fill with white text, and the
        /// others get a white fill with text in that same dark colour.
        /// </summary>
        private void OptionsTabs_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage tabPage = OptionsTabs.TabPages[e.Index];

            if (e.State == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(1, 53, 79)), e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.White), e.Bounds);
            }

            Rectangle currentBounds = e.Bounds;
            // The text box is shifted 1 pixel right and then 2 pixels up for the selected tab or 1
            // pixel down otherwise, so selected text sits 3 pixels higher than unselected text.
            int ymove = e.State == DrawItemState.Selected ? -2 : 1;
            currentBounds.Offset(1, ymove);
            if (e.State == DrawItemState.Selected)
            {
                TextRenderer.DrawText(e.Graphics, tabPage.Text, e.Font, currentBounds, Color.White);
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, tabPage.Text, e.Font, currentBounds, Color.FromArgb(1, 53, 79));
            }
        }

        /// <summary>
        /// Any type whose text starts with "Stop" (both "Stop" and "Stop Limit") relabels the price
        /// as "Stop Price". Only "Market" disables the price combo, since a market order takes no
        /// price. A null selection changes nothing.
        /// </summary>
        private void cboOEPDefaultOrderType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboOEPDefaultOrderType.SelectedItem != null)
            {
                if (cboOEPDefaultOrderType.SelectedItem.ToString().StartsWith("Stop"))
                {
                    lblDefaultPrice.Text = "Stop Price";
                }
                else
                {
                    lblDefaultPrice.Text = "Default Price";
                }

                if (cboOEPDefaultOrderType.SelectedItem.ToString() == "Market")
                {
                    cboOEPDefaultOrderPrice.Enabled = false;
                }
                else
                {
                    cboOEPDefaultOrderPrice.Enabled = true;
                }

                SetLimitPriceOffsetVisibility();
            }
        }

        /// <summary>
        /// The limit offset box is shown only for "Stop Limit", and it is enabled only when a
        /// default price other than "None" is selected. Every other order type clears the offset
        /// text, so an old value cannot stay behind while the box is hidden.
        /// </summary>
        private void SetLimitPriceOffsetVisibility()
        {
            if (cboOEPDefaultOrderType.SelectedItem.ToString() == "Stop Limit")
            {
                txtOEPDefaultLimitPriceOffset.Visible = true;
                lblLimitPrice.Visible = true;

                if (cboOEPDefaultOrderPrice.SelectedItem != null && cboOEPDefaultOrderPrice.SelectedItem.ToString() != "None")
                {
                    txtOEPDefaultLimitPriceOffset.Enabled = true;
                }
                else
                {
                    txtOEPDefaultLimitPriceOffset.Enabled = false;
                }
            }
            else
            {
                txtOEPDefaultLimitPriceOffset.Text = "";
                txtOEPDefaultLimitPriceOffset.Enabled = false;
                txtOEPDefaultLimitPriceOffset.Visible = false;
                lblLimitPrice.Visible = false;
            }
        }

        /// <summary>
        /// OpenForms is copied with ToList so forms opening or closing during the loop cannot
        /// disturb the enumeration. Only the first non-disposed Robot is updated because of the
        /// break; each of its OrderEntryControl instances reloads its quantity increment and
        /// bracket defaults.
        /// </summary>
        private void UpdateOrderEntryControls()
        {
            foreach (Form openForm in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (openForm is Robot)
                {
                    List<UserControl> ctlList = ((Robot)openForm).GetOrderEntryUserControls();

                    foreach (UserControl ctl in ctlList)
                    {
                        if (ctl is OrderEntryControl)
                        {
                            ((OrderEntryControl)ctl).SetQuantityIncrement();
                            ((OrderEntryControl)ctl).SetBracketOrderFieldsToDefault();
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Works like UpdateOrderEntryControls but asks each PositionsGrid of the first open Robot
        /// to reload its custom quick buttons.
        /// </summary>
        private void UpdatePositionsGridControls()
        {
            foreach (Form openForm in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (openForm is Robot)
                {
                    List<UserControl> ctlList = ((Robot)openForm).GetPositionsGridUserControls();

                    foreach (UserControl ctl in ctlList)
                    {
                        if (ctl is PositionsGrid)
                        {
                            ((PositionsGrid)ctl).LoadCustomQuickButtons();
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// An emptied increment box reverts to "0.01". Setting Text here raises TextChanged again,
        /// but the text is then non-empty, so the handler does not loop.
        /// </summary>
        private void txtOEPOrderIncrementDollars_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtOEPOrderIncrementDollars.Text))
            {
                txtOEPOrderIncrementDollars.Text = "0.01";
            }
        }

        /// <summary>
        /// An empty share increment reverts to "1" in the same way as the dollar increment.
        /// </summary>
        private void txtOEPOrderIncrementShares_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtOEPOrderIncrementShares.Text))
            {
                txtOEPOrderIncrementShares.Text = "1";
            }
        }

        /// <summary>
        /// Shows the picture box's own tooltip text on click for 5000 ms, so the hint also appears
        /// without hovering.
        /// </summary>
        private void picToolTip1_Click(object sender, EventArgs e)
        {
            toolTip2.Show(toolTip2.GetToolTip(picToolTip1), picToolTip1, 5000);
        }

        private void picToolTip2_Click(object sender, EventArgs e)
        {
            toolTip2.Show(toolTip2.GetToolTip(picToolTip2), picToolTip2, 5000);
        }

        private void picToolTip3_Click(object sender, EventArgs e)
        {
            toolTip2.Show(toolTip2.GetToolTip(picToolTip3), picToolTip3, 5000);
        }

        private void cboOEPDefaultTimeStopSetting_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The custom time-in-force value and increment can be edited only when "Custom" is
        /// selected. Any other choice, including no selection, clears the value and disables both
        /// controls.
        /// </summary>
        private void cboOEPDefaultTIFSetting_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboOEPDefaultTIFSetting.SelectedItem != null && cboOEPDefaultTIFSetting.SelectedItem.ToString() == "Custom")
            {
                txtOEPDefaultTIFCustomValue.Enabled = true;
                cboOEPDefaultTIFCustomIncrement.Enabled = true;
            }
            else
            {
                txtOEPDefaultTIFCustomValue.Text = "";
                txtOEPDefaultTIFCustomValue.Enabled = false;
                cboOEPDefaultTIFCustomIncrement.Enabled = false;
            }
        }

        /// <summary>
        /// "No Limit" acts as a placeholder: it is removed on focus so the user can type, and the
        /// Leave handler puts it back if the box is left empty.
        /// </summary>
        private void txtOEPOrderMaximumDollars_Enter(object sender, EventArgs e)
        {
            if (txtOEPOrderMaximumDollars.Text == "No Limit")
            {
                txtOEPOrderMaximumDollars.Text = "";
            }
        }

        private void txtOEPOrderMaximumDollars_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtOEPOrderMaximumDollars.Text))
            {
                txtOEPOrderMaximumDollars.Text = "No Limit";
            }
        }

        /// <summary>
        /// Same placeholder handling as the maximum dollars box, applied to maximum shares.
        /// </summary>
        private void txtOEPOrderMaximumShares_Enter(object sender, EventArgs e)
        {
            if (txtOEPOrderMaximumShares.Text == "No Limit")
            {
                txtOEPOrderMaximumShares.Text = "";
            }
        }

        private void txtOEPOrderMaximumShares_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtOEPOrderMaximumShares.Text))
            {
                txtOEPOrderMaximumShares.Text = "No Limit";
            }
        }

        /// <summary>
        /// A change of default price can enable or disable the limit offset, so visibility is
        /// recomputed here as well.
        /// </summary>
        private void cboOEPDefaultOrderPrice_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetLimitPriceOffsetVisibility();
        }

        #endregion

        /// <summary>
        /// Stores the connection objects, rebuilds the combo from connectionHelper.Connections and
        /// selects the entry whose factory matches the current connection. If several match, the
        /// last one wins; if none match, no item is selected after the clear. _number is not
        /// cleared here, so each call appends one measurement per connection.
        /// </summary>
        public void UpdateConnection(IConnectionMaster connectionMaster, ConnectionHelper connectionHelper)
        {
            _connectionMaster = connectionMaster;
            _connectionHelper = connectionHelper;

            // get all available connections
            cboConnection.Items.Clear();
            foreach (KeyValuePair<string, IConnectionFactory> connection in connectionHelper.Connections)
            {
                _number.Add(measureStringItems(connection.Key));
                cboConnection.Items.Add(new ConnectionFactoryWrapper(connection.Key, connection.Value));
                if (connection.Value == connectionMaster.ConnectionBase.ConnectionFactory)
                    // selected connection
                    cboConnection.SelectedIndex = cboConnection.Items.Count - 1;
            }
        }

        /// <summary>
        /// When the panel becomes visible it is placed at x = 2, 10 pixels below the lowest visible
        /// sibling, or at y = 10 when there is none. For example, a lowest bottom of 150 puts its
        /// top at 160.
        /// </summary>
        private void panelHastagConfig_VisibleChanged(object sender, EventArgs e)
        {
            if (panelHastagConfig.Visible)
            {
                int yOffset = SocialNetworkTabSheet.Controls.Cast<Control>()
                                                            .Where(control => control.Name != "panelHastagConfig" && control.Visible)
                                                            .ToList().Count > 0
                                ? SocialNetworkTabSheet.Controls.Cast<Control>()
                                                                .Where(control => control.Name != "panelHastagConfig" && control.Visible)
                                                                .Max(control => control.Bottom)
                                : 0;

                panelHastagConfig.Location = new Point(2, yOffset + 10);

                tbDefaultHashtags.Lines = GuiEnvironment.DefaultHashtags.ToArray();

                // The user's own hashtags are shown when there are any; an empty list falls back
                // to the defaults.
                if (_userConfig.UserHashTags.Count > 0)
                    tbHashtags.Lines = _userConfig.UserHashTags.ToArray();
                else
                    tbHashtags.Lines = GuiEnvironment.DefaultHashtags.ToArray();

                // The height is trimmed so the panel's bottom does not extend past the sheet's
                // bottom.
                if (panelHastagConfig.Bottom > SocialNetworkTabSheet.Bottom)
                    panelHastagConfig.Height = SocialNetworkTabSheet.Bottom - panelHastagConfig.Top;
            }
        }

        private void pictooltip4_Click(object sender, EventArgs e)
        {
            toolTip3.Show(toolTip3.GetToolTip(picTooltip4), picTooltip4, 5000);
        }

        private void btnResetToDefault_Click(object sender, EventArgs e)
        {
            // Only the text box is reset; nothing in this handler writes the hashtags back to the
            // user configuration.
            YesNoForm yn = new YesNoForm("Options", "Restore Default Hashtags?");
            if (yn.ShowDialog() == DialogResult.Yes)
                tbHashtags.Lines = GuiEnvironment.DefaultHashtags.ToArray();
        }

        private void btnModify_Click(object sender, EventArgs e)
        {
            // The editor works on a copy of the current lines, and its result replaces tbHashtags
            // only when it returns OK.
            HashtagsEditorForm editorForm = new HashtagsEditorForm();
            editorForm.tbEditedHashtags.Lines = tbHashtags.Lines.ToArray();
            if (editorForm.ShowDialog() == DialogResult.OK)
                tbHashtags.Lines = editorForm.tbEditedHashtags.Lines.ToArray();
        }

        private void buttonApplyMMPositionSizing_Click(object sender, EventArgs e)
        {
            ApplyMMTradeSize();
        }

        /// <summary>
        /// The mode stays unchanged if neither radio button is checked. Convert.ToInt32 rounds the
        /// decimal to the nearest integer, taking the even one on ties, so 2.5 becomes 2.
        /// </summary>
        private void ApplyMMTradeSize()
        {
            if (radioButtonMMPositionSizeModeDollars.Checked)
                GuiEnvironment.MMPositionSizingMode = GuiEnvironment.MMPositionSizing.Dollars;
            else if (radioButtonMMPositionSizeModeShares.Checked)
                GuiEnvironment.MMPositionSizingMode = GuiEnvironment.MMPositionSizing.Shares;

            GuiEnvironment.MMPositionSize = Convert.ToInt32(numericMMPositionSize.Value);
        }

        /// <summary>
        /// This only resets the controls to Dollars and the default size; GuiEnvironment changes
        /// only when ApplyMMTradeSize runs from the apply button.
        /// </summary>
        private void buttonRestoreMMDefault_Click(object sender, EventArgs e)
        {
            radioButtonMMPositionSizeModeDollars.Checked = true;
            numericMMPositionSize.Value = Convert.ToDecimal(GuiEnvironment.MMDefaultPositionSize);
        }

        private void label74_Click(object sender, EventArgs e)
        {
        }

        private void doubleBufferTableLayoutPanel11_Paint(object sender, PaintEventArgs e)
        {
        }

        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {
        }

        private void BrokeragePlusOrdersTabSheet_Click(object sender, EventArgs e)
        {
        }

        private void label76_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer's components container only on an explicit dispose (disposing
        /// true), then lets the base Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
