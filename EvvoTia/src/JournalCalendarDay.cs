/*
 * Shows one day's positions and executions in two grids, one above the other, whose columns and
 * rows all come from a single server reply. RequestData cancels the request still in flight, sends
 * a journal command for the day and registers CalendarDataResponse as the callback. The callback
 * rebuilds the column lists from numbered XML properties and passes them to InstallColumns. It
 * then refills the two binding lists that back the grids. The ColumnInfo lists are shared by the
 * column pass and the row pass, so each row is read by the wire names of the columns from the same
 * reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public class JournalCalendarDay : Form
    {
        /// <summary>
        /// Found with an empty key in the constructor; its SendManager both sends the day request
        /// and cancels the previous one.
        /// </summary>
        IConnectionMaster _connectionMaster;
        ISendManager _sendManager;
        // Used to store columns information
        private List<ColumnInfo> _positionColumnInfos = new List<ColumnInfo>();
        /// <summary>
        /// Grid columns built from the matching ColumnInfo entries, in the same order;
        /// InstallPositionColumns copies them into the positions grid.
        /// </summary>
        private List<Column> _positionColumns = new List<Column>();
        /// <summary>
        /// Execution counterparts of the two position lists; all four lists are cleared and rebuilt
        /// on each non-null reply.
        /// </summary>
        private List<ColumnInfo> _executionColumnInfos = new List<ColumnInfo>();
        private List<Column> _executionColumns = new List<Column>();
        // Used for display
        private BindingList<RowData> _positionRowDatas = new BindingList<RowData>();
        /// <summary>
        /// These lists are the grids' DataSource, so adding a RowData here adds a visible row, and
        /// clearing a list empties its grid.
        /// </summary>
        private BindingList<RowData> _executionRowDatas = new BindingList<RowData>();

        /// <summary>
        /// Token of the latest request; RequestData cancels it before sending a new one, so an
        /// earlier reply is not expected to land after a later request.
        /// </summary>
        private TalkWithServer.CancelToken _requestCancellationToken;
        /// <summary>
        /// Kept so that a null reply can resend the request for the same day.
        /// </summary>
        private DateTime _requestedDate;

        public JournalCalendarDay()
        {
            // The send manager is taken from this connection before InitializeComponent, and the
            // grids exist only after it, so InitializeGrids must come last.
            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            _sendManager = _connectionMaster.SendManager;
            InitializeComponent();

            Icon = GuiEnvironment.Icon;

            // Setup grids
            InitializeGrids();
        }

        private void InitializeGrids()
        {
            // No columns are created here; each reply installs its own set, because the server
            // decides which columns a day has.
            RowDataHelper.SetGridDefaults(dataGridViewPositions);
            RowDataHelper.SetGridDefaults(dataGridViewExecutions);

            dataGridViewPositions.DataSource = _positionRowDatas;
            dataGridViewExecutions.DataSource = _executionRowDatas;
        }

        /// <summary>
        /// Called by the owner after construction; the reply arrives later through
        /// CalendarDataResponse, which fills the grids.
        /// </summary>
        public void RequestData(DateTime day)
        {
            _requestedDate = day;
            // With the designer title this yields "Daily Activity for" plus the short date in the
            // current culture.
            Text = Text + " for " + day.ToString("d");
            // The token is null only before the first request; later calls cancel the previous
            // send before replacing the token.
            if (_requestCancellationToken != null)
            {
                _sendManager.CancelMessage(_requestCancellationToken);
            }

            int month = day.Month;
            int year = day.Year;
            int d = day.Day;
            // Numbers are not zero-padded, so the third month and fifth day give "month 3 year"
            // plus the four-digit year and "day 5".
            string prot = $"month {month} year {year} day {d}";

            object[] cmd = new object[]
            {
                "command", "journal_command",
                "subcommand", "journal_get_stats_for_day",
                "prototype", prot
            };

            // A fresh token per request, stored before sending so that the next RequestData can
            // cancel exactly this message.
            _requestCancellationToken = new TalkWithServer.CancelToken();
            var message = TalkWithServer.CreateMessage(cmd);
            // The day is passed as the client id and comes back to CalendarDataResponse as
            // clientId, which the callback does not read; the callback uses _requestedDate
            // instead.
            _sendManager.SendMessage(message, CalendarDataResponse, false, day, _requestCancellationToken);
        }

        /// <summary>
        /// Get and set column and row data for the day
        /// </summary>
        /// <param name="body"></param>
        /// <param name="clientId"></param>
        private void CalendarDataResponse(byte[] body, object clientId)
        {
            try
            {
                /*
                 * Handle nulls right away and request data again
                 */
                if (body == null)
                {
                    // A null body means no reply was parsed, so the same day is requested again
                    // through BeginInvokeIfRequired, which also cancels the current token.
                    this.BeginInvokeIfRequired((MethodInvoker)delegate { RequestData(_requestedDate); });
                    return;
                }

                if (body != null)
                {
                    byte[] bytes = body;
                    string xmlString = Encoding.UTF8.GetString(bytes);
                    // All column and row properties below are read from this one node, so column
                    // and row data must arrive in the same reply.
                    XmlDocument document = XmlHelper.Get(bytes);
                    XmlNode message = XmlHelper.Node(document, 0);
                    // Cleared before rebuilding so that a second reply replaces the columns of the
                    // first instead of appending to them.
                    _positionColumnInfos.Clear();
                    _positionColumns.Clear();
                    _executionColumnInfos.Clear();
                    _executionColumns.Clear();

                    // Bind column data for the day
                    int positionColumnCount = XmlHelper.Property(message, "position_column_count", 0);
                    // Indices start at 1: a position_column_count of 3 reads pc_name1 through
                    // pc_name3, and a missing count reads as 0 and builds no columns.
                    for (int i = 1; i <= positionColumnCount; i++)
                    {
                        string name = XmlHelper.Property(message, "pc_name" + i, "");
                        string display = XmlHelper.Property(message, "pc_display" + i, "");
                        string format = XmlHelper.Property(message, "pc_format" + i, "");
                        string description = XmlHelper.Property(message, "pc_description" + i, "");
                        // A missing pc_width falls back to 75; missing text properties become
                        // empty strings.
                        int width = XmlHelper.Property(message, "pc_width" + i, 75);

                        // Create a new columninfo for a position column
                        var columnInfo = new ColumnInfo
                        {
                            WireName = name,
                            InternalCode = name,
                            Description = display,
                            Format = format,
                            TextHeader = true,
                            PreferredWidth = width,
                            SizeHint = display
                        };
                        _positionColumnInfos.Add(columnInfo);

                        // Add a new column for a position column
                        var column = DataCell.GetColumn(columnInfo, _connectionMaster, dataGridViewPositions, null);
                        // The header text is set after GetColumn, so the grid header shows the
                        // display name from the reply.
                        column.HeaderText = display;
                        _positionColumns.Add(column);
                    }


                    // Same scheme as the position columns, with the ec_ prefix and the executions
                    // grid.
                    int executionColumnCount = XmlHelper.Property(message, "execution_column_count", 0);
                    for (int i = 1; i <= executionColumnCount; i++)
                    {
                        string name = XmlHelper.Property(message, "ec_name" + i, "");
                        string display = XmlHelper.Property(message, "ec_display" + i, "");
                        string format = XmlHelper.Property(message, "ec_format" + i, "");
                        string description = XmlHelper.Property(message, "ec_description" + i, "");
                        int width = XmlHelper.Property(message, "ec_width" + i, 75);

                        // Create a new columninfo for an execution column
                        var columnInfo = new ColumnInfo
                        {
                            WireName = name,
                            InternalCode = name,
                            Description = display,
                            Format = format,
                            TextHeader = true,
                            PreferredWidth = width,
                            SizeHint = display
                        };
                        _executionColumnInfos.Add(columnInfo);

                        // Add a new column for an execution column
                        var column = DataCell.GetColumn(columnInfo, _connectionMaster, dataGridViewExecutions, null);
                        column.HeaderText = display;
                        _executionColumns.Add(column);
                    }

                    // Column installation is queued before the row-filling delegate below, so the
                    // grids get the new columns first.
                    InstallColumns();

                    // Bind position row data for the day
                    int positionCount = XmlHelper.Property(message, "position_count", 0);
                    // Both counts are read here and captured, together with message, by the
                    // delegate that fills the rows.
                    int executionCount = XmlHelper.Property(message, "execution_count", 0);

                    // Both binding lists change only inside this delegate, as does every grid
                    // change in this class, because the lists feed the grids directly.
                    this.BeginInvokeIfRequired((MethodInvoker)delegate
                    {
                        _positionRowDatas.Clear();
                        _executionRowDatas.Clear();
                        // Row numbers start at 1, like the column numbers; a count of 0 leaves the
                        // grid empty after the Clear.
                        for (int i = 1; i <= positionCount; i++)
                        {
                            // Create a new rdata
                            var rdata = new RowData();

                            // Then iterate through the position columns and populate the data
                            foreach (var ci in _positionColumnInfos)
                            {
                                // The key joins the prefix, the column's wire name and the row
                                // number, so column "symbol" in row 2 reads "pos_symbol2"; a
                                // missing key gives an empty cell.
                                string cell = XmlHelper.Property(message, "pos_" + ci.WireName + i, "");
                                rdata.Data.Add(ci.WireName, cell);
                            }

                            _positionRowDatas.Add(rdata);
                        }

                        for (int i = 1; i <= executionCount; i++)
                        {
                            // Create a new rdata
                            var rdata = new RowData();

                            // Then iterate through the execution columns and populate the data
                            foreach (var ci in _executionColumnInfos)
                            {
                                // Execution cells use the exec_ prefix with the same joining rule,
                                // for example "exec_price1".
                                string cell = XmlHelper.Property(message, "exec_" + ci.WireName + i, "");
                                rdata.Data.Add(ci.WireName, cell);
                            }

                            _executionRowDatas.Add(rdata);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                var stacktrace = ex.StackTrace;
            }
        }

        /// <summary>
        /// Positions are installed first, then executions; the two are queued separately and touch
        /// different grids.
        /// </summary>
        private void InstallColumns()
        {
            InstallPositionColumns();
            InstallExecutionColumns();
        }

        private void InstallPositionColumns()
        {
            this.BeginInvokeIfRequired((MethodInvoker)delegate
            {
                // Old columns are removed first, so each reply shows only its own columns.
                dataGridViewPositions.Columns.Clear();
                foreach (var column in _positionColumns)
                {
                    // Set the width between header and cells
                    column.Width = column.ColumnInfo.PreferredWidth;
                    // Set the Header Cell Defaults
                    RowDataHelper.SetHeaderCellDefaults(column.HeaderCell);
                    // Width and header defaults are applied before the column is added, so the
                    // grid never shows it unstyled.
                    dataGridViewPositions.Columns.Add(column);
                }
            });
        }

        private void InstallExecutionColumns()
        {
            this.BeginInvokeIfRequired((MethodInvoker)delegate
            {
                // Mirrors InstallPositionColumns for the executions grid.
                dataGridViewExecutions.Columns.Clear();
                foreach (var column in _executionColumns)
                {
                    // Set the width between header and cells
                    column.Width = column.ColumnInfo.PreferredWidth;
                    // Set the Header Cell Defaults
                    RowDataHelper.SetHeaderCellDefaults(column.HeaderCell);
                    dataGridViewExecutions.Columns.Add(column);
                }
            });
        }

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
            // Only the designer container is disposed here; the grids and binding lists go with
            // the form's own disposal in base.Dispose.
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
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridViewPositions = new System.Windows.Forms.DataGridView();
            this.dataGridViewExecutions = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPositions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExecutions)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dataGridViewPositions);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dataGridViewExecutions);
            this.splitContainer1.Size = new System.Drawing.Size(842, 513);
            this.splitContainer1.SplitterDistance = 303;
            this.splitContainer1.TabIndex = 0;
            // 
            // dataGridViewPositions
            // 
            this.dataGridViewPositions.AllowUserToAddRows = false;
            this.dataGridViewPositions.AllowUserToDeleteRows = false;
            this.dataGridViewPositions.AllowUserToResizeRows = false;
            this.dataGridViewPositions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewPositions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewPositions.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewPositions.Name = "dataGridViewPositions";
            this.dataGridViewPositions.RowHeadersVisible = false;
            this.dataGridViewPositions.RowHeadersWidth = 62;
            this.dataGridViewPositions.RowTemplate.Height = 28;
            this.dataGridViewPositions.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewPositions.Size = new System.Drawing.Size(842, 303);
            this.dataGridViewPositions.TabIndex = 0;
            // 
            // dataGridViewExecutions
            // 
            this.dataGridViewExecutions.AllowUserToAddRows = false;
            this.dataGridViewExecutions.AllowUserToDeleteRows = false;
            this.dataGridViewExecutions.AllowUserToOrderColumns = true;
            this.dataGridViewExecutions.AllowUserToResizeRows = false;
            this.dataGridViewExecutions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewExecutions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewExecutions.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewExecutions.Name = "dataGridViewExecutions";
            this.dataGridViewExecutions.ReadOnly = true;
            this.dataGridViewExecutions.RowHeadersVisible = false;
            this.dataGridViewExecutions.RowHeadersWidth = 62;
            this.dataGridViewExecutions.RowTemplate.Height = 28;
            this.dataGridViewExecutions.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewExecutions.Size = new System.Drawing.Size(842, 206);
            this.dataGridViewExecutions.TabIndex = 0;
            // 
            // JournalDay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 513);
            this.Controls.Add(this.splitContainer1);
            this.Name = "JournalDay";
            this.Text = "Daily Activity";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPositions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExecutions)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Holds the positions grid in the top panel and the executions grid in the bottom panel.
        /// </summary>
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dataGridViewPositions;
        private System.Windows.Forms.DataGridView dataGridViewExecutions;
    }
}
