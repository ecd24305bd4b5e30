/*
 * A point on the real line, stored as one coordinate x and seen through the three-axis EllanoPoint
 * interface, with Y and Z fixed at 0. It reports dimension 1 and the 1D point kernel type, and
 * FromGhl wraps a native pointer by reading it through fromGhl into a new instance.
 */
using System;

namespace Dramelia.Ellano
{
    /// <summary>A kernel parameter value (a point on the real line).</summary>
    public class Ellano1dPoint : EllanoPoint
    {
        public double x;

        public Ellano1dPoint(double x)
        {
            this.x = x;
        }

        protected Ellano1dPoint()
        {
        }

        public Ellano1dPoint(IntPtr p)
        {
            fromGhl(p);
        }

        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano1dPoint(p);
        }

        public override int dimension()
        {
            return 1;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.GhlPoint1dType;
        }

        public override double X { get { return x; } }

        public override double Y { get { return 0.0; } }

        public override double Z { get { return 0.0; } }
    }
}
