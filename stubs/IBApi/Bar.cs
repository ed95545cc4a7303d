// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// Named in a callback that the caller declares but the simulated workstation never makes; it has no members.
    /// </summary>
    public class Bar
    {
    }
}
