// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// Selects the executions that a request asks for. The caller only ever sends an empty filter,
    /// which selects every execution of the session.
    /// </summary>
    public class ExecutionFilter
    {
    }
}
