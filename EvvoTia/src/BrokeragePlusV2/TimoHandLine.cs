/*
 * Maps an integer hand state (0 full, 1 stop only, 2 off) to a menu label, the next state in the
 * cycle and the chat lines about it, and says which positions stay open at the close.
 */
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2 {
  // The hand states: full, stop only, off.
  public static class TimoHandLine {
    private const int HandFull = 0;
    private const int HandStopOnly = 1;
    private const int HandOff = 2;

    public static readonly string[] Labels = { "ValdeRio: Full", "ValdeRio: Stop only", "ValdeRio: Off" };

    public static string Label(int hand) {
      // Any out-of-range value, such as -1 or 3, shows the Full label instead of throwing.
      return hand >= 0 && hand < Labels.Length ? Labels[hand] : Labels[HandFull];
    }

    public static int Next(int hand) {
      // Cycles 0 → 1 → 2 → 0 using the label count.
      return (hand + 1) % Labels.Length;
    }

    public static string For(string symbol, int hand) {
      if (hand == HandStopOnly)
        return symbol + " is on stop only - I'm not taking profits or trailing it. Let it run; I'll only get you out if it hits the stop.";
      if (hand == HandOff)
        return symbol + " is all yours now - I've stepped back, and there's no stop from me on it. Switch me back on any time and I'll take it over from here.";
      // Every hand other than stop-only or off gets the full-plan message, including out-of-range
      // values.
      return "I'm driving " + symbol + " again - profits, trail and stop, the full plan from where it is now.";
    }

    public static bool StaysAtClose(int hand) {
      return hand == HandStopOnly;
    }

    public static string YoursAtClose(IList<string> symbols) {
      // With no symbols there is nothing to say, so the caller gets an empty string rather than a
      // sentence.
      if (symbols == null || symbols.Count == 0) return "";
      bool one = symbols.Count == 1;
      return "I'm leaving " + string.Join(", ", symbols) + " open - " + (one ? "it's" : "they're")
        + " yours to sell, and my stop stays on " + (one ? "it." : "them.");
    }
  }
}
