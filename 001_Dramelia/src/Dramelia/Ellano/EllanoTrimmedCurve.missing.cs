/*
 * A trimmed curve hands every evaluation to its basis curve m_curve with the parameter unchanged;
 * only its parameter domain comes from m_trimmingSection. simplified and MemberwiseCloneTrim both
 * return shallow copies with reset caches, and simplified first walks down nested trims and
 * composite segments to a plainer basis.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>A trimmed curve keeps the parameter of its basis curve over the trimming section.</summary>
    public abstract partial class EllanoTrimmedCurve
    {
        public override EllanoParameterDomain getParameterDomain()
        {
            // The domain is the trimming section itself, so callers pass basis-curve parameters to
            // every method below.
            return new EllanoParameterDomain(true, false, m_trimmingSection);
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_curve.coordinatesAt(parameter);
        }

        internal override double[] derivAt(double t)
        {
            return m_curve.derivAt(t);
        }

        internal override bool straightBetweenBreaks()
        {
            return m_curve.straightBetweenBreaks();
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return m_curve.breaks(s);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return m_curve.toNurbs(section);
        }

        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            // Returns the basis curve's own truncation, not a trimmed curve wrapping this one.
            return m_curve.truncateBy(section);
        }

        /// <summary>
        /// The same piece on the plainest basis: nested trims are dropped, and a piece lying in
        /// one segment of a composite is taken on that segment's basis.
        /// </summary>
        internal EllanoTrimmedCurve simplified()
        {
            EllanoCurve c = m_curve;
            EllanoParameterSection s = m_trimmingSection;
            // The loop runs at most 64 times and stops early when the basis is neither a trim nor
            // a composite, or when the composite gives no local section for s.
            for (int guard = 0; guard < 64; guard++)
            {
                if (c is EllanoTrimmedCurve)
                {
                    // A nested trim is skipped and s is kept, since a trim uses its basis curve's
                    // parameters.
                    c = ((EllanoTrimmedCurve)c).curve;
                    continue;
                }
                EllanoCompositeCurve cc = c as EllanoCompositeCurve;
                if (cc == null)
                    break;
                EllanoParameterSection local = cc.localSection(s);
                if (local == null)
                    break;
                EllanoTrimmedCurve seg = cc.segments[cc.segmentIndex(s)];
                c = seg.curve;
                s = local;
            }
            // The copy gets the new basis, a section built anew from start and increase, and reset
            // caches, because its basis and section can differ from this curve's.
            EllanoTrimmedCurve r = (EllanoTrimmedCurve)MemberwiseClone();
            r.m_curve = c;
            r.m_trimmingSection = new EllanoParameterSection(s.start, s.increase);
            r.resetCaches();
            return r;
        }

        internal EllanoTrimmedCurve MemberwiseCloneTrim()
        {
            EllanoTrimmedCurve t = (EllanoTrimmedCurve)MemberwiseClone();
            t.resetCaches();
            return t;
        }
    }
}
