namespace CyleNia.TIProGUI.AIAssistant
{
    /// <summary>
    /// What the user asks the AI assistant for help with.
    /// </summary>
    public enum AIHelpType
    {
        /// <summary>Anything about the program.</summary>
        General
    }
}
