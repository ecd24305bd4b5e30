using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge2dPolyline
    {
        /// <summary>
        /// Expands the Fillet vertex at index: the points of the arc from the previous vertex
        /// through this one to the next, ends excluded (the neighbours are added as vertices of
        /// their own). Without two straight neighbours the vertex is added as a plain point.
        /// </summary>
        private void _addPointFillet(GbGraphicsWork buffer, int index)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                int prev, next;
                if (!_getBezierRangeAt(index, out prev, out next))
                {
                    buffer.addPoint(ref m_points[index], VertexType.Normal);
                    return;
                }
                GeFunction.AddArcInnerPoints(buffer, Ge2dCircle.Arc(m_points[prev], m_points[index], m_points[next]), m_points[index]);
            }
        }
    }
}
