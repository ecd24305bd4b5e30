/*
 * Draws one mesh edge in three ways: as a GDI polyline, as a GL polyline, or as its own
 * scene-graph line set. Each way expands the edge into the shared work buffer at the projection's
 * pixel accuracy, moves those points by the mesh's joints, and hands the buffer to the drawing
 * step. Every method holds StObject.GlobalLocker and then GlobalLocker2 for that whole sequence,
 * because the buffer is filled and read in between.
 */
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dMeshEdge
    {
        /// <summary>
        /// Draws the (skinned) edge; used for picking one edge at a time.
        /// </summary>
        public void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // The order is required: points must be in the buffer before the joint transform
                // moves them, and moved before they are drawn.
                expand(buffer, 0, gc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(m_mesh, gc.projection);
                buffer.displayPolyline(gc, pen);
            }
        }

        public void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(m_mesh, rc.projection);
                buffer.renderPolyline(rc, pen, enableBreak);
            }
        }

        /// <summary>
        /// Adds the edge to the scene graph as its own line set, owned by obj.
        /// </summary>
        internal unsafe void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, SGMeshHelper* meshHelper, GraphicsPen pen, GbObject obj)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // The line buffer is set to size zero first, so the lines written next start it
                // afresh for this edge alone.
                SGSceneGraph.SetLineBufferSize(0uL);
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(m_mesh, rc.projection);
                buffer.writeLines();
                SgMesh* lines = rc.sceneGraph.CreateSGLines(pen);
                // When no line set comes back, nothing is added to obj.
                if (lines != null) rc.sceneGraph.AddLine(obj, lines);
            }
        }
    }
}
