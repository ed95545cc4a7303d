using System;
using System.Diagnostics;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// One link of the External Linking window: a web page (KIND WEB, Target the address) or a
    /// program (KIND PROGRAM, Target the program, Arguments its command line) that follows the
    /// symbols the user picks; {SYMBOL} and {EXCHANGE} in Target and Arguments stand for them.
    /// </summary>
    public class ExternalLink
    {
        public string Name { get; set; } = "";

        /// <summary>ExternalLinking.KIND_WEB or ExternalLinking.KIND_PROGRAM.</summary>
        public string Kind { get; set; } = ExternalLinking.KIND_WEB;

        public string Target { get; set; } = "";

        public string Arguments { get; set; } = "";

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// What to start to send symbol (of exchange) along this link; null when the link has
        /// no target. Web addresses get the symbol escaped for a URL.
        /// </summary>
        public ProcessStartInfo StartInfo(string symbol, string exchange)
        {
            if (string.IsNullOrWhiteSpace(Target) || string.IsNullOrEmpty(symbol))
            {
                return null;
            }
            exchange = exchange ?? "";
            if (Kind == ExternalLinking.KIND_PROGRAM)
            {
                return new ProcessStartInfo(Fill(Target, symbol, exchange), Fill(Arguments ?? "", symbol, exchange)) { UseShellExecute = false };
            }
            return new ProcessStartInfo(Fill(Target, Uri.EscapeDataString(symbol), Uri.EscapeDataString(exchange))) { UseShellExecute = true };
        }

        private static string Fill(string template, string symbol, string exchange)
        {
            return template.Replace("{SYMBOL}", symbol).Replace("{EXCHANGE}", exchange);
        }
    }
}
