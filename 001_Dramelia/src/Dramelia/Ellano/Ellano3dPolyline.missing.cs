/*
 * Builds a 3D polyline from a native handle, and reverses it into a new polyline that keeps the
 * closed flag.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dPolyline
    {
        public Ellano3dPolyline(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoPolyline reverse()
        {
            return new Ellano3dPolyline(reversedPoints(), m_closed);
        }
    }
}
