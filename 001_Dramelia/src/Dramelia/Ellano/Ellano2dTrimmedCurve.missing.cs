/*
 * Builds 2D trimmed curves from native pointers and from three points on an arc. FromArc3p takes
 * the circumcircle, measures each point's angle about its center and trims the circle from p0 in
 * whichever turning direction passes through p1 before reaching p2.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano2dTrimmedCurve
    {
        public Ellano2dTrimmedCurve(IntPtr p)
        {
            fromGhl(p);
        }

        /// <summary>The arc from p0 through p1 to p2; null when the points are collinear.</summary>
        public static Ellano2dTrimmedCurve FromArc3p(Ellano2dPoint p0, Ellano2dPoint p1, Ellano2dPoint p2)
        {
            Ellano2dCircle c = Ellano2dCircle.FromPoints(p0, p1, p2);
            if (c == null)
                return null;
            Ellano2dPoint o = c.position.location;
            double a0 = Math.Atan2(p0.y - o.y, p0.x - o.x), a1 = Math.Atan2(p1.y - o.y, p1.x - o.x), a2 = Math.Atan2(p2.y - o.y, p2.x - o.x);
            double d1 = Turn(a1 - a0), d2 = Turn(a2 - a0);
            // If p1 comes before p2 going counter-clockwise from p0, the arc sweeps +d2; otherwise
            // it goes clockwise by d2 − 2π. For p0 at 0°, p1 at 90° and p2 at 180°, the sweep is
            // +π.
            return StartIncrease(c, a0, d1 < d2 ? d2 : d2 - 2 * Math.PI);
        }

        static double Turn(double a)
        {
            // C# % keeps the dividend's sign, so negative angles are lifted into [0, 2π).
            a %= 2 * Math.PI;
            return a < 0.0 ? a + 2 * Math.PI : a;
        }
    }
}
