/*
 * Represents an elliptical or circular arc in the plane by a frame (center plus base axis), two
 * radii, a start angle and a signed sweep, and converts it to and from Ellano curves, 3D ellipses,
 * polylines and line segments. A point is found as the center plus the base axis times xRadius·cos
 * and its left perpendicular times yRadius·sin of the absolute angle, so most queries go through
 * coordinatesAt or the same formula. Transforms, grip editing and parametric-rectangle editing
 * rewrite the frame, radii and angles in place. Parametric editing calls getParametricRect, maps
 * its corners, then passes them back to setParametricRect with the same type. Both serializers
 * write and read the fields in one fixed order.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Dramelia;

namespace Dramelia
{
	using Dramelia.Ellano;
	using Dramelia.StPL;

	/// <summary>
	/// Class for curve of 2d-space as range position of ellipse.
	/// </summary>
	public partial class Ge2dEllipse : Ge2dCurve
	{
		/// <summary>
		/// A full turn in radians; sweeps whose magnitude reaches it count as periodic.
		/// </summary>
		private const double FullAngle = 6.283185307179586;
		private const double HalfPi = 1.5707963267948966;
		private const double ThreeHalfPi = 4.71238898038469;
		/// <summary>
		/// A quarter turn plus about 1e-6, so a sweep of exactly a quarter turn still passes the
		/// wrap-around test in getParametricRect.
		/// </summary>
		private const double HalfPiLimit = 1.5707973267948965;
		/// <summary>
		/// Tolerance for comparing angles, radii and ratios.
		/// </summary>
		private const double Resolution = 1e-06;
		/// <summary>
		/// Distance from an axis within which QuadrantParameter snaps a point onto that axis.
		/// </summary>
		private const double QuadrantResolution = 0.001;

		/// <summary>
		/// Absolute parameter angle in radians where the arc begins; parameters given to
		/// coordinatesAt are measured from here.
		/// </summary>
		private double	m_start; //start
		/// <summary>
		/// Signed sweep in radians; a negative value means the arc runs clockwise from m_start.
		/// </summary>
		private double	m_increase; //increase
		private double	m_xRadius;
		private double	m_yRadius;
		/// <summary>
		/// When set and the arc is not periodic, asEllanoCurve closes it through the center into a
		/// sector.
		/// </summary>
		private bool	m_closed; //closed
		/// <summary>
		/// Translation is the center and XAxis the base direction; point formulas use XAxis and its
		/// perpendicular rather than YAxis.
		/// </summary>
		private Ge2dMatrix m_position;

		public Ge2dEllipse CopyCurve()
		{
			return (Ge2dEllipse)Clone();
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the same m_position matrix until postCopy
		/// replaces it.
		/// </summary>
		public Ge2dEllipse clone()
		{
			return (Ge2dEllipse)MemberwiseClone();
		}

		#region constructor strategy

		public Ge2dEllipse(Ge2dMatrix position, double xRadius, double yRadius, double start, double increase, bool closed)
		{
			this.m_position = position;
			this.m_xRadius = xRadius;
			this.m_yRadius = yRadius;
			this.m_start = start;
			this.m_increase = increase;
			this.m_closed = closed;
		}

		public Ge2dEllipse()
		{
			// A full, closed ellipse with zero radii on a default-constructed frame.
			this.m_position = new Ge2dMatrix();
			this.m_xRadius = 0.0;
			this.m_yRadius = 0.0;
			this.m_start = 0.0;
			this.m_increase = FullAngle;
			this.m_closed = true;
		}
		#endregion

		#region Ge2dEllipse static-methods
		// simple constructor
		public static Ge2dEllipse StartEnd(Ge2dMatrix position, double xRadius, double yRadius, double start, double end, bool closed)
		{
			// The sweep is pushed into non-negative range by whole turns; e.g. start 5 and end 1
			// give -4 + 2π ≈ 2.283.
			double increase = end - start;
			if (increase < 0.0)
			do {
				increase += FullAngle;
			} while (increase < 0.0);

			return new Ge2dEllipse(position, xRadius, yRadius, start, increase, closed);
		}

		// constructor from EllanoCurve
		public static Ge2dEllipse FromEllano(EllanoCurve curve)
		{ 
			EllanoEllipse ellipse = null;
			EllanoCircle circle = null;
			Ellano3dAxis2Placement axis3d;
			Ellano2dAxis2Placement axis;
			double xRadius, yRadius;
			bool closed = true;
			double start = 0.0;
			double increase = FullAngle;

			// A trimmed curve supplies its trimming section and periodic flag; an untrimmed one
			// stays a full closed curve.
			if(curve.isTrimmedCurve())
			{
				EllanoParameterSection ps;
				ps = ((EllanoTrimmedCurve)curve).trimmingSection;
				start = ps.start;
				increase = ps.increase;
				closed = curve.isPeriodic();
				EllanoCurve bc = ((EllanoTrimmedCurve)curve).curve;
				if(bc.isEllipse())
					ellipse = (EllanoEllipse)bc;
				else
					circle = (EllanoCircle)bc;
			}
			else if(curve.isEllipse())
				ellipse = (EllanoEllipse)curve;
			else
				circle = (EllanoCircle)curve;

			// A circle fills both radii with its single radius; a curve that is neither leaves
			// zero radii and trips the assert in debug builds.
			yRadius = 0.0;
			xRadius = 0.0;
			if(ellipse != null)
			{
				xRadius = ellipse.xRadius;
				yRadius = ellipse.yRadius;
			}
			else if(circle != null)
			{
				xRadius = circle.radius;
				yRadius = circle.radius;
			}
			else
				Debug.Assert(false);

			Ge2dPoint t = new Ge2dPoint(), u = new Ge2dPoint();
			// The placement's location becomes the center and its reference direction the base
			// axis, for both 2D and 3D placements.
			if(curve.is2d())
			{
				if(ellipse != null)
					axis = ((Ellano2dEllipse)ellipse).position;
				else
					axis = ((Ellano2dCircle)circle).position;
				u.set((EllanoPoint)axis.refDirection);
				t.set((EllanoPoint)axis.location);
			}
			else
			{
				if(ellipse != null)
					axis3d = ((Ellano3dEllipse)ellipse).position;
				else
					axis3d = ((Ellano3dCircle)circle).position;
				u.set((EllanoPoint)axis3d.refDirection);
				t.set((EllanoPoint)axis3d.location);
			}

			return	new Ge2dEllipse(Ge2dMatrix.FromVector(ref t, ref u),
						xRadius, yRadius, start, increase, closed);
		}
		#endregion

		#region Ge2dEllipse properties

		override public GeometryType geometryType
		{
			get { return GeometryType.Ellipse2D; }
		}

		// start of trim period
		public double start
		{
			get { return m_start; }
			set { m_start = value; }
		}

		// increase of trim period
		public double increase
		{
			get { return m_increase; }
			set { m_increase = value; }
		}

		// end of trim period 
		public double end
		{
			get { return m_increase+m_start; }
			// Keeps start and changes only the sweep; e.g. start 1 and end 3 give increase 2.
			set { m_increase = value-m_start;}
		}

		// closed through the center point
		override public bool closed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_closed; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_closed = value; }
		}

		// radius along base axis
		public double xRadius
		{
			get { return m_xRadius; }
			set { m_xRadius = value; }
		}

		// radius along 2nd axis
		public double yRadius
		{
			get { return m_yRadius; }
			set { m_yRadius = value; }
		}

		// start point
		override public Ge2dPoint startPoint
		{
			get { return coordinatesAt(0.0); }
			// The point's parameter angle from _angleOf is passed to GeFunction.SetArcEnd, the
			// flag choosing which end of the arc is moved.
			set { GeFunction.SetArcEnd(ref m_start, ref m_increase, _angleOf(value), false); }
		}

		// end point
		override public Ge2dPoint endPoint
		{
			get { return coordinatesAt(m_increase); }
			set { GeFunction.SetArcEnd(ref m_start, ref m_increase, _angleOf(value), true); }
		}

		// parameter angle of a point in the ellipse's own frame
		private double _angleOf(Ge2dPoint p)
		{
			// Projects the offset onto the base axis and its perpendicular, divides by the radii
			// and takes Atan2; e.g. a circle of radius 2 at the origin with axis (1,0) gives π/2
			// for point (0,2).
			Ge2dPoint d = p - m_position.Translation;
			Ge2dPoint u = m_position.XAxis;
			return Math.Atan2((u.x * d.y - u.y * d.x) / m_yRadius, (u.x * d.x + u.y * d.y) / m_xRadius);
		}

		// middle point
		override public Ge2dPoint middlePoint
		{
			// Half the signed sweep, so the middle follows the arc's direction.
			get { return coordinatesAt(m_increase*0.5); }
		}

		// center point
		public Ge2dPoint	location
		{
			get { return m_position.Translation; }
			set { m_position.Translation = value; }
		}

		// base axis
		public Ge2dPoint xVector
		{
			get { return m_position.XAxis; }
			set { m_position.XAxis = value; }
		}

		// 2nd axis
		public Ge2dPoint	yVector
		{
			get { return m_position.YAxis; }
			set { m_position.YAxis = value; }
		}

		public Ge2dMatrix position
		{
			get { return m_position; }
			set { m_position = value; }
		}

		#endregion

		#region Ge2dEllipse-methods
		override public Ge2dPoint	coordinatesAt(double t)
		{
			Ge2dMatrix position;
			double x00, x10, y10, x;
			// t is relative to the start; the absolute angle mo feeds cosine and sine.
			double mo = this.m_start + t;

			x = this.m_xRadius*Math.Cos(mo);
			y10 = this.m_yRadius*Math.Sin(mo);

			position = this.m_position;
			x10 = position.XAxis.y;
			x00 = position.XAxis.x;

			// Rotates (x, y10) by the base axis (x00, x10) and adds the center, which puts the
			// second axis 90° counterclockwise from the base axis.
			Ge2dPoint result = new Ge2dPoint(
					position.Translation.x+x00*x-x10*y10,
					position.Translation.y+x10*x+x00*y10);

			return result;
		}

		//calculate the local to world transformation matrix at a given point
		override public Ge2dMatrix localToWorldMatrix()
		{
			// Returns the stored frame itself, so changes made through the result change this
			// ellipse.
			return m_position;
		}

		// is the curve an ellipse
		[return: MarshalAs(UnmanagedType.U1)]
		override public bool isEllipse()
		{
			return true;
		}

		// is the curve a conic
		[return: MarshalAs(UnmanagedType.U1)]
		override public bool isConic()	{ return true;}

		//is the curve closed and periodic
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isPeriodic()
		{
			// Any sweep of a full turn or more, either direction, counts as periodic.
			return Math.Abs(m_increase)>=FullAngle;
		}

		//is the parameter of curve circular
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isCircular()
		{
			// Radii within 1e-6 of each other are treated as a circle; asEllanoCurve uses the same
			// test.
			return Math.Abs(m_xRadius-m_yRadius)<Resolution;
		}

		//check the orientation of the curve's parameteric system
		[return: MarshalAs(UnmanagedType.U1)]
		override public bool isClockwise()
		{
			return m_increase<0.0;
		}

		// make a deep copy of a the object
		override public StObject postCopy()
		{
			base.postCopy();
			if(	this.m_position != null)
			{
				// Replaces the frame shared after a shallow copy, so later edits of one object do
				// not move the other.
				Ge2dMatrix matrix = (Ge2dMatrix)this.m_position.Clone();
				this.m_position = matrix;
			}
			return this;
		}

		#region Ge2dEllipse-transform methods
		// transform the object by a Ge3dMatrix
		override public void transformBy(Ge3dMatrix m)
		{
			// Points at the ends of both radii are taken to world space before the frame changes,
			// so the new radii can be measured after the transform.
			Ge2dPoint yRadius = new Ge2dPoint(m_xRadius, 0.0);
			Ge2dPoint xRadius = new Ge2dPoint(0.0, this.m_yRadius);
			yRadius.transformBy(this.m_position);
			xRadius.transformBy(this.m_position);
			// The frame is combined with m and its axes renormalized so only the two radius points
			// carry scale.
			this.m_position.product(m);
				this.m_position.XAxis.normalize();
				this.m_position.YAxis.normalize();
			yRadius.transformBy(m);
			xRadius.transformBy(m);
			// New radii are distances from the transformed center to the transformed radius end
			// points, so scaling and shear alter them.
			m_xRadius = yRadius.distance(ref this.m_position.Translation);
			m_yRadius = xRadius.distance(ref this.m_position.Translation);
			Ge3dPoint v = this.m_position.YAxis.as3dPoint();
			Ge3dPoint u = this.m_position.XAxis.as3dPoint();
			Ge3dPoint w = Ge3dPoint.CrossProduct(ref u,ref v);
			// A negative z of XAxis × YAxis means the transform mirrored the frame; negating the
			// angles and the second axis keeps the same point set on the curve.
			if(w.z < 0.0)
			{
				this.m_start = -this.m_start;
				this.m_increase = -this.m_increase;
				Ge2dPoint negV = this.m_position.YAxis;
				negV.negate();
				this.m_position.YAxis = negV;
			}
		}

		// transform the object by a Ge2dMatrix
		override public void transformBy(Ge2dMatrix m)
		{
			// Same steps as the 3D overload: measure radius points, combine the frame, remeasure
			// radii, then undo any mirroring.
			Ge2dPoint yRadius = new Ge2dPoint(m_xRadius, 0.0);
			Ge2dPoint xRadius = new Ge2dPoint(0.0, this.m_yRadius);
			yRadius.transformBy(this.m_position);
			xRadius.transformBy(this.m_position);
			this.m_position.product(m);
				this.m_position.XAxis.normalize();
				this.m_position.YAxis.normalize();
			yRadius.transformBy(m);
			xRadius.transformBy(m);
			m_xRadius = yRadius.distance(ref this.m_position.Translation);
			m_yRadius = xRadius.distance(ref this.m_position.Translation);
			Ge3dPoint v = this.m_position.YAxis.as3dPoint();
			Ge3dPoint u = this.m_position.XAxis.as3dPoint();
			Ge3dPoint w = Ge3dPoint.CrossProduct(ref u,ref v);
			if(w.z < 0.0)
			{
				this.m_start = -this.m_start;
				this.m_increase = -this.m_increase;
				Ge2dPoint negV = this.m_position.YAxis;
				negV.negate();
				this.m_position.YAxis = negV;
			}
		}
		#endregion

		public Ge2dPoint[] getQuadrant()
		{
			// Ends of the radii in the local frame: +x, +y, -x, -y.
			Ge2dPoint[] points = new Ge2dPoint[4];
			points[0].x = m_xRadius;
			points[1].y = this.m_yRadius;
			points[2].x = -m_xRadius;
			points[3].y = -this.m_yRadius;
			// The whole frame is applied, as in Ge3dEllipse, so a rotated ellipse keeps them on the curve.
			for (int i = 0; i < 4; i++) points[i].transformBy(this.m_position);
			return points;
		}
		#endregion

		override public Ge3dCurve as3dCurve()
		{
			var m = new Ge3dMatrix(m_position);
			return new Ge3dEllipse(m, m_xRadius, this.m_yRadius, this.m_start, this.m_increase, this.m_closed);
		}

		override public Ge2dPolyline asPolyline()
		{
			// Delegates to the base conversion whenever isEllipse reports true, as it does in this
			// class.
			if(isEllipse())
				return base.asPolyline();

			VertexType[] vertexes;
			Ge2dPoint[] points;
			if(isPeriodic())
			{
				points = getQuadrant();
				vertexes = new VertexType[4];
				vertexes[0] = VertexType.Normal;
				vertexes[1] = VertexType.Fillet;
				vertexes[2] = VertexType.Normal;
				vertexes[3] = VertexType.Fillet;
			}
			else
			{
				if(closed)
				{
					points = new Ge2dPoint[4];
					Ge2dPoint start = startPoint;
					points[0] = start;
					Ge2dPoint middle = middlePoint;
					points[1] = middle;
					Ge2dPoint end = endPoint;
					points[2] = end;
					points[3] = this.m_position.Translation;
					vertexes = new VertexType[4];
					vertexes[0] = VertexType.Normal;
					vertexes[1] = VertexType.Fillet;
					vertexes[2] = VertexType.Normal;
					vertexes[3] = VertexType.Normal;
				}
				else 
				{
					points = new Ge2dPoint[3];
					Ge2dPoint start = startPoint;
					points[0] = start;
					Ge2dPoint middle = middlePoint;
					points[1] = middle;
					Ge2dPoint end = endPoint;
					points[2] = end;
					vertexes = new VertexType[3];
					vertexes[0] = VertexType.Normal;
					vertexes[1] = VertexType.Fillet;
					vertexes[2] = VertexType.Normal;
				}
			}

			return	new Ge2dPolyline(points, vertexes, this.closed);
		}

		override public Ge2dPoint[] asLineSegments(double tol)
		{
			// For a negative sweep the sampling start moves back by its size so points run
			// forward, and the array is reversed afterwards to follow the curve's direction.
			double start = this.m_start;
			double angle = this.m_increase;

			double iangle;
			// iangle is the sweep size capped at one full turn.
			if(angle > 0.0)
				iangle = (angle < FullAngle? angle:FullAngle);
			else {
				if(angle > -FullAngle)
					iangle = -angle;
				else
					iangle = FullAngle;
				start -= iangle;
			}

			// Default of 36 segments; a tolerance above 1e-6 and below xRadius replaces it with a
			// chord-height count based on xRadius.
			int nseg = 36;
			if(Math.Abs(tol) > Resolution)
			{
				var tol2 = this.m_xRadius;
				if(tol < tol2)
					nseg = 1+(int)(iangle/(Math.Acos((tol2-tol)/tol2)*2.0));
			}

			bool periodic = this.isPeriodic();
			double angl = this.m_increase;
			double sweepAngl;
			if(angl < 0.0)
				sweepAngl = -angl;
			else
				sweepAngl = angl;
			// The INDEXCTL system variable gives a per-turn segment cap, scaled by the swept
			// fraction for partial arcs.
			int coord = (int)GbSystemVariable.GetInt32(GbSystemVariable.ID.INDEXCTL);
			if(!periodic)
				coord = (int)((double)coord*sweepAngl/FullAngle);

			// The cap is at least 2, and the smaller of it and the tolerance count is used; e.g.
			// INDEXCTL 72 on a half turn caps at 36.
			int mdCoord = (coord >= 2? coord:2);
			int nseg2 = (nseg <= mdCoord? nseg:mdCoord);
			double par = iangle/nseg2;
			// One more vertex than segments, so both ends are included.
			int nvert = nseg2+1;
			Ge2dPoint[] points = new Ge2dPoint[nvert];
			for(int i = 0; i < nvert; i++)
			{
				double angle1 = i*par+start;
				double x = this.m_xRadius*Math.Cos(angle1);
				double y = this.m_yRadius*Math.Sin(angle1);
				var fMatrix = this.m_position;
				// Same rotation as coordinatesAt, but with the absolute angle, since start already
				// holds m_start.
				points[i].x = fMatrix.XAxis.x*x+fMatrix.Translation.x-fMatrix.XAxis.y*y;
				fMatrix = this.m_position;
				points[i].y = fMatrix.XAxis.y*x+fMatrix.Translation.y+fMatrix.XAxis.x*y;
			}

			if(this.m_increase < 0.0)
				Array.Reverse(points);

			return points;
		}

		override public EllanoCurve asEllanoCurve()
		{
			// The placement takes the center and base axis; the second axis follows from the
			// reference direction on the Ellano side.
			var a2Form = new Ellano2dAxis2Placement((Ellano2dPoint)this.m_position.Translation, (Ellano2dPoint)this.m_position.XAxis);
			double xRadius = this.m_xRadius;
			double yRadius = this.m_yRadius;
			EllanoCurve curve;
			var len = xRadius - yRadius;
			if(Math.Abs(len) < Resolution)
				curve = new Ellano2dCircle(a2Form, xRadius);
			else
				curve = new Ellano2dEllipse(a2Form, xRadius, yRadius);
			// A periodic curve is returned untrimmed, so its start angle and closed flag are not
			// carried over.
			if(isPeriodic())
				return curve;
			
			Ge2dPoint beg, end;
			double startAngle = this.m_start;
			double increase = this.m_increase;
			// The trimming keeps the signed sweep, so clockwise arcs stay clockwise.
			Ellano2dTrimmedCurve trimmed = Ellano2dTrimmedCurve.StartIncrease(curve, startAngle, increase);
			if(this.m_closed)
			{
				// For a closed arc a two-segment polyline end → center → start is added and joined
				// with the arc into one closed composite curve.
				List<EllanoPoint> points = new List<EllanoPoint>(3);
				end = endPoint;
				points.Add((EllanoPoint)end);
				points.Add((EllanoPoint)this.m_position.Translation);
				beg = startPoint;
				points.Add((EllanoPoint)beg);
				Ellano2dTrimmedCurve trimmed2 = Ellano2dTrimmedCurve.StartIncrease(new Ellano2dPolyline(points,false), 0.0, 2.0);
				List<EllanoTrimmedCurve> trimList = new List<EllanoTrimmedCurve>(2);
				trimList.Add(trimmed);
				trimList.Add(trimmed2);
				return new Ellano2dCompositeCurve(trimList, true);
			}
			return trimmed;
		}

		override public Ge2dPoint[] getGripPoints()
		{
			Ge2dPoint[] points;
			// An open circular arc gets start, middle and end grips; every other case gets only
			// the center.
			if(!isPeriodic() && isCircular())
			{
				points = new Ge2dPoint[3];
				Ge2dPoint start = startPoint;
				points[0] = start;
				Ge2dPoint middle = middlePoint;
				points[1] = middle;
				Ge2dPoint end = endPoint;
				points[2] = end;
			}
			else
			{
				points = new Ge2dPoint[1];
				Ge2dPoint center = this.m_position.Translation;
				points[0] = center;
			}

			return points;
		}

		override public void setGripPoints(Ge2dPoint[] points, int[] flags)
		{
			// Must match the branch choice in getGripPoints, so points holds three grips here and
			// one otherwise.
			if(!isPeriodic() && isCircular())
			{
				// Refits a circular arc through the three grips; if no arc or no circle results,
				// nothing changes.
				EllanoTrimmedCurve ktrimmed =
					Ellano2dTrimmedCurve.FromArc3p((Ellano2dPoint)points[0],
						(Ellano2dPoint)points[1],(Ellano2dPoint)points[2]);
				if(ktrimmed != null)
				{
					EllanoCurve kcurve = ktrimmed.curve;
					if(kcurve is Ellano2dCircle)
					{
						double radius = ((Ellano2dCircle)kcurve).radius;
						this.m_xRadius = radius;
						this.m_yRadius = radius;
						var kj2dCircle = (Ellano2dCircle)kcurve;
						Ellano2dAxis2Placement a2Form = kj2dCircle.position;
						Ge2dPoint origin = new Ge2dPoint((EllanoPoint)a2Form.location);
						Ge2dPoint direction = new Ge2dPoint((EllanoPoint)a2Form.refDirection);
						// The fitted circle replaces the frame, both radii and the trim angles.
						Ge2dMatrix position = Ge2dMatrix.FromVector(ref origin, ref direction);
						var ts = ktrimmed.trimmingSection;
						this.m_position = position;
						this.m_start = ts.start;
						this.m_increase = ts.increase;
					}
				}
			}
			else
			{
				var center = points[0];
				this.m_position.Translation = center;
			}
		}

		#region Ge2dEllipse parametric functions
		[return: MarshalAs(UnmanagedType.U1)]
		override public bool parametric(GbParametricParam param)
		{
			Ge2dPoint[] points;
			int type = -1;
			// type stays -1 when no rectangle is available, and the edit is refused.
			points = getParametricRect(ref type);
			if(type < 0)
				return false;
			for(int i = 0; i < points.Length; i++)
			{
				// Corners are mapped in a local array, so a failure on any of them leaves the
				// ellipse unchanged.
				if(!param.parametricPoint(ref points[i]))
					return false;
			}
			// Only after every corner mapped does the ellipse take the new center and radii.
			setParametricRect(type, points);
			return true;
		}

		override public void reversed([MarshalAs(UnmanagedType.U1)]bool withSkins)
		{
			double increase = this.m_increase;
			// The start moves to the old end and the sweep flips sign, keeping the same points;
			// e.g. start 0, sweep π/2 becomes start π/2, sweep -π/2.
			this.m_start += increase;
			this.m_increase = -increase;
		}
		#endregion

		#region Ge2dEllipse overrides
		override public void writeTo(BinaryWriter writer)
		{
			// Writes version 0 and then the fields; readFrom must read them in exactly this order.
			StObject.WriteVersionNumber(writer, 0);
			writer.Write(this.m_start);
			writer.Write(this.m_increase);
			writer.Write(this.m_xRadius);
			writer.Write(this.m_yRadius);
			writer.Write(this.m_closed);
			this.m_position.writeTo(writer);
		}

		override public void readFrom(BinaryReader reader)
		{
			StObject.ReadVersionNumber(reader);
			this.m_start = reader.ReadDouble();
			this.m_increase = reader.ReadDouble();
			this.m_xRadius = reader.ReadDouble();
			this.m_yRadius = reader.ReadDouble();
			this.m_closed = reader.ReadBoolean();
			// A fresh matrix is set as the frame before reading, so a matrix shared with another
			// copy is not overwritten.
			Ge2dMatrix matrix = new Ge2dMatrix();
			this.m_position = matrix;
			matrix.readFrom(reader);
		}
		#endregion

		override public void writeToSpeed(BinaryWriter writer)
		{
			// Fields are buffered in memory and handed to WriteToBlock, so readFromSpeed can read
			// the whole block by its length first.
			using (var memStream = new MemoryStream(96))
			using (var bWriter = new BinaryWriter(memStream, StSystem.Encoding))
			{
				bWriter.Write(this.m_start);
				bWriter.Write(this.m_increase);
				bWriter.Write(this.m_xRadius);
				bWriter.Write(this.m_yRadius);
				bWriter.Write(this.m_closed);
				this.m_position.writeToSpeed(bWriter);
				StObject.WriteToBlock(bWriter, writer);
			}
		}

		override public void readFromSpeed(BinaryReader reader, GbModel model)
		{
			// Reads a 7-bit encoded length and then that many bytes, and parses the fields from
			// that buffer only.
			using (var memStream = new MemoryStream(reader.ReadBytes(StObject.Read7BitEncodedInt(reader))))
			using (var bReader = new BinaryReader(memStream, StSystem.Encoding))
			try
			{
				this.m_start = bReader.ReadDouble();
				this.m_increase = bReader.ReadDouble();
				this.m_xRadius = bReader.ReadDouble();
				this.m_yRadius = bReader.ReadDouble();
				this.m_closed = bReader.ReadBoolean();
				Ge2dMatrix matrix = new Ge2dMatrix();
				this.m_position = matrix;
				matrix.readFromSpeed(bReader, model);
			} catch(EndOfStreamException)
			{ }
		}

		#region Ge2dEllipse parametric rectangle functions
		// get parametric datas as points set and their type
		public Ge2dPoint[] getParametricRect(ref int type)
		{
			int i;
			// Stays -1 only if none of the branches below sets a type.
			type = -1;

			// Each type lists four corner offsets in units of xRadius and yRadius from the center;
			// e.g. type 0 spans from the center to (+xR, +yR) and type 8 is the full box (±xR,
			// ±yR).
			int[,,] types = new int[ 9, 4, 2 ]
			{
				{
					{ 0, 0 },
					{ 1, 0 },
					{ 1, 1 },
					{ 0, 1 }
				},

				{
					{ -1, 0 },
					{ 0, 0 },
					{ 0, 1 },
					{ -1, 1 }
				},

				{
					{ -1, -1 },
					{ 0, -1 },
					{ 0, 0 },
					{ -1, 0 }
				},

				{
					{ 0, -1 },
					{ 1, -1 },
					{ 1, 0 },
					{ 0, 0 }
				},

				{
					{ -1, 0 },
					{ 1, 0 },
					{ 1, 1 },
					{ -1, 1 }
				},

				{
					{ -1, -1 },
					{ 0, -1 },
					{ 0, 1 },
					{ -1, 1 }
				},

				{
					{ -1, -1 },
					{ 1, -1 },
					{ 1, 0 },
					{ -1, 0 }
				},

				{
					{ 0, -1 },
					{ 1, -1 },
					{ 1, 1 },
					{ 0, 1 }
				},

				{
					{ -1, -1 },
					{ 1, -1 },
					{ 1, 1 },
					{ -1, 1 }
				}
			};

			Ge2dPoint startPt = startPoint;
			Ge2dPoint endPt = endPoint;
			double mp;
			// Ends whose angle lies within 1e-6 of an axis direction are snapped exactly onto that
			// axis line through the center, so rounding does not put them in a neighbouring
			// quadrant.
			double startAngle = GeAngle.Regulate(this.m_start);
			double endAngle = GeAngle.Regulate(this.m_increase+this.m_start);
			if((Math.Abs(startAngle) < Resolution)	||
				(Math.Abs(startAngle-Math.PI) < Resolution))
				startPt.y = this.m_position.Translation.y;
			if((Math.Abs(startAngle-HalfPi) < Resolution)	||
				(Math.Abs(startAngle-ThreeHalfPi) < Resolution))
				startPt.x = this.m_position.Translation.x;
			if((Math.Abs(endAngle) < Resolution)	||
				(Math.Abs(endAngle-Math.PI) < Resolution))
				endPt.y = this.m_position.Translation.y;
			if((Math.Abs(endAngle-HalfPi) < Resolution)	||
				(Math.Abs(endAngle-ThreeHalfPi) < Resolution))
				endPt.x = this.m_position.Translation.x;
			// A clockwise arc is swapped so classification always runs counterclockwise from start
			// to end.
			if(this.m_increase < 0.0)
			{
				Ge2dPoint tPt = startPt;
				startPt = endPt;
				endPt = tPt;
			}

			double startParam, endParam, deltaType;
			// Quadrant parameters lie in [0, 4): the integer part is the quadrant, the fraction
			// the position within it.
			startParam = this.QuadrantParameter(startPt);
			endParam = this.QuadrantParameter(endPt);
			if(isPeriodic())
			{
				type = 8;
			}
			else
			{
				// The end must share the start's quadrant or lie exactly on the next axis; an arc
				// from 0 to 90° has endParam 1.0.
				int diffParam = (int)startParam - (int)endParam;
				// diffParam uses truncated parameters, so a start at 0.5 and end at 0.8 give 0 and
				// count as one quadrant.
				bool inQuadrant = (diffParam == 0) || (endParam == (int)startParam + 1.0);
				// An arc from quadrant 3 across the positive x-axis into quadrant 0 also counts as
				// one quadrant if its sweep is at most slightly over a quarter turn.
				if(!inQuadrant && (startParam >= 3) && (endParam < 1.0))
				{
					mp = this.m_increase;
					double angle;
					if(mp < 0.0)
						angle = -mp;
					else
						angle = mp;
					if(angle <= HalfPiLimit)
						inQuadrant = true;
				}
				if(!inQuadrant)
				{
					// Arcs over more than one quadrant use a half box by start quadrant (4–7),
					// widened to the full box 8 if the end is not in the next quadrant and the
					// parameters differ by 2 or more; e.g. start 0.5 to end 2.5 gives 8.
					if((startParam >= 0)&&(startParam < 1))
					{
						type = 4;
						if(!((endParam >= 1)&&(endParam <= 2)))
						{
							deltaType = startParam-endParam;
							double delta;
							if(deltaType < 0.0)
								delta = -deltaType;
							else
								delta = deltaType;
							if(delta >= 2.0)
								type = 8;
						}
					}
					else
					{
						if((startParam >= 1)&&(startParam < 2))
						{
							type = 5;
							if(!((endParam >= 2)&&(endParam <= 3)))
							{
								deltaType = startParam-endParam;
								double delta;
								if(deltaType < 0.0)
									delta = -deltaType;
								else
									delta = deltaType;
								if(delta >= 2.0)
									type = 8;
							}
						}
						else
						{
							if((startParam >= 2)&&(startParam < 3))
							{
								type = 6;
								if(!((endParam >= 3)&&(endParam <= 4)))
								{
									deltaType = startParam-endParam;
									double delta;
									if(deltaType < 0.0)
										delta = -deltaType;
									else
										delta = deltaType;
									if(delta >= 2.0)
										type = 8;
								}
							}
							else
							{
								type = 7;
								if(!((endParam >= 0)&&(endParam <= 1)))
								{
									deltaType = startParam-endParam;
									double delta;
									if(deltaType < 0.0)
										delta = -deltaType;
									else
										delta = deltaType;
									if(delta >= 2.0)
										type = 8;
								}
							}
						}
					}
				}
				else {
					// Single-quadrant arcs use the quadrant box 0–3 matching the start's quadrant.
					if((startParam >= 0)&&(startParam < 1))
						type = 0;
					else {
						if((startParam >= 1)&&(startParam < 2))
							type = 1;
						else {
							if((startParam >= 2)&&(startParam < 3))
								type = 2;
							else
								type = 3;
						}
					}
				}
			}

			// Corners are offset along world x and y, not along the ellipse's own axes.
			Ge2dPoint[] points = new Ge2dPoint[4];
			points[0] = this.m_position.Translation;
			points[1] = this.m_position.Translation;
			points[2] = this.m_position.Translation;
			points[3] = this.m_position.Translation;
			for(i = 0; i < 4; i++)
			{
				points[i].x += m_xRadius*types[type, i, 0];
				points[i].y += this.m_yRadius*types[type, i, 1];
			}
			return points;
		}

		// set parametric datas as points set
		public void	setParametricRect(int type, Ge2dPoint[] points)
		{
			Ge2dPoint pt = points[0];
			double xRadius = m_xRadius;
			double yRadius = this.m_yRadius;

			switch(type)
			{
				// For types 0–3 the center is the corner whose offset is (0,0), which is
				// points[type], and the radii are the box's width and height.
				case	0:
				case	1:
				case	2:
				case	3:
					pt = points[type];
					xRadius = points[1].x - points[0].x;
					yRadius = points[3].y - points[0].y;
					break;
				// Half box: center x is midway between the lower corners, center y their y, and
				// xRadius half the width.
				case	4:
				{
					double x2;
					double x1;
					x2 = points[1].x;
					x1 = points[0].x;
					pt.x = (x1+x2)*0.5;
					double y;
					y = points[0].y;
					pt.y = y;
					xRadius = (x2-x1)*0.5;
					yRadius = points[3].y - y;
					break;
				}
				case	5:
				{
					double x;
					x = points[1].x;
					pt.x = x;
					double y2;
					y2 = points[3].y;
					double y1;
					y1 = points[0].y;
					pt.y = (y1+y2)*0.5;
					xRadius = x-points[0].x;
					yRadius = (y2-y1)*0.5;
					break;
				}
				case	6:
				{
					double x2;
					double x1;
					x2 = points[1].x;
					x1 = points[0].x;
					pt.x = (x1+x2)*0.5;
					double y;
					y = points[3].y;
					pt.y = y;
					xRadius = (x2-x1)*0.5;
					yRadius = y - points[0].y;
					break;
				}
				case	7:
				{
					double x;
					x = points[0].x;
					pt.x = x;
					double y2;
					y2 = points[3].y;
					double y1;
					y1 = points[0].y;
					pt.y = (y1+y2)*0.5;
					xRadius = points[1].x - x;
					yRadius = (y2-y1)*0.5;
					break;
				}
				// Full box: center is the middle of corners 0 and 2; e.g. (-3,-2) to (3,2) gives
				// center (0,0), radii 3 and 2.
				case	8:
				{
					double x;
					x = points[0].x;
					pt.x = (points[2].x+x)*0.5;
					double y;
					y = points[0].y;
					pt.y = (points[2].y+y)*0.5;
					xRadius = (points[1].x-x)*0.5;
					yRadius = (points[3].y-y)*0.5;
					break;
				}
			}
			// Only center and radii change; angles and base axis stay as they were.
			this.m_position.Translation = pt;
			this.m_xRadius = xRadius;
			this.m_yRadius = yRadius;
		}
		#endregion
		#region Ge2dEllipse private calculate functions
		private double QuadrantParameter( Ge2dPoint loc)
		{
			double retD;
			double dy;
			double dx;
			double arg;

			// dx and dy are taken in world axes, matching the world-aligned boxes of
			// getParametricRect.
			Ge2dMatrix xForm = this.m_position;
			dx = loc.x - xForm.Translation.x;
			dy = loc.y - xForm.Translation.y;
			if((dx >= 0.0) && (dy >= 0.0))
			{
				// Points within 0.001 of the positive y-axis snap to 1.0; this includes the center
				// itself.
				if(dx <= QuadrantResolution)
				{
					retD = 1.0;
				} else 	{
					arg = dy/dx;
					if(arg < Resolution)
						retD = 0.0;
					else
						retD = (Math.Sqrt(arg*arg+1.0)-1.0)/arg;
				}
			} else {
				if(dx <= 0.0)
				{
					if(dy >= 0.0)
					{
						if(dy <= QuadrantResolution)
						{
							retD = 2.0;
						} else {
							// In quadrant 1 the angle is measured from the positive y-axis, so the
							// ratio is −dx/dy and 1 is added.
							arg = -(dx/dy);
							if(arg < Resolution)
								retD = 1.0;
							else
								retD = (Math.Sqrt(arg*arg+1.0)-1.0)/arg+1.0;
						}
					} else {
						if(dx >= -QuadrantResolution)
						{
							retD = 3.0;
						} else {
							// In quadrant 2 dy/dx is positive again, measured from the negative
							// x-axis, plus 2.
							arg = dy/dx;
							if(arg < Resolution)
								retD = 2.0;
							else
								retD = (Math.Sqrt(arg*arg+1.0)-1.0)/arg+2.0;
						}
					}
				} else {
					// Points within 0.001 below the positive x-axis snap back to 0.0 instead of
					// near 4.
					if(dy >= -QuadrantResolution)
						retD = 0.0;
					else {
						// In quadrant 3 the angle is measured from the negative y-axis, plus 3.
						arg = -(dx/dy);
						if(arg < Resolution)
							retD = 3.0;
						else
							retD = (Math.Sqrt(arg*arg+1.0)-1.0)/arg+3.0; 
					}
				}
			}
			return retD;
		}
		#endregion
	}
}
