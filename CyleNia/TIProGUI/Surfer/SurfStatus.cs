namespace CyleNia.TIProGUI.Surfer
{
    /// <summary>
    /// Whether a Surfable window can be surfed now (Error: for example it is not authorized).
    /// </summary>
    public enum SurfStatus
    {
        Success,
        Error
    }
}
