/*
 * Handles part of the options dialog in three areas: a timed font test, the AI trade-size page,
 * and the quick-button lists. The font test is driven by a timer. Each tick applies the next font
 * in the font combo to every open form that implements IFont, and once the combo runs out it
 * restores the default font. On the AI trade-size page, the radio buttons decide which amount box
 * is editable, and Apply writes the mode and amounts into GuiEnvironment. The quick-button code
 * keeps three GuiEnvironment lists (default, custom and active) in step with three panels of
 * preview buttons and clickable labels. Every change to a list is followed by a full rebuild of
 * each panel whose labels depend on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using System.Diagnostics;

namespace EldeLio
{
    /// <summary>Misc settings.</summary>
    public partial class Options : System.Windows.Forms.Form, ICultureListener, IMessageFilter
    {
        /// <summary>
        /// Runs once per timer tick and shows one font per tick, taking the combo item at _index.
        /// When _index reaches the item count, the else branch ends the test and puts the default
        /// font back.
        /// </summary>
        private void fontTestTimer_Tick(object sender, EventArgs e)
        {
            // _index is post-incremented before the bad-font check below. A skipped font therefore
            // still advances the test, and the next tick moves on to the following item.
            if (cboFont.Items.Count > _index)
            {
                // select the next item in the list
                cboFont.SelectedIndex = _index++;

                // The size comes from the size combo and the style from selectedFontStyle(), so
                // only the face name changes from tick to tick.
                var _FontSize = float.Parse(cboFontSize.SelectedItem.ToString());
                var _comboFont = (FontCbo)cboFont.SelectedItem;

                // don't try to assign a font of this name to the UI as it will crash CyleNia even though
                // the font is there
                if (_badFontList.Contains(_comboFont.ComboFont.Name))
                    return;
                // Both the user config and GuiEnvironment.FontSettings receive the same Font, and
                // each IFont form then re-reads it through selectTheFont().
                _userConfig.Fonts = new Font(_comboFont.ComboFont.Name, _FontSize, selectedFontStyle(), GraphicsUnit.Point);
                GuiEnvironment.FontSettings = _userConfig.Fonts;

                // ToList() takes a snapshot of the open forms first, so the loop does not walk
                // Application.OpenForms directly while fonts are being reapplied.
                foreach (Form Frm in Application.OpenForms.Cast<Form>().Where(x => x.IsDisposed == false).ToList())
                {
                    // The size is captured before selectTheFont() runs, so it can be put back
                    // afterwards.
                    var oldSize = default(Size);
                    oldSize = Frm.Size;

                    if (Frm is IFont _Font)
                    {
                        _Font.selectTheFont();

                        // Only the form named "MainForm" gets its pre-change size restored. Every
                        // other form keeps whatever size the new font gives it.
                        if (Frm.Name == "MainForm")
                            Frm.Size = oldSize;
                    }
                }

            }
            else
            {
                // The handler is detached and the timer field is nulled here. A new test then has
                // to create a fresh timer.
                _fontTestTimer.Stop();
                _fontTestTimer.Tick -= fontTestTimer_Tick;
                _fontTestTimer = null;

                // reset some
                btnFontTest.Text = "Start Font Test";
                // The index is reset to 1, not 0, so the next test run starts from the second
                // combo item.
                _index = 1;

                // The end of the test always leaves the default face and size in Regular style,
                // whatever was selected before the test began.
                _userConfig.Fonts = new Font(GuiEnvironment.DEFAULT_FONT, GuiEnvironment.DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);
                GuiEnvironment.FontSettings = _userConfig.Fonts;
                // The combos are moved to match the restored font. The size combo is matched by
                // the integer part of the size as text, e.g. 8.25 becomes "8".
                cboFont.SelectedIndex = retrieveFontInfo(_userConfig.Fonts);
                cboFontSize.SelectedItem = ((int)_userConfig.Fonts.Size).ToString();
            }
        }



        /// <summary>
        /// Each of the three mode radios routes here so that the editable amount box follows the
        /// selected mode.
        /// </summary>
        private void radioButtonDollarsPerTrade_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAiTradeSizePage();
        }

        private void radioButtonSharesPerTrade_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAiTradeSizePage();
        }

        private void radioButtonRiskBased_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAiTradeSizePage();
        }

        /// <summary>
        /// Enables only the text box that belongs to the checked radio and disables the other two.
        /// If no radio is checked, none of the branches runs and the Enabled states stay as they
        /// were.
        /// </summary>
        private void UpdateAiTradeSizePage()
        {
            if (radioButtonDollarsPerTrade.Checked)
            {
                textBoxDollarsPerTrade.Enabled = true;
                textBoxSharesPerTrade.Enabled = false;
                textBoxRiskBased.Enabled = false;
            }
            else if (radioButtonSharesPerTrade.Checked)
            {
                textBoxDollarsPerTrade.Enabled = false;
                textBoxSharesPerTrade.Enabled = true;
                textBoxRiskBased.Enabled = false;
            }
            else if (radioButtonRiskBased.Checked)
            {
                textBoxDollarsPerTrade.Enabled = false;
                textBoxSharesPerTrade.Enabled = false;
                textBoxRiskBased.Enabled = true;
            }
            // Hiding the risk help balloon. The same call
            // follows each page change, move or click, so the balloon never stays behind once the
            // user moves on.
            toolTip1.Hide(textBoxRiskBased);
        }

        /// <summary>
        /// Resets the page controls to shares-per-trade mode and the three default amounts. Nothing
        /// is written to GuiEnvironment until ApplyAITradeSize runs.
        /// </summary>
        private void buttonRestoreAiDefaults_Click(object sender, EventArgs e)
        {
            radioButtonDollarsPerTrade.Checked = false;
            radioButtonSharesPerTrade.Checked = true;
            radioButtonRiskBased.Checked = false;

            // All three boxes are refilled, not just the Shares box, so switching modes later
            // shows the defaults too.
            textBoxDollarsPerTrade.Text = defaultAiDollarsPerTrade.ToString();
            textBoxSharesPerTrade.Text = defaultAiSharesPerTrade.ToString();
            textBoxRiskBased.Text = defaultAiRiskDollars.ToString();
            toolTip1.Hide(textBoxRiskBased);
        }

        private void buttonApplyAITradeSize_Click(object sender, EventArgs e)
        {
            ApplyAITradeSize();
            toolTip1.Hide(textBoxRiskBased);
        }

        /// <summary>
        /// Stores the sizing mode from whichever radio is checked. It then parses all three boxes
        /// independently, regardless of the mode.
        /// </summary>
        private void ApplyAITradeSize()
        {
            if (radioButtonSharesPerTrade.Checked)
            {
                GuiEnvironment.AiPositionSizingType = GuiEnvironment.AiPositionSizing.Shares;
            }
            else if (radioButtonDollarsPerTrade.Checked)
            {
                GuiEnvironment.AiPositionSizingType = GuiEnvironment.AiPositionSizing.Dollars;
            }
            else if (radioButtonRiskBased.Checked)
            {
                GuiEnvironment.AiPositionSizingType = GuiEnvironment.AiPositionSizing.Risk;
            }
            double dollars;
            // If a box fails to parse, its GuiEnvironment value is left unchanged rather than set
            // to zero. For example, "12.5" in the shares box fails int.TryParse, so
            // AiSharesPerTrade keeps its old value, while the other two values are still saved.
            if (double.TryParse(textBoxDollarsPerTrade.Text, out dollars))
            {
                GuiEnvironment.AiDollarsPerTrade = dollars;
            }
            int Shares;
            if (int.TryParse(textBoxSharesPerTrade.Text, out Shares))
            {
                GuiEnvironment.AiSharesPerTrade = Shares;
            }
            double Risk;
            if (double.TryParse(textBoxRiskBased.Text, out Risk))
            {
                GuiEnvironment.AiRiskDollars = Risk;
            }
            // Runs after all the sizing values are stored, so any reload sees the new mode and
            // amounts.
            AiDataManager.Instance().ReloadIfHistorical();
        }

        private void AITradeSizeTabSheet_Click(object sender, EventArgs e)
        {
            toolTip1.Hide(textBoxRiskBased);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The help balloon is hidden first and then shown again, so each click restarts its 10,000
        /// ms (10 second) display time.
        /// </summary>
        private void labelRiskHelp_Click(object sender, EventArgs e)
        {
            int MaxDisplayTime = 10000;
            toolTip1.Hide(textBoxRiskBased);
            toolTip1.Show(riskHelpText, textBoxRiskBased, MaxDisplayTime);
        }

        private void Options_Move(object sender, EventArgs e)
        {
            toolTip1.Hide(textBoxRiskBased);
        }

        private void OptionsTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            toolTip1.Hide(textBoxRiskBased);
        }

        private void upgradeNowButton_Click(object sender, EventArgs e)
        {
            // The browser launch happens only when an upgrade URL has been set. With a null URL,
            // clicking does nothing.
            if (_upgradeUrl is object)
                Process.Start(_upgradeUrl);
        }

        /// <summary>
        /// Filters keystrokes for amounts that allow a decimal point. It accepts digits, control
        /// keys such as Backspace, and one '.'.
        /// </summary>
        private void textBox_AmountDecimal_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.')
            {
                e.Handled = true;
            }
            else if (e.KeyChar == '.' && ((TextBox)sender).Text.Contains('.'))
            {
                e.Handled = true;
            }
            else if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same filter as the decimal version but without '.', for whole-number amounts such as
        /// share counts. Backspace still passes as a control character, and Enter is swallowed.
        /// </summary>
        private void textBox_AmountNoDecimal_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
            else if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the editor on a new empty setup. Only on OK does the result join the custom list,
        /// and only the custom panel is rebuilt.
        /// </summary>
        private void butCreateNewQuickButton_Click(object sender, EventArgs e)
        {
            using (QuickButtonForm frm = new QuickButtonForm("Create", new QuickButtonSetup()))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    GuiEnvironment.BPlusCustomButtons.Add(frm.QuickButtonSetup);
                    LoadBPlusCustomQuickButtonSetups();
                }
            }
        }
        /// <summary>
        /// Rebuilds the custom-button panel, one row per custom setup: a preview button, then edit,
        /// add, duplicate and delete labels. Each label carries its setup in Tag so that the click
        /// handlers can recover it.
        /// </summary>
        private void LoadBPlusCustomQuickButtonSetups()
        {
            // Sizes and offsets scale only when the factor is above 1. At 1.5 the first row sits
            // at 15 and rows are 45 apart, and the preview is 90 by 34 because Convert.ToInt32
            // rounds 34.5 to the even 34.
            double factor = GuiEnvironment.GetFontAdjustFactor(Font);
            int Top = (factor > 1) ? Convert.ToInt32(10 * factor) : 10;

            // The active bar holds at most five buttons. This flag is computed once, before the
            // loop, from the current active count.
            bool ButtonAddOK = (GuiEnvironment.BPlusActiveButtons.Count < 5);

            // The controls are cleared first, so repeated rebuilds replace the rows instead of
            // stacking new ones under old ones.
            splitContainer1.Panel2.Controls.Clear();
            foreach (var buttonSetup in GuiEnvironment.BPlusCustomButtons)
            {
                Button btnPreview = new Button
                {
                    Text = buttonSetup.ButtonName,
                    BackColor = buttonSetup.BackgroundColor,
                    ForeColor = buttonSetup.TextColor,
                    FlatStyle = FlatStyle.Standard,
                    Top = Top,
                    Left = (factor > 1) ? Convert.ToInt32(10 * factor) : 10,
                    Size = new System.Drawing.Size((factor > 1) ? Convert.ToInt32(60 * factor) : 60,
                                                  (factor > 1) ? Convert.ToInt32(23 * factor) : 23)
                };
                splitContainer1.Panel2.Controls.Add(btnPreview);
                // A custom setup counts as active when an active entry has the same ID. That match
                // drives the add label and the delete label below.
                int ExistingIndex = GuiEnvironment.BPlusActiveButtons.FindIndex(x => x.ID == buttonSetup.ID);

                Label lbluse = new Label
                {
                    Text = "edit",
                    AutoSize = true,
                    ForeColor = Color.Blue,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(80 * factor) : 80,
                    Tag = buttonSetup
                };
                lbluse.Click += BPlusCustomQuickButtonEditLabel_Click;

                // "add" is live only when there is room and this setup is not already active.
                // Otherwise it is grey, has no click handler, and a tooltip explains which limit
                // blocks it.
                Label lbluse1 = new Label
                {
                    Text = "add",
                    AutoSize = true,
                    ForeColor = (ButtonAddOK && ExistingIndex == -1) ? Color.Blue : Color.LightGray,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(105 * factor) : 105,
                    Tag = buttonSetup
                };
                if (ButtonAddOK && ExistingIndex == -1)
                {
                    lbluse1.Click += BPlusCustomQuickButtonAddLabel_Click;
                }
                else if (ExistingIndex >= 0)
                {
                    toolTip2.SetToolTip(lbluse1, "This button has already been added.");
                }
                else
                {
                    toolTip2.SetToolTip(lbluse1, "Maximum active buttons allowed. Please remove a button to add a new one.");
                }

                Label lbladd = new Label
                {
                    Text = "duplicate",
                    AutoSize = true,
                    ForeColor = Color.Blue,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(130 * factor) : 130,
                    Tag = buttonSetup
                };
                lbladd.Click += BPlusCustomQuickButtonDuplicateLabel_Click;

                // An active setup shows a green "in use" label with no click handler. This keeps a
                // button from being deleted while it is on the active bar.
                Label lbldel = new Label
                {
                    Text = (ExistingIndex == -1) ? "delete" : "in use",
                    AutoSize = true,
                    ForeColor = (ExistingIndex == -1) ? Color.Blue : Color.DarkGreen,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(180 * factor) : 180,
                    Tag = buttonSetup
                };
                if (ExistingIndex == -1)
                {
                    {
                        lbldel.Click += BPlusCustomQuickButtonDeleteLabel_Click;
                    }
                }

                splitContainer1.Panel2.Controls.Add(lbluse);
                splitContainer1.Panel2.Controls.Add(lbluse1);
                splitContainer1.Panel2.Controls.Add(lbladd);
                splitContainer1.Panel2.Controls.Add(lbldel);

                // The row step is applied after all the controls for the row are added, so every
                // control in the row shares the same Top.
                Top += (factor > 1) ? Convert.ToInt32(30 * factor) : 30;
            }
        }
        /// <summary>
        /// Rebuilds the active-button panel in list order. Each row has a remove label plus up and
        /// down arrows, which reorder the list that sets the bar's button order.
        /// </summary>
        private void LoadBPlusActiveQuickButtonSetups()
        {
            double factor = GuiEnvironment.GetFontAdjustFactor(Font);
            int Top = (factor > 1) ? Convert.ToInt32(10 * factor) : 10;

            int index = 0;
            splitContainer1.Panel1.Controls.Clear();
            foreach (var buttonSetup in GuiEnvironment.BPlusActiveButtons)
            {
                Button btnPreview = new Button
                {
                    Text = buttonSetup.ButtonName,
                    BackColor = buttonSetup.BackgroundColor,
                    ForeColor = buttonSetup.TextColor,
                    FlatStyle = FlatStyle.Standard,
                    Top = Top,
                    Left = (factor > 1) ? Convert.ToInt32(10 * factor) : 10,
                    Size = new System.Drawing.Size((factor > 1) ? Convert.ToInt32(60 * factor) : 60,
                        (factor > 1) ? Convert.ToInt32(23 * factor) : 23)
                };
                splitContainer1.Panel1.Controls.Add(btnPreview);

                Label lblset = new Label
                {
                    Text = "remove",
                    AutoSize = true,
                    ForeColor = Color.Blue,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(80 * factor) : 80,
                    Tag = buttonSetup
                };
                lblset.Click += BPlusActiveQuickButtonRemoveLabel_Click;

                // The up arrow is live for every row except the first, and the down arrow for
                // every row except the last. With three buttons, the first row can only move down
                // and the last can only move up.
                Label lblup = new Label
                {
                    Text = "▲",
                    AutoSize = true,
                    ForeColor = (index > 0) ? Color.Blue : Color.LightGray,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(125 * factor) : 125,
                    Tag = buttonSetup
                };
                if (index > 0)
                {
                    lblup.Click += BPlusActiveQuickButtonUpLabel_Click;
                }

                Label lbldown = new Label
                {
                    Text = "▼",
                    AutoSize = true,
                    ForeColor = (index < GuiEnvironment.BPlusActiveButtons.Count - 1) ? Color.Blue : Color.LightGray,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(140 * factor) : 140,
                    Tag = buttonSetup
                };
                if (index < GuiEnvironment.BPlusActiveButtons.Count - 1)
                {
                    lbldown.Click += BPlusActiveQuickButtonDownLabel_Click;
                }
                splitContainer1.Panel1.Controls.Add(lblset);
                splitContainer1.Panel1.Controls.Add(lblup);
                splitContainer1.Panel1.Controls.Add(lbldown);

                Top += (factor > 1) ? Convert.ToInt32(30 * factor) : 30;
                index++;
            }
        }

        /// <summary>
        /// Appends the five built-in templates to the default list. The list is not cleared first,
        /// so each call adds another five.
        /// </summary>
        private void CreateBPlusDefaultQuickButtonSetups()
        {
            QuickButtonSetup buttonSetup = new QuickButtonSetup
            {
                ButtonName = "Flatten",
                BackgroundColor = Color.FromArgb(246, 186, 142),
                TextColor = Color.Black,
                OrderApplyTo = "Selected Positions",
                OrderQuantity = 1,
                OrderQuantityUnits = "Position",
                OrderSide = "Sell",
                OrderType = "Market",
                OrderDefaultPrice = "Last",
                TIFSetting = "GTC",
                DefaultButton = true
            };
            GuiEnvironment.BPlusDefaultButtons.Add(buttonSetup);

            buttonSetup = new QuickButtonSetup
            {
                ButtonName = "1/2",
                BackgroundColor = Color.FromArgb(245, 239, 151),
                TextColor = Color.Black,
                OrderApplyTo = "Selected Positions",
                OrderQuantity = 1,
                OrderQuantityUnits = "1/2 Pos.",
                OrderSide = "Sell",
                OrderType = "Market",
                OrderDefaultPrice = "Last",
                TIFSetting = "GTC",
                DefaultButton = true
            };
            GuiEnvironment.BPlusDefaultButtons.Add(buttonSetup);

            buttonSetup = new QuickButtonSetup
            {
                ButtonName = "Double",
                BackgroundColor = Color.FromArgb(173, 206, 171),
                TextColor = Color.Black,
                OrderApplyTo = "Selected Positions",
                OrderQuantity = 1,
                OrderQuantityUnits = "Position",
                OrderSide = "Buy",
                OrderType = "Market",
                OrderDefaultPrice = "Last",
                TIFSetting = "GTC",
                DefaultButton = true
            };
            GuiEnvironment.BPlusDefaultButtons.Add(buttonSetup);

            // Reverse is the only template with quantity 2 and side "Reverse".
            buttonSetup = new QuickButtonSetup
            {
                ButtonName = "Reverse",
                BackgroundColor = Color.FromArgb(222, 169, 215),
                TextColor = Color.Black,
                OrderApplyTo = "Selected Positions",
                OrderQuantity = 2,
                OrderQuantityUnits = "Position",
                OrderSide = "Reverse",
                OrderType = "Market",
                OrderDefaultPrice = "Last",
                TIFSetting = "GTC",
                DefaultButton = true
            };
            GuiEnvironment.BPlusDefaultButtons.Add(buttonSetup);

            // Limit Out is the only limit template. Its price is "Prompt" rather than "Last", and
            // its time-in-force is "Day" rather than "GTC".
            buttonSetup = new QuickButtonSetup
            {
                ButtonName = "Limit Out",
                BackgroundColor = Color.FromArgb(210, 231, 245),
                TextColor = Color.Black,
                OrderApplyTo = "Selected Positions",
                OrderQuantity = 1,
                OrderQuantityUnits = "Position",
                OrderSide = "Sell",
                OrderType = "Limit",
                OrderDefaultPrice = "Prompt",
                TIFSetting = "Day",
                DefaultButton = true
            };
            GuiEnvironment.BPlusDefaultButtons.Add(buttonSetup);

            // Default positions on first run
            if (GuiEnvironment.BPlusActiveButtons.Count == 0)
            {
                GuiEnvironment.BPlusActiveButtons = new List<QuickButtonSetup>(GuiEnvironment.BPlusDefaultButtons);
            }
        }

        /// <summary>
        /// Rebuilds the default-template panel with add and duplicate labels. Add has no ID check
        /// here because adding a template puts a copy on the active bar.
        /// </summary>
        private void LoadBPlusDefaultQuickButtonSetups()
        {
            double factor = GuiEnvironment.GetFontAdjustFactor(Font);
            int Top = (factor > 1) ? Convert.ToInt32(10 * factor) : 10;

            // Like the custom panel, "add" is greyed out and unhooked once five buttons are
            // active, and a tooltip explains the limit instead.
            bool ButtonAddOK = (GuiEnvironment.BPlusActiveButtons.Count < 5);

            panel3.Controls.Clear();
            foreach (var buttonSetup in GuiEnvironment.BPlusDefaultButtons)
            {
                Button btnPreview = new Button
                {
                    Text = buttonSetup.ButtonName,
                    BackColor = buttonSetup.BackgroundColor,
                    ForeColor = buttonSetup.TextColor,
                    FlatStyle = FlatStyle.Standard,
                    Top = Top,
                    Left = (factor > 1) ? Convert.ToInt32(10 * factor) : 10,
                    Size = new System.Drawing.Size((factor > 1) ? Convert.ToInt32(60 * factor) : 60,
                                                  (factor > 1) ? Convert.ToInt32(23 * factor) : 23)
                };
                panel3.Controls.Add(btnPreview);

                Label lbladd = new Label
                {
                    Text = "add",
                    AutoSize = true,
                    ForeColor = (ButtonAddOK) ? Color.Blue : Color.LightGray,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(80 * factor) : 80,
                    Tag = buttonSetup
                };

                if (ButtonAddOK)
                {
                    lbladd.Click += BPlusDefaultQuickButtonAddLabel_Click;
                }
                else
                {
                    toolTip2.SetToolTip(lbladd, "Maximum active buttons allowed. Please remove a button to add a new one.");
                }

                Label lbldup = new Label
                {
                    Text = "duplicate",
                    AutoSize = true,
                    ForeColor = Color.Blue,
                    Top = Top + ((factor > 1) ? Convert.ToInt32(5 * factor) : 5),
                    Left = (factor > 1) ? Convert.ToInt32(105 * factor) : 105,
                    Tag = buttonSetup
                };
                lbldup.Click += BPlusDefaultQuickButtonDuplicateLabel_Click;

                panel3.Controls.Add(lbladd);
                panel3.Controls.Add(lbldup);

                Top += (factor > 1) ? Convert.ToInt32(30 * factor) : 30;
            }
        }

        /// <summary>
        /// Deletes a custom setup after a yes/no confirmation, removing it by object from the
        /// custom list. Only the custom panel is rebuilt, because delete is offered only for setups
        /// that are not active.
        /// </summary>
        private void BPlusCustomQuickButtonDeleteLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                if (new YesNoForm("Options", "Delete " + buttonSetup.ButtonName + " Quick Button?").ShowDialog() == DialogResult.Yes)
                {
                    if (GuiEnvironment.BPlusCustomButtons.Contains(buttonSetup))
                    {
                        GuiEnvironment.BPlusCustomButtons.Remove(buttonSetup);
                    }
                    LoadBPlusCustomQuickButtonSetups();
                }
            }
        }
        /// <summary>
        /// The editor receives Copy() of the tagged setup, so cancelling leaves the original
        /// untouched. On OK, the dialog's resulting setup is appended as a new custom entry.
        /// </summary>
        private void BPlusCustomQuickButtonDuplicateLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                QuickButtonSetup tempButtonSetup = buttonSetup.Copy();

                using (QuickButtonForm frm = new QuickButtonForm("Duplicate ", tempButtonSetup))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        GuiEnvironment.BPlusCustomButtons.Add(frm.QuickButtonSetup);
                        LoadBPlusCustomQuickButtonSetups();
                    }
                }
            }
        }
        /// <summary>
        /// The five-button limit is checked again here, not only when the label was built. The
        /// tagged object itself goes onto the active list, so both lists refer to the same
        /// instance.
        /// </summary>
        private void BPlusCustomQuickButtonAddLabel_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.BPlusActiveButtons.Count < 5 &&
                ((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                GuiEnvironment.BPlusActiveButtons.Add(buttonSetup);
                // All three panels are rebuilt because the new active count and ID change the add
                // and in-use labels on the custom and default panels.
                LoadBPlusActiveQuickButtonSetups();
                LoadBPlusCustomQuickButtonSetups();
                LoadBPlusDefaultQuickButtonSetups();
            }
        }
        /// <summary>
        /// The editor receives the tagged setup itself rather than a copy.
        /// </summary>
        private void BPlusCustomQuickButtonEditLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                using (QuickButtonForm frm = new QuickButtonForm("Edit ", buttonSetup))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // After OK, any active entry with the same ID is replaced by the edited
                        // object, so the bar shows the edited setup. Both affected panels are then
                        // rebuilt.
                        int ExistingIndex = GuiEnvironment.BPlusActiveButtons.FindIndex(x => x.ID == buttonSetup.ID);
                        if (ExistingIndex >= 0)
                        {
                            GuiEnvironment.BPlusActiveButtons[ExistingIndex] = buttonSetup;
                        }
                        LoadBPlusCustomQuickButtonSetups();
                        LoadBPlusActiveQuickButtonSetups();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the tagged setup from the active list. The custom and default panels are rebuilt
        /// too, so their add labels and "in use" markers reflect the freed slot.
        /// </summary>
        private void BPlusActiveQuickButtonRemoveLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                if (GuiEnvironment.BPlusActiveButtons.Contains(buttonSetup))
                {
                    GuiEnvironment.BPlusActiveButtons.Remove(buttonSetup);
                }
                LoadBPlusActiveQuickButtonSetups();
                LoadBPlusCustomQuickButtonSetups();
                LoadBPlusDefaultQuickButtonSetups();
            }
        }
        /// <summary>
        /// The position is found by ID, and the setup is then taken out by object and reinserted
        /// one place earlier. For example, moving C up in [A,B,C] finds index 2, leaves [A,B] after
        /// removal, and inserts at 1 to give [A,C,B].
        /// </summary>
        private void BPlusActiveQuickButtonUpLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                int index = GuiEnvironment.BPlusActiveButtons.FindIndex(x => x.ID == buttonSetup.ID);
                if (index > 0)
                {
                    GuiEnvironment.BPlusActiveButtons.Remove(buttonSetup);
                    GuiEnvironment.BPlusActiveButtons.Insert(index - 1, buttonSetup);
                }

                LoadBPlusActiveQuickButtonSetups();
            }
        }
        /// <summary>
        /// Mirror of the up move. Moving A down in [A,B,C] finds index 0, leaves [B,C] after
        /// removal, and inserts at 1 to give [B,A,C].
        /// </summary>
        private void BPlusActiveQuickButtonDownLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                int index = GuiEnvironment.BPlusActiveButtons.FindIndex(x => x.ID == buttonSetup.ID);
                if (index < GuiEnvironment.BPlusActiveButtons.Count - 1)
                {
                    GuiEnvironment.BPlusActiveButtons.Remove(buttonSetup);
                    GuiEnvironment.BPlusActiveButtons.Insert(index + 1, buttonSetup);
                }

                LoadBPlusActiveQuickButtonSetups();
            }
        }
        /// <summary>
        /// Opens the editor on the tagged active setup and rebuilds only the active panel after OK.
        /// </summary>
        private void BPlusActiveQuickButtonEditLabel_Click(object sender, EventArgs e)
        {
            if (((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;

                using (QuickButtonForm frm = new QuickButtonForm("Edit ", buttonSetup))
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        buttonSetup = frm.QuickButtonSetup;
                        LoadBPlusActiveQuickButtonSetups();
                    }
                }
            }
        }

        /// <summary>
        /// The object returned by Copy() goes onto the active list, not the default template
        /// itself, and only while fewer than five buttons are active. All three panels are then
        /// rebuilt, because the active count controls every add label.
        /// </summary>
        private void BPlusDefaultQuickButtonAddLabel_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.BPlusActiveButtons.Count < 5 &&
                ((Label)sender).Tag is object && ((Label)sender).Tag is QuickButtonSetup)
            {
                QuickButtonSetup buttonSetup = ((Label)sender).Tag as QuickButtonSetup;
                QuickButtonSetup tempButtonSetup = buttonSetup.Copy();

                GuiEnvironment.BPlusActiveButtons.Add(tempButtonSetup);
                LoadBPlusActiveQuickButtonSetups();
                LoadBPlusCustomQuickButtonSetups();
                LoadBPlusDefaultQuickButtonSetups();
            }
        }
    }
}
