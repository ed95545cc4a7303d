namespace CyleNia.TIProData
{
    /// <summary>
    /// The HistoryDisposition of a History changed.
    /// </summary>
    public delegate void HistoryStatusHandler(History sender);
}
