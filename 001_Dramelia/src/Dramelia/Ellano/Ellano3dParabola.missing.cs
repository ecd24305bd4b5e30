/*
 * Evaluates a parabola in its placement as (f t², 2 f t, 0), with f the focal distance, so it
 * opens along the local x axis. Its derivative is (2 f t, 2 f, 0), and its B-spline form comes
 * from the shared conic helper through the placement.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dParabola
    {
        public Ellano3dParabola(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            // For f = 1 and t = 2 the local point is (4, 4, 0).
            return m_position.pointAt(m_focalDist * parameter * parameter, 2 * m_focalDist * parameter, 0.0);
        }

        internal override double[] derivAt(double t)
        {
            var v = m_position.vectorAt(2 * m_focalDist * t, 2 * m_focalDist, 0.0);
            return new double[] { v.x, v.y, v.z };
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return EllanoConics.Parabola((a, b) => { Ellano3dPoint q = m_position.pointAt(a, b, 0.0); return new double[] { q.x, q.y, q.z }; }, m_focalDist, section);
        }
    }
}
