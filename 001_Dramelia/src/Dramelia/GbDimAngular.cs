/*
 * Models an angular dimension: two leg lines, each given by two points, plus a point that sets the
 * arc radius and label placement. The static New stores these five points as `control` together
 * with a coordinate matrix. After that, `reset`, `setGripPoints`, `movementPoint` and `readObject`
 * rebuild the geometry through `dimConstruction` and `makeDimline`. Those two derive the measured
 * angle, align and place the text, and insert arc pieces, extension lines, arrows and any leader.
 * The two `GbDimArrow` fields are owned per instance: `postCopy` re-clones them, and display,
 * bounding box, transform and serialization forward to them after the base class.
 */
using System;

namespace Dramelia
{
    /// <summary>
	/// Angular dimension entity.
	/// </summary>
	public partial class GbDimAngular : GbDimension
	{
		/// <summary>
		/// Distance and angle tolerance used throughout: points closer than this count as equal,
		/// and legs shorter than this count as degenerate.
		/// </summary>
		private const double c_aTol = 1e-06;
		/// <summary>
		/// Full turn in radians; used as the upper bound of the normalized angle range and to
		/// unwrap arcs that cross zero.
		/// </summary>
		private const double c_2Pi = 2.0 * Math.PI;

		/// <summary>
		/// Stored and serialized as a single byte, so `SnapType` keeps its byte underlying type.
		/// </summary>
		private SnapType m_snapType;
		/// <summary>
		/// Arrow length used to size both arrows, to trim the arc at blank arrows, and as the
		/// threshold below which the arc is drawn without arrows.
		/// </summary>
		private double m_arrowSize;
		/// <summary>
		/// Exposed as `offset`; `makeDim_Line` draws an extension line only when the leg end is
		/// farther than this from the arc end.
		/// </summary>
		private double m_offSet;
		private double m_extension;
		private GbDimArrow m_arrowS;
		private GbDimArrow m_arrowE;

        /// <summary>
		/// Creates a clone of this entity, that is, a copy, that
		/// is a separate instance, but has the very same properties 
		/// as the original.
		/// </summary>
        /// <returns></returns>
        public GbDimAngular CreateCopy()
		{
			return (GbDimAngular)Clone();
		}

