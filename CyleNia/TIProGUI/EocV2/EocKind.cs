using System.Collections.Generic;
using System.Linq;

namespace CyleNia.TIProGUI.EocV2
{
    /// <summary>
    /// One kind of end-of-candle alert: RBI or GBI, on 5, 15 or 30 minute candles, as a preview
    /// (before the candle closes) or confirmed. Its Code names the server's alert category
    /// ("tipro-" and the code).
    /// </summary>
    public class EocKind
    {
        private EocKind(string type, int minutes, bool preview)
        {
            Code = (preview ? "preview_" : "") + type + minutes;
            Name = type + " " + minutes + " minute" + (preview ? " (preview)" : " (confirmed)");
            Preview = preview;
        }

        /// <summary>The kind's code, e.g. "RBI5" or "preview_GBI15".</summary>
        public string Code { get; private set; }

        /// <summary>The name shown in menus and captions.</summary>
        public string Name { get; private set; }

        /// <summary>True for the alerts given before the candle closes.</summary>
        public bool Preview { get; private set; }

        /// <summary>The server's alert category.</summary>
        public string Category
        {
            get { return "tipro-" + Code; }
        }

        /// <summary>Every kind: the previews first, then the confirmed ones.</summary>
        public static IReadOnlyList<EocKind> All { get; } =
            (from preview in new[] { true, false }
             from type in new[] { "RBI", "GBI" }
             from minutes in new[] { 5, 15, 30 }
             select new EocKind(type, minutes, preview)).ToList();

        /// <summary>The kind of that code, or null.</summary>
        public static EocKind FromCode(string code)
        {
            return All.FirstOrDefault(kind => kind.Code == code);
        }
    }
}
