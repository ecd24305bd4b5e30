/*
 * Connects a 2D rational B-spline to the shared B-spline helpers: construction from a native
 * pointer, opened and reversed forms, and knot insertion, each narrowed to the 2D rational types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano2dRationalBsplineCurve
    {
        public Ellano2dRationalBsplineCurve(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoRationalBsplineCurve opened()
        {
            return openedCurve();
        }

        public override EllanoRationalBsplineCurve reverse()
        {
            return reversedCurve();
        }

        /// <summary>The same curve with the knot t inserted once; null outside the domain.</summary>
        public Ellano2dRationalBsplineCurve insertKnot(double t)
        {
            // A null result from knotInserted passes through the cast as null.
            return (Ellano2dRationalBsplineCurve)knotInserted(t);
        }
    }
}
