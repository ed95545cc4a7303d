using System.IO;
using System.Linq;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// File names made from window and layout names.
    /// </summary>
    public static class FileNameMethod
    {
        /// <summary>
        /// name as a file name: every character that a file name may not hold becomes "_".
        /// </summary>
        public static string QuoteFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
