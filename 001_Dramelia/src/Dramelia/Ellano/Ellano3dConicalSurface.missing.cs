/*
 * Evaluates a cone around its frame's z axis, with u as the angle over 0 to 2π and v as the height
 * along the axis over an unbounded range.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dConicalSurface
    {
        public Ellano3dConicalSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI)), new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            // Radius grows with height by the tangent of the semi-angle: radius 1, semi-angle 45°
            // and v = 2 give r = 3 at local height 2.
            double r = m_radius + vParameter * Math.Tan(m_semiAngle);
            return m_position.pointAt(r * Math.Cos(uParameter), r * Math.Sin(uParameter), vParameter);
        }
    }
}
