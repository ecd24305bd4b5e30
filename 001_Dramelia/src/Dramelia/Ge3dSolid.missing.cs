/*
 * Converts a solid's shells, faces and half-edges to and from the kernel B-rep, and draws its
 * edges through the shared expansion path. Export walks each shell's vertex list, then each face's
 * edge chain by nextEdgeNo to collect vertex numbers, and hands the faces whose surface becomes a
 * kernel curve-bounded surface to the ER builder. Import rebuilds every shell from the kernel's
 * vertices and face loops as polygon faces with consecutive half-edges, then pairs opposite
 * half-edges and links hole faces to their parents in two later passes over the finished lists. On
 * export, parent shells and parent faces are looked up among those already built, so a parent has
 * to come before its children.
 */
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
            // The projection's pixel accuracy is the expansion tolerance, so the edges are refined
            // only as finely as the view needs.
            renderExpansion(rc, buffer, pen, enableBreak, rc.projection.m_pixelAccuracy);
        }
        /// <summary>
        /// The kernel B-rep of this solid, built through its ER form: per shell the vertices, then
        /// each face with its bounded planar surface and the vertex numbers around its loop (a hole
        /// loop under its parent face).
        /// </summary>
        internal EllanoBrepsSolid createEllanoBrepsSolid()
        {
            // With no shell list there is nothing to build and the result is null.
            if (m_shells == null) return null;
            EllanoBrepsSolidER er = new EllanoBrepsSolidER();
            List<EllanoBrepsSolidER.Shell> erShells = new List<EllanoBrepsSolidER.Shell>(m_shells.Count);
            foreach (Shell sh in m_shells)
            {
                // Only shells already added can be found here; a parentNo pointing at this shell
                // or a later one leaves the shell without a parent.
                EllanoBrepsSolidER.Shell parent = sh.parentNo >= 0 && sh.parentNo < erShells.Count ? erShells[sh.parentNo] : null;
                // The counts passed are this shell's own list sizes.
                EllanoBrepsSolidER.Shell es = er.addShell(parent, sh.vertices.Count, sh.edges.Count, sh.faces.Count);
                erShells.Add(es);
                // Vertices go in list order, so the vertexNo values collected from the edges below
                // index them directly.
                foreach (Vertex v in sh.vertices) es.addVertex((Ellano3dPoint)v.point);
                // Indexed like sh.faces so a hole face can find its parent's kernel face; slots of
                // skipped faces stay null.
                EllanoBrepsSolidER.Face[] erFaces = new EllanoBrepsSolidER.Face[sh.faces.Count];
                for (int i = 0; i < sh.faces.Count; i++)
                {
                    Face f = sh.faces[i];
                    // A face with no surface or no first edge gets no kernel face, and any hole
                    // face naming it finds null as its parent.
                    if (f.surface == null || f.firstEdgeNo < 0) continue;
                    List<int> idx = new List<int>();
                    int e = f.firstEdgeNo;
                    // Collects each edge's start vertex by following nextEdgeNo. The walk stops on
                    // returning to the first edge, on -1, or once more vertices than edges have
                    // been gathered, so a chain that never closes still ends. Example: edges
                    // 4→5→6→4 give three vertex numbers.
                    do
                    {
                        idx.Add(sh.edges[e].vertexNo);
                        e = sh.edges[e].nextEdgeNo;
                    }
                    while (e >= 0 && e != f.firstEdgeNo && idx.Count <= sh.edges.Count);
                    // Only surfaces that become kernel curve-bounded surfaces are accepted; for
                    // any other the face is skipped.
                    Ellano3dCurveBoundedSurface surface = f.surface.asEllanoSurface(f.matrix) as Ellano3dCurveBoundedSurface;
                    if (surface == null) continue;
                    // The parent must have a lower index than this face to be found, since later
                    // slots are still empty.
                    EllanoBrepsSolidER.Face pf = f.parentNo >= 0 && f.parentNo < erFaces.Length ? erFaces[f.parentNo] : null;
                    erFaces[i] = es.addFace(surface, idx.ToArray(), pf);
                }
            }
            // The kernel solid is created once, after every shell and face has been added to the
            // ER form.
            return er.createSolid();
        }
        /// <summary>
        /// Takes the shells of a kernel B-rep: vertices, one face per kernel face loop (its
        /// polyline and frame; a hole face is also added as a hole of its parent face's polyline
        /// and chained through nextChildNo) and the half-edges around each loop, paired with their
        /// opposite half-edges.
        /// </summary>
        internal void fromEllanoBrepsSolid(EllanoBrepsSolid solid)
        {
            // Cleared first, so a null solid leaves the solid with no shells.
            m_shells = null;
            if (solid == null) return;
            int ns = solid.countShells();
            List<Shell> shells = new List<Shell>(ns);
            for (int s = 0; s < ns; s++)
            {
                EllanoBrepsShell ks = solid.getShell(s);
                // Null kernel shells are skipped, so sh.index counts only kept shells and can
                // differ from s.
                if (ks == null) continue;
                Shell sh = new Shell();
                sh.index = shells.Count;
                List<Ellano3dPoint> kv = ks.vertices;
                sh.vertices = new List<Vertex>(kv.Count);
                for (int i = 0; i < kv.Count; i++)
                {
                    Vertex v = new Vertex();
                    // Vertex indices equal the kernel's vertex numbers, which the face loops below
                    // refer to.
                    v.index = i;
                    v.point = new Ge3dPoint(kv[i].x, kv[i].y, kv[i].z);
                    sh.vertices.Add(v);
                }
                int nf = ks.countFaces();
                sh.faces = new List<Face>(nf);
                sh.edges = new List<Edge>();
                // Maps a directed (from, to) vertex pair to the half-edge running that way; a
                // later loop with the same pair overwrites the earlier entry.
                Dictionary<(int, int), int> halfEdges = new Dictionary<(int, int), int>();
                for (int f = 0; f < nf; f++)
                {
                    int[] loop = ks.faceLoop(f);
                    int n = loop.Length;
                    Face face = new Face();
                    face.index = f;
                    face.parentNo = ks.faceParent(f);
                    // The face is added even when its loop is too short, so face.index stays equal
                    // to the kernel face number f that faceParent values refer to.
                    sh.faces.Add(face);
                    // Fewer than three vertices: the face keeps no surface and no edges.
                    if (n < 3) continue;
                    Ge3dPoint[] pts = new Ge3dPoint[n];
                    for (int k = 0; k < n; k++) pts[k] = sh.vertices[loop[k]].point;
                    // A closed polyline through the loop's vertices becomes the face surface, and
                    // its frame the face matrix.
                    face.surface = new Ge3dPolyline(pts, true);
                    face.matrix = face.surface.localToWorldMatrix();
                    // The transposed frame is applied to each edge's ends below; their x and y
                    // give the edge's 2D curve.
                    Ge3dMatrix inv = face.matrix == null ? null : face.matrix.transposedCopy();
                    // A loop's edges take consecutive indices from first, so prev and next wrap
                    // with modulo n. Example: n = 4, first = 10 gives edge 10 prev 13 and edge 13
                    // next 10.
                    int first = sh.edges.Count;
                    face.firstEdgeNo = first;
                    for (int k = 0; k < n; k++)
                    {
                        Edge e = new Edge();
                        e.index = first + k;
                        e.vertexNo = loop[k];
                        e.faceNo = f;
                        e.prevEdgeNo = first + (k + n - 1) % n;
                        e.nextEdgeNo = first + (k + 1) % n;
                        Ge3dPoint a = pts[k], b = pts[(k + 1) % n];
                        e.curve3D = new Ge3dPolyline(a, b);
                        if (inv != null) { inv.applyToPoint(ref a); inv.applyToPoint(ref b); }
                        e.curve2D = new Ge2dPolyline(new Ge2dPoint(a.x, a.y), new Ge2dPoint(b.x, b.y));
                        sh.edges.Add(e);
                        // Each vertex records the first half-edge found starting at it.
                        if (sh.vertices[loop[k]].firstEdgeNo < 0) sh.vertices[loop[k]].firstEdgeNo = e.index;
                        halfEdges[(loop[k], loop[(k + 1) % n])] = e.index;
                    }
                }
                // Second pass, after all loops exist: the edge a→b gets as opposite the one
                // recorded for b→a, its end vertex being the next edge's start. Edges with no
                // match keep their default oppositeNo.
                foreach (Edge e in sh.edges)
                {
                    int o;
                    if (halfEdges.TryGetValue((sh.edges[e.nextEdgeNo].vertexNo, e.vertexNo), out o)) e.oppositeNo = o;
                }
                // Third pass: each hole face is pushed at the front of its parent's child chain
                // and its outline is added to the parent polyline as a hole. Example: children 3
                // then 5 of face 0 give the chain 0 → 5 → 3.
                foreach (Face face in sh.faces)
                {
                    int p = face.parentNo;
                    // Faces with no parent, an out-of-range parent or no polyline are left
                    // unlinked.
                    if (p < 0 || p >= sh.faces.Count || face.surface == null) continue;
                    Face parent = sh.faces[p];
                    face.nextChildNo = parent.nextChildNo;
                    parent.nextChildNo = face.index;
                    // A clone is added, so the hole is a separate polyline from the child face's
                    // own surface.
                    if (parent.surface != null) parent.surface.addHole((Ge3dPolyline)face.surface.Clone());
                }
                shells.Add(sh);
            }
            // The new shells replace the list only after all passes finish.
            m_shells = shells;
        }
    }
}
