using System;

namespace EvvoTia
{
    /// <summary>
    /// One point of the daily profit and loss detail chart: the profit of one symbol in one
    /// account at a time. Shown is set once the point has been drawn.
    /// </summary>
    public class ProfitLossDetailDataPoint
    {
        public string Symbol { get; set; }

        public string AccountName { get; set; }

        public DateTime Time { get; set; }

        public double Profit { get; set; }

        public bool Shown { get; set; }
    }
}
