/*
 * Maps (u, v) onto a sphere of radius m_radius in its placement's frame. u is a periodic longitude
 * on 0..2π, and v is a latitude starting at -π/2 with an increase of π, so it ends at π/2.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSphericalSurface
    {
        public Ellano3dSphericalSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI)), new EllanoParameterDomain(true, false, new EllanoParameterSection(-Math.PI / 2, Math.PI)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            // r is the distance from the polar axis. At v = ±π/2 it is 0, so every u gives the
            // pole.
            double r = m_radius * Math.Cos(vParameter);
            return m_position.pointAt(r * Math.Cos(uParameter), r * Math.Sin(uParameter), m_radius * Math.Sin(vParameter));
        }
    }
}
