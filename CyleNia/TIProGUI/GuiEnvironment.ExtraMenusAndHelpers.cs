using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The members that the Robot and Brokerage Plus (010) use.
    /// </summary>
    public static partial class GuiEnvironment
    {
        /// <summary>
        /// The title of the hidden window that tells a second copy of the program that one is
        /// running; window lists skip it.
        /// </summary>
        public const string TIPRO_IS_RUNNING = "TIPro is running";

        /// <summary>
        /// The Money Machine stop lines drawn on the charts.
        /// </summary>
        public static readonly BindingListWithRemoving<MoneyMachineChartPositionData> MoneyMachineChartPositionDataList = new BindingListWithRemoving<MoneyMachineChartPositionData>();

        /// <summary>
        /// Company logos by symbol, shared by the windows that show them.
        /// </summary>
        public static readonly ConcurrentDictionary<string, Image> CompanyLogoCache = new ConcurrentDictionary<string, Image>();

        /// <summary>
        /// Synchronizes timers with the UI thread: the main window.
        /// </summary>
        public static ISynchronizeInvoke ThreadingControl
        {
            get { return MAIN_FORM_OBJECT; }
        }

        /// <summary>
        /// Browser controls open their developer tools (development mode).
        /// </summary>
        public static bool ShowDevTools
        {
            get { return DevelopmentMode; }
        }

        /// <summary>
        /// The page with the prices of the product (PRICING_LINK of the configuration).
        /// </summary>
        public static string PricingLink
        {
            get { return XmlHelper.Property(XmlHelper.Node(XmlConfig, "PRICING_LINK"), "VALUE", MarketingLink); }
        }

        /// <summary>
        /// Holly AI may be shown: the global settings allow it (HOLLY_AI VALUE) and the account
        /// is authorized for "holly".
        /// </summary>
        public static bool HollyAIAllowed()
        {
            bool authorized;
            return XmlHelper.Property(XmlHelper.Node(GlobalSettings, "HOLLY_AI"), "VALUE", false)
                && Authorizations.TryGetValue("holly", out authorized) && authorized;
        }

        /// <summary>
        /// The window name (WN) of a strategy's configuration string, "" when it has none.
        /// </summary>
        public static string GetWindowName(string config)
        {
            if (string.IsNullOrEmpty(config))
            {
                return "";
            }
            int query = config.IndexOf('?');
            return HttpUtility.ParseQueryString(query >= 0 ? config.Substring(query + 1) : config)["WN"] ?? "";
        }

        /// <summary>
        /// The version of the program, as the server's execution messages carry it.
        /// </summary>
        public static string GetProgramVersionId()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// A link to share. The program has no link-shortening service, so the link stays as it
        /// is.
        /// </summary>
        public static string makeTinyURL(string link)
        {
            return link;
        }

        /// <summary>
        /// Every control under parent (at any depth) of the given type or a type derived from it.
        /// </summary>
        public static IEnumerable<Control> GetAll(Control parent, Type type)
        {
            foreach (Control control in parent.Controls)
            {
                if (type.IsInstanceOfType(control))
                {
                    yield return control;
                }
                foreach (Control child in GetAll(control, type))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The unit that shows value with few digits.
        /// </summary>
        public static DoubleFriendlyStringType GetDoubleFriendlyStringType(double value)
        {
            double size = Math.Abs(value);
            if (size >= 1e9)
            {
                return DoubleFriendlyStringType.Billions;
            }
            if (size >= 1e6)
            {
                return DoubleFriendlyStringType.Millions;
            }
            if (size >= 1e3)
            {
                return DoubleFriendlyStringType.Thousands;
            }
            return DoubleFriendlyStringType.Units;
        }

        /// <summary>
        /// value in its own unit: 1234567 gives "1.2M".
        /// </summary>
        public static string ToFriendlyString(double value)
        {
            return ToFriendlyString(value, GetDoubleFriendlyStringType(value), "0.#");
        }

        /// <summary>
        /// value in the given unit with the given format: (1500, Thousands, "N2") gives "1.50K".
        /// </summary>
        public static string ToFriendlyString(double value, DoubleFriendlyStringType type, string format)
        {
            switch (type)
            {
                case DoubleFriendlyStringType.Billions:
                    return (value / 1e9).ToString(format, CultureInfo.CurrentCulture) + "B";
                case DoubleFriendlyStringType.Millions:
                    return (value / 1e6).ToString(format, CultureInfo.CurrentCulture) + "M";
                case DoubleFriendlyStringType.Thousands:
                    return (value / 1e3).ToString(format, CultureInfo.CurrentCulture) + "K";
                default:
                    return value.ToString(format, CultureInfo.CurrentCulture);
            }
        }

        #region Extra menu items

        private static readonly List<TIToolStripMenuItem> _extraMenuItems = new List<TIToolStripMenuItem>();

        /// <summary>
        /// Adds an item to the menus of every window of the item's TIFormType.
        /// </summary>
        public static void AddExtraMenuItem(TIToolStripMenuItem item)
        {
            lock (_extraMenuItems)
            {
                _extraMenuItems.Add(item);
            }
        }

        /// <summary>
        /// The items other parts added for a kind of window.
        /// </summary>
        public static List<TIToolStripMenuItem> GetExtraMenuItems(TIFormType formType)
        {
            lock (_extraMenuItems)
            {
                return _extraMenuItems.Where(item => item.TIFormType == formType).ToList();
            }
        }

        /// <summary>
        /// Puts the items that other parts added for a kind of window into a window's menu each time it
        /// opens (an item stands in one menu at a time, so it moves to the menu being opened).
        /// </summary>
        public static void ShowExtraMenuItems(ContextMenuStrip menu, TIFormType formType)
        {
            menu.Opening += (sender, e) =>
            {
                foreach (TIToolStripMenuItem item in GetExtraMenuItems(formType))
                {
                    item.Enabled = item.EnabledInLimitedMode || !LimitedMode;
                    menu.Items.Add(item);
                }
            };
        }

        #endregion

        #region Market data

        /// <summary>
        /// Starts the market-data client; the part that holds the client sets
        /// MarketDataClientCreator.
        /// </summary>
        public static void CreateMarketDataClient()
        {
            MarketDataClientCreator?.Invoke();
        }

        /// <summary>
        /// Creates and starts the market-data client (set by the part that holds it).
        /// </summary>
        public static Action MarketDataClientCreator;

        #endregion
    }
}
