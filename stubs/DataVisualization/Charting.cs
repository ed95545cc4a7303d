// Stand-in for System.Windows.Forms.DataVisualization (the WinForms chart control), whose Mono build throws
// NotImplementedException from Chart.BeginInit and ChartAreas.Add. A renderer, not rebuilt: the chart holds its
// areas, axes, series, points, titles and annotations as the program sets them, and draws only its background.
// Only the members that the program's assemblies call; the enums carry the values they were compiled with.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartColorPalette { None = 0, Bright = 1, Grayscale = 2, Excel = 3, Light = 4, Pastel = 5, EarthTones = 6, SemiTransparent = 7, Berry = 8, Chocolate = 9, Fire = 10, SeaGreen = 11, BrightPastel = 12 }
    public enum ChartDashStyle { NotSet = 0, Dash = 1, DashDot = 2, DashDotDot = 3, Dot = 4, Solid = 5 }
    public enum ChartValueType { Auto = 0, Double = 1, Single = 2, Int32 = 3, Int64 = 4, UInt32 = 5, UInt64 = 6, String = 7, DateTime = 8, Date = 9, Time = 10, DateTimeOffset = 11 }
    public enum DateTimeIntervalType { Auto = 0, Number = 1, Years = 2, Months = 3, Weeks = 4, Days = 5, Hours = 6, Minutes = 7, Seconds = 8, Milliseconds = 9, NotSet = 10 }
    public enum LabelMarkStyle { None = 0, SideMark = 1, LineSideMark = 2, Box = 3 }
    public enum SeriesChartType { Point = 0, FastPoint = 1, Bubble = 2, Line = 3, Spline = 4, StepLine = 5, FastLine = 6, Bar = 7, StackedBar = 8, StackedBar100 = 9, Column = 10, StackedColumn = 11, StackedColumn100 = 12, Area = 13, SplineArea = 14, StackedArea = 15, StackedArea100 = 16, Pie = 17, Doughnut = 18, Stock = 19, Candlestick = 20, Range = 21, SplineRange = 22, RangeBar = 23, RangeColumn = 24, Radar = 25, Polar = 26, ErrorBar = 27, BoxPlot = 28, Renko = 29, ThreeLineBreak = 30, Kagi = 31, PointAndFigure = 32, Funnel = 33, Pyramid = 34 }

    public class ChartElement
    {
    }

    public class ChartNamedElement : ChartElement
    {
        public string Name { get; set; }
    }

    public class ChartElementCollection<T> : Collection<T>
    {
    }

    public class ChartNamedElementCollection<T> : ChartElementCollection<T> where T : ChartNamedElement
    {
        public T this[string name]
        {
            get
            {
                T found = this.FirstOrDefault(element => element.Name == name);
                if (found == null)
                    throw new ArgumentException("No chart element is named " + name);
                return found;
            }
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        public AnnotationCollection Annotations { get; } = new AnnotationCollection();
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public Color BorderColor { get; set; }
        public Color BorderlineColor { get; set; }
        public ChartDashStyle BorderlineDashStyle { get; set; }
        public ChartColorPalette Palette { get; set; }

        /// <summary>
        /// Does nothing in this stub, and so does EndInit below, so nothing is held back between
        /// the two calls; in the library, the pair suspends and resumes the chart's initialization
        /// and layout.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea()
        {
        }

        public ChartArea(string name)
        {
            Name = name;
        }

        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public ElementPosition Position { get; set; } = new ElementPosition();
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
    }

    public class Axis : ChartNamedElement
    {
        public CustomLabelsCollection CustomLabels { get; } = new CustomLabelsCollection();
        public LabelStyle LabelStyle { get; set; } = new LabelStyle();
        public Grid MajorGrid { get; set; } = new Grid();
        public Grid MinorGrid { get; set; } = new Grid();
        public AxisScaleView ScaleView { get; set; } = new AxisScaleView();
        public StripLinesCollection StripLines { get; } = new StripLinesCollection();
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public double Maximum { get; set; } = double.NaN;
        public double Minimum { get; set; } = double.NaN;
    }

    public class AxisScaleView
    {
        public double ViewMaximum { get; set; } = double.NaN;
        public double ViewMinimum { get; set; } = double.NaN;
    }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
        public Color LineColor { get; set; }
        public int LineWidth { get; set; } = 1;
    }

    public class LabelStyle : ChartElement
    {
        public bool Enabled { get; set; } = true;
        public Color ForeColor { get; set; }
        public string Format { get; set; }
        public bool IsStaggered { get; set; }
    }

    public class CustomLabel : ChartNamedElement
    {
        public CustomLabel(double fromPosition, double toPosition, string text, int labelRow, LabelMarkStyle markStyle)
        {
            FromPosition = fromPosition;
            ToPosition = toPosition;
            Text = text;
            RowIndex = labelRow;
            LabelMark = markStyle;
        }

        public double FromPosition { get; set; }
        public double ToPosition { get; set; }
        public string Text { get; set; }
        public int RowIndex { get; set; }
        public LabelMarkStyle LabelMark { get; set; }
        public Color ForeColor { get; set; }
    }

    public class CustomLabelsCollection : ChartElementCollection<CustomLabel>
    {
    }

    public class StripLine : ChartElement
    {
    }

    public class StripLinesCollection : ChartElementCollection<StripLine>
    {
    }

    public class ElementPosition : ChartElement
    {
        public ElementPosition()
        {
        }

        public ElementPosition(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class DataPointCustomProperties : ChartNamedElement
    {
        private readonly Dictionary<string, string> _customProperties = new Dictionary<string, string>();

        public string AxisLabel { get; set; }
        public Color Color { get; set; }

        /// <summary>The custom properties as "Name=Value, Name=Value".</summary>
        public string CustomProperties
        {
            get { return string.Join(", ", _customProperties.Select(pair => pair.Key + "=" + pair.Value)); }
            set
            {
                _customProperties.Clear();
                foreach (string part in (value ?? "").Split(','))
                {
                    string[] nameAndValue = part.Split(new[] { '=' }, 2);
                    if (nameAndValue.Length == 2)
                        _customProperties[nameAndValue[0].Trim()] = nameAndValue[1].Trim();
                }
            }
        }

        public string this[string name]
        {
            get { string value; return _customProperties.TryGetValue(name, out value) ? value : null; }
            set { _customProperties[name] = value; }
        }
    }

    public class DataPoint : DataPointCustomProperties
    {
        public DataPoint()
        {
            YValues = new double[1];
        }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }

    public class DataPointCollection : ChartElementCollection<DataPoint>
    {
        public int AddXY(object xValue, params object[] yValue)
        {
            Add(new DataPoint { XValue = ToDouble(xValue), YValues = yValue.Select(ToDouble).ToArray() });
            return Count - 1;
        }

        public int AddY(double yValue)
        {
            Add(new DataPoint(Count + 1, yValue));
            return Count - 1;
        }

        /// <summary>One point for each value of the first source; the other sources give its further Y values.</summary>
        public void DataBindY(params IEnumerable[] yValues)
        {
            Clear();
            List<List<double>> columns = yValues.Select(source => source.Cast<object>().Select(ToDouble).ToList()).ToList();
            int count = columns.Count == 0 ? 0 : columns.Min(column => column.Count);
            for (int i = 0; i < count; i++)
                Add(new DataPoint { XValue = i + 1, YValues = columns.Select(column => column[i]).ToArray() });
        }

        private static double ToDouble(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            return Convert.ToDouble(value, Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class Series : DataPointCustomProperties
    {
        public Series()
        {
        }

        public Series(string name)
        {
            Name = name;
        }

        public DataPointCollection Points { get; } = new DataPointCollection();
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; }
        public string XValueMember { get; set; }
        public ChartValueType XValueType { get; set; }
        public string YValueMembers { get; set; }
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
    }

    public class Title : ChartNamedElement
    {
        public Font Font { get; set; }
        public string Text { get; set; }
    }

    public class TitleCollection : ChartNamedElementCollection<Title>
    {
    }

    public class Annotation : ChartNamedElement
    {
        public Axis AxisX { get; set; }
        public Axis AxisY { get; set; }
        public bool IsSizeAlwaysRelative { get; set; } = true;
        public Color LineColor { get; set; }
        public ChartDashStyle LineDashStyle { get; set; }
        public bool Visible { get; set; } = true;
        public double Width { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Leaves the annotation's drawing order as it is in this stub; in the library, SendToBack
        /// moves the annotation behind the chart's other annotations.
        /// </summary>
        public void SendToBack()
        {
        }
    }

    public class LineAnnotation : Annotation
    {
    }

    public class HorizontalLineAnnotation : LineAnnotation
    {
    }

    public class AnnotationCollection : ChartNamedElementCollection<Annotation>
    {
    }
}
