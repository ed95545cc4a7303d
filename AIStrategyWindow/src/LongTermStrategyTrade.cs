/*
 * Holds one long-term strategy trade as a row for a column grid. Each property is a plain get/set
 * over a private field, with no checks or derived values, so callers must fill every value
 * themselves. Each property carries a ColumnInfo attribute giving its header text, a size hint
 * string, an optional format key and whether the column is shown by default. Nine columns start
 * visible: the signal, entry and total-change fields. The price-range, day-count, MFE and MAE
 * columns start hidden.
 */
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using System;

namespace AIStrategyWindow
{
    /// <summary>
    /// Represents a LongTermStrategyTrade.
    /// </summary>
    public class LongTermStrategyTrade
    {
        /// <summary>
        /// An unset DateTime field holds DateTime.MinValue rather than null, so a blank date and a
        /// real date cannot be told apart by type. The same holds for every DateTime property here.
        /// </summary>
        private DateTime _date;
        [ColumnInfo(DisplayName = "Signal Time", SizeHint = "XX/XX/XXXX XX:XX:XX", Format = "t", DefaultVisible = true)]
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }
        /// <summary>
        /// Three-state value: true, false or null when no side is set. The grid renders it through
        /// the "longshort" format key.
        /// </summary>
        private bool? _isLong;
        [ColumnInfo(DisplayName = "L/S", SizeHint = "Short", Format = "longshort", DefaultVisible = true)]
        public bool? Long
        {
            get { return _isLong; }
            set { _isLong = value; }
        }
        /// <summary>
        /// Starts as an empty string rather than null, but the setter stores any value, including
        /// null.
        /// </summary>
        private string _symbol = "";
        [ColumnInfo(DisplayName = "Symbol", SizeHint = "GOOGLXX", DefaultVisible = true)]
        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }
        /// <summary>
        /// Starts as an empty string; the setter does no validation.
        /// </summary>
        private string _type = "";
        [ColumnInfo(DisplayName = "Type", SizeHint = "XXXXXXXXXXXXXXX", DefaultVisible = true)]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Nullable, so a missing price stays null instead of becoming 0.
        /// </summary>
        private double? _last;
        [ColumnInfo(DisplayName = "Signal Price", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = true)]
        public double? Last
        {
            get { return _last; }
            set { _last = value; }
        }
        private DateTime _entryDate;
        [ColumnInfo(DisplayName = "Entry Date", SizeHint = "mm/DD/yyyy", Format = "shortdate", DefaultVisible = true)]
        public DateTime EntryDate
        {
            get { return _entryDate; }
            set { _entryDate = value; }
        }
        /// <summary>
        /// Nullable. It is not tied to Last or Date in this class; callers set it on its own.
        /// </summary>
        private double? _entryPrice;
        [ColumnInfo(DisplayName = "Entry Price", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = true)]
        public double? EntryPrice
        {
            get { return _entryPrice; }
            set { _entryPrice = value; }
        }
        /// <summary>
        /// Stored as given. Nothing here computes it from EntryPrice and Last, so it can disagree
        /// with them if callers update only one side.
        /// </summary>
        private double? _totalChange;
        [ColumnInfo(DisplayName = "Total Change $", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = true)]
        public double? TotalChange
        {
            get { return _totalChange; }
            set { _totalChange = value; }
        }
        private double? _totalChangePercent;
        /// <summary>
        /// Uses the format key "2" instead of "p", the key the dollar and price columns use, so it
        /// is formatted differently from TotalChange.
        /// </summary>
        [ColumnInfo(DisplayName = "Total Change %", SizeHint = "XXXXX.XX", Format = "2", DefaultVisible = true)]
        public double? TotalChangePercent
        {
            get { return _totalChangePercent; }
            set { _totalChangePercent = value; }
        }
        /// <summary>
        /// This and the next three price columns are hidden by default. They stay null until a
        /// caller sets them.
        /// </summary>
        private double? _high;
        [ColumnInfo(DisplayName = "High", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? High
        {
            get { return _high; }
            set { _high = value; }
        }
        private double? _low;
        [ColumnInfo(DisplayName = "Low", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? Low
        {
            get { return _low; }
            set { _low = value; }
        }
        private double? _previousHigh;
        [ColumnInfo(DisplayName = "Previous High", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? PreviousHigh
        {
            get { return _previousHigh; }
            set { _previousHigh = value; }
        }
        private double? _previousLow;
        [ColumnInfo(DisplayName = "Previous Low", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? PreviousLow
        {
            get { return _previousLow; }
            set { _previousLow = value; }
        }
        /// <summary>
        /// Paired with PreviousHigh, but the two are set separately. Nothing keeps the date and the
        /// price in step.
        /// </summary>
        private DateTime _previousHighDate;
        [ColumnInfo(DisplayName = "Previous High Date", SizeHint = "mm/DD/yyyy", Format = "shortdate", DefaultVisible = false)]
        public DateTime PreviousHighDate
        {
            get { return _previousHighDate; }
            set { _previousHighDate = value; }
        }
        private DateTime _previousLowDate;
        [ColumnInfo(DisplayName = "Previous Low Date", SizeHint = "mm/DD/yyyy", Format = "shortdate", DefaultVisible = false)]
        public DateTime PreviousLowDate
        {
            get { return _previousLowDate; }
            set { _previousLowDate = value; }
        }
        /// <summary>
        /// Stored separately from TotalDays. Nothing here enforces that it is no larger than
        /// TotalDays.
        /// </summary>
        private int? _daysProfitable;
        [ColumnInfo(DisplayName = "Days Profitable", SizeHint = "XXXXX", Format = "0", DefaultVisible = false)]
        public int? DaysProfitable
        {
            get { return _daysProfitable; }
            set { _daysProfitable = value; }
        }
        private int? _totalDays;
        [ColumnInfo(DisplayName = "Total Days", SizeHint = "XXXXX", Format = "0", DefaultVisible = false)]
        public int? TotalDays
        {
            get { return _totalDays; }
            set { _totalDays = value; }
        }
        /// <summary>
        /// Hidden by default and nullable, like MAE below.
        /// </summary>
        private double? _mfe;
        [ColumnInfo(DisplayName = "MFE", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? MFE
        {
            get { return _mfe; }
            set { _mfe = value; }
        }
        private double? _mae;
        [ColumnInfo(DisplayName = "MAE", SizeHint = "XXXXX.XX", Format = "p", DefaultVisible = false)]
        public double? MAE
        {
            get { return _mae; }
            set { _mae = value; }
        }
    }
}
