/*
 * Represents an infinite plane by a local frame held in one matrix: t is the origin, u and v span
 * the plane, and w is the normal. Point and line queries (signed value, containment, intersection,
 * projection, local coordinates) all evaluate the plane equation w·p + Offset, with Offset derived
 * from w and t. Edits such as reversing, grip moves, parametric moves and transforms change that
 * matrix in place. Two serialization pairs write and read the matrix, either directly with a
 * version number or as a length-prefixed block.
 */
using System;
using System.IO;
using Dramelia;
using Dramelia.Ellano;
using System.Diagnostics;
using Dramelia.StPL;
using System.Collections.Generic;

namespace Dramelia
{
    public class Ge3dPlane:Ge3dSurface,IGe3dEntity
    {
        /// <summary>
        /// The plane's whole state; every property, query and edit reads or changes this frame
        /// directly.
        /// </summary>
        protected Ge3dMatrix m_matrix;

        public Ge3dPlane copy()                                   {            return(Ge3dPlane)Clone();                                   }
        /// <summary>
        /// A memberwise copy shares m_matrix with the source until postCopy gives it its own clone.
        /// </summary>
        public Ge3dPlane clone()                                  {            return(Ge3dPlane)MemberwiseClone();                        }

        public Ge3dPlane(Ge3dMatrix matrix)                        { 
        	
            m_matrix= matrix;        
        }
        public Ge3dPlane()                                         { 
            m_matrix = new Ge3dMatrix();      
        }
        public static Ge3dPlane FromPoints( ref Ge3dPoint origin, 
	                                ref Ge3dPoint xPoint, 
	                                ref Ge3dPoint yPoint)    {

            return new Ge3dPlane(Ge3dMatrix.FromPoints(ref origin,ref xPoint,ref yPoint));

        }
        public static Ge3dPlane FromVector(ref Ge3dPoint origin,
	                                ref Ge3dPoint xVector,
	                                ref Ge3dPoint yVector)

        {
            return new Ge3dPlane(Ge3dMatrix.FromVector(ref origin,ref xVector,ref yVector));
        }
		/// <summary>
		/// The normal comes from axis and the in-plane x from refDirection; y is derived as z × x,
		/// so the normal is passed to FromVector only through y.
		/// </summary>
		public static  Ge3dPlane FromEllano( Ellano3dPlane plane )
		{
			Ge3dPoint origin=new Ge3dPoint();
            Ge3dPoint xAxis = new Ge3dPoint();
            Ge3dPoint yAxis = new Ge3dPoint();
            Ge3dPoint zAxis = new Ge3dPoint();
            
            origin.set((EllanoPoint)plane.position.location);
            xAxis.set((EllanoPoint)plane.position.refDirection);
            zAxis.set((EllanoPoint)plane.position.axis);
            yAxis=Ge3dPoint.CrossProduct(ref zAxis, ref xAxis);
			return new Ge3dPlane(Ge3dMatrix.FromVector(ref origin,ref xAxis,ref yAxis));

		}
        public override GeometryType geometryType
		{
			get
			{
				return GeometryType.Plane;
			}
		}
        public Ge3dPoint location
        {
            get
            {
                return m_matrix.t;            
            }
            set
            {
                m_matrix.t = value;
            }
        }
        public Ge3dPoint xVector
        {
            get
            {
                return m_matrix.u;
            }
            set
            {
                m_matrix.u = value;
            }
        }
        public Ge3dPoint yVector
        {
            get
            {
                return m_matrix.v;
            }
            set
            {
                m_matrix.v = value;
            }
        }
        public Ge3dPoint zVector
        {
            get
            {
                return m_matrix.w;
            }
            set
            {
                m_matrix.w = value;
            }
        }
        public double NormalX
        {
            get
            {
                return m_matrix.w.x;            
            }
        }
        public double NormalY
        {
            get
            {
                return m_matrix.w.y;            
            }
        }
        public double NormalZ
        {
            get
            {
                return m_matrix.w.z;            
            }
        }
        
        /// <summary>
        /// Chosen so that w·p + Offset is zero for any point in the plane: for w=(0,0,1) and
        /// t=(0,0,2) the offset is -2.
        /// </summary>
        public double Offset
        {
            get
            {
                Ge3dMatrix m = m_matrix;
                return -m.w.dotProduct(ref m.t);            
            }
        }
        /// <summary>
        /// Evaluates w·(p − t); with w=(0,0,1), t=(0,0,2) and p=(5,1,3) this gives -2 + 3 = 1, and
        /// the sign tells which side of the plane p lies on.
        /// </summary>
        public double valueF(ref Ge3dPoint p)          
        {
            Ge3dMatrix pf = m_matrix;
            double cosEqTo = pf.w.x, 
                   sinEqTo = pf.w.y, 
                   atan2 = pf.w.z;
         	return  Offset + (p.y*sinEqTo + p.x*cosEqTo + p.z*atan2);
        }
        
