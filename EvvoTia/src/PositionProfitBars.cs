using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EvvoTia
{
    /// <summary>
    /// A development window that charts a position's per-minute profit bars (the close of each
    /// bar).
    /// </summary>
    public class PositionProfitBars : Form
    {
        private readonly Chart _chart = new Chart();
        private readonly Series _series = new Series("Profit");

        public PositionProfitBars()
        {
            Text = "Profit Bars";
            Size = new System.Drawing.Size(700, 400);
            _chart.Dock = DockStyle.Fill;
            _chart.ChartAreas.Add(new ChartArea("Profit"));
            _series.ChartType = SeriesChartType.Line;
            _series.XValueType = ChartValueType.DateTime;
            _chart.Series.Add(_series);
            Controls.Add(_chart);
        }

        /// <summary>
        /// Charts the profit bars of the robot's position in the symbol for the named account.
        /// </summary>
        public void DisplayProfitBars(string accountName, string symbol)
        {
            Text = "Profit Bars - " + symbol + " (" + accountName + ")";
            _series.Points.Clear();
            Robot robot = RobotUtils.FindExistingRobotForm();
            Position position = robot?.PositionsList.ToList()
                .FirstOrDefault(x => x.Symbol == symbol && x.Account != null && x.Account.Name == accountName);
            if (position == null)
            {
                return;
            }
            lock (position.ProfitBars)
            {
                foreach (var bar in position.ProfitBars.ToList())
                {
                    _series.Points.AddXY(bar.Date, bar.Close);
                }
            }
        }
    }
}
