using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano2dCompositeCurve
    {
        public Ellano2dCompositeCurve(IntPtr p)
        {
            fromGhl(p);
        }

        /// <summary>
        /// Signed enclosed area, positive when counter-clockwise: Green's theorem integrated
        /// (Gauss-Legendre) over each smooth piece, the curve taken as closed. tol is not needed
        /// by the integration and is kept for the kernel signature.
        /// </summary>
        public double signedArea(double tol)
        {
            double[] x = { -0.9061798459386640, -0.5384693101056831, 0.0, 0.5384693101056831, 0.9061798459386640 };
            double[] w = { 0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891 };
            EllanoParameterSection s = parameterSection();
            List<double> t = samples(s, 4);
            double sum = 0.0;
            for (int i = 0; i + 1 < t.Count; i++)
            {
                double h = 0.5 * (t[i + 1] - t[i]), m = 0.5 * (t[i] + t[i + 1]);
                for (int k = 0; k < 5; k++)
                {
                    double u = m + h * x[k];
                    double[] p = xyzAt(u), d = derivAt(u);
                    sum += w[k] * h * (p[0] * d[1] - p[1] * d[0]);
                }
            }
            EllanoPoint a = coordinatesAt(s.end), b = coordinatesAt(s.start);
            sum += a.X * b.Y - b.X * a.Y;
            return 0.5 * sum;
        }

        /// <summary>The enclosed area (the curve is taken as closed).</summary>
        public double area(double tol)
        {
            return Math.Abs(signedArea(tol));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isClockwise()
        {
            return signedArea(Math.Max(EllanoSystem.Tolerance, 1e-6)) < 0.0;
        }

        /// <summary>
        /// The curve moved by d to its left (a negative d moves it right), flattened within tol
        /// and rejoined with mitred corners; null when nothing is left.
        /// </summary>
        public Ellano2dCompositeCurve offset(double d, double tol)
        {
            List<EllanoPoint> pts = asEllanoPolyline(Math.Max(tol, 1e-9)).points;
            List<double[]> p = new List<double[]>();
            foreach (EllanoPoint q in pts)
                if (p.Count == 0 || Math.Abs(p[p.Count - 1][0] - q.X) + Math.Abs(p[p.Count - 1][1] - q.Y) > 1e-12)
                    p.Add(new double[] { q.X, q.Y });
            bool closed = m_closed;
            if (closed && p.Count > 2 && Math.Abs(p[0][0] - p[p.Count - 1][0]) + Math.Abs(p[0][1] - p[p.Count - 1][1]) <= 1e-12)
                p.RemoveAt(p.Count - 1);
            int n = p.Count;
            if (n < 2)
                return null;
            List<EllanoPoint> o = new List<EllanoPoint>(n);
            for (int i = 0; i < n; i++)
            {
                bool hasPrev = closed || i > 0, hasNext = closed || i < n - 1;
                double[] nPrev = hasPrev ? normal(p[(i - 1 + n) % n], p[i]) : null;
                double[] nNext = hasNext ? normal(p[i], p[(i + 1) % n]) : null;
                double[] m;
                if (nPrev == null) m = nNext;
                else if (nNext == null) m = nPrev;
                else
                {
                    double[] s = { nPrev[0] + nNext[0], nPrev[1] + nNext[1] };
                    double c = s[0] * nPrev[0] + s[1] * nPrev[1];
                    m = c < 1e-3 ? nNext : new double[] { s[0] / c, s[1] / c };
                }
                o.Add(new Ellano2dPoint(p[i][0] + m[0] * d, p[i][1] + m[1] * d));
            }
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve>();
            int count = closed ? n : n - 1;
            for (int i = 0; i < count; i++)
                segs.Add(Ellano2dTrimmedCurve.StartIncrease(Ellano2dLine.PointPoint((Ellano2dPoint)o[i], (Ellano2dPoint)o[(i + 1) % n]), 0.0, 1.0));
            return new Ellano2dCompositeCurve(segs, closed);
        }

        static double[] normal(double[] a, double[] b)
        {
            double dx = b[0] - a[0], dy = b[1] - a[1], l = Math.Sqrt(dx * dx + dy * dy);
            return l == 0.0 ? new double[] { 0.0, 0.0 } : new double[] { -dy / l, dx / l };
        }

        /// <summary>
        /// Boolean of two closed curves. The kernel's region booleans are not part of this
        /// stand-in, so it answers as the kernel does when it fails: null.
        /// </summary>
        public List<EllanoCurve> setOperation(Ellano2dCompositeCurve other, int flag)
        {
            return null;
        }

        /// <summary>The stretches of this curve that lie on the other curve; null when none.</summary>
        public EllanoParameterSection[] getOverlapSection(Ellano2dCompositeCurve other)
        {
            double tol = Math.Max(EllanoSystem.Tolerance * 10, 1e-6);
            List<double> t = samples(parameterSection(), 8);
            int n = t.Count;
            bool[] on = new bool[n];
            for (int i = 0; i < n; i++)
                on[i] = other.distance(coordinatesAt(t[i])) <= tol;
            List<EllanoParameterSection> l = new List<EllanoParameterSection>();
            int k = 0;
            while (k < n)
            {
                if (!on[k]) { k++; continue; }
                int j = k;
                while (j + 1 < n && on[j + 1]) j++;
                if (j > k)
                {
                    double a = k > 0 ? edge(other, t[k - 1], t[k], tol) : t[k];
                    double b = j < n - 1 ? edge(other, t[j + 1], t[j], tol) : t[j];
                    l.Add(new EllanoParameterSection(a, b - a));
                }
                k = j + 1;
            }
            return l.Count > 0 ? l.ToArray() : null;
        }

        /// <summary>Bisects between an off parameter and an on parameter for the last on one.</summary>
        double edge(Ellano2dCompositeCurve other, double off, double onT, double tol)
        {
            for (int i = 0; i < 40; i++)
            {
                double m = 0.5 * (off + onT);
                if (other.distance(coordinatesAt(m)) <= tol) onT = m; else off = m;
            }
            return onT;
        }
    }
}
