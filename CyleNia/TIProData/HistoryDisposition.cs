namespace CyleNia.TIProData
{
    /// <summary>
    /// The state of a History request.
    /// </summary>
    public enum HistoryDisposition
    {
        /// <summary>Start has not been called.</summary>
        NotStarted,
        /// <summary>Rows are arriving.</summary>
        Active,
        /// <summary>Every row has arrived.</summary>
        Completed,
        /// <summary>Stopped by Stop or a lost connection.</summary>
        Stopped
    }
}
