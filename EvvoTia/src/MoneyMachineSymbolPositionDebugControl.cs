/*
 * WinForms control that shows one position as raw JSON text in a multiline box and passes the Hide
 * click back to the PositionsGrid that last called ShowSymbolPosition.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvvoTia
{
    public class MoneyMachineSymbolPositionDebugControl : UserControl
    {
        private PositionsGrid _positionsGrid;

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button buttonHide;
        private System.Windows.Forms.TextBox textBoxSymbolPosition;

        public MoneyMachineSymbolPositionDebugControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the grid for the Hide button, then shows the position serialized with
        /// Newtonsoft's default settings, or a fixed message when the position is null.
        /// </summary>
        public void ShowSymbolPosition(PositionsGrid positionsGrid, MoneyMachineSymbolPositionClass moneyMachineSymbolPosition)
        {
            _positionsGrid = positionsGrid;

            if (moneyMachineSymbolPosition != null)
            {
                textBoxSymbolPosition.Text = JsonConvert.SerializeObject(moneyMachineSymbolPosition);
            } else
            {
                textBoxSymbolPosition.Text = "Symbol Position data not found.";
            }
        }

        /// <summary>
        /// ShowSymbolPosition must have run first, since it is the only place that sets the grid.
        /// </summary>
        private void buttonHide_Click(object sender, EventArgs e)
        {
            _positionsGrid.HideMoneyMachineSymbolPositionDebug();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The anchors keep the text box filling the control and pin the button to the bottom-left
        /// on resize.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonHide = new System.Windows.Forms.Button();
            this.textBoxSymbolPosition = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonHide
            // 
            this.buttonHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonHide.Location = new System.Drawing.Point(209, 302);
            this.buttonHide.Name = "buttonHide";
            this.buttonHide.Size = new System.Drawing.Size(75, 23);
            this.buttonHide.TabIndex = 0;
            this.buttonHide.Text = "Hide";
            this.buttonHide.UseVisualStyleBackColor = true;
            this.buttonHide.Click += new System.EventHandler(this.buttonHide_Click);
            // 
            // textBoxSymbolPosition
            // 
            this.textBoxSymbolPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSymbolPosition.Location = new System.Drawing.Point(3, 3);
            this.textBoxSymbolPosition.Multiline = true;
            this.textBoxSymbolPosition.Name = "textBoxSymbolPosition";
            this.textBoxSymbolPosition.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSymbolPosition.Size = new System.Drawing.Size(486, 293);
            this.textBoxSymbolPosition.TabIndex = 1;
            // 
            // MoneyMachineSymbolPositionDebugControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxSymbolPosition);
            this.Controls.Add(this.buttonHide);
            this.Name = "MoneyMachineSymbolPositionDebugControl";
            this.Size = new System.Drawing.Size(492, 337);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

}
