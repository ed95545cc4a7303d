using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// Help > About: the product's name from APP_NAME, the program's version and the product
    /// identity, with the title from the Help menu's ABOUT phrase.
    /// </summary>
    public class AboutBox : Form
    {
        private readonly Label _nameLabel = new Label { AutoSize = true, Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold) };
        private readonly Label _versionLabel = new Label { AutoSize = true };
        private readonly Label _productLabel = new Label { AutoSize = true, MaximumSize = new Size(380, 0) };
        private readonly Button _okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };

        public AboutBox(List<XmlNode> config)
        {
            string appName = XmlHelper.PropertyForCulture(XmlHelper.Node(config, "APP_NAME"), "TEXT", "CyleNia Pro AI");
            string about = XmlHelper.PropertyForCulture(
                XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(config, "HELP_MENU"), "PHRASES"), "ABOUT"), "TEXT", "About");

            Text = about.Replace("&", "").TrimEnd('.');
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = _okButton;
            CancelButton = _okButton;

            _nameLabel.Text = appName;
            _versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
            _productLabel.Text = ProductIdentity.Current.Summary;

            var layout = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                Padding = new Padding(16),
                AutoSize = true,
                WrapContents = false,
            };
            layout.Controls.Add(_nameLabel);
            layout.Controls.Add(_versionLabel);
            layout.Controls.Add(_productLabel);
            layout.Controls.Add(_okButton);
            Controls.Add(layout);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }
    }
}
