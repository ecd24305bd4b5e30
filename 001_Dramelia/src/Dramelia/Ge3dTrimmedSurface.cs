/*
 * Holds a basis surface with outer and inner boundary curves, and triangulates it by converting
 * them into the kernel's curve-bounded surface. The triangles are cached with the tolerance they
 * were made at, and drawing, face sets, explode and bounding boxes all go through that cache; the
 * outline is the triangulation's edges that belong to one triangle only. Setters, grip edits,
 * transforms, reversal and parametric edits pass geometry changes on to the basis surface and
 * clear the cache. Saving writes the basis, the outer boundary and the holes, each with a type
 * tag, and loading reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Surface trimmed by closed curves: a basis surface with an outer boundary and holes, the
    /// boundaries given as 2D curves in the basis surface's parameter space (the kernel's
    /// curve-bounded surface). Its triangulation comes from the kernel and is cached until the
    /// surface changes.
    /// </summary>
    public class Ge3dTrimmedSurface : Ge3dSurface, IGe3dEntity
    {
        /// <summary>
        /// Transforms, grips, parametric edits, the frame and the sample point are all passed on to
        /// this surface.
        /// </summary>
        protected Ge3dSurface m_basisSurface;
        protected Ge2dCurve m_outerBoundary;
        /// <summary>
        /// May be null when the surface has no holes.
        /// </summary>
        protected List<Ge2dCurve> m_innerBoundaries;
        // Rendering cache: triangles (three corners each) and the tolerance they were made at.
        private List<Ge3dPoint[]> m_triangles;
        /// <summary>
        /// The cache is reused for any request with a tolerance at or above this one.
        /// </summary>
        private double m_trianglesTol;

        /// <summary>
        /// The copy gets its own clones of the basis and boundaries through postCopy.
        /// </summary>
        public Ge3dTrimmedSurface Duplicate() { return (Ge3dTrimmedSurface)Clone(); }

        public Ge3dTrimmedSurface() { }
        public Ge3dTrimmedSurface(Ge3dSurface basisSurface, Ge2dCurve outerBoundary, List<Ge2dCurve> innerBoundaries)
        {
            m_basisSurface = basisSurface;
            m_outerBoundary = outerBoundary;
            m_innerBoundaries = innerBoundaries;
        }

        /// <summary>
        /// Null unless the kernel surface is a curve-bounded one; the holes list stays null when
        /// the kernel surface has none.
        /// </summary>
        public static Ge3dTrimmedSurface FromEllano(EllanoSurface surface)
        {
            Ellano3dCurveBoundedSurface s = surface as Ellano3dCurveBoundedSurface;
            if (s == null) return null;
            List<Ge2dCurve> inner = null;
            if (s.innerBoundaries != null)
            {
                inner = new List<Ge2dCurve>(s.innerBoundaries.Count);
                foreach (Ellano2dCompositeCurve c in s.innerBoundaries) inner.Add((Ge2dCurve)GeCurve.FromEllano(c));
            }
            return new Ge3dTrimmedSurface(Ge3dSurface.FromEllano(s.basisSurface), (Ge2dCurve)GeCurve.FromEllano(s.outerBoundary), inner);
        }

        public override GeometryType geometryType { get { return GeometryType.TrimmedSurface; } }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isTrimmedSurface() { return true; }

        /// <summary>The basis surface when it is a NURBS surface (its control net), else null.</summary>
        public Ge3dNurbsSurface basisSurface { get { return m_basisSurface as Ge3dNurbsSurface; } }
        /// <summary>
        /// Each setter clears the cached triangles so the next draw retriangulates.
        /// </summary>
        public Ge3dSurface basis { get { return m_basisSurface; } set { m_basisSurface = value; clearRenderingCache(); } }
        public Ge2dCurve outerBoundary { get { return m_outerBoundary; } set { m_outerBoundary = value; clearRenderingCache(); } }
        public List<Ge2dCurve> innerBoundaries { get { return m_innerBoundaries; } set { m_innerBoundaries = value; clearRenderingCache(); } }

        public override GbObject obj
        {
            // The owner object is also given to the basis surface.
            set { m_obj = value; if (m_basisSurface != null) m_basisSurface.obj = value; }
        }

        public void clearRenderingCache()
        {
            m_triangles = null;
        }

        public override StObject postCopy()
        {
            base.postCopy();
            // Shared references are replaced by clones so edits to the copy leave the source
            // untouched; the cache is dropped so the copy builds its own.
            if (m_basisSurface != null) m_basisSurface = (Ge3dSurface)m_basisSurface.Clone();
            if (m_outerBoundary != null) m_outerBoundary = (Ge2dCurve)m_outerBoundary.Clone();
            if (m_innerBoundaries != null) m_innerBoundaries = m_innerBoundaries.ConvertAll(c => (Ge2dCurve)c.Clone());
            m_triangles = null;
            return this;
        }

        public override Ge3dTrimmedSurface asTrimmedSurface(double tol) { return this; }

        public override EllanoSurface asEllanoSurface()
        {
            // Without a basis or an outer boundary there is no kernel surface, so _triangles
            // returns null and nothing is drawn.
            if (m_basisSurface == null || m_outerBoundary == null) return null;
            List<Ellano2dCompositeCurve> inner = null;
            if (m_innerBoundaries != null)
            {
                inner = new List<Ellano2dCompositeCurve>(m_innerBoundaries.Count);
                foreach (Ge2dCurve c in m_innerBoundaries) inner.Add(c.asEllanoCompositeCurve());
            }
            return new Ellano3dCurveBoundedSurface(m_basisSurface.asEllanoSurface(), m_outerBoundary.asEllanoCompositeCurve(), inner);
        }

        // The kernel triangulation at tol (cached while the tolerance does not get finer).
        private List<Ge3dPoint[]> _triangles(double tol)
        {
            // A zero or negative tolerance falls back to Tolerance2.Tol.
            if (tol <= 0) tol = Tolerance2.Tol;
            // A cached set made at a finer or equal tolerance is reused. Example: cached at 0.01,
            // a request at 0.1 reuses it, a request at 0.001 rebuilds and replaces it.
            if (m_triangles != null && m_trianglesTol <= tol) return m_triangles;
            Ellano3dCurveBoundedSurface s = asEllanoSurface() as Ellano3dCurveBoundedSurface;
            // The same tolerance is passed for both of asArrayOfTriangles's tolerance arguments.
            List<List<Ellano3dPoint>> tris = s == null ? null : s.asArrayOfTriangles(tol, tol);
            if (tris == null) return null;
            List<Ge3dPoint[]> list = new List<Ge3dPoint[]>(tris.Count);
            foreach (List<Ellano3dPoint> t in tris)
            {
                // Polygons with fewer than three points are dropped; longer ones are kept whole.
                if (t.Count < 3) continue;
                Ge3dPoint[] p = new Ge3dPoint[t.Count];
                for (int i = 0; i < t.Count; i++) p[i] = new Ge3dPoint(t[i].x, t[i].y, t[i].z);
                list.Add(p);
            }
            m_triangles = list;
            m_trianglesTol = tol;
            return list;
        }

        /// <summary>
        /// The outline: the triangulation's edges that belong to one triangle only, one stroke each.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                List<Ge3dPoint[]> tris = _triangles(tol);
                if (tris == null) return;
                // Counts how many polygons use each edge, keyed by exact endpoint coordinates.
                Dictionary<(double, double, double, double, double, double), int> edges = new Dictionary<(double, double, double, double, double, double), int>();
                foreach (Ge3dPoint[] t in tris)
                {
                    for (int i = 0; i < t.Length; i++)
                    {
                        Ge3dPoint a = t[i], b = t[(i + 1) % t.Length];
                        // Endpoints are ordered first so a→b and b→a give one key; edges only
                        // match when neighbours produce identical coordinates.
                        var key = _less(a, b) ? (a.x, a.y, a.z, b.x, b.y, b.z) : (b.x, b.y, b.z, a.x, a.y, a.z);
                        int n;
                        edges.TryGetValue(key, out n);
                        edges[key] = n + 1;
                    }
                }
                foreach (var e in edges)
                {
                    // An edge used once lies on the outline; an inner edge shared by two triangles
                    // counts 2 and is skipped. Each outline edge becomes its own two-point stroke.
                    if (e.Value != 1) continue;
                    Ge3dPoint a = new Ge3dPoint(e.Key.Item1, e.Key.Item2, e.Key.Item3), b = new Ge3dPoint(e.Key.Item4, e.Key.Item5, e.Key.Item6);
                    buffer.addPoint(ref a, VertexType.Normal);
                    buffer.addPoint(ref b, VertexType.Break);
                }
            }
        }

        private static bool _less(Ge3dPoint a, Ge3dPoint b)
        {
            // Lexicographic order on x, then y, then z.
            return a.x != b.x ? a.x < b.x : (a.y != b.y ? a.y < b.y : a.z < b.z);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            // The accuracy comes from this surface and the projection, not the raw pixel accuracy.
            displayExpansion(gc, buffer, pen, Module1.ComputeSurfaceAccuracy(buffer, gc.projection, this));
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            renderExpansion(rc, buffer, pen, enableBreak, Module1.ComputeSurfaceAccuracy(buffer, rc.projection, this));
        }

        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            Ge3dIndexedFaceSet set = asIndexedFaceSet(buffer, rc.projection, material == null ? null : material.texture, true, false);
            if (set != null) set.renderFace(rc, buffer, material);
        }

        /// <summary>
        /// The triangulation as a face set, at the accuracy the projection needs (Tolerance2.Tol
        /// without one). Texture coordinates are the corners' (x, y) in the surface's frame.
        /// </summary>
        public override Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, [MarshalAs(UnmanagedType.U1)] bool isSmooth, [MarshalAs(UnmanagedType.U1)] bool to3ds)
        {
            // Without a projection the default tolerance is used.
            double tol = projection == null ? Tolerance2.Tol : Module1.ComputeSurfaceAccuracy(buffer, projection, this);
            List<Ge3dPoint[]> tris = _triangles(tol);
            if (tris == null || tris.Count == 0) return null;
            // Texture coordinates are made only when a texture is given and the basis has a frame.
            Ge3dMatrix inv = null;
            if (texture != null)
            {
                Ge3dMatrix m = localToWorldMatrix();
                if (m != null) inv = m.transposedCopy();
            }
            Ge3dMakeIndexedFaceSet maker = new Ge3dMakeIndexedFaceSet(tris.Count);
            foreach (Ge3dPoint[] t in tris)
            {
                if (inv == null)
                {
                    maker.addFace(t, 0);
                    continue;
                }
                Ge2dPoint[] uv = new Ge2dPoint[t.Length];
                for (int i = 0; i < t.Length; i++)
                {
                    Ge3dPoint q = t[i];
                    // The transposed frame is applied to the world corner; its x and y become the
                    // texture coordinate.
                    inv.applyToPoint(ref q);
                    uv[i] = new Ge2dPoint(q.x, q.y);
                }
                maker.addFace(t, uv, 0);
            }
            // The smoothing angle passed is 0.0.
            return maker.createIndexedFaceSetFast(isSmooth, 0.0);
        }

        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            Ge3dIndexedFaceSet set = asIndexedFaceSet(buffer, rc.projection, material == null ? null : material.texture, true, false);
            return set != null && set.setSGTriangles(rc, buffer, material, meshHelper);
        }

        public override Ge3dMatrix localToWorldMatrix()
        {
            // The frame is the basis surface's; null without a basis.
            return m_basisSurface == null ? null : m_basisSurface.localToWorldMatrix();
        }
        /// <summary>
        /// As for the other surfaces (Ge3dSweep, Ge3dNurbsSurface): the tessellation's facets, each
        /// one closed polygon.
        /// </summary>
        public List<Ge3dCurve> explode()
        {
            // Explode always uses Tolerance2.Tol, whatever the view, and may reuse a finer cached
            // set.
            List<Ge3dPoint[]> tris = _triangles(Tolerance2.Tol);
            List<Ge3dCurve> list = new List<Ge3dCurve>(tris == null ? 0 : tris.Count);
            // Corner arrays are cloned so the polylines do not share arrays with the cache.
            if (tris != null) foreach (Ge3dPoint[] t in tris) list.Add(new Ge3dPolyline((Ge3dPoint[])t.Clone(), true));
            return list;
        }
        public void boundingBox(Ge3dBox box, GbProjection projection)
        {
            GbGraphicsWork w = new GbGraphicsWork(100);
            // The box is taken from the outline, transformed by the joint of this entity for the
            // projection.
            expand(w, 0, projection == null ? Tolerance2.Tol : projection.m_pixelAccuracy);
            w.transformByJointOf(this, projection);
            w.boundingBox(box, projection, 0);
        }
        public void boundingBox(Ge2dBox box)
        {
            GbGraphicsWork w = new GbGraphicsWork(100);
            expand(w, 0, Tolerance2.Tol);
            // The 2D box gets the outline points at the default tolerance, with no projection
            // transform.
            for (int i = 0; i < w.count; i++) box.addPoint(ref w.vertices[i]);
        }

        /// <summary>
        /// Without a basis there are no grips.
        /// </summary>
        public override Ge3dPoint[] getGripPoints() { return m_basisSurface == null ? new Ge3dPoint[0] : m_basisSurface.getGripPoints(); }
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            if (m_basisSurface != null) m_basisSurface.setGripPoints(points, flags);
            // The cache is cleared even when there is no basis to edit.
            clearRenderingCache();
        }
        public override Ge3dPoint getSamplePoint() { return m_basisSurface == null ? new Ge3dPoint() : m_basisSurface.getSamplePoint(); }

        public override void transformBy(Ge3dMatrix m)
        {
            if (m_basisSurface != null) m_basisSurface.transformBy(m);
            clearRenderingCache();
        }
        public override void transformBy(Ge2dMatrix m)
        {
            if (m_basisSurface != null) m_basisSurface.transformBy(m);
            clearRenderingCache();
        }
        public override void reversed()
        {
            if (m_basisSurface != null) m_basisSurface.reversed();
            clearRenderingCache();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            // Cleared before passing the edit on; with no basis the edit counts as done.
            clearRenderingCache();
            return m_basisSurface == null || m_basisSurface.parametric(param);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            clearRenderingCache();
            return m_basisSurface == null || m_basisSurface.parametricProportional(param);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            clearRenderingCache();
            return m_basisSurface == null || m_basisSurface.parametricNoParametric(param);
        }

        // Layout: basis (type, then its own record), outer boundary (type, record; -1 = none),
        // hole count and holes.
        private static void _writeEntity(BinaryWriter w, GeEntity e, bool speed)
        {
            // 0 stands for no entity; otherwise the geometry type plus one, which _readEntity
            // subtracts again.
            StObject.Write7BitEncodedInt(w, e == null ? 0 : (int)e.geometryType + 1);
            if (e == null) return;
            if (speed) e.writeToSpeed(w); else e.writeTo(w);
        }
        private static GeEntity _readEntity(BinaryReader r, bool speed, GbModel model)
        {
            int t = StObject.Read7BitEncodedInt(r);
            if (t == 0) return null;
            // An unknown type gives null and its record is not read.
            GeEntity e = GeEntity.CreateInstance((GeometryType)(t - 1));
            if (e == null) return null;
            if (speed) e.readFromSpeed(r, model); else e.readFrom(r);
            return e;
        }
        /// <summary>
        /// Basis, outer boundary, hole count and holes; _read reads them in the same order.
        /// </summary>
        private void _write(BinaryWriter w, bool speed)
        {
            _writeEntity(w, m_basisSurface, speed);
            _writeEntity(w, m_outerBoundary, speed);
            int n = m_innerBoundaries == null ? 0 : m_innerBoundaries.Count;
            StObject.Write7BitEncodedInt(w, n);
            for (int i = 0; i < n; i++) _writeEntity(w, m_innerBoundaries[i], speed);
        }
        private void _read(BinaryReader r, bool speed, GbModel model)
        {
            m_basisSurface = _readEntity(r, speed, model) as Ge3dSurface;
            m_outerBoundary = _readEntity(r, speed, model) as Ge2dCurve;
            int n = StObject.Read7BitEncodedInt(r);
            // Zero holes read back as a null list, so an empty list does not survive a save and
            // load.
            m_innerBoundaries = n > 0 ? new List<Ge2dCurve>(n) : null;
            // A hole that reads back as something other than a 2D curve is stored as a null entry.
            for (int i = 0; i < n; i++) m_innerBoundaries.Add(_readEntity(r, speed, model) as Ge2dCurve);
            // The basis gets the owner object and the cache is dropped so the loaded shape is
            // retriangulated.
            if (m_basisSurface != null) m_basisSurface.obj = m_obj;
            m_triangles = null;
        }
        public override void writeTo(BinaryWriter writer)
        {
            // Version 0 is written; readFrom reads the version and does not check it.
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
            // A zero written after the base record; readObject reads it and discards it.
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
            // The speed form is written inside a block, and nested entities use their own speed
            // form.
            StObject.WriteBlock(writer, w =>
            {
                _write(w, true);
            });
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            StObject.ReadBlock(reader, r =>
            {
                // The model is passed on to the nested entities' readFromSpeed.
                _read(r, true, model);
            });
        }
    }
}
