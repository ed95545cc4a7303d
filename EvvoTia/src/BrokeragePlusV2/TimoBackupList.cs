namespace EvvoTia.BrokeragePlusV2;

using System;
using System.Text.RegularExpressions;

/// <summary>
/// The fallback screener Timo hunts from when the main list has nothing worth shorting, set from a
/// Top List link the user copied.
///
/// The config is the query string straight off the link, because that string IS the list: the filters
/// (MinVol=, MinPrice=...) decide what is on it. Keeping it a query string (instead of a parsed model)
/// means everything downstream that already understands the Top List config works on it unchanged,
/// and a new list needs no new code.
///
/// This class holds the parts that are decisions, so they're testable on their own: turning a clipboard
/// link into a config, which list a config points at for the narration, and the wording of the talking
/// lines. No broker, no UI, no file.
/// </summary>
public static class TimoBackupList
{
    /// <summary>
    /// What Timo falls back to when nobody has copied a list yet: the Large Cap High Volume Leaders
    /// screener.
    /// </summary>
    public const string DefaultConfig = "form=1&sort=MaxFCP&count=50&MinMCap=2000000000&MinVol=5000000&MinRV=1.2&XN=on&X_NYSE=on&X_AMEX=on&X_ARCA=on&WN=Large+Cap+High+Volume+Leaders&show0=D_Symbol&show1=Price&show2=FCD&show3=FCP&show4=MCap&show5=Vol&show6=RV&show7=TV&show8=&col_ver=1";

    /// <summary>The field the fallback ranks by.</summary>
    public const string Rank = "FCP";

    /// <summary>The config in use: the saved one, or the default when nothing is saved.</summary>
    public static string Current(string saved)
    {
        // Blank or whitespace counts as nothing saved; a saved config is trimmed before use.
        if (!string.IsNullOrWhiteSpace(saved)) return saved.Trim();
        return DefaultConfig;
    }

    /// <summary>The list's name for the narration, from the config's WN= parameter.</summary>
    public static string NameOf(string config)
    {
        // The anchor keeps a parameter that merely ends in WN from being read as the name.
        var match = Regex.Match(config ?? "", "(?:^|&)WN=([^&]*)");
        // Plus is turned into a space before unescaping, since query strings encode spaces as
        // plus.
        string name = match.Success ? Uri.UnescapeDataString(match.Groups[1].Value.Replace('+', ' ')).Trim() : "";
        // A missing or empty name falls back to generic wording so the narration never reads
        // blank.
        return string.IsNullOrEmpty(name) ? "the backup list" : name;
    }

    /// <summary>
    /// Turns a copied Top List link (or a bare query string) into a config. Returns null with the
    /// reason in why when it isn't a Top List link or it has no Min/Max filter.
    /// </summary>
    public static string ConfigFromLink(string link, out string why)
    {
        why = null;
        string text = (link ?? "").Trim();
        int question = text.IndexOf('?');
        // Without a question mark the whole text is taken as a bare query string.
        string query = question >= 0 ? text.Substring(question + 1) : text;
        if (string.IsNullOrEmpty(query))
        {
            why = "There's no Top List link on the clipboard.";
            return null;
        }
        // form=1 must be a whole parameter, so values like form=10 are rejected.
        if (!Regex.IsMatch(query, "(?:^|&)form=1(?:&|$)"))
        {
            why = "That isn't a Top List link (it needs form=1).";
            return null;
        }
        // At least one Min or Max filter with a value is required; an empty filter such as MinVol=
        // does not count.
        if (!Regex.IsMatch(query, "(?:^|&)(?:Min|Max)[A-Za-z0-9_]+=[^&]+"))
        {
            why = "That list has no Min or Max filter, so it would be every stock. Add a filter first.";
            return null;
        }
        return query;
    }

    public static string MoveLine(string symbol, string listName)
        => "could not short " + symbol + ", trying the backup list: " + listName + ".";

    public static string TooCheapLine(string listName)
        => "The momentum names are mostly under $5 - too cheap to short - so I'm hunting shorts in the big names on " + listName + ".";

    public static string BackLine(string listName)
        => "Back on the long side, so I'm done with " + listName + " - back to the momentum names.";
}
