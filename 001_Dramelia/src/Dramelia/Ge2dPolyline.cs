using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

using Dramelia.StPL;
using Dramelia.Ellano;


namespace Dramelia
{
    /// <summary>
    /// polyline 実装クラス
    /// </summary>
    public partial class Ge2dPolyline : Ge2dCurve
    {
        /// <summary>
        /// Vertex positions. Many members read m_points.Length or m_points[0] without a null check,
        /// so most queries expect at least one vertex. Ge2dPoint is a value type: elements are
        /// assigned and mutated in place, as in m_points[i].readFrom on a freshly allocated array.
        /// </summary>
        protected Ge2dPoint[] m_points;

        /// <summary>
        /// Per-vertex kind, indexed in step with m_points. Null stands for "all Normal".
        /// setPointCount, insPoint, delPoint and delLastPoint resize it together with m_points so
        /// an index into one array is valid in the other.
        /// </summary>
        protected VertexType[] m_flags;

        /// <summary>
        /// Per-vertex weight, indexed in step with m_points and read only for Bezier control
        /// vertices. Null stands for "all 1.0", and code that creates the array fills new slots
        /// with 1.0 so the shape does not change.
        /// </summary>
        protected double[] m_weights;


        /// <summary>
        /// When true, an implicit segment runs from the last vertex back to vertex 0. The first
        /// vertex is not stored again at the end: the holes constructor, FromEllano, merge and
        /// asPolylineSegments drop such a duplicate.
        /// </summary>
        protected bool m_closed;

        /// <summary>
        /// Inner boundaries, each a full Ge2dPolyline with its own flags and weights. Null or empty
        /// both mean no holes; removeHole resets the list to null once it becomes empty.
        /// </summary>
        protected List<Ge2dPolyline> m_holes;









        /// <summary>
        /// Typed wrapper around the inherited Clone, so callers get a Ge2dPolyline without casting.
        /// </summary>
        public Ge2dPolyline CopyCurve()
        {
            return (Ge2dPolyline)Clone();
        }

        /// <summary>
        /// MemberwiseClone is shallow: the result shares the m_points, m_flags and m_weights arrays
        /// and the hole list with this instance. Element writes such as the startPoint setter show
        /// through in both objects until one of them replaces its arrays, as insPoint, delPoint or
        /// a resizing setPointCount do.
        /// </summary>
        public Ge2dPolyline clone()
        {
            return MemberwiseClone() as Ge2dPolyline;
        }



        /// <summary>
        /// Builds a closed polygon with holes from a point array. Points must hold at least one
        /// element, because points[0] is read. The holes list is stored by reference, and flags and
        /// weights stay null.
        /// </summary>
        public Ge2dPolyline(Ge2dPoint[] points, List<Ge2dPolyline> holes)
        {

            int uicp = points.Length - 1;

            // A trailing copy of the first point within 1e-06 is dropped, because closed polylines
            // imply the closing segment. Example: (0,0),(1,0),(1,1),(0,0) keeps three vertices.
            if (points[0].Equals(ref points[uicp], 1e-06))
            {
                // Array.Resize replaces only this parameter's reference with a shorter copy; the
                // caller's own array keeps its original length.
                Array.Resize(ref points, uicp);
            }

            this.m_points = points;

            this.m_holes = holes;

            this.m_closed = true;
        }

