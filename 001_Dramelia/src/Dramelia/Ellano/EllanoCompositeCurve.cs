/*
 * Abstract bounded curve built from an ordered list of trimmed segments plus a closed flag that
 * starts false. segmentAt maps a curve parameter to a segment through the breakpoint array from
 * getParameters. Bezier conversion goes through the rational B-spline form.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoCompositeCurve:EllanoBoundedCurve
    {
        protected List<EllanoTrimmedCurve> m_segments;
        protected bool m_closed;

        public new EllanoCompositeCurve Duplicate()
        {
            return (EllanoCompositeCurve) this.Clone();
        }

        public  EllanoCompositeCurve clone()
        {
            return (EllanoCompositeCurve) this.MemberwiseClone();
        }
        protected EllanoCompositeCurve():base()
        {
            m_closed = false;
        }

        public override bool isCompositeCurve()
        {
            return true;
        }
        public  bool closed
        {
            get { return m_closed; }
            set { m_closed = value; }
        }

        public List<EllanoTrimmedCurve> segments {
            get { return m_segments; }
            set { m_segments = value; }
        }
        /// <summary>
        /// Breakpoint p bounds segment p-1 from above. For example, with breakpoints {0, 1, 3} and
        /// parameter 2, the test 2&lt;1 fails, 2&lt;3 passes, and segment 1 is returned. Parameters
        /// below the second breakpoint give segment 0. A parameter at or beyond the last
        /// breakpoint, or null breakpoints, gives null.
        /// </summary>
        public EllanoTrimmedCurve segmentAt(double parameter)
        {
            double[] parameters = getParameters();
            if (parameters != null)
            {
                for (int p = 1, size = parameters.Length; p < size; ++p)
                {
                    if (parameter < parameters[p])
                    {
                        return m_segments[p - 1];
                    }
                }
            }
            return null;
        }
        public new virtual EllanoCompositeCurve asSimple()
        {
            return this;
        }
        public override List<EllanoRationalBezierCurve> asEllanoRationalBezier(EllanoParameterSection parameterSection)
        {
            return asEllanoRationalBspline(parameterSection).asEllanoRationalBezier();
        }

    }
}
