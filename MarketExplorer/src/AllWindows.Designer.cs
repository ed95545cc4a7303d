namespace MarketExplorer
{
    partial class AllWindows
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new CyleNia.TIProGUI.ListViewWithColumnArrow();
            columnHeaderName = new System.Windows.Forms.ColumnHeader();
            columnHeaderShared = new System.Windows.Forms.ColumnHeader();
            columnHeaderStarted = new System.Windows.Forms.ColumnHeader();
            columnHeaderSymbols = new System.Windows.Forms.ColumnHeader();
            columnHeaderRowsInGrid = new System.Windows.Forms.ColumnHeader();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            buttonCancel = new System.Windows.Forms.Button();
            buttonOk = new System.Windows.Forms.Button();
            buttonShare = new System.Windows.Forms.Button();
            buttonStopSharing = new System.Windows.Forms.Button();
            buttonDelete = new System.Windows.Forms.Button();
            columnHeaderId = new System.Windows.Forms.ColumnHeader();
            buttonLoad = new System.Windows.Forms.Button();
            tableLayoutPanel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // listView1
            // 
            listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeaderName, columnHeaderShared, columnHeaderStarted, columnHeaderSymbols, columnHeaderRowsInGrid, columnHeaderId });
            listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            listView1.Location = new System.Drawing.Point(3, 3);
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(922, 373);
            listView1.TabIndex = 0;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = System.Windows.Forms.View.Details;
            listView1.SelectedIndexChanged += listViewWithColumnArrow1_SelectedIndexChanged;
            // 
            // columnHeaderName
            // 
            columnHeaderName.Text = "Name";
            columnHeaderName.Width = 293;
            // 
            // columnHeaderShared
            // 
            columnHeaderShared.Text = "Shared?";
            columnHeaderShared.Width = 120;
            // 
            // columnHeaderStarted
            // 
            columnHeaderStarted.Text = "Started";
            columnHeaderStarted.Width = 89;
            // 
            // columnHeaderSymbols
            // 
            columnHeaderSymbols.Text = "Symbols";
            columnHeaderSymbols.Width = 120;
            // 
            // columnHeaderRowsInGrid
            // 
            columnHeaderRowsInGrid.Text = "Rows In Grid";
            columnHeaderRowsInGrid.Width = 120;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(listView1, 0, 0);
            tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 0, 1);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(928, 426);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.Controls.Add(buttonCancel);
            flowLayoutPanel1.Controls.Add(buttonOk);
            flowLayoutPanel1.Controls.Add(buttonStopSharing);
            flowLayoutPanel1.Controls.Add(buttonShare);
            flowLayoutPanel1.Controls.Add(buttonDelete);
            flowLayoutPanel1.Controls.Add(buttonLoad);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel1.Location = new System.Drawing.Point(3, 382);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(922, 41);
            flowLayoutPanel1.TabIndex = 1;
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new System.Drawing.Point(844, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 35);
            buttonCancel.TabIndex = 0;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // buttonOk
            // 
            buttonOk.Location = new System.Drawing.Point(763, 3);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 35);
            buttonOk.TabIndex = 1;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonShare
            // 
            buttonShare.Enabled = false;
            buttonShare.Location = new System.Drawing.Point(454, 3);
            buttonShare.Name = "buttonShare";
            buttonShare.Size = new System.Drawing.Size(75, 35);
            buttonShare.TabIndex = 2;
            buttonShare.Text = "Share";
            buttonShare.UseVisualStyleBackColor = true;
            buttonShare.Click += buttonShare_Click;
            // 
            // buttonStopSharing
            // 
            buttonStopSharing.Enabled = false;
            buttonStopSharing.Location = new System.Drawing.Point(535, 3);
            buttonStopSharing.Margin = new System.Windows.Forms.Padding(3, 3, 100, 3);
            buttonStopSharing.Name = "buttonStopSharing";
            buttonStopSharing.Size = new System.Drawing.Size(125, 35);
            buttonStopSharing.TabIndex = 3;
            buttonStopSharing.Text = "Stop Sharing";
            buttonStopSharing.UseVisualStyleBackColor = true;
            buttonStopSharing.Click += buttonStopSharing_Click;
            // 
            // buttonDelete
            // 
            buttonDelete.Enabled = false;
            buttonDelete.Location = new System.Drawing.Point(346, 3);
            buttonDelete.Margin = new System.Windows.Forms.Padding(3, 3, 30, 3);
            buttonDelete.Name = "buttonDelete";
            buttonDelete.Size = new System.Drawing.Size(75, 35);
            buttonDelete.TabIndex = 4;
            buttonDelete.Text = "Delete";
            buttonDelete.UseVisualStyleBackColor = true;
            buttonDelete.Click += buttonDelete_Click;
            // 
            // columnHeaderId
            // 
            columnHeaderId.Text = "ID";
            columnHeaderId.Width = 120;
            // 
            // buttonLoad
            // 
            buttonLoad.Enabled = false;
            buttonLoad.Location = new System.Drawing.Point(238, 3);
            buttonLoad.Margin = new System.Windows.Forms.Padding(3, 3, 30, 3);
            buttonLoad.Name = "buttonLoad";
            buttonLoad.Size = new System.Drawing.Size(75, 35);
            buttonLoad.TabIndex = 5;
            buttonLoad.Text = "Load";
            buttonLoad.UseVisualStyleBackColor = true;
            buttonLoad.Click += buttonLoad_Click;
            // 
            // AllWindows
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(928, 426);
            Controls.Add(tableLayoutPanel1);
            Name = "AllWindows";
            Text = "All Market Explorer Windows";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }
        class PersistentWindow
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public string Description { get; set; }
            public System.DateTime? Started { get; set; }
            public bool Shared { get; set; }
            public int Symbols { get; set; }
            public int RowCount { get; set; }

        }
        #endregion
        private CyleNia.TIProGUI.ListViewWithColumnArrow listView1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderStarted;
        private System.Windows.Forms.ColumnHeader columnHeaderSymbols;
        private System.Windows.Forms.ColumnHeader columnHeaderRowsInGrid;
        private System.Windows.Forms.ColumnHeader columnHeaderShared;
        private System.Windows.Forms.Button buttonShare;
        private System.Windows.Forms.Button buttonStopSharing;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.ColumnHeader columnHeaderId;
        private System.Windows.Forms.Button buttonLoad;
    }
}
