/*
 * Lets a 2D Bezier curve be built by reading a native kernel pointer.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano2dBezierCurve
    {
        public Ellano2dBezierCurve(IntPtr p)
        {
            fromGhl(p);
        }
    }
}
