/*
 * Lets a 3D Bezier curve be built from a native kernel pointer.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBezierCurve
    {
        public Ellano3dBezierCurve(IntPtr p)
        {
            fromGhl(p);
        }
    }
}
