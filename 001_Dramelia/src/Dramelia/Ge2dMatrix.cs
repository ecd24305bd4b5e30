/*
 * Represents a 2d affine transform as three columns, mapping a point (x, y) to XAxis*x + YAxis*y +
 * Translation, and builds, combines, applies and serializes such transforms. The factories build
 * translation, rotation and scale matrices, and frames from points or vectors. Rotation and scale
 * about a point are chained through product, which composes in place so that the receiver's
 * transform runs first and the argument's second. The operator * and transformBy go through the
 * same product. Serialization writes the columns in the order XAxis, YAxis, Translation, and the
 * read methods consume them in that same order.
 */
using System;

namespace Dramelia
{
    /// <summary>
    /// 2d transformation matrix
    /// </summary>
    public partial class Ge2dMatrix : GeGeometry
    {
        /// <summary>
        /// Together with YAxis this forms the 2x2 linear part; a point's x coordinate is multiplied
        /// by this column.
        /// </summary>
        public Ge2dPoint XAxis;				// first column
        public Ge2dPoint YAxis;				// second column
        /// <summary>
        /// Added only when mapping points, not vectors; translateBy offsets just this column, so
        /// the shift takes effect after the linear part.
        /// </summary>
        public Ge2dPoint Translation;		// third column

        /// <summary>
        /// Duplicate goes through the base Clone, while clone uses MemberwiseClone, a shallow field
        /// copy.
        /// </summary>
        public Ge2dMatrix Duplicate() { return (Ge2dMatrix)Clone(); }
        public Ge2dMatrix clone() { return (Ge2dMatrix)MemberwiseClone(); }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="m"></param>
        public Ge2dMatrix(Ge3dMatrix m)    // Convert 3d to 2d. Take the plane XY.
        {
            // Only m.u and m.t are read. XAxis is normalized, so the length of m.u is lost, and
            // m.v is never used because YAxis is rebuilt from XAxis.
            XAxis.set(ref m.u);
            XAxis.normalize();

            Ge3dPoint z = new Ge3dPoint(ref XAxis);
            // If UnitZ is (0, 0, 1), crossing it with (a, b, 0) gives (-b, a, 0), which is XAxis
            // turned 90 degrees counterclockwise.
            Ge3dPoint vz = Ge3dPoint.CrossProduct(ref Ge3dPoint.UnitZ, ref z);
            YAxis.set(ref vz);

            Translation.set(ref m.t);
        }

        /// <summary>
        /// Translation keeps its default value here; Unity returns this constructor's result.
        /// </summary>
        public Ge2dMatrix() { XAxis = Ge2dPoint.UnitX; YAxis = Ge2dPoint.UnitY; }   // identity

        public Ge2dMatrix(ref Ge2dPoint u_, ref Ge2dPoint v_, ref Ge2dPoint t_)
        {
            XAxis = u_;
            YAxis = v_;
            Translation = t_;
        }

        /// <summary>
        /// Factories
        /// </summary>
        /// <param name="translate"></param>
        /// <returns></returns>
        public static Ge2dMatrix Translate(ref Ge2dPoint translate)
        {
            Ge2dMatrix m = new Ge2dMatrix();
            m.Translation.set(ref translate);
            return m;
        }

        /// <summary>
        /// Rotation about point: shift point to the origin, rotate, then shift back, with each
        /// product appending the next step. Example: point (1,0) and angle PI/2 map (2,0) to (1,0),
        /// then (0,1), then (1,1).
        /// </summary>
        public static Ge2dMatrix Rotate(ref Ge2dPoint point, double angle)
        {
            Ge2dMatrix m1, m2;
            Ge2dPoint negativePoint = point;
            negativePoint.negate();
            m2 = Ge2dMatrix.Rotate(angle);
            m1 = Ge2dMatrix.Translate(ref negativePoint);
            m1.product(m2);
            m1.product(Ge2dMatrix.Translate(ref point));
            return m1;
        }

