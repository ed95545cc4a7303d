// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// One band of a market rule: prices above <see cref="LowEdge"/> move in steps of <see cref="Increment"/>.
    /// </summary>
    public class PriceIncrement
    {
        public PriceIncrement(double lowEdge, double increment)
        {
            LowEdge = lowEdge;
            Increment = increment;
        }

        public double LowEdge { get; }

        public double Increment { get; }
    }
}
