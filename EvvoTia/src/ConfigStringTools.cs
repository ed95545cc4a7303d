/*
 * Reads and rewrites settings held as query-string style text, where each setting appears as
 * "&Key=value". The four Get methods share one scan. Each finds the first "&Key=", takes the text
 * up to the next "&" or the end, and then parses or decodes it. A key that is not preceded by "&"
 * is therefore not found. Their results match UpdateConfigMinimumMaximumPrices, which treats 0 as
 * "remove the key"; 0 is also what the getters return for a missing or unparsable key.
 * UpdateConfigFilterCodeSyntax strips two fixed prefixes and swaps the sort filter code for a
 * placeholder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia
{
    public static class ConfigStringTools
    {
        /// <summary>
        /// Placeholder that UpdateConfigFilterCodeSyntax writes in place of the filter code.
        /// Finding it in a config means the swap has already been done, so it is not repeated.
        /// </summary>
        public const string FilterCodeSub = "[FILTER_CODE]";
        /// <summary>
        /// Both this prefix and the next are removed wherever they occur in the config, leaving the
        /// text around them joined together.
        /// </summary>
        public const string ToplistCollaboratePrefix = "https://www.stockscanner.example/StockInfo/_TopListResult.html?";
        public const string AlertsCollaboratePrefix = "https://www.stockscanner.example/View.php?";
        public const string FakeStrategySuffix = "[FAKE STRATEGY]";
        public const string CloudLinkPrefix = "https://www.stockscanner.example/Cloud.html?code=";
        /// <summary>
        /// Returns "" when "&amp;WN=" is absent. The offset 4 is the key's length, so
        /// "x=1&amp;WN=My+Window&amp;y=2" yields "My+Window" and then "My Window". Only "+" is
        /// decoded; percent escapes are left as written.
        /// </summary>
        public static string GetConfigWindowName(string config)
        {
            string windowName = "";
            int posWindowName = config.IndexOf("&WN=");
            if (posWindowName >= 0)
            {
                // The search starts past the key, so a hit is at least 4 and the > 0 test is the
                // same as "found"; with no later "&" the value runs to the end.
                int posWindowNameEnd = config.IndexOf("&", posWindowName + 4);
                if (posWindowNameEnd > 0)
                {
                    windowName = config.Substring(posWindowName + 4, posWindowNameEnd - (posWindowName + 4));
                } 
                else
                {
                    windowName = config.Substring(posWindowName + 4);
                }
            }
            return windowName.Replace("+", " ");
        }
        /// <summary>
        /// Offset 10 is the length of "&amp;MinPrice=". For "&amp;MinPrice=2.5&amp;MaxPrice=9" the
        /// value text is "2.5" and the result is 2.5M; an empty value or text such as "abc" also
        /// gives 0.
        /// </summary>
        public static decimal GetConfigMinimumPrice(string config)
        {
            string minimumPriceString = null;
            decimal minimumPrice;
            int posMinimumPrice = config.IndexOf("&MinPrice=");
            if (posMinimumPrice >= 0)
            {
                int posMinimumPriceEnd = config.IndexOf("&", posMinimumPrice + 10);
                if (posMinimumPriceEnd > 0)
                {
                    minimumPriceString = config.Substring(posMinimumPrice + 10, posMinimumPriceEnd - (posMinimumPrice + 10));
                }
                else
                {
                    minimumPriceString = config.Substring(posMinimumPrice + 10);
                }
            }
            // TryParse on null fails and sets 0. Parsing follows the invariant culture's number
            // format.
            decimal.TryParse(minimumPriceString, NumberStyles.Number, CultureInfo.InvariantCulture, out minimumPrice);
            return minimumPrice;
        }

        /// <summary>
        /// Same scan as GetConfigMinimumPrice, using "&amp;MaxPrice=", which is also 10 characters
        /// long. If the key repeats, only its first occurrence is read.
        /// </summary>
        public static decimal GetConfigMaximumPrice(string config)
        {
            string maximumPriceString = null;
            decimal maximumPrice;
            int posMaximumPrice = config.IndexOf("&MaxPrice=");
            if (posMaximumPrice >= 0)
            {
                int posMaximumPriceEnd = config.IndexOf("&", posMaximumPrice + 10);
                if (posMaximumPriceEnd > 0)
                {
                    maximumPriceString = config.Substring(posMaximumPrice + 10, posMaximumPriceEnd - (posMaximumPrice + 10));
                }
                else
                {
                    maximumPriceString = config.Substring(posMaximumPrice + 10);
                }
            }
            // NumberStyles.Number allows a leading sign, surrounding spaces and "," group
            // separators, so "1,000" reads as 1000 and "-3" reads as -3.
            decimal.TryParse(maximumPriceString, NumberStyles.Number, CultureInfo.InvariantCulture, out maximumPrice);
            return maximumPrice;
        }

        /// <summary>
        /// Key "&amp;MinTV=" is 7 characters, hence the offset 7 throughout this method.
        /// </summary>
        public static decimal GetConfigMinimumVolumeToday(string config)
        {
            string minimumVolumeTodayString = null;
            decimal minimumVolumeToday;
            int posMinimumVolumeToday = config.IndexOf("&MinTV=");
            if (posMinimumVolumeToday >= 0)
            {
                int posMinimumVolumeTodayEnd = config.IndexOf("&", posMinimumVolumeToday + 7);
                if (posMinimumVolumeTodayEnd > 0)
                {
                    minimumVolumeTodayString = config.Substring(posMinimumVolumeToday + 7, posMinimumVolumeTodayEnd - (posMinimumVolumeToday + 7));
                }
                else
                {
                    minimumVolumeTodayString = config.Substring(posMinimumVolumeToday + 7);
                }
            }
            decimal.TryParse(minimumVolumeTodayString, NumberStyles.Number, CultureInfo.InvariantCulture, out minimumVolumeToday);
            return minimumVolumeToday;
        }

        /// <summary>
        /// Key "&amp;MaxSpread=" is 11 characters, hence the offset 11. The result is 0 when the
        /// key is missing or unparsable, as with the other getters.
        /// </summary>
        public static decimal GetConfigMaximumSpread(string config)
        {
            string maximumSpreadString = null;
            decimal maximumSpread;
            int posMaximumSpread= config.IndexOf("&MaxSpread=");
            if (posMaximumSpread >= 0)
            {
                int posMaximumSpreadEnd = config.IndexOf("&", posMaximumSpread + 11);
                if (posMaximumSpreadEnd > 0)
                {
                    maximumSpreadString = config.Substring(posMaximumSpread + 11, posMaximumSpreadEnd - (posMaximumSpread + 11));
                }
                else
                {
                    maximumSpreadString = config.Substring(posMaximumSpread + 11);
                }
            }
            decimal.TryParse(maximumSpreadString, NumberStyles.Number, CultureInfo.InvariantCulture, out maximumSpread);
            return maximumSpread;
        }

        /// <summary>
        /// Applies one rule to each of four keys in a fixed order (MinPrice, MaxPrice, MinTV,
        /// MaxSpread): a non-zero value replaces the existing entry or is appended at the end, and
        /// 0 deletes the entry. Example: "a&amp;MinPrice=1.5&amp;MaxPrice=10" with minPrice 2 and
        /// the rest 0 becomes "a&amp;MinPrice=2&amp;MaxPrice=10" and then "a&amp;MinPrice=2".
        /// </summary>
        public static string UpdateConfigMinimumMaximumPrices(string config, decimal minPrice, decimal maxPrice, decimal minVolumeToday, decimal maxSpread)
        {
            string updatedConfig = config;

            if (minPrice != 0)
            {
                // Contains checks only for the key. If the key's value does not start with a
                // digit, the pattern finds nothing, so the entry is left as it was and no second
                // copy is appended.
                if (updatedConfig.Contains("&MinPrice="))
                {
                    // The pattern takes only unsigned digits with an optional fraction and
                    // replaces every match. The new value comes from decimal.ToString, which uses
                    // the invariant culture and keeps the decimal's scale, so 1.50M is written as
                    // "1.50".
                    updatedConfig = Regex.Replace(updatedConfig, @"&MinPrice=\d+(\.\d+)?", "&MinPrice=" + minPrice.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    updatedConfig = updatedConfig + "&MinPrice=" + minPrice.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (updatedConfig.Contains("&MinPrice="))
                {
                    // Removal deletes the key and its numeric value only, so the next "&" entry
                    // stays intact and no empty pair is left behind.
                    updatedConfig = Regex.Replace(updatedConfig, @"&MinPrice=\d+(\.\d+)?", "");
                }
            }

            // MaxPrice, MinTV and MaxSpread repeat the MinPrice steps, each with its own key.
            if (maxPrice != 0)
            {
                if (updatedConfig.Contains("&MaxPrice="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MaxPrice=\d+(\.\d+)?", "&MaxPrice=" + maxPrice.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    updatedConfig = updatedConfig + "&MaxPrice=" + maxPrice.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (updatedConfig.Contains("&MaxPrice="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MaxPrice=\d+(\.\d+)?", "");
                }
            }

            if (minVolumeToday != 0)
            {
                if (updatedConfig.Contains("&MinTV="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MinTV=\d+(\.\d+)?", "&MinTV=" + minVolumeToday.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    updatedConfig = updatedConfig + "&MinTV=" + minVolumeToday.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (updatedConfig.Contains("&MinTV="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MinTV=\d+(\.\d+)?", "");
                }
            }

            if (maxSpread != 0)
            {
                if (updatedConfig.Contains("&MaxSpread="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MaxSpread=\d+(\.\d+)?", "&MaxSpread=" + maxSpread.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    updatedConfig = updatedConfig + "&MaxSpread=" + maxSpread.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (updatedConfig.Contains("&MaxSpread="))
                {
                    updatedConfig = Regex.Replace(updatedConfig, @"&MaxSpread=\d+(\.\d+)?", "");
                }
            }
            return updatedConfig;
        }

        /// <summary>
        /// Example: in "x=1&amp;sort=MaxABC&amp;f=ABC" the code is "ABC", found 9 characters past
        /// the start of "&amp;sort=Max", and the result is
        /// "x=1&amp;sort=Max[FILTER_CODE]&amp;f=[FILTER_CODE]". When there is no "&amp;sort=Max" or
        /// "&amp;sort=Min", or no "&amp;" after the code, only the prefixes are removed.
        /// </summary>
        public static string UpdateConfigFilterCodeSyntax(string config)
        {
            string updatedConfig = config.Replace(ToplistCollaboratePrefix, "").Replace(AlertsCollaboratePrefix, "");
            // The placeholder check runs after stripping, so a config that is already converted
            // comes back with only its prefixes removed.
            if (!updatedConfig.Contains(FilterCodeSub))
            {
                // Max is searched for first, and Min is used only when no Max sort is present.
                // Both markers are 9 characters long, so one offset serves either.
                int posFilterCode = updatedConfig.IndexOf("&sort=Max");
                if (posFilterCode < 0)
                {
                    posFilterCode = updatedConfig.IndexOf("&sort=Min");
                }
                if (posFilterCode >= 0)
                {
                    int posFilterCodeEnd = updatedConfig.IndexOf("&", posFilterCode + 9);
                    if (posFilterCodeEnd > 0)
                    {
                        string filterCode = updatedConfig.Substring(posFilterCode + 9, posFilterCodeEnd - (posFilterCode + 9));
                        // All three replacements run whichever marker was found. The last one is a
                        // plain substring replace, so any "=" followed by the code text is
                        // rewritten too.
                        updatedConfig = updatedConfig.Replace("&sort=Max" + filterCode, "&sort=Max" + FilterCodeSub);
                        updatedConfig = updatedConfig.Replace("&sort=Min" + filterCode, "&sort=Min" + FilterCodeSub);
                        updatedConfig = updatedConfig.Replace("=" + filterCode, "=" + FilterCodeSub);
                    }
                }
            }
            return updatedConfig;
        }
    }

}
