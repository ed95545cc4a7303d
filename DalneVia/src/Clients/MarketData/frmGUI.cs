using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalneVia.Models;

namespace DalneVia.Clients.MarketData
{
    /// <summary>
    /// Monitor of the market-data client: connection state and counters, and one grid row per
    /// subscribed symbol with its sources and its last trade and quote. Rows follow the client's
    /// subscription changes and quotes while the form is open. In development mode the form also
    /// offers Disconnect and Restart of the client.
    /// </summary>
    public class frmGUI : Form
    {
        private readonly bool _developmentMode;
        private readonly BindingList<SymbolSubscription> _rows = new BindingList<SymbolSubscription>();
        private readonly Dictionary<string, SymbolSubscription> _rowsBySymbol = new Dictionary<string, SymbolSubscription>();
        private readonly Label _lblStatus = new Label();
        private readonly DataGridView _grid = new DataGridView();
        private readonly Timer _timer = new Timer();

        public frmGUI(bool developmentMode)
        {
            _developmentMode = developmentMode;

            Text = "Market Data Subscriptions";
            Size = new Size(1000, 500);
            StartPosition = FormStartPosition.CenterScreen;

            _lblStatus.Dock = DockStyle.Top;
            _lblStatus.Height = 24;
            _lblStatus.TextAlign = ContentAlignment.MiddleLeft;

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            _grid.CellFormatting += GridCellFormatting;
            // A list property gets no column of its own, so the sources column is added here.
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(SymbolSubscription.Sources),
                HeaderText = "Sources"
            });
            _grid.DataSource = _rows;

            Controls.Add(_grid);
            if (_developmentMode)
            {
                Controls.Add(DevelopmentButtons());
            }
            Controls.Add(_lblStatus);

            _timer.Interval = 1000;
            _timer.Tick += (s, e) => ShowStatus();

            Load += FormLoad;
            FormClosed += FormClosedHandler;
        }

        private FlowLayoutPanel DevelopmentButtons()
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            var btnDisconnect = new Button { Text = "Disconnect", AutoSize = true };
            btnDisconnect.Click += (s, e) => MarketDataClient.Instance.Disconnect();
            var btnRestart = new Button { Text = "Restart", AutoSize = true };
            btnRestart.Click += (s, e) => MarketDataClient.Instance.Restart();
            panel.Controls.Add(btnDisconnect);
            panel.Controls.Add(btnRestart);
            return panel;
        }

        private void FormLoad(object sender, EventArgs e)
        {
            var client = MarketDataClient.Instance;
            client.OnTradeQuoteAdd(OnTradeQuote);
            client.OnSubscriptionsChangedAdd(OnSubscriptionsChanged);
            LoadRows();
            ShowStatus();
            _timer.Start();
        }

        private void FormClosedHandler(object sender, FormClosedEventArgs e)
        {
            _timer.Stop();
            var client = MarketDataClient.Instance;
            client.OnTradeQuoteRemove(OnTradeQuote);
            client.OnSubscriptionsChangedRemove(OnSubscriptionsChanged);
        }

        private void ShowStatus()
        {
            var client = MarketDataClient.Instance;
            var text = "Status: " + client.Status +
                "   Subscriptions: " + client.SubscriptionCount +
                "   Messages: " + client.MessageCount +
                "   Reconnects: " + client.Reconnects;
            if (client.Connected)
            {
                text += "   Connected since: " + client.ConnectionMadeWhen.ToString("HH:mm:ss");
            }
            _lblStatus.Text = text;
        }

        /// <summary>
        /// Rebuilds the rows from the client's subscriptions: new symbols are added, dropped ones
        /// removed and the sources of the others replaced.
        /// </summary>
        private void LoadRows()
        {
            var snapshot = MarketDataClient.Instance.GetSymbolSourceSnapshot();
            var symbols = new HashSet<string>(snapshot.Select(s => s.Symbol));

            foreach (var gone in _rowsBySymbol.Keys.Where(k => !symbols.Contains(k)).ToList())
            {
                _rows.Remove(_rowsBySymbol[gone]);
                _rowsBySymbol.Remove(gone);
            }

            foreach (var item in snapshot)
            {
                if (_rowsBySymbol.TryGetValue(item.Symbol, out var row))
                {
                    row.UpdateSubscription(item.Sources);
                    continue;
                }

                row = new SymbolSubscription(item.Symbol, item.MarketDataType, item.Sources, item.MessageCount, item.FirstCreationTime);
                if (item.LastTradeQuote != null)
                {
                    row.Update(item.LastTradeQuote);
                }
                _rowsBySymbol[item.Symbol] = row;
                _rows.Add(row);
            }
        }

        private void OnSubscriptionsChanged()
        {
            RunOnForm(LoadRows);
        }

        private void OnTradeQuote(TradeQuote tradeQuote)
        {
            RunOnForm(() =>
            {
                if (_rowsBySymbol.TryGetValue(tradeQuote.Symbol, out var row))
                {
                    row.Update(tradeQuote);
                }
            });
        }

        /// <summary>
        /// Callbacks come from the client's threads; the work is moved to the form's thread, and
        /// dropped once the form is gone.
        /// </summary>
        private void RunOnForm(Action action)
        {
            if (IsDisposed || !IsHandleCreated)
                return;
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException) { }
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The sources column lists each source with the data type it asked for.
            if (_grid.Columns[e.ColumnIndex].DataPropertyName == nameof(SymbolSubscription.Sources) &&
                e.Value is List<SourceMarketDataInfo> sources)
            {
                e.Value = string.Join(", ", sources.Select(s => s.SourceId + " (" + s.MarketDataType + ")"));
                e.FormattingApplied = true;
            }
        }
    }
}
