/*
 * A 2D line segment kept as a start point and a direction vector, so the point at parameter t is
 * start + t·direction and t = 1 is the end. Queries come in two kinds: infinite-line ones
 * (distance, contains, nearestPoint) and segment ones that clamp or test t against 0..1. Most of
 * them go through parameterAt, which gives NaN for a near-zero-length line, and callers turn that
 * NaN into false, null or NaN. Line–line crossings are solved in closed form, circles are passed
 * to Ge2dCircle and other curves to the base class. The rest converts, transforms, draws and
 * serializes the same four fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// 2D line segment, stored as start (sx, sy) and direction (dx, dy) like its 3D twin Ge3dLine.
    /// Parameter 0 is the start and 1 the end.
    /// </summary>
    public class Ge2dLine : Ge2dCurve
    {
        /// <summary>
        /// The end is (sx + dx, sy + dy). For example, start (1, 2) with end (4, 6) is stored as sx
        /// = 1, sy = 2, dx = 3, dy = 4.
        /// </summary>
        public double sx = 0;
        public double sy = 0;
        public double dx = 0;
        public double dy = 0;

        public new Ge2dLine CopyCurve() { return (Ge2dLine)Clone(); }
        /// <summary>
        /// The four fields are doubles, so the memberwise copy duplicates the geometry.
        /// </summary>
        public new Ge2dLine clone() { return (Ge2dLine)MemberwiseClone(); }

        public Ge2dLine() { }
        public Ge2dLine(double sx0, double sy0, double dx0, double dy0)
        {
            sx = sx0; sy = sy0; dx = dx0; dy = dy0;
        }
        public Ge2dLine(ref Ge2dPoint p0, ref Ge2dPoint p1)
        {
            set(ref p0, ref p1);
        }
        /// <summary>
        /// Z is dropped.
        /// </summary>
        public Ge2dLine(ref Ge3dPoint p0, ref Ge3dPoint p1)
        {
            // Only x and y are read. For example, p0 (1, 1, 5) and p1 (3, 4, 9) give start (1, 1)
            // and direction (2, 3).
            sx = p0.x; sy = p0.y; dx = p1.x - p0.x; dy = p1.y - p0.y;
        }
        public Ge2dLine(Ge3dLine o)
        {
            // Takes the 3D line's start and direction and drops their z parts.
            sx = o.StartX; sy = o.StartY; dx = o.DirectionX; dy = o.DirectionY;
        }

        public override GeometryType geometryType { get { return GeometryType.Line2D; } }

        public void set(ref Ge2dPoint s, ref Ge2dPoint e)
        {
            // The direction is end minus start, so s equal to e gives a zero-length line, which
            // parameterAt and the queries built on it report as NaN or false.
            sx = s.x; sy = s.y; dx = e.x - s.x; dy = e.y - s.y;
        }

        public override Ge2dPoint startPoint
        {
            get { return new Ge2dPoint(sx, sy); }
            // The old end is saved before the start moves and the direction is rebuilt from it, so
            // the end stays fixed. For example, start (0, 0) with direction (4, 0) and a new start
            // (1, 1) keeps end (4, 0) and gets direction (3, -1).
            set { double ex = sx + dx, ey = sy + dy; sx = value.x; sy = value.y; dx = ex - sx; dy = ey - sy; }
        }
        public override Ge2dPoint endPoint
        {
            get { return new Ge2dPoint(sx + dx, sy + dy); }
            // Only the direction changes, so the start stays put.
            set { dx = value.x - sx; dy = value.y - sy; }
        }
        public override Ge2dPoint middlePoint
        {
            get { return coordinatesAt(0.5); }
            // The value is ignored, because the midpoint always follows from the two ends.
            set { }
        }
        public Ge2dPoint vector() { return new Ge2dPoint(dx, dy); }
        public Ge2dPoint unitVector() { return vector().unitVector(); }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isLine() { return true; }

        public override Ge2dPoint coordinatesAt(double t)
        {
            // t = 0 gives the start, 1 the end and 0.5 the midpoint; other values extend the line.
            // For example, start (0, 0) with direction (1, 1) at t = 2 gives (2, 2).
            return new Ge2dPoint(dx * t + sx, dy * t + sy);
        }
        /// <summary>
        /// Parameter of the foot of the perpendicular from o; NaN when the squared length is below 1e-6.
        /// </summary>
        public override double parameterAt(ref Ge2dPoint o)
        {
            // len is the squared length, so the 1e-6 limit treats lengths below 1e-3 as
            // degenerate.
            double len = dx * dx + dy * dy;
            if (len < 1e-6) return double.NaN;
            // Dot product of (o - start) with the direction, divided by the squared length. For
            // example, start (0, 0), direction (4, 0) and o (1, 3) give 4 / 16 = 0.25.
            return ((o.x - sx) * dx + (o.y - sy) * dy) / len;
        }
        public override double length()
        {
            return Math.Sqrt(dx * dx + dy * dy);
        }
        /// <summary>
        /// Foot parameter; p is written only when it is a number.
        /// </summary>
        public double perpendicular(ref Ge2dPoint o, ref Ge2dPoint p)
        {
            double t = parameterAt(ref o);
            // On NaN, p keeps the value the caller passed in.
            if (!double.IsNaN(t)) p = coordinatesAt(t);
            return t;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool nearestPoint(ref Ge2dPoint o, ref Ge2dPoint p)
        {
            // The foot lies on the infinite line, so p can fall outside the segment.
            return !double.IsNaN(perpendicular(ref o, ref p));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool lineSegmentNearestPoint(ref Ge2dPoint o, ref Ge2dPoint p)
        {
            double t = parameterAt(ref o);
            if (double.IsNaN(t)) return false;
            // Clamping to 0..1 makes an end the nearest point when the foot falls outside; for
            // example, t = 1.5 yields the end point.
            p = coordinatesAt(t < 0 ? 0 : (t > 1 ? 1 : t));
            return true;
        }
        /// <summary>
        /// Distance to the infinite line; NaN for a zero-length line.
        /// </summary>
        public override double distance(ref Ge2dPoint o)
        {
            Ge2dPoint np = new Ge2dPoint();
            // nearestPoint fails only for a degenerate line.
            if (!nearestPoint(ref o, ref np)) return double.NaN;
            return o.distance(ref np);
        }
        public override double distance(ref Ge3dPoint o)
        {
            // o is converted to a 2D point first and then measured against the infinite line.
            Ge2dPoint p = new Ge2dPoint(ref o);
            return distance(ref p);
        }
        public double lineSegmentDistance(ref Ge2dPoint o)
        {
            Ge2dPoint np = new Ge2dPoint();
            // The distance is taken to the clamped point, so beyond either end it is the distance
            // to that end.
            if (!lineSegmentNearestPoint(ref o, ref np)) return double.NaN;
            return o.distance(ref np);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool contains(ref Ge2dPoint o)
        {
            double d = distance(ref o);
            // The test is strict: a distance of exactly Tolerance2.Tol is not contained.
            return !double.IsNaN(d) && d < Tolerance2.Tol;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool lineSegmentContains(double t)
        {
            // Allows 1e-6 of slack past either end, so a crossing computed exactly at an end with
            // rounding noise still counts.
            return !double.IsNaN(t) && t >= -1e-6 && t <= 1.000001;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool lineSegmentContains(ref Ge2dPoint o)
        {
            double d = lineSegmentDistance(ref o);
            return !double.IsNaN(d) && d < Tolerance2.Tol;
        }
        /// <summary>
        /// Ends are checked before the body, as in Ge3dLine.testOn; the body is the segment within
        /// Tolerance2.Tol.
        /// </summary>
        public override TestOnType testOn(ref Ge2dPoint p)
        {
            // Ends are tested before the body, so a point near an end reports StartPoint or
            // EndPoint even though it is also on the segment. When the line is shorter than the
            // tolerance, StartPoint wins.
            Ge2dPoint sp = startPoint, ep = endPoint;
            double tol = Tolerance2.Tol;
            double ds = p.distance(ref sp);
            if (ds < tol) return TestOnType.StartPoint;
            double de = p.distance(ref ep);
            if (de < tol) return TestOnType.EndPoint;
            // For a degenerate line this distance is NaN and the comparison fails, so any point
            // not near the start is Outer.
            if (lineSegmentDistance(ref p) < tol) return TestOnType.Inner;
            return TestOnType.Outer;
        }
        /// <summary>
        /// Side of the infinite line seen along its direction; within Tolerance2.Tol it is OnEntity.
        /// </summary>
        public override SideOfType sideOf(ref Ge2dPoint p)
        {
            double len = length();
            // A degenerate line has no side, so every point is OnEntity.
            if (len < 1e-6) return SideOfType.OnEntity;
            // The cross product divided by the length is the signed perpendicular distance,
            // positive on the left. For example, start (0, 0), direction (2, 0) and p (1, 3) give
            // c = 6 / 2 = 3, which is Left.
            double c = (dx * (p.y - sy) - dy * (p.x - sx)) / len;
            if (Math.Abs(c) < Tolerance2.Tol) return SideOfType.OnEntity;
            return c > 0 ? SideOfType.Left : SideOfType.Right;
        }
        /// <summary>
        /// a*x + b*y + c = 0 with (a, b) the unit normal to the left of the direction. False for a
        /// zero-length line.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool equation(ref double a, ref double b, ref double c)
        {
            double len = length();
            if (len < 1e-6) return false;
            // (a, b) = (-dy, dx) / len is the left unit normal, and c makes the start satisfy the
            // equation. For example, start (0, 1) with direction (2, 0) gives a = 0, b = 1, c =
            // -1, which is y - 1 = 0.
            a = -dy / len;
            b = dx / len;
            c = -(a * sx + b * sy);
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isParallel(Ge2dLine line)
        {
            Ge2dPoint p1 = vector(), p2 = line.vector();
            // Only the direction vectors are compared; the positions of the lines play no part.
            return p1.isParallel(ref p2);
        }
        /// <summary>
        /// s is the parameter on this line, t the parameter on o; near-parallel lines give false
        /// with both NaN.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool intersectWith(Ge2dLine o, ref double s, ref double t)
        {
            s = double.NaN;
            t = double.NaN;
            // ip is the 2D cross product of the directions (sign flipped). It is not normalized,
            // so the 1e-6 limit scales with both lengths.
            double ip = dy * o.dx - dx * o.dy;
            // Parallel and collinear lines, overlapping or not, return here with s and t left as
            // NaN.
            if (Math.Abs(ip) < 1e-6) return false;
            double ox = o.sx - sx, oy = o.sy - sy, ai = 1 / ip;
            // Solves start + s·d = o.start + t·o.d. For example, this line from (0, 0) with
            // direction (2, 0) and o from (1, -1) with direction (0, 2) give ip = -4 and s = t =
            // 0.5, which meet at (1, 0).
            s = (oy * o.dx - ox * o.dy) * ai;
            t = (dx * oy - dy * ox) * ai;
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool intersectWith(Ge2dLine o, ref Ge2dPoint p)
        {
            double s = 0, t = 0;
            if (!intersectWith(o, ref s, ref t)) return false;
            // The point comes from this line's parameter. The lines are infinite, so it may lie
            // outside both segments.
            p = coordinatesAt(s);
            return true;
        }
        /// <summary>
        /// s is the parameter on this line of the first crossing with curve, t its parameter on a
        /// line, 0 on any other curve (whose crossings are already limited to the curve).
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool intersectWith(Ge2dCurve curve, ref double s, ref double t)
        {
            if (curve.isLine()) return intersectWith((Ge2dLine)curve, ref s, ref t);
            s = double.NaN;
            t = double.NaN;
            double[] p1, p2;
            // Passing false treats this line as infinite, so crossings on its extension are also
            // returned.
            Ge2dPoint[] pts = intersectWith(curve, out p1, out p2, false);
            if (pts == null || pts.Length == 0) return false;
            // A crossing inside this segment is preferred.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < pts.Length; i++)
                {
                    double u = parameterAt(ref pts[i]);
                    if (!curve.contains(ref pts[i]) || (pass == 0 && !lineSegmentContains(u))) continue;
                    s = u;
                    // For a non-line curve t is set to 0, not to a curve parameter.
                    t = 0;
                    return true;
                }
            }
            return false;
        }
        public Ge2dPoint[] intersectWith(Ge2dLine o, out double[] param1, out double[] param2, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
        {
            param1 = null;
            param2 = null;
            double s = 0, t = 0;
            if (!intersectWith(o, ref s, ref t)) return null;
            // With isLineSegment set, both parameters must lie within 0..1 (1e-6 slack); otherwise
            // there is no crossing. Collinear lines also give null.
            if (isLineSegment && !(lineSegmentContains(s) && lineSegmentContains(t))) return null;
            param1 = new double[] { s };
            param2 = new double[] { t };
            return new Ge2dPoint[] { coordinatesAt(s) };
        }
        /// <summary>
        /// Lines and circles are solved here; other curves go through the kernel.
        /// </summary>
        public override Ge2dPoint[] intersectWith(Ge2dCurve curve, out double[] param1, out double[] param2, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
        {
            if (curve.isLine()) return intersectWith((Ge2dLine)curve, out param1, out param2, isLineSegment);
            // The out arrays are swapped: the circle call's first array lands in param2 and its
            // second in param1.
            if (curve.isCircle()) return ((Ge2dCircle)curve).intersectWith(this, out param2, out param1, isLineSegment);
            return base.intersectWith(curve, out param1, out param2, isLineSegment);
        }
        /// <summary>
        /// Relation of two segments: 0 not on one line, 1 on one line but apart, 2 on one line
        /// touching at one end only, 5 overlapping over a length above Tolerance2.Tol.
        /// </summary>
        public int testOverlap(Ge2dLine o)
        {
            double tol = Tolerance2.Tol;
            double len = length();
            // A degenerate line counts as "not on one line".
            if (len < 1e-6) return 0;
            Ge2dPoint os = o.startPoint, oe = o.endPoint;
            // Both ends of o must lie on this line's infinite extension within the tolerance.
            if (!(distance(ref os) < tol && distance(ref oe) < tol)) return 0;
            double t0 = parameterAt(ref os), t1 = parameterAt(ref oe);
            // Sorting makes o's direction irrelevant.
            if (t0 > t1) { double w = t0; t0 = t1; t1 = w; }
            // Clamps o's span to 0..1 and scales by the length, so lap is the shared length in
            // world units, and a negative value is a gap. For this line from (0, 0) to (10, 0): o
            // from (8, 0) to (15, 0) gives 2, which is 5; o from (10, 0) to (12, 0) gives 0, which
            // is 2; o from (12, 0) to (15, 0) gives -2, which is 1.
            double lap = (Math.Min(1.0, t1) - Math.Max(0.0, t0)) * len;
            if (lap > tol) return 5;
            return lap > -tol ? 2 : 1;
        }
        /// <summary>
        /// Parallel line moved by d to the left of the direction (the side Ge2dCircle._offset takes
        /// for a positive d).
        /// </summary>
        public override Ge2dCurve _offset(double d)
        {
            double len = length();
            if (len < 1e-6) return null;
            // Adds d times the left unit normal (-dy, dx) / len to the start and keeps the
            // direction. For example, start (0, 0), direction (4, 0) and d = 2 give start (0, 2);
            // a negative d moves to the right. A degenerate line gives null.
            return new Ge2dLine(sx - dy / len * d, sy + dx / len * d, dx, dy);
        }
        /// <summary>
        /// Splits at the crossings inside the segment (1e-6 kept clear of the ends); null when none.
        /// </summary>
        public override List<Ge2dCurve> divisionBy(Ge2dCurve curve, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
        {
            double[] p1, p2;
            // isLineSegment is passed through to decide whether crossings must lie within the
            // other line too.
            Ge2dPoint[] pts = intersectWith(curve, out p1, out p2, isLineSegment);
            if (pts == null) return null;
            List<double> ts = new List<double>(pts.Length);
            for (int i = 0; i < pts.Length; i++)
            {
                double t = parameterAt(ref pts[i]);
                // Drops crossings outside the segment and those within 1e-6 of an end, so no
                // zero-length piece is made at either end.
                if (t > 1e-6 && t < 0.999999) ts.Add(t);
            }
            if (ts.Count == 0) return null;
            // Sorting puts the pieces in the line's own direction.
            ts.Sort();
            List<Ge2dCurve> list = new List<Ge2dCurve>(ts.Count + 1);
            Ge2dPoint a = startPoint;
            foreach (double t in ts)
            {
                Ge2dPoint b = coordinatesAt(t);
                // Crossings closer together than 1e-6 produce no piece between them.
                if (a.distance(ref b) > 1e-6) list.Add(new Ge2dLine(ref a, ref b));
                a = b;
            }
            Ge2dPoint e = endPoint;
            // The last piece is always added. For example, (0, 0) to (4, 0) cut at t = 0.25 and
            // 0.75 gives pieces ending at (1, 0), (3, 0) and (4, 0).
            list.Add(new Ge2dLine(ref a, ref e));
            return list;
        }
        public override List<Ge2dCurve> explode()
        {
            List<Ge2dCurve> list = new List<Ge2dCurve>(1);
            // The list holds a copy, not this instance.
            list.Add((Ge2dLine)Clone());
            return list;
        }
        public override Ge2dPoint[] projectionEdge(ref Ge2dPoint point)
        {
            Ge2dPoint p = new Ge2dPoint();
            // The foot is on the infinite line; a degenerate line gives null.
            if (double.IsNaN(perpendicular(ref point, ref p))) return null;
            return new Ge2dPoint[] { p };
        }
        public override Ge2dMatrix localToWorldMatrix()
        {
            // The frame's origin is at the start and its x-axis runs along the direction.
            Ge2dPoint o = startPoint, x = unitVector();
            return Ge2dMatrix.FromVector(ref o, ref x);
        }
        public override Ge2dPoint[] asLineSegments(double tol)
        {
            // A straight line needs no subdivision, so the two ends are the whole result.
            return new Ge2dPoint[] { startPoint, endPoint };
        }
        public override Ge2dPoint[] asLineSegments()
        {
            return asLineSegments(0);
        }
        /// <summary>
        /// Returns this instance itself, not a copy.
        /// </summary>
        public override Ge2dCurve asBasicCurve(double tol) { return this; }
        public override Ge2dPolyline asPolyline()
        {
            return new Ge2dPolyline(new Ge2dPoint[] { startPoint, endPoint }, false);
        }
        public override Ge3dCurve as3dCurve() { return new Ge3dLine(this); }
        /// <summary>
        /// Trimmed kernel line over 0..1; the second kernel point is the direction, as in Ge3dLine.
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            // Trims the untrimmed kernel line to parameters 0..1, which matches this segment.
            return Ellano2dTrimmedCurve.StartIncrease(asEllanoCurveNotLineSegment(), 0, 1);
        }
        public override EllanoCurve asEllanoCurveNotLineSegment()
        {
            // The second kernel point holds the direction, not the end point.
            return new Ellano2dLine(new Ellano2dPoint(sx, sy), new Ellano2dPoint(dx, dy));
        }
        public override void boundingBox(Ge2dBox box)
        {
            Ge2dPoint sp = startPoint, ep = endPoint;
            box.addPoint(ref sp);
            box.addPoint(ref ep);
        }
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            // The points are put at z = 0 and moved into view coordinates by m_vcs, unless there
            // is no projection or it is Parallel2D.
            Ge3dPoint sp = new Ge3dPoint(sx, sy, 0), ep = new Ge3dPoint(sx + dx, sy + dy, 0);
            if (projection != null && projection.m_projectionType != ProjectionType.Parallel2D)
            {
                projection.m_vcs.applyToPoint(ref sp);
                projection.m_vcs.applyToPoint(ref ep);
            }
            box.addPoint(ref sp);
            box.addPoint(ref ep);
        }
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // A startIndex of 0 clears the buffer; any other value appends to it.
                if (startIndex == 0) buffer.initialize();
                Ge2dPoint sp = startPoint, ep = endPoint;
                buffer.addPoint(ref sp, VertexType.Normal);
                // Break on the end point keeps the next stroke from joining this one.
                buffer.addPoint(ref ep, VertexType.Break);
            }
        }
        public override Ge2dPoint[] getGripPoints()
        {
            return new Ge2dPoint[] { startPoint, endPoint };
        }
        public override void setGripPoints(Ge2dPoint[] points, int[] flags)
        {
            // Fewer than two points leaves the line unchanged. Extra points and the flags are not
            // read.
            if (points.Length > 1) set(ref points[0], ref points[1]);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            Ge3dPoint sp = new Ge3dPoint(sx, sy, 0), ep = new Ge3dPoint(sx + dx, sy + dy, 0);
            // Both points must map, or the fields stay unchanged.
            if (!param.parametricPoint(ref sp) || !param.parametricPoint(ref ep)) return false;
            sx = sp.x; sy = sp.y; dx = ep.x - sp.x; dy = ep.y - sp.y;
            return true;
        }
        /// <summary>
        /// The start moves as a point and the direction as a vector.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            // The direction goes through applyToVector, so a translation moves the start but
            // leaves the direction alone.
            Ge2dPoint s = startPoint, d = vector();
            m.applyToPoint(ref s);
            m.applyToVector(ref d);
            sx = s.x; sy = s.y; dx = d.x; dy = d.y;
        }
        public override void transformBy(Ge3dMatrix m)
        {
            Ge3dPoint s = new Ge3dPoint(sx, sy, 0), d = new Ge3dPoint(dx, dy, 0);
            m.applyToPoint(ref s);
            m.applyToVector(ref d);
            // The z parts of the results are dropped.
            sx = s.x; sy = s.y; dx = d.x; dy = d.y;
        }
        public override void translateBy(ref Ge2dPoint v) { sx += v.x; sy += v.y; }
        /// <summary>
        /// Only x and y of v are used.
        /// </summary>
        public override void translateBy(ref Ge3dPoint v) { sx += v.x; sy += v.y; }
        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            // The start moves to the old end and the direction is negated, so the same points are
            // covered. For example, start (0, 0) with direction (3, 4) becomes start (3, 4) with
            // direction (-3, -4).
            sx += dx; sy += dy; dx = -dx; dy = -dy;
            if (withSkins) reversedSkins(0);
        }
        public override int reversedSkins(int offset)
        {
            GbObject o = m_obj;
            if (o != null && o.skins != null)
            {
                // Reverses the owner's two skin entries at offset and returns 2, so callers can
                // step offset past them. Returns 0 when there is no owner or no skins.
                o.skins.Reverse(offset, 2);
                return 2;
            }
            return 0;
        }
        public override void printOn(StreamWriter writer)
        {
            // Writes "2dLine (", the start, " , ", the end and ")".
            writer.Write("2dLine (");
            Ge2dPoint s = startPoint, e = endPoint;
            s.printOn(writer);
            writer.Write(" , ");
            e.printOn(writer);
            writer.Write(")");
        }
        public override void writeTo(BinaryWriter writer)
        {
            // Version 0 followed by the four doubles; readFrom reads them back in the same order.
            StObject.WriteVersionNumber(writer, 0);
            writer.Write(sx);
            writer.Write(sy);
            writer.Write(dx);
            writer.Write(dy);
        }
        public override void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);
            sx = reader.ReadDouble();
            sy = reader.ReadDouble();
            dx = reader.ReadDouble();
            dy = reader.ReadDouble();
        }
        public override void writeToSpeed(BinaryWriter writer)
        {
            // The same four doubles as writeTo, wrapped in a block; readFromSpeed reads them back
            // inside the matching block.
            StObject.WriteBlock(writer, bw =>
            {
                bw.Write(sx);
                bw.Write(sy);
                bw.Write(dx);
                bw.Write(dy);
            });
        }
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            StObject.ReadBlock(reader, br =>
            {
                sx = br.ReadDouble();
                sy = br.ReadDouble();
                dx = br.ReadDouble();
                dy = br.ReadDouble();
            });
        }
    }
}
