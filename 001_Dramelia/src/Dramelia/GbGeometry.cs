/*
 * Base for model objects built on a single geometry; nearly every operation (transform, grips,
 * bounding box, display, snapping, exploding, serialization) is handed on to m_geometry. 2D
 * geometry is lifted to 3D points with z = 0 on the way out, and z is dropped on the way back in.
 * Whenever the geometry is assigned, cloned or read, its obj is pointed back at this object. Calls
 * that change the shape drop the rendering cache, so the next draw rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    // 幾何形状を一つ持つ図形の基底クラス
    public abstract unsafe class GbGeometry : GbEntity
    {
        // 形状
        protected GeEntity m_geometry;

        /// <summary>
        /// Starts with no geometry; it comes later from the geometry property or from one of the
        /// read methods.
        /// </summary>
        protected GbGeometry()
        {
        }

        public override bool isGeometry() { return true; }

        /// <summary>
        /// False when there is no geometry.
        /// </summary>
        public override bool isConic() { return m_geometry != null && m_geometry.isConic(); }

        // 形状 (設定すると形状からこの図形を参照する)
        public GeEntity geometry
        {
            get { return m_geometry; }
            set
            {
                // Setting a new geometry points its obj at this object and discards the cached
                // rendering built from the old one.
                m_geometry = value;
                if (value != null)
                    value.obj = this;
                deleteRenderingCache();
            }
        }

        /// <summary>
        /// These views are plain casts, so each is null when the geometry is of another kind or
        /// missing.
        /// </summary>
        public IGe3dEntity geometry3D { get { return m_geometry as IGe3dEntity; } }

        public IGe2dEntity geometry2D { get { return m_geometry as IGe2dEntity; } }

        public GeCurve curve { get { return m_geometry as GeCurve; } }

        public Ge2dCurve curve2D { get { return m_geometry as Ge2dCurve; } }

        // A 2D curve comes back as its 3D counterpart (a new object).
        public Ge3dCurve curve3D
        {
            get
            {
                // A 3D curve is returned as the same object, so changes to it change this entity;
                // only the 2D case builds a new one.
                Ge3dCurve c = m_geometry as Ge3dCurve;
                if (c != null)
                    return c;
                Ge2dCurve c2 = m_geometry as Ge2dCurve;
                return c2 == null ? null : c2.as3dCurve();
            }
        }

        public bool is2d() { return m_geometry != null && m_geometry.is2d(); }

        // Wraps a geometry in the model object of its kind; null for kinds without one.
        public static GbGeometry FromGeometry(GeEntity g)
        {
            if (g == null)
                return null;
            // Each case casts to the class matching geometryType, so the type code must agree with
            // the runtime type or the cast throws.
            switch (g.geometryType)
            {
                case GeometryType.Line2D: return new Gb2dLine((Ge2dLine)g);
                case GeometryType.Line3D: return new Gb3dLine((Ge3dLine)g);
                case GeometryType.Polyline2D: return new Gb2dPolyline((Ge2dPolyline)g);
                case GeometryType.Polyline3D: return new Gb3dPolyline((Ge3dPolyline)g);
                case GeometryType.Circle2D: return new Gb2dCircle((Ge2dCircle)g);
                case GeometryType.Circle3D: return new Gb3dCircle((Ge3dCircle)g);
                case GeometryType.Ellipse2D: return new Gb2dEllipse((Ge2dEllipse)g);
                case GeometryType.Ellipse3D: return new Gb3dEllipse((Ge3dEllipse)g);
                case GeometryType.NurbsCurve2D: return new Gb2dNurbsCurve((Ge2dNurbsCurve)g);
                case GeometryType.NurbsCurve3D: return new Gb3dNurbsCurve((Ge3dNurbsCurve)g);
                case GeometryType.BezierCurve2D: return new Gb2dBezierCurve((Ge2dBezierCurve)g);
                case GeometryType.BezierCurve3D: return new Gb3dBezierCurve((Ge3dBezierCurve)g);
                case GeometryType.Extrude: return new Gb3dExtrude((Ge3dExtrude)g);
                case GeometryType.Revolve: return new Gb3dRevolve((Ge3dRevolve)g);
                case GeometryType.Skinning: return new Gb3dSkinning((Ge3dSkinning)g);
                case GeometryType.NurbsSurface: return new Gb3dNurbsSurface((Ge3dNurbsSurface)g);
                case GeometryType.TrimmedSurface: return new Gb3dTrimmedSurface((Ge3dTrimmedSurface)g);
                case GeometryType.IndexedFaceSet: return new Gb3dIndexedFaceSet((Ge3dIndexedFaceSet)g);
                case GeometryType.Mesh: return new Gb3dMesh((Ge3dMesh)g);
                case GeometryType.Triangles: return new Gb3dTriangles((Ge3dTriangles)g);
            }
            // Kinds not listed above are wrapped only when they are solids; any other kind gives
            // null.
            Ge3dSolid solid = g as Ge3dSolid;
            return solid != null ? new Gb3dSolid(solid) : null;
        }

        public static GbGeometry FromGeometry(Ge2dCurve g) { return FromGeometry((GeEntity)g); }

        public static GbGeometry FromGeometry(Ge3dCurve g) { return FromGeometry((GeEntity)g); }

        // The copy owns a copy of the geometry.
        public override StObject postCopy()
        {
            // Without the clone, the copy and the original would share one geometry, and its obj
            // could point at only one of them.
            base.postCopy();
            if (m_geometry != null)
            {
                m_geometry = (GeEntity)m_geometry.Clone();
                m_geometry.obj = this;
            }
            return this;
        }

        // Reverses the direction; skins follow the vertices when the object has any.
        public virtual void reversed()
        {
            if (m_geometry == null)
                return;
            // With skins present, the geometry is reversed with its flag set to true so the skins
            // follow the vertices.
            if (m_skins != null && m_skins.Count > 0)
                m_geometry.reversed(true);
            else
                m_geometry.reversed();
            deleteRenderingCache();
        }

        public virtual void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            // The geometry is dereferenced without a check, so this needs one to be set.
            m_geometry.expand(buffer, startIndex, tol);
        }

        public Gb3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, [MarshalAs(UnmanagedType.U1)] bool isSmooth)
        {
            // Gives null when there is no geometry or it cannot be turned into a face set; this
            // object's texture is passed along.
            Ge3dIndexedFaceSet f = m_geometry == null ? null : m_geometry.asIndexedFaceSet(buffer, projection, texture, isSmooth, false);
            if (f == null)
                return null;
            Gb3dIndexedFaceSet r = new Gb3dIndexedFaceSet(f);
            // The new face set takes this object's properties.
            copyToProperty(r);
            return r;
        }

        public override bool isUsed(GbObjectID o)
        {
            return base.isUsed(o);
        }

        public override void transformBy(Ge3dMatrix m)
        {
            // The base part is moved first, then the geometry; with no geometry only the base part
            // moves.
            base.transformBy(m);
            if (m_geometry != null)
                m_geometry.transformBy(m);
        }

        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            if (m_geometry != null)
                m_geometry.transformBy(m);
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            if (m_geometry != null)
                m_geometry.translateBy(ref v);
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            if (m_geometry != null)
                m_geometry.translateBy(ref v);
        }

        public override bool parametric(GbParametricParam param)
        {
            // If the base step fails, the geometry is left untouched; the cache is dropped only
            // after the base step succeeds.
            if (!base.parametric(param))
                return false;
            deleteRenderingCache();
            if (m_geometry == null)
                return true;
            // ParametricFlag: Proportional moves the shape with its first point, NoParametric
            // only when it lies wholly in the moving part; otherwise each point is stretched.
            if ((parametricFlag & (byte)ParametricFlag.Proportional) != 0)
                return m_geometry.parametricProportional(param);
            if ((parametricFlag & (byte)ParametricFlag.NoParametric) != 0)
                return m_geometry.parametricNoParametric(param);
            return m_geometry.parametric(param);
        }

        public override Ge3dPoint[] getGripPoints()
        {
            IGe3dEntity g3 = geometry3D;
            if (g3 != null)
                return g3.getGripPoints();
            IGe2dEntity g2 = geometry2D;
            if (g2 == null)
                return null;
            // Lifted to z = 0: a 2D grip (3, 4) becomes (3, 4, 0). Null when there is no geometry
            // or no grips.
            Ge2dPoint[] p2 = g2.getGripPoints();
            if (p2 == null)
                return null;
            Ge3dPoint[] p3 = new Ge3dPoint[p2.Length];
            for (int i = 0; i < p2.Length; i++)
                p3[i] = new Ge3dPoint(p2[i].x, p2[i].y, 0.0);
            return p3;
        }

        public override Ge3dPoint getSamplePoint()
        {
            IGe3dEntity g3 = geometry3D;
            if (g3 != null)
                return g3.getSamplePoint();
            IGe2dEntity g2 = geometry2D;
            // With no geometry at all, the base sample point is used.
            if (g2 == null)
                return base.getSamplePoint();
            Ge2dPoint p = g2.getSamplePoint();
            return new Ge3dPoint(ref p);
        }

        public override void setGripPoints(Ge3dPoint[] points, int[] indexes)
        {
            // The cache is dropped even when nothing is then changed.
            deleteRenderingCache();
            IGe3dEntity g3 = geometry3D;
            if (g3 != null)
            {
                g3.setGripPoints(points, indexes);
                return;
            }
            IGe2dEntity g2 = geometry2D;
            if (g2 == null || points == null)
                return;
            // z is dropped and indexes are passed on unchanged; for 2D geometry, null points leave
            // the shape as it is.
            Ge2dPoint[] p2 = new Ge2dPoint[points.Length];
            for (int i = 0; i < points.Length; i++)
                p2[i] = new Ge2dPoint(points[i].x, points[i].y);
            g2.setGripPoints(p2, indexes);
        }

        // The joint matrix is applied by the geometry itself through its owner.
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            IGe3dEntity g3 = geometry3D;
            if (g3 != null)
            {
                g3.boundingBox(box, projection);
                return;
            }
            IGe2dEntity g2 = geometry2D;
            // With no geometry the box is left unchanged.
            if (g2 != null)
                g2.boundingBox(box, projection);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            if (m_geometry == null)
                return;
            if (gc.isPicking)
            {
                // The picking id is set only for objects with a non-negative number; picking draws
                // without pen or brush.
                if (m_objectID != null && m_objectID.m_number >= 0)
                    gc.setPickingId(m_objectID.m_number);
                m_geometry.displayOn(gc, buffer, null, null);
                return;
            }
            // Filling is used only in plain 2D parallel views and never in gray mode.
            GbBrush brush = (gc.grayMode || gc.projection.m_projectionType != ProjectionType.Parallel2D) ? null : drawingBrush(gc);
            m_geometry.displayOn(gc, buffer, drawingPen(gc), brush);
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            if (m_geometry != null)
                m_geometry.renderEdge(rc, buffer, pen, enableBreak);
        }

        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            // The snap line is saved here so that a change made by the geometry's snap can be
            // detected by reference.
            Ge3dLine line = view.oSnapLine;
            if (m_geometry == null || !m_geometry.oSnap(view, point, ref snapPoint))
            {
                // A geometry that only left its snap line (for the intersection snap) is the
                // entity the next curve meets.
                if (view.oSnapLine != line) view.oSnapEntity = this;
                return false;
            }
            // Only a successful snap, or a changed snap line, makes this the snap entity.
            view.oSnapEntity = this;
            return true;
        }

        public override void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            if (m_geometry == null)
                return;
            // The helper is disposed in the finally block even if building the triangles throws; a
            // mesh is added only when both steps succeed.
            SGMeshHelperWrap helper = SGMeshHelperWrap.Create();
            try
            {
                if (m_geometry.setSGTriangles(rc, buffer, material, helper))
                {
                    SgMesh* mesh = rc.sceneGraph.CreateSGMesh(pen, material, helper, false);
                    if (mesh != null)
                        rc.sceneGraph.AddMesh(this, mesh);
                }
            }
            finally
            {
                if (helper != null)
                    ((IDisposable)helper).Dispose();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return m_geometry != null && m_geometry.setSGLines(rc, buffer);
        }

        public override List<GbObject> explode()
        {
            IGe3dEntity g3 = geometry3D;
            List<GbObject> list = new List<GbObject>();
            // 3D geometry takes precedence. Pieces whose kind has no wrapper are skipped, so the
            // list can be empty, and it is empty when there is no geometry.
            if (g3 != null)
            {
                List<Ge3dCurve> curves = g3.explode();
                if (curves != null)
                    foreach (Ge3dCurve c in curves)
                        addExploded(list, FromGeometry(c));
                return list;
            }
            IGe2dEntity g2 = geometry2D;
            if (g2 != null)
            {
                List<Ge2dCurve> curves = g2.explode();
                if (curves != null)
                    foreach (Ge2dCurve c in curves)
                        addExploded(list, FromGeometry(c));
            }
            return list;
        }

        private void addExploded(List<GbObject> list, GbGeometry g)
        {
            if (g == null)
                return;
            // Each piece takes this object's properties.
            copyToProperty(g);
            list.Add(g);
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Order: base data, a 7-bit int written as 0, a presence flag, then the geometry;
            // readObject reads back in the same order.
            writer.write7BitEncodedInt(0);
            writer.write(m_geometry != null);
            if (m_geometry != null)
                writer.write(m_geometry, false);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // The int written as 0 is read and ignored.
            reader.read7BitEncodedInt();
            if (reader.readBoolean())
            {
                m_geometry = (GeEntity)reader.read();
                // A read geometry gets its back reference here, just as the setter gives one.
                if (m_geometry != null)
                    m_geometry.obj = this;
            }
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            StObject.WriteBlock(writer, w =>
            {
                w.Write(m_geometry != null);
                if (m_geometry != null)
                {
                    // The type code comes before the data so the reader can create the right
                    // instance first.
                    w.Write((int)m_geometry.geometryType);
                    m_geometry.writeToSpeed(w);
                }
            });
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            StObject.ReadBlock(reader, r =>
            {
                if (r.ReadBoolean())
                {
                    // An unknown type code gives null, and then no geometry is set.
                    GeEntity g = GeEntity.CreateInstance((GeometryType)r.ReadInt32());
                    if (g != null)
                    {
                        // obj is set before the data is read, so the geometry's readFromSpeed
                        // already sees its owner.
                        g.obj = this;
                        m_geometry = g;
                        g.readFromSpeed(r, model);
                    }
                }
            });
        }
    }
}