        /// <summary>
        /// Angle is in radians, as Math.Cos and Math.Sin expect; positive angles turn
        /// counterclockwise. For example, PI/2 sends XAxis (1,0) to (0,1) and YAxis to (-1,0).
        /// </summary>
        public static Ge2dMatrix Rotate(double angle)
        {
            double sin, cos;
            cos = Math.Cos(angle);
            sin = Math.Sin(angle);
            Ge2dMatrix ret = new Ge2dMatrix();
            ret.XAxis.x = cos; ret.XAxis.y = sin;
            ret.YAxis.x = -sin; ret.YAxis.y = cos;
            return ret;
        }

        /// <summary>
        /// Scaling about origin, built the same way as the rotation about a point. Example: origin
        /// (1,1) and scale (2,2) map (2,2) to (1,1), then (2,2), then (3,3).
        /// </summary>
        public static Ge2dMatrix Scale(ref Ge2dPoint origin, ref Ge2dPoint scale)
        {
            //negative origin
            Ge2dPoint negativeOrigin = origin;
            negativeOrigin.negate();

            Ge2dMatrix ret = Ge2dMatrix.Translate(ref negativeOrigin);
            ret.product(Ge2dMatrix.Scale(ref scale));
            ret.product(Ge2dMatrix.Translate(ref origin));
            return ret;

        }

        /// <summary>
        /// Scales about (0,0); the off-diagonal entries and Translation stay as the identity
        /// constructor left them.
        /// </summary>
        public static Ge2dMatrix Scale(ref Ge2dPoint scale)
        {
            Ge2dMatrix ret = new Ge2dMatrix();
            ret.XAxis.x = scale.x;
            ret.YAxis.y = scale.y;
            return ret;
        }

        /// <summary>
        /// Builds a frame at origin whose x direction points toward xPoint, so local (d,0) lands d
        /// units along that line. Example: origin (1,1) and xPoint (1,3) give XAxis (0,1) and map
        /// local (2,0) to (1,3).
        /// </summary>
        public static Ge2dMatrix FromPoints(ref Ge2dPoint origin, ref Ge2dPoint xPoint)
        {
            Ge2dMatrix ret = new Ge2dMatrix();
            ret.XAxis.set(ref xPoint);
            ret.XAxis.sub(ref origin);
            ret.XAxis.normalize();
            Ge3dPoint zVec, uVec;
            uVec = new Ge3dPoint(ret.XAxis.x, ret.XAxis.y, 0);
            zVec = Ge3dPoint.CrossProduct(ref Ge3dPoint.UnitZ, ref uVec);
            ret.YAxis.set(ref zVec);
            ret.Translation.set(ref origin);
            return ret;
        }

        /// <summary>
        /// Same frame as FromPoints, but the x direction is given directly as xVector instead of as
        /// a second point.
        /// </summary>
        public static Ge2dMatrix FromVector(ref Ge2dPoint origin, ref Ge2dPoint xVector)
        {
            Ge2dMatrix ret = new Ge2dMatrix();
            ret.XAxis.set(ref xVector);
            ret.XAxis.normalize();
            Ge3dPoint zVec, uVec;
            uVec = new Ge3dPoint(ret.XAxis.x, ret.XAxis.y, 0);
            zVec = Ge3dPoint.CrossProduct(ref Ge3dPoint.UnitZ, ref uVec);
            ret.YAxis.set(ref zVec);
            ret.Translation.set(ref origin);
            return ret;
        }

        public static Ge2dMatrix Unity()
        {
            return new Ge2dMatrix();
        }

        /// <summary>
        /// Unlike Unity, XAxis and YAxis are also default-constructed here instead of being set to
        /// the unit vectors.
        /// </summary>
        public static Ge2dMatrix Zero()
        {
            Ge2dPoint u = new Ge2dPoint();
            Ge2dPoint v = new Ge2dPoint();
            Ge2dPoint t = new Ge2dPoint();
            return new Ge2dMatrix(ref u, ref v, ref t);
        }

        /* override */
        public override bool is2d() { return true; }

