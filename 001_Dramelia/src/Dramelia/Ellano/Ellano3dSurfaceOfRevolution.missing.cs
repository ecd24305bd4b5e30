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
            Ellano3dPoint k = m_axisLine.direction.unitVector();
            Ellano3dPoint r = new Ellano3dPoint(c.X, c.Y, c.Z) - m_axisLine.point;
            double cs = Math.Cos(uParameter), sn = Math.Sin(uParameter);
            Ellano3dPoint t = r * cs + k.crossProduct(r) * sn + k * (k.dotProduct(r) * (1.0 - cs));
            return m_axisLine.point + t;
        }
    }
}
