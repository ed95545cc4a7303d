using System.Drawing;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// What stands in for a company's logo where the program shows one. No logo images are
    /// shipped, so a symbol gets a colour of its own: the same symbol always the same colour.
    /// </summary>
    public static class CompanyLogoManager
    {
        /// <summary>
        /// The colour of a symbol: a mid-bright colour worked out from its letters.
        /// </summary>
        public static Color ColorFromSymbol(string symbol)
        {
            // A string hash of our own: string.GetHashCode may differ between runs.
            uint hash = 2166136261;
            foreach (char c in (symbol ?? "").ToUpperInvariant())
            {
                hash = (hash ^ c) * 16777619;
            }
            int red = 64 + (int)(hash & 0x7F);
            int green = 64 + (int)((hash >> 8) & 0x7F);
            int blue = 64 + (int)((hash >> 16) & 0x7F);
            return Color.FromArgb(red, green, blue);
        }
    }
}
