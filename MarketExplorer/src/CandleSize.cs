/*
 * Lists the candle periods Day, Week and Month, plus None.
 */
namespace MarketExplorer
{
	public enum CandleSize
	{
		Day,
		Week,
		Month,
		None
	}
}
