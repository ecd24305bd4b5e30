using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoRationalBsplineCurve
    {
        internal override EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, m_knotData, m_weights, m_controlPoints.Count, () => EllanoNurbs.From(m_knotData, m_controlPoints, m_weights));
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return knotDomain(m_knotData);
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return nurbsAt(parameter, m_knotData.closed);
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return nurbs().breaks(s);
        }

        /// <summary>The piece over the section as a rational B-spline, its knots on 0..1.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            return toNurbs(section).unit().toCurve(dimension(), true);
        }

        /// <summary>
        /// Raising the degree is exact (through the Bezier pieces); lowering it refits the curve
        /// through points of it.
        /// </summary>
        void setDegree(int value)
        {
            EllanoNurbs n = degreeChanged(value);
            if (n == null)
                return;
            double[] w;
            m_controlPoints = n.points(dimension(), out w);
            m_weights = w;
            m_knotData = n.knot();
            resetCaches();
        }

        /// <summary>The curve with an open (clamped) knot vector.</summary>
        protected EllanoRationalBsplineCurve openedCurve()
        {
            return (EllanoRationalBsplineCurve)openedForm(true);
        }

        /// <summary>The curve run backwards; a closed curve comes back in open form.</summary>
        protected EllanoRationalBsplineCurve reversedCurve()
        {
            return (EllanoRationalBsplineCurve)reversedForm(m_knotData, true);
        }

        /// <summary>The same curve with the knot t inserted once.</summary>
        protected EllanoRationalBsplineCurve knotInserted(double t)
        {
            return (EllanoRationalBsplineCurve)knotInsertedForm(t, m_knotData, true);
        }
    }
}