       /* operators */
        public static bool operator ==(Ge2dMatrix o1, Ge2dMatrix o2)
        {
            // The same reference, including both null, is equal and exactly one null is unequal;
            // otherwise each column is compared with Ge2dPoint's ==.
            if (Object.ReferenceEquals(o1, o2))
                return true;
            if (Object.ReferenceEquals(o1, null))
                return false;
            if (Object.ReferenceEquals(o2, null))
                return false;
            if (o1.XAxis == o2.XAxis
                && o1.YAxis == o2.YAxis
                && o1.Translation == o2.Translation)
                return true;
            else
                return false;
        }

        public static bool operator !=(Ge2dMatrix o1, Ge2dMatrix o2)
        {
            return !(o1 == o2);
        }

        public override bool Equals(object o)
        {
            // Any non-matrix or null argument yields false; otherwise the operator == decides.
            Ge2dMatrix a = o as Ge2dMatrix;
            if (Object.ReferenceEquals(a, null))
                return false;
            return this == a;
        }

        /// <summary>
        /// Functions
        /// </summary>
        /// <returns></returns>
        public Ge3dMatrix as3dMatrix() { return new Ge3dMatrix(this); }

        /// <summary>
        /// Transposes the 2x2 part, then sets Translation to minus the transposed part applied to
        /// the old translation, which inverts the matrix when the axes are orthonormal. Example:
        /// Rotate(PI/2) with Translation (1,0) becomes XAxis (0,-1), YAxis (1,0) and Translation
        /// (0,1), which maps (1,0) back to (0,0).
        /// </summary>
        public void transpose()
        {
            double ty, tx;
            double swap = XAxis.y;
            XAxis.y = YAxis.x;
            YAxis.x = swap;

            tx = Translation.x;
            ty = Translation.y;

            // Uses the already swapped axes, so the swap above must come first.
            Translation.x = -(YAxis.x * ty + XAxis.x * tx);
            Translation.y = -(YAxis.y * ty + XAxis.y * tx);
        }

        public Ge2dMatrix transposedCopy()
        {
            Ge2dMatrix result = (Ge2dMatrix)Clone();
            result.transpose();
            return result;
        }

        /// <summary>
        /// o1 is left unchanged. The result applies o1 first and then o2, so (a*b).applyToPoint(p)
        /// equals b applied to a applied to p.
        /// </summary>
        public static Ge2dMatrix operator *(Ge2dMatrix o1, Ge2dMatrix o2)
        {
            Ge2dMatrix o3 = (Ge2dMatrix)o1.Clone();
            o3.transformBy(o2);
            return o3;
        }

        /// <summary>
        /// Only the x and y parts of m's u, v and t are read, treating m as its XY transform.
        /// </summary>
        public void product(Ge3dMatrix m)
        {
            double ux, uy, vx, vy, tx, ty;
            double mux, muy, mvx, mvy;
            double newUy, newVx, newVy, newTx, newTy;
            mvy = m.v.y; mvx = m.v.x; muy = m.u.y; mux = m.u.x;
            ux = XAxis.x; uy = XAxis.y;
            vx = YAxis.x; vy = YAxis.y;
            tx = Translation.x; ty = Translation.y;
            newUy = ux * muy + uy * mvy;
            newVx = vx * mux + vy * mvx;
            newVy = vx * muy + vy * mvy;
            newTx = m.t.x + (tx * mux + ty * mvx);
            newTy = m.t.y + (tx * muy + ty * mvy);
            XAxis.x = mux * ux + mvx * uy;
            XAxis.y = newUy;
            YAxis.x = newVx;
            YAxis.y = newVy;
            Translation.x = newTx;
            Translation.y = newTy;
        }

