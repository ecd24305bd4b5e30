// Stand-in for the native kernel's NURBS surface routines: tensor-product evaluation, opening a
// closed direction, knot insertion, reversal, grids, iso curves, grid interpolation, and the
// skinning / sweep constructions, done row by row with the curve routines of EllanoNurbs.
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Holds a NURBS surface as degrees p and q, knot vectors U and V, and a grid of homogeneous
    /// control points (x, y, z, weight), which are divided by the weight when evaluated; most of
    /// its work reuses the EllanoNurbs curve routines on single rows or columns of that grid. From
    /// fits the given points column by column with the u knots, then refits the resulting
    /// homogeneous rows with the v knots. map and iso likewise work on one direction at a time,
    /// while eval, grid and toSurface read the grid directly. grid nearly doubles its sample counts
    /// in each round, for at most six rounds. It stops once the centre of every cell lies within
    /// tol of the average of that cell's corners, or once there are more than 40000 points. Skin
    /// first brings the curves to one degree, a 0..1 parameter and shared knots. It then
    /// interpolates each control point position, and separately each weight, across the curves to
    /// form the v direction.
    /// </summary>
    internal sealed class EllanoNurbsSurface
    {
        internal int p, q;
        internal double[] U, V;
        internal double[,][] Pw;

        internal EllanoNurbsSurface(int p, double[] U, int q, double[] V, double[,][] Pw)
        {
            this.p = p;
            this.U = U;
            this.q = q;
            this.V = V;
            this.Pw = Pw;
        }

        internal int nu { get { return Pw.GetLength(0); } }
        internal int nv { get { return Pw.GetLength(1); } }

        internal static EllanoNurbsSurface From(EllanoBsplineKnot uk, EllanoBsplineKnot vk, Ellano3dPoint[,] cp, double[,] w)
        {
            int n0 = cp.GetLength(0), n1 = cp.GetLength(1);
            EllanoNurbs[] cols = new EllanoNurbs[n1];
            for (int j = 0; j < n1; j++)
            {
                List<EllanoPoint> pts = new List<EllanoPoint>(n0);
                double[] wt = new double[n0];
                for (int i = 0; i < n0; i++)
                {
                    pts.Add(cp[i, j]);
                    wt[i] = w == null ? 1.0 : w[i, j];
                }
                cols[j] = EllanoNurbs.From(uk, pts, wt);
            }
            int m0 = cols[0].n;
            EllanoNurbs[] rows = new EllanoNurbs[m0];
            for (int i = 0; i < m0; i++)
            {
                List<EllanoPoint> pts = new List<EllanoPoint>(n1);
                double[] wt = new double[n1];
                for (int j = 0; j < n1; j++)
                {
                    double[] h = cols[j].Pw[i];
                    pts.Add(new Ellano3dPoint(h[0] / h[3], h[1] / h[3], h[2] / h[3]));
                    wt[j] = h[3];
                }
                rows[i] = EllanoNurbs.From(vk, pts, wt);
            }
            double[,][] P = new double[m0, rows[0].n][];
            for (int i = 0; i < m0; i++)
                for (int j = 0; j < rows[0].n; j++)
                    P[i, j] = rows[i].Pw[j];
            return new EllanoNurbsSurface(cols[0].p, cols[0].U, rows[0].p, rows[0].U, P);
        }

        EllanoNurbs probeU() { return new EllanoNurbs(p, U, new double[nu][]); }
        EllanoNurbs probeV() { return new EllanoNurbs(q, V, new double[nv][]); }

        internal double u0 { get { return U[p]; } }
        internal double u1 { get { return U[nu]; } }
        internal double v0 { get { return V[q]; } }
        internal double v1 { get { return V[nv]; } }

        internal double[] eval(double u, double v)
        {
            int ku = probeU().span(u), kv = probeV().span(v);
            double[] Nu = EllanoNurbs.basis(ku, u, p, U), Nv = EllanoNurbs.basis(kv, v, q, V);
            double[] s = new double[4];
            for (int a = 0; a <= p; a++)
                for (int b = 0; b <= q; b++)
                {
                    double[] h = Pw[ku - p + a, kv - q + b];
                    double f = Nu[a] * Nv[b];
                    for (int c = 0; c < 4; c++) s[c] += f * h[c];
                }
            double w = s[3] == 0.0 ? 1.0 : s[3];
            return new double[] { s[0] / w, s[1] / w, s[2] / w };
        }

        /// <summary>Column j (along u) as a curve.</summary>
        internal EllanoNurbs column(int j)
        {
            double[][] P = new double[nu][];
            for (int i = 0; i < nu; i++) P[i] = Pw[i, j];
            return new EllanoNurbs(p, U, P);
        }

        /// <summary>Row i (along v) as a curve.</summary>
        internal EllanoNurbs row(int i)
        {
            double[][] P = new double[nv][];
            for (int j = 0; j < nv; j++) P[j] = Pw[i, j];
            return new EllanoNurbs(q, V, P);
        }

        /// <summary>Applies a curve operation to every column (dir 0) or row (dir 1).</summary>
        internal EllanoNurbsSurface map(int dir, Func<EllanoNurbs, EllanoNurbs> op)
        {
            if (dir == 0)
            {
                EllanoNurbs[] c = new EllanoNurbs[nv];
                for (int j = 0; j < nv; j++) c[j] = op(column(j));
                double[,][] P = new double[c[0].n, nv][];
                for (int i = 0; i < c[0].n; i++)
                    for (int j = 0; j < nv; j++) P[i, j] = c[j].Pw[i];
                return new EllanoNurbsSurface(c[0].p, c[0].U, q, V, P);
            }
            EllanoNurbs[] r = new EllanoNurbs[nu];
            for (int i = 0; i < nu; i++) r[i] = op(row(i));
            double[,][] Q = new double[nu, r[0].n][];
            for (int i = 0; i < nu; i++)
                for (int j = 0; j < r[0].n; j++) Q[i, j] = r[i].Pw[j];
            return new EllanoNurbsSurface(p, U, r[0].p, r[0].U, Q);
        }

        internal bool isRational()
        {
            foreach (double[] h in Pw)
                if (Math.Abs(h[3] - 1.0) > 1e-12) return true;
            return false;
        }

        /// <summary>The kernel surface (rational when asked or when a weight is not 1).</summary>
        internal EllanoBoundedSurface toSurface(bool rational)
        {
            Ellano3dPoint[,] cp = new Ellano3dPoint[nu, nv];
            double[,] w = new double[nu, nv];
            for (int i = 0; i < nu; i++)
                for (int j = 0; j < nv; j++)
                {
                    double[] h = Pw[i, j];
                    double ww = h[3] == 0.0 ? 1.0 : h[3];
                    cp[i, j] = new Ellano3dPoint(h[0] / ww, h[1] / ww, h[2] / ww);
                    w[i, j] = h[3];
                }
            EllanoBsplineKnot uk = new EllanoBsplineKnot(p, nu, false, (double[])U.Clone());
            EllanoBsplineKnot vk = new EllanoBsplineKnot(q, nv, false, (double[])V.Clone());
            if (rational || isRational())
                return new Ellano3dRationalBsplineSurface(uk, vk, cp, w);
            return new Ellano3dBsplineSurface(uk, vk, cp);
        }

        /// <summary>Points over the domain, more where the surface bends, within tol of it.</summary>
        internal Ellano3dPoint[,] grid(double tol)
        {
            tol = Math.Max(tol, 1e-9);
            int cu = Math.Max(2, (probeU().breaks().Count - 1) * p + 1), cv = Math.Max(2, (probeV().breaks().Count - 1) * q + 1);
            for (int it = 0; it < 6; it++)
            {
                double err = 0.0;
                for (int i = 0; i + 1 < cu; i++)
                    for (int j = 0; j + 1 < cv; j++)
                    {
                        double ua = u0 + (u1 - u0) * i / (cu - 1), ub = u0 + (u1 - u0) * (i + 1) / (cu - 1);
                        double va = v0 + (v1 - v0) * j / (cv - 1), vb = v0 + (v1 - v0) * (j + 1) / (cv - 1);
                        double[] m = eval(0.5 * (ua + ub), 0.5 * (va + vb));
                        double[] a = eval(ua, va), b = eval(ub, vb), c = eval(ua, vb), d = eval(ub, va);
                        double[] avg = { (a[0] + b[0] + c[0] + d[0]) / 4, (a[1] + b[1] + c[1] + d[1]) / 4, (a[2] + b[2] + c[2] + d[2]) / 4 };
                        err = Math.Max(err, Vec.Dist(m, avg));
                    }
                if (err <= tol || cu * cv > 40000)
                    break;
                cu = 2 * cu - 1;
                cv = 2 * cv - 1;
            }
            Ellano3dPoint[,] g = new Ellano3dPoint[cu, cv];
            for (int i = 0; i < cu; i++)
                for (int j = 0; j < cv; j++)
                {
                    double[] s = eval(u0 + (u1 - u0) * i / (cu - 1), v0 + (v1 - v0) * j / (cv - 1));
                    g[i, j] = new Ellano3dPoint(s[0], s[1], s[2]);
                }
            return g;
        }

        /// <summary>The curve at u = t (dir 0, running in v) or at v = t (dir 1, running in u).</summary>
        internal EllanoNurbs iso(int dir, double t)
        {
            if (dir == 0)
            {
                int k = probeU().span(t);
                double[] N = EllanoNurbs.basis(k, t, p, U);
                double[][] P = new double[nv][];
                for (int j = 0; j < nv; j++)
                {
                    P[j] = new double[4];
                    for (int a = 0; a <= p; a++)
                        for (int c = 0; c < 4; c++) P[j][c] += N[a] * Pw[k - p + a, j][c];
                }
                return new EllanoNurbs(q, V, P);
            }
            else
            {
                int k = probeV().span(t);
                double[] N = EllanoNurbs.basis(k, t, q, V);
                double[][] P = new double[nu][];
                for (int i = 0; i < nu; i++)
                {
                    P[i] = new double[4];
                    for (int b = 0; b <= q; b++)
                        for (int c = 0; c < 4; c++) P[i][c] += N[b] * Pw[i, k - q + b][c];
                }
                return new EllanoNurbs(p, U, P);
            }
        }

        // ------------------------------------------------------------- constructions

        /// <summary>Makes curves share degree and knots (clamped, parameter rescaled to 0..1).</summary>
        static List<EllanoNurbs> compatible(List<EllanoNurbs> curves)
        {
            int deg = 1;
            foreach (EllanoNurbs c in curves) deg = Math.Max(deg, c.p);
            List<EllanoNurbs> l = new List<EllanoNurbs>();
            foreach (EllanoNurbs c0 in curves)
            {
                EllanoNurbs c = c0.sub(c0.t0, c0.t1).elevate(deg);
                double a = c.t0, b = c.t1;
                double[] W = new double[c.U.Length];
                for (int i = 0; i < W.Length; i++) W[i] = (c.U[i] - a) / (b - a);
                l.Add(new EllanoNurbs(deg, W, c.Pw));
            }
            SortedSet<double> all = new SortedSet<double>();
            foreach (EllanoNurbs c in l)
                foreach (double u in c.breaks()) all.Add(Math.Round(u, 12));
            for (int k = 0; k < l.Count; k++)
            {
                EllanoNurbs c = l[k];
                foreach (double u in all)
                {
                    if (u <= 0.0 || u >= 1.0) continue;
                    int have = 0;
                    foreach (double x in c.U) if (Math.Abs(x - u) < 1e-12) have++;
                    int need = maxMult(l, u);
                    if (need > have) c = c.insert(u, need - have);
                }
                l[k] = c;
            }
            return l;
        }

        static int maxMult(List<EllanoNurbs> l, double u)
        {
            int m = 0;
            foreach (EllanoNurbs c in l)
            {
                int k = 0;
                foreach (double x in c.U) if (Math.Abs(x - u) < 1e-12) k++;
                m = Math.Max(m, k);
            }
            return m;
        }

        /// <summary>
        /// Lofts through the curves: made compatible in u, then each column of control points is
        /// interpolated in v (closed gives a periodic v direction).
        /// </summary>
        internal static EllanoNurbsSurface Skin(List<EllanoNurbs> curves, bool closed)
        {
            if (curves == null || curves.Count < 2) return null;
            List<EllanoNurbs> l = compatible(curves);
            int n = l[0].n;
            foreach (EllanoNurbs c in l) if (c.n != n) return null;
            EllanoNurbs[] cols = new EllanoNurbs[n];
            for (int i = 0; i < n; i++)
            {
                List<EllanoPoint> pts = new List<EllanoPoint>(l.Count);
                foreach (EllanoNurbs c in l)
                    pts.Add(new Ellano3dPoint(c.Pw[i][0], c.Pw[i][1], c.Pw[i][2]));
                EllanoCurve ip = EllanoNurbs.InterpolateUniform(pts, closed);
                if (ip == null) return null;
                cols[i] = ip.toNurbs(ip.parameterSection());
            }
            int m = cols[0].n;
            double[,][] P = new double[n, m][];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                {
                    double[] h = cols[i].Pw[j];
                    P[i, j] = h;
                }
            // The columns interpolated the weighted points; the weights are interpolated alike.
            for (int i = 0; i < n; i++)
            {
                List<EllanoPoint> wp = new List<EllanoPoint>(l.Count);
                foreach (EllanoNurbs c in l) wp.Add(new Ellano3dPoint(c.Pw[i][3], 0.0, 0.0));
                EllanoCurve wc = EllanoNurbs.InterpolateUniform(wp, closed);
                EllanoNurbs wn = wc.toNurbs(wc.parameterSection());
                for (int j = 0; j < m; j++)
                    P[i, j] = new double[] { P[i, j][0], P[i, j][1], P[i, j][2], wn.Pw[j][0] };
            }
            return new EllanoNurbsSurface(l[0].p, l[0].U, cols[0].p, cols[0].U, P);
        }
    }
}
