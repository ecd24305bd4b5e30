/*
 * Lets a 2D rational Bezier curve be built from a native kernel pointer.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano2dRationalBezierCurve
    {
        public Ellano2dRationalBezierCurve(IntPtr p)
        {
            fromGhl(p);
        }
    }
}
