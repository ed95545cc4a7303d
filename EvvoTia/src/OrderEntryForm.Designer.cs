namespace EvvoTia
{
    partial class OrderEntryForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrderEntryForm));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pinnedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formSnapper1 = new Informacija.FormSnapper(this.components);
            this.pnlMarketing = new CyleNia.TIProGUI.CustomPanel();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.contextMenuStrip1.SuspendLayout();
            this.pnlMarketing.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pinnedToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(112, 26);
            // 
            // pinnedToolStripMenuItem
            // 
            this.pinnedToolStripMenuItem.CheckOnClick = true;
            this.pinnedToolStripMenuItem.Name = "pinnedToolStripMenuItem";
            this.pinnedToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            this.pinnedToolStripMenuItem.Text = "Pinned";
            this.pinnedToolStripMenuItem.Click += new System.EventHandler(this.pinnedToolStripMenuItem_Click);
            // 
            // formSnapper1
            // 
            this.formSnapper1.ContainerControl = this;
            this.formSnapper1.Enabled = false;
            this.formSnapper1.FamilyName = "";
            this.formSnapper1.SnapDistance = 20;
            this.formSnapper1.Win10HeightAdjustment = 0;
            this.formSnapper1.Win10WidthAdjustment = 0;
            // 
            // pnlMarketing
            // 
            this.pnlMarketing.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlMarketing.BackgroundImage")));
            this.pnlMarketing.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlMarketing.Controls.Add(this.linkLabel);
            this.pnlMarketing.Controls.Add(this.lblMessage);
            this.pnlMarketing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarketing.Location = new System.Drawing.Point(0, 0);
            this.pnlMarketing.Name = "pnlMarketing";
            this.pnlMarketing.Size = new System.Drawing.Size(596, 121);
            this.pnlMarketing.TabIndex = 1;
            // 
            // linkLabel
            // 
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel.Location = new System.Drawing.Point(82, 39);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(55, 13);
            this.linkLabel.TabIndex = 1;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "linkLabel1";
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.White;
            this.lblMessage.Location = new System.Drawing.Point(51, 9);
            this.lblMessage.MaximumSize = new System.Drawing.Size(200, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(41, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "label1";
            // 
            // OrderEntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(596, 121);
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.pnlMarketing);
            this.Name = "OrderEntryForm";
            this.Text = "Order Entry";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OrderEntryForm_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.pnlMarketing.ResumeLayout(false);
            this.pnlMarketing.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem pinnedToolStripMenuItem;
        private Informacija.FormSnapper formSnapper1;
        private CyleNia.TIProGUI.CustomPanel pnlMarketing;
        private System.Windows.Forms.LinkLabel linkLabel;
        private System.Windows.Forms.Label lblMessage;
    }
}
