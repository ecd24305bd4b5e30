/*
 * Describes a surface made by turning a profile curve about an axis line: u is the angle, periodic
 * on 0..2π, and v follows the swept curve's domain. coordinatesAt rotates a curve point with
 * Rodrigues' formula. toNurbs replaces each profile control point by a rational circular arc about
 * the axis, and these arcs become the columns of the control grid.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSurfaceOfRevolution
    {
        public Ellano3dSurfaceOfRevolution(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI)), new EllanoParameterDomain(m_sweptCurve.isFinite(), m_sweptCurve.isPeriodic(), m_sweptCurve.parameterSection()));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            // The point of the curve at v turned by u about the axis line (Rodrigues).
            EllanoPoint c = m_sweptCurve.coordinatesAt(vParameter);
            // The rotation formula needs a unit axis, so the direction is normalised.
            Ellano3dPoint k = m_axisLine.direction.unitVector();
            Ellano3dPoint r = new Ellano3dPoint(c.X, c.Y, c.Z) - m_axisLine.point;
            double cs = Math.Cos(uParameter), sn = Math.Sin(uParameter);
            // For example, k=(0,0,1), r=(1,0,0) and u=π/2 give t=(0,1,0).
            Ellano3dPoint t = r * cs + k.crossProduct(r) * sn + k * (k.dotProduct(r) * (1.0 - cs));
            return m_axisLine.point + t;
        }

        /// <summary>Exact: every control point of the curve turns on a rational arc about the axis.</summary>
        internal override EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            EllanoNurbs c = m_sweptCurve.toNurbs(vSection);
            if (c == null)
                return null;
            Ellano3dPoint k = m_axisLine.direction.unitVector();
            EllanoNurbs[] arcs = new EllanoNurbs[c.n];
            for (int j = 0; j < c.n; j++)
            {
                double w = c.Pw[j][3];
                // The homogeneous control point is divided by its weight to get the real point to
                // turn.
                Ellano3dPoint p = new Ellano3dPoint(c.Pw[j][0] / w, c.Pw[j][1] / w, c.Pw[j][2] / w);
                // o is the foot of the perpendicular from p to the axis, the centre of this
                // point's arc.
                Ellano3dPoint o = m_axisLine.point + k * k.dotProduct(p - m_axisLine.point);
                Ellano3dPoint r = p - o;
                double rl = r.length();
                // A point on the axis has radius 0, so its arc collapses onto o with a zero x
                // direction.
                Ellano3dPoint x = rl > 0.0 ? r * (1.0 / rl) : new Ellano3dPoint(0, 0, 0), y = k.crossProduct(x);
                EllanoNurbs a = EllanoConics.Arc((u, v) => new[] { o.x + x.x * u + y.x * v, o.y + x.y * u + y.y * v, o.z + x.z * u + y.z * v }, rl, rl, uSection);
                // Scaling every homogeneous coordinate by the profile weight multiplies the arc
                // weights by it, as the product surface needs.
                for (int i = 0; i < a.n; i++)
                    for (int m = 0; m < 4; m++)
                        a.Pw[i][m] *= w;
                arcs[j] = a;
            }
            // Rows follow the arc control points and columns the profile control points. The first
            // arc's count sets the row count for every column.
            double[,][] P = new double[arcs[0].n, c.n][];
            for (int i = 0; i < arcs[0].n; i++)
                for (int j = 0; j < c.n; j++)
                    P[i, j] = arcs[j].Pw[i];
            // Degree 2 in u for the conic arcs, and the profile's degree and knots in v.
            return new EllanoNurbsSurface(2, arcs[0].U, c.p, c.U, P);
        }
    }
}
