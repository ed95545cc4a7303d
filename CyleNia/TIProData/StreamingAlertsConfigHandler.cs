namespace CyleNia.TIProData
{
    /// <summary>
    /// The columns of a StreamingAlerts are known (source.Columns).
    /// </summary>
    public delegate void StreamingAlertsConfigHandler(StreamingAlerts source);
}
