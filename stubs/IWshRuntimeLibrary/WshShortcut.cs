// Stand-in for the Windows Script Host shortcut object (COM, not available under Mono): the shortcut
// is saved as a small text file of "Name=value" lines instead of a Windows .lnk file.

using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>The shortcut that <see cref="WshShellClass.CreateShortcut"/> hands out.</summary>
    internal class WshShortcut : IWshShortcut
    {
        private readonly string _fullName;

        public WshShortcut(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                throw new ArgumentException("A shortcut needs a file name.", nameof(fullName));
            }
            _fullName = fullName;
        }

        public string TargetPath { get; set; }

        public string Description { get; set; }

        /// <summary>Writes the properties to the shortcut file, replacing any earlier one.</summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("[Shortcut]");
            text.AppendLine("TargetPath=" + (TargetPath ?? string.Empty));
            text.AppendLine("Description=" + (Description ?? string.Empty));
            File.WriteAllText(_fullName, text.ToString());
        }
    }
}
