using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    /// <summary>
    /// The Holly AI trade signals, newest first, and the two strategies (long and short) that
    /// trade them. Open only to users allowed Holly AI: the signals stream from the alert
    /// configuration named by CONFIG in the HOLLY_AI node of the global settings, and only while
    /// HollyAIAllowed. Each signal is handed on to its strategy (LONG = 1 for long, else short); a
    /// signal with ADVANCED_EXIT = 1 asks for the advanced exit of that trade instead.
    /// </summary>
    public class HollyGrid : RobotListGrid<HollyGrid.HollySignal>
    {
        private readonly BindingList<HollySignal> _signals = new BindingList<HollySignal>();
        private StreamingAlerts _alerts;

        public event RobotMessageSentHandler MessageSent;
        public event NewAlertHandler OnNewAlertReceived;
        public event AdvancedExitTriggeredHandler AdvancedExitTriggered;

        public HollyGrid(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Holly AI", Robot.DEFAULT_HOLLY_LAYOUT_FILE)
        {
            LongStrategy = new TradingStrategy(connectionMaster) { Long = true, Name = "Holly AI Long", Id = "HOLLY_LONG" };
            ShortStrategy = new TradingStrategy(connectionMaster) { Long = false, Name = "Holly AI Short", Id = "HOLLY_SHORT" };
            Items = _signals;
            onAccountStatusChanged();
        }

        public TradingStrategy LongStrategy { get; }

        public TradingStrategy ShortStrategy { get; }

        public BindingList<Account> Accounts { get; set; }

        /// <summary>
        /// Starts the signal stream when Holly AI is allowed and stops it when it is not.
        /// </summary>
        public void onAccountStatusChanged()
        {
            if (GuiEnvironment.HollyAIAllowed())
            {
                if (_alerts == null)
                {
                    string config = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "HOLLY_AI"), "CONFIG", "");
                    if (config != "" && _connectionMaster?.StreamingAlertsManager != null)
                    {
                        _alerts = _connectionMaster.StreamingAlertsManager.GetAlerts(config, false);
                        _alerts.StreamingAlertsData += Alerts_StreamingAlertsData;
                        _alerts.Start();
                        MessageSent?.Invoke("Holly AI signals started.", "Holly AI");
                    }
                }
            }
            else
            {
                StopAlerts();
            }
        }

        private void StopAlerts()
        {
            if (_alerts != null)
            {
                _alerts.StreamingAlertsData -= Alerts_StreamingAlertsData;
                _alerts.Stop();
                _alerts = null;
            }
        }

        private void Alerts_StreamingAlertsData(List<RowData> data, StreamingAlerts source)
        {
            foreach (RowData row in data)
            {
                bool isLong = row.GetAsString("LONG", "1") == "1";
                HollySignal signal = new HollySignal(row, isLong);
                MiscHelper.InvokeIfRequired(this, () => _signals.Add(signal));
                if (row.GetAsString("ADVANCED_EXIT", "") == "1")
                {
                    AdvancedExitTriggered?.Invoke(row);
                }
                else
                {
                    OnNewAlertReceived?.Invoke(row, isLong ? LongStrategy : ShortStrategy);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopAlerts();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One Holly AI signal as a row of the grid.
        /// </summary>
        public class HollySignal : IRowDataCapable
        {
            private readonly RowData _row;

            public HollySignal(RowData row, bool isLong)
            {
                _row = row;
                Time = CommonAlertFields.GetTime(row) ?? ServerFormats.Now;
                Symbol = CommonAlertFields.GetSymbol(row);
                Side = isLong ? "Long" : "Short";
                Price = CommonAlertFields.GetPrice(row);
                Id = row.GetAsString("ID", "");
            }

            [ColumnInfo(DisplayName = "Time", SizeHint = "XX:XX XX", Format = "t")]
            public DateTime Time { get; }

            [ColumnInfo(DisplayName = "Symbol", SizeHint = "SymbolXX")]
            public string Symbol { get; }

            [ColumnInfo(DisplayName = "Side", SizeHint = "ShortX")]
            public string Side { get; }

            [ColumnInfo(Format = "2", DisplayName = "Price", SizeHint = "XXXX.XX")]
            public double Price { get; }

            [ColumnInfo(DisplayName = "Trade Id", SizeHint = "XXXXXXXX", DefaultVisible = false)]
            public string Id { get; }

            public RowData ToRowData()
            {
                return RowDataHelper.GetRowDataFromObject(this);
            }
        }
    }
}
