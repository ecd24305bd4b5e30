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
            return new Ellano3dPoint(c.X + m_extrusionAxis.x * vParameter, c.Y + m_extrusionAxis.y * vParameter, c.Z + m_extrusionAxis.z * vParameter);
        }
    }
}
