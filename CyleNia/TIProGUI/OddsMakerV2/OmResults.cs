using System;
using System.Globalization;
using System.Linq;

namespace CyleNia.TIProGUI.OddsMakerV2
{
    /// <summary>
    /// The sum of an OddsMaker test's CSV (one trade a row, with "Profit $" and "Profit %" columns):
    /// the trades, the winners, the profit and the profit factor.
    /// </summary>
    public class OmResults
    {
        public int Trades { get; private set; }
        public int Winners { get; private set; }
        public double ProfitDollars { get; private set; }

        /// <summary>The winners' dollars over the losers'; infinite with no loser, 0 with no trade.</summary>
        public double ProfitFactor { get; private set; }

        /// <summary>The share of winning trades in percent; 0 with no trade.</summary>
        public double WinPercent
        {
            get { return Trades == 0 ? 0 : 100.0 * Winners / Trades; }
        }

        /// <summary>Reads the CSV; rows whose profit does not parse are skipped.</summary>
        public static OmResults FromCsv(string csv)
        {
            var results = new OmResults();
            string[] lines = (csv ?? "").Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return results;
            string[] header = lines[0].Split(',').Select(h => h.Trim()).ToArray();
            int profitColumn = Array.IndexOf(header, "Profit $");
            if (profitColumn < 0)
                return results;
            double won = 0;
            double lost = 0;
            foreach (string line in lines.Skip(1))
            {
                string[] fields = line.Split(',');
                double profit;
                if (fields.Length <= profitColumn || !double.TryParse(fields[profitColumn].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out profit))
                    continue;
                results.Trades++;
                if (profit > 0)
                {
                    results.Winners++;
                    won += profit;
                }
                else
                    lost -= profit;
            }
            results.ProfitDollars = won - lost;
            results.ProfitFactor = results.Trades == 0 ? 0 : lost > 0 ? won / lost : double.PositiveInfinity;
            return results;
        }
    }
}
