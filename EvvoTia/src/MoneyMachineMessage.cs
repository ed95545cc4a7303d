/*
 * Describes one message shown as a grid row, made of text, a time stamp and an optional account.
 * ColumnInfo attributes give the display name or width hint of each column. The Account object
 * itself is hidden from browsing. ToRowData passes the whole object to RowDataHelper to build the
 * row.
 */
using System;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;

namespace EvvoTia
{
    public class MoneyMachineMessage : IRowDataCapable
    {
        private Account _account;
        [ColumnInfo(DisplayName = "Account")]
        public string AccountName
        {
            get
            {
                // With no account attached, the column shows an empty string instead of failing on
                // null.
                if (_account != null)
                {
                    return _account.DisplayName;
                }

                return "";
            }
        }

        [ColumnInfo(SizeHint = "XX/XX/XXXX XX:XX:XX", DisplayName = "Time Stamp")]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public Account Account
        {
            get => _account;
            set => _account = value;
        }

        [ColumnInfo(SizeHint = "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX")]
        public string Message { get; set; }
        
        public MoneyMachineMessage()
        {
            
        }

        public MoneyMachineMessage(string message)
        {
            Message = message;
        }

        private DateTime _timeStamp = ServerFormats.Now;
        public RowData ToRowData()
        {
            return RowDataHelper.GetRowDataFromObject(this);
        }
    }
}
