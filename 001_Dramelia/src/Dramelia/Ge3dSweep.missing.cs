/*
 * Gives sweep surfaces their whole-body moves under parametric edits, their GDI drawing and their
 * conversion to face sets, all based on the mesh their expansion fills in. That mesh is uSize
 * points per row and vSize rows, row j holding vertices i + uSize*j, each row ending with a break.
 * displayOn draws the rows as strokes and rebuilds the columns from the same indices, while
 * asIndexedFaceSet turns each grid cell into a quadrilateral and triangulates the caps. renderFace
 * and setSGTriangles both go through asIndexedFaceSet with m_smooth. SectionPoints and AddRow read
 * and write single mesh rows, as Ge3dSkinning's expand uses them.
 */
using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia
{
    public abstract partial class Ge3dSweep
    {
        // Whole-body moves for sweeps built on one section (extrude, revolve): the section's
        // sample point is the reference. Skinning keeps its own, by its first grip.
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            // parametricPoint moves q to where the sample point goes; q − p is then the
            // translation applied to the whole body. Example: sample (1,0,0) moved to (3,2,0)
            // translates by (2,2,0).
            Ge3dPoint p = getSamplePoint(), q = p;
            // When the edit gives no point for the sample, nothing moves and false is returned.
            if (!param.parametricPoint(ref q)) return false;
            q.sub(ref p);
            translateBy(ref q);
            return true;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            // The body moves only when the edit moves its grip points; true is returned in every
            // case, moved or not.
            if (param.isMovementPoints(getGripPoints()))
            {
                Ge3dPoint p = getSamplePoint(), q = p;
                if (param.parametricPoint(ref q))
                {
                    q.sub(ref p);
                    translateBy(ref q);
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the mesh the sweep expands to: its rows as strokes, then its columns.
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // Expanding from index 0 refills the buffer with the mesh; the rows then draw as
                // strokes since each ends in a break.
                expand(buffer, 0, gc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(this, gc.projection);
                buffer.displayPolyline(gc, pen);
                // Room for every mesh point plus one.
                GbGraphicsWork columns = new GbGraphicsWork(buffer.uSize * buffer.vSize + 1);
                for (int i = 0; i < buffer.uSize; i++)
                {
                    for (int j = 0; j < buffer.vSize; j++)
                        columns.addPoint(ref buffer.vertices[i + buffer.uSize * j], j == buffer.vSize - 1 ? VertexType.Break : VertexType.Normal);
                }
                columns.displayPolyline(gc, pen);
            }
        }

        /// <summary>
        /// Draws the face set built with this sweep's smoothing flag; nothing is drawn when none is
        /// made.
        /// </summary>
        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            Ge3dIndexedFaceSet set = asIndexedFaceSet(buffer, rc.projection, material == null ? null : material.texture, m_smooth, false);
            if (set != null) set.renderFace(rc, buffer, material);
        }

        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            // False when no face set could be made.
            Ge3dIndexedFaceSet set = asIndexedFaceSet(buffer, rc.projection, material == null ? null : material.texture, m_smooth, false);
            return set != null && set.setSGTriangles(rc, buffer, material, meshHelper);
        }

        /// <summary>
        /// The mesh cells as quadrilateral faces (texture coordinates by length along the mesh when
        /// a texture is given), plus the two end caps of a closed sweep, triangulated.
        /// </summary>
        public override Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, bool isSmooth, bool to3ds)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // explode is given the buffer, and the mesh sizes and vertices are read from it
                // afterwards; without a projection the tolerance is Tolerance2.Tol.
                List<Ge3dCurve> list = explode(buffer, projection == null ? Tolerance2.Tol : projection.m_pixelAccuracy);
                int u = buffer.uSize, v = buffer.vSize;
                // With fewer than two points in either direction there are no cells, so the result
                // is null.
                if (u < 2 || v < 2) return null;
                // Texture coordinates use the same indexing as buffer.vertices.
                Ge2dPoint[] uv = texture == null ? null : CreateTextureCoordinates(buffer, texture);
                Ge3dPoint[] vs = buffer.vertices;
                Ge3dMakeIndexedFaceSet maker = new Ge3dMakeIndexedFaceSet(u * v);
                for (int j = 0; j + 1 < v; j++)
                {
                    for (int i = 0; i + 1 < u; i++)
                    {
                        // Cell corners in order (i,j), (i+1,j), (i+1,j+1), (i,j+1). Example: u =
                        // 4, i = 1, j = 0 gives 1, 2, 6, 5.
                        int[] c = { i + u * j, i + 1 + u * j, i + 1 + u * (j + 1), i + u * (j + 1) };
                        Ge3dPoint[] pts = { vs[c[0]], vs[c[1]], vs[c[2]], vs[c[3]] };
                        if (uv == null) maker.addFace(pts, 0);
                        else maker.addFace(pts, new Ge2dPoint[] { uv[c[0]], uv[c[1]], uv[c[2]], uv[c[3]] }, 0);
                    }
                }
                // explode appends the caps after the mesh cells.
                for (int k = buffer.asPolygonMesh().Count; k < list.Count; k++)
                {
                    Ge3dPolyline cap = list[k] as Ge3dPolyline;
                    // Caps that are not polylines, or that fail to triangulate, are skipped.
                    Ge3dPoint[] tri = cap == null ? null : GeFunction.Triangulate(new List<Ge3dPolyline> { cap });
                    if (tri == null) continue;
                    // The triangulation is a flat corner list, three per triangle; any leftover
                    // corners are ignored.
                    for (int t = 0; t + 2 < tri.Length; t += 3)
                    {
                        Ge3dPoint[] pts = { tri[t], tri[t + 1], tri[t + 2] };
                        // With a texture, cap triangles get default-constructed texture points so
                        // every face is added in the textured form.
                        if (uv == null) maker.addFace(pts, 0);
                        else maker.addFace(pts, new Ge2dPoint[] { new Ge2dPoint(), new Ge2dPoint(), new Ge2dPoint() }, 0);
                    }
                }
                // Normals are smoothed by m_smoothAngle when isSmooth is set.
                Ge3dIndexedFaceSet set = maker.createIndexedFaceSetFast(isSmooth, m_smoothAngle);
                // The face set is tagged with this sweep's owner object.
                if (set != null) set.obj = m_obj;
                return set;
            }
        }

        // One row of a sweep mesh: the first stroke of the curve's expansion (an outline's holes
        // are left out).
        internal static List<Ge3dPoint> SectionPoints(Ge3dCurve curve, double tol)
        {
            GbGraphicsWork w = new GbGraphicsWork(100);
            // The curve is expanded into a fresh buffer at the given tolerance.
            curve.expand(w, 0, tol);
            List<Ge3dPoint> row = new List<Ge3dPoint>(w.count);
            for (int i = 0; i < w.count; i++)
            {
                row.Add(w.vertices[i]);
                // Stops after the first stroke end, so later strokes such as holes are not taken.
                if (w.isStrokeEnd(i, true)) break;
            }
            return row;
        }

        // Appends one mesh row, ending its stroke.
        internal static void AddRow(GbGraphicsWork buffer, List<Ge3dPoint> row)
        {
            for (int i = 0; i < row.Count; i++)
            {
                Ge3dPoint p = row[i];
                // The last point gets a break, so each row stays a separate stroke; an empty row
                // adds nothing.
                buffer.addPoint(ref p, i == row.Count - 1 ? VertexType.Break : VertexType.Normal);
            }
        }
    }
}
