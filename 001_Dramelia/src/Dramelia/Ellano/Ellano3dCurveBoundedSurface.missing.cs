using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// A surface cut out of its basis by closed curves in the basis's (u, v) plane; its domain is
    /// the box of the outer boundary.
    /// </summary>
    public partial class Ellano3dCurveBoundedSurface
    {
        public Ellano3dCurveBoundedSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            List<EllanoPoint> pts = m_outerBoundary.asEllanoPolyline(1e-6).points;
            double u0 = double.MaxValue, u1 = double.MinValue, v0 = double.MaxValue, v1 = double.MinValue;
            foreach (EllanoPoint p in pts)
            {
                u0 = Math.Min(u0, p.X); u1 = Math.Max(u1, p.X);
                v0 = Math.Min(v0, p.Y); v1 = Math.Max(v1, p.Y);
            }
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, false, new EllanoParameterSection(u0, u1 - u0)),
                new EllanoParameterDomain(true, false, new EllanoParameterSection(v0, v1 - v0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return m_basisSurface.coordinatesAt(uParameter, vParameter);
        }

        public override List<Ellano3dPoint> tangentVectorsAt(double uParameter, double vParameter)
        {
            return m_basisSurface.tangentVectorsAt(uParameter, vParameter);
        }

        /// <summary>(u, v) against the bounded region: 0 on a boundary, 1 inside, 2 outside.</summary>
        internal int isInsideUV(double u, double v)
        {
            Ellano2dPoint p = new Ellano2dPoint(u, v);
            int r = m_outerBoundary.isInside(p);
            if (r != 1 || m_innerBoundaries == null)
                return r;
            foreach (Ellano2dCompositeCurve h in m_innerBoundaries)
            {
                int k = h.isInside(p);
                if (k == 0)
                    return 0;
                if (k == 1)
                    return 2;
            }
            return 1;
        }

        /// <summary>
        /// Triangles covering the region (boundaries flattened within tol in the (u, v) plane,
        /// holes bridged into the outer loop, ear clipping), mapped onto the basis surface.
        /// </summary>
        public List<List<Ellano3dPoint>> asArrayOfTriangles(double tol, double angleTol)
        {
            List<double[]> poly = loop(m_outerBoundary, tol, true);
            if (poly.Count < 3)
                return null;
            if (m_innerBoundaries != null)
            {
                List<List<double[]>> holes = new List<List<double[]>>();
                foreach (Ellano2dCompositeCurve h in m_innerBoundaries)
                {
                    List<double[]> l = loop(h, tol, false);
                    if (l.Count >= 3)
                        holes.Add(l);
                }
                holes.Sort((a, b) => maxX(b).CompareTo(maxX(a)));
                foreach (List<double[]> h in holes)
                    poly = bridge(poly, h);
            }
            List<List<Ellano3dPoint>> tris = new List<List<Ellano3dPoint>>();
            List<double[]> rest = new List<double[]>(poly);
            while (rest.Count > 3)
            {
                bool cut = false;
                for (int i = 0; i < rest.Count && !cut; i++)
                {
                    double[] a = rest[(i - 1 + rest.Count) % rest.Count], b = rest[i], c = rest[(i + 1) % rest.Count];
                    if (cross(a, b, c) <= 0.0)
                        continue;
                    bool empty = true;
                    foreach (double[] q in rest)
                    {
                        if (q == a || q == b || q == c || (q[0] == a[0] && q[1] == a[1]) || (q[0] == b[0] && q[1] == b[1]) || (q[0] == c[0] && q[1] == c[1]))
                            continue;
                        if (cross(a, b, q) >= 0.0 && cross(b, c, q) >= 0.0 && cross(c, a, q) >= 0.0)
                        {
                            empty = false;
                            break;
                        }
                    }
                    if (!empty)
                        continue;
                    tris.Add(triangle(a, b, c));
                    rest.RemoveAt(i);
                    cut = true;
                }
                if (!cut)
                    break;
            }
            for (int i = 1; i + 1 < rest.Count; i++)
                if (cross(rest[0], rest[i], rest[i + 1]) != 0.0)
                    tris.Add(triangle(rest[0], rest[i], rest[i + 1]));
            return tris;
        }

        List<Ellano3dPoint> triangle(double[] a, double[] b, double[] c)
        {
            return new List<Ellano3dPoint> { coordinatesAt(a[0], a[1]), coordinatesAt(b[0], b[1]), coordinatesAt(c[0], c[1]) };
        }

        static double cross(double[] a, double[] b, double[] c)
        {
            return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
        }

        static double maxX(List<double[]> l)
        {
            double m = double.MinValue;
            foreach (double[] p in l) m = Math.Max(m, p[0]);
            return m;
        }

        /// <summary>The boundary as a loop without a repeated end, counter-clockwise when ccw.</summary>
        static List<double[]> loop(Ellano2dCompositeCurve c, double tol, bool ccw)
        {
            List<double[]> l = new List<double[]>();
            foreach (EllanoPoint p in c.asEllanoPolyline(Math.Max(tol, 1e-9)).points)
                if (l.Count == 0 || Math.Abs(l[l.Count - 1][0] - p.X) + Math.Abs(l[l.Count - 1][1] - p.Y) > 1e-12)
                    l.Add(new double[] { p.X, p.Y });
            if (l.Count > 1 && Math.Abs(l[0][0] - l[l.Count - 1][0]) + Math.Abs(l[0][1] - l[l.Count - 1][1]) <= 1e-12)
                l.RemoveAt(l.Count - 1);
            double s = 0.0;
            for (int i = 0; i < l.Count; i++)
                s += l[i][0] * l[(i + 1) % l.Count][1] - l[(i + 1) % l.Count][0] * l[i][1];
            if ((s > 0.0) != ccw)
                l.Reverse();
            return l;
        }

        /// <summary>Joins a (clockwise) hole into the loop by a cut from its rightmost point.</summary>
        static List<double[]> bridge(List<double[]> poly, List<double[]> hole)
        {
            int im = 0;
            for (int i = 1; i < hole.Count; i++)
                if (hole[i][0] > hole[im][0]) im = i;
            double[] m = hole[im];
            int best = -1;
            double bestX = double.MaxValue;
            for (int i = 0; i < poly.Count; i++)
            {
                double[] a = poly[i], b = poly[(i + 1) % poly.Count];
                if ((a[1] > m[1]) == (b[1] > m[1]))
                    continue;
                double x = a[0] + (m[1] - a[1]) * (b[0] - a[0]) / (b[1] - a[1]);
                if (x >= m[0] && x < bestX)
                {
                    bestX = x;
                    best = a[0] > b[0] ? i : (i + 1) % poly.Count;
                }
            }
            if (best < 0)
            {
                double d = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    double e = (poly[i][0] - m[0]) * (poly[i][0] - m[0]) + (poly[i][1] - m[1]) * (poly[i][1] - m[1]);
                    if (e < d) { d = e; best = i; }
                }
            }
            List<double[]> r = new List<double[]>(poly.Count + hole.Count + 2);
            for (int i = 0; i <= best; i++) r.Add(poly[i]);
            for (int k = 0; k <= hole.Count; k++) r.Add(hole[(im + k) % hole.Count]);
            r.Add(poly[best]);
            for (int i = best + 1; i < poly.Count; i++) r.Add(poly[i]);
            return r;
        }
    }
}
