/*
 * Holds a polygon mesh as one shared point array plus an index array per face, with optional
 * per-corner normals kept parallel to the faces and optional texture coordinates kept parallel to
 * the points. Display paths draw face outlines: expand emits each face as a closed stroke, and
 * displayOn and renderEdge draw that expansion. Shaded output goes either to GL as triangles from
 * triangulating each face, or to the scene-graph mesh builder as a fan per face with edge flags.
 * Transforms, reversal and parametric edits change the arrays in place, so postCopy must deep-copy
 * them after a memberwise copy. One private layout, written by _write and read back in the same
 * order by _read, serves the archive, object and speed forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Render face set: shared points, one index list per face, optional per-face corner normals
    /// and per-point texture coordinates.
    /// </summary>
    public class Ge3dIndexedFaceSet : GeEntity, IGe3dEntity
    {
        /// <summary>
        /// Faces refer to these by index, so moving one point moves every face corner that uses it.
        /// </summary>
        protected Ge3dPoint[] m_points;
        /// <summary>
        /// Each array holds indexes into m_points in corner order; that order sets the winding that
        /// reversed flips and that setSGTriangles fans from corner 0.
        /// </summary>
        protected List<int[]> m_indexPoints;
        // One normal per face corner, parallel to m_indexPoints (null: computed from the face).
        protected List<Ge3dPoint[]> m_normals;
        /// <summary>
        /// Read by point index (setSGTriangles uses m_textureCoords[idx[k]]), so when set it needs
        /// an entry for every point that a face uses.
        /// </summary>
        protected Ge2dPoint[] m_textureCoords;
        /// <summary>
        /// m_smooth, m_smoothAngle and m_lockTextureCoords are only stored, copied and serialized
        /// by this class.
        /// </summary>
        protected bool m_smooth;
        protected double m_smoothAngle;
        protected bool m_lockTextureCoords;

        public Ge3dIndexedFaceSet Duplicate() { return (Ge3dIndexedFaceSet)Clone(); }
        /// <summary>
        /// MemberwiseClone: the copy shares the point, index, normal and texture arrays with this
        /// object unless postCopy is then called on it.
        /// </summary>
        public new Ge3dIndexedFaceSet clone() { return (Ge3dIndexedFaceSet)MemberwiseClone(); }

        public Ge3dIndexedFaceSet() { }
        public Ge3dIndexedFaceSet(Ge3dPoint[] points, List<int[]> indexPoints, List<Ge3dPoint[]> normals, Ge2dPoint[] textureCoords)
        {
            m_points = points;
            m_indexPoints = indexPoints;
            m_normals = normals;
            m_textureCoords = textureCoords;
        }

        public override GeometryType geometryType { get { return GeometryType.IndexedFaceSet; } }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool is3d() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isIndexedFaceSet() { return true; }

        public Ge3dPoint[] points { get { return m_points; } set { m_points = value; } }
        public List<int[]> indexPoints { get { return m_indexPoints; } set { m_indexPoints = value; } }
        public List<Ge3dPoint[]> normals { get { return m_normals; } set { m_normals = value; } }
        public Ge2dPoint[] textureCoords { get { return m_textureCoords; } set { m_textureCoords = value; } }
        public bool smooth
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return m_smooth; }
            [param: MarshalAs(UnmanagedType.U1)] set { m_smooth = value; }
        }
        public double smoothAngle { get { return m_smoothAngle; } set { m_smoothAngle = value; } }
        public override bool lockTextureCoords
        {
            [return: MarshalAs(UnmanagedType.U1)] get { return m_lockTextureCoords; }
            [param: MarshalAs(UnmanagedType.U1)] set { m_lockTextureCoords = value; }
        }

        /// <summary>
        /// Face set of a native scene-graph shape (host stand-in: SGSceneGraph.GetShapeMesh); null
        /// when the shape has no mesh.
        /// </summary>
        public static Ge3dIndexedFaceSet FromSG(nint shapePtr)
        {
            Ge3dPoint[] pts;
            List<int[]> faces;
            Ge2dPoint[] uvs;
            // A failed call, or a mesh with no points or no faces, gives null; normals are left
            // null so that per-face normals are computed from the faces.
            if (!SGSceneGraph.GetShapeMesh(shapePtr, out pts, out faces, out uvs) || pts == null || faces == null) return null;
            return new Ge3dIndexedFaceSet(pts, faces, null, uvs);
        }

        public override StObject postCopy()
        {
            base.postCopy();
            // Replaces each shared array and each per-face array with its own copy, so that later
            // in-place edits such as reversed or transformBy on the copy leave the source
            // unchanged.
            if (m_points != null) m_points = (Ge3dPoint[])m_points.Clone();
            if (m_textureCoords != null) m_textureCoords = (Ge2dPoint[])m_textureCoords.Clone();
            if (m_indexPoints != null) m_indexPoints = m_indexPoints.ConvertAll(a => (int[])a.Clone());
            if (m_normals != null) m_normals = m_normals.ConvertAll(a => (Ge3dPoint[])a.Clone());
            return this;
        }

        // Corners of face f.
        private Ge3dPoint[] _face(int f)
        {
            // An index outside m_points throws here, so every path that calls _face depends on
            // valid indexes.
            int[] idx = m_indexPoints[f];
            Ge3dPoint[] pts = new Ge3dPoint[idx.Length];
            for (int i = 0; i < idx.Length; i++) pts[i] = m_points[idx[i]];
            return pts;
        }

        /// <summary>
        /// One closed polyline per face.
        /// </summary>
        public List<Ge3dCurve> explode()
        {
            // With no faces or no points the result is an empty list, not null.
            List<Ge3dCurve> list = new List<Ge3dCurve>(m_indexPoints == null ? 0 : m_indexPoints.Count);
            if (m_indexPoints == null || m_points == null) return list;
            for (int f = 0; f < m_indexPoints.Count; f++) list.Add(new Ge3dPolyline(_face(f), true));
            return list;
        }

        /// <summary>
        /// Every face outline as one closed stroke.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            // Both global locks are taken, always in this order, for the whole fill of the buffer.
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // Only a fill that starts at index 0 clears the buffer; a later start index
                // appends to what is already there.
                if (startIndex == 0) buffer.initialize();
                if (m_indexPoints == null || m_points == null) return;
                foreach (int[] idx in m_indexPoints)
                {
                    if (idx.Length == 0) continue;
                    // Example: a face [3, 5, 7] adds points 3, 5 and 7 as Normal vertices, then
                    // point 3 again as Close; an empty face is skipped.
                    for (int i = 0; i < idx.Length; i++) buffer.addPoint(ref m_points[idx[i]], VertexType.Normal);
                    buffer.addPoint(ref m_points[idx[0]], VertexType.Close);
                }
            }
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            // Draws the outlines produced by expand, with the projection's pixel accuracy as the
            // tolerance.
            displayExpansion(gc, buffer, pen, gc.projection.m_pixelAccuracy);
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            renderExpansion(rc, buffer, pen, enableBreak, rc.projection.m_pixelAccuracy);
        }

        /// <summary>
        /// Renders every face as GL triangles (faces triangulated in their own plane).
        /// </summary>
        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            if (m_indexPoints == null || m_points == null) return;
            if (material != null)
            {
                material.isEnableTexture(rc);
                // During picking only the texture state is checked, and the material's colors are
                // not sent.
                if (!rc.isPicking) material.renderOn(rc);
            }
            StGl.Begin(Constant.GL_TRIANGLES);
            for (int f = 0; f < m_indexPoints.Count; f++)
            {
                // Each face is triangulated on its own; a face that cannot be triangulated gives
                // null and is skipped. Only positions are sent, with no normals or texture
                // coordinates.
                Ge3dPoint[] tri = GeFunction.Triangulate(new List<Ge3dPolyline> { new Ge3dPolyline(_face(f), true) });
                if (tri == null) continue;
                foreach (Ge3dPoint p in tri) StGl.Vertex3d(p.x, p.y, p.z);
            }
            StGl.End();
        }

        /// <summary>
        /// Hands every face, as triangles with their normals, texture coordinates and outline edge
        /// flags, to the scene-graph mesh builder.
        /// </summary>
        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            // Returns false when nothing can be built; faces with fewer than three corners are
            // skipped.
            if (m_indexPoints == null || m_points == null || meshHelper == null) return false;
            bool any = false;
            for (int f = 0; f < m_indexPoints.Count; f++)
            {
                int[] idx = m_indexPoints[f];
                if (idx.Length < 3) continue;
                // The face normal is the fallback for corners that have no stored normal.
                Ge3dPoint fn = GbGraphicsWork.NormalVectorOfPoints(_face(f));
                // A fan from corner 0; the outline edges carry the edge flag.
                for (int i = 1; i + 1 < idx.Length; i++)
                {
                    // Example: a quad [a, b, c, d] gives triangles (0, 1, 2) and (0, 2, 3), both
                    // taken from corner 0.
                    int[] corner = { 0, i, i + 1 };
                    for (int c = 0; c < 3; c++)
                    {
                        int k = corner[c];
                        // A stored normal is taken by corner position k, so m_normals[f] must have
                        // as many entries as face f has corners.
                        Ge3dPoint n = m_normals != null && f < m_normals.Count && m_normals[f] != null ? m_normals[f][k] : fn;
                        meshHelper.Normal(ref n);
                        if (m_textureCoords != null) meshHelper.TexCoord(0, ref m_textureCoords[idx[k]]);
                        int next = corner[(c + 1) % 3];
                        // The flag marks the edge from k to the next vertex as an outline edge
                        // when it joins neighbouring corners or closes the face. Quad trace: in
                        // (0, 1, 2) edges 0-1 and 1-2 are true and 2-0 is false; in (0, 2, 3) edge
                        // 0-2 is false, 2-3 is true, and 3-0 is true because k is the last corner.
                        meshHelper.EdgeFlag(next == k + 1 || (k == idx.Length - 1 && next == 0));
                        meshHelper.Vertex(ref m_points[idx[k]]);
                    }
                    any = true;
                }
            }
            // True when at least one triangle was sent.
            return any;
        }

        public override void reversed()
        {
            if (m_indexPoints == null) return;
            // Reversing the index order flips each face's winding and so its computed normal.
            foreach (int[] idx in m_indexPoints) Array.Reverse(idx);
            if (m_normals != null)
            {
                foreach (Ge3dPoint[] ns in m_normals)
                {
                    if (ns == null) continue;
                    // Reversing keeps the normals parallel to the reversed corners, and negating
                    // makes them face the new side.
                    Array.Reverse(ns);
                    for (int i = 0; i < ns.Length; i++) ns[i].negate();
                }
            }
        }

        public override void transformBy(Ge3dMatrix m)
        {
            if (m_points != null) for (int i = 0; i < m_points.Length; i++) m.applyToPoint(ref m_points[i]);
            // Normals are moved as vectors, without translation, and then normalized, because a
            // scaling matrix changes their length.
            if (m_normals != null)
                foreach (Ge3dPoint[] ns in m_normals)
                    if (ns != null) for (int i = 0; i < ns.Length; i++) { m.applyToVector(ref ns[i]); ns[i].normalize(); }
        }
        public override void transformBy(Ge2dMatrix m)
        {
            // The 2D matrix is lifted to 3D, which acts on x and y and keeps z.
            transformBy(new Ge3dMatrix(m));
        }

        public void boundingBox(Ge3dBox box, GbProjection projection)
        {
            if (m_points == null) return;
            // Each point is copied first, so the joint matrix and the view transform never change
            // the stored points.
            Ge3dMatrix jm = getJointMatrix(projection);
            foreach (Ge3dPoint q in m_points)
            {
                Ge3dPoint p = q;
                if (jm != null) jm.applyToPoint(ref p);
                // The view coordinate system is applied unless the projection is Parallel2D.
                if (projection != null && projection.m_projectionType != ProjectionType.Parallel2D) projection.m_vcs.applyToPoint(ref p);
                box.addPoint(ref p);
            }
        }
        public void boundingBox(Ge2dBox box)
        {
            if (m_points == null) return;
            for (int i = 0; i < m_points.Length; i++) box.addPoint(ref m_points[i]);
        }
        public Ge3dMatrix localToWorldMatrix()
        {
            // The frame comes from the first face's outline; with no faces there is none.
            if (m_indexPoints == null || m_indexPoints.Count == 0) return null;
            return new Ge3dPolyline(_face(0), true).localToWorldMatrix();
        }
        public Ge3dPoint[] getGripPoints() { return m_points; }
        public void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            // The new array is taken only when its length equals the current point count, since
            // the faces index into it.
            if (points != null && m_points != null && points.Length == m_points.Length) m_points = points;
        }
        public Ge3dPoint getSamplePoint() { return m_points != null && m_points.Length > 0 ? m_points[0] : new Ge3dPoint(); }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            if (m_points == null) return true;
            // Changes are made on a copy, so a point that fails part way leaves the stored points
            // as they were.
            Ge3dPoint[] pts = (Ge3dPoint[])m_points.Clone();
            for (int i = 0; i < pts.Length; i++) if (!param.parametricPoint(ref pts[i])) return false;
            m_points = pts;
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            if (m_points == null || m_points.Length == 0) return true;
            // The first point's move becomes a translation of the whole set. Example: if (1, 0, 0)
            // maps to (3, 2, 0), every point moves by (2, 2, 0).
            Ge3dPoint p = m_points[0], q = p;
            if (!param.parametricPoint(ref q)) return false;
            q.sub(ref p);
            translateBy(ref q);
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            // Only acts when param reports these points as moving; the result is true whether or
            // not a move happened.
            if (m_points != null && m_points.Length > 0 && param.isMovementPoints(m_points))
            {
                Ge3dPoint p = m_points[0], q = p;
                if (param.parametricPoint(ref q))
                {
                    q.sub(ref p);
                    translateBy(ref q);
                }
            }
            return true;
        }

        // Layout shared by the archive and speed forms: points, faces (count then indexes),
        // texture coordinates, normals (0 = none), smooth, smoothAngle, lockTextureCoords.
        private void _write(BinaryWriter w, bool speed)
        {
            // A null array or list is written as count 0. Texture coordinates and normals are
            // written as raw doubles in both forms; only the points switch between writeTo and
            // writeToSpeed.
            int n = m_points == null ? 0 : m_points.Length;
            StObject.Write7BitEncodedInt(w, n);
            for (int i = 0; i < n; i++) { if (speed) m_points[i].writeToSpeed(w); else m_points[i].writeTo(w); }
            n = m_indexPoints == null ? 0 : m_indexPoints.Count;
            StObject.Write7BitEncodedInt(w, n);
            for (int f = 0; f < n; f++)
            {
                int[] idx = m_indexPoints[f];
                StObject.Write7BitEncodedInt(w, idx.Length);
                foreach (int k in idx) StObject.Write7BitEncodedInt(w, k);
            }
            n = m_textureCoords == null ? 0 : m_textureCoords.Length;
            StObject.Write7BitEncodedInt(w, n);
            for (int i = 0; i < n; i++) { w.Write(m_textureCoords[i].x); w.Write(m_textureCoords[i].y); }
            n = m_normals == null ? 0 : m_normals.Count;
            StObject.Write7BitEncodedInt(w, n);
            for (int f = 0; f < n; f++)
            {
                // A null per-face normal array is written as length 0, which _read reads back as
                // an empty array, not null.
                Ge3dPoint[] ns = m_normals[f] ?? new Ge3dPoint[0];
                StObject.Write7BitEncodedInt(w, ns.Length);
                foreach (Ge3dPoint q in ns) { w.Write(q.x); w.Write(q.y); w.Write(q.z); }
            }
            w.Write(m_smooth);
            w.Write(m_smoothAngle);
            w.Write(m_lockTextureCoords);
        }
        private void _read(BinaryReader r, bool speed, GbModel model)
        {
            int n = StObject.Read7BitEncodedInt(r);
            // A count of 0 leaves the field null, so an empty array written out comes back as
            // null.
            m_points = n > 0 ? new Ge3dPoint[n] : null;
            for (int i = 0; i < n; i++) { if (speed) m_points[i].readFromSpeed(r, model); else m_points[i].readFrom(r); }
            n = StObject.Read7BitEncodedInt(r);
            m_indexPoints = n > 0 ? new List<int[]>(n) : null;
            for (int f = 0; f < n; f++)
            {
                int[] idx = new int[StObject.Read7BitEncodedInt(r)];
                for (int k = 0; k < idx.Length; k++) idx[k] = StObject.Read7BitEncodedInt(r);
                m_indexPoints.Add(idx);
            }
            n = StObject.Read7BitEncodedInt(r);
            m_textureCoords = n > 0 ? new Ge2dPoint[n] : null;
            for (int i = 0; i < n; i++) m_textureCoords[i] = new Ge2dPoint(r.ReadDouble(), r.ReadDouble());
            n = StObject.Read7BitEncodedInt(r);
            m_normals = n > 0 ? new List<Ge3dPoint[]>(n) : null;
            for (int f = 0; f < n; f++)
            {
                Ge3dPoint[] ns = new Ge3dPoint[StObject.Read7BitEncodedInt(r)];
                for (int k = 0; k < ns.Length; k++) ns[k] = new Ge3dPoint(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
                m_normals.Add(ns);
            }
            m_smooth = r.ReadBoolean();
            m_smoothAngle = r.ReadDouble();
            m_lockTextureCoords = r.ReadBoolean();
        }

        public override void writeTo(BinaryWriter writer)
        {
            // Archive form: a version-0 header, then the shared layout.
            StObject.WriteVersionNumber(writer, 0);
            _write(writer, false);
        }
        public override void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);
            _read(reader, false, null);
        }
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // After the base object's data, a 0 is written as this class's version; readObject
            // reads it and does not use it.
            writer.write7BitEncodedInt(0);
            _write(writer.writer, false);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            _read(reader.reader, false, null);
        }
        public override void writeToSpeed(BinaryWriter writer)
        {
            // Speed form: the shared layout inside a block written by WriteBlock and read back by
            // ReadBlock.
            StObject.WriteBlock(writer, w =>
            {
                _write(w, true);
            });
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            StObject.ReadBlock(reader, r =>
            {
                // The model is passed only to the points' readFromSpeed.
                _read(r, true, model);
            });
        }
    }
}
