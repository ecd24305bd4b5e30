/*
 * Draws a quadratic or cubic Bezier curve, with optional weights, as one stroke of points in a
 * graphics buffer, using the skinned control points.
 */
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dBezierCurve
    {
        /// <summary>
        /// The skinned curve's start point, then its adaptive subdivision to tol; the last point
        /// ends the stroke.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                // With fewer than three control points nothing is drawn, but a startIndex of 0
                // still clears the buffer.
                if (m_controlPoints == null || m_controlPoints.Length < 3) return;
                Ge3dPoint[] pts = ((Ge3dBezierCurve)applySkin()).m_controlPoints;
                // Three points give a quadratic curve; with more, only the first four are used as
                // a cubic.
                int n = pts.Length == 3 ? 3 : 4;
                double[] w = new double[n];
                // Without weights every weight is 1.
                for (int i = 0; i < n; i++) w[i] = m_weights == null ? 1.0 : m_weights[i];
                buffer.addPoint(ref pts[0], VertexType.Normal);
                SubdivideBezier(n, pts, w, buffer, tol, GeGeometry.BEZIER_DIV);
                buffer.flags[buffer.count - 1] = VertexType.Break;
            }
        }
    }
}