        public override bool isPlane()
        {
            return true;
        }

	    /// <summary>
	    /// The value is scaled by the length of w, so the tolerance test matches true distance only
	    /// when the normal has unit length.
	    /// </summary>
	    public bool contains(ref Ge3dPoint p)
	    {
		    double dist = distance(ref p);
		    
		    double numberOfDistances = (dist < 0) ? (-dist) : (dist);
		    if (numberOfDistances < Tolerance2.Tol)
			    return true;
		    
		    return false;
	    }
        /// <summary>
        /// Replaces the matrix shared after a memberwise copy with a clone, so edits to the copy
        /// leave the source plane unchanged.
        /// </summary>
        public override StObject postCopy()
        {
	        if (null != m_matrix) {
                Ge3dMatrix tempCopy = (Ge3dMatrix)m_matrix.Clone();
                m_matrix = tempCopy;
            }
	        
			return this;
        }

	    /// <summary>
	    /// Returns the angle between the line and the plane, π/2 minus the angle to the normal, in
	    /// the range -π/2 to π/2; a direction along w gives π/2, and one lying in the plane gives
	    /// 0.
	    /// </summary>
	    public double angle(Ge3dLine o)
	    {
            Ge3dMatrix m = m_matrix;
            double length = Math.Sqrt((o.DirectionY * o.DirectionY + o.DirectionX * o.DirectionX + o.DirectionZ * o.DirectionZ) *
                                      (m.w.y * m.w.y + m.w.x * m.w.x + m.w.z * m.w.z));
            // A zero-length direction or normal makes the cosine undefined, so NaN is returned.
            if (length < 1e-06)
                return double.NaN;

            double cos = (o.DirectionY * m.w.y + o.DirectionX * m.w.x + o.DirectionZ * m.w.z) / length;
            // Rounding can push the cosine slightly outside [-1, 1], where Math.Acos would return
            // NaN.
            if (cos >= 1)
                cos = 1;
            else if (!(cos > -1))
                cos = -1;

            return Math.PI/2 - Math.Acos(cos);
	    }

	    /// <summary>
	    /// Same scaling as valueF: a true distance only for a unit normal.
	    /// </summary>
	    public override double distance(ref Ge3dPoint p)
        {
		        return valueF(ref p);
	    }
        /// <summary>
        /// Reuses the parameter overload and turns the parameter into a point; p is left unchanged
        /// when the line is parallel.
        /// </summary>
        public bool intersectWith(Ge3dLine o, ref Ge3dPoint p)
        {
            
            double u=0.0;
            if (!intersectWith(o,ref u))
		        return false;
            
	        Ge3dPoint temp=o.coordinatesAt(u);
            p = temp;
	        return true;
        }

        /// <summary>
        /// Solves w·(start + t·d) + Offset = 0 for t; with w=(0,0,1), t=(0,0,2), start at the
        /// origin and d=(0,0,1), the result is t = 2.
        /// </summary>
        public bool intersectWith(Ge3dLine o, ref double t)
        {


            double a, b;
            Ge3dMatrix m = m_matrix;
            a = o.DirectionY*m.w.y + o.DirectionX*m.w.x + o.DirectionZ*m.w.z;
            if(a<0)
	        {
		        b=-a;
	        }
	        else
            {
		     	b=a;
	        }
	        // A direction nearly perpendicular to the normal means the line is parallel to the
	        // plane, so t is not written.
	        if ( b<1e-06 ) 
			    return false;

            t = -((Offset + (o.StartY * m.w.y + o.StartX * m.w.x + o.StartZ * m.w.z)) / a);
            return true;


        }

        /// <summary>
        /// Only the infinite-line intersection is computed first; the point is then kept only if it
        /// lies within the segment's bounds.
        /// </summary>
        public bool intersectWithLineSegment(Ge3dLine o, ref Ge3dPoint p)
        {
            if (!intersectWith(o, ref p))
                return false;
            
            return o.lineSegmentContains(ref p);



        }

        public Ge3dPoint normalVector()
        {
			return   m_matrix.w;
        }
        
        public Ge3dPoint normalUnitVector()
        {
            return   m_matrix.w.unitVector();
        }
        											      