        /// <summary>
        /// Creates a clone of this object, that is, a copy, that
        /// is a separate instance with the same properties of the
        /// original. The clone is not inserted in the current
        /// EntityContainer.
        /// </summary>
        /// <returns></returns>
        public GbDimAngular clone()
		{
			// `MemberwiseClone` copies field references, so the result shares `m_arrowS` and
			// `m_arrowE` with this instance until `postCopy` replaces them.
			return (GbDimAngular)MemberwiseClone();
		}
        public GbDimAngular()
			: base()
		{
			// The flag stays false if any initializer throws, so the finally block releases what
			// the base constructor acquired instead of leaving a half-built entity.
			bool constructed = false;
			try
			{
				m_snapType = SnapType.Poly;
				m_offSet = 0.0625;
				m_extension = 0.18;
				m_arrowSize = 0.18;
				m_arrowS = new GbDimArrow();
				m_arrowE = new GbDimArrow();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
        }

		/// <summary>
		/// Control layout used by every other method: indices 0–1 are the first leg, 2–3 the second
		/// leg, and 4 is the text point that fixes the arc radius and label position.
		/// </summary>
		public static GbDimAngular New(Ge3dPoint startPt0, Ge3dPoint startPt1,
			Ge3dPoint endPt0, Ge3dPoint endPt1,
			Ge3dPoint textPt, Ge3dPoint vectorX, Ge3dPoint vectorY)
		{
			GbDimAngular dim = new GbDimAngular();
			Ge3dPoint[] controlPoints = new Ge3dPoint[5];

			controlPoints[0] = startPt0;
			controlPoints[1] = startPt1;
			controlPoints[2] = endPt0;
			controlPoints[3] = endPt1;
			controlPoints[4] = textPt;

			// The object coordinate system is derived from the text point and the two supplied
			// direction vectors.
			Ge3dMatrix OCS = ComputeMatrix(textPt, vectorX, vectorY);

			dim.ocs = OCS;
			dim.control = controlPoints;

			return dim;
		}

		public override DimType dimType
		{
			get { return DimType.Angular; }
		}
		#region プロパティ
		public SnapType snapType
		{
			get { return m_snapType; }
			set { m_snapType = value; }
		}
		/// <summary>
		/// 始点側の矢印
		/// </summary>
		public GbDimArrow arrowS
		{
			get { return m_arrowS; }
			set { m_arrowS = value; }
		}
		/// <summary>
		/// 終点側の矢印
		/// </summary>
		public GbDimArrow arrowE
		{
			get { return m_arrowE; }
			set { m_arrowE = value; }
		}
		#endregion
		/// <summary>
		/// Reports both arrow styles through the ref parameters and returns the shared arrow size;
		/// `arrowStyle_` is the matching setter.
		/// </summary>
		public override double arrowStyle(ref DimArrowStyle startStyle, ref DimArrowStyle endStyle)
		{
			startStyle = m_arrowS.style;
			endStyle = m_arrowE.style;
			return m_arrowSize;
		}
		public override void arrowStyle_(DimArrowStyle startStyle, DimArrowStyle endStyle, double size)
		{
			m_arrowS.style = startStyle;
			m_arrowE.style = endStyle;
			m_arrowSize = size;
		}
		public override double offset
		{
			get { return m_offSet; }
			set { m_offSet = value; }
		}

		public override double extension
		{
			get { return m_extension; }
			set { m_extension = value; }
		}

		public double arrowSize
		{
			get {return m_arrowSize;}
			set { m_arrowSize = value; }
		}
		public DimArrowStyle arrowStyleS 
		{
			get {return m_arrowS.style;}
			set { m_arrowS.style = value; }
		}
		public DimArrowStyle arrowStyleE 
		{
			get { return m_arrowE.style; }
			set { m_arrowE.style = value; }
		}
		public Ge3dCurve _arrowS()
		{
			return m_arrowS.arrow;
		}
		public Ge3dCurve _arrowE()
		{
			return m_arrowE.arrow;
		}
        /// <summary>
        /// Determines if the angle is contained in the angular
        /// variation.
        /// </summary>
        /// <param name="angle">Angle to test.</param>
        /// <param name="a0">Initial angle, in radians [0.0, 2 * PI).</param>
        /// <param name="a1">Final angle, in radians [0.0, 2 * PI).</param>
        /// <returns></returns>
        public short inAngle(double angle, double a0,double a1)
		{
			angle = regulateAngle(angle);
			a0 = regulateAngle(a0);
			a1 = regulateAngle(a1);
			if (a0 > a1)
			{
				if (angle >= a0 && angle < c_2Pi)
					return 1;
				if (angle >= 0.0 && angle < a1)
					return 1;
			}
			else
			{
				if (angle >= a0 && angle < a1)
					return 1;
			}
			return 0;
		}
		public override GbDimProperty dimProperty
		{
			get
			{
				// Starts from the base properties and overlays the angular-specific values; the
				// setter applies the same fields in the same way.
				GbDimProperty prop = base.dimProperty;
				prop.suppressLine = suppressLine;
				prop.arrowSize = m_arrowSize;
				prop.arrowStyleS = m_arrowS.style;
				prop.arrowStyleE = m_arrowE.style;
				prop.offset = offset;
				prop.extension = extension;
				// The byte `unit` and `UNIT_Angle` are converted by plain casts in both
				// directions, so their numeric codes must match.
				prop.angleFormat = (UNIT_Angle)unit;	//変換処理
				return prop;
			}
			set
			{
				base.dimProperty = value;
				suppressLine = value.suppressLine;
				arrowStyle_(value.arrowStyleS, value.arrowStyleE, value.arrowSize);
				offset = value.offset;
				extension = value.extension;
				unit = (byte)value.angleFormat;	//変換処理
			}
		}

		public override ObjectType objectType
		{
			get { return ObjectType.DimAngular; }
		}
		//親から .エンティティ消える時に削除/退避リストに入ることがあるので
		public override System.Collections.Generic.List<GbDimArrow> arrowList()
		{
			// Returns null only when both arrows are null; otherwise the list holds whichever
			// arrows exist, start arrow first.
			if (m_arrowS == null && m_arrowE == null)
			{
				return null;
			}
			System.Collections.Generic.List<GbDimArrow> arrowL = new System.Collections.Generic.List<GbDimArrow>();
			GbDimArrow arrow;
			arrow = m_arrowS;if (arrow != null) { arrowL.Add(arrow); }
			arrow = m_arrowE;if (arrow != null) { arrowL.Add(arrow); }
			return arrowL;
		}
		public override Dramelia.StPL.StObject postCopy()
		{
			// After a memberwise copy both instances point at the same arrow objects; replacing
			// them with clones gives the copy its own arrows, so edits to one no longer move the
			// other's.
			base.postCopy();
			m_arrowS = (GbDimArrow)m_arrowS.Clone();
			m_arrowE = (GbDimArrow)m_arrowE.Clone();
			return this;
		}
		/// <summary>
		/// 外接ボックスを求める
		/// </summary>
		/// <param name="box">math 収納先</param>
		/// <param name="projection">2Dの場合は必ずnullptrに設定</param>
		public override void boundingBox(Ge3dBox box, GbProjection projection)
		{
			// Grows the box by the base geometry first, then by each arrow's geometry.
			base.boundingBox(box, projection);
			m_arrowS.boundingBox(box, projection);
			m_arrowE.boundingBox(box, projection);
		}
		/// <summary>
		/// 画像に描画する
		/// </summary>
		/// <param name="gc"></param>
		/// <param name="buffer"></param>
		/// <param name="pen"></param>
		/// <param name="brush"></param>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
			int dimStyle;
			// Drawing happens only when bit value 2 of integer system variable 8218 is set and the
			// entity is visible in the current projection; `renderEdge` applies the same gate.
			dimStyle = GbSystemVariable.GetInt32(8218);
			if ((dimStyle & 2) != 0 && isShowing(gc.projection))
			{
				base.displayOn(gc, buffer, pen, brush);
				m_arrowS.displayOn(gc, buffer, pen, brush);
				m_arrowE.displayOn(gc, buffer, pen, brush);
			}
		}
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			GbBrush brush;
			// Resolves the pen and brush for this context, then delegates to the four-argument
			// overload.
			GraphicsPen pen = drawingPen(gc);
			brush = drawingBrush(gc);
			displayOn(gc, buffer, pen, brush);
		}
		/// <summary>
		/// レンダリングコンテキストに設計図要素（線分、ポリゴン等）を設定する（リスト化をサポートする）
		/// </summary>
		/// <param name="rc"></param>
		/// <param name="buffer"></param>
		/// <param name="pen"></param>
		/// <param name="enableBreak"></param>
		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
		{
			int dimStyle;
			dimStyle = GbSystemVariable.GetInt32(8218);
			if ((dimStyle & 2) != 0 && isShowing(rc.projection))
			{
				base.renderEdge(rc, buffer, pen, enableBreak);
				m_arrowS.renderEdge(rc, buffer, pen, enableBreak);
				m_arrowE.renderEdge(rc, buffer, pen, enableBreak);
			}
		}
		public override void setGripPoints(Ge3dPoint[] points, int[] flags)
		{
			Ge3dPoint[] points_ = null;
			Ge3dPoint[] points__ = null;
			// In text-move mode the last incoming grip is the text location, and the rest become
			// the new control points.
			if (isTextMove())
			{
				points_ = (Ge3dPoint[])points.Clone();
				Ge3dPoint txtPt = points_[points_.Length - 1];
				Array.Resize(ref points_, points_.Length - 1);
				// The text grip did not move, so only the control points change and text-move mode
				// is cleared.
				if (m_text.center.Equals(ref txtPt, c_aTol))
				{
					control = points_;
					resetTextMove();
				}
				else if (control[0] != points_[0] && control[1] != points_[1] && control[2] != points_[2] && control[3] != points_[3] && control[4] != points_[4])
				{
					m_text.center = txtPt;
					control = points_;
					reset();
				}
				else if (control[0].Equals(ref points_[0], c_aTol) && control[1].Equals(ref points_[1], c_aTol) && control[2].Equals(ref points_[2], c_aTol) && control[3].Equals(ref points_[3], c_aTol) && control[4].Equals(ref points_[4], c_aTol))
				{
					m_text.center = txtPt;
					control = points_;
					Ge3dPoint pt = m_text.textLocation;
					textLocation(pt);
				}
				else
				{
					control = points_;
					resetTextMove();
				}
				return;
			}

			points__ = (Ge3dPoint[])points.Clone();
			int len = points__.Length;
			// Outside text-move mode a trailing text grip is discarded, so six grips become the
			// five control points; five or fewer are used as given.
			if (len > 5)
			{
				Array.Resize(ref points__, len - 1);
			}
			control = points__;
			reset();
		}
		public override void writeObject(Dramelia.StPL.ObjectWriter writer)
		{
			base.writeObject(writer);
			// Format marker written after the base data; `readObject` reads and discards it, and
			// the field order below must match there exactly.
			writer.write7BitEncodedInt(1);
			writer.write((byte)m_snapType);
			writer.write(m_arrowSize);
			writer.write(m_offSet);
			writer.write(m_extension);
			m_arrowS.writeObject(writer);
			m_arrowE.writeObject(writer);
		}
		public override void readObject(Dramelia.StPL.ObjectReader reader)
		{
			base.readObject(reader);
			reader.read7BitEncodedInt();
			m_snapType  = (SnapType)reader.readByte();
			m_arrowSize = reader.readDouble();
			m_offSet    = reader.readDouble();
			m_extension = reader.readDouble();
			m_arrowS.readObject(reader);
			m_arrowE.readObject(reader);
			// Geometry is not stored, so it is rebuilt from the freshly read control points and
			// settings.
			reset();
		}
		//フレームバッファに単色画像で表示（交点計算付）
		internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			/* 基点 */
			base.setSGLines(rc, buffer);
			/* 矢印 */
			m_arrowS.setSGLines(rc, buffer);
			m_arrowE.setSGLines(rc, buffer);
			// Pushes the base lines and both arrows into the context and always reports success.
			return true;
		}
		//移動点の再計算
		protected override void movementPoint(Ge3dPoint pt)
		{
			Ge3dPoint pt0, pt1;
			// The new location is stored before the control point is recomputed, because the
			// radius is measured to `m_text.textLocation`.
			m_text.textLocation = pt;
			// In the default movement mode the text point drives the radius. control[4] keeps its
			// direction from the vertex, and its distance becomes the vertex-to-text distance.
			if (movementMeans == default(DimMove))
			{
				Ge3dLine line0 = new Ge3dLine(ref control[0], ref control[1]);
				Ge3dLine line1 = new Ge3dLine(ref control[2], ref control[3]);
				// A degenerate leg has no direction, so no vertex can be found and nothing is
				// recomputed.
				if (line0.length() < c_aTol || line1.length() < c_aTol)
				{
					//算出不可
					return;
				}
				Ge3dPoint point = new Ge3dPoint();
				// Parallel legs have no intersection, so control[0] stands in as the vertex.
				if (!line0.intersectWith(line1, ref point))
				{
					line0.set(ref control[0],ref control[4]);
					pt0 = m_text.textLocation;
					line1.set(ref control[0],ref pt0);
				}
				else
				{
					line0.set(ref point,ref control[4]);
					pt1 = m_text.textLocation;
					line1.set(ref point,ref pt1);
				}
				if (line1.length() < c_aTol)
				{
					//算出不可
					return;
				}
				// Example: vertex at the origin, control[4] at (2,0) and text dropped at (0,3).
				// line1 has length 3, so line0 is set to length 3 and its end point moves
				// control[4] outward along the same ray.
				line0.setLength(line1.length());

				Ge3dPoint pt2 = line0.endPoint;
				control[4] = pt2;
			}
			// `reset` runs even on the early paths that skip the recomputation, so the stored text
			// location still takes effect.
			reset();
		}
		//DIM値を元にPOINTとMATRIXを求める
		protected override void dimConstruction(GbDimension.GbDimWork work)
		{
			Ge3dPoint[] point;
			Ge3dMatrix trans;
			Ge3dPoint[] point1;
			point = work.m_control;
			Ge3dLine line0 = new Ge3dLine(ref point[0], ref point[1]);
			point1 = work.m_control;
			Ge3dLine line1 = new Ge3dLine(ref point1[2], ref point1[3]);
			double len0, len1;
			len0 = line0.length();
			len1 = line1.length();
			// Both legs must have a usable length before an intersection or angle can be computed.
			if (len0 >= c_aTol && len1 >= c_aTol)
			{
				Ge3dPoint center = new Ge3dPoint();
				// If the text point sits on the vertex, the radius would be zero. Only the label
				// is set, to the angle between the legs, and it is placed at the vertex; no arc or
				// lines are built.
				if (line0.intersectWith(line1, ref center) && center.distance(ref work.m_control[4]) < c_aTol)
				{
					if (!isTextEdit())
					{
						double angle = line0.angle(line1);
						setDimText(angle);
						trans = Ge3dMatrix.Unity;
						trans.t = center;
						m_text.position = trans;
					}
					return;
				}
				// The normal path: derive the working points, then build the dimension line
				// geometry from them.
				upDateDimPoints(work);
				makeDimline(work);
			}
			else
			{
				// With a degenerate leg the label shows 0 at control[0], unless the user has
				// edited the text.
				if (!isTextEdit())
				{
					setDimText(0.0);
					trans = Ge3dMatrix.Unity;
					trans.t = work.m_control[0];
					m_text.position = trans;
				}
			}
		}
		protected override void makeDimline(GbDimension.GbDimWork work)
		{
			// Text alignment and position are set first, because `makeDim_Arc` reads the text
			// extents and alignment.
			textSet(work);
			Ge3dPoint[] pt0, pt1, pt2, pt3;
			pt0 = work.m_points;
			pt1 = work.m_points;
			// The angle is summed in two halves, from points[0] to the midpoint points[2] and from
			// there to points[1]. Each `innerAngle` is capped at π, so the sum can reach a reflex
			// angle. For example, ends at 0° and 270° with the midpoint at 135° give 135° + 135° =
			// 270°.
			double ang0 = innerAngle(work.m_center, pt0[0], work.m_center, pt1[2]);
			pt2 = work.m_points;
			pt3 = work.m_points;
			ang0 = innerAngle(work.m_center, pt2[2], work.m_center, pt3[1]) + ang0;
            GeAngle tAngle = new GeAngle();
            tAngle.SetRadians(ang0);
			if (!isTextEdit() )
			{
				setDimText(tAngle.GetRadians());
			}
			// The arc and arrows are built before the extension lines.
			makeDim_Arc(work);
			makeDim_Line(work);
		}
		// 寸法テキスト再設定 
		protected override void setDimText(double value)
		{
            // Stores the measured value and lets the text unit regenerate its string.
            m_text.measure = value;
			m_text.update();
		}
		// 寸法線計算
		protected void arcMidPoint(GbDimension.GbDimWork work , double radius)
		{
			double angleE, angleS;
			// If the end angle is below the start, a full turn is added so the arc runs upward
			// from start. For example, start 350° and end 10° become 350° and 370°, and the
			// midpoint 360° is regulated back to about 0°.
			angleS = regulateAngle(work.angleS);
			angleE = regulateAngle(work.angleE);
			if (angleE < angleS)
			{
				angleE += c_2Pi;
			}
            GeAngle tAngle = new GeAngle();
            tAngle.SetRadians(regulateAngle((angleE - angleS) * 0.5 + angleS));
			double csn = tAngle.Cos() * radius;
			// The arc midpoint is built in the local frame at the centre's height and stored in
			// points[2]; control[4] receives the same point converted to world coordinates.
			work.m_points[2].x = work.m_center.x + csn;
			double sn = tAngle.Sin() * radius;
			work.m_points[2].y = work.m_center.y + sn;
			work.m_points[2].z = work.m_center.z;
			control[4] = work.m_points[2];
			control[4].transformBy(work.wcsMatrix);
		}
        // 点と直線の距離
        protected double distanceToLine(Ge3dPoint pt , Ge3dLine aLine)
		{
			Ge3dPoint newPt;
			newPt = new Ge3dPoint();
			// Projects the point onto the line and measures to the projection.
			aLine.nearestPoint(ref pt, ref newPt);
			return newPt.distance(ref pt);
		}
        // ２線交角
        protected double innerAngle(Ge3dPoint pt0,Ge3dPoint pt1,Ge3dPoint pt2,Ge3dPoint  pt3)
		{
			double result;
			Ge3dPoint zpt0, zpt2;

			// Both direction vectors are normalized, so their dot product is the cosine of the
			// angle between them.
			zpt0 = pt0 - pt1;
			zpt0 = zpt0.unitVector();

			zpt2 = pt2 - pt3;
			zpt2 = zpt2.unitVector();

			result = zpt0.dotProduct(ref zpt2);
			// Rounding can push the dot product slightly outside [-1, 1], where `Math.Acos`
			// returns NaN; clamping keeps the result in [0, π].
			if (result < -1.0)
			{
				result = -1.0;
			}
			else if (result > 1.0)
			{
				result = 1.0;
			}
            
			return Math.Acos(result);
		}

        // 矢印－始点と終点の設定
        protected void getAngulerArrowPoint(Ge3dPoint center , double radius ,
			double arrowSizeS , double arrowSizeE,
            ref Ge3dPoint pt0 , ref Ge3dPoint pt1 , short arrowFlag)
		{
			// Bit meanings: 1 moves the start point, 2 the end point, and 3 both. Any other value,
			// including 0, leaves both points unchanged.
			switch (arrowFlag)
			{
			case 1:
				getAngulerArrowPointEx(center, radius, arrowSizeS, ref pt0, 0);
				break;
			case 2:
				getAngulerArrowPointEx(center, radius, arrowSizeE, ref pt1, 1);
				break;
			case 3:
				getAngulerArrowPointEx(center, radius, arrowSizeS, ref pt0, 0);
				getAngulerArrowPointEx(center, radius, arrowSizeE, ref pt1, 1);
				break;
			}
		}
		// 矢印－始点と終点の設定
		protected void getAngulerArrowPointEx(Ge3dPoint center, double radius, double arrowSize,
            ref Ge3dPoint pt , short flag)
		{
			Ge3dPoint oldPt;
			double hRad;
			double rv;
			GeAngle a0, a1;
			oldPt = pt;
			a0 = regulateAngle(center, oldPt);
			// A chord of length arrowSize on a circle of this radius subtends 2·asin(arrowSize /
			// 2r). For example, size 0.18 and radius 1 give asin(0.09)·2 ≈ 0.180 rad.
			hRad = arrowSize * 0.5 / radius;
			// Clamping keeps `Asin` defined when the arrow is longer than the diameter; the swept
			// angle then becomes π.
			if (hRad < -1.0)
			{
				hRad = -1.0;
			}
			else if (hRad > 1.0)
			{
				hRad = 1.0;
			}
			rv = Math.Asin(hRad) * 2.0;
            a1 = GeAngle.FromRad(rv);
			// Flag 0 steps forward in angle, for the start end; any other flag steps backward, for
			// the end end. The point is then re-placed on the circle with `poler`.
			if (flag == 0)
			{
				a1 = a0 + a1;
			}
			else
			{
				a1 = a0 - a1;
			}
			oldPt = center;
			poler(ref oldPt, a1, radius);
			pt = oldPt;
		}

		//文字位置計算
        protected void setDimAngulerTextAlign(GbDimension.GbDimWork work)
		{
			// Nonzero inclination means horizontally read text. The alignment is chosen by
			// comparing a reference point with the text location after both are mapped through the
			// transposed `horizontalMatrix`.
			if (textInclination != 0)
			{
				if (isTextMove())
				{
					if (alignV == DimAlignV.Outside)
					{
						Ge3dPoint worldPoint;
						// With a leader the reference is the arc midpoint, otherwise the arc
						// centre. A reference to the right of the text gives Right, and one below
						// it gives Bottom.
						if (movementMeans == DimMove.MoveTextAddLeader)
						{
							worldPoint = work.m_points[2];
							worldPoint.transformBy(work.wcsMatrix);
						}
						else
						{
							worldPoint = work.m_center;
							worldPoint.transformBy(work.wcsMatrix);
						}
						Ge3dPoint worldPoint_1 = m_text.textLocation;
						Ge3dMatrix horizontalMatrix1 = horizontalMatrix.transposedCopy();
						worldPoint.transformBy(horizontalMatrix1);
						worldPoint_1.transformBy(horizontalMatrix1);
						TextAlign tVar_0 = TextAlign.Horizontal;
						if (worldPoint.x > worldPoint_1.x)
						{
							tVar_0 = TextAlign.Horizontal | TextAlign.Right;
						}
						if (worldPoint.y < worldPoint_1.y)
						{
							tVar_0 = tVar_0 | TextAlign.Bottom;
						}
						m_text.align = tVar_0;
					}
					else if (movementMeans == DimMove.MoveTextAddLeader)
					{
						Ge3dPoint worldPoint = work.m_points[2];
						worldPoint.transformBy(work.wcsMatrix);
						Ge3dPoint worldPoint_1 = m_text.textLocation;
						Ge3dMatrix horizontalMatrix1 = horizontalMatrix.transposedCopy();
						worldPoint.transformBy(horizontalMatrix1);
						worldPoint_1.transformBy(horizontalMatrix1);
						TextAlign tVar_0 = TextAlign.Horizontal;
						if (worldPoint.x > worldPoint_1.x)
						{
							tVar_0 = TextAlign.Horizontal | TextAlign.Right;
						}
						m_text.align = tVar_0 | TextAlign.Middle;
					}
					else
					{
						m_text.align = TextAlign.Horizontal | TextAlign.Center | TextAlign.Middle;
					}
				}
				else if (alignV != DimAlignV.Outside)
				{
					m_text.align = TextAlign.Horizontal | TextAlign.Center | TextAlign.Middle;
				}
				else
				{
					// Without text movement the reference is the arc centre, and the target is the
					// arc midpoint.
					Ge3dPoint worldPoint = work.m_center;
					worldPoint.transformBy(work.wcsMatrix);
					Ge3dPoint worldPoint_1 = work.m_points[2];
					worldPoint_1.transformBy(work.wcsMatrix);
					Ge3dMatrix horizontalMatrix1 = horizontalMatrix.transposedCopy();
					worldPoint.transformBy(horizontalMatrix1);
					worldPoint_1.transformBy(horizontalMatrix1);
					TextAlign tVar_0 = TextAlign.Horizontal;
					if (worldPoint.x > worldPoint_1.x)
					{
						tVar_0 = TextAlign.Horizontal | TextAlign.Right;
					}
					if (worldPoint.y < worldPoint_1.y)
					{
						tVar_0 = tVar_0 | TextAlign.Bottom;
					}
					m_text.align = tVar_0;
				}
			}
			else
			{
                // Inclination 0 means the text follows the arc direction. With a leader,
                // left/right comes from the arc midpoint versus the text location, and Outside
                // puts the text on the leader (Bottom), otherwise centred on it (Middle).
                if (isTextMove() && movementMeans == DimMove.MoveTextAddLeader)
                {
                    // When the entity plane matches the horizontal frame, the comparison is made
                    // in that frame; otherwise it uses the dimension's internal coordinates.
                    if (ocs.w.isParallel(ref horizontalMatrix.w))
                    {
                        Ge3dPoint worldPoint_1 = work.m_points[2];
                        worldPoint_1.transformBy(work.wcsMatrix);
                        Ge3dPoint worldPoint1 = m_text.textLocation;
                        Ge3dMatrix horizontalMatrix1 = horizontalMatrix.transposedCopy();
                        worldPoint_1.transformBy(horizontalMatrix1);
                        worldPoint1.transformBy(horizontalMatrix1);
                        TextAlign tVar_0 = TextAlign.Horizontal;
                        if (worldPoint_1.x > worldPoint1.x)
                        {
                            tVar_0 = TextAlign.Horizontal | TextAlign.Right;
                        }
                        if (alignV == DimAlignV.Outside)
                        {
                            tVar_0 = tVar_0 | TextAlign.Bottom;
                        }
                        else
                        {
                            tVar_0 = tVar_0 | TextAlign.Middle;
                        }
                        m_text.align = tVar_0;
                        return;
                    }
                    Ge3dPoint pt1 = m_text.textLocation;
                    pt1.transformBy(work.m_icsMatrix);
                    TextAlign tVar_2;
                    if (work.m_points[2].x > pt1.x)
                    {
                        tVar_2 = TextAlign.Right;
                    }
                    else
                    {
                        tVar_2 = TextAlign.Left;
                    }
                    TextAlign tVar = tVar_2 | TextAlign.Horizontal;
                    if (alignV == DimAlignV.Outside)
                    {
                        tVar = tVar | TextAlign.Bottom;
                    }
                    else
                    {
                        tVar = tVar | TextAlign.Middle;
                    }
                    m_text.align = tVar;
                    return;
                }
                else
                {
                    //テキスト移動以外
                    if (alignV == DimAlignV.Outside)
                    {
                        // This direction test matches the one `textSet` uses to flip the text's up
                        // vector. A label direction that is nearly horizontal and pointing right,
                        // or pointing downward, gets Center only; every other direction gets
                        // Bottom|Center.
                        bool isParallel = ocs.w.isParallel(ref horizontalMatrix.w);
                        if (isParallel == true)
                        {
                            Ge3dPoint point = work.m_points[2];
                            if (isTextMove())
                            {
                                point = m_text.textLocation;
                                point.transformBy(work.m_icsMatrix);
                            }
                            Ge3dPoint tPoint = point - work.m_center;
                            Ge3dPoint pointUnit = tPoint.unitVector();
                            work.wcsMatrix.applyToVector(ref pointUnit);
                            horizontalMatrix.transposedCopy().applyToVector(ref pointUnit);
                            double tD;
                            double tD_;
                            tD = pointUnit.y;
                            if (tD < 0.0)
                            {
                                tD_ = -tD;
                            }
                            else
                            {
                                tD_ = tD;
                            }
                            if (tD_ < c_aTol)
                            {
                                if (pointUnit.x > c_aTol)
                                {
                                    m_text.align = TextAlign.Center;
                                }
                                else
                                {
                                    m_text.align = TextAlign.Bottom | TextAlign.Center;
                                }
                            }
                            else if (pointUnit.y < c_aTol)
                            {
                                m_text.align = TextAlign.Center;
                            }
                            else
                            {
                                m_text.align = TextAlign.Bottom | TextAlign.Center;
                            }
                        }
                        else
                        {
                            //テキスト垂直上出力
                            m_text.align = TextAlign.Bottom | TextAlign.Center;
                        }
                        return;
                    }
                    else if (alignV == DimAlignV.VertCentered)
                    {
                        m_text.align = TextAlign.Center | TextAlign.Middle;
                    }
                    else
                    {
                        //テキスト垂直上出力
                        m_text.align = TextAlign.Bottom | TextAlign.Center;
                    }
                }
			}
		}
		/// <summary>
		/// 矢印の数を求める (1 - 2)
		/// </summary>
		/// <returns></returns>
		protected override short arrowFlagCount()
		{
			// Counts the arrows that have a built curve: 0, 1 or 2. A missing start arrow with a
			// present end arrow also gives 1.
			short arrowFlag = 0;
			//始点矢印
			if (m_arrowS.arrow != null)
			{
				arrowFlag = 1;
			}
			//終点矢印
			if (m_arrowE.arrow != null)
			{
				arrowFlag += 1;
			}
			return arrowFlag;
		}
		//寸法線構成部品を座標変換
		protected override void transformDimens(GbDimension.GbDimWork work)
		{
			// Moves the base parts first, then each arrow, with the same working matrix.
			base.transformDimens(work);
			m_arrowS.transformBy(work.wcsMatrix);
			m_arrowE.transformBy(work.wcsMatrix);
		}
		void makeDim_Line(GbDimension.GbDimWork work)
		{
			// Extension lines are built only when `suppressLine` is 0.
			if (suppressLine == 0)
			{
				//延長線１・３
				Ge3dPoint[] ptArray0 = new Ge3dPoint[4];
				//計算
				bool va0 = makeDim_Line_sub(work, work.m_points[0],
					ref ptArray0[0], ref ptArray0[1]);
                bool va1 = makeDim_Line_sub(work, work.m_points[1],
                   ref ptArray0[2], ref ptArray0[3]);

				if (va0)
				{
					if (va1)
					{
						//交点計算
                        Ge3dLine line0 = new Ge3dLine(ref ptArray0[0], ref ptArray0[1]);
                        Ge3dLine line1 = new Ge3dLine(ref ptArray0[2], ref ptArray0[3]);
                        Ge3dPoint ptX;
						ptX = new Ge3dPoint();
						// If the two candidates cross strictly inside both segments, both now
						// start at the crossing point, so they meet there instead of overlapping.
						if (line0.intersectWith(line1, ref ptX))
						{
							double t0 = line0.parameterAt(ref ptX);
							double t1 = line1.parameterAt(ref ptX);
							if (0.0 < t0 && t0 < 1.0 && 0.0 < t1 && t1 < 1.0)
							{
								ptArray0[2] = ptX;
								ptArray0[0] = ptArray0[2];
							}
						}
					}
					// An extension line is drawn only when its leg end is farther than `offset`
					// from the arc end. An arc end that already touches its leg gets none.
					if (ptArray0[0].distance(ref work.m_points[0]) > offset)
					{
						extendSuppressPoints(ptArray0[0], ptArray0[1]);
					}
				}
                if (va1 && ptArray0[2].distance(ref work.m_points[1]) > offset)
                {
                    extendSuppressPoints(ptArray0[2], ptArray0[3]);
                }
			}
		}
		void makeDim_Arc(GbDimension.GbDimWork work)
		{
			// 文字枠と重なる？
            Ge3dPoint[] extPt = m_text.extentPoints();

			// With no text extents the arc is drawn whole, from points[0] to points[1]. Its radius
			// is the distance from control[4] to the centre.
			if (extPt == null)
			{
                double length0 = work.m_control[4].distance(ref work.m_center);
				Ge3dPoint[] ptArray0;
				double tvar;
				double tvar1;
				ptArray0 = work.m_points;
				extendSuppressPoints_(ptArray0[0], ptArray0[1], work, length0);
				tvar1 = m_arrowSize;
				tvar = m_arrowS.arrowLenEx(tvar1, 1);
				tvar1 = m_arrowSize;
                double arrowLengthE = m_arrowE.arrowLenEx(tvar1, 1);

				ptArray0 = work.m_points;
				Ge3dPoint pt0 = ptArray0[0];
				Ge3dPoint pt1 = ptArray0[1];
				//記号パレットの矢印のフラグ設定
                short arrowFlag = 0;
				if (arrowStyleS == DimArrowStyle.DotBlank || arrowStyleS == DimArrowStyle.TriangleBlank)
				{
					arrowFlag |= 1;
				}
                if (arrowStyleE == DimArrowStyle.DotBlank || arrowStyleE == DimArrowStyle.TriangleBlank)
                {
                    arrowFlag |= (short)2;
                }
				getAngulerArrowPoint(work.m_center, length0, tvar, arrowLengthE, ref pt0, ref pt1, arrowFlag);
				//テキストのギャップの為、修正しない方がいい
				getAngulerArrowPointEx(work.m_center, length0, tvar, ref pt0, 0);
				getAngulerArrowPointEx(work.m_center, length0, arrowLengthE, ref pt1, 1);
                // Each arrow spans from its arc end to the point one arrow length along the arc.
                m_arrowS.makingArrow(ref work.m_points[0], ref pt0, m_arrowSize);
                m_arrowE.makingArrow(ref work.m_points[1], ref pt1, m_arrowSize);
			}
			else
			{
				Ge3dPoint[] textPt = null;
				// For Middle-aligned text the arc is split where it crosses the text frame. The
				// two hits are ordered so that textPt[0] is the one at the smaller angle from the
				// start leg, which leaves a gap for the label.
				if ((m_text.align & TextAlign.Middle) != 0)
				{
                    textPt = xAlignVarTextDimLineExtPtCmp(work, extPt);
					if (textPt != null)
					{
                        Ge3dLine tLine = new Ge3dLine(ref work.m_center, ref work.m_points[0]);
                        Ge3dLine tLineX = new Ge3dLine(ref work.m_center, ref textPt[0]);
                        double angle = tLine.angle(tLineX);
                        tLineX.set(ref work.m_center, ref textPt[1]);
                        if (angle > tLine.angle(tLineX))
						{
							Ge3dPoint pt = textPt[1];
							textPt[1] = textPt[0];
							textPt[0] = pt;
						}
					}
				}
				double rv0;
				Ge3dPoint[] ptArray0;
				ptArray0 = work.m_points;
				rv0 = ptArray0[0].distance(ref ptArray0[1]);
				if (isTextMove() && movementMeans == DimMove.MoveTextAddLeader)
				{
					//レンダリングされる寸法長
					double rvText = extPt[0].distance(ref extPt[3]);
                    Ge3dPoint[] ptArray1;
					ptArray1 = new Ge3dPoint[3];
                    ptArray1[0] = work.m_points[2];
                    Ge3dPoint ptY = m_text.textLocation;
                    ptArray1[1] = ptY;

                    Ge3dPoint ptx;
                    //文字位置
                    GbDimTextUnit myText = m_text;
                    // Outside text gets a three-point leader: arc midpoint, text location, then a
                    // point along the horizontal direction at gap plus text width, reversed for
                    // right-aligned text.
                    if (alignV == DimAlignV.Outside)
                    {
                        myText.align = (myText.align & ~(TextAlign.Middle | TextAlign.Bottom)) | TextAlign.Bottom;
                        ptx = horizontalMatrix.u;
                        work.m_icsMatrix.applyToVector(ref ptx);
                        if ((myText.align & TextAlign.Right) != 0)
                        {
                            ptx = ptx * -1.0;
                        }
                        Ge3dPoint ptZ = myText.textLocation + ptx;
                        Ge3dPoint pt0 = myText.textLocation;
                        Ge3dLine line1 = new Ge3dLine(ref pt0, ref ptZ);
                        line1.setLength(Math.Abs(myText.gap) + rvText);
                        ptY = line1.endPoint;
                        ptArray1[2] = ptY;

                    }
                    else
                    {
                        ptx = horizontalMatrix.u;
                        work.m_icsMatrix.applyToVector(ref ptx);
                        if ((myText.align & TextAlign.Right) != 0)
                        {
                            ptx = ptx * -1.0;
                        }
                        Ge3dPoint pt = myText.textLocation;
                        Ge3dPoint pt0 = pt;
                        Ge3dPoint ptZ = pt + ptx;
                        Ge3dLine line1 = new Ge3dLine(ref pt0, ref ptZ);
                        // For other alignments the middle leader point is recomputed with
                        // `setLength(-m_arrowSize)`, and the leader ends at the text location
                        // itself.
                        line1.setLength(-m_arrowSize);
                        ptY = line1.endPoint;
                        ptArray1[1] = ptY;

                        ptArray1[2] = pt0;
                        // A negative gap sets `m_isGapPile` and writes the text location back to
                        // the leader end.
                        if (myText.gap < 0)
                        {
                            m_isGapPile = true;
                            m_text.textLocation = pt0;
                        }
                    }
                    Ge3dPolyline polyLine = new Ge3dPolyline(ptArray1);
                    insertObject(polyLine);
				}
				double length0;
				length0 = work.m_control[4].distance(ref work.m_center);

				//寸法値が矢印より小さい
                if (rv0 <= m_arrowSize)
				{
					Ge3dMatrix tMatrix1 = m_text.position;
					Ge3dCircle tDim_Arc1 = Ge3dCircle.StartEnd(new Ge3dMatrix(ref tMatrix1.u, ref tMatrix1.v, ref tMatrix1.w, ref work.m_center), length0, work.m_angleS.GetRadians(), work.m_angleE.GetRadians(), false);
					insertObject(tDim_Arc1);
				}
				else
				{
					short arrowFlag = 0;
					if (arrowStyleS == DimArrowStyle.DotBlank || arrowStyleS == DimArrowStyle.TriangleBlank)
					{
						arrowFlag = 1;
					}
                    if (arrowStyleE == DimArrowStyle.DotBlank || arrowStyleE == DimArrowStyle.TriangleBlank)
                    {
                        arrowFlag |= 2;
                    }
					double tvar1;
					tvar1 = m_arrowSize;
					double tvar = m_arrowS.arrowLenEx(tvar1, 1);

					double arrowLengthE;
					tvar1 = m_arrowSize;
					arrowLengthE = m_arrowE.arrowLenEx(tvar1, 1);
					ptArray0 = work.m_points;
					Ge3dPoint pt0 = ptArray0[0];
					Ge3dPoint pt1 = ptArray0[1];
					getAngulerArrowPoint(work.m_center, length0, tvar, arrowLengthE, ref pt0, ref pt1, arrowFlag);

					// Middle-aligned text with two frame hits splits the arc around the label;
					// otherwise one arc joins the two, possibly trimmed, ends.
					if ((m_text.align & TextAlign.Middle) != 0 && textPt != null)
					{
						extendSuppressPoints_(pt0, textPt[0], work, length0);
						extendSuppressPoints_(textPt[1], pt1, work, length0);
					}
					else
					{
						extendSuppressPoints_(pt0, pt1, work, length0);
					}
					//テキストのギャップの為、修正しない方がいい
					getAngulerArrowPointEx(work.m_center, length0, tvar, ref pt0, 0);
					getAngulerArrowPointEx(work.m_center, length0, arrowLengthE, ref pt1, 1);

                    m_arrowS.makingArrow(ref work.m_points[0], ref pt0, m_arrowSize);
                    m_arrowE.makingArrow(ref work.m_points[1], ref pt1, m_arrowSize);
				}
			}
		}
		bool makeDim_Line_sub(GbDimension.GbDimWork work, Ge3dPoint pt, 
            ref Ge3dPoint pt0 , ref Ge3dPoint pt1)
		{
			Ge3dPoint startPt = new Ge3dPoint();
			Ge3dPoint endPt = new Ge3dPoint();
			// The candidate arc end is tested against both legs, built from control points 0–1 and
			// 2–3.
			Ge3dPoint[] tPoint = work.m_control;
			//直線の作成
			Ge3dLine tLine, tLine1;
            tLine = new Ge3dLine(ref tPoint[0], ref tPoint[1]);
            tLine1 = new Ge3dLine(ref tPoint[2], ref tPoint[3]);
			//線上のチェック(頂点は線上になる)
			if (tLine.lineSegmentContains(ref pt))
            {
				return false;
			}
            if(tLine1.lineSegmentContains(ref pt))
            {
				return false;
			}
			double t, t1, l, l1;
			t = tLine.parameterAt(ref pt);
            t1 = tLine1.parameterAt(ref pt);
			l = distanceToLine(pt, tLine);
			l1 = distanceToLine(pt, tLine1);
			//始点側
            if (l < c_aTol)
			{
				startPt = tPoint[0];
				endPt = tPoint[1];
			}
			//終点側
			else if (l1 < c_aTol)
			{
				startPt = tPoint[2];
				endPt = tPoint[3];
			}
			//線平行チェック
			Ge3dPoint pt2, pt3, pt4;
			pt2 = tPoint[1] - tPoint[0];
			pt3 = tPoint[3] - tPoint[2];
            // For parallel legs the choice falls back to parameter signs: the first leg if the
            // point is not before its start, else the second leg, else no line.
            if (pt2.isParallel(ref pt3))
            {
                //端っこの始点側
                if (t >= 0.0)
				{
					startPt = tPoint[0];
					endPt = tPoint[1];
				}
				//端っこの終点側
				else if (t1 >= 0.0)
				{
					startPt = tPoint[2];
					endPt = tPoint[3];
				}
				else
				{
					return false;
				}
			}
			//短すぎるチェック
			pt4 = startPt - endPt;
			pt4.abs();
			// A zero-length chosen leg, or no chosen leg, gives no extension line.
			if (pt4.x < c_aTol && pt4.y < c_aTol && pt4.z < c_aTol)
			{
				return false;
			}

            Ge3dLine line5 = new Ge3dLine(ref startPt, ref endPt);
			double t3 = line5.parameterAt(ref pt);
			// The extension starts from the leg end on the point's side. For a leg (0,0)-(1,0),
			// the point (3,0) has t = 3 and extends from (1,0), while (-2,0) has t = -2 and
			// extends from (0,0).
			if (t3 <= 0.0)
			{
				pt0 = startPt;
                pt1 = pt;
            }
			else
			{
                pt0 = endPt;
                pt1 = pt;
            }
			return true;
		}
		//文字枠と寸法円弧の交点（2点）
		Ge3dPoint[] xAlignVarTextDimLineExtPtCmp(GbDimension.GbDimWork work, Ge3dPoint[] extPt)
		{
			Ge3dPoint[] points = null;
			int ptCount = 0;
			int index = 0;
			// Walks the four edges of the text frame in order, closing with corner 3 back to
			// corner 0, and stops as soon as two arc hits are collected.
			while (ptCount < 2)
			{
				if (index != 3)
				{
					makeDim_Arc1(work, extPt[index], extPt[index + 1], ref points, ref ptCount);
				}
				else
				{
					makeDim_Arc1(work, extPt[3], extPt[0], ref points, ref ptCount);
				}
				index++;
				if (index >= 4)
				{
					break;
				}
			}
			// Fewer than two hits means the text does not straddle the arc, and null tells
			// `makeDim_Arc` not to split it.
			if (ptCount == 2)
			{
				return points;
			}
			return null;
		}
		void makeDim_Arc1(GbDimension.GbDimWork work , Ge3dPoint pt0 , Ge3dPoint pt1, ref Ge3dPoint[] points, ref int ptCount)
		{
			double radius;
			// Intersects the edge with the full circle through control[4]; hits are then filtered
			// to the drawn arc.
			radius = work.m_control[4].distance(ref work.m_center);
            Ge3dMatrix tMatrix;
			tMatrix = Ge3dMatrix.Unity;
			tMatrix.t = work.m_center;
			Ge3dCircle pCir = new Ge3dCircle(tMatrix , radius , true);
			Ge3dLine maxLine = new Ge3dLine(ref pt0, ref pt1);
            double[] tInt, tInt1;
			tInt = null;
			tInt1 = null;
			Ge3dPoint[] tPoint = pCir.intersectWith(maxLine, out tInt, out tInt1, false);
			if (tPoint != null)
			{
                Ge3dLine tLine = new Ge3dLine(ref pt0, ref pt1);
                int index = 0;
                if(0<tPoint.Length)
                {
					//交点がある
					while (ptCount < 2)
					{
                        double tPam = tLine.parameterAt(ref tPoint[index]);
						// Only hits strictly inside the edge and within angleS to angleE are kept.
						// The array grows one slot per hit, and collection stops once ptCount
						// reaches 2.
						if (0.0 < tPam && tPam < 1.0)
						{
							GeAngle tAngle = regulateAngle(work.m_center , tPoint[index]);
							double ang = tAngle.GetRadians();
							if (inAngle(ang, work.angleS, work.angleE) != 0)
							{
								Ge3dPoint[] tPtr;
								tPtr = points;
								if (tPtr == null)
								{
                                    points = new Ge3dPoint[1];
								}
								else
								{
                                    Array.Resize<Ge3dPoint>(ref points, tPtr.Length + 1);
								}
                                points[ptCount] = tPoint[index];
                                ++ptCount;
							}
						}
                        ++index;
                        if (index >= tPoint.Length)
                        {
                            break;
                        }
                    }
				}
			}
		}
		//テキストとXアラインの角度作成
		void textSet(GbDimension.GbDimWork work)
		{
			// Alignment is set first, because the positioning below and the arc splitting in
			// `makeDim_Arc` read `m_text.align`.
			setDimAngulerTextAlign(work);
			// Text along the arc, without a leader, is oriented by the direction from the centre
			// to the label point: the moved text location or the arc midpoint.
			if (textInclination == 0 && (!isTextMove() || movementMeans != DimMove.MoveTextAddLeader))
			{
				Ge3dPoint textPoint = work.m_points[2];
				if (isTextMove())
				{
					textPoint = m_text.textLocation;
					textPoint.transformBy(work.m_icsMatrix);
				}
				Ge3dPoint pt0 = new Ge3dPoint();
				GeAngle tAngle = regulateAngle(work.m_center, textPoint);
				// For label directions in the lower half (angle above π, up to about 2π), the up
				// vector is reversed so the text does not appear upside down.
				if (tAngle.GetRadians() > Tolerance2.ATol + Math.PI && tAngle.GetRadians() < Tolerance2.ATol + c_2Pi)
				{
					Ge3dPoint tPt = work.m_center - textPoint;
					pt0 = tPt.unitVector();
				}
				else
				{
					Ge3dPoint tPt = textPoint - work.m_center;
					pt0 = tPt.unitVector();
				}
				if (ocs.w.isParallel(ref horizontalMatrix.w))
				{
					Ge3dPoint ptAlg = pt0;
					work.wcsMatrix.applyToVector(ref ptAlg);
					horizontalMatrix.transposedCopy().applyToVector(ref ptAlg);
					double tD;
					double tD_;
					tD = ptAlg.y;
					if (tD < 0.0)
					{
						tD_ = -tD;
					}
					else
					{
						tD_ = tD;
					}
					// When the plane matches the horizontal frame, a nearly horizontal up vector
					// is forced to point right, and any other up vector is forced upward.
					if (tD_ < c_aTol)
					{
						if (!(c_aTol < ptAlg.x))
						{
							pt0 = pt0 * -1.0;
						}
					}
					else if (!(c_aTol < ptAlg.y))
					{
						pt0 = pt0 * -1.0;
					}
				}
				Ge3dPoint ptX;
				Ge3dPoint ptY;
				ptX = pt0;
				ptY = ocs.w;
				work.m_icsMatrix.applyToVector(ref ptY);
				// The text x axis is the up vector rotated −90° about the entity normal in
				// internal coordinates; w is then recomputed as u × v so the frame stays
				// right-handed.
				Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref ptY, GeAngle.DegreesToRadians(-90.0)).applyToVector(ref ptX);
				Ge3dMatrix tMatrix3 = m_text.position;
				tMatrix3.u = ptX;
				tMatrix3.v = pt0;
				tMatrix3.w = tMatrix3.u;
				tMatrix3.w = tMatrix3.u.crossProduct(ref tMatrix3.v);
				if (isTextMove())
				{
					Ge3dPoint ptt = m_text.textLocation;
					tMatrix3.t = ptt;
					tMatrix3.t.transformBy(work.m_icsMatrix);
				}
				else
				{
					tMatrix3.t = work.m_points[2];
				}
				m_text.position = tMatrix3;
				return;
			}
			// Other cases use the horizontal frame's axes, mapped into internal coordinates, with
			// the origin at the moved text location or the arc midpoint.
			Ge3dMatrix tMatrix1 = (Ge3dMatrix)horizontalMatrix.Clone();
			work.m_icsMatrix.applyToVector(ref tMatrix1.u);
			work.m_icsMatrix.applyToVector(ref tMatrix1.v);
			if (isTextMove())
			{
				Ge3dPoint pt = m_text.textLocation;
				pt.transformBy(work.m_icsMatrix);
				m_text.position = Ge3dMatrix.FromVector(ref pt, ref tMatrix1.u, ref tMatrix1.v);
			}
			else
			{
				m_text.position = Ge3dMatrix.FromVector(ref work.m_points[2], ref tMatrix1.u, ref tMatrix1.v);
			}
		}
		void extendSuppressPoints_(Ge3dPoint pt0 , Ge3dPoint pt1 , GbDimension.GbDimWork work , double length)
		{
			Ge3dMatrix tMatrix;
			tMatrix = Ge3dMatrix.Unity;
			tMatrix.t = work.m_center;
            GeAngle tAngle = new GeAngle();
            // Inserts an arc of the given radius around the centre, running from the angle of pt0
            // to the angle of pt1 as seen from the centre.
            tAngle = regulateAngle(work.m_center , pt0);
			double rv0 = tAngle.GetRadians();
			tAngle = regulateAngle(work.m_center , pt1);
			double rv1 = tAngle.GetRadians();
			Ge3dCircle tCir = Ge3dCircle.StartEnd(tMatrix,length,rv0,rv1,false);
			insertObject(tCir);
		}

		/// <summary>
		/// Serialized as a byte by `writeObject`; new instances start as Poly.
		/// </summary>
		public enum SnapType : byte
		{
			Poly = 0,
			Arc = 1,
		}
	}
}
