/*
 * Keeps the settings form's controls consistent when the race-for-entries checkbox changes, and
 * releases the form's component container on disposal. Checking race entries clears the other
 * entry sources, enables the race options and shows the cloud link. Unchecking it disables and
 * clears those options and shows the stored config. Menu items and the price, volume and spread
 * filters are turned off while price alerts or race entries are selected.
 */
using System;
using System.Windows.Forms;

namespace EvvoTia
{
    public partial class MoneyMachineSettingsForm : Form
    {
        private void checkBoxUseRaceForEntries_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxUseRaceForEntries.Checked)
            {
                // Unchecking the other three sources leaves race as the only entry source; each
                // change can raise that box's own CheckedChanged event.
                if (checkBoxUsePriceAlertsForEntries.Checked || checkBoxUseAlertsForEntries.Checked || checkBoxUseTradeWave.Checked)
                {
                    checkBoxUsePriceAlertsForEntries.Checked = false;
                    checkBoxUseAlertsForEntries.Checked = false;
                    checkBoxUseTradeWave.Checked = false;
                }
            }

            if (checkBoxUseRaceForEntries.Checked)
            {
                checkBoxUseRaceForExits.Enabled = true;
                checkBoxRaceDefault.Enabled = true;
                textBoxConfig.Text = _moneyMachineSettings.CloudLink;
            }
            else
            {
                checkBoxUseRaceForExits.Enabled = false;
                // The options are also unchecked, not just disabled, so they cannot stay active
                // without race entries.
                checkBoxUseRaceForExits.Checked = false;
                checkBoxRaceDefault.Enabled = false;
                checkBoxRaceDefault.Checked = false;
                textBoxConfig.Text = _moneyMachineSettings.Config;
            }

            // Price alerts are tested as well, so the filters stay off when race is turned off but
            // price alerts remain on.
            if (checkBoxUsePriceAlertsForEntries.Checked || checkBoxUseRaceForEntries.Checked)
            {
                configureToolStripMenuItem.Visible = false;
                copyCollaborateToolStripMenuItem.Visible = false;
                pasteCollaborateToolStripMenuItem.Visible = false;
                numericUpDownMinimumPrice.Enabled = false;
                numericUpDownMaximumPrice.Enabled = false;
                numericUpDownMinimumVolumeToday.Enabled = false;
                numericUpDownMaximumSpread.Enabled = false;
            }
            else
            {
                configureToolStripMenuItem.Visible = true;
                copyCollaborateToolStripMenuItem.Visible = true;
                pasteCollaborateToolStripMenuItem.Visible = true;
                numericUpDownMinimumPrice.Enabled = true;
                numericUpDownMaximumPrice.Enabled = true;
                numericUpDownMinimumVolumeToday.Enabled = true;
                numericUpDownMaximumSpread.Enabled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // A null components container is skipped, but base disposal still runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
