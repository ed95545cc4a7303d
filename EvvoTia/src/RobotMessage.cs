/*
 * Holds one robot log message for grid display: a time stamp, the text, a source label, an
 * optional broker and a cloud-logging flag that starts true. It builds its row by passing itself
 * to RowDataHelper.
 */
using System;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class RobotMessage : IRowDataCapable
    {
        [ColumnInfo(SizeHint = "XX/XX/XXXX XX:XX:XX", DisplayName = "Time Stamp")]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        public bool LogToCloud { get; set; } = true;

        private IBroker _broker;
        public IBroker Broker
        {
            get => _broker;
            set => _broker = value;
        }

        private string _source = "N/A";
        public string Source
        {
            get => _source;
            set => _source = value;
        }

        [ColumnInfo(SizeHint = "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX")]
        public string Message { get; set; }

        public RobotMessage()
        {
            
        }

        public RobotMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Field initializers run before either constructor body, so each message is stamped with
        /// ServerFormats.Now when it is created, unless TimeStamp is set afterwards.
        /// </summary>
        private DateTime _timeStamp = ServerFormats.Now;
        public RowData ToRowData()
        {
            return RowDataHelper.GetRowDataFromObject(this);
        }
    }
}
