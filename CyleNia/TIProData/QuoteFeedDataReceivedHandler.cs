using CyleNia.MiscSupport;

namespace CyleNia.TIProData
{
    /// <summary>
    /// Fresh quote values for a symbol (c_Price, c_FCD, c_FCP).
    /// </summary>
    public delegate void QuoteFeedDataReceivedHandler(string symbol, RowData data);
}
