using System;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// 3d transformation matrix (3D twin of Ge2dMatrix). The columns map a point (x, y, z) to
    /// t + x*u + y*v + z*w: t is the origin, u, v, w the x, y, z axes.
    /// </summary>
    public class Ge3dMatrix : GeGeometry
    {
        public Ge3dPoint t;
        public Ge3dPoint u;
        public Ge3dPoint v;
        public Ge3dPoint w;

        public Ge3dMatrix copy() { return (Ge3dMatrix)Clone(); }

        public Ge3dMatrix()
        {
            u = Ge3dPoint.UnitX;
            v = Ge3dPoint.UnitY;
            w = Ge3dPoint.UnitZ;
        }
        public Ge3dMatrix(ref Ge3dPoint u_, ref Ge3dPoint v_, ref Ge3dPoint w_, ref Ge3dPoint t_)
        {
            u = u_; v = v_; w = w_; t = t_;
        }
        /// <summary>
        /// 2D matrix acting on the XY plane; z stays as it is.
        /// </summary>
        public Ge3dMatrix(Ge2dMatrix m)
        {
            u = new Ge3dPoint(m.XAxis.x, m.XAxis.y, 0);
            v = new Ge3dPoint(m.YAxis.x, m.YAxis.y, 0);
            w = Ge3dPoint.UnitZ;
            t = new Ge3dPoint(m.Translation.x, m.Translation.y, 0);
        }

        #region factories
        /// <summary>
        /// A new identity matrix on every call, so callers may change it.
        /// </summary>
        public static Ge3dMatrix Unity { get { return new Ge3dMatrix(); } }
        public static Ge3dMatrix Translate(ref Ge3dPoint translate)
        {
            Ge3dMatrix m = new Ge3dMatrix();
            m.t = translate;
            return m;
        }
        /// <summary>
        /// Counterclockwise rotation about the Z axis.
        /// </summary>
        public static Ge3dMatrix Rotate(double angle) { return RotateZ(angle); }
        public static Ge3dMatrix RotateZ(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Ge3dMatrix m = new Ge3dMatrix();
            m.u = new Ge3dPoint(c, s, 0);
            m.v = new Ge3dPoint(-s, c, 0);
            return m;
        }
        public static Ge3dMatrix RotateY(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Ge3dMatrix m = new Ge3dMatrix();
            m.u = new Ge3dPoint(c, 0, -s);
            m.w = new Ge3dPoint(s, 0, c);
            return m;
        }
        /// <summary>
        /// Right-handed rotation by angle about the line through point with direction axis.
        /// </summary>
        public static Ge3dMatrix Rotate(ref Ge3dPoint point, ref Ge3dPoint axis, double angle)
        {
            Ge3dPoint a = axis.unitVector();
            double c = Math.Cos(angle), s = Math.Sin(angle), k = 1 - c;
            Ge3dMatrix m = new Ge3dMatrix();
            m.u = new Ge3dPoint(k * a.x * a.x + c, k * a.x * a.y + s * a.z, k * a.x * a.z - s * a.y);
            m.v = new Ge3dPoint(k * a.x * a.y - s * a.z, k * a.y * a.y + c, k * a.y * a.z + s * a.x);
            m.w = new Ge3dPoint(k * a.x * a.z + s * a.y, k * a.y * a.z - s * a.x, k * a.z * a.z + c);
            // Keeps point fixed: t = point - R*point.
            Ge3dPoint p = point;
            m.applyToVector(ref p);
            m.t = point - p;
            return m;
        }
        public static Ge3dMatrix Scale(ref Ge3dPoint scale)
        {
            Ge3dMatrix m = new Ge3dMatrix();
            m.u.x = scale.x; m.v.y = scale.y; m.w.z = scale.z;
            return m;
        }
        /// <summary>
        /// Scale by per-axis factors about origin, which stays fixed.
        /// </summary>
        public static Ge3dMatrix Scale(ref Ge3dPoint origin, ref Ge3dPoint scale)
        {
            Ge3dMatrix m = Scale(ref scale);
            Ge3dPoint p = origin;
            m.applyToVector(ref p);
            m.t = origin - p;
            return m;
        }
        /// <summary>
        /// Orthonormal frame at origin: u along xVector, v in the plane of xVector and yVector
        /// on yVector's side, w = u × v. Null when the vectors give no plane (zero or parallel).
        /// </summary>
        public static Ge3dMatrix FromVector(ref Ge3dPoint origin, ref Ge3dPoint xVector, ref Ge3dPoint yVector)
        {
            Ge3dMatrix m = new Ge3dMatrix();
            m.t = origin;
            m.u = xVector.unitVector();
            Ge3dPoint yv = yVector.unitVector();
            m.w = Ge3dPoint.CrossProduct(ref m.u, ref yv);
            if (m.w.length() <= 1e-06 || m.u.isNan() || m.w.isNan()) return null;
            m.w.normalize();
            m.v = Ge3dPoint.CrossProduct(ref m.w, ref m.u);
            m.v.normalize();
            return m;
        }
        public static Ge3dMatrix FromPoints(ref Ge3dPoint origin, ref Ge3dPoint xPoint, ref Ge3dPoint yPoint)
        {
            Ge3dPoint xv = xPoint - origin, yv = yPoint - origin;
            return FromVector(ref origin, ref xv, ref yv);
        }
        #endregion

        public override bool is3d() { return true; }

        public static bool operator ==(Ge3dMatrix o1, Ge3dMatrix o2)
        {
            if (Object.ReferenceEquals(o1, o2)) return true;
            if (Object.ReferenceEquals(o1, null) || Object.ReferenceEquals(o2, null)) return false;
            return o1.u == o2.u && o1.v == o2.v && o1.w == o2.w && o1.t == o2.t;
        }
        public static bool operator !=(Ge3dMatrix o1, Ge3dMatrix o2) { return !(o1 == o2); }
        public override bool Equals(object o)
        {
            Ge3dMatrix a = o as Ge3dMatrix;
            return !Object.ReferenceEquals(a, null) && this == a;
        }
        public override int GetHashCode() { return t.GetHashCode() ^ u.GetHashCode(); }

        public Ge2dMatrix as2dMatrix() { return new Ge2dMatrix(this); }

        /// <summary>
        /// In place: R becomes Rᵀ and t becomes -Rᵀt. This is the inverse only for orthonormal
        /// axes (rigid frames), which is how callers use it.
        /// </summary>
        public void transpose()
        {
            Ge3dPoint nu = new Ge3dPoint(u.x, v.x, w.x);
            Ge3dPoint nv = new Ge3dPoint(u.y, v.y, w.y);
            Ge3dPoint nw = new Ge3dPoint(u.z, v.z, w.z);
            Ge3dPoint nt = new Ge3dPoint(-t.dotProduct(ref u), -t.dotProduct(ref v), -t.dotProduct(ref w));
            u = nu; v = nv; w = nw; t = nt;
        }
        public Ge3dMatrix transposedCopy()
        {
            Ge3dMatrix result = (Ge3dMatrix)Clone();
            result.transpose();
            return result;
        }
        /// <summary>
        /// Full inverse (also for scaled or sheared axes). A singular matrix gives NaN entries.
        /// </summary>
        public void invert()
        {
            Ge3dPoint a = Ge3dPoint.CrossProduct(ref v, ref w), b = Ge3dPoint.CrossProduct(ref w, ref u), c = Ge3dPoint.CrossProduct(ref u, ref v);
            double det = u.dotProduct(ref a);
            a.div(det); b.div(det); c.div(det);
            // Rows of the inverse are a, b, c.
            Ge3dPoint nt = new Ge3dPoint(-a.dotProduct(ref t), -b.dotProduct(ref t), -c.dotProduct(ref t));
            u = new Ge3dPoint(a.x, b.x, c.x);
            v = new Ge3dPoint(a.y, b.y, c.y);
            w = new Ge3dPoint(a.z, b.z, c.z);
            t = nt;
        }
        public Ge3dMatrix invertedCopy()
        {
            Ge3dMatrix result = (Ge3dMatrix)Clone();
            result.invert();
            return result;
        }

        /// <summary>
        /// The result applies o1 first, then o2; neither operand changes.
        /// </summary>
        public static Ge3dMatrix operator *(Ge3dMatrix o1, Ge3dMatrix o2)
        {
            Ge3dMatrix o3 = (Ge3dMatrix)o1.Clone();
            o3.product(o2);
            return o3;
        }

        /// <summary>
        /// In place: this first, then m.
        /// </summary>
        public void product(Ge3dMatrix m)
        {
            m.applyToVector(ref u);
            m.applyToVector(ref v);
            m.applyToVector(ref w);
            m.applyToPoint(ref t);
        }
        public void product(Ge2dMatrix m)
        {
            m.applyToVector(ref u);
            m.applyToVector(ref v);
            m.applyToVector(ref w);
            m.applyToPoint(ref t);
        }

        public override void transformBy(Ge3dMatrix m) { product(m); }
        public override void transformBy(Ge2dMatrix m) { product(m); }
        public override void translateBy(ref Ge3dPoint p) { t.translateBy(ref p); }
        public override void translateBy(ref Ge2dPoint p) { t.translateBy(ref p); }

        public void applyToPoint(ref Ge3dPoint p)
        {
            double x = p.x, y = p.y, z = p.z;
            p.x = u.x * x + v.x * y + w.x * z + t.x;
            p.y = u.y * x + v.y * y + w.y * z + t.y;
            p.z = u.z * x + v.z * y + w.z * z + t.z;
        }
        /// <summary>
        /// The 2D point is taken at z = 0; the result's z is dropped.
        /// </summary>
        public void applyToPoint(ref Ge2dPoint p)
        {
            double x = p.x, y = p.y;
            p.x = u.x * x + v.x * y + t.x;
            p.y = u.y * x + v.y * y + t.y;
        }
        public void applyToVector(ref Ge3dPoint p)
        {
            double x = p.x, y = p.y, z = p.z;
            p.x = u.x * x + v.x * y + w.x * z;
            p.y = u.y * x + v.y * y + w.y * z;
            p.z = u.z * x + v.z * y + w.z * z;
        }

        /// <summary>
        /// Version 0, then u, v, w, t (the order of Ge2dMatrix: axes, then translation).
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            StObject.WriteVersionNumber(writer, 0);
            u.writeTo(writer);
            v.writeTo(writer);
            w.writeTo(writer);
            t.writeTo(writer);
        }
        public override void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);
            u.readFrom(reader);
            v.readFrom(reader);
            w.readFrom(reader);
            t.readFrom(reader);
        }
        public virtual void writeToSpeed(BinaryWriter writer)
        {
            u.writeToSpeed(writer);
            v.writeToSpeed(writer);
            w.writeToSpeed(writer);
            t.writeToSpeed(writer);
        }
        public virtual void readFromSpeed(BinaryReader reader, GbModel model)
        {
            u.readFromSpeed(reader, model);
            v.readFromSpeed(reader, model);
            w.readFromSpeed(reader, model);
            t.readFromSpeed(reader, model);
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write("3dMatrix (");
            t.printOn(writer);
            writer.Write(", ");
            u.printOn(writer);
            writer.Write(", ");
            v.printOn(writer);
            writer.Write(", ");
            w.printOn(writer);
            writer.Write(")");
        }
    }
}
