/*
 * Ge2dPoint is a mutable two-coordinate value used both as a 2D position and as a 2D vector.
 * Instance methods such as add, normalize, rotate and transformBy change the point in place, while
 * the arithmetic operators and the static Polar helpers work on copies and return new values.
 * Equality, parallelism and zero tests compare within tolerances: some use the shared Tolerance2
 * values and some use a fixed 1e-06. Points are written and read as binary either through a
 * versioned format, where a system flag chooses float or double storage, or through a plain double
 * format for the speed path.
 */
using System;
using System.IO;

using System.Runtime.InteropServices;

using Dramelia.Ellano;
using Dramelia.StPL;
using System.Drawing;


namespace  Dramelia
{
   /// <summary>
   /// As a struct, every assignment copies both coordinates, so locals such as vt = this can be
   /// normalized without touching the original.
   /// </summary>
   public struct Ge2dPoint: IEquatable<Ge2dPoint>, IGeGeometry, IArchivable, I2dPoint
   {
      public double x;
      public double y;
      /// <summary>
      /// Shared constant-like points; Unity is (1,1), not a unit-length vector.
      /// </summary>
      public static Ge2dPoint Zero = new Ge2dPoint(0, 0);
      public static Ge2dPoint Unity = new Ge2dPoint(1, 1);
      public static Ge2dPoint UnitX = new Ge2dPoint(1, 0);
      public static Ge2dPoint UnitY = new Ge2dPoint(0, 1);


 
      /// <summary>
      /// Takes the x and y of a 3D point and drops z.
      /// </summary>
      public Ge2dPoint(ref Ge3dPoint o)
      {
         x=o.x;
         y=o.y;
      }
      public Ge2dPoint(EllanoPoint o)
      {
         x=o.X;
         y=o.Y;
      }
      /// <summary>
      /// Reads only elements 0 and 1; an array shorter than two elements throws
      /// IndexOutOfRangeException.
      /// </summary>
      public Ge2dPoint(double []  o)
      {
         x=o[0];
         y=o[1];
      }
      /// <summary>
      /// Converts the integer coordinates of a System.Drawing.Point to doubles.
      /// </summary>
      public Ge2dPoint(Point o)
      {
         x=o.X;
         y=o.Y;
      }
      public Ge2dPoint (double vx,double vy)
      {
         x=vx;
         y=vy;
      }
      public  Ge2dPoint (double v)
      {
         x=v;
         y=v;
      }
      public double X
      {
         get{return x;}
         set{x=value;}
      }

      public double Y
      {
         get{return y;}
         set{y=value;}
      }

      /// <summary>
      /// A 2D point reports z as 0, and assigning Z does nothing, so I2dPoint callers can treat it
      /// like a 3D point lying in the plane z = 0.
      /// </summary>
      public double Z
      {
         get{return 0;}
         set{;}
      }


      /// <summary>
      /// Converts polar coordinates to Cartesian with theta in radians; for example, rho 2 and
      /// theta pi/2 give about (0,2).
      /// </summary>
      public static Ge2dPoint Rho_theta (double rho,double theta)
      {
         Ge2dPoint o;
         o.x=   Math.Cos(theta)* rho;
         o.y=   Math.Sin(theta)* rho;
         return o;
      }
      /// <summary>
      /// These fixed answers classify the value as 2D point geometry for code that dispatches on
      /// IGeGeometry.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isGeometry() { return true;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean is2d() { return true;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean is3d() { return false;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isPoint() { return true;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isCurve() { return false;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isSurface() { return false;}
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isTopology() { return false;}


      /// <summary>
      /// Uses an absolute 1e-06 box on each coordinate, not Tolerance2, so (5e-07, -5e-07) counts
      /// as zero.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isZero()
      {
         if (Math.Abs(x) < 1e-06 && Math.Abs(y) < 1e-06)
            return true;

         return false;
      }
      [return: MarshalAs(UnmanagedType.U1)]

