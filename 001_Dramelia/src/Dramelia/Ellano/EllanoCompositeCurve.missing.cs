/*
 * Evaluates a composite curve whose trimmed segments lie end to end on one global parameter.
 * getParameters sums the absolute trimming lengths into join values, segmentIndex finds the
 * segment holding a global value, and local and global convert to and from that segment's
 * parameter, flipping for segments trimmed backwards. Breaks, NURBS conversion and truncation
 * split a section into per-segment pieces, and simplified flattens nested composites.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Evaluation of a composite curve. Its parameter runs from 0 and each segment takes a stretch
    /// as long as its own trimming section, walked in the segment's direction.
    /// </summary>
    public abstract partial class EllanoCompositeCurve
    {
        /// <summary>Parameters of the segment joins, 0 first and the total last.</summary>
        public double[] getParameters()
        {
            if (m_segments == null)
                return null;
            // p[0] stays 0, so segments with increases 2 and -3 give joins 0, 2, 5.
            double[] p = new double[m_segments.Count + 1];
            for (int i = 0; i < m_segments.Count; i++)
                p[i + 1] = p[i] + Math.Abs(m_segments[i].trimmingSection.increase);
            return p;
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            double[] p = getParameters();
            return new EllanoParameterDomain(true, m_closed, new EllanoParameterSection(0.0, p[p.Length - 1]));
        }

        internal int segmentIndex(double t)
        {
            double[] p = getParameters();
            int i = 0;
            // A value on a join goes to the later segment, and values outside the range go to an
            // end segment. With joins 0, 2, 5: t=2 gives 1, t=7 gives 1 and t=-1 gives 0.
            while (i < m_segments.Count - 1 && t >= p[i + 1])
                i++;
            return i;
        }

        internal int segmentIndex(EllanoParameterSection s)
        {
            double lo = Math.Min(s.start, s.end), hi = Math.Max(s.start, s.end);
            // Probes just inside the low end, so a section starting on a join picks the segment it
            // runs into. For example, 2..5 probes about 2+3e-9, which is segment 1.
            return segmentIndex(lo + 1e-9 * Math.Max(1e-9, hi - lo));
        }

        double local(int i, double t)
        {
            double[] p = getParameters();
            EllanoParameterSection s = m_segments[i].trimmingSection;
            // Steps from the segment's join along its trimming section, forwards or backwards.
            // With joins 0, 2, 5 and segment 1 trimmed from start 4 with increase -3, t=3 maps to
            // 4-1=3.
            return s.start + (t - p[i]) * (s.increase < 0.0 ? -1.0 : 1.0);
        }

        double global(int i, double u)
        {
            double[] p = getParameters();
            EllanoParameterSection s = m_segments[i].trimmingSection;
            // The inverse of local: on that segment u=3 maps back to 2+(3-4)(-1)=3.
            return p[i] + (u - s.start) * (s.increase < 0.0 ? -1.0 : 1.0);
        }

        /// <summary>The section on the basis of one segment, or null when it spans several.</summary>
        internal EllanoParameterSection localSection(EllanoParameterSection s)
        {
            double[] p = getParameters();
            int i = segmentIndex(s);
            double hi = Math.Max(s.start, s.end);
            // The section must end inside the chosen segment, within the parameter tolerance.
            if (hi > p[i + 1] + EllanoSystem.ParameterTolerance)
                return null;
            double a = local(i, s.start), b = local(i, s.end);
            // The second argument is the increase, so a backward segment usually yields a negative
            // one here.
            return new EllanoParameterSection(a, b - a);
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            int i = segmentIndex(parameter);
            return m_segments[i].coordinatesAt(local(i, parameter));
        }

        internal override double[] derivAt(double t)
        {
            int i = segmentIndex(t);
            double[] d = m_segments[i].derivAt(local(i, t));
            // A backward segment runs against its own parameter, so its derivative is negated to
            // follow the composite's direction.
            return m_segments[i].trimmingSection.increase < 0.0 ? Vec.Scale(d, -1.0) : d;
        }

        /// <summary>Pieces of the section, one per segment it crosses: (segment, global start, global end).</summary>
        List<double[]> pieces(EllanoParameterSection s)
        {
            double[] p = getParameters();
            double lo = Math.Min(s.start, s.end), hi = Math.Max(s.start, s.end);
            List<double[]> l = new List<double[]>();
            for (int i = 0; i < m_segments.Count; i++)
            {
                // Clips [lo,hi] to each segment, and only overlaps of positive length count. A
                // zero-length section still gives one piece: lo=hi=2 with joins 0, 2, 5 gives
                // segment 0 at 2..2.
                double a = Math.Max(lo, p[i]), b = Math.Min(hi, p[i + 1]);
                if (b > a || (lo == hi && a == b && l.Count == 0))
                    l.Add(new double[] { i, a, b });
            }
            return l;
        }

        internal override bool straightBetweenBreaks()
        {
            // The curve is straight between breaks only when every segment is.
            foreach (EllanoTrimmedCurve t in m_segments)
                if (!t.straightBetweenBreaks())
                    return false;
            return true;
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            List<double> l = new List<double>();
            foreach (double[] pc in pieces(s))
            {
                int i = (int)pc[0];
                // Converts the piece ends to the segment's parameter. For a backward segment ua >
                // ub, so the section given to it runs backwards.
                double ua = local(i, pc[1]), ub = local(i, pc[2]);
                foreach (double u in m_segments[i].breaks(new EllanoParameterSection(ua, ub - ua)))
                {
                    double g = global(i, u);
                    // Breaks are kept increasing, so a join shared by two pieces, equal within
                    // 1e-12, is added once.
                    if (l.Count == 0 || g > l[l.Count - 1] + 1e-12)
                        l.Add(g);
                }
            }
            // With fewer than two breaks, the section's own ends are used.
            if (l.Count < 2)
                l = new List<double> { Math.Min(s.start, s.end), Math.Max(s.start, s.end) };
            // Breaks are returned in the section's direction.
            if (s.increase < 0.0)
                l.Reverse();
            return l;
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            List<EllanoNurbs> parts = new List<EllanoNurbs>();
            foreach (double[] pc in pieces(section))
            {
                int i = (int)pc[0];
                double ua = local(i, pc[1]), ub = local(i, pc[2]);
                // A piece of zero length has nothing to convert.
                if (ua == ub)
                    continue;
                EllanoNurbs n = m_segments[i].toNurbs(new EllanoParameterSection(ua, ub - ua));
                if (n != null)
                    parts.Add(n);
            }
            EllanoNurbs j = EllanoNurbs.join(parts);
            // Parts are joined in increasing order, and the result is reversed for a section that
            // runs backwards.
            return j != null && section.increase < 0.0 ? j.reverse() : j;
        }

        /// <summary>The composite of the segment pieces over the section.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve>();
            foreach (double[] pc in pieces(section))
            {
                int i = (int)pc[0];
                // For a backward section, each piece is trimmed from its high end to its low end.
                // The list is then reversed so segments follow the section's direction.
                double ua = local(i, section.increase < 0.0 ? pc[2] : pc[1]), ub = local(i, section.increase < 0.0 ? pc[1] : pc[2]);
                EllanoTrimmedCurve t = (EllanoTrimmedCurve)m_segments[i].MemberwiseCloneTrim();
                t.trimmingSection = new EllanoParameterSection(ua, ub - ua);
                segs.Add(t);
            }
            if (section.increase < 0.0)
                segs.Reverse();
            // The clone keeps the other fields but gets the new segment list. It is never closed,
            // and its caches are reset because its geometry differs.
            EllanoCompositeCurve c = (EllanoCompositeCurve)MemberwiseClone();
            c.m_segments = segs;
            c.m_closed = false;
            c.resetCaches();
            return c;
        }

        /// <summary>
        /// The plainest equal composite: nested composites are flattened, every segment is
        /// simplified and zero-length segments are dropped.
        /// </summary>
        internal EllanoCompositeCurve simplified()
        {
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve>();
            // flatten recurses into nested composites, so segs holds only segments whose curve is
            // not a composite.
            flatten(this, segs);
            EllanoCompositeCurve c = (EllanoCompositeCurve)MemberwiseClone();
            c.m_segments = segs;
            c.resetCaches();
            return c;
        }

        static void flatten(EllanoCompositeCurve cc, List<EllanoTrimmedCurve> into)
        {
            foreach (EllanoTrimmedCurve seg in cc.m_segments)
            {
                // Segments shorter than the parameter tolerance are dropped.
                if (Math.Abs(seg.trimmingSection.increase) < EllanoSystem.ParameterTolerance)
                    continue;
                EllanoTrimmedCurve s = seg.simplified();
                EllanoCompositeCurve inner = s.curve as EllanoCompositeCurve;
                if (inner != null)
                    flatten((EllanoCompositeCurve)inner.truncateBy(s.trimmingSection), into);
                else
                    into.Add(s);
            }
        }
    }
}
