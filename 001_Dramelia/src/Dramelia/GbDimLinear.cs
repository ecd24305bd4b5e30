/*
 * Models a linear dimension: two measured points, a third point fixing the dimension line, and an
 * arrow at each end. upDateDimWork and upDateDimPoints pick the line's axes and project the
 * measured points onto a line through control[2]. makeDimline then sets the measured text and
 * calls elementFigure. elementFigure finds where the text box cuts the line and hands off to one
 * of the supress* routines, which insert line segments, leader polylines and arrow curves.
 * writeObject and readObject keep arrow size, offset, extension and both arrows in a fixed order
 * behind a format number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// Adds to GbDimension an arrow size, offset and extension, plus one GbDimArrow per end of the
	/// dimension line. m_arrowS belongs to work.m_points[0] and m_arrowE to work.m_points[1].
	/// </summary>
	public class GbDimLinear : GbDimension
	{
		/// <summary>
		/// Arrow length passed to arrowLenEx and makingArrow. Also the fit threshold: isDelineated
		/// needs the line longer than the sum of the sizes of arrows whose style influences fit, so
		/// 0.18 each means more than 0.36.
		/// </summary>
		private double m_arrowSize;
		/// <summary>
		/// makeDimline draws an extension line only when the distance from a measured point to its
		/// point on the dimension line is greater than this value.
		/// </summary>
		private double m_offset;
		private double m_extension;
		/// <summary>
		/// Start and end arrows; most methods here dereference them without a null check, so both
		/// must stay non-null once constructed.
		/// </summary>
		private GbDimArrow m_arrowS;
		private GbDimArrow m_arrowE;

		public GbDimLinear CreateCopy()
		{
			return (GbDimLinear) this.Clone();
		}

		/// <summary>
		/// Returns a MemberwiseClone, so the copy shares m_arrowS and m_arrowE with this instance
		/// until postCopy swaps in cloned arrows.
		/// </summary>
		public GbDimLinear clone()
		{
			return (GbDimLinear) this.MemberwiseClone();
		}

		/// <summary>
		/// Sets the default sizes and creates both arrows; if any step throws, flag is still false
		/// and the finally block calls Dispose(true) before the exception leaves.
		/// </summary>
		public GbDimLinear()
		{
			bool flag = false;
			try
			{
				this.m_arrowSize = 0.18;
				this.m_offset = 0.0625;
				this.m_extension = 0.18;
				this.m_arrowS = new GbDimArrow();
				this.m_arrowE = new GbDimArrow();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					this.Dispose(true);
				}
			}
		}

		/// <summary>
		/// control[0] and control[1] are the measured points and control[2] places the dimension
		/// line. The object coordinate system comes from ComputeMatrix at pt2 with the given X and
		/// Y vectors.
		/// </summary>
		public static GbDimLinear New(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint vectorX, Ge3dPoint vectorY)
		{
			Ge3dPoint[] array = new Ge3dPoint[3];
			array[0] = pt0;
			array[1] = pt1;
			array[2] = pt2;
			Ge3dMatrix ge3dMatrix = GbDimension.ComputeMatrix(pt2, vectorX, vectorY);
			GbDimLinear dimLinear = new GbDimLinear();
			dimLinear.ocs = ge3dMatrix;
			dimLinear.control = array;
			return dimLinear;
		}

		public static GbDimLinear New()
		{
			return new GbDimLinear();
		}

		public override ObjectType objectType
		{
			get
			{
				return ObjectType.DimLinear;
			}
		}

		public override DimType dimType
		{
			get
			{
				return DimType.Linear;
			}
		}

		public GbDimArrow arrowS
		{
			get
			{
				return this.m_arrowS;
			}
			set
			{
				this.m_arrowS = value;
			}
		}

		public GbDimArrow arrowE
		{
			get
			{
				return this.m_arrowE;
			}
			set
			{
				this.m_arrowE = value;
			}
		}

		public override double offset
		{
			get
			{
				return this.m_offset;
			}
			set
			{
				this.m_offset = value;
			}
		}

		public override double extension
		{
			get
			{
				return this.m_extension;
			}
			set
			{
				this.m_extension = value;
			}
		}

		/// <summary>
		/// Returns the curve built by makingArrow; makeDimline sets it to null before each rebuild,
		/// so it can be null if no layout routine built an arrow.
		/// </summary>
		public Ge3dCurve _arrowS()
		{
			return this.m_arrowS.arrow;
		}

		public Ge3dCurve _arrowE()
		{
			return this.m_arrowE.arrow;
		}

		public DimArrowStyle arrowStyleS
		{
			get
			{
				return this.m_arrowS.style;
			}
			set
			{
				this.m_arrowS.style = value;
			}
		}

		public DimArrowStyle arrowStyleE
		{
			get
			{
				return this.m_arrowE.style;
			}
			set
			{
				this.m_arrowE.style = value;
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

		/// <summary>
		/// Returns the size and passes both styles out through the ref parameters, which are
		/// overwritten whatever they held.
		/// </summary>
		public override double arrowStyle(ref DimArrowStyle startStyle, ref DimArrowStyle endStyle)
		{
			startStyle = this.m_arrowS.style;
			endStyle = this.m_arrowE.style;
			return this.m_arrowSize;
		}

		public override void arrowStyle_(DimArrowStyle startStyle, DimArrowStyle endStyle, double size)
		{
			this.m_arrowS.style = startStyle;
			this.m_arrowE.style = endStyle;
			this.m_arrowSize = size;
		}

		/// <summary>
		/// Takes the base class property set and overwrites the arrow, offset, extension, unit and
		/// suppression fields with this instance's values; unit is stored as a byte and widened to
		/// UNIT_Length.
		/// </summary>
		public override GbDimProperty dimProperty
		{
			get
			{
				GbDimProperty dimProperty = base.dimProperty;
				dimProperty.arrowSize = this.m_arrowSize;
				dimProperty.arrowStyleS = this.m_arrowS.style;
				dimProperty.arrowStyleE = this.m_arrowE.style;
				dimProperty.offset = this.offset;
				dimProperty.extension = this.extension;
				dimProperty.unitsFormat = (UNIT_Length) this.unit;
				dimProperty.suppressLine = this.suppressLine;
				return dimProperty;
			}
			set
			{
				// The base setter runs first, and the linear-specific fields are applied
				// afterwards from the same value.
				base.dimProperty = value;
				this.suppressLine = value.suppressLine;
				this.arrowStyle_(value.arrowStyleS, value.arrowStyleE, value.arrowSize);
				this.offset = value.offset;
				this.extension = value.extension;
				this.unit = (byte) value.unitsFormat;
			}
		}

		/// <summary>
		/// Returns null only when both arrows are null; otherwise returns a list with the start
		/// arrow first when it is present.
		/// </summary>
		public override List<GbDimArrow> arrowList()
		{
			if (this.m_arrowS == null && this.m_arrowE == null)
			{
				return null;
			}
			List<GbDimArrow> list = new List<GbDimArrow>();
			GbDimArrow gbDimArrow = this.m_arrowS;
			if (gbDimArrow != null)
			{
				list.Add(gbDimArrow);
			}
			GbDimArrow gbDimArrow2 = this.m_arrowE;
			if (gbDimArrow2 != null)
			{
				list.Add(gbDimArrow2);
			}
			return list;
		}

		/// <summary>
		/// Runs after a shallow copy. Replaces the shared arrows with clones, so later edits to
		/// this copy's arrows leave the source object untouched. Both arrows must be non-null here.
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();
			GbDimArrow value = (GbDimArrow) this.m_arrowS.Clone();
			this.m_arrowS = value;
			GbDimArrow value2 = (GbDimArrow) this.m_arrowE.Clone();
			this.m_arrowE = value2;
			return this;
		}

		/// <summary>
		/// The same box object is handed to the base class and then to each arrow in turn.
		/// </summary>
		public override void boundingBox(Ge3dBox box, GbProjection projection)
		{
			base.boundingBox(box, projection);
			this.m_arrowS.boundingBox(box, projection);
			this.m_arrowE.boundingBox(box, projection);
		}

		/// <summary>
		/// Draws only when bit value 2 of system variable 8218 is set and the entity is showing in
		/// the context's projection. The base geometry is drawn first, then the start and end
		/// arrows with the same pen and brush.
		/// </summary>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
			GbSystemVariable.GetInt32(8218);
			if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && this.isShowing(gc.projection))
			{
				base.displayOn(gc, buffer, pen, brush);
				this.m_arrowS.displayOn(gc, buffer, pen, brush);
				this.m_arrowE.displayOn(gc, buffer, pen, brush);
			}
		}

		/// <summary>
		/// Resolves pen and brush from the graphics context and defers to the four-argument
		/// overload, which applies the same visibility gate.
		/// </summary>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
		{
			GraphicsPen pen = this.drawingPen(gc);
			GbBrush brush = this.drawingBrush(gc);
			this.displayOn(gc, buffer, pen, brush);
		}

		/// <summary>
		/// Uses the same system-variable and projection gate as displayOn, then renders the base
		/// edges followed by both arrows.
		/// </summary>
		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
		{
			GbSystemVariable.GetInt32(8218);
			if ((GbSystemVariable.GetInt32(8218) & 2) != 0 && this.isShowing(rc.projection))
			{
				base.renderEdge(rc, buffer, pen, enableBreak);
				this.m_arrowS.renderEdge(rc, buffer, pen, enableBreak);
				this.m_arrowE.renderEdge(rc, buffer, pen, enableBreak);
			}
		}

		/// <summary>
		/// Writes format number 1 after the base data, then arrow size, offset and extension as
		/// doubles, then the start and end arrows. readObject's non-zero branch reads them back in
		/// this exact order.
		/// </summary>
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			writer.write7BitEncodedInt(1);
			writer.write(this.m_arrowSize);
			writer.write(this.m_offset);
			writer.write(this.m_extension);
			this.m_arrowS.writeObject(writer);
			this.m_arrowE.writeObject(writer);
		}

		/// <summary>
		/// Reads the base data, then a format number. 0 selects a layout of three points, two
		/// arrows, two booleans and one more value. Any other number selects the layout writeObject
		/// produces. reset runs after either branch.
		/// </summary>
		public override void readObject(ObjectReader reader)
		{
			GbDimArrow gbDimArrow = null;
			GbDimArrow gbDimArrow2 = null;
			base.readObject(reader);
			// In this branch the two booleans and the trailing value are read and discarded. From
			// the temporary arrows only their styles are copied. Arrow size is set to 200.0, and
			// offset and extension keep the constructor defaults.
			if (reader.read7BitEncodedInt() == 0)
			{
				Ge3dPoint ge3dPoint = default(Ge3dPoint);
				Ge3dPoint ge3dPoint2 = default(Ge3dPoint);
				Ge3dPoint ge3dPoint3 = default(Ge3dPoint);
				GbDimArrow gbDimArrow3 = new GbDimArrow();
				bool flag = false;
				try
				{
					gbDimArrow = gbDimArrow3;
					GbDimArrow gbDimArrow4 = new GbDimArrow();
					bool flag2 = false;
					try
					{
						gbDimArrow2 = gbDimArrow4;
						ge3dPoint.readFrom(reader.reader);
						ge3dPoint2.readFrom(reader.reader);
						ge3dPoint3.readFrom(reader.reader);
						gbDimArrow.readObject(reader);
						gbDimArrow2.readObject(reader);
						reader.readBoolean();
						reader.readBoolean();
						reader.read();
						Ge3dPoint[] control = new Ge3dPoint[3];
						control[0] = ge3dPoint;
						control[1] = ge3dPoint2;
						control[2] = ge3dPoint3;
						this.control = control;
						this.m_arrowSize = 200.0;
						this.m_arrowS.style = gbDimArrow.style;
						this.m_arrowE.style = gbDimArrow2.style;
						flag2 = true;
					}
					finally
					{
						if (!flag2)
						{
							gbDimArrow4.Dispose();
						}
					}
					// On success each temporary arrow is disposed after its try block; if reading
					// throws, the finally block whose flag is still false disposes it instead.
					gbDimArrow4.Dispose();
					flag = true;
				}
				finally
				{
					if (!flag)
					{
						gbDimArrow3.Dispose();
					}
				}
				gbDimArrow3.Dispose();
			}
			else
			{
				this.m_arrowSize = reader.readDouble();
				this.m_offset = reader.readDouble();
				this.m_extension = reader.readDouble();
				this.m_arrowS.readObject(reader);
				this.m_arrowE.readObject(reader);
			}
			// Rebuilds the dimension from the values just read.
			this.reset();
		}

		/// <summary>
		/// Lays this dimension out along another linear dimension's line. The work matrix is the
		/// transpose of the base's u/v frame at the origin, which maps points into that frame.
		/// transformDimPoint must fill work.m_control before upDateCenterDimLine projects those
		/// points. makeDimline builds the geometry in that frame, and transformDimens moves it back
		/// out.
		/// </summary>
		public void makingDimensPart(GbDimLinear pBaseDim)
		{
			GbDimension.GbDimWork gbDimWork = new GbDimension.GbDimWork();
			Ge3dMatrix ge3dMatrix = Ge3dMatrix.FromVector(ref Ge3dPoint.Zero, ref pBaseDim.ocs.u, ref pBaseDim.ocs.v);
			ge3dMatrix.transpose();
			gbDimWork.m_icsMatrix = ge3dMatrix;
			this.transformDimPoint(ref gbDimWork.m_control, ge3dMatrix);
			this.upDateDimWork(gbDimWork);
			this.upDateCenterDimLine(pBaseDim, gbDimWork);
			this.makeDimline(gbDimWork);
			this.transformDimens(gbDimWork);
		}

		/// <summary>
		/// Maps the control points into the local frame with the transposed u/v matrix, finds the
		/// dimension line ends there, and maps them back. Returns false when the two ends coincide
		/// within 1e-6, since no line can be built from them.
		/// </summary>
		public bool edgePoints(ref Ge3dPoint pt0, ref Ge3dPoint pt1)
		{
			Ge3dMatrix ge3dMatrix = Ge3dMatrix.FromVector(ref Ge3dPoint.Zero, ref this.ocs.u, ref this.ocs.v);
			Ge3dMatrix ge3dMatrix2 = ge3dMatrix.transposedCopy();
			Ge3dPoint[] array = new Ge3dPoint[this.control.Length];
			for (int i = 0; i < this.control.Length; i++)
			{
				Ge3dPoint ge3dPoint = this.control[i];
				array[i] = ge3dPoint;
				array[i].transformBy(ge3dMatrix2);
			}
			this.upDateCenterDimLine(array, ref pt0, ref pt1);
			pt0.transformBy(ge3dMatrix);
			pt1.transformBy(ge3dMatrix);
			return !pt0.Equals(ref pt1, 1E-06) != false;
		}

		/// <summary>
		/// Forwards to the base and both arrows and returns true whatever they report.
		/// </summary>
		internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
		{
			base.setSGLines(rc, buffer);
			this.m_arrowS.setSGLines(rc, buffer);
			this.m_arrowE.setSGLines(rc, buffer);
			return true;
		}

		/// <summary>
		/// Maps the object frame's u and v through the work matrix as directions and stores them as
		/// unit X and Y axes for the layout.
		/// </summary>
		protected override void upDateDimWork(GbDimension.GbDimWork work)
		{
			Ge3dPoint ge3dPoint = this.ocs.u;
			Ge3dPoint v = this.ocs.v;
			work.m_icsMatrix.applyToVector(ref ge3dPoint);
			work.m_icsMatrix.applyToVector(ref v);
			Ge3dPoint ge3dPoint2 = ge3dPoint.unitVector();
			work.m_vectorX = ge3dPoint2;
			Ge3dPoint ge3dPoint3 = v.unitVector();
			work.m_vectorY = ge3dPoint3;
		}

		/// <summary>
		/// checkLineAngle gives the measured pair's direction: 0 if the points coincide, 1
		/// vertical, 2 horizontal, 3 other. getXYArea gives which side of their box control[2] lies
		/// on: 1 above, 2 below, 4 right, 8 left, combined for corners. Example: (0,0), (10,0) and
		/// (5,3) give direction 2 and area 1. The X axis is then UnitX, so the dimension measures
		/// horizontally at y = 3.
		/// </summary>
		protected override void upDateDimPoints(GbDimension.GbDimWork work)
		{
			Ge3dPoint[] control = work.m_control;
			short num = this.checkLineAngle(control[0], control[1]);
			Ge3dPoint[] control2 = work.m_control;
			short xyArea = this.getXYArea(control2[0], control2[1], control2[2]);
			Ge3dPoint vectorX;
			switch (xyArea)
			{
			// Area 0: control[2] lies inside the box on both axes. The axes change only for a
			// vertical or horizontal pair; otherwise the values from upDateDimWork stay.
			case 0:
				if (num == 1)
				{
					work.m_vectorX = Ge3dPoint.UnitY;
					work.m_vectorY = Ge3dPoint.UnitX;
				}
				else if (num == 2)
				{
					work.m_vectorX = Ge3dPoint.UnitX;
					work.m_vectorY = Ge3dPoint.UnitY;
				}
				vectorX = work.m_vectorX;
				break;
			// Area 1 or 2 (only above or below): measure along X unless the measured points are
			// vertically aligned.
			case 1:
			case 2:
				if (num != 1)
				{
					work.m_vectorX = Ge3dPoint.UnitX;
					work.m_vectorY = Ge3dPoint.UnitY;
				}
				else
				{
					work.m_vectorX = Ge3dPoint.UnitY;
					work.m_vectorY = Ge3dPoint.UnitX;
				}
				vectorX = work.m_vectorX;
				break;
			// Area 4 or 8 (only right or left): measure along Y unless the measured points are
			// horizontally aligned.
			case 4:
			case 8:
				if (num != 2)
				{
					work.m_vectorX = Ge3dPoint.UnitY;
					work.m_vectorY = Ge3dPoint.UnitX;
				}
				else
				{
					work.m_vectorX = Ge3dPoint.UnitX;
					work.m_vectorY = Ge3dPoint.UnitY;
				}
				vectorX = work.m_vectorX;
				break;
			// Combined areas such as 6 (right and below) fall back on Module1.pt and Module1.ps
			// when the pair is neither vertical nor horizontal. In this case the dimension line
			// direction is Module1.ps rather than work.m_vectorX.
			default:
				if (num == 1)
				{
					work.m_vectorX = Ge3dPoint.UnitY;
					work.m_vectorY = Ge3dPoint.UnitX;
				}
				else if (num == 2)
				{
					work.m_vectorX = Ge3dPoint.UnitX;
					work.m_vectorY = Ge3dPoint.UnitY;
				}
				else if (Module1.pt == 1 || Module1.pt == 2)
				{
					work.m_vectorX = Ge3dPoint.UnitX;
					work.m_vectorY = Ge3dPoint.UnitY;
				}
				else if (Module1.pt == 4 || Module1.pt == 8)
				{
					work.m_vectorX = Ge3dPoint.UnitY;
					work.m_vectorY = Ge3dPoint.UnitX;
				}
				else if (Module1.pt == xyArea)
				{
					if (Module1.ps == Ge3dPoint.UnitX)
					{
						work.m_vectorX = Ge3dPoint.UnitX;
						work.m_vectorY = Ge3dPoint.UnitY;
					}
					else
					{
						work.m_vectorX = Ge3dPoint.UnitY;
						work.m_vectorY = Ge3dPoint.UnitX;
					}
				}
				vectorX = Module1.ps;
				break;
			}
			// When control[2] is below or left of the box, the Y axis is negated so it points
			// toward the side the dimension line is on.
			if (xyArea == 2 || xyArea == 8)
			{
				Ge3dPoint ge3dPoint = new Ge3dPoint(-1.0, -1.0, -1.0);
				Ge3dPoint ge3dPoint2 = work.m_vectorY * ge3dPoint;
				work.m_vectorY = ge3dPoint2;
			}
			// ge3dPoint3 is control[2] moved one unit along the chosen direction. The difference
			// tested next is zero only when that direction is a zero vector. In that case both
			// line points collapse onto control[2] and the method returns early.
			Ge3dPoint[] control3 = work.m_control;
			Ge3dPoint ge3dPoint3 = control3[2];
			ge3dPoint3.x = vectorX.x + ge3dPoint3.x;
			ge3dPoint3.y = vectorX.y + ge3dPoint3.y;
			ge3dPoint3.z = vectorX.z + ge3dPoint3.z;
			Ge3dPoint ge3dPoint4 = control3[2] - ge3dPoint3;
			ge3dPoint4.abs();
			if (ge3dPoint4.x < 1E-06 && ge3dPoint4.y < 1E-06 && ge3dPoint4.z < 1E-06)
			{
				Ge3dPoint ge3dPoint5 = work.m_control[2];
				if (work.m_points.Length != 2)
				{
					Array.Resize<Ge3dPoint>(ref work.m_points, 2);
				}
				work.m_points[0] = ge3dPoint5;
				work.m_points[1] = ge3dPoint5;
				work.m_center = this.control[2];
				this.setDimTextVector(work, work.m_center);
				return;
			}
			// Projects both measured points onto the line through control[2] along the chosen
			// direction. In the example above they become (0,3) and (10,3), with center (5,3).
			Ge3dLine ge3dLine = new Ge3dLine(ref work.m_control[2], ref ge3dPoint3);
			Ge3dPoint ge3dPoint6 = default(Ge3dPoint);
			ge3dLine.nearestPoint(ref work.m_control[0], ref ge3dPoint6);
			Ge3dPoint ge3dPoint7 = default(Ge3dPoint);
			ge3dLine.nearestPoint(ref work.m_control[1], ref ge3dPoint7);
			if (work.m_points.Length != 2)
			{
				Array.Resize<Ge3dPoint>(ref work.m_points, 2);
			}
			work.m_points[0] = ge3dPoint6;
			work.m_points[1] = ge3dPoint7;
			Ge3dPoint[] points = work.m_points;
			// If both projections land on the same spot, the raw measured points are used instead,
			// so the line still has length.
			if (points[0].Equals(ref points[1], 1E-06))
			{
				work.m_points[0] = work.m_control[0];
				work.m_points[1] = work.m_control[1];
			}
			Ge3dPoint[] points2 = work.m_points;
			ge3dLine.set(ref points2[0], ref points2[1]);
			Ge3dPoint ge3dPoint8 = ge3dLine.middlePoint;
			work.m_center = ge3dPoint8;
			// Builds the new object frame with v = Y axis, w = UnitZ and u = v × w, then maps it
			// to world with wcsMatrix.
			Ge3dMatrix ge3dMatrix = new Ge3dMatrix();
			Ge3dPoint ge3dPoint9 = work.m_vectorY;
			ge3dMatrix.v = ge3dPoint9;
			ge3dMatrix.w = Ge3dPoint.UnitZ;
			Ge3dPoint geNarrowFactor = Ge3dPoint.CrossProduct(ref ge3dMatrix.v, ref ge3dMatrix.w);
			ge3dMatrix.u = geNarrowFactor;
			this.ocs = ge3dMatrix * work.wcsMatrix;
			this.setDimTextVector(work, work.m_center);
		}

		/// <summary>
		/// Clearing both arrow curves first means arrowFlagCount reports zero until a layout
		/// routine rebuilds them.
		/// </summary>
		protected override void makeDimline(GbDimension.GbDimWork work)
		{
			bool flag = true;
			this.m_arrowS.arrow = null;
			this.m_arrowE.arrow = null;
			// Unless the text was edited by hand or a text polygon exists, the text is the
			// distance between the projected points: 10 for (0,3) and (10,3).
			if (!this.isTextEdit() && !work.hasTextPolygon())
			{
				Ge3dPoint[] points = work.m_points;
				Ge3dPoint ge3dPoint = points[0];
				this.setDimText(ge3dPoint.distance(ref points[1]));
			}
			bool flag2 = this.elementFigure(work);
			// Stores the line's center back into control[2] in world coordinates, so the next
			// rebuild starts from the adjusted position.
			this.control[2] = work.m_center;
			this.control[2].transformBy(work.wcsMatrix);
			if (flag2 != flag)
			{
				Debug.Assert(false);
				return;
			}
			// Each extension line is drawn unless its suppress flag is set or it is no longer than
			// offset. With offset 0.0625, a measured point 3 units from the line gets one.
			if ((this.suppressLine & DimLineSuppress.ExtLine0Suppress) == DimLineSuppress.Null && new Ge3dLine(ref work.m_control[0], ref work.m_points[0]).length() > this.offset)
			{
				this.extendSuppressPoints(work.m_control[0], work.m_points[0]);
			}
			if ((this.suppressLine & DimLineSuppress.ExtLine1Suppress) == DimLineSuppress.Null && new Ge3dLine(ref work.m_control[1], ref work.m_points[1]).length() > this.offset)
			{
				this.extendSuppressPoints(work.m_control[1], work.m_points[1]);
			}
		}

		/// <summary>
		/// Applies the same world matrix to both arrows after the base geometry, so arrows and
		/// lines end up in one frame.
		/// </summary>
		protected override void transformDimens(GbDimension.GbDimWork work)
		{
			base.transformDimens(work);
			this.m_arrowS.transformBy(work.wcsMatrix);
			this.m_arrowE.transformBy(work.wcsMatrix);
		}

		/// <summary>
		/// Moves the text to pt. In LineWithText mode it also slides control[2] along the ocs v
		/// direction to the spot nearest pt, so the dimension line follows the text. reset then
		/// rebuilds everything.
		/// </summary>
		protected override void movementPoint(Ge3dPoint pt)
		{
			this.m_text.textLocation = pt;
			if (this.movementMeans == DimMove.LineWithText)
			{
				Ge3dPoint control = this.control[2] + this.ocs.v;
				Ge3dLine ge3dLine = new Ge3dLine(ref this.control[2], ref control);
				Ge3dPoint ge3dPoint = default(Ge3dPoint);
				ge3dLine.nearestPoint(ref pt, ref ge3dPoint);
				this.control[2] = ge3dPoint;
			}
			this.reset();
		}

		/// <summary>
		/// Zero is returned only for an exact zero delta, with no tolerance. Otherwise the
		/// regulated atan2 angle is tested within 1e-6: near 0 or π gives 2, near π/2 or 3π/2 gives
		/// 1, anything else 3. Example: (0,0) to (0,5) gives atan2(5,0) = π/2, so 1.
		/// </summary>
		protected short checkLineAngle(Ge3dPoint pt0, Ge3dPoint pt1)
		{
			double num = pt1.x - pt0.x;
			double num2 = pt1.y - pt0.y;
			if (num == 0.0 && num2 == 0.0)
			{
				return 0;
			}
			double b = this.regulateAngle(Math.Atan2(num2, num));
			if (b < 1E-06 || Math.Abs(b - 3.141592653589793) < 1E-06)
			{
				return 2;
			}
			if (Math.Abs(b - 1.5707963267948966) < 1E-06 || Math.Abs(b - 4.71238898038469) < 1E-06)
			{
				return 1;
			}
			return 3;
		}

		/// <summary>
		/// Builds the box of pt0 and pt1 per component, then sets bits for pt2 lying outside it by
		/// more than 1e-6: 8 left, 4 right, 2 below, 1 above. Example: a box with x in [0,10] and y
		/// = 0, and pt2 = (12,-2), gives 4|2 = 6. Z is kept in the box but never tested.
		/// </summary>
		protected short getXYArea(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2)
		{
			short num = 0;
			Ge3dPoint ge3dPoint = pt0;
			Ge3dPoint ge3dPoint2 = pt1;
			double x = pt1.x;
			if (x < ge3dPoint.x)
			{
				ge3dPoint.x = x;
			}
			double y = pt1.y;
			if (y < ge3dPoint.y)
			{
				ge3dPoint.y = y;
			}
			double z = pt1.z;
			if (z < ge3dPoint.z)
			{
				ge3dPoint.z = z;
			}
			double x2 = pt0.x;
			if (x2 > ge3dPoint2.x)
			{
				ge3dPoint2.x = x2;
			}
			double y2 = pt0.y;
			if (y2 > ge3dPoint2.y)
			{
				ge3dPoint2.y = y2;
			}
			double z2 = pt0.z;
			if (z2 > ge3dPoint2.z)
			{
				ge3dPoint2.z = z2;
			}
			double x3 = pt2.x;
			if (Math.Abs(x3 - ge3dPoint.x) > 1E-06 && x3 < ge3dPoint.x)
			{
				num |= 8;
			}
			if (Math.Abs(x3 - ge3dPoint2.x) > 1E-06 && x3 > ge3dPoint2.x)
			{
				num |= 4;
			}
			double y3 = pt2.y;
			if (Math.Abs(y3 - ge3dPoint.y) > 1E-06 && y3 < ge3dPoint.y)
			{
				num |= 2;
			}
			if (Math.Abs(y3 - ge3dPoint2.y) > 1E-06 && y3 > ge3dPoint2.y)
			{
				num |= 1;
			}
			return num;
		}

		/// <summary>
		/// In LineWithText mode, keeps the text on the dimension line segment. A center whose line
		/// parameter is inside (0,1) is projected onto the line. One before the start snaps to the
		/// first end and one past the end snaps to the second. A parameter of exactly 0 or 1 leaves
		/// the location unchanged.
		/// </summary>
		protected override void postTextLocationEx(TextAlign align, Ge3dPoint location, Ge3dPoint center)
		{
			if (this.movementMeans == DimMove.LineWithText)
			{
				Ge3dPoint ge3dPoint = default(Ge3dPoint);
				Ge3dPoint ge3dPoint2 = default(Ge3dPoint);
				if (this.edgePoints(ref ge3dPoint, ref ge3dPoint2))
				{
					Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint, ref ge3dPoint2);
					double num = ge3dLine.parameterAt(ref center);
					if (num > 0.0 && num < 1.0)
					{
						Ge3dPoint ge3dPoint3 = default(Ge3dPoint);
						ge3dLine.nearestPoint(ref center, ref ge3dPoint3);
						this.m_text.textLocation = ge3dPoint3;
						return;
					}
					if (num < 0.0)
					{
						this.m_text.textLocation = ge3dPoint;
						return;
					}
					if (num > 1.0)
					{
						this.m_text.textLocation = ge3dPoint2;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Counts the arrow curves built in the last layout, from 0 to 2.
		/// </summary>
		protected override short arrowFlagCount()
		{
			short num = 0;
			if (this.m_arrowS.arrow != null)
			{
				num += 1;
			}
			if (this.m_arrowE.arrow != null)
			{
				num += 1;
			}
			return num;
		}

		/// <summary>
		/// Lays out lines and arrows. The text-moved variant is used when isTextMove is true,
		/// otherwise the normal layout. It returns true on every path.
		/// </summary>
		private bool elementFigure(GbDimension.GbDimWork work)
		{
			this.m_arrowS.arrowLenEx(this.m_arrowSize, 0);
			this.m_arrowE.arrowLenEx(this.m_arrowSize, 0);
			if (this.isTextMove())
			{
				this.elementFigureEx(work);
			}
			else
			{
				this.elementFigureNormal(work);
			}
			return true;
		}

		/// <summary>
		/// Without text extents, draws the line shortened at both ends by the arrow lengths, with
		/// arrows pointing inward when they fit and outside arrows when they do not. With text, the
		/// text width is the distance from extent point 0 to extent point 3. The text box is
		/// centred on the line, and the fit code from feasibleArrowLength picks the supress*
		/// routine.
		/// </summary>
		private void elementFigureNormal(GbDimension.GbDimWork work)
		{
			Ge3dPoint[] array = null;
			List<Ge3dPoint> list = null;
			array = this.m_text.extentPoints();
			if (array == null)
			{
				double num = this.m_arrowSize;
				double num2 = this.m_arrowS.arrowLenEx(num, 0);
				double num3 = this.m_arrowSize;
				double num4 = this.m_arrowE.arrowLenEx(num3, 0);
				Ge3dPoint[] points = work.m_points;
				this.createDimension(points[0], points[1], 3, num2, num4);
				Ge3dPoint[] points2 = work.m_points;
				if (this.isDelineated(points2[0], points2[1]))
				{
					Ge3dPoint[] points3 = work.m_points;
					this.m_arrowS.makingArrow(ref points3[0], ref points3[1], this.m_arrowSize);
					Ge3dPoint[] points4 = work.m_points;
					this.m_arrowE.makingArrow(ref points4[1], ref points4[0], this.m_arrowSize);
					return;
				}
				this.supressArrow(work);
				return;
			}
			else
			{
				double num5 = array[0].distance(ref array[3]);
				// The absolute gap is added only when the gap is negative or below 1e-6; a
				// positive gap of that size adds almost nothing.
				if (this.m_text.gap < 1E-06)
				{
					double value = this.m_text.gap;
					double v;
					double num6;
					if (value < 0.0)
					{
						num6 = -value;
						v = num6;
					}
					else
					{
						v = value;
					}
					num5 += v;
				}
				this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, true);
				short num7 = this.feasibleArrowLength(work.m_points, list);
				// When a text polygon exists, its points replace the extents for the crossing
				// points and the text width; the fit code is still the one computed from the
				// extents.
				Ge3dPolyline textPolygon = work.textPolygon;
				if (textPolygon != null)
				{
					array = textPolygon.points;
					this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, true);
					num5 = array[0].distance(ref array[3]);
				}
				short num8 = num7;
				switch (num8)
				{
				case 0:
					this.supressArrow(work, num5);
					return;
				case 1:
					this.supressFitMean(work, list, num5);
					return;
				case 2:
					this.supressFitNone(work, num5);
					return;
				case 3:
					this.supressOutsideFit(work, list, num5);
					return;
				case 4:
					this.supressOutsideFit(work, list);
					return;
				default:
					Debug.Assert(false);
					return;
				}
			}
		}

		/// <summary>
		/// Layout used when the text has been moved. In LineWithText mode the text box is pulled
		/// onto the line and the fit code is mapped as below. Otherwise the crossings are taken
		/// where the text already sits. Four crossings mean the text still straddles the line;
		/// anything else means it is off the line, possibly with a leader.
		/// </summary>
		private void elementFigureEx(GbDimension.GbDimWork work)
		{
			double num = this.m_arrowSize;
			double arrowLength = this.m_arrowS.arrowLenEx(num, 0);
			double num2 = this.m_arrowSize;
			double arrowLength2 = this.m_arrowE.arrowLenEx(num2, 0);
			List<Ge3dPoint> list = null;
			Ge3dPoint[] array = null;
			array = this.m_text.extentPoints();
			if (array == null)
			{
				Ge3dPoint[] points = work.m_points;
				this.createDimension(points[0], points[1], 3, arrowLength, arrowLength2);
				Ge3dPoint[] points2 = work.m_points;
				if (this.isDelineated(points2[0], points2[1]))
				{
					Ge3dPoint[] points3 = work.m_points;
					this.m_arrowS.makingArrow(ref points3[0], ref points3[1], this.m_arrowSize);
					Ge3dPoint[] points4 = work.m_points;
					this.m_arrowE.makingArrow(ref points4[1], ref points4[0], this.m_arrowSize);
					return;
				}
				this.supressArrow(work);
				return;
			}
			else
			{
				double num3 = array[0].distance(ref array[3]);
				if (this.m_text.gap < 1E-06)
				{
					double value = this.m_text.gap;
					double v;
					double num4;
					if (value < 0.0)
					{
						num4 = -value;
						v = num4;
					}
					else
					{
						v = value;
					}
					num3 += v;
				}
				if (this.movementMeans == DimMove.LineWithText)
				{
					this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, true);
				}
				else
				{
					this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, false);
				}
				if (this.movementMeans == DimMove.LineWithText)
				{
					short num5 = this.feasibleArrowLength(work.m_points, list);
					Ge3dPolyline textPolygon = work.textPolygon;
					if (textPolygon != null)
					{
						array = textPolygon.points;
						this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, true);
						num3 = array[0].distance(ref array[3]);
					}
					short num6 = num5;
					switch (num6)
					{
					// Code 0 (line too short, text not crossing twice): an inner text location
					// keeps outside arrows with any forced inner line, otherwise a leader and
					// outside arrows are drawn.
					case 0:
						if (this.IsInsideFit(work))
						{
							this.supressFitNone(work, list);
							return;
						}
						this.supressArrow(work, num3);
						return;
					case 1:
					case 3:
						this.supressFitNone(work, list);
						return;
					// Code 2 (arrows fit, text not crossing the line twice): inner text splits the
					// line around it; outer text gets a leader with inward arrows.
					case 2:
						if (this.IsInsideFit(work))
						{
							this.supressOutsideFit(work, list);
							return;
						}
						this.supressFitArrow(work, num3);
						return;
					case 4:
						this.supressOutsideFit(work, list);
						return;
					default:
						Debug.Assert(false);
						return;
					}
				}
				else if (list.Count == 4)
				{
					short num7 = this.feasibleArrowLength(work.m_points, list);
					Ge3dPolyline textPolygon2 = work.textPolygon;
					if (textPolygon2 != null)
					{
						array = textPolygon2.points;
						this.upDatePointLocationInDimLine(work.m_points, ref array, ref list, false);
						array[0].distance(ref array[3]);
					}
					short num8 = num7;
					switch (num8)
					{
					case 1:
					case 3:
						if ((this.style & DimStyle.ForceLineInside) != 0)
						{
							Ge3dPoint[] points5 = work.m_points;
							this.createDimension(points5[0], points5[1], 3, arrowLength, arrowLength2);
						}
						this.supressArrow(work);
						return;
					case 4:
						this.supressOutsideFit(work, list);
						return;
					default:
						Debug.Assert(false);
						return;
					}
				}
				else
				{
					// The leader runs from the line center to the text location. With non-centred
					// vertical alignment, the text is bottom-aligned and a landing one text width
					// long is added along the X axis (or the text's horizontal axis), reversed for
					// right-aligned text.
					if (this.movementMeans == DimMove.MoveTextAddLeader)
					{
						Ge3dPoint textLocation = this.m_text.textLocation;
						Ge3dLine ge3dLine = new Ge3dLine(ref work.m_center, ref textLocation);
						this.switchFitNone(work, ge3dLine);
						Ge3dPoint[] array2 = new Ge3dPoint[3];
						array2[0] = work.m_center;
						array2[1] = textLocation;
						if (this.alignV != DimAlignV.VertCentered)
						{
							this.m_text.align = (this.m_text.align & ~(TextAlign.Middle | TextAlign.Bottom)) | TextAlign.Bottom;
							Ge3dPoint ge3dPoint = work.m_vectorX;
							if (this.textInclination != 0)
							{
								ge3dPoint = this.horizontalMatrix.u;
								work.m_icsMatrix.applyToVector(ref ge3dPoint);
							}
							if ((this.m_text.align & TextAlign.Right) != 0)
							{
								ge3dPoint *= -1.0;
							}
							Ge3dPoint ge3dPoint2 = textLocation + ge3dPoint;
							Ge3dLine ge3dLine2 = new Ge3dLine(ref textLocation, ref ge3dPoint2);
							ge3dLine2.setLength(num3);
							Ge3dPoint endPoint = ge3dLine2.endPoint;
							array2[2] = endPoint;
						}
						else
						{
							Ge3dPoint ge3dPoint3 = work.m_vectorX;
							if (this.textInclination != 0)
							{
								ge3dPoint3 = this.horizontalMatrix.u;
							}
							work.m_icsMatrix.applyToVector(ref ge3dPoint3);
							if ((this.m_text.align & TextAlign.Right) != 0)
							{
								ge3dPoint3 *= -1.0;
							}
							if (this.m_text.gap < 0.0)
							{
								this.m_isGapPile = true;
							}
							Ge3dPoint ge3dPoint4 = textLocation + ge3dPoint3;
							Ge3dLine ge3dLine3 = new Ge3dLine(ref textLocation, ref ge3dPoint4);
							double value2 = this.m_text.gap;
							double b;
							double num9;
							if (value2 < 0.0)
							{
								num9 = -value2;
								b = num9;
							}
							else
							{
								b = value2;
							}
							ge3dLine3.setLength(-(b * 2.0));
							Ge3dPoint endPoint2 = ge3dLine3.endPoint;
							array2[1] = endPoint2;
							array2[2] = textLocation;
							this.m_text.textLocation = textLocation;
						}
						Ge3dPolyline entity = new Ge3dPolyline(array2);
						this.insertObject(entity);
					}
					Ge3dPoint[] points6 = work.m_points;
					if (this.isDelineated(points6[0], points6[1]))
					{
						Ge3dPoint[] points7 = work.m_points;
						this.createDimension(points7[0], points7[1], 3, arrowLength, arrowLength2);
						Ge3dPoint[] points8 = work.m_points;
						this.m_arrowS.makingArrow(ref points8[0], ref points8[1], this.m_arrowSize);
						Ge3dPoint[] points9 = work.m_points;
						this.m_arrowE.makingArrow(ref points9[1], ref points9[0], this.m_arrowSize);
						return;
					}
					if ((this.style & DimStyle.ForceLineInside) != 0)
					{
						Ge3dPoint[] points10 = work.m_points;
						this.createDimension(points10[0], points10[1], 3, arrowLength, arrowLength2);
					}
					this.supressArrow(work);
					return;
				}
			}
		}

		/// <summary>
		/// Writes into points the points along linePoints where the text polygon crosses the line.
		/// The list starts with the line start, has one entry per crossing, and ends with the line
		/// end. With isLeader, the polygon is first shifted so its center lies on the line. For a
		/// box fully crossed this gives four points: start, entry, exit, end.
		/// </summary>
		private void upDatePointLocationInDimLine(Ge3dPoint[] linePoints, ref Ge3dPoint[] textRange, ref List<Ge3dPoint> points, bool isLeader)
		{
			Ge3dLine ge3dLine = new Ge3dLine(ref linePoints[0], ref linePoints[1]);
			if (isLeader)
			{
				Ge3dPolyline entity = new Ge3dPolyline(textRange);
				Ge3dPoint ge3dPoint = default(Ge3dPoint);
				Ge3dPoint centerPoint = entity.centerPoint();
				ge3dLine.nearestPoint(ref centerPoint, ref ge3dPoint);
				Ge3dPoint ge3dPoint2 = ge3dPoint - entity.centerPoint();
				for (int i = 0; i < textRange.Length; i++)
				{
					textRange[i].translateBy(ref ge3dPoint2);
				}
			}
			Ge3dPoint item = linePoints[0];
			points = new List<Ge3dPoint>(textRange.Length);
			List<Ge3dPoint> list = points;
			list.Add(item);
			int count = 0;
			for (int j = 0; j < textRange.Length; j++)
			{
				Ge3dPoint ge3dPoint3 = default(Ge3dPoint);
				Ge3dLine ge3dLine2;
				if (j == textRange.Length - 1)
				{
					ge3dLine2 = new Ge3dLine(ref textRange[j], ref textRange[0]);
				}
				else
				{
					ge3dLine2 = new Ge3dLine(ref textRange[j], ref textRange[j + 1]);
				}
				// A crossing counts only if it lies within both the edge and the line, parameters
				// 0 to 1. It is skipped if it matches the last added point within 1e-6 on every
				// axis, which drops a corner shared by two edges.
				if (!ge3dLine.intersectWith(ge3dLine2, ref ge3dPoint3))
				{
					continue;
				}
				double num = ge3dLine2.parameterAt(ref ge3dPoint3);
				double num2 = ge3dLine.parameterAt(ref ge3dPoint3);
				if (num < 0.0 || num > 1.0 || num2 < 0.0 || num2 > 1.0)
				{
					continue;
				}
				Ge3dPoint ge3dPoint4 = points[count] - ge3dPoint3;
				ge3dPoint4.abs();
				if (ge3dPoint4.x >= 1E-06 || ge3dPoint4.y >= 1E-06 || ge3dPoint4.z >= 1E-06)
				{
					points.Add(ge3dPoint3);
					count++;
				}
			}
			Ge3dPoint item2 = linePoints[1];
			points.Add(item2);
			// Crossings come in polygon edge order, so when the first is farther from the start
			// than the second, the two are swapped to run along the line.
			if (points.Count > 3)
			{
				Ge3dPoint ge3dPoint5 = points[1];
				Ge3dPoint ge3dPoint6 = points[0];
				Ge3dPoint ge3dPoint7 = points[2];
				Ge3dPoint ge3dPoint8 = points[0];
				if (ge3dPoint6.distance(ref ge3dPoint5) > ge3dPoint8.distance(ref ge3dPoint7))
				{
					Ge3dPoint ge3dPoint9 = points[1];
					Ge3dPoint value = points[2];
					points[1] = value;
					points[2] = ge3dPoint9;
				}
			}
		}

		/// <summary>
		/// Fit code for four crossings: 1 if the whole line cannot hold the arrows, 3 if either
		/// piece between an end and the text is no longer than arrowSize for a fit-influencing
		/// arrow, 4 otherwise. Example: ends 0 and 10 with text cut at 4 and 6 give pieces of 4, so
		/// 4. With other counts the result is 2 if the arrows fit, 0 if not.
		/// </summary>
		private short feasibleArrowLength(Ge3dPoint[] linePoints, List<Ge3dPoint> pick)
		{
			if (pick.Count == 4)
			{
				if (!this.isDelineated(linePoints[0], linePoints[1]))
				{
					return 1;
				}
				Ge3dPoint item = pick[1];
				Ge3dPoint item2 = pick[0];
				Ge3dLine ge3dLine = new Ge3dLine(ref item2, ref item);
				if (this.m_arrowS.doesStyleInfluenceFit())
				{
					double num = this.m_arrowSize;
					if (ge3dLine.length() <= num)
					{
						return 3;
					}
				}
				Ge3dPoint item3 = pick[3];
				Ge3dPoint item4 = pick[2];
				ge3dLine.set(ref item4, ref item3);
				if (this.m_arrowE.doesStyleInfluenceFit())
				{
					double num = this.m_arrowSize;
					if (ge3dLine.length() <= num)
					{
						return 3;
					}
				}
				return 4;
			}
			short result;
			if (!this.isDelineated(linePoints[0], linePoints[1]))
			{
				result = 0;
			}
			else
			{
				result = 2;
			}
			return result;
		}

		/// <summary>
		/// True when the line is strictly longer than the combined arrowSize of each arrow whose
		/// style influences fit. Arrows without such influence add 0.
		/// </summary>
		private bool isDelineated(Ge3dPoint startPoint, Ge3dPoint endPoint)
		{
			Ge3dLine ge3dLine = new Ge3dLine(ref startPoint, ref endPoint);
			double num;
			if (this.m_arrowS.doesStyleInfluenceFit())
			{
				num = this.m_arrowSize;
			}
			else
			{
				num = 0.0;
			}
			double other;
			if (this.m_arrowE.doesStyleInfluenceFit())
			{
				other = this.m_arrowSize;
			}
			else
			{
				other = 0.0;
			}
			return ge3dLine.length() > other + num != false;
		}

		/// <summary>
		/// Inserts one dimension line segment. extend 0 leaves it as is, 1 passes -ext to
		/// extendLine at the start side, 2 passes -retdot at the end side, 3 does both. Any other
		/// value asserts and inserts the unchanged segment.
		/// </summary>
		private void createDimension(Ge3dPoint startPoint, Ge3dPoint endPoint, short extend, double ext, double retdot)
		{
			Ge3dPoint startPoint2 = startPoint;
			Ge3dPoint endPoint2 = endPoint;
			switch (extend)
			{
			case 0:
				break;
			case 1:
				this.extendLine(ref endPoint2, ref startPoint2, 0.0 - ext);
				break;
			case 2:
				this.extendLine(ref startPoint2, ref endPoint2, 0.0 - retdot);
				break;
			case 3:
				this.extendLine(ref endPoint2, ref startPoint2, 0.0 - ext);
				this.extendLine(ref startPoint2, ref endPoint2, 0.0 - retdot);
				break;
			default:
				Debug.Assert(false);
				break;
			}
			Ge3dLine entity = new Ge3dLine(ref startPoint2, ref endPoint2);
			this.insertObject(entity);
		}

		/// <summary>
		/// True only when the text location's parameter along the dimension line is strictly
		/// between 0 and 1.
		/// </summary>
		private bool IsInsideFit(GbDimension.GbDimWork work)
		{
			Ge3dPoint location = this.m_text.textLocation;
			Ge3dPoint[] points = work.m_points;
			double num = new Ge3dLine(ref points[0], ref points[1]).parameterAt(ref location);
			return num > 0.0 && num < 1.0 != false;
		}

		/// <summary>
		/// Returns the leader segment toward the text and may move or realign the text. Work with a
		/// text polygon goes to switchFitNonePolygon. With moved text, the leader starts at the far
		/// end and runs past the end nearer the text by that distance, at least arrowSize. Example:
		/// ends (0,0), (10,0) and text at (12,0) give a line to (12,0), starting at 10 plus the end
		/// arrow length when isAfter is set.
		/// </summary>
		private Ge3dLine switchFitNone(GbDimension.GbDimWork work, bool isAfter)
		{
			if (work.hasTextPolygon())
			{
				return this.switchFitNonePolygon(work, isAfter);
			}
			Ge3dPoint[] points = work.m_points;
			Ge3dLine ge3dLine = new Ge3dLine(ref points[0], ref points[1]);
			if (this.isTextMove())
			{
				Ge3dPoint textLocation = this.m_text.textLocation;
				double num = work.m_points[0].distance(ref textLocation);
				double value = work.m_points[1].distance(ref textLocation);
				double arrowLength;
				double num3;
				if (num > value)
				{
					double num4 = this.m_arrowSize;
					arrowLength = this.m_arrowE.arrowLenEx(num4, 0);
					double num5 = this.m_arrowSize;
					if (value < num5)
					{
						num3 = num5;
					}
					else
					{
						num3 = value;
					}
				}
				else
				{
					Ge3dPoint[] points2 = work.m_points;
					ge3dLine.set(ref points2[1], ref points2[0]);
					double num6 = this.m_arrowSize;
					arrowLength = this.m_arrowS.arrowLenEx(num6, 0);
					double num7 = this.m_arrowSize;
					if (num < num7)
					{
						num3 = num7;
					}
					else
					{
						num3 = num;
					}
				}
				Ge3dPoint endPoint = ge3dLine.startPoint;
				if (isAfter)
				{
					Ge3dLine ge3dLine2 = (Ge3dLine)ge3dLine.Clone();
					ge3dLine2.setLength(ge3dLine.length() + arrowLength);
					endPoint = ge3dLine2.endPoint;
				}
				Ge3dLine ge3dLine3 = (Ge3dLine)ge3dLine.Clone();
				ge3dLine3.setLength(ge3dLine.length() + num3);
				Ge3dPoint endPoint5 = ge3dLine3.endPoint;
				ge3dLine.set(ref endPoint, ref endPoint5);
				Ge3dPoint endPoint6 = ge3dLine3.endPoint;
				this.m_text.textLocation = endPoint6;
			}
			else if (this.fitMeans == DimFit.OutsideFit)
			{
				TextAlign align;
				if (this.textInclination != 0)
				{
					align = this.getDimTextAlign(work) | TextAlign.Horizontal;
				}
				else
				{
					align = (this.getDimTextAlign(work) & ~(TextAlign.Center | TextAlign.Right)) | TextAlign.Center;
				}
				this.m_text.align = align;
				Ge3dPoint middlePoint = ge3dLine.middlePoint;
				this.m_text.textLocation = middlePoint;
			}
			else if (this.fitMeans == DimFit.None)
			{
				Ge3dPoint middlePoint2 = ge3dLine.middlePoint;
				this.m_text.textLocation = middlePoint2;
			}
			else
			{
				Ge3dPoint endPoint7 = ge3dLine.endPoint;
				if (isAfter)
				{
					Ge3dLine ge3dLine4 = (Ge3dLine)ge3dLine.Clone();
					double num8 = this.m_arrowSize;
					ge3dLine4.setLength(this.m_arrowE.arrowLenEx(num8, 0) + ge3dLine.length());
					endPoint7 = ge3dLine4.endPoint;
				}
				Ge3dLine ge3dLine5 = (Ge3dLine)ge3dLine.Clone();
				double num9;
				if (isAfter)
				{
					num9 = this.m_arrowSize * 2.0;
				}
				else
				{
					num9 = this.m_arrowSize;
				}
				ge3dLine5.setLength(ge3dLine.length() + num9);
				Ge3dPoint endPoint8 = ge3dLine5.endPoint;
				ge3dLine.set(ref endPoint7, ref endPoint8);
				Ge3dPoint endPoint9 = ge3dLine5.endPoint;
				this.m_text.textLocation = endPoint9;
			}
			return ge3dLine;
		}

		/// <summary>
		/// Picks a text anchor from the polygon. For inclined, middle-aligned text it is where the
		/// line crosses a line from the polygon's balance point along the text direction. Otherwise
		/// it is chosen from the projections of the polygon's start and end points. The later
		/// in-range tests override the outside ones.
		/// </summary>
		private Ge3dLine switchFitNonePolygon(GbDimension.GbDimWork work, bool isAfter)
		{
			Ge3dPoint[] points = work.m_points;
			Ge3dLine ge3dLine = new Ge3dLine(ref points[0], ref points[1]);
			Ge3dPoint textLocation = this.m_text.textLocation;
			double ext = 0.0;
			if (this.textInclination != 0 && (this.m_text.align & TextAlign.Middle) != 0)
			{
				Ge3dPoint ge3dPoint = work.textPolygon.balancePoint(ref ext);
				Ge3dPoint value = this.m_text.position.u * this.m_text.width;
				Ge3dPoint ge3dPoint2 = ge3dPoint + value;
				Ge3dLine ge3dLine2 = new Ge3dLine(ref ge3dPoint, ref ge3dPoint2);
				Ge3dPoint ge3dPoint3 = default(Ge3dPoint);
				if (ge3dLine.intersectWith(ge3dLine2, ref ge3dPoint3))
				{
					textLocation = ge3dPoint3;
				}
			}
			else
			{
				Ge3dPoint startPoint = work.textPolygon.startPoint;
				Ge3dPoint ge3dPoint4 = work.textPolygon.endPoint;
				Ge3dPoint ge3dPoint5 = default(Ge3dPoint);
				ge3dLine.nearestPoint(ref startPoint, ref ge3dPoint5);
				Ge3dPoint ge3dPoint6 = default(Ge3dPoint);
				ge3dLine.nearestPoint(ref ge3dPoint4, ref ge3dPoint6);
				double num = ge3dLine.parameterAt(ref ge3dPoint5);
				double num2 = ge3dLine.parameterAt(ref ge3dPoint6);
				if (num < 0.0 && num2 < 0.0)
				{
					if (num < num2)
					{
						textLocation = ge3dPoint5;
					}
					else
					{
						textLocation = ge3dPoint6;
					}
				}
				if (num > 1.0 && num2 > 1.0)
				{
					if (num < num2)
					{
						textLocation = ge3dPoint5;
					}
					else
					{
						textLocation = ge3dPoint6;
					}
				}
				if (num > 0.0 && num < 1.0)
				{
					textLocation = ge3dPoint5;
				}
				if (num2 > 0.0 && num2 < 1.0)
				{
					textLocation = ge3dPoint6;
				}
			}
			Ge3dPoint ge3dPoint7 = default(Ge3dPoint);
			ge3dLine.nearestPoint(ref textLocation, ref ge3dPoint7);
			double num3 = ge3dLine.parameterAt(ref ge3dPoint7);
			// If the anchor's projection falls inside the segment, the returned line joins
			// points[0] to that projection, with its direction depending on which end lies farther
			// from it.
			if (num3 > 0.0 && num3 < 1.0)
			{
				double num4 = work.m_points[0].distance(ref ge3dPoint7);
				double num5 = work.m_points[1].distance(ref ge3dPoint7);
				Ge3dPoint startPoint2 = ge3dLine.startPoint;
				if (num4 > num5)
				{
					ge3dLine.set(ref startPoint2, ref ge3dPoint7);
				}
				else
				{
					ge3dLine.set(ref ge3dPoint7, ref startPoint2);
				}
			}
			else
			{
				double num6 = work.m_points[0].distance(ref textLocation);
				double num7 = work.m_points[1].distance(ref textLocation);
				double value2;
				double arrowLength;
				if (num6 > num7)
				{
					double num9 = this.m_arrowSize;
					arrowLength = this.m_arrowE.arrowLenEx(num9, 0);
					if (num7 < 1E-06)
					{
						value2 = this.m_arrowSize;
					}
					else
					{
						value2 = num7;
					}
				}
				else
				{
					Ge3dPoint[] points2 = work.m_points;
					ge3dLine.set(ref points2[1], ref points2[0]);
					double num11 = this.m_arrowSize;
					arrowLength = this.m_arrowS.arrowLenEx(num11, 0);
					if (num6 < 1E-06)
					{
						value2 = this.m_arrowSize;
					}
					else
					{
						value2 = num6;
					}
				}
				Ge3dPoint endPoint = ge3dLine.startPoint;
				if (isAfter)
				{
					Ge3dLine ge3dLine3 = (Ge3dLine)ge3dLine.Clone();
					ge3dLine3.setLength(ge3dLine.length() + arrowLength);
					endPoint = ge3dLine3.endPoint;
				}
				Ge3dLine ge3dLine4 = (Ge3dLine)ge3dLine.Clone();
				ge3dLine4.setLength(ge3dLine.length() + value2);
				Ge3dPoint endPoint2 = ge3dLine4.endPoint;
				ge3dLine.set(ref endPoint, ref endPoint2);
			}
			return ge3dLine;
		}

		/// <summary>
		/// Maps the base dimension's control points into the work frame and asks the base for its
		/// dimension line ends. When the base is Linear, its text axes become this layout's X and
		/// Y. This dimension's measured points are projected onto the base's line, with raw points
		/// used if they coincide, and the center is their midpoint.
		/// </summary>
		private void upDateCenterDimLine(GbDimLinear drRintDim, GbDimension.GbDimWork work)
		{
			Ge3dPoint[] array = new Ge3dPoint[drRintDim.control.Length];
			for (int i = 0; i < drRintDim.control.Length; i++)
			{
				Ge3dPoint ge3dPoint = drRintDim.control[i];
				ge3dPoint.transformBy(work.m_icsMatrix);
				array[i] = ge3dPoint;
			}
			Ge3dPoint ge3dPoint2 = default(Ge3dPoint);
			Ge3dPoint value = default(Ge3dPoint);
			drRintDim.upDateCenterDimLine(array, ref ge3dPoint2, ref value);
			if (drRintDim.dimType == DimType.Linear)
			{
				Ge3dMatrix ge3dMatrix = drRintDim.m_text.position;
				ge3dMatrix = ge3dMatrix * work.m_icsMatrix;
				work.m_vectorX = ge3dMatrix.u;
				work.m_vectorY = ge3dMatrix.v;
			}
			Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint2, ref value);
			Ge3dPoint ge3dPoint3 = default(Ge3dPoint);
			Ge3dPoint value2 = default(Ge3dPoint);
			ge3dLine.nearestPoint(ref work.m_control[0], ref ge3dPoint3);
			ge3dLine.nearestPoint(ref work.m_control[1], ref value2);
			if (work.m_points.Length != 2)
			{
				Array.Resize<Ge3dPoint>(ref work.m_points, 2);
			}
			Ge3dPoint ge3dPoint5 = new Ge3dPoint(ge3dPoint3.x, ge3dPoint3.y, ge3dPoint3.z);
			work.m_points[0] = ge3dPoint5;
			Ge3dPoint ge3dPoint6 = new Ge3dPoint(value2.x, value2.y, value2.z);
			work.m_points[1] = ge3dPoint6;
			if (ge3dPoint3.Equals(ref value2, 1E-06))
			{
				work.m_points[0] = work.m_control[0];
				work.m_points[1] = work.m_control[1];
			}
			Ge3dPoint[] points = work.m_points;
			Ge3dPoint ge3dPoint7 = new Ge3dLine(ref points[0], ref points[1]).middlePoint;
			work.m_center = ge3dPoint7;
			this.setDimTextVector(work, work.m_center);
		}

		/// <summary>
		/// For Aligned, num is the signed distance of control[2] from the line through control[0]
		/// and control[1], along the normal (-dy, dx)/length. Both ends are then shifted along the
		/// left normal of that direction by the unsigned distance, negated when control[2] is on
		/// the negative side. Example: (0,0), (10,0), (5,-2) give num = -2, so the ends become
		/// (0,-2) and (10,-2).
		/// </summary>
		private void upDateCenterDimLine(Ge3dPoint[] control, ref Ge3dPoint linePt0, ref Ge3dPoint linePt1)
		{
			double num = 0.0;
			double num3 = 0.0;
			short num4 = 0;
			double value;
			double num5;
			if (this.dimType == DimType.Aligned)
			{
				double x = control[1].x;
				double x2 = control[0].x;
				double num6 = x - x2;
				double y = control[1].y;
				double y2 = control[0].y;
				double num7 = y - y2;
				double num8 = 1.0 / Math.Sqrt(num7 * num7 + num6 * num6);
				Ge3dPoint ge3dPoint = default(Ge3dPoint);
				ge3dPoint.x = -(num8 * num7);
				ge3dPoint.y = num8 * num6;
				double num9 = x2 * num8 * y - x * num8 * y2;
				ge3dPoint.z = num9;
				num = control[2].y * ge3dPoint.y + control[2].x * ge3dPoint.x + num9;
				if (num < 0.0)
				{
					value = -num;
					num5 = value;
				}
				else
				{
					num5 = num;
				}
				if (num5 < 1E-06)
				{
					num4 = -1;
				}
				else if (num > 0.0)
				{
					num4 = 1;
				}
				num3 = new Ge3dLine(ref control[0], ref control[1]).distance(ref control[2]);
				linePt0 = control[0];
				linePt1 = control[1];
				if (num4 == 0 && (num3 <= -1E-06 || num3 >= 1E-06))
				{
					num3 *= -1;
				}
				Ge3dPoint right = linePt1 - linePt0;
				Ge3dPoint ge3dPoint2 = right.unitVector();
				double x3 = ge3dPoint2.x;
				ge3dPoint2.x = -ge3dPoint2.y;
				ge3dPoint2.y = x3;
				ge3dPoint2.z = 0.0;
				Ge3dPoint right2 = ge3dPoint2 * num3;
				Ge3dPoint left = linePt0 + right2;
				linePt0 = left;
				Ge3dPoint right3 = ge3dPoint2 * num3;
				Ge3dPoint left2 = linePt1 + right3;
				linePt1 = left2;
				return;
			}
			// For other types the line direction has angle 0, or π/2 when control[2] is only right
			// or left of the box. poler is given a copy of control[2] with that angle and 10.0,
			// the line from its result to control[2] is built, and the measured points are
			// projected onto it.
			short xyArea = this.getXYArea(control[0], control[1], control[2]);
			GeAngle geAngle = default(GeAngle);
			if (xyArea == 4 || xyArea == 8)
			{
				geAngle.SetRadians(1.5707963267948966);
			}
			Ge3dPoint pt = control[2];
			this.poler(ref pt, geAngle, 10.0);
			Ge3dLine ge3dLine = new Ge3dLine(ref pt, ref control[2]);
			ge3dLine.nearestPoint(ref control[0], ref linePt0);
			ge3dLine.nearestPoint(ref control[1], ref linePt1);
		}

		/// <summary>
		/// Draws a leader past an end with room for the arrow, then the suppression line or
		/// polyline for the text. The full inner line is added only when ForceLineInside is set,
		/// and finally outside arrows.
		/// </summary>
		private void supressArrow(GbDimension.GbDimWork work, double ext)
		{
			Ge3dLine supresspline = this.switchFitNone(work, true);
			this.addSupressObject(work, supresspline, ext);
			if ((this.style & DimStyle.ForceLineInside) != 0)
			{
				Ge3dPoint[] points = work.m_points;
				this.createDimension(points[0], points[1], 0, 0.0, 0.0);
			}
			this.supressArrow(work);
		}

		/// <summary>
		/// Code 1 (line too short, text crossing it): text-only and arrow-only fit draw a leader
		/// with outside arrows; the other modes draw outside arrows with any forced inner line.
		/// </summary>
		private void supressFitMean(GbDimension.GbDimWork work, List<Ge3dPoint> textRegion, double ext)
		{
			switch (this.fitMeans)
			{
			case DimFit.TextFitOnly:
			case DimFit.ArrowFitOnly:
				this.supressArrow(work, ext);
				return;
			case DimFit.OutsideFit:
			case DimFit.None:
			case DimFit.TextAndArrow:
			case DimFit.BestFit:
				this.supressFitNone(work, textRegion);
				return;
			}
			Debug.Assert(false);
		}

		/// <summary>
		/// Code 2 when text is not on the line: text-only and outside fit move text onto a leader
		/// with outside arrows; the other modes draw a leader and an inner line with inward arrows.
		/// </summary>
		private void supressFitNone(GbDimension.GbDimWork work, double ext)
		{
			switch (this.fitMeans)
			{
			case DimFit.TextFitOnly:
			case DimFit.OutsideFit:
				this.supressArrow(work, ext);
				return;
			case DimFit.ArrowFitOnly:
			case DimFit.None:
			case DimFit.TextAndArrow:
			case DimFit.BestFit:
				this.supressFitArrow(work, ext);
				return;
			default:
				Debug.Assert(false);
				return;
			}
		}

		/// <summary>
		/// Outside vertical alignment, or Above alignment with the X axis parallel to the text
		/// direction, always splits the line around the text with inward arrows; otherwise fitMeans
		/// decides.
		/// </summary>
		private void supressOutsideFit(GbDimension.GbDimWork work, List<Ge3dPoint> textRegion, double ext)
		{
			if (this.alignV == DimAlignV.Outside || (this.alignV == DimAlignV.Above && work.m_vectorX.isParallel(ref this.m_text.position.u)))
			{
				this.supressOutsideFit(work, textRegion);
				return;
			}
			switch (this.fitMeans)
			{
			case DimFit.TextFitOnly:
				this.supressArrow(work, ext);
				return;
			case DimFit.ArrowFitOnly:
				this.supressFitArrow(work, ext);
				return;
			case DimFit.OutsideFit:
			case DimFit.None:
			case DimFit.TextAndArrow:
			case DimFit.BestFit:
				this.supressFitNone(work, textRegion);
				return;
			default:
				Debug.Assert(false);
				return;
			}
		}

		/// <summary>
		/// Draws the leader without the arrow offset at its start, then the dimension line
		/// shortened at both ends by the arrow lengths, with each arrow pointing toward the
		/// opposite end.
		/// </summary>
		private void supressFitArrow(GbDimension.GbDimWork work, double ext)
		{
			Ge3dLine supresspline = this.switchFitNone(work, false);
			this.addSupressObject(work, supresspline, ext);
			double num = this.m_arrowSize;
			double arrowLength = this.m_arrowS.arrowLenEx(num, 0);
			double num2 = this.m_arrowSize;
			double arrowLength2 = this.m_arrowE.arrowLenEx(num2, 0);
			Ge3dPoint[] points = work.m_points;
			this.createDimension(points[0], points[1], 3, arrowLength, arrowLength2);
			Ge3dPoint[] points2 = work.m_points;
			this.m_arrowS.makingArrow(ref points2[0], ref points2[1], this.m_arrowSize);
			Ge3dPoint[] points3 = work.m_points;
			this.m_arrowE.makingArrow(ref points3[1], ref points3[0], this.m_arrowSize);
		}

		/// <summary>
		/// Draws arrows outside the measured points. Past each end a short tail runs from one arrow
		/// length out to 2×arrowSize out, and the arrow points from the end toward that tail.
		/// Example: ends 0 and 10 on x with arrowSize 0.18 give tails ending at -0.36 and 10.36.
		/// </summary>
		private void supressArrow(GbDimension.GbDimWork work)
		{
			Ge3dPoint[] points = work.m_points;
			Ge3dLine ge3dLine = new Ge3dLine(ref points[1], ref points[0]);
			Ge3dLine ge3dLine2 = (Ge3dLine)ge3dLine.Clone();
			double num = this.m_arrowSize;
			ge3dLine2.setLength(this.m_arrowS.arrowLenEx(num, 0) + ge3dLine.length());
			Ge3dPoint endPoint = ge3dLine2.endPoint;
			double num2 = this.m_arrowSize;
			ge3dLine.setLength(ge3dLine.length() + num2 * 2.0);
			Ge3dPoint endPoint2 = ge3dLine.endPoint;
			Ge3dPoint[] points2 = work.m_points;
			ge3dLine.set(ref points2[0], ref points2[1]);
			Ge3dLine ge3dLine3 = (Ge3dLine)ge3dLine.Clone();
			double num3 = this.m_arrowSize;
			ge3dLine3.setLength(this.m_arrowE.arrowLenEx(num3, 0) + ge3dLine.length());
			Ge3dPoint endPoint3 = ge3dLine3.endPoint;
			double num4 = this.m_arrowSize;
			ge3dLine.setLength(ge3dLine.length() + num4 * 2.0);
			Ge3dPoint endPoint4 = ge3dLine.endPoint;
			Ge3dLine entity = new Ge3dLine(ref endPoint, ref endPoint2);
			this.insertObject(entity);
			Ge3dLine entity2 = new Ge3dLine(ref endPoint3, ref endPoint4);
			this.insertObject(entity2);
			this.m_arrowS.makingArrow(ref work.m_points[0], ref endPoint2, this.m_arrowSize);
			this.m_arrowE.makingArrow(ref work.m_points[1], ref endPoint4, this.m_arrowSize);
		}

		/// <summary>
		/// Outside arrows first. With ForceLineInside and a text crossing in four places,
		/// middle-aligned text gets two pieces that stop at the text box; other alignments get the
		/// whole line.
		/// </summary>
		private void supressFitNone(GbDimension.GbDimWork work, List<Ge3dPoint> textRegion)
		{
			this.supressArrow(work);
			if ((this.style & DimStyle.ForceLineInside) != 0 && textRegion.Count == 4)
			{
				if ((this.m_text.align & TextAlign.Middle) != 0)
				{
					Ge3dPoint item = textRegion[1];
					Ge3dPoint item2 = textRegion[0];
					this.createDimension(item2, item, 0, 0.0, 0.0);
					Ge3dPoint item3 = textRegion[3];
					Ge3dPoint item4 = textRegion[2];
					this.createDimension(item4, item3, 0, 0.0, 0.0);
				}
				else
				{
					Ge3dPoint[] points = work.m_points;
					this.createDimension(points[0], points[1], 0, 0.0, 0.0);
				}
			}
		}

		/// <summary>
		/// Inward arrows at both ends. With a four-point crossing, middle-aligned text and vertical
		/// alignment other than Outside, the line is split at the text. The first piece is
		/// shortened only at its start (mode 1) and the second only at its end (mode 2). Otherwise
		/// a single line is shortened at both ends.
		/// </summary>
		private void supressOutsideFit(GbDimension.GbDimWork work, List<Ge3dPoint> textRegion)
		{
			double num = this.m_arrowSize;
			double num2 = this.m_arrowS.arrowLenEx(num, 0);
			double num3 = this.m_arrowSize;
			double num4 = this.m_arrowE.arrowLenEx(num3, 0);
			if (this.alignV != DimAlignV.Outside && (this.m_text.align & TextAlign.Middle) != 0 && textRegion.Count == 4)
			{
				Ge3dPoint item = textRegion[1];
				Ge3dPoint item2 = textRegion[0];
				this.createDimension(item2, item, 1, num2, 0.0);
				Ge3dPoint item3 = textRegion[3];
				Ge3dPoint item4 = textRegion[2];
				this.createDimension(item4, item3, 2, 0.0, num4);
			}
			else
			{
				Ge3dPoint[] points = work.m_points;
				this.createDimension(points[0], points[1], 3, num2, num4);
			}
			Ge3dPoint[] points2 = work.m_points;
			this.m_arrowS.makingArrow(ref points2[0], ref points2[1], this.m_arrowSize);
			Ge3dPoint[] points3 = work.m_points;
			this.m_arrowE.makingArrow(ref points3[1], ref points3[0], this.m_arrowSize);
		}

		/// <summary>
		/// Adds the leader that carries text off the dimension line. Outside fit and None add
		/// nothing. Middle-aligned text is switched to bottom alignment for Above, and for Outside
		/// unless it is right-aligned. switchFitNone then sets the Right flag from the leader's
		/// direction.
		/// </summary>
		private void addSupressObject(GbDimension.GbDimWork work, Ge3dLine supresspline, double ext)
		{
			if (this.fitMeans == DimFit.OutsideFit || this.fitMeans == DimFit.None)
			{
				return;
			}
			if (work.hasTextPolygon())
			{
				this.addSupressPolygon(work, supresspline, ext);
				return;
			}
			Ge3dPoint startPoint = supresspline.startPoint;
			Ge3dPoint ge3dPoint = supresspline.endPoint;
			if ((this.m_text.align & TextAlign.Middle) != 0)
			{
				if (this.alignV == DimAlignV.Above)
				{
					TextAlign value = this.m_text.align & ~(TextAlign.Middle | TextAlign.Bottom);
					this.m_text.align = (value | TextAlign.Bottom);
				}
				else if (this.alignV == DimAlignV.Outside)
				{
					TextAlign value2 = this.m_text.align & ~(TextAlign.Middle | TextAlign.Bottom);
					if ((this.m_text.align & TextAlign.Right) != 0)
					{
						this.m_text.align = (value2 | TextAlign.Bottom);
					}
					else
					{
						this.m_text.align = value2;
					}
				}
			}
			this.switchFitNone(work, supresspline);
			// Inclined text gets a three-point polyline whose last leg runs along the text's
			// horizontal axis. That leg is ext long for non-middle text, or arrowSize for middle
			// text when that axis is not parallel to the X axis; in that case the text moves to
			// the leg's end.
			if (this.textInclination != 0)
			{
				Ge3dPoint[] array = new Ge3dPoint[3];
				array[0] = startPoint;
				array[1] = ge3dPoint;
				if ((this.m_text.align & TextAlign.Middle) == 0)
				{
					Ge3dPoint right = this.horizontalMatrix.u;
					work.m_icsMatrix.applyToVector(ref right);
					if ((this.m_text.align & TextAlign.Right) != 0)
					{
						right *= -1.0;
					}
					Ge3dPoint endPoint2 = ge3dPoint + right;
					Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint, ref endPoint2);
					ge3dLine.setLength(ext);
					Ge3dPoint endPoint3 = ge3dLine.endPoint;
					array[2] = endPoint3;
				}
				else
				{
					Ge3dPoint ge3dPoint2 = this.horizontalMatrix.u;
					work.m_icsMatrix.applyToVector(ref ge3dPoint2);
					if (!ge3dPoint2.isParallel(ref work.m_vectorX))
					{
						if (this.m_text.gap < 0.0)
						{
							this.m_isGapPile = true;
						}
						if ((this.m_text.align & TextAlign.Right) != 0)
						{
							ge3dPoint2 *= -1.0;
						}
						Ge3dPoint endPoint4 = ge3dPoint + ge3dPoint2;
						Ge3dLine ge3dLine2 = new Ge3dLine(ref ge3dPoint, ref endPoint4);
						ge3dLine2.setLength(this.m_arrowSize);
						Ge3dPoint endPoint5 = ge3dLine2.endPoint;
						array[2] = endPoint5;
						Ge3dPoint endPoint6 = ge3dLine2.endPoint;
						this.m_text.textLocation = endPoint6;
					}
					else if (this.m_text.gap < 0.0)
					{
						this.m_isGapPile = true;
						Ge3dPoint textLocation = this.m_text.textLocation;
						this.m_text.textLocation = textLocation;
					}
				}
				Ge3dPolyline entity = new Ge3dPolyline(array);
				this.insertObject(entity);
				return;
			}
			// Non-inclined text gets one straight leader; for non-middle alignment it is
			// lengthened by ext past its end.
			if ((this.m_text.align & TextAlign.Middle) == 0)
			{
				supresspline.setLength(supresspline.length() + ext);
				ge3dPoint = supresspline.endPoint;
			}
			else if (this.m_text.gap < 0.0)
			{
				this.m_isGapPile = true;
				Ge3dPoint textLocation2 = this.m_text.textLocation;
				this.m_text.textLocation = textLocation2;
			}
			Ge3dLine entity2 = new Ge3dLine(ref startPoint, ref ge3dPoint);
			this.insertObject(entity2);
		}

		/// <summary>
		/// Same leader shapes as addSupressObject for work that has a text polygon, but the text
		/// alignment is left as it is.
		/// </summary>
		private void addSupressPolygon(GbDimension.GbDimWork work, Ge3dLine supresspline, double ext)
		{
			if (this.fitMeans == DimFit.OutsideFit || this.fitMeans == DimFit.None)
			{
				return;
			}
			Ge3dPoint startPoint = supresspline.startPoint;
			Ge3dPoint ge3dPoint = supresspline.endPoint;
			if (this.textInclination != 0)
			{
				Ge3dPoint[] array = new Ge3dPoint[3];
				array[0] = startPoint;
				array[1] = ge3dPoint;
				if ((this.m_text.align & TextAlign.Middle) == 0)
				{
					Ge3dPoint right = this.horizontalMatrix.u;
					work.m_icsMatrix.applyToVector(ref right);
					if ((this.m_text.align & TextAlign.Right) != 0)
					{
						right *= -1.0;
					}
					Ge3dPoint endPoint = ge3dPoint + right;
					Ge3dLine ge3dLine = new Ge3dLine(ref ge3dPoint, ref endPoint);
					ge3dLine.setLength(ext);
					Ge3dPoint endPoint2 = ge3dLine.endPoint;
					array[2] = endPoint2;
				}
				else
				{
					Ge3dPoint right2 = this.horizontalMatrix.u;
					work.m_icsMatrix.applyToVector(ref right2);
					if (!right2.isParallel(ref work.m_vectorX))
					{
						if (this.m_text.gap < 0.0)
						{
							this.m_isGapPile = true;
						}
						if ((this.m_text.align & TextAlign.Right) != 0)
						{
							right2 *= -1.0;
						}
						Ge3dPoint endPoint3 = ge3dPoint + right2;
						Ge3dLine ge3dLine2 = new Ge3dLine(ref ge3dPoint, ref endPoint3);
						ge3dLine2.setLength(this.m_arrowSize);
						Ge3dPoint endPoint4 = ge3dLine2.endPoint;
						array[2] = endPoint4;
						if (!work.hasTextPolygon())
						{
							Ge3dPoint endPoint5 = ge3dLine2.endPoint;
							this.m_text.textLocation = endPoint5;
						}
					}
					else if (this.m_text.gap < 0.0)
					{
						this.m_isGapPile = true;
					}
				}
				Ge3dPolyline entity = new Ge3dPolyline(array);
				this.insertObject(entity);
				return;
			}
			if ((this.m_text.align & TextAlign.Middle) == 0)
			{
				supresspline.setLength(supresspline.length() + ext);
				ge3dPoint = supresspline.endPoint;
			}
			else if (this.m_text.gap < 0.0)
			{
				this.m_isGapPile = true;
			}
			Ge3dLine entity2 = new Ge3dLine(ref startPoint, ref ge3dPoint);
			this.insertObject(entity2);
		}

		/// <summary>
		/// Clears the Center and Right flags, then maps the leader's ends to world and into the
		/// horizontal frame through a transposed clone, leaving horizontalMatrix unchanged. Right
		/// is set when the angle returned by regulateAngle is strictly between π/2 + ATol and 3π/2
		/// + ATol.
		/// </summary>
		private void switchFitNone(GbDimension.GbDimWork work, Ge3dLine supresspline)
		{
			TextAlign align = this.m_text.align;
			this.m_text.align = (align & ~(TextAlign.Center | TextAlign.Right));
			Ge3dPoint ge3dPoint = supresspline.startPoint;
			ge3dPoint.transformBy(work.wcsMatrix);
			Ge3dPoint ge3dPoint2 = supresspline.endPoint;
			ge3dPoint2.transformBy(work.wcsMatrix);
			Ge3dMatrix ge3dMatrix = (Ge3dMatrix)this.horizontalMatrix.Clone();
			ge3dMatrix.transpose();
			ge3dPoint.transformBy(ge3dMatrix);
			ge3dPoint2.transformBy(ge3dMatrix);
			GeAngle geAngle = this.regulateAngle(ge3dPoint, ge3dPoint2);
			if (geAngle.GetRadians() > Tolerance2.ATol + 1.5707963267948966 && geAngle.GetRadians() < Tolerance2.ATol + 4.71238898038469)
			{
				TextAlign align2 = this.m_text.align | TextAlign.Right;
				this.m_text.align = align2;
			}
		}
	}
}