      public Boolean isUnitX()
      {
         if (Math.Abs(x - 1.0) < 1e-06 && Math.Abs(y) < 1e-06)
            return true;

         return false;

      }
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isUnitY()
      {
         if (Math.Abs(x) < 1e-06 && Math.Abs(y - 1.0) < 1e-06)
            return true;

         return false;
      }

      /// <summary>
      /// Compares unit vectors, so the lengths do not matter, and an absolute dot product near 1
      /// means opposite directions also count as parallel: (1,0) and (-3,0) give -1, and |-1| - 1 =
      /// 0.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isParallel(ref  Ge2dPoint  v)
      {
         double delta;

         Ge2dPoint vt =this,  vp = v;

         vt  .normalize();
         vp . normalize();

         delta=Math.Abs(vt.dotProduct(ref  vp))-1.0;
         if (Math.Abs(delta)> Tolerance2.CTol) 
            return false;
         return true;
      }
      /// <summary>
      /// Perpendicular test: true when the dot product of the two unit vectors is within CTol of 0,
      /// for example (1,0) and (0,5).
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isVertical(ref Ge2dPoint v)
      {
         double delta; 
         Ge2dPoint vt,vp;

         vt=this;
         vp=v;
         vt.normalize ();
         vp.normalize ();

         delta=vt.dotProduct (ref vp);
         if (Math.Abs(delta)< Tolerance2.CTol ) 
            return true;

         return false;
      }

