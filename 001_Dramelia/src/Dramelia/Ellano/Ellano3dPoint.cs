/*
 * Holds a 3D point or vector as three public doubles and provides the vector arithmetic used
 * across the kernel: sums, differences, scaling, dot and cross products, length, unit vectors and
 * distances. The X, Y and Z overrides expose the fields through the base EllanoPoint, so
 * distanceFrom and set accept any EllanoPoint. Static and instance members report dimension 3 and
 * the 3D point geometry type, and FromGhl builds an instance from a native handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>
    /// A 3D kernel point or vector. The conversions from and to Ge3dPoint are declared on Ge3dPoint.
    /// </summary>
    public class Ellano3dPoint : EllanoPoint
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// All coordinates start at zero, the default for double fields.
        /// </summary>
        public Ellano3dPoint()
        {
        }

        public Ellano3dPoint(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Ellano3dPoint(Ge3dPoint p)
        {
            x = p.x;
            y = p.y;
            z = p.z;
        }

        public Ellano3dPoint(IntPtr p)
        {
            fromGhl(p);
        }

        /// <summary>
        /// Narrows the result of Clone to this type.
        /// </summary>
        public new Ellano3dPoint Duplicate()
        {
            return (Ellano3dPoint)Clone();
        }

        /// <summary>
        /// Hides the base factory so that a lookup through this type builds a 3D point.
        /// </summary>
        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dPoint(p);
        }

        public static new int Dimension()
        {
            return 3;
        }

        public static new GhlType NameInGeometryType()
        {
            return GhlType.GhlPoint3dType;
        }

        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.GhlPoint3dType;
        }

        public override double X { get { return x; } }

        public override double Y { get { return y; } }

        public override double Z { get { return z; } }

        public static Ellano3dPoint operator -(Ellano3dPoint a, Ellano3dPoint b)
        {
            return new Ellano3dPoint(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Ellano3dPoint operator +(Ellano3dPoint a, Ellano3dPoint b)
        {
            return new Ellano3dPoint(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Ellano3dPoint operator *(Ellano3dPoint a, double d)
        {
            return new Ellano3dPoint(a.x * d, a.y * d, a.z * d);
        }

        public double length()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public double dotProduct(Ellano3dPoint p)
        {
            return x * p.x + y * p.y + z * p.z;
        }

        public Ellano3dPoint crossProduct(Ellano3dPoint p)
        {
            // The product is right-handed: (1,0,0) × (0,1,0) = (0,0,1).
            return new Ellano3dPoint(y * p.z - z * p.y, z * p.x - x * p.z, x * p.y - y * p.x);
        }

        public Ellano3dPoint unitVector()
        {
            double l = length();
            // A zero vector comes back as a copy of itself instead of being divided by zero;
            // (3,4,0) gives (0.6,0.8,0).
            return l > 0.0 ? new Ellano3dPoint(x / l, y / l, z / l) : new Ellano3dPoint(x, y, z);
        }

        public double distanceFrom(EllanoPoint p)
        {
            double dx = x - p.X, dy = y - p.Y, dz = z - p.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>True when the points coincide within the kernel tolerance.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isOn(Ellano3dPoint p)
        {
            // Points are compared by Euclidean distance against the shared tolerance, so the test
            // is symmetric but not transitive.
            return distanceFrom(p) <= EllanoSystem.Tolerance;
        }

        /// <summary>
        /// Copies the coordinates of any EllanoPoint through its X, Y and Z.
        /// </summary>
        public void set(EllanoPoint p)
        {
            x = p.X;
            y = p.Y;
            z = p.Z;
        }
    }
}
