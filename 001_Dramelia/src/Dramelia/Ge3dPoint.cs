/*
 * A value type of three doubles that serves as both a point and a vector. The in-place methods
 * (add, sub, mul, normalize and so on) mutate the struct. The operators work on by-value copies by
 * calling those methods, so their operands stay unchanged. Equality is a per-axis test within
 * Tolerance2.Tol, while the unit-length helpers use a fixed 1e-06. Two binary formats exist:
 * writeTo/readFrom adds a version header and stores floats or doubles according to system flag 17.
 * The speed pair stores three plain doubles.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// 3D twin of Ge2dPoint: a value type used both as a point and as a vector.
    /// </summary>
    public struct Ge3dPoint : IEquatable<Ge3dPoint>, IGeGeometry, IArchivable, I3dPoint
    {
        /// <summary>
        /// The fields are public and mutable; the X, Y, Z properties read and write them directly.
        /// </summary>
        public double x;
        public double y;
        public double z;
        // Plain static fields (not readonly), because callers pass them by ref.
        public static Ge3dPoint Zero = new Ge3dPoint(0, 0, 0);
        public static Ge3dPoint Unity = new Ge3dPoint(1, 1, 1);
        public static Ge3dPoint UnitX = new Ge3dPoint(1, 0, 0);
        public static Ge3dPoint UnitY = new Ge3dPoint(0, 1, 0);
        public static Ge3dPoint UnitZ = new Ge3dPoint(0, 0, 1);

        public Ge3dPoint(double vx, double vy, double vz) { x = vx; y = vy; z = vz; }
        public Ge3dPoint(double v) { x = v; y = v; z = v; }
        /// <summary>
        /// z is set to 0, so the 2D point lies in the z = 0 plane.
        /// </summary>
        public Ge3dPoint(ref Ge2dPoint o) { x = o.x; y = o.y; z = 0; }
        public Ge3dPoint(EllanoPoint o) { x = o.X; y = o.Y; z = o.Z; }

        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public double Z { get { return z; } set { z = value; } }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isGeometry() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean is2d() { return false; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean is3d() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isPoint() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isCurve() { return false; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isSurface() { return false; }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isTopology() { return false; }

        /// <summary>
        /// The fixed 1e-06 bound applies on each axis and does not follow Tolerance2.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isZero() { return Math.Abs(x) < 1e-06 && Math.Abs(y) < 1e-06 && Math.Abs(z) < 1e-06; }

        /// <summary>
        /// Opposite directions also count as parallel (absolute dot product), as in Ge2dPoint.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isParallel(ref Ge3dPoint v)
        {
            // Unit vectors are compared, so lengths don't matter: (2,0,0) and (-5,0,0) give a dot
            // of -1, whose absolute value is 1, so they are parallel. A vector of length ≤ 1e-06
            // is not rescaled, so its dot product stays near 0.
            Ge3dPoint vt = unitVector(), vp = v.unitVector();
            return Math.Abs(Math.Abs(vt.dotProduct(ref vp)) - 1.0) <= Tolerance2.CTol;
        }
        /// <summary>
        /// True when the two vectors are perpendicular.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isVertical(ref Ge3dPoint v)
        {
            Ge3dPoint vt = unitVector(), vp = v.unitVector();
            // The test is on the cosine of the angle: (1,0,0) against (0,3,0) gives 0, so the
            // vectors are perpendicular.
            return Math.Abs(vt.dotProduct(ref vp)) < Tolerance2.CTol;
        }
        /// <summary>
        /// Same direction only; lengths are ignored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isEqualVector(ref Ge3dPoint v)
        {
            Ge3dPoint vt = unitVector(), vp = v.unitVector();
            // There is no absolute value here, so opposite vectors give a dot of -1, which is 2
            // away from 1, and fail.
            return Math.Abs(vt.dotProduct(ref vp) - 1) <= Tolerance2.CTol;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isNan() { return Double.IsNaN(x) || Double.IsNaN(y) || Double.IsNaN(z); }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isInfinity() { return Double.IsInfinity(x) || Double.IsInfinity(y) || Double.IsInfinity(z); }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Equals(Ge3dPoint o) { return Equals(ref o, Tolerance2.Tol); }
        /// <summary>
        /// Per-axis check with a strict bound (a cube of half-width tol), as in Ge2dPoint.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Equals(ref Ge3dPoint o, double tol)
        {
            // The bound is strict and per axis. With tol 0.001, (0,0,0) equals
            // (0.0009,0.0009,0.0009) even though their distance is about 0.00156, while a gap of
            // exactly tol on any axis is unequal.
            return Math.Abs(x - o.x) < tol && Math.Abs(y - o.y) < tol && Math.Abs(z - o.z) < tol;
        }
        public override bool Equals(object o) { return o is Ge3dPoint && Equals((Ge3dPoint)o); }
        /// <summary>
        /// Equal hashes are assured only for bit-identical coordinates. Points that Equals accepts
        /// within tolerance usually hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            long i0 = BitConverter.DoubleToInt64Bits(x), i1 = BitConverter.DoubleToInt64Bits(y), i2 = BitConverter.DoubleToInt64Bits(z);
            // The bits of -0.0 are long.MinValue; folding them to 0 makes -0.0 and 0.0, which
            // Equals accepts, hash alike.
            if (i0 == long.MinValue) i0 = 0L;
            if (i1 == long.MinValue) i1 = 0L;
            if (i2 == long.MinValue) i2 = 0L;
            return (int)(7L * i2) ^ (int)(5L * i1) ^ (int)(3L * i0);
        }

        public void add(ref Ge3dPoint v) { x += v.x; y += v.y; z += v.z; }
        /// <summary>
        /// Adding a 2D vector leaves z unchanged.
        /// </summary>
        public void add(ref Ge2dPoint v) { x += v.x; y += v.y; }
        public void sub(ref Ge3dPoint v) { x -= v.x; y -= v.y; z -= v.z; }
        public void mul(ref Ge3dPoint v) { x *= v.x; y *= v.y; z *= v.z; }
        public void mul(double v) { x *= v; y *= v; z *= v; }
        /// <summary>
        /// Dividing by 0 yields infinities or NaN by IEEE rules; nothing guards against it.
        /// </summary>
        public void div(double v) { x /= v; y /= v; z /= v; }

        /// <summary>
        /// Struct parameters arrive as copies, so each operator mutates its copy and returns it,
        /// leaving the caller's values untouched.
        /// </summary>
        public static Ge3dPoint operator +(Ge3dPoint o1, Ge3dPoint o2) { o1.add(ref o2); return o1; }
        public static Ge3dPoint operator -(Ge3dPoint o1, Ge3dPoint o2) { o1.sub(ref o2); return o1; }
        /// <summary>
        /// This is a component-wise product, not a dot or cross product: (1,2,3)*(4,5,6) =
        /// (4,10,18).
        /// </summary>
        public static Ge3dPoint operator *(Ge3dPoint o1, Ge3dPoint o2) { o1.mul(ref o2); return o1; }
        public static Ge3dPoint operator *(Ge3dPoint o, double d) { o.mul(d); return o; }
        public static Ge3dPoint operator *(Ge3dPoint o, Ge3dMatrix m) { m.applyToPoint(ref o); return o; }
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator ==(Ge3dPoint o1, Ge3dPoint o2) { return o1.Equals(ref o2, Tolerance2.Tol); }
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean operator !=(Ge3dPoint o1, Ge3dPoint o2) { return !o1.Equals(ref o2, Tolerance2.Tol); }

        public void abs() { x = Math.Abs(x); y = Math.Abs(y); z = Math.Abs(z); }
        public void negate() { x = -x; y = -y; z = -z; }

        /// <summary>
        /// The result takes the larger value on each axis separately, giving the upper corner of a
        /// bounding box.
        /// </summary>
        public Ge3dPoint maxPoint(ref Ge3dPoint o) { return new Ge3dPoint(Math.Max(x, o.x), Math.Max(y, o.y), Math.Max(z, o.z)); }
        public Ge3dPoint minPoint(ref Ge3dPoint o) { return new Ge3dPoint(Math.Min(x, o.x), Math.Min(y, o.y), Math.Min(z, o.z)); }
        public Ge2dPoint as2dPoint() { return new Ge2dPoint(x, y); }

        /// <summary>
        /// The implicit conversion drops z without any warning.
        /// </summary>
        public static implicit operator Ge2dPoint(Ge3dPoint o) { return new Ge2dPoint(o.x, o.y); }
        public static implicit operator Ge3dPoint(EllanoPoint o) { return new Ge3dPoint(o); }
        /// <summary>
        /// Conversion to the kernel point always builds a 3D kernel point.
        /// </summary>
        public static implicit operator EllanoPoint(Ge3dPoint o) { return new Ellano3dPoint(o.x, o.y, o.z); }
        public static implicit operator Ellano3dPoint(Ge3dPoint o) { return new Ellano3dPoint(o.x, o.y, o.z); }
        /// <summary>
        /// z is dropped here as well.
        /// </summary>
        public static implicit operator Ellano2dPoint(Ge3dPoint o) { return new Ellano2dPoint(o.x, o.y); }

        /// <summary>
        /// Angle between this vector and v in radians, within [0, π].
        /// </summary>
        public double innerAngle(ref Ge3dPoint v)
        {
            Ge3dPoint u = unitVector(), h = v.unitVector();
            double dot = u.dotProduct(ref h);
            // Rounding can push the dot product of two unit vectors slightly past ±1, and
            // Math.Acos would then return NaN. A zero-length vector stays unscaled, gives a dot of
            // 0 and so an angle of π/2.
            if (dot < -1) dot = -1; else if (dot > 1) dot = 1;
            return Math.Acos(dot);
        }

        public double distance(ref Ge3dPoint o)
        {
            double dx = x - o.x, dy = y - o.y, dz = z - o.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        public double dotProduct(ref Ge3dPoint v) { return v.x * x + v.y * y + v.z * z; }
        public Ge3dPoint crossProduct(ref Ge3dPoint v) { return CrossProduct(ref this, ref v); }
        public static Ge3dPoint CrossProduct(ref Ge3dPoint a, ref Ge3dPoint b)
        {
            // Example: UnitX × UnitY = (0·0−0·1, 0·1−1·0, 1·1−0·0) = (0,0,1) = UnitZ.
            return new Ge3dPoint(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>
        /// As in Ge2dPoint, a squared length within 1e-06 of 1 reports exactly 1.
        /// </summary>
        public double length()
        {
            double s = dotProduct(ref this);
            // The test is on the squared length: s = 1.0000005 returns exactly 1, skipping
            // Math.Sqrt.
            if (Math.Abs(s - 1) < 1e-06) return 1;
            return Math.Sqrt(s);
        }
        /// <summary>
        /// Does nothing for a near-zero vector or when the length is already len.
        /// </summary>
        public void setLength(double len)
        {
            double l = length();
            // Example: (3,4,0) with len 10 gives l = 5 and a factor of 2, so the result is
            // (6,8,0).
            if (!(l <= 1e-06) && !(Math.Abs(l - len) < 1e-06)) mul(len / l);
        }
        /// <summary>
        /// Copy scaled to unit length; a vector of length ≤ 1e-06 comes back unchanged.
        /// </summary>
        public Ge3dPoint unitVector()
        {
            // The struct copy is normalized, so this itself keeps its length.
            Ge3dPoint o = this;
            o.normalize();
            return o;
        }
        public void normalize()
        {
            double d = length();
            // Example: (0,0,2) gives d = 2 and becomes (0,0,1); an already near-unit vector is
            // left as it is.
            if (!(d <= 1e-06) && !(Math.Abs(d - 1) < 1e-06)) mul(1 / d);
        }

        /// <summary>
        /// v is not normalized, so the point moves by dist × |v|.
        /// </summary>
        public void polar(ref Ge3dPoint v, double dist) { x += v.x * dist; y += v.y * dist; z += v.z * dist; }

        public void printOn(StreamWriter writer)
        {
            writer.Write("(");
            writer.Write(x.ToString("R"));
            writer.Write(" , ");
            writer.Write(y.ToString("R"));
            writer.Write(" , ");
            writer.Write(z.ToString("R"));
            writer.Write(")");
        }

        #region file io
        /// <summary>
        /// Version 0, then x, y, z as floats or doubles by system flag 17, as Ge2dPoint.writeTo.
        /// </summary>
        public void writeTo(BinaryWriter writer)
        {
            // The header is version 0; readFrom reads it back without checking it.
            StObject.WriteVersionNumber(writer, 0);
            // Flag 17 is read at both write and read time, so both must see the same value or the
            // three coordinates are misread. The float path keeps only single precision.
            if (GbSystemVariable.GetBoolean(17))
            {
                writer.Write((float)x);
                writer.Write((float)y);
                writer.Write((float)z);
            }
            else
            {
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
            }
        }
        public void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);
            if (GbSystemVariable.GetBoolean(17))
            {
                x = reader.ReadSingle();
                y = reader.ReadSingle();
                z = reader.ReadSingle();
            }
            else
            {
                x = reader.ReadDouble();
                y = reader.ReadDouble();
                z = reader.ReadDouble();
            }
        }
        public void writeObject(ObjectWriter writer) { writeTo(writer.writer); }
        public void readObject(ObjectReader reader) { readFrom(reader.reader); }
        #endregion

        #region speed
        /// <summary>
        /// Three doubles, no version header; pairs only with readFromSpeed.
        /// </summary>
        public void writeToSpeed(BinaryWriter writer)
        {
            // Always doubles and no header, whatever flag 17 says.
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }
        public void readFromSpeed(BinaryReader reader, GbModel model)
        {
            x = reader.ReadDouble();
            y = reader.ReadDouble();
            z = reader.ReadDouble();
        }
        #endregion

        /// <summary>
        /// A 2D kernel point reports Z as 0, so z becomes 0.
        /// </summary>
        public void set(EllanoPoint o) { x = o.X; y = o.Y; z = o.Z; }
        public void set(ref Ge3dPoint o) { x = o.x; y = o.y; z = o.z; }
        public void copyFrom(Ge3dPoint o) { x = o.x; y = o.y; z = o.z; }
        /// <summary>
        /// Sets x and y and leaves z unchanged.
        /// </summary>
        public void set(ref Ge2dPoint o) { x = o.x; y = o.y; }

        /// <summary>
        /// The matrix mutates this in place through the ref.
        /// </summary>
        public void transformBy(Ge3dMatrix aMatrix) { aMatrix.applyToPoint(ref this); }
        public void transformBy(Ge2dMatrix aMatrix) { aMatrix.applyToPoint(ref this); }
        public void rotateBy(double angle) { transformBy(Ge3dMatrix.Rotate(angle)); }
        public void scaleBy(ref Ge3dPoint p) { mul(ref p); }
        /// <summary>
        /// A 2D scale keeps z.
        /// </summary>
        public void scaleBy(ref Ge2dPoint p) { x *= p.x; y *= p.y; }
        public void translateBy(ref Ge3dPoint p) { add(ref p); }
        public void translateBy(ref Ge2dPoint p) { x += p.x; y += p.y; }
    }
}
