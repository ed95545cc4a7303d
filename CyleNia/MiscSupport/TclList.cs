using System.Linq;
using System.Text;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// Builds lists in the Tcl list syntax that the data server reads: elements separated by one
    /// space, an element holding spaces or special characters wrapped in braces.
    /// </summary>
    public static class TclList
    {
        private const string Special = " \t\r\n{}[]\"\\$;";

        /// <summary>
        /// Appends one element to the list in <paramref name="list"/>.
        /// </summary>
        public static void LAppend(StringBuilder list, string element)
        {
            if (list.Length > 0)
                list.Append(' ');
            list.Append(Quote(element ?? ""));
        }

        private static string Quote(string element)
        {
            if (element.Length == 0)
                return "{}";
            if (!element.Any(c => Special.IndexOf(c) >= 0))
                return element;
            if (BracesBalance(element) && !element.EndsWith("\\"))
                return "{" + element + "}";
            // Otherwise each special character is escaped with a backslash.
            StringBuilder escaped = new StringBuilder();
            foreach (char c in element)
            {
                if (Special.IndexOf(c) >= 0)
                    escaped.Append('\\');
                escaped.Append(c == '\n' ? 'n' : c == '\t' ? 't' : c == '\r' ? 'r' : c);
            }
            return escaped.ToString();
        }

        private static bool BracesBalance(string element)
        {
            int depth = 0;
            foreach (char c in element)
            {
                if (c == '{')
                    depth++;
                else if (c == '}' && --depth < 0)
                    return false;
            }
            return depth == 0;
        }
    }
}
