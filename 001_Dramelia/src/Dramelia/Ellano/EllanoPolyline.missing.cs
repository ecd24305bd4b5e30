/*
 * Evaluates a polyline by straight interpolation between vertices, vertex i at parameter i.
 * getParameterDomain, coordinatesAt and derivAt share one span, 0..Count-1 when open and 0..Count
 * when closed, and a closed polyline wraps its parameter modulo the vertex count. breaks gives the
 * integer parameters inside a section, and toNurbs turns them into a degree-1 NURBS with clamped
 * ends.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Evaluation of a polyline: vertex i sits at parameter i, and a closed polyline runs on to
    /// its first vertex at parameter PointCount.
    /// </summary>
    public abstract partial class EllanoPolyline
    {
        public override EllanoParameterDomain getParameterDomain()
        {
            // The closed case counts the segment back to vertex 0, so 4 vertices span 0..4 closed
            // and 0..3 open; Math.Max keeps the span of a single vertex at 0.
            int last = m_closed ? m_points.Count : m_points.Count - 1;
            return new EllanoParameterDomain(true, m_closed, new EllanoParameterSection(0.0, Math.Max(0, last)));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            int n = m_points.Count;
            int last = m_closed ? n : n - 1;
            if (n == 1 || last <= 0)
                return m_points[0];
            if (m_closed)
            {
                // With n = 4, parameter -0.5 becomes 3.5, on the closing segment from vertex 3 to
                // vertex 0.
                parameter %= n;
                if (parameter < 0.0)
                    parameter += n;
            }
            double t = Math.Max(0.0, Math.Min(last, parameter));
            // Capping i at last - 1 puts t = last on the end of the final segment: open with 3
            // vertices, t = 2 gives i = 1 and f = 1.
            int i = Math.Min((int)Math.Floor(t), last - 1);
            double f = t - i;
            // The modulo sends the closing segment's far end back to vertex 0.
            EllanoPoint a = m_points[i], b = m_points[(i + 1) % n];
            return mkPoint(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, a.Z + (b.Z - a.Z) * f);
        }

        internal override double[] derivAt(double t)
        {
            int n = m_points.Count;
            int last = m_closed ? n : n - 1;
            if (n < 2)
                return new double[3];
            if (m_closed)
            {
                t %= n;
                if (t < 0.0)
                    t += n;
            }
            int i = Math.Max(0, Math.Min((int)Math.Floor(t), last - 1));
            EllanoPoint a = m_points[i], b = m_points[(i + 1) % n];
            // Each segment spans one parameter unit, so the derivative is simply its edge vector.
            return new double[] { b.X - a.X, b.Y - a.Y, b.Z - a.Z };
        }

        internal override bool straightBetweenBreaks()
        {
            return true;
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            double lo = Math.Min(s.start, s.end), hi = Math.Max(s.start, s.end);
            List<double> l = new List<double> { lo };
            // For a section 0.5..2.5 the list is 0.5, 1, 2, 2.5.
            for (double k = Math.Floor(lo) + 1; k < hi; k += 1.0)
                l.Add(k);
            l.Add(hi);
            if (s.increase < 0.0)
                l.Reverse();
            return l;
        }

        /// <summary>Degree 1, with the breaks of the section as knots.</summary>
        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            List<double> b = breaks(section);
            // The breaks are put back in ascending order for the knot vector; the curve itself is
            // reversed at the end instead.
            if (section.increase < 0.0)
                b.Reverse();
            int n = b.Count;
            // The first and last breaks appear twice to clamp the ends: breaks 0, 1, 2 give U = 0,
            // 0, 1, 2, 2.
            double[] U = new double[n + 2];
            double[][] P = new double[n][];
            U[0] = b[0];
            U[n + 1] = b[n - 1];
            for (int i = 0; i < n; i++)
            {
                U[i + 1] = b[i];
                EllanoPoint p = coordinatesAt(b[i]);
                P[i] = EllanoNurbs.H(p.X, p.Y, p.Z, 1.0);
            }
            EllanoNurbs c = new EllanoNurbs(1, U, P);
            return section.increase < 0.0 ? c.reverse() : c;
        }

        /// <summary>The points in reverse order; a closed polyline keeps its first vertex.</summary>
        protected List<EllanoPoint> reversedPoints()
        {
            List<EllanoPoint> l = new List<EllanoPoint>(m_points);
            l.Reverse();
            if (m_closed && l.Count > 1)
            {
                l.RemoveAt(l.Count - 1);
                l.Insert(0, m_points[0]);
            }
            return l;
        }
    }
}
