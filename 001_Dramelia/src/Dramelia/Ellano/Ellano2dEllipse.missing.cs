/*
 * Evaluates a 2D ellipse whose semi-axes m_xRadius and m_yRadius lie along its frame's x and y
 * axes, with parameter t over 0 to 2π. The formulas are the circle's with two radii, and breaks
 * and NURBS conversion go through the same EllanoConics helpers, given both radii.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano2dEllipse
    {
        public Ellano2dEllipse(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_position.pointAt(m_xRadius * Math.Cos(parameter), m_yRadius * Math.Sin(parameter));
        }

        internal override double[] derivAt(double t)
        {
            // Derivative of (a cos t, b sin t) is (-a sin t, b cos t); at t = 0 it is (0, b) in
            // local terms.
            var v = m_position.vectorAt(-m_xRadius * Math.Sin(t), m_yRadius * Math.Cos(t));
            return new double[] { v.x, v.y, 0.0 };
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return EllanoConics.ArcBreaks(s);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return EllanoConics.Arc((a, b) => { Ellano2dPoint q = m_position.pointAt(a, b); return new double[] { q.x, q.y, 0.0 }; }, m_xRadius, m_yRadius, section);
        }
    }
}
