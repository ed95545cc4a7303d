namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// A piece of the assistant's answer as it streams in.
    /// </summary>
    public class AssistantEvent
    {
        public AssistantEvent(AssistantEventKind kind, string text)
        {
            Kind = kind;
            Text = text ?? "";
        }

        public AssistantEventKind Kind { get; private set; }

        public string Text { get; private set; }
    }
}
