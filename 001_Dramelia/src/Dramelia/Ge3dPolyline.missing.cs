using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dPolyline
    {
        /// <summary>
        /// 3D twin of Ge2dPolyline._addPointFillet, on the (possibly skinned) point array of expand.
        /// </summary>
        void AddFilletSegment(GbGraphicsWork buffer, Ge3dPoint[] points, int index)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                int prev = -1, next = -1;
                if (!HasNormalNeighbours(index, ref prev, ref next))
                {
                    buffer.addPoint(ref points[index], VertexType.Normal);
                    return;
                }
                GeFunction.AddArcInnerPoints(buffer, Ge3dCircle.Arc(points[prev], points[index], points[next]), points[index]);
            }
        }
        /// <summary>
        /// Adds this face (outline and holes, flattened at Tolerance2.Tol) to the face-set maker: a
        /// convex face without holes as one polygon, any other triangulated; with a texture, each
        /// piece gets the texture's coordinates for the face normal (the 3ds mapping when to3ds).
        /// </summary>
        internal void _setIndexedFaceSet(Ge3dMakeIndexedFaceSet maker, GbTexture texture, bool to3ds)
        {
            if (m_points == null || m_points.Length < 3) return;
            List<Ge3dPolyline> rings = new List<Ge3dPolyline> { isLineSegments() ? this : _flat(this) };
            if (m_holes != null) foreach (Ge3dPolyline h in m_holes) rings.Add(h.isLineSegments() ? h : _flat(h));
            Ge3dPoint normal = GbGraphicsWork.NormalVectorOfPoints(rings[0].points);
            List<Ge3dPoint[]> pieces = new List<Ge3dPoint[]>();
            if (rings.Count == 1 && rings[0].isConvex()) pieces.Add(rings[0].points);
            else
            {
                Ge3dPoint[] tri = GeFunction.Triangulate(rings);
                if (tri == null) return;
                for (int t = 0; t + 2 < tri.Length; t += 3) pieces.Add(new Ge3dPoint[] { tri[t], tri[t + 1], tri[t + 2] });
            }
            foreach (Ge3dPoint[] pts in pieces)
            {
                if (texture == null) maker.addFace(pts, normal, 0);
                else maker.addFace(pts, normal, to3ds ? texture.makeCoordinates3ds(pts, normal) : texture.makeCoordinates(pts, normal), 0);
            }
        }

        // The ring as straight points (its first stroke when expanded).
        private static Ge3dPolyline _flat(Ge3dPolyline ring)
        {
            GbGraphicsWork w = new GbGraphicsWork(100);
            ring.expand(w, 0, Tolerance2.Tol);
            Ge3dPolyline p = w._as3dPolygon(0, 0, w.count);
            return p ?? ring;
        }
    }
}
