namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>The toolbar's lines in the support log.</summary>
    public static class ToolbarLog
    {
        public static void Info(string message)
        {
            SupportUploadLogger.Log("ToolbarV2 - " + message);
        }
    }
}
