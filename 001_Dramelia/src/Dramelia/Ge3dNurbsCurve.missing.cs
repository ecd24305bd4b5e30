using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dNurbsCurve
    {
        /// <summary>
        /// The skinned curve sampled to tol by the kernel (as asLineSegments does); the last point
        /// ends the stroke, or closes it for a closed curve.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                if (m_controlPoints == null || m_knots == null) return;
                if (tol <= 0) tol = Tolerance2.Tol;
                Ellano.EllanoPolyline pl = ((Ge3dNurbsCurve)applySkin()).asEllanoCurve().asEllanoPolyline(tol);
                if (pl == null || pl.points.Count == 0) return;
                foreach (Ellano.EllanoPoint e in pl.points)
                {
                    Ge3dPoint p = new Ge3dPoint(e.X, e.Y, e.Z);
                    buffer.addPoint(ref p, VertexType.Normal);
                }
                buffer.flags[buffer.count - 1] = m_closed ? VertexType.Close : VertexType.Break;
            }
        }
    }
}
