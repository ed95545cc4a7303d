using System;

namespace CyleNia.TIProGUI.LayoutConversion
{
    /// <summary>
    /// The "open classic windows as v2" option: whether a layout being restored has its classic
    /// windows opened as their v2 kinds. An instance is the choice for one restore; the
    /// statics hold the start-up default and the last conversion's report.
    /// </summary>
    public sealed class LayoutV2Option
    {
        public LayoutV2Option(bool convertClassicWindows)
        {
            ConvertClassicWindows = convertClassicWindows;
        }

        /// <summary>The classic windows of the layout are opened as v2 windows.</summary>
        public bool ConvertClassicWindows { get; }

        /// <summary>The report of the last conversion, or null before any.</summary>
        public static LayoutConversionReport LastReport { get; private set; }

        /// <summary>Raised after each conversion, possibly off the UI thread.</summary>
        public static event Action<LayoutConversionReport> Converted;

        /// <summary>
        /// The option at start-up. The option is on by default: the first start after the
        /// default came in turns it on once and marks the default applied; after that the user's
        /// saved choice stands.
        /// </summary>
        public static bool StartUpSetting(bool saved, ref bool defaultApplied)
        {
            if (defaultApplied)
            {
                return saved;
            }
            defaultApplied = true;
            return true;
        }

        /// <summary>
        /// The choice for the default layout the server sends: converted when the welcome of the
        /// v2 windows is on, or when the user opens classic windows as v2.
        /// </summary>
        public static LayoutV2Option ForServerDefaultLayout(bool welcomeOn)
        {
            return new LayoutV2Option(welcomeOn || GuiEnvironment.OpenClassicWindowsAsV2);
        }

        /// <summary>Records a finished conversion and tells the listeners.</summary>
        public static void Publish(LayoutConversionReport report)
        {
            LastReport = report;
            Converted?.Invoke(report);
        }
    }
}
