/*
 * Builds radius and diameter dimensions from three control points. Elements 0 and 1 give the
 * measured distance, which becomes the text unless it was edited, and element 2 is the leader end,
 * kept on the line through them. The control setter projects points onto the OCS plane, so New
 * assigns ocs before control. During layout, upDateDimWork fixes the leader direction in a work
 * record, makeDimline sets the text and emits a polyline, one arrow and possibly a center marker,
 * and adjustDimLine adds the text landing and the center point. The arrow and marker belong to
 * each instance and follow the base dimension through drawing, bounding, transforming, serializing
 * and exploding; GbDimDiameter changes only the type tags, the center point and a serialization
 * version.
 */
using Dramelia.StPL;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia
{
    /// <summary>半径寸法クラス</summary>
    public class GbDimRadius:GbDimension
    {
        public GbDimRadius CreateCopy() { return (GbDimRadius)this.Clone(); }
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares m_dimArrow and m_centerMarker with this
        /// instance until postCopy replaces them with clones.
        /// </summary>
        public GbDimRadius clone() { return (GbDimRadius)this.MemberwiseClone(); }
        /// <summary>
        /// When false, displayOn, renderEdge and setSGLines skip the marker, and makeDimline never
        /// makes it visible; boundingBox and explode do not consult this flag.
        /// </summary>
        private bool m_showMarker;
        /// <summary>
        /// Arrow length, default 0.18; it also serves as the minimum leader length in upDateDimWork
        /// and the landing length in adjustDimLine.
        /// </summary>
        private double m_arrowSize;
        private GbDimArrow m_dimArrow;
        /// <summary>
        /// Center marker; makeDimline resets its location and visibility on each layout, except
        /// when control points 0 and 1 coincide.
        /// </summary>
        private GbMarker m_centerMarker;

        public GbDimRadius()
        {
            // If any allocation below throws, the finally block disposes the base part before the
            // exception leaves the constructor.
            bool succeeded = false;
            try
            {
                this.m_showMarker = true;
                this.m_arrowSize = 0.18;
                this.m_centerMarker = new GbMarker(Ge3dPoint.Zero, 1, 5);
                this.m_dimArrow = new GbDimArrow();
                succeeded = true;
            }
            finally
            {
                if (!succeeded)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// 点列から半径寸法オブジェクトを作成する
        /// </summary>
        /// <param name="pt0">作成に使用する点列(61を参照)</param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="vectorX">作成に使用するＣＳのＸベクトル(61を参照)</param>
        /// <param name="vectorY">作成に使用するＣＳのＹベクトル(61を参照)</param>
        /// <returns>半径寸法オブジェクト</returns>
        public static GbDimRadius New(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint vectorX, Ge3dPoint vectorY)
        {
            Ge3dPoint[] ge3dPointArray = new Ge3dPoint[3];
            ge3dPointArray[0] = pt0;
            ge3dPointArray[1] = pt1;
            ge3dPointArray[2] = pt2;
            GbDimRadius gbDimRadius1 = new GbDimRadius();
            // ocs must be assigned before control, because the control setter reads base.ocs to
            // project the points onto its plane.
            Ge3dMatrix ge3dMatrix = GbDimension.ComputeMatrix(pt2, vectorX, vectorY);
            gbDimRadius1.ocs = ge3dMatrix;
            GbDimRadius gbDimRadius2 = gbDimRadius1;
            Ge3dPoint[] ge3dPointArray1 = ge3dPointArray;
            // Going through the control setter projects all three points and moves pt2 onto the
            // line through pt0 and pt1; the array built above is modified in place.
            gbDimRadius2.control = ge3dPointArray1;
            return gbDimRadius1;
        }

        public static GbDimRadius New()
        {
            // No ocs or control is assigned here; the caller must set them, ocs first.
            return new GbDimRadius();
        }

        public override ObjectType objectType
        {
            get { return ObjectType.DimRadius; }
        }

        public override DimType dimType
        {
            get { return DimType.Radius; }
        }

        /// <summary>作図用コントロールポイントをセットする</summary>
        public override Ge3dPoint[] control
        {
            set
            {
                // The caller's array is modified in place and must hold at least three points:
                // after the loop, indexes 0 to 2 are read, so an empty or shorter array fails
                // there.
                Ge3dMatrix ge3dMatrix = base.ocs;
                Ge3dPoint ge3dPoint = ge3dMatrix.w;
                // result6 is the plane constant: a point p lies on the OCS plane when p·w +
                // result6 is zero, with w the normal and t the origin.
                double result6 = -ge3dPoint.dotProduct(ref ge3dMatrix.t);
                int num1 = 0;
                if (0 < value.Length)
                {
                    do
                    {
                        Ge3dPoint _x = value[num1] + ge3dPoint;
                        Ge3dLine ge3dLine = new Ge3dLine(ref value[num1], ref _x);
                        // Signed offset of the point from the plane. Example: w=(0,0,1),
                        // t=(0,0,2), point (3,4,5) gives result6=-2 and distance 3, so the point
                        // is replaced by (3,4,2).
                        double distance = ((value[num1].y * ge3dPoint.y) + (value[num1].x * ge3dPoint.x)) + (value[num1].z * ge3dPoint.z) + result6;
                        if (Math.Abs(distance) > 1e-06)
                        {
                            Ge3dPlane ge3dPlane = new Ge3dPlane(ge3dMatrix);
                            Ge3dPoint ge3dPoint1 = new Ge3dPoint();
                            // If intersectWith reports no intersection, the point is left
                            // unprojected.
                            if (ge3dPlane.intersectWith(ge3dLine, ref ge3dPoint1))
                            {
                                value[num1] = ge3dPoint1;
                            }
                        }
                        int num2 = num1;
                        num1 = num2 + 1;
                    }
                    while (num1 < value.Length);
                }
                // Element 2 is snapped to the nearest point on the line through elements 0 and 1.
                // When those coincide, the line runs from value[0] to value[1]+UnitX so a
                // direction still exists; for example, 0=1=(0,0,0) and 2=(3,4,0) gives (3,0,0).
                Ge3dPoint ge3dPoint2 = value[0] - value[1];
                if (ge3dPoint2.isZero())
                {
                    Ge3dPoint ge3dPoint3 = value[1] + Ge3dPoint.UnitX;
                    Ge3dLine ge3dLine1 = new Ge3dLine(ref value[0], ref ge3dPoint3);
                    ge3dLine1.nearestPoint(ref value[2], ref value[2]);
                }
                else
                {
                    Ge3dLine ge3dLine2 = new Ge3dLine(ref value[0], ref value[1]);
                    ge3dLine2.nearestPoint(ref value[2], ref value[2]);
                }
                // The points are stored only after projection and snapping.
                base._control_(value);
            }
        }

        /// <summary>中心マークの表示の有無を取得、設定する</summary>
        public override bool markerDisplay
        {
            // The bool is marshaled as a single byte in both directions.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_showMarker; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { this.m_showMarker = value; }
        }

        /// <summary>寸法線矢印のスタイルを取得、設定する</summary>
        public DimArrowStyle arrowStyleS
        {
            // The style lives on the arrow object, so assigning a new arrow also replaces the
            // style.
            get { return this.m_dimArrow.style; }
            set { this.m_dimArrow.style = value; }
        }

        /// <summary>矢印の大きさを取得、設定する</summary>
        public double arrowSize
        {
            // Kept here, not on the arrow; layout passes it to makingArrow and arrowLenEx.
            get { return this.m_arrowSize; }
            set { this.m_arrowSize = value; }
        }

        /// <summary>矢印を取得、設定する</summary>
        public GbDimArrow arrow
        {
            get { return this.m_dimArrow; }
            set { this.m_dimArrow = value; }
        }

        /// <summary>矢印の形状を取得する</summary>
        public Ge3dCurve _arrow()
        {
            // The shape built by makingArrow during makeDimline; arrowFlagCount checks it for
            // null.
            return this.m_dimArrow.arrow;
        }

        /// <summary>中心マークのスタイルを取得、設定する</summary>
        public GbMarker marker
        {
            get { return this.m_centerMarker; }
            set { this.m_centerMarker = value; }
        }

        /// <summary>
        /// 始端、終端の矢印スタイルを取得する
        /// </summary>
        /// <param name="startStyle">始端の矢印スタイル</param>
        /// <param name="endStyle">終端の矢印スタイル</param>
        /// <returns></returns>
        public override double arrowStyle(ref DimArrowStyle startStyle, ref DimArrowStyle endStyle)
        {
            // There is only one arrow: the start style comes from m_dimArrow, the end is always
            // reported as None, and the return value is the arrow size.
            startStyle = this.m_dimArrow.style;
            endStyle = DimArrowStyle.None;
            return this.m_arrowSize;
        }

        /// <summary>
        /// 矢印始端、終端スタイルを＆の大きさを設定する
        /// </summary>
        /// <param name="startStyle">始端の矢印スタイル</param>
        /// <param name="endStyle">終端の矢印スタイル</param>
        /// <param name="size">矢印の大きさ</param>
        public override void arrowStyle_(DimArrowStyle startStyle, DimArrowStyle endStyle, double size)
        {
            // endStyle is not stored, so arrowStyle and dimProperty still report None for the end.
            this.m_dimArrow.style = startStyle;
            this.m_arrowSize = size;
        }

        /// <summary>
        /// 寸法線のプロパティを取得、設定する
        /// </summary>
        public override GbDimProperty dimProperty
        {
            get
            {
                // Starts from the base properties, then overlays the radius fields: marker flag,
                // arrow size and styles, unit and marker style and size.
                GbDimProperty gbDimProperty = base.dimProperty;
                gbDimProperty.centerMark = markerDisplay;
                gbDimProperty.arrowSize = this.m_arrowSize;
                gbDimProperty.arrowStyleS = this.m_dimArrow.style;
                gbDimProperty.arrowStyleE = DimArrowStyle.None;
                gbDimProperty.unitsFormat = (UNIT_Length)unit;
                gbDimProperty.markerStyle = (Marker)this.m_centerMarker.style;
                gbDimProperty.markerSize = this.m_centerMarker.size;
                return gbDimProperty;
            }
            set
            {
                // The base part is applied first; the marker style and size are then copied onto
                // the existing marker object rather than replacing it, and unit and marker style
                // are narrowed to bytes.
                base.dimProperty = value;
                markerDisplay = value.centerMark;
                arrowStyle_(value.arrowStyleS, value.arrowStyleE, value.arrowSize);
                unit = (byte)value.unitsFormat;
                this.m_centerMarker.style = (byte)value.markerStyle;
                this.m_centerMarker.size = value.markerSize;
            }
        }

        /// <summary>矢印リストを取得</summary>
        public override List<GbDimArrow> arrowList()
        {
            // Returns null when there is no arrow, otherwise a one-element list.
            if (this.m_dimArrow == null)
                return null;

            List<GbDimArrow> list;
            GbDimArrow gbDimArrow2;
            list = new List<GbDimArrow>();
            gbDimArrow2 = this.m_dimArrow;
            if (gbDimArrow2 != null)
                list.Add(gbDimArrow2);
            return list;
        }

        /// <summary>
        /// ペンを設定する
        /// </summary>
        public override GraphicsPen pen
        {
            set
            {
                base.pen = value;
                // The marker receives the same pen as the dimension; the arrow is not given it
                // here.
                this.m_centerMarker.pen = value;
            }
        }

        /// <summary>
        /// ブラシを設定する
        /// </summary>
        public override GbBrush brush
        {
            set
            {
                base.brush = value;
                // The marker receives the same brush as the dimension.
                this.m_centerMarker.brush = value;
            }
        }

        /// <summary>空間辺オブジェクトを複写する</summary>
        public override StObject postCopy()
        {
            // The base copy runs first; the marker and arrow are then replaced by clones, so this
            // instance no longer shares them with the object it was copied from.
            base.postCopy();
            GbMarker gbMarker = (GbMarker)this.m_centerMarker.Clone();
            this.m_centerMarker = gbMarker;
            GbDimArrow gbDimArrow = (GbDimArrow)this.m_dimArrow.Clone();
            this.m_dimArrow = gbDimArrow;
            return this;
        }

        /// <summary>
        /// オブジェクトを包む直方体を求める
        /// </summary>
        /// <param name="box">オブジェクトを包む直方体</param>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            // The arrow always contributes; the marker contributes only while bit value 4 of its
            // m_state is clear, whatever markerDisplay says.
            base.boundingBox(box, projection);
            this.m_dimArrow.boundingBox(box, projection);
            GbMarker gbMarker = this.m_centerMarker;
            if ((byte)(~(gbMarker.m_state >> 2) & 1) != 0)
                gbMarker.boundingBox(box, projection);
        }

        /// <summary>
        /// グラフィックＤＢのスクリーンに表示する
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            GbSystemVariable.GetInt32(8218);
            // Nothing is drawn unless bit value 2 of system variable 8218 is set and isShowing is
            // true for the projection; the order is base, arrow, marker.
            if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && isShowing(gc.projection))
            {
                base.displayOn(gc, buffer, pen, brush);
                this.m_dimArrow.displayOn(gc, buffer, pen, brush);
                if (markerDisplay)
                {
                    GbMarker gbMarker = this.m_centerMarker;
                    // The marker needs both markerDisplay and the cleared m_state bit used in
                    // boundingBox.
                    if ((byte)(~(gbMarker.m_state >> 2) & 1) != 0)
                        gbMarker.displayOn(gc, buffer, pen, brush);
                }
            }
        }

        /// <summary>
        /// 表示処理のドライバの関数
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            GbBrush gbBrush;
            // Resolves the pen and brush for this context, then delegates to the four-argument
            // overload.
            GraphicsPen gbPen = drawingPen((GbAbstractContext)gc);
            gbBrush = drawingBrush((GbAbstractContext)gc);
            displayOn(gc, buffer, gbPen, gbBrush);
        }

        /// <summary>ペン線で描く</summary>
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)]bool enableBreak)
        {
            GbSystemVariable.GetInt32(8218);
            // Same gate and order as displayOn.
            if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && isShowing(rc.projection))
            {
                base.renderEdge(rc, buffer, pen, enableBreak);
                this.m_dimArrow.renderEdge(rc, buffer, pen, enableBreak);
                if (markerDisplay)
                {
                    GbMarker gbMarker = this.m_centerMarker;
                    if ((byte)(~(gbMarker.m_state >> 2) & 1) != 0)
                        gbMarker.renderEdge(rc, buffer, pen, enableBreak);
                }
            }
        }

        /// <summary>
        /// オブジェクトのデータ設定のためにパーシステンスを利用してシリアライズされたデータストリームに書き込みます。 
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // After the base data, this writes version 1, the marker flag, the arrow size, the
            // arrow and the marker; readObject must read them in exactly this order.
            writer.write7BitEncodedInt(1);
            writer.write(this.m_showMarker);
            writer.write(this.m_arrowSize);
            this.m_dimArrow.writeObject(writer);
            this.m_centerMarker.writeObject(writer);
        }

        /// <summary>
        /// オブジェクトのデータ取得のためにパーシステンスを利用してシリアライズされたデータストリームを読み込む
        /// </summary>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // The version number is read and discarded.
            reader.read7BitEncodedInt();
            this.m_showMarker = reader.readBoolean();
            this.m_arrowSize = reader.readDouble();
            this.m_dimArrow.readObject(reader);
            this.m_centerMarker.readObject(reader);
            // reset runs only after every field has been loaded.
            reset();
        }

        /// <summary>オブジェクトを分解する</summary>
        public override List<GbObject> explode()
        {
            // Adds to the base pieces a copy of the marker, with its own cloned pen and brush,
            // when its m_state bit value 4 is clear; markerDisplay is not checked.
            List<GbObject> list = base.explode();
            GbMarker gbMarker1 = this.m_centerMarker;
            if ((byte)(~(gbMarker1.m_state >> 2) & 1) != 0)
            {
                GbMarker gbMarker2 = (GbMarker)gbMarker1.Clone();
                GraphicsPen gbPen = (GraphicsPen)pen.Clone();
                gbMarker2.pen = gbPen;
                GbBrush gbBrush = (GbBrush)brush.Clone();
                gbMarker2.brush = gbBrush;
                list.Add((GbObject)gbMarker2);
            }
            List<GbObject> list1;
            // An empty result is returned as null.
            if (list.Count == 0)
                list1 = (List<GbObject>)null;
            else
                list1 = list;
            return list1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            // The base result is ignored; this always returns true.
            base.setSGLines(rc, buffer);
            this.m_dimArrow.setSGLines(rc, buffer);
            if (markerDisplay)
            {
                GbMarker gbMarker = this.m_centerMarker;
                if ((byte)(~(gbMarker.m_state >> 2) & 1) != 0)
                    gbMarker.setSGLines(rc, buffer);
            }
            return true;
        }

        protected override void upDateDimWork(GbDimension.GbDimWork work)
        {
            Ge3dLine ge3dLine1 = null;
            // Element 0 and element 1 give the measured points and element 2 the leader end. The
            // directions default to world X and Y and keep those values in the coincident branch.
            Ge3dPoint[] ge3dPointArray1 = work.m_control;
            Ge3dPoint ge3dPoint2 = ge3dPointArray1[1];
            Ge3dPoint ge3dPoint3 = ge3dPointArray1[2];
            Ge3dPoint ge3dPoint4 = ge3dPointArray1[0];
            work.m_vectorX = Ge3dPoint.UnitX;

            work.m_vectorY = Ge3dPoint.UnitY;
            // If element 1 coincides with element 0 within 1e-06, the leader is laid horizontally
            // along X from element 1.
            if (ge3dPoint2.Equals(ref ge3dPoint4, 1e-06))
            {
                if (ge3dPoint2 != ge3dPoint3)
                {
                    Ge3dPoint _x = ge3dPoint2 + Ge3dPoint.UnitX;
                    ge3dLine1 = new Ge3dLine(ref ge3dPoint2, ref _x);
                    Ge3dPoint ge3dPoint1 = new Ge3dPoint();
                    // ge3dPoint1 is element 2 projected onto the horizontal line through element
                    // 1.
                    ge3dLine1.nearestPoint(ref ge3dPoint3, ref ge3dPoint1);
                    if (ge3dPoint1 != ge3dPoint2)
                    {
                        // The horizontal leader is at least arrowSize long. Example: element
                        // 1=(0,0), element 2=(0.05,3), size 0.18: projection (0.05,0), length 0.05
                        // is less than 0.18, so the end becomes (0.18,0).
                        ge3dLine1.set(ref ge3dPoint2, ref ge3dPoint1);
                        double num = this.m_arrowSize;
                        if (ge3dLine1.length() < num)
                            ge3dLine1.setLength(this.m_arrowSize);
                        Ge3dPoint endPoint = ge3dLine1.endPoint;
                        // The end is written to the work copy and to control element 2, which is
                        // then transformed by wcsMatrix; return skips the fallback below.
                        work.m_control[2] = endPoint;
                        control[2] = endPoint;
                        control[2].transformBy(work.wcsMatrix);
                        return;
                    }
                }
                // Fallback when element 2 coincides with element 1 or projects onto it: x is
                // pushed by arrowSize.
                work.m_control[2].x += this.m_arrowSize;
                control[2] = work.m_control[2];
                control[2].transformBy(work.wcsMatrix);
            }
            else
            {
                // If element 2 sits on element 1, the leader extends outward along 0→1 by
                // arrowSize. Example: 0=(0,0), 1=(5,0), size 0.18 gives element 2=(5.18,0); only
                // the work copy changes in this branch.
                if (ge3dPoint2.Equals(ref ge3dPoint3, 1e-06))
                {
                    ge3dLine1 = new Ge3dLine(ref ge3dPoint4, ref ge3dPoint2);
                    double num = this.m_arrowSize;
                    ge3dLine1.setLength(ge3dLine1.length() + num);
                    Ge3dPoint endPoint = ge3dLine1.endPoint;
                    work.m_control[2] = endPoint;
                    ge3dPoint3 = ge3dLine1.endPoint;
                }
                else
                {
                    // Otherwise the leader 1→2 keeps its direction and grows to arrowSize if it is
                    // shorter.
                    ge3dLine1 = new Ge3dLine(ref ge3dPoint2, ref ge3dPoint3);
                    double num = this.m_arrowSize;
                    if (ge3dLine1.length() < num)
                    {
                        ge3dLine1.setLength(this.m_arrowSize);
                        Ge3dPoint endPoint = ge3dLine1.endPoint;
                        work.m_control[2] = endPoint;
                        ge3dPoint3 = ge3dLine1.endPoint;
                    }
                }
                // vectorX is the unit direction from element 1 to element 2, and vectorY is that
                // direction rotated by a quarter turn.
                Ge3dPoint ge3dPoint13 = ge3dPoint3 - ge3dPoint2;
                ge3dPoint2 = ge3dPoint13.unitVector();
                work.m_vectorX = ge3dPoint2;
                ge3dPoint2.rotateBy(1.5707963267948966);
                work.m_vectorY = ge3dPoint2;
            }
        }

        protected override void makeDimline(GbDimension.GbDimWork work)
        {
            regulateAngle(new Ge3dPoint(0d, 0d, 0d), work.m_vectorX);
            // When only the text is moved, the existing text is transformed by icsMatrix.
            // Otherwise the value is recomputed, unless edited, as the distance between elements 0
            // and 1, and the text is placed at work.m_center.
            if (!m_textMove_Only)
            {
                if (!isTextEdit())
                {
                    Ge3dPoint[] ge3dPointArray8 = work.m_control;
                    setDimText(ge3dPointArray8[0].distance(ref ge3dPointArray8[1]));
                }
                setDimTextVector(work, work.m_center);
            }
            else
            {
                m_text.transformBy(work.m_icsMatrix);
            }
            Ge3dPoint[] ge3dPointArray9 = work.m_control;
            // Degenerate case where elements 0 and 1 coincide: a polyline and arrow are made, but
            // the center marker is left untouched.
            if (ge3dPointArray9[0].Equals(ref ge3dPointArray9[1], 1e-06))
            {
                double num = this.m_arrowSize;
                double num1 = this.m_dimArrow.arrowLenEx(num, 0);
                Ge3dPoint[] ge3dPointArray10 = work.m_control;
                Ge3dPoint ge3dPoint1 = ge3dPointArray10[2];
                // If element 2 also coincides with element 1, ge3dPoint1 is shifted by UnitX so
                // the text extension has a direction.
                if (ge3dPointArray10[1].Equals(ref ge3dPointArray10[2], 1e-06))
                {
                    ge3dPoint1 = ge3dPoint1 + Ge3dPoint.UnitX;
                }
                Ge3dPoint[] ge3dPointArray11 = work.m_control;
                Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPointArray11[2], ref ge3dPointArray11[0]);
                // The line from element 2 toward element 0 is shortened by the arrow length,
                // leaving room for the arrow made from element 1 toward element 2.
                ge3dLine.setLength(ge3dLine.length() - num1);
                // m_points is forced to exactly two entries.
                if (work.m_points.Length != 2)
                {
                    Array.Resize<Ge3dPoint>(ref work.m_points, 2);
                }
                Ge3dPoint endPoint = ge3dLine.endPoint;
                work.m_points[0] = endPoint;
                Ge3dPoint[] ge3dPointArray12 = m_text.extentPoints();
                // When extents exist and align bit value 4 is clear, the second point extends from
                // element 0 past ge3dPoint1 by the distance between extent corners 0 and 3;
                // otherwise it is element 2.
                if (ge3dPointArray12 != null && (byte)((byte)this.m_text.align & 4) == 0)
                {
                    double num2 = ge3dPointArray12[0].distance(ref ge3dPointArray12[3]);
                    ge3dLine.set(ref work.m_control[0], ref ge3dPoint1);
                    ge3dLine.setLength(ge3dLine.length() + num2);
                    endPoint = ge3dLine.endPoint;
                    work.m_points[1] = endPoint;
                }
                else
                {
                    work.m_points[1] = work.m_control[2];
                }
                // Unless the text was moved, it is anchored at element 2, right-aligned when
                // element 1 has the larger x; otherwise the two lowest align bits are cleared.
                if (!isTextMove())
                {
                    m_text.textLocation = work.m_control[2];
                    Ge3dPoint[] ge3dPointArray13 = work.m_control;
                    if (ge3dPointArray13[1].x > ge3dPointArray13[2].x)
                        m_text.align = m_text.align & (TextAlign)252 | TextAlign.Right;
                    else
                        m_text.align = m_text.align & (TextAlign)252;
                }
                Ge3dPolyline ge3dPolyline1 = new Ge3dPolyline(work.m_points);
                insertObject(ge3dPolyline1);
                Ge3dPoint[] ge3dPointArray14 = work.m_control;
                this.m_dimArrow.makingArrow(ref ge3dPointArray14[1], ref ge3dPointArray14[2], this.m_arrowSize);
            }
            else
            {
                // With forceLineInside, a separate line from element 0 to element 1 is drawn when
                // element 2 is off that segment.
                if (forceLineInside)
                {
                    Ge3dPoint[] ge3dPointArray15 = work.m_control;
                    if (!new Ge3dLine(ref ge3dPointArray15[0], ref ge3dPointArray15[1]).lineSegmentContains(ref work.m_control[2]))
                    {
                        Ge3dPoint[] ge3dPointArray16 = work.m_control;
                        Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPointArray16[0], ref ge3dPointArray16[1]);
                        insertObject(ge3dLine);
                    }
                }
                adjustDimLine(work);
                Ge3dPolyline ge3dPolyline2 = new Ge3dPolyline(work.m_points);
                insertObject(ge3dPolyline2);
                Ge3dPoint[] ge3dPointArray17 = work.m_control;
                this.m_dimArrow.makingArrow(ref ge3dPointArray17[1], ref ge3dPointArray17[2], this.m_arrowSize);
                Ge3dPoint[] ge3dPointArray18 = work.m_control;
                // The marker is hidden first and shown at work.m_center only when markerDisplay is
                // set and this parameter falls outside 0..1. Example: 0=(0,0), 1=(10,0), 2=(4,0)
                // gives 0.4, hidden; 2=(13,0) gives 1.3, shown.
                double num = new Ge3dLine(ref ge3dPointArray18[0], ref ge3dPointArray18[1]).parameterAt(ref work.m_control[2]);
                this.m_centerMarker.isVisible = false;
                if (this.markerDisplay && (!(0d <= num && num <= 1d)))
                {
                    this.m_centerMarker.location = work.m_center;
                    this.m_centerMarker.isVisible = true;
                }
            }
        }

        protected override void setDimAlign(GbDimension.GbDimWork work)
        {
            // Inclined text uses its own masked bit patterns, chosen by whether alignV is zero.
            // Otherwise mask 243 clears bit values 4 and 8, then sets Middle when alignV is zero
            // and Bottom when it is not.
            if (textInclination != 0)
            {
                if (this.alignV == 0)
                    this.m_text.align = m_text.align & (TextAlign)211 | (TextAlign)36;
                else
                    this.m_text.align = m_text.align & (TextAlign)211 | (TextAlign)40;
            }
            else if (this.alignV == 0)
                this.m_text.align = m_text.align & (TextAlign)243 | TextAlign.Middle;
            else
                this.m_text.align = m_text.align & (TextAlign)243 | TextAlign.Bottom;
        }
        /// <summary>
        /// 寸法値のテキストを向きとともに設定
        /// 引数のlocationはワールド座標系
        /// </summary>
        protected override void setDimTextVector(GbDimension.GbDimWork work, Ge3dPoint location)
        {
            // Alignment is set first because the non-inclined branch below may override the two
            // lowest bits.
            setDimAlign(work);
            if (base.textInclination != 0)
            {
                // The clone keeps applyToVector from altering horizontalMatrix; inclined text
                // follows the horizontal frame's axes mapped into ICS, not the dimension
                // direction.
                Ge3dMatrix ge3dMatrix1 = (Ge3dMatrix)horizontalMatrix.Clone();
                work.m_icsMatrix.applyToVector(ref ge3dMatrix1.u);
                work.m_icsMatrix.applyToVector(ref ge3dMatrix1.v);
                // Moved text keeps its stored location, transformed into ICS; otherwise the
                // caller's location is used.
                if (isTextMove())
                {
                    Ge3dPoint ge3dPoint = m_text.textLocation;
                    ge3dPoint.transformBy(work.m_icsMatrix);
                    m_text.position = Ge3dMatrix.FromVector(ref ge3dPoint, ref ge3dMatrix1.u, ref ge3dMatrix1.v);
                }
                else
                {
                    m_text.position = Ge3dMatrix.FromVector(ref location, ref ge3dMatrix1.u, ref ge3dMatrix1.v);
                }
            }
            else
            {
                Ge3dPoint ge3dPoint = work.m_vectorX;
                // Only when the OCS normal is parallel to the horizontal frame's normal, vectorX
                // is mapped to world, then into that frame; x at or below -1e-06 sets Right,
                // anything else clears the two lowest bits.
                if (ocs.w.isParallel(ref this.horizontalMatrix.w))
                {
                    work.wcsMatrix.applyToVector(ref ge3dPoint);
                    horizontalMatrix.transposedCopy().applyToVector(ref ge3dPoint);
                    double num = ge3dPoint.x;
                    double num1 = (num < 0) ? -num : num;
                    if (!(num1 < 1e-06) && !(ge3dPoint.x > 1e-06))
                        m_text.align = m_text.align & (TextAlign)252 | TextAlign.Right;
                    else
                        m_text.align = m_text.align & (TextAlign)252;
                }
                // A negative x reverses vectorX, so the text baseline never points toward negative
                // x. The x tested is the transformed one in the parallel case and raw vectorX
                // otherwise; for example, (-1,0,0) gives Right and becomes (1,0,0).
                if (ge3dPoint.x < 0)
                {
                    Ge3dPoint ge3dNormalizedDeviceVector = work.m_vectorX * -1;
                    work.m_vectorX = ge3dNormalizedDeviceVector;
                }
                Ge3dPoint vx = work.m_vectorX;
                Ge3dPoint ge3dPoint1 = ocs.w;
                work.m_icsMatrix.applyToVector(ref ge3dPoint1);
                // vectorY is vectorX rotated 90 degrees about the OCS normal expressed in ICS.
                Ge3dMatrix ge3dMatrix3 = Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref ge3dPoint1, GeAngle.DegreesToRadians(90));
                work.m_vectorY = vx;
                ge3dMatrix3.applyToVector(ref work.m_vectorY);
                if (this.isTextMove())
                {
                    Ge3dPoint ge3dPoint2 = this.m_text.textLocation;
                    ge3dPoint2.transformBy(work.m_icsMatrix);
                    this.m_text.position = Ge3dMatrix.FromVector(ref ge3dPoint2, ref work.m_vectorX, ref work.m_vectorY);
                }
                else
                {
                    this.m_text.position = Ge3dMatrix.FromVector(ref location, ref work.m_vectorX, ref work.m_vectorY);
                }
            }
        }
        /// <summary>
        /// 寸法オブジェクトの位置を設定
        /// </summary>
        protected override void movementPoint(Ge3dPoint pt)
        {
            // Moves the text to the point, then calls reset so the dimension is rebuilt around it.
            m_text.textLocation = pt;
            reset();
        }
        /// <summary>
        /// 寸法線の矢印フラグ数の取得
        /// </summary>
        protected override short arrowFlagCount()
        {
            // Counts 1 when the arrow shape exists, otherwise 0.
            return (short)(this.m_dimArrow.arrow == null ? 0 : 1);
        }
        /// <summary>
        /// すべての寸法値の位置＆方向を変換
        /// </summary>
        protected override void transformDimens(GbDimension.GbDimWork work)
        {
            // The arrow and marker receive the same wcsMatrix as the base parts, so they stay with
            // the dimension lines.
            base.transformDimens(work);
            this.m_dimArrow.transformBy(work.wcsMatrix);
            this.m_centerMarker.transformBy(work.wcsMatrix);
        }

        protected void adjustDimLine(GbDimension.GbDimWork work)
        {
            double num = this.m_arrowSize;
            double num1 = this.m_dimArrow.arrowLenEx(num, 0);
            Ge3dPoint ge3dPoint13 = work.m_control[1];
            if (num1 > 0)
            {
                Ge3dPoint _x1 = ge3dPoint13 + work.m_vectorX;
                Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint13, ref _x1);
                ge3dLine.setLength(num1);
                ge3dPoint13 = ge3dLine.endPoint;
            }
            if (work.m_points.Length != 2)
                Array.Resize<Ge3dPoint>(ref work.m_points, 2);

            // The dimension line runs from element 1 to element 2, and the landing starts at
            // element 2.
            work.m_points[0] = work.m_control[1];
            work.m_points[1] = work.m_control[2];
            ge3dPoint13 = work.m_control[2];

            // Element 2 and a point one vectorX further are mapped to world and then into the
            // horizontal frame; regulateAngle of that pair gives the direction angle that decides
            // which way the landing runs.
            Ge3dPoint ge3dPoint14 = ge3dPoint13;
            ge3dPoint14.transformBy(work.wcsMatrix);
            Ge3dPoint ge3dPoint15 = ge3dPoint13 + work.m_vectorX;
            ge3dPoint15.transformBy(work.wcsMatrix);
            Ge3dMatrix ge3dMatrix = horizontalMatrix.transposedCopy();
            ge3dPoint14.transformBy(ge3dMatrix);
            ge3dPoint15.transformBy(ge3dMatrix);
            GeAngle ge3dvector = this.regulateAngle(ge3dPoint14, ge3dPoint15);
            if (base.textInclination != 0)
            {
                double num2 = 0;
                if (this.alignV != 0)
                {
                    Ge3dPoint[] ge3dPointArray7;
                    Ge3dPoint[] ge3dPointArray6 = ge3dPointArray7 = this.m_text.extentPoints();
                    if (ge3dPointArray7 != null)
                    {
                        num2 = ge3dPointArray6[0].distance(ref ge3dPointArray6[3]);
                    }
                }
                // ta starts with the two lowest bits cleared and is applied to the text once the
                // landing is built.
                TextAlign ta = m_text.align & (TextAlign)252;
                Ge3dPoint _v = horizontalMatrix.u;
                work.m_icsMatrix.applyToVector(ref _v);
                Ge3dPoint _x2 = ge3dPoint13 + _v;
                Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint13, ref _x2);
                // For angles strictly between pi/2 plus ATol and 3pi/2 the landing runs along
                // minus u and the text is right-aligned. Example: a 180-degree direction
                // qualifies.
                if (ge3dvector.GetRadians() > Tolerance2.ATol + Math.PI / 2 && ge3dvector.GetRadians() < 3 * Math.PI / 2)
                {
                    Ge3dPoint _x3 = ge3dPoint13 - _v;
                    ge3dLine.set(ref ge3dPoint13, ref _x3);
                    ta = ta | TextAlign.Right;
                }
                // With alignV zero, the landing is arrowSize long and the text sits at its end
                // unless moved; a negative gap sets m_isGapPile.
                if (this.alignV == 0)
                {
                    ge3dLine.setLength(this.m_arrowSize);
                    ge3dPoint13 = ge3dLine.endPoint;
                    if (!this.isTextMove())
                    {
                        if (this.m_text.gap < 0)
                        {
                            this.m_isGapPile = true;
                        }
                        this.m_text.textLocation = ge3dPoint13;
                    }
                }
                else
                {
                    // With alignV nonzero, the text stays at element 2 unless moved, and the
                    // landing is the absolute gap plus the extent distance long.
                    if (!this.isTextMove())
                    {
                        this.m_text.textLocation = ge3dPoint13;
                    }
                    double num4 = this.m_text.gap;
                    double num5 = (num4 < 0) ? -num4 : num4;
                    ge3dLine.setLength(num5 + num2);
                    ge3dPoint13 = ge3dLine.endPoint;
                }
                // The landing end is appended as a third polyline point.
                int num6 = work.m_points.Length;
                Array.Resize<Ge3dPoint>(ref work.m_points, num6 + 1);
                work.m_points[num6] = ge3dPoint13;
                this.m_text.align = ta;
            }
            else
            {
                // 文字の移動がないときだけ文字のポジションを指定
                if (!this.isTextMove())
                {
                    this.m_text.textLocation = ge3dPoint13;
                }
                // The line extends in direction 1→2, or 0→2 when 1 equals 2, by the extent
                // distance plus the absolute gap if the gap is negative. Example: 1=(5,0),
                // 2=(7,0), extent 3, gap -0.5 gives appended point (10.5,0).
                if (this.alignV != 0)
                {
                    Ge3dPoint[] ge3dPointArray15;
                    Ge3dPoint[] ge3dPointArray14 = ge3dPointArray15 = this.m_text.extentPoints();
                    if (ge3dPointArray15 != null)
                    {
                        double num7 = ge3dPointArray14[0].distance(ref ge3dPointArray14[3]);
                        Ge3dPoint ge3dNormalizedDeviceVector = ge3dPoint13 - work.m_control[1];
                        if (ge3dNormalizedDeviceVector.isZero())
                        {
                            ge3dNormalizedDeviceVector = ge3dPoint13 - work.m_control[0];
                        }
                        Ge3dPoint v = ge3dNormalizedDeviceVector.unitVector();
                        ge3dNormalizedDeviceVector = v;
                        Ge3dPoint _x2 = ge3dPoint13 + v;
                        Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint13, ref _x2);
                        double num8;
                        if (this.m_text.gap < 0)
                        {
                            double num11 = this.m_text.gap;
                            double num12 = (num11 < 0) ? -num11 : num11;
                            num8 = num12;
                        }
                        else
                        {
                            num8 = 0;
                        }
                        ge3dLine.setLength(num8 + num7);
                        ge3dPoint13 = ge3dLine.endPoint;
                        int num9 = work.m_points.Length;
                        Array.Resize<Ge3dPoint>(ref work.m_points, num9 + 1);
                        work.m_points[num9] = ge3dPoint13;
                    }
                }
                else if (this.m_text.gap < 0)
                {
                    this.m_isGapPile = true;
                    Ge3dPoint ge3dPoint17 = this.m_text.textLocation;
                    this.m_text.textLocation = ge3dPoint17;
                }
            }
            // work.m_center, used for the text and the marker, is element 0 for a radius and the
            // midpoint of elements 0 and 1 for a diameter.
            Ge3dPoint ge3dPoint20 = work.m_control[0];
            if (this.dimType == DimType.Diameter)
            {
                Ge3dPoint[] ge3dPointArray21 = work.m_control;
                Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPointArray21[0], ref ge3dPointArray21[1]);
                ge3dPoint20 = ge3dLine.middlePoint;
            }
            work.m_center = ge3dPoint20;
        }
    }

    /// <summary>直径寸法クラス</summary>
    public class GbDimDiameter : GbDimRadius
    {
        /// <summary>
        /// Same semantics as the radius methods: MemberwiseClone is shallow until postCopy runs.
        /// </summary>
        public new GbDimDiameter CreateCopy() { return (GbDimDiameter)this.Clone(); }
        public new GbDimDiameter clone() { return (GbDimDiameter)this.MemberwiseClone(); }
        /// <summary>
        /// 点列から直径寸法オブジェクトを作成する
        /// </summary>
        /// <param name="pt0">(61を参照)</param>
        public static GbDimDiameter New(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint vectorX, Ge3dPoint vectorY)
        {
            Ge3dPoint[] ge3dPointArray = new Ge3dPoint[3];
            ge3dPointArray[0] = pt0;
            ge3dPointArray[1] = pt1;
            ge3dPointArray[2] = pt2;
            GbDimDiameter gbDimDiameter1 = new GbDimDiameter();
            // As in the radius New, ocs must be set before control so the setter projects onto the
            // right plane.
            Ge3dMatrix ge3dMatrix = GbDimension.ComputeMatrix(pt2, vectorX, vectorY);
            gbDimDiameter1.ocs = ge3dMatrix;
            GbDimDiameter gbDimDiameter2 = gbDimDiameter1;
            Ge3dPoint[] ge3dPointArray1 = ge3dPointArray;
            gbDimDiameter2.control = ge3dPointArray1;
            return gbDimDiameter1;
        }

        public static new GbDimDiameter New()
        {
            // No ocs or control is assigned here; the caller must set them, ocs first.
            return new GbDimDiameter();
        }

        public override DimType dimType
        {
            // Returning Diameter makes adjustDimLine use the midpoint of elements 0 and 1 as the
            // center.
            get { return DimType.Diameter; }
        }

        public override ObjectType objectType
        {
            get { return ObjectType.DimDiameter; }
        }

        /// <summary>
        /// オブジェクトのデータ設定のためにパーシステンスを利用してシリアライズされたデータストリームに書き込みます。 
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Appends its own version 1 after the complete radius data; readObject reads and
            // discards it.
            writer.write7BitEncodedInt(1);
        }

        /// <summary>
        /// オブジェクトのデータ取得のためにパーシステンスを利用してシリアライズされたデータストリームを読み込む
        /// </summary>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // The radius readObject has already called reset by the time this extra value is read.
            reader.read7BitEncodedInt();
        }
    }
}
