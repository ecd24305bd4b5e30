/*
 * Draws a mesh through its outline expansion, sends its edges to the scene graph's line buffer,
 * and converts its skinned faces into an indexed face set. asIndexedFaceSet collects the usable
 * faces with their uv maps, splits any face that has holes into triangles, and builds the set
 * through Ge3dMakeIndexedFaceSet with the mesh's smooth angle.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dMesh
    {
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            displayExpansion(gc, buffer, pen, gc.projection.m_pixelAccuracy);
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            renderExpansion(rc, buffer, pen, enableBreak, rc.projection.m_pixelAccuracy);
        }

        /// <summary>
        /// The edges, in the scene graph's line buffer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return writeExpansionLines(rc, buffer);
        }

        /// <summary>
        /// The faces (skinned) as a face set: a face without holes as one polygon, a face with
        /// holes triangulated. The faces' uv polylines become texture coordinates when every face
        /// has one.
        /// </summary>
        public override Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, [MarshalAs(UnmanagedType.U1)] bool isSmooth, [MarshalAs(UnmanagedType.U1)] bool to3ds)
        {
            // polys and maps are filled together, so a face's uv map is at the same index as its
            // polyline.
            List<Ge3dPolyline> polys = new List<Ge3dPolyline>(m_faces.Count);
            List<Dictionary<Ge3dPoint, Ge2dPoint>> maps = new List<Dictionary<Ge3dPoint, Ge2dPoint>>(m_faces.Count);
            bool tex = true;
            foreach (Ge3dMeshFace f in m_faces)
            {
                if (!f.isFace()) continue;
                Ge3dPolyline p = f.applySkinPolyline3D();
                if (p == null || p.pointCount < 3) continue;
                Dictionary<Ge3dPoint, Ge2dPoint> map = f.getApplySkinUvMap();
                // A single face without a uv map turns texture coordinates off for all faces.
                tex &= map != null;
                polys.Add(p);
                maps.Add(map);
            }
            if (polys.Count == 0) return null;
            Ge3dMakeIndexedFaceSet maker = new Ge3dMakeIndexedFaceSet(polys.Count);
            for (int i = 0; i < polys.Count; i++)
            {
                Ge3dPolyline p = polys[i];
                List<Ge3dPoint[]> pieces = new List<Ge3dPoint[]>();
                // A face without holes goes in whole as one polygon.
                if (!p.hasHole()) pieces.Add(p.points);
                else
                {
                    List<Ge3dPolyline> rings = new List<Ge3dPolyline> { p };
                    rings.AddRange(p.holes);
                    // The outer ring and its holes are triangulated together; a failed
                    // triangulation drops that face.
                    Ge3dPoint[] tri = GeFunction.Triangulate(rings);
                    if (tri == null) continue;
                    // Example: six triangle points give two pieces; leftover points short of a
                    // full triangle are ignored.
                    for (int t = 0; t + 2 < tri.Length; t += 3) pieces.Add(new Ge3dPoint[] { tri[t], tri[t + 1], tri[t + 2] });
                }
                foreach (Ge3dPoint[] pts in pieces)
                {
                    if (!tex) { maker.addFace(pts, 0); continue; }
                    Ge2dPoint[] uv = new Ge2dPoint[pts.Length];
                    // A corner that is not in the map keeps a default uv point.
                    for (int k = 0; k < pts.Length; k++) maps[i].TryGetValue(pts[k], out uv[k]);
                    maker.addFace(pts, uv, 0);
                }
            }
            Ge3dIndexedFaceSet set = maker.createIndexedFaceSetFast(isSmooth, m_smoothAngle);
            if (set != null)
            {
                // The source object and the texture lock are passed on to the new set.
                set.obj = m_obj;
                set.lockTextureCoords = m_lockTextureCoords;
            }
            return set;
        }
    }
}