        /// <summary>
        /// Stores the caller's arrays directly, without copying or length checks, so flags and
        /// weights must be as long as points and the caller still aliases them. The constructors
        /// below are the same with missing arrays left null (all Normal, weight 1.0) and closed
        /// defaulting to false.
        /// </summary>
        public Ge2dPolyline(Ge2dPoint[] points, VertexType[] flags, double[] weights,
            [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;

            this.m_flags = flags;

            this.m_weights = weights;

            this.m_closed = closed;
        }

        public Ge2dPolyline(Ge2dPoint[] points, VertexType[] flags, double[] weights)
        {
            this.m_points = points;

            this.m_flags = flags;

            this.m_weights = weights;

            this.m_closed = false;
        }

        public Ge2dPolyline(Ge2dPoint[] points, VertexType[] flags,
            [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;

            this.m_flags = flags;

            this.m_closed = closed;
        }

        public Ge2dPolyline(Ge2dPoint[] points, VertexType[] flags)
        {
            this.m_points = points;

            this.m_flags = flags;

            this.m_closed = false;
        }

        /// <summary>
        /// No flags or weights: every vertex is a Normal corner with unit weight.
        /// </summary>
        public Ge2dPolyline(Ge2dPoint[] points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;
            
            this.m_closed = closed;
        }

        public Ge2dPolyline(Ge2dPoint[] points)
        {
            this.m_points = points;

            this.m_closed = false;
        }

        /// <summary>
        /// A two-vertex open polyline, that is, a single straight segment from pt0 to pt1.
        /// </summary>
        public Ge2dPolyline(Ge2dPoint pt0, Ge2dPoint pt1)
        {
            this.m_points = new Ge2dPoint[2];

            this.m_points[0] = (Ge2dPoint)pt0;
            this.m_points[1] = (Ge2dPoint)pt1;

            this.m_closed = false;
        }

        /// <summary>
        /// Converts a 3D polyline point by point through the explicit Ge2dPoint cast. If o.points
        /// is null, nothing is copied and the result stays empty and open.
        /// </summary>
        public Ge2dPolyline(Ge3dPolyline o)
        {
            if (o.points != null)
            {
                int uicp = o.points.Length;
                this.m_points = new Ge2dPoint[uicp];
                for (int i = 0; i < uicp; i++)
                {
                    // The vertex count is preserved one-to-one, so the cloned flags and weights
                    // arrays below still line up with m_points.
                    this.m_points[i] = (Ge2dPoint)o.points[i];
                }
                if (o.flags != null)
                {
                    // Array.Clone gives this polyline its own flag and weight arrays, so later
                    // edits do not reach the 3D source.
                    this.m_flags = (VertexType[])o.flags.Clone();
                }

                if (o.weights != null)
                {
                    this.m_weights = (double[])o.weights.Clone();
                }

                if (o.holes != null)
                {
                    this.m_holes = new List<Ge2dPolyline>(o.holes.Count);
                    for (int i = 0; i < o.holes.Count; i++)
                    {
                        this.m_holes.Add(new Ge2dPolyline(o.holes[i]));
                    }
                }

                // Holes are converted recursively with this same constructor, and the closed state
                // is copied last.
                this.m_closed = o.closed;
            }
        }

        /// <summary>
        /// Leaves every array null and the polyline open. readFrom, readFromSpeed and New() start
        /// from this state, so points must be added or read before calling members that index
        /// m_points.
        /// </summary>
        public Ge2dPolyline() { }




        /// <summary>
        /// Used by FromEllano to build a polyline from collected Vertex2 values. An empty list
        /// yields a polyline with only the closed flag set and null arrays.
        /// </summary>
        private Ge2dPolyline(List<Vertex2> points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_closed = closed;
            int uicp = points.Count;
            if (uicp == 0)
                return;

            bool hasflags = false;
            bool hasweights = false;

            // A single scan decides whether flags and weights arrays are needed at all. A list of
            // plain corners therefore keeps m_flags and m_weights null, and the scan stops early
            // once both are known to be needed.
            for (int i = 0; i < uicp; i++)
            {
                if (points[i].Kind != VertexType.Normal)
                    hasflags = true;

                // Bulge is used as the vertex weight here. Values within 1e-06 of 1.0 count as
                // unit weight; for example 1.0000005 does not by itself create a weights array.
                double dif = points[i].Bulge - 1.0;
                if ((dif < 0 ? -dif : dif) > 1e-06)
                    hasweights = true;

                if (hasflags && hasweights)
                    break;
            }

            // m_points is still null, so setPointCount allocates fresh arrays of length uicp, with
            // any weights pre-filled with 1.0, and the loops below fill them.
            setPointCount(uicp, hasflags, hasweights);
            for (int i = 0; i < uicp; i++)
            {
                this.m_points[i] = points[i].Position;
            }

            if (hasflags)
            {
                for (int i = 0; i < uicp; i++)
                {
                    this.m_flags[i] = points[i].Kind;
                }
            }

            if (hasweights)
            {
                for (int i = 0; i < uicp; i++)
                {
                    this.m_weights[i] = points[i].Bulge;
                }
            }
        }

        /// <summary>
        /// 壁芯 長方形
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Ge2dPolyline Rect(Ge2dLine left, Ge2dLine right)
        {
            // The vertex order is right start, right end, left end, left start, so the outline is
            // a simple quadrilateral only when both lines run in the same direction. Example:
            // right (0,0)-(10,0) and left (0,2)-(10,2) give (0,0),(10,0),(10,2),(0,2).
            Ge2dPoint[] points = new Ge2dPoint[4];
            points[0] = right.startPoint;
            points[1] = right.endPoint;
            points[2] = left.endPoint;
            points[3] = left.startPoint;

            return new Ge2dPolyline(points, true);
        }

        /// <summary>
        /// ウィンドウ用長方形作成
        /// </summary>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Ge2dPolyline Rect(Ge2dPoint center, double width, double height)
        {
            // Each corner starts as its own copy of center, because Ge2dPoint is a value type, and
            // is then shifted by half the size. Example: center (10,5), width 4, height 2 give
            // (8,4),(12,4),(12,6),(8,6), which run counter-clockwise, so SignedArea is +8 and
            // isClockwise returns false.
            double width_half = width * 0.5;
            double height_half = height * 0.5;
            Ge2dPoint p0 = center;
            Ge2dPoint p1 = center;
            Ge2dPoint p2 = center;
            Ge2dPoint p3 = center;
            p0.x = p0.x - width_half;
            p0.y = p0.y - height_half;
            p1.x = p1.x + width_half;
            p1.y = p1.y - height_half;
            p2.x = p2.x + width_half;
            p2.y = p2.y + height_half;
            p3.x = p3.x - width_half;
            p3.y = p3.y + height_half;

            // The vertices are emitted bottom-left, bottom-right, top-right, top-left.
            Ge2dPoint[] points = new Ge2dPoint[4];
            points[0] = p0;
            points[1] = p1;
            points[2] = p2;
            points[3] = p3;

            return new Ge2dPolyline(points, true);
        }

        /// <summary>
        /// 壁芯 長方形
        /// </summary>
        /// <param name="start">開始点</param>
        /// <param name="end">終了点</param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Ge2dPolyline Wall(Ge2dPoint start, Ge2dPoint end, Ge2dLine left, Ge2dLine right)
        {
            // A closed hexagon: along the right line, across to the wall axis end point, back
            // along the left line reversed, and through the axis start point to close.
            Ge2dPoint[] points = new Ge2dPoint[6];
            points[0] = right.startPoint;
            points[1] = right.endPoint;
            points[2] = end;
            points[3] = left.endPoint;
            points[4] = left.startPoint;
            points[5] = start;

            return new Ge2dPolyline(points, true);
        }

        /// <summary>
        /// 壁芯 円弧対応
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Ge2dPolyline Wall(Ge2dCurve left, Ge2dCurve right)
        {
            // Only left is tested: a line produces the four-vertex rectangle, and any other curve
            // is treated as an arc on both sides, so right must be the same kind as left.
            if (left.isLine())
            {
                Ge2dPoint[] points = new Ge2dPoint[] { (Ge2dPoint)right.startPoint, (Ge2dPoint)right.endPoint, (Ge2dPoint)left.endPoint, (Ge2dPoint)left.startPoint };
                return new Ge2dPolyline(points, true);
            }
            else
            {
                // Each side becomes start, middle, end. The middle vertices carry Fillet flags, so
                // _explode and asEllanoCurve rebuild each side as the arc through those three
                // points.
                Ge2dPoint[] points = new Ge2dPoint[] { (Ge2dPoint)right.startPoint, (Ge2dPoint)right.middlePoint, (Ge2dPoint)right.endPoint, (Ge2dPoint)left.endPoint, (Ge2dPoint)left.middlePoint, (Ge2dPoint)left.startPoint };

                VertexType[] flags = new VertexType[] { VertexType.Normal, VertexType.Fillet, VertexType.Normal, VertexType.Normal, VertexType.Fillet, VertexType.Normal };
                return new Ge2dPolyline(points, flags, true);
            }
        }

        /// <summary>
        /// 壁芯 四角のみ
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static Ge2dPolyline Wall(Ge2dLine left, Ge2dLine right)
        {
            // Same result as Rect(left, right).
            return Rect(left, right);
        }

        /// <summary>
        /// Returns an empty, open polyline with no arrays allocated.
        /// </summary>
        public static Ge2dPolyline New()
        {
            return new Ge2dPolyline();
        }

        /// <summary>
        /// EllanoCurveから作成
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Ge2dPolyline FromEllano(EllanoCurve entity)
        {
            // Converts a curve object into vertices: each curve kind adds Vertex2 entries to
            // points through the matching _from helper, and the private constructor builds the
            // polyline. Only polylines, composite curves and periodic curves of the fallback kinds
            // come out closed; trimmed and Bezier curves stay open. Returns null when nothing was
            // collected.
            List<Vertex2> points = new List<Vertex2>();

            bool closed = false;

            if (entity.isLine())
            {
                // A plain line is not expected here: debug builds stop at the assertion, while
                // release builds still convert it into its two end vertices.
                Debug.Assert(false);

                EllanoParameterSection paramSection = entity.parameterSection();

                _from((EllanoLine)entity, paramSection, points);
            }
            else if (entity.isPolyline())
            {
                EllanoParameterSection paramSection = entity.parameterSection();

                _from((EllanoPolyline)entity, paramSection, points);

                // A closed source polyline gives a closed result; the duplicate closing vertex is
                // removed below.
                closed = ((EllanoPolyline)entity).closed;
            }
            else if (entity.isCompositeCurve())
            {
                // asSimple is converted through the composite overload of _from, which adds each
                // segment in turn and trims a repeated closing vertex itself.
                _from(((EllanoCompositeCurve)entity).asSimple(), points);

                closed = ((EllanoCompositeCurve)entity).closed;
            }
            else if (entity.isTrimmedCurve())
            {
                // Trimmed curves never set closed here, even if their ends meet.
                _from(((EllanoTrimmedCurve)entity).asSimple(), points);
            }
            else if (entity.isBezierCurve())
            {
                _from((EllanoBezierCurve)entity, points);
            }
            else if (entity.isRationalBezierCurve())
            {
                _from((EllanoRationalBezierCurve)entity, points);
            }
            else
            {
                // Any other curve kind is split into rational Bezier pieces, and a periodic curve
                // is marked closed.
                closed = closed || entity.isPeriodic();

                List<EllanoRationalBezierCurve> rationalBezierCurves = entity.asEllanoRationalBezier();

                for (int i = 0; i < rationalBezierCurves.Count; i++)
                {
                    _from(rationalBezierCurves[i], points);
                }
            }

            // Returning null rather than an empty polyline lets callers detect a curve that
            // produced no vertices.
            if (points.Count == 0)
                return null;

            // Drops a last vertex equal to the first, because closure is carried by the flag.
            // Example: a square collected as A,B,C,D,A keeps A,B,C,D.
            if (closed && Vertex2.IsEquivalent(points[0], points[points.Count - 1]))
            {
                points.RemoveAt(points.Count - 1);
            }

            return new Ge2dPolyline(points, closed);
        }



        public override GeometryType geometryType
        {
            get { return GeometryType.Polyline2D; }
        }


        /// <summary>
        /// Appends one vertex. setPointCount grows every existing array by one, and it creates
        /// m_flags or m_weights only when this vertex needs a non-Normal flag or a non-unit weight.
        /// Earlier vertices then get their array's default value (weights start at 1.0).
        /// </summary>
        public void addPoint(Ge2dPoint point, VertexType flag, double weight)
        {
            int x_length = 0;

            Ge2dPoint[] points = this.m_points;

            if (points != null)
                x_length = points.Length;

            // Weights within 1e-06 of 1.0 do not force a weights array to exist, but if one
            // already exists the exact weight is stored below.
            double dif = weight - 1.0;
            bool weight_flag = (dif < 0 ? -dif : dif) > 1e-06;

            bool point_flag = flag != VertexType.Normal;
            // The new vertex index is the old length x_length. With a null m_points this is 0, and
            // setPointCount allocates arrays of length 1.
            setPointCount(x_length + 1, point_flag, weight_flag);

            this.m_points[x_length] = point;

            // Both optional arrays are re-read after setPointCount, because it may have replaced
            // or created them.
            VertexType[] flags = this.m_flags;
            if (flags != null)
            {
                flags[x_length] = flag;
            }

            double[] weights = this.m_weights;
            if (weights != null)
            {
                weights[x_length] = weight;
            }
        }

        public void addPoint(Ge2dPoint point, VertexType flag)
        {
            addPoint(point, flag, 1.0);
        }

        public void addPoint(Ge2dPoint point)
        {
            addPoint(point, VertexType.Normal, 1.0);
        }

        /// <summary>
        /// Appends a batch of vertices. flags and weights, when given, must be as long as points,
        /// because CopyTo copies each whole array starting at the old length. The scan only decides
        /// whether the optional arrays are needed and stops once both are.
        /// </summary>
        public void addPoints(Ge2dPoint[] points, VertexType[] flags, double[] weights)
        {
            int x_length = 0;
            Ge2dPoint[] array = this.m_points;
            if (array != null)
                x_length = array.Length;

            bool point_flag = false;
            bool weight_flag = false;

            int y_length = points.Length;

            if (flags != null || weights != null)
            {

                for (int i = 0; i < y_length; i++)
                {
                    if (flags != null)
                    {
                        point_flag = point_flag || flags[i] != VertexType.Normal;
                    }

                    if (weights != null)
                    {
                        double dif = weights[i] - 1.0;
                        if ((dif < 0 ? -dif : dif) > 1e-06)
                            weight_flag = true;
                    }

                    if (point_flag && weight_flag)
                        break;
                }
            }

            // redim
            setPointCount(y_length + x_length, point_flag, weight_flag);

            // Points
            points.CopyTo(m_points, x_length);

            // flags
            if (point_flag)
            {
                // Reached only when flags is non-null and holds a non-Normal entry. If m_flags
                // already existed but the batch is all Normal, the new slots keep the values
                // setPointCount left there.
                flags.CopyTo(m_flags, x_length);
            }

            // weights
            if (weight_flag)
            {
                weights.CopyTo(m_weights, x_length);
            }
            else if (m_weights != null)
            {
                // Needed because setPointCount resizes an existing weights array with zero-filled
                // tail slots, so each new vertex gets its given weight, or 1.0 when none was
                // passed.
                for (int i = 0; i < y_length; i++)
                    m_weights[x_length + i] = weights != null ? weights[i] : 1.0;
            }
        }

        public void addPoints(Ge2dPoint[] points, VertexType[] flags)
        {
            addPoints(points, flags, null);
        }

        public void addPoints(Ge2dPoint[] points)
        {
            addPoints(points, null, null);
        }

        /// <summary>
        /// Allocates a flags array only when absent, leaving its entries at the enum's default
        /// value. m_points must be non-null here.
        /// </summary>
        public void addFlags()
        {
            if (m_flags == null)
            {
                int y_length = m_points.Length;
                m_flags = new VertexType[y_length];
            }
        }

        /// <summary>
        /// Allocates a weights array filled with 1.0, so the shape is unchanged until specific
        /// weights are set.
        /// </summary>
        public void addWeights()
        {
            if (m_weights == null)
            {
                int y_length = m_points.Length;
                m_weights = new double[y_length];
                for (int i = 0; i < y_length; i++)
                {
                    m_weights[i] = 1.0;
                }
            }
        }

        /// <summary>
        /// Inserts a vertex before index, shifting later vertices up by one. Nothing happens when
        /// m_points is null or index is not below the current length, so appending needs addPoint.
        /// Example: A,B,C with index 1 and X gives A,X,B,C.
        /// </summary>
        public void insPoint(int index, Ge2dPoint point, VertexType flag, double weight)
        {
            Ge2dPoint[] points = this.m_points;
            if (points != null)
            {
                int x_length = points.Length;

                if (x_length > index)
                {
                    bool hasFlag = flag != VertexType.Normal;
                    double dif = weight - 1.0;
                    double absDif;
                    if (dif < 0.0)
                        absDif = -dif;
                    else
                        absDif = dif;

                    bool hasWeight = absDif > 1e-06;

                    // New arrays are built rather than resized, so any clone sharing the old
                    // arrays through clone() keeps its vertices.
                    Ge2dPoint[] newPoints = new Ge2dPoint[x_length + 1];
                    // Points
                    for (int i = 0; i < index; i++)
                    {
                        newPoints[i] = m_points[i];
                    }
                    newPoints[index] = point;
                    for (int i = index; i < x_length; i++)
                    {
                        newPoints[i + 1] = m_points[i];
                    }
                    this.m_points = newPoints;

                    // flags
                    if (this.m_flags != null)
                    {
                        VertexType[] newFlags = new VertexType[x_length + 1];
                        for (int i = 0; i < index; i++)
                        {
                            newFlags[i] = this.m_flags[i];
                        }
                        newFlags[index] = flag;
                        for (int i = index; i < x_length; i++)
                        {
                            newFlags[i + 1] = this.m_flags[i];
                        }
                        this.m_flags = newFlags;
                    }
                    else if (hasFlag)
                    {
                        // m_flags was null, meaning every vertex is Normal, so the new array is
                        // filled with Normal explicitly before the inserted flag is stored.
                        VertexType[] newFlags = new VertexType[x_length + 1];
                        for (int i = 0; i < (x_length + 1); i++)
                        {
                            newFlags[i] = VertexType.Normal;
                        }
                        newFlags[index] = flag;
                        this.m_flags = newFlags;
                    }

                    // weights
                    if (this.m_weights != null)
                    {
                        double[] newWeights = new double[x_length + 1];

                        // Weights
                        for (int i = 0; i < index; i++)
                        {
                            newWeights[i] = this.m_weights[i];
                        }
                        newWeights[index] = weight;
                        for (int i = index; i < x_length; i++)
                        {
                            newWeights[i + 1] = this.m_weights[i];
                        }
                        this.m_weights = newWeights;
                    }
                    else if (hasWeight)
                    {
                        // Same idea for weights: the existing vertices get 1.0 and only the
                        // inserted vertex carries its own weight.
                        double[] newWeights = new double[x_length + 1];
                        for (int i = 0; i < (x_length + 1); i++)
                        {
                            newWeights[i] = 1.0;
                        }

                        newWeights[index] = weight;
                        this.m_weights = newWeights;
                    }
                }
            }
        }

        public void insPoint(int index, Ge2dPoint point, VertexType flag)
        {
            insPoint(index, point, flag, 1.0);
        }

        public void insPoint(int index, Ge2dPoint point)
        {
            insPoint(index, point, VertexType.Normal, 1.0);
        }

        /// <summary>
        /// Removes one vertex and the matching flag and weight; an out-of-range index is ignored.
        /// tailLength counts the vertices after index. Example: with five vertices and index 1,
        /// tailLength is 3 and entries 2..4 move to 1..3.
        /// </summary>
        public void delPoint(int index)
        {
            Ge2dPoint[] points = this.m_points;
            if (points != null)
            {
                int x_length = points.Length;

                if (index < x_length)
                {
                    // When index is the last vertex, tailLength is 0 and the tail copy below is
                    // skipped.
                    int tailLength = x_length - index - 1;
                    Ge2dPoint[] newPoints = new Ge2dPoint[x_length - 1];
                    Array.Copy(points, 0, newPoints, 0, index);
                    if (index != x_length - 1)
                    {
                        Array.Copy(this.m_points, index + 1, newPoints, index, tailLength);
                    }

                    this.m_points = newPoints;

                    if (this.m_flags != null)
                    {
                        VertexType[] newFlags = new VertexType[x_length - 1];

                        // Flags
                        Array.Copy(m_flags, 0, newFlags, 0, index);
                        if (index != x_length - 1)
                        {
                            Array.Copy(m_flags, index + 1, newFlags, index, tailLength);
                        }
                        m_flags = newFlags;
                    }

                    double[] array = this.m_weights;
                    if (array != null)
                    {
                        double[] newWeights = new double[x_length - 1];
                        Array.Copy(array, 0, newWeights, 0, index);

                        if (index != x_length - 1)
                        {
                            Array.Copy(this.m_weights, index + 1, newWeights, index, tailLength);
                        }
                        m_weights = newWeights;
                    }
                }
            }
        }

        /// <summary>
        /// clear
        /// </summary>
        public void delPoints()
        {
            // Clears only the vertex data; closed and holes are left as they were, so the object
            // is in the same state as after the default constructor plus those two fields.
            m_points = null;
            m_flags = null;
            m_weights = null;
        }


        /// <summary>
        /// Drops the last vertex from every array. When m_points is empty, the length passed to
        /// Array.Resize is -1, which Array.Resize rejects with an exception.
        /// </summary>
        public void delLastPoint()
        {
            Ge2dPoint[] points = this.m_points;
            if (points != null)
            {
                int x_length = points.Length - 1;

                // Array.Resize keeps the leading entries, so flags and weights stay aligned with
                // the shortened points.
                Array.Resize(ref m_points, x_length);

                if (m_flags != null)
                {
                    Array.Resize(ref m_flags, x_length);
                }

                if (m_weights != null)
                {
                    Array.Resize(ref m_weights, x_length);
                }
            }
        }

        /// <summary>
        /// Inserts point into the first segment that contains it, walking in vertex order, then the
        /// closing segment, then each hole. It returns false if point matches a vertex within
        /// Tolerance2.Tol or lies on no segment. m_points must hold at least one vertex.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool addPointLineSegment(Ge2dPoint point, VertexType flag)
        {
            int vc = m_points.Length;
            // Vertex i is compared with point just before segment (i-1, i) is tested, so a point
            // on an existing vertex is rejected rather than inserted twice.
            if (m_points[0].Equals(ref point, Tolerance2.Tol))
                return false;

            for (int index = 1; index < vc; index++)
            {
                if (m_points[index].Equals(ref point, Tolerance2.Tol))
                    return false;

                Ge2dPoint[] points = m_points;

                Ge2dLine line = new Ge2dLine(ref points[index - 1], ref points[index]);
                if (line.lineSegmentContains(ref point))
                {
                    insPoint(index, point, flag);
                    return true;
                }

            }

            // A point on the closing segment from the last vertex to vertex 0 is appended at the
            // end of the arrays, which places it between those two vertices.
            if (closed)
            {
                Ge2dPoint[] points = m_points;

                Ge2dLine line = new Ge2dLine(ref points[vc - 1], ref points[0]);

                if (line.lineSegmentContains(ref point))
                {
                    addPoint(point, flag);
                    return true;
                }
            }

            // Holes are searched in list order, and the first hole that accepts the point ends the
            // search.
            if (hasHole())
            {
                foreach (Ge2dPolyline hole in m_holes)
                {
                    if (hole.addPointLineSegment(point, flag))
                        return true;
                }

            }

            return false;
        }


        /// <summary>
        /// Joins crv onto this polyline when one of their end points coincide within tol on each
        /// axis separately, so the match region is a square of side 2*tol. The shared vertex is
        /// stored once, giving this_length + crv_length - 1 vertices; crv itself is not modified
        /// and holes are ignored. Returns false when no ends match.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool merge(Ge2dPolyline crv, double tol)
        {
            Ge2dPoint startPoint = this.startPoint;
            Ge2dPoint endPoint = this.endPoint;
            Ge2dPoint crv_startPoint = crv.startPoint;
            Ge2dPoint crv_endPoint = crv.endPoint;

            // no records which end pair matched: 1 end-start, 2 end-end, 3 start-end, 4
            // start-start. The checks run in that order and a later match overwrites an earlier
            // one. Example: if this ends at crv's start and starts at crv's end, no becomes 3.
            int no = 0;
            {
                {
                    double xdif = endPoint.x - crv_startPoint.x;
                    double x;
                    if (xdif < 0.0)
                        x = -xdif;
                    else
                        x = xdif;

                    if (x < tol)
                    {
                        double ydif = endPoint.y - crv_startPoint.y;
                        if (ydif < 0.0)
                            ydif = -ydif;

                        if (ydif < tol)
                        {
                            no = 1;
                        }
                    }
                }
                {
                    double xdif = endPoint.x - crv_endPoint.x;
                    double x;
                    if (xdif < 0.0)
                        x = -xdif;
                    else
                        x = xdif;

                    if (x < tol)
                    {
                        double ydif = endPoint.y - crv_endPoint.y;
                        if (ydif < 0.0)
                            ydif = -ydif;
                        if (ydif < tol)
                        {
                            no = 2;
                        }
                    }
                }
                {
                    double xdif = startPoint.x - crv_endPoint.x;
                    double x;
                    if (xdif < 0.0)
                        x = -xdif;
                    else
                        x = xdif;

                    if (x < tol)
                    {
                        double ydif = startPoint.y - crv_endPoint.y;
                        if (ydif < 0.0)
                            ydif = -ydif;
                        if (ydif < tol)
                        {
                            no = 3;
                        }
                    }
                }
                {
                    double xdif = startPoint.x - crv_startPoint.x;
                    double x;
                    if (xdif < 0.0)
                        x = -xdif;
                    else
                        x = xdif;

                    if (x < tol)
                    {
                        double ydif = startPoint.y - crv_startPoint.y;
                        if (ydif < 0.0)
                            ydif = -ydif;
                        if (ydif < tol)
                        {
                            no = 4;
                        }
                    }
                }
            }

            // No end pair matched within tol, so neither polyline is changed.
            if (no == 0)
            {
                return false;
            }

            int this_length = m_points.Length;
            int crv_length = crv.m_points.Length;

            // Whether to carry flags and weights is decided from crv alone, and setPointCount then
            // creates this polyline's arrays as needed.
            bool flags_flag = crv.flags != null;
            bool weights_flag = crv.weights != null;

            // Array.Resize keeps this polyline's vertices at indices 0..this_length-1, which cases
            // 1 and 2 extend in place.
            setPointCount(crv_length + this_length - 1, flags_flag, weights_flag);

            {
                Ge2dPoint[] temp_points = null;
                VertexType[] temp_flags = null;
                double[] temp_weights = null;

                // Case 1: crv continues from this end. Example: A,B,C plus C,D,E gives A,B,C,D,E,
                // skipping crv's first vertex because it equals C.
                if (no == 1)
                {
                    for (int i = 1; i < crv_length; i++)
                    {
                        m_points[this_length - 1 + i] = crv.m_points[i];

                        if (flags_flag)
                        {
                            m_flags[this_length - 1 + i] = crv.m_flags[i];
                        }

                        if (weights_flag)
                        {
                            m_weights[this_length - 1 + i] = crv.m_weights[i];
                        }
                    }
                }
                else if (no == 2)
                {
                    // Case 2: crv ends at this end, so it is appended backwards without its last
                    // vertex. Example: A,B,C plus E,D,C starts at crv index 1 (D) and gives
                    // A,B,C,D,E.
                    for (int i = crv_length - 2, z = this_length; i >= 0; i--, z++)
                    {
                        m_points[z] = crv.m_points[i];

                        if (flags_flag)
                        {
                            m_flags[z] = crv.m_flags[i];
                        }

                        if (weights_flag)
                        {
                            m_weights[z] = crv.m_weights[i];
                        }
                    }
                }
                else
                {
                    // Cases 3 and 4 put crv first, which overwrites the front of the arrays, so
                    // the old contents are copied aside before writing.
                    bool old_flags_flag = m_flags != null;
                    bool old_weights_flag = m_weights != null;

                    temp_points = null;
                    temp_flags = null;
                    temp_weights = null;

                    if (m_points != null)
                    {
                        // temp_points holds this polyline's original vertices (setPointCount kept
                        // them at the front), and they are re-appended from index 1 after crv.
                        temp_points = (Ge2dPoint[])m_points.Clone();
                    }

                    if (old_flags_flag)
                    {
                        temp_flags = (VertexType[])m_flags.Clone();
                    }

                    if (old_weights_flag)
                    {
                        temp_weights = (double[])m_weights.Clone();
                    }

                    if (no == 3)
                    {
                        // Case 3: crv ends at this start. Example: C,D,E with crv A,B,C gives
                        // A,B,C then D,E.
                        crv.m_points.CopyTo(m_points, 0);

                        if (flags_flag)
                        {
                            crv.m_flags.CopyTo(m_flags, 0);
                        }

                        if (weights_flag)
                        {
                            crv.m_weights.CopyTo(m_weights, 0);
                        }

                        for (int i = 1; i < this_length; i++)
                        {
                            m_points[crv_length - 1 + i] = temp_points[i];

                            if (old_flags_flag)
                            {
                                m_flags[crv_length - 1 + i] = temp_flags[i];
                            }

                            if (old_weights_flag)
                            {
                                m_weights[crv_length - 1 + i] = temp_weights[i];
                            }
                        }
                    }
                    else
                    {
                        // Case 4: both start at the same point, so crv goes in reversed. Example:
                        // C,D,E with crv C,B,A gives A,B,C then D,E.
                        for (int i = crv_length - 1, z = 0; i >= 0; i--, z++)
                        {
                            m_points[z] = crv.m_points[i];

                            if (flags_flag)
                            {
                                m_flags[z] = crv.m_flags[i];
                            }

                            if (weights_flag)
                            {
                                m_weights[z] = crv.m_weights[i];
                            }
                        }

                        for (int i = 1; i < this_length; i++)
                        {
                            m_points[crv_length - 1 + i] = temp_points[i];

                            if (old_flags_flag)
                            {
                                m_flags[crv_length - 1 + i] = temp_flags[i];
                            }

                            if (old_weights_flag)
                            {
                                m_weights[crv_length - 1 + i] = temp_weights[i];
                            }
                        }
                    }
                }
            }

            // After joining, ends that meet within tol close the polyline and the duplicate last
            // vertex is dropped. Otherwise closed becomes false, even if it was true before.
            Ge2dPoint n_startPoint = this.startPoint;

            Ge2dPoint n_endPoint = this.endPoint;

            {
                double xdif = n_startPoint.x - n_endPoint.x;
                double x;
                if (xdif < 0.0)
                    x = -xdif;
                else
                    x = xdif;

                if (x < tol)
                {
                    double ydif = n_startPoint.y - n_endPoint.y;
                    if (ydif < 0.0)
                        ydif = -ydif;
                    if (ydif < tol)
                    {
                        delLastPoint();
                        m_closed = true;
                    }
                    else
                    {
                        m_closed = false;
                    }
                }
                else
                {
                    m_closed = false;
                }
            }

            return true;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isPolyline()
        {
            return true;
        }




        /// <summary>
        /// Reads and writes m_points[0] directly; it throws when there are no vertices, and the
        /// setter also changes any clone() that shares the array.
        /// </summary>
        public override Ge2dPoint startPoint
        {
            get
            {
                return m_points[0];
            }

            set
            {
                m_points[0] = value;
            }
        }

        /// <summary>
        /// The last stored vertex; for a closed polyline this is not the closing point, which
        /// equals startPoint.
        /// </summary>
        public override Ge2dPoint endPoint
        {
            get
            {
                return m_points[m_points.Length - 1];
            }

            set
            {
                m_points[m_points.Length - 1] = value;
            }
        }

        /// <summary>
        /// Takes the midpoint by vertex count, not by length: centre is half the number of
        /// segments, including the closing one when closed. Example: an open polyline of 4 vertices
        /// gives centre 1.5, the midpoint of segment 1-2; a closed one of 4 gives centre 2, vertex
        /// 2 itself.
        /// </summary>
        public override Ge2dPoint middlePoint
        {
            get
            {
                if (isBasicCurve())
                {
                    int index;
                    double center;
                    // closed uses Length*0.5 because the segment count includes the closing
                    // segment back to vertex 0.
                    if (closed)
                        center = m_points.Length * 0.5;
                    else
                        center = (m_points.Length - 1) * 0.5;

                    index = (int)center;

                    VertexType[] flags = m_flags;
                    // The shortcut applies only when the chosen vertex is a Normal corner; a
                    // Fillet there, or any Bezier vertex in the polyline, defers to the base class
                    // computation.
                    if (flags == null || flags[index] == VertexType.Normal)
                    {
                        double x = center - index;
                        if (x < 1e-06)
                            return m_points[index];
                        else
                            return new Ge2dLine(ref m_points[index], ref m_points[index + 1]).coordinatesAt(x);
                    }
                }

                return base.middlePoint;
            }
        }

        /// <summary>
        /// These accessors hand out and accept the stored arrays and list as they are, with no copy
        /// or length check. Writers must keep flags and weights as long as points or null.
        /// </summary>
        public virtual Ge2dPoint[] points
        {
            get
            {
                return m_points;
            }

            set
            {
                m_points = value;
            }
        }

        public virtual double[] weights
        {
            get
            {
                return m_weights;
            }

            set
            {
                m_weights = value;
            }
        }

        public virtual VertexType[] flags
        {
            get
            {
                return m_flags;
            }

            set
            {
                m_flags = value;
            }
        }

        public virtual List<Ge2dPolyline> holes
        {
            get
            {
                return m_holes;
            }

            set
            {
                m_holes = value;
            }
        }

        /// <summary>
        /// The setter only changes the flag; it neither appends nor removes a closing vertex.
        /// </summary>
        public override bool closed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_closed; }

            [param: MarshalAs(UnmanagedType.U1)]
            set { m_closed = value; }
        }

        /// <summary>
        /// Index of the vertex after p1, wrapping to 0 on a closed polyline, or -1 past the end of
        /// an open one or when there are no vertices. Example: four vertices with p1=3 give 0 when
        /// closed and -1 when open.
        /// </summary>
        public int nextPointIndex(int p1)
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return -1;

            int x_length = points.Length;

            if (x_length == 0)
                return -1;

            int result = p1 + 1;
            int max = x_length - 1;

            // Any result past the last index wraps to 0 when closed, not just max+1.
            if (m_closed && result > max)
                result = 0;

            if (result > max)
                return -1;

            return result;
        }

