namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// How the assistant presents itself: plainly, or as Holly.
    /// </summary>
    public enum AssistantFace
    {
        Plain,
        Holly
    }
}
