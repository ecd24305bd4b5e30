/*
 * Evaluates an infinite 2D line as m_point + t·m_direction, so the parameter is scaled by the
 * direction's length rather than measured in distance. The derivative is constant, so the line
 * reports itself straight between breaks, and its only breaks are the section ends. Sampling,
 * NURBS conversion and projection all work from this linear form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>An infinite line: point + parameter * direction.</summary>
    public partial class Ellano2dLine
    {
        public Ellano2dLine(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return new Ellano2dPoint(m_point.x + m_direction.x * parameter, m_point.y + m_direction.y * parameter);
        }

        internal override double[] derivAt(double t)
        {
            return new double[] { m_direction.x, m_direction.y, 0.0 };
        }

        internal override bool straightBetweenBreaks()
        {
            return true;
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return new List<double> { s.start, s.end };
        }

        /// <summary>The stretch of the line around a sphere (center, radius), with a margin.</summary>
        internal override EllanoParameterSection sampleSection(double[] center, double radius)
        {
            double[] d = derivAt(0.0), p = new double[] { m_point.x, m_point.y, 0.0 };
            double l2 = Vec.Dot(d, d);
            // tc is the parameter of the foot of the perpendicular from the center.
            double tc = Vec.Dot(Vec.Sub(center, p), d) / l2;
            // Half-width covers 1.5 radii plus one unit, divided by the direction length to turn
            // distance into parameter: with the center at t = 2, radius 2 and direction length 2,
            // half = (3 + 1) / 2 = 2, giving the section [0, 4].
            double half = (radius * 1.5 + 1.0) / Math.Sqrt(l2);
            return new EllanoParameterSection(tc - half, 2 * half);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            EllanoPoint a = coordinatesAt(section.start), b = coordinatesAt(section.end);
            // Degree 1 with knots 0, 0, 1, 1 and weight 1 gives the straight segment between the
            // section ends, reparametrised to [0, 1].
            return new EllanoNurbs(1, new double[] { 0.0, 0.0, 1.0, 1.0 }, new double[][] { EllanoNurbs.H(a.X, a.Y, a.Z, 1.0), EllanoNurbs.H(b.X, b.Y, b.Z, 1.0) });
        }

        /// <summary>The one foot of the perpendicular from p; a zero-length line projects to its own point (t = 0).</summary>
        public override List<EllanoPoint> projectionsWith(EllanoPoint p, [MarshalAs(UnmanagedType.U1)] bool withEnds)
        {
            double[] d = derivAt(0.0), q = new double[] { m_point.x, m_point.y, 0.0 };
            double l2 = Vec.Dot(d, d);
            // Projection parameter is (p − point)·d / |d|²; d has z = 0, so p.Z adds nothing.
            double t = l2 == 0.0 ? 0.0 : Vec.Dot(new double[] { p.X - q[0], p.Y - q[1], p.Z - q[2] }, d) / l2;
            return new List<EllanoPoint> { pointOn(t) };
        }
    }
}
