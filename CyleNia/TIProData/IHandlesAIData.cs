namespace CyleNia.TIProData
{
    /// <summary>
    /// A window that draws from the AI strategy data; AIDataReady tells it the data has (re)loaded.
    /// </summary>
    public interface IHandlesAIData
    {
        /// <summary>
        /// The AI data has loaded.
        /// </summary>
        void AIDataReady();
    }
}
