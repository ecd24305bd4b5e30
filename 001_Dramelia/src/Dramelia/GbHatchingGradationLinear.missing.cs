using System;
using System.Collections.Generic;
using System.Drawing;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class GbHatchingGradationLinear
    {
        /// <summary>
        /// Colour of the linear gradation at a point: color1 at the position origin, color2 at
        /// point2, blended by the point's place along that axis and held at the ends beyond it.
        /// Example: origin (0,0,0), point2 (10,0,0), black to white: (5,3,0) gives mid grey.
        /// </summary>
        public Color colorAt(Ge3dPoint p)
        {
            Ge3dPoint start = m_position != null ? m_position.t : Ge3dPoint.Zero;
            Ge3dPoint axis = m_point2 - start;
            double len2 = axis.dotProduct(ref axis);
            double t = 0.0;
            if (len2 > 1e-12)
            {
                Ge3dPoint d = p - start;
                t = Math.Max(0.0, Math.Min(1.0, d.dotProduct(ref axis) / len2));
            }
            return Blend(t);
        }

        private Color Blend(double t)
        {
            Func<int, int, int> mix = (a, b) => (int)Math.Round(a + (b - a) * t);
            return Color.FromArgb(mix(m_color1.A, m_color2.A), mix(m_color1.R, m_color2.R), mix(m_color1.G, m_color2.G), mix(m_color1.B, m_color2.B));
        }

        /// <summary>
        /// The gradation fill of a closed outline as count bands across the gradient axis, each
        /// clipped to the outline and coloured at its middle, in world space.
        /// </summary>
        public List<KeyValuePair<Ge3dPolyline, Color>> gradationBands(Ge3dCurve outline, int count)
        {
            List<KeyValuePair<Ge3dPolyline, Color>> result = new List<KeyValuePair<Ge3dPolyline, Color>>();
            if (outline == null || count < 1) return result;
            Ge3dPoint start = m_position != null ? m_position.t : Ge3dPoint.Zero;
            Ge3dPoint u = m_point2 - start;
            if (u.isZero()) u = m_position != null ? m_position.u : Ge3dPoint.UnitX;
            u.normalize();
            Ge3dPoint w = m_position != null ? m_position.w : Ge3dPoint.UnitZ;
            Ge3dPoint v = Ge3dPoint.CrossProduct(ref w, ref u);
            Ge3dMatrix frame = Ge3dMatrix.FromVector(ref start, ref u, ref v);
            Ge3dMatrix inv = frame.invertedCopy();

            Ge3dPoint[] pts = outline.asLineSegments();
            if (pts == null || pts.Length < 3) return result;
            Ge2dPoint[] p2 = new Ge2dPoint[pts.Length];
            for (int i = 0; i < pts.Length; i++) { Ge3dPoint q = pts[i]; inv.applyToPoint(ref q); p2[i] = new Ge2dPoint(q.x, q.y); }
            Ge2dPolyline poly = new Ge2dPolyline(p2, true);
            Ge2dBox box = new Ge2dBox();
            poly.boundingBox(box);
            double step = (box.p1.x - box.p0.x) / count;
            if (step <= 1e-12) return result;
            for (int k = 0; k < count; k++)
            {
                double x0 = box.p0.x + step * k, x1 = x0 + step;
                Ge2dPolyline band = new Ge2dPolyline(new Ge2dPoint[] {
                    new Ge2dPoint(x0, box.p0.y - 1), new Ge2dPoint(x1, box.p0.y - 1),
                    new Ge2dPoint(x1, box.p1.y + 1), new Ge2dPoint(x0, box.p1.y + 1) }, true);
                int r = 0;
                List<Ge2dPolyline> parts = Ge2dSetOperation.Inter(poly, band, ref r);
                if (parts == null) continue;
                Ge3dPoint mid = new Ge3dPoint((x0 + x1) * 0.5, 0, 0);
                frame.applyToPoint(ref mid);
                Color c = colorAt(mid);
                foreach (Ge2dPolyline part in parts)
                {
                    Ge3dPolyline ring = new Ge3dPolyline(part);
                    ring.transformBy(frame);
                    result.Add(new KeyValuePair<Ge3dPolyline, Color>(ring, c));
                }
            }
            return result;
        }
    }
}
