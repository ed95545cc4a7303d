using System;

namespace EvvoTia
{
    /// <summary>
    /// One point of the daily profit and loss summary chart: the total profit at a time. Shown is
    /// set once the point has been drawn.
    /// </summary>
    public class ProfitLossSummaryDataPoint
    {
        public DateTime Time { get; set; }

        public double Profit { get; set; }

        public bool Shown { get; set; }
    }
}
