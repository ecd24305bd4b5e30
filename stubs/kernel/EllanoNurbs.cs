// Stand-in for the native kernel's NURBS routines: evaluation (de Boor on homogeneous points),
// knot insertion, splitting, Bezier decomposition, degree elevation, reversal, joining, and
// global interpolation / least-squares approximation through points. Real work, managed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dramelia.Ellano
{
    /// <summary>
    /// A NURBS curve in homogeneous form: Pw[i] = (w x, w y, w z, w), flat knot vector U with
    /// U.Length == Pw.Length + p + 1. The curve is defined on [U[p], U[n]].
    /// </summary>
    internal sealed class EllanoNurbs
    {
        internal int p;
        internal double[] U;
        internal double[][] Pw;

        internal EllanoNurbs(int p, double[] U, double[][] Pw)
        {
            this.p = p;
            this.U = U;
            this.Pw = Pw;
        }

        internal int n { get { return Pw.Length; } }
        internal double t0 { get { return U[p]; } }
        internal double t1 { get { return U[n]; } }

        internal static double[] H(double x, double y, double z, double w)
        {
            return new double[] { x * w, y * w, z * w, w };
        }

        internal bool isRational()
        {
            foreach (double[] q in Pw)
                if (Math.Abs(q[3] - 1.0) > 1e-12)
                    return true;
            return false;
        }

        /// <summary>Builds the curve from kernel data; a closed (periodic) curve is unwrapped.</summary>
        internal static EllanoNurbs From(EllanoBsplineKnot kd, List<EllanoPoint> pts, double[] weights)
        {
            int cnt = pts.Count;
            int p = kd.degree;
            double[][] P = new double[cnt][];
            for (int i = 0; i < cnt; i++)
                P[i] = H(pts[i].X, pts[i].Y, pts[i].Z, weights != null && i < weights.Length ? weights[i] : 1.0);
            double[] flat = kd.flatKnots();
            // A closed curve in the n + p + 1 form (Ge*dNurbsCurve(degree, points, true): -p..n) is
            // periodic on its last n + 1 knots; a clamped one is the open form of a closed loop.
            if (kd.closed && p >= 1 && flat.Length == cnt + p + 1 && !(flat[0] == flat[p] && flat[cnt] == flat[cnt + p]))
                flat = flat.Skip(p).ToArray();
            if (kd.closed && flat.Length == cnt + 1)
            {
                double period = flat[cnt] - flat[0];
                double[] Pu = new double[cnt + 2 * p + 1];
                for (int i = 0; i < Pu.Length; i++)
                {
                    int j = i - p;
                    int q = (int)Math.Floor((double)j / cnt);
                    Pu[i] = flat[j - q * cnt] + q * period;
                }
                double[][] Q = new double[cnt + p][];
                for (int i = 0; i < Q.Length; i++)
                    Q[i] = (double[])P[i % cnt].Clone();
                return new EllanoNurbs(p, Pu, Q);
            }
            if (kd.closed && flat.Length == cnt + 2 * p + 1)
            {
                double[][] Q = new double[cnt + p][];
                for (int i = 0; i < Q.Length; i++)
                    Q[i] = (double[])P[i % cnt].Clone();
                return new EllanoNurbs(p, flat, Q);
            }
            if (flat.Length != cnt + p + 1)
            {
                // Knots that do not fit the degree: the degree is taken from the counts when it
                // can be, otherwise the knots are made uniform and clamped.
                int q = flat.Length - cnt - 1;
                if (q >= 1)
                    return new EllanoNurbs(q, flat, P);
                flat = new EllanoBsplineKnot(Math.Max(1, Math.Min(p, cnt - 1)), cnt, false).flatKnots();
                return new EllanoNurbs(flat.Length - cnt - 1, flat, P);
            }
            return new EllanoNurbs(p, flat, P);
        }

        /// <summary>For a closed curve, t brought into [t0, t1).</summary>
        internal static double wrap(double t, EllanoNurbs n, bool closed)
        {
            if (!closed || (t >= n.t0 && t <= n.t1))
                return t;
            double period = n.t1 - n.t0;
            double r = (t - n.t0) % period;
            if (r < 0.0) r += period;
            return n.t0 + r;
        }

        internal int span(double t)
        {
            int nn = n;
            if (t >= U[nn])
            {
                int k = nn - 1;
                while (k > p && U[k] >= U[nn])
                    k--;
                return k;
            }
            if (t <= U[p])
            {
                int k = p;
                while (k < nn - 1 && U[k + 1] <= U[p])
                    k++;
                return k;
            }
            int lo = p, hi = nn;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (t < U[mid]) hi = mid; else lo = mid;
            }
            return lo;
        }

        /// <summary>Homogeneous point at t (de Boor).</summary>
        internal double[] evalH(double t)
        {
            int k = span(t);
            double[][] d = new double[p + 1][];
            for (int j = 0; j <= p; j++)
                d[j] = (double[])Pw[j + k - p].Clone();
            for (int r = 1; r <= p; r++)
            {
                for (int j = p; j >= r; j--)
                {
                    double den = U[j + 1 + k - r] - U[j + k - p];
                    double a = den == 0.0 ? 0.0 : (t - U[j + k - p]) / den;
                    for (int c = 0; c < 4; c++)
                        d[j][c] = (1.0 - a) * d[j - 1][c] + a * d[j][c];
                }
            }
            return d[p];
        }

        internal double[] eval(double t)
        {
            double[] h = evalH(t);
            double w = h[3] == 0.0 ? 1.0 : h[3];
            return new double[] { h[0] / w, h[1] / w, h[2] / w };
        }

        /// <summary>First derivative by a central difference inside the domain.</summary>
        internal double[] deriv(double t)
        {
            double h = (t1 - t0) * 1e-6;
            if (h <= 0.0) h = 1e-9;
            double a = Math.Max(t0, t - h), b = Math.Min(t1, t + h);
            if (b - a <= 0.0) return new double[3];
            double[] pa = eval(a), pb = eval(b);
            return new double[] { (pb[0] - pa[0]) / (b - a), (pb[1] - pa[1]) / (b - a), (pb[2] - pa[2]) / (b - a) };
        }

        internal int multiplicity(double t)
        {
            int m = 0;
            foreach (double u in U)
                if (u == t) m++;
            return m;
        }

        /// <summary>Inserts knot t once (Boehm).</summary>
        internal EllanoNurbs insert(double t)
        {
            int k = span(t);
            int nn = n;
            double[][] Q = new double[nn + 1][];
            for (int i = 0; i <= nn; i++)
            {
                if (i <= k - p) Q[i] = (double[])Pw[i].Clone();
                else if (i >= k + 1) Q[i] = (double[])Pw[i - 1].Clone();
                else
                {
                    double den = U[i + p] - U[i];
                    double a = den == 0.0 ? 0.0 : (t - U[i]) / den;
                    Q[i] = new double[4];
                    for (int c = 0; c < 4; c++)
                        Q[i][c] = (1.0 - a) * Pw[i - 1][c] + a * Pw[i][c];
                }
            }
            double[] V = new double[U.Length + 1];
            for (int i = 0; i <= k; i++) V[i] = U[i];
            V[k + 1] = t;
            for (int i = k + 1; i < U.Length; i++) V[i + 1] = U[i];
            return new EllanoNurbs(p, V, Q);
        }

        internal EllanoNurbs insert(double t, int times)
        {
            EllanoNurbs c = this;
            for (int i = 0; i < times; i++)
                c = c.insert(t);
            return c;
        }

        internal EllanoNurbs insertTo(double t, int mult)
        {
            int m = multiplicity(t);
            return m >= mult ? this : insert(t, mult - m);
        }

        /// <summary>The piece on [a, b] (a &lt; b) as a clamped curve.</summary>
        internal EllanoNurbs sub(double a, double b)
        {
            a = Math.Max(a, t0);
            b = Math.Min(b, t1);
            EllanoNurbs c = insertTo(a, p).insertTo(b, p);
            int k = c.span(a);
            while (k > c.p && c.U[k] > a) k--;
            int s = 0;
            while (c.U[s] < b) s++;
            List<double> V = new List<double>();
            for (int i = 0; i <= p; i++) V.Add(a);
            for (int j = k + 1; j <= s - 1; j++) V.Add(c.U[j]);
            for (int i = 0; i <= p; i++) V.Add(b);
            double[][] Q = new double[s - k + p][];
            for (int i = 0; i < Q.Length; i++)
                Q[i] = (double[])c.Pw[k - p + i].Clone();
            return new EllanoNurbs(p, V.ToArray(), Q);
        }

        /// <summary>The piece on a section, reversed when its increase is negative.</summary>
        internal EllanoNurbs sub(EllanoParameterSection s)
        {
            if (s.increase >= 0.0)
                return sub(s.start, s.end);
            return sub(s.end, s.start).reverse();
        }

        /// <summary>The same curve with its knots mapped onto 0..1 (a piece as split off).</summary>
        internal EllanoNurbs unit()
        {
            double[] V = new double[U.Length];
            for (int i = 0; i < V.Length; i++)
                V[i] = (U[i] - t0) / (t1 - t0);
            return new EllanoNurbs(p, V, Pw);
        }

        internal EllanoNurbs reverse()
        {
            int m = U.Length;
            double[] V = new double[m];
            for (int i = 0; i < m; i++)
                V[i] = t0 + t1 - U[m - 1 - i];
            double[][] Q = new double[n][];
            for (int i = 0; i < n; i++)
                Q[i] = (double[])Pw[n - 1 - i].Clone();
            return new EllanoNurbs(p, V, Q);
        }

        /// <summary>Distinct knots inside the domain, ends included.</summary>
        internal List<double> breaks()
        {
            List<double> b = new List<double>();
            for (int i = p; i <= n; i++)
                if (b.Count == 0 || U[i] > b[b.Count - 1])
                    b.Add(U[i]);
            return b;
        }

        /// <summary>Knots strictly inside the section, in its direction, with its ends.</summary>
        internal List<double> breaks(EllanoParameterSection s)
        {
            double lo = Math.Min(s.start, s.end), hi = Math.Max(s.start, s.end);
            List<double> l = new List<double> { lo };
            foreach (double u in breaks())
                if (u > lo && u < hi && u > l[l.Count - 1])
                    l.Add(u);
            l.Add(hi);
            if (s.increase < 0.0)
                l.Reverse();
            return l;
        }

        /// <summary>The Bezier pieces (each p + 1 homogeneous points) in order.</summary>
        internal List<double[][]> bezierSegments()
        {
            List<double> br = breaks();
            List<double[][]> segs = new List<double[][]>();
            for (int i = 0; i + 1 < br.Count; i++)
            {
                EllanoNurbs c = sub(br[i], br[i + 1]);
                segs.Add(c.Pw);
            }
            return segs;
        }

        static double[][] elevateBezier(double[][] P)
        {
            int pp = P.Length - 1;
            double[][] Q = new double[pp + 2][];
            for (int i = 0; i <= pp + 1; i++)
            {
                double a = (double)i / (pp + 1);
                Q[i] = new double[4];
                for (int c = 0; c < 4; c++)
                {
                    double v0 = i > 0 ? P[i - 1][c] : 0.0;
                    double v1 = i <= pp ? P[i][c] : 0.0;
                    Q[i][c] = a * v0 + (1.0 - a) * v1;
                }
            }
            return Q;
        }

        /// <summary>Raises the degree to q, exactly, through the Bezier pieces.</summary>
        internal EllanoNurbs elevate(int q)
        {
            if (q <= p) return this;
            List<double> br = breaks();
            List<double[][]> segs = bezierSegments();
            for (int i = 0; i < segs.Count; i++)
                for (int d = p; d < q; d++)
                    segs[i] = elevateBezier(segs[i]);
            return fromBeziers(q, segs, br);
        }

        /// <summary>Joins Bezier pieces (degree q) meeting at the given break parameters.</summary>
        internal static EllanoNurbs fromBeziers(int q, List<double[][]> segs, List<double> br)
        {
            List<double> V = new List<double>();
            List<double[]> P = new List<double[]>();
            for (int i = 0; i <= q; i++) V.Add(br[0]);
            for (int s = 0; s < segs.Count; s++)
            {
                for (int j = s == 0 ? 0 : 1; j <= q; j++)
                    P.Add(segs[s][j]);
                int mult = s == segs.Count - 1 ? q + 1 : q;
                for (int i = 0; i < mult; i++) V.Add(br[s + 1]);
            }
            return new EllanoNurbs(q, V.ToArray(), P.ToArray());
        }

        /// <summary>
        /// Joins curves end to end (C0), each raised to the highest degree; the parameter runs on
        /// from 0 with each piece keeping its own parameter length.
        /// </summary>
        internal static EllanoNurbs join(List<EllanoNurbs> parts)
        {
            int q = 1;
            foreach (EllanoNurbs c in parts) q = Math.Max(q, c.p);
            List<double[][]> segs = new List<double[][]>();
            List<double> br = new List<double> { 0.0 };
            foreach (EllanoNurbs c0 in parts)
            {
                EllanoNurbs c = c0.elevate(q);
                List<double> b = c.breaks();
                List<double[][]> s = c.bezierSegments();
                for (int i = 0; i < s.Count; i++)
                {
                    segs.Add(unitEnds(s[i]));
                    br.Add(br[br.Count - 1] + (b[i + 1] - b[i]));
                }
            }
            if (segs.Count == 0) return null;
            return fromBeziers(q, segs, br);
        }

        /// <summary>
        /// The same rational Bezier piece with both end weights 1 (weights scaled by rho^i, which
        /// keeps the shape), so that pieces of different curves can share their joining point.
        /// </summary>
        static double[][] unitEnds(double[][] P)
        {
            int d = P.Length - 1;
            double w0 = P[0][3], wd = P[d][3];
            if (d == 0 || w0 <= 0.0 || wd <= 0.0 || (w0 == 1.0 && wd == 1.0))
                return P;
            double rho = Math.Pow(w0 / wd, 1.0 / d);
            double[][] Q = new double[d + 1][];
            for (int i = 0; i <= d; i++)
            {
                double f = Math.Pow(rho, i) / w0;
                Q[i] = new double[] { P[i][0] * f, P[i][1] * f, P[i][2] * f, P[i][3] * f };
            }
            return Q;
        }

        /// <summary>Control points as kernel points of the given dimension, and the weights.</summary>
        internal List<EllanoPoint> points(int dim, out double[] weights)
        {
            List<EllanoPoint> l = new List<EllanoPoint>(n);
            weights = new double[n];
            for (int i = 0; i < n; i++)
            {
                double w = Pw[i][3] == 0.0 ? 1.0 : Pw[i][3];
                weights[i] = Pw[i][3];
                if (dim == 2) l.Add(new Ellano2dPoint(Pw[i][0] / w, Pw[i][1] / w));
                else l.Add(new Ellano3dPoint(Pw[i][0] / w, Pw[i][1] / w, Pw[i][2] / w));
            }
            return l;
        }

        internal EllanoBsplineKnot knot()
        {
            return new EllanoBsplineKnot(p, n, false, (double[])U.Clone());
        }

        /// <summary>The kernel curve: rational when asked or when a weight is not 1.</summary>
        internal EllanoCurve toCurve(int dim, bool rational)
        {
            double[] w;
            List<EllanoPoint> pts = points(dim, out w);
            if (rational || isRational())
            {
                if (dim == 2) return new Ellano2dRationalBsplineCurve(knot(), pts, w);
                return new Ellano3dRationalBsplineCurve(knot(), pts, w);
            }
            if (dim == 2) return new Ellano2dBsplineCurve(knot(), pts);
            return new Ellano3dBsplineCurve(knot(), pts);
        }

        // ---------------------------------------------------------------- fitting

        /// <summary>The p + 1 non-zero basis functions at t in span k.</summary>
        internal static double[] basis(int k, double t, int p, double[] U)
        {
            double[] N = new double[p + 1];
            double[] left = new double[p + 1], right = new double[p + 1];
            N[0] = 1.0;
            for (int j = 1; j <= p; j++)
            {
                left[j] = t - U[k + 1 - j];
                right[j] = U[k + j] - t;
                double saved = 0.0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double tmp = den == 0.0 ? 0.0 : N[r] / den;
                    N[r] = saved + right[r + 1] * tmp;
                    saved = left[j - r] * tmp;
                }
                N[j] = saved;
            }
            return N;
        }

        /// <summary>Solves A X = B (A square) by Gaussian elimination; null when singular.</summary>
        internal static double[][] solve(double[,] A, double[][] B)
        {
            int n = B.Length, m = B[0].Length;
            double[,] a = (double[,])A.Clone();
            double[][] b = new double[n][];
            for (int i = 0; i < n; i++) b[i] = (double[])B[i].Clone();
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                if (Math.Abs(a[piv, c]) < 1e-14) return null;
                if (piv != c)
                {
                    for (int k = 0; k < n; k++) { double t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t; }
                    double[] tb = b[c]; b[c] = b[piv]; b[piv] = tb;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c] / a[c, c];
                    if (f == 0.0) continue;
                    for (int k = c; k < n; k++) a[r, k] -= f * a[c, k];
                    for (int k = 0; k < m; k++) b[r][k] -= f * b[c][k];
                }
            }
            for (int r = 0; r < n; r++)
                for (int k = 0; k < m; k++) b[r][k] /= a[r, r];
            return b;
        }

        static double[] chordParams(double[][] Q, bool closed)
        {
            int m = Q.Length;
            double[] t = new double[closed ? m + 1 : m];
            for (int i = 1; i < t.Length; i++)
            {
                double[] a = Q[i - 1], b = Q[i % m];
                double d = Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
                t[i] = t[i - 1] + Math.Max(d, 1e-12);
            }
            double total = t[t.Length - 1];
            for (int i = 0; i < t.Length; i++) t[i] /= total;
            return t;
        }

        static double[][] xyz(List<EllanoPoint> pts)
        {
            double[][] Q = new double[pts.Count][];
            for (int i = 0; i < Q.Length; i++) Q[i] = new double[] { pts[i].X, pts[i].Y, pts[i].Z };
            return Q;
        }

        static List<double[]> dedupe(double[][] Q, bool closed)
        {
            List<double[]> l = new List<double[]>();
            foreach (double[] q in Q)
            {
                if (l.Count > 0)
                {
                    double[] a = l[l.Count - 1];
                    if (Math.Abs(a[0] - q[0]) + Math.Abs(a[1] - q[1]) + Math.Abs(a[2] - q[2]) < 1e-12) continue;
                }
                l.Add(q);
            }
            if (closed && l.Count > 2)
            {
                double[] a = l[0], q = l[l.Count - 1];
                if (Math.Abs(a[0] - q[0]) + Math.Abs(a[1] - q[1]) + Math.Abs(a[2] - q[2]) < 1e-12) l.RemoveAt(l.Count - 1);
            }
            return l;
        }

        /// <summary>
        /// Periodic knot vector of a closed curve with m control points on the period knots T
        /// (T.Length == m + 1), unwrapped by p on each side.
        /// </summary>
        static double[] periodicKnots(double[] T, int m, int p)
        {
            double period = T[m] - T[0];
            double[] V = new double[m + 2 * p + 1];
            for (int i = 0; i < V.Length; i++)
            {
                int j = i - p;
                int q = (int)Math.Floor((double)j / m);
                V[i] = T[j - q * m] + q * period;
            }
            return V;
        }

        /// <summary>Row of basis values of the control points (periodic: wrapped) at t.</summary>
        static void basisRow(double t, int p, double[] U, int ctrl, bool periodic, double[] row)
        {
            Array.Clear(row, 0, row.Length);
            int top = periodic ? ctrl + p : ctrl;
            EllanoNurbs probe = new EllanoNurbs(p, U, new double[top][]);
            int k = probe.span(t);
            double[] N = basis(k, t, p, U);
            for (int j = 0; j <= p; j++)
                row[(k - p + j) % ctrl] += N[j];
        }

        /// <summary>Global interpolation through the points (chord-length parameters), degree up to 3.</summary>
        internal static EllanoCurve Interpolate(List<EllanoPoint> points, bool closed, int dim, int degree = 3)
        {
            if (points == null) return null;
            List<double[]> Q = dedupe(xyz(points), closed);
            if (Q.Count < 2) return null;
            if (closed && Q.Count < 3) closed = false;
            return interpolate(Q.ToArray(), closed, dim, degree, chordParams(Q.ToArray(), closed));
        }

        /// <summary>
        /// Interpolation on evenly spaced parameters, every point kept: the same point count
        /// always gives the same knots (used for surface columns).
        /// </summary>
        internal static EllanoCurve InterpolateUniform(List<EllanoPoint> points, bool closed)
        {
            double[][] Q = xyz(points);
            int m = Q.Length;
            if (m < 2) return null;
            if (closed && m < 3) closed = false;
            double[] t = new double[closed ? m + 1 : m];
            for (int i = 0; i < t.Length; i++) t[i] = (double)i / (t.Length - 1);
            return interpolate(Q, closed, 3, 3, t);
        }

        static EllanoCurve interpolate(double[][] Q, bool closed, int dim, int degree, double[] t)
        {
            int m = Q.Length;
            int p = Math.Max(1, Math.Min(degree, m - 1));
            double[] U;
            if (closed)
            {
                U = periodicKnots(shiftForDegree(t, p), m, p);
            }
            else
            {
                U = new double[m + p + 1];
                for (int i = 0; i <= p; i++) { U[i] = 0.0; U[m + i] = 1.0; }
                for (int j = 1; j < m - p; j++)
                {
                    double s = 0.0;
                    for (int i = j; i < j + p; i++) s += t[i];
                    U[j + p] = s / p;
                }
            }
            double[,] A = new double[m, m];
            double[] row = new double[m];
            for (int i = 0; i < m; i++)
            {
                basisRow(t[i], p, U, m, closed, row);
                for (int j = 0; j < m; j++) A[i, j] = row[j];
            }
            double[][] P = solve(A, Q);
            if (P == null) return null;
            return make(p, U, P, closed, dim, t);
        }

        /// <summary>
        /// For even degree the periodic knots sit between the data parameters, which keeps the
        /// periodic system regular.
        /// </summary>
        static double[] shiftForDegree(double[] t, int p)
        {
            if (p % 2 == 1) return t;
            int m = t.Length - 1;
            double[] s = new double[m + 1];
            for (int i = 0; i < m; i++) s[i] = 0.5 * (t[i] + t[i + 1]) - 0.5 * t[1];
            s[m] = s[0] + 1.0;
            return s;
        }

        static EllanoCurve make(int p, double[] U, double[][] P, bool closed, int dim, double[] periodKnots)
        {
            int m = P.Length;
            List<EllanoPoint> pts = new List<EllanoPoint>(m);
            foreach (double[] q in P)
                pts.Add(dim == 2 ? (EllanoPoint)new Ellano2dPoint(q[0], q[1]) : new Ellano3dPoint(q[0], q[1], q[2]));
            double[] knots = U;
            if (closed)
            {
                knots = new double[m + 1];
                for (int i = 0; i <= m; i++) knots[i] = U[p + i];
            }
            EllanoBsplineKnot kd = new EllanoBsplineKnot(p, m, closed, knots);
            if (dim == 2) return new Ellano2dBsplineCurve(kd, pts);
            return new Ellano3dBsplineCurve(kd, pts);
        }

        /// <summary>
        /// Least-squares approximation: the fewest control points (up to one per point, which
        /// interpolates) whose curve passes within tol of every point.
        /// </summary>
        internal static EllanoCurve Approximate(List<EllanoPoint> points, bool closed, double tol, int dim)
        {
            if (points == null) return null;
            List<double[]> Ql = dedupe(xyz(points), closed);
            double[][] Q = Ql.ToArray();
            int nq = Q.Length;
            if (nq < 2) return null;
            if (closed && nq < 3) closed = false;
            int p = Math.Min(3, nq - 1);
            double[] t = chordParams(Q, closed);
            int ctrl = Math.Min(nq, closed ? Math.Max(p + 1, 4) : p + 1);
            while (true)
            {
                if (ctrl >= nq)
                    return Interpolate(points, closed, dim);
                double[] U;
                if (closed)
                {
                    double[] T = new double[ctrl + 1];
                    for (int i = 0; i <= ctrl; i++) T[i] = (double)i / ctrl;
                    U = periodicKnots(T, ctrl, p);
                }
                else
                {
                    U = new double[ctrl + p + 1];
                    for (int i = 0; i <= p; i++) { U[i] = 0.0; U[ctrl + i] = 1.0; }
                    double d = (double)(nq) / (ctrl - p);
                    for (int j = 1; j < ctrl - p; j++)
                    {
                        int i = (int)(j * d);
                        double a = j * d - i;
                        U[p + j] = (1.0 - a) * t[Math.Max(0, i - 1)] + a * t[Math.Min(i, nq - 1)];
                    }
                }
                double[,] NtN = new double[ctrl, ctrl];
                double[][] NtQ = new double[ctrl][];
                for (int i = 0; i < ctrl; i++) NtQ[i] = new double[3];
                double[] row = new double[ctrl];
                double[][] rows = new double[nq][];
                for (int i = 0; i < nq; i++)
                {
                    basisRow(t[i], p, U, ctrl, closed, row);
                    rows[i] = (double[])row.Clone();
                    for (int a = 0; a < ctrl; a++)
                    {
                        if (row[a] == 0.0) continue;
                        for (int b = 0; b < ctrl; b++) NtN[a, b] += row[a] * row[b];
                        for (int c = 0; c < 3; c++) NtQ[a][c] += row[a] * Q[i][c];
                    }
                }
                double[][] P = solve(NtN, NtQ);
                if (P != null)
                {
                    double err = 0.0;
                    for (int i = 0; i < nq; i++)
                    {
                        double[] s = new double[3];
                        for (int a = 0; a < ctrl; a++)
                            for (int c = 0; c < 3; c++) s[c] += rows[i][a] * P[a][c];
                        double e = Math.Sqrt((s[0] - Q[i][0]) * (s[0] - Q[i][0]) + (s[1] - Q[i][1]) * (s[1] - Q[i][1]) + (s[2] - Q[i][2]) * (s[2] - Q[i][2]));
                        err = Math.Max(err, e);
                    }
                    if (err <= tol)
                        return make(p, U, P, closed, dim, null);
                }
                ctrl = Math.Max(ctrl + 1, (int)(ctrl * 1.5));
            }
        }
    }
}