        /// <summary>
        /// Moves p along w onto the plane, in place; when w is near zero length it returns false
        /// and leaves p untouched.
        /// </summary>
        public bool projectionOf(ref Ge3dPoint p)
        {

            double b,r, f,

				   cosA = m_matrix.w.x,
			       sinA = m_matrix.w.y,
                   atan2A = m_matrix.w.z;
				
            r = sinA*sinA + cosA*cosA + atan2A*atan2A;

		    if( r<0)
		    {
			    f=-r;
		    }
		    else
            {
		     	f=r;
		    }
		    if ( f<1e-06 ) 
			    return false;


            // Dividing by |w|² handles a normal that is not unit length: with w=(0,0,2), the
            // origin at t and p=(1,1,3), b = -6/4 = -1.5 and p.z becomes 0.
            b = -((Offset + (p.x * cosA + p.y * sinA + p.z * atan2A)) / r);
            (p.x) = (b * cosA + p.x);
            p.y= (b * sinA + p.y);
            p.z = (b * atan2A + p.z);


            return true;

        }

	    /// <summary>
	    /// Both endpoints are projected before the line is changed, so on failure the line keeps
	    /// its original ends.
	    /// </summary>
	    public bool projectionOf(Ge3dLine o)
	    {

	       
		    Ge3dPoint start=new Ge3dPoint ();
		    Ge3dPoint end = new Ge3dPoint();

            start = o.startPoint;
            end = o.endPoint;
            
		    if (!projectionOf(ref start)) {
			    return false;
		    }
		    
		    if(!projectionOf(ref end)) {
			    return false;
		    }
		    
		    o.set(ref start, ref end);
		    return true;
	    }
        /// <summary>
        /// Replaces p with the components of p − t along u, v and w; these are true local
        /// coordinates when the axes are orthonormal, and z is then the offset from the plane.
        /// </summary>
        public void localCoordinate(ref Ge3dPoint p)
        {
            Ge3dPoint position = p - m_matrix.t;

            p.x = position.dotProduct(ref m_matrix.u);
            p.y = position.dotProduct(ref m_matrix.v);
            p.z = position.dotProduct(ref m_matrix.w);

        }
	    /// <summary>
	    /// Changes the line in place, converting both endpoints before resetting it.
	    /// </summary>
	    public void localCoordinate(Ge3dLine o)
	    {
            Ge3dPoint start = new Ge3dPoint();
            Ge3dPoint end = new Ge3dPoint();

            start = o.startPoint;
            end = o.endPoint;
	        
		    localCoordinate(ref start);
		    localCoordinate(ref end);

            o.set(ref start, ref end);
	    }
		/// <summary>
		/// After the normal is flipped, v is rebuilt as w × u so that (u, v, w) keeps its
		/// handedness; u and the origin stay as they were.
		/// </summary>
		public override void reversed(bool withSkins)
		{
            m_matrix.w.negate();
            Ge3dMatrix pf = m_matrix;
            Ge3dPoint cross = Ge3dPoint.CrossProduct(ref pf.w, ref pf.u);

                m_matrix.v = cross;
        }
        public override void reversed()
        {
            reversed(true);
        }

        /// <summary>
        /// Hands out the plane's own matrix field, so changes made through the result act on this
        /// plane.
        /// </summary>
        public static implicit operator Ge3dMatrix(Ge3dPlane o)
        {
            return o.m_matrix;
        }

		public override Ge3dTrimmedSurface asTrimmedSurface(double tol)
		{
			Debug.Assert(false);
			return null;
		}

		public override Ge3dMatrix localToWorldMatrix()
		{
			return m_matrix;
		}
		public virtual void boundingBox(Ge3dBox box, GbProjection projection)
		{
			Debug.Assert(false);
		}
		
		public virtual void boundingBox(Ge2dBox box)
		{
			Debug.Assert(false);
		}
		
		public virtual List<Ge3dCurve> explode()
		{
			Debug.Assert(false);
            return null;
		}
		public override EllanoSurface asEllanoSurface()
        {
            // The arguments go location, axis, refDirection, the same fields FromEllano reads back.
            return new Ellano3dPlane((Ellano3dPoint)m_matrix.t, (Ellano3dPoint)m_matrix.w, (Ellano3dPoint)m_matrix.u);
        }
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
			Debug.Assert(false);
		}
		
		public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
		{
			Debug.Assert(false);
		}
		
