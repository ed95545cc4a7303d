/*
 * Draws a horizontal profit scale for a set of positions, and builds tooltip text for profit chart
 * points. ProfitContinuum repaints from a one-second timer. Each paint first widens the scale's
 * extremes from today's position profits once data is ready. It then draws end bars, an axis that
 * is red below zero and green above it, a zero marker, one label per position and a pointer at the
 * summed profit. PercentWidth maps values to x between insets set by the min and max labels. Label
 * rectangles are rebuilt on each paint so that later labels can move above the axis rather than
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CyleNia.TIProGUI;
using CyleNia.TIProData;

namespace EvvoTia
{
    /// <summary>
    /// A chart point that also carries the per-symbol open and closed profit behind its Y value,
    /// for GetToolTip to list.
    /// </summary>
    public class ProfitBarDataPoint : DataPoint
    {
        public DateTime Date;
        public Dictionary<string, decimal> OpenPositions
        {
            get => _openPositions;
            set => _openPositions = value;
        }
        public Dictionary<string, decimal> ClosedPositions
        {
            get => _closedPositions;
            set => _closedPositions = value;
        }

        private Dictionary<string, decimal> _openPositions = new Dictionary<string, decimal>();
        private Dictionary<string, decimal> _closedPositions = new Dictionary<string, decimal>();

        /// <summary>
        /// Builds the text line by line: the time of Date, the total from the first Y value, then
        /// each open and each closed entry with its running sum. An empty dictionary gives "None"
        /// and no total line. For example, open entries A=10 and B=-4 give two lines and "Total
        /// Open: $6.00".
        /// </summary>
        public string GetToolTip()
        {
            decimal totalOpen = 0;
            decimal totalClosed = 0;

            string toolTip = Date.ToShortTimeString() + "\n" + "Total Profit: $" + YValues[0].ToString("N2") +
                "\n\n" + "Open Positions:\n";
            if (_openPositions.Count == 0)
            {
                toolTip += "None\n";
            }
            else
            {
                foreach (string position in _openPositions.Keys.ToList())
                {
                    toolTip += position + ": $" + _openPositions[position].ToString("N2") + "\n";
                    totalOpen += _openPositions[position];
                }
                toolTip += "Total Open: $" + totalOpen.ToString("N2");
            }
            toolTip += "\n\nClosed Positions:\n";
            if (_closedPositions.Count == 0)
            {
                toolTip += "None\n";
            }
            else
            {
                foreach (string position in _closedPositions.Keys.ToList())
                {
                    toolTip += position + ": $" + ClosedPositions[position].ToString("N2") + "\n";
                    totalClosed += _closedPositions[position];
                }
                toolTip += "Total Closed: $" + totalClosed.ToString("N2");
            }
            return toolTip;
        }

    }

    public class ProfitContinuum : UserControl
    {
        /// <summary>
        /// Null means no filter. Otherwise only positions that are also in this list are shown.
        /// </summary>
        private BindingList<Position> _filteredPositions = null;

        private BindingList<Position> _positions;
        /// <summary>
        /// A new BindingList is built on each read. Unfiltered, it wraps _positions. Filtered, it
        /// holds only the positions that Contains finds in the filter, in _positions' order.
        /// </summary>
        public BindingList<Position> Positions
        {
            get
            {
                if (_filteredPositions != null)
                {
                    return new BindingList<Position>(_positions.ToList().Where(position => _filteredPositions.Contains(position)).ToList());
                }
                return new BindingList<Position>(_positions);
            }
            set => _positions = value;
        }
        /// <summary>
        /// The extremes start at ±1, so an empty scale spans -1..1 and PercentWidth's denominator
        /// starts positive. UpdateMinMaxValues only widens them, and only SetDefaults brings them
        /// back.
        /// </summary>
        private decimal _maxValueTotal = 1;
        private decimal _minValueTotal = -1;
        /// <summary>
        /// The position scale is used only to place each position's label (PercentWidth with
        /// useTotal false).
        /// </summary>
        private decimal _maxValuePosition = 1;
        private decimal _minValuePosition = -1;
        private readonly int MAIN_LINE_WIDTH = 5;
        private readonly int ZERO_LINE_WIDTH = 2;
        private readonly Color GAIN_COLOR = Color.Green;
        private readonly Color LOSS_COLOR = Color.Red;
        private readonly Color ZERO_COLOR = Color.Black;
        private readonly Color PROFIT_COLOR = Color.Black;
        /// <summary>
        /// The zero marker spans the middle half of the height, from 25% to 75%.
        /// </summary>
        private readonly float ZERO_LINE_OFFSET_RATIO = 0.25f;

        private decimal _currentProfit;
        /// <summary>
        /// Rebuilt on each paint. These are labels below the axis, and later labels test against
        /// them for overlap.
        /// </summary>
        private Dictionary<Position, RectangleF> _positionLocationsBottom = new Dictionary<Position, RectangleF>();
        /// <summary>
        /// Labels moved above the axis. These are recorded but never tested for overlap.
        /// </summary>
        private Dictionary<Position, RectangleF> _positionLocationsTop = new Dictionary<Position, RectangleF>();
        /// <summary>
        /// The base of the profit pointer sits at 10% of the height.
        /// </summary>
        private readonly float PROFIT_HEIGHT_RATIO = 0.1f;

        private System.Windows.Forms.Timer _refreshTimer;

        private IContainer components = null;

        public ProfitContinuum()
        {
            InitializeComponent();
            _refreshTimer = new System.Windows.Forms.Timer();
            _refreshTimer.Interval = 1000; // 1 second in milliseconds
            // A tick only invalidates, so the scale repaints once a second even when nothing else
            // asks for a redraw.
            _refreshTimer.Tick += new EventHandler(_refreshTimer_Tick);
            _refreshTimer.Enabled = true;
            _refreshTimer.Start();
            Disposed += ProfitContinuum_Disposed;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Stores its own list built from the argument, so later changes to the caller's list don't
        /// alter the filter. A null argument throws in ToList.
        /// </summary>
        public void ApplyPositionsFilter(BindingList<Position> filteredPositions)
        {
            _filteredPositions = new BindingList<Position>(filteredPositions.ToList());
        }

        public void RemovePositionsFilter()
        {
            _filteredPositions = null;
        }

        /// <summary>
        /// Reached through Reset. It restores the starting ±1 extremes and a zero total.
        /// </summary>
        private void SetDefaults()
        {
            _maxValueTotal = 1;
            _minValueTotal = -1;
            _maxValuePosition = 1;
            _minValuePosition = -1;
            _currentProfit = 0;
        }

        /// <summary>
        /// Stops the timer and drops it, so no more ticks invalidate the control after disposal.
        /// </summary>
        private void ProfitContinuum_Disposed(object sender, EventArgs e)
        {
            if(_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer = null;
            }
        }

        private void _refreshTimer_Tick(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Extremes and the total are recomputed only once some position has a YesterdayClose above
        /// zero. With no positions the total is zeroed; otherwise the last values stay. The label
        /// maps are cleared before DrawPositions so overlap tests see only this paint's labels, and
        /// DrawCurrentProfit runs last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if(DataReady())
            {
                UpdateMinMaxValues();
            } else if (Positions.Count == 0)
            {
                _currentProfit = 0;
            }
            base.OnPaint(e);

            DrawEndPoints(e.Graphics);
            DrawHorizontalLines(e.Graphics);
            DrawZeroLine(e.Graphics);
            _positionLocationsBottom.Clear();
            _positionLocationsTop.Clear();
            DrawPositions(e.Graphics);
            DrawCurrentProfit(e.Graphics);
        }

        /// <summary>
        /// True as soon as any position has a YesterdayClose above zero; false for an empty list.
        /// </summary>
        private bool DataReady()
        {
            foreach (var position in Positions.ToList())
            {
                if(position.YesterdayClose > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void DrawPositions(Graphics g)
        {
            var positionsBackward = Positions.ToList();
            foreach (var position in positionsBackward)
            {
                // x = left inset + drawable width × the TodayProfit fraction on the position
                // scale. For example, extremes -50..150 and profit 50 give 0.5, the middle of the
                // drawable span.
                var width = GetDrawableWidth(g) * PercentWidth(position.TodayProfit, false) + GetLeftEdge(g);

                var text = GetSymbolText(position);
                var size = g.MeasureString(text, Font);
                // The label is centred on x, with its top 5 px under the axis at half height.
                var location = new PointF(width - size.Width / 2, this.Height / 2 + 5);
                var drawnRectangle = new RectangleF(location, size);

                // A label that overlaps any label below the axis flips to end 5 px above it.
                // Labels above the axis are never tested against each other, so they can collide.
                if (OverlapsWithDrawnPosition(drawnRectangle))
                {
                    location = new PointF(location.X, this.Height / 2 - 5 - size.Height);
                    drawnRectangle = new RectangleF(location, size);
                    _positionLocationsTop[position] = drawnRectangle;
                } else
                {
                    _positionLocationsBottom[position] = drawnRectangle;
                }

                var backgroundColor = GetBackgroundColor(position);
                var brush = new SolidBrush(backgroundColor);
                g.FillRectangle(brush, drawnRectangle);

                var foregroundColor = GetForegroundColor(position, backgroundColor);
                g.DrawString(text, Font, new SolidBrush(foregroundColor), location);
            }
        }

        /// <summary>
        /// Adds ▲ when the latest share change is positive and ▼ when it is negative, but only
        /// while the position holds shares. Flat positions show just the symbol.
        /// </summary>
        private string GetSymbolText(Position position)
        {
            string symbol = position.Symbol;
            if (position.MostRecentShares > 0 && position.Shares != 0)
            {
                symbol += "▲";
            } else if(position.MostRecentShares < 0 && position.Shares != 0)
            {
                symbol += "▼";
            }
            return symbol;
        }

        /// <summary>
        /// Open positions are coloured green or red by the sign of today's profit. Flat positions
        /// and open ones at exactly zero take GradientInfo.AltColor of the background.
        /// </summary>
        private Color GetForegroundColor(Position position, Color backgroundColor)
        {
            if (position.TodayProfit > 0 && position.Shares != 0)
            {
                return Color.Green;
            } else if (position.TodayProfit < 0 && position.Shares != 0)
            {
                return Color.Red;
            }
            return GradientInfo.AltColor(backgroundColor);
        }

        /// <summary>
        /// Slate gray marks flat positions (zero shares); light gray marks open ones.
        /// </summary>
        private Color GetBackgroundColor(Position position)
        {
            if(position.Shares == 0)
            {
                return Color.SlateGray;
            } else
            {
                return Color.LightGray;
            }
        }

        /// <summary>
        /// A horizontal-only test: true when the x span meets any bottom label's span, with
        /// touching edges not counting. For example, 10..30 and 30..50 do not overlap. Height is
        /// ignored because all bottom labels share one row.
        /// </summary>
        private bool OverlapsWithDrawnPosition(RectangleF rectangle)
        {
            var liesInTopHalf = false;
            foreach(var drawnPosition in _positionLocationsBottom.Keys)
            {
                var drawnRectangle = _positionLocationsBottom[drawnPosition];
                if(rectangle.X + rectangle.Width > drawnRectangle.X && (drawnRectangle.X + drawnRectangle.Width) > rectangle.X)
                {
                    liesInTopHalf = true;
                }
            }

            return liesInTopHalf;
        }

        /// <summary>
        /// Vertical marker at the x where 0 falls on the total scale.
        /// </summary>
        private void DrawZeroLine(Graphics g)
        {
            var zeroWidthPercentage = PercentWidth(0);
            g.DrawLine(
                new Pen(ZERO_COLOR, ZERO_LINE_WIDTH),
                GetDrawableWidth(g) * zeroWidthPercentage + GetLeftEdge(g),
                Height * ZERO_LINE_OFFSET_RATIO,
                GetDrawableWidth(g) * zeroWidthPercentage + GetLeftEdge(g),
                Height * (1 - ZERO_LINE_OFFSET_RATIO));

        }

        /// <summary>
        /// Axis at half height: red from the left inset to zero, green from zero to the right
        /// inset.
        /// </summary>
        private void DrawHorizontalLines(Graphics g)
        {
            string minText = "$" + GuiEnvironment.ToFriendlyString((double)_minValueTotal);
            string maxText = "$" + GuiEnvironment.ToFriendlyString((double)_maxValueTotal);
            var minTextSize = g.MeasureString(minText, Font);
            var maxTextSize = g.MeasureString(maxText, Font);
            var zeroWidthPercentage = PercentWidth(0);
            g.DrawLine(
                new Pen(LOSS_COLOR, MAIN_LINE_WIDTH), 
                GetLeftEdge(g),
                Height / 2, 
                GetDrawableWidth(g) * zeroWidthPercentage + GetLeftEdge(g), 
                Height / 2);
            g.DrawLine(
                new Pen(GAIN_COLOR, MAIN_LINE_WIDTH), 
                GetDrawableWidth(g) * zeroWidthPercentage + GetLeftEdge(g), 
                Height / 2, 
                GetRightEdge(g),
                Height / 2);
        }

        private float GetDrawableWidth(Graphics g)
        {
            return GetRightEdge(g) - GetLeftEdge(g);
        }

        /// <summary>
        /// The inset is half the measured width of the min label text. DrawEndPoints puts the red
        /// end bar at this same x.
        /// </summary>
        private float GetLeftEdge(Graphics g)
        {
            string minText = "$" + GuiEnvironment.ToFriendlyString((double)_minValueTotal);
            return g.MeasureString(minText, Font).Width / 2;
        }

        /// <summary>
        /// Mirrors GetLeftEdge, using the max label text measured from the right side.
        /// </summary>
        private float GetRightEdge(Graphics g)
        {
            string maxText = "$" + GuiEnvironment.ToFriendlyString((double)_maxValueTotal);
            var maxTextSize = g.MeasureString(maxText, Font);
            return Width - maxTextSize.Width / 2;
        }

        /// <summary>
        /// Full-height end bars at the two insets, red on the left and green on the right.
        /// </summary>
        private void DrawEndPoints(Graphics g)
        {
            string minText = "$" + GuiEnvironment.ToFriendlyString((double)_minValueTotal);
            string maxText = "$" + GuiEnvironment.ToFriendlyString((double)_maxValueTotal);
            var minTextSize = g.MeasureString(minText, Font);
            var maxTextSize = g.MeasureString(maxText, Font);
            g.DrawLine(
                new Pen(LOSS_COLOR, MAIN_LINE_WIDTH), 
                minTextSize.Width / 2, 
                0, 
                minTextSize.Width / 2, 
                Height);
            g.DrawLine(
                new Pen(GAIN_COLOR, MAIN_LINE_WIDTH), 
                Width - maxTextSize.Width / 2, 
                0, 
                Width - maxTextSize.Width / 2, 
                Height);
        }

        /// <summary>
        /// Draws a filled triangle at the total's x on the total scale, with its tip 3 px above the
        /// axis and a 20 px base at 10% of the height. The total's label goes below the axis. Its
        /// rectangle is added under a new Position key after every position label is placed, and it
        /// is cleared at the next paint.
        /// </summary>
        private void DrawCurrentProfit(Graphics g)
        {
            var currentProfitWidth = GetDrawableWidth(g) * PercentWidth(_currentProfit) + GetLeftEdge(g);
            PointF[] points =
            {
                new PointF(currentProfitWidth, Height / 2 - 3),
                new PointF(currentProfitWidth + 10, Height * PROFIT_HEIGHT_RATIO),
                new PointF(currentProfitWidth - 10, Height * PROFIT_HEIGHT_RATIO),
            };
            g.FillPolygon(new SolidBrush(PROFIT_COLOR), points, System.Drawing.Drawing2D.FillMode.Winding);

            var currentProfitValue = (double)_currentProfit;
            string currentProfitString = "$" + GuiEnvironment.ToFriendlyString(currentProfitValue);
            var currentProfitSize = g.MeasureString(currentProfitString, Font);
            var currentProfitLocation = new PointF(currentProfitWidth - currentProfitSize.Width / 2, this.Height / 2 + 5);
            var currentProfitDrawnRectangle = new RectangleF(currentProfitLocation, currentProfitSize);
            _positionLocationsBottom.Add(new Position(), currentProfitDrawnRectangle);
            g.FillRectangle(Brushes.LightGray, currentProfitDrawnRectangle);
            g.DrawString(currentProfitString, Font, Brushes.Black, currentProfitLocation);
        }

        /// <summary>
        /// Maps the value to a fraction of the chosen range: the total range by default, or the
        /// position range when useTotal is false. For example, range -200..600 and value 0 give
        /// 200/800 = 0.25. A non-positive range returns 0.5 so nothing divides by zero. Values
        /// outside the range give fractions below 0 or above 1.
        /// </summary>
        private float PercentWidth(decimal value, bool useTotal = true)
        {
            var numerator = value - _minValueTotal;
            var denominator = _maxValueTotal - _minValueTotal;
            if(!useTotal)
            {
                numerator = value - _minValuePosition;
                denominator = _maxValuePosition - _minValuePosition;
            }
            if (denominator > 0)
            {
                return (float)numerator / (float)denominator;
            } else
            {
                return 0.5f;
            }
        }

        /// <summary>
        /// One pass widens the extremes and sums TodayProfit. The total scale uses each
        /// TodayProfit. The position scale takes its max from MaxProfit and its min from
        /// TodayProfit. The sum is then folded into the total scale: profits 300 and 200 sum to
        /// 500, which lifts the max from 300 to 500 so the pointer stays on the scale.
        /// </summary>
        private void UpdateMinMaxValues()
        {
            decimal currentProfit = 0;
            decimal minProfit = 0;
            decimal greatestPositionValue = 0;

            foreach (var position in Positions.ToList())
            {
                if (position.TodayProfit > greatestPositionValue)
                {
                    greatestPositionValue = position.TodayProfit;
                }
                if (position.TodayProfit > _maxValueTotal)
                {
                    _maxValueTotal = position.TodayProfit;
                }
                if(position.MaxProfit > _maxValuePosition)
                {
                    _maxValuePosition = position.MaxProfit;
                }
                if (position.MinProfit < minProfit)
                {
                    minProfit = position.MinProfit;
                }
                if (position.TodayProfit < _minValueTotal)
                {
                    _minValueTotal = position.TodayProfit;
                }
                if(position.TodayProfit < _minValuePosition)
                {
                    _minValuePosition = position.TodayProfit;
                }

                currentProfit += position.TodayProfit;
            }
            _currentProfit = currentProfit;

            if (_currentProfit > _maxValueTotal)
            {
                _maxValueTotal = _currentProfit;
            }
            if (_currentProfit < _minValueTotal)
            {
                _minValueTotal = _currentProfit;
            }
        }

        /// <summary>
        /// Returns the extremes to ±1 and the total to 0. The display changes at the next timer
        /// tick or invalidation.
        /// </summary>
        internal void Reset()
        {
            SetDefaults();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The constructor calls this first. It sets font-based autoscaling and a default 339×59
        /// size.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ProfitContinuum";
            this.Size = new Size(339, 59);
            this.ResumeLayout(false);
        }
    }
}
