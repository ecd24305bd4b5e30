using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRationalBsplineSurface
    {
        public Ellano3dRationalBsplineSurface(IntPtr p)
        {
            fromGhl(p);
        }

        internal override EllanoNurbsSurface nurbs()
        {
            return cachedNurbs(m_uKnotData, m_vKnotData, m_controlPoints, m_weights, () => EllanoNurbsSurface.From(m_uKnotData, m_vKnotData, m_controlPoints, m_weights));
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return knotDomain(m_uKnotData, m_vKnotData);
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return nurbsAt(uParameter, vParameter, m_uKnotData.closed, m_vKnotData.closed);
        }

        /// <summary>The surface with an open (clamped) knot vector in u.</summary>
        public Ellano3dRationalBsplineSurface uOpened()
        {
            return (Ellano3dRationalBsplineSurface)openedForm(0, true);
        }

        /// <summary>The surface with an open (clamped) knot vector in v.</summary>
        public Ellano3dRationalBsplineSurface vOpened()
        {
            return (Ellano3dRationalBsplineSurface)openedForm(1, true);
        }

        /// <summary>The surface with its u direction run backwards (its normal turned over).</summary>
        public Ellano3dRationalBsplineSurface reverse()
        {
            return (Ellano3dRationalBsplineSurface)reversedForm(m_uKnotData, true);
        }

        /// <summary>The surface with a knot inserted in u (direction 0) or v (direction 1); null outside the domain.</summary>
        public Ellano3dRationalBsplineSurface insertKnot(double knot, int direction)
        {
            return (Ellano3dRationalBsplineSurface)knotInsertedForm(knot, direction, m_uKnotData, m_vKnotData, true);
        }

        /// <summary>Points of the surface on a grid fine enough to stay within tol of it.</summary>
        public Ellano3dPoint[,] grid(double tol)
        {
            return nurbs().grid(tol);
        }

        /// <summary>The curve at u = parameter (direction 0) or v = parameter (direction 1).</summary>
        public EllanoCurve isoParametericCurve(int direction, double parameter)
        {
            return nurbs().iso(direction, parameter).toCurve(3, true);
        }

        static EllanoNurbs open(EllanoCurve c)
        {
            return c == null ? null : c.toNurbs(c.parameterSection());
        }

        /// <summary>
        /// Lofts through the curves in order (closed joins the last back to the first); null when
        /// fewer than two curves are given.
        /// </summary>
        public static Ellano3dRationalBsplineSurface Skinning(List<EllanoCurve> curves, bool closed)
        {
            if (curves == null || curves.Count < 2)
                return null;
            List<EllanoNurbs> l = new List<EllanoNurbs>(curves.Count);
            foreach (EllanoCurve c in curves)
                l.Add(open(c));
            EllanoNurbsSurface s = EllanoNurbsSurface.Skin(l, closed);
            return s == null ? null : (Ellano3dRationalBsplineSurface)s.toSurface(true);
        }

        /// <summary>
        /// The profile moved along the rail without turning: S(u, v) = profile(u) + rail(v) -
        /// rail(start). Exact for non-rational curves; rational ones are taken through sections.
        /// </summary>
        public static Ellano3dRationalBsplineSurface Sweep1Rail(EllanoCurve profile, EllanoCurve rail, bool closed)
        {
            EllanoNurbs a = open(profile), b = open(rail);
            if (a == null || b == null)
                return null;
            double[] r0 = b.eval(b.t0);
            if (!a.isRational() && !b.isRational())
            {
                double[,][] P = new double[a.n, b.n][];
                for (int i = 0; i < a.n; i++)
                    for (int j = 0; j < b.n; j++)
                        P[i, j] = EllanoNurbs.H(a.Pw[i][0] + b.Pw[j][0] - r0[0], a.Pw[i][1] + b.Pw[j][1] - r0[1], a.Pw[i][2] + b.Pw[j][2] - r0[2], 1.0);
                return (Ellano3dRationalBsplineSurface)new EllanoNurbsSurface(a.p, a.U, b.p, b.U, P).toSurface(true);
            }
            List<EllanoNurbs> sections = new List<EllanoNurbs>();
            int k = Math.Max(4, 4 * (b.breaks().Count - 1));
            for (int s = 0; s <= k; s++)
            {
                double[] r = b.eval(b.t0 + (b.t1 - b.t0) * s / k);
                double[][] Q = new double[a.n][];
                for (int i = 0; i < a.n; i++)
                {
                    double w = a.Pw[i][3];
                    Q[i] = new double[] { a.Pw[i][0] + w * (r[0] - r0[0]), a.Pw[i][1] + w * (r[1] - r0[1]), a.Pw[i][2] + w * (r[2] - r0[2]), w };
                }
                sections.Add(new EllanoNurbs(a.p, a.U, Q));
            }
            EllanoNurbsSurface sf = EllanoNurbsSurface.Skin(sections, false);
            return sf == null ? null : (Ellano3dRationalBsplineSurface)sf.toSurface(true);
        }

        /// <summary>
        /// The profile carried between two rails: at each section it is turned and scaled so its
        /// chord from rail 1 to rail 2 follows the rails; the sections are then lofted.
        /// </summary>
        public static Ellano3dRationalBsplineSurface Sweep2Rail(EllanoCurve profile, EllanoCurve rail1, EllanoCurve rail2, bool closed)
        {
            EllanoNurbs a = open(profile), r1 = open(rail1), r2 = open(rail2);
            if (a == null || r1 == null || r2 == null)
                return null;
            double[] p0 = r1.eval(r1.t0), q0 = r2.eval(r2.t0);
            double[] c0 = Vec.Sub(q0, p0);
            double l0 = Vec.Len(c0);
            if (l0 == 0.0)
                return null;
            int k = Math.Max(4, 4 * Math.Max(r1.breaks().Count, r2.breaks().Count));
            List<EllanoNurbs> sections = new List<EllanoNurbs>();
            for (int s = 0; s <= k; s++)
            {
                double f = (double)s / k;
                double[] p = r1.eval(r1.t0 + (r1.t1 - r1.t0) * f), q = r2.eval(r2.t0 + (r2.t1 - r2.t0) * f);
                double[] c = Vec.Sub(q, p);
                double l = Vec.Len(c);
                double scale = l / l0;
                double[] e0 = Vec.Scale(c0, 1.0 / l0), e1 = l == 0.0 ? e0 : Vec.Scale(c, 1.0 / l);
                double[][] Q = new double[a.n][];
                for (int i = 0; i < a.n; i++)
                {
                    double w = a.Pw[i][3];
                    double[] x = Vec.Sub(new[] { a.Pw[i][0] / w, a.Pw[i][1] / w, a.Pw[i][2] / w }, p0);
                    double[] y = Vec.Add(p, Vec.Scale(rotate(x, e0, e1), scale));
                    Q[i] = EllanoNurbs.H(y[0], y[1], y[2], w);
                }
                sections.Add(new EllanoNurbs(a.p, a.U, Q));
            }
            EllanoNurbsSurface sf = EllanoNurbsSurface.Skin(sections, false);
            return sf == null ? null : (Ellano3dRationalBsplineSurface)sf.toSurface(true);
        }

        /// <summary>Turns x by the rotation that takes unit e0 to unit e1 (Rodrigues).</summary>
        static double[] rotate(double[] x, double[] e0, double[] e1)
        {
            double[] k = Vec.Cross(e0, e1);
            double sn = Vec.Len(k), cs = Vec.Dot(e0, e1);
            if (sn < 1e-15)
                return cs > 0.0 ? x : Vec.Scale(x, -1.0);
            k = Vec.Scale(k, 1.0 / sn);
            return Vec.Add(Vec.Add(Vec.Scale(x, cs), Vec.Scale(Vec.Cross(k, x), sn)), Vec.Scale(k, Vec.Dot(k, x) * (1.0 - cs)));
        }
    }
}
