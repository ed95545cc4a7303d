using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// What a window does when a new row arrives (its "Actions" dialog): play a sound, speak a
    /// text made from the window's template ("{SYMBOL} {DESCRIPTION}": each {KEY} is replaced by
    /// the row's value), and bring the window to the front. Nothing happens while the window's
    /// service is not allowed (setAllowed) or the program's sounds are muted.
    /// </summary>
    public class Actions : Form
    {
        private const string ACTIONS = "ACTIONS";

        private readonly Form _owner;
        private readonly CheckBox _playSound = new CheckBox { Text = "Play a sound", AutoSize = true };
        private readonly CheckBox _speak = new CheckBox { Text = "Speak the alert", AutoSize = true };
        private readonly CheckBox _bringToFront = new CheckBox { Text = "Bring the window to the front", AutoSize = true };
        private bool _allowed = true;
        private object _speaker;

        public Actions(Form owner)
        {
            _owner = owner;
            Text = "Actions";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                Padding = new Padding(10),
                Dock = DockStyle.Fill
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            panel.Controls.Add(_playSound);
            panel.Controls.Add(_speak);
            panel.Controls.Add(_bringToFront);
            panel.Controls.Add(ok);
            Controls.Add(panel);
            AcceptButton = ok;
            Font = GuiEnvironment.FontSettings;
        }

        public bool PlaySound
        {
            get { return _playSound.Checked; }
            set { _playSound.Checked = value; }
        }

        public bool Speak
        {
            get { return _speak.Checked; }
            set { _speak.Checked = value; }
        }

        public bool BringWindowToFront
        {
            get { return _bringToFront.Checked; }
            set { _bringToFront.Checked = value; }
        }

        /// <summary>
        /// True when the window does something for new rows.
        /// </summary>
        public bool InUse()
        {
            return PlaySound || Speak || BringWindowToFront;
        }

        /// <summary>
        /// Whether the window's service allows the actions.
        /// </summary>
        public void setAllowed(bool allowed)
        {
            _allowed = allowed;
        }

        /// <summary>
        /// The template with each {KEY} replaced by the value of KEY; a key without a value
        /// becomes empty.
        /// </summary>
        public string GetTextToSpeak(string template, Dictionary<string, string> substitutionRules)
        {
            if (string.IsNullOrEmpty(template))
            {
                return "";
            }
            string text = Regex.Replace(template, @"\{([A-Za-z0-9_]+)\}", match =>
            {
                string value;
                return substitutionRules != null && substitutionRules.TryGetValue(match.Groups[1].Value, out value) ? value ?? "" : "";
            });
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Does the chosen actions for new rows; texts are the texts to speak.
        /// </summary>
        public void Perform(List<string> texts)
        {
            if (!_allowed || !InUse())
            {
                return;
            }
            if (BringWindowToFront && _owner != null && !_owner.IsDisposed)
            {
                _owner.BeginInvokeIfRequired(() => _owner.BringToFront());
            }
            if (GuiEnvironment.MuteSounds)
            {
                return;
            }
            if (PlaySound)
            {
                SystemSounds.Exclamation.Play();
            }
            if (Speak && texts != null)
            {
                foreach (string text in texts)
                {
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        SpeakAsync(text);
                    }
                }
            }
        }

        private void SpeakAsync(string text)
        {
            try
            {
                SpeakWithSynthesizer(text);
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException || ex is PlatformNotSupportedException || ex is InvalidOperationException)
            {
                // No speech on this system: the sound and the other actions still happen.
                SupportUploadLogger.Log("Actions — speech is not available: " + ex.Message);
            }
        }

        private void SpeakWithSynthesizer(string text)
        {
            if (_speaker == null)
            {
                _speaker = new System.Speech.Synthesis.SpeechSynthesizer();
            }
            // The voice, speed and volume chosen in the Speech Manager.
            SpeechManager.Apply(_speaker);
            ((System.Speech.Synthesis.SpeechSynthesizer)_speaker).SpeakAsync(text);
        }

        /// <summary>
        /// Writes the choices under the window's layout node.
        /// </summary>
        public void Save(XmlNode description)
        {
            XmlElement node = XmlHelper.NewNode(description, ACTIONS);
            XmlHelper.SetProperty(node, "PLAY_SOUND", PlaySound);
            XmlHelper.SetProperty(node, "SPEAK", Speak);
            XmlHelper.SetProperty(node, "BRING_TO_FRONT", BringWindowToFront);
        }

        /// <summary>
        /// Takes the choices saved in the window's layout node (all off when there are none).
        /// </summary>
        public void Load(XmlNode description)
        {
            XmlNode node = XmlHelper.Node(description, ACTIONS);
            PlaySound = XmlHelper.Property(node, "PLAY_SOUND", false);
            Speak = XmlHelper.Property(node, "SPEAK", false);
            BringWindowToFront = XmlHelper.Property(node, "BRING_TO_FRONT", false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _speaker is IDisposable)
            {
                ((IDisposable)_speaker).Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
