using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// The data-server stand-in's folder for the tests that start it on the built program's data:
    /// a copy of bin/DataServerData, made once a process in the temp folder, so that what the
    /// stand-in writes (trading logs, use cases, profiles, layouts ...) leaves the program's own
    /// data alone.
    /// </summary>
    public static class ServerFolder
    {
        private static readonly Lazy<string> _copy = new Lazy<string>(() =>
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData");
            string copy = Path.Combine(Path.GetTempPath(), "DataServerData-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        });

        /// <summary>This process's copy (full path).</summary>
        public static string Copy => _copy.Value;
    }
}
