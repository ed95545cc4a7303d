/*
 * Keeps the user's toolbar choice as the text ON or OFF in a file in the data directory. Load
 * gives null when there is no data directory, no file, other text, or a read error, so the caller
 * falls back to its default. Read and write failures are logged, not thrown.
 */
using System;
using System.IO;

namespace CyleNia.TIProGUI.ToolbarV2
{
    /// <summary>
    /// The user's own choice of the v2 toolbar (on, off, or never chosen), kept in
    /// ToolbarV2.txt in the data directory.
    /// </summary>
    public class UserToolbarChoice
    {
        public const string FILE_NAME = "ToolbarV2.txt";

        private string FileName
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                // Without a data directory this is null, so Load answers null and Save does
                // nothing.
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FILE_NAME);
            }
        }

        /// <summary>True or false once chosen; null before.</summary>
        public virtual bool? Load()
        {
            string file = FileName;
            try
            {
                if (file != null && File.Exists(file))
                {
                    string text = File.ReadAllText(file).Trim();
                    // The comparison is case-sensitive after trimming: "ON\r\n" gives true, while
                    // "on" gives null, as if never chosen.
                    return text == "ON" ? true : text == "OFF" ? false : (bool?)null;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // Only I/O and access errors are caught here; any other exception still reaches
                // the caller.
                SupportUploadLogger.LogError("UserToolbarChoice - the choice could not be read", exception);
            }
            return null;
        }

        public virtual void Save(bool on)
        {
            string file = FileName;
            if (file == null)
            {
                return;
            }
            try
            {
                File.WriteAllText(file, on ? "ON" : "OFF");
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("UserToolbarChoice - the choice could not be saved", exception);
            }
        }
    }
}
