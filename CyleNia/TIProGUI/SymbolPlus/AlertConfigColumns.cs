using System.Linq;
using System.Text.RegularExpressions;

namespace CyleNia.TIProGUI.SymbolPlus
{
    /// <summary>
    /// The columns of a new alert window: a config that names none gets the symbol (shown with its
    /// logo), the price, the change from the close, today's volume and the relative volume.
    /// </summary>
    public static class AlertConfigColumns
    {
        /// <summary>The columns a new window gets when its config names none, in order.</summary>
        public static readonly string[] DefaultColumns = { "D_Symbol", "Price", "FCP", "TV", "RV" };

        /// <summary>The config of a window nobody has configured yet: no alerts and no columns.</summary>
        public const string NotConfigured = "form=1";

        /// <summary>
        /// The config with the default columns when it names none (no non-empty showN); otherwise the
        /// config as it is.
        /// </summary>
        public static string ForANewWindow(string config)
        {
            config = config ?? "";
            if (Regex.IsMatch(config, @"(^|&)show\d+=[^&]"))
                return config;
            string stripped = Regex.Replace(config, @"(^|&)(show\d+|col_ver)=[^&]*", "").TrimStart('&');
            string columns = string.Join("&", DefaultColumns.Select((code, i) => "show" + i + "=" + code)) + "&col_ver=1";
            return stripped.Length == 0 ? columns : stripped + "&" + columns;
        }
    }
}
