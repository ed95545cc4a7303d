namespace CyleNia.TIProGUI.AlertV2
{
    /// <summary>
    /// A collaboration link (CollaborateForm.LinkFor) found on the clipboard.
    /// </summary>
    public static class CollaborationLink
    {
        /// <summary>
        /// The window config in the text when it is a collaboration link of that prefix, else null.
        /// </summary>
        public static string ConfigFor(string text, string configPrefix)
        {
            string trimmed = (text ?? "").Trim();
            string prefix = (configPrefix ?? "").Trim();
            if (prefix == "" || !trimmed.StartsWith(prefix))
                return null;
            string config = CollaborateForm.FormatConfigString(trimmed);
            return config == "" ? null : config;
        }
    }
}
