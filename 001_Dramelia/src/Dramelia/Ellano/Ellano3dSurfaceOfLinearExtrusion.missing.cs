/*
 * Describes a surface swept by moving a curve along a vector: u follows the swept curve and its
 * domain, and v scales the extrusion axis on 0..1. toNurbs builds a NURBS surface from the curve's
 * NURBS over the u section, with degree 1 in v.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSurfaceOfLinearExtrusion
    {
        public Ellano3dSurfaceOfLinearExtrusion(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(m_sweptCurve.isFinite(), m_sweptCurve.isPeriodic(), m_sweptCurve.parameterSection()), new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            EllanoPoint c = m_sweptCurve.coordinatesAt(uParameter);
            // v scales the axis directly, so v = 0.5 moves the curve point by half the axis
            // vector.
            return new Ellano3dPoint(c.X + m_extrusionAxis.x * vParameter, c.Y + m_extrusionAxis.y * vParameter, c.Z + m_extrusionAxis.z * vParameter);
        }

        /// <summary>Exact: the curve's control points and their copies moved along the axis.</summary>
        internal override EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            EllanoNurbs c = m_sweptCurve.toNurbs(uSection);
            if (c == null)
                return null;
            double[,][] P = new double[c.n, 2][];
            for (int i = 0; i < c.n; i++)
                for (int j = 0; j < 2; j++)
                {
                    // Control points are homogeneous (x·w, y·w, z·w, w), so the shift is
                    // multiplied by w to move the real point by t times the axis. For example, w =
                    // 2, t = 1 and axis x = 3 add 6 to the stored x.
                    double t = j == 0 ? vSection.start : vSection.end, w = c.Pw[i][3];
                    P[i, j] = new[] { c.Pw[i][0] + w * t * m_extrusionAxis.x, c.Pw[i][1] + w * t * m_extrusionAxis.y, c.Pw[i][2] + w * t * m_extrusionAxis.z, w };
                }
            // Knots 0,0,1,1 make v linear between two rows of control points. The v section's ends
            // are built into those rows.
            return new EllanoNurbsSurface(c.p, c.U, 1, new double[] { 0, 0, 1, 1 }, P);
        }
    }
}
