using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Rules about the strategies that windows share.
    /// </summary>
    public static class HandlesStrategyUtils
    {
        /// <summary>
        /// True when a strategy's config uses one of the user's own symbol lists
        /// ("SL_0_" + list id + "=on"), which other users cannot see, so that sharing it deserves
        /// a warning.
        /// </summary>
        public static bool StrategyConfigContainsPrivateList(string config, List<SymbolListsCacheManager.SymbolListInfo> lists)
        {
            if (string.IsNullOrEmpty(config) || lists == null || lists.Count == 0)
            {
                return false;
            }
            int query = config.IndexOf('?');
            var values = HttpUtility.ParseQueryString(query >= 0 ? config.Substring(query + 1) : config);
            return lists.Any(list => values["SL_0_" + list.Id] == "on");
        }
    }
}
