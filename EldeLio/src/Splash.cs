using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EldeLio
{
	/// <summary>
	/// Summary description for SplashScreen.
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		List<XmlNode> _config;
		int _timeInterval;
        private static Splash _instance;

        // Name of the bundled splash-image manifest resource.
        public const string ShippedSplashResource = "SplashQuant.jpg";

        /// <summary>
        /// Any failure while building or showing the splash is swallowed, so startup carries on
        /// without one.
        /// </summary>
        public static void CreateAndShow(List<System.Xml.XmlNode> config, string layoutFile = null)
        {
            try
            {
                Splash sp = new Splash(config, layoutFile);
                // Stored before Show so that Cancel can reach this instance.
                _instance = sp;
                sp.TopMost = true;
                sp.Show();

            }
            catch
            { }
        }

        /// <summary>
        /// Hides the splash immediately.
        /// </summary>
        public static void Cancel()
        {
            // Does nothing when no splash was ever created.
            if (_instance != null)
            {
                // The timer is stopped first so no Tick arrives while the form closes.
                _instance.timer1.Enabled = false;
                _instance.Close();
            }
        }

        private Splash(List<System.Xml.XmlNode> config, string layoutFile)
		{
            _config = config;
            _layoutFile = layoutFile;
            // Falls back to 7000 ms when the TIME_INTERVAL node or its TEXT is absent.
            _timeInterval = XmlHelper.Property(XmlHelper.Node(_config, "TIME_INTERVAL"), "TEXT", 7000);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Must follow InitializeComponent, which sets the interval to 2000 ms.
            this.timer1.Interval = _timeInterval;

            setStaticImageSplashScreen();
		}

        // Held as a Control, so that the form's type loads where WPF's interop assembly is missing
        // (Mono); the constructor then fails inside CreateAndShow, which starts without a splash.
        System.Windows.Forms.Control _host = new System.Windows.Forms.Integration.ElementHost();

        string _layoutFile;

        public void setStaticImageSplashScreen()
        {
            //Quick Splash Image
            string sPic = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath),XmlHelper.Property(XmlHelper.Node(_config,"STATIC_SPLASH_IMAGE"),"TEXT",""));

            string sPicProd = XmlHelper.Property(XmlHelper.Node(_config, "STATIC_SPLASH_IMAGE_URL_PROD"), "TEXT", "");

            // The embedded image is used only when no splash URL is configured.
            Bitmap bmp = string.IsNullOrEmpty(sPicProd) ? LoadShippedSplash() : null;

            if (bmp != null)
            {
                this.BackgroundImage = bmp;
            }
            else
            {
                try
                {
                    using (WebClient client = new WebClient())
                    using (MemoryStream ms = new MemoryStream(client.DownloadData(sPicProd)))
                    using (Image img = Image.FromStream(ms))
                    {
                        // The image is copied because Image.FromStream needs its stream open, and
                        // the stream is disposed here.
                        this.BackgroundImage = new Bitmap(img);
                    }
                }
                catch (Exception)
                {
                    // Download failed: use the local image instead.
                    this.BackgroundImage = new Bitmap(sPic);
                }
            }

            System.Drawing.Rectangle target = CyleNia.TIProGUI.SplashPlacement.WorkAreaFor(_layoutFile);
            System.Drawing.Size fit = CyleNia.TIProGUI.SplashSizing.Fit(this.BackgroundImage.Width, this.BackgroundImage.Height, target.Width, target.Height, 0.35);
            // Stretch scales the image to the fitted size instead of tiling it.
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.Width = fit.Width;
            this.Height = fit.Height;
            // With an empty work area the designer's CenterScreen placement stays.
            if (!target.IsEmpty)
            {
                this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                this.Location = CyleNia.TIProGUI.SplashPlacement.CenterIn(target, fit);
            }
        }

        /// <summary>
        /// Loads the bundled splash image out of the assembly's manifest
        /// resources. Returns null if the resource is missing or unreadable.
        /// </summary>
        public static Bitmap LoadShippedSplash()
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                // Manifest names carry a namespace prefix, so only the suffix is matched, ignoring
                // case.
                string resName = asm.GetManifestResourceNames()
                    .FirstOrDefault(n => n.EndsWith(ShippedSplashResource, StringComparison.OrdinalIgnoreCase));
                if (resName == null) return null;
                using (Stream s = asm.GetManifestResourceStream(resName))
                using (Image img = Image.FromStream(s))
                {
                    // Copied so the returned bitmap outlives the resource stream.
                    return new Bitmap(img);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Splash));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 2000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// Splash
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(450, 300);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Splash";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Splash";
			this.Click += new System.EventHandler(this.SplashForm_Click);
			this.ResumeLayout(false);

		}
		#endregion
        public System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
 

        public void timer1_Tick(object sender, System.EventArgs e)
        {
            _host.Dispose();

            this.Close();
        }

        public void SplashForm_Click(object sender, System.EventArgs e)
        {
            _host.Dispose();

            this.Close();
        }
	}
}
