/*
 * Treats every public instance property that can be both read and written as a setting, found by
 * reflection, and stores it under an element named after the property. Values go to and from text
 * through the type's TypeDescriptor converter with the invariant culture, except string lists,
 * which become ITEM children. The constructor sets the file name and loads the file after the
 * property initializers have set the defaults, so values from the file replace them. Save builds
 * the whole document anew and swaps it in through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The user's own settings for the main program: the options, the order defaults, the
    /// saved login, the proxy, the main window's size and the like. One set is kept for each
    /// vendor id, in a plain XML file in the user's data folder
    /// (Documents\&lt;data folder&gt;\UserSettings.&lt;vendor id&gt;.xml), one element a setting.
    /// The file is read when the object is made; Save writes it back. A setting that the file
    /// does not hold, or holds in a form that cannot be read, keeps its default.
    /// </summary>
    public class ConfigSettings
    {
        /// <summary>
        /// Load does not check the root's name; it reads the elements under whatever root the file
        /// has.
        /// </summary>
        private const string RootName = "USER_SETTINGS";
        /// <summary>
        /// Each entry of a string list is written as one child element with this name.
        /// </summary>
        private const string ItemName = "ITEM";

        private readonly string _fileName;

        /// <summary>
        /// Reads the settings kept for this vendor id.
        /// </summary>
        public ConfigSettings(string vendorId)
            : this(vendorId, DefaultFolder(vendorId))
        {
        }

        /// <summary>
        /// Reads the settings kept for this vendor id in the given folder.
        /// </summary>
        public ConfigSettings(string vendorId, string folder)
        {
            // An empty or null vendor id uses the name CyleNia, and a null folder leaves a bare
            // file name relative to the current folder: vendor id "42" in folder C:\Data gives
            // C:\Data\UserSettings.42.xml.
            _fileName = Path.Combine(folder ?? "", "UserSettings." + (string.IsNullOrEmpty(vendorId) ? "CyleNia" : vendorId) + ".xml");
            // The property initializers have already run here, so Load only overwrites the
            // settings the file holds.
            Load();
        }

        /// <summary>The file the settings are kept in.</summary>
        public string FileName
        {
            get { return _fileName; }
        }

        // Login and account
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public bool SavePassword { get; set; }
        public string LightspeedUserName { get; set; } = "";
        public string LightspeedPassword { get; set; } = "";
        public string LightspeedAccessToken { get; set; } = "";
        public string LightspeedAccessTokenSecret { get; set; } = "";
        public string ExchangeAgreements { get; set; } = "";

        // Connection and proxy
        public string ConnectionName { get; set; } = "";
        public int HttpTimeout { get; set; } = 10000;
        public string SocksHost { get; set; } = "";
        public string SocksPort { get; set; } = "";
        public string SocksUserName { get; set; } = "";
        public string SocksPassword { get; set; } = "";
        public string SocksVersion { get; set; } = "5";

        // Look and behaviour
        public Font Fonts { get; set; } = new Font(GuiEnvironment.DEFAULT_FONT, GuiEnvironment.DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);
        /// <summary>
        /// Like the Font above, stored as the text its TypeDescriptor converter writes, as are the
        /// enum settings below, which are stored by value name.
        /// </summary>
        public Size Size { get; set; } = new Size(1186, 153);
        public string SavedLanguage { get; set; } = "";
        public string TimeZone { get; set; } = "";
        public bool ShowMilitaryTime { get; set; }
        /// <summary>How the layout is saved on exit: 0 always, 1 never, 2 ask.</summary>
        public int Layouts { get; set; } = 2;
        public bool OpenRelativeToMainWindow { get; set; } = true;
        public bool OpenInDockWindow { get; set; }
        public bool ShowDockedWindowInstructions { get; set; } = true;
        public bool AutosizeColumns { get; set; }
        public bool IgnoreMinColumnSizes { get; set; }
        public bool GridLines { get; set; } = true;
        public bool RowHighLight { get; set; } = true;
        public bool SnapToGrid { get; set; }
        public bool UseSmallConfigWindow { get; set; }
        public bool IntegrationSupport { get; set; }
        public bool UseUpDownKeys { get; set; }
        public bool SurfingEnabled { get; set; }
        public bool MuteSounds { get; set; }
        public bool CSVLogger { get; set; }
        public bool ShowBetaUpgrades { get; set; }
        public bool OpenClassicWindowsAsV2 { get; set; }
        public bool OpenClassicWindowsAsV2DefaultApplied { get; set; }
        public bool ShowLayoutConversionSummary { get; set; } = true;
        public bool BeakerOpensOddsMakerClassic { get; set; }
        public bool LiveQuotesInLists { get; set; }
        public bool LimitAlertAfterHours { get; set; }
        public bool WarnOnPrivateList { get; set; } = true;
        public string RecentSymbolLists { get; set; } = "";
        public string CommonSymbolListCodes { get; set; } = "";
        public string OddsMakerColumnConfigType { get; set; } = "";
        public string ExternalLinks { get; set; } = "";
        public string WebLinkSettings { get; set; } = "";
        /// <summary>
        /// On load the saved list replaces this one entirely.
        /// </summary>
        public List<string> UserHashTags { get; set; } = new List<string>();

        // Social networks
        public bool StockTwitConnectTwitter { get; set; }
        public bool StockTwitConnectFaceBook { get; set; }
        public bool StockTwitConnectLinkedIn { get; set; }

        // Strategy testing and trade sizes
        public double StartingEquity { get; set; } = 100000;
        public double Slippage { get; set; }
        public double ShareSize { get; set; } = 100;
        public string PositionSizing { get; set; } = "";
        public double Commission { get; set; }
        public GuiEnvironment.AiPositionSizing AiPositionSizing { get; set; } = GuiEnvironment.AiPositionSizing.Shares;
        public int AiSharesPerTrade { get; set; } = 100;
        public double AiDollarsPerTrade { get; set; } = 1000;
        public double AiRiskDollars { get; set; } = 100;
        public double HollyDefaultDollars { get; set; } = 1500;
        public bool ChartFollowsAiSignalTimeframe { get; set; }
        public int MMPositionSize { get; set; } = GuiEnvironment.MMDefaultPositionSize;
        public GuiEnvironment.MMPositionSizing MMPositionSizingMode { get; set; } = GuiEnvironment.MMPositionSizing.Dollars;

        // Brokerage+ connection and orders
        public bool AutoReconnectBrokers { get; set; }
        public bool UseLastForPlCalculation { get; set; }
        public bool OEPShowOrderConfirmationPopup { get; set; } = true;
        public decimal OEPDefaultOrderQuantity { get; set; }
        public string OEPDefaultOrderQuantityUnits { get; set; } = "Shares";
        public bool OEPOrderMatchPositions { get; set; }
        public decimal OEPOrderIncrementDollars { get; set; }
        public int OEPOrderIncrementShares { get; set; }
        public string OEPDefaultOrderSide { get; set; } = "Neutral";
        public string OEPDefaultOrderType { get; set; } = "Market";
        public string OEPDefaultOrderPrice { get; set; } = "Last";
        public decimal OEPDefaultLimitPriceOffset { get; set; }
        public string OEPDefaultTIFSetting { get; set; } = "Day";
        public int OEPDefaultTIFCustomValue { get; set; }
        public string OEPDefaultTIFCustomIncrement { get; set; } = "Minutes";
        public bool OEPTIFFillAfterHours { get; set; }
        public int OEPDefaultTimeStopMinutes { get; set; }
        public string OEPDefaultTimeStopSetting { get; set; } = "After Open";
        public int OEPDefaultTimeStopDays { get; set; }
        public bool OEPStopLoss { get; set; }
        public decimal OEPDefaultStopLossValue { get; set; }
        public string OEPDefaultStopLossType { get; set; } = "$";
        public bool OEPProfitTarget { get; set; }
        public decimal OEPDefaultProfitTargetValue { get; set; }
        public string OEPDefaultProfitTargetType { get; set; } = "$";
        public decimal OEPOrderMaximumDollars { get; set; }
        public int OEPOrderMaximumShares { get; set; }
        public string BPlusActiveButtons { get; set; } = "";
        public string BPlusCustomButtons { get; set; } = "";

        /// <summary>
        /// Writes every setting to the file, creating its folder when needed.
        /// </summary>
        public void Save()
        {
            // The document is rebuilt from the current property values each time, so the file
            // never keeps an element for a property that is gone from the class.
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(RootName);
            document.AppendChild(root);
            foreach (PropertyInfo property in Settings())
            {
                object value = property.GetValue(this, null);
                // A null value writes no element, so on the next load that property keeps its
                // default.
                if (value == null)
                {
                    continue;
                }
                XmlElement element = document.CreateElement(property.Name);
                // Only List<string> is matched here; a null entry is written as an empty ITEM.
                if (value is List<string> list)
                {
                    foreach (string item in list)
                    {
                        XmlElement child = document.CreateElement(ItemName);
                        child.InnerText = item ?? "";
                        element.AppendChild(child);
                    }
                }
                else
                {
                    // The invariant culture keeps the text independent of the user's locale: a
                    // Slippage of 2.5 is written as 2.5, never 2,5, and Load reads it back the
                    // same way.
                    element.InnerText = TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                }
                root.AppendChild(element);
            }
            string folder = Path.GetDirectoryName(_fileName);
            // A bare file name has no folder part, so nothing is created and the file goes into
            // the current folder.
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The full document is written to the .tmp file first, so a failure while writing
            // leaves the old file untouched. The old file is deleted before the move because
            // File.Move fails when the target exists. No exception is caught here, so an IO
            // failure reaches the caller.
            string temporary = _fileName + ".tmp";
            document.Save(temporary);
            if (File.Exists(_fileName))
            {
                File.Delete(_fileName);
            }
            File.Move(temporary, _fileName);
        }

        private void Load()
        {
            // With no file, every setting keeps its default and nothing is logged.
            if (!File.Exists(_fileName))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(_fileName);
            }
            catch (Exception exception) when (exception is XmlException || exception is IOException || exception is UnauthorizedAccessException)
            {
                // A file that cannot be parsed or opened is logged and ignored as a whole;
                // exceptions of other types are not caught here.
                SupportUploadLogger.LogError("ConfigSettings - " + _fileName + " could not be read; the defaults are used", exception);
                return;
            }
            if (document.DocumentElement == null)
            {
                return;
            }
            foreach (PropertyInfo property in Settings())
            {
                // The indexer returns the first child element of that name, so of duplicate
                // elements only the first is read, and elements with no matching property are
                // ignored.
                XmlElement element = document.DocumentElement[property.Name];
                if (element == null)
                {
                    continue;
                }
                try
                {
                    if (property.PropertyType == typeof(List<string>))
                    {
                        List<string> list = new List<string>();
                        foreach (XmlNode child in element.ChildNodes)
                        {
                            // Only ITEM children count; any other child node is skipped.
                            if (child.Name == ItemName)
                            {
                                list.Add(child.InnerText);
                            }
                        }
                        // The loaded list replaces the default list rather than adding to it.
                        property.SetValue(this, list, null);
                    }
                    else
                    {
                        // Text is converted with the invariant culture to the property's type,
                        // matching how Save wrote it; the setter then runs with the result.
                        property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(element.InnerText), null);
                    }
                }
                catch (Exception exception) when (exception is FormatException || exception is NotSupportedException || exception is ArgumentException || exception is TargetInvocationException)
                {
                    // A conversion or setter failure of one of the filtered exception types
                    // affects only this property: it is logged and the loop goes on with the next.
                    SupportUploadLogger.Log("ConfigSettings - the saved " + property.Name + " could not be read; it keeps its default");
                }
            }
        }

        private IEnumerable<PropertyInfo> Settings()
        {
            // Any public get-and-set instance property added to the class is saved and loaded from
            // then on, under its own name; renaming one leaves its old saved value unread. The
            // CanWrite test leaves out the get-only FileName.
            foreach (PropertyInfo property in typeof(ConfigSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite)
                {
                    yield return property;
                }
            }
        }

        private static string DefaultFolder(string vendorId)
        {
            // Personal is the user's Documents folder.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The vendor id, or CyleNia when it is empty, is passed to DataFolderOr, and the
            // folder it returns is placed under Documents.
            return Path.Combine(documents, ProductIdentity.Current.DataFolderOr(string.IsNullOrEmpty(vendorId) ? "CyleNia" : vendorId));
        }
    }
}