		public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
		{
			Debug.Assert(false);
		}
		
		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			Debug.Assert(false);
		}

        /// <summary>
        /// The origin is the only grip; setGripPoints reads only the first entry and moves the
        /// origin, leaving the axes unchanged.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
	        Ge3dPoint[] points=new Ge3dPoint[1];
	        points[0] = m_matrix.t;
            return points;

        }

        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            m_matrix.t = points[0];
            
        }

		public override Ge3dPoint getSamplePoint()
		{
			return m_matrix.t;
		}
		
        /// <summary>
        /// Changes the frame in place, so location, axes and Offset all follow the transform.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            m_matrix.product(m);
        }
		
        public override void transformBy(Ge2dMatrix m)
        {
            m_matrix.product(m);
        }
		
        public override void translateBy(ref Ge3dPoint v)
        {
            m_matrix.translateBy(ref v);
        }
		
        public override void translateBy(ref Ge2dPoint v)
        {
            m_matrix.translateBy(ref v);
        }
		
		/// <summary>
		/// Adds the offset between the origin and its parametric position to the origin; when the
		/// parameter gives no point, the plane is left as it is.
		/// </summary>
		public override bool parametric(GbParametricParam param)
		{
			Ge3dPoint startPt = m_matrix.t;
			Ge3dPoint tmpPt = startPt;

			if (!param.parametricPoint(ref tmpPt))
			{
				return false;
			}
			
			Ge3dPoint tmpPt1 = tmpPt - startPt;
			startPt = tmpPt1;
			m_matrix.t = m_matrix.t + tmpPt1;

			return true;
		}
		
		/// <summary>
		/// Moves the whole frame by the same offset through the matrix's own translate.
		/// </summary>
		public override bool parametricProportional(GbParametricParam param)
		{
			Ge3dPoint startPt = m_matrix.t;
			Ge3dPoint tmpPt = startPt;

			if (!param.parametricPoint(ref tmpPt))
			{
				return false;
			}
			
			tmpPt.sub(ref startPt);

			translateBy(ref tmpPt);

			return true;
		}
		
		/// <summary>
		/// Moves the plane only when the origin is a movement point and gets a new position; it
		/// reports success even when nothing moves.
		/// </summary>
		public override bool parametricNoParametric(GbParametricParam param)
		{
			if (param.isMovementPoint(m_matrix.t))
			{
                Ge3dPoint startPt = m_matrix.t;
				Ge3dPoint tmpPt =startPt;

				if (param.parametricPoint(ref tmpPt))
				{
					tmpPt.sub(ref startPt);

					translateBy(ref tmpPt);
				}
			}
			return true;
		}
        public override void printOn(System.IO.StreamWriter writer)
        {
			writer.Write("3dPlane (");
			
			m_matrix.t.printOn(writer);
			
			writer.Write(", ");

			m_matrix.u.printOn(writer);

			writer.Write(", ");
			
			m_matrix.v.printOn(writer);

			writer.Write(", ");
			
			m_matrix.w.printOn(writer);
			
			writer.Write(")");

        }
        /// <summary>
        /// Version 0 is written ahead of the matrix; readFrom reads it back but does not branch on
        /// it.
        /// </summary>
        public override void writeTo(System.IO.BinaryWriter writer)
        {
			StObject.WriteVersionNumber(writer, 0);
			
			m_matrix.writeTo(writer);
        }
        public override void readFrom(System.IO.BinaryReader reader)
        {
			
			StObject.ReadVersionNumber(reader);
			
			// A fresh matrix is installed before reading, so the plane never keeps the old frame
			// even if reading stops part way.
			Ge3dMatrix matrix = new Ge3dMatrix();
			m_matrix = matrix;
			matrix.readFrom(reader);

        }
        /// <summary>
        /// Writes the matrix to a temporary buffer first, and WriteToBlock then puts it on the
        /// output as one block, which readFromSpeed reads back by its byte count.
        /// </summary>
        public override void writeToSpeed(System.IO.BinaryWriter writer)
        {
			using (MemoryStream tempStream = new MemoryStream(0x60))
								{
					 using (BinaryWriter tempWriter = new BinaryWriter(tempStream, StSystem.Encoding))
					 {
				    	m_matrix.writeToSpeed(tempWriter);
						StObject.WriteToBlock(tempWriter, writer);
					 }
				}
        }
        /// <summary>
        /// The byte count is 7-bit encoded; the block is read whole before it is parsed, so the
        /// outer reader ends up at the next record even if the matrix data inside is short.
        /// </summary>
        public override void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
        {
			int num = StObject.Read7BitEncodedInt(reader);
			using (MemoryStream stream = new MemoryStream(reader.ReadBytes(num)))
			{
				using (BinaryReader tempReader = new BinaryReader(stream, StSystem.Encoding))
				{
					try
					{
						Ge3dMatrix geObj = new Ge3dMatrix();
                        m_matrix = geObj;
						geObj.readFromSpeed(tempReader, model);
					}
					catch (EndOfStreamException)
					{
					}
				}
			}

        }

    }
}
