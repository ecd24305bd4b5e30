using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    public abstract partial class GeCurve
    {
        /// <summary>
        /// Tries the intersection and perpendicular snaps on the 3D curve (this one, or the 3D
        /// twin of a 2D curve) before the snaps on the expanded strokes.
        /// </summary>
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            return as3dTwin().oSnapCurve(view, point, ref snapPoint) || base.oSnap(view, point, ref snapPoint);
        }

        /// <summary>
        /// The 3D curve (this one, or the 3D twin of a 2D curve) carrying this curve's object, so
        /// that it is skinned and moved as this one is.
        /// </summary>
        internal Ge3dCurve as3dTwin()
        {
            Ge3dCurve c = as3dCurve();
            c.obj = m_obj;
            return c;
        }

        /// <summary>
        /// Draws the curve as its expansion at the view's pixel accuracy, moved by the joint
        /// matrix. A closed curve given a brush is filled first (its rings as one even-odd polygon,
        /// so holes stay empty).
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, gc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(this, gc.projection);
                if (brush != null && closed && buffer.count > 2)
                {
                    GbProjection proj = gc.projection;
                    List<System.Drawing.Point> pts = new List<System.Drawing.Point>(buffer.count);
                    for (int i = 0; i < buffer.count; i++)
                    {
                        Ge3dPoint p = buffer.vertices[i];
                        if (proj.m_projectionType != ProjectionType.Parallel2D) proj.m_vcs.applyToPoint(ref p);
                        if (proj.isPerspective())
                        {
                            if (p.z >= -proj.m_near) continue;
                            proj.perspectiveTransform(ref p);
                        }
                        proj.viewportTransform(ref p);
                        pts.Add(new System.Drawing.Point((int)p.x, (int)p.y));
                    }
                    if (pts.Count > 2) gc.displayPolygon(null, brush, pts.ToArray());
                }
                if (buffer.count > 1) buffer.displayPolyline(gc, pen);
            }
        }

        /// <summary>
        /// Renders the outline as GL line strips, like Ge3dSweep.renderEdge.
        /// </summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(this, rc.projection);
                if (buffer.count > 1) buffer.renderPolyline(rc, pen, enableBreak);
            }
        }

        /// <summary>
        /// The outline, in the scene graph's line buffer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return writeExpansionLines(rc, buffer);
        }

        /// <summary>
        /// Triangulates the closed curve (outline and holes, as expanded at the projection's pixel
        /// accuracy, else at Tolerance2.Tol) in its own plane. The result holds one GL_TRIANGLES
        /// primitive: a code slot flagged 4 followed by the corners, three per triangle, flagged 0.
        /// Null for an open or degenerate curve.
        /// </summary>
        public Ge3dTriangles asTriangles(GbProjection projection, GbGraphicsWork buffer)
        {
            if (!closed) return null;
            List<Ge3dPolyline> rings = new List<Ge3dPolyline>();
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, projection != null ? projection.m_pixelAccuracy : Tolerance2.Tol);
                buffer.transformByJointOf(this, projection);
                for (int k = 0; ; k++)
                {
                    Ge3dPolyline r = buffer._as3dPolygon(k, 0, buffer.count);
                    if (r == null) break;
                    if (r.pointCount > 2) rings.Add(r);
                }
            }
            if (rings.Count == 0) return null;
            Ge3dPoint[] pts = GeFunction.Triangulate(rings);
            if (pts == null || pts.Length < 3) return null;
            Ge3dPoint[] points = new Ge3dPoint[pts.Length + 1];
            int[] flags = new int[pts.Length + 1];
            points[0] = pts[0];
            flags[0] = 4;
            pts.CopyTo(points, 1);
            return new Ge3dTriangles(points, flags);
        }
    }
}
