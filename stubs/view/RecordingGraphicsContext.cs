// Stand-in for the GDI device context behind GbGraphicsContext: gdi32 cannot draw here, so this
// context takes over the virtual display* members and records each primitive in window pixels
// (with its pen, brush or text) instead of drawing it. Clipping, projection, picking and the
// drawing order all stay in GbGraphicsContext and the objects. Text is measured with a fixed
// cell of 8 by 16 pixels per character and line (there are no font metrics without GDI).
using System.Collections.Generic;
using System.Drawing;

namespace Dramelia
{
    public class RecordingGraphicsContext : GbGraphicsContext
    {
        public class Primitive
        {
            public string Kind;
            public GraphicsPen Pen;
            public GbBrush Brush;
            public Point[] Points;
            public int Style;
            public int Size;
            public string Text;
            public override string ToString()
            {
                return Kind + (Points == null ? "" : " " + string.Join(" ", System.Array.ConvertAll(Points, p => p.X + "," + p.Y))) + (Text == null ? "" : " \"" + Text + "\"");
            }
        }

        public readonly List<Primitive> Primitives = new List<Primitive>();

        public RecordingGraphicsContext(GbView view) : base(view) { }

        private void add(string kind, GraphicsPen pen, GbBrush brush, int style, int size, params Point[] points)
        {
            Primitives.Add(new Primitive { Kind = kind, Pen = pen, Brush = brush, Style = style, Size = size, Points = points });
        }

        public override void displayLine(GraphicsPen pen, Point p1, Point p2)
        {
            if (isPicking) { applyPickingBuffer(); return; }
            if (pen != null) add("Line", pen, null, 0, 0, p1, p2);
        }

        public override void displayRectangle(GraphicsPen pen, GbBrush brush, Point p1, Point p2)
        {
            add("Rectangle", pen, brush, 0, 0, p1, p2);
        }

        public override void displayEllipse(GraphicsPen pen, GbBrush brush, Point point, int size)
        {
            add("Ellipse", pen, brush, 0, size, point);
        }

        public override bool displayHandle(GraphicsPen pen, GbBrush brush, Ge3dPoint pt, int size, int flag)
        {
            if (!projection.clipPoint(ref pt)) return false;
            projection.viewportTransform(ref pt);
            add("Handle", pen, brush, flag, size, new Point((int)pt.x, (int)pt.y));
            return true;
        }

        public override void displayArc(GraphicsPen pen, GbBrush brush, Point start, Point end, Point min, Point max, int style)
        {
            if (isPicking) { applyPickingBuffer(); return; }
            add("Arc", pen, brush, style, 0, start, end, min, max);
        }

        public override void displayMarker(GraphicsPen pen, GbBrush brush, Point p, int style, int size)
        {
            if (isPicking) return;
            add("Marker", pen, brush, style, size, p);
        }

        public override void displayPolygon(GraphicsPen pen, GbBrush brush, Point[] points)
        {
            if (isPicking) { applyPickingBuffer(); return; }
            add("Polygon", pen, brush, 0, 0, points);
        }

        public override void displayText(string text, Ge3dMatrix mat, GbFont font, Color color, byte alignment)
        {
            if (isPicking || string.IsNullOrEmpty(text)) return;
            Primitives.Add(new Primitive { Kind = "Text", Text = text, Style = alignment, Points = new[] { new Point((int)mat.t.x, (int)mat.t.y) } });
        }

        public override Size getStringSize(string text, double charSpacing, double lineSpacing)
        {
            if (string.IsNullOrEmpty(text)) return new Size(0, 0);
            string[] lines = text.Split('\n');
            int width = 0;
            foreach (string line in lines)
                width = System.Math.Max(width, line.Length * 8 + (int)(charSpacing * System.Math.Max(0, line.Length - 1)));
            return new Size(width, (int)(16 + 16 * (lines.Length - 1) * lineSpacing / 100.0));
        }

    }
}
