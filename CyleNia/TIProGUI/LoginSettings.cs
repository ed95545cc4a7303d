using System.IO;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The way the user last signed in, kept in LoginSettings.xml in the program's data folder.
    /// LoginApp is the choice as the file keeps it: the Logins value counted from one ("4" is
    /// TIPRO, the program's own login); empty when the user never signed in.
    /// </summary>
    public class LoginSettings
    {
        private const string FILE_NAME = "LoginSettings.xml";

        public LoginSettings()
        {
            string fileName = FileName;
            if (fileName == null || !File.Exists(fileName))
            {
                return;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(fileName);
                LoginApp = XmlHelper.Property(document.DocumentElement, "LOGIN_APP", "");
            }
            catch (XmlException)
            {
                // A damaged file counts as no choice.
            }
        }

        /// <summary>
        /// The file the choice is kept in; null while the data folder is not known.
        /// </summary>
        public static string FileName
        {
            get { return string.IsNullOrEmpty(GuiEnvironment.DataDirectory) ? null : Path.Combine(GuiEnvironment.DataDirectory, FILE_NAME); }
        }

        public string LoginApp { get; set; } = "";

        /// <summary>
        /// The choice as a Logins value; NONE when none is kept.
        /// </summary>
        public Logins Login
        {
            get
            {
                int number;
                if (int.TryParse(LoginApp, out number) && number >= 1 && number <= (int)Logins.GOOGLE_DISCONNECTED + 1)
                {
                    return (Logins)(number - 1);
                }
                return Logins.NONE;
            }
            set { LoginApp = ((int)value + 1).ToString(); }
        }

        public void Save()
        {
            string fileName = FileName;
            if (fileName == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("LOGIN_SETTINGS");
            document.AppendChild(root);
            XmlHelper.SetProperty(root, "LOGIN_APP", LoginApp);
            document.Save(fileName);
        }
    }
}
