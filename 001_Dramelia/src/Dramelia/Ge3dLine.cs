/*
 * Models a straight 3D segment stored as a start point plus a direction vector, so the end point
 * is start + direction and coordinatesAt(t) maps t = 0 to the start and t = 1 to the end. Most
 * geometric queries funnel through parameterAt, which projects a point onto the direction; nearest
 * point, distance, containment and perpendicular feet build on it and yield NaN or false when the
 * direction is nearly zero. Display and editing methods (expand, asPolyline, grips, applySkin, the
 * 3D boundingBox) first move each endpoint by its own skin matrix, index 0 for the start and 1 for
 * the end, conjugated by the block matrix when one exists. Line-to-line intersection works in the
 * XY plane only. Two binary formats are offered, and each reader expects the six doubles in the
 * order its writer emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Six doubles make up the whole geometric state; every method that needs the end point
    /// recomputes it from the start plus the direction, so changing the direction moves the end and
    /// leaves the start in place.
    /// </summary>
    public class Ge3dLine : Ge3dCurve
    {
        // start point
        public double StartX = 0;
        public double StartY = 0;
        public double StartZ = 0;

        // differences
        public double DirectionX = 0;
        public double DirectionY = 0;
        public double DirectionZ = 0;

        // copy construction
        public Ge3dLine CopyCurve()
        {
            return (Ge3dLine)Clone();
        }
        /// <summary>
        /// MemberwiseClone copies the six coordinate fields by value, so editing the copy's
        /// coordinates leaves this line untouched.
        /// </summary>
        public Ge3dLine clone()
        {
            return (Ge3dLine)MemberwiseClone();
        }

        // construction
        public Ge3dLine(Ge2dLine o)
        {
            // Places the 2D line in the XY plane: start and direction take the 2D values and both
            // Z components end up 0.
            StartX = (o.sx);
            StartY = (o.sy);
            StartZ = (0);
            DirectionX = (o.dx);
            DirectionY = (o.dy);
            StartZ = (0);
        }
        /// <summary>
        /// Takes the direction as a vector, not an end point, so the end lies at s + (dx0, dy0,
        /// dz0).
        /// </summary>
        public Ge3dLine(ref Ge3dPoint s, double dx0, double dy0, double dz0)
        {
            StartX = s.x;
            StartY = s.y;
            StartZ = s.z;
            DirectionX = dx0;
            DirectionY = dy0;
            DirectionZ = dz0;
        }
        public Ge3dLine(double sx0, double sy0, double sz0, double dx0, double dy0, double dz0)
        {
            StartX = sx0;
            StartY = sy0;
            StartZ = sz0;
            DirectionX = dx0;
            DirectionY = dy0;
            DirectionZ = dz0;
        }
        /// <summary>
        /// Builds the line between two 2D points in the z = 0 plane; the direction is p1 - p0, so
        /// p1 is reached at t = 1.
        /// </summary>
        public Ge3dLine(ref Ge2dPoint p0, ref Ge2dPoint p1)
        {
            StartX = p0.x;
            StartY = p0.y;
            StartZ = 0;
            DirectionX = p1.x - StartX;
            DirectionY = p1.y - StartY;
            DirectionZ = 0;
        }
        /// <summary>
        /// Unlike the vector constructors, p1 here is the end point; set turns it into the
        /// direction p1 - p0.
        /// </summary>
        public Ge3dLine(ref Ge3dPoint p0, ref Ge3dPoint p1)
        {
            set(ref p0, ref p1);
        }
        public Ge3dLine()
        {
            StartX = 0;
            StartY = 0;
            StartZ = 0;
            DirectionX = 0;
            DirectionY = 0;
            DirectionZ = 0;
        }
        public override GeometryType geometryType { get { return GeometryType.Line3D; } }

        /// <summary>
        /// Runs from Ge3dPoint.Zero to Ge3dPoint.Unity, with Unity used as the end point rather
        /// than as the direction.
        /// </summary>
        public static Ge3dLine Unity()
        {
            return new Ge3dLine(ref Ge3dPoint.Zero, ref Ge3dPoint.Unity);
        }
        /// <summary>
        /// Example: start (1,0,0) and direction (2,0,0) give (2,0,0) at t = 0.5; values of t
        /// outside 0..1 land on the infinite extension.
        /// </summary>
        public override Ge3dPoint coordinatesAt(double t)
        {
            // this is the parameter equation of line
            Ge3dPoint o = new Ge3dPoint(DirectionX * t + StartX, DirectionY * t + StartY, DirectionZ * t + StartZ);
            return o;
        }
        /// <summary>
        /// Projects o onto the infinite line as t = ((o - start)·d) / |d|², unclamped, 0 at the
        /// start and 1 at the end. Example: start (0,0,0), direction (2,0,0), o (1,5,0) gives t =
        /// 2/4 = 0.5. A squared direction length below 1e-6 yields NaN, which the callers below
        /// treat as a degenerate line.
        /// </summary>
        public override double parameterAt(ref Ge3dPoint o)
        {
            double a, b, c;
            a = DirectionX; b = DirectionY; c = DirectionZ;
            double len = a * a + b * b + c * c;
            if (len < 1e-6)
            {
                return double.NaN;
            }
            return ((o.x - StartX) * a + (o.y - StartY) * b + (o.z - StartZ) * c) / len;
        }
        /// <summary>
        /// Returns (p - start)·v without dividing by |v|², so it equals a distance along v only
        /// when v has unit length; this line's own direction is not used.
        /// </summary>
        public double parameterT(ref Ge3dPoint v, ref Ge3dPoint p)
        {
            return ((p.y - StartY) * v.y + (p.x - StartX) * v.x + (p.z - StartZ) * v.z);
        }
        public override Ge3dPoint startPoint
        {
            get
            {
                Ge3dPoint o = new Ge3dPoint(StartX, StartY, StartZ);
                return o;
            }
            // Moves the start to value while keeping the current end point fixed, so the direction
            // is recomputed as old end - value.
            set
            {
                set(value.x, value.y, value.z, DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            }
        }
        public override Ge3dPoint endPoint
        {
            get
            {
                Ge3dPoint o = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
                return o;
            }
            // Keeps the start fixed and redirects the line so that it ends exactly at value.
            set
            {
                DirectionX = value.x - StartX;
                DirectionY = value.y - StartY;
                DirectionZ = value.z - StartZ;
            }
        }
        public override Ge3dPoint middlePoint
        {
            get { return coordinatesAt(0.5); }
            set { ; }
        }
        /// <summary>
        /// The raw direction, whose length equals the segment length.
        /// </summary>
        public Ge3dPoint vector()
        {
            Ge3dPoint o = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            return o;
        }
        public Ge3dPoint unitVector()
        {
            Ge3dPoint o = vector();
            return o.unitVector();
        }

        // assignment functions
        public void set(double sx, double sy, double sz, double ex, double ey, double ez)
        {
            this.StartX = sx;
            this.StartY = sy;
            this.StartZ = sz;

            DirectionX = ex - sx;
            DirectionY = ey - sy;
            DirectionZ = ez - sz;
        }
        public void set(ref Ge3dPoint s, ref Ge3dPoint e)
        {
            set(s.x, s.y, s.z, e.x, e.y, e.z);
        }

        /// <summary>
        /// Compares start and direction component-wise, each within Tolerance2.Tol, so two lines
        /// covering the same segment in opposite directions are unequal. Two nulls are equal
        /// through the ReferenceEquals check; a null against a line is unequal.
        /// </summary>
        public static bool operator ==(Ge3dLine o1, Ge3dLine o2)
        {
            if (object.ReferenceEquals(o1, o2))
            {
                return true;
            }
            if (!object.ReferenceEquals(o1, null) && !object.ReferenceEquals(o2, null))
            {
                double tol = Tolerance2.Tol;
                return ((((((Math.Abs((o1.StartX - o2.StartX)) < tol) && (Math.Abs((o1.StartY - o2.StartY)) < tol)) && (Math.Abs((o1.StartZ - o2.StartZ)) < tol)) && (Math.Abs((o1.DirectionX - o2.DirectionX)) < tol)) && (Math.Abs((o1.DirectionY - o2.DirectionY)) < tol)) && (Math.Abs((o1.DirectionZ - o2.DirectionZ)) < tol));
            }
            return false;
        }
        public static bool operator !=(Ge3dLine o1, Ge3dLine o2)
        {
            return !(o1 == o2);
        }
        /// <summary>
        /// Objects that are not Ge3dLine, including null, are never equal; otherwise the
        /// tolerance-based operator decides.
        /// </summary>
        public override bool Equals(object o)
        {
            Ge3dLine s = o as Ge3dLine;
            if (object.ReferenceEquals(s, null))
            {
                return false;
            }
            return this == s;
        }

        //特性
        //characteristic
        public override bool isLine()
        {
            return true;
        }

        //拓扑关系
        //topology
        public override bool contains(ref Ge3dPoint o)
        {
            double d = distance(ref o);
            if (double.IsNaN(d))
            {
                return false;
            }
            return d < Tolerance2.Tol ? true : false;
        }
        /// <summary>
        /// Checks in a fixed order, start point, then end point, then interior, so a point within
        /// tolerance of an endpoint is reported as that endpoint. The interior test uses the
        /// triangle inequality: for segment (0,0,0)-(10,0,0), p (4,0,0) gives distances summing to
        /// 10, below 10 + tol, so Inner; p (4,1,0) sums to about 10.21 and falls to Outer.
        /// </summary>
        public virtual TestOnType testOn(ref Ge3dPoint p)
        {
            // distance start point
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            double distFromStart = p.distance(ref sp);
            double tol = Tolerance2.Tol;
            if (distFromStart < tol)
            {
                return TestOnType.StartPoint;
            }

            // distance end point
            double distFromEnd = p.distance(ref ep);
            if (distFromEnd < tol)
            {
                return TestOnType.EndPoint;
            }

            // distance line
            Ge3dPoint pp = new Ge3dPoint();
            // perpendicular returns the foot's parameter, not a distance; here its value only
            // serves to reject a degenerate line through NaN.
            double dist = perpendicular(ref p, ref pp);
            if (!double.IsNaN(dist))
            {
                if (distFromEnd + distFromStart < sp.distance(ref ep) + tol)
                {
                    return TestOnType.Inner;
                }
            }

            return TestOnType.Outer;
        }
        /// <summary>
        /// Accepts parameters in 0..1 widened by about 1e-6 on both sides, so values that round
        /// just past an end still count.
        /// </summary>
        public bool lineSegmentContains(double t)
        {
            if (double.IsNaN(t))
                return false;

            return (t >= -1e-6 && t <= 1.000001) ? true : false;
        }
        /// <summary>
        /// Uses the clamped distance from lineSegmentDistance, so a point past an end is measured
        /// to the nearest endpoint and fails unless within Tolerance2.Tol of it.
        /// </summary>
        public bool lineSegmentContains(ref Ge3dPoint o)
        {
            double d = lineSegmentDistance(ref o);
            if (double.IsNaN(d))
            {
                return false;
            }
            return d < Tolerance2.Tol ? true : false;
        }
        //next for 3D
        public bool isParallel(Ge3dLine line)
        {
            // Compares only the direction vectors; the positions of the two lines play no part.
            Ge3dPoint p1 = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            Ge3dPoint p2 = new Ge3dPoint(line.DirectionX, line.DirectionY, line.DirectionZ);
            return p1.isParallel(ref p2);
        }
        public bool isVertical(Ge3dLine line)
        {
            // Likewise passes only the two directions to Ge3dPoint.isVertical.
            Ge3dPoint p1 = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            Ge3dPoint p2 = new Ge3dPoint(line.DirectionX, line.DirectionY, line.DirectionZ);
            return p1.isVertical(ref p2);
        }

        //坐标操作
        //coordinate
        public override void setZ(double z)
        {
            // Changes only the start's Z; the direction is kept, so the end's Z shifts by the same
            // amount.
            StartZ = z;
        }

        //坐标转换
        //coordinate translate
        public override Ge3dMatrix localToWorldMatrix()
        {
            // The local X axis is the normalized direction with its origin at the start. UnitY
            // serves as the reference up vector unless the direction lies along Y, in which case
            // UnitX replaces it so the two vectors given to FromVector are not parallel.
            Ge3dPoint op = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint xp = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            xp.normalize();
            Ge3dPoint up = Ge3dPoint.UnitY;
            if (xp == up || xp.isParallel(ref up))
            {
                up = Ge3dPoint.UnitX;
            }
            return Ge3dMatrix.FromVector(ref op, ref xp, ref up);
        }

        //几何计算
        //geometry calculate
        public override double distance(ref Ge3dPoint o)
        {
            // Distance to the infinite line through the foot of the perpendicular; NaN when the
            // direction is degenerate.
            Ge3dPoint np = new Ge3dPoint();
            if (nearestPoint(ref o, ref np) == false)
            {
                return double.NaN;
            }
            return o.distance(ref np);
        }
        /// <summary>
        /// Euclidean norm of the direction, which is also the start-to-end distance. Example:
        /// direction (3,4,0) gives 5.
        /// </summary>
        public override double length()
        {
            double a, b, c;
            a = DirectionX;
            b = DirectionY;
            c = DirectionZ;
            double l = System.Math.Sqrt(a * a + b * b + c * c);
            return l < 0 ? -l : l;
        }
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            // Holds both global locks, GlobalLocker then GlobalLocker2, for the whole write into
            // the buffer.
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // A startIndex of 0 means this line opens the buffer, so it is initialized first;
                // any other value appends after earlier content.
                if (startIndex == 0)
                {
                    buffer.initialize();
                }

                Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
                Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);

                // Each skin matrix is conjugated by the block matrix as ibm * m * bm, where ibm is
                // the transposed copy of bm; without a block matrix the skin applies as is. Skin 0
                // moves the start and skin 1 the end, so the two ends can move differently.
                Ge3dMatrix bm = getBlockMatrix();
                Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
                Ge3dMatrix m;
                m = getSkinMatrix(0);
                if (m != null)
                {
                    if (bm != null)
                    {
                        m = ibm * m * bm;
                    }
                    m.applyToPoint(ref sp);
                }
                m = getSkinMatrix(1);
                if (m != null)
                {
                    if (bm != null)
                    {
                        m = ibm * m * bm;
                    }
                    m.applyToPoint(ref ep);
                }
                buffer.addPoint(ref sp, VertexType.VTStart);
                buffer.addPoint(ref ep, VertexType.VTStart);
            }
        }
        /// <summary>
        /// Returns a two-vertex polyline through the skinned endpoints, with the same per-end skin
        /// and block handling as expand.
        /// </summary>
        public override Ge3dPolyline asPolyline()
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);

            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix m;
            m = getSkinMatrix(0);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.applyToPoint(ref sp);
            }
            m = getSkinMatrix(1);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.applyToPoint(ref ep);
            }
            Ge3dPoint[] ptmp = new Ge3dPoint[1]; ptmp[0] = ep;
            Ge3dPolyline o = new Ge3dPolyline(sp, ptmp);
            return o;
        }
        /// <summary>
        /// Writes the foot of the perpendicular from o into p and returns its parameter, not the
        /// distance. On a degenerate line it returns NaN and leaves p unchanged.
        /// </summary>
        public double perpendicular(ref Ge3dPoint o, ref Ge3dPoint p)
        {
            double parasVar = parameterAt(ref o);
            if (double.IsNaN(parasVar))
            {
                return parasVar;
            }
            p.x = DirectionX * parasVar + StartX;
            p.y = DirectionY * parasVar + StartY;
            p.z = DirectionZ * parasVar + StartZ;
            return parasVar;
        }
        /// <summary>
        /// Finds the parameter from X and Y only, then evaluates the foot with all three
        /// components, so Z follows the line at that parameter. A line whose XY direction has
        /// squared length below 1e-6, such as a vertical one, returns NaN and leaves p unchanged.
        /// </summary>
        public double perpendicular2D(ref Ge3dPoint o, ref Ge3dPoint p)
        {
            double a = DirectionX, b = DirectionY;
            double len = a * a + b * b;
            if (len < 1e-6)
            {
                return double.NaN;
            }
            double parasVar = ((o.y - StartY) * b + (o.x - StartX) * a) / len;
            p.x = a * parasVar + StartX;
            p.y = DirectionY * parasVar + StartY;
            p.z = DirectionZ * parasVar + StartZ;
            return parasVar;
        }
        /// <summary>
        /// Unsigned angle between the two directions in radians, 0..π; the cosine is clamped to
        /// [-1, 1] so rounding just past ±1 gives 0 or π instead of NaN. When either direction is
        /// nearly zero the length product falls below 1e-6 and 0 is returned. Example: (1,0,0) and
        /// (0,1,0) give cosine 0 and π/2.
        /// </summary>
        public double angle(Ge3dLine o)
        {
            double r;
            double a0, a1, a2, b0, b1, b2;
            a0 = DirectionX; a1 = DirectionY; a2 = DirectionZ;
            b0 = o.DirectionX; b1 = o.DirectionY; b2 = o.DirectionZ;

            double len = Math.Sqrt((a0 * a0 + a1 * a1 + a2 * a2) * (b0 * b0 + b1 * b1 + b2 * b2));
            if (len < 1e-6)
            {
                return 0;
            }
            double n = a0 * b0 + a1 * b1 + a2 * b2;
            r = n / len;
            if (!(r > -1 && r < 1))
            {
                r = r > -1 ? 1 : -1;
            }
            return Math.Acos(r);
        }
        /// <summary>
        /// param1 receives this line's parameter and param2 the other line's, both from the XY-only
        /// solver. With isLineSegment each must lie within 0..1 widened by about 1e-6; otherwise
        /// all three outputs are null, as they are when the lines are parallel in XY.
        /// </summary>
        public Ge3dPoint[] intersectWith(Ge3dLine o, out double[] param1, out double[] param2, bool isLineSegment)
        {
            double t = 0, s = 0;
            if (!intersectWith(o, ref t, ref s))
            {
                param1 = null;
                param2 = null;
                return null;
            }
            if (isLineSegment)
            {
                if (!(!double.IsNaN(t) && (t >= -1e-6) && (t <= 1.000001)))
                {
                    param1 = null;
                    param2 = null;
                    return null;
                }
                if (!(!double.IsNaN(s) && (s >= -1e-6) && (s <= 1.000001)))
                {
                    param1 = null;
                    param2 = null;
                    return null;
                }
            }
            // The point is evaluated on this line, so its Z comes from this line even where the
            // other line runs at another height.
            Ge3dPoint[] o1 = new Ge3dPoint[1];
            o1[0].x = DirectionX * t + StartX;
            o1[0].y = DirectionY * t + StartY;
            o1[0].z = DirectionZ * t + StartZ;
            param1 = new double[1];
            param2 = new double[1];
            param1[0] = t;
            param2[0] = s;
            return o1;
        }

        /// <summary>
        /// Lines go to the line-specific solver; every other curve type falls back to the base
        /// class.
        /// </summary>
        public override Ge3dPoint[] intersectWith(Ge3dCurve curve, out double[] param1, out double[] param2, bool isLineSegment)
        {
            if (curve.isLine())
            {
                return intersectWith((Ge3dLine)curve, out param1, out param2,
                                     isLineSegment);
            }
            return base.intersectWith(curve, out param1, out param2, isLineSegment);
        }
        /// <summary>
        /// Intersects with the plane a·x + b·y + c·z + d = 0 and stores this line's parameter in t,
        /// not limited to 0..1. Example: plane (0,0,1,-5) with start z = 0 and direction z = 10
        /// gives r = 10 and t = 0.5, midway. A direction nearly parallel to the plane (|r| &lt;
        /// 1e-6) returns false with t NaN.
        /// </summary>
        public bool intersectWith(double a, double b, double c, double d, ref double t)
        {
            t = double.NaN;
            double r = DirectionX * a + DirectionY * b + DirectionZ * c;
            if (Math.Abs(r) < 1e-6)
            {
                return false;
            }
            t = -((StartX * a + StartY * b + StartZ * c + d) / r);
            return true;
        }
        /// <summary>
        /// The plane's normal fills a, b, c and its Offset plays the role of d.
        /// </summary>
        public bool intersectWith(Ge3dPlane p, ref double t)
        {
            return intersectWith(p.NormalX, p.NormalY, p.NormalZ, p.Offset, ref t);
        }
        /// <summary>
        /// Solves start + s·D = o.start + t·E in X and Y only; Z is ignored, s is this line's
        /// parameter and t the other's. Example: this line at (0,0) with direction (2,0), other at
        /// (1,-1) with direction (0,2): ip = -4, s = 0.5, t = 0.5, meeting at (1,0). An ip under
        /// 1e-6 in magnitude counts as parallel: false with both NaN.
        /// </summary>
        public bool intersectWith(Ge3dLine o, ref double s, ref double t)
        {
            t = double.NaN;
            s = double.NaN;
            double ox = o.StartX,
                   oy = o.StartY,
                   ex = o.DirectionX,
                   ey = o.DirectionY,
                   ip = DirectionY * ex - DirectionX * ey;
            if (Math.Abs(ip) < 1e-6)
            {
                return false;
            }
            double dx = ox - StartX,
                   dy = oy - StartY,
                   Ai = 1 / ip;
            s = (dy * ex - dx * ey) * Ai;
            t = (DirectionX * dy - DirectionY * dx) * Ai;
            return true;
        }
        /// <summary>
        /// The solver's first ref slot holds this line's parameter, so coordinatesAt(t) gives the
        /// crossing on this line; both lines are treated as infinite here, with no 0..1 check.
        /// </summary>
        public bool intersectWith(Ge3dLine o, ref Ge3dPoint p)
        {
            double t = 0, s = 0;
            if (intersectWith(o, ref t, ref s))
            {
                Ge3dPoint o1 = coordinatesAt(t);
                p = o1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Distance to the nearest point of the bounded segment; NaN only for a degenerate
        /// direction.
        /// </summary>
        public double lineSegmentDistance(ref Ge3dPoint o)
        {
            Ge3dPoint np = new Ge3dPoint();
            if (lineSegmentNearestPoint(ref o, ref np) == false)
            {
                return double.NaN;
            }
            return o.distance(ref np);
        }

        //最近点
        //nestpoint
        public bool lineSegmentNearestPoint(ref Ge3dPoint o, ref Ge3dPoint p)
        {
            // Clamps the projection parameter to the segment: below 0 snaps to the start, above 1
            // to the end. Example: start (0,0,0), direction (2,0,0), o (5,1,0) gives t = 2.5, so p
            // becomes (2,0,0).
            double parasVar = parameterAt(ref o);
            if (double.IsNaN(parasVar))
            {
                return false;
            }
            if (parasVar < 0)
            {
                p.x = StartX;
                p.y = StartY;
                p.z = StartZ;
            }
            else if (parasVar > 1)
            {
                p.x = DirectionX + StartX;
                p.y = DirectionY + StartY;
                p.z = DirectionZ + StartZ;
            }
            else
            {
                Ge3dPoint o1 = coordinatesAt(parasVar);
                p = o1;
            }
            return true;
        }
        /// <summary>
        /// Unclamped counterpart of lineSegmentNearestPoint: the foot on the infinite line, false
        /// on a degenerate direction.
        /// </summary>
        public bool nearestPoint(ref Ge3dPoint o, ref Ge3dPoint p)
        {
            double paras = parameterAt(ref o);
            if (double.IsNaN(paras))
            {
                return false;
            }
            Ge3dPoint o1 = coordinatesAt(paras);
            p = o1;
            return true;
        }

        //几何操作
        //manipulate
        public void normalize()
        {
            // Scales the direction to unit length, which moves the end to one unit from the start.
            // If the squared length is below 1e-6 the direction is left unchanged.
            double a = DirectionX, b = DirectionY;
            double c = DirectionZ;
            double cur = a * a + b * b + c * c;
            if (cur < 1e-6)
            {
                return;
            }
            double i = 1.0 / Math.Sqrt(cur);
            DirectionX = a * i;
            DirectionY = b * i;
            DirectionZ = c * i;
        }
        /// <summary>
        /// Keeps the start and sets the segment length; a negative length flips the direction.
        /// Since normalize skips a near-zero direction, such a line has its tiny direction
        /// multiplied instead of a unit one.
        /// </summary>
        public void setLength(double length)
        {
            normalize();
            DirectionX = DirectionX * length;
            DirectionY = DirectionY * length;
            DirectionZ = DirectionZ * length;
        }
        /// <summary>
        /// Lengthens the segment by d at the end only, keeping the start, by scaling the direction
        /// by 1 + d/|D|. Example: direction (3,4,0) with d = 5 gives t = 1 and direction (6,8,0),
        /// length 10. A negative d shortens it; a near-zero direction is left as is.
        /// </summary>
        public void extend(double d)
        {
            double a, b, c;
            a = DirectionX;
            b = DirectionY;
            c = DirectionZ;
            double cur = Math.Sqrt(a * a + b * b + c * c);
            if (cur < 1e-6)
            {
                return;
            }
            double t = d / cur;
            DirectionX = a * t + a;
            DirectionY = b * t + b;
            DirectionZ = c * t + c;
        }
        /// <summary>
        /// Returns the foot of the perpendicular on the infinite line as a one-element array, or
        /// null for a degenerate direction.
        /// </summary>
        public override Ge3dPoint[] projectionEdge(ref Ge3dPoint point)
        {

            Ge3dPoint p1 = new Ge3dPoint();
            double d = perpendicular(ref point, ref p1);
            if (double.IsNaN(d))
            {
                return null;
            }
            Ge3dPoint[] fe = new Ge3dPoint[1];
            fe[0] = p1;
            return fe;
        }
        /// <summary>
        /// Splits the segment at the plane crossing into start-to-crossing and crossing-to-end. It
        /// returns null when there is no crossing or its parameter is not strictly between 1e-6 and
        /// 0.999999, so no near-zero-length piece is produced.
        /// </summary>
        public List<GeCurve> divisionBy(Ge3dPlane p)
        {
            double t = 0;
            if (p.intersectWith(this, ref t) && t > 1e-6 && t < 0.999999)
            {
                Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
                Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
                Ge3dPoint mp = coordinatesAt(t);
                List<GeCurve> arr = new List<GeCurve>(2);
                arr.Add(new Ge3dLine(ref sp, ref mp));
                arr.Add(new Ge3dLine(ref mp, ref ep));
                return arr;
            }
            return null;
        }
        /// <summary>
        /// Intersects the infinite line with a sphere: the foot np from the center gives distance
        /// d, and the crossings lie sqrt(r² - d²) from np along the unit direction. Example: line
        /// along X through the origin, center (0,3,0), radius 5: d = 3, offset 4, points (4,0,0)
        /// and (-4,0,0). d above radius returns null; d within 1e-6 of radius returns the tangent
        /// point alone.
        /// </summary>
        public Ge3dPoint[] crossPointsWithSphere(ref Ge3dPoint center, double radius)
        {
            Ge3dPoint np = new Ge3dPoint();
            if (!nearestPoint(ref center, ref np))
            {
                return null;
            }
            double d = center.distance(ref np);
            if (d > radius)
            {
                return null;
            }
            double t = d - radius;
            if (Math.Abs(t) - 1e-6 < 0)
            {
                Ge3dPoint[] _t = new Ge3dPoint[1];
                _t[0] = np;
                return _t;
            }
            Ge3dPoint p = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            p.normalize();
            p.mul(Math.Sqrt(radius * radius - d * d));
            Ge3dPoint[] _r = new Ge3dPoint[2];
            Ge3dPoint p1 = np + p;
            _r[0] = p1;
            Ge3dPoint p2 = np - p;
            _r[1] = p2;
            return _r;
        }

        //几何夹点
        //grip
        public override Ge3dPoint[] getGripPoints()
        {
            // Grips are the two endpoints in display space: each gets its own conjugated skin
            // matrix first and then the shared joint matrix; setGripPoints undoes these steps in
            // reverse order.
            Ge3dPoint[] p = new Ge3dPoint[2];
            p[0].x = StartX;
            p[0].y = StartY;
            p[0].z = StartZ;
            p[1].x = DirectionX + StartX;
            p[1].y = DirectionY + StartY;
            p[1].z = DirectionZ + StartZ;
            Ge3dMatrix m = getJointMatrix(null);
            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix skin;
            for (int i = 0; i < 2; i++)
            {
                skin = getSkinMatrix(i);
                if (skin != null)
                {
                    if (bm != null)
                    {
                        skin = ibm * skin * bm;
                    }
                    skin.applyToPoint(ref p[i]);
                }
                if (m != null)
                {
                    m.applyToPoint(ref p[i]);
                }
            }

            return p;
        }
        /// <summary>
        /// Reverses getGripPoints on the caller's array in place: first the transposed joint
        /// matrix, then the transposed conjugated skin for that index. The line changes only when
        /// at least two points are given, with points[0] as the start and points[1] as the end.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            Ge3dMatrix m = getJointMatrix(null);
            if (m != null)
            {
                m.transpose();
            }
            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix skin;
            for (int i = 0; i < points.Length; i++)
            {
                if (m != null)
                {
                    m.applyToPoint(ref points[i]);
                }
                skin = getSkinMatrix(i);
                if (skin != null)
                {
                    if (bm != null)
                    {
                        skin = ibm * skin * bm;
                    }
                    skin.transpose();
                    skin.applyToPoint(ref points[i]);
                }
            }
            if (points.Length > 1)
            {
                StartX = points[0].x;
                StartY = points[0].y;
                StartZ = points[0].z;
                DirectionX = points[1].x - StartX;
                DirectionY = points[1].y - StartY;
                DirectionZ = points[1].z - StartZ;
            }
        }

        /// <summary>
        /// Transforms the start as a point and the direction as a vector rather than transforming
        /// the end point, keeping the start-plus-direction form.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            m.applyToPoint(ref sp);
            m.applyToVector(ref ep);
            StartX = sp.x;
            StartY = sp.y;
            StartZ = sp.z;
            DirectionX = ep.x;
            DirectionY = ep.y;
            DirectionZ = ep.z;
        }
        /// <summary>
        /// Same split as the 3D overload, with a 2D matrix acting on the 3D start and direction.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX, DirectionY, DirectionZ);
            m.applyToPoint(ref sp);
            m.applyToVector(ref ep);
            StartX = sp.x;
            StartY = sp.y;
            StartZ = sp.z;
            DirectionX = ep.x;
            DirectionY = ep.y;
            DirectionZ = ep.z;
        }
        /// <summary>
        /// Only the start moves; since the end is start + direction, the whole segment shifts by v.
        /// </summary>
        public override void translateBy(ref Ge3dPoint v)
        {
            Ge3dPoint p = new Ge3dPoint(StartX, StartY, StartZ);
            p.translateBy(ref v);
            StartX = p.x;
            StartY = p.y;
            StartZ = p.z;
        }
        public override void translateBy(ref Ge2dPoint v)
        {
            Ge3dPoint p = new Ge3dPoint(StartX, StartY, StartZ);
            p.translateBy(ref v);
            StartX = p.x;
            StartY = p.y;
            StartZ = p.z;
        }

        //皮肤计算
        //skin
        public override GeEntity applySkin()
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix m;
            m = getSkinMatrix(0);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.applyToPoint(ref sp);
            }
            m = getSkinMatrix(1);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.applyToPoint(ref ep);
            }

            // getSkinMatrix is queried again here: only when both ends lack a skin is Clone()
            // returned; with one skin present the unskinned end keeps its stored position in the
            // new line.
            if (getSkinMatrix(0) == null && getSkinMatrix(1) == null)
            {
                return (Ge3dLine)Clone();
            }
            return new Ge3dLine(ref sp, ref ep);
        }
        /// <summary>
        /// Inverse of applySkin: each conjugated skin matrix is transposed before it is applied to
        /// its endpoint, and no skins at all yields Clone().
        /// </summary>
        public override GeEntity unapplySkin()
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix m;
            m = getSkinMatrix(0);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.transpose();
                m.applyToPoint(ref sp);
            }
            m = getSkinMatrix(1);
            if (m != null)
            {
                if (bm != null)
                {
                    m = ibm * m * bm;
                }
                m.transpose();
                m.applyToPoint(ref ep);
            }
            if (getSkinMatrix(0) == null && getSkinMatrix(1) == null)
            {
                return (Ge3dLine)Clone();
            }
            return new Ge3dLine(ref sp, ref ep);
        }
        /// <summary>
        /// Swaps the ends: the start moves to the old end and the direction is negated, so the same
        /// points are covered. Example: start (0,0,0), direction (2,0,0) becomes start (2,0,0),
        /// direction (-2,0,0). With withSkins the two skin entries are swapped too, so each skin
        /// stays with its endpoint.
        /// </summary>
        public override void reversed(bool withSkins)
        {
            double len = DirectionX, wid = DirectionY, hei = DirectionZ;
            StartX += len;
            StartY += wid;
            StartZ += hei;

            DirectionX = -len;
            DirectionY = -wid;
            DirectionZ = -hei;
            if (withSkins)
            {
                reversedSkins(0);
            }
        }
        /// <summary>
        /// Reverses the two skin entries beginning at offset and returns 2, or returns 0 when there
        /// is no owning object or skin list.
        /// </summary>
        public override int reversedSkins(int offset)
        {
            GbObject o = m_obj;
            if (o != null && o.skins != null)
            {
                m_obj.skins.Reverse(offset, 2);
                return 2;
            }
            return 0;
        }

        //图形转换
        //convert
        public override Ge2dCurve as2dCurve()
        {
            // Converts the skinned line, not the stored one, into a 2D line.
            return new Ge2dLine((Ge3dLine)applySkin());
        }

        //图形转线型
        //to lineseg
        public override Ge3dPoint[] asLineSegments(double tol)
        {
            // Returns the stored endpoints without applying skin, block or joint matrices.
            Ge3dPoint[] p = new Ge3dPoint[2];
            p[0].x = StartX;
            p[0].y = StartY;
            p[0].z = StartZ;
            p[1].x = DirectionX + StartX;
            p[1].y = DirectionY + StartY;
            p[1].z = DirectionZ + StartZ;
            return p;
        }

        //图形转基本图形
        //as basic curve
        public override Ge3dCurve asBasicCurve(double tol)
        {
            // A line is already a basic curve, so the same instance is returned rather than a
            // copy.
            return this;
        }

        /// <summary>
        /// Uses the skinned line. The second Ellano point receives the direction, not the end point,
        /// and the curve is trimmed to parameters 0..1.
        /// </summary>
        public override Dramelia.Ellano.EllanoCurve asEllanoCurve()
        {
            Ge3dLine l = (Ge3dLine)this.applySkin();
            return Dramelia.Ellano.Ellano3dTrimmedCurve.StartIncrease(new Dramelia.Ellano.Ellano3dLine(new Dramelia.Ellano.Ellano3dPoint(l.StartX, l.StartY, l.StartZ), new Dramelia.Ellano.Ellano3dPoint(l.DirectionX, l.DirectionY, l.DirectionZ)), 0, 1);
        }
        public override Dramelia.Ellano.EllanoCurve asEllanoCurveNotLineSegment()
        {
            // Same skinned start and direction as asEllanoCurve, but without trimming to 0..1.
            Ge3dLine l = (Ge3dLine)this.applySkin();
            return new Dramelia.Ellano.Ellano3dLine(new Dramelia.Ellano.Ellano3dPoint(l.StartX, l.StartY, l.StartZ), new Dramelia.Ellano.Ellano3dPoint(l.DirectionX, l.DirectionY, l.DirectionZ));
        }
        public override Dramelia.Ellano.Ellano3dCompositeCurve asEllanoCompositeCurve()
        {
            // Wraps the single curve from asEllanoCurve in a composite; the cast requires
            // asEllanoCurve to return an EllanoTrimmedCurve.
            Dramelia.Ellano.EllanoCurve c = this.asEllanoCurve();
            List<Dramelia.Ellano.EllanoTrimmedCurve> curves = new List<Dramelia.Ellano.EllanoTrimmedCurve>(1);
            curves.Add((Dramelia.Ellano.EllanoTrimmedCurve)c);
            return new Dramelia.Ellano.Ellano3dCompositeCurve(curves, false);
        }

        /// <summary>
        /// Sends both endpoints through param and rebuilds the line from the results. If either
        /// call fails the method returns false before set, so the line keeps its old geometry.
        /// </summary>
        public override bool parametric(GbParametricParam param)
        {
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            if (!param.parametricPoint(ref sp))
            {
                return false;
            }
            if (!param.parametricPoint(ref ep))
            {
                return false;
            }
            set(ref sp, ref ep);
            return true;
        }

        //包围盒
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            // Adds the endpoints after skin, then the joint matrix for this projection, then the
            // projection's view coordinate system unless the projection is Parallel2D. With a null
            // projection only skin and joint matrices apply.
            Ge3dPoint sp = new Ge3dPoint(StartX, StartY, StartZ);
            Ge3dPoint ep = new Ge3dPoint(DirectionX + StartX, DirectionY + StartY, DirectionZ + StartZ);
            Ge3dMatrix bm = getBlockMatrix();
            Ge3dMatrix ibm = bm == null ? null : bm.transposedCopy();
            Ge3dMatrix skin;
            skin = getSkinMatrix(0);
            if (skin != null)
            {
                if (bm != null)
                {
                    skin = ibm * skin * bm;
                }
                skin.applyToPoint(ref sp);
            }
            skin = getSkinMatrix(1);
            if (skin != null)
            {
                if (bm != null)
                {
                    skin = ibm * skin * bm;
                }
                skin.applyToPoint(ref ep);
            }

            Ge3dMatrix jm = getJointMatrix(projection);
            if (jm != null)
            {
                jm.applyToPoint(ref sp);
                jm.applyToPoint(ref ep);
            }
            if (projection != null)
            {
                if (projection.m_projectionType != ProjectionType.Parallel2D)
                {
                    projection.m_vcs.applyToPoint(ref sp);
                    projection.m_vcs.applyToPoint(ref ep);
                }
            }

            box.addPoint(ref sp);
            box.addPoint(ref ep);
        }
        public override void boundingBox(Ge2dBox box)
        {
            // The 2D box uses the raw XY endpoints; skins, joints and Z play no part.
            Ge2dPoint sp = new Ge2dPoint(StartX, StartY);
            Ge2dPoint ep = new Ge2dPoint(DirectionX + StartX, DirectionY + StartY);
            box.addPoint(ref sp);
            box.addPoint(ref ep);
        }

        //打印
        public override void printOn(StreamWriter writer)
        {
            // Prints the start and end points, not the direction, in the form 3dLine (start ,
            // end).
            writer.Write("3dLine (");
            Ge3dPoint start = startPoint;
            start.printOn(writer);
            writer.Write(" , ");
            Ge3dPoint end = endPoint;
            end.printOn(writer);
            writer.Write(")");
        }

        //序列号
        public override void writeTo(BinaryWriter writer)
        {
            // Writes version 0, then start X, Y, Z and direction X, Y, Z; readFrom consumes the
            // same order.
            StObject.WriteVersionNumber(writer, 0);
            writer.Write(StartX);
            writer.Write(StartY);
            writer.Write(StartZ);
            writer.Write(DirectionX);
            writer.Write(DirectionY);
            writer.Write(DirectionZ);
        }
        public override void readFrom(BinaryReader reader)
        {
            // The version number is read and discarded; every stream is parsed as the six-double
            // layout.
            StObject.ReadVersionNumber(reader);
            StartX = reader.ReadDouble();
            StartY = reader.ReadDouble();
            StartZ = reader.ReadDouble();
            DirectionX = reader.ReadDouble();
            DirectionY = reader.ReadDouble();
            DirectionZ = reader.ReadDouble();
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            // Serializes the six doubles, 48 bytes, into a temporary buffer and hands it to
            // WriteToBlock; readFromSpeed reads a 7-bit encoded length and then that many bytes,
            // so the block must follow that framing.
            using (MemoryStream ms = new MemoryStream(96))
            using (BinaryWriter bw = new BinaryWriter(ms, StSystem.Encoding))
            {
                bw.Write(this.StartX);
                bw.Write(this.StartY);
                bw.Write(this.StartZ);
                bw.Write(this.DirectionX);
                bw.Write(this.DirectionY);
                bw.Write(this.DirectionZ);

                StObject.WriteToBlock(bw, writer);
            }
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // Reads the whole length-prefixed block first, so the outer reader ends after it even
            // if fewer fields are parsed.
            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(StObject.Read7BitEncodedInt(reader))) { })
            using (BinaryReader br = new BinaryReader(ms, StSystem.Encoding))
            {
                // A shorter block ends in EndOfStreamException, which is swallowed: fields read
                // before the end take new values and the rest keep what they held.
                try
                {
                    this.StartX = br.ReadDouble();
                    this.StartY = br.ReadDouble();
                    this.StartZ = br.ReadDouble();
                    this.DirectionX = br.ReadDouble();
                    this.DirectionY = br.ReadDouble();
                    this.DirectionZ = br.ReadDouble();

                }
                catch (EndOfStreamException)
                {
                }
            }
        }
    }
}
