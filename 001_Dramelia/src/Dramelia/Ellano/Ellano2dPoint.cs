/*
 * A 2D point or vector with public x and y fields, seen through the EllanoPoint interface with Z
 * fixed at 0. Besides native construction and cloning, it supplies the small vector algebra used
 * by the other 2D classes: component-wise operators, length and normalisation, planar distance,
 * signed triangle area and a tolerance test. The operators return new objects and leave their
 * operands unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>A 2D kernel point or vector.</summary>
    public class Ellano2dPoint : EllanoPoint
    {
        public double x;
        public double y;

        public Ellano2dPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public Ellano2dPoint(Ge2dPoint p)
        {
            x = p.x;
            y = p.y;
        }

        public Ellano2dPoint()
        {
        }

        public Ellano2dPoint(IntPtr p)
        {
            fromGhl(p);
        }

        public new Ellano2dPoint Duplicate()
        {
            return (Ellano2dPoint)Clone();
        }

        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dPoint(p);
        }

        /// <summary>
        /// Static counterparts of dimension and nameInGeometryType, hiding the base statics so they
        /// can be called without an instance.
        /// </summary>
        public static new int Dimension()
        {
            return 2;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.GhlPoint2dType;
        }

        public override int dimension()
        {
            return 2;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.GhlPoint2dType;
        }

        public override double X { get { return x; } }

        public override double Y { get { return y; } }

        public override double Z { get { return 0.0; } }

        public static Ellano2dPoint operator -(Ellano2dPoint a, Ellano2dPoint b)
        {
            return new Ellano2dPoint(a.x - b.x, a.y - b.y);
        }

        public static Ellano2dPoint operator +(Ellano2dPoint a, Ellano2dPoint b)
        {
            return new Ellano2dPoint(a.x + b.x, a.y + b.y);
        }

        public static Ellano2dPoint operator *(Ellano2dPoint a, double d)
        {
            return new Ellano2dPoint(a.x * d, a.y * d);
        }

        public double length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        public Ellano2dPoint unitVector()
        {
            double l = length();
            // A zero vector has no direction, so it comes back as a new zero point rather than
            // being divided by zero.
            return l > 0.0 ? new Ellano2dPoint(x / l, y / l) : new Ellano2dPoint(x, y);
        }

        public double distanceFrom(EllanoPoint p)
        {
            // Reads p through X and Y only, so a 3D point's Z is ignored: from (0, 0) to (3, 4,
            // 12) is 5.
            double dx = x - p.X, dy = y - p.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Signed area of the triangle (this, p1, p2): positive when counter-clockwise.</summary>
        public double areaOfTriangle_with(Ellano2dPoint p1, Ellano2dPoint p2)
        {
            // Half the cross product of p1 − this and p2 − this: (0, 0), (1, 0), (0, 1) gives
            // +0.5, and swapping p1 and p2 gives −0.5.
            return 0.5 * ((p1.x - x) * (p2.y - y) - (p2.x - x) * (p1.y - y));
        }

        /// <summary>True when the points coincide within the kernel tolerance.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isOn(Ellano2dPoint p)
        {
            // Uses ≤, so points exactly the tolerance apart count as coinciding.
            return distanceFrom(p) <= EllanoSystem.Tolerance;
        }

        public void set(EllanoPoint p)
        {
            // Copies only X and Y; any Z of p is dropped.
            x = p.X;
            y = p.Y;
        }
    }
}
