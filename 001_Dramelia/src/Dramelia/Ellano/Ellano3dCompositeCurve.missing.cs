/*
 * Lets a 3D composite curve be built from a native kernel pointer.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dCompositeCurve
    {
        public Ellano3dCompositeCurve(IntPtr p)
        {
            fromGhl(p);
        }
    }
}
