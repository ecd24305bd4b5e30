/*
 * Base for curve entities. It turns Ellano geometry into concrete 2d or 3d circles, ellipses,
 * NURBS curves or polylines, and draws a curve by filling its triangulated interior when closed
 * and then stroking its outline. FromEllano dispatches on dimension and curve kind, recurses
 * through trimmed and composite curves, and marks single-segment curves closed when their ends
 * coincide. Drawing holds StObject.GlobalLocker and then GlobalLocker2. length and the default
 * asEllanoCurveNotLineSegment both go through the asEllanoCurve that subclasses supply.
 */
using System;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    /// 内部类。
    public abstract partial class GeCurve : GeEntity
    {
        /// 转化为二维曲线。
        /// 二维曲线。
        public abstract Ge2dCurve as2dCurve();

        /// 转化为三维曲线。
        /// 三维曲线。
        public abstract Ge3dCurve as3dCurve();

        /// 计算投影过的曲线在自定义投影平面上的包围盒。
        /// 包围盒。
        /// 参考平面。
        public abstract void boundingBox(Ge3dBox box, GbProjection projection);

        /// 计算曲线在代码设备上的包围盒。
        /// 包围盒。
        public abstract void boundingBox(Ge2dBox box);

        /// 转化为KJO曲线。
        /// ELLANO 曲线。
        public abstract EllanoCurve asEllanoCurve();

        /// 曲线的拷贝函数。
        /// 一个和该曲线有同样几何特性的曲线。
        public GeCurve CopyCurve()
        {
            // Unlike clone below, which copies fields directly, this goes through Clone(); the
            // cast throws InvalidCastException if that returns something other than a GeCurve.
            return (GeCurve) Clone();
        }

        /// 曲线的 Clone 函数。
        /// 一个和该曲线有同样几何特性的曲线。
        public GeCurve clone()
        {
            // MemberwiseClone makes a shallow copy, so reference-typed fields end up shared
            // between the copy and this curve.
            return (GeCurve) MemberwiseClone();
        }

        /// 初始化 GeCurve。
        protected GeCurve()
        {
        }

        /// 曲线面积。平面曲线的该函数返回 0。
        public virtual double Area()
        {
            // Default for curves that enclose nothing; callers get 0 unless a subclass overrides
            // it.
            return 0;
        }

        /// 曲线的闭合特性。
        public virtual bool closed
        {
            // The base curve is never closed, and the setter ignores the value. FromEllano relies on
            // subclasses overriding this to record closure.
            get { return false; }
            set { }
        }

        /// 曲线长度。
        /// 曲线长度。
        public virtual double length()
        {
            // Converts through asEllanoCurve on each call and measures the result.
            return asEllanoCurve().length();
        }

        /// 类别判断。
        /// 曲线返回真，其他实体返回假。
        public override bool isCurve()
        {
            return true;
        }

        /// 绘制这个实体函数。
        /// 光栅图形显示装置的描述。
        /// 当前场景的图形工作设备的描述。
        /// 笔。
        /// 材质。
        /// 该实体的真实渲染。
        public void renderOn(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
            // Takes GlobalLocker then GlobalLocker2, the same order renderFace uses, and holds
            // both for the fill and the outline.
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // A null material counts as fully transparent, so only the outline is drawn.
                float m = (material == null ? 0.0f : material.alpha);
                // Filling needs visible material (|alpha| above 1e-6), a closed curve and colour
                // mode; e.g. alpha 0.5 on a closed circle fills, while the same circle in gray
                // mode gets only its outline.
                if (Math.Abs(m) > 1e-6 && closed && !rc.grayMode)
                {
                    Ge3dTriangles ts = asTriangles(rc.projection, buffer);
                    if (ts != null)
                        ts.renderFace(rc, buffer, material);
                }

                // A transparent pen skips the outline but keeps any fill already drawn above.
                if (pen.color.Alpha == 0) return;
                double pixelAccuracy = rc.projection.m_pixelAccuracy;
                // Fills buffer with points for the curve at the projection's pixel accuracy; a
                // polyline needs at least two of them, so a count of 0 or 1 draws nothing.
                expand(buffer, 0, pixelAccuracy);
                if (buffer.count <= 1)
                    return;
                buffer.renderPolyline(rc, pen, true);
            }
        }

        /// 曲线的填充函数。函数内部会调用 asTriangles() 函数来把一个闭合曲线转化为三角形。
        /// 光栅图形显示装置的描述。
        /// 当前场景的图形工作设备的描述。
        /// 材质。
        /// 该实体的真实渲染。
        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            // Material checks run before the locks are taken, so null or transparent materials
            // (|alpha| below 1e-6) return without locking.
            if (material == null)
                return;
            float m = material.alpha;
            if (Math.Abs(m) < 1e-6)
                return;
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // Open curves have no interior to fill, and a null triangulation also ends without
                // drawing.
                if (!closed)
                    return;
                Ge3dTriangles ts = asTriangles(rc.projection, buffer);
                if (ts == null) return;
                ts.renderFace(rc, buffer, material);
            }
        }

        /// 逆序函数。逆序一个多段线曲线上的皮列表和交点对。
        /// 偏移。
        public virtual int reversedSkins(int offset)
        {
            // Base curves have no skins to reverse and report 0.
            return 0;
        }

        /// 从组合曲线获得曲线。
        /// KJO组合曲线表示。
        /// 曲线。
        public static GeCurve FromEllano(EllanoCompositeCurve cmc)
        {
            // A single segment is simplified and converted on its own; several segments become a
            // 2d or 3d polyline below.
            if (cmc.segments.Count == 1)
            {
                EllanoCompositeCurve simpleCmc = cmc.asSimple();
                // asSimple returning null makes the whole conversion return null.
                if (simpleCmc == null) return null;
                GeCurve curve = FromEllano((EllanoGeometry)simpleCmc.segments[0]);
                // NURBS results are left as converted; other curves are marked closed when their
                // start and end agree within Tolerance2.Tol.
                if (!curve.isNurbsCurve())
                {
                    if (curve.is2d())
                    {
                        Ge2dPoint endPnt = ((Ge2dCurve)curve).endPoint,
                                  startPnt = ((Ge2dCurve)curve).startPoint;
                        if (startPnt.Equals(ref endPnt, Tolerance2.Tol))
                        {
                            curve.closed = true;
                            // A closed polyline keeps its first point only once: points A, B, C, A
                            // become A, B, C with closed set.
                            if (curve.isPolyline()) 
                                ((Ge2dPolyline)curve).delLastPoint();
                        }
                    }
                    else
                    {
                        Ge3dPoint endPnt = ((Ge3dCurve)curve).endPoint,
                                  startPnt = ((Ge3dCurve)curve).startPoint;
                        if (startPnt.Equals(ref endPnt, Tolerance2.Tol))
                        {
                            curve.closed = true;
                            if (curve.isPolyline())
                                ((Ge3dPolyline)curve).delLastPoint();
                        }
                    }
                }
                return curve;
            }

            // Dimension is taken from the composite curve as a whole.
            if (cmc.is2d()) return Ge2dPolyline.FromEllano(cmc);
            return Ge3dPolyline.FromEllano(cmc);
        }

        /// 从裁剪曲线获得曲线。
        /// KJO裁剪曲线表示。
        /// 曲线。
        public static GeCurve FromEllano(EllanoTrimmedCurve trc)
        {
            // Dispatch uses the simplified trimmed curve's underlying curve; a null simplification
            // yields null.
            EllanoTrimmedCurve simpTrc = trc.asSimple();
            if (simpTrc == null) return null;
            EllanoCurve edgeG = simpTrc.curve;
            if (edgeG.is2d())
            {
                if (edgeG.isCircle()) return Ge2dCircle.FromEllano(simpTrc);
                if (edgeG.isEllipse()) return Ge2dEllipse.FromEllano(simpTrc);
                // Plain and rational B-splines both become NURBS curves; any other kind falls back
                // to a polyline.
                if (edgeG.isBsplineCurve()) return Ge2dNurbsCurve.FromEllano(simpTrc);
                if (edgeG.isRationalBsplineCurve()) return Ge2dNurbsCurve.FromEllano(simpTrc);
                return Ge2dPolyline.FromEllano(simpTrc);
            }

            if (edgeG.isCircle()) return Ge3dCircle.FromEllano(simpTrc);
            if (edgeG.isEllipse()) return Ge3dEllipse.FromEllano(simpTrc);
            if (edgeG.isBsplineCurve()) return Ge3dNurbsCurve.FromEllano(simpTrc);
            if (edgeG.isRationalBsplineCurve()) return Ge3dNurbsCurve.FromEllano(simpTrc);
            return Ge3dPolyline.FromEllano(simpTrc);
        }

        /// 从KJO实体获得曲线。
        /// KJO实体表示
        /// 曲线。
        public static GeCurve FromEllano(EllanoGeometry entity)
        {
            // Tests run in order, so circle and ellipse checks win over later ones; trimmed and
            // composite curves recurse into the overloads above, which may return null.
            if (entity.isCurve())
            {
                if (entity.is2d())
                {
                    if (((EllanoCurve)entity).isCircle()) return Ge2dCircle.FromEllano((EllanoCurve)entity);
                    if (((EllanoCurve)entity).isEllipse()) return Ge2dEllipse.FromEllano((EllanoCurve)entity);
                    if (((EllanoCurve)entity).isBsplineCurve()) return Ge2dNurbsCurve.FromEllano((EllanoBsplineCurve)entity);
                    if (((EllanoCurve)entity).isRationalBsplineCurve()) return Ge2dNurbsCurve.FromEllano((EllanoRationalBsplineCurve)entity);
                    if (((EllanoCurve)entity).isTrimmedCurve()) return FromEllano((EllanoTrimmedCurve)entity);
                    if (((EllanoCurve)entity).isCompositeCurve()) return FromEllano((EllanoCompositeCurve)entity);
                    return Ge2dPolyline.FromEllano((EllanoCurve)entity);
                }

                if (((EllanoCurve)entity).isCircle()) return Ge3dCircle.FromEllano((EllanoCurve)entity);
                if (((EllanoCurve)entity).isEllipse()) return Ge3dEllipse.FromEllano((EllanoCurve)entity);
                if (((EllanoCurve)entity).isBsplineCurve()) return Ge3dNurbsCurve.FromEllano((EllanoBsplineCurve)entity);
                if (((EllanoCurve)entity).isRationalBsplineCurve()) return Ge3dNurbsCurve.FromEllano((EllanoRationalBsplineCurve)entity);
                if (((EllanoCurve)entity).isTrimmedCurve()) return FromEllano((EllanoTrimmedCurve)entity);
                if (((EllanoCurve)entity).isCompositeCurve()) return FromEllano((EllanoCompositeCurve)entity);
                return Ge3dPolyline.FromEllano(entity);
            }

            // 如果不是线则，寻找是不是可以变成polyline
            if (Ge3dPolyline.TestFromEllano(entity)) return Ge3dPolyline.FromEllano(entity);

            // Non-curve geometry that TestFromEllano rejects gives null, so callers must handle a
            // null result.
            return null;
        }

        /// 转化为KJO曲线的函数，重载自该类
        /// KJO曲线
        public virtual EllanoCurve asEllanoCurveNotLineSegment()
        {
            // By default no separate form exists, so this returns the same as asEllanoCurve.
            return asEllanoCurve();
        }

        // set triangles to surface gemometry
        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            // Unlike renderFace, no material alpha check happens here; only closure and a non-null
            // triangulation decide, and false means nothing was set.
            if (!closed) return false;
            GbProjection proj = rc.projection;
            Ge3dTriangles ts = asTriangles(proj, buffer);
            if (ts != null)
                return ts.setSGTriangles(rc, buffer, material, meshHelper);
            return false;
        }
    }
}
