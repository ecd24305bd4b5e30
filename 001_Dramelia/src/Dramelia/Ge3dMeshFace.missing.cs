/*
 * Shows one mesh face. The two drawing methods expand the outline into the shared buffer, move it
 * by pMeshs's joints and draw it under both global locks. createSGMesh instead triangulates the
 * skinned outline together with its holes. It sends one normal for the whole face and a uv for
 * each vertex whose point is in the skin's uv map, then adds the result to the scene graph as a
 * mesh owned by obj.
 */
using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dMeshFace
    {
        /// <summary>
        /// Draws the (skinned) face outline with its holes; used to show selected faces.
        /// </summary>
        public void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, gc.projection.m_pixelAccuracy);
                // Joint transform follows expansion and precedes drawing, as in the edge version.
                buffer.transformByJointOf(pMeshs, gc.projection);
                buffer.displayPolyline(gc, pen);
            }
        }

        public void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(pMeshs, rc.projection);
                buffer.renderPolyline(rc, pen, enableBreak);
            }
        }

        /// <summary>
        /// Adds the (skinned) face, triangulated with its holes, to the scene graph as its own
        /// mesh owned by obj, with the face normal and its uv coordinates.
        /// </summary>
        internal unsafe void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, SGMeshHelper* meshHelper, GbMaterial material, GbObject obj)
        {
            Ge3dPolyline p = applySkinPolyline3D();
            // A missing skinned outline, or one with fewer than 3 points, cannot form a face, so
            // nothing is added.
            if (p == null || p.pointCount < 3) return;
            // The outer ring goes first and the holes follow, in the order the triangulator
            // receives them.
            List<Ge3dPolyline> rings = new List<Ge3dPolyline> { p };
            if (p.hasHole()) rings.AddRange(p.holes);
            // The result is a flat point list; it is read as consecutive triples, as
            // _setIndexedFaceSet does.
            Ge3dPoint[] tri = GeFunction.Triangulate(rings);
            if (tri == null) return;
            // The lookup hashes exact coordinate bits (see Ge3dPoint.GetHashCode). A vertex finds
            // its uv when the triangulator returns the same coordinates as the map's key.
            Dictionary<Ge3dPoint, Ge2dPoint> uvs = getApplySkinUvMap();
            // The normal comes from the outer ring alone and is set once, before any vertex, for
            // the whole mesh.
            Ge3dPoint n = GbGraphicsWork.NormalVectorOfPoints(p.points);
            using (SGMeshHelperWrap helper = SGMeshHelperWrap.Create())
            {
                helper.Normal(ref n);
                for (int i = 0; i < tri.Length; i++)
                {
                    Ge2dPoint uv;
                    // A vertex with no entry in the map is sent with no TexCoord call.
                    if (uvs != null && uvs.TryGetValue(tri[i], out uv)) helper.TexCoord(0, ref uv);
                    helper.Vertex(ref tri[i]);
                }
                SgMesh* mesh = rc.sceneGraph.CreateSGMesh(null, material, helper, false);
                if (mesh != null) rc.sceneGraph.AddMesh(obj, mesh);
            }
        }
    }
}
