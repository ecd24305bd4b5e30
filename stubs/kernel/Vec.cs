// Stand-in for the native kernel's small vector routines on double[3] (used by the managed
// kernel and the evaluating halves of the Ellano classes).
using System;

namespace Dramelia.Ellano
{
    /// <summary>Small vector helpers on double[3].</summary>
    internal static class Vec
    {
        internal static double[] Sub(double[] a, double[] b) { return new double[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        internal static double[] Add(double[] a, double[] b) { return new double[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] }; }
        internal static double[] Scale(double[] a, double s) { return new double[] { a[0] * s, a[1] * s, a[2] * s }; }
        internal static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        internal static double[] Cross(double[] a, double[] b) { return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        internal static double Len(double[] a) { return Math.Sqrt(Dot(a, a)); }
        internal static double Dist(double[] a, double[] b) { return Len(Sub(a, b)); }

        /// <summary>Whether the boxes of segments a0-a1 and b0-b1 (grown by a tenth of their length and tol) miss each other.</summary>
        internal static bool Apart(double[] a0, double[] a1, double[] b0, double[] b1, double tol)
        {
            double g = 0.1 * Math.Max(Dist(a0, a1), Dist(b0, b1)) + tol;
            for (int k = 0; k < 3; k++)
                if (Math.Min(a0[k], a1[k]) > Math.Max(b0[k], b1[k]) + g || Math.Min(b0[k], b1[k]) > Math.Max(a0[k], a1[k]) + g)
                    return true;
            return false;
        }

        /// <summary>Distance from p to the segment a-b.</summary>
        internal static double SegDist(double[] p, double[] a, double[] b)
        {
            double[] ab = Sub(b, a);
            double l2 = Dot(ab, ab);
            double t = l2 == 0.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, Dot(Sub(p, a), ab) / l2));
            return Dist(p, Add(a, Scale(ab, t)));
        }

        /// <summary>
        /// Whether segments a0-a1 and b0-b1 meet (2D: cross; 3D: come closer than a tenth of
        /// their length), with the fractions u, v of the meeting point.
        /// </summary>
        internal static bool SegSeg(double[] a0, double[] a1, double[] b0, double[] b1, bool flat, out double u, out double v)
        {
            u = v = 0.0;
            double[] da = Sub(a1, a0), db = Sub(b1, b0), w = Sub(a0, b0);
            const double e = 1e-9;
            if (flat)
            {
                double den = da[0] * db[1] - da[1] * db[0];
                if (Math.Abs(den) < 1e-300)
                    return false;
                u = (db[0] * w[1] - db[1] * w[0]) / den;
                v = (da[0] * w[1] - da[1] * w[0]) / den;
                return u >= -e && u <= 1 + e && v >= -e && v <= 1 + e;
            }
            double a = Dot(da, da), b = Dot(da, db), c = Dot(db, db), d = Dot(da, w), f = Dot(db, w);
            double dn = a * c - b * b;
            if (dn < 1e-300)
                return false;
            u = Math.Max(0.0, Math.Min(1.0, (b * f - c * d) / dn));
            v = Math.Max(0.0, Math.Min(1.0, (a * f - b * d) / dn));
            double gap = Dist(Add(a0, Scale(da, u)), Add(b0, Scale(db, v)));
            return gap <= 0.1 * Math.Max(Math.Sqrt(a), Math.Sqrt(c)) + EllanoSystem.Tolerance;
        }
    }
}
