using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano2dBsplineCurve
    {
        public Ellano2dBsplineCurve(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoBsplineCurve opened()
        {
            return openedCurve();
        }

        public override EllanoBsplineCurve reverse()
        {
            return reversedCurve();
        }

        /// <summary>The same curve with the knot t inserted once; null outside the domain.</summary>
        public Ellano2dBsplineCurve insertKnot(double t)
        {
            return (Ellano2dBsplineCurve)knotInserted(t);
        }

        /// <summary>A B-spline (degree up to 3) through the points; closed gives a periodic curve.</summary>
        public static Ellano2dBsplineCurve Interpolate(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            return (Ellano2dBsplineCurve)EllanoNurbs.Interpolate(points, closed, 2);
        }

        /// <summary>A B-spline within tol of every point, with as few control points as that allows.</summary>
        public static Ellano2dBsplineCurve Approximate(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed, double tolerance)
        {
            return (Ellano2dBsplineCurve)EllanoNurbs.Approximate(points, closed, tolerance, 2);
        }
    }
}
