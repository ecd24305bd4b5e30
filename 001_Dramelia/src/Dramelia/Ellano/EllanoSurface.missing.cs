using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>
    /// The evaluating half of EllanoSurface: each kind gives its (u, v) domain and its point at
    /// (u, v); tangents, projection of a point, iso curves and conversion to NURBS are worked out
    /// here from those.
    /// </summary>
    public abstract partial class EllanoSurface
    {
        public abstract EllanoUVParameterDomain getParameterDomain();

        public abstract Ellano3dPoint coordinatesAt(double uParameter, double vParameter);

        /// <summary>The u and v first derivatives, by central differences.</summary>
        public virtual List<Ellano3dPoint> tangentVectorsAt(double uParameter, double vParameter)
        {
            double hu = step(uParameterDomain), hv = step(vParameterDomain);
            Ellano3dPoint du = (coordinatesAt(uParameter + hu, vParameter) - coordinatesAt(uParameter - hu, vParameter)) * (0.5 / hu);
            Ellano3dPoint dv = (coordinatesAt(uParameter, vParameter + hv) - coordinatesAt(uParameter, vParameter - hv)) * (0.5 / hv);
            return new List<Ellano3dPoint> { du, dv };
        }

        static double step(EllanoParameterDomain d)
        {
            double span = d.finite && d.section != null ? Math.Abs(d.section.increase) : 1.0;
            return Math.Max(span, 1e-9) * 1e-6;
        }

        /// <summary>The section used for sampling: the domain, or a window of an infinite direction.</summary>
        internal virtual EllanoParameterSection window(EllanoParameterDomain d, double size)
        {
            if (d.finite || d.section == null)
                return d.section;
            return new EllanoParameterSection(-size, 2 * size);
        }

        /// <summary>
        /// A rational B-spline surface over the sections: exact for the B-spline kinds, else
        /// interpolated through a grid of the surface's points.
        /// </summary>
        public virtual Ellano3dRationalBsplineSurface asEllanoRationalBspline(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            EllanoNurbsSurface n = toNurbs(uSection, vSection);
            return n == null ? null : (Ellano3dRationalBsplineSurface)n.toSurface(true);
        }

        public virtual Ellano3dBsplineSurface asEllanoBspline(double tol, EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            EllanoNurbsSurface n = toNurbs(uSection, vSection);
            if (n == null)
                return null;
            if (n.isRational())
                n = gridNurbs(uSection, vSection, Math.Max(tol, 1e-9));
            return n == null ? null : (Ellano3dBsplineSurface)n.toSurface(false);
        }

        /// <summary>The kind's own NURBS form cut to the sections when it has one, else gridNurbs.</summary>
        internal virtual EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            EllanoNurbsSurface n = nurbs();
            if (n != null)
                return n.map(0, c => c.sub(uSection)).map(1, c => c.sub(vSection));
            return gridNurbs(uSection, vSection, Math.Max(EllanoSystem.Tolerance, 1e-6) * 10);
        }

        EllanoNurbsSurface m_nurbsCache;
        object m_nurbsKey;

        /// <summary>The exact NURBS form of a B-spline or Bezier kind; null for the other kinds.</summary>
        internal virtual EllanoNurbsSurface nurbs()
        {
            return null;
        }

        /// <summary>The NURBS form built from the given data, kept while the data objects stay the same.</summary>
        internal EllanoNurbsSurface cachedNurbs(object uKnot, object vKnot, object controlPoints, object weights, Func<EllanoNurbsSurface> build)
        {
            object key = Tuple.Create<object, object, object, object>(uKnot, vKnot, controlPoints, weights);
            if (m_nurbsCache == null || !key.Equals(m_nurbsKey))
            {
                m_nurbsCache = build();
                m_nurbsKey = key;
            }
            return m_nurbsCache;
        }

        /// <summary>The domain of a Bezier kind: 0..1 in u and in v, open.</summary>
        internal static EllanoUVParameterDomain bezierDomain()
        {
            return new EllanoUVParameterDomain(EllanoCurve.bezierDomain(), EllanoCurve.bezierDomain());
        }

        /// <summary>The domain of a B-spline kind: the span of its NURBS form, periodic in a direction whose knot data is closed.</summary>
        internal EllanoUVParameterDomain knotDomain(EllanoBsplineKnot uKnot, EllanoBsplineKnot vKnot)
        {
            EllanoNurbsSurface n = nurbs();
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, uKnot.closed, new EllanoParameterSection(n.u0, n.u1 - n.u0)),
                new EllanoParameterDomain(true, vKnot.closed, new EllanoParameterSection(n.v0, n.v1 - n.v0)));
        }

        /// <summary>The point of the NURBS form at (u, v), a parameter of a closed direction first brought into its span.</summary>
        internal Ellano3dPoint nurbsAt(double uParameter, double vParameter, bool uClosed, bool vClosed)
        {
            EllanoNurbsSurface n = nurbs();
            double[] p = n.eval(wrap(uParameter, n.u0, n.u1, uClosed), wrap(vParameter, n.v0, n.v1, vClosed));
            return new Ellano3dPoint(p[0], p[1], p[2]);
        }

        static double wrap(double t, double a, double b, bool closed)
        {
            if (!closed || (t >= a && t <= b))
                return t;
            double r = (t - a) % (b - a);
            return a + (r < 0.0 ? r + (b - a) : r);
        }

        /// <summary>The NURBS form cut to its own span in u (direction 0) or v (direction 1), which opens a closed direction.</summary>
        static EllanoNurbsSurface openedIn(EllanoNurbsSurface n, int direction)
        {
            if (direction == 0)
                return n.map(0, c => c.sub(n.u0, n.u1));
            return n.map(1, c => c.sub(n.v0, n.v1));
        }

        /// <summary>The surface with an open (clamped) knot vector in u (direction 0) or v (direction 1), as a (rational) B-spline surface.</summary>
        internal EllanoBoundedSurface openedForm(int direction, bool rational)
        {
            return openedIn(nurbs(), direction).toSurface(rational);
        }

        /// <summary>The surface with its u direction run backwards (a closed u opened first), as a (rational) B-spline surface.</summary>
        internal EllanoBoundedSurface reversedForm(EllanoBsplineKnot uKnot, bool rational)
        {
            EllanoNurbsSurface n = nurbs();
            if (uKnot.closed)
                n = openedIn(n, 0);
            return n.map(0, c => c.reverse()).toSurface(rational);
        }

        /// <summary>
        /// The surface with a knot inserted in u (direction 0) or v (direction 1), that direction
        /// opened first when closed, as a (rational) B-spline surface; null outside the domain.
        /// </summary>
        internal EllanoBoundedSurface knotInsertedForm(double knot, int direction, EllanoBsplineKnot uKnot, EllanoBsplineKnot vKnot, bool rational)
        {
            EllanoNurbsSurface n = nurbs();
            if (direction == 0 ? (knot <= n.u0 || knot >= n.u1) : (knot <= n.v0 || knot >= n.v1))
                return null;
            if (direction == 0 && uKnot.closed)
                n = openedIn(n, 0);
            if (direction != 0 && vKnot.closed)
                n = openedIn(n, 1);
            return n.map(direction == 0 ? 0 : 1, c => c.insert(knot)).toSurface(rational);
        }

        /// <summary>Interpolates a grid of the surface's points, denser until within tol at the cell centres.</summary>
        internal EllanoNurbsSurface gridNurbs(EllanoParameterSection us, EllanoParameterSection vs, double tol)
        {
            if (us == null || vs == null)
                return null;
            int n = 5;
            EllanoNurbsSurface best = null;
            for (int it = 0; it < 4; it++, n = 2 * n - 1)
            {
                List<EllanoNurbs> rows = new List<EllanoNurbs>();
                for (int j = 0; j < n; j++)
                {
                    List<EllanoPoint> pts = new List<EllanoPoint>(n);
                    for (int i = 0; i < n; i++)
                        pts.Add(coordinatesAt(us.at((double)i / (n - 1)), vs.at((double)j / (n - 1))));
                    EllanoCurve c = EllanoNurbs.InterpolateUniform(pts, false);
                    if (c == null)
                        return null;
                    rows.Add(c.toNurbs(c.parameterSection()));
                }
                best = EllanoNurbsSurface.Skin(rows, false);
                if (best == null)
                    return null;
                double err = 0.0;
                for (int i = 0; i + 1 < n; i++)
                    for (int j = 0; j + 1 < n; j++)
                    {
                        double fu = (i + 0.5) / (n - 1), fv = (j + 0.5) / (n - 1);
                        double[] a = best.eval(best.u0 + (best.u1 - best.u0) * fu, best.v0 + (best.v1 - best.v0) * fv);
                        Ellano3dPoint b = coordinatesAt(us.at(fu), vs.at(fv));
                        err = Math.Max(err, Math.Sqrt((a[0] - b.x) * (a[0] - b.x) + (a[1] - b.y) * (a[1] - b.y) + (a[2] - b.z) * (a[2] - b.z)));
                    }
                if (err <= tol)
                    break;
            }
            return best;
        }

        /// <summary>
        /// Feet of the perpendiculars from the point (nearest first). With withBoundary the
        /// nearest point is given even when it lies on the boundary.
        /// </summary>
        public virtual List<Ellano3dPointOnSurface> projectionsWith(Ellano3dPoint point, [MarshalAs(UnmanagedType.U1)] bool withBoundary)
        {
            EllanoParameterSection us = window(uParameterDomain, 1e3), vs = window(vParameterDomain, 1e3);
            if (us == null || vs == null)
                return null;
            const int n = 16;
            double[,] d = new double[n + 1, n + 1];
            for (int i = 0; i <= n; i++)
                for (int j = 0; j <= n; j++)
                    d[i, j] = point.distanceFrom(coordinatesAt(us.at((double)i / n), vs.at((double)j / n)));
            List<double[]> found = new List<double[]>();
            for (int i = 0; i <= n; i++)
                for (int j = 0; j <= n; j++)
                {
                    bool min = true;
                    for (int a = -1; a <= 1 && min; a++)
                        for (int b = -1; b <= 1; b++)
                        {
                            int ii = i + a, jj = j + b;
                            if ((a != 0 || b != 0) && ii >= 0 && ii <= n && jj >= 0 && jj <= n && d[ii, jj] < d[i, j])
                            {
                                min = false;
                                break;
                            }
                        }
                    if (!min)
                        continue;
                    double u = us.at((double)i / n), v = vs.at((double)j / n);
                    refine(point, ref u, ref v, us, vs);
                    Ellano3dPoint c = coordinatesAt(u, v);
                    bool dup = false;
                    foreach (double[] f in found)
                        if (coordinatesAt(f[0], f[1]).distanceFrom(c) <= EllanoSystem.Tolerance)
                            dup = true;
                    if (dup)
                        continue;
                    List<Ellano3dPoint> t = tangentVectorsAt(u, v);
                    Ellano3dPoint r = point - c;
                    double rl = r.length();
                    bool foot = rl <= EllanoSystem.Tolerance || (Math.Abs(r.dotProduct(t[0])) <= 1e-6 * rl * Math.Max(t[0].length(), 1e-300) && Math.Abs(r.dotProduct(t[1])) <= 1e-6 * rl * Math.Max(t[1].length(), 1e-300));
                    if (foot || withBoundary)
                        found.Add(new double[] { u, v, point.distanceFrom(c) });
                }
            found.Sort((a, b) => a[2].CompareTo(b[2]));
            List<Ellano3dPointOnSurface> l = new List<Ellano3dPointOnSurface>(found.Count);
            foreach (double[] f in found)
                l.Add(new Ellano3dPointOnSurface(this, new Ellano2dPoint(f[0], f[1]), coordinatesAt(f[0], f[1])));
            return l;
        }

        /// <summary>Gauss-Newton on (S - p) . Su = 0, (S - p) . Sv = 0, kept in the finite domain.</summary>
        void refine(Ellano3dPoint p, ref double u, ref double v, EllanoParameterSection us, EllanoParameterSection vs)
        {
            for (int it = 0; it < 40; it++)
            {
                Ellano3dPoint r = coordinatesAt(u, v) - p;
                List<Ellano3dPoint> t = tangentVectorsAt(u, v);
                double a11 = t[0].dotProduct(t[0]), a12 = t[0].dotProduct(t[1]), a22 = t[1].dotProduct(t[1]);
                double b1 = -r.dotProduct(t[0]), b2 = -r.dotProduct(t[1]);
                double det = a11 * a22 - a12 * a12;
                if (Math.Abs(det) < 1e-300)
                    break;
                double du = (b1 * a22 - b2 * a12) / det, dv = (a11 * b2 - a12 * b1) / det;
                // The step is halved until it brings the point closer (Gauss-Newton overshoots
                // where the surface bends much against the distance).
                double d0 = r.length(), nu = u, nv = v;
                for (int h = 0; h < 30; h++)
                {
                    nu = clamp(u + du, us, uParameterDomain);
                    nv = clamp(v + dv, vs, vParameterDomain);
                    if (coordinatesAt(nu, nv).distanceFrom(p) <= d0)
                        break;
                    du *= 0.5;
                    dv *= 0.5;
                }
                u = nu;
                v = nv;
                if (Math.Abs(du) + Math.Abs(dv) < 1e-14)
                    break;
            }
        }

        static double clamp(double t, EllanoParameterSection s, EllanoParameterDomain d)
        {
            if (d.periodic || !d.finite)
                return t;
            return Math.Max(Math.Min(s.start, s.end), Math.Min(Math.Max(s.start, s.end), t));
        }

        /// <summary>
        /// Wireframe: n + 1 curves at even u and n + 1 at even v over a finite domain, each
        /// flattened within tol; null for an infinite surface.
        /// </summary>
        public virtual List<EllanoPolyline> isoParametericCurves(int n, double tol)
        {
            if (!isUFinite() || !isVFinite())
                return null;
            n = Math.Max(1, n);
            tol = Math.Max(tol, 1e-9);
            EllanoParameterSection us = uParameterSection, vs = vParameterSection;
            List<EllanoPolyline> l = new List<EllanoPolyline>(2 * n + 2);
            for (int dir = 0; dir < 2; dir++)
                for (int k = 0; k <= n; k++)
                {
                    double c = (dir == 0 ? us : vs).at((double)k / n);
                    EllanoParameterSection run = dir == 0 ? vs : us;
                    List<EllanoPoint> pts = new List<EllanoPoint>();
                    isoRefine(dir, c, run.start, run.end, tol, 0, pts, true);
                    l.Add(new Ellano3dPolyline(pts, false));
                }
            return l;
        }

        Ellano3dPoint isoAt(int dir, double c, double t)
        {
            return dir == 0 ? coordinatesAt(c, t) : coordinatesAt(t, c);
        }

        void isoRefine(int dir, double c, double a, double b, double tol, int depth, List<EllanoPoint> pts, bool first)
        {
            Ellano3dPoint pa = isoAt(dir, c, a), pb = isoAt(dir, c, b);
            if (first)
                pts.Add(pa);
            double m = 0.5 * (a + b);
            Ellano3dPoint pm = isoAt(dir, c, m);
            double dev = Vec.SegDist(new[] { pm.x, pm.y, pm.z }, new[] { pa.x, pa.y, pa.z }, new[] { pb.x, pb.y, pb.z });
            if (depth < 3 || (dev > tol && depth < 12))
            {
                isoRefine(dir, c, a, m, tol, depth + 1, pts, false);
                isoRefine(dir, c, m, b, tol, depth + 1, pts, false);
            }
            else
                pts.Add(pb);
        }

        /// <summary>
        /// Splitting a surface by curves on it is part of the native kernel that this stand-in
        /// does not carry: it answers as the kernel does when it fails (null).
        /// </summary>
        public virtual List<Ellano3dCurveBoundedSurface> divisionBy(List<EllanoCurve> curves)
        {
            return null;
        }
    }
}
