/*
 * Keeps the speech settings (voice, rate, volume) as static values shared by the whole program.
 * Apply copies them onto a synthesizer and records it in a weak list, which CancelAll walks when
 * Mute is turned on to stop every synthesizer still alive. ShowSpeechManagerForm lists the
 * installed voices and edits the settings in place. Its Test button speaks a sample through Speak,
 * which itself goes through Apply. Cancel puts back the values the dialog found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The program's speech (Tools, Speech Manager): which voice speaks the alerts, how fast
    /// and how loud. The windows' spoken actions (Actions) take these settings for each text;
    /// Mute stops what is being spoken now. Where the system has no speech, the dialog says so
    /// and nothing is spoken.
    /// </summary>
    public class SpeechManager
    {
        /// <summary>
        /// The text the Test button speaks with the settings being tried.
        /// </summary>
        private const string SAMPLE = "This is how the alerts will sound.";

        /// <summary>
        /// Static and weak, so it spans every instance and does not keep a finished synthesizer
        /// alive; Apply and CancelAll lock on it.
        /// </summary>
        private static readonly List<WeakReference> _speakers = new List<WeakReference>();
        /// <summary>
        /// Per instance, unlike the shared settings; Test reads it to stay silent while muted.
        /// </summary>
        private bool _mute;

        /// <summary>The name of the voice to use; "" for the system's default voice.</summary>
        public static string Voice { get; set; } = "";

        /// <summary>How fast the voice speaks, from -10 (slowest) to 10.</summary>
        public static int Rate { get; set; }

        /// <summary>How loud the voice speaks, from 0 to 100.</summary>
        public static int Volume { get; set; } = 100;

        /// <summary>
        /// True while the program's sounds are muted: setting it stops the speech in progress.
        /// </summary>
        public bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                // Only turning mute on cancels; turning it off just clears the flag, and nothing
                // is spoken again until new text comes.
                if (value)
                {
                    // Where the System.Speech assembly cannot load or the platform has no speech,
                    // the flag is still set and the error is swallowed.
                    try
                    {
                        CancelAll();
                    }
                    catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException || ex is PlatformNotSupportedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gives a speaker (a System.Speech SpeechSynthesizer) the chosen voice, rate and volume,
        /// and keeps it so that Mute can stop it.
        /// </summary>
        public static void Apply(object speaker)
        {
            // Anything other than a SpeechSynthesizer, null included, is ignored.
            System.Speech.Synthesis.SpeechSynthesizer synthesizer = speaker as System.Speech.Synthesis.SpeechSynthesizer;
            if (synthesizer == null)
            {
                return;
            }
            lock (_speakers)
            {
                // Dead entries are pruned on each call, and a synthesizer already listed is not
                // added twice.
                _speakers.RemoveAll(reference => !reference.IsAlive);
                if (!_speakers.Any(reference => ReferenceEquals(reference.Target, synthesizer)))
                {
                    _speakers.Add(new WeakReference(synthesizer));
                }
            }
            // An empty voice leaves the synthesizer's current voice, the default for a new one.
            if (Voice != "")
            {
                try
                {
                    synthesizer.SelectVoice(Voice);
                }
                catch (ArgumentException)
                {
                    // The voice is no longer installed: the default voice speaks.
                }
            }
            // Clamped to the synthesizer's ranges: a Rate of 15 becomes 10, a Volume of -5 becomes
            // 0.
            synthesizer.Rate = Math.Max(-10, Math.Min(10, Rate));
            synthesizer.Volume = Math.Max(0, Math.Min(100, Volume));
        }

        private static void CancelAll()
        {
            List<System.Speech.Synthesis.SpeechSynthesizer> speakers;
            // The live synthesizers are copied under the lock and cancelled outside it, so the
            // lock is held only while the list is read.
            lock (_speakers)
            {
                speakers = _speakers.Select(reference => reference.Target as System.Speech.Synthesis.SpeechSynthesizer).Where(s => s != null).ToList();
            }
            foreach (System.Speech.Synthesis.SpeechSynthesizer speaker in speakers)
            {
                speaker.SpeakAsyncCancelAll();
            }
        }

        /// <summary>
        /// The dialog for the voice, rate and volume, with a button to hear them.
        /// </summary>
        public void ShowSpeechManagerForm()
        {
            List<string> voices;
            try
            {
                // A failure to reach the speech engine counts as no voices: the message below is
                // shown and no dialog opens.
                voices = InstalledVoices();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException || ex is PlatformNotSupportedException || ex is InvalidOperationException)
            {
                voices = null;
            }
            if (voices == null || voices.Count == 0)
            {
                MessageBox.Show("Speech is not available on this computer.", "Speech Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (Form form = new Form { Text = "Speech Manager", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Font = GuiEnvironment.FontSettings })
            {
                ComboBox voice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
                voice.Items.Add("(default)");
                voice.Items.AddRange(voices.Cast<object>().ToArray());
                // A saved voice that is no longer installed shows as "(default)", and index 0 maps
                // back to "".
                voice.SelectedItem = voices.Contains(Voice) ? Voice : "(default)";
                TrackBar rate = new TrackBar { Minimum = -10, Maximum = 10, Value = Math.Max(-10, Math.Min(10, Rate)), Width = 240 };
                TrackBar volume = new TrackBar { Minimum = 0, Maximum = 100, TickFrequency = 10, Value = Math.Max(0, Math.Min(100, Volume)), Width = 240 };
                Button test = new Button { Text = "Test", AutoSize = true };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                // Writes the controls straight into the shared settings; both Test and OK use it.
                Action take = () =>
                {
                    Voice = voice.SelectedIndex <= 0 ? "" : (string)voice.SelectedItem;
                    Rate = rate.Value;
                    Volume = volume.Value;
                };
                // The values from before the dialog opened, so that Cancel can undo what Test
                // wrote.
                string voiceWas = Voice;
                int rateWas = Rate;
                int volumeWas = Volume;
                test.Click += (sender, e) =>
                {
                    take();
                    if (!_mute)
                    {
                        try
                        {
                            // A speech error is logged and the dialog stays open.
                            Speak(SAMPLE);
                        }
                        catch (Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException || ex is PlatformNotSupportedException || ex is InvalidOperationException)
                        {
                            SupportUploadLogger.Log("SpeechManager — speech is not available: " + ex.Message);
                        }
                    }
                };
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                panel.Controls.AddRange(new Control[] { new Label { Text = "Voice", AutoSize = true }, voice, new Label { Text = "Speed", AutoSize = true }, rate, new Label { Text = "Volume", AutoSize = true }, volume, test, ok, cancel });
                form.Controls.Add(panel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog(GuiEnvironment.MAIN_FORM_OBJECT) == DialogResult.OK)
                {
                    // Taken again on OK, so changes made after the last Test count.
                    take();
                }
                else
                {
                    Voice = voiceWas;
                    Rate = rateWas;
                    Volume = volumeWas;
                }
            }
        }

        private static List<string> InstalledVoices()
        {
            using (System.Speech.Synthesis.SpeechSynthesizer synthesizer = new System.Speech.Synthesis.SpeechSynthesizer())
            {
                // Only enabled voices are listed; the synthesizer used to list them is disposed at
                // once.
                return synthesizer.GetInstalledVoices().Where(v => v.Enabled).Select(v => v.VoiceInfo.Name).ToList();
            }
        }

        private static void Speak(string text)
        {
            // Each sample gets its own synthesizer, which Apply registers so Mute can stop it, and
            // which disposes itself when the speaking completes.
            System.Speech.Synthesis.SpeechSynthesizer synthesizer = new System.Speech.Synthesis.SpeechSynthesizer();
            Apply(synthesizer);
            synthesizer.SpeakCompleted += (sender, e) => synthesizer.Dispose();
            synthesizer.SpeakAsync(text);
        }
    }
}
