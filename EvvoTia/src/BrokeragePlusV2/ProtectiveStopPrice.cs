namespace EvvoTia.BrokeragePlusV2 {
	/// <summary>
	/// The protective stop's price, set off the entry.
	/// </summary>
	public static class ProtectiveStopPrice
	{
		/// <summary>
		/// Whether a protective stop applies: not once trailing has been
		/// activated, and only with a buffer percent or a stop price that
		/// was moved.
		/// </summary>
		/// <returns>whether a protective stop applies.</returns>
		public static bool Applies(decimal bufferPercent, bool stopPriceWasMoved,
			bool trailingActivated)
		{
			return !trailingActivated && (bufferPercent != 0 || stopPriceWasMoved);
		}

		/// <summary>
		/// The stop the buffer percent puts against the entry: above it for a
		/// short, below it for a long, at least the minimum dollars away.
		/// </summary>
		public static double FromPercent(bool isShort, double entryPrice,
			decimal bufferPercent, decimal minimumDollars)
		{
			if (isShort)
			{
				// Example: entry 20.00 with a 5 percent buffer puts a short's stop at 21.00.
				double targetPrice =
					entryPrice * (double) ((100 + bufferPercent) / 100);
				// The dollar floor: the stop is at least the minimum above
				// the entry.
				if (minimumDollars != 0
					&& targetPrice - entryPrice < (double) minimumDollars)
					targetPrice = entryPrice + (double) minimumDollars;
				return targetPrice;
			}
			double percent = entryPrice * (double) ((100 - bufferPercent) / 100);
			if (decimal.Zero != minimumDollars
				&& entryPrice - percent < (double) minimumDollars)
			{
				// The dollar floor applies only while it stays above zero:
				// on a stock priced under the minimum the percent stop stays.
				var floor = entryPrice - (double) minimumDollars;
				// Example: entry 0.80 with a 1-dollar minimum gives a floor below zero, so the
				// percent stop stays.
				if (floor > 0) percent = floor;
			}
			return percent;
		}
	}
}
