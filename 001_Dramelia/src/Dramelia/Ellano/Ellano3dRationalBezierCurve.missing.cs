/*
 * Builds a 3D rational Bezier curve from a native handle.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRationalBezierCurve
    {
        public Ellano3dRationalBezierCurve(IntPtr p)
        {
            fromGhl(p);
        }
    }
}
