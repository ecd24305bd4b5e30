using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBsplineCurve
    {
        public Ellano3dBsplineCurve(IntPtr p)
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
        public Ellano3dBsplineCurve insertKnot(double t)
        {
            return (Ellano3dBsplineCurve)knotInserted(t);
        }

        /// <summary>A B-spline (degree up to 3) through the points; closed gives a periodic curve.</summary>
        public static Ellano3dBsplineCurve Interpolate(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            return (Ellano3dBsplineCurve)EllanoNurbs.Interpolate(points, closed, 3);
        }

        /// <summary>A B-spline within tol of every point, with as few control points as that allows.</summary>
        public static Ellano3dBsplineCurve Approximate(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed, double tolerance)
        {
            return (Ellano3dBsplineCurve)EllanoNurbs.Approximate(points, closed, tolerance, 3);
        }
    }
}
