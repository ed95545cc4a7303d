/*
 * Lists saved race layouts for the user to pick from and exposes the chosen race's top-list
 * config. SavedRaces scans the layout folder for .WTI files whose names contain RACE, reads each
 * file's CONFIG property and yields name/config pairs. The constructor fills the list from that
 * scan and selects the first entry, and HasRaces asks the same scan whether any race exists. After
 * an OK result the caller reads ChosenConfig.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI.RealTimeStockRace
{
    /// <summary>
    /// Picks one of the user's saved races: the race layouts (*RACE*.WTI) in the layout folder whose
    /// window has a config. OK with the pick's config in ChosenConfig. Built in code in its plainest form.
    /// </summary>
    public class RaceLauncherV2 : Form
    {
        private readonly ListBox _races = new ListBox { Dock = DockStyle.Fill };

        public RaceLauncherV2()
        {
            Text = "Start a Race";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 260);
            // Each entry shows its file name without extension, through RaceItem.ToString.
            foreach (KeyValuePair<string, string> race in SavedRaces())
                _races.Items.Add(new RaceItem { Name = race.Key, Config = race.Value });
            if (_races.Items.Count > 0)
                _races.SelectedIndex = 0;
            var ok = new Button { Text = "Start", DialogResult = DialogResult.OK, Width = 80, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(4) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            // The list is added before the button panel, so docking lays out the bottom panel
            // first and the list fills the rest.
            Controls.Add(_races);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // A double click accepts the selected race, the same as Start.
            _races.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; Close(); };
        }

        /// <summary>The user has a saved race to pick.</summary>
        public static bool HasRaces
        {
            // Any stops at the first race found, but every call scans the folder again.
            get { return SavedRaces().Any(); }
        }

        /// <summary>The config of the race picked; empty when none.</summary>
        public string ChosenConfig
        {
            // Empty when the list is empty or nothing is selected.
            get { return (_races.SelectedItem as RaceItem)?.Config ?? ""; }
        }

        /// <summary>The saved races by file name, with their configs.</summary>
        private static IEnumerable<KeyValuePair<string, string>> SavedRaces()
        {
            string folder;
            // If the layout folder can't be obtained, the sequence is empty instead of throwing.
            try { folder = LayoutManager.Instance().Directory; }
            catch (Exception) { yield break; }
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                yield break;
            // Only .WTI files whose name holds RACE in any case, sorted by path.
            foreach (string file in Directory.GetFiles(folder).Where(f => f.EndsWith(".WTI", StringComparison.OrdinalIgnoreCase)
                && Path.GetFileName(f).IndexOf("RACE", StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(f => f))
            {
                string config = null;
                try
                {
                    var document = new XmlDocument();
                    document.Load(file);
                    // CONFIG is read from a WINDOW child when there is one, otherwise from the
                    // root element.
                    config = XmlHelper.Property(XmlHelper.Node(document.DocumentElement, "WINDOW") ?? (XmlNode)document.DocumentElement, "CONFIG", "");
                }
                catch (Exception)
                {
                }
                // Files that fail to load or have no config are skipped, so every listed race has
                // a config.
                if (!string.IsNullOrEmpty(config))
                    yield return new KeyValuePair<string, string>(Path.GetFileNameWithoutExtension(file), config);
            }
        }

        private sealed class RaceItem
        {
            public string Name;
            public string Config;

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
