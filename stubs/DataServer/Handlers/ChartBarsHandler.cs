using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "chart_bars": the bars of a symbol for the charts (CyleNia.TIProGUI.ChartV2.ServerChartDataSource).
    /// They are read from Bars/SYMBOL_MINUTES.csv in the data folder (MINUTES 0 for daily bars), one
    /// bar a line: time (UTC epoch seconds), open, high, low, close, volume. The newest "count" bars
    /// that start before "before" (when given) are answered, oldest first, as BAR elements; a symbol
    /// with no file has no bars.
    /// </summary>
    public class ChartBarsHandler : ICommandHandler
    {
        private readonly ServerData _data;

        public ChartBarsHandler(ServerData data)
        {
            _data = data;
        }

        public string Command
        {
            get { return "chart_bars"; }
        }

        public void Handle(Request request)
        {
            string symbol = request.Get("symbol").Trim().ToUpperInvariant();
            int minutes;
            int.TryParse(request.Get("minutes", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes);
            int count;
            if (!int.TryParse(request.Get("count", "200"), NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count <= 0)
                count = 200;
            long before;
            bool hasBefore = long.TryParse(request.Get("before"), NumberStyles.Integer, CultureInfo.InvariantCulture, out before);
            if (symbol.Length == 0 || symbol.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                request.ReplyError("No symbol");
                return;
            }
            List<string[]> bars = new List<string[]>();
            string path = _data.FilePath("Bars", symbol + "_" + minutes.ToString(CultureInfo.InvariantCulture) + ".csv");
            if (path != null && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split(',');
                    long time;
                    if (fields.Length < 6 || !long.TryParse(fields[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out time))
                        continue;
                    if (hasBefore && time >= before)
                        continue;
                    bars.Add(fields.Select(f => f.Trim()).ToArray());
                }
            }
            bars = bars.OrderBy(b => long.Parse(b[0], CultureInfo.InvariantCulture)).ToList();
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "chart_bars");
            document.DocumentElement.SetAttribute("symbol", symbol);
            foreach (string[] bar in bars.Skip(Math.Max(0, bars.Count - count)))
            {
                XmlElement element = document.CreateElement("BAR");
                element.SetAttribute("T", bar[0]);
                element.SetAttribute("O", bar[1]);
                element.SetAttribute("H", bar[2]);
                element.SetAttribute("L", bar[3]);
                element.SetAttribute("C", bar[4]);
                element.SetAttribute("V", bar[5]);
                document.DocumentElement.AppendChild(element);
            }
            request.Reply(document);
        }
    }
}
