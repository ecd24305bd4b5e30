/*
 * Evaluates a 2D circle of radius m_radius in its placement frame, with the parameter as the angle
 * over a domain of length 2π starting at 0. Points and derivatives come from the frame's pointAt
 * and vectorAt, while breaks and NURBS conversion are handed to EllanoConics. FromPoints builds
 * the circumcircle of three points.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano2dCircle
    {
        public Ellano2dCircle(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(true, true, new EllanoParameterSection(0.0, 2 * Math.PI));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_position.pointAt(m_radius * Math.Cos(parameter), m_radius * Math.Sin(parameter));
        }

        internal override double[] derivAt(double t)
        {
            // The derivative of (r cos t, r sin t) is (-r sin t, r cos t), turned into the frame
            // without the origin; z is 0 to fit the three-component layout.
            var v = m_position.vectorAt(-m_radius * Math.Sin(t), m_radius * Math.Cos(t));
            return new double[] { v.x, v.y, 0.0 };
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return EllanoConics.ArcBreaks(s);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            // The lambda maps local (a, b) into world coordinates so EllanoConics can place its
            // arc pieces; both radii are m_radius.
            return EllanoConics.Arc((a, b) => { Ellano2dPoint q = m_position.pointAt(a, b); return new double[] { q.x, q.y, 0.0 }; }, m_radius, m_radius, section);
        }

        /// <summary>The circle through three points (x axis along +x); null when they are collinear.</summary>
        public static Ellano2dCircle FromPoints(Ellano2dPoint p0, Ellano2dPoint p1, Ellano2dPoint p2)
        {
            // Works relative to p0: a and b are the edges p0→p1 and p0→p2, and den is twice their
            // cross product.
            double ax = p1.x - p0.x, ay = p1.y - p0.y, bx = p2.x - p0.x, by = p2.y - p0.y;
            double den = 2 * (ax * by - ay * bx);
            double scale = Math.Max(ax * ax + ay * ay, bx * bx + by * by);
            // The collinearity test is scaled by the squared length of the longer edge, so it does
            // not depend on the drawing's size.
            if (Math.Abs(den) <= 1e-12 * scale || scale == 0.0)
                return null;
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by;
            // Circumcenter offset from p0: for p0 (0, 0), p1 (2, 0), p2 (0, 2), den = 8 and a2 =
            // b2 = 4, giving (1, 1) and radius √2.
            double cx = (by * a2 - ay * b2) / den, cy = (ax * b2 - bx * a2) / den;
            Ellano2dPoint c = new Ellano2dPoint(p0.x + cx, p0.y + cy);
            return new Ellano2dCircle(c, new Ellano2dPoint(1.0, 0.0), Math.Sqrt(cx * cx + cy * cy));
        }
    }
}