        /// <summary>
        /// Replaces this with m applied after this: each column is mapped by m, the axes as vectors
        /// and Translation as a point. Every input is read into locals before the first field
        /// write, so m may be this itself.
        /// </summary>
        public void product(Ge2dMatrix m)
        {
            double ux, uy, vx, vy, tx, ty;
            double mux, muy, mvx, mvy;
            double newUy, newVx, newVy, newTx, newTy;
            mvy = m.YAxis.y; mvx = m.YAxis.x; muy = m.XAxis.y; mux = m.XAxis.x;
            ux = XAxis.x; uy = XAxis.y;
            vx = YAxis.x; vy = YAxis.y;
            tx = Translation.x; ty = Translation.y;
            newUy = ux * muy + uy * mvy;
            newVx = vx * mux + vy * mvx;
            newVy = vx * muy + vy * mvy;
            newTx = m.Translation.x + (tx * mux + ty * mvx);
            newTy = m.Translation.y + (tx * muy + ty * mvy);
            XAxis.x = mux * ux + mvx * uy;
            XAxis.y = newUy;
            YAxis.x = newVx;
            YAxis.y = newVy;
            Translation.x = newTx;
            Translation.y = newTy;
        }

        public override void transformBy(Ge3dMatrix m)
        {
            product(m);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            product(m);
        }

        public override void translateBy(ref Ge3dPoint v) { Translation.translateBy(ref v); }
        public override void translateBy(ref Ge2dPoint v) { Translation.translateBy(ref v); }

        /// <summary>
        /// Only x and y change; z is passed through untouched.
        /// </summary>
        public void applyToPoint(ref Ge3dPoint p)
        {
            double x, y;
            x = p.x;
            y = p.y;
            p.x = YAxis.x * y + XAxis.x * x + Translation.x;
            p.y = YAxis.y * y + XAxis.y * x + Translation.y;
        }

        public void applyToPoint(ref Ge2dPoint p)
        {
            double x, y;

            x = p.x;
            y = p.y;
            p.x = YAxis.x * y + XAxis.x * x + Translation.x;
            p.y = YAxis.y * y + XAxis.y * x + Translation.y;
        }

        /// <summary>
        /// Vectors skip Translation, so only their direction and length are transformed.
        /// </summary>
        public void applyToVector(ref Ge3dPoint v)
        {
            double x, y;

            x = v.x;
            y = v.y;
            v.x = YAxis.x * y + XAxis.x * x;
            v.y = YAxis.y * y + XAxis.y * x;
        }

        public void applyToVector(ref Ge2dPoint v)
        {
            double x, y;

            x = v.x;
            y = v.y;
            v.x = YAxis.x * y + XAxis.x * x;
            v.y = YAxis.y * y + XAxis.y * x;
        }

        /// <summary>
        /// Writes a version 0 header followed by the columns; readFrom reads them back in the same
        /// order.
        /// </summary>
        public override void writeTo(System.IO.BinaryWriter writer)
        {
            StPL.StObject.WriteVersionNumber(writer, 0);
            XAxis.writeTo(writer);
            YAxis.writeTo(writer);
            Translation.writeTo(writer);
        }

        public override void readFrom(System.IO.BinaryReader reader)
        {
            StPL.StObject.ReadVersionNumber(reader);
            XAxis.readFrom(reader);
            YAxis.readFrom(reader);
            Translation.readFrom(reader);
        }

        /// <summary>
        /// The speed format has no version header, so it only pairs with readFromSpeed.
        /// </summary>
        public virtual void writeToSpeed(System.IO.BinaryWriter writer)
        {
            XAxis.writeToSpeed(writer);
            YAxis.writeToSpeed(writer);
            Translation.writeToSpeed(writer);
        }

        public virtual void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
        {
            XAxis.readFromSpeed(reader, model);
            YAxis.readFromSpeed(reader, model);
            Translation.readFromSpeed(reader, model);
        }

        /// <summary>
        /// Prints Translation first, unlike the order used for storage.
        /// </summary>
        public override void printOn(System.IO.StreamWriter writer)
        {
            writer.Write("2dMatrix (");
            Translation.printOn(writer);
            writer.Write(", ");
            XAxis.printOn(writer);
            writer.Write(", ");
            YAxis.printOn(writer);
            writer.Write(")");
        }
    }
}
