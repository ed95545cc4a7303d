using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The icon of one kind of window (keyed by its FORM_TYPE), for its title bar and for the
    /// menu items that open it. The program ships no icon images, so each kind gets a blank
    /// 16x16 placeholder, built once and shared by every window of that kind.
    /// </summary>
    public class WindowIconCache
    {
        private const int SIZE = 16;

        private readonly string _formType;
        private Icon _icon;
        private Image _menuImage;

        public WindowIconCache(string formType)
        {
            _formType = formType;
        }

        /// <summary>
        /// The FORM_TYPE this cache belongs to.
        /// </summary>
        public string FormType
        {
            get { return _formType; }
        }

        /// <summary>
        /// The image shown next to menu items that open this kind of window.
        /// </summary>
        public Image MenuImage
        {
            get
            {
                if (_menuImage == null)
                {
                    _menuImage = new Bitmap(SIZE, SIZE);
                }
                return _menuImage;
            }
        }

        /// <summary>
        /// The icon of this kind of window.
        /// </summary>
        public Icon Icon
        {
            get
            {
                if (_icon == null)
                {
                    _icon = BlankIcon();
                }
                return _icon;
            }
        }

        /// <summary>
        /// Puts the icon on form. The main window passes mainWindow = true: its icon becomes the
        /// program's icon (GuiEnvironment.Icon), which dialogs without a kind of their own use.
        /// </summary>
        public void SetIcon(Form form, bool mainWindow = false)
        {
            form.Icon = Icon;
            if (mainWindow)
            {
                GuiEnvironment.Icon = Icon;
            }
        }

        /// <summary>
        /// A fully transparent 32-bit icon, written as an .ico stream.
        /// </summary>
        private static Icon BlankIcon()
        {
            int pixelBytes = SIZE * SIZE * 4;
            int maskBytes = SIZE * 4; // one bit a pixel, rows padded to 4 bytes
            int imageBytes = 40 + pixelBytes + maskBytes;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // ICONDIR
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                // ICONDIRENTRY
                writer.Write((byte)SIZE);
                writer.Write((byte)SIZE);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(imageBytes);
                writer.Write(6 + 16);
                // BITMAPINFOHEADER: the height counts the colour rows and the mask rows.
                writer.Write(40);
                writer.Write(SIZE);
                writer.Write(SIZE * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(pixelBytes + maskBytes);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(new byte[pixelBytes]);
                writer.Write(new byte[maskBytes]);
                writer.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }
    }
}
