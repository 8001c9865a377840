// Stand-in for the Dundas chart control (Dundas.Charting.WinControl), which is commercial and not
// served here. It has only the types and members that the reporting part (010) uses and keeps
// what the code sets. SaveAsImage draws the chart simply with System.Drawing from the series'
// points: the title, then one bar, line point or pie slice per point, by each series' chart type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace Dundas.Charting.WinControl
{
    public enum AxisType { Primary, Secondary }
    public enum BorderSkinStyle { None, Emboss }
    public enum ChartColorPalette { Berries, BrightPastel }
    public enum ChartDashStyle { Solid, Dot }
    public enum ChartImageFormat { Jpeg, Png }
    public enum GradientType { None, TopBottom }
    public enum LegendDocking { Bottom }
    public enum LightStyle { None, Realistic }
    public enum SeriesChartType { Column, StackedColumn, Line, Area, StackedArea, Pie }

    public class LabelStyle
    {
        public bool Enabled = true;
        public Font Font;
        public string Format;
    }

    public class Axis
    {
        public LabelStyle LabelStyle = new LabelStyle();
        public Color LineColor = Color.Black;
        public bool Margin = true;
        public double Maximum = double.NaN;
        public string Title;
        public Font TitleFont;
    }

    public class BorderSkinAttributes
    {
        public Color PageColor;
        public BorderSkinStyle SkinStyle;
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D;
        public LightStyle Light;
        public int WallWidth, XAngle, YAngle;
    }

    public class ChartArea
    {
        public Axis AxisX = new Axis(), AxisY = new Axis(), AxisY2 = new Axis();
        public ChartArea3DStyle Area3DStyle = new ChartArea3DStyle();
        public Color BorderColor;
        public string Name;
        public int ShadowOffset;
    }

    public class Legend
    {
        public StringAlignment Alignment;
        public LegendDocking Docking;
        public Font Font;
        public string Name;
    }

    public class Title
    {
        public Font Font;
        public string Name;
        public string Text;
    }

    public class DataPoint
    {
        public object XValue;
        public double[] YValues;
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(object xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
            return Count - 1;
        }

        /// <summary>The point with the largest first Y value ("Y1"), or null when there is none.</summary>
        public DataPoint FindMaxValue(string valueName)
        {
            // valueName is ignored here, whereas Dundas searches the Y value that it names.
            return this.OrderByDescending(p => p.YValues[0]).FirstOrDefault();
        }
    }

    public class Series
    {
        private readonly Dictionary<string, string> customAttributes = new Dictionary<string, string>();

        public Color BorderColor;
        public ChartDashStyle BorderStyle;
        public int BorderWidth = 1;
        public string ChartType;
        public string LabelFormat;
        public string LegendText;
        public string Name;
        public DataPointCollection Points = new DataPointCollection();
        public int ShadowOffset;
        public bool ShowLabelAsValue;
        public SeriesChartType Type;
        public AxisType YAxisType;

        public string this[string customAttribute]
        {
            get { string v; return customAttributes.TryGetValue(customAttribute, out v) ? v : null; }
            set { customAttributes[customAttribute] = value; }
        }
    }

    /// <summary>A collection whose items are also found by name.</summary>
    public class NamedCollection<T> : Collection<T>
    {
        private readonly Func<T, string> name;

        public NamedCollection(Func<T, string> name) { this.name = name; }

        public T this[string itemName] { get { return this.First(i => name(i) == itemName); } }
    }

    public class ChartAreaCollection : NamedCollection<ChartArea> { public ChartAreaCollection() : base(a => a.Name) { } }
    public class LegendCollection : NamedCollection<Legend> { public LegendCollection() : base(l => l.Name) { } }
    public class SeriesCollection : NamedCollection<Series> { public SeriesCollection() : base(s => s.Name) { } }
    public class TitleCollection : NamedCollection<Title> { public TitleCollection() : base(t => t.Name) { } }

    public class Chart : Control
    {
        public GradientType BackGradientType;
        public Color BorderColor, BorderLineColor;
        public ChartDashStyle BorderLineStyle;
        public int BorderLineWidth;
        public BorderSkinAttributes BorderSkin = new BorderSkinAttributes();
        public ChartAreaCollection ChartAreas = new ChartAreaCollection();
        public LegendCollection Legends = new LegendCollection();
        public ChartColorPalette Palette;
        public SeriesCollection Series = new SeriesCollection();
        public TitleCollection Titles = new TitleCollection();

        /// <summary>
        /// Series and pie slices take these fixed colors in turn. Palette is stored but ignored,
        /// unlike Dundas, which colors by the chosen palette.
        /// </summary>
        private static readonly Color[] colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Teal };

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>
        /// Only titles and series are drawn. Chart areas, legends, axis labels, borders, shadows
        /// and 3D settings are kept but not rendered, unlike Dundas.
        /// </summary>
        public void SaveAsImage(string imageFileName, ChartImageFormat format)
        {
            using (Bitmap image = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
            {
                using (Graphics g = Graphics.FromImage(image))
                    Draw(g, new Rectangle(0, 0, image.Width, image.Height));
                image.Save(imageFileName, format == ChartImageFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, ClientRectangle);
        }

        private void Draw(Graphics g, Rectangle bounds)
        {
            g.Clear(BackColor);
            int top = bounds.Top + 10;
            foreach (Title t in Titles)
            {
                g.DrawString(t.Text, t.Font ?? Font, Brushes.Black, bounds.Left + 10, top);
                top += 30;
            }
            Rectangle plot = Rectangle.FromLTRB(bounds.Left + 40, top, bounds.Right - 20, bounds.Bottom - 30);
            if (plot.Width <= 0 || plot.Height <= 0)
                return;

            // Every series shares one scale taken from the largest absolute first Y value, so
            // YAxisType, AxisY2 and Axis.Maximum have no effect here, unlike Dundas, which scales
            // each axis.
            double max = Series.SelectMany(s => s.Points).Select(p => Math.Abs(p.YValues[0])).DefaultIfEmpty(0).Max();
            if (max == 0)
                max = 1;
            int seriesIndex = 0;
            foreach (Series s in Series)
            {
                Color color = colors[seriesIndex % colors.Length];
                int n = s.Points.Count;
                if (s.Type == SeriesChartType.Pie)
                {
                    double sum = s.Points.Sum(p => Math.Abs(p.YValues[0]));
                    float start = 0;
                    for (int i = 0; i < n && sum > 0; i++)
                    {
                        float sweep = (float)(360 * Math.Abs(s.Points[i].YValues[0]) / sum);
                        using (Brush b = new SolidBrush(colors[i % colors.Length]))
                            g.FillPie(b, plot.Left, plot.Top, Math.Min(plot.Width, plot.Height), Math.Min(plot.Width, plot.Height), start, sweep);
                        start += sweep;
                    }
                }
                else if (s.Type == SeriesChartType.Line || s.ChartType == "Line")
                {
                    PointF[] line = s.Points.Select((p, i) => new PointF(plot.Left + plot.Width * (i + 0.5f) / n, (float)(plot.Bottom - plot.Height * p.YValues[0] / max))).ToArray();
                    using (Pen pen = new Pen(color, s.BorderWidth))
                        if (line.Length > 1)
                            g.DrawLines(pen, line);
                }
                else
                {
                    // StackedColumn, Area and StackedArea fall into this branch and come out as
                    // side-by-side columns, not as the stacked or filled shapes Dundas draws.
                    float width = plot.Width / (float)Math.Max(n, 1) / Math.Max(Series.Count, 1);
                    using (Brush b = new SolidBrush(color))
                        for (int i = 0; i < n; i++)
                        {
                            // Negative values are drawn as upward bars of their absolute height,
                            // whereas Dundas draws them below the zero line.
                            float height = (float)(plot.Height * Math.Abs(s.Points[i].YValues[0]) / max);
                            g.FillRectangle(b, plot.Left + plot.Width * i / (float)n + width * seriesIndex, plot.Bottom - height, width, height);
                        }
                }
                seriesIndex++;
            }
            g.DrawRectangle(Pens.Black, plot);
        }
    }
}
