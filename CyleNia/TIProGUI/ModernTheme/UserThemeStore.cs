using System;
using System.IO;

namespace CyleNia.TIProGUI.ModernTheme
{
    /// <summary>
    /// Where the user's theme pick is kept: one line (the theme's name) in ModernTheme.txt in
    /// the data directory.
    /// </summary>
    public class UserThemeStore
    {
        public const string FILE_NAME = "ModernTheme.txt";

        /// <summary>The file, or null while the data directory is not known.</summary>
        public string FileName
        {
            get
            {
                string folder = GuiEnvironment.DataDirectory;
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FILE_NAME);
            }
        }

        /// <summary>The saved theme's name, or null when none was saved.</summary>
        public virtual string Load()
        {
            string file = FileName;
            try
            {
                if (file == null || !File.Exists(file))
                {
                    return null;
                }
                string name = File.ReadAllText(file).Trim();
                return name.Length == 0 ? null : name;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("UserThemeStore - the theme could not be read", exception);
                return null;
            }
        }

        public virtual void Save(string theme)
        {
            string file = FileName;
            if (file == null)
            {
                return;
            }
            try
            {
                File.WriteAllText(file, theme ?? "");
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("UserThemeStore - the theme could not be saved", exception);
            }
        }
    }
}
