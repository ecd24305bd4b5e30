/*
 * Builds trimmed curves, among them the circular arc through three points. The circle's centre
 * comes from the two chords from p0, its frame's x axis points at p0, and the arc runs from angle
 * 0 to p2's angle about the normal n = a×b.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dTrimmedCurve
    {
        public Ellano3dTrimmedCurve(IntPtr p)
        {
            fromGhl(p);
        }

        /// <summary>The arc from p0 through p1 to p2; null when the points are collinear.</summary>
        public static Ellano3dTrimmedCurve FromArc3p(Ellano3dPoint p0, Ellano3dPoint p1, Ellano3dPoint p2)
        {
            Ellano3dPoint a = p1 - p0, b = p2 - p0;
            Ellano3dPoint n = a.crossProduct(b);
            double n2 = n.dotProduct(n);
            // Points count as collinear when the squared cross product is tiny next to the longer
            // squared chord, squared. With chords of length 1, n2 must exceed 1e-24.
            if (n2 <= 1e-24 * Math.Max(a.dotProduct(a), b.dotProduct(b)) * Math.Max(a.dotProduct(a), b.dotProduct(b)) || n2 == 0.0)
                return null;
            // Circumcentre offset from p0. For p0=(0,0,0), p1=(2,0,0) and p2=(0,2,0): n=(0,0,4),
            // the sum is (32,32,0) and 2|n|²=32, giving (1,1,0).
            Ellano3dPoint off = (n.crossProduct(a) * b.dotProduct(b) + b.crossProduct(n) * a.dotProduct(a)) * (1.0 / (2 * n2));
            Ellano3dPoint o = p0 + off;
            Ellano3dPoint r = p0 - o;
            Ellano3dCircle c = new Ellano3dCircle(o, n.unitVector(), r.unitVector(), r.length());
            Ellano3dPoint q = c.position.localOf(p2);
            // With the normal a×b, going counter-clockwise from p0 meets p1 before p2. Turn maps
            // p2's angle into 0..2π, so the increase is positive.
            return StartIncrease(c, 0.0, Turn(Math.Atan2(q.y, q.x)));
        }

        static double Turn(double a)
        {
            // % keeps the sign of a, so a negative angle is lifted by one turn; for example, -π/2
            // gives 3π/2.
            a %= 2 * Math.PI;
            return a < 0.0 ? a + 2 * Math.PI : a;
        }
    }
}
