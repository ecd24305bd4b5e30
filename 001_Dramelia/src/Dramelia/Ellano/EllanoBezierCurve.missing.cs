using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoBezierCurve
    {
        internal EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, null, null, m_controlPoints.Count, () => EllanoNurbs.From(new EllanoBsplineKnot(degree, uicp, false), m_controlPoints, null));
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(true, false, new EllanoParameterSection(0.0, 1.0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            double[] p = nurbs().eval(parameter);
            return mkPoint(p[0], p[1], p[2]);
        }

        internal override EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            return nurbs().sub(section);
        }

        /// <summary>The piece over the section, as a Bezier curve of the same kind.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            EllanoNurbs n = nurbs().sub(section);
            double[] w;
            List<EllanoPoint> pts = n.points(dimension(), out w);
            if (dimension() == 2)
                return new Ellano2dBezierCurve(pts);
            return new Ellano3dBezierCurve(pts);
        }
    }
}
