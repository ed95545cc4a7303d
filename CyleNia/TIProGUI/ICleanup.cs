namespace CyleNia.TIProGUI
{
    /// <summary>
    /// A control that releases its subscriptions when its window or tab closes.
    /// </summary>
    public interface ICleanup
    {
        void Cleanup();
    }
}
