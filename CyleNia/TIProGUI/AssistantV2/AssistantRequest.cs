namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// A question to the assistant: the message, and which of the assistant's services answers.
    /// </summary>
    public class AssistantRequest
    {
        public string Message { get; set; } = "";

        public int AIService { get; set; }
    }
}
