// Stand-in for ZedGraph, the chart library the form was written against: only the members EvmTestForm
// calls. The control paints its one pane with System.Drawing: the pane's fill, the chart area's fill,
// both axes with their titles and scales, and each curve's points as symbols at their scaled places.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZedGraph
{
    public enum SymbolType { Circle }

    public class PointPairList : List<PointF>
    {
    }

    public class Fill
    {
        private readonly Color m_Color1;
        private readonly Color m_Color2;
        private readonly float m_Angle;

        public Fill(Color color1, Color color2, float angle)
        {
            m_Color1 = color1;
            m_Color2 = color2;
            m_Angle = angle;
        }

        public Fill(Color color) : this(color, color, 0f)
        {
        }

        internal Brush MakeBrush(Rectangle rect)
        {
            return new LinearGradientBrush(rect, m_Color1, m_Color2, m_Angle);
        }
    }

    public class Label
    {
        public string Text { get; set; }
    }

    public class Scale
    {
        public double Min { get; set; }
        public double Max { get; set; }

        internal float Place(double value, float start, float length)
        {
            return start + (float)((value - Min) / (Max - Min)) * length;
        }
    }

    public class Axis
    {
        public readonly Label Title = new Label();
        public readonly Scale Scale = new Scale();
    }

    public class Chart
    {
        public Fill Fill = new Fill(Color.White);
    }

    public class Line
    {
        public bool IsVisible = true;
    }

    public class Border
    {
        public bool IsVisible = true;
    }

    public class Symbol
    {
        public readonly Border Border = new Border();
        public Fill Fill = new Fill(Color.White);
    }

    public class LineItem
    {
        public readonly Line Line = new Line();
        public readonly Symbol Symbol = new Symbol();
        internal readonly PointPairList Points;
        internal readonly Color Color;

        internal LineItem(PointPairList points, Color color)
        {
            Points = points;
            Color = color;
        }

        public void AddPoint(double x, double y)
        {
            Points.Add(new PointF((float)x, (float)y));
        }

        public void Clear()
        {
            Points.Clear();
        }
    }

    public class GraphPane
    {
        private const int SYMBOL_SIZE = 7;
        private const int TICKS = 5;

        public readonly Label Title = new Label();
        public readonly Axis XAxis = new Axis();
        public readonly Axis YAxis = new Axis();
        public readonly Chart Chart = new Chart();
        public Fill Fill = new Fill(Color.White);
        private readonly List<LineItem> m_Curves = new List<LineItem>();

        public LineItem AddCurve(string label, PointPairList points, Color color, SymbolType symbolType)
        {
            LineItem curve = new LineItem(points, color);
            m_Curves.Add(curve);
            return curve;
        }

        internal void Draw(Graphics g, Rectangle rect, Font font)
        {
            using (Brush brush = Fill.MakeBrush(rect))
                g.FillRectangle(brush, rect);
            int top = string.IsNullOrEmpty(Title.Text) ? 20 : 20 + font.Height;
            Rectangle chart = Rectangle.FromLTRB(rect.Left + 30 + 3 * font.Height, rect.Top + top,
                rect.Right - 25, rect.Bottom - 15 - 3 * font.Height);
            if (chart.Width <= 0 || chart.Height <= 0)
                return;
            using (Brush brush = Chart.Fill.MakeBrush(chart))
                g.FillRectangle(brush, chart);
            g.DrawRectangle(Pens.Black, chart);

            StringFormat centred = new StringFormat();
            centred.Alignment = StringAlignment.Center;
            if (!string.IsNullOrEmpty(Title.Text))
                g.DrawString(Title.Text, font, Brushes.Black, (chart.Left + chart.Right) / 2f, rect.Top + 10, centred);
            for (int i = 0; i <= TICKS; i++)
            {
                double x = XAxis.Scale.Min + (XAxis.Scale.Max - XAxis.Scale.Min) * i / TICKS;
                float px = XAxis.Scale.Place(x, chart.Left, chart.Width);
                g.DrawLine(Pens.Black, px, chart.Bottom, px, chart.Bottom + 5);
                g.DrawString(x.ToString("0.##"), font, Brushes.Black, px, chart.Bottom + 7, centred);
                double y = YAxis.Scale.Min + (YAxis.Scale.Max - YAxis.Scale.Min) * i / TICKS;
                float py = YAxis.Scale.Place(y, chart.Bottom, -chart.Height);
                g.DrawLine(Pens.Black, chart.Left - 5, py, chart.Left, py);
                SizeF size = g.MeasureString(y.ToString("0.##"), font);
                g.DrawString(y.ToString("0.##"), font, Brushes.Black, chart.Left - 7 - size.Width, py - size.Height / 2);
            }
            g.DrawString(XAxis.Title.Text, font, Brushes.Black, (chart.Left + chart.Right) / 2f, chart.Bottom + 10 + font.Height, centred);
            GraphicsState state = g.Save();
            g.TranslateTransform(rect.Left + 10, (chart.Top + chart.Bottom) / 2f);
            g.RotateTransform(-90);
            g.DrawString(YAxis.Title.Text, font, Brushes.Black, 0, 0, centred);
            g.Restore(state);

            g.SetClip(chart);
            foreach (LineItem curve in m_Curves)
                DrawCurve(g, curve, chart);
            g.ResetClip();
        }

        private void DrawCurve(Graphics g, LineItem curve, Rectangle chart)
        {
            List<PointF> places = new List<PointF>();
            foreach (PointF point in curve.Points)
                places.Add(new PointF(XAxis.Scale.Place(point.X, chart.Left, chart.Width),
                    YAxis.Scale.Place(point.Y, chart.Bottom, -chart.Height)));
            using (Pen pen = new Pen(curve.Color))
            {
                if (curve.Line.IsVisible && places.Count > 1)
                    g.DrawLines(pen, places.ToArray());
                foreach (PointF place in places)
                {
                    Rectangle symbol = new Rectangle((int)place.X - SYMBOL_SIZE / 2, (int)place.Y - SYMBOL_SIZE / 2, SYMBOL_SIZE, SYMBOL_SIZE);
                    using (Brush brush = curve.Symbol.Fill.MakeBrush(symbol))
                        g.FillEllipse(brush, symbol);
                    if (curve.Symbol.Border.IsVisible)
                        g.DrawEllipse(pen, symbol);
                }
            }
        }
    }

    public class ZedGraphControl : UserControl
    {
        private readonly GraphPane m_GraphPane = new GraphPane();

        public ZedGraphControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public double ScrollGrace { get; set; }
        public double ScrollMaxX { get; set; }
        public double ScrollMaxY { get; set; }
        public double ScrollMaxY2 { get; set; }
        public double ScrollMinX { get; set; }
        public double ScrollMinY { get; set; }
        public double ScrollMinY2 { get; set; }

        public GraphPane GraphPane
        {
            get { return m_GraphPane; }
        }

        public void AxisChange()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            m_GraphPane.Draw(e.Graphics, ClientRectangle, Font);
        }
    }
}
