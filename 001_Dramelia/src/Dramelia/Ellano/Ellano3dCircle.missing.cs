/*
 * Evaluates a 3D circle lying in the local xy plane of its 3D placement frame, with angle t over 0
 * to 2π and local point (r cos t, r sin t, 0). It mirrors the 2D circle, handling derivatives,
 * breaks and NURBS conversion the same way, but keeps all three world components.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dCircle
    {
        public Ellano3dCircle(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_position.pointAt(m_radius * Math.Cos(parameter), m_radius * Math.Sin(parameter), 0.0);
        }

        internal override double[] derivAt(double t)
        {
            // Local z is 0, so the derivative stays in the circle's plane; the frame supplies the
            // world z component.
            var v = m_position.vectorAt(-m_radius * Math.Sin(t), m_radius * Math.Cos(t), 0.0);
            return new double[] { v.x, v.y, v.z };
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return EllanoConics.ArcBreaks(s);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return EllanoConics.Arc((a, b) => { Ellano3dPoint q = m_position.pointAt(a, b, 0.0); return new double[] { q.x, q.y, q.z }; }, m_radius, m_radius, section);
        }
    }
}
