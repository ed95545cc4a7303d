using System.Xml;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One update of a journal subscription: its kind (updateType, e.g. "monthly_stats", "update",
    /// "intraday"), the server's epoch, the account, and the message whose attributes carry the figures.
    /// </summary>
    public delegate void JournalUpdateReceivedHandler(IJournalData sender, XmlNode message, int epoch, string account, string windowId, string updateType);
}
