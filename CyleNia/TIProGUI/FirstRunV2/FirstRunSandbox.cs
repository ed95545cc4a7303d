using System;
using System.Configuration;
using System.IO;
using System.Linq;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI.FirstRunV2
{
    /// <summary>
    /// The first-run sandbox: in development mode the FIRST_RUN switch (FIRST_RUN_FRESH for an
    /// empty one) starts the program in a data folder of its own (FirstRunSandbox under the
    /// normal data folder), so the first run can be tried without touching the user's files.
    /// The user's default layout is kept there to place the windows.
    /// </summary>
    public static class FirstRunSandbox
    {
        public const string Switch = "FIRST_RUN";
        public const string FreshSwitch = "FIRST_RUN_FRESH";
        public const string FolderName = "FirstRunSandbox";
        public const string KeptPlaceFile = "KEPT_PLACE.LTI";
        public const string DefaultLayoutFile = "DEFAULT_LAYOUT.LTI";

        /// <summary>The session runs in the sandbox.</summary>
        public static bool Active { get; set; }

        /// <summary>The sandbox folder once prepared, else null.</summary>
        public static string Folder { get; private set; }

        public static bool IsSwitch(string argument)
        {
            return argument != null && argument.ToUpperInvariant().Contains(Switch);
        }

        public static bool IsRequested(string[] args, bool developmentMode)
        {
            return developmentMode && args != null && args.Skip(1).Any(IsSwitch);
        }

        public static bool IsFreshRequested(string[] args, bool developmentMode)
        {
            return developmentMode && args != null && args.Skip(1).Any(a => a != null && a.ToUpperInvariant().Contains(FreshSwitch));
        }

        /// <summary>
        /// Makes the sandbox under the data directory (empty when fresh) and keeps the user's
        /// default layout in it. Returns the sandbox folder, or null when it cannot be made.
        /// </summary>
        public static string Prepare(string dataDirectory, DateTime now, bool fresh)
        {
            if (string.IsNullOrEmpty(dataDirectory))
            {
                return null;
            }
            string folder = Path.Combine(dataDirectory, FolderName);
            try
            {
                if (fresh && Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
                string layout = Path.Combine(dataDirectory, DefaultLayoutFile);
                if (File.Exists(layout))
                {
                    File.Copy(layout, Path.Combine(folder, KeptPlaceFile), true);
                }
                File.WriteAllText(Path.Combine(folder, "PREPARED.txt"), now.ToString("u"));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("FirstRunSandbox - the sandbox could not be prepared", exception);
                return null;
            }
            Folder = folder;
            return folder;
        }

        /// <summary>The user's layout kept in the sandbox (for placing the windows), or "".</summary>
        public static string KeptPlace(string sandbox)
        {
            if (string.IsNullOrEmpty(sandbox))
            {
                return "";
            }
            string file = Path.Combine(sandbox, KeptPlaceFile);
            return File.Exists(file) ? file : "";
        }

        /// <summary>
        /// A folder for local data of the given name: in the sandbox while it is active, else
        /// under the local application data of the product. Made when missing.
        /// </summary>
        public static string LocalFolder(string name)
        {
            string root = Active && Folder != null
                ? Path.Combine(Folder, "Local")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductIdentity.Current.DataFolderOrClassic);
            string folder = Path.Combine(root, name ?? "");
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("FirstRunSandbox - " + folder + " could not be made", exception);
            }
            return folder;
        }

        /// <summary>
        /// Puts every setting of a settings object back to its default, in memory only (nothing
        /// is written to the user's settings file).
        /// </summary>
        public static void StartFromDefaults(ApplicationSettingsBase settings)
        {
            if (settings == null)
            {
                return;
            }
            foreach (SettingsProperty property in settings.Properties)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                settings[property.Name] = value.PropertyValue;
            }
        }
    }
}
