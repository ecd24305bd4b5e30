using System;

namespace Dramelia
{
    /// <summary>
    /// Angle definition for Dramelia
    /// </summary>
    public struct GeAngle : IEquatable<GeAngle>, IGeGeometry, Dramelia.StPL.IArchivable
    {
        /// <summary>
        /// The angle in radians; a default or Zero instance holds 0.
        /// </summary>
        private double value;

        public static readonly GeAngle Zero;
        private const double RadiansPerDegree = Math.PI / 180.0;

        public const double PI = Math.PI;
        public const double PI2 = Math.PI * 2.0;
        public const double PI_OVER2 = Math.PI / 2.0;
        public const double PI_OVER4 = Math.PI / 4.0;

        public GeAngle(double radians)
        {
            this.value = radians;
        }

        public static GeAngle FromDeg(double degrees)
        {
            GeAngle result;
            // Same conversion as DegreesToRadians. 180 degrees gives PI.
            result.value = degrees * GeAngle.RadiansPerDegree;
            return result;
        }

        public static GeAngle FromRad(double radians)
        {
            GeAngle result;
            result.value = radians;
            return result;
        }

        /// <summary>
        /// Is the angle in the range [startangle, endangle).
        /// Handles wrap-around cases.
        /// All angles are first brought into 0...2PI
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <returns></returns>
        public static bool InAngle(double angle, double startAngle, double endAngle)
        {
            // Check for argument sanity
            angle = GeAngle.Regulate(angle);
            startAngle = GeAngle.Regulate(startAngle);
            endAngle = GeAngle.Regulate(endAngle);

            // A start above the end means the range wraps through 0. For example, start 3PI/2 and
            // end PI/2 accepts 0 and 7PI/4 but rejects PI. Equal start and end give an empty
            // range, so the result is false.
            if (startAngle > endAngle)
            {
                // PI2 itself can't occur after Regulate, so this bound only marks the top of the
                // wrapped part.
                if (angle >= startAngle && angle < GeAngle.PI2)
                    return true;
                if (angle >= 0.0 && angle < endAngle)
                    return true;
            }
            else
            {
                if (angle >= startAngle && angle < endAngle)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Return the rotation angle to align points origin.point1 with
        /// origin.point2 or origin.point1
        ///             with
        /// origin.point 0
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static double From3Points(Ge2dPoint origin, Ge2dPoint point1, Ge2dPoint point2)
        {
            Ge2dPoint one = point1 - origin;
            Ge2dPoint two = point2 - origin;
            double length1 = one.length();
            double length2 = two.length();
            // If either leg is shorter than 1E-06, its direction is undefined, so the result is 0
            // rather than a division by a near-zero length.
            if (length1 >= 1E-06 && length2 >= 1E-06)
            {
                double num = ((point2.y + point1.y) * (point1.x - point2.x) + (point1.y + origin.y) * (origin.x - point1.x) + (point2.y + origin.y) * (point2.x - origin.x)) / length1 / length2;
                // Rounding can push the ratio slightly past ±1. Clamping keeps Math.Asin from
                // returning NaN.
                double num2 = num > -1.0 ? num : -1.0;
                double num3 = num2 < 1.0 ? num2 : 1.0;
                // A non-negative dot product means the legs are at most 90 degrees apart, where
                // Asin already gives the angle, in [-PI/2, PI/2].
                if (one.dotProduct(ref two) >= 0.0)
                    return Math.Asin(num3);
                double num4 = num3 < 0.0 ? -num3 : num3;
                // For obtuse angles, a sine near zero means the legs point almost opposite, so the
                // result is PI with no sign.
                if (num4 < 1E-06)
                    return GeAngle.PI;
                int num5 = num3 < 0.0 ? -1 : 1;
                double num6 = Math.Asin(num3);
                double num7 = num6 < 0.0 ? -num6 : num6;
                // Asin only covers ±PI/2, so obtuse angles are rebuilt as PI - |asin| with the
                // sine's sign. A sine of 0.5 with a negative dot product gives 5PI/6.
                return (GeAngle.PI - num7) * num5;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Bring input angle in the range [0..2PI)
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double Regulate(double a)
        {
            // Each loop adds or subtracts whole turns, so the direction is kept. For example,
            // -PI/2 becomes 3PI/2 and 7PI becomes PI. The number of passes grows with the size of
            // the input.
            if (a < 0)
            {
                do
                {
                    a = a + GeAngle.PI2;
                }
                while (a < 0);
            }
            // The result is in [0, 2PI); exactly 2PI becomes 0.
            if (a >= GeAngle.PI2)
            {
                do
                {
                    a = a - GeAngle.PI2;
                }
                while (a >= GeAngle.PI2);
            }
            return a;
        }

        public static double Middle(double a0, double a1)
        {
            a0 = GeAngle.Regulate(a0);
            a1 = GeAngle.Regulate(a1);
            // The midpoint is taken going counterclockwise from a0 to a1. For a0 = 3PI/2 and a1 =
            // PI/2, a1 becomes 5PI/2, the mean is 2PI, and Regulate gives 0.
            if (a1 < a0)
            {
                a1 = a1 + GeAngle.PI2;
            }
            return GeAngle.Regulate((a1 - a0) * 0.5 + a0);
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * GeAngle.RadiansPerDegree;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians / GeAngle.RadiansPerDegree;
        }

        public double Cos()
        {
            return Math.Cos(this.value);
        }

        public double Sin()
        {
            return Math.Sin(this.value);
        }

        public double Tan()
        {
            return Math.Tan(this.value);
        }

        public void SetDegrees(double degrees)
        {
            this.value = degrees * GeAngle.RadiansPerDegree;
        }

        public double GetDegrees()
        {
            return this.value / GeAngle.RadiansPerDegree;
        }

        public void SetRadians(double radians)
        {
            this.value = radians;
        }

        public double GetRadians()
        {
            return this.value;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o1"></param>
        /// <param name="o2"></param>
        /// <returns></returns>
        public static GeAngle operator +(GeAngle o1, GeAngle o2)
        {
            // This works on raw radians and doesn't normalise, so sums can leave [0, 2PI). The
            // same holds for every operator below.
            return o1 + o2.value;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static GeAngle operator +(GeAngle o, double delta)
        {
            GeAngle result;
            result.value = o.value + delta;
            return result;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o1"></param>
        /// <param name="o2"></param>
        /// <returns></returns>
        public static GeAngle operator -(GeAngle o1, GeAngle o2)
        {
            return o1 - o2.value;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static GeAngle operator -(GeAngle o, double delta)
        {
            GeAngle result;
            result.value = o.value - delta;
            return result;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o1"></param>
        /// <param name="o2"></param>
        /// <returns></returns>
        public static GeAngle operator *(GeAngle o1, GeAngle o2)
        {
            // The two radian values are multiplied together, not composed as rotations.
            return o1 * o2.value;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static GeAngle operator *(GeAngle o, double delta)
        {
            GeAngle result;
            result.value = o.value * delta;
            return result;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o1"></param>
        /// <param name="o2"></param>
        /// <returns></returns>
        public static GeAngle operator /(GeAngle o1, GeAngle o2)
        {
            return o1 / o2.value;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static GeAngle operator /(GeAngle o, double delta)
        {
            GeAngle result;
            // A zero divisor follows double rules and gives infinity or NaN, not an exception.
            result.value = o.value / delta;
            return result;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="aNumber"></param>
        public void Multiply(double aNumber)
        {
            this.value = this.value * aNumber;
        }

        /// <summary>
        /// Remember to be careful about range overflow.
        /// </summary>
        /// <param name="aNumber"></param>
        public void Divide(double aNumber)
        {
            this.value = this.value / aNumber;
        }

        public void negate()
        {
            this.value = -this.value;
        }

        public static bool operator ==(GeAngle obj1, GeAngle obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(GeAngle obj1, GeAngle obj2)
        {
            return !obj1.Equals(obj2);
        }

        public bool Equals(GeAngle o)
        {
            // Angles within 1E-06 radians count as equal. This tolerance isn't transitive, and 0
            // and 2PI are not equal.
            if (Math.Abs(this.value - o.value) < 1E-06)
                return true;
            else
                return false;
        }

        public void printOn(System.IO.StreamWriter writer)
        {
            writer.Write("Angle (");
            // Printed in degrees, while stored and serialised values are radians. The "R" format
            // keeps the round-trip precision.
            double num = this.value / GeAngle.RadiansPerDegree;
            writer.Write(num.ToString("R"));
            writer.Write(")");
        }

        public void writeTo(System.IO.BinaryWriter writer)
        {
            // Version 0 header. readFrom reads the version back but doesn't branch on it, so any
            // format change must be handled there.
            StPL.StObject.WriteVersionNumber(writer, 0);
            writer.Write(this.value);
        }

        public void readFrom(System.IO.BinaryReader reader)
        {
            StPL.StObject.ReadVersionNumber(reader);
            this.value = reader.ReadDouble();
        }

        public void writeObject(StPL.ObjectWriter writer)
        {
            writeTo(writer.writer);
        }

        public void readObject(StPL.ObjectReader reader)
        {
            readFrom(reader.reader);
        }

        public void writeToSpeed(System.IO.BinaryWriter writer)
        {
            // The raw double with no version header. It must be read only by readFromSpeed, never
            // by readFrom.
            writer.Write(this.value);
        }

        public void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
        {
            this.value = reader.ReadDouble();
        }

        public bool isGeometry()
        {
            return true;
        }

        public bool is2d()
        {
            return false;
        }

        public bool is3d()
        {
            return false;
        }

        public bool isPoint() { return false; }
        public bool isCurve() { return false; }
        public bool isSurface() { return false; }
        public bool isTopology() { return false; }
    }
}
