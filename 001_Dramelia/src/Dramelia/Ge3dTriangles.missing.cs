/*
 * Draws a point list whose flag array marks where each GL primitive starts, either through
 * immediate GL calls or by sending separate triangles to the scene-graph mesh helper. Both methods
 * read a start slot's flag as the mode, skip flags outside 4 to 6, and take the run of following
 * slots flagged 0 as the primitive's vertices.
 */
using System.Runtime.InteropServices;

namespace Dramelia
{
    public partial class Ge3dTriangles
    {
        /// <summary>
        /// Renders the primitives: each starts at a slot whose flag is its GL mode (4 triangles,
        /// 5 strip, 6 fan) and runs over the following slots flagged 0.
        /// </summary>
        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            // Nothing is drawn unless both arrays exist.
            if (m_points == null || m_flags == null) return;
            if (material != null)
            {
                material.isEnableTexture(rc);
                // Texture enabling is always asked for; the material itself is applied only when
                // not picking.
                if (!rc.isPicking) material.renderOn(rc);
            }
            // Only the length both arrays share is read.
            int n = System.Math.Min(m_points.Length, m_flags.Length);
            for (int i = 0; i < n; )
            {
                int mode = m_flags[i++];
                // The start slot's own point is not a vertex; other flag values skip one slot.
                if (mode < 4 || mode > 6) continue;
                StGl.Begin((uint)mode);
                for (; i < n && m_flags[i] == 0; i++) StGl.Vertex3d(m_points[i].x, m_points[i].y, m_points[i].z);
                StGl.End();
            }
        }

        /// <summary>
        /// Hands the primitives to the scene-graph mesh builder as separate triangles.
        /// </summary>
        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            // False with no points, no flags or no helper.
            if (m_points == null || m_flags == null || meshHelper == null) return false;
            bool any = false;
            int n = System.Math.Min(m_points.Length, m_flags.Length);
            for (int i = 0; i < n; )
            {
                int mode = m_flags[i++];
                if (mode < 4 || mode > 6) continue;
                int s = i;
                while (i < n && m_flags[i] == 0) i++;
                // Separate triangles step by three, strips and fans by one. Example: a strip of 5
                // vertices gives triangles at k = s, s+1 and s+2.
                for (int k = s; k + 2 < i; k += mode == 4 ? 3 : 1)
                {
                    // A fan keeps its first vertex as a corner of every triangle.
                    int a = mode == 6 ? s : k, b = k + 1, c = k + 2;
                    // Every second strip triangle swaps two corners so all triangles keep the same
                    // winding.
                    if (mode == 5 && ((k - s) & 1) == 1) { int w = b; b = c; c = w; }
                    Ge3dPoint[] tri = { m_points[a], m_points[b], m_points[c] };
                    // A normal from the three corners is sent before them.
                    Ge3dPoint nv = GbGraphicsWork.NormalVectorOfPoints(tri);
                    meshHelper.Normal(ref nv);
                    for (int t = 0; t < 3; t++) meshHelper.Vertex(ref tri[t]);
                    any = true;
                }
            }
            // True only when at least one triangle was sent.
            return any;
        }
    }
}
