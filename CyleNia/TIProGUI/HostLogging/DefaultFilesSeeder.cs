using System;
using System.IO;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI.HostLogging
{
    /// <summary>
    /// First-run set-up: when the user's data folder (Documents\&lt;data folder&gt;) does not
    /// exist yet, it is made and filled with the product's default files from the shared
    /// defaults folder (&lt;shared defaults root&gt;\&lt;data folder&gt;). A data folder that already
    /// exists is left as it is, so nothing the user changed is ever overwritten.
    /// </summary>
    public static class DefaultFilesSeeder
    {
        /// <summary>
        /// Seeds the data folder of this product; returns how many files were copied.
        /// </summary>
        public static int SeedFor(ProductIdentity product)
        {
            if (product == null)
            {
                return 0;
            }
            string documents;
            try
            {
                documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch (Exception exception)
            {
                SupportUploadLogger.LogError("DefaultFilesSeeder - the Documents folder is not known", exception);
                return 0;
            }
            string name = product.DataFolderOrClassic;
            return Seed(Path.Combine(product.SharedDefaultsRoot, name), Path.Combine(documents, name));
        }

        /// <summary>
        /// Copies the files of defaults (with its sub-folders) into a new target folder. Nothing
        /// is copied when the target exists or there are no defaults.
        /// </summary>
        public static int Seed(string defaults, string target)
        {
            if (string.IsNullOrEmpty(target) || Directory.Exists(target) || !Directory.Exists(defaults))
            {
                return 0;
            }
            int copied = 0;
            try
            {
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(defaults, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(defaults.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string destination = Path.Combine(target, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(file, destination, false);
                    copied++;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                SupportUploadLogger.LogError("DefaultFilesSeeder - copying the default files into " + target + " stopped after " + copied, exception);
            }
            return copied;
        }
    }
}
