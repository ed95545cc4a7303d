/*
 * Shows a fixed dialog holding a caller-supplied warning in the global font, with an OK button
 * that closes it with an OK result and a button that opens the options form at its order settings
 * page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class OrderEntryWarningForm : Form, IFont
    {
        public OrderEntryWarningForm(String warningMessage)
        {
            InitializeComponent();
            lblWarningMessage.Text = warningMessage;
            selectTheFont();
        }

        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            lblWarningMessage.Font = Font;
        }

        private void btnOpenOptions_Click(object sender, EventArgs e)
        {
            GuiEnvironment.ShowOptionsForm(this, "Brokerage+", "Orders");
        }
    }
}
