// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// The state that comes with an echoed order.
    /// </summary>
    public class OrderState
    {
        /// <summary>"PreSubmitted", "Submitted", "Filled", "Cancelled" ...</summary>
        public string Status { get; set; }
    }
}
