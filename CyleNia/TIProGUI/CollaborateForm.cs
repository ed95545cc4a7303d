using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using CyleNia.XML;
using QRCoder;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Shares a strategy: shows the link of its config string (with a QR code of it) to copy and
    /// send, and takes a link or config string that someone else shared. OK leaves the config in
    /// the box (taken out of a link) in ConfigString; ShowWarning adds a note that the strategy
    /// uses a private symbol list, which others will not have.
    /// </summary>
    public class CollaborateForm : Form
    {
        /// <summary>
        /// The start of a link when the program's configuration names none
        /// (GUI_LIB/ALERT_WINDOW/CONFIG_PREFIX BASE).
        /// </summary>
        public const string DEFAULT_LINK_PREFIX = "https://www.stockscanner.example/Config.html?";

        private const int QR_MODULE_PIXELS = 4;

        private readonly TextBox _configBox = new TextBox();
        private readonly Label _warningLabel = new Label();
        private readonly PictureBox _qrPicture = new PictureBox();
        private string _configString = "";

        public CollaborateForm()
        {
            BuildWindow();
        }

        /// <summary>
        /// The strategy's config string: set it to share that strategy; after OK, the config the
        /// user left in the box.
        /// </summary>
        public string ConfigString
        {
            get { return _configString; }
            set
            {
                _configString = value ?? "";
                _configBox.Text = _configString == "" ? "" : LinkFor(_configString);
                DrawQr();
            }
        }

        /// <summary>
        /// Shows the note that the strategy uses a private symbol list.
        /// </summary>
        public bool ShowWarning
        {
            get { return _warningLabel.Visible; }
            set { _warningLabel.Visible = value; }
        }

        /// <summary>
        /// The link that opens a config string: the configured link prefix followed by it.
        /// </summary>
        public static string LinkFor(string configString)
        {
            string prefix = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "GUI_LIB"), "ALERT_WINDOW"), "CONFIG_PREFIX"), "BASE", "");
            if (prefix == "")
            {
                prefix = DEFAULT_LINK_PREFIX;
            }
            return prefix + (configString ?? "");
        }

        /// <summary>
        /// The config string in what a user pastes: a link (whose config follows the "?") or the
        /// config itself. White space (a link broken over lines) is dropped. Empty when the text
        /// holds no config (no "name=value" part).
        /// </summary>
        public static string FormatConfigString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder compact = new StringBuilder();
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    compact.Append(c);
                }
            }
            string config = compact.ToString();
            int query = config.IndexOf('?');
            if (query >= 0)
            {
                config = config.Substring(query + 1);
            }
            int equals = config.IndexOf('=');
            return equals > 0 ? config : "";
        }

        /// <summary>
        /// The QR code of a link: [column, row], true for a dark module, with the quiet zone
        /// around it. Null when the link is too long for a QR code.
        /// </summary>
        public static bool[,] QrMatrix(string link)
        {
            QRCodeData data;
            try
            {
                using (QRCodeGenerator generator = new QRCodeGenerator())
                {
                    data = generator.CreateQrCode(link ?? "", QRCodeGenerator.ECCLevel.L);
                }
            }
            catch (Exception)
            {
                // QRCoder refuses text beyond the largest version.
                return null;
            }
            int size = data.ModuleMatrix.Count;
            bool[,] matrix = new bool[size, size];
            for (int row = 0; row < size; row++)
            {
                BitArray bits = data.ModuleMatrix[row];
                for (int column = 0; column < size; column++)
                {
                    matrix[column, row] = bits[column];
                }
            }
            return matrix;
        }

        /// <summary>
        /// A copy of an image scaled to fit in size, keeping its proportions, centred.
        /// </summary>
        public static Image resizeImage(Image image, Size size)
        {
            Bitmap result = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            if (image == null)
            {
                return result;
            }
            float scale = Math.Min((float)result.Width / image.Width, (float)result.Height / image.Height);
            int width = (int)(image.Width * scale);
            int height = (int)(image.Height * scale);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, (result.Width - width) / 2, (result.Height - height) / 2, width, height);
            }
            return result;
        }

        private void DrawQr()
        {
            Image old = _qrPicture.Image;
            bool[,] matrix = _configString == "" ? null : QrMatrix(LinkFor(_configString));
            if (matrix == null)
            {
                _qrPicture.Image = null;
            }
            else
            {
                int size = matrix.GetLength(0);
                Bitmap bitmap = new Bitmap(size * QR_MODULE_PIXELS, size * QR_MODULE_PIXELS);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    for (int row = 0; row < size; row++)
                    {
                        for (int column = 0; column < size; column++)
                        {
                            if (matrix[column, row])
                            {
                                graphics.FillRectangle(Brushes.Black, column * QR_MODULE_PIXELS, row * QR_MODULE_PIXELS, QR_MODULE_PIXELS, QR_MODULE_PIXELS);
                            }
                        }
                    }
                }
                _qrPicture.Image = bitmap;
            }
            old?.Dispose();
        }

        private void BuildWindow()
        {
            Text = "Collaborate";
            if (GuiEnvironment.Icon != null)
            {
                Icon = GuiEnvironment.Icon;
            }
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = GuiEnvironment.FontSettings ?? Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(12) };
            Label prompt = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(480, 0),
                Text = "Copy this link to share the strategy, or paste a link someone shared with you and press OK.",
            };
            _configBox.Multiline = true;
            _configBox.ScrollBars = ScrollBars.Vertical;
            _configBox.Size = new Size(480, 80);
            _warningLabel.AutoSize = true;
            _warningLabel.MaximumSize = new Size(480, 0);
            _warningLabel.ForeColor = Color.DarkRed;
            _warningLabel.Text = "This strategy uses a private symbol list. Others who open the link will not have that list.";
            _warningLabel.Visible = false;
            _qrPicture.SizeMode = PictureBoxSizeMode.AutoSize;

            Button copyButton = new Button { Text = "Copy Link", AutoSize = true };
            copyButton.Click += (sender, e) =>
            {
                if (_configBox.Text != "")
                {
                    Clipboard.SetText(_configBox.Text);
                }
            };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            buttons.Controls.Add(copyButton);

            table.Controls.Add(prompt, 0, 0);
            table.Controls.Add(_configBox, 0, 1);
            table.Controls.Add(_warningLabel, 0, 2);
            table.Controls.Add(_qrPicture, 0, 3);
            table.Controls.Add(buttons, 0, 4);
            Controls.Add(table);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                _configString = FormatConfigString(_configBox.Text);
            }
            base.OnFormClosing(e);
        }
    }
}
