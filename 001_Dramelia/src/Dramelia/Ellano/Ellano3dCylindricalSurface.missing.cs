/*
 * Evaluates a cylinder in its placement: u is the angle around the local z axis over one full
 * turn, v is the height along that axis, and the radius scales only the x and y terms.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dCylindricalSurface
    {
        public Ellano3dCylindricalSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI)), new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            // For example, u = π/2 and v = 2 give the local point (0, r, 2).
            return m_position.pointAt(m_radius * Math.Cos(uParameter), m_radius * Math.Sin(uParameter), vParameter);
        }
    }
}
