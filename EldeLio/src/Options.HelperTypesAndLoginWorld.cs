/*
 * Holds small helper types and LoginV2World, which connects the newer login window to this
 * application's XML app settings, saved config settings and connection master. The login window's
 * texts, links and logo come from the LOGIN_WINDOW section of the app settings. Credentials chosen
 * at login go to the connection master's login manager, and Remember then writes the password
 * choice to the config file and the login settings.
 */
using System;
using System.Xml;

using System.Configuration;  // config file
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Mail;

using System.IO;
using System.IO.Compression;



using EldeLio.Properties;    // this is the project's settings file

using CyleNia.TIProData;

using CyleNia.TIProGUI;



using CyleNia.XML;
using CyleNia.MiscSupport;
using System.Xml.Serialization;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;
using System.Linq;



namespace EldeLio
{
    /// <summary>
    /// Pairs a display name with a connection factory: ToString returns only the name, so a list
    /// control holding these shows the name while Factory stays reachable from the selected item.
    /// </summary>
    class ConnectionFactoryWrapper
    {
        string _name;
        public readonly IConnectionFactory Factory;

        public ConnectionFactoryWrapper(string name, IConnectionFactory factory)
        {
            _name = name;
            Factory = factory;
        }

        public override string ToString()
        {
            return _name;
        }


    }

    /// <summary>
    /// ToString gives the font's name, so a combo box of these lists font names; a null ComboFont
    /// makes ToString throw.
    /// </summary>
    class FontCbo
    {
        public System.Drawing.Font ComboFont;

        public FontCbo(System.Drawing.Font currentFont)  //   Constructor
        {
            ComboFont = currentFont;
        }

        override public string ToString()
        {
            return ComboFont.Name;
        }

    }  //   End Class


    public class BPlusOptionsControlLocationSize
    {
        public int Top;
        public int Left;
        public int Width;
        public int Height;

    }


    /// <summary>
    /// Works only from the app settings, config settings and connection master passed to the
    /// constructor.
    /// </summary>
    public sealed class LoginV2World : CyleNia.TIProGUI.LoginV2.ILoginWorld {
        private readonly CyleNia.TIProData.Interfaces.IConnectionMaster _connectionMaster;
        private readonly ConfigSettings _configSettings;
        private readonly List<XmlNode> _appSettings;
        private readonly List<XmlNode> _phrases;

        // The banner ships as an embedded resource.
        public const string BannerResource = "LoginV2Banner.png";

        public LoginV2World(CyleNia.TIProData.Interfaces.IConnectionMaster connectionMaster, ConfigSettings configSettings, List<XmlNode> appSettings) {
            _connectionMaster = connectionMaster;
            _configSettings   = configSettings;
            _appSettings      = appSettings;
            // Phrase and Logo both read from this PHRASES node under LOGIN_WINDOW.
            _phrases          = XmlHelper.Node(XmlHelper.Node(_appSettings, "LOGIN_WINDOW"), "PHRASES");
        }

        public string Phrase(string name) {
            // A missing phrase shows as "***" rather than as empty text.
            return XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, name), "TEXT", "***");
        }

        public CyleNia.TIProGUI.LoginV2.LoginLink Link(string name) {
            // Gives null when LOGIN_WINDOW has no entry of this name, or when the entry lacks
            // either TEXT or ACTION.
            XmlNode node = XmlHelper.Select(XmlHelper.Node(XmlHelper.Node(_appSettings, "LOGIN_WINDOW"), name));
            if (node == null)
                return null;
            string text = XmlHelper.PropertyForCulture(node, "TEXT", null);
            string action = XmlHelper.PropertyForCulture(node, "ACTION", null);
            if (text == null || action == null)
                return null;
            return new CyleNia.TIProGUI.LoginV2.LoginLink(text, action);
        }

        /// <summary>
        /// Tries three sources in order: a file named by the LOGIN_LOGO phrase, the embedded
        /// banner, then the classic login window's picture; it returns null only if all three give
        /// nothing.
        /// </summary>
        public System.Drawing.Image Logo() {
            // A branded install may name its own picture, placed next to the executable.
            try {
                string name = XmlHelper.Property(XmlHelper.Node(_phrases, "LOGIN_LOGO"), "TEXT", "");
                if (!string.IsNullOrEmpty(name)) {
                    string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), name);
                    if (File.Exists(path)) {
                        // The copy outlives the disposed file bitmap, so the returned image does
                        // not keep the file open.
                        using (Bitmap image = new Bitmap(path))
                            return new Bitmap(image);
                    }
                }
            }
            catch (Exception) {
                // Fall through to the embedded banner.
            }
            try {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Manifest resource names carry a namespace prefix, so the banner is found by a
                // case-insensitive suffix match.
                string resourceName = assembly.GetManifestResourceNames()
                    .FirstOrDefault(name => name.EndsWith(BannerResource, StringComparison.OrdinalIgnoreCase));
                if (resourceName != null) {
                    // A Bitmap built from a stream needs that stream to stay open, so a copy is
                    // returned before the stream is disposed.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (Bitmap image = new Bitmap(stream))
                        return new Bitmap(image);
                }
            }
            catch (Exception ex) {
                // Only a failure to read the embedded banner is logged; a failure with the branded
                // file falls through silently.
                Log("LoginV2 - the banner could not be read, using the classic logo: " + ex.Message);
            }
            // The classic login window's logo.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginWindow));
            System.Drawing.Image classicLogo = resources.GetObject("pictureBox1.Image") as System.Drawing.Image;
            if (classicLogo != null)
                return new Bitmap(classicLogo);
            return null;
        }

        public bool OffersSavedLogin {
            get {
                // A saved login is offered only when the login app setting is TIPRO.
                return LoginWindow.getLoginWithApp() == Logins.TIPRO;
            }
        }

        public string SavedUserName {
            get {
                return _configSettings.Username ?? "";
            }
        }

        public string SavedPassword {
            get {
                return LoginWindow.Encrypt(_configSettings.Password ?? "");
            }
        }

        public bool SavedPasswordIsKept {
            get {
                return _configSettings.SavePassword;
            }
        }

        /// <summary>
        /// The password goes only to the login manager here; it reaches the config file only
        /// through Remember.
        /// </summary>
        public void UseCredentials(string userName, string password) {
            _connectionMaster.LoginManager.Username = userName;
            _connectionMaster.LoginManager.Password = password;
            _configSettings.Username = userName;
        }

        /// <summary>
        /// When keep is false the stored password is blanked, so an earlier saved password does not
        /// survive.
        /// </summary>
        public void Remember(string password, bool keep) {
            if (keep)
                _configSettings.Password = LoginWindow.Encrypt(password);
            else
                _configSettings.Password = "";
            _configSettings.SavePassword = keep;
            // The config settings are saved before the separate login settings object is written.
            _configSettings.Save();
            CyleNia.TIProGUI.LoginSettings logSettings = new CyleNia.TIProGUI.LoginSettings();
            logSettings.LoginApp = "4";
            logSettings.Save();
        }

        public void OpenAddress(string address) {
            System.Diagnostics.Process.Start(address);
        }

        public void Log(string line) {
            SupportUploadLogger.Log(line);
        }
    }



}
