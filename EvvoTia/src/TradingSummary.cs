/*
 * Turns the Robot's list of positions into one row per account for the RobotListGrid base, which
 * shows _summaries as its Items. Summarize rebuilds those rows whenever Positions is set and again
 * on every RefreshTick, so changes made inside the existing positions show up on the next tick.
 */
using System.ComponentModel;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// The day's trading per account: open positions, shares traded and profit, added up from the
    /// Robot's positions and worked out again every second.
    /// </summary>
    public class TradingSummary : RobotListGrid<TradingSummary.AccountSummary>
    {
        private BindingList<Position> _positions = new BindingList<Position>();
        private readonly BindingList<AccountSummary> _summaries = new BindingList<AccountSummary>();

        public TradingSummary(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Trading Summary", Robot.DEFAULT_SUMMARY_LAYOUT_FILE)
        {
            Items = _summaries;
        }

        public BindingList<Position> Positions
        {
            get { return _positions; }
            set
            {
                // A null list is replaced by an empty one so Summarize can enumerate it without
                // checks; the grid then shows no rows.
                _positions = value ?? new BindingList<Position>();
                Summarize();
            }
        }

        public BindingList<Account> Accounts { get; set; }

        protected override void RefreshTick()
        {
            Summarize();
        }

        /// <summary>
        /// One row per account that has positions, in account name order.
        /// </summary>
        private void Summarize()
        {
            // The grouping runs on the list produced by ToList rather than on the bound list
            // itself. Positions with no account are grouped under the empty name, which sorts
            // first. Example: three positions of one account with shares 100, -50 and 0 give
            // OpenPositions 2, Long 1 and Short 1, and a missing UnrealizedProfit counts as 0.
            var rows = _positions.ToList().Where(x => x != null)
                .GroupBy(x => x.Account?.DisplayName ?? "")
                .OrderBy(g => g.Key)
                .Select(g => new AccountSummary
                {
                    Account = g.Key,
                    OpenPositions = g.Count(x => x.Shares != 0),
                    Long = g.Count(x => x.Shares > 0),
                    Short = g.Count(x => x.Shares < 0),
                    SharesTraded = g.Sum(x => x.SharesTraded),
                    RealizedProfit = g.Sum(x => x.TodayRealizedProfit),
                    UnrealizedProfit = g.Sum(x => x.UnrealizedProfit ?? 0),
                    TodayProfit = g.Sum(x => x.TodayProfit),
                })
                .ToList();
            // The rows are worked out on the calling thread, and only the swap into the bound list
            // is passed to the control's thread. Change events are off during Clear and the Adds,
            // so the grid redraws once at ResetBindings instead of once per row.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                _summaries.RaiseListChangedEvents = false;
                _summaries.Clear();
                foreach (AccountSummary row in rows)
                {
                    _summaries.Add(row);
                }
                _summaries.RaiseListChangedEvents = true;
                _summaries.ResetBindings();
            });
        }

        /// <summary>
        /// One account's totals.
        /// </summary>
        public class AccountSummary : IRowDataCapable
        {
            [ColumnInfo(DisplayName = "Account", SizeHint = "AccountXXXX")]
            public string Account { get; set; }

            [ColumnInfo(DisplayName = "Open Positions", SizeHint = "XXXXX")]
            public int OpenPositions { get; set; }

            [ColumnInfo(DisplayName = "Long", SizeHint = "XXXXX")]
            public int Long { get; set; }

            [ColumnInfo(DisplayName = "Short", SizeHint = "XXXXX")]
            public int Short { get; set; }

            [ColumnInfo(Format = "N0", DisplayName = "Shares Traded", SizeHint = "XXXXXXX")]
            public decimal SharesTraded { get; set; }

            [ColumnInfo(Format = "profit", DisplayName = "Realized P&L", SizeHint = "XXXXX.XX")]
            public decimal RealizedProfit { get; set; }

            [ColumnInfo(Format = "profit", DisplayName = "Unrealized P&L", SizeHint = "XXXXX.XX")]
            public decimal UnrealizedProfit { get; set; }

            [ColumnInfo(Format = "profit", DisplayName = "Today P&L", SizeHint = "XXXXX.XX")]
            public decimal TodayProfit { get; set; }

            public RowData ToRowData()
            {
                return RowDataHelper.GetRowDataFromObject(this);
            }
        }
    }
}
