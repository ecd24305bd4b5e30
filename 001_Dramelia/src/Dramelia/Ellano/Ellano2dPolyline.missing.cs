/*
 * Builds a 2D polyline from a native pointer, and reverses one into a new polyline with its points
 * reversed and the same closed flag.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano2dPolyline
    {
        public Ellano2dPolyline(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoPolyline reverse()
        {
            return new Ellano2dPolyline(reversedPoints(), m_closed);
        }
    }
}
