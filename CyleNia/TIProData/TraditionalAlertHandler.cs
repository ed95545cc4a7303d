namespace CyleNia.TIProData
{
    /// <summary>
    /// One alert of a category a window subscribed to with TraditionalAlertsManager.Subscribe; the message
    /// is read with TraditionalAlertsManager.ParseOneRow.
    /// </summary>
    public delegate void TraditionalAlertHandler(string category, string message);
}
