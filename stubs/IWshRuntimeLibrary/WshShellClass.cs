// Stand-in for the Windows Script Host shell object (COM, not available under Mono): written from
// 007's MainForm.createShortcut.

namespace IWshRuntimeLibrary
{
    /// <summary>The shell object that makes shortcut objects.</summary>
    public class WshShellClass
    {
        /// <summary>
        /// A shortcut object for the file at <paramref name="pathLink"/>; nothing is written until
        /// its Save is called. Returned as object, as the COM method returns it.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }
}
