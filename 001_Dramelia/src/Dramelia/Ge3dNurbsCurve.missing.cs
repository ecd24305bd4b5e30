using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dNurbsCurve
    {
        /// <summary>
        /// The skinned curve sampled to tol (de Boor evaluation, in managed code); the last point
        /// ends the stroke, or closes it for a closed curve.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                if (m_controlPoints == null || m_knots == null) return;
                Ge3dNurbsCurve c = (Ge3dNurbsCurve)applySkin();
                Ge3dPoint[] pts = GeFunction.NurbsPoints(c.m_controlPoints, c.m_weights, c.m_knots, c.m_degree, c.m_closed, tol);
                if (pts == null) return;
                for (int i = 0; i < pts.Length; i++) buffer.addPoint(ref pts[i], VertexType.Normal);
                buffer.flags[buffer.count - 1] = m_closed ? VertexType.Close : VertexType.Break;
            }
        }
    }
}
