namespace CyleNia.TIProData
{
    /// <summary>
    /// What else ends an OddsMaker trade besides its target, stop and time-out.
    /// </summary>
    public enum ExitConditionType
    {
        /// <summary>Nothing else.</summary>
        None,
        /// <summary>An alert of the exit condition config.</summary>
        Alert,
        /// <summary>A signal of the exit condition config, the other way round.</summary>
        SignalInReverse,
        /// <summary>A trailing stop.</summary>
        TrailingStop
    }
}