      /// <summary>
      /// Unlike isParallel, the signed dot product must be near +1, so only the same direction
      /// matches; (1,0) and (-1,0) give -2 and return false.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isEqualVector(ref  Ge2dPoint v)
      {
         double delta;

         Ge2dPoint vt,vp;
         vt=this;
         vp=v;
         vt   .normalize ();
         vp   .normalize ();

         delta=vt.dotProduct (ref vp) -1;
         if ( Math.Abs(delta) > Tolerance2.CTol) 
            return false;
         return true;

      }

      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isNan()
      {
         if (Double.IsNaN(x)) return true;
         if (Double.IsNaN(y)) return true;
         return false;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isInfinity()
      {
         if (Double.IsInfinity(x)) return true;
         if (Double.IsInfinity(y)) return true;
         return false;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isPositiveInfinity()
      {
         if (x==Double.PositiveInfinity)return true;
         if (y==Double.PositiveInfinity)return true;

         return false;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean isNegativeInfinity()
      {
         if (x==Double.NegativeInfinity)return true;
         if (y==Double.NegativeInfinity)return true;
         return false;
      }

      /// <summary>
      /// Used by IEquatable and by the == and != operators, so all three share Tolerance2.Tol.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean Equals(Ge2dPoint o)
      {
         return Equals(ref o, Tolerance2.Tol);
      }
      /// <summary>
      /// Each coordinate difference must be strictly below tol, which makes this a square box
      /// rather than a circle: with tol 0.01, (0,0) equals (0.009,0.009) even though their distance
      /// is about 0.0127.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean Equals(ref Ge2dPoint o,  double tol )
      {

         if (Math.Abs(x-o.x)>= tol) return false;
         if (Math.Abs(y-o.y)>= tol) return false;
         return true;

      }

      /// <summary>
      /// Only x and y are compared; the z of the 3D point is ignored.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public Boolean Equals(ref Ge3dPoint o, double tol) { Ge2dPoint p = new Ge2dPoint(ref o); return Equals(ref p, tol); }

      /// <summary>
      /// The add, sub, mul and div methods change this point in place, and their double overloads
      /// apply the same scalar to both coordinates.
      /// </summary>
      public void add(ref Ge2dPoint v)
      {
         x= v.x+x;
         y= v.y+y;
      }
      public void add(double  v)
      {
         x= x+v;
         y= y+v;
      }
      public void sub(ref Ge2dPoint v)
      {
         x= x-v.x;
         y= y-v.y;
      }
      public void sub(double v)
      {
         x= x-v;
         y= y-v;
      }

      /// <summary>
      /// Component-wise product, not a dot or cross product: (2,3) times (4,5) gives (8,15).
      /// </summary>
      public void mul(ref Ge2dPoint v)
      {
         x= v.x*x;
         y= v.y*y;
      }
      public void mul(double  v)
      {
         x= x*v;
         y= y*v;
      }
      /// <summary>
      /// Component-wise division follows IEEE rules, so a zero component in v gives an infinity or
      /// NaN rather than an exception.
      /// </summary>
      public void div(ref Ge2dPoint   v)
      {
         x= x/v.x;
         y= y/v.y;
      }
      public void div(double v)
      {
         x= x/v;
         y= y/v;
      }
      /// <summary>
      /// The operands are by-value copies, so changing o1 here returns the result without affecting
      /// the caller's variables.
      /// </summary>
      public static Ge2dPoint operator +(Ge2dPoint o1,Ge2dPoint o2)
      {
         o1.x=o1.x+ o2.x;
         o1.y=o1.y+ o2.y;
         return o1;
      }
      public static Ge2dPoint operator +(Ge2dPoint o,double delta )
      {
         o.x=o.x+ delta;
         o.y=o.y+ delta;
         return o;
      }

      public static Ge2dPoint operator -(Ge2dPoint o1,Ge2dPoint o2)
      {
         o1.x=o1.x- o2.x;
         o1.y=o1.y- o2.y;
         return o1;
      }
      public static Ge2dPoint operator -(Ge2dPoint o,double delta)
      {
         o.x=o.x- delta;
         o.y=o.y- delta;
         return o;
      }
      /// <summary>
      /// Applies the 2D matrix through transformBy to the copy o and returns it.
      /// </summary>
      public static Ge2dPoint operator *(Ge2dPoint o,Ge2dMatrix m)
      {

         o.transformBy (m);
         return o;

      }


      /// <summary>
      /// Component-wise multiplication, matching mul(ref Ge2dPoint).
      /// </summary>
      public static Ge2dPoint operator *(Ge2dPoint o1,Ge2dPoint o2)
      {
         o1.x=o1.x* o2.x;
         o1.y=o1.y* o2.y;
         return o1;
      }
      public static Ge2dPoint operator *(Ge2dPoint o,double delta)
      {
         o.x=o.x* delta;
         o.y=o.y* delta;
         return o;
      }
      public static Ge2dPoint operator /(Ge2dPoint o1,Ge2dPoint o2)
      {
         o1.x=o1.x/ o2.x;
         o1.y=o1.y/ o2.y;
         return o1;
      }
      public static Ge2dPoint operator /(Ge2dPoint o,double delta )
      {
         o.x=o.x/ delta;
         o.y=o.y/ delta;
         return o;
      }

      public void abs()
      {
         x=Math.Abs(x);
         y=Math.Abs(y);
      }
      public void negate()
      {
         x=-x;
         y=-y;
      }
      [return: MarshalAs(UnmanagedType.U1)]
      public static Boolean operator ==(Ge2dPoint o1,Ge2dPoint o2)
      {
         return o1.Equals(ref o2, Tolerance2.Tol);
        
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static Boolean operator !=(Ge2dPoint o1,Ge2dPoint o2)
      {
         return !o1.Equals(ref o2, Tolerance2.Tol);
      }

      /// <summary>
      /// DoubleToInt64Bits of -0.0 is Int64.MinValue, so that value is mapped to 0 to make -0.0 and
      /// +0.0 hash alike; each 64-bit product is truncated to int before the XOR.
      /// </summary>
      public override int GetHashCode()
      {
         Int64 i0 = BitConverter.DoubleToInt64Bits(this.x);
         Int64 i1 = BitConverter.DoubleToInt64Bits(this.y);
         if (i0 == Int64.MinValue) i0 = 0L;
         if (i1 == Int64.MinValue) i1 = 0L;
         return (int)(5L * i1) ^ (int)(3L * i0);
      }

      /// <summary>
      /// True only when both coordinates are strictly smaller, so this is a partial order: neither
      /// (0,2) &lt; (1,1) nor (1,1) &lt; (0,2) holds.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public static Boolean op_LessThan(Ge2dPoint o1, Ge2dPoint o2)
      {
         if (o1.x < o2.x && o1.y < o2.y)
            return true;

         return false;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static Boolean op_LessThanOrEqual(Ge2dPoint o1, Ge2dPoint o2)
      {
         if (o1.x <= o2.x && o1.y <= o2.y)
            return true;

         return false;
      }

      /// <summary>
      /// Builds a component-wise maximum, and minPoint the minimum, for example (1,5) and (3,2)
      /// give (3,5) and (1,2), which are the corners of their bounding box.
      /// </summary>
      public Ge2dPoint maxPoint (ref Ge2dPoint o)
      {

         Ge2dPoint p=new Ge2dPoint();

         p.x= x>o.x?x:o.x;
         p.y= y>o.y?y:o.y;
         return p;
      }
      public Ge2dPoint minPoint (ref Ge2dPoint o)
      {
         Ge2dPoint p=new Ge2dPoint();

         p.x= x<o.x?x:o.x;
         p.y= y<o.y?y:o.y;
         return p;
      }
      public Ge3dPoint as3dPoint(double z)
      {
         Ge3dPoint p=new Ge3dPoint(x, y, z);
         return p;  
      }
      public	Ge3dPoint as3dPoint()
      {
         Ge3dPoint p=new Ge3dPoint(x, y, 0);
         return p;
      }
      public double[] asArray()
      {
         double [] buf =new double[2];
         buf[0]=x;
         buf[1]=y;

         return buf;
      }

      /// <summary>
      /// The 2D-to-3D conversions always set z to 0.
      /// </summary>
      public static implicit operator Ge3dPoint(Ge2dPoint o)
      {
         return new Ge3dPoint(o.x, o.y, 0);
      }
      public static implicit operator Ellano2dPoint(Ge2dPoint o)
      {
         return new Ellano2dPoint(o.x, o.y);
      }
      public static implicit operator Ellano3dPoint(Ge2dPoint o)
      {
         return new Ellano3dPoint(o.x, o.y, 0);
      }
      /// <summary>
      /// Converting to the EllanoPoint base type produces an Ellano2dPoint.
      /// </summary>
      public static implicit operator EllanoPoint(Ge2dPoint o)
      {
         return new Ellano2dPoint(o.x, o.y);
      }
      public static implicit operator Ge2dPoint(EllanoPoint o) { return new Ge2dPoint(o); }
      /// <summary>
      /// Angle at this point as the vertex, between the rays toward p1 and p2, in radians in [0,
      /// pi]; for example, vertex (0,0) with (1,0) and (0,1) gives pi/2.
      /// </summary>
      public double innerAngle (ref Ge2dPoint p1, ref Ge2dPoint p2)
      {

         double dot;
         Ge2dPoint u1, u2;

         
         Ge2dPoint u = p1 - this;
         u1 = u.unitVector();
         u = p2 - this;
         u2 = u.unitVector();
         
         
         dot=u1.dotProduct(ref u2);
         // Rounding can push the dot product of two unit vectors slightly past ±1, where Math.Acos
         // would return NaN, so it is clamped first.
         if (dot<-1)
            dot=-1;
         else 
            if (dot>1) dot=1;

         return Math.Acos(dot);
      }

      /// <summary>
      /// Unsigned angle between this vector and v, using the same normalize-then-clamp steps as the
      /// three-point overload.
      /// </summary>
      public double innerAngle (ref Ge2dPoint v)
      {

         double dot;

         Ge2dPoint u =this;
         Ge2dPoint h=  v;
         u.normalize ();
         h.normalize ();
         
         dot=u.dotProduct(ref h);
         if (dot<-1)
            dot=-1;
         else 
            if (dot>1) dot=1;

         return Math.Acos(dot);
         
      }

      /// <summary>
      /// When one difference is below 1e-06 the other absolute difference is returned without a
      /// square root; for example, (0,0) to (5e-07,3) gives exactly 3.
      /// </summary>
      public double distance(ref Ge2dPoint o)
      {
         double delta_x,delta_y;
         delta_x=x-o.x;
         delta_y=y-o.y;
         double x1,x2;
         x1=Math.Abs(delta_x);
         x2=Math.Abs(delta_y);

         if      (x1<1e-06) return x2;
         else if (x2<1e-06) return x1;

         return Math.Sqrt(delta_x*delta_x+delta_y*delta_y);
      }

      public double dotProduct(ref Ge2dPoint v)
      {
         return v.x*x+v.y*y;
      }
      /// <summary>
      /// The z component of the 3D cross product: positive when o lies counterclockwise of this,
      /// for example (1,0) and (0,1) give 1.
      /// </summary>
      public double  crossProduct(ref Ge2dPoint o)
      {
         return x*o.y-y*o.x;
      }
      /// <summary>
      /// A squared length within 1e-06 of 1 is snapped to exactly 1, so s = 1.0000005 returns 1;
      /// this lets normalize and unitVector skip vectors that are already unit.
      /// </summary>
      public double  length()
      {
         double s;
         s=dotProduct (ref this);
         if (Math.Abs (s -1)<1e-06)
            return 1;

         return  Math.Sqrt(s);

      }
      /// <summary>
      /// A vector of length 1e-06 or less is left unchanged because it has no usable direction to
      /// scale; for example, (3,4) with len 10 gives factor 2, so the result is (6,8).
      /// </summary>
      public void setLength(double len)
      {
         double l=length();
         if (!(l <= 1e-06))
            if (!(Math.Abs (l-len )<1e-06))
         {
            l=len/l;
            x*=l ;
            y*=l ;
         }
      }
      /// <summary>
      /// Returns an unchanged copy when the length is near zero or already 1, so a zero vector
      /// comes back as zero rather than NaN.
      /// </summary>
      public Ge2dPoint unitVector()
      {
         double d=length();
         if (!(d <= 1e-06))
            if (!(Math.Abs(d-1) < 1e-06))
         {
            d=1/d;
            Ge2dPoint o;
            o.x= x*d;
            o.y= y*d;
            return o;
         }

         return this;

      }
      /// <summary>
      /// The in-place version of unitVector, with the same guards against near-zero length and
      /// already-unit vectors.
      /// </summary>
      public void normalize()
      {
         double d=length();
         if (!(d <= 1e-06))
            if (!(Math.Abs(d-1) < 1e-06))
         {
            d=1/d;
            x= x*d;
            y= y*d;
         }
      }
      /// <summary>
      /// Returns the direction of this vector in [0, 2pi), with exact values for near-axis vectors:
      /// if x is near 0, then y &gt; 0 gives pi/2 and otherwise 3pi/2; if y is near 0, then x &gt;
      /// 0 gives 0 and otherwise pi.
      /// </summary>
      public double angleFromXAxis()
      {
         if ((x==0)&&(y==0)) return 0;
         double av;
         if (Math.Abs (x)<1e-06){
            if (y>0)
               return 1.5707963267948966 ;
            return 1.5707963267948966*3 ;
         }

         if (Math.Abs (y)<1e-06){
            if (x>0)
               return 0;
            return  3.14159265358979311600 ;
         }
         

         // Each branch works out to atan(y/x) in (-pi/2, pi/2); the branches for a slope steeper
         // than 1 go through 1/av by using the arctangent identity.
         av= y /x;
         double d;

         if (av > 1 ) //(0,Pi/2)
            d = 1.5707963267948966   - Math.Atan(1/av);

         else
            if (av < -1) //(-Pi/2,0)
            d =  -1.5707963267948966- Math.Atan(  1/av);	
         else
            d = Math.Atan(av);
         
         // Moves the principal value into its quadrant: for example, (-1,-1) has d = pi/4, which
         // plus pi gives 5pi/4, and (1,-2) has d of about -1.107, which plus 2pi gives about
         // 5.176.
         if (x>=0){
            if (y>=0) return d;
            return d+ 3.14159265358979311600 *2;
         }

         return d+ 3.14159265358979311600 ;

      }
      public double angleFromXAxis(ref Ge3dPoint endPoint)
      {
         Ge2dPoint ev=new Ge2dPoint(ref endPoint);
         return angleFromXAxis(ref ev);
      }
      /// <summary>
      /// Direction from this point toward endPoint; normalizing first means the 1e-06 axis checks
      /// in angleFromXAxis act on a unit vector, and equal points give 0.
      /// </summary>
      public double angleFromXAxis(ref Ge2dPoint endPoint)
      {
         Ge2dPoint sv = this;
         Ge2dPoint ev=endPoint;
         ev.x-=sv.x;
         ev.y-=sv.y;
         ev.normalize();
         return ev.angleFromXAxis();
      }
      /// <summary>
      /// Moves by dist times v; v is not normalized, so v = (0,2) with dist 3 moves the point 6
      /// along y.
      /// </summary>
      public void polar(ref Ge2dPoint v,double dist)
      {
         x= v.x*dist+x;
         y= v.y*dist+y;

      }
      public void polar(double angle,double dist)
      {
         x= x+Math.Cos(angle)*dist;
         y= y+Math.Sin(angle)*dist;
      }
      /// <summary>
      /// Static forms return a moved copy of p and leave p unchanged.
      /// </summary>
      public static Ge2dPoint Polar(ref Ge2dPoint  p,ref Ge2dPoint v,double dist)
      {
         Ge2dPoint o=p;
         o.x= v.x*dist+o.x;
         o.y= v.y*dist+o.y;
         return o;
      }
      public static Ge2dPoint Polar(ref Ge2dPoint  p,double angle,double dist)
      {
         Ge2dPoint o=p;
         o.x= o.x+Math.Cos(angle)*dist;
         o.y= o.y+Math.Sin(angle)*dist;
         return o;
      }
      /// <summary>
      /// Same [0, 2pi) range as angleFromXAxis, but uses exact zero tests with no tolerance; (0,-1)
      /// gives 3pi/2.
      /// </summary>
      public double theta()
      {
         double theta;
         if (x==0)
         {
            if (y==0) return 0;
            if (y>=0)
               return    1.5707963267948966;

            return  + 4.7123889803846898576939650749193;
         }

         theta = Math.Atan( y/x);
         if (x>=0)
         {
            if (y>=0)
               return theta;
            return  theta+6.28318530717958623199592693708837;
         }
        
         return  theta+3.14159265358979311600;

      }
      /// <summary>
      /// Both delegate to Ge2dBox factories, passing this point as the origin.
      /// </summary>
      public Ge2dBox corner(ref  Ge2dPoint o)
      {

         return Ge2dBox.Origin_corner(ref this, ref o);
      }
      public Ge2dBox extent(ref  Ge2dPoint o)
      {
         return Ge2dBox.Origin_extent(ref this, ref o);
      }
   
      /// <summary>
      /// The "R" round-trip format lets each double be parsed back to the same value; the output
      /// looks like "(1.5 , -2)".
      /// </summary>
      public void printOn(StreamWriter writer)
      {
         writer.Write("(");
         writer.Write(x.ToString("R"));
         writer.Write(" , ");
         writer.Write(y.ToString("R"));
         writer.Write(")");

      }
      ///------- file io
      #region file io
      public void writeTo(BinaryWriter writer)
      {
         // Writes version 0, then either 8 bytes as two floats or 16 bytes as two doubles,
         // depending on system flag 17.
         StObject.WriteVersionNumber(writer, 0);
         //float  必須被truncated
         if (GbSystemVariable.GetBoolean(17))
         {
            writer.Write((float)x);
            writer.Write((float)y);
         }
         else
         {
            writer.Write(x);
            writer.Write(y);
         }

      }
      /// <summary>
      /// The flag must have the same value as when the data was written, because the float and
      /// double layouts differ in size and would shift every later read; the version number is read
      /// and discarded.
      /// </summary>
      public void readFrom(BinaryReader reader)
      {
         StObject.ReadVersionNumber(reader);//versionnumber

         if (GbSystemVariable.GetBoolean(17))
         {
            x = reader.ReadSingle();
            y = reader.ReadSingle();
         }
         else
         {
            x = reader.ReadDouble();
            y = reader.ReadDouble();
         }
      }

      public void writeObject(ObjectWriter writer)
      {
         writeTo(writer.writer);
      }
      public void readObject(ObjectReader reader)
      {
         readFrom(reader.reader);
      }
      #endregion

      //--------------speed----------
      #region speed

      public void writeToSpeed(BinaryWriter writer)
      {
         // The speed format has no version number and always uses doubles, so it can only be read
         // back with readFromSpeed.
         writer.Write(this.x);
         writer.Write(this.y);
      }
      public void readFromSpeed(BinaryReader reader, GbModel model)
      {
         // The model argument is not used here.
         this.x = reader.ReadDouble();
         this.y = reader.ReadDouble();
      }
      #endregion

      /// <summary>
      /// Uses banker's rounding, so at 0 digits 0.5 becomes 0 and 1.5 becomes 2; a negative figure
      /// leaves the point unchanged.
      /// </summary>
      public void  round(int figure)
      {
         if (figure>=0){
            x=Math.Round (x,figure,MidpointRounding.ToEven );
            y=Math.Round (y,figure,MidpointRounding.ToEven );
         }
      }

      public void set(I3dPoint o)
      {
         x = o.X;
         y = o.Y;
      }
      public void set(EllanoPoint o)
      {
         x = o.X;
         y = o.Y;
      }
      public void set(ref Ge3dPoint o)
      {
         x = o.x;
         y = o.y;
      }
      public void set(ref Ge2dPoint o)
      {
         x = o.x;
         y = o.y;
      }
      public void set(double vx, double vy)
     {
        x = vx;
        y = vy;
     }
     public void set(double v)
      {
        x = v;
        y = v;
      }
    

      /// <summary>
      /// The matrix changes this point in place through the ref argument.
      /// </summary>
      public void transformBy(Ge3dMatrix aMatrix)
     {
        aMatrix.applyToPoint(ref this);
     }

      public void transformBy(Ge2dMatrix aMatrix)
      {
         aMatrix.applyToPoint(ref this);
      }
      /// <summary>
      /// Builds a 3D rotation matrix and applies it through transformBy; the rotation centre is
      /// whatever Ge3dMatrix.Rotate defines.
      /// </summary>
      public void rotateBy(double angle)
     {

         transformBy(Ge3dMatrix.Rotate(angle));
     }
     public void scaleBy(ref Ge3dPoint p)
     {
         transformBy(Ge3dMatrix.Scale(ref p));
     }

     public void scaleBy(ref Ge2dPoint p)
     {
         transformBy(Ge2dMatrix.Scale(ref p));
     }

     public void translateBy(ref Ge3dPoint p)
     {
         x = p.x + x;
         y = p.y + y;
     }
     public void translateBy(ref Ge2dPoint p)
     {
         x = p.x + x;
         y = p.y + y;
     }
     /// <summary>
     /// Rotates counterclockwise about center by angle in radians: (2,1) about (1,1) by pi/2 gives
     /// dx = 1 and dy = 0, so the result is (1,2).
     /// </summary>
     public void rotate(ref Ge2dPoint center,double angle)
     {
         double dx, dy, x1, y1, sinanlge, cosanlge;

         sinanlge = Math.Sin(angle);
         cosanlge = Math.Cos(angle);
         x1 = center.x;

         dx=x-x1;
         dy=y-center .y;
	

         // Both lines use dx and dy saved before the update, so x is not overwritten before y is
         // computed.
         x=dx*cosanlge+x1-dy*sinanlge;
         y=center .y+dx*sinanlge+dy*cosanlge;
     }
     /// <summary>
     /// Rotates about the origin using the standard rotation formula; (1,0) by pi/2 becomes about
     /// (0,1).
     /// </summary>
     public void rotate(double angle)
     {
         double dx, dy, sinanlge, cosanlge;

         sinanlge = Math.Sin(angle);
         cosanlge = Math.Cos(angle);
      
         dx=x;
         dy=y;

         x=dx*cosanlge-dy*sinanlge;
         y=dy*cosanlge+dx*sinanlge;

     }




   }

}
