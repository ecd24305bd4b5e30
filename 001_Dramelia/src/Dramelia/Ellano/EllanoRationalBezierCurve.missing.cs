/*
 * Gives a rational Bezier curve its domain, points and pieces, all through one NURBS form built
 * from its control points and weights with an open knot vector.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoRationalBezierCurve
    {
        internal override EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, m_weights, null, m_controlPoints.Count, () => EllanoNurbs.From(new EllanoBsplineKnot(degree, uicp, false), m_controlPoints, m_weights));
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return bezierDomain();
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            // Passing false leaves the parameter unwrapped, as for an open curve.
            return nurbsAt(parameter, false);
        }

        /// <summary>The piece over the section, as a rational Bezier curve of the same kind.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            EllanoNurbs n = nurbs().sub(section);
            double[] w;
            // The cut NURBS's control points and weights come back in this curve's dimension,
            // which then picks the 2d or 3d kind.
            List<EllanoPoint> pts = n.points(dimension(), out w);
            if (dimension() == 2)
                return new Ellano2dRationalBezierCurve(pts, w);
            return new Ellano3dRationalBezierCurve(pts, w);
        }
    }
}
