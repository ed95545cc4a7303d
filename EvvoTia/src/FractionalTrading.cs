/*
 * Holds the fractional-share settings that Account reports in its Fractional Trading column.
 */
namespace EvvoTia
{
    public class FractionalTrading
    {
        public bool Enabled { get; set; }

        public decimal MinimumShares { get; set; }

        public int Decimals { get; set; }
    }
}
