using System;

namespace Dramelia
{
    /// <summary>
    /// Axis-aligned 3D box, p0 = min corner, p1 = max corner. A new box is empty: p0 = +∞ and
    /// p1 = -∞, so the first addPoint sets both corners and isInfinity() tells an empty box.
    /// </summary>
    public class Ge3dBox
    {
        public Ge3dPoint p0;
        public Ge3dPoint p1;

        public Ge3dBox() { initialize(); }
        /// <summary>
        /// Box spanned by two opposite corners in any order.
        /// </summary>
        public Ge3dBox(ref Ge3dPoint p, ref Ge3dPoint q) { p0 = p.minPoint(ref q); p1 = p.maxPoint(ref q); }

        public static Ge3dBox Origin_corner(ref Ge3dPoint origin, ref Ge3dPoint corner) { return new Ge3dBox(ref origin, ref corner); }

        public void initialize()
        {
            p0 = new Ge3dPoint(double.PositiveInfinity);
            p1 = new Ge3dPoint(double.NegativeInfinity);
        }
        public void addPoint(ref Ge3dPoint p) { p0 = p0.minPoint(ref p); p1 = p1.maxPoint(ref p); }
        /// <summary>
        /// True for an empty box (nothing added) or one with an infinite corner.
        /// </summary>
        public bool isInfinity() { return p0.isInfinity() || p1.isInfinity(); }

        public Ge3dPoint origin() { return p0; }
        public Ge3dPoint corner() { return p1; }
        public Ge3dPoint center() { return new Ge3dPoint((p0.x + p1.x) / 2, (p0.y + p1.y) / 2, (p0.z + p1.z) / 2); }
        public double width() { return p1.x - p0.x; }
        public double height() { return p1.y - p0.y; }

        // Touching allows a gap up to Tolerance2.Tol, so rounding noise does not part touching boxes.
        public bool containsOrTouches(ref Ge3dPoint p)
        {
            double t = Tolerance2.Tol;
            return p0.x - t <= p.x && p.x <= p1.x + t && p0.y - t <= p.y && p.y <= p1.y + t && p0.z - t <= p.z && p.z <= p1.z + t;
        }
        public bool intersectsOrTouches(Ge3dBox b)
        {
            double t = Tolerance2.Tol;
            return p0.x <= b.p1.x + t && b.p0.x <= p1.x + t && p0.y <= b.p1.y + t && b.p0.y <= p1.y + t && p0.z <= b.p1.z + t && b.p0.z <= p1.z + t;
        }
    }
}
