/*
 * Evaluates a surface clipped to a (u, v) rectangle: the domain runs from m_u1 to m_u2 and from
 * m_v1 to m_v2 as start-and-length sections, and points come straight from the basis surface.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRectangularTrimmedSurface
    {
        public Ellano3dRectangularTrimmedSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            // For u1 = 1 and u2 = 4 the u section is (1, 3).
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, false, new EllanoParameterSection(m_u1, m_u2 - m_u1)), new EllanoParameterDomain(true, false, new EllanoParameterSection(m_v1, m_v2 - m_v1)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return m_basisSurface.coordinatesAt(uParameter, vParameter);
        }
    }
}
