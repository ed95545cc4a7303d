// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

using System;

namespace IBApi
{
    /// <summary>
    /// The simulated workstation's price of one instrument: a last price (the data-server stand-in's,
    /// or on a random walk), with the bid and ask one price step either side of it.
    /// </summary>
    internal class SimulatedQuote
    {
        public SimulatedQuote(Contract contract, double price)
        {
            Contract = contract;
            Set(price, 100);
        }

        /// <summary>The instrument as the workstation lists it.</summary>
        public Contract Contract { get; }

        public double Last { get; private set; }

        public double Bid { get; private set; }

        public double Ask { get; private set; }

        public decimal LastSize { get; private set; }

        public decimal BidSize { get; private set; } = 100;

        public decimal AskSize { get; private set; } = 100;

        /// <summary>
        /// Moves the price to the one given, or by up to a tenth of a percent either way when none
        /// is, traded in round lots.
        /// </summary>
        public void Step(Random random, double? price)
        {
            BidSize = 100 * random.Next(1, 11);
            AskSize = 100 * random.Next(1, 11);
            Set(price ?? Last * (1 + (random.NextDouble() - 0.5) * 0.002), 100 * random.Next(1, 11));
        }

        private void Set(double price, decimal size)
        {
            var step = Workstation.TickAt(price);
            Last = Math.Round(Math.Max(step, Math.Round(price / step) * step), 4);
            Bid = Math.Round(Last - step, 4);
            Ask = Math.Round(Last + step, 4);
            LastSize = size;
        }
    }
}
