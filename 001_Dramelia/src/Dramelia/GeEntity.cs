/*
 * Abstract base for concrete geometry entities. CreateInstance maps each listed GeometryType to a
 * new concrete object, while derived types implement drawing, expansion into a GbGraphicsWork
 * buffer, reversal, parametric editing and the speed format. An optional owning GbObject supplies
 * skin, joint and block matrices; without it these return null. The helper methods expand into the
 * buffer, move the points by the joint matrix and then draw, render or write lines, holding both
 * global locks throughout. The object-database form stores version 1 and the optional owner, and
 * reading version 0 data also consumes a legacy skin list and hands it to the owner.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Dramelia.StPL;
using Dramelia.SG;

namespace Dramelia
{
    //! 具象的な幾何要素を表すクラス
    /** 
     *
     *  @see GeGeometry
     */
    public abstract class GeEntity: GeGeometry
    {
        // 実装クラスのための保護フィールド
        protected GbObject m_obj;

        public GeEntity Duplicate()
        {
            return (GeEntity)this.Clone();
        }

        public GeEntity clone()
        {
            // Shallow copy that shares the same m_obj reference as the source.
            return (GeEntity)this.MemberwiseClone();
        }

        public static GeEntity CreateInstance(GeometryType type)
        {
            // Any type not listed below falls through to null, so callers must check the result.
            switch (type)
            {
                case GeometryType.Line2D:
                    return new Ge2dLine();
                case GeometryType.Line3D:
                    return new Ge3dLine();
                case GeometryType.Polyline2D:
                    return new Ge2dPolyline();
                case GeometryType.Polyline3D:
                    return new Ge3dPolyline();
                case GeometryType.Circle2D:
                    return new Ge2dCircle();
                case GeometryType.Circle3D:
                    return new Ge3dCircle();
                case GeometryType.Ellipse2D:
                    return new Ge2dEllipse();
                case GeometryType.Ellipse3D:
                    return new Ge3dEllipse();
                case GeometryType.NurbsCurve2D:
                    return new Ge2dNurbsCurve();
                case GeometryType.NurbsCurve3D:
                    return new Ge3dNurbsCurve();
                case GeometryType.BezierCurve2D:
                    return new Ge2dBezierCurve();
                case GeometryType.BezierCurve3D:
                    return new Ge3dBezierCurve();
                case GeometryType.Extrude:
                    return new Ge3dExtrude();
                case GeometryType.Revolve:
                    return new Ge3dRevolve();
                case GeometryType.IndexedFaceSet:
                    return new Ge3dIndexedFaceSet();
                case GeometryType.Skinning:
                    return new Ge3dSkinning();
                case GeometryType.NurbsSurface:
                    return new Ge3dNurbsSurface();
                case GeometryType.TrimmedSurface:
                    return new Ge3dTrimmedSurface();
                case GeometryType.Mesh:
                    return new Ge3dMesh();
            }

            return null;
        }

        // 実装クラスで、実装する必要があるオーバーライド
        public abstract GeometryType geometryType { get; }
        public abstract void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush);
        public abstract void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen,
            [MarshalAs(UnmanagedType.U1)] bool enableBreak);
        public abstract void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material);
        /// <summary>
        /// The helpers below call expand with startIndex 0 and then use the buffer, so
        /// implementations must leave the expansion in the buffer.
        /// </summary>
        public abstract void expand(GbGraphicsWork buffer, int startIndex, double tol);
        public abstract void reversed();
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool parametric(GbParametricParam param);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool parametricProportional(GbParametricParam param);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool parametricNoParametric(GbParametricParam param);
        public abstract void writeToSpeed(BinaryWriter writer);
        public abstract void readFromSpeed(BinaryReader reader, GbModel model);

        // 実装クラスで用意してある仮想メソッド
        public virtual GbObject obj { get { return this.m_obj; } set { this.m_obj = value; } }

        public virtual Ge3dMatrix getSkinMatrix(int v)
        {
            // Without an owning object there is no skin, joint or block matrix, so this and the
            // next two getters return null.
            if (this.m_obj != null)
            {
                return this.m_obj.getSkinMatrix(v);
            }
            return null;
        }

        public virtual Ge3dMatrix getJointMatrix(GbProjection projection)
        {
            if (this.m_obj != null)
            {
                return this.m_obj.getJointMatrix(projection);
            }
            return null;
        }

        public virtual Ge3dMatrix getBlockMatrix()
        {
            if (this.m_obj != null)
            {
                return this.m_obj.getBlockMatrix();
            }
            return null;
        }

        public virtual GeEntity applySkin()
        {
            // The base version returns a new copy, while unapplySkin below returns this same
            // instance, so only the first result can be changed without affecting this entity.
            return (GeEntity)this.Clone();
        }

        public virtual GeEntity unapplySkin()
        {
            return this;
        }

        public virtual bool lockTextureCoords
        {
            // The base ignores sets and always reports false.
            [return: MarshalAs(UnmanagedType.U1)] get { return false; }
            [param: MarshalAs(UnmanagedType.U1)] set { }
        }

        // ヘルパ関数
        public void displayOn(GbModel model, GraphicsPen pen, GbBrush brush)
        {
            foreach (GbView view in model.viewList)
            {
                // Only views whose own handle and graphics-context handle are both non-zero are
                // drawn, and every view is passed the same model.graphicsWork buffer.
                if (view.hDC != IntPtr.Zero && view.graphicsContext.hDC != IntPtr.Zero)
                {
                    this.displayOn(view.graphicsContext, model.graphicsWork, pen, brush);
                }
            }
        }

        /// <summary>
        /// No-op in the base.
        /// </summary>
        public virtual void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
        }

        public virtual Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture,
                              [MarshalAs(UnmanagedType.U1)] bool isSmooth,
                              [MarshalAs(UnmanagedType.U1)] bool to3ds)
        {
            // Flags any call in debug builds; release builds just return null.
            Debug.Assert(false);
            return null;
        }

        /**
         * @brief オブジェクトスナップの予料点を求めます
         * 
         * @param view
         * @param point
         * @param snapPoint
         * @return オブジェクトスナップに成功すれば true 。失敗すれば false
         */
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            GbGraphicsWork buffer = view.model.graphicsWork;
            GbProjection projection = view.projection;
            Debug.Assert(buffer != null && projection != null);

            // Expansion must come before transformBy so the transform applies to this entity's
            // freshly expanded points; the tolerance is the projection's pixel accuracy.
            this.expand(buffer, 0, projection.m_pixelAccuracy);
            Ge3dMatrix jointMatrix = this.getJointMatrix(view.projection);
            // With no joint matrix, for example when there is no owner, the points are tested
            // untransformed.
            if (jointMatrix != null)
            {
                buffer.transformBy(jointMatrix);
            }
            return buffer.oSnap(view, point, ref snapPoint);
        }

        // データベースの実装
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // After the base data comes version 1, a presence flag, then the owner if present.
            writer.write7BitEncodedInt(1);  // バージョン
            if (this.m_obj != null)
            {
                writer.write(true);
                writer.write(this.m_obj);
            }
            else
            {
                writer.write(false);
            }
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            int version = reader.read7BitEncodedInt();  // バージョン
            if (reader.readBoolean())
            {
                // When the flag is false m_obj is not assigned and keeps any earlier value.
                this.m_obj = (GbObject)reader.read();
            }
            if (version < 1)
            {
                // version 1 より以前のバージョンで保存されたデータを読み込む場合
                // version 1 から、Extrude, Revolve, Skinning, Mesh 以外の Entity から
                // スキン処理が削除されたため、m_obj が設定されていない場合の hack
                int num = reader.read7BitEncodedInt();
                if (num > 0)
                {
                    List<GbSkin> skins = new System.Collections.Generic.List<GbSkin>(num);
                    for (int i=0; i<num; ++i)
                    {
                        skins.Add(null);
                    }

                    int n2 = reader.read7BitEncodedInt();
                    for (int j=0; j<n2; ++j)
                    {
                        int index2 = reader.read7BitEncodedInt();
                        // Each skin is read before its index is checked to keep the stream
                        // aligned; out-of-range indices are dropped.
                        GbSkin skin = (GbSkin)reader.read();
                        if (index2 >= 0 && index2 < num)
                        {
                            skins[index2] = skin;
                        }
                    }
                    // Without an owner the legacy skins are read only to advance the stream and
                    // are then discarded.
                    if (this.m_obj != null)
                    {
                        this.m_obj.skins = skins;
                    }
                }
            }
        }

        // ヘルパ関数
        [return: MarshalAs(UnmanagedType.U1)]
        internal virtual bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            // The base reports false, meaning nothing was set.
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal virtual bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return false;
        }

        /// <summary>
        /// Expands into buffer at tol under the global locks, moves the points by the joint matrix
        /// and draws them as polylines.
        /// </summary>
        internal void displayExpansion(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, double tol)
        {
            // Both global locks are taken in the same order in all three helpers and held across
            // expand, transform and draw, so the shared buffer is filled and consumed as one unit.
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, tol);
                // The joint transform uses the context's projection, matching the view the
                // polyline is drawn into.
                buffer.transformByJointOf(this, gc.projection);
                buffer.displayPolyline(gc, pen);
            }
        }

        /// <summary>As displayExpansion, as GL line strips.</summary>
        internal void renderExpansion(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(buffer, 0, tol);
                buffer.transformByJointOf(this, rc.projection);
                buffer.renderPolyline(rc, pen, enableBreak);
            }
        }

        /// <summary>
        /// The expansion at the view's pixel accuracy, moved by the joint matrix, in the scene
        /// graph's line buffer; false when it has fewer than two points.
        /// </summary>
        internal bool writeExpansionLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // Uses the view's pixel accuracy as tolerance, like oSnap.
                expand(buffer, 0, rc.projection.m_pixelAccuracy);
                buffer.transformByJointOf(this, rc.projection);
                buffer.writeLines();
                // Fewer than two points cannot form a line; with a count of 1 writeLines has still
                // run but false is returned.
                return buffer.count > 1;
            }
        }
    } // End of GeEntity
} // End of namespace
