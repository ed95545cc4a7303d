// Stand-in for the Windows Script Host shortcut object (COM, not available under Mono): written from
// 007's MainForm.createShortcut.

namespace IWshRuntimeLibrary
{
    /// <summary>A shortcut file: where it points, what it says, and saving it.</summary>
    public interface IWshShortcut
    {
        /// <summary>The file or folder that the shortcut opens.</summary>
        string TargetPath { get; set; }

        /// <summary>The shortcut's comment; null or empty for none.</summary>
        string Description { get; set; }

        /// <summary>Writes the shortcut file.</summary>
        void Save();
    }
}
