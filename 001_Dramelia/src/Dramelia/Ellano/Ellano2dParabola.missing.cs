/*
 * Evaluates a 2D parabola (f t², 2 f t) in its frame, f being m_focalDist, so for positive f it
 * opens along the frame's +x axis with its vertex at the location. The parameter is unbounded, and
 * NURBS conversion goes through EllanoConics.Parabola.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano2dParabola
    {
        public Ellano2dParabola(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_position.pointAt(m_focalDist * parameter * parameter, 2 * m_focalDist * parameter);
        }

        internal override double[] derivAt(double t)
        {
            // Derivative is (2 f t, 2 f); at t = 0 the tangent lies along the frame's y axis, at
            // the vertex.
            var v = m_position.vectorAt(2 * m_focalDist * t, 2 * m_focalDist);
            return new double[] { v.x, v.y, 0.0 };
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return EllanoConics.Parabola((a, b) => { Ellano2dPoint q = m_position.pointAt(a, b); return new double[] { q.x, q.y, 0.0 }; }, m_focalDist, section);
        }
    }
}
