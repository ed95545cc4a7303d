// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// Flags that come with a price tick. The simulated workstation sets none.
    /// </summary>
    public class TickAttrib
    {
    }
}
