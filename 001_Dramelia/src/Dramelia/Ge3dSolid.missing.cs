using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dSolid
    {
        /// <summary>
        /// Renders the edges that expand produces, like displayOn does on GDI.
        /// </summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                Ge3dMatrix m = getJointMatrix(rc.projection);
                if (m != null) buffer.transformBy(m);
                buffer.renderPolyline(rc, pen, enableBreak);
            }
        }
        /// <summary>
        /// The kernel B-rep of this solid, built through its ER form: per shell the vertices, then
        /// each face with its bounded planar surface and the vertex numbers around its loop (a hole
        /// loop under its parent face).
        /// </summary>
        internal EllanoBrepsSolid createEllanoBrepsSolid()
        {
            if (m_shells == null) return null;
            EllanoBrepsSolidER er = new EllanoBrepsSolidER();
            List<EllanoBrepsSolidER.Shell> erShells = new List<EllanoBrepsSolidER.Shell>(m_shells.Count);
            foreach (Shell sh in m_shells)
            {
                EllanoBrepsSolidER.Shell parent = sh.parentNo >= 0 && sh.parentNo < erShells.Count ? erShells[sh.parentNo] : null;
                EllanoBrepsSolidER.Shell es = er.addShell(parent, sh.vertices.Count, sh.edges.Count, sh.faces.Count);
                erShells.Add(es);
                foreach (Vertex v in sh.vertices) es.addVertex((Ellano3dPoint)v.point);
                EllanoBrepsSolidER.Face[] erFaces = new EllanoBrepsSolidER.Face[sh.faces.Count];
                for (int i = 0; i < sh.faces.Count; i++)
                {
                    Face f = sh.faces[i];
                    if (f.surface == null || f.firstEdgeNo < 0) continue;
                    List<int> idx = new List<int>();
                    int e = f.firstEdgeNo;
                    do
                    {
                        idx.Add(sh.edges[e].vertexNo);
                        e = sh.edges[e].nextEdgeNo;
                    }
                    while (e >= 0 && e != f.firstEdgeNo && idx.Count <= sh.edges.Count);
                    Ellano3dCurveBoundedSurface surface = f.surface.asEllanoSurface(f.matrix) as Ellano3dCurveBoundedSurface;
                    if (surface == null) continue;
                    EllanoBrepsSolidER.Face pf = f.parentNo >= 0 && f.parentNo < erFaces.Length ? erFaces[f.parentNo] : null;
                    erFaces[i] = es.addFace(surface, idx.ToArray(), pf);
                }
            }
            return er.createSolid();
        }
    }
}
