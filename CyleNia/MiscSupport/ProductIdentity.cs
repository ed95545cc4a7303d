using System;
using System.IO;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// Which product this installation is, read once at start-up from the PRODUCT node of the
    /// Common.xml that ships next to the program:
    /// <code>&lt;PRODUCT NAME="EldeLio" XML="NorthAmerica.xml" DATA_FOLDER="EldeLio" CLASSIC="false"
    ///   CLASSIC_UPDATER="false" DEVELOPMENT="false" SHARED_DEFAULTS="SharedDefaults" /&gt;</code>
    /// Every attribute may be left out. Without a PRODUCT node the installation is the classic
    /// product, which keeps its data under the classic folder name and uses the classic updater.
    /// </summary>
    public sealed class ProductIdentity
    {
        private const string CommonFileName = "Common.xml";
        private const string ClassicName = "CyleNia";

        private readonly string _dataFolder;

        private ProductIdentity(string programFolder, XmlNode product)
        {
            ProgramFolder = programFolder;
            Name = NonEmpty(XmlHelper.Property(product, "NAME", "")) ?? ClassicName;
            IsClassic = product == null || XmlHelper.Property(product, "CLASSIC", false);
            UsesClassicUpdater = XmlHelper.Property(product, "CLASSIC_UPDATER", IsClassic);
            DevelopmentMode = XmlHelper.Property(product, "DEVELOPMENT", false);
            XmlName = NonEmpty(XmlHelper.Property(product, "XML", ""));
            _dataFolder = NonEmpty(XmlHelper.Property(product, "DATA_FOLDER", ""));
            SharedDefaultsRoot = Path.Combine(programFolder, XmlHelper.Property(product, "SHARED_DEFAULTS", "SharedDefaults"));
        }

        /// <summary>
        /// The identity of the running product. Before <see cref="Initialize"/> has run it is the
        /// classic product in the program's folder.
        /// </summary>
        public static ProductIdentity Current { get; private set; } =
            new ProductIdentity(ProgramFolderOfThisProcess(), null);

        /// <summary>
        /// Reads the identity from Common.xml in the program's folder and makes it
        /// <see cref="Current"/>. Null on success; otherwise the text of the error, which stops
        /// the start-up.
        /// </summary>
        public static string Initialize()
        {
            string programFolder = ProgramFolderOfThisProcess();
            string commonPath = Path.Combine(programFolder, CommonFileName);
            if (!File.Exists(commonPath))
                return CommonFileName + " was not found in " + programFolder + ". Please reinstall the program.";

            XmlDocument common = new XmlDocument();
            try
            {
                common.Load(commonPath);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return CommonFileName + " could not be read: " + ex.Message;
            }

            ProductIdentity identity = new ProductIdentity(programFolder,
                XmlHelper.Node(XmlHelper.Node(common, 0), "PRODUCT"));
            if (identity.XmlName != null && !File.Exists(identity.ConfigFilePath(identity.XmlName)))
                return "The product file " + identity.XmlName + " named in " + CommonFileName + " was not found in " + programFolder + ".";
            Current = identity;
            return null;
        }

        /// <summary>The product's name.</summary>
        public string Name { get; }

        /// <summary>The folder the program and its configuration files are in.</summary>
        public string ProgramFolder { get; }

        /// <summary>True for the classic product (no PRODUCT node, or CLASSIC="true").</summary>
        public bool IsClassic { get; }

        /// <summary>Whether updates come the classic way (a version file from the server).</summary>
        public bool UsesClassicUpdater { get; }

        /// <summary>A development build runs in development mode without the switch.</summary>
        public bool DevelopmentMode { get; }

        /// <summary>The product's configuration file, or null to use the program's own default.</summary>
        public string XmlName { get; }

        /// <summary>
        /// The folder of default files shared by all users, with one sub-folder for each
        /// application name.
        /// </summary>
        public string SharedDefaultsRoot { get; }

        /// <summary>The name of the mutex that lets one copy of the product run at a time.</summary>
        public string MutexName
        {
            get { return ClassicName + "." + Name + ".SingleInstance"; }
        }

        /// <summary>The data folder name (under Documents): the product's own, else the classic one.</summary>
        public string DataFolderOrClassic
        {
            get { return _dataFolder ?? ClassicName; }
        }

        /// <summary>A one-line description for the logs.</summary>
        public string Summary
        {
            get
            {
                return Name + (IsClassic ? " (classic)" : "") + ", program folder " + ProgramFolder
                    + ", configuration " + (XmlName ?? "(default)") + ", data folder " + DataFolderOrClassic
                    + (UsesClassicUpdater ? ", classic updater" : "") + (DevelopmentMode ? ", development build" : "");
            }
        }

        /// <summary>The full path of a configuration file that ships with the program.</summary>
        public string ConfigFilePath(string fileName)
        {
            return Path.Combine(ProgramFolder, fileName);
        }

        /// <summary>The product's data folder name when it names one, else <paramref name="fallback"/>.</summary>
        public string DataFolderOr(string fallback)
        {
            return _dataFolder ?? fallback;
        }

        private static string ProgramFolderOfThisProcess()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static string NonEmpty(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
    }
}
