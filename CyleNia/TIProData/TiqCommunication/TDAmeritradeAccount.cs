using System;

namespace CyleNia.TIProData.TiqCommunication
{
    /// <summary>
    /// A brokerage account whose orders and positions are fetched by polling: Requesting is true while a
    /// request is out, and NextRequestDate says when the next one is due (DateTime.MinValue: at once).
    /// </summary>
    public class TDAmeritradeAccount
    {
        /// <summary>
        /// The broker connection the account belongs to.
        /// </summary>
        public object Broker { get; set; }

        /// <summary>
        /// True while a request for the account's data is out.
        /// </summary>
        public bool Requesting { get; set; }

        /// <summary>
        /// When the next request is due.
        /// </summary>
        public DateTime NextRequestDate { get; set; } = DateTime.MinValue;
    }
}
