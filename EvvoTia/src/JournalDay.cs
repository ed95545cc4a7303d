using System;
using CyleNia.MiscSupport;

namespace EvvoTia
{
	/// <summary>
	/// One row in the table of days that gets displayed in the calendar tab.
	/// </summary>
	public class JournalDay
	{
		/// <summary>
		/// Plain property bag with no logic. Every figure is set from outside and none is derived
		/// from another here, so changing one never updates the rest, such as Profit against
		/// WinningProfit and LosingProfit.
		/// </summary>
		public DateTime Day { get; set; }
		public int TradeCount { get; set; }
		public double TotalProfit { get; set; }
		/// <summary>
		/// In dollars.  What is the profit after subtracting loses?
		/// </summary>
		public double Profit { get; set; }
		public int Winners { get; set; }
		/// <summary>
		/// Total amount of money you made winning trades. (In dollars.)
		/// </summary>
		public double WinningProfit { get; set; }
		public double LosingProfit { get; set; }
		public double WinRate { get; set; }
		/// <summary>
		/// For only winning trades.
		/// </summary>
		public double AvgGainPercent { get; set; }
		/// <summary>
		/// For only winning trades.
		/// </summary>
		public double AvgGainDollars { get; set; }
		public double TotalPercent { get; set; }
		/// <summary>
		/// This is used to display everything as things change.
		/// </summary>
		public RowData FieldData { get; set; }
		public double MarketChange { get; set; }
		public double PortfolioGain { get; set; }
		public int Holdings { get; set; }
	}
}
