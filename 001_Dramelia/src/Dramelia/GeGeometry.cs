/*
 * Base class for geometric objects. Every type-test predicate returns false except isGeometry, and
 * subclasses override the ones for their own kind. distance and transformBy throw until a subclass
 * overrides them. The rotate, translate and scale helpers only build a matrix and pass it to
 * transformBy, so overriding transformBy gives a subclass all of them.
 */
using System;
using Dramelia.StPL;

namespace Dramelia
{
	public abstract class GeGeometry : StObject, IGeGeometry, ITransformable
	{
		public new GeGeometry Duplicate()
		{
			return (GeGeometry)Clone();
		}
		
		public new GeGeometry clone()
		{
			// Shallow copy: any reference-type fields are shared between the copy and the
			// original, so changing a shared object changes both.
			return (GeGeometry)MemberwiseClone();
		}
	
		/// <summary>
		/// Static and writable, so one assignment changes the value seen by every geometry in the
		/// process.
		/// </summary>
		public static int BEZIER_DIV = 16;
		public static double PIXEL_ACCURACY = 0.1;
		
		public GeGeometry()
		{
		}
	
		public virtual bool isGeometry()
		{ return true;}
		
		public virtual bool is2d()
		{return false;}
		public virtual bool is3d()
		{return false;}
		
		public virtual bool isPoint()
		{ return false;}
		
		public virtual bool isCurve()
		{ return false;}
		public virtual bool isSurface()
		{ return false;}
		
	    public virtual bool isTopology()
	    {return false;}
	    public virtual bool isSweep()
	    {return false;}
	    public virtual bool isIndexedFaceSet()
	    {return false;}
		
		public virtual bool isTriangles()
		{ return false;}
		
		public virtual bool isBezierCurve()
		{ return false;}
		
		public virtual bool isConic()
		{ return false;}
		
		public virtual bool isCircle()
		{ return false;}
		
		public virtual bool isEllipse()
		{ return false;}
	
		public virtual bool isLine()
		{ return false;}
	
		public virtual bool isNurbsCurve()
		{ return false;}
		
		public virtual bool isPolyline()
		{ return false;}
	
		public virtual bool isNurbsSurface()
		{ return false;}
		
		public virtual bool isPlane()
		{ return false;}
		
		public virtual bool isTrimmedSurface()
		{ return false;}
	    
	    public virtual bool isMesh()
	    {return false;}
	    
	    public virtual double distance(ref Ge3dPoint p) {
	        // Plain Exception rather than NotImplementedException, so callers that catch specific
	        // types will not see this one.
	        throw new Exception("SubclassResponsibility");
	    }
	    public virtual double distance(ref Ge2dPoint p) {
	        throw new Exception("SubclassResponsibility");
	    }
	    
	    public virtual void transformBy(Ge3dMatrix m)
	    {throw new Exception("SubclassResponsibility");}
	    public virtual void transformBy(Ge2dMatrix m)
	    {throw new Exception("SubclassResponsibility");}
	    
	    // Transform
	    public virtual void rotateBy(double angle) {
	    	// Always uses the 3d matrix, so a subclass that overrides only the 2d transformBy
	    	// still throws here.
	    	transformBy(Ge3dMatrix.Rotate(angle));
	    }
	    
	    public virtual void translateBy(ref Ge3dPoint v) {
	    	transformBy(Ge3dMatrix.Translate(ref v));
	    }
	    
	    public virtual void translateBy(ref Ge2dPoint v) {
	    	// The 2d overloads of translateBy and scaleBy go to the 2d transformBy, unlike
	    	// rotateBy.
	    	transformBy(Ge2dMatrix.Translate(ref v));
	    }
	    
	    public virtual void scaleBy(ref Ge3dPoint p) {
	    	transformBy(Ge3dMatrix.Scale(ref p));
	    }
	    
	    public virtual void scaleBy(ref Ge2dPoint p) {
	    	transformBy(Ge2dMatrix.Scale(ref p));
	    }
	}
}
