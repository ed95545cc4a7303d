using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using CyleNia.XML;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The settings of a compare count window: the alert strategies it compares (each a name, an
    /// alert config and a colour) and how many minutes each bar of the chart counts.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// One strategy whose alerts are counted.
        /// </summary>
        public class Series
        {
            public string Name { get; set; } = "";
            public string Config { get; set; } = "";
            public Color Color { get; set; } = Color.Green;
        }

        private const string SERIES = "SERIES";

        /// <summary>
        /// The strategies compared, in the order they are drawn.
        /// </summary>
        public List<Series> AllSeries { get; } = new List<Series>();

        /// <summary>
        /// The minutes each bar of the chart counts.
        /// </summary>
        public int MinutesPerBar { get; set; } = 5;

        /// <summary>
        /// A sample to start from: new highs against new lows, five minutes a bar.
        /// </summary>
        public static Settings DecentSample()
        {
            Settings settings = new Settings();
            settings.AllSeries.Add(new Series { Name = "New highs", Config = "Sh_NHP=on&WN=New+highs", Color = Color.Green });
            settings.AllSeries.Add(new Series { Name = "New lows", Config = "Sh_NLP=on&WN=New+lows", Color = Color.Red });
            return settings;
        }

        /// <summary>
        /// A copy that can be edited without changing this one.
        /// </summary>
        public Settings Copy()
        {
            Settings copy = new Settings { MinutesPerBar = MinutesPerBar };
            copy.AllSeries.AddRange(AllSeries.Select(series => new Series { Name = series.Name, Config = series.Config, Color = series.Color }));
            return copy;
        }

        /// <summary>
        /// Takes the settings saved in a window's node (Save); a node without them leaves these
        /// as they are.
        /// </summary>
        public void Load(XmlNode description)
        {
            if (description == null)
            {
                return;
            }
            MinutesPerBar = XmlHelper.Property(description, "MINUTES_PER_BAR", MinutesPerBar);
            List<XmlElement> saved = description.ChildNodes.OfType<XmlElement>().Where(node => node.Name == SERIES).ToList();
            if (saved.Count == 0)
            {
                return;
            }
            AllSeries.Clear();
            foreach (XmlElement node in saved)
            {
                AllSeries.Add(new Series
                {
                    Name = XmlHelper.Property(node, "NAME", ""),
                    Config = XmlHelper.Property(node, "CONFIG", ""),
                    Color = Color.FromArgb(XmlHelper.Property(node, "COLOR", Color.Green.ToArgb())),
                });
            }
        }

        /// <summary>
        /// Writes the settings into a window's node.
        /// </summary>
        public void Save(XmlNode description)
        {
            XmlHelper.SetProperty(description, "MINUTES_PER_BAR", MinutesPerBar);
            foreach (Series series in AllSeries)
            {
                XmlNode node = XmlHelper.NewNode(description, SERIES);
                XmlHelper.SetProperty(node, "NAME", series.Name);
                XmlHelper.SetProperty(node, "CONFIG", series.Config);
                XmlHelper.SetProperty(node, "COLOR", series.Color.ToArgb());
            }
        }
    }
}
