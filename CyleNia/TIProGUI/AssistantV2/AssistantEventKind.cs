namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// What a piece of the assistant's answer is: more text, or an error.
    /// </summary>
    public enum AssistantEventKind
    {
        Text,
        Error
    }
}
