/*
 * Models a leader annotation: an arrowhead at the first control point, a polyline through the
 * control points, and optional text placed near the last point. Control points are always kept on
 * the plane of the object coordinate system (OCS); setting them projects any off-plane point along
 * the OCS w axis. reset() rebuilds the derived pieces from the control points and OCS: the curves
 * in m_geomList, the arrow geometry and, unless the text was moved by hand, the text position.
 * Drawing, rendering, bounds, snapping and explode all walk those same three parts. Transforms,
 * grip edits and deserialization all end by calling reset. Many members assume m_controlPoints is
 * non-null and holds at least two points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Dramelia;
using Dramelia.StPL;

namespace Dramelia
{
	public class GbLeader : GbEntity
	{
		public GbLeader CreateCopy()
		{
			return (GbLeader)this.Clone();
		}

		/// <summary>
		/// Memberwise copy only: the control-point array, annotation, arrow and geometry list are
		/// still shared with the source until postCopy replaces them with clones.
		/// </summary>
		public GbLeader clone()
		{
			return (GbLeader)this.MemberwiseClone();
		}

		public GbLeader()
		{
			try
			{
				this.m_style = DimStyle.Null;
				// The default arrow size is 0.18 drawing units; the leader starts with no control
				// points and no text.
				this.m_arrowSize = 0.18;
				this.m_controlPoints = null;
				this.m_ocs = Ge3dMatrix.Unity;
				this.m_arrow = new GbDimArrow();
				this.m_annotation = null;
				this.m_gap = 0.0;
				this.m_geomList = new List<GeCurve>();
			}
			catch (Exception)
			{
				// If a field initializer throws, the base resources are released before the
				// exception is rethrown, so a half-built leader does not leak.
				base.Dispose(true);
				throw;
			}
		}

		public static GbLeader New(Ge3dPoint[] pt, Ge3dPoint vectorX, Ge3dPoint vectorY)
		{
			// Both axes are normalized first; a zero-length input axis makes the leader
			// impossible, so null is returned rather than a leader with a degenerate plane.
			Ge3dPoint v = vectorX.unitVector();
			Ge3dPoint v2 = vectorY.unitVector();
			if (v.isZero() || v2.isZero())
			{
				return null;
			}
			int num = pt.Length;
			// The OCS origin is the last control point, so the plane passes through the point
			// where the text attaches; pt must not be empty.
			Ge3dMatrix ocs = GbDimension.ComputeMatrix(pt[num - 1], v, v2);
			// The initializer sets ObjectCoordSystem before control, so the points are projected
			// onto the new plane and not onto the identity default; no geometry is built until
			// reset runs.
			return new GbLeader
			{
				ObjectCoordSystem = ocs,
				control = pt
			};
		}

		public override bool isLeader()
		{
			return true;
		}

		public override ObjectType objectType
		{
			get
			{
				return ObjectType.Leader;
			}
		}

		/// <summary>
		/// Assigning a material has no effect on a leader.
		/// </summary>
		public override GbMaterial material
		{
			set
			{
			}
		}

		/// <summary>
		/// Assigning a texture has no effect on a leader.
		/// </summary>
		public override GbTexture texture
		{
			set
			{
			}
		}

		public DimType dimType
		{
			get
			{
				return DimType.Leader;
			}
		}

		/// <summary>
		/// The setter stores the caller's array itself, and any projected points overwrite its
		/// elements in place; value must not be null.
		/// </summary>
		public Ge3dPoint[] control
		{
			get
			{
				return this.m_controlPoints;
			}
			set
			{
				int i = 0;
				Ge3dMatrix ge3dMatrix = this.m_ocs;
				Ge3dPoint w = ge3dMatrix.w;
				// With n13 = -w·t, the plane is w·p + n13 = 0, and for a unit w the expression
				// below is the signed distance of a point from the plane.
				double n13 = -w.dotProduct(ref ge3dMatrix.t);
				while (i < value.Length)
				{
					double num = value[i].y * w.y + value[i].x * w.x + value[i].z * w.z + n13;
					double num3;
					if (num < 0.0)
					{
						double num2 = -num;
						num3 = num2;
					}
					else
					{
						num3 = num;
					}
					// Example: with w = (0,0,1) and t = (0,0,2), the point (3,4,5) gives 3 - 2 = 3
					// > 1e-6. A line from (3,4,5) toward (3,4,6) meets the plane at (3,4,2), which
					// replaces it. If the intersection fails, the point is kept unchanged.
					if (num3 > 1E-06)
					{
						Ge3dPoint ge3dPoint = value[i] + w;
						Ge3dLine ge3dLine = new Ge3dLine(ref value[i], ref ge3dPoint);
						Ge3dPlane ge3dPlane = new Ge3dPlane(ge3dMatrix);
						Ge3dPoint value2 = default(Ge3dPoint);
						if (ge3dPlane.intersectWith(ge3dLine, ref value2))
						{
							value[i] = value2;
						}
					}
					i++;
				}
				this.m_controlPoints = value;
			}
		}

		public Ge3dMatrix ObjectCoordSystem
		{
			get
			{
				return this.m_ocs;
			}
			// All three axes are normalized on assignment, which keeps the plane test in control
			// and setControlPoint a true distance. Existing control points are not re-projected
			// until control is assigned again or reset runs.
			set
			{
				this.m_ocs = value;
				Ge3dPoint ge3dPoint = value.u.unitVector();
				this.m_ocs.u = ge3dPoint;
				Ge3dPoint ge3dPoint2 = this.m_ocs.v.unitVector();
				this.m_ocs.v = ge3dPoint2;
				Ge3dPoint ge3dPoint3 = this.m_ocs.w.unitVector();
				this.m_ocs.w = ge3dPoint3;
			}
		}

		public DimStyle style
		{
			get
			{
				return this.m_style;
			}
			set
			{
				this.m_style = value;
			}
		}

		public double gap
		{
			get
			{
				return this.m_gap;
			}
			set
			{
				this.m_gap = value;
			}
		}

		public GbText annotation
		{
			get
			{
				return this.m_annotation;
			}
			set
			{
				this.m_annotation = value;
			}
		}

		/// <summary>
		/// A null annotation only clears the text and leaves the existing lines and arrow as they
		/// are. A non-null annotation clears the lines, replaces the arrow with a new default arrow
		/// (its style is not kept, unlike in reset) and rebuilds the geometry.
		/// </summary>
		public void annotation_(GbText annotation, bool bIndividual)
		{
			if (annotation == null)
			{
				this.m_annotation = null;
				return;
			}
			this.m_annotation = annotation;
			this.deleteLine();
			this.m_arrow = new GbDimArrow();
			this.resetSub(bIndividual);
		}

		/// <summary>
		/// Moving the text origin replaces the whole style with Text_Move, so later resets keep the
		/// text where it was put instead of placing it at the end of the leader. With no
		/// annotation, nothing changes.
		/// </summary>
		public void annotationLocation_(Ge3dPoint pt)
		{
			if (this.m_annotation != null)
			{
				Ge3dMatrix position = this.m_annotation.position;
				position.t = pt;
				this.m_annotation.position = position;
				this.m_style = DimStyle.Text_Move;
			}
		}

		public DimArrowStyle arrowStyle
		{
			get
			{
				return this.m_arrow.style;
			}
			set
			{
				this.m_arrow.style = value;
			}
		}

		public double arrowSize
		{
			get
			{
				return this.m_arrowSize;
			}
			set
			{
				this.m_arrowSize = value;
			}
		}

		public GbDimArrow arrow
		{
			get
			{
				return this.m_arrow;
			}
			set
			{
				this.m_arrow = value;
			}
		}

		public Ge3dCurve _arrow()
		{
			return this.m_arrow.arrow;
		}

		/// <summary>
		/// The font name, height and style are read only when there is text; otherwise they keep
		/// the GbDimProperty defaults. The setter likewise ignores font values without text and
		/// does not rebuild the geometry.
		/// </summary>
		public virtual GbDimProperty dimProperty
		{
			get
			{
				GbDimProperty gbDimProperty = new GbDimProperty();
				if (this.m_annotation != null)
				{
					GbText gbText = this.m_annotation;
					gbDimProperty.fontName = gbText.getFontName(-1, -2);
					GbText gbText2 = this.m_annotation;
					gbDimProperty.textHeight = gbText2.getFontSize(-1, -2);
					GbText gbText3 = this.m_annotation;
					gbDimProperty.fontStyle = gbText3.getFontStyle(-1, -2);
				}
				gbDimProperty.arrowSize = this.m_arrowSize;
				gbDimProperty.arrowStyleS = this.m_arrow.style;
				return gbDimProperty;
			}
			set
			{
				if (this.m_annotation != null)
				{
					string fontName = value.fontName;
					this.m_annotation.setFontName(fontName, -1, -2);
					double textHeight = value.textHeight;
					this.m_annotation.setFontSize(textHeight, -1, -2);
					FontType fontStyle = value.fontStyle;
					this.m_annotation.setFontStyle(fontStyle, -1, -2);
				}
				DimArrowStyle arrowStyleS = value.arrowStyleS;
				this.m_arrow.style = arrowStyleS;
				this.m_arrowSize = value.arrowSize;
			}
		}

		/// <summary>
		/// Reassigning control re-projects the points onto the current OCS plane before rebuilding.
		/// The arrow is recreated with its current style, and the Text_Move flag decides whether
		/// the text keeps its hand-placed position.
		/// </summary>
		public void reset()
		{
			this.control = this.m_controlPoints;
			this.deleteLine();
			this.m_arrow = new GbDimArrow(this.m_arrow.style);
			// Tests the Text_Move flag in m_style the same way isTextMove does.
			bool bIndividual = ((byte)(this.m_style & DimStyle.Text_Move) >> 6) != 0;
			this.resetSub(bIndividual);
		}

		/// <summary>
		/// Clearing Text_Move before reset makes createLeaderLine place and align the text at the
		/// end of the leader again.
		/// </summary>
		public void resetTextMove()
		{
			this.m_style = (this.m_style & ~DimStyle.Text_Move);
			this.reset();
		}

		public Ge3dPoint getControlPoint(int index)
		{
			Ge3dPoint result = default(Ge3dPoint);
			Ge3dPoint[] array = this.m_controlPoints;
			// An index at or past the end fails a debug assertion and returns a default point
			// instead of throwing.
			if (array.Length <= index)
			{
				Debug.Assert(false);
				return result;
			}
			Ge3dPoint ge3dPoint = array[index];
			result = ge3dPoint;
			return result;
		}

		/// <summary>
		/// Projects a single point onto the OCS plane with the same test as the control setter
		/// before storing it. It does not rebuild the geometry, so call reset afterward to see the
		/// change.
		/// </summary>
		public void setControlPoint(int index, Ge3dPoint point)
		{
			if (this.m_controlPoints.Length <= index)
			{
				Debug.Assert(false);
				return;
			}
			Ge3dMatrix ge3dMatrix = this.m_ocs;
			Ge3dPoint w = ge3dMatrix.w;
			double n13 = -w.dotProduct(ref ge3dMatrix.t);
			double num = w.y * point.y + w.x * point.x + w.z * point.z + n13;
			double num3;
			if (num < 0.0)
			{
				double num2 = -num;
				num3 = num2;
			}
			else
			{
				num3 = num;
			}
			if (num3 > 1E-06)
			{
				Ge3dPoint ge3dPoint = point + w;
				Ge3dLine ge3dLine = new Ge3dLine(ref point, ref ge3dPoint);
				Ge3dPlane ge3dPlane = new Ge3dPlane(ge3dMatrix);
				Ge3dPoint value = default(Ge3dPoint);
				if (ge3dPlane.intersectWith(ge3dLine, ref value))
				{
					point = value;
				}
			}
			this.m_controlPoints[index] = point;
		}

		public bool isTextMove()
		{
			return ((byte)(this.m_style & DimStyle.Text_Move) >> 6) != 0;
		}

		/// <summary>
		/// The pen and brush are passed on to the text so that it draws in the leader's colors.
		/// </summary>
		public override GraphicsPen pen
		{
			set
			{
				base.m_pen = value;
				if (this.m_annotation != null)
				{
					this.m_annotation.pen = value;
				}
			}
		}

		public override GbBrush brush
		{
			set
			{
				base.m_brush = value;
				if (this.m_annotation != null)
				{
					this.m_annotation.brush = value;
				}
			}
		}

		/// <summary>
		/// Gives the copy its own control-point array, OCS, text, curves and arrow, so that editing
		/// the copy leaves the source unchanged.
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();
			if (this.m_controlPoints != null)
			{
				Ge3dPoint[] array = this.m_controlPoints;
				this.m_controlPoints = (Ge3dPoint[])array.Clone();
			}
			this.m_ocs = (Ge3dMatrix)this.m_ocs.Clone();
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				GbText gbText2 = (GbText)gbText.Clone();
				this.m_annotation = gbText2;
			}
			if (this.m_geomList != null)
			{
				List<GeCurve> list = new List<GeCurve>();
				for (int i = 0; i < this.m_geomList.Count; i++)
				{
					GeCurve value = (GeCurve)this.m_geomList[i].Clone();
					list.Add(value);
				}
				this.m_geomList = list;
			}
			GbDimArrow gbDimArrow = this.m_arrow;
			GbDimArrow gbDimArrow2 = (GbDimArrow)gbDimArrow.Clone();
			this.m_arrow = gbDimArrow2;
			return this;
		}

		/// <summary>
		/// Turns the leader into separate entities. Circles become Gb3dCircle objects, lines and
		/// polylines become Gb3dPolyline objects, and any other curve fails a debug assertion and
		/// is skipped. Each entity gets clones of the leader's pen and brush. The method returns
		/// null rather than an empty list when nothing was produced.
		/// </summary>
		public override List<GbObject> explode()
		{
			List<GbObject> list = new List<GbObject>();
			using (List<GeCurve>.Enumerator enumerator = this.m_geomList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GeCurve current = enumerator.Current;
					GbEntity gbEntity = null;
					if (current.isCircle())
					{
						gbEntity = new Gb3dCircle((Ge3dCircle)((GeCurve)current.Clone()));
					}
					else if (current.isPolyline() || current.isLine())
					{
						gbEntity = new Gb3dPolyline(((Ge3dCurve)((GeCurve)current.Clone())).asPolyline());
					}
					else
					{
						Debug.Assert(false);
					}
					if (gbEntity != null)
					{
						GraphicsPen pen = (GraphicsPen)this.pen.Clone();
						gbEntity.pen = pen;
						GbBrush brush = (GbBrush)this.brush.Clone();
						gbEntity.brush = brush;
						list.Add(gbEntity);
					}
				}
			}
			GbDimArrow gbDimArrow = this.m_arrow;
			// The arrow pieces are added only when bit 2 of the arrow's m_state is clear.
			if (gbDimArrow != null && (~(gbDimArrow.m_state >> 2) & 1) != 0)
			{
				using (List<GbObject>.Enumerator enumerator2 = gbDimArrow.explode().GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						GbEntity current2 = enumerator2.Current as GbEntity;
						if (current2 != null)
						{
							GraphicsPen pen2 = (GraphicsPen)this.pen.Clone();
							current2.pen = pen2;
							int num = (int)this.m_arrow.style;
							// Arrow styles 1, 2 and 6 are filled with the pen color; any other
							// style, for example 0 or 3, gets a transparent brush.
							if (num > 0 && (num <= 2 || num == 6))
							{
								GbColor color = this.pen.color;
								current2.brush = new GbBrush(color);
							}
							else
							{
								current2.brush = new GbBrush(GbColor.Transparent);
							}
							list.Add(current2);
						}
					}
				}
			}
			GbText gbText = this.m_annotation;
			// The text is included only when bit 2 of its m_state is clear. It is cloned and
			// recolored to the pen color, so the leader's own text is left untouched.
			if (gbText != null && (~(gbText.m_state >> 2) & 1) != 0)
			{
				GbText gbText2 = (GbText)gbText.Clone();
				GbColor color2 = this.pen.color;
				gbText2.setCharColor(color2, -1, -2);
				GbBrush brush2 = (GbBrush)this.brush.Clone();
				gbText2.brush = brush2;
				list.Add(gbText2);
			}
			return (list.Count == 0) ? null : list;
		}

		/// <summary>
		/// Grows the caller's box with each curve, the text and the arrow; box is accumulated into,
		/// not reset.
		/// </summary>
		public override void boundingBox(Ge3dBox box, GbProjection projection)
		{
			for (int i = 0; i < this.m_geomList.Count; i++)
			{
				this.m_geomList[i].as3dCurve().boundingBox(box, projection);
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				gbText.boundingBox(box, projection);
			}
			this.m_arrow.boundingBox(box, projection);
		}

		public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
			GbSystemVariable.GetInt32(8218);
			// Nothing is drawn unless bit value 2 of system variable 8218 is set and the leader is
			// visible in this projection.
			if ((GbSystemVariable.GetInt32(8218) & 2) == 0 || !this.isShowing(gc.projection))
			{
				return;
			}
			// When system variable 2 equals 1, the geometry is rebuilt before every draw.
			if (GbSystemVariable.GetInt32(2) == 1)
			{
				this.reset();
			}
			if (gc.isPicking)
			{
				int number = this.m_objectID.m_number;
				// A negative object number means no picking id is set.
				if (number >= 0)
				{
					gc.setPickingId(number);
				}
			}
			int num = 0;
			if (num < this.m_geomList.Count)
			{
				do
				{
					this.m_geomList[num].displayOn(gc, buffer, pen, brush);
					num++;
				}
				while (num < this.m_geomList.Count);
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				gbText.displayOn(gc, buffer, pen, brush);
			}
			this.m_arrow.displayOn(gc, buffer, pen, brush);
		}

		/// <summary>
		/// Draws into every view of the model where both the view and its graphics context have a
		/// non-zero device-context handle.
		/// </summary>
		public virtual void displayOn(GbModel model, GraphicsPen pen, GbBrush brush)
		{
			using (IEnumerator<GbObject> enumerator = model.viewList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GbObject current = enumerator.Current;
					GbView gbView = (GbView)current;
					if (!(gbView.hDC == IntPtr.Zero) && !(gbView.graphicsContext.hDC == IntPtr.Zero))
					{
						this.displayOn(gbView.graphicsContext, model.graphicsWork, pen, brush);
					}
				}
			}
		}

		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			GraphicsPen pen = this.drawingPen(gc);
			GbBrush brush = this.drawingBrush(gc);
			this.displayOn(gc, buffer, pen, brush);
		}

		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
		{
			GbSystemVariable.GetInt32(8218);
			// Uses the same visibility and rebuild gates as displayOn, so the rendered edges match
			// the drawn leader.
			if ((GbSystemVariable.GetInt32(8218) & 2) == 0 || !this.isShowing(rc.projection))
			{
				return;
			}
			if (GbSystemVariable.GetInt32(2) == 1)
			{
				this.reset();
			}
			int num = 0;
			if (num < this.m_geomList.Count)
			{
				do
				{
					this.m_geomList[num].renderEdge(rc, buffer, pen, enableBreak);
					num++;
				}
				while (num < this.m_geomList.Count);
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				gbText.renderEdge(rc, buffer, pen, enableBreak);
			}
			this.m_arrow.renderEdge(rc, buffer, pen, enableBreak);
		}

		public override unsafe void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen)
		{
			// Resets the shared line buffer before setSGLines fills it. Because setSGLines returns
			// true here, the mesh is always requested, and it is added only when one was created.
			SGSceneGraph.SetLineBufferSize(0uL);
			if (this.setSGLines(rc, buffer))
			{
				SgMesh* lines = rc.sceneGraph.CreateSGLines(pen);
				if (lines != null)
				{
					rc.sceneGraph.AddLine(this, lines);
				}
			}
		}

		public override void transformBy(Ge2dMatrix m)
		{
			this.transformBy(new Ge3dMatrix(m));
		}

		/// <summary>
		/// The OCS and control points are transformed together so the points stay on the plane.
		/// Hand-placed text is moved with them. Otherwise reset places the text again at the
		/// transformed end of the leader.
		/// </summary>
		public override void transformBy(Ge3dMatrix m)
		{
			this.m_ocs.product(m);
			for (int i = 0; i < this.m_controlPoints.Length; i++)
			{
				this.m_controlPoints[i].transformBy(m);
			}
			if (this.m_annotation != null && this.isTextMove())
			{
				this.m_annotation.transformBy(m);
			}
			this.reset();
		}

		public override void translateBy(ref Ge2dPoint v)
		{
			Ge3dPoint v2 = v.as3dPoint();
			this.translateBy(ref v2);
		}

		public override void translateBy(ref Ge3dPoint v)
		{
			Ge3dMatrix ge3dMatrix = Ge3dMatrix.Translate(ref v);
			this.transformBy(ge3dMatrix);
		}

		public override void scaleBy(Ge3dMatrix m)
		{
			this.transformBy(m);
		}

		/// <summary>
		/// Returns the first snap found among the curves, then the text. The arrow is not tested.
		/// </summary>
		public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
		{
			for (int i = 0; i < this.m_geomList.Count; i++)
			{
				if (this.m_geomList[i].oSnap(view, point, ref snapPoint))
				{
					return true;
				}
			}
			GbText gbText = this.m_annotation;
			return gbText != null && gbText.oSnap(view, point, ref snapPoint);
		}

		/// <summary>
		/// The grip layout is every control point in order, then the text origin last when there is
		/// text. setGripPoints relies on this same layout.
		/// </summary>
		public override Ge3dPoint[] getGripPoints()
		{
			int num = this.m_controlPoints.Length;
			List<Ge3dPoint> list = new List<Ge3dPoint>(num);
			for (int i = 0; i < num; i++)
			{
				list.Add(this.m_controlPoints[i]);
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				Ge3dPoint t = gbText.position.t;
				list.Add(t);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Example: with three control points and text, four grips arrive. The first three become
		/// the control points and the fourth becomes the text origin. Without text, every point is
		/// a control point.
		/// </summary>
		public override void setGripPoints(Ge3dPoint[] points, int[] flags)
		{
			if (this.m_annotation != null)
			{
				int num = points.Length - 1;
				Ge3dPoint[] array = new Ge3dPoint[num];
				Array.Copy(points, array, num);
				Ge3dPoint t = points[num];
				this.m_annotation.position.t = t;
				this.control = array;
			}
			else
			{
				this.control = points;
			}
			this.reset();
		}

		public override bool parametric(GbParametricParam param)
		{
			return base.parametric(param) && this._parametric(param);
		}

		/// <summary>
		/// Field order here must match readObject exactly. The version number 1 is written first,
		/// and the derived curves are not stored because reset rebuilds them on load.
		/// </summary>
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			writer.write7BitEncodedInt(1);
			writer.write((byte)this.m_style);
			writer.write(this.m_arrowSize);
			writer.write(this.m_gap);
			this.m_ocs.writeTo(writer.writer);
			this.m_arrow.writeObject(writer);
			int num = this.m_controlPoints.Length;
			writer.write(num);
			for (int i = 0; i < num; i++)
			{
				this.m_controlPoints[i].writeTo(writer.writer);
			}
			bool flag = this.m_annotation != null;
			writer.write(flag);
			if (flag)
			{
				this.m_annotation.writeObject(writer);
			}
		}

		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			// The version number is read but not checked.
			reader.read7BitEncodedInt();
			this.m_style = (DimStyle)reader.readByte();
			this.m_arrowSize = reader.readDouble();
			this.m_gap = reader.readDouble();
			this.m_ocs.readFrom(reader.reader);
			this.m_arrow.readObject(reader);
			int num = reader.readInt32();
			Ge3dPoint[] array = new Ge3dPoint[num];
			for (int i = 0; i < num; i++)
			{
				array[i].readFrom(reader.reader);
			}
			// The OCS was read earlier, so these points are projected onto the stored plane. reset
			// then rebuilds the curves, arrow and text placement that were not serialized.
			this.control = array;
			if (reader.readBoolean())
			{
				GbText gbText = new GbText();
				this.m_annotation = gbText;
				gbText.readObject(reader);
			}
			this.reset();
		}

		internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			for (int i = 0; i < this.m_geomList.Count; i++)
			{
				this.m_geomList[i].setSGLines(rc, buffer);
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				gbText.setSGLines(rc, buffer);
			}
			this.m_arrow.setSGLines(rc, buffer);
			return true;
		}

		/// <summary>
		/// Rebuilds the leader in a local frame. Points are mapped into that frame with the
		/// transposed copy of a matrix built from the OCS u and v axes at the origin. The line,
		/// arrow and auto-placed text are built there and then mapped back with the original
		/// matrix. It appends to m_geomList, so callers clear it first, as reset and annotation_
		/// do. It needs at least two control points.
		/// </summary>
		protected void resetSub(bool bIndividual)
		{
			GbText gbText = this.m_annotation;
			// A negative font size makes the text recalculate using the model's value 4104 as
			// scale, or 1.0 when there is no model.
			if (gbText != null && gbText.getFontSize(-1, -2) < 0.0)
			{
				double n13;
				if (this.model != null)
				{
					n13 = this.model.getVDouble(4104);
				}
				else
				{
					n13 = 1.0;
				}
				this.m_annotation.scaleFactor = n13;
				this.m_annotation.calculate(n13);
			}
			// The style is replaced outright, so any other bits in m_style are lost here.
			this.m_style = (bIndividual ? DimStyle.Text_Move : DimStyle.Null);
			Ge3dMatrix ocs = this.m_ocs;
			Ge3dMatrix ocs2 = this.m_ocs;
			Ge3dMatrix inverse = Ge3dMatrix.FromVector(ref Ge3dPoint.Zero, ref ocs.u, ref ocs2.v);
			Ge3dMatrix ge3dMatrix = inverse.transposedCopy();
			Ge3dPoint[] array = this.m_controlPoints;
			if (array != null)
			{
				Ge3dPoint[] array2 = new Ge3dPoint[array.Length];
				for (int i = 0; i < this.m_controlPoints.Length; i++)
				{
					Ge3dPoint ge3dPoint = this.m_controlPoints[i] * ge3dMatrix;
					array2[i] = ge3dPoint;
				}
				Ge3dPoint startPoint = array2[0];
				double n14 = this.m_arrowSize;
				double num4 = this.m_arrow.arrowLenEx(n14, 0);
				Ge3dLine ge3dLine = new Ge3dLine(ref array2[1], ref array2[0]);
				// Shortens the first segment by the arrow length so the line stops at the arrow's
				// base. Example: p0 = (0,0), p1 = (10,0) and an arrow length of 1 give a line from
				// p1 to p0 of length 10, cut to 9, so p0 becomes (1,0). The segment is left alone
				// when the arrow length is at most 1e-6 or not shorter than the segment.
				if (num4 > 1E-06 && ge3dLine.length() > num4)
				{
					ge3dLine.setLength(ge3dLine.length() - num4);
					Ge3dPoint endPoint = ge3dLine.endPoint;
					array2[0] = endPoint;
				}
				GeCurve geCurve = this.createLeaderLine(array2, bIndividual);
				if (geCurve != null)
				{
					geCurve.transformBy(inverse);
					this.insertObject(geCurve);
				}
				Ge3dPoint endPoint2 = ge3dLine.startPoint;
				// The arrow runs from the original first point (the tip) toward the second point,
				// independent of the shortened line.
				this.m_arrow.makingArrow(ref startPoint, ref endPoint2, this.m_arrowSize);
				if (this.m_arrow.arrow != null)
				{
					this.m_arrow.arrow.transformBy(inverse);
				}
			}
			GbText gbText2 = this.m_annotation;
			// Auto-placed text was positioned in local coordinates by createLeaderLine, so it
			// needs mapping back. Hand-placed text is already in world coordinates.
			if (gbText2 != null && !bIndividual)
			{
				gbText2.transformBy(inverse);
			}
		}

		protected GeCurve createLeaderLine(Ge3dPoint[] points, bool bIndividual)
		{
			Ge3dPolyline ge3dPolyline = new Ge3dPolyline(points);
			if (ge3dPolyline == null)
			{
				return null;
			}
			ge3dPolyline.normalize();
			short pointCount = (short)ge3dPolyline.pointCount;
			// Returns null when fewer than two points remain, so no line is inserted.
			if (pointCount < 2)
			{
				return null;
			}
			GbText gbText = this.m_annotation;
			if (gbText != null)
			{
				Ge3dPoint[] array = gbText.extentPoly();
				if (array != null)
				{
					Ge3dPoint[] points2 = ge3dPolyline.points;
					// The landing segment's length is the distance between points 0 and 3 of the
					// text's extent polygon.
					double num = array[0].distance(ref array[3]);
					Ge3dPoint ge3dPoint = points2[(int)(pointCount - 2)];
					Ge3dPoint ge3dPoint2 = points2[(int)(pointCount - 1)];
					TextAlign n2;
					// If the line arrives from the right (the second-to-last x is greater than the
					// last x), the landing goes in -x and the text is right-aligned. Otherwise it
					// goes in +x with bottom alignment. Example: (0,0) then (5,5) gives a landing
					// from (5,5) to (5+L,5).
					if (ge3dPoint.x > ge3dPoint2.x)
					{
						Ge3dPoint ge3dPoint3 = ge3dPoint2 - Ge3dPoint.UnitX;
						Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint2, ref ge3dPoint3);
						ge3dLine.setLength(num);
						Ge3dPoint endPoint = ge3dLine.endPoint;
						ge3dPolyline.addPoint(endPoint);
						n2 = TextAlign.Right_Bottom;
					}
					else
					{
						Ge3dPoint ge3dPoint4 = ge3dPoint2 + Ge3dPoint.UnitX;
						Ge3dLine ge3dLine2 = new Ge3dLine(ref ge3dPoint2, ref ge3dPoint4);
						ge3dLine2.setLength(num);
						Ge3dPoint endPoint2 = ge3dLine2.endPoint;
						ge3dPolyline.addPoint(endPoint2);
						n2 = TextAlign.Bottom;
					}
					if (!bIndividual)
					{
						double num2 = this.m_annotation.getFontSize(-1, -2);
						// A font size below 1e-6 has its absolute value converted with PointToMM,
						// using the model's value 4104 or 1.0 without a model.
						if (num2 < 1E-06)
						{
							double n13;
							if (this.model != null)
							{
								n13 = this.model.getVDouble(4104);
							}
							else
							{
								n13 = 1.0;
							}
							double n14;
							if (num2 < 0.0)
							{
								double num3 = -num2;
								n14 = num3;
							}
							else
							{
								n14 = num2;
							}
							num2 = GbText.PointToMM(n14, n13);
						}
						// m_gap is recalculated here on every automatic placement as 5% of the
						// font size. For example, a size of 2.5 gives a gap of 0.125, which raises
						// the text origin above the leader's last original point.
						this.m_gap = num2 * 0.05;
						Ge3dMatrix unity = Ge3dMatrix.Unity;
						unity.t = ge3dPoint2;
						unity.t.y = unity.t.y + this.m_gap;
						this.m_annotation.position = unity;
						this.m_annotation.align = n2;
					}
				}
			}
			return ge3dPolyline;
		}

		protected short arrowFlagCount()
		{
			// Returns 1 when the arrow currently has geometry, 0 otherwise.
			return (short)((this.m_arrow.arrow != null) ? 1 : 0);
		}

		protected void insertObject(GeCurve obj)
		{
			// A null curve is ignored, and the list is created on demand if it is missing.
			if (obj != null)
			{
				if (this.m_geomList == null)
				{
					this.m_geomList = new List<GeCurve>();
				}
				this.m_geomList.Add(obj);
			}
		}

		protected void deleteLine()
		{
			List<GeCurve> list = this.m_geomList;
			if (list != null)
			{
				list.Clear();
			}
		}

		/// <summary>
		/// Style flags; the Text_Move flag marks text that was placed by hand and must not be
		/// repositioned by reset.
		/// </summary>
		private DimStyle m_style;

		private double m_arrowSize;

		private GbDimArrow m_arrow;

		/// <summary>
		/// The first point is the arrow tip and the last point is where the text attaches; all
		/// points lie on the OCS plane.
		/// </summary>
		private Ge3dPoint[] m_controlPoints;

		private Ge3dMatrix m_ocs;

		private GbText m_annotation;

		protected double m_gap;

		/// <summary>
		/// Derived leader curves, cleared and rebuilt by reset and never serialized.
		/// </summary>
		protected List<GeCurve> m_geomList;
	}
}
