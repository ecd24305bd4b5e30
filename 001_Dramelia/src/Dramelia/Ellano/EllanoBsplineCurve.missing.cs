using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoBsplineCurve
    {
        internal override EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, m_knotData, null, m_controlPoints.Count, () => EllanoNurbs.From(m_knotData, m_controlPoints, null));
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

        /// <summary>The piece over the section as a B-spline, its knots on 0..1.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            return toNurbs(section).unit().toCurve(dimension(), false);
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
            m_knotData = n.knot();
            resetCaches();
        }

        /// <summary>The curve with an open (clamped) knot vector.</summary>
        protected EllanoBsplineCurve openedCurve()
        {
            return (EllanoBsplineCurve)openedForm(false);
        }

        /// <summary>The curve run backwards; a closed curve comes back in open form.</summary>
        protected EllanoBsplineCurve reversedCurve()
        {
            return (EllanoBsplineCurve)reversedForm(m_knotData, false);
        }

        /// <summary>The same curve with the knot t inserted once.</summary>
        protected EllanoBsplineCurve knotInserted(double t)
        {
            return (EllanoBsplineCurve)knotInsertedForm(t, m_knotData, false);
        }
    }
}
