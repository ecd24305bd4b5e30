/*
 * Gives Bezier curves a NURBS form with clamped uniform knots of the curve's degree, cached
 * against the control point list. Evaluation and truncation both go through it, and truncation
 * turns the sub-piece's points back into a 2d or 3d Bezier curve.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoBezierCurve
    {
        internal override EllanoNurbs nurbs()
        {
            return cachedNurbs(m_controlPoints, null, null, m_controlPoints.Count, () => EllanoNurbs.From(new EllanoBsplineKnot(degree, uicp, false), m_controlPoints, null));
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return bezierDomain();
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return nurbsAt(parameter, false);
        }

        /// <summary>The piece over the section, as a Bezier curve of the same kind.</summary>
        public override EllanoCurve truncateBy(EllanoParameterSection section)
        {
            // sub restricts the NURBS to the section, and its control points become the new
            // curve's points.
            EllanoNurbs n = nurbs().sub(section);
            double[] w;
            List<EllanoPoint> pts = n.points(dimension(), out w);
            if (dimension() == 2)
                return new Ellano2dBezierCurve(pts);
            return new Ellano3dBezierCurve(pts);
        }
    }
}
