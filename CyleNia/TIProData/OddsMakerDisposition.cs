namespace CyleNia.TIProData
{
    /// <summary>
    /// The state of an OddsMaker test.
    /// </summary>
    public enum OddsMakerDisposition
    {
        /// <summary>Start has not been called.</summary>
        NotStarted,
        /// <summary>The test is running.</summary>
        Active,
        /// <summary>The results have arrived.</summary>
        Completed,
        /// <summary>Stopped by Stop or a lost connection.</summary>
        Stopped
    }
}
