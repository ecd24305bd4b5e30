using System;

namespace Dramelia
{
    /// <summary>
    /// Axis-aligned 2D box, p0 = min corner, p1 = max corner. A new box is empty: p0 = +∞ and
    /// p1 = -∞, so the first addPoint sets both corners.
    /// </summary>
    public class Ge2dBox
    {
        public Ge2dPoint p0;
        public Ge2dPoint p1;

        public Ge2dBox() { initialize(); }
        /// <summary>
        /// Box spanned by two opposite corners in any order (z is ignored).
        /// </summary>
        public Ge2dBox(ref Ge2dPoint p, ref Ge2dPoint q) { p0 = p.minPoint(ref q); p1 = p.maxPoint(ref q); }
        public Ge2dBox(ref Ge3dPoint p, ref Ge3dPoint q)
        {
            p0 = new Ge2dPoint(Math.Min(p.x, q.x), Math.Min(p.y, q.y));
            p1 = new Ge2dPoint(Math.Max(p.x, q.x), Math.Max(p.y, q.y));
        }

        public static Ge2dBox Origin_corner(ref Ge2dPoint origin, ref Ge2dPoint corner) { return new Ge2dBox(ref origin, ref corner); }
        public static Ge2dBox Origin_extent(ref Ge2dPoint origin, ref Ge2dPoint extent)
        {
            Ge2dPoint corner = origin + extent;
            return new Ge2dBox(ref origin, ref corner);
        }

        public void initialize()
        {
            p0 = new Ge2dPoint(double.PositiveInfinity);
            p1 = new Ge2dPoint(double.NegativeInfinity);
        }
        public void addPoint(ref Ge2dPoint p) { p0 = p0.minPoint(ref p); p1 = p1.maxPoint(ref p); }
        public void addPoint(ref Ge3dPoint p) { Ge2dPoint q = new Ge2dPoint(p.x, p.y); addPoint(ref q); }
        public Ge2dPoint center() { return new Ge2dPoint((p0.x + p1.x) / 2, (p0.y + p1.y) / 2); }
        public double width() { return p1.x - p0.x; }

        // Touching allows a gap up to Tolerance2.Tol, so rounding noise does not part touching boxes.
        public bool containsOrTouches(ref Ge2dPoint p) { double t = Tolerance2.Tol; return p0.x - t <= p.x && p.x <= p1.x + t && p0.y - t <= p.y && p.y <= p1.y + t; }
        public bool containsOrTouches(Ge2dBox b) { return containsOrTouches(ref b.p0) && containsOrTouches(ref b.p1); }
        public bool intersectsOrTouches(Ge2dBox b) { double t = Tolerance2.Tol; return p0.x <= b.p1.x + t && b.p0.x <= p1.x + t && p0.y <= b.p1.y + t && b.p0.y <= p1.y + t; }
    }
}
