using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// The data-server stand-in's folder for the tests that start it on the built program's data:
    /// copies of bin/DataServerData, so that what the stand-in writes (trading logs, use cases,
    /// profiles, layouts ...) leaves the program's own data alone.
    /// </summary>
    public static class ServerFolder
    {
        private static readonly Lazy<string> _copy = new Lazy<string>(() =>
        {
            string copy = Path.Combine(Path.GetTempPath(), "DataServerData-" + Guid.NewGuid().ToString("N"));
            CopyTo(copy);
            return copy;
        });

        /// <summary>This process's shared copy (full path), made on first use.</summary>
        public static string Copy => _copy.Value;

        /// <summary>Copies bin/DataServerData, with its subfolders, into <paramref name="folder"/>.</summary>
        public static void CopyTo(string folder)
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
