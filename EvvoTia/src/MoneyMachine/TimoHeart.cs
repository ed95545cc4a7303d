using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// The names TIGmo has taken a liking to: runners it recorded, kept one a line in hearts.txt
    /// beside its play log.
    /// </summary>
    internal static class TimoHeart
    {
        private static readonly object Gate = new object();

        public static string PathFor()
        {
            return Path.Combine(TimoPlayLog.Folder(), "hearts.txt");
        }

        /// <summary>Likes the symbol; true once it is on the list (already or now), false when it could not be saved.</summary>
        public static bool Like(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return false;
            try
            {
                lock (Gate)
                {
                    string path = PathFor();
                    var liked = File.Exists(path)
                        ? new HashSet<string>(File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0), StringComparer.OrdinalIgnoreCase)
                        : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    if (liked.Add(symbol.Trim()))
                    {
                        File.AppendAllText(path, symbol.Trim() + Environment.NewLine);
                    }
                    return true;
                }
            }
            catch (Exception ex) { ex.ToString(); return false; }
        }
    }
}
