/*
 * Holds a circle or circular arc in 3D as a frame matrix, a radius, a start angle and a signed
 * sweep in radians; the point at parameter t lies at center + r·cos(start+t)·u + r·sin(start+t)·v.
 * Static builders derive the frame and angles from three points, from start and end angles, or
 * from an Ellano curve. Conversions go the other way, to 2D circles, polylines, sampled segments
 * and Ellano curves. Expansion, display, grips, snaps and most conversions first fold in the skin
 * matrix, wrapped by the block matrix, and some paths also fold in the joint matrix. Display tries
 * a native screen arc when the circle faces the view, draws an edge-on circle as one line, and
 * otherwise falls back to the base display; both serialization formats carry the same five fields
 * in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;
using Dramelia.StPL;
using Dramelia.Ellano;
namespace Dramelia
{
    public class Ge3dCircle : Ge3dCurve
    {
        /// <summary>
        /// Angles are in radians. startAngle is measured in the frame's u/v plane from u, and every
        /// parameter t passed to coordinatesAt is an offset from it.
        /// </summary>
        private double startAngle=0;
        /// <summary>
        /// Signed sweep: a positive value runs from u toward v and a negative one runs the other
        /// way. A magnitude of 2π or more makes the curve periodic (see isPeriodic).
        /// </summary>
        private double sweepAngle=2*Math.PI;
        /// <summary>
        /// Radius in frame units; expand, displayOn and computeArcPoints treat a magnitude below
        /// 1e-6 as nothing to draw.
        /// </summary>
        private double circleRadius=0;
        /// <summary>
        /// For a full circle this flag only picks the flag of the closing vertex in expand. For an
        /// arc it adds the two chords through the center, a pie outline, in expand, asPolyline and
        /// asEllanoCurve.
        /// </summary>
        private bool isClosed=true;
        /// <summary>
        /// Frame of the circle, as read by coordinatesAt, as2dCurve and asEllanoCurve: t is the
        /// center, u the direction of angle 0, v the direction of angle π/2 and w the normal.
        /// </summary>
        private Ge3dMatrix positionMatrix = null;
        
        public Ge3dCircle CopyCurve()
        {
            return ((Ge3dCircle)this.Clone());
        }
        /// <summary>
        /// MemberwiseClone copies the fields only, so the copy and this circle share one
        /// positionMatrix object, and a transform on either moves both. postCopy is what gives a
        /// copy its own matrix.
        /// </summary>
        public Ge3dCircle clone()
        {
            return ((Ge3dCircle)base.MemberwiseClone());
        }
        /// <summary>
        /// Stores the arguments as given: increase is the signed sweep, not an end angle, and
        /// neither its range nor the radius sign is checked.
        /// </summary>
        public Ge3dCircle(Ge3dMatrix position, double radius
			, double start, double increase, bool closed) 
        {
			this.positionMatrix=position;
            this.circleRadius=radius;
            this.startAngle=start;
            this.sweepAngle=increase;
			this.isClosed=closed;
        }
        /// <summary>
        /// Full circle starting at angle 0 with a 2π sweep; closed only sets the flag.
        /// </summary>
        public Ge3dCircle(Ge3dMatrix position, double radius, bool closed)
        {
            this.positionMatrix=position;
            this.circleRadius= radius;
            this.startAngle=0.0;
            this.sweepAngle=2*Math.PI;
            this.isClosed=closed;
        }
        /// <summary>
        /// Empty circle of radius 0 on a fresh Ge3dMatrix. Circle and Arc start from this and then
        /// set the center and radius themselves.
        /// </summary>
        public Ge3dCircle()
        { 
			this.positionMatrix=new Ge3dMatrix();
            this.circleRadius=0;
            this.startAngle=0;
            this.sweepAngle=2*Math.PI;
            this.isClosed=true;
        }
        /// <summary>
        /// Turns an end angle into a sweep that is never negative by adding 2π until the value is
        /// zero or more. Example: start 3 and end 1 give −2, then 4.283; start 1 and end 3 give 2
        /// unchanged. The result always runs from u toward v, and equal angles give a zero sweep,
        /// not a full circle.
        /// </summary>
        public static Ge3dCircle StartEnd(Ge3dMatrix position, double radius
			, double start, double end, bool closed)
        {
            double increase=end-start;
            if(increase<0)
            {
                do
                {
                    increase=increase+6.283185307179586;
                }
                while(increase<0);
            }
            return new Ge3dCircle(position, radius, start, increase, closed);
        }
        /// <summary>
        /// Full closed circle through three points, or null when no frame can be built or the
        /// points are nearly in line.
        /// </summary>
        public static Ge3dCircle Circle(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2)
        {
            // A null frame ends the build with null. Otherwise the transposed copy maps the three
            // world points into the frame's plane.
            Ge3dMatrix matrix=Ge3dMatrix.FromPoints(ref pt0, ref pt1, ref pt2);
            if(matrix==null) return null;
            Ge3dMatrix matrix2=matrix.transposedCopy();
            matrix2.applyToPoint(ref pt0);
            matrix2.applyToPoint(ref pt1);
            matrix2.applyToPoint(ref pt2);
            double det;
            double centerX;
            double centerY;
            double absDet;
            double y2;
            double x2;
            double y1;
            double x1;
            double negDet;
            double sq2;
            double sq1;
            // Only p1 and p2 are read after the mapping. The formulas treat pt0 as the local
            // origin and use Cramer's rule to solve for the point equidistant from (0,0), p1 and
            // p2; det is 2(x1·y2 − x2·y1).
            x1=pt1.x;
            y1=pt1.y;
            x2=pt2.x;
            y2=pt2.y;
            sq1=y1*y1+x1*x1;
            sq2=y2*y2+x2*x2;
            det=x1*2*y2-x2*2*y1;
            negDet=-det;
            if(det<0)
            {
                absDet=negDet;
            }
            else
            {
                absDet=det;
            }
            // A determinant below 1e-6 in size means p1 and p2 are in line with the origin, so no
            // finite center exists and null is returned.
            if(absDet<1e-06)
            {
                return null;
            }
            // Example: p1 (2,0) and p2 (0,2) give sq1 = sq2 = 4 and det = 8, so centerX = (4·2 −
            // 4·0)/8 = 1 and centerY = (4·0 − 4·2)/−8 = 1. The radius is √2, the center's distance
            // from the origin where pt0 lies.
            centerX=(sq1*y2-sq2*y1)/det;
            centerY=(sq1*x2-sq2*x1)/negDet;
            Ge3dCircle circle=new Ge3dCircle();
            circle.circleRadius=Math.Sqrt(centerY*centerY+centerX*centerX);
            Ge3dPoint point=new Ge3dPoint(centerX, centerY, 0);
            circle.positionMatrix.t=point;
            // Moves the local result back to world space. transformBy also rebuilds w from u × v
            // and resets the radius from a mapped rim point.
            circle.transformBy(matrix);
            return circle;
        }
        /// <summary>
        /// Open arc from p0 through p1 to p2. The center and radius come from the same construction
        /// as Circle, and null is returned in the same cases.
        /// </summary>
        public static Ge3dCircle Arc(Ge3dPoint p0, Ge3dPoint p1, Ge3dPoint p2)
        {
            Ge3dCircle circle;
            double startAng;
            double midAng;
            double det;
            double absDet;
            double centerY;
            double centerX;
            double endAng;
            double y2;
            double x2;
            double y1;
            double x1;
            double sq1;
            double negDet;
            double sq2;
            Ge3dMatrix matrix=Ge3dMatrix.FromPoints(ref p0, ref p1, ref p2);
            if(matrix==null) return null;
            Ge3dMatrix matrix2=matrix.transposedCopy();
            matrix2.applyToPoint(ref p0);
            matrix2.applyToPoint(ref p1);
            matrix2.applyToPoint(ref p2);
            x1=p1.x;
            y1=p1.y;
            x2=p2.x;
            y2=p2.y;
            sq1=y1*y1+x1*x1;
            sq2=y2*y2+x2*x2;
            det=x1*2*y2-x2*2*y1;
            negDet=-det;
            if(det<0)
            {
                absDet=negDet;
            }
            else
            {
                absDet=det;
            }
            if(absDet<1e-06)
            {
                return null;
            }
            centerX=(sq1*y2-sq2*y1)/det;
            centerY=(sq1*x2-sq2*x1)/negDet;
            circle=new Ge3dCircle();
            Ge3dPoint point=new Ge3dPoint(centerX, centerY, 0);
            circle.positionMatrix.t=point;
            circle.circleRadius=Math.Sqrt(centerY*centerY+centerX*centerX);
            // Start, middle and end angles are measured around the local center from the plane's x
            // axis.
            Ge2dPoint center2d=new Ge2dPoint(centerX, centerY);
            Ge2dPoint a2=p0.as2dPoint();
            startAng=center2d.angleFromXAxis(ref a2);
            Ge2dPoint a4=p1.as2dPoint();
            midAng=center2d.angleFromXAxis(ref a4);
            Ge2dPoint a3=p2.as2dPoint();
            endAng=center2d.angleFromXAxis(ref a3);
            double sweep;
            // When GeAngle.InAngle accepts the middle angle between start and end, the sweep is
            // the positive start-to-end gap. Otherwise it is the negated end-to-start gap, so the
            // arc runs the other way and still passes p1. Both gaps pass through GeAngle.Regulate.
            if (GeAngle.InAngle(midAng, startAng, endAng))
            {
                sweep=GeAngle.Regulate(endAng-startAng);
            }
            else
            {
                sweep=-GeAngle.Regulate(startAng-endAng);
            }
            circle.startAngle=startAng;
            circle.sweepAngle=sweep;
            // Arcs built here are always open. transformBy only moves the frame, so the angles
            // found in the local plane stay valid afterwards.
            circle.closed=false;
            circle.transformBy(matrix);
            return circle;
        }
        /// <summary>
        /// Builds a circle from an Ellano circle, or from a trimmed curve whose base curve is one;
        /// an untrimmed circle becomes a full closed circle.
        /// </summary>
        public static Ge3dCircle FromEllano(EllanoCurve curve)
        {
            EllanoCircle circle;
            bool flag;
            double start;
            double increase;
            Ge3dPoint vector;
            Ge3dPoint axis;
            EllanoParameterSection section;
            Ge3dPoint location;
            Ge3dPoint refDir;
            location=new Ge3dPoint();
            refDir=new Ge3dPoint();
            vector=new Ge3dPoint();
            axis=new Ge3dPoint();

            start=0;
            increase=2*Math.PI;
            flag=true;
            if(curve.isTrimmedCurve())
            {
                section=((EllanoTrimmedCurve)curve).trimmingSection;
                start=section.start;
                increase=section.increase;
                // For trimmed input, the closed flag takes the curve's isPeriodic result, and
                // start and sweep come straight from the trimming section.
                flag=curve.isPeriodic();
                // These casts throw InvalidCastException when the curve, or the curve under the
                // trim, is not a EllanoCircle.
                circle=(EllanoCircle)((EllanoTrimmedCurve)curve).curve;
            }
            else
            {
                circle=(EllanoCircle)curve;
            }
            // Both branches use refDir as the angle-0 direction and axis × refDir as the angle-π/2
            // direction. A 2D circle has no axis of its own, so the Z unit vector is used.
            if(circle.is2d())
            {
                axis=Ge3dPoint.UnitZ;
                refDir.@set(((Ellano2dCircle)circle).position.refDirection);
                vector=Ge3dPoint.CrossProduct(ref axis, ref refDir);
                location.@set(((Ellano2dCircle)circle).position.location);
            }
            else
            {
                axis.@set(((Ellano3dCircle)circle).position.axis);
                refDir.@set(((Ellano3dCircle)circle).position.refDirection);
                vector=Ge3dPoint.CrossProduct(ref axis, ref refDir);
                location.@set(((Ellano3dCircle)circle).position.location);
            }
            // The Ellano circle's radius is taken as is.
            return new Ge3dCircle(Ge3dMatrix.FromVector(ref location, ref refDir, ref vector), circle.radius
				, start, increase, flag);
        }

        public override GeometryType geometryType
        {
            get
            {
                return GeometryType.Circle3D;
            }
        }

        public double start
        {
            get
            {
                return this.startAngle;
            }
            set
            {
                startAngle=value;
            }
        }
        public double increase
        {
            get
            {
                return this.sweepAngle;
            }
            set
            {
                this.sweepAngle=value;
            }
        }
        /// <summary>
        /// end is start plus sweep. Setting it keeps start and changes only the sweep, so an end
        /// before start gives a negative sweep.
        /// </summary>
        public double end
        {
            get
            {
                return this.sweepAngle+startAngle;
            }
            set
            {
                this.sweepAngle=value-startAngle;
            }
        }
        public override bool closed
        {
            get
            {
                return this.isClosed;
            }
            set
            {
                this.isClosed=value;
            }
        }
        public double radius
        {
            get
            {
                return this.circleRadius;
            }
            set
            {
                circleRadius=value;
            }
        }
        /// <summary>
        /// Parameter 0 is the start angle; endPoint uses the full sweep and middlePoint half of it,
        /// all through coordinatesAt.
        /// </summary>
        public override Ge3dPoint startPoint
        {
            get
            {
                return this.coordinatesAt(0.0);
            }
            // GeFunction.LocalAngle turns the world point into an angle in this frame, and
            // GeFunction.SetArcEnd receives it with false for the start end; endPoint passes true.
            set { GeFunction.SetArcEnd(ref this.startAngle, ref this.sweepAngle, GeFunction.LocalAngle(this.positionMatrix, value, 1, 1), false); }
        }
        public override Ge3dPoint endPoint
        {
            get
            {
                return this.coordinatesAt(this.sweepAngle);
            }
            set { GeFunction.SetArcEnd(ref this.startAngle, ref this.sweepAngle, GeFunction.LocalAngle(this.positionMatrix, value, 1, 1), true); }
        }
        public override Ge3dPoint middlePoint
        {
            get
            {
                return this.coordinatesAt(0.5*this.sweepAngle);
            }
        }
        /// <summary>
        /// location and the three axis properties read and write members of positionMatrix
        /// directly, with no renormalizing.
        /// </summary>
        public Ge3dPoint location
        {
            get
            {
                return this.positionMatrix.t;
            }
            set
            {
                this.positionMatrix.t=value;
            }
        }
        public Ge3dPoint xVector
        {
            get
            {
                return this.positionMatrix.u;
            }
            set
            {
                this.positionMatrix.u=value;
            }
        }
        public Ge3dPoint yVector
        {
            get
            {
                return this.positionMatrix.v;
            }
            set
            {
                this.positionMatrix.v=value;
            }
        }
        public Ge3dPoint zVector
        {
            get
            {
                return this.positionMatrix.w;
            }
            set
            {
                this.positionMatrix.w=value;
			}
		}
		/// <summary>
		/// The setter stores the given matrix object itself, so a caller's later changes to that
		/// matrix also move this circle.
		/// </summary>
		public Ge3dMatrix position
		{
			get
			{
				return this.positionMatrix;
			}
			set
			{
				this.positionMatrix=value;
			}
		}
        /// <summary>
        /// t is an offset from the start angle, not an absolute angle. Example: start π/2, radius 2
        /// and t 0 give center + 2·v, and t π/2 gives center − 2·u. The frame axes are used as
        /// stored, so a non-unit u or v scales the result.
        /// </summary>
        public override Ge3dPoint coordinatesAt(double t)
        {
            Ge3dMatrix matrix;
            double sinPart;
            double cosPart;
            double rad;
            Ge3dPoint point;
            double angle;
            angle=this.startAngle+t;
            rad=this.circleRadius;
            cosPart=Math.Cos(angle)*rad;
            sinPart=Math.Sin(angle)*rad;
            matrix=this.positionMatrix;
            point=new Ge3dPoint((matrix.u.x*cosPart+matrix.t.x)+matrix.v.x*sinPart, (matrix.u.y*cosPart+matrix.t.y)+matrix.v.y*sinPart, (matrix.u.z*cosPart+matrix.t.z)+matrix.v.z*sinPart);
            return point;
        }
        /// <summary>
        /// Returns the live frame object, not a copy, so changes made through it change the circle.
        /// </summary>
        public override Ge3dMatrix localToWorldMatrix()
        {
            return this.positionMatrix;
        }
        public override bool isCircle()
        {
            return true;
        }
        public override bool isConic()
        {
            return true;
        }
        /// <summary>
        /// True only when the sweep's magnitude is 2π or more; the span is clamped to 2π, so the
        /// test is span ≥ 2π. Example: sweep 2π or −7 gives true and 6 or −6 gives false. A sweep
        /// of 0 takes the middle branch with span 0 and gives false.
        /// </summary>
        public bool isPeriodic()
        {
            double span;
            double sweep;
            sweep=this.sweepAngle;
            if(sweep>0.0)
            {
                if(sweep<2*Math.PI)
                {
                    span=sweep;
                }
                else
                {
                    span=6.283185307179586;
                }
            }
            else if(sweep>-(2*Math.PI))
            {
                span=-sweep;
            }
            else
            {
                span=6.283185307179586;
            }
            return !(span<6.283185307179586);
		}
		/// <summary>
		/// After the base copy step, this gives the copy its own frame, so later transforms of the
		/// copy leave the source circle alone; a null frame stays null.
		/// </summary>
		public override StObject postCopy() 
		{
			base.postCopy();
			if (this.positionMatrix!=null)
			{
				Ge3dMatrix matrix=(Ge3dMatrix)this.positionMatrix.Clone();
				this.positionMatrix=matrix;
			}
			return this;
        }
        /// <summary>
        /// The rim point at angle 0 is taken to world space before the frame changes, then moved by
        /// the same matrix, and its distance to the new center becomes the radius. Example: a
        /// uniform scale by 2 turns radius 3 into 6. u and v are normalized and w is rebuilt as u ×
        /// v, so the scale survives only in the radius.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            Ge3dPoint point;
            Ge3dPoint point2=new Ge3dPoint(this.circleRadius, 0.0, 0.0);
            point2.transformBy(this.positionMatrix);
            this.positionMatrix.product(m);
            this.positionMatrix.u.normalize();
            this.positionMatrix.v.normalize();
            point=Ge3dPoint.CrossProduct(ref this.positionMatrix.u, ref this.positionMatrix.v);
            this.positionMatrix.w.@set(ref point);
            this.positionMatrix.w.normalize();
            point2.transformBy(m);
            this.circleRadius=point2.distance(ref this.positionMatrix.t);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            // The rim point is taken in world space before the frame moves, then mapped by the
            // same 2D matrix, and its distance to the new center becomes the radius. The whole
            // frame is mapped, as in Ge3dEllipse, so a rotation or mirror turns the arc too.
            Ge3dPoint point=new Ge3dPoint(this.circleRadius, 0.0, 0.0);
            point.transformBy(this.positionMatrix);
            this.positionMatrix.product(m);
            // Unlike the 3D overload, w is only normalized here, not rebuilt from u × v.
            this.positionMatrix.u.normalize();
            this.positionMatrix.v.normalize();
            this.positionMatrix.w.normalize();
            point.transformBy(m);
            this.circleRadius=point.distance(ref this.positionMatrix.t);
        }
        /// <summary>
        /// Returns a copy with the skin matrix folded into its frame. When a block matrix exists,
        /// the skin is first wrapped as transpose(block) · skin · block. With no skin matrix the
        /// copy comes back as cloned.
        /// </summary>
        public override GeEntity applySkin()
        {
            Ge3dMatrix mtrx; 
			Ge3dMatrix matrix2; 
			Ge3dMatrix matrix3;
			Ge3dCircle ret=(Ge3dCircle)this.Clone();
            matrix2=this.getBlockMatrix();
            matrix3=null;
            if(matrix2!=null)
            {
                matrix3=matrix2.transposedCopy();
            }
            mtrx=this.getSkinMatrix(0);
            if (mtrx!=null)
			{
				if (matrix2!=null)
				{
					mtrx=matrix3*mtrx*matrix2;
				}
                ret.positionMatrix.product(mtrx);
            }
            return ret;
        }
        /// <summary>
        /// Mirror of applySkin: the same wrapped skin matrix is transposed before it is folded into
        /// the copy's frame.
        /// </summary>
        public override GeEntity unapplySkin()
        {
            Ge3dMatrix mtrx; 
			Ge3dMatrix matrix2; 
			Ge3dMatrix matrix3;
			Ge3dCircle ret=(Ge3dCircle)this.Clone();
            matrix2=this.getBlockMatrix();
            matrix3=null;
            if(matrix2!=null)
            {
                matrix3=matrix2.transposedCopy();
            }
            mtrx=this.getSkinMatrix(0);
            if(mtrx!=null)
            {
                if(matrix2!=null)
                {
                    mtrx=matrix3*mtrx*matrix2;
                }
                mtrx.transpose();
                ret.positionMatrix.product(mtrx);
            }
            return ret;
        }
        /// <summary>
        /// Appends vertices of the circle or arc to buffer from buffer.count on; a startIndex of 0
        /// first re-initializes the buffer. Points are made in the local plane and moved to world
        /// at the end, and only the vertices added by this call are moved.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
			int index;
			int high;
			int low;
			int segments;
			int firstIndex;
			double step;
			double cosStep;
			double sinStep;
			double sweep;
			double sweepAbs;
			double fromAngle;
			double toAngle;
			double temp;
			double rad;
			Ge3dMatrix skinMatrix;
			Ge3dMatrix blockMatrix;
			Ge3dMatrix blockInverse;
			Ge3dMatrix matrix;
            rad=this.circleRadius;
            if(rad<0)
            {
                rad=-rad;
            }
            // A radius whose magnitude is below 1e-6 adds nothing and returns before the buffer is
            // initialized, even when startIndex is 0.
            if(rad<1e-06)
            {
                return;
            }
            // GlobalLocker is taken first, then GlobalLocker2, and the using blocks release them
            // in reverse for the whole expansion.
            using (Lock lock1=new Lock(StObject.GlobalLocker))
            {
                using (Lock lock2=new Lock(StObject.GlobalLocker2))
                {
                    matrix=this.positionMatrix;
                    blockMatrix=this.getBlockMatrix();
                    blockInverse=null;
                    if(blockMatrix!=null)
                    {
                        blockInverse=blockMatrix.transposedCopy();
                    }
                    skinMatrix=this.getSkinMatrix(0);
                    if(skinMatrix!=null)
                    {
                        if(blockMatrix!=null)
                        {
                            skinMatrix=blockInverse*skinMatrix*blockMatrix;
                        }
                        // With a skin, a clone of the frame takes the skin, so the stored
                        // positionMatrix stays as it is.
                        matrix=(Ge3dMatrix)this.positionMatrix.Clone();
                        matrix.product(skinMatrix);
                    }
                    if(startIndex==0)
                    {
                        buffer.initialize();
                    }
                    bool periodic=this.isPeriodic();
                    sweep=this.sweepAngle;
                    if(sweep<0)
                    {
                        sweepAbs=-sweep;
                    }
                    else
                    {
                        sweepAbs=sweep;
                    }
                    // Full circles use CURVESEGS segments. Arcs get the share matching sweep/2π,
                    // truncated, and never fewer than 2. Example: CURVESEGS 72 and a sweep of π/2
                    // give 18 segments of π/36 each.
                    segments=GbSystemVariable.GetInt32(GbSystemVariable.VarName.CURVESEGS);
                    if(!periodic)
                    {
                        segments=(int)((((double)segments)*sweepAbs)/6.2831853071795862);
                    }
                    if(segments<2)
                    {
                        segments=2;
                    }
                    step=sweepAbs/((double)segments);
                    // Each new point is the previous one turned by one step with this fixed cosine
                    // and sine, so the loop makes no trig calls. The arc's last point is later
                    // computed directly from toAngle, not by rotation.
                    cosStep=Math.Cos(step);
                    sinStep=Math.Sin(step);
                    firstIndex=buffer.count;
                    fromAngle=this.startAngle;
                    toAngle=this.sweepAngle+fromAngle;
                    // A negative sweep is generated forward from its end angle and then reversed,
                    // so points are always produced from u toward v.
                    if(this.sweepAngle<0)
                    {
                        temp=fromAngle;
                        fromAngle=toAngle;
                        toAngle=temp;
                    }
                    double x=Math.Cos(fromAngle);
                    double y=Math.Sin(fromAngle);
                    Ge3dPoint point=Ge3dPoint.Zero;
                    point.x=this.circleRadius*x;
                    point.y=this.circleRadius*y;
                    // The first point plus segments − 1 rotated points gives segments vertices,
                    // all in the local plane with z 0.
                    buffer.addPoint(ref point, VertexType.Fillet);
                    Ge3dPoint point2;
                    if(1<segments)
                    {
                        index=segments-1;
                        do
                        {
                            double px=point.x;
                            double py=point.y;
                            point.x=px*cosStep-py*sinStep;
                            point.y=py*cosStep+px*sinStep;
                            buffer.addPoint(ref point, VertexType.Fillet);
                            index--;
                        }
                        while(index>0);
                    }
                    // A full circle closes by repeating its first vertex after any reversal,
                    // flagged Decompose when closed and Normal when not.
                    if(periodic)
                    {
                        if(this.sweepAngle<0)
                        {
                            low=firstIndex;
                            high=buffer.count-1;
                            if(firstIndex<high)
                            {
                                do
                                {
                                    Ge3dPoint vertex=buffer.vertices[high];
                                    buffer.vertices[high]=buffer.vertices[low];
                                    buffer.vertices[low]=vertex;
                                    VertexType flag=buffer.flags[high];
                                    buffer.flags[high]=buffer.flags[low];
                                    buffer.flags[low]=flag;
                                    low++;
                                    high--;
                                }
                                while(low<high);
                            }
                        }
                        point2=buffer.vertices[firstIndex];
                        if(this.closed)
                        {
                            buffer.addPoint(ref point2, VertexType.Decompose);
                        }
                        else
                        {
                            buffer.addPoint(ref point2, VertexType.Normal);
                        }
                    }
                    else
                    {
                        // An arc adds its exact end point, for segments + 1 vertices, before any
                        // reversal for a negative sweep.
                        double z=this.circleRadius;
                        point.x=Math.Cos(toAngle)*z;
                        point.y=Math.Sin(toAngle)*z;
                        buffer.addPoint(ref point, VertexType.Normal);
                        if(this.sweepAngle<0)
                        {
                            low=firstIndex;
                            high=buffer.count-1;
                            if(firstIndex<high)
                            {
                                do
                                {
                                    Ge3dPoint point3=buffer.vertices[high];
                                    buffer.vertices[high]=buffer.vertices[low];
                                    buffer.vertices[low]=point3;
                                    VertexType type2=buffer.flags[high];
                                    buffer.flags[high]=buffer.flags[low];
                                    buffer.flags[low]=type2;
                                    low++;
                                    high--;
                                }
                                while(low<high);
                            }
                        }
                        // A closed arc then adds the local origin, which is the center, and the
                        // first vertex again, giving the pie outline.
                        if(this.closed)
                        {
                            Ge3dPoint center=Ge3dPoint.Zero;
                            buffer.addPoint(ref center, VertexType.Normal);
                            point2=buffer.vertices[firstIndex];
                            buffer.addPoint(ref point2, VertexType.Decompose);
                        }
                    }
                    // Each vertex from firstIndex on is moved from the local plane to world by the
                    // frame, skinned when a skin exists.
                    index = firstIndex;
                    if(firstIndex<buffer.count)
                    {
                        do
                        {
                            buffer.vertices[index].transformBy(matrix);
                            index++;
                        }
                        while(index<buffer.count);
                    }
                }
            }
        }
        /// <summary>
        /// Points at angles 0, π/2, π and 3π/2 of the full circle, whatever the start and sweep.
        /// The array elements start as zero values, so each line sets one coordinate. They are
        /// returned in world space through this object's frame.
        /// </summary>
        public Ge3dPoint[] getQuadrant()
        {
            Ge3dPoint[] pointArray=new Ge3dPoint[4];
            pointArray[0].x=this.circleRadius;
            pointArray[1].y=this.circleRadius;
            pointArray[2].x=-this.circleRadius;
            pointArray[3].y=-this.circleRadius;
			Ge3dMatrix matrix=this.localToWorldMatrix();
            pointArray[0].transformBy(matrix);
            pointArray[1].transformBy(matrix);
            pointArray[2].transformBy(matrix);
            pointArray[3].transformBy(matrix);
            return pointArray;
        }
        /// <summary>
        /// Snaps to the centre, then to the quadrant points that lie on the circle or arc, each
        /// when its bit is set in ObjectSnap, before the curve's other snaps.
        /// </summary>
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            // The center, periodic flag and quadrants all come from the skinned copy, and the
            // joint matrix for the view's projection is passed along. The base snaps run only when
            // this one finds nothing.
            Ge3dCircle circle=(Ge3dCircle)this.applySkin();
            return GbGraphicsWork.oSnapCenterQuadrant(view, point, ref snapPoint, circle, circle.isPeriodic(), circle.location, circle.getQuadrant(), this.getJointMatrix(view.projection))
                || base.oSnap(view, point, ref snapPoint);
        }
        /// <summary>
        /// The 2D circle is built from the skinned frame but with this circle's own angles and
        /// radius.
        /// </summary>
        public override Ge2dCurve as2dCurve()
        {
            double startValue;
            double sweepValue;
            Ge3dCircle circle=(Ge3dCircle)this.applySkin();
            startValue=this.startAngle;
            sweepValue=this.sweepAngle;
            Ge3dMatrix matrix=circle.positionMatrix;
            // A normal pointing toward −Z makes the arc run the other way when seen from +Z, so
            // start and sweep are negated. Example: start π/4, sweep π/2 becomes start −π/4, sweep
            // −π/2.
            if(matrix.w.z<0.0)
            {
                startValue=-startValue;
                sweepValue=-sweepValue;
            }
            return new Ge2dCircle(new Ge2dMatrix(matrix), this.circleRadius
				, startValue, sweepValue, this.isClosed);
        }
		/// <summary>
		/// A full circle becomes its four quadrant points, with Fillet on the second and fourth. An
		/// arc becomes start, middle and end with Fillet on the middle, plus the center flagged
		/// Normal when closed. All points come from the skinned copy.
		/// </summary>
		public override Ge3dPolyline asPolyline()
		{
			VertexType[] typeArray;
			Ge3dPoint[] pointArray;
			if (this.isPeriodic())
			{
				Ge3dCircle circle=(Ge3dCircle)this.applySkin();
				pointArray=circle.getQuadrant();
				typeArray=new VertexType[4];
				typeArray[0]=VertexType.Normal;
				typeArray[1]=VertexType.Fillet;
				typeArray[2]=VertexType.Normal;
				typeArray[3]=VertexType.Fillet;
			}
			else
			{
				Ge3dCircle circle=(Ge3dCircle)this.applySkin();
				if (this.closed)
				{
					pointArray=new Ge3dPoint[4];
					Ge3dPoint point;
					Ge3dPoint point2;
					Ge3dPoint point3=circle.startPoint;
					pointArray[0]=point3;
					point2=circle.middlePoint;
					pointArray[1]=point2;
					point=circle.endPoint;
					pointArray[2]=point;
					pointArray[3]=circle.positionMatrix.t;
					typeArray=new VertexType[4];
					typeArray[0]=VertexType.Normal;
					typeArray[1]=VertexType.Fillet;
					typeArray[2]=VertexType.Normal;
					typeArray[3]=VertexType.Normal;
				}
				else
				{
					pointArray=new Ge3dPoint[3];
					Ge3dPoint point6;
					Ge3dPoint point5;
					Ge3dPoint point7=circle.startPoint;
					pointArray[0]=point7;
					point5=circle.middlePoint;
					pointArray[1]=point5;
					point6=circle.endPoint;
					pointArray[2]=point6;
					typeArray=new VertexType[3];
					typeArray[0]=VertexType.Normal;
					typeArray[1]=VertexType.Fillet;
					typeArray[2]=VertexType.Normal;
				}
			}
			return new Ge3dPolyline(pointArray, typeArray, closed);
		}
        /// <summary>
        /// Returns world points along the curve in the direction of the sweep. The count is set by
        /// the tolerance and capped by CURVESEGS.
        /// </summary>
        public override Ge3dPoint[] asLineSegments(double tol)
        {
            int index;
            double step;
            int tolSegments;
            int varSegments;
            Ge3dPoint[] pointArray;
            int count;
            double radius;
            double sweepAbs;
            double span;
            double fromAngle;
            double sweep;
            double absTol;
            Ge3dMatrix matrix5;
            bool periodic;
            Ge3dCircle circle=(Ge3dCircle)this.applySkin();
            fromAngle=this.startAngle;
            sweep=this.sweepAngle;
            // span is the sweep magnitude clamped to 2π. For a negative sweep the sampling start
            // moves back by span, so points are always taken from u toward v and reversed at the
            // end. Example: start 1, sweep −0.5 samples from 0.5 up to 1.
            if(sweep>0)
            {
                if(sweep<6.283185307179586)
                {
                    span=sweep;
                }
                else
                {
                    span=6.283185307179586;
                }
            }
            else
            {
                if(sweep>-(6.283185307179586))
                {
                    span=-sweep;
                }
                else
                {
                    span=6.283185307179586;
                }
                fromAngle=fromAngle-span;
            }
            // 36 segments are kept when the tolerance is about zero or not below the radius.
            tolSegments=36;
            if(tol<0)
            {
                absTol=-tol;
            }
            else
            {
                absTol=tol;
            }
            if(absTol>1e-06)
            {
                radius=this.circleRadius;
                if(tol<radius)
                {
                    // A chord over angle θ leaves a gap of r(1 − cos(θ/2)); setting that gap to
                    // tol gives θ = 2·acos((r − tol)/r). Example: r 10 and tol 0.1 give acos(0.99)
                    // ≈ 0.1415 and θ ≈ 0.283, so a full circle takes (int)(6.283/0.283) + 1 = 23
                    // segments.
                    tolSegments=(int)(span/(Math.Acos((radius-tol)/radius)*2))+1;
                }
            }
            periodic=this.isPeriodic();
            if(sweep<0)
            {
                sweepAbs=-sweep;
            }
            else
            {
                sweepAbs=sweep;
            }
            varSegments=GbSystemVariable.GetInt32(GbSystemVariable.VarName.CURVESEGS);
            if(!periodic)
            {
                varSegments=(int)(((double)varSegments)*sweepAbs/(6.2831853071795862));
            }
            if(varSegments<2)
            {
                varSegments=2;
            }
            // The CURVESEGS count, scaled by sweep/2π for arcs and at least 2, is an upper bound,
            // so a finer tolerance cannot raise the count above it.
            if(tolSegments>varSegments)
            {
                tolSegments=varSegments;
            }
            step=span/((double)tolSegments);
            // There are segments + 1 points, so a full circle ends on a repeat of its first point;
            // a zero sweep gives points that all coincide.
            count=tolSegments+1;
            pointArray=new Ge3dPoint[count];
            index=0;
            if(0<count)
            {
                // Points use the skinned frame but this circle's own radius and angles.
                matrix5=circle.positionMatrix;
                do
                {
                    double radian=((double)index)*step+fromAngle;
                    radius=this.circleRadius;
                    double cosPart=Math.Cos(radian)*radius;
                    double sinPart=Math.Sin(radian)*radius;
                    pointArray[index].x=
                        (matrix5.u.x*cosPart+matrix5.t.x)+matrix5.v.x*sinPart;
                    pointArray[index].y=
                        (matrix5.u.y*cosPart+matrix5.t.y)+matrix5.v.y*sinPart;
                    pointArray[index].z=
                        (matrix5.u.z*cosPart+matrix5.t.z)+matrix5.v.z*sinPart;
                    index++;
                }
                while(index<count);
            }
            if(this.sweepAngle<0)
            {
                Array.Reverse(pointArray);
            }
            return pointArray;
        }
        /// <summary>
        /// Already a basic curve, so the same object is returned, not a copy.
        /// </summary>
        public override Ge3dCurve asBasicCurve(double tol)
        {
            return this;
        }
        /// <summary>
        /// A full circle maps to one Ellano circle at the skinned center, with w as axis and u as
        /// reference direction. An arc becomes a trimmed circle over start and sweep. A closed arc
        /// becomes a closed composite of that arc and a polyline from the end through the center
        /// back to the start, trimmed from 0 with increase 2.
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            Ge3dCircle circle=(Ge3dCircle)this.applySkin();
            List<EllanoPoint> points;
            List<EllanoTrimmedCurve> curves;
            Ellano3dTrimmedCurve tcurve;
            Ellano3dCircle c=new Ellano3dCircle(new Ellano3dAxis2Placement(
                (Ellano3dPoint)circle.positionMatrix.t, (Ellano3dPoint)circle.positionMatrix.w, (Ellano3dPoint)circle.positionMatrix.u), this.circleRadius);
            if (isPeriodic())
            {
                return c;
            }
            tcurve = Ellano3dTrimmedCurve.StartIncrease(c,
                this.startAngle, this.sweepAngle);
            if (this.closed)
            {
                points = new List<EllanoPoint>(3);
                points.Add((EllanoPoint)circle.endPoint);
                points.Add((EllanoPoint)circle.positionMatrix.t);
                points.Add((EllanoPoint)circle.startPoint);
                var curve3d = new Ellano3dPolyline(points, false);
                var curve2 = Ellano3dTrimmedCurve.StartIncrease(curve3d, 0, 2);

                curves = new List<EllanoTrimmedCurve>(2);
                curves.Add(tcurve);
                curves.Add(curve2);
                return new Ellano3dCompositeCurve(curves, true);
            }
            return tcurve;
        }
        /// <summary>
        /// A full circle offers only its center as a grip, and an arc offers start, middle and end.
        /// The points are moved by the block-wrapped skin matrix and then by the joint matrix;
        /// setGripPoints undoes the two in reverse order.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            Ge3dPoint[] mpts;
            int length;
            Ge3dMatrix blockMatrix;
            Ge3dMatrix matrix2;
			Ge3dMatrix jntMatrix;
            Ge3dPoint zero;
            if(!this.isPeriodic())
            {
                mpts=new Ge3dPoint[3];
                Ge3dPoint point2;
                Ge3dPoint point=this.startPoint;
                mpts[0]=point;
                point2=this.middlePoint;
                mpts[1]=point2;
                point=this.endPoint;
                mpts[2]=point;
            }
            else
            {
                mpts=new Ge3dPoint[1];
                zero=this.positionMatrix.t;
                mpts[0]=zero;
            }
            blockMatrix=this.getBlockMatrix();
            matrix2=null;
            if(blockMatrix!=null)
            {
                matrix2=blockMatrix.transposedCopy();
            }
            Ge3dMatrix skins=this.getSkinMatrix(0);
            if(skins!=null)
            {
                if(blockMatrix!=null)
                {
                    skins=matrix2*skins*blockMatrix;
                }
                length=0;
                if(0<mpts.Length)
                {
                    do
                    {
                        skins.applyToPoint(ref mpts[length]);
                        length++;
                    }
                    while(length<mpts.Length);
                }
            }
            jntMatrix=this.getJointMatrix(null);
            if(jntMatrix!=null)
            {
                length=0;
                if(0<mpts.Length)
                {
                    do
                    {
                        jntMatrix.applyToPoint(ref mpts[length]);
                        length++;
                    }
                    while(length<mpts.Length);
                }
            }
            return mpts;
            
        }

        /// <summary>
        /// Undoes the grip mapping in reverse order: first the transposed joint matrix, then the
        /// transposed skin matrix. The points array is changed in place, so callers see the local
        /// values afterwards.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
			Ge3dMatrix matrix;
            int length;
			Ge3dMatrix matrix2;
			Ge3dMatrix jntMatrix;
			Ge3dMatrix matrix4;
            Ellano3dAxis2Placement placement;
            Ellano3dCircle circle;
            Ellano3dTrimmedCurve tcurve;
			jntMatrix = this.getJointMatrix(null);
			if (jntMatrix!=null)
			{
				jntMatrix.transpose();
				length=0;
				if (0<points.Length)
				{
					do
					{
						jntMatrix.applyToPoint(ref points[length]);
						length++;
					}
					while (length<points.Length);
				}
			}
            matrix2=this.getBlockMatrix();
            matrix4=null;
            if(matrix2!=null)
            {
                matrix4=matrix2.transposedCopy();
            }
            matrix=this.getSkinMatrix(0);
            if(matrix!=null)
            {
                if(matrix2!=null)
                {
                    matrix=matrix4*matrix*matrix2;
                }
                matrix.transpose();
                length=0;
                if(0<points.Length)
                {
                    do
                    {
                        matrix.applyToPoint(ref points[length]);
                        length++;
                    }
                    while(length<points.Length);
                }
            }
            // An arc is rebuilt from the three grips through FromArc3p. When no trimmed circle
            // results, the curve stays as it was, and the closed flag is not changed here.
            if(!this.isPeriodic())
            {
                tcurve=Ellano3dTrimmedCurve.FromArc3p((Ellano3dPoint)points[0]
                    , (Ellano3dPoint)points[1], (Ellano3dPoint)points[2]);
                if(tcurve != null)
                {
                    circle=tcurve.curve as Ellano3dCircle;
                    if(circle!=null)
                    {
                        this.circleRadius=circle.radius;
                        placement=circle.position;
                        Ge3dPoint axis=new Ge3dPoint((EllanoPoint)placement.axis);
                        Ge3dPoint refDirection=new Ge3dPoint((EllanoPoint)placement.refDirection);
                        Ge3dPoint yDirection=Ge3dPoint.CrossProduct(ref axis, ref refDirection);
                        Ge3dPoint origin=new Ge3dPoint((EllanoPoint)placement.location);
                        Ge3dMatrix matrix3=Ge3dMatrix.FromVector(ref origin, 
                            ref refDirection, ref yDirection);
                        EllanoParameterSection section=tcurve.trimmingSection;
                        this.positionMatrix=matrix3;
                        this.startAngle=section.start;
                        this.sweepAngle=section.increase;
                    }
                }
            }
            else
            {
                // A full circle only moves: its center follows the first grip and the radius
                // stays.
                Ge3dPoint point=points[0];
                this.positionMatrix.t=point;
            }
        }
        /// <summary>
        /// Edits the circle in its own local frame. A copy is moved there and turned into a 2D
        /// circle, and the base coordinate of param is moved into the same frame and picked by
        /// direction 0, 1 or 2 (x, y or z). The 2D result is mapped back to world and copied into
        /// this circle; on failure this circle is not changed.
        /// </summary>
        public override bool parametric(GbParametricParam param)
        {
            double savedCoord;
			Ge3dCircle p2d;
			Ge3dMatrix matrix;
            int key;
            Ge2dCircle circle2dCurve;
            Ge3dCircle copy;
            Ge3dMatrix matrix2;
            bool result;
            matrix=this.localToWorldMatrix();
            matrix2=matrix.transposedCopy();
            copy=(Ge3dCircle)this.Clone();
            copy.transformBy(matrix2);
            circle2dCurve=(Ge2dCircle)copy.as2dCurve();
            Ge3dPoint baseCoordPt=new Ge3dPoint(param.baseCoord);
            baseCoordPt.transformBy(matrix2);
            savedCoord=param.baseCoord;
            key=param.direction;
			// Any other direction value leaves baseCoord as given.
			switch (key)
			{
				case 0:
				{
					param.baseCoord = baseCoordPt.x; 
					break;
				}
				case 1:
				{
					param.baseCoord = baseCoordPt.y; 
					break;
				}
				case 2:
				{
					param.baseCoord = baseCoordPt.z; 
					break;
				}
			}
            // param.baseCoord gets its caller's value back right after the 2D call, whatever the
            // result.
            result=circle2dCurve.parametric(param);
            param.baseCoord=savedCoord;
            if(!result)
            {
                return false;
            }
            // The 3D form of the edited 2D circle is cast to Ge3dCircle, and transformBy takes it
            // from the local frame back to world.
            p2d = (Ge3dCircle)circle2dCurve.as3dCurve();
            p2d.transformBy(matrix);
            Ge3dMatrix position=p2d.positionMatrix;
            
			double angle3;
            angle3=position.u.innerAngle(ref position.v);
            // If the world frame's u and v are no longer at right angles within ATol, v is rebuilt
            // as u × w. It is negated when it points more than 90° from the old v, so the arc
            // stays on the same side.
            if (Math.Abs(Math.PI/2-angle3)>Tolerance2.ATol)
            {
                position=p2d.positionMatrix;
				Ge3dPoint vector;
                Ge3dPoint point2=position.v;
				vector=Ge3dPoint.CrossProduct(ref position.u, 
					ref position.w);

				p2d.positionMatrix.v.@set(ref vector);
				angle3=p2d.positionMatrix.v.innerAngle(ref point2);
				if(angle3>Math.PI/2)
				{
                    p2d.positionMatrix.v.negate();
				}
            }
            this.startAngle=p2d.startAngle;
            this.sweepAngle=p2d.sweepAngle;
            this.circleRadius=p2d.circleRadius;
            this.positionMatrix=p2d.positionMatrix;
            return true;
        }

        public override void setZ(double z)
        {
            this.positionMatrix.t.z=z;
        }
		/// <summary>
		/// Swaps the ends: the start moves to the old end and the sweep is negated, so the same
		/// points are traced backward. Example: start 0, sweep π/2 becomes start π/2, sweep −π/2.
		/// </summary>
		public override void reversed(bool withSkins)
		{
			double sweep;
			double fDirection;
            Ge3dMatrix matrix;
            Ge3dPoint vector;
            sweep=this.sweepAngle;
            bool flag=sweep<0.0;
            this.startAngle=this.startAngle+sweep;
            fDirection=-(sweep);
            this.sweepAngle=fDirection;
            // This test holds when negation leaves the sign test unchanged, which for a finite
            // sweep means a sweep of zero. The frame is then mirrored by negating u and rebuilding
            // w as u × v.
            if(flag==(fDirection<0.0))
            {
                this.positionMatrix.u.negate();
                this.positionMatrix.v.normalize();
                matrix=this.positionMatrix;
				vector=Ge3dPoint.CrossProduct(ref matrix.u, ref matrix.v);
				this.positionMatrix.w=vector;
			}
		}
        /// <summary>
        /// Radius of the circle through three points, with its world center written to center. A
        /// result of 0 means no plane or no circle could be made, and center is then left as it
        /// was. The points arrive as copies, so the caller's points do not move.
        /// </summary>
        public static double RadiusFrom(Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint pt3, ref Ge3dPoint center)
        {
            Ge3dMatrix matrix=Ge3dMatrix.FromPoints(ref pt1, ref pt2, ref pt3);
            if(matrix==null) return 0;
            Ge3dMatrix matrix2=matrix.transposedCopy();
            pt1.transformBy(matrix2);
            pt2.transformBy(matrix2);
            pt3.transformBy(matrix2);
            Ellano2dCircle circle=Ellano2dCircle.FromPoints((Ellano2dPoint)pt1, (Ellano2dPoint)pt2, (Ellano2dPoint)pt3);
            if(circle==null)
            {
                return 0;
            }
            center.@set(circle.position.location);
            center.transformBy(matrix);
            return circle.radius;
        }
        
        /// <summary>
        /// Uses the first three points and ignores the rest; fewer than three gives 0 with center
        /// unchanged.
        /// </summary>
        public static double RadiusFrom(Ge3dPoint[] points, ref Ge3dPoint center)
        {
            if(points.Length<3)
            {
                return 0;
            }
            Ge3dPoint pt=points[0];
            Ge3dPoint pt2=points[1];
            Ge3dPoint pt3=points[2];
            return Ge3dCircle.RadiusFrom(pt, pt2, pt3, ref center);
        }
		/// <summary>
		/// Writes version 0, then start, sweep, radius, closed flag and frame; readFrom must read
		/// them in this same order.
		/// </summary>
		public override void writeTo(BinaryWriter writer)
		{
            StObject.WriteVersionNumber(writer, 0);
            writer.Write(this.startAngle);
            writer.Write(this.sweepAngle);
            writer.Write(this.circleRadius);
            writer.Write(this.isClosed);
            this.positionMatrix.writeTo(writer);
        }
        public override void readFrom(BinaryReader reader)
        {
            // The version number is read and not compared; the fields follow in writeTo's order.
            StObject.ReadVersionNumber(reader);
            this.startAngle=reader.ReadDouble();
            this.sweepAngle=reader.ReadDouble();
            this.circleRadius=reader.ReadDouble();
            this.isClosed=reader.ReadBoolean();
            Ge3dMatrix matrix=new Ge3dMatrix();
            this.positionMatrix=matrix;
            matrix.readFrom(reader);
        }
        /// <summary>
        /// The fields go to a memory buffer first, without a version number, and WriteToBlock
        /// passes that buffer on to writer. readFromSpeed reads a 7-bit encoded length and then
        /// that many bytes, so both sides must agree on this framing.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
			using (MemoryStream stream=new MemoryStream(96))
			{
                using (BinaryWriter writer2 = new BinaryWriter(stream, 
                    StSystem.Encoding))
                {
                    writer2.Write(this.startAngle);
                    writer2.Write(this.sweepAngle);
                    writer2.Write(this.circleRadius);
                    writer2.Write(this.isClosed);
                    this.positionMatrix.writeToSpeed(writer2);
                    StObject.WriteToBlock(writer2, writer);
                }
            }
        }
        public override void readFromSpeed(BinaryReader reader
            , GbModel model)
        {
            // The whole block is read from reader before parsing, so reader ends past the block
            // even when the inner parse stops early.
            int length = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream stream=new MemoryStream(
                reader.ReadBytes(length)))
            {
                using (BinaryReader reader2 = new BinaryReader(stream
                    , StSystem.Encoding))
                {
                    // A short block ends the parse with no error. Fields read before the end keep
                    // their new values, and the rest keep their old ones.
                    try
                    {
                        this.startAngle=reader2.ReadDouble();
                        this.sweepAngle=reader2.ReadDouble();
                        this.circleRadius=reader2.ReadDouble();
                        this.isClosed=reader2.ReadBoolean();
                        Ge3dMatrix matrix=new Ge3dMatrix();
                        this.positionMatrix=matrix;
                        matrix.readFromSpeed(reader2, model);
                    }
                    catch(EndOfStreamException)
                    {
                    }
				}
            }
		}
        /// <summary>
        /// Picking goes straight to the base display. Otherwise a solid pen on a circle facing a
        /// non-perspective view tries a native arc, an edge-on circle outside ShiftPerspective is
        /// drawn as one line, and everything else falls back to the base display.
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, 
            GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            if(gc.isPicking)
            {
                base.displayOn(gc, buffer, pen, brush);
                return;
            }
            double rad = this.circleRadius;
            if (rad < 0)
            {
                rad = -rad;
            }
            if (rad < 1e-06)
            {
                return;
            }
            GbProjection gp = gc.projection;
            bool item=pen.dashStyle==PenStyle.Solid;
            Ge3dPoint arcStart = Ge3dPoint.Zero;
            Ge3dPoint arcEnd = Ge3dPoint.Zero;
            Ge3dPoint boxMin = Ge3dPoint.Zero;
            Ge3dPoint boxMax = Ge3dPoint.Zero;
			Ge3dPoint arcCenter = Ge3dPoint.Zero;
			// Only solid pens try the native arc, and only when canDrawAsArc accepts the screen
			// geometry.
			if (item)
			{
                item=this.isFacingView(gp);
                if(item)
                {
                    this.computeArcPoints(gp, ref arcStart, ref arcEnd, ref boxMin, ref boxMax, ref arcCenter);
                    if(this.canDrawAsArc(gc, arcStart, arcEnd, boxMin, boxMax, arcCenter))
                    {
                        this.drawArc(gc, buffer, pen, brush, arcStart, arcEnd, boxMin, boxMax, arcCenter);
                        return;
                    }
                }
			}
            Ge3dMatrix matrix5;
            Ge3dMatrix matrix2;
            Ge3dMatrix matrix4;
            Ge3dMatrix matrix;
            // The frame is cloned so the skin and joint matrices can be folded in without changing
            // the stored frame.
            matrix5 = (Ge3dMatrix)this.positionMatrix.Clone();
            matrix2 = this.getBlockMatrix();
            matrix4 = null;
            if (matrix2 != null)
            {
                matrix4 = matrix2.transposedCopy();
            }
            matrix = this.getSkinMatrix(0);
            if (matrix != null)
            {
                if (matrix2 != null)
                {
                    matrix = matrix4 * matrix * matrix2;
                }
                matrix5.product(matrix);
            }
            Ge3dMatrix jmatrix = this.getJointMatrix(gc.projection);
            if (jmatrix!=null)
            {
                matrix5.product(jmatrix);
            }
            Ge3dPoint vz = matrix5.w;
			Ge3dPoint uz = gp.m_vcsInv.w;
            // When isVertical holds for the normal against the view's z axis, the circle is drawn
            // as one line across its bounding box.
            if (vz.isVertical(ref uz))
            {
                ProjectionType type = gp.m_projectionType;
                if (type != ProjectionType.ShiftPerspective)
                {
                    if (type != ProjectionType.Parallel2D)
                    {
                        // Outside Parallel2D the normal is first taken into view coordinates, so
                        // its angle is measured on screen.
                        gp.m_vcs.applyToVector(ref vz);
                    }
                    double angle;
                    angle = Math.Atan2(vz.y, vz.x);
                    Ge3dBox box = new Ge3dBox();
                    this.boundingBox(box, gp);
                    if (box.isInfinity())
                    {
                        return;
                    }
                    Ge3dPoint p1 = box.origin();
                    Ge3dPoint p0 = box.corner();
                    // The box corners give one diagonal. When the normal's screen angle lies in
                    // (0, π/2) or below −π/2, the y values are swapped to use the other diagonal.
                    if ((angle < Math.PI / 2 && angle > 0.0)
                        || angle < -Math.PI / 2)
                    {
                        double yTemp = p0.y;
                        p0.y = p1.y;
                        p1.y = yTemp;
                    }

                    // A zero result from clipping3D ends drawing with nothing shown.
                    if (gp.clipping3D(ref p1, ref p0, true) == 0)
                    {
                        return;
                    }
                    gp.viewportTransform(ref p1);
                    gp.viewportTransform(ref p0);
                    Point pt = new Point((int)p0.x, (int)p0.y);
                    Point pt2 = new Point((int)p1.x, (int)p1.y);
                    gc.displayLine(pen, pt2, pt);
                    return;
                }
            }
            base.displayOn(gc, buffer, pen, brush);
        }
        /// <summary>
        /// Draws the arc through screen-space calls after cheap rejections. Nothing is drawn when
        /// the circle's square box misses the clip box in x and y, or, outside Parallel2D, when
        /// nearClipping returns 0. The brush is disposed at the end when it is IDisposable, so
        /// callers must not use it after this call.
        /// </summary>
        private void drawArc
            (GbGraphicsContext gc,
            GbGraphicsWork buf, GraphicsPen pen, GbBrush tBrush,
            Ge3dPoint start, Ge3dPoint end, Ge3dPoint ptMin,
            Ge3dPoint ptMax, Ge3dPoint center)
        {
            bool hasBrush;
            GbProjection projection = gc.projection;
            Ge3dBox dspBox = Ge3dBox.Origin_corner(ref ptMin, ref ptMax);
            Ge2dPoint halfClip = projection.m_halfClip;
            Ge3dPoint clipMin = (Ge3dPoint)(projection.m_centerClip - halfClip);
            Ge3dPoint clipMax = (Ge3dPoint)(projection.m_centerClip + halfClip);
            Ge3dBox clipBox = Ge3dBox.Origin_corner(ref clipMin, ref clipMax);
            dspBox.p0.z = 0;
            dspBox.p1.z = 0;
            clipBox.p0.z = 0;
            clipBox.p1.z = 0;
            if (!dspBox.intersectsOrTouches(clipBox))
            {
                return;
            }
            if (projection.m_projectionType != ProjectionType.Parallel2D &&
                projection.nearClipping(ref ptMin, ref ptMax) == 0)
            { return; }

            projection.viewportTransform(ref start);
            projection.viewportTransform(ref end);
            projection.viewportTransform(ref ptMin);
            projection.viewportTransform(ref ptMax);
            // The y values are exchanged after the viewport transform, as in canDrawAsArc, so
            // ptMin and ptMax keep their order on screen.
            double temp = ptMax.y;
            ptMax.y = ptMin.y;
            ptMin.y = temp;

            // Adding 0.5 before the int cast rounds non-negative coordinates to the nearest pixel,
            // and the extra 1e-6 lifts values lying just below a half. Example: 3.5 gives 4 and
            // 3.49 gives 3.
            Point aStart = new Point((int)(start.x + 0.5 + 1e-06),
                (int)(start.y + 0.5 + 1e-06));
            Point aEnd = new Point((int)(end.x + 0.5 + 1e-06),
                (int)(end.y + 0.5 + 1e-06));
            Point aMin = new Point((int)(ptMin.x + 0.5 + 1e-06),
                (int)(ptMin.y + 0.5 + 1e-06));
            Point aMax = new Point((int)(ptMax.x + 0.5 + 1e-06),
                (int)(ptMax.y + 0.5 + 1e-06));
            hasBrush = false;
            // Filling happens only in Parallel2D, with a brush, and outside gray mode.
            if (!gc.grayMode && tBrush != null)
            {
                hasBrush = projection
                    .m_projectionType == ProjectionType.Parallel2D;
            }
            bool flag = this.isPeriodic();
            bool closed1 = this.closed;
            // An open arc is filled first with mode 2 and no pen, then outlined with mode 1. A
            // full circle uses mode 0 and a closed arc mode 2, each drawing pen and brush in one
            // call.
            if (hasBrush && !flag && !closed1)
            {
                gc.displayArc(null, tBrush, aStart, aEnd, aMin, aMax, 2);
            }
            if (flag)
            {
                gc.displayArc(pen, tBrush, aStart, aEnd, 
					aMin, aMax, 0);
            }
            else if (closed1)
            {
                gc.displayArc(pen, tBrush, aStart,
					aEnd, aMin, aMax, 2);
            }
            else
            {
                gc.displayArc(pen, tBrush, aStart, aEnd, 
				    aMin, aMax, 1);
            }
            IDisposable disposable = (object)tBrush as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        /// <summary>
        /// Fills start, end and a square box around the center, all in view coordinates (world in
        /// Parallel2D). The ref parameters are left untouched when the radius magnitude is below
        /// 1e-6.
        /// </summary>
        private void computeArcPoints
            (GbProjection projection, ref Ge3dPoint start,
            ref Ge3dPoint end, ref Ge3dPoint ptMin,
            ref Ge3dPoint ptMax, ref Ge3dPoint center)
        {
            double rad = this.circleRadius;
            double absRad = rad;
            if (absRad < 0)
            {
                absRad = -absRad;
            }
            if (absRad < 1e-06)
            {
                return;
            }
            Ge3dMatrix matrix;
            Ge3dMatrix matrix2;
            Ge3dMatrix matrix4;
            Ge3dMatrix matrix3;
            matrix = this.positionMatrix;
            matrix2 = this.getBlockMatrix();
            matrix4 = null;
            if (matrix2 != null)
            {
                matrix4 = matrix2.transposedCopy();
            }
            matrix3 = this.getSkinMatrix(0);
            if (matrix3 != null)
            {
                if (matrix2 != null)
                {
                    matrix3 = matrix4 * matrix3 * matrix2;
                }
                // Skin and joint matrices are folded into a clone, never into the stored frame;
                // whichever of the two is present first makes the clone.
                matrix = (Ge3dMatrix)this.positionMatrix.Clone();
                matrix.product(matrix3);
            }
            Ge3dMatrix mtrx = this.getJointMatrix(projection);
            if (mtrx != null)
            {
                if (matrix3 == null)
                {
                    matrix = (Ge3dMatrix)this.positionMatrix.Clone();
                }
                matrix.product(mtrx);
            }
            start.x = Math.Cos(this.startAngle) * rad;
            start.y = Math.Sin(this.startAngle) * rad;
            end.x = Math.Cos(this.sweepAngle + this.startAngle) * rad;
            end.y = Math.Sin(this.sweepAngle + this.startAngle) * rad;
            Ge3dMatrix skins = (Ge3dMatrix)matrix.Clone();
            center = skins.t;
            start.transformBy(skins);
            end.transformBy(skins);
            // The radius is measured again after the transform, so a scaling skin or joint matrix
            // changes the box size too.
            rad = center.distance(ref start);
            if (projection.m_projectionType 
				!= ProjectionType.Parallel2D)
            {
                start.transformBy(projection.m_vcs);
                end.transformBy(projection.m_vcs);
                center.transformBy(projection.m_vcs);
            }
            Ge3dPoint pt = skins.w;
    
			Ge3dPoint uz = projection.m_vcsInv.w;
            // item is true when the normal's angle to the view z axis exceeds ATol. In displayOn
            // this runs only after isFacingView, so item then marks a normal pointing away from
            // the view. Start and end swap when exactly one of item and a negative sweep holds;
            // when both or neither hold, they stay.
            bool flag = this.sweepAngle < 0.0;
            bool item = pt.innerAngle(ref uz) > Tolerance2.ATol;
            if (flag != item)
            {
                pt = start;
                start = end;
                end = pt;
            }
            // The box is the square center ± rad in x and y, and z keeps the center's value.
            ptMin = center;
            ptMin.x = ptMin.x - rad;
            ptMin.y = ptMin.y - rad;
            ptMax = center;
            ptMax.x = ptMax.x + rad;
            ptMax.y = ptMax.y + rad;

        }
        /// <summary>
        /// False for perspective views. Otherwise true when the stored normal, without skin or
        /// joint matrices, is parallel to the view's z axis as isParallel judges it.
        /// </summary>
        private bool isFacingView(GbProjection projection)
        {
            if (projection.isPerspective())
            {
                return false;
            }
            Ge3dPoint pt = this.positionMatrix.w;
			Ge3dPoint uz = projection.m_vcsInv.w;
            int result;
			if(!pt.isParallel(ref uz))
            {
                result = 0;
            }
            else
            {
                result = 1;
            }
            return result != 0;
        }
        /// <summary>
        /// Decides whether the native arc call can draw the curve. ptMin, ptMax, start and end
        /// arrive as copies, so the viewport transforms here do not reach the caller, and drawArc
        /// transforms them again.
        /// </summary>
        private bool canDrawAsArc(GbGraphicsContext gc,
            Ge3dPoint start, Ge3dPoint end, Ge3dPoint ptMin,
            Ge3dPoint ptMax, Ge3dPoint center)
        {
            double tale= this.sweepAngle;
            if(tale<0)
            {
                tale=-tale;
            }
            // A sweep below 1e-6 in size is left to the general path.
            if(tale<1e-06)
            {
                return false;
            }
            GbProjection gp = gc.projection;
            gp.viewportTransform(ref ptMin);
            gp.viewportTransform(ref ptMax);
            double tempY = ptMax.y;
            ptMax.y = ptMin.y;
            ptMin.y = tempY;
            double width = ptMax.x - ptMin.x;
            double height = ptMax.y - ptMin.y;
            // The screen box must be at least 2 pixels wide and high after rounding, and its
            // corners and size must fit in int.
            if ((int)((width + 0.5) + 1.0e-06) < 2
                || (int)((height + 0.5) + 1.0e-06) < 2)
            {
                return false;
            }
            if (((ptMax.x > 2147483647.0) || 
                (ptMin.x < -2147483648.0)) ||
                ((ptMax.y > 2147483647.0) || 
                (ptMin.y < -2147483648.0)))
            {
                return false;
            }
            if (((width > 2147483647.0) || (height > 2147483647.0)))
            {
                return false;
            }
            // Further checks apply to arcs only. The end pixels must be apart; ends sharing a row
            // or column need a chord of at least 2 pixels and ends away from the box edges. The
            // middle point must also be at least 3 pixels from the chord, so very flat arcs go to
            // the general path.
            if (!this.isPeriodic())
            {
                Func<int, int> absInt = value => (value < 0) ? (-value) : value;
                Ge3dPoint screenStart = start;
                Ge3dPoint screenEnd = end;
                gp.viewportTransform(ref screenStart);
                gp.viewportTransform(ref screenEnd);
                int startX = (int)((screenStart.x + 0.5) + 1.0E-06);
                int startY = (int)((screenStart.y + 0.5) + 1.0E-06);
                int endX = (int)((screenEnd.x + 0.5) + 1.0E-06);
                int endY = (int)((screenEnd.y + 0.5) + 1.0E-06);
                int minX = (int)((ptMin.x + 0.5) + 1.0E-06);
                int minY = (int)((ptMin.y + 0.5) + 1.0E-06);
                int maxX = (int)((ptMax.x + 0.5) + 1.0E-06);
                int maxY = (int)((ptMax.y + 0.5) + 1.0E-06);
                // Ends within 1 pixel of each other in both x and y count as one point.
                bool sameX = absInt(endX - startX) < 2;
                bool sameY = absInt(endY - startY) < 2;
                if (sameX && sameY)
                {
                    return false;
                }
                if (sameX || sameY)
                {
                    screenStart.z = 0;
                    screenEnd.z = 0;
                    if ((int)((screenStart.distance(ref screenEnd) + 0.5) + 1.0E-06) < 2)
                    {
                        return false;
                    }
                    if (sameX)
                    {
                        if (absInt(minX - startX) < 2 || absInt(minX - endX) < 2
                            || absInt(maxX - startX) < 2 || absInt(maxX - endX) < 2)
                        {
                            return false;
                        }
                    }
                    if (sameY)
                    {
                        if (absInt(minY - startY) < 2 || absInt(minY - endY) < 2
                            || absInt(maxY - startY) < 2 || absInt(maxY - endY) < 2)
                        {
                            return false;
                        }
                    }
                }
                // middlePoint is the unskinned world point; outside Parallel2D it is taken into
                // view coordinates, and then to the screen.
                Ge3dPoint pTm = this.middlePoint;
                if (gp.m_projectionType != ProjectionType.Parallel2D)
                {
                    pTm.transformBy(gp.m_vcs);
                }
                gp.viewportTransform(ref pTm);
                if (new Ge2dLine(ref screenStart, ref screenEnd).distance(ref pTm) < 3.0)
                {
                    return false;
                }
                // On screen but not when printing, a box coordinate beyond 7800 pixels also
                // rejects the arc.
                if (!gc.isPrinting)
                {
                    if (Math.Abs(ptMin.x) > 7800 || Math.Abs(ptMin.y) > 7800
                        || Math.Abs(ptMax.x) > 7800 || Math.Abs(ptMax.y) > 7800)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