        /// <summary>
        /// Mirror of nextPointIndex: a negative result wraps to the last index when closed, and
        /// otherwise gives -1.
        /// </summary>
        public int prevPointIndex(int p1)
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return -1;

            int vc = points.Length;

            if (vc == 0)
                return -1;

            int result = p1 - 1;

            if (m_closed && result < 0)
                result = vc - 1;

            if (result < 0)
                return -1;

            return result;
        }

        /// <summary>
        /// Returns the first vertex equal to point, or -1. It uses the single-argument Equals with
        /// no tolerance, unlike the 1e-06 comparisons elsewhere.
        /// </summary>
        public int indexOf(Ge2dPoint point)
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return -1;

            int vc = points.Length;

            for (int index = 0; index < vc; index++)
            {
                // The first matching index wins, so duplicate vertices after it are never
                // reported.
                if (point.Equals(m_points[index]))
                    return index;
            }

            return -1;
        }

        public int pointCount
        {
            get
            {
                Ge2dPoint[] points = m_points;

                if (points != null)
                    return points.Length;

                return 0;
            }
        }

        /// <summary>
        /// 点の数設定
        /// </summary>
        /// <param name="capacity">数</param>
        /// <param name="hasFlags"></param>
        /// <param name="hasWeights"></param>
        public void setPointCount(int capacity, [MarshalAs(UnmanagedType.U1)] bool hasFlags, [MarshalAs(UnmanagedType.U1)] bool hasWeights)
        {
            // Sets every array to exactly capacity vertices. Array.Resize keeps leading entries
            // and zero-fills new slots, which callers then overwrite. Missing flags or weights are
            // created only when requested, with new weights set to 1.0; when m_points is null, the
            // comparisons below use before_length 0.
            int before_length = 0;
            Ge2dPoint[] points = this.m_points;

            if (points != null)
            {
                before_length = points.Length;
                if (before_length != capacity)
                {
                    Array.Resize(ref this.m_points, capacity);
                }
            }
            else
            {
                m_points = new Ge2dPoint[capacity];
            }

            // flag
            if (this.m_flags != null)
            {
                // Existing optional arrays are resized only when the point count changes, which
                // keeps them the same length as m_points.
                if (before_length != capacity)
                {
                    Array.Resize(ref this.m_flags, capacity);
                }
            }
            else if (hasFlags)
            {
                m_flags = new VertexType[capacity];
            }

            // weight
            if (this.m_weights != null)
            {
                // A resized weights array gets 0.0 in its new tail slots, not 1.0, so callers must
                // write those entries, as addPoints does in its else branch.
                if (before_length != capacity)
                {
                    Array.Resize(ref this.m_weights, capacity);
                }
            }
            else if (hasWeights)
            {
                // A freshly created weights array uses 1.0 everywhere, so existing vertices keep
                // an unweighted shape.
                m_weights = new double[capacity];
                for (int i = 0; i < capacity; i++)
                    m_weights[i] = 1.0;
            }
        }

        /// <summary>
        /// 内孔数
        /// </summary>
        public int holeCount
        {
            get
            {
                List<Ge2dPolyline> holes = m_holes;
                if (holes != null)
                    return holes.Count;

                return 0;
            }
        }

        /// <summary>
        /// 内孔があるか
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool hasHole()
        {
            // Treats a null list and an empty list alike.
            return m_holes != null && m_holes.Count > 0;
        }


        /// <summary>
        /// Checks that every non-collinear turn bends the same way: the unit cross product of
        /// consecutive edge directions must match the first one found. Edges with parallel
        /// directions are skipped. Flags and holes are ignored, and the two wrap-around turns are
        /// always tested, so the vertices are treated as a closed loop.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isConvex()
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return false;

            int vc = points.Length;

            // Up to three vertices always count as convex, and a null array counts as not convex.
            if (vc < 4)
                return true;

            Ge2dPoint dir1 = new Ge2dPoint();
            Ge2dPoint dir2 = new Ge2dPoint();

            Ge3dPoint nzAxis = new Ge3dPoint();
            Ge3dPoint normalizedDirection;
            int i0 = 0;
            int i1 = 1;
            int i2 = 2;

            bool flag = false;
            while (i2 < vc)
            {

                points = m_points;

                dir1 = points[i1] - points[i0];

                points = m_points;

                dir2 = points[i2] - points[i1];

                // nzAxis is set at the first non-parallel turn; a CCW square gives (0,0,1) at
                // every corner and passes.
                if (!dir1.isParallel(ref dir2))
                {
                    Ge3dPoint b = dir2.as3dPoint();

                    Ge3dPoint a = dir1.as3dPoint();

                    Ge3dPoint cross = Ge3dPoint.CrossProduct(ref a, ref b);

                    normalizedDirection = cross.unitVector();

                    if (flag)
                    {
                        // Comparing unit normals rather than raw cross products means only the
                        // turn direction matters, not the edge lengths.
                        if (nzAxis != normalizedDirection)
                            return false;
                    }
                    else
                    {
                        nzAxis = normalizedDirection;
                        flag = true;
                    }
                }

                i0 = i1;
                i1 = i2;
                i2++;
            }

            // After the first loop i0 and i1 are the last two vertices. Setting i2 to 0 tests the
            // turns (n-2, n-1, 0) and (n-1, 0, 1), and the loop ends once i2 reaches 2.
            i2 = 0;

            do
            {
                points = m_points;

                dir1 = points[i1] - points[i0];

                points = m_points;

                dir2 = points[i2] - points[i1];

                if (!dir1.isParallel(ref dir2))
                {
                    Ge3dPoint b = dir2.as3dPoint();

                    Ge3dPoint a = dir1.as3dPoint();

                    Ge3dPoint cross = Ge3dPoint.CrossProduct(ref a, ref b);

                    Ge3dPoint direction = cross.unitVector();

                    if (nzAxis != direction)
                        return false;
                }

                i0 = i1;
                i1 = i2;
                ++i2;
            }
            while (i2 < 2);

            return true;
        }

        /// <summary>
        /// True when any outer vertex is a Fillet or a Bezier, that is when the outline contains
        /// arcs or Bezier curves. Holes are not inspected here, unlike isBasicCurve and
        /// isLineSegments.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isCompositeCurve()
        {
            VertexType[] flags = m_flags;

            if (flags == null)
                return false;

            for (int i = 0; i < flags.Length; i++)
            {
                VertexType flag = flags[i];

                if (flag == VertexType.Fillet || flag == VertexType.Bezier)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when no vertex, in the outer boundary or any hole, is a Bezier: such a polyline
        /// holds only lines and Fillet arcs. An empty hole list also passes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isBasicCurve()
        {
            VertexType[] flags = m_flags;

            // With no flags and no holes the answer is immediate; otherwise flags and then each
            // hole are checked.
            if (flags == null && m_holes == null)
                return true;

            for (int index = 0; flags != null && index < flags.Length; index++)
            {
                if (flags[index] == VertexType.Bezier)
                    return false;
            }

            if (m_holes != null)
            {
                for (int index = 0; index < m_holes.Count; index++)
                {
                    if (!m_holes[index].isBasicCurve())
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when there are neither Fillet nor Bezier vertices in the outer boundary or any
        /// hole. This gates the straight-segment paths in boundingBox, Area and asLineSegments.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isLineSegments()
        {
            VertexType[] flags = m_flags;

            if (flags == null && m_holes == null)
                return true;

            for (int index = 0; flags != null && index < flags.Length; index++)
            {
                VertexType flag = flags[index];

                if (flag == VertexType.Bezier || flag == VertexType.Fillet)
                {
                    return false;
                }
            }

            if (m_holes != null)
            {
                for (int index = 0; index < m_holes.Count; index++)
                {
                    if (!m_holes[index].isLineSegments())
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Orientation comes from the sign of SignedArea, which is positive for counter-clockwise
        /// vertices and also includes closed holes' signed areas. Example: Rect(center, w, h) gives
        /// a positive area, so the result is false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isClockwise()
        {
            return SignedArea() < 0.0;
        }

        /// <summary>
        /// Creates the list on first use; the hole is stored by reference without a closedness or
        /// duplicate check.
        /// </summary>
        public void addHole(Ge2dPolyline hole)
        {
            if (m_holes == null)
            {
                m_holes = new List<Ge2dPolyline>(1);
            }
            m_holes.Add(hole);
        }

        /// <summary>
        /// Removes the first entry that is the same object as hole (reference identity, not
        /// geometric equality).
        /// </summary>
        public void removeHole(Ge2dPolyline hole)
        {
            if (m_holes != null)
            {
                for (int i = 0; i < m_holes.Count; i++)
                {
                    if (ReferenceEquals(m_holes[i], hole))
                    {
                        m_holes.RemoveAt(i);
                        break;
                    }
                }
                // An emptied list is reset to null, so hasHole, holeCount and serialization treat
                // it exactly like "no holes".
                if (m_holes.Count == 0)
                {
                    m_holes = null;
                }
            }
        }

        /// <summary>
        /// Replaces the shared arrays and the hole list with private copies, so a copy no longer
        /// aliases its source. Array.Clone is shallow, which is enough here because Ge2dPoint,
        /// VertexType and double are value types; holes get full object copies through Clone.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();

            Ge2dPoint[] points = m_points;

            if (points != null)
            {
                // Each array is cloned only if present; null arrays stay null, keeping the "all
                // Normal" and "all 1.0" meanings.
                m_points = (Ge2dPoint[])points.Clone();
            }

            VertexType[] flags = m_flags;

            if (flags != null)
            {
                m_flags = (VertexType[])flags.Clone();
            }

            double[] weights = m_weights;

            if (weights != null)
            {
                m_weights = (double[])weights.Clone();
            }

            List<Ge2dPolyline> holes = m_holes;

            if (holes != null)
            {
                int hole_length = holes.Count;
                List<Ge2dPolyline> new_holes = new List<Ge2dPolyline>(hole_length);
                for (int i = 0; i < hole_length; i++)
                {
                    // Holes are copied with Clone, so later edits to a copied hole do not reach
                    // the original.
                    Ge2dPolyline new_hole = (Ge2dPolyline)m_holes[i].Clone();
                    new_holes.Add(new_hole);
                }

                m_holes = new_holes;
            }

            return this;
        }

        /// <summary>
        /// Transforms each vertex in place through its array element, which works because Ge2dPoint
        /// is a value type, then each hole recursively. Flags and weights are kept, so arcs and
        /// Bezier curves are re-derived from the moved control vertices.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            var m_points = this.m_points;

            if (m_points != null)
            {
                for (int x = 0; x < m_points.Length; x++)
                {
                    // Calling the mutating method on the array element itself changes the stored
                    // value; a copy in a local would leave m_points untouched.
                    m_points[x].transformBy(m);
                    m_points = this.m_points;
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i].transformBy(m);
                }
            }
        }

        /// <summary>
        /// Same in-place procedure with a 2D matrix.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            var m_points = this.m_points;

            if (m_points != null)
            {
                for (int x = 0; x < m_points.Length; x++)
                {
                    m_points[x].transformBy(m);
                    m_points = this.m_points;
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i].transformBy(m);
                }
            }
        }



        /// <summary>
        /// Writes drawable vertices into buffer. Corners are added directly, Bezier runs are
        /// subdivided to tolerance tol, and Fillet vertices go through _addPointFillet. A closed
        /// outline is terminated with a Close copy of its first vertex, and holes are expanded into
        /// the same buffer after it.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            Ge2dPoint[] points = m_points;
            if (points != null)
            {
                int pointCount = points.Length;
                bool existsFlag = this.m_flags != null;

                // Both global locks are held for the whole pass, so the buffer is filled without
                // interleaving with other holders of those locks.
                using (new Lock(StObject.GlobalLocker))
                {
                    using (new Lock(StObject.GlobalLocker2))
                    {
                        // Only the outer call starts at 0 and resets the buffer; holes pass
                        // buffer.count, so their vertices are appended.
                        if (startIndex == 0)
                        {
                            buffer.initialize();
                        }
                        for (int i = 0; i < pointCount; i++)
                        {
                            if (existsFlag)
                            {
                                VertexType flag = m_flags[i];
                                switch (flag)
                                {
                                    case VertexType.Bezier:
                                        {
                                            // A cubic run returns 3 and consumes its second
                                            // control vertex, so i skips it; the Normal end vertex
                                            // is then added on the next iteration, as is the end
                                            // of a quadratic run.
                                            if (_addPointBezier(buffer, i, tol) == 3)
                                                i++;
                                            break;
                                        }

                                    case VertexType.Fillet:
                                        {
                                            // The Fillet vertex is handed to _addPointFillet,
                                            // which receives the buffer and the vertex index.
                                            _addPointFillet(buffer, i);
                                            break;
                                        }

                                    default:
                                        {
                                            buffer.addPoint(ref m_points[i], flag);
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                buffer.addPoint(ref m_points[i], VertexType.Normal);
                            }
                        }

                        // Holes are emitted only for a closed outer boundary.
                        if (closed)
                        {
                            // startIndex is where this boundary's vertices began, so the Close
                            // vertex repeats this boundary's own first point, not the buffer's
                            // first vertex.
                            buffer.addPoint(ref buffer.vertices[startIndex], VertexType.Close);

                            if (m_holes != null)
                            {
                                for (int i = 0; i < m_holes.Count; i++)
                                {
                                    m_holes[i].expand(buffer, buffer.count, tol);
                                    // An open hole does not end with a Close vertex, so its last
                                    // flag is changed to Break to keep it separate from the next
                                    // hole.
                                    if (buffer.flags[buffer.count - 1] != VertexType.Close)
                                    {
                                        buffer.flags[buffer.count - 1] = VertexType.Break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Grips are every stored vertex of the outer boundary followed by each hole's vertices in
        /// list order, Fillet and Bezier control vertices included. setGripPoints expects the same
        /// layout.
        /// </summary>
        public override Ge2dPoint[] getGripPoints()
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return null;

            int vc = points.Length;

            List<Ge2dPoint> result = new List<Ge2dPoint>(vc);

            for (int i = 0; i < vc; i++)
            {
                result.Add(m_points[i]);
            }

            if (hasHole())
            {
                int hole_count = m_holes.Count;

                for (int i = 0; i < hole_count; i++)
                {
                    Ge2dPolyline hole = m_holes[i];

                    for (int j = 0; j < hole.m_points.Length; j++)
                    {
                        result.Add(hole.m_points[j]);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Writes grips back in the order getGripPoints produced: first the outer vertices, then
        /// the holes. points must hold at least the total vertex count.
        /// </summary>
        public override void setGripPoints(Ge2dPoint[] points, int[] flags)
        {
            for (int i = 0; i < m_points.Length; i++)
            {
                m_points[i] = points[i];
            }

            int index = m_points.Length;

            if (hasHole())
            {
                int hole_count = m_holes.Count;

                for (int i = 0; i < hole_count; i++)
                {
                    Ge2dPolyline hole = m_holes[i];

                    for (int j = 0; j < hole.m_points.Length; j++)
                    {
                        hole.m_points[j] = points[index];
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Applies param.parametricPoint to each vertex in place, then to the holes. It stops at
        /// the first false, so vertices already processed keep their new values.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            int vc = m_points.Length;

            for (int i = 0; i < vc; i++)
            {
                // The vertex is passed by reference, so the callee edits it directly in the array.
                if (!param.parametricPoint(ref m_points[i]))
                    return false;
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    if (!m_holes[i].parametric(param))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Places the local frame at vertex 0 with its X axis along Ge2dPoint.UnitX, so the frame's
        /// orientation does not depend on the polyline's shape. Returns null when there are no
        /// vertices.
        /// </summary>
        public override Ge2dMatrix localToWorldMatrix()
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return null;

            if (points.Length < 1)
                return null;

            // Both arguments are passed by reference to Ge2dMatrix.FromPoints.
            return Ge2dMatrix.FromPoints(ref m_points[0], ref Ge2dPoint.UnitX);
        }


        /// <summary>
        /// 直線でないか同一ずれを考慮して3点返す。
        /// </summary>
        /// <returns>3点</returns>
        public Ge2dPoint[] getUnique3points()
        {
            // Returns three vertices that are not collinear, or null when there are fewer than
            // three vertices or no such triple is found.
            Ge2dPoint[] result;
            Ge2dPoint[] _m_points = m_points;

            if (_m_points == null)
                return null;

            int vc = _m_points.Length;

            if (vc < 3)
                return null;

            result = new Ge2dPoint[3];

            Ge2dPoint dir1 = new Ge2dPoint();
            Ge2dPoint dir2 = new Ge2dPoint();

            // With exactly three vertices, each vertex is tried as the corner whose two edges are
            // tested for parallelism; the first non-parallel ordering is returned, rotated so that
            // vertex comes first.
            if (vc == 3)
            {
                dir1 = _m_points[1] - _m_points[0];

                _m_points = m_points;
                dir2 = _m_points[2] - _m_points[0];

                if (!dir1.isParallel(ref dir2))
                {
                    result[0] = m_points[0];
                    result[1] = m_points[1];
                    result[2] = m_points[2];
                    return result;
                }

                Ge2dPoint[] points = m_points;

                dir1 = points[2] - points[1];

                _m_points = m_points;
                dir2 = _m_points[0] - _m_points[1];

                if (!dir1.isParallel(ref dir2))
                {
                    result[0] = m_points[1];
                    result[1] = m_points[2];
                    result[2] = m_points[0];
                    return result;
                }

                points = m_points;

                dir1 = points[0] - points[2];

                _m_points = m_points;

                dir2 = _m_points[1] - _m_points[2];

                if (!dir1.isParallel(ref dir2))
                {
                    result[0] = m_points[2];
                    result[1] = m_points[0];
                    result[2] = m_points[1];
                    return result;
                }

                return null;
            }

            // Otherwise vertex 0 is the anchor, the next vertex more than 1e-06 away is the
            // second, and the first later vertex not parallel to that direction is the third.
            // Example: (0,0),(0,0),(1,0),(2,0),(2,1) gives (0,0),(1,0),(2,1).
            result[0] = _m_points[0];

            int index = 1;

            for (int i = 1; i < vc && index < 3; i++)
            {
                // Vertices equal to the anchor are skipped, so duplicates cannot give a zero
                // direction.
                if (!m_points[i].Equals(ref result[0], 1e-06))
                {
                    if (index == 2)
                    {
                        // Candidates for the third point are tested against dir1, and collinear
                        // ones such as (2,0) in the example are skipped with continue.
                        dir2 = m_points[i] - result[0];
                        if (dir1.isParallel(ref dir2))
                            continue;
                    }

                    result[index] = m_points[i];

                    if (index == 1)
                        dir1 = result[1] - result[0];

                    index++;
                }
            }

            if (index == 3)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// 順番を逆にする
        /// </summary>
        /// <param name="withSkins"></param>
        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            // Reverses the vertex order of the outer boundary and of each hole. A closed boundary
            // keeps vertex 0 in place, so its start point does not move. With withSkins, the
            // matching slices of the owner's skins are reversed too, with offsets counted in
            // vertices.
            reversePoints();

            int index = 0;

            // The outer boundary's skins start at offset 0, and reversedSkins returns how many
            // entries it covered, which becomes the first hole's offset.
            if (withSkins)
                index = reversedSkins(0);

            int offset = index;
            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < m_holes.Count; i++)
                {
                    m_holes[i].reversePoints();
                    if (withSkins)
                        offset = offset + m_holes[i].reversedSkins(offset);
                }
            }
        }

        /// <summary>
        /// Reverses the skins entries that belong to this polyline's vertices, starting at offset,
        /// and returns the vertex count so the caller can find the next polyline's entries. It
        /// returns 0 when there is no owner or the owner has no skins.
        /// </summary>
        public override int reversedSkins(int offset)
        {
            GbObject obj = m_obj;

            if (obj != null && obj.skins != null)
            {
                int uipoints = m_points.Length;
                // For closed boundaries the first entry stays put, matching reversePoints.
                // Example: four vertices at offset 0 reverse entries 1..3, giving order 0,3,2,1.
                if (closed)
                {
                    m_obj.m_skins.Reverse(offset + 1, uipoints - 1);
                }
                else
                {
                    m_obj.m_skins.Reverse(offset, uipoints);
                }
                return uipoints;
            }

            return 0;
        }

        /// <summary>
        /// Straight outlines add their vertices directly. Curved ones are exploded, so each arc or
        /// Bezier adds its own extent instead of only its control vertices. Holes are added
        /// afterwards either way.
        /// </summary>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            if (isLineSegments())
            {
                Ge2dPoint[] points = m_points;

                for (int i = 0; i < points.Length; i++)
                {
                    Ge3dPoint pt = (Ge3dPoint)points[i];
                    if (projection != null)
                    {
                        // Points are mapped through the projection's view coordinate system unless
                        // the projection is of type Parallel2D.
                        if (projection.m_projectionType != ProjectionType.Parallel2D)
                        {
                            projection.m_vcs.applyToPoint(ref pt);
                        }
                    }
                    box.addPoint(ref pt);
                }
            }
            else
            {
                // _explode works on a normalized copy, so this polyline is not modified. A null
                // result, which means no vertices, skips the outer boundary and also the holes
                // below.
                List<Ge2dCurve> curves = _explode();

                if (curves == null)
                    return;

                int curve_length = curves.Count;
                for (int i = 0; i < curve_length; i++)
                {
                    curves[i].boundingBox(box, projection);
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i].boundingBox(box, projection);
                }
            }
        }

        /// <summary>
        /// 2D version of the same rule: vertices for straight outlines, exploded curve extents
        /// otherwise, then the holes.
        /// </summary>
        public override void boundingBox(Ge2dBox box)
        {
            if (isLineSegments())
            {
                Ge2dPoint[] points = m_points;

                for (int i = 0; i < points.Length; i++)
                {
                    box.addPoint(ref points[i]);
                }
            }
            else
            {
                List<Ge2dCurve> curves = _explode();

                if (curves == null)
                    return;

                int curve_length = curves.Count;
                for (int i = 0; i < curve_length; i++)
                {
                    curves[i].boundingBox(box);
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i].boundingBox(box);
                }
            }
        }

        /// <summary>
        /// Straight outlines return the signed shoelace area, holes included. Curved ones are
        /// measured through the composite curve form with tolerance Tolerance2.Tol, and each closed
        /// hole's area is added. The straight path's sign depends on vertex order.
        /// </summary>
        public override double Area()
        {
            if (isLineSegments())
            {
                return SignedArea();
            }
            else
            {
                // A null composite curve means there are no vertices, so the area is 0.
                Ellano2dCompositeCurve entity = asEllanoCompositeCurve();
                if (entity == null)
                    return 0d;

                double gtol = Tolerance2.Tol;

                double area = entity.area(gtol);
                if (area == 0d)
                    return 0d;

                // Hole areas are summed with the outer area, so they reduce it only when their
                // values have the opposite sign. A zero outer area returns before holes are
                // considered.
                List<Ge2dPolyline> holes = m_holes;
                if (holes != null)
                {
                    for (int i = 0; i < holes.Count; i++)
                    {
                        Ge2dPolyline hole = m_holes[i];
                        if (hole.closed)
                        {
                            Ellano2dCompositeCurve hole_entity = hole.asEllanoCompositeCurve();
                            if (hole_entity != null)
                            {
                                area = hole_entity.area(gtol) + area;
                            }
                        }
                    }
                }

                return area;
            }
        }

        /// <summary>
        /// Returns the outer boundary's segments followed by every hole's segments in one list. It
        /// calls the list overload directly, so unlike _explode() it works on the unnormalized
        /// vertices.
        /// </summary>
        public override List<Ge2dCurve> explode()
        {
            Ge2dPoint[] points = m_points;

            if (points == null)
                return null;

            List<Ge2dCurve> result = new List<Ge2dCurve>(points.Length);

            // Zero-length segments are skipped inside _explode, so the list can hold fewer curves
            // than vertices.
            _explode(result);

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i]._explode(result);
                }
            }

            return result;
        }


        /// <summary>
        /// Walks the segments i to i+1 and decides each one by the flag of its end vertex. Normal
        /// gives a line (skipped when shorter than 1e-06), Fillet gives an arc through three
        /// vertices that consumes two segments, and Bezier gives a quadratic or cubic. Example:
        /// closed A,B(Fillet),C,D gives the arc A-B-C, the line C-D and the closing line D-A.
        /// </summary>
        private void _explode(List<Ge2dCurve> curves)
        {
            Ge2dPoint[] m_points = this.m_points;
            if (m_points != null)
            {
                Ge2dPoint p0 = new Ge2dPoint();

                int pointCount = m_points.Length;
                if (pointCount == 0)
                {
                    return;
                }

                bool hasFlag = this.m_flags != null;

                Ge2dPoint p1 = new Ge2dPoint();
                Ge2dPoint p2 = new Ge2dPoint();
                Ge2dPoint p3 = new Ge2dPoint();

                // m_points is re-read from the field on each pass, so a local copy of the field is
                // what the loop indexes.
                for (int i = 0; i < pointCount - 1; i++)
                {
                    int index = i + 1;
                    m_points = this.m_points;
                    p1 = m_points[i];
                    p2 = m_points[index];

                    if (hasFlag)
                    {
                        // The flag of the segment's end vertex decides the curve type; the start
                        // vertex is always a Normal end or a shared point.
                        VertexType flag = m_flags[index];
                        if (flag == VertexType.Fillet)
                        {
                            int index2 = i + 2;
                            // When the Fillet is the last vertex, a closed polyline completes the
                            // arc with vertex 0. An open one cannot, so it gets a straight line to
                            // the Fillet vertex instead.
                            if (index2 >= pointCount)
                            {
                                if (!closed)
                                {
                                    if (p1.distance(ref p2) > 1e-06)
                                    {
                                        curves.Add(new Ge2dLine(ref p1, ref p2));
                                    }
                                    continue;
                                }

                                p0 = this.m_points[0];
                            }
                            else
                            {
                                p0 = m_points[index2];
                            }

                            // The arc runs from p1 through the Fillet vertex p2 to p0. When Arc
                            // returns null, the segment falls back to a straight line and the next
                            // segment is handled normally.
                            Ge2dCircle crv = Ge2dCircle.Arc(p1, p2, p0);

                            if (crv != null)
                            {
                                curves.Add(crv);
                                // The arc already reaches the vertex after the Fillet, so the
                                // segment that starts at the Fillet is skipped.
                                i++;
                            }
                            else if (p1.distance(ref p2) > 1e-06)
                            {
                                curves.Add(new Ge2dLine(ref p1, ref p2));
                            }
                        }
                        else if (flag == VertexType.Bezier)
                        {
                            int prev, index2, index3;
                            // 0 means the Bezier flag is not a valid run and is drawn as a line, 2
                            // means a quadratic, and 3 means a cubic whose second control is
                            // index2 and whose end vertex is index3.
                            int bezierCenter = _checkBezierRange(index, out prev, out index2, out index3);
                            double weight = 1.0;
                            double weight2 = 1.0;
                            if (bezierCenter == 0)
                            {
                                if (p1.distance(ref p2) > 1e-06)
                                {
                                    curves.Add(new Ge2dLine(ref p1, ref p2));
                                }
                            }
                            else if (bezierCenter == 2)
                            {
                                p0 = this.m_points[index2];
                                double[] weights = m_weights;
                                if (weights != null)
                                {
                                    weight = weights[index];
                                }
                                // The quadratic gets the weight of its single control vertex, 1.0
                                // when there are no weights, and consumes two segments.
                                curves.Add(new Ge2dBezierCurve(p1, p2, p0, weight));
                                i++;
                            }
                            else
                            {
                                m_points = this.m_points;
                                p0 = m_points[index2];
                                p3 = m_points[index3];
                                double[] weights = m_weights;
                                if (weights != null)
                                {
                                    weight = weights[index];
                                    weight2 = weights[index2];
                                }
                                // The cubic gets both control weights and consumes three segments,
                                // so i advances by 2 here and by 1 in the loop.
                                curves.Add(new Ge2dBezierCurve(p1, p2, p0, p3, weight, weight2));
                                i += 2;
                            }
                        }
                        else if (p1.distance(ref p2) > 1e-06)
                        {
                            curves.Add(new Ge2dLine(ref p1, ref p2));
                        }
                    }
                    else if (p1.distance(ref p2) > 1e-06)
                    {
                        curves.Add(new Ge2dLine(ref p1, ref p2));
                    }
                }

                // The closing segment is added only when the last vertex is a plain corner. A
                // Fillet or Bezier last vertex already reached vertex 0 through the wrap-around
                // above.
                if (closed && !_isBezierPoint(pointCount - 1))
                {
                    m_points = this.m_points;
                    p1 = m_points[pointCount - 1];
                    p2 = m_points[0];

                    if (p1.distance(ref p2) > 1e-06)
                    {
                        curves.Add(new Ge2dLine(ref p1, ref p2));
                    }
                }
            }
        }

        /// <summary>
        /// Explodes only the outer boundary, and does it on a copy with coincident neighbouring
        /// vertices merged, so this polyline is unchanged and zero-length segments cannot distort
        /// arcs. It returns null for a null or empty vertex array.
        /// </summary>
        public List<Ge2dCurve> _explode()
        {
            Ge2dPoint[] m_points = this.m_points;
            if (m_points == null)
                return null;

            int pointCount = m_points.Length;
            if (pointCount == 0)
                return null;

            // The copy goes through Clone; normalizeEqualPoint then edits the copy's arrays.
            Ge2dPolyline p = (Ge2dPolyline)this.Clone();
            p.normalizeEqualPoint();

            List<Ge2dCurve> curves = new List<Ge2dCurve>(pointCount);
            p._explode(curves);
            return curves;
        }






        /// <summary>
        /// Simplifies the polyline in place. It removes duplicate and collinear middle vertices,
        /// demotes or removes Fillet vertices that cannot form arcs, merges two adjacent Fillet
        /// arcs on the same circle, and rotates a closed polyline to start at a plain vertex; holes
        /// are processed the same way. It returns false, and may open the polyline and drop its
        /// holes, when too few vertices remain.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool normalize()
        {
            Ge2dPoint[] m_points = this.m_points;
            if (m_points == null)
                return false;

            int pointCount = m_points.Length;
            // 2点以下
            if (pointCount < 2)
                return false;

            Ge2dPoint p0 = m_points[0];
            Ge2dPoint p1 = m_points[1];
            Ge2dPoint p2 = new Ge2dPoint();

            int i, j;
            VertexType flag;
            bool next;

            // A closed polyline whose last vertex repeats the first loses that vertex, because
            // closure is implied.
            if (closed)
            {
                int last = pointCount - 1;
                p2 = this.m_points[last];
                if (p0.distance(ref p2) < 1e-06)
                {
                    delPoint(last);
                }
            }

            // Fewer than three vertices cannot enclose anything: a duplicate second vertex is
            // removed, the polyline is opened, holes are dropped and false is returned.
            if (this.m_points.Length < 3)
            {
                if (p0.distance(ref p1) < 1e-06)
                    delPoint(1);

                m_closed = false;
                m_holes = null;

                return false;
            }

            // i is the last kept vertex, j the candidate and k the vertex after it. next becomes
            // false once j wraps on a closed polyline, so the loop makes one full pass around it.
            i = 0;
            j = 1;
            next = true;
            do
            {
                pointCount = this.m_points.Length;

                // Deletions can shrink the polyline below a usable size in mid-pass; it is then
                // opened, holes are dropped and false is returned.
                if (pointCount < 2 || (closed && pointCount < 3))
                {
                    m_closed = false;
                    m_holes = null;

                    return false;
                }

                if (i >= pointCount)
                    break;

                // When k runs past the end, an open polyline stops, while a closed one wraps k,
                // and j if needed, to the start.
                int k = j + 1;

                if (k >= pointCount)
                {
                    if (!closed)
                        break;

                    // j itself past the end means the pass has reached vertex 0 again; this is the
                    // final iteration.
                    if (j >= pointCount)
                    {
                        j -= pointCount;
                        next = false;
                    }

                    k -= pointCount;
                }

                m_points = this.m_points;
                p0 = m_points[i];
                p1 = m_points[j];
                p2 = m_points[k];

                if (m_flags == null)
                    flag = VertexType.Normal;
                else
                    flag = m_flags[j];

                // A duplicate candidate is deleted and the same i and j are retried against the
                // shifted array. The flag of i is reset to Normal, so no arc is built from the
                // merged pair.
                if (p0.distance(ref p1) < 1e-06)
                {
                    if (m_flags != null)
                        this.flags[i] = VertexType.Normal;

                    delPoint(j);
                    continue;
                }

                if (flag != VertexType.Fillet)
                {
                    // A corner lying on the segment between its neighbours is removed, but only
                    // when neither neighbour is a Fillet or Bezier vertex, so the straight test
                    // never drops a vertex that an arc or Bezier run includes. Example:
                    // (0,0),(1,0),(2,0) keeps (0,0),(2,0).
                    if (!_isBezierPoint(i) && !_isBezierPoint(k) && p0.distance(ref p2) > 1e-06 && new Ge2dLine(ref p0, ref p2).lineSegmentContains(ref p1))
                    {
                        delPoint(j);
                        continue;
                    }
                }
                else if (_getBezierRangeAt(j))
                {
                    // The Fillet helper deleted vertices, so the same i and j are checked again;
                    // when it returns false the Fillet was kept or demoted and the loop advances.
                    continue;
                }

                i = j;
                j = j + 1;
            }
            while (next);

            // After the pass, a closed polyline is rotated so its vertex 0 is a plain corner, or
            // opened if it fell below three vertices.
            if (closed)
            {
                if (this.m_points.Length >= 3)
                {
                    _removeExtraFillets();
                }
                else
                {
                    m_closed = false;
                    m_holes = null;
                }
            }

            // Holes are normalized independently and their results are ignored; a degenerate hole
            // stays in the list.
            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i2 = 0; i2 < holes.Count; i2++)
                {
                    m_holes[i2].normalize();
                }
            }

            return true;
        }

        /// <summary>
        /// Lighter form of normalize that only merges neighbouring vertices closer than 1e-06,
        /// including the last-to-first pair of a closed polyline. It leaves collinear vertices and
        /// Fillet or Bezier runs alone apart from the rotation at the end. Example: closed
        /// A,B,B,C,A becomes A,B,C.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool normalizeEqualPoint()
        {
            Ge2dPoint[] m_points = this.m_points;
            if (m_points == null)
                return false;

            int pointCount = m_points.Length;
            // 2点以下
            if (pointCount < 2)
                return false;

            Ge2dPoint p0 = m_points[0];
            Ge2dPoint p1 = m_points[1];
            Ge2dPoint p2 = new Ge2dPoint();

            int i, j;

            bool next;

            // The repeated closing vertex is removed first, so the loop does not treat it as an
            // ordinary duplicate.
            if (closed)
            {
                int last = pointCount - 1;
                p2 = this.m_points[last];
                if (p0.distance(ref p2) < 1e-06)
                {
                    delPoint(last);
                }
            }

            if (this.m_points.Length < 3)
            {
                if (p0.distance(ref p1) < 1e-06)
                    delPoint(1);

                m_closed = false;
                m_holes = null;

                return false;
            }

            // Same i and j walk as normalize, without the third vertex, because only coincidence
            // is checked.
            i = 0;
            j = 1;
            next = true;
            do
            {
                pointCount = this.m_points.Length;

                if (pointCount < 2 || (closed && pointCount < 3))
                {
                    m_closed = false;
                    m_holes = null;

                    return false;
                }

                if (i >= pointCount)
                    break;

                // On a closed polyline j wraps to 0 so the last vertex is compared with the first,
                // and this is the final comparison.
                if (j >= pointCount)
                {
                    if (!closed)
                        break;

                    j -= pointCount;
                    next = false;
                }

                m_points = this.m_points;
                p0 = m_points[i];
                p1 = m_points[j];

                // After a deletion, j is not advanced, because the next vertex has shifted into
                // index j.
                if (p0.distance(ref p1) < 1e-06)
                {
                    if (m_flags != null)
                        this.flags[i] = VertexType.Normal;

                    delPoint(j);
                }
                else
                {

                    i = j;
                    j = j + 1;
                }
            }
            while (next);

            // Rotation keeps vertex 0 a plain corner; a closed polyline that dropped below three
            // vertices is opened and loses its holes.
            if (closed)
            {
                if (this.m_points.Length >= 3)
                {
                    _removeExtraFillets();
                }
                else
                {
                    m_closed = false;
                    m_holes = null;
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i2 = 0; i2 < holes.Count; i2++)
                {
                    m_holes[i2].normalizeEqualPoint();
                }
            }

            return true;
        }


        /// <summary>
        /// Reports whether line lies along an edge of the outer boundary: both of its end points
        /// must be within tol of the same tessellated segment. Holes affect only the bounding-box
        /// prefilter, not the segment test.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool touches(Ge2dLine line, double tol)
        {
            Ge2dPoint[] points = m_points;
            if (points == null)
                return false;
            if (points.Length < 2)
                return false;

            Ge2dBox bbox = new Ge2dBox();
            Ge2dBox box2 = new Ge2dBox();

            boundingBox(bbox);
            line.boundingBox(box2);

            // A cheap bounding-box rejection before any segment distances are computed.
            if (!bbox.intersectsOrTouches(box2))
                return false;

            Ge2dLine line2;

            Ge2dPoint point = line.startPoint;
            Ge2dPoint point2 = line.endPoint;

            // Arcs and Bezier curves are flattened with tol, so their edges are compared as
            // chords.
            Ge2dPoint[] points2 = asLineSegments(tol);
            int length = points2.Length;
            for (int i = 0; i < length - 1; i++)
            {
                line2 = new Ge2dLine(ref points2[i], ref points2[i + 1]);
                double distance = line2.lineSegmentDistance(ref point);
                double distance2 = line2.lineSegmentDistance(ref point2);
                // Requiring both end points within tol of one segment means the line overlaps that
                // edge; merely crossing it is not enough.
                if (distance < tol && distance2 < tol)
                {
                    return true;
                }
            }

            // For a closed polyline the segment from the last tessellated point back to the first
            // is tested as well.
            if (closed)
            {
                line2 = new Ge2dLine(ref points2[0], ref points2[length - 1]);
                double distance = line2.lineSegmentDistance(ref point);
                double distance2 = line2.lineSegmentDistance(ref point2);
                if (distance < tol && distance2 < tol)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether some segment of poly lies along a segment of this outline, tested from
        /// poly's end points against each of this outline's segments. Closing segments of either
        /// polyline are included when closed, and holes take part only in the bounding-box test.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool touches(Ge2dPolyline poly, double tol)
        {
            Ge2dPoint[] points = this.m_points;
            if (points == null)
                return false;
            if (points.Length < 2)
                return false;

            Ge2dPoint[] m_points = poly.m_points;
            if (m_points == null)
                return false;
            if (m_points.Length < 2)
                return false;

            Ge2dBox box = new Ge2dBox();
            Ge2dBox box2 = new Ge2dBox();

            boundingBox(box);
            poly.boundingBox(box2);

            if (!box.intersectsOrTouches(box2))
                return false;

            // Both outlines are flattened with the same tol before comparing.
            Ge2dPoint[] asLineSegments = this.asLineSegments(tol);
            Ge2dPoint[] asLineSegments2 = poly.asLineSegments(tol);
            int num = asLineSegments.Length;
            int num2 = asLineSegments2.Length;
            for (int i = 0; i < num - 1; i++)
            {
                Ge2dLine line = new Ge2dLine(ref asLineSegments[i], ref asLineSegments[i + 1]);
                for (int j = 0; j < num2 - 1; j++)
                {
                    double distance = line.lineSegmentDistance(ref asLineSegments2[j]);
                    double distance2 = line.lineSegmentDistance(ref asLineSegments2[j + 1]);
                    if (distance < tol && distance2 < tol)
                    {
                        return true;
                    }
                }

                // poly's closing segment is checked against every segment of this outline.
                if (poly.closed)
                {
                    double distance = line.lineSegmentDistance(ref asLineSegments2[0]);
                    double distance2 = line.lineSegmentDistance(ref asLineSegments2[num2 - 1]);
                    if (distance < tol && distance2 < tol)
                    {
                        return true;
                    }
                }
            }

            // This outline's own closing segment is then tested against all of poly's segments,
            // including poly's closing one.
            if (closed)
            {
                Ge2dLine line = new Ge2dLine(ref asLineSegments[0], ref asLineSegments[num - 1]);
                for (int j = 0; j < num2 - 1; j++)
                {
                    double distance = line.lineSegmentDistance(ref asLineSegments2[j]);
                    double distance2 = line.lineSegmentDistance(ref asLineSegments2[j + 1]);
                    if (distance < tol && distance2 < tol)
                    {
                        return true;
                    }
                }

                if (poly.closed)
                {
                    double distance = line.lineSegmentDistance(ref asLineSegments2[0]);
                    double distance2 = line.lineSegmentDistance(ref asLineSegments2[num2 - 1]);
                    if (distance < tol && distance2 < tol)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Centre of the bounding box, holes included. It need not lie inside the shape;
        /// insideMiddlePoint searches for a point that does.
        /// </summary>
        public Ge2dPoint centerPoint()
        {
            Ge2dBox box = new Ge2dBox();
            boundingBox(box);
            return box.center();
        }

        /// <summary>
        /// Area-weighted centroid from a triangle fan around vertex 0, with the signed area written
        /// to area. Example: square (0,0),(2,0),(2,2),(0,2) gives area 4 and centroid (1,1). Flags
        /// and holes are ignored, so arcs count as chords.
        /// </summary>
        public Ge2dPoint balancePoint(ref double area)
        {
            double area_temp;
            double temp2, temp3;
            double x1;
            double y1;
            double y2, x2, y3, x3;
            int temp4;
            double temp5, temp6;
            int index;
            int length;
            Ge2dPoint result;
            Ge2dPoint origin;
            double pmax;

            // Open polylines and those with fewer than three vertices return a NaN point and leave
            // area unchanged.
            if (!m_closed)
                return new Ge2dPoint(double.NaN);

            Ge2dPoint[] points = m_points;
            if (points == null)
                return new Ge2dPoint(double.NaN);

            int pointCount = points.Length;
            if (pointCount < 3)
                return new Ge2dPoint(double.NaN);

            temp3 = 0d;
            temp2 = 0d;
            area_temp = 0d;

            // temp3 and temp2 accumulate cross-weighted sums of x and y, and area_temp accumulates
            // twice the signed area.
            origin = points[0];

            index = 1;
            length = pointCount - 1;
            if (1 < length)
            {
                y1 = origin.y;
                x1 = origin.x;
                do
                {
                    Ge2dPoint p1 = points[index];
                    temp4 = index + 1;
                    Ge2dPoint p2 = points[temp4];

                    y2 = p2.y;
                    x2 = p1.x;
                    y3 = p1.y;
                    x3 = p2.x;

                    // temp5 is the cross product (p1-o)x(p2-o), twice the signed area of triangle
                    // (o, p1, p2). In the square example it is 4 for both triangles.
                    temp5 = (x2 - x1) * (y2 - y1) - (x3 - x1) * (y3 - y1);
                    temp3 = (x3 + x2) * temp5 + temp3;
                    temp2 = (y3 + y2) * temp5 + temp2;
                    area_temp = temp5 + area_temp;
                    index = temp4;
                }
                while (index < length);
            }

            // Half the fan sum gives the signed area; a counter-clockwise outline comes out
            // positive.
            area = area_temp * 0.5;

            if (area_temp < 0.0)
                pmax = -area_temp;
            else
                pmax = area_temp;

            // A near-zero area, meaning collinear or degenerate vertices, returns vertex 0 instead
            // of dividing by zero.
            if (pmax < 1e-6)
            {
                return origin;
            }
            else
            {

                temp6 = 1.0 / area_temp;
                // Each triangle's centroid is (o+p1+p2)/3. Weighting by temp5 and factoring out o
                // gives (o + sum(temp5*(p1+p2))/sum(temp5))/3; for the square, x = (0 + 24/8)/3 =
                // 1.
                result = new Ge2dPoint((origin.x + temp6 * temp3) / 3.0, (origin.y + temp6 * temp2) / 3.0);
                return result;
            }
        }


        /// <summary>
        /// Outlines with Fillet or Bezier vertices are offset through _offset and adopt the
        /// resulting arrays and holes; straight outlines are offset in place. closed is kept in
        /// both cases.
        /// </summary>
        public void offset(double d)
        {
            if (isCompositeCurve())
            {
                Ge2dPolyline offsetCurve = _offset(d) as Ge2dPolyline;

                if (offsetCurve != null)
                {
                    // The arrays are taken over by reference from the offset curve.
                    m_points = offsetCurve.m_points;
                    m_flags = offsetCurve.m_flags;
                    m_weights = offsetCurve.m_weights;
                    m_holes = offsetCurve.m_holes;
                }
            }
            else
            {
                OffsetInPlace(d);
            }
        }

        /// <summary>
        /// Offsets a single edge. Edge numbers count the outer boundary's exploded segments first,
        /// then continue into the holes. After the edge is replaced, _set reconnects the neighbours
        /// and rebuilds the vertex arrays.
        /// </summary>
        public void offsetEdge(double d, int edgeNo)
        {
            int count2;

            int count = pointCount;
            List<Ge2dCurve> curves = new List<Ge2dCurve>(count);

            // The list overload is used, so edge numbers follow the unnormalized segments.
            _explode(curves);

            count2 = curves.Count;

            // The offset edge replaces its original in the list, and _set moves the neighbouring
            // edges' ends to meet it.
            if (edgeNo < count2)
            {
                curves[edgeNo] = curves[edgeNo]._offset(d);
                _set(curves);
            }
            else if (m_holes != null)
            {
                {
                    // For holes, edgeNo is reduced by the previous count and compared with the
                    // hole's vertex count. Example: four outer segments and edgeNo 5 select edge 1
                    // of the first hole.
                    for (int i = 0; i < holeCount; i++)
                    {
                        int count3 = m_holes[i].pointCount;

                        // count2 holds the count to subtract: the outer segment count on the first
                        // hole, and the previous hole's vertex count afterwards.
                        edgeNo -= count2;

                        if (edgeNo < count3)
                        {
                            m_holes[i].offsetEdge(d, edgeNo);
                            return;
                        }
                        count2 = count3;
                    }
                }
            }
        }


        /// <summary>
        /// Sets every vertex, in holes too, to the same kind. Normal is stored as a null array, its
        /// compact "all Normal" form, and any other kind allocates and fills a full array.
        /// </summary>
        public void setFlagAll(VertexType type)
        {
            // m_points must be non-null when a new array has to be allocated.
            if (m_flags == null)
            {
                if (type != VertexType.Normal)
                {
                    m_flags = new VertexType[m_points.Length];
                }
            }
            else
            {
                // An existing array is dropped for Normal, so the fill loop below is skipped.
                if (type == VertexType.Normal)
                {
                    m_flags = null;
                }
            }

            VertexType[] flags = m_flags;

            if (flags != null)
            {
                for (int i = 0; i < flags.Length; i++)
                {
                    m_flags[i] = type;
                }
            }

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    this.holes[i].setFlagAll(type);
                }
            }
        }

        /// <summary>
        /// Finds a point inside the shape: a line through the bounding-box centre's height is cut
        /// at every crossing with the outline's and holes' segments. The midpoint of each piece
        /// between crossings is tested in LineLengthComparer order, and the first one inside wins.
        /// The box centre is returned when none is inside.
        /// </summary>
        public Ge2dPoint insideMiddlePoint()
        {
            Ge2dBox bbox = new Ge2dBox();
            boundingBox(bbox);

            Ge2dPoint initPoint = bbox.center();
            // The line is built from the box's left x, the centre's y and the box width, with zero
            // vertical extent, so it spans the box horizontally.
            Ge2dLine lin = new Ge2dLine(bbox.p0.x, initPoint.y, bbox.width(), 0d);

            List<Ge2dCurve> explode = this.explode();

            List<double> list = new List<double>(explode.Count);

            double p = 0d;
            double p2 = 0d;

            for (int i = 0; i < explode.Count; i++)
            {
                // p is the crossing's parameter on the horizontal line and p2 its parameter on the
                // edge.
                lin.intersectWith(explode[i], ref p, ref p2);

                // Crossings strictly inside the horizontal line are kept, with a small tolerance
                // on the edge parameter, so points at an edge's ends are not lost to rounding.
                if (p > 0 && p < 1 && p2 > -1e-06 && p2 < 1.000001)
                {
                    list.Add(p);
                }
            }
            // Adding 0 and 1 makes the pieces reach both ends of the horizontal line before
            // sorting.
            list.Add(0d);
            list.Add(1d);

            list.Sort();

            List<Ge2dLine> list2 = new List<Ge2dLine>(list.Count);

            for (int j = 0; j < list.Count - 1; j++)
            {
                Ge2dPoint startPoint = lin.coordinatesAt(list[j]);
                Ge2dPoint endPoint = lin.coordinatesAt(list[j + 1]);

                if (startPoint.distance(ref endPoint) > 1E-06)
                {
                    list2.Add(new Ge2dLine(ref startPoint, ref endPoint));
                }
            }
            // The pieces are ordered with LineLengthComparer, and that order sets the preference
            // among inside candidates.
            list2.Sort(new LineLengthComparer());

            for (int k = 0; k < list2.Count; k++)
            {
                Ge2dPoint middlePoint = list2[k].middlePoint;

                // Ge2dInside.Test returning 1 is taken as inside; the piece's midpoint is returned
                // then.
                if (Ge2dInside.Test(middlePoint, this) == 1)
                {
                    return middlePoint;
                }
            }

            // Fallback when no piece midpoint is inside: the bounding-box centre.
            return initPoint;
        }

        /// <summary>
        /// Builds a Ge3dPolyline from this polyline through that type's constructor.
        /// </summary>
        public override Ge3dCurve as3dCurve()
        {
            return new Ge3dPolyline(this);
        }

        /// <summary>
        /// Returns this instance itself, not a copy.
        /// </summary>
        public override Ge2dPolyline asPolyline()
        {
            return this;
        }

        /// <summary>
        /// Flattens the outer boundary into points. Straight outlines return their vertices without
        /// repeating the first at the end; curved ones are exploded and each segment is flattened
        /// with tol. Holes are not included.
        /// </summary>
        public override Ge2dPoint[] asLineSegments(double tol)
        {
            List<Ge2dPoint> points = new List<Ge2dPoint>(m_points.Length);

            // m_points must be non-null, since its length sizes the list above.
            if (isLineSegments())
            {
                Ge2dPoint[] points2 = m_points;

                for (int i = 0; i < points2.Length; i++)
                {
                    points.Add(points2[i]);
                }
            }
            else
            {
                List<Ge2dCurve> curves = new List<Ge2dCurve>(m_points.Length);
                _explode(curves);

                for (int i = 0; i < curves.Count; i++)
                {
                    Ge2dPoint[] pts = curves[i].asLineSegments(tol);
                    if (pts != null)
                    {
                        // Each segment after the first starts where the previous one ended, so its
                        // first point is skipped to avoid duplicates. For a closed curved outline
                        // the closing line still brings the last point back onto the first.
                        int index = (i != 0) ? 1 : 0;
                        if (index < pts.Length)
                        {
                            for (; index < pts.Length; index++)
                            {
                                points.Add(pts[index]);
                            }
                        }
                    }
                }
            }

            return points.ToArray();
        }

        /// <summary>
        /// 円弧へ変換
        /// </summary>
        public override Ge2dCurve asBasicCurve(double tol)
        {
            // Returns this when there are no Bezier vertices anywhere, since lines and Fillet arcs
            // are already basic. Otherwise approximateFilletCurve rebuilds the shape from lines
            // and arcs within tol.
            if (isBasicCurve())
            {
                bool holesBasic = true;
                List<Ge2dPolyline> holes = m_holes;
                if (holes != null)
                {
                    for (int i = 0; i < holes.Count; i++)
                    {
                        bool isBasic = m_holes[i].isBasicCurve();
                        if (!isBasic)
                        {
                            holesBasic = false;
                            break;
                        }
                    }
                }

                if (holesBasic)
                    return this;
            }

            // Bezier content is converted through the curve form into lines and arcs.
            return approximateFilletCurve(tol);
        }

        /// <summary>
        /// NURBS interpolating the flattened outer points; holes are not included.
        /// </summary>
        public Ge2dNurbsCurve interpolateNurbsCurve(double tol)
        {
            return Ge2dNurbsCurve.Interpolate(asLineSegments(tol), m_closed);
        }

        /// <summary>
        /// NURBS approximating the flattened outer points within tol.
        /// </summary>
        public Ge2dNurbsCurve approximateNurbsCurve(double tol)
        {
            return Ge2dNurbsCurve.Approximate(asLineSegments(tol), m_closed, tol);
        }

        /// <summary>
        /// Round-trips the outer boundary and each hole through the curve form:
        /// asBasicCompositeCurve with tol gives line and arc segments, and FromEllano turns them
        /// back into a polyline with Fillet vertices.
        /// </summary>
        public Ge2dPolyline approximateFilletCurve(double tol)
        {
            EllanoCurve curve = asEllanoCurve();
            EllanoCompositeCurve curve2 = curve.asBasicCompositeCurve(tol);
            Ge2dPolyline result = FromEllano(curve2);

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    curve = m_holes[i].asEllanoCurve();
                    curve2 = curve.asBasicCompositeCurve(tol);
                    result.addHole(FromEllano(curve2));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns this for straight outlines. Otherwise it builds a new polyline of only straight
        /// segments from the Tolerance2.Tol flattening, with holes converted the same way and no
        /// flags or weights.
        /// </summary>
        public Ge2dPolyline asPolylineSegments()
        {
            Ge2dPoint[] pts = null;

            if (isLineSegments())
            {
                return this;
            }

            double tol = Tolerance2.Tol;
            pts = asLineSegments(tol);

            int pointCount = pts.Length;

            // Curved closed outlines flatten with the closing point repeated, so that point is
            // dropped to keep closure in the flag alone.
            if (m_closed && pts[0].Equals(ref pts[pointCount - 1], 1e-06))
            {
                Array.Resize(ref pts, pointCount - 1);
            }

            Ge2dPolyline result = new Ge2dPolyline(pts, m_closed);

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    result.addHole(m_holes[i].asPolylineSegments());
                }
            }

            return result;
        }

        /// <summary>
        /// Converts to the curve form. Outlines with no Fillet or Bezier vertices become a single
        /// Ellano2dPolyline. Others become a composite where straight runs, arcs through Fillet
        /// vertices and rational Bezier pieces follow one another. Example: closed A,B(Fillet),C,D
        /// gives the arc A-B-C, then the polyline C-D-A. Holes are not included.
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            Ge2dPoint[] m_points = this.m_points;
            if (m_points == null)
            {
                return null;
            }

            int pointCount = m_points.Length;

            List<EllanoPoint> points;
            List<EllanoTrimmedCurve> segments;

            int i;



            // No arcs or Bezier runs, so the vertices become one polyline with the same closed
            // state.
            if (!isCompositeCurve())
            {
                List<EllanoPoint> pts = new List<EllanoPoint>(pointCount);
                for (int i2 = 0; i2 < pointCount; i2++)
                {
                    pts.Add((EllanoPoint)m_points[i2]);
                }

                return new Ellano2dPolyline(pts, m_closed);
            }


            // points collects the current straight run, and segments collects finished pieces in
            // order.
            points = new List<EllanoPoint>(pointCount);
            segments = new List<EllanoTrimmedCurve>();


            for (i = 0; i < pointCount; i++)
            {
                switch (m_flags[i])
                {
                    case VertexType.Fillet:
                        {
                            int prev, next;

                            // A Fillet between two Normal vertices is an arc; otherwise it is
                            // treated as an ordinary corner in the current run.
                            bool hasPrevNext = _getBezierRangeAt(i, out prev, out next);

                            if (hasPrevNext)
                            {
                                // The run so far ends at the arc's start vertex, which it already
                                // holds; a run of only that one vertex is dropped instead of being
                                // emitted as a zero-length piece.
                                if (points.Count > 1)
                                {
                                    __from(segments, points);
                                }

                                __from(segments, (Ellano2dPoint)this.m_points[prev], (Ellano2dPoint)this.m_points[i], (Ellano2dPoint)this.m_points[next]);

                                // The run restarts empty, and the vertex after the arc starts it
                                // on the next iteration.
                                points = new List<EllanoPoint>(pointCount);
                            }
                            else
                            {
                                points.Add((EllanoPoint)this.m_points[i]);
                            }


                            break;
                        }
                    case VertexType.Bezier:
                        {
                            int prev, cur2, cur3;

                            // Same run codes as _explode: 0 means an ordinary point, 2 a quadratic
                            // and 3 a cubic.
                            int bezierCenter = _checkBezierRange(i, out prev, out cur2, out cur3);

                            if (bezierCenter == 0)
                            {
                                points.Add((EllanoPoint)this.m_points[i]);
                            }
                            else
                            {
                                if (points.Count > 1)
                                {
                                    __from(segments, points);
                                }

                                points = new List<EllanoPoint>(bezierCenter + 1);
                                double[] weightArray = null;

                                // The Bezier takes its start from prev, which is also the last
                                // vertex of the flushed run, so the pieces connect.
                                points.Add((EllanoPoint)this.m_points[prev]);
                                points.Add((EllanoPoint)this.m_points[i]);
                                points.Add((EllanoPoint)this.m_points[cur2]);

                                double[] weights = m_weights;
                                if (weights != null)
                                {
                                    weightArray = new double[bezierCenter + 1];
                                    weightArray[0] = weights[prev];
                                    weightArray[1] = m_weights[i];
                                    weightArray[2] = m_weights[cur2];
                                }
                                if (bezierCenter == 3)
                                {
                                    points.Add((EllanoPoint)this.m_points[cur3]);
                                    weights = m_weights;
                                    if (weights != null)
                                    {
                                        weightArray[3] = weights[cur3];
                                    }
                                    // A cubic also consumes its second control vertex, so it is
                                    // skipped; the end vertex starts the next run.
                                    i++;
                                }
                                __from(segments, points, weightArray);

                                points = new List<EllanoPoint>(pointCount);
                            }

                            break;
                        }
                    default:
                        {
                            points.Add((EllanoPoint)this.m_points[i]);
                            break;
                        }
                }
            }


            int first = 0;
            int last = pointCount - 1;
            // The closing straight piece is needed only when both vertex 0 and the last vertex are
            // plain. Otherwise a wrap-around arc or Bezier, found through prevPointIndex and
            // nextPointIndex, already covers the closing gap.
            if (m_closed)
            {
                VertexType[] flags = m_flags;

                if (flags[first] != VertexType.Bezier && flags[first] != VertexType.Fillet)
                {
                    VertexType flag = flags[last];

                    if (flag != VertexType.Bezier && flag != VertexType.Fillet)
                    {
                        // An empty run means the last vertex ended a curved piece, so it is
                        // re-added as the start of the closing line.
                        if (points.Count == 0)
                        {
                            points.Add((EllanoPoint)this.m_points[last]);
                        }

                        m_points = this.m_points;

                        // A last vertex equal to the first within 1e-06 needs no closing point.
                        if (!m_points[first].Equals(ref m_points[last], 1e-06))
                        {
                            points.Add((EllanoPoint)this.m_points[first]);
                        }
                    }
                }
            }

            if (points.Count > 1)
            {
                __from(segments, points);
            }

            // The closed flag is passed on to the composite.
            return new Ellano2dCompositeCurve(segments, m_closed);
        }



        /// <summary>
        /// Writes version 0, then the point count and points, the flag count and one byte per flag,
        /// the weight count and doubles, the closed flag, and the hole count with each hole in this
        /// same layout. A count of 0 stands for a null array.
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            // readFrom reads this version number before the fields.
            StObject.WriteVersionNumber(writer, 0);

            Ge2dPoint[] points = m_points;

            if (points == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                int length = points.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int i = 0; i < length; i++)
                {
                    m_points[i].writeTo(writer);
                }
            }

            VertexType[] flags = m_flags;

            if (flags == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                int length = flags.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int i = 0; i < length; i++)
                {
                    // Each flag is stored as one byte, so VertexType values must fit in a byte.
                    writer.Write((byte)m_flags[i]);
                }
            }

            double[] weights = m_weights;

            if (weights == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                int length = weights.Length;
                StObject.Write7BitEncodedInt(writer, length);
                for (int i = 0; i < length; i++)
                {
                    writer.Write(m_weights[i]);
                }
            }
            // Closed is written after the weights, in the position where readFrom expects it.
            writer.Write(m_closed);

            List<Ge2dPolyline> holes = m_holes;

            if (holes == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                int count = holes.Count;
                StObject.Write7BitEncodedInt(writer, count);
                for (int i = 0; i < count; i++)
                {
                    m_holes[i].writeTo(writer);
                }
            }
        }

        /// <summary>
        /// Reads the writeTo layout into this object. Zero counts skip an array without resetting
        /// it, so it should be called on a fresh instance such as one from the default constructor.
        /// </summary>
        public override void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);

            int length = StObject.Read7BitEncodedInt(reader);

            // Elements are read in place into the new array, which is valid because Ge2dPoint is a
            // value type.
            if (length > 0)
            {
                m_points = new Ge2dPoint[length];

                for (int i = 0; i < length; i++)
                {
                    m_points[i].readFrom(reader);
                }
            }

            int flags_length = StObject.Read7BitEncodedInt(reader);

            if (flags_length > 0)
            {
                m_flags = new VertexType[flags_length];
                for (int i = 0; i < flags_length; i++)
                {
                    m_flags[i] = (VertexType)reader.ReadByte();
                }
            }

            int weights_length = StObject.Read7BitEncodedInt(reader);

            if (weights_length > 0)
            {
                m_weights = new double[weights_length];
                for (int i = 0; i < weights_length; i++)
                {
                    m_weights[i] = reader.ReadDouble();
                }
            }

            m_closed = reader.ReadBoolean();

            int holes_length = StObject.Read7BitEncodedInt(reader);

            if (holes_length > 0)
            {
                m_holes = new List<Ge2dPolyline>(holes_length);

                // Each hole is read recursively into a new Ge2dPolyline, in the order written.
                for (int i = holes_length; i != 0; i--)
                {
                    Ge2dPolyline hole = new Ge2dPolyline();
                    hole.readFrom(reader);
                    m_holes.Add(hole);
                }
            }
        }

        /// <summary>
        /// Same field order as writeTo but without a version number. The body is built in a memory
        /// buffer and passed to StObject.WriteToBlock, and readFromSpeed reads back a length
        /// followed by that many bytes. Holes write their own nested blocks inside this one.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            // Holes call writeToSpeed on memWriter, so each hole's block is nested inside this
            // buffer.
            MemoryStream memory = new MemoryStream(96);
            using (BinaryWriter memWriter = new BinaryWriter(memory, StSystem.Encoding))
            {
                Ge2dPoint[] points = m_points;

                if (points == null)
                {
                    StObject.Write7BitEncodedInt(memWriter, 0);
                }
                else
                {
                    int length = points.Length;
                    StObject.Write7BitEncodedInt(memWriter, length);
                    for (int i = 0; i < length; i++)
                    {
                        m_points[i].writeToSpeed(memWriter);
                    }
                }

                VertexType[] flags = m_flags;

                if (flags == null)
                {
                    StObject.Write7BitEncodedInt(memWriter, 0);
                }
                else
                {
                    int length = flags.Length;
                    StObject.Write7BitEncodedInt(memWriter, length);
                    for (int i = 0; i < length; i++)
                    {
                        memWriter.Write((byte)m_flags[i]);
                    }
                }

                double[] weights = m_weights;

                if (weights == null)
                {
                    StObject.Write7BitEncodedInt(memWriter, 0);
                }
                else
                {
                    int length = weights.Length;
                    StObject.Write7BitEncodedInt(memWriter, length);
                    for (int i = 0; i < length; i++)
                    {
                        memWriter.Write(weights[i]);
                    }
                }

                memWriter.Write(m_closed);

                List<Ge2dPolyline> holes = m_holes;

                if (holes == null)
                {
                    StObject.Write7BitEncodedInt(memWriter, 0);
                }
                else
                {
                    int count = holes.Count;
                    StObject.Write7BitEncodedInt(memWriter, count);
                    for (int i = 0; i < count; i++)
                    {
                        m_holes[i].writeToSpeed(memWriter);
                    }
                }

                // The block is written to the outer writer before memWriter, and with it the
                // memory stream, is disposed.
                StObject.WriteToBlock(memWriter, writer);
            }
        }

        /// <summary>
        /// Reads the writeToSpeed layout from a length-prefixed block. The outer reader advances
        /// past the whole block before parsing, so a short or damaged body cannot shift later data.
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            int blockLength = StObject.Read7BitEncodedInt(reader);
            // Exactly blockLength bytes are taken from the outer stream, so parsing only ever sees
            // this polyline's block.
            using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(blockLength)))
            {
                using (BinaryReader memReader = new BinaryReader(memoryStream, StSystem.Encoding))
                {
                    // Reaching the end of the block early leaves the fields read so far and keeps
                    // the rest at their previous values; the exception is swallowed because the
                    // outer stream is already positioned correctly.
                    try
                    {
                        int length = StObject.Read7BitEncodedInt(memReader);
                        if (length > 0)
                        {
                            m_points = new Ge2dPoint[length];
                            for (int i = 0; i < length; i++)
                            {
                                m_points[i].readFromSpeed(memReader, model);
                            }
                        }
                        length = StObject.Read7BitEncodedInt(memReader);
                        if (length > 0)
                        {
                            m_flags = new VertexType[length];
                            for (int i = 0; i < length; i++)
                            {
                                m_flags[i] = (VertexType)memReader.ReadByte();
                            }
                        }
                        length = StObject.Read7BitEncodedInt(memReader);
                        if (length > 0)
                        {
                            m_weights = new double[length];
                            for (int i = 0; i < length; i++)
                            {
                                m_weights[i] = memReader.ReadDouble();
                            }
                        }
                        m_closed = memReader.ReadBoolean();
                        length = StObject.Read7BitEncodedInt(memReader);
                        if (length > 0)
                        {
                            m_holes = new List<Ge2dPolyline>(length);
                            for (int i = 0; i < length; i++)
                            {
                                Ge2dPolyline hole = new Ge2dPolyline();
                                hole.readFromSpeed(memReader, model);
                                m_holes.Add(hole);
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }





        /// <summary>
        /// 指定位置からbezierを分割して付加点を設ける
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="tol"></param>
        /// <returns></returns>
        private int _addPointBezier(GbGraphicsWork buffer, int index, double tol)
        {
            // Subdivides the Bezier run whose first control vertex is index into buffer and
            // returns the run code (0, 2 or 3) so expand can skip a cubic's second control vertex.
            // Missing weights default to 1.0. For code 0 the vertex is added as a Normal corner.
            int prev, next, next2;

            int j = _checkBezierRange(index, out prev, out next, out next2);

            if (j != 0)
            {
                Ge2dPoint[] g2ds = new Ge2dPoint[4];
                double[] ws = new double[4];

                g2ds[0] = m_points[prev];
                g2ds[1] = m_points[index];
                g2ds[2] = m_points[next];

                double[] weights = m_weights;
                if (weights == null)
                {
                    ws[0] = 1.0;
                    ws[1] = 1.0;
                    ws[2] = 1.0;
                }
                else
                {
                    ws[0] = weights[prev];
                    ws[1] = m_weights[index];
                    ws[2] = m_weights[next];
                }

                if (j == 3)
                {
                    g2ds[3] = m_points[next2];

                    weights = m_weights;
                    if (weights == null)
                    {
                        ws[3] = 1.0;
                    }
                    else
                    {
                        ws[3] = weights[next2];
                    }
                }

                // The BezierStart vertex is added only if the buffer does not already end at that
                // point within 1e-06, as it does after the preceding corner is drawn.
                if (buffer.count == 0 || !g2ds[0].Equals(ref buffer.vertices[buffer.count - 1], 1E-06))
                {
                    buffer.addPoint(ref g2ds[0], VertexType.BezierStart);
                }

                // j+1 is the number of control points: three for a quadratic, four for a cubic.
                Ge2dBezierCurve.SubdivideBezier(j + 1, g2ds, ws, buffer, tol, GeGeometry.BEZIER_DIV);
            }
            else
            {
                // A vertex flagged Bezier outside a valid run is drawn as a plain corner.
                using (new Lock(StObject.GlobalLocker))
                {
                    using (new Lock(StObject.GlobalLocker2))
                    {
                        buffer.addPoint(ref m_points[index], VertexType.Normal);
                    }
                }
            }

            // expand skips one extra vertex only when this is 3.
            return j;
        }

        /// <summary>
        /// True when the vertex at index has both neighbours, wrapping on closed polylines, and
        /// both are Normal, so it can be the middle of a three-point arc. Ends of an open polyline
        /// return false, and m_flags must be non-null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool _getBezierRangeAt(int index, out int prev, out int next)
        {
            prev = prevPointIndex(index);
            int nextIndex = nextPointIndex(index);
            next = nextIndex;
            if (prev >= 0 && nextIndex >= 0)
            {
                VertexType[] flags = m_flags;
                if (flags[prev] == VertexType.Normal && flags[nextIndex] == VertexType.Normal)
                {
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// 指定位置からbezierを探す。
        /// </summary>
        /// <param name="index"></param>
        /// <param name="prev"></param>
        /// <param name="next"></param>
        /// <param name="next2"></param>
        /// <returns></returns>
        private int _checkBezierRange(int index, out int prev, out int next, out int next2)
        {
            // Classifies a Bezier run starting at index: 2 when both neighbours are Normal (a
            // quadratic), 3 when the next vertex is a Bezier followed by a Normal one (a cubic
            // with index as first control), and 0 otherwise. Example: N,B,B,N gives 3 at index 1
            // and 0 at index 2, because a second control is never a run start.
            next2 = -1;
            prev = prevPointIndex(index);
            int nextIndex = nextPointIndex(index);
            next = nextIndex;
            if (prev >= 0 && nextIndex >= 0)
            {
                VertexType[] flags = m_flags;
                // Neighbour indices wrap on closed polylines, so a run may span the end of the
                // arrays.
                if (flags[prev] == VertexType.Normal && flags[nextIndex] == VertexType.Normal)
                {
                    return 2;
                }
                int nextIndex2 = nextPointIndex(nextIndex);
                next2 = nextIndex2;
                if (nextIndex2 < 0)
                {
                    return 0;
                }
                flags = m_flags;
                // The cubic needs a Normal start, a second Bezier control and a Normal end;
                // anything longer or mixed is not a run.
                if (flags[prev] == VertexType.Normal && flags[next] == VertexType.Bezier && flags[nextIndex2] == VertexType.Normal)
                {
                    return 3;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// endpointのずれを直す
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool _removeExtraFillets()
        {
            // Rotates a closed polyline so vertex 0 is not a Fillet or Bezier vertex, keeping
            // flags and weights aligned; the shape is unchanged because the loop wraps. Example:
            // kinds F,N,N,N start from old index 1, giving N,N,N,F. It returns false when vertex 0
            // is already plain or every vertex is curved.
            int src;
            double[] newWeights;
            VertexType[] newFlags;
            Ge2dPoint[] newPoints;
            double[] weights;
            VertexType[] flags;

            Ge2dPoint[] m_points = this.m_points;
            if (m_points == null)
                return false;

            int pointCount = m_points.Length;

            // Nothing to do when vertex 0 is already a plain corner.
            if (!_isBezierPoint(0))
                return false;


            int i;
            // i becomes the first plain vertex and the new start.
            for (i = 0; i < pointCount; i++)
            {
                if (!_isBezierPoint(i))
                    break;
            }


            if (i == pointCount)
                return false;

            // New arrays receive old indices i..n-1 followed by 0..i-1.
            newPoints = new Ge2dPoint[pointCount];

            newFlags = null;
            newWeights = null;
            if (m_flags != null)
            {
                newFlags = new VertexType[pointCount];
            }
            if (m_weights != null)
            {
                newWeights = new double[pointCount];
            }

            int dst = 0;
            if (i < pointCount)
            {

                src = i;
                do
                {
                    m_points = this.m_points;

                    newPoints[dst] = m_points[src];

                    flags = m_flags;
                    if (flags != null)
                    {
                        newFlags[dst] = flags[src];
                    }

                    weights = m_weights;
                    if (weights != null)
                    {
                        newWeights[dst] = weights[src];
                    }
                    dst = dst + 1;
                    src = src + 1;
                }
                while (src < pointCount);
            }

            // The wrapped-around vertices 0..i-1 follow after the tail.
            src = 0;
            if (0 < i)
            {
                do
                {
                    m_points = this.m_points;

                    newPoints[dst] = m_points[src];

                    flags = m_flags;
                    if (flags != null)
                    {
                        newFlags[dst] = flags[src];
                    }
                    weights = m_weights;
                    if (weights != null)
                    {
                        newWeights[dst] = weights[src];
                    }
                    src = src + 1;
                    dst = dst + 1;
                }
                while (src < i);
            }

            this.m_points = newPoints;
            m_flags = newFlags;
            m_weights = newWeights;

            return true;
        }

        /// <summary>
        /// そこを起点にbezierになっていれば問題を解決する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool _getBezierRangeAt(int index)
        {
            // Checks the Fillet at index during normalize. It demotes the Fillet when it has no
            // Normal neighbours or a zero chord, and deletes it when it lies on its chord. When
            // the next arc is on the same circle, the two arcs merge into one. Returns true only
            // when vertices were deleted, which tells normalize to retry the same position.
            int prev;
            int next;
            int next2;

            // Without two Normal neighbours no arc can be formed, so the vertex becomes an
            // ordinary corner.
            if (!_getBezierRangeAt(index, out prev, out next))
            {
                m_flags[index] = VertexType.Normal;
                return false;
            }

            Ge2dPoint[] points = m_points;
            Ge2dLine line = new Ge2dLine(ref points[prev], ref points[next]);
            // Neighbours closer than 1e-06 give no usable chord, so the vertex is demoted as well.
            if (line.length() < 1e-06)
            {
                m_flags[index] = VertexType.Normal;
                return false;
            }

            // A Fillet on the straight chord describes no curve and is removed.
            if (line.lineSegmentContains(ref m_points[index]))
            {
                delPoint(index);
                return true;
            }

            // When the vertex after next is another Fillet, two consecutive arcs share the vertex
            // next and may be one arc.
            int nextIndex = nextPointIndex(next);
            if (nextIndex >= 0 && m_flags[nextIndex] == VertexType.Fillet)
            {
                // A merge deletes two vertices, so more than four are required. The call puts the
                // vertex before nextIndex, which is the shared vertex, into next and the vertex
                // after it into next2.
                if (m_points.Length <= 4 || !_getBezierRangeAt(nextIndex, out next, out next2))
                    return false;

                points = m_points;
                // The merged arc must not start and end at the same point, so prev and next2 must
                // be more than Tolerance2.Tol apart.
                if (!(points[prev].distance(ref points[next2]) > Tolerance2.Tol))
                    return false;

                points = m_points;
                Ge2dCircle arc = Ge2dCircle.Arc(points[prev], points[index], points[next]);

                points = m_points;
                Ge2dCircle arc2 = Ge2dCircle.Arc(points[next], points[nextIndex], points[next2]);
                if (arc == null || arc2 == null)
                    return false;

                double radiusDif = arc.radius - arc2.radius;
                double absRadiusDif;
                if (radiusDif < 0.0)
                    absRadiusDif = -radiusDif;
                else
                    absRadiusDif = radiusDif;

                // Arcs merge only when their radii and centres agree within Tolerance2.Tol.
                if (!(absRadiusDif < Tolerance2.Tol) || !(arc.position.Translation.distance(ref arc2.position.Translation) < Tolerance2.Tol))
                    return false;

                // Deleting index shifts the shared vertex down to index, so the second delete
                // removes it. When the shared vertex is vertex 0, that index is deleted instead.
                // Example: P0,P1(F),P2,P3(F),P4 becomes P0,P3(F),P4.
                delPoint(index);
                if (next == 0)
                {
                    delPoint(0);
                }
                else
                {
                    delPoint(index);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the Bezier run starting at index. A quadratic whose control lies on its chord
        /// loses the control, and a cubic whose two controls both lie on the chord loses both; it
        /// returns true then. A vertex outside a valid run is demoted together with up to two
        /// following Bezier vertices, and false is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool _removeBezierAt(int index)
        {
            int prev, next, next2;

            int kind = _checkBezierRange(index, out prev, out next, out next2);
            VertexType[] flags = m_flags;

            // A Bezier before index means index is a second control, which is handled from the
            // run's first control instead.
            if (flags[prev] == VertexType.Bezier)
                return false;

            if (kind != 0)
            {
                if (kind == 2)
                {
                    Ge2dPoint[] points = m_points;
                    if (!new Ge2dLine(ref points[prev], ref points[next]).lineSegmentContains(ref m_points[index]))
                        return false;

                    delPoint(index);
                    return true;
                }

                // The cubic chord runs from prev to the end vertex next2, and both controls must
                // lie on it.
                Ge2dPoint[] points2 = m_points;

                Ge2dLine line = new Ge2dLine(ref points2[prev], ref points2[next2]);

                if (!line.lineSegmentContains(ref m_points[index]) || !line.lineSegmentContains(ref m_points[next]))
                    return false;

                // The first delete shifts the second control into index, so deleting index twice
                // removes both controls.
                delPoint(index);
                delPoint(index);
                return true;
            }

            // Not a valid run: this vertex and any Bezier flags on the next two are set to Normal,
            // so no partial run is left.
            flags[index] = VertexType.Normal;
            next = nextPointIndex(index);
            next2 = nextPointIndex(next);
            if (next >= 0)
            {
                flags = m_flags;
                if (flags[next] == VertexType.Bezier)
                    flags[next] = VertexType.Normal;
            }
            if (next2 >= 0)
            {
                flags = m_flags;
                if (flags[next2] == VertexType.Bezier)
                    flags[next2] = VertexType.Normal;
            }

            return false;
        }

        /// <summary>
        /// True for any curved vertex kind, Fillet or Bezier. It returns false when there are no
        /// flags or index is past the flags array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool _isBezierPoint(int index)
        {
            VertexType[] flags = m_flags;

            if (flags == null)
                return false;

            if (index < flags.Length)
            {
                VertexType flag = flags[index];

                if (flag == VertexType.Fillet || flag == VertexType.Bezier)
                {
                    return true;
                }
            }

            return false;
        }

        private void reversePoints()
        {
            // Reverses the vertices together with their flags and weights, so arcs keep their
            // middle vertex and cubic controls swap order consistently. Open polylines reverse
            // completely; closed ones keep vertex 0 and reverse the rest. Example: closed A,B,C,D
            // becomes A,D,C,B, and open becomes D,C,B,A.
            Ge2dPoint[] m_points = this.m_points;

            if (m_points != null)
            {
                int pointCount = m_points.Length;
                var p = new Ge2dPoint[pointCount];

                VertexType[] m_flags = null;
                double[] m_weights = null;

                if (this.m_flags != null)
                    m_flags = new VertexType[pointCount];

                if (this.m_weights != null)
                    m_weights = new double[pointCount];

                int index = 0;
                int index2 = pointCount - 1, index3 = 0;

                // Keeping vertex 0 preserves a closed polyline's start point and matches the skin
                // slice reversedSkins leaves in place.
                if (closed)
                {
                    p[0] = this.m_points[0];

                    if (m_flags != null)
                        m_flags[0] = this.m_flags[0];

                    if (m_weights != null)
                        m_weights[0] = this.m_weights[0];

                    index = 1;
                    index3 = 1;
                }
                // The remaining range is copied backwards: indices n-1 down to 1 when closed, or
                // down to 0 when open.
                for (int i = index2; i >= index3; i--)
                {
                    p[index] = this.m_points[i];
                    if (m_flags != null)
                        m_flags[index] = this.m_flags[i];

                    if (m_weights != null)
                        m_weights[index] = this.m_weights[i];

                    index++;
                }

                this.m_points = p;
                this.m_flags = m_flags;
                this.m_weights = m_weights;
            }
        }

        /// <summary>
        /// Rebuilds the vertex arrays from a curve list, such as after offsetting. A first pass
        /// moves each curve's end and the next curve's start, including last-to-first when closed,
        /// so the two meet. A second pass writes the start points, arc middles as Fillet vertices,
        /// Bezier controls as Bezier vertices and the end points. Weights are cleared and holes are
        /// left alone.
        /// </summary>
        private void _set(List<Ge2dCurve> curves)
        {
            Ge2dCurve curve;
            List<VertexType> flags;
            List<Ge2dPoint> points;

            Ge2dPoint[] intersections;
            Ge2dCurve current;
            int intersectionCount;
            Ge2dCurve following;
            Ge2dBezierCurve bezier;
            bool hasFlag;
            int nextIndex;
            int i;
            Ge2dPoint endPoint, prevPoint;
            int curvesCount;
            Ge2dPoint startPoint;

            double[] params1 = null;
            double[] params2 = null;


            // curves must not be empty, because curves[0] is read in the second pass.
            curvesCount = curves.Count;

            for (i = 0; i < curvesCount; i++)
            {
                nextIndex = i + 1;
                if (i + 1 == curvesCount)
                {
                    if (!closed)
                        break;

                    nextIndex = 0;
                }

                current = curves[i];
                following = curves[nextIndex];

                params1 = null;
                params2 = null;

                // Intersecting neighbours decides the common corner, so offset lines that now
                // overlap or leave a gap are trimmed or extended to meet.
                intersections = current.intersectWith(following, out params1, out params2);
                // With no intersection, a degenerate current curve takes the next curve's start as
                // its end. Otherwise the next curve is pulled back to start at the current end.
                if (intersections == null)
                {
                    prevPoint = current.endPoint;
                    startPoint = current.startPoint;

                    if (startPoint.distance(ref prevPoint) < 1E-06)
                    {
                        startPoint = following.startPoint;
                        current.endPoint = startPoint;
                    }
                    else
                    {
                        prevPoint = current.endPoint;
                        following.startPoint = prevPoint;
                    }
                }
                else
                {
                    intersectionCount = intersections.Length;
                    // One intersection becomes the shared corner.
                    if (intersectionCount == 1)
                    {
                        current.endPoint = intersections[0];
                        following.startPoint = intersections[0];
                    }
                    else if (intersectionCount == 2)
                    {
                        // With two intersections, as with an arc, the one closer to the current
                        // end is used, so the corner moves as little as possible.
                        prevPoint = current.endPoint;
                        int nearest = 0;
                        if (prevPoint.distance(ref intersections[0]) > prevPoint.distance(ref intersections[1]))
                        {
                            nearest = 1;
                        }
                        current.endPoint = intersections[nearest];
                        following.startPoint = intersections[nearest];
                    }
                }
            }

            // Builds the output lists from the reconnected curves.
            points = new List<Ge2dPoint>(curvesCount);
            flags = new List<VertexType>(curvesCount);

            hasFlag = false;
            curve = curves[0];
            startPoint = curve.startPoint;
            points.Add(startPoint);
            flags.Add(VertexType.Normal);
            var index = 0;
            if (0 < curvesCount)
            {
                int curvesCount2 = curvesCount - 1;
                do
                {
                    curve = curves[index];
                    // Each arc adds its middle point flagged Fillet, so _explode can rebuild the
                    // arc through start, middle and end.
                    if (curve.isCircle())
                    {
                        hasFlag = true;
                        Ge2dPoint middlePoint = curve.middlePoint;
                        points.Add(middlePoint);
                        flags.Add(VertexType.Fillet);
                    }
                    else if (curve.isBezierCurve())
                    {
                        hasFlag = true;
                        bezier = (Ge2dBezierCurve)curve;
                        // Fewer than four control points means a quadratic with one inner control;
                        // otherwise the two inner controls are added. Weights are not carried
                        // over.
                        if (bezier.ControlPointCount < 4)
                        {
                            points.Add(bezier.controlPoints[1]);
                            flags.Add(VertexType.Bezier);
                        }
                        else
                        {
                            points.Add(bezier.controlPoints[1]);
                            flags.Add(VertexType.Bezier);
                            points.Add(bezier.controlPoints[2]);
                            flags.Add(VertexType.Bezier);
                        }
                    }
                    // Each curve's end point is added, except the last curve's end on a closed
                    // polyline, because that end is vertex 0.
                    if (index < curvesCount2)
                    {
                        endPoint = curve.endPoint;
                        points.Add(endPoint);
                        flags.Add(VertexType.Normal);
                    }
                    else if (!closed)
                    {
                        endPoint = curve.endPoint;
                        points.Add(endPoint);
                        flags.Add(VertexType.Normal);
                    }
                    index++;
                } while (index < curvesCount);
            }

            this.m_points = points.ToArray();
            // Flags are kept only if some arc or Bezier was emitted; otherwise null keeps the "all
            // Normal" form.
            if (hasFlag)
            {
                this.m_flags = flags.ToArray();
            }
            else
            {
                this.m_flags = null;
            }
            // Weights are always cleared, so any rebuilt Bezier is unweighted.
            this.m_weights = null;
        }





        /// <summary>
        /// Appends every segment's vertices in order, then drops a final vertex equal to the first
        /// when the composite is closed.
        /// </summary>
        private static void _from(EllanoCompositeCurve curve, List<Vertex2> points)
        {
            List<EllanoTrimmedCurve> segments = curve.segments;

            for (int i = 0; i < segments.Count; i++)
            {
                _from(segments[i], points);
            }

            // points must not be empty for a closed composite, since points[0] is read.
            if (curve.closed && Vertex2.IsEquivalent(points[0], points[points.Count - 1]))
            {
                points.RemoveAt(points.Count - 1);
            }
        }

        /// <summary>
        /// Appends the vertices for the trimmed section of the underlying curve, dispatching on
        /// that curve's kind. Lines add end points, polylines add the vertices in range, and
        /// circles add start, Fillet middle and end. Bezier kinds are truncated to the section;
        /// ellipses and other kinds become rational Bezier pieces.
        /// </summary>
        private static void _from(EllanoTrimmedCurve curve, List<Vertex2> points)
        {
            EllanoCurve curve2;
            var paramSection = curve.trimmingSection;

            double increase = paramSection.increase;

            // A section shorter than EllanoSystem.ParameterTolerance adds nothing.
            if ((increase < 0 ? -increase : increase) < EllanoSystem.ParameterTolerance)
                return;

            curve2 = curve.curve;

            if (curve2.isLine())
            {
                _from((EllanoLine)curve2, paramSection, points);
            }
            else if (curve2.isPolyline())
            {
                _from((EllanoPolyline)curve2, paramSection, points);
            }
            else if (curve2.isCircle())
            {
                _from((EllanoCircle)curve2, paramSection, points);
            }
            else if (curve2.isEllipse())
            {
                List<EllanoRationalBezierCurve> rationalBezierCurve = curve.asEllanoRationalBezier(paramSection);
                for (int i = 0; i < rationalBezierCurve.Count; i++)
                {
                    _from(rationalBezierCurve[i], points);
                }
            }
            else if (curve2.isBezierCurve())
            {
                // The Bezier is cut to the section before its control points are used.
                EllanoCurve truncateBezier = curve2.truncateBy(paramSection);

                Debug.Assert(truncateBezier != null);

                if (truncateBezier != null)
                {
                    _from((EllanoBezierCurve)truncateBezier, points);
                }
            }
            else if (curve2.isRationalBezierCurve())
            {
                EllanoCurve truncateBezier = curve2.truncateBy(paramSection);

                Debug.Assert(truncateBezier != null);

                if (truncateBezier != null)
                {
                    _from((EllanoRationalBezierCurve)truncateBezier, points);
                }
            }
            else if (curve2.isCompositeCurve())
            {
                // When the section matches the composite's own range within tolerance, the
                // composite is used as is, without truncation.
                EllanoParameterSection parameterSection = curve2.parameterSection();

                double increase2 = paramSection.start - parameterSection.start;



                double num;
                if (increase2 < 0.0)
                    num = -increase2;
                else
                    num = increase2;

                // Both the start and the increase must match for the section to count as the full
                // range.
                if (num < EllanoSystem.ParameterTolerance)
                {
                    double increase3 = paramSection.increase - parameterSection.increase;

                    double num3;

                    if (increase3 < 0.0)
                        num3 = -increase3;
                    else
                        num3 = increase3;

                    if (num3 < EllanoSystem.ParameterTolerance)
                    {
                        _from((EllanoCompositeCurve)curve2, points);
                        return;
                    }

                }

                // Otherwise the composite is cut to the section and then converted segment by
                // segment.
                EllanoCurve truncated = curve2.truncateBy(paramSection);

                Debug.Assert(truncated != null);

                if (truncated != null)
                {
                    _from((EllanoCompositeCurve)truncated, points);
                }
            }
            else
            {
                // Any remaining kind is converted to rational Bezier pieces over the section.
                List<EllanoRationalBezierCurve> rationalBezierCurve = curve2.asEllanoRationalBezier(paramSection);

                for (int i = 0; i < rationalBezierCurve.Count; i++)
                {
                    _from(rationalBezierCurve[i], points);
                }
            }
        }
        /// <summary>
        /// Each control point is passed to Module1.AddBezierVertex together with its index and
        /// curve.uicp.
        /// </summary>
        private static void _from(EllanoBezierCurve curve, List<Vertex2> points)
        {
            List<EllanoPoint> controlPoints = curve.controlPoints;

            for (int i = 0; i < controlPoints.Count; i++)
            {
                Module1.AddBezierVertex(curve.uicp, points, i, new Vertex2(controlPoints[i]));
            }
        }
        /// <summary>
        /// Same as the plain Bezier overload but with each control point's weight.
        /// </summary>
        private static void _from(EllanoRationalBezierCurve curve, List<Vertex2> points)
        {
            List<EllanoPoint> controlPoints = curve.controlPoints;
            double[] weights = curve.weights;
            for (int i = 0; i < controlPoints.Count; i++)
            {
                Module1.AddBezierVertex(curve.uicp, points, i, new Vertex2(controlPoints[i], weights[i]));
            }
        }
        /// <summary>
        /// Adds the polyline vertices inside the parameter section, in the section's direction.
        /// Whole parameters are vertices, and ends that fall between vertices are added through
        /// coordinatesAt. Example: forward 0.5 to 3.0 on a closed polyline adds coordinatesAt(0.5),
        /// vertices 1 and 2, then coordinatesAt(3.0).
        /// </summary>
        private static void _from(EllanoPolyline polyline, EllanoParameterSection paramSection, List<Vertex2> points)
        {
            int first;
            int last;


            // increase is positive for a forward section and negative for a reversed one.
            double increase = paramSection.increase;

            if (increase > 0.0)
            {
                first = (int)Math.Ceiling(paramSection.start);
                last = (int)Math.Floor(paramSection.end);
                // On a closed polyline a whole-number end is excluded from the vertex loop, so it
                // is added at the end by coordinatesAt instead of by indexing points.
                if (polyline.closed && last == paramSection.end)
                {
                    last--;
                }
            }
            else
            {
                first = (int)Math.Floor(paramSection.start);
                last = (int)Math.Ceiling(paramSection.end);
                if (polyline.closed && last == paramSection.end)
                {
                    last++;
                }
            }

            // A start that is not a whole parameter lies inside a segment, so its interpolated
            // point comes first.
            if (paramSection.start != first)
            {
                _from(polyline.coordinatesAt(paramSection.start), points);
            }

            if (paramSection.increase > 0.0)
            {
                for (int i = first; i <= last; i++)
                {
                    _from(polyline.points[i], points);
                }
            }
            else
            {
                for (int j = first; j >= last; j--)
                {
                    _from(polyline.points[j], points);
                }
            }

            // Likewise, an end that is not a vertex index is added as an interpolated point.
            if (paramSection.end != last)
            {
                _from(polyline.coordinatesAt(paramSection.end), points);
            }

        }
        /// <summary>
        /// Adds the points at the section's start and end parameters; consecutive equivalent points
        /// are merged by _from(point).
        /// </summary>
        private static void _from(EllanoLine line, EllanoParameterSection paramSection, List<Vertex2> points)
        {
            _from(line.coordinatesAt(paramSection.start), points);
            _from(line.coordinatesAt(paramSection.end), points);
        }
        /// <summary>
        /// Adds three points for a circular arc: start, middle parameter flagged Fillet, and end,
        /// which _explode and asEllanoCurve turn back into the arc. Example: start 0.2 and end 1.0
        /// give the middle at 0.6.
        /// </summary>
        private static void _from(EllanoCircle circle, EllanoParameterSection paramSection, List<Vertex2> points)
        {
            int i;
            Vertex2 pv;

            double[] array = new double[3];
            array[0] = paramSection.start;
            // The middle parameter is half the increase past the start, so the Fillet vertex sits
            // at the arc's parameter midpoint.
            double midIndex = paramSection.increase * 0.5;
            array[1] = array[0] + midIndex;
            array[2] = paramSection.end;
            i = 0;
            do
            {
                pv = new Vertex2(circle.coordinatesAt(array[i]));
                if (i == 0)
                {
                    // Only the start point is checked against the previous vertex, so a chain of
                    // segments shares its joints.
                    if (points.Count == 0 || !Vertex2.IsEquivalent(points[points.Count - 1], pv))
                    {
                        points.Add(pv);
                    }
                }
                else if (i == 1)
                {
                    // Marking the middle as Fillet is what makes this vertex an arc rather than a
                    // corner.
                    pv.Kind = VertexType.Fillet;
                    points.Add(pv);
                }
                else
                {
                    points.Add(pv);
                }

                i = i + 1;
            }
            while (i < 3);

        }

        /// <summary>
        /// Appends the point unless it is equivalent to the last collected vertex, so joints
        /// between pieces are stored once.
        /// </summary>
        private static void _from(EllanoPoint point, List<Vertex2> points)
        {
            Vertex2 vertex = new Vertex2(point);
            if (points.Count == 0 || !Vertex2.IsEquivalent(points[points.Count - 1], vertex))
            {
                points.Add(vertex);
            }
        }


        /// <summary>
        /// Wraps a straight run as a trimmed polyline over its full range, 0 to count-1, where each
        /// vertex is a whole parameter. Example: three points give 0 to 2.
        /// </summary>
        private void __from(List<EllanoTrimmedCurve> segments, List<EllanoPoint> points)
        {
            Ellano2dPolyline polyline = new Ellano2dPolyline(points, false);

            // The cast makes the end parameter the index of the last point.
            Ellano2dTrimmedCurve trimmed = Ellano2dTrimmedCurve.StartEnd(polyline, 0.0, (points.Count - 1));

            segments.Add(trimmed);
        }

        /// <summary>
        /// Adds the arc through three points; when FromArc3p returns null, nothing is added.
        /// </summary>
        private void __from(List<EllanoTrimmedCurve> segments, Ellano2dPoint point, Ellano2dPoint point2, Ellano2dPoint point3)
        {
            Ellano2dTrimmedCurve arc = Ellano2dTrimmedCurve.FromArc3p(point, point2, point3);
            if (arc != null)
            {
                segments.Add(arc);
            }
        }

        /// <summary>
        /// Adds a rational Bezier with the given control points and weights, trimmed over its full
        /// 0 to 1 range.
        /// </summary>
        private void __from(List<EllanoTrimmedCurve> segments, List<EllanoPoint> points, double[] weights)
        {
            Ellano2dRationalBezierCurve bezier = new Ellano2dRationalBezierCurve(points, weights);
            Ellano2dTrimmedCurve trimmed = Ellano2dTrimmedCurve.StartEnd(bezier, 0.0, 1.0);
            segments.Add(trimmed);
        }

        /// <summary>
        /// Shoelace area over all vertices, including the closing edge, plus the signed area of
        /// each closed hole. It is positive for counter-clockwise order. Example:
        /// (0,0),(1,0),(1,1),(0,1) gives 1. Flags are ignored, so arcs count as chords, and
        /// m_points must be non-null.
        /// </summary>
        internal double SignedArea()
        {
            double result;

            Ge2dPoint[] m_points = this.m_points;

            int pointCount = m_points.Length;

            if (pointCount < 3)
                return 0.0;

            result = 0.0;
            List<Ge2dPolyline> holes;
            // y is measured from vertex 0's y. The shift does not change a closed sum, and it
            // keeps the products smaller for coordinates far from the origin.
            double y1 = m_points[0].y;

            int i = 0;
            for (int k = 1; i < pointCount; k = k + 1)
            {
                if (k == pointCount)
                    k = 0;

                Ge2dPoint p = m_points[i];
                Ge2dPoint p3 = m_points[k];

                // Adds (y_i + y_k)(x_i - x_k) with k the next index. In the square example only
                // the edge (1,1)-(0,1) contributes, adding 2, and halving gives 1.
                result = (p3.y - y1 + (p.y - y1)) * (p.x - p3.x) + result;

                i = i + 1;
            }

            result *= 0.5;

            // Only closed holes are added, each with its own sign from its vertex order.
            holes = m_holes;
            if (holes != null)
            {
                for (int j = 0; j < holes.Count; j++)
                {
                    if (m_holes[j].closed)
                    {
                        result = m_holes[j].SignedArea() + result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Offsets every exploded segment of the outer boundary by d, reconnects them and rebuilds
        /// the arrays with _set, then offsets each hole by the same d.
        /// </summary>
        internal void OffsetInPlace(double d)
        {
            List<Ge2dCurve> curves = new List<Ge2dCurve>(m_points.Length);
            _explode(curves);

            int curveCount = curves.Count;
            for (int i = 0; i < curveCount; i++)
            {
                curves[i] = curves[i]._offset(d);
            }

            // Offset segments no longer share end points, so _set intersects neighbours to restore
            // the corners and rewrites the vertices.
            _set(curves);

            List<Ge2dPolyline> holes = m_holes;
            if (holes != null)
            {
                for (int i = 0; i < holes.Count; i++)
                {
                    m_holes[i].OffsetInPlace(d);
                }
            }
        }
    }
}
