/*
 * Wraps a sweep geometry held in m_geometry and supplies its drawing, snapping and exploding. To
 * draw, it expands the geometry into a graphics work buffer, grows the shared scene-graph line
 * buffer to fit, writes the outline and mesh lines, and registers the resulting mesh with the
 * scene graph. Snapping expands the same geometry into the model's graphics work, applies any
 * joint matrix, and then tests curves before the mesh. Exploding turns the sweep's curves into
 * separate geometry objects that carry this object's properties.
 */
using System;
using System.Drawing;
using Dramelia.StPL;
using System.Collections.Generic;

namespace Dramelia
{
    public abstract class Gb3dSweep : GbGeometry
    {
        public Gb3dSweep copy() => (Gb3dSweep)Clone();
        public Gb3dSweep clone() => (Gb3dSweep)MemberwiseClone();

        protected Gb3dSweep()
        {
        }

        public override bool isSweep() => true;

        /// <summary>
        /// The as-cast gives null when m_geometry is not a Ge3dSweep.
        /// </summary>
        public Ge3dSweep sweep => m_geometry as Ge3dSweep;

        public override unsafe void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen)
        {
            // Both global locks are taken in this order and held through the buffer reset, fill
            // and mesh creation.
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    // The shared line buffer starts empty so the size read after expand reflects
                    // only this sweep; the reset is under the locks that guard its filling.
                    SGSceneGraph.SetLineBufferSize(0ul);
                    double pixelAccuracy = rc.projection.m_pixelAccuracy;
                    m_geometry.expand(buffer, 0, pixelAccuracy);

                    ulong bufferSize = SGSceneGraph.GetLineBufferSize();
                    ulong bufferCapacity = SGSceneGraph.GetLineBufferCapacity();
                    // Capacity must cover two entries per counted item, two per mesh grid point
                    // and whatever expand already wrote; for example, count 10 and a 4 by 3 mesh
                    // need 20 + 24 + bufferSize. The products are computed as int before the cast.
                    ulong meshSize = (ulong)(buffer.uSize * buffer.vSize * 2);
                    ulong requiredSize = (ulong)(buffer.count * 2) + meshSize + bufferSize;
                    // Capacity is only raised, never shrunk.
                    if (bufferCapacity < requiredSize)
                    {
                        SGSceneGraph.SetLineBufferCapacity(requiredSize);
                    }

                    buffer.writeLines();
                    buffer.writeMeshLines();
                    SGSceneGraph.SetLineBufferStyle(SGLineBufferStyle.Lines);

                    // A null mesh means nothing is added to the scene graph.
                    SgMesh* lines = rc.sceneGraph.CreateSGLines(pen);
                    if (lines != null)
                    {
                        rc.sceneGraph.AddLine(this, lines);
                    }
                }
            }
        }

        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbGraphicsWork work = view.model.graphicsWork;
            GbProjection projection = view.projection;
            expand(work, 0, projection.m_pixelAccuracy);

            // A null joint matrix leaves the expanded work untransformed.
            Ge3dMatrix jointMatrix = getJointMatrix(view.projection);
            if (jointMatrix != null)
            {
                work.transformBy(jointMatrix);
            }

            // The mesh is tested only when no curve snap is found, and a hit at either stage
            // records this entity on the view.
            if (work.oSnap(view, point, ref snapPoint, true))
            {
                view.oSnapEntity = this;
                return true;
            }

            if (work.oSnapMesh(view, point, ref snapPoint))
            {
                view.oSnapEntity = this;
                return true;
            }

            return false;
        }

        public override List<GbObject> explode()
        {
            // This is a direct cast, so a non-sweep geometry throws here, and a null curve list is
            // passed on as null.
            List<Ge3dCurve> curves = ((Ge3dSweep)m_geometry).explode();
            if (curves == null)
            {
                return null;
            }

            var objects = new List<GbObject>(curves.Count);
            foreach (Ge3dCurve curve in curves)
            {
                GbGeometry geometry = GbGeometry.FromGeometry(curve);
                copyToProperty(geometry);
                objects.Add(geometry);
            }
            return objects;
        }
    }
}
