using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoRationalBsplineCurve
    {
        internal EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, m_knotData, m_weights, m_controlPoints.Count, () => EllanoNurbs.From(m_knotData, m_controlPoints, m_weights));
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            EllanoNurbs n = nurbs();
            return new EllanoParameterDomain(true, m_knotData.closed, new EllanoParameterSection(n.t0, n.t1 - n.t0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            EllanoNurbs n = nurbs();
            double[] p = n.eval(EllanoNurbs.wrap(parameter, n, m_knotData.closed));
            return mkPoint(p[0], p[1], p[2]);
        }

        internal override List<double> breaks(EllanoParameterSection s)
        {
            return nurbs().breaks(s);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return nurbs().sub(section);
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
            EllanoNurbs n = nurbs();
            if (value == n.p || value < 1)
                return;
            if (value > n.p)
                n = n.sub(parameterSection()).elevate(value);
            else
            {
                List<EllanoPoint> pts = new List<EllanoPoint>();
                foreach (double t in samples(parameterSection(), 4))
                    pts.Add(coordinatesAt(t));
                EllanoCurve c = EllanoNurbs.Interpolate(pts, false, dimension(), value);
                if (c == null)
                    return;
                n = c.toNurbs(c.parameterSection());
            }
            double[] w;
            m_controlPoints = n.points(dimension(), out w);
            m_weights = w;
            m_knotData = n.knot();
            resetCaches();
        }

        /// <summary>The curve with an open (clamped) knot vector.</summary>
        protected EllanoRationalBsplineCurve openedCurve()
        {
            return (EllanoRationalBsplineCurve)toNurbs(parameterSection()).toCurve(dimension(), true);
        }

        /// <summary>The curve run backwards; a closed curve comes back in open form.</summary>
        protected EllanoRationalBsplineCurve reversedCurve()
        {
            EllanoNurbs n = m_knotData.closed ? toNurbs(parameterSection()) : nurbs();
            return (EllanoRationalBsplineCurve)n.reverse().toCurve(dimension(), true);
        }

        /// <summary>The same curve with the knot t inserted once.</summary>
        protected EllanoRationalBsplineCurve knotInserted(double t)
        {
            EllanoNurbs n = m_knotData.closed ? toNurbs(parameterSection()) : nurbs();
            if (t <= n.t0 || t >= n.t1)
                return null;
            return (EllanoRationalBsplineCurve)n.insert(t).toCurve(dimension(), true);
        }
    }
}
