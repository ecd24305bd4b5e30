/*
 * Stores a 3D polyline whose vertices can carry a curve kind and a rational weight, may be closed,
 * and may own inner hole outlines. It converts that shape to and from the Ellano geometry model,
 * into graphics buffers, into exploded line, arc and Bezier pieces, and to and from binary
 * streams. Points, flags and weights sit in three parallel arrays, and setPointCount keeps them
 * the same length; a missing flag array is read as all Normal and a missing weight array as all
 * 1.0. Many operations first apply per-vertex skin matrices (applySkin, getSkinMatrix) and then
 * recurse into each hole. Hole vertices are numbered after the outer vertices, so skins and grip
 * points line up across the outer outline and its holes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dPolyline : Ge3dCurve
    {
        /// <summary>
        /// Vertex positions in order. For a closed polyline the first point is not repeated at the
        /// end; the implied closing segment runs from the last point back to point 0.
        /// </summary>
        protected Ge3dPoint[] m_points;
        /// <summary>
        /// Per-vertex kinds, parallel to m_points when present. The readers in this class treat
        /// null as every vertex Normal, and setFlagAll(Normal) turns the array back into null. A
        /// Fillet vertex is the middle point of a three-point arc; a Bezier vertex is a control
        /// point whose role ClassifyBezierNeighbours decides.
        /// </summary>
        protected VertexType[] m_flags;
        /// <summary>
        /// Per-vertex rational weights, parallel to m_points when present. Null stands for weight
        /// 1.0 everywhere, which is the value addWeights, setPointCount and AddSubdividedSegment
        /// fill in when they need explicit weights.
        /// </summary>
        protected double[] m_weights;
        /// <summary>
        /// Closure is kept here rather than by repeating point 0. The hole constructor, FromEllano,
        /// normalize and asPolylineSegments drop a last point that equals the first, so that point
        /// is not stored twice.
        /// </summary>
        protected bool m_closed;
        /// <summary>
        /// Inner boundaries of a closed outline. Transforms, bounding boxes, skins, grips,
        /// serialization and normalization all recurse into them, and addHole gives each the
        /// owner's obj.
        /// </summary>
        protected List<Ge3dPolyline> m_holes;
        /// <summary>
        /// Typed form of the inherited Clone, for callers that need a Ge3dPolyline back rather than
        /// the base type.
        /// </summary>
        public Ge3dPolyline CopyCurve()
        {
            return ((Ge3dPolyline) this.Clone());
        }

        /// <summary>
        /// A shallow memberwise copy. The copy shares the points, flags and weights arrays and the
        /// hole list with this polyline, so editing an element through either one changes both.
        /// postCopy is what swaps those references for private copies.
        /// </summary>
        public Ge3dPolyline clone()
        {
            return ((Ge3dPolyline) base.MemberwiseClone());
        }

        /// <summary>
        /// Builds a closed outline with holes. Apart from a trimmed duplicate closing point, the
        /// caller's array and hole list are kept by reference, not copied.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, List<Ge3dPolyline> holes)
        {
            int index = points.Length - 1;
            // A last point within 1E-06 of the first is dropped because closure is stored in
            // m_closed: [A,B,C,A] becomes [A,B,C]. Array.Resize allocates a new array, so the
            // caller's array still holds four entries.
            if (points[0].Equals(ref points[index], 1E-06)) Array.Resize(ref points, index);
            this.m_points = points;
            this.m_holes = holes;
            this.m_closed = true;
        }

        /// <summary>
        /// Keeps the given arrays by reference, with no copy and no length check. Every loop that
        /// indexes flags or weights by point index assumes that non-null flags and weights are as
        /// long as points.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, VertexType[] flags, double[] weights, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;
            this.m_flags = flags;
            this.m_weights = weights;
            this.m_closed = closed;
        }

        /// <summary>
        /// Same as the four-argument form but open; the arrays are still shared with the caller.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, VertexType[] flags, double[] weights)
        {
            this.m_points = points;
            this.m_flags = flags;
            this.m_weights = weights;
            this.m_closed = false;
        }

        /// <summary>
        /// Flags without weights: m_weights stays null, so every weight reads as 1.0.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, VertexType[] flags, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;
            this.m_flags = flags;
            this.m_closed = closed;
        }

        /// <summary>
        /// Open polyline with flags only; no weights array is created.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, VertexType[] flags)
        {
            this.m_points = points;
            this.m_flags = flags;
            this.m_closed = false;
        }

        /// <summary>
        /// Plain points with no flags or weights, so every vertex is a Normal corner.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            this.m_points = points;
            this.m_closed = closed;
        }

        /// <summary>
        /// Open polyline over the caller's array, kept by reference.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint[] points)
        {
            this.m_points = points;
            this.m_closed = false;
        }

        /// <summary>
        /// Copies pt0 and the params points into a new array of points.Length + 1 entries, with pt0
        /// at index 0. Calling it with only pt0 gives a one-point open polyline.
        /// </summary>
        public Ge3dPolyline(Ge3dPoint pt0, params Ge3dPoint[] points)
        {
            int index;
            Ge3dPoint[] pointArray = new Ge3dPoint[points.Length + 1];
            this.m_points = pointArray;
            pointArray[0] = pt0;
            for (index = 1; index <= points.Length; index++) this.m_points[index] = points[index - 1];
            this.m_closed = false;
        }

        /// <summary>
        /// Lifts a 2D polyline into 3D. Points are converted one by one, flags and weights are
        /// cloned, and holes are converted recursively, so nothing is shared with the source.
        /// </summary>
        public Ge3dPolyline(Ge2dPolyline o)
        {
            // When the source has no points, every field stays at its default: an open polyline
            // with null arrays and no holes.
            if (o.points != null)
            {
                int index;
                int length = o.points.Length;
                this.m_points = new Ge3dPoint[length];
                for (index = 0; index < length; index++)
                {
                    // Each 2D point goes through the explicit Ge3dPoint conversion, so the z it
                    // gets is whatever that conversion supplies.
                    Ge3dPoint point = (Ge3dPoint) o.points[index];
                    this.m_points[index] = point;
                }
                if (o.flags != null) this.m_flags = (VertexType[]) o.flags.Clone();
                if (o.weights != null) this.m_weights = (double[]) o.weights.Clone();
                if (o.holes != null)
                {
                    this.m_holes = new List<Ge3dPolyline>(o.holes.Count);
                    // Each hole becomes a new Ge3dPolyline through this same constructor, which
                    // copies its flags, weights and nested holes too.
                    for (index = 0; index < o.holes.Count; index++) this.m_holes.Add(new Ge3dPolyline(o.holes[index]));
                }
                this.m_closed = o.closed;
            }
        }

        /// <summary>
        /// Empty polyline with every array null. readFrom and readFromSpeed create holes this way
        /// before filling them.
        /// </summary>
        public Ge3dPolyline()
        {
        }

        /// <summary>
        /// Builds a closed outline from collected Ellano vertices. Flag and weight arrays are
        /// created only when some vertex needs them, so plain polygons keep null flags and weights.
        /// </summary>
        private Ge3dPolyline(List<Vertex> linefs, List<Ge3dPolyline> holes)
        {
            this.m_closed = true;
            int num6 = linefs.Count;
            if (num6 != 0)
            {
                int num5;
                int num2;
                int num4;
                bool flag = false;
                bool flag2 = false;
                bool flag3;
                int index = 0;
                if (index < num6)
                {
                    do
                    {
                        // One pass records whether any vertex kind is not Normal and whether any
                        // weight differs from 1.0 by more than 1E-06. It breaks out as soon as
                        // both are true, since nothing more can change the outcome.
                        flag3 = (linefs[index].Kind != VertexType.Normal) ? true : flag;
                        flag = flag3;
                        double d = linefs[index].Weight - 1.0;
                        double num3 = (d < 0.0) ? -d : d;
                        if (num3 > 1E-06) flag2 = true;
                        if (flag && flag2) break;
                        index++;
                    }
                    while (index < num6);
                }
                // On this fresh object setPointCount allocates m_points of num6 entries, plus
                // flags and weights only when the scan asked for them; new weights start at 1.0.
                this.setPointCount(num6, flag, flag2);
                num4 = 0;
                if (num4 < num6)
                {
                    do
                    {
                        // Points are copied out of the Vertex list; flags and weights follow only
                        // if their arrays were created above.
                        this.m_points[num4] = linefs[num4].Point;
                        num4++;
                    }
                    while (num4 < num6);
                }
                if (flag)
                {
                    num2 = 0;
                    if (num2 < num6)
                    {
                        do
                        {
                            this.m_flags[num2] = linefs[num2].Kind;
                            num2++;
                        }
                        while (num2 < num6);
                    }
                }
                if (flag2)
                {
                    num5 = 0;
                    if (num5 < num6)
                    {
                        do
                        {
                            this.m_weights[num5] = linefs[num5].Weight;
                            num5++;
                        }
                        while (num5 < num6);
                    }
                }
                // Holes are attached only inside the non-empty branch. An empty vertex list gives
                // a closed polyline with null points and no holes.
                this.m_holes = holes;
            }
        }

        /// <summary>
        /// Same vertex-list conversion as above, but with a caller-chosen closed flag and no holes.
        /// FromEllano uses it for single curves and for each inner boundary.
        /// </summary>
        private Ge3dPolyline(List<Vertex> linefs, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            m_closed = closed;
            var num6 = linefs.Count;
            if (num6 != 0)
            {
                int num5;
                int num2;
                int num4;
                var flag = false;
                var flag2 = false;
                bool flag3;
                var index = 0;
                if (index < num6)
                {
                    do
                    {
                        flag3 = (linefs[index].Kind != VertexType.Normal) ? true : flag;
                        flag = flag3;
                        var d = linefs[index].Weight - 1.0;
                        var num3 = (d < 0.0) ? -d : d;
                        if (num3 > 1E-06) flag2 = true;
                        if (flag && flag2) break;
                        index++;
                    }
                    while (index < num6);
                }
                setPointCount(num6, flag, flag2);
                num4 = 0;
                if (num4 < num6)
                {
                    do
                    {
                        m_points[num4] = linefs[num4].Point;
                        num4++;
                    }
                    while (num4 < num6);
                }
                if (flag)
                {
                    num2 = 0;
                    if (num2 < num6)
                    {
                        do
                        {
                            m_flags[num2] = linefs[num2].Kind;
                            num2++;
                        }
                        while (num2 < num6);
                    }
                }
                if (flag2)
                {
                    num5 = 0;
                    if (num5 < num6)
                    {
                        do
                        {
                            m_weights[num5] = linefs[num5].Weight;
                            num5++;
                        }
                        while (num5 < num6);
                    }
                }
            }
        }

        /// <summary>
        /// Factory returning an empty polyline with null arrays.
        /// </summary>
        public static Ge3dPolyline New()
        {
            return new Ge3dPolyline();
        }

        /// <summary>
        /// Converts an Ellano curve, or a curve-bounded planar surface, into a polyline. Straight
        /// parts become Normal vertices, circle arcs become start/Fillet-middle/end triples
        /// (AddCircleVertices), and Bezier pieces become control-point vertices. Returns null when
        /// no vertices come out, or when a surface is not curve-bounded or its basis is not a
        /// plane.
        /// </summary>
        public static Ge3dPolyline FromEllano(EllanoGeometry entity)
        {
            var items = new List<Vertex>();
            Ellano3dPlane plane;
            Ge3dPolyline line;
            Ge3dMatrix matrix;
            // Curve branch. flag collects whether the result should be closed: it is set from a
            // closed polyline, a closed composite curve or a periodic curve.
            if (entity.isCurve())
            {
                var flag = false;
                if (((EllanoCurve)entity).isLine())
                {
                    Debug.Assert(false);
                    // A bare line contributes its two end points over its own full parameter
                    // section.
                    var item = ((EllanoCurve)entity).parameterSection();
                    AddLineVertices((EllanoLine)entity, item, items);
                }
                else if (((EllanoCurve)entity).isPolyline())
                {
                    // The polyline's own parameter section is its full range, so every vertex is
                    // taken.
                    var o = ((EllanoCurve)entity).parameterSection();
                    AddPolylineVertices((EllanoPolyline)entity, o, items);
                    flag = ((EllanoPolyline) entity).closed;
                }
                else if (((EllanoCurve)entity).isCompositeCurve())
                {
                    // Composite and trimmed curves are simplified with asSimple before their
                    // segments are walked.
                    AddCompositeVertices((EllanoCompositeCurve)((EllanoCompositeCurve)entity).asSimple(), items);
                    flag = ((EllanoCompositeCurve) entity).closed;
                }
                else if (((EllanoCurve)entity).isTrimmedCurve())
                {
                    AddTrimmedVertices((EllanoTrimmedCurve)((EllanoTrimmedCurve)entity).asSimple(), items);
                }
                else if (((EllanoCurve)entity).isBezierCurve())
                {
                    AddBezierVertices((EllanoBezierCurve)entity, items);
                }
                else if (((EllanoCurve)entity).isRationalBezierCurve())
                {
                    AddRationalBezierVertices((EllanoRationalBezierCurve)entity, items);
                }
                else
                {
                    // Any other curve type is converted into rational Bezier pieces. Periodic
                    // curves count as closed, so their repeated end point is removed below.
                    flag = flag || ((EllanoCurve)entity).isPeriodic();
                    var collection = ((EllanoCurve)entity).asEllanoRationalBezier();
                    int index = 0;
                    if (index < collection.Count)
                    {
                        do
                        {
                            AddRationalBezierVertices(collection[index], items);
                            index++;
                        } while (index < collection.Count);
                    }
                }
                if (items.Count == 0) return null;
                // For a closed result a last vertex equal to the first is removed, so closure is
                // carried only by the closed flag. For items [A,B,C,A] the polyline gets [A,B,C].
                if (flag && Vertex.IsEqualTo(items[0], items[items.Count - 1])) items.RemoveAt(items.Count - 1);
                return new Ge3dPolyline(items, flag);
            }
            // Surface branch: inner boundaries become closed holes, the outer boundary becomes the
            // closed outline, and the result is placed using the planar basis surface.
            if (((EllanoSurface)entity).isCurveBoundedSurface())
            {
                List<Ge3dPolyline> holes = null;
                if (((Ellano3dCurveBoundedSurface)entity).innerBoundaries != null)
                {
                    holes = new List<Ge3dPolyline>(((Ellano3dCurveBoundedSurface) entity).innerBoundaries.Count);
                    int index = 0;
                    if (index < ((Ellano3dCurveBoundedSurface)entity).innerBoundaries.Count)
                    {
                        do
                        {
                            // The items list is shared between boundaries: it is filled by one
                            // boundary, turned into a closed hole, then cleared so the next
                            // boundary starts empty.
                            AddCompositeVertices((EllanoCompositeCurve)((Ellano3dCurveBoundedSurface)entity).innerBoundaries[index], items);
                            holes.Add(new Ge3dPolyline(items, true));
                            items.Clear();
                            index++;
                        }
                        while (index < ((Ellano3dCurveBoundedSurface)entity).innerBoundaries.Count);
                    }
                }
                AddCompositeVertices((EllanoCompositeCurve)((Ellano3dCurveBoundedSurface)entity).outerBoundary, items);
                // The outer boundary goes through the private closed constructor, which also
                // attaches the holes gathered above.
                line = new Ge3dPolyline(items, holes);
                if (((Ellano3dCurveBoundedSurface)entity).basisSurface.isPlane())
                {
                    plane = (Ellano3dPlane)((Ellano3dCurveBoundedSurface)entity).basisSurface;
                    var point3 = new Ge3dPoint((EllanoPoint)plane.position.location);
                    var point2 = new Ge3dPoint((EllanoPoint)plane.position.axis);
                    var point = new Ge3dPoint((EllanoPoint)plane.position.refDirection);
                    // The plane frame is built from the location, the reference direction and axis
                    // × refDirection as the second in-plane direction; every boundary point, holes
                    // included, is then mapped through it.
                    var item = Ge3dPoint.CrossProduct(ref point2, ref point);
                    matrix = Ge3dMatrix.FromVector(ref point3, ref point, ref item);
                    line = (Ge3dPolyline)line.Clone();
                    // transformBy recurses into the holes, so inner boundaries are placed by the
                    // same plane frame as the outer one.
                    line.transformBy(matrix);
                    return line;
                }
                // A curve-bounded surface on a non-planar basis is not converted and falls through
                // to return null.
                Debug.Assert(false);
            }
            else
            {
                Debug.Assert(false);
            }
            return null;
        }

        /// <summary>
        /// Geometry tag reported for every instance of this class.
        /// </summary>
        public override GeometryType geometryType
        {
            get  { return GeometryType.Polyline3D; }
        }

        /// <summary>
        /// Appends one vertex. setPointCount grows the arrays and creates a flags or weights array
        /// only if this vertex is the first to need it; arrays that already exist are always
        /// written at the new index.
        /// </summary>
        public void addPoint(Ge3dPoint point, VertexType flag, double weight)
        {
            int index = 0;
            Ge3dPoint[] pointArray = this.m_points;
            double d;
            if (pointArray != null) index = pointArray.Length;
            d = weight - 1.0;
            // A weight counts as non-default when it differs from 1.0 by more than 1E-06, the same
            // test the list constructors use.
            bool flag3 = Math.Abs(d) > 1E-06;
            bool flag4 = flag != VertexType.Normal;
            setPointCount(index + 1, flag4, flag3);
            m_points[index] = point;
            var flagArray = m_flags;
            // When a flags array exists, even a Normal flag is written so the new slot holds a
            // defined value. The same holds for the weight, which replaces the 0.0 that
            // Array.Resize puts in new slots.
            if (flagArray != null) flagArray[index] = flag;
            var numArray = m_weights;
            if (numArray != null) numArray[index] = weight;
        }

        /// <summary>
        /// Appends a vertex with the given kind and weight 1.0.
        /// </summary>
        public void addPoint(Ge3dPoint point, VertexType flag)
        {
            this.addPoint(point, flag, 1.0);
        }

        /// <summary>
        /// Appends a Normal vertex with weight 1.0; this creates no flags or weights array.
        /// </summary>
        public void addPoint(Ge3dPoint point)
        {
            this.addPoint(point, VertexType.Normal, 1.0);
        }

        /// <summary>
        /// Appends a batch. The given flags and weights are copied only if some entry is
        /// non-default, so an all-Normal flags array or an all-1.0 weights array is ignored. flags
        /// and weights, when given, must be at least as long as points.
        /// </summary>
        public void addPoints(Ge3dPoint[] points, VertexType[] flags, double[] weights)
        {
            int index;
            bool flag = false;
            int num4 = 0;
            bool flag2 = false;
            double num;
            double num2;
            int length = points.Length;
            Ge3dPoint[] pointArray = this.m_points;
            if (pointArray != null) num4 = pointArray.Length;
            // The scan stops once both a non-Normal flag and a non-default weight are seen; with
            // neither array given it is skipped and both stay false.
            if ((flags != null) || (weights != null))
            {
                index = 0;
                if (index < length)
                {
                    do
                    {
                        if (flags != null)
                        {
                            var flag3 = (flags[index] != VertexType.Normal) ? true : flag;
                            flag = flag3;
                        }
                        if (weights != null)
                        {
                            num = weights[index] - 1.0;
                            num2 = (num < 0.0) ? -num : num;
                            if (num2 > 1E-06) flag2 = true;
                        }
                        if (flag && flag2) break;
                        index++;
                    }
                    while (index < length);
                }
            }
            // num4 is the old point count, so the new entries are copied starting at that offset:
            // with 3 existing points and 2 new ones the arrays grow to 5 and the new points land
            // at indices 3 and 4.
            this.setPointCount(length + num4, flag, flag2);
            points.CopyTo(this.m_points, num4);
            if (flag) flags.CopyTo(this.m_flags, num4);
            if (flag2) weights.CopyTo(this.m_weights, num4);
            else if (this.m_weights != null)
            {
                // When existing weights were resized but no new weights were given, the padded
                // slots would hold 0.0, so they are set to 1.0 here.
                for (index = num4; index < length + num4; index++) this.m_weights[index] = 1.0;
            }
        }

        public void addPoints(Ge3dPoint[] points, VertexType[] flags)
        {
            this.addPoints(points, flags, null);
        }

        public void addPoints(Ge3dPoint[] points)
        {
            this.addPoints(points, null, null);
        }

        /// <summary>
        /// Creates a flags array matching the point count if none exists. Slots start at
        /// VertexType's default value, not at an explicit Normal. m_points must not be null.
        /// </summary>
        public void addFlags()
        {
            if (this.m_flags == null)
            {
                int length = this.m_points.Length;
                this.m_flags = new VertexType[length];
            }
        }

        /// <summary>
        /// Creates a weights array filled with 1.0, so adding it does not change the curve. An
        /// existing array is left as it is.
        /// </summary>
        public void addWeights()
        {
            if (this.m_weights == null)
            {
                int index;
                int length = this.m_points.Length;
                this.m_weights = new double[length];
                index = 0;
                if (index < length)
                {
                    do
                    {
                        this.m_weights[index] = 1.0;
                        index++;
                    }
                    while (index < length);
                }
            }
        }

        /// <summary>
        /// Inserts a vertex before position index and shifts later entries up by one. Only 0 ≤
        /// index &lt; pointCount inserts; index == pointCount does nothing, so appending goes
        /// through addPoint. A null point array is also left unchanged.
        /// </summary>
        public void insPoint(int index, Ge3dPoint point, VertexType flag, double weight)
        {
            int n, j, i;
            int num5, num6;
            var pointArray = this.m_points;
            if (pointArray != null)
            {
                var length = pointArray.Length;
                if (length > index)
                {
                    // These decide whether a missing flags or weights array must be created for
                    // the new vertex, using the same Normal and 1E-06 tests as addPoint.
                    var hasFlag = flag != VertexType.Normal;
                    var hasWeight = Math.Abs(weight - 1.0) > 1E-06;

                    var pointArray2 = new Ge3dPoint[length + 1];
                    for (n = 0; n < index; n++) pointArray2[n] = m_points[n];
                    pointArray2[index] = point;
                    // Example: inserting X at index 1 of [A,B,C] gives [A,X,B,C]; entries from
                    // index onward move one place right.
                    for (j = index; j < length; j++) pointArray2[j + 1] = m_points[j];
                    m_points = pointArray2;

                    if (m_flags != null)
                    {
                        // An existing flags array is rebuilt with the same shift, so flags stay
                        // aligned with their points.
                        var flagArray3 = new VertexType[length + 1];
                        for (i = 0; i < index; i++) flagArray3[i] = m_flags[i];
                        flagArray3[index] = flag;
                        for (j = index; j < length; j++) flagArray3[j + 1] = m_flags[j];
                        m_flags = flagArray3;
                    }
                    else if (hasFlag)
                    {
                        // A flags array created here marks every old vertex Normal and only the
                        // inserted one with its own kind.
                        VertexType[] flagArray4 = new VertexType[length + 1];
                        for (j = 0; j < (length + 1); j++)
                            flagArray4[j] = VertexType.Normal;
                        flagArray4[index] = flag;
                        m_flags = flagArray4;
                    }

                    if (m_weights != null)
                    {
                        // Existing weights are shifted like the points, with the new weight at
                        // index.
                        double[] numArray3 = new double[length + 1];
                        for (num5 = 0; num5 < index; num5++)
                            numArray3[num5] = m_weights[num5];
                        numArray3[index] = weight;
                        for (num6 = index; num6 < length; num6++)
                        {
                            numArray3[num6 + 1] = m_weights[num6];
                        }
                        m_weights = numArray3;
                    }
                    else if (hasWeight)
                    {
                        // A weights array created here fills 1.0 everywhere, except the inserted
                        // vertex's weight.
                        double[] numArray4 = new double[length + 1];
                        for (j = 0; j < (length + 1); j++)
                            numArray4[j] = 1.0;
                        numArray4[index] = weight;
                        this.m_weights = numArray4;
                    }
                }
            }
        }

        public void insPoint(int index, Ge3dPoint point, VertexType flag)
        {
            insPoint(index, point, flag, 1.0);
        }

        public void insPoint(int index, Ge3dPoint point)
        {
            insPoint(index, point, VertexType.Normal, 1.0);
        }

        /// <summary>
        /// Removes the vertex at index from points and, when present, from flags and weights. An
        /// index at or beyond the count, or a null point array, leaves the polyline unchanged.
        /// </summary>
        public void delPoint(int index)
        {
            int num;
            double[] numArray;
            VertexType[] typeArray;
            Ge3dPoint[] pointArray;
            int num2;
            var pointArray2 = m_points;
            if (pointArray2 != null)
            {
                num = pointArray2.Length;
                if (index < num)
                {
                    // num2 counts the entries after index. Deleting index 2 from 5 points copies
                    // indices 0..1 as they are and moves 3..4 down to 2..3; deleting the last
                    // vertex needs no second copy.
                    num2 = (num - index) - 1;
                    pointArray = new Ge3dPoint[num - 1];
                    Array.Copy(pointArray2, 0, pointArray, 0, index);
                    if (index != (num - 1)) Array.Copy(m_points, index + 1, pointArray, index, num2);
                    m_points = pointArray;
                    var typeArray2 = m_flags;
                    if (typeArray2 != null)
                    {
                        typeArray = new VertexType[num - 1];
                        Array.Copy(typeArray2, 0, typeArray, 0, index);
                        if (index != (num - 1))
                            Array.Copy(m_flags, index + 1, typeArray, index, num2);
                        this.m_flags = typeArray;
                    }
                    numArray = m_weights;
                    if (numArray != null)
                    {
                        double[] numArray3 = new double[num - 1];
                        Array.Copy(numArray, 0, numArray3, 0, index);
                        if (index != (num - 1))
                        {
                            Array.Copy(m_weights, index + 1, numArray3, index, num2);
                        }
                        m_weights = numArray3;
                    }
                }
            }
        }

        /// <summary>
        /// Clears points, flags and weights together so they stay parallel; the closed flag and the
        /// holes are kept.
        /// </summary>
        public void delPoints()
        {
            m_points = null;
            m_flags = null;
            m_weights = null;
        }

        /// <summary>
        /// Shrinks points and any flags or weights by one entry, dropping the last vertex. merge
        /// uses it to remove the duplicated end point when the joined chain closes.
        /// </summary>
        public void delLastPoint()
        {
            int num;
            var pointArray = m_points;
            if (pointArray != null)
            {
                num = pointArray.Length - 1;
                Array.Resize<Ge3dPoint>(ref m_points, num);
                if (m_flags != null)
                    Array.Resize<VertexType>(ref m_flags, num);
                if (m_weights != null)
                {
                    Array.Resize<double>(ref m_weights, num);
                }
            }
        }

        /// <summary>
        /// Joins crv onto this polyline when one end of this is within tol of one end of crv, per
        /// coordinate. The shared joint point is stored once, and crv is reversed where needed so
        /// the chain runs continuously. Returns false and changes nothing when no ends meet. crv
        /// itself is not modified.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool merge(Ge3dPolyline crv, double tol)
        {
            int index;
            int num5;
            Ge3dPoint start = this.startPoint;
            Ge3dPoint end = this.endPoint;
            Ge3dPoint crvStart = crv.startPoint;
            Ge3dPoint crvEnd = crv.endPoint;
            // The four end tests run in order and a later match overrides an earlier one, so
            // precedence is start–start (4), start–end (3), end–end (2), end–start (1). Two
            // polylines joined at both ends by their starts take case 4.
            int num59 = 0;
            if (Math.Abs(end.x - crvStart.x) < tol && Math.Abs(end.y - crvStart.y) < tol && Math.Abs(end.z - crvStart.z) < tol)
                num59 = 1;
            if (Math.Abs(end.x - crvEnd.x) < tol && Math.Abs(end.y - crvEnd.y) < tol && Math.Abs(end.z - crvEnd.z) < tol)
                num59 = 2;
            if (Math.Abs(start.x - crvEnd.x) < tol && Math.Abs(start.y - crvEnd.y) < tol && Math.Abs(start.z - crvEnd.z) < tol)
                num59 = 3;
            if (Math.Abs(start.x - crvStart.x) < tol && Math.Abs(start.y - crvStart.y) < tol && Math.Abs(start.z - crvStart.z) < tol)
                num59 = 4;
            if (num59 == 0) return false;
            int count = this.m_points.Length;
            int num3 = crv.m_points.Length;
            bool hasFlags = crv.flags != null;
            bool hasWeights = crv.weights != null;
            // The joint is shared, so the result has count + num3 − 1 points: 4 and 3 points merge
            // into 6.
            setPointCount((num3 + count) - 1, hasFlags, hasWeights);
            if (num59 == 1)
            {
                // Case 1, end meets crv start: crv points 1.. are appended after this polyline's
                // last point, which stands for crv's point 0.
                for (index = 1; index < num3; index++)
                {
                    num5 = count - 1 + index;
                    this.m_points[num5] = crv.m_points[index];
                    if (hasFlags) this.m_flags[num5] = crv.m_flags[index];
                    if (hasWeights) this.m_weights[num5] = crv.m_weights[index];
                }
            }
            else if (num59 == 2)
            {
                // Case 2, end meets crv end: crv is walked backwards from its second-to-last
                // point, since its last point is this polyline's end.
                num5 = count;
                for (index = num3 - 2; index >= 0; index--)
                {
                    this.m_points[num5] = crv.m_points[index];
                    if (hasFlags) this.m_flags[num5] = crv.m_flags[index];
                    if (hasWeights) this.m_weights[num5] = crv.m_weights[index];
                    num5++;
                }
            }
            else
            {
                // Cases 3 and 4 put crv first, overwriting this polyline's arrays from index 0, so
                // the old points, flags and weights are copied out before that happens.
                bool ownFlags = this.m_flags != null;
                bool ownWeights = this.m_weights != null;
                Ge3dPoint[] pointArray2 = null;
                VertexType[] local2 = null;
                double[] local3 = null;
                Ge3dPoint[] pointArray3 = this.m_points;
                if (pointArray3 != null) pointArray2 = (Ge3dPoint[])pointArray3.Clone();
                if (ownFlags) local2 = (VertexType[])this.m_flags.Clone();
                if (ownWeights) local3 = (double[])this.m_weights.Clone();
                if (num59 == 3)
                {
                    // Case 3, start meets crv end: crv is copied whole to the front, then this
                    // polyline's points 1.. follow; its point 0 equals crv's last.
                    crv.m_points.CopyTo(this.m_points, 0);
                    if (hasFlags) crv.m_flags.CopyTo(this.m_flags, 0);
                    if (hasWeights) crv.m_weights.CopyTo(this.m_weights, 0);
                    for (index = 1; index < count; index++)
                    {
                        num5 = num3 - 1 + index;
                        this.m_points[num5] = pointArray2[index];
                        if (ownFlags) this.m_flags[num5] = local2[index];
                        if (ownWeights) this.m_weights[num5] = local3[index];
                    }
                }
                else
                {
                    int num7 = 0;
                    // Case 4, start meets crv start: crv is written reversed, ending at its point
                    // 0 which equals this start, then this polyline's points 1.. follow.
                    for (index = num3 - 1; index >= 0; index--)
                    {
                        this.m_points[num7] = crv.m_points[index];
                        if (hasFlags) this.m_flags[num7] = crv.m_flags[index];
                        if (hasWeights) this.m_weights[num7] = crv.m_weights[index];
                        num7++;
                    }
                    for (index = 1; index < count; index++)
                    {
                        num5 = (num3 - 1) + index;
                        this.m_points[num5] = pointArray2[index];
                        if (ownFlags) this.m_flags[num5] = local2[index];
                        if (ownWeights) this.m_weights[num5] = local3[index];
                    }
                }
            }
            Ge3dPoint point2 = startPoint;
            Ge3dPoint point = endPoint;
            // If the joined chain's two ends now coincide within tol, the last point is dropped
            // and the polyline becomes closed; otherwise it is marked open, even if it was closed
            // before.
            if (Math.Abs(point2.x - point.x) < tol && Math.Abs(point2.y - point.y) < tol && Math.Abs(point2.z - point.z) < tol)
            {
                delLastPoint();
                this.m_closed = true;
            }
            else
            {
                m_closed = false;
            }
            return true;
        }

        /// <summary>
        /// Puts point on the outline as a new vertex if it lies on a segment, trying the segments
        /// in order, then the closing segment, then each hole. Returns false if the point equals an
        /// existing vertex within Tolerance2.Tol before a containing segment is found, or if no
        /// segment contains it. Needs at least one point.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool addPointLineSegment(Ge3dPoint point, VertexType flag)
        {
            int num;
            int num2 = m_points.Length;
            if (m_points[0].Equals(ref point, Tolerance2.Tol))
                return false;
            for (num = 1; num < num2; num++)
            {
                // Each vertex is compared before the segment that ends at it, so a point sitting
                // on a vertex is refused instead of being inserted as a duplicate.
                if (m_points[num].Equals(ref point, Tolerance2.Tol))
                {
                    return false;
                }
                Ge3dPoint[] pointArray = m_points;
                if (new Ge3dLine(ref pointArray[num - 1], ref pointArray[num]).lineSegmentContains(ref point))
                {
                    // Inserting at num places the point between vertices num−1 and num; insPoint
                    // keeps flags and weights aligned.
                    insPoint(num, point, flag);
                    return true;
                }
            }
            if (closed)
            {
                Ge3dPoint[] pointArray2 = m_points;
                if (new Ge3dLine(ref pointArray2[num2 - 1], ref pointArray2[0]).lineSegmentContains(ref point))
                {
                    // The closing segment runs from the last point to point 0, so a point on it is
                    // appended after the last vertex rather than inserted.
                    addPoint(point, flag);
                    return true;
                }
            }
            if (hasHole())
            {
                // The first hole that accepts the point ends the search; holes refuse points that
                // duplicate one of their own vertices, in the same way.
                foreach (Ge3dPolyline line in m_holes)
                {
                    if (line.addPointLineSegment(point, flag))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lets callers that hold the base curve type detect this class without a cast.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isPolyline()
        {
            return true;
        }

        /// <summary>
        /// Reads and writes index 0 with no null or empty check, so a polyline without points
        /// throws here.
        /// </summary>
        public override Ge3dPoint startPoint
        {
            get  
            { 
                var pointf = m_points[0];
                return pointf;
            }
            set  { m_points[0] = value; }
        }

        /// <summary>
        /// Last stored point. For a closed polyline this is not point 0 again, since the closing
        /// point is not stored.
        /// </summary>
        public override Ge3dPoint endPoint
        {
            get  
            { 
                var array = this.m_points;
                var pointf = array[array.Length - 1];
                return pointf;
            }
            set  
            { 
                var array = this.m_points;
                array[array.Length - 1] = value;
            }
        }

        /// <summary>
        /// For a basic curve the middle is taken halfway along the vertex sequence, counting
        /// segments. Other curves, and a middle that lands on a non-Normal vertex, fall back to the
        /// base implementation.
        /// </summary>
        public override Ge3dPoint middlePoint
        {
            get 
            {
                if (isBasicCurve())
                {
                    double num2;
                    if (closed)
                    {
                        var pointArray = m_points;
                        // A closed polyline has n segments and an open one n−1, hence n·0.5 versus
                        // (n−1)·0.5. Open with 4 points: 1.5, so index 1 and fraction 0.5 on the
                        // segment from point 1 to point 2. Closed with 4 points: 2.0, so point 2
                        // is returned directly.
                        num2 = pointArray.Length * 0.5;
                    }
                    else
                    {
                        var pointArray2 = m_points;
                        num2 = (pointArray2.Length - 1) * 0.5;
                    }
                    var index = (int)num2;
                    VertexType[] flagArray = m_flags;
                    if ((flagArray == null) || (flagArray[index] == VertexType.Normal))
                    {
                        double num = num2 - index;
                        if (num < 1E-06)
                        {
                            return this.m_points[index];
                        }
                        // A fractional middle is evaluated with coordinatesAt on the segment from
                        // vertex index to index+1, passing the fractional part as its parameter.
                        var line = new Ge3dLine(ref m_points[index], ref m_points[index + 1]);
                        return line.coordinatesAt(num);
                    }
                }
                var pointf = base.middlePoint; 
                return pointf;
            }
        }

        /// <summary>
        /// Exposes the live array, not a copy; assigning a new array does not resize flags or
        /// weights, so callers must keep lengths in step.
        /// </summary>
        public virtual Ge3dPoint[] points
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

        /// <summary>
        /// The live weights array, or null when every weight is 1.0; setting it does no length
        /// check.
        /// </summary>
        public virtual double[] weights
        {
            get 
            { 
                 return m_weights; 
            }
            set  { m_weights = value; }
        }

        /// <summary>
        /// The live flags array, or null when every vertex is Normal.
        /// </summary>
        public virtual VertexType[] flags
        {
            get 
            { 
                return this.m_flags; 
            }
            set  
            { 
                m_flags = value; 
            }
        }

        /// <summary>
        /// The live hole list; assigning it skips addHole, so the new holes' obj is not set.
        /// </summary>
        public virtual List<Ge3dPolyline> holes
        {
            get 
            { 
                return m_holes; 
            }
            set  { m_holes = value; }
        }

        /// <summary>
        /// Closure flag; changing it does not add or remove a closing point.
        /// </summary>
        public override bool closed
        {
            [return: MarshalAs(UnmanagedType.U1)] 
            get  
            { 
                return m_closed; 
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set  
            { 
                m_closed = value; 
            }
        }

        /// <summary>
        /// Setting the owning object also sets it on every hole, so each hole's getSkinMatrix can
        /// find the shared owner and compute its vertex offset.
        /// </summary>
        public override GbObject obj
        {
            set
            {
                m_obj = value;
                var typeFS = m_holes;
                if (typeFS != null)
                {
                    foreach (Ge3dPolyline line in typeFS)
                    {
                        line.obj = value;
                    }
                }
            }
        }

        /// <summary>
        /// Index of the vertex after p1. Closed: it wraps, so with 4 points next(3) is 0. Open:
        /// next(3) is −1. Also −1 when there are no points.
        /// </summary>
        public int nextPointIndex(int p1)
        {
            int num2;
            int index;
            var pointArray = m_points;
            if (pointArray == null)
            {
                return -1;
            }
            var num = pointArray.Length;
            if (num == 0)
            {
                return -1;
            }
            // p1 is not range-checked; only the upper end wraps or stops.
            num2 = p1 + 1;
            index = num - 1;
            if (m_closed)
            {
                if (num2 > index)
                    num2 = 0;
            }
            else if (num2 > index)
            {
                return -1;
            }
            return num2;
        }

        /// <summary>
        /// Index of the vertex before p1: closed polylines wrap, so prev(0) is n−1, while open ones
        /// give −1; −1 too when there are no points.
        /// </summary>
        public int prevPointIndex(int p1)
        {
            int num;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
                return -1;
            var length = pointArray.Length;
            if (length == 0)
                return -1;
            num = p1 - 1;
            if (m_closed)
            {
                if (num < 0)
                    num = length - 1;
            }
            else if (num < 0)
                return -1;
            return num;
        }

        /// <summary>
        /// Linear search with the single-argument Equals, not the 1E-06 tolerance overloads used
        /// elsewhere; returns the first match or −1.
        /// </summary>
        public int indexOf(Ge3dPoint point)
        {
            int index;
            var pointArray = m_points;
            if (pointArray == null)
                return -1;
            var length = pointArray.Length;
            index = 0;
            if (index < length)
            {
                do
                {
                    if (point.Equals(m_points[index]))
                        return index;
                    index++;
                }
                while (index < length);
            }
            return -1;
        }

        /// <summary>
        /// Zero when the point array is null.
        /// </summary>
        public int pointCount
        {
            get  
            {
                var array = this.m_points;
                var num = (array != null) ? array.Length : 0;
                return num; 
            }
        }

        /// <summary>
        /// Resizes points to capacity and keeps flags and weights the same length. A flags or
        /// weights array is created only when asked for and missing. Existing data is kept up to
        /// the smaller length.
        /// </summary>
        public void setPointCount(int capacity, [MarshalAs(UnmanagedType.U1)] bool hasFlags, [MarshalAs(UnmanagedType.U1)] bool hasWeights)
        {
            int length = 0;
            var pointArray = m_points;
            if (pointArray != null)
            {
                // length holds the old point count; it stays 0 when points were null, so a flags
                // or weights array that exists alongside null points is still resized.
                length = pointArray.Length;
                if (length != capacity)
                    Array.Resize<Ge3dPoint>(ref m_points, capacity);
            }
            else
                m_points = new Ge3dPoint[capacity];
            var flagArray = m_flags;
            if (flagArray != null)
            {
                // Flags are resized only if the point count actually changed; when points already
                // had capacity entries, the flags array is left at whatever length it had.
                if (length != capacity)
                    Array.Resize<VertexType>(ref m_flags, capacity);
            }
            else if (hasFlags)
                m_flags = new VertexType[capacity];
            if (m_weights != null)
            {
                // Array.Resize pads new weight slots with 0.0 while a freshly created array is
                // filled with 1.0, so callers that grow the array write the new weights
                // themselves, as addPoint and addPoints do.
                if (length != capacity)
                    Array.Resize<double>(ref m_weights, capacity);
            }
            else if (hasWeights)
            {
                m_weights = new double[capacity];
                for (int i = 0; i < capacity; i++)
                    m_weights[i] = 1.0;
            }
        }

        /// <summary>
        /// Zero when the hole list is null.
        /// </summary>
        public int holeCount
        {
            get  
            { 
                var typeFS = m_holes;
                var count = (typeFS != null) ? typeFS.Count : 0;
                return count; 
            }
        }

        /// <summary>
        /// True only for a non-null list with at least one hole; removeHole nulls the list when it
        /// empties.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool hasHole()
        {
            var typeFS = m_holes;
            return typeFS != null && typeFS.Count > 0;
        }

        /// <summary>
        /// Checks that every turn has the same direction. For each run of three consecutive points
        /// the cross product of the two edges is normalized, and every non-parallel turn must give
        /// the same unit normal, compared with !=. Fewer than four points count as convex; null
        /// points as not.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isConvex()
        {
            Ge3dPoint[] pointArray;
            int num;
            int index;
            int num3;
            var pointArray2 = m_points;
            if (pointArray2 == null)
                return false;
            int length = pointArray2.Length;
            if (length < 4)
                return true;
            Ge3dPoint val = new Ge3dPoint();
            Ge3dPoint val2;
            Ge3dPoint val3;
            Ge3dPoint val4;
            Ge3dPoint val5;
            Ge3dPoint val6;
            Ge3dPoint val7;
            bool flag;
            num = 0;
            index = 1;
            num3 = 2;
            flag = false;
            // Main pass over the triples (0,1,2), (1,2,3) … (n−3,n−2,n−1). Parallel edges are
            // skipped, and the first non-parallel turn fixes the reference normal.
            if (num3 < length)
            {
                do
                {
                    pointArray = m_points;
                    val4 = pointArray[index] - pointArray[num];
                    pointArray2 = m_points;
                    val3 = pointArray2[num3] - pointArray2[index];
                    if (!val4.isParallel(ref val3))
                    {
                        val5 = Ge3dPoint.CrossProduct(ref val4, ref val3);
                        val2 = val5.unitVector();
                        if (flag)
                        {
                            if (val != val2) return false;
                        }
                        else
                        {
                            val = val2;
                            flag = true;
                        }
                    }
                    num = index;
                    index = num3;
                    num3++;
                }
                while (num3 < length);
            }
            // Two wrap-around triples finish the cycle: (n−2,n−1,0) and (n−1,0,1). This covers the
            // closing edge even if the polyline is marked open.
            num3 = 0;
            do
            {
                pointArray = m_points;
                val4 = pointArray[index] - pointArray[num];
                pointArray2 = m_points;
                val3 = pointArray2[num3] - pointArray2[index];
                if (!val4.isParallel(ref val3))
                {
                    val6 = Ge3dPoint.CrossProduct(ref val4, ref val3);
                    val7 = val6.unitVector();
                    if (val != val7) 
                        return false;
                }
                num = index;
                index = num3;
                num3++;
            }
            while (num3 < 2);
            return true;
        }

        /// <summary>
        /// True when any flag is Fillet or Bezier, meaning the outline has curved parts; holes are
        /// not consulted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isCompositeCurve()
        {
            int index;
            VertexType[] flagArray = m_flags;
            if (flagArray == null)
                return false;
            index = 0;
            int length = flagArray.Length;
            if (index < length)
            {
                do
                {
                    VertexType type = flagArray[index];
                    if (type == VertexType.Fillet || type == VertexType.Bezier)
                        return true;
                    index++;
                }
                while (index < length);
            }
            return false;
        }

        /// <summary>
        /// True when no vertex here or in any hole is Bezier; Fillet arcs are allowed. With null
        /// flags and no hole list the answer is immediately true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isBasicCurve()
        {
            int index;
            VertexType[] flagArray = m_flags;
            if (flagArray == null && m_holes == null)
                return true;
            for (index = 0; flagArray != null && index < flagArray.Length; index++)
            {
                if (flagArray[index] == VertexType.Bezier)
                    return false;
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        if (!m_holes[index].isBasicCurve())
                        {
                            return false;
                        }
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            return true;
        }

        /// <summary>
        /// True when no vertex here or in any hole is Bezier or Fillet, so the shape is made only
        /// of straight segments and its stored points are its exact outline.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isLineSegments()
        {
            int index;
            VertexType[] flagArray = m_flags;
            if (flagArray == null && m_holes == null)
                return true;
            for (index = 0; flagArray != null && index < flagArray.Length; index++)
            {
                var num = flagArray[index];
                if (num == VertexType.Bezier || num == VertexType.Fillet)
                {
                    return false;
                }
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        if (!m_holes[index].isLineSegments())
                        {
                            return false;
                        }
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the list on first use and gives the hole this outline's obj so skins index into
        /// the same owner.
        /// </summary>
        public void addHole(Ge3dPolyline hole)
        {
            if (m_holes == null)
            {
                m_holes = new List<Ge3dPolyline>(1);
            }
            // Sets obj on the hole before adding it; the obj setter passes it down to the hole's
            // own holes as well.
            hole.obj = obj;
            m_holes.Add(hole);
        }

        /// <summary>
        /// Removes the first hole that is the same instance, by reference, and clears its obj. An
        /// empty list is set back to null, so hasHole and isBasicCurve keep treating the polyline
        /// as hole-free.
        /// </summary>
        public void removeHole(Ge3dPolyline hole)
        {
            int index;
            var typeFS = m_holes;
            if (typeFS != null)
            {
                for (index = 0; index < m_holes.Count; index++)
                {
                    if (m_holes[index] == hole)
                    {
                        m_holes[index].obj = null;
                        m_holes.RemoveAt(index);
                        break;
                    }
                }
                if (m_holes.Count == 0)
                    m_holes = null;
            }
        }

        /// <summary>
        /// Finds the skin matrix for vertex v through the owning Gb3dPolyline. If this is the
        /// owner's geometry, v is passed through. If this is one of its holes, v is offset by the
        /// owner's outer point count plus the point counts of earlier holes. Otherwise the base
        /// implementation decides.
        /// </summary>
        public override Ge3dMatrix getSkinMatrix(int v)
        {
            Gb3dPolyline line;
            Ge3dPolyline geometry;
            var obj = m_obj;
            if (((obj != null) && obj.isPolyline()))
            {
                if ((((line = m_obj as Gb3dPolyline) != null) && line.geometry.isPolyline()))
                {
                    if (((geometry = (line.geometry as Ge3dPolyline)) == this))
                    {
                        return line.getSkinMatrix(v);
                    }
                    // Example: outer outline with 4 points, hole 0 with 3, this being hole 1 and v
                    // = 2: the owner is asked for skin 4 + 3 + 2 = 9.
                    if (geometry.hasHole())
                    {
                        int num2;
                        int num = (line.geometry as Ge3dPolyline).pointCount;
                        for (num2 = 0; num2 < geometry.m_holes.Count; num2++)
                        {
                            if (geometry.m_holes[num2] == this)
                            {
                                return line.getSkinMatrix(num + v);
                            }
                            num = num + geometry.m_holes[num2].pointCount;
                        }
                    }
                }
            }
            return base.getSkinMatrix(v);
        }

        /// <summary>
        /// Replaces the point, flag and weight arrays with copies and each hole with its own Clone,
        /// so the object stops sharing them with the one it was copied from.
        /// </summary>
        public override StObject postCopy()
        {
            int index;
            double[] weightArray;
            VertexType[] flagArray;
            base.postCopy();
            var pointArray = m_points;
            if (pointArray != null)
                m_points = (Ge3dPoint[])pointArray.Clone();
            flagArray = m_flags;
            if (flagArray != null)
                m_flags = (VertexType[])flagArray.Clone();
            weightArray = m_weights;
            if (weightArray != null)
                m_weights = (double[])weightArray.Clone();
            var typeFS = m_holes;
            if (typeFS != null)
            {
                int count = typeFS.Count;
                List<Ge3dPolyline> list = new List<Ge3dPolyline>(count);
                index = 0;
                if (index < count)
                {
                    do
                    {
                        Ge3dPolyline item = (Ge3dPolyline)this.m_holes[index].Clone();
                        list.Add(item);
                        index++;
                    }
                    while (index < count);
                }
                m_holes = list;
            }
            return this;
        }

        /// <summary>
        /// Transforms every point in place, then recurses into holes. Flags and weights are
        /// unchanged.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            int index;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray != null)
            {
                index = 0;
                if (index < pointArray.Length)
                {
                    do
                    {
                        // The element is changed in place through the array slot.
                        pointArray[index].transformBy(m);
                        index++;
                        pointArray = m_points;
                    }
                    while (index < pointArray.Length);
                }
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        m_holes[index].transformBy(m);
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Same in-place walk for a 2D matrix, applied to points and holes.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            int index;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray != null)
            {
                index = 0;
                if (index < pointArray.Length)
                {
                    do
                    {
                        pointArray[index].transformBy(m);
                        index++;
                        pointArray = m_points;
                    }
                    while (index < pointArray.Length);
                }
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        m_holes[index].transformBy(m);
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Returns a copy with each vertex moved by its skin matrix; this polyline is left as it
        /// is. Vertices without a skin keep their position, and holes use their own getSkinMatrix,
        /// which offsets into the owner's skin list.
        /// </summary>
        public override GeEntity applySkin()
        {
            Ge3dMatrix blockMatrix;
            int num3;
            int index;
            Ge3dPolyline polyline = (Ge3dPolyline)Clone();
            int length = m_points.Length;
            blockMatrix = getBlockMatrix();
            Ge3dMatrix inverseMatrix = null;
            if (blockMatrix != null)
            {
                // The block matrix's transpose is used as its inverse; conjugating the skin by it
                // carries the skin into the block's frame.
                inverseMatrix = blockMatrix.transposedCopy();
            }
            index = 0;
            if (index < length)
            {
                do
                {
                    Ge3dMatrix skinMatrix = getSkinMatrix(index);
                    if (skinMatrix != null)
                    {
                        if (blockMatrix != null)
                        {
                            // The order matters: inverse × skin × block. Swapping the outer
                            // factors would apply the skin in the wrong frame.
                            skinMatrix = inverseMatrix * skinMatrix * blockMatrix;
                        }
                        skinMatrix.applyToPoint(ref polyline.m_points[index]);
                    }
                    index++;
                }
                while (index < length);
            }
            var typeFS = polyline.m_holes;
            // Hole vertices are skinned on the copy's holes, with each hole asking its own
            // getSkinMatrix for index num2.
            if (typeFS != null)
            {
                int num2;
                num3 = 0;
                if (num3 < typeFS.Count)
                {
                    do
                    {
                        Ge3dMatrix matrix2;
                        Ge3dPolyline line2 = polyline.m_holes[num3];
                        int numHolePoints = line2.m_points.Length;
                        num2 = 0;
                        if (num2 < numHolePoints)
                        {
                            do
                            {
                                matrix2 = line2.getSkinMatrix(num2);
                                if (matrix2 != null)
                                {
                                    if (blockMatrix != null)
                                    {
                                        matrix2 = inverseMatrix * matrix2 * blockMatrix;
                                    }
                                    matrix2.applyToPoint(ref line2.m_points[num2]);
                                }
                                num2++;
                            }
                            while (num2 < numHolePoints);
                        }
                        num3++;
                    }
                    while (num3 < polyline.m_holes.Count);
                }
            }
            return polyline;
        }

        /// <summary>
        /// Reverse of applySkin: the same conjugated skin matrix is transposed before it is
        /// applied, and it is used as the inverse, so unapplySkin(applySkin(p)) brings p back when
        /// the skins are rotations.
        /// </summary>
        public override GeEntity unapplySkin()
        {
            Ge3dMatrix blockMatrix;
            int num3;
            int index;
            Ge3dPolyline polyline = (Ge3dPolyline)this.Clone();
            int length = this.m_points.Length;
            blockMatrix = getBlockMatrix();
            Ge3dMatrix inverseMatrix = null;
            if (blockMatrix != null)
            {
                inverseMatrix = blockMatrix.transposedCopy();
            }
            index = 0;
            if (index < length)
            {
                do
                {
                    Ge3dMatrix matrix = this.getSkinMatrix(index);
                    if (matrix != null)
                    {
                        if (blockMatrix != null)
                        {
                            matrix = inverseMatrix * matrix * blockMatrix;
                        }
                        // The transpose stands in for the inverse of the conjugated skin.
                        matrix.transpose();
                        matrix.applyToPoint(ref polyline.m_points[index]);
                    }
                    index++;
                }
                while (index < length);
            }
            var typeFS = polyline.m_holes;
            if (typeFS != null)
            {
                int num2;
                num3 = 0;
                if (num3 < typeFS.Count)
                {
                    do
                    {
                        Ge3dMatrix matrix2;
                        Ge3dPolyline line2 = polyline.m_holes[num3];
                        int numHolePoints = line2.m_points.Length;
                        num2 = 0;
                        if (num2 < numHolePoints)
                        {
                            do
                            {
                                matrix2 = line2.getSkinMatrix(num2);
                                if (matrix2 != null)
                                {
                                    if (blockMatrix != null)
                                    {
                                        matrix2 = inverseMatrix * matrix2 * blockMatrix;
                                    }
                                    matrix2.transpose();
                                    matrix2.applyToPoint(ref line2.m_points[num2]);
                                }
                                num2++;
                            }
                            while (num2 < numHolePoints);
                        }
                        num3++;
                    }
                    while (num3 < polyline.m_holes.Count);
                }
            }
            return polyline;
        }

        /// <summary>
        /// Writes this outline into a graphics buffer starting at startIndex: skinned points,
        /// Bezier pieces subdivided to tol, fillet arcs, a Close vertex for closed outlines, then
        /// each hole. Both global locks are held for the whole write.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            int index;
            Ge3dPoint[] pointArray;
            int num3;
            int num4;
            Ge3dMatrix matrix;
            Ge3dMatrix blockMatrix;
            Ge3dMatrix inverseMatrix;
            bool flag;
            bool flag2;
            if (m_points != null)
            {
                flag2 = m_flags != null;
                // GlobalLocker is taken before GlobalLocker2; AddSubdividedSegment takes them in
                // the same order.
                using (new Lock(StObject.GlobalLocker))
                {
                    using (new Lock(StObject.GlobalLocker2))
                    {
                        pointArray = m_points;
                        flag = true;
                        blockMatrix = getBlockMatrix();
                        inverseMatrix = null;
                        if (blockMatrix != null)
                        {
                            inverseMatrix = blockMatrix.transposedCopy();
                        }
                        num3 = 0;
                        if (num3 < pointArray.Length)
                        {
                            do
                            {
                                matrix = getSkinMatrix(num3);
                                if (matrix != null)
                                {
                                    if (flag)
                                    {
                                        // Copy-on-first-skin: m_points is cloned only when some
                                        // vertex really has a skin, so the stored points are never
                                        // moved and unskinned polylines cost no copy.
                                        pointArray = (Ge3dPoint[])m_points.Clone();
                                        flag = false;
                                    }
                                    if (blockMatrix != null)
                                    {
                                        matrix = inverseMatrix * matrix * blockMatrix;
                                    }
                                    matrix.applyToPoint(ref pointArray[num3]);
                                }
                                num3++;
                            }
                            while (num3 < pointArray.Length);
                        }
                        if (startIndex == 0)
                        {
                            // Only a write that starts at the front resets the buffer; holes
                            // append after the outline with startIndex = buffer.count.
                            buffer.initialize();
                        }
                        num4 = pointArray.Length;
                        index = 0;
                        if (index < num4)
                        {
                            do
                            {
                                if (flag2)
                                {
                                    VertexType type = m_flags[index];
                                    switch (type)
                                    {
                                        case VertexType.Bezier:
                                            // A return of 3 means a cubic whose second control
                                            // point was consumed too, so the extra index++ skips
                                            // it; quadratic pieces consume just this vertex.
                                            if (AddSubdividedSegment(buffer, pointArray, index, tol) == 3)
                                                index++;
                                            break;

                                        case VertexType.Fillet:
                                            // A Fillet vertex is handed to AddFilletSegment with
                                            // the skinned point array and its index.
                                            AddFilletSegment(buffer, pointArray, index);
                                            break;

                                        default:
                                            // Vertices of other kinds are passed to the buffer
                                            // with their own flag.
                                            buffer.addPoint(ref pointArray[index], type);
                                            break;
                                    }
                                }
                                else
                                {
                                    buffer.addPoint(ref pointArray[index], VertexType.Normal);
                                }
                                index++;
                            }
                            while (index < num4);
                        }
                        if (closed)
                        {
                            // A closed outline is ended by repeating its own first buffered
                            // vertex, flagged Close.
                            buffer.addPoint(ref buffer.vertices[startIndex], VertexType.Close);
                            var typeFS = m_holes;
                            if ((typeFS != null) && (typeFS.Count > 0))
                            {
                                var num6 = 0;
                                do
                                {
                                    // Holes are expanded only for closed outlines. Each starts at
                                    // the current buffer count; if a hole did not end with Close,
                                    // its last vertex becomes a Break so the next run does not
                                    // join it.
                                    m_holes[num6].expand(buffer, buffer.count, tol);
                                    if (buffer.flags[buffer.count - 1] != VertexType.Close)
                                    {
                                        buffer.flags[buffer.count - 1] = VertexType.Break;
                                    }
                                    num6++;
                                }
                                while (num6 < m_holes.Count);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the points a user can drag: the outer vertices, then every hole's vertices in
        /// hole order, each moved by its skin and then by the joint matrix. The result is a new
        /// array; setGripPoints expects the same order back.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            int index;
            Ge3dPoint[] pointArray;
            bool flag;
            Ge3dPolyline line;
            int num2;
            Ge3dMatrix blockMatrix;
            Ge3dMatrix matrix;
            int num6;
            Ge3dMatrix matrix3;
            List<Ge3dPoint> list;
            int num4;
            Ge3dMatrix matrix2;
            pointArray = m_points;
            if (pointArray == null)
                return null;
            Ge3dPoint[] pointArray2;
            pointArray2 = pointArray;
            flag = true;
            matrix3 = getJointMatrix(null);
            if (matrix3 != null)
            {
                // With a joint matrix every point is transformed, so the array is cloned right
                // away; otherwise cloning waits for the first skinned vertex.
                pointArray2 = (Ge3dPoint[])m_points.Clone();
                flag = false;
            }
            blockMatrix = getBlockMatrix();
            matrix2 = null;
            if (blockMatrix != null)
            {
                matrix2 = blockMatrix.transposedCopy();
            }
            num2 = 0;
            if (num2 < m_points.Length)
            {
                do
                {
                    matrix = getSkinMatrix(num2);
                    if (matrix != null)
                    {
                        if (flag)
                        {
                            pointArray2 = (Ge3dPoint[])m_points.Clone();
                            flag = false;
                        }
                        if (blockMatrix != null)
                        {
                            matrix = matrix2 * matrix * blockMatrix;
                        }
                        matrix.applyToPoint(ref pointArray2[num2]);
                    }
                    if (matrix3 != null)
                    {
                        // The joint matrix is applied after the skin, the reverse of the order
                        // setGripPoints undoes them in.
                        matrix3.applyToPoint(ref pointArray2[num2]);
                    }
                    num2++;
                }
                while (num2 < m_points.Length);
            }
            num4 = pointArray2.Length;
            list = new List<Ge3dPoint>(num4);
            index = 0;
            if (index < num4)
            {
                do
                {
                    // Copying into the list means the returned array is never the live m_points,
                    // even when nothing was transformed.
                    list.Add(pointArray2[index]);
                    index++;
                }
                while (index < num4);
            }
            if (hasHole())
            {
                int num5 = m_holes.Count;
                num6 = 0;
                if (num6 < num5)
                {
                    do
                    {
                        line = m_holes[num6];
                        // Each hole gets the same copy-on-first-skin treatment with its own skin
                        // lookup.
                        pointArray2 = line.m_points;
                        flag = true;
                        if (matrix3 != null)
                        {
                            pointArray2 = (Ge3dPoint[])line.m_points.Clone();
                            flag = false;
                        }
                        index = 0;
                        if (index < line.m_points.Length)
                        {
                            do
                            {
                                matrix = line.getSkinMatrix(index);
                                if (matrix != null)
                                {
                                    if (flag)
                                    {
                                        pointArray2 = (Ge3dPoint[])line.m_points.Clone();
                                        flag = false;
                                    }
                                    if (blockMatrix != null)
                                    {
                                        matrix = matrix2 * matrix * blockMatrix;
                                    }
                                    matrix.applyToPoint(ref pointArray2[index]);
                                }
                                if (matrix3 != null)
                                {
                                    matrix3.applyToPoint(ref pointArray2[index]);
                                }
                                list.Add(pointArray2[index]);
                                index++;
                            }
                            while (index < line.m_points.Length);
                        }
                        num6++;
                    }
                    while (num6 < num5);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Writes dragged grip points back. For each point the joint matrix is undone first, then
        /// the skin, and the result becomes the stored vertex. points must hold the outer count
        /// plus every hole's count, in getGripPoints order, and its entries are changed in place as
        /// well.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            int index;
            Ge3dMatrix matrix5;
            Ge3dMatrix matrix4 = getJointMatrix(null);
            if (matrix4 != null)
            {
                // The joint matrix is transposed in place to undo the joint step of getGripPoints.
                matrix4.transpose();
            }
            matrix5 = getBlockMatrix();
            Ge3dMatrix matrix;
            int num3;
            Ge3dMatrix matrix3;
            Ge3dPolyline line;
            int num5;
            Ge3dMatrix matrix2 = null;
            if (matrix5 != null)
            {
                matrix2 = matrix5.transposedCopy();
            }
            index = 0;
            if (index < m_points.Length)
            {
                do
                {
                    if (matrix4 != null)
                    {
                        matrix4.applyToPoint(ref points[index]);
                    }
                    matrix3 = getSkinMatrix(index);
                    if (matrix3 != null)
                    {
                        if (matrix5 != null)
                        {
                            matrix3 = matrix2 * matrix3 * matrix5;
                        }
                        // The conjugated skin is transposed before use, undoing the skin step.
                        matrix3.transpose();
                        matrix3.applyToPoint(ref points[index]);
                    }
                    m_points[index] = points[index];
                    index++;
                }
                while (index < m_points.Length);
            }
            // num3 runs on through the caller's array, so hole vertices are read right after the
            // outer ones.
            num3 = m_points.Length;
            if (hasHole())
            {
                int num4 = m_holes.Count;
                num5 = 0;
                if (num5 < num4)
                {
                    do
                    {
                        line = m_holes[num5];
                        index = 0;
                        if (index < line.m_points.Length)
                        {
                            do
                            {
                                if (matrix4 != null)
                                {
                                    matrix4.applyToPoint(ref points[num3]);
                                }
                                matrix = line.getSkinMatrix(index);
                                if (matrix != null)
                                {
                                    if (matrix5 != null)
                                    {
                                        matrix = matrix2 * matrix * matrix5;
                                    }
                                    matrix.transpose();
                                    matrix.applyToPoint(ref points[num3]);
                                }
                                line.m_points[index] = points[num3];
                                index++;
                                num3++;
                            }
                            while (index < line.m_points.Length);
                        }
                        num5++;
                    }
                    while (num5 < num4);
                }
            }
        }

        /// <summary>
        /// Hands each point, then each hole, to param.parametricPoint by reference. It returns
        /// false at the first point or hole that is refused; points handled before that keep
        /// whatever the call did to them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            int index;
            int length = m_points.Length;
            for (index = 0; index < length; index++)
            {
                if (!param.parametricPoint(ref m_points[index]))
                {
                    return false;
                }
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        if (!m_holes[index].parametric(param))
                        {
                            return false;
                        }
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            return true;
        }

        /// <summary>
        /// Flattens every point, holes included, onto height z; x and y, flags and weights are
        /// kept.
        /// </summary>
        public override void setZ(double z)
        {
            int index;
            Ge3dPoint[] pointArray = m_points;
            index = 0;
            if (index < pointArray.Length)
            {
                do
                {
                    pointArray[index].z = z;
                    index++;
                    pointArray = m_points;
                }
                while (index < pointArray.Length);
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        m_holes[index].setZ(z);
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Builds a frame on the plane of the outline. Fewer than 2 points gives null; without
        /// three non-collinear points, a two-point polyline uses its line's frame and anything else
        /// gives null. The frame comes from the unique three points, then is rebuilt if it
        /// disagrees with the outline's winding.
        /// </summary>
        public override Ge3dMatrix localToWorldMatrix()
        {
            int index;
            Ge3dPoint[] pointArray2;
            Ge3dPoint ge;
            int num2;
            Ge3dMatrix matrix;
            Ge3dPoint point2;
            Ge3dPoint val4;
            double dot;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
                return null;
            var length = pointArray.Length;
            if (length < 2)
                return null;
            pointArray2 = getUnique3points();
            if (pointArray2 == null)
            {
                pointArray = m_points;
                if (pointArray.Length == 2)
                {
                    return new Ge3dLine(ref pointArray[0], ref pointArray[1]).localToWorldMatrix();
                }
                return null;
            }
            // First guess at the frame, through the first three non-collinear points.
            matrix = Ge3dMatrix.FromPoints(ref pointArray2[0], ref pointArray2[1], ref pointArray2[2]);
            num2 = 1;
            index = 2;
            ge = Ge3dPoint.Zero;
            if (index < length)
            {
                do
                {
                    pointArray = m_points;
                    point2 = pointArray[num2] - pointArray[0];
                    val4 = pointArray[index] - pointArray[0];
                    if (!point2.isParallel(ref val4))
                    {
                        // Fan sum of (p[i−1]−p[0]) × (p[i]−p[0]), skipping parallel pairs. For the
                        // square (0,0),(1,0),(1,1),(0,1) both terms are (0,0,1), the sum is
                        // (0,0,2) and the unit normal is +Z.
                        ge = ge + Ge3dPoint.CrossProduct(ref point2, ref val4);
                    }
                    num2 = index;
                    index++;
                }
                while (index < length);
            }
            index = 0;
            do
            {
                pointArray = m_points;
                point2 = pointArray[num2] - pointArray[0];
                val4 = pointArray[index] - pointArray[0];
                if (!point2.isParallel(ref val4))
                {
                    ge = ge + Ge3dPoint.CrossProduct(ref point2, ref val4);
                }
                num2 = index;
                index++;
            }
            while (index < 2);
            ge = ge.unitVector();
            dot = ge.dotProduct(ref matrix.w);
            if (dot < Tolerance2.CTol)
            {
                // When the summed normal's dot with the frame's w is below Tolerance2.CTol, the
                // frame is rebuilt from the unique points in the order 0, 2, 1.
                matrix = Ge3dMatrix.FromPoints(ref pointArray2[0], ref pointArray2[2], ref pointArray2[1]);
            }
            return matrix;
        }

        /// <summary>
        /// Picks three distinct, non-collinear points to define a plane, or returns null when the
        /// polyline has fewer than three points or all its points are collinear or repeated.
        /// </summary>
        public Ge3dPoint[] getUnique3points()
        {
            int num;
            int num2;
            Ge3dPoint val2;
            Ge3dPoint val3;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
                return null;
            int length = pointArray.Length;
            if (length < 3)
                return null;
            Ge3dPoint[] point = new Ge3dPoint[3];
            val3 = new Ge3dPoint();
            // With exactly three points each vertex is tried as the corner in turn, and the result
            // is rotated so the corner comes first.
            if (length == 3)
            {
                val3 = m_points[1] - m_points[0];
                pointArray = m_points;
                val2 = pointArray[2] - pointArray[0];
                if (!val3.isParallel(ref val2))
                {
                    point[0] = m_points[0];
                    point[1] = m_points[1];
                    point[2] = m_points[2];
                    return point;
                }
                pointArray = m_points;
                val3 = pointArray[2] - pointArray[1];
                val2 = pointArray[0] - pointArray[1];
                if (!val3.isParallel(ref val2))
                {
                    point[0] = m_points[1];
                    point[1] = m_points[2];
                    point[2] = m_points[0];
                    return point;
                }
                pointArray = m_points;
                val3 = pointArray[0] - pointArray[2];
                val2 = pointArray[1] - pointArray[2];
                if (val3.isParallel(ref val2))
                {
                    return null;
                }
                point[0] = m_points[2];
                point[1] = m_points[0];
                point[2] = m_points[1];
                return point;
            }
            point[0] = m_points[0];
            num = 1;
            // General case: keep point 0, then the first point not equal to it within 1E-06, then
            // the first point whose offset from point 0 is not parallel to that first direction.
            // For (0,0),(0,0),(1,0),(2,0),(2,1) this gives (0,0),(1,0),(2,1).
            for (num2 = 1; num2 < length && num < 3; num2++)
            {
                if (m_points[num2].Equals(ref point[0], 1E-06))
                    continue;
                if (num == 2)
                {
                    val2 = m_points[num2] - point[0];
                    if (val3.isParallel(ref val2))
                        continue;
                }
                point[num] = m_points[num2];
                if (num == 1)
                {
                    val3 = point[1] - point[0];
                }
                num++;
            }
            if (num == 3)
            {
                return point;
            }
            return null;
        }

        /// <summary>
        /// Reverses the direction of the outline and of each hole; with withSkins the owner's skin
        /// list is reversed section by section too, so skins stay with their vertices.
        /// </summary>
        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            int num;
            int index;
            this.ReverseVertices();
            if (withSkins)
            {
                num = reversedSkins(0);
            }
            else
            {
                num = 0;
            }
            index = num;
            var typeFS = m_holes;
            if (typeFS != null)
            {
                num = 0;
                if (num < typeFS.Count)
                {
                    do
                    {
                        m_holes[num].ReverseVertices();
                        if (withSkins)
                        {
                            // index accumulates each section's point count, so each hole reverses
                            // its own slice of the shared skin list.
                            index = index + m_holes[num].reversedSkins(index);
                        }
                        num++;
                    }
                    while (num < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Reverses this outline's slice of the owner's skin list starting at offset, and returns
        /// its length so the caller can move past it. Closed outlines keep the first skin in place,
        /// matching ReverseVertices, which keeps vertex 0: [A,B,C,D] becomes [A,D,C,B].
        /// </summary>
        public override int reversedSkins(int offset)
        {
            int length;
            var obj = m_obj;
            if (obj != null && obj.skins != null)
            {
                length = m_points.Length;
                if (closed)
                {
                    m_obj.m_skins.Reverse(offset + 1, length - 1);
                }
                else
                {
                    m_obj.m_skins.Reverse(offset, length);
                }
                return length;
            }
            return 0;
        }

        /// <summary>
        /// Grows box by the outline as drawn: skins, then the projection's joint matrix, then the
        /// projection's view transform. Straight outlines add their points; curved ones add their
        /// exploded pieces; then each hole is added.
        /// </summary>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            int index;
            int num3;
            int num4;
            bool flag;
            Ge3dMatrix matrix3;
            Ge3dMatrix matrix4;
            Ge3dMatrix matrix2;
            Ge3dPoint[] pointArray = m_points;
            flag = true;
            matrix2 = getJointMatrix(projection);
            if (matrix2 != null)
            {
                // As in getGripPoints, a joint matrix forces an up-front copy; otherwise the copy
                // is made on the first skinned vertex.
                pointArray = (Ge3dPoint[])m_points.Clone();
                flag = false;
            }
            matrix4 = getBlockMatrix();
            Ge3dMatrix inverseMatrix = null;
            if (matrix4 != null)
            {
                inverseMatrix = matrix4.transposedCopy();
            }
            num3 = 0;
            if (num3 < pointArray.Length)
            {
                do
                {
                    matrix3 = getSkinMatrix(num3);
                    if (matrix3 != null)
                    {
                        if (flag)
                        {
                            pointArray = (Ge3dPoint[])m_points.Clone();
                            flag = false;
                        }
                        if (matrix4 != null)
                        {
                            matrix3 = inverseMatrix * matrix3 * matrix4;
                        }
                        matrix3.applyToPoint(ref pointArray[num3]);
                    }
                    if (matrix2 != null)
                    {
                        matrix2.applyToPoint(ref pointArray[num3]);
                    }
                    num3++;
                }
                while (num3 < pointArray.Length);
            }
            if (isLineSegments())
            {
                num4 = 0;
                if (num4 < pointArray.Length)
                {
                    do
                    {
                        Ge3dPoint point = pointArray[num4];
                        if (projection != null)
                        {
                            // Only non-Parallel2D projections move points through the view
                            // coordinate system before they are added.
                            if (projection.m_projectionType != ProjectionType.Parallel2D)
                            {
                                projection.m_vcs.applyToPoint(ref point);
                            }
                        }
                        box.addPoint(ref point);
                        num4++;
                    }
                    while (num4 < pointArray.Length);
                }
            }
            else
            {
                // A curved shape is exploded into exact pieces. The transformed copy is already
                // skinned, so it is exploded through a polyline that belongs to no object and so
                // has no skin to apply again.
                List<Ge3dCurve> list = new Ge3dPolyline(pointArray, m_flags, m_weights, m_closed)._explode();
                if (list == null)
                {
                    return;
                }
                int count = list.Count;
                index = 0;
                if (index < count)
                {
                    do
                    {
                        list[index].boundingBox(box, projection);
                        index++;
                    }
                    while (index < count);
                }
            }
            // Holes compute their own skins and joint matrix through their own boundingBox call.
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        m_holes[index].boundingBox(box, projection);
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// 2D version. Straight outlines add their raw points with no skin; curved ones are
        /// exploded, which applies skins, then holes are added.
        /// </summary>
        public override void boundingBox(Ge2dBox box)
        {
            int index;
            Ge3dPoint[] pointArray;
            int num2;
            List<Ge3dCurve> list;
            List<Ge3dPolyline> typeSFG;
            int num4;
            if (this.isLineSegments())
            {
                num2 = 0;
                pointArray = this.m_points;
                if (num2 < pointArray.Length)
                {
                    do
                    {
                        Ge3dPoint point = pointArray[num2];
                        box.addPoint(ref point);
                        num2++;
                        pointArray = this.m_points;
                    }
                    while (num2 < pointArray.Length);
                }
            }
            else
            {
                list = this._explode();
                if (list == null)
                {
                    return;
                }
                num4 = list.Count;
                index = 0;
                if (index < num4)
                {
                    do
                    {
                        list[index].boundingBox(box);
                        index++;
                    }
                    while (index < num4);
                }
            }
            typeSFG = this.m_holes;
            if (typeSFG != null)
            {
                index = 0;
                if (index < typeSFG.Count)
                {
                    do
                    {
                        this.m_holes[index].boundingBox(box);
                        index++;
                    }
                    while (index < this.m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Splits the skinned outline and then every skinned hole into Ge3dLine, Ge3dCircle arc and
        /// Ge3dBezierCurve pieces in one list. Returns null when there are no points.
        /// </summary>
        public override List<Ge3dCurve> explode()
        {
            List<Ge3dCurve> list;
            int index;
            Ge3dPolyline polyline;
            if (m_points == null)
                return null;
            polyline = (Ge3dPolyline)this.applySkin();
            list = new List<Ge3dCurve>(m_points.Length);
            polyline.ExplodeInto(list);
            var typeFS = polyline.m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        polyline.m_holes[index].ExplodeInto(list);
                        index++;
                    }
                    while (index < polyline.m_holes.Count);
                }
            }
            return list;
        }

        /// <summary>
        /// Turns consecutive vertex pairs into curve pieces, with the kind of the segment's end
        /// vertex deciding the piece. Segments shorter than 1E-06 are dropped. Vertex 0's own flag
        /// is never read here, which is why closed outlines are rotated to start at a corner
        /// (RotateToCornerStart).
        /// </summary>
        void ExplodeInto(List<Ge3dCurve> lines)
        {
            int nPrv = 0;
            int nNxt = 0;
            int nNxtNxt = 0;
            var pointArray = this.m_points;
            if (pointArray != null)
            {
                int count = pointArray.Length;
                if (count != 0)
                {
                    int num2;
                    int num3;
                    Ge3dPoint nPtThird;
                    Ge3dPoint hTwo;
                    Ge3dPoint ge;
                    Ge3dPoint ge3;
                    Ge3dCircle circle;
                    double[] weights;
                    int num4;
                    bool flag = m_flags != null;
                    num2 = 0;
                    if (num2 < (count - 1))
                    {
                        do
                        {
                            num3 = num2 + 1;
                            pointArray = this.m_points;
                            nPtThird = pointArray[num2];
                            hTwo = pointArray[num3];
                            if (flag)
                            {
                                // The flag of the segment's end vertex num3 picks the piece: a
                                // curved vertex sits in the middle of the curve that begins at
                                // num2.
                                var okTo = this.m_flags[num3];

                                if (okTo == VertexType.Fillet)
                                {
                                    num4 = num2 + 2;
                                    // A Fillet on the last vertex of an open polyline has no
                                    // following point, so it becomes a straight segment.
                                    if (num4 >= count && !closed)
                                    {
                                        if (nPtThird.distance(ref hTwo) > 1E-06)
                                            lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                                    }
                                    else
                                    {
                                        // In a closed polyline the arc through the last vertex
                                        // wraps round to point 0.
                                        ge = (num4 >= count) ? this.m_points[0] : pointArray[num4];
                                        circle = Ge3dCircle.Arc(nPtThird, hTwo, ge);
                                        if (circle != null)
                                        {
                                            lines.Add(circle);
                                            // The arc used two segments, so num2 is advanced once
                                            // here and once more at the end of the loop.
                                            num2++;
                                        }
                                        else if (nPtThird.distance(ref hTwo) > 1E-06)
                                        {
                                            // When Ge3dCircle.Arc gives null, a straight segment
                                            // is used in its place and only one segment is
                                            // consumed.
                                            lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                                        }
                                    }
                                }
                                else if (okTo == VertexType.Bezier)
                                {
                                    double num5;
                                    double num6;
                                    // Return 0 falls back to a line, 2 gives a quadratic (start,
                                    // control, end), and 3 gives a cubic using the next two
                                    // vertices. Flags N,B,B,N at 0..3 give a cubic over 0..3.
                                    var n1 = ClassifyBezierNeighbours(num3, ref nPrv, ref nNxt, ref nNxtNxt);
                                    num5 = 1.0;
                                    num6 = 1.0;
                                    if (n1 == 0)
                                    {
                                        if (nPtThird.distance(ref hTwo) > 1E-06)
                                            lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                                    }
                                    else if (n1 == 2)
                                    {
                                        ge = this.m_points[nNxt];
                                        weights = this.m_weights;
                                        if (weights != null)
                                        {
                                            // Only the control point's weight is passed for a
                                            // quadratic; the end points keep weight 1.0.
                                            num5 = weights[num3];
                                        }
                                        lines.Add(new Ge3dBezierCurve(nPtThird, hTwo, ge, num5));
                                        num2++;
                                    }
                                    else
                                    {
                                        var pointArray2 = this.m_points;
                                        ge = pointArray2[nNxt];
                                        ge3 = pointArray2[nNxtNxt];
                                        weights = this.m_weights;
                                        if (weights != null)
                                        {
                                            num5 = weights[num3];
                                            num6 = weights[nNxt];
                                        }
                                        lines.Add(new Ge3dBezierCurve(nPtThird, hTwo, ge, ge3, num5, num6));
                                        // A cubic spans three segments, so num2 moves two places
                                        // here plus one at loop end.
                                        num2 += 2;
                                    }
                                }
                                else
                                {
                                    if (nPtThird.distance(ref hTwo) > 1E-06)
                                        lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                                }
                            }
                            else
                            {
                                if (nPtThird.distance(ref hTwo) > 1E-06)
                                {
                                    lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                                }
                            }
                            num2++;
                        }
                        while (num2 < (count - 1));
                    }
                    // The closing segment is added only when the last vertex is not curved, since
                    // a curved last vertex already drew a curve through point 0.
                    if (closed && !IsCurvedVertex(count - 1))
                    {
                        pointArray = this.m_points;
                        nPtThird = pointArray[count - 1];
                        hTwo = pointArray[0];
                        if (nPtThird.distance(ref hTwo) > 1E-06)
                        {
                            lines.Add(new Ge3dLine(ref nPtThird, ref hTwo));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explodes only the outer outline, leaving out holes, after skinning and removing
        /// duplicate vertices from a copy. The stored polyline is not changed. Returns null for
        /// null or empty point arrays.
        /// </summary>
        public List<Ge3dCurve> _explode()
        {
            List<Ge3dCurve> list;
            Ge3dPolyline polyline;
            int num;
            var pointArray = this.m_points;
            if (pointArray == null)
            {
                return null;
            }
            num = pointArray.Length;
            if (num == 0)
            {
                return null;
            }
            polyline = (Ge3dPolyline)this.applySkin();
            // normalizeEqualPoint also rotates a closed copy to start at a non-curved vertex,
            // which ExplodeInto relies on.
            polyline.normalizeEqualPoint();
            list = new List<Ge3dCurve>(num);
            polyline.ExplodeInto(list);

            return list;
        }

        /// <summary>
        /// Cleans the outline in place: removes a duplicate closing point, coincident points,
        /// straight-through corners between two straight segments, and fillets that draw nothing or
        /// repeat the next arc. It then rotates closed outlines to start at a corner and normalizes
        /// holes. Returns false, and opens the polyline and drops its holes, when too few points
        /// remain.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool normalize()
        {
            int index;
            int num2;
            int num3;
            int num4;
            Ge3dPoint val6;
            VertexType type;
            VertexType[] flagArray;
            bool flag;
            int num5;
            int num6;
            Ge3dPoint val2;
            Ge3dPoint val3;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
            {
                return false;
            }
            num2 = pointArray.Length;
            if (num2 < 2)
            {
                return false;
            }
            Ge3dPoint val = pointArray[0];
            val3 = pointArray[1];
            if (closed)
            {
                // A closed outline whose last point equals its first loses the last point, since
                // closure is already stored in m_closed.
                num5 = num2 - 1;
                val2 = m_points[num5];
                if (val.distance(ref val2) < 1E-06)
                {
                    delPoint(num5);
                }
            }
            // Two points or fewer: at most the coincident second point is removed, and the result
            // is treated as an open line with no holes.
            if (m_points.Length < 3)
            {
                if (val.distance(ref val3) < 1E-06)
                {
                    delPoint(1);
                }
                m_closed = false;
                m_holes = null;
                return false;
            }
            // num4 is the last kept vertex, index the one under test and num3 the next; after a
            // deletion the same positions are tested again against the shifted arrays.
            num4 = 0;
            index = 1;
            flag = true;
            do
            {
                num2 = m_points.Length;
                // Deletions can shrink the outline below a usable size; it is then opened and
                // loses its holes.
                if (num2 < 2 || closed && num2 < 3)
                {
                    m_closed = false;
                    m_holes = null;
                    return false;
                }
                if (num4 >= num2)
                {
                    break;
                }
                num3 = index + 1;
                // For closed outlines the next index wraps. Once the tested index itself wraps to
                // 0, flag turns false so vertex 0 is tested once against the last vertex and the
                // loop ends.
                if (num3 >= num2)
                {
                    if (!closed)
                    {
                        break;
                    }
                    if (index >= num2)
                    {
                        index = index - num2;
                        flag = false;
                    }
                    num3 = num3 - num2;
                }
                pointArray = m_points;
                val = pointArray[num4];
                val3 = pointArray[index];
                val6 = pointArray[num3];
                flagArray = m_flags;
                if (flagArray == null)
                {
                    type = VertexType.Normal;
                }
                else
                {
                    type = flagArray[index];
                }
                // A vertex equal to the previous kept one is deleted, and the kept one is set to
                // Normal so it no longer starts a curve whose middle point is gone.
                if (val.distance(ref val3) < 1E-06)
                {
                    if (m_flags != null)
                    {
                        flags[num4] = VertexType.Normal;
                    }
                    delPoint(index);
                    continue;
                }
                if (type == VertexType.Fillet)
                {
                    // TryRemoveFillet may delete the fillet (or merge two arcs) and return true,
                    // in which case the same position is tested again; otherwise it may have
                    // turned the vertex Normal and the loop moves on.
                    if (TryRemoveFillet(index))
                    {
                        continue;
                    }
                }
                else if (!IsCurvedVertex(num4) && !IsCurvedVertex(num3) && val.distance(ref val6) > 1E-06 && new Ge3dLine(ref val, ref val6).lineSegmentContains(ref val3))
                {
                    // A middle vertex between two straight neighbours is removed when it lies on
                    // the segment between them: in (0,0),(1,0),(2,0),(2,1), point (1,0) goes and
                    // (2,0) is tested next.
                    delPoint(index);
                    continue;
                }
                num4 = index;
                index++;
            }
            while (flag);
            if (closed)
            {
                if (m_points.Length < 3)
                {
                    m_closed = false;
                    m_holes = null;
                }
                else
                {
                    // Closed outlines with a curved vertex 0 are rotated so exploding and
                    // conversion start at a corner.
                    this.RotateToCornerStart();
                }
            }
            List<Ge3dPolyline> list = m_holes;
            if (list != null)
            {
                num6 = 0;
                if (num6 < list.Count)
                {
                    do
                    {
                        // Holes are normalized on their own; their return values are not used.
                        m_holes[num6].normalize();
                        num6++;
                    }
                    while (num6 < m_holes.Count);
                }
            }
            return true;
        }

        /// <summary>
        /// Lighter form of normalize: it only removes coincident consecutive points and a duplicate
        /// closing point, then rotates closed outlines to a corner and recurses into holes. Return
        /// values and the small-outline rules match normalize.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool normalizeEqualPoint()
        {
            int index;
            int num2;
            int num4;
            Ge3dPoint val4;
            List<Ge3dPolyline> list;
            bool flag;
            int num5;
            int num6;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
            {
                return false;
            }
            num2 = pointArray.Length;
            if (num2 < 2)
            {
                return false;
            }
            Ge3dPoint val2 = pointArray[0];
            val4 = pointArray[1];
            Ge3dPoint val3;
            if (closed)
            {
                num5 = num2 - 1;
                val3 = m_points[num5];
                if (val2.distance(ref val3) < 1E-06)
                {
                    delPoint(num5);
                }
            }
            if (m_points.Length < 3)
            {
                if (val2.distance(ref val4) < 1E-06)
                {
                    delPoint(1);
                }
                m_closed = false;
                m_holes = null;
                return false;
            }
            num4 = 0;
            index = 1;
            flag = true;
            do
            {
                num2 = m_points.Length;
                if (num2 < 2 || closed && num2 < 3)
                {
                    m_closed = false;
                    m_holes = null;
                    return false;
                }
                if (num4 >= num2)
                {
                    break;
                }
                // Closed outlines wrap the tested index once to compare the last vertex with
                // vertex 0; open outlines stop at the end.
                if (index >= num2)
                {
                    if (!closed)
                    {
                        break;
                    }
                    index = index - num2;
                    flag = false;
                }
                pointArray = m_points;
                val2 = pointArray[num4];
                val4 = pointArray[index];
                if (val2.distance(ref val4) < 1E-06)
                {
                    if (m_flags != null)
                    {
                        // The kept vertex loses any curve flag, as in normalize.
                        flags[num4] = VertexType.Normal;
                    }
                    delPoint(index);
                    continue;
                }
                num4 = index;
                index++;
            }
            while (flag);
            if (closed)
            {
                if (m_points.Length < 3)
                {
                    m_closed = false;
                    m_holes = null;
                }
                else
                {
                    this.RotateToCornerStart();
                }
            }
            list = m_holes;
            if (list != null)
            {
                num6 = 0;
                if (num6 < list.Count)
                {
                    do
                    {
                        m_holes[num6].normalizeEqualPoint();
                        num6++;
                    }
                    while (num6 < m_holes.Count);
                }
            }
            return true;
        }

        /// <summary>
        /// True when both polylines lie on the same plane: their normals from the unique three
        /// points are parallel, and the other frame's origin t is within tol of this plane. Both
        /// need three non-collinear points.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool equalPlane(Ge3dPolyline poly, double tol)
        {
            double num;
            Ge3dPoint[] pointArray;
            Ge3dPoint[] pointArray2 = this.getUnique3points();
            pointArray = poly.getUnique3points();
            Ge3dMatrix matrix = Ge3dMatrix.FromPoints(ref pointArray2[0], ref pointArray2[1], ref pointArray2[2]);
            Ge3dMatrix matrix2 = Ge3dMatrix.FromPoints(ref pointArray[0], ref pointArray[1], ref pointArray[2]);
            if (!matrix.w.isParallel(ref matrix2.w))
            {
                return false;
            }
            num = new Ge3dPlane(matrix).distance(ref matrix2.t);
            double num2;
            if (num < 0.0)
            {
                num2 = -num;
            }
            else
            {
                num2 = num;
            }
            if (num2 > tol)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Locates pt against the closed outline in its own plane. Returns −1 if the deduplicated
        /// copy has under two points, if no frame can be built, or if pt is off the plane by tol or
        /// more. Otherwise returns the 2D isInside result.
        /// </summary>
        public int onPlane(Ge3dPoint pt, double tol)
        {
            Ge3dMatrix matrix;
            double num;
            double num2;
            Ge2dPoint point;
            Ge3dPolyline line = (Ge3dPolyline)Clone();
            line.normalizeEqualPoint();
            if (line.m_points.Length < 2)
            {
                return -1;
            }
            int num3 = -1;
            matrix = line.localToWorldMatrix();
            if (matrix != null)
            {
                num = new Ge3dPlane(matrix).distance(ref pt);
                if (num < 0.0)
                {
                    num2 = -num;
                }
                else
                {
                    num2 = num;
                }
                if (num2 < tol)
                {
                    // The frame is transposed to serve as world-to-local, then both the point and
                    // the copied outline are brought into plane coordinates so a 2D inside test
                    // can be used.
                    matrix.transpose();
                    pt.transformBy(matrix);
                    line.transformBy(matrix);
                    point = pt.as2dPoint();
                    num3 = line.as2dCurve().isInside(ref point);
                }
            }
            return num3;
        }

        /// <summary>
        /// Projects every point along direction onto plane, holes included. Returns false if a
        /// point's line misses the plane, leaving this outline's points unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool projectionWith(Ge3dPlane plane, Ge3dPoint direction)
        {
            int index;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
            {
                return false;
            }
            int length = pointArray.Length;
            if (length < 1)
            {
                return false;
            }
            Ge3dPoint[] pointArray2 = new Ge3dPoint[length];
            for (index = 0; index < length; index++)
            {
                Ge3dPoint point2 = m_points[index] + direction;
                Ge3dLine line = new Ge3dLine(ref m_points[index], ref point2);
                Ge3dPoint point = new Ge3dPoint();
                // Each point's projection line runs from the point through point + direction; the
                // intersection replaces it in a new array.
                if (plane.intersectWith(line, ref point))
                {
                    pointArray2[index].x = point.x;
                    pointArray2[index].y = point.y;
                    pointArray2[index].z = point.z;
                    continue;
                }
                return false;
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        // Holes are projected, each in place, before this outline's array is
                        // swapped in, so a failing hole returns false with earlier holes already
                        // moved.
                        if (!m_holes[index].projectionWith(plane, direction))
                        {
                            return false;
                        }
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            m_points = pointArray2;
            return true;
        }

        /// <summary>
        /// True when both ends of line lie within tol of one segment of the flattened outline,
        /// including the closing segment for closed outlines. For segment (0,0)–(10,0), line
        /// (2,0)–(5,0) touches, while (2,0)–(5,1) with tol 0.1 does not.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool touches(Ge3dLine line, double tol)
        {
            int index;
            Ge3dPoint[] pointArray;
            double num;
            double num2;
            int num3;
            Ge3dLine line2;
            Ge3dBox box;
            Ge3dBox box2;
            Ge3dPoint[] pointArray2 = m_points;
            if (pointArray2 == null)
                return false;
            if (pointArray2.Length < 2)
                return false;
            box = new Ge3dBox();
            box2 = new Ge3dBox();
            boundingBox(box, null);
            line.boundingBox(box2, null);
            // A bounding-box test first rejects far-away lines before any segment work.
            if (!box.intersectsOrTouches(box2))
                return false;
            Ge3dPoint point2 = line.startPoint;
            Ge3dPoint point = line.endPoint;
            // Curved parts are flattened to tol so the test works on straight segments only.
            pointArray = asLineSegments(tol);
            num3 = pointArray.Length;
            index = 0;
            if (index < (num3 - 1))
            {
                do
                {
                    line2 = new Ge3dLine(ref pointArray[index], ref pointArray[index + 1]);
                    num2 = line2.lineSegmentDistance(ref point2);
                    num = line2.lineSegmentDistance(ref point);
                    if (num2 < tol && num < tol)
                        return true;
                    index++;
                }
                while (index < (num3 - 1));
            }
            if (closed)
            {
                // The closing segment runs between the last and first flattened points.
                line2 = new Ge3dLine(ref pointArray[0], ref pointArray[num3 - 1]);
                num2 = line2.lineSegmentDistance(ref point2);
                num = line2.lineSegmentDistance(ref point);
                if (num2 < tol && num < tol)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when some segment of poly, including its closing one, has both ends within tol of
        /// one segment of this outline, including this outline's closing one. Fewer than two points
        /// on either side gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool touches(Ge3dPolyline poly, double tol)
        {
            int index;
            Ge3dPoint[] pointArray;
            double num;
            double num2;
            int num3;
            int num4;
            int num5;
            Ge3dPoint[] pointArray2;
            Ge3dLine line;
            Ge3dLine line2;
            Ge3dBox box;
            Ge3dBox box2;
            Ge3dPoint[] pointArray3 = m_points;
            if (pointArray3 == null)
                return false;
            if (pointArray3.Length < 2)
                return false;
            pointArray2 = poly.m_points;
            if (pointArray2 == null)
                return false;
            if (pointArray2.Length < 2)
                return false;
            box = new Ge3dBox();
            box2 = new Ge3dBox();
            // Boxes are compared first; the quadratic segment search runs only for overlapping
            // shapes.
            boundingBox(box, null);
            poly.boundingBox(box2, null);
            if (!box.intersectsOrTouches(box2))
                return false;
            pointArray = asLineSegments(tol);
            pointArray2 = poly.asLineSegments(tol);
            num5 = pointArray.Length;
            num3 = pointArray2.Length;
            num4 = 0;
            if (num4 < (num5 - 1))
            {
                do
                {
                    line2 = new Ge3dLine(ref pointArray[num4], ref pointArray[num4 + 1]);
                    index = 0;
                    if (index < (num3 - 1))
                    {
                        do
                        {
                            num2 = line2.lineSegmentDistance(ref pointArray2[index]);
                            num = line2.lineSegmentDistance(ref pointArray2[index + 1]);
                            if (num2 < tol && num < tol)
                                return true;
                            index++;
                        }
                        while (index < (num3 - 1));
                    }
                    if (poly.closed)
                    {
                        num2 = line2.lineSegmentDistance(ref pointArray2[0]);
                        num = line2.lineSegmentDistance(ref pointArray2[num3 - 1]);
                        if (num2 < tol && num < tol)
                            return true;
                    }
                    num4++;
                }
                while (num4 < (num5 - 1));
            }
            if (closed)
            {
                line = new Ge3dLine(ref pointArray[0], ref pointArray[num5 - 1]);
                index = 0;
                if (index < (num3 - 1))
                {
                    do
                    {
                        num2 = line.lineSegmentDistance(ref pointArray2[index]);
                        num = line.lineSegmentDistance(ref pointArray2[index + 1]);
                        if ((num2 < tol) && (num < tol))
                        {
                            return true;
                        }
                        index++;
                    }
                    while (index < (num3 - 1));
                }
                if (poly.closed)
                {
                    num2 = line.lineSegmentDistance(ref pointArray2[0]);
                    num = line.lineSegmentDistance(ref pointArray2[num3 - 1]);
                    if ((num2 < tol) && (num < tol))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Centre of the 3D bounding box with skins applied; this is not an area centroid (see
        /// balancePoint).
        /// </summary>
        public Ge3dPoint centerPoint()
        {
            Ge3dBox box = new Ge3dBox();
            boundingBox(box, null);
            return box.center();
        }

        /// <summary>
        /// Area centroid of a closed outline with at least three points; otherwise a point built
        /// from NaN. area is filled by the 2D polyline's balancePoint.
        /// </summary>
        public Ge3dPoint balancePoint(ref double area)
        {
            Ge3dMatrix matrix;
            Ge3dPolyline line;
            Ge3dPoint[] pointArray;
            Ge3dPoint ge2;
            Ge3dPoint ge;
            Ge3dMatrix matrix2;
            Ge3dPoint ge4;
            if (!this.m_closed)
            {
                ge = new Ge3dPoint(double.NaN);
                return ge;
            }
            pointArray = this.m_points;
            if (pointArray == null)
            {
                ge4 = new Ge3dPoint(double.NaN);
                return ge4;
            }
            if (pointArray.Length < 3)
            {
                ge2 = new Ge3dPoint(double.NaN);
                return ge2;
            }
            matrix = localToWorldMatrix();
            if (matrix != null)
            {
                // A tilted plane is moved into its local frame (the transpose serves as inverse),
                // solved in 2D, and the result mapped back by the frame.
                if (!matrix.w.isParallel(ref Ge3dPoint.UnitZ))
                {
                    matrix2 = matrix.transposedCopy();
                    line = (Ge3dPolyline)Clone();
                    line.transformBy(matrix2);
                    ge = (Ge3dPoint)((Ge2dPolyline)line.as2dCurve()).balancePoint(ref area);
                    ge.transformBy(matrix);
                    return ge;
                }
                // A plane parallel to XY is solved in 2D directly, and the frame origin's z is put
                // back onto the result.
                ge2 = (Ge3dPoint)((Ge2dPolyline)this.as2dCurve()).balancePoint(ref area);
                ge2.z = matrix.t.z;
                return ge2;
            }
            // Without a frame (collinear points) the 2D result is returned as is.
            return (Ge3dPoint)((Ge2dPolyline)this.as2dCurve()).balancePoint(ref area);
        }

        /// <summary>
        /// Gives every vertex the same kind, holes included. Normal removes the flags array, and
        /// any other kind creates one if needed, matching the rule that null flags mean all Normal.
        /// </summary>
        public void setFlagAll(VertexType type)
        {
            int index;
            if (m_flags == null)
            {
                if (type != VertexType.Normal)
                {
                    this.m_flags = new VertexType[this.m_points.Length];
                }
            }
            else if (type == VertexType.Normal)
            {
                this.m_flags = null;
            }
            VertexType[] flagArray = m_flags;
            if (flagArray != null)
            {
                index = 0;
                if (index < flagArray.Length)
                {
                    do
                    {
                        m_flags[index] = type;
                        index++;
                    }
                    while (index < m_flags.Length);
                }
            }
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        holes[index].setFlagAll(type);
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
        }

        /// <summary>
        /// Merges runs of Break vertices into their first vertex, then turns every Break into
        /// Normal. It needs flags and at least three points; otherwise nothing changes and holes
        /// are not visited either.
        /// </summary>
        public void deleteBreakPoints()
        {
            int index;
            int num3;
            List<Ge3dPolyline> list;
            int num4;
            List<double> list2;
            int num5;
            VertexType type2;
            Ge3dPoint[] pointArray2 = m_points;
            if (((pointArray2 != null) && (m_flags != null)))
            {
                num5 = pointArray2.Length;
                if (num5 >= 3)
                {
                    List<Ge3dPoint> list3 = new List<Ge3dPoint>(pointArray2);
                    List<VertexType> list4 = new List<VertexType>(m_flags);
                    list2 = null;
                    double[] weightArray = m_weights;
                    if (weightArray != null)
                    {
                        list2 = new List<double>(weightArray);
                    }
                    type2 = m_flags[num5 - 1];
                    // Walking backwards keeps earlier indices valid while later ones are removed.
                    // Flags N,B,B,B,N lose vertices 3 and then 2, leaving N,B,N, which the next
                    // loop turns into N,N,N.
                    for (index = (num5 - 2); index >= 0; index--)
                    {
                        VertexType type = m_flags[index];
                        if ((type == VertexType.Break) && (type2 == VertexType.Break))
                        {
                            list3.RemoveAt(index + 1);
                            list4.RemoveAt(index + 1);
                            if (list2 != null)
                            {
                                list2.RemoveAt(index + 1);
                            }
                        }
                        type2 = type;
                    }
                    num4 = 0;
                    if (num4 < list4.Count)
                    {
                        do
                        {
                            if (list4[num4] == VertexType.Break)
                            {
                                list4[num4] = VertexType.Normal;
                            }
                            num4++;
                        }
                        while (num4 < list4.Count);
                    }
                    m_points = list3.ToArray();
                    this.m_flags = list4.ToArray();
                    // The weight list exists only when weights did, so both are rebuilt together.
                    if (this.m_weights != null)
                    {
                        m_weights = list2.ToArray();
                    }
                    list = m_holes;
                    if (list != null)
                    {
                        num3 = 0;
                        if (num3 < list.Count)
                        {
                            do
                            {
                                this.m_holes[num3].deleteBreakPoints();
                                num3++;
                            }
                            while (num3 < m_holes.Count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a planar surface a straight outline is split by Ge3dPolygonDivider, giving null when
        /// that yields nothing; curved outlines and non-planar surfaces use the base
        /// implementation.
        /// </summary>
        public override List<GeCurve> divisionOfFace(Ge3dSurface surface)
        {
            if (surface.isPlane())
            {
                if (!isLineSegments())
                {
                    return base.divisionOfFace(surface);
                }
                var lstTo = new Ge3dPolygonDivider(this, (Ge3dPlane)surface).doDivide2Result();
                if (lstTo != null && lstTo.Count >= 1)
                {
                    var collection = new List<GeCurve>(lstTo.Count);
                    foreach (Ge3dPolyline o in lstTo)
                    {
                        collection.Add(o);
                    }
                    return collection;
                }
                return null;
            }
            return base.divisionOfFace(surface);
        }

        /// <summary>
        /// Straight outlines are written directly as a 2D Ellano polyline in the local coordinates
        /// of m's plane; curved ones use the base implementation. z is dropped after
        /// localCoordinate.
        /// </summary>
        public override Ellano2dCompositeCurve projectEllano2dCompositeCurve(Ge3dMatrix m)
        {
            int index;
            int num2;
            if (!isLineSegments())
            {
                return base.projectEllano2dCompositeCurve(m);
            }
            num2 = m_points.Length;
            var typeFS2 = new List<EllanoPoint>(num2);
            var plane = new Ge3dPlane(m);
            Ge3dPoint point;
            for (index = 0; index < num2; index++)
            {
                point = m_points[index];
                plane.localCoordinate(ref point);
                typeFS2.Add(new Ellano2dPoint(point.x, point.y));
            }
            var curve = new Ellano2dPolyline(typeFS2, m_closed);
            var typeFS = new List<EllanoTrimmedCurve>(1);
            // The trimmed curve starts at parameter 0 with an increase equal to the point count.
            var item = Ellano2dTrimmedCurve.StartIncrease(curve, 0.0, (double)num2);
            typeFS.Add(item);
            return new Ellano2dCompositeCurve(typeFS, m_closed);
        }

        /// <summary>
        /// The 2D form is taken from the skinned copy, so skins are included.
        /// </summary>
        public override Ge2dCurve as2dCurve()
        {
            return new Ge2dPolyline((Ge3dPolyline)applySkin());
        }

        /// <summary>
        /// Returns this instance itself, not a copy.
        /// </summary>
        public override Ge3dPolyline asPolyline()
        {
            return this;
        }

        /// <summary>
        /// Flattens the skinned outline to points within tol; holes are not included. Straight
        /// outlines return their stored points unskinned, and closed ones do not repeat point 0.
        /// </summary>
        public override Ge3dPoint[] asLineSegments(double tol)
        {
            int index;
            Ge3dPoint[] pointArray2;
            Ge3dPoint[] pointArray;
            List<Ge3dPoint> list = new List<Ge3dPoint>(this.m_points.Length);
            if (this.isLineSegments())
            {
                index = 0;
                pointArray2 = this.m_points;
                if (index < pointArray2.Length)
                {
                    do
                    {
                        list.Add(pointArray2[index]);
                        index++;
                        pointArray2 = this.m_points;
                    }
                    while (index < pointArray2.Length);
                }
            }
            else
            {
                List<Ge3dCurve> list2 = new List<Ge3dCurve>(this.m_points.Length);
                ((Ge3dPolyline)this.applySkin()).ExplodeInto(list2);
                index = 0;
                if (index < list2.Count)
                {
                    do
                    {
                        pointArray = list2[index].asLineSegments(tol);
                        if (pointArray != null)
                        {
                            // Each piece after the first starts where the previous one ended, so
                            // its first point is skipped: pieces [A,B] and [B,C,D] join as
                            // A,B,C,D.
                            int num3 = (index != 0) ? 1 : 0;
                            if (num3 < pointArray.Length)
                            {
                                do
                                {
                                    list.Add(pointArray[num3]);
                                    num3++;
                                }
                                while (num3 < pointArray.Length);
                            }
                        }
                        index++;
                    }
                    while (index < list2.Count);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns this when no Bezier vertex exists here or in any hole; otherwise a copy in which
        /// curves are rebuilt as basic pieces at tol.
        /// </summary>
        public override Ge3dCurve asBasicCurve(double tol)
        {
            if (isBasicCurve())
            {
                int index;
                var typeFS = m_holes;
                if (typeFS != null)
                {
                    for (index = 0; index < m_holes.Count; index++)
                    {
                        if (!m_holes[index].isBasicCurve())
                        {
                            return approximateFilletCurve(tol);
                        }
                    }
                }
                return this;
            }
            return approximateFilletCurve(tol);
        }

        /// <summary>
        /// NURBS interpolated through the flattened points, closed if this outline is.
        /// </summary>
        public Ge3dNurbsCurve interpolateNurbsCurve(double tol)
        {
            return Ge3dNurbsCurve.Interpolate(asLineSegments(tol), m_closed);
        }

        /// <summary>
        /// NURBS fitted to the flattened points within tol, closed if this outline is.
        /// </summary>
        public Ge3dNurbsCurve approximateNurbsCurve(double tol)
        {
            return Ge3dNurbsCurve.Approximate(asLineSegments(tol), m_closed, tol);
        }

        /// <summary>
        /// Round-trips the outline and each hole through Ellano: asEllanoCurve, then
        /// asBasicCompositeCurve(tol), then FromEllano. addHole attaches the converted holes with
        /// this result's obj.
        /// </summary>
        public Ge3dPolyline approximateFilletCurve(double tol)
        {
            EllanoCurve a;
            EllanoCompositeCurve curve2;
            int index;
            a = asEllanoCurve();
            curve2 = a.asBasicCompositeCurve(tol);
            Ge3dPolyline line = FromEllano(curve2);
            var typeFS = m_holes;
            if (typeFS != null)
            {
                index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        a = m_holes[index].asEllanoCurve();
                        curve2 = a.asBasicCompositeCurve(tol);
                        line.addHole(FromEllano(curve2));
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            return line;
        }

        /// <summary>
        /// Returns this when it is already straight; otherwise a new polyline of flattened points
        /// with the closing duplicate removed, and holes flattened recursively.
        /// </summary>
        public Ge3dPolyline asPolylineSegments()
        {
            Ge3dPoint[] pointArray = null;
            if (this.isLineSegments())
            {
                return this;
            }
            double tol = Tolerance2.Tol;
            pointArray = asLineSegments(tol);
            int length = pointArray.Length;
            // Flattening a closed curve ends back at its start, so that repeated point is dropped
            // to follow the closure rule.
            if (m_closed && pointArray[0].Equals(ref pointArray[length - 1], 1E-06))
            {
                Array.Resize<Ge3dPoint>(ref pointArray, length - 1);
            }
            Ge3dPolyline line = new Ge3dPolyline(pointArray, m_closed);
            var typeFS = m_holes;
            if (typeFS != null)
            {
                int index = 0;
                if (index < typeFS.Count)
                {
                    do
                    {
                        line.addHole(m_holes[index].asPolylineSegments());
                        index++;
                    }
                    while (index < m_holes.Count);
                }
            }
            return line;
        }

        /// <summary>
        /// Converts to an Ellano curve using skinned points: a plain polyline when no vertex is
        /// curved, otherwise a composite of polyline, arc and rational Bezier sections. Returns
        /// null for null points.
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            int num2 = 0;
            int index = 0;
            int num9 = 0;
            List<EllanoPoint> list;
            List<EllanoTrimmedCurve> list2;
            int num;
            VertexType[] flagArray;
            Ge3dPolyline polyline;
            int count;
            if (m_points == null)
            {
                return null;
            }
            polyline = (Ge3dPolyline)applySkin();
            count = m_points.Length;
            // isCompositeCurve being false covers null flags, so the branch below can index
            // m_flags freely.
            if (!this.isCompositeCurve())
            {
                var ge = new List<EllanoPoint>(count);
                int num10 = 0;
                if (num10 < count)
                {
                    do
                    {
                        ge.Add((EllanoPoint)polyline.m_points[num10]);
                        num10++;
                    }
                    while (num10 < count);
                }
                return new Ellano3dPolyline(ge, m_closed);
            }
            list = new List<EllanoPoint>(count);
            list2 = new List<EllanoTrimmedCurve>();
            // list collects the running straight points. A curve vertex flushes it as an open
            // polyline section if it holds at least two points, then emits its own section; the
            // curve's end vertex starts the next run.
            for (num = 0; num < count; num++)
            {
                switch (m_flags[num])
                {
                    case VertexType.Bezier:
                        {
                            // A Bezier vertex that ClassifyBezierNeighbours cannot place (result
                            // 0) is kept as an ordinary polyline point.
                            int flag = this.ClassifyBezierNeighbours(num, ref num2, ref index, ref num9);
                            if (flag == 0)
                            {
                                list.Add((EllanoPoint)polyline.m_points[num]);
                                break;
                            }
                            if (list.Count > 1)
                            {
                                AddOpenPolylineSection(list2, list);
                            }
                            list = new List<EllanoPoint>(flag + 1);
                            double[] weights = null;
                            list.Add((EllanoPoint)polyline.m_points[num2]);
                            list.Add((EllanoPoint)polyline.m_points[num]);
                            list.Add((EllanoPoint)polyline.m_points[index]);
                            var weightArray = m_weights;
                            if (weightArray != null)
                            {
                                // Weights are taken from the stored array by the same indices as
                                // the control points, with one entry per control point.
                                weights = new double[flag + 1];
                                weights[0] = weightArray[num2];
                                weights[1] = m_weights[num];
                                weights[2] = m_weights[index];
                            }
                            if (flag == 3)
                            {
                                list.Add((EllanoPoint)polyline.m_points[num9]);
                                weightArray = m_weights;
                                if (weightArray != null)
                                {
                                    weights[3] = weightArray[num9];
                                }
                                // For a cubic the second control point is consumed here so the
                                // loop continues at the end point.
                                num++;
                            }
                            AddRationalBezierSection(list2, list, weights);
                            list = new List<EllanoPoint>(count);
                            break;
                        }
                    case VertexType.Fillet:
                        // A Fillet without two Normal neighbours is treated as a straight-line
                        // vertex.
                        if (!this.HasNormalNeighbours(num, ref num2, ref index))
                        {
                            list.Add((EllanoPoint)polyline.m_points[num]);
                            break;
                        }
                        if (list.Count > 1)
                        {
                            AddOpenPolylineSection(list2, list);
                        }
                        // The arc runs through the previous vertex, the fillet vertex and the next
                        // vertex; AddArcSection drops it if the three points give no arc.
                        AddArcSection(list2, (Ellano3dPoint)polyline.m_points[num2], (Ellano3dPoint)polyline.m_points[num], (Ellano3dPoint)polyline.m_points[index]);
                        list = new List<EllanoPoint>(count);
                        break;
                    default:
                        list.Add((EllanoPoint)polyline.m_points[num]);
                        break;
                }
            }
            num2 = 0;
            index = count - 1;
            // For a closed outline whose first and last vertices are both straight, the closing
            // straight piece is completed by adding point 0 after the last point, unless the two
            // coincide.
            if (m_closed)
            {
                flagArray = m_flags;
                VertexType type2 = flagArray[0];
                if (type2 != VertexType.Fillet && type2 != VertexType.Bezier)
                {
                    type2 = flagArray[index];
                    if ((type2 != VertexType.Fillet) && (type2 != VertexType.Bezier))
                    {
                        if (list.Count == 0)
                        {
                            list.Add((EllanoPoint)polyline.m_points[index]);
                        }
                        var pointArray = polyline.m_points;
                        if (!pointArray[num2].Equals(ref pointArray[index], 1E-06))
                        {
                            list.Add((EllanoPoint)polyline.m_points[num2]);
                        }
                    }
                }
            }
            if (list.Count > 1)
            {
                AddOpenPolylineSection(list2, list);
            }
            return new Ellano3dCompositeCurve(list2, m_closed);
        }

        /// <summary>
        /// Builds a planar Ellano surface bounded by the skinned outline projected into m's plane,
        /// with its closed holes as inner boundaries. Returns null for open outlines, a null m, or
        /// a failed outer projection.
        /// </summary>
        public EllanoSurface asEllanoSurface(Ge3dMatrix m)
        {
            if (!closed)
            {
                return null;
            }
            if (m == null)
            {
                return null;
            }
            int index;
            Ge3dPolyline normalizeBezierMap = (Ge3dPolyline)applySkin();
            int num2;
            List<Ellano2dCompositeCurve> list;
            Ellano2dCompositeCurve item;
            List<Ge3dPolyline> typeFS;
            Ellano2dCompositeCurve curve6;
            // The Ellano plane takes its location from m.t, its axis from m.w and its reference
            // direction from m.u.
            var axisPlane = new Ellano3dPlane((Ellano3dPoint)m.t, (Ellano3dPoint)m.w, (Ellano3dPoint)m.u);
            curve6 = normalizeBezierMap.projectEllano2dCompositeCurve(m);
            if (curve6 == null)
            {
                return null;
            }
            list = null;
            typeFS = normalizeBezierMap.m_holes;
            if (typeFS != null)
            {
                num2 = typeFS.Count;
                list = new List<Ellano2dCompositeCurve>(num2);
                index = 0;
                if (index < num2)
                {
                    do
                    {
                        // Open holes are skipped rather than failing the whole surface.
                        if (normalizeBezierMap.m_holes[index].closed)
                        {
                            item = normalizeBezierMap.m_holes[index].projectEllano2dCompositeCurve(m);
                            if (item != null)
                            {
                                list.Add(item);
                            }
                        }
                        index++;
                    }
                    while (index < num2);
                }
            }
            return new Ellano3dCurveBoundedSurface(axisPlane, curve6, list);
        }

        /// <summary>
        /// Uses the outline's own frame; when localToWorldMatrix returns null, the overload above
        /// returns null.
        /// </summary>
        public override EllanoSurface asEllanoSurface()
        {
            var local = localToWorldMatrix();
            return asEllanoSurface(local);
        }

        /// <summary>
        /// Predicts whether FromEllano can convert the entity. Lines, polylines and trimmed curves
        /// over supported types pass, as do composites whose segments all pass. Curve-bounded
        /// surfaces pass only on a plane with convertible boundaries; points and other surfaces
        /// fail.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool TestFromEllano(EllanoGeometry entity)
        {
            int index;
            if (entity.isCurve())
            {
                if (CanConvertCurve((EllanoCurve)entity))
                {
                    return true;
                }
                return ((EllanoCurve)entity).isCompositeCurve() && CanConvertCompositeCurve((EllanoCompositeCurve)entity);
            }
            if (entity.isPoint())
            {
                return false;
            }
            if (((EllanoSurface)entity).isCurveBoundedSurface())
            {
                if (!((Ellano3dCurveBoundedSurface)entity).basisSurface.isPlane())
                {
                    return false;
                }
                if (!CanConvertCompositeCurve((EllanoCompositeCurve)((Ellano3dCurveBoundedSurface)entity).outerBoundary))
                {
                    return false;
                }
                if (((Ellano3dCurveBoundedSurface)entity).innerBoundaries != null)
                {
                    index = 0;
                    if (index < ((Ellano3dCurveBoundedSurface)entity).innerBoundaries.Count)
                    {
                        do
                        {
                            if (!CanConvertCompositeCurve((EllanoCompositeCurve)((Ellano3dCurveBoundedSurface)entity).innerBoundaries[index]))
                            {
                                return false;
                            }
                            index++;
                        }
                        while (index < ((Ellano3dCurveBoundedSurface)entity).innerBoundaries.Count);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes version 0, then the point count and points, the flag count and one byte per flag,
        /// the weight count and doubles, the closed flag, and the hole count followed by each hole
        /// in the same format. A null array is written as count 0.
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            StObject.WriteVersionNumber(writer, 0);
            int num;
            int index;
            List<Ge3dPolyline> typeFS;
            double[] weightArray;
            VertexType[] flagArray;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                num = pointArray.Length;
                StObject.Write7BitEncodedInt(writer, num);
                index = 0;
                if (index < num)
                {
                    do
                    {
                        m_points[index].writeTo(writer);
                        index++;
                    }
                    while (index < num);
                }
            }
            flagArray = m_flags;
            if (flagArray == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                num = flagArray.Length;
                StObject.Write7BitEncodedInt(writer, num);
                index = 0;
                if (index < num)
                {
                    do
                    {
                        writer.Write((byte)m_flags[index]);
                        index++;
                    }
                    while (index < num);
                }
            }
            weightArray = m_weights;
            if (weightArray == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                num = weightArray.Length;
                StObject.Write7BitEncodedInt(writer, num);
                index = 0;
                if (index < num)
                {
                    do
                    {
                        writer.Write(m_weights[index]);
                        index++;
                    }
                    while (index < num);
                }
            }
            writer.Write(m_closed);
            typeFS = m_holes;
            if (typeFS == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                num = typeFS.Count;
                StObject.Write7BitEncodedInt(writer, num);
                index = 0;
                if (index < num)
                {
                    do
                    {
                        m_holes[index].writeTo(writer);
                        index++;
                    }
                    while (index < num);
                }
            }
        }

        /// <summary>
        /// Reads the layout writeTo produces. A count of 0 leaves the field untouched, so reading
        /// into a fresh polyline keeps that array null.
        /// </summary>
        public override void readFrom(BinaryReader reader)
        {
            int num5;
            int num;
            int num2;
            int num3;
            int index;
            StObject.ReadVersionNumber(reader);
            int num4 = StObject.Read7BitEncodedInt(reader);
            if (num4 > 0)
            {
                m_points = new Ge3dPoint[num4];
                index = 0;
                if (index < num4)
                {
                    do
                    {
                        m_points[index].readFrom(reader);
                        index++;
                    }
                    while (index < num4);
                }
            }
            num3 = StObject.Read7BitEncodedInt(reader);
            if (num3 > 0)
            {
                m_flags = new VertexType[num3];
                num2 = 0;
                if (num2 < num3)
                {
                    do
                    {
                        // Each flag byte is cast straight to VertexType.
                        this.m_flags[num2] = (VertexType)reader.ReadByte();
                        num2++;
                    }
                    while (num2 < num3);
                }
            }
            num = StObject.Read7BitEncodedInt(reader);
            if (num > 0)
            {
                m_weights = new double[num];
                num5 = 0;
                if (num5 < num)
                {
                    do
                    {
                        m_weights[num5] = reader.ReadDouble();
                        num5++;
                    }
                    while (num5 < num);
                }
            }
            m_closed = reader.ReadBoolean();
            index = StObject.Read7BitEncodedInt(reader);
            if (index > 0)
            {
                m_holes = new List<Ge3dPolyline>(index);
                int num6 = index;
                do
                {
                    // Each hole is read into a new, empty polyline by the same method.
                    Ge3dPolyline line = new Ge3dPolyline();
                    line.readFrom(reader);
                    m_holes.Add(line);
                    num6--;
                }
                while (num6 > 0);
            }
        }

        /// <summary>
        /// Same field order as writeTo but without a version number and with the faster point
        /// format. Everything goes into a memory buffer first, then is handed to WriteToBlock;
        /// readFromSpeed reads a 7-bit byte count and then that many bytes.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            int index;
            int num3;
            using (var output = new MemoryStream(0x60))
            {
                using (var writer2 = new BinaryWriter(output, StSystem.Encoding))
                {
                    List<Ge3dPolyline> typeFS;
                    double[] weightArray;
                    VertexType[] flagArray;
                    Ge3dPoint[] pointArray = m_points;
                    if (pointArray == null)
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }
                    else
                    {
                        num3 = pointArray.Length;
                        StObject.Write7BitEncodedInt(writer2, num3);
                        index = 0;
                        if (index < num3)
                        {
                            do
                            {
                                m_points[index].writeToSpeed(writer2);
                                index++;
                            }
                            while (index < num3);
                        }
                    }
                    flagArray = m_flags;
                    if (flagArray == null)
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }
                    else
                    {
                        num3 = flagArray.Length;
                        StObject.Write7BitEncodedInt(writer2, num3);
                        index = 0;
                        if (index < num3)
                        {
                            do
                            {
                                writer2.Write((byte)this.m_flags[index]);
                                index++;
                            }
                            while (index < num3);
                        }
                    }
                    weightArray = this.m_weights;
                    if (weightArray == null)
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }
                    else
                    {
                        num3 = weightArray.Length;
                        StObject.Write7BitEncodedInt(writer2, num3);
                        index = 0;
                        if (index < num3)
                        {
                            do
                            {
                                writer2.Write(this.m_weights[index]);
                                index++;
                            }
                            while (index < num3);
                        }
                    }
                    writer2.Write(m_closed);
                    typeFS = this.m_holes;
                    if (typeFS == null)
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }
                    else
                    {
                        num3 = typeFS.Count;
                        StObject.Write7BitEncodedInt(writer2, num3);
                        index = 0;
                        if (index < num3)
                        {
                            do
                            {
                                m_holes[index].writeToSpeed(writer2);
                                index++;
                            }
                            while (index < num3);
                        }
                    }
                    // Writing as one block lets the reader consume this whole object even when it
                    // cannot parse every field.
                    StObject.WriteToBlock(writer2, writer);
                }
            }
        }

        /// <summary>
        /// Reads the block written by writeToSpeed: a 7-bit length, then that many bytes, parsed
        /// from a private memory stream.
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            int index;
            int num3;
            Ge3dPolyline polyline;
            int num4 = StObject.Read7BitEncodedInt(reader);
            // The outer reader moves past the whole block here, so the next object starts in the
            // right place whatever happens inside.
            using (var input = new MemoryStream(reader.ReadBytes(num4)))
            {
                using (var reader2 = new BinaryReader(input, StSystem.Encoding))
                {
                    // A block that ends early raises EndOfStreamException, which is swallowed:
                    // fields read so far are kept and the rest stay as they were.
                    try
                    {
                        num3 = StObject.Read7BitEncodedInt(reader2);
                        if (num3 > 0)
                        {
                            m_points = new Ge3dPoint[num3];
                            index = 0;
                            while (index < num3)
                            {
                                m_points[index].readFromSpeed(reader2, model);
                                index++;
                            }
                        }
                        num3 = StObject.Read7BitEncodedInt(reader2);
                        if (num3 > 0)
                        {
                            m_flags = new VertexType[num3];
                            index = 0;
                            while (index < num3)
                            {
                                m_flags[index] = (VertexType)reader2.ReadByte();
                                index++;
                            }
                        }
                        num3 = StObject.Read7BitEncodedInt(reader2);
                        if (num3 > 0)
                        {
                            m_weights = new double[num3];
                            index = 0;
                            while (index < num3)
                            {
                                m_weights[index] = reader2.ReadDouble();
                                index++;
                            }
                        }
                        this.m_closed = reader2.ReadBoolean();
                        num3 = StObject.Read7BitEncodedInt(reader2);
                        if (num3 > 0)
                        {
                            this.m_holes = new List<Ge3dPolyline>(num3);
                            index = 0;
                            while (index < num3)
                            {
                                polyline = new Ge3dPolyline();
                                polyline.readFromSpeed(reader2, model);
                                this.m_holes.Add(polyline);
                                index++;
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
        /// Emits the Bezier piece whose control vertex is index into the buffer, subdivided to tol,
        /// and returns 2 or 3 for a quadratic or cubic. When the vertex cannot be placed (0) it is
        /// added as a plain Normal vertex instead.
        /// </summary>
        int AddSubdividedSegment(GbGraphicsWork buffer, Ge3dPoint[] points, int index, double tol)
        {
            int num;
            double[] numArray;
            Ge3dPoint[] pointArray;
            double[] numArray2;
            int num2;
            int num4 = 0;
            int num5 = 0;
            int num6 = 0;
            num2 = ClassifyBezierNeighbours(index, ref num4, ref num5, ref num6);
            if (num2 != 0)
            {
                pointArray = new Ge3dPoint[4];
                numArray = new double[4];
                pointArray[0] = points[num4];
                pointArray[1] = points[index];
                pointArray[2] = points[num5];
                numArray2 = m_weights;
                if (numArray2 == null)
                {
                    numArray[0] = 1.0;
                    numArray[1] = 1.0;
                    numArray[2] = 1.0;
                }
                else
                {
                    // Missing weights are read as 1.0; otherwise each control point takes its
                    // stored weight.
                    numArray[0] = numArray2[num4];
                    numArray[1] = m_weights[index];
                    numArray[2] = m_weights[num5];
                }
                if (num2 == 3)
                {
                    pointArray[3] = points[num6];
                    numArray2 = m_weights;
                    if (numArray2 == null)
                    {
                        numArray[3] = 1.0;
                    }
                    else
                    {
                        numArray[3] = numArray2[num6];
                    }
                }
                num = buffer.count;
                // The piece's start point is added with Break unless the buffer already ends on
                // that point within 1E-06, so the subdivided curve joins the outline without a
                // doubled vertex.
                if (((num == 0) || !buffer.vertices[num - 1].Equals(ref pointArray[0], 1E-06)))
                {
                    buffer.addPoint(ref pointArray[0], VertexType.Break);
                }
                // The first argument is the control-point count: 3 for a quadratic, 4 for a cubic.
                Ge3dBezierCurve.SubdivideBezier(num2 + 1, pointArray, numArray, buffer, tol, GeGeometry.BEZIER_DIV);
                return num2;
            }
            // The same two global locks as expand, in the same order, guard this buffer write.
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    buffer.addPoint(ref points[index], VertexType.Normal);
                }
            }
            return num2;
        }

        /// <summary>
        /// True when index has both a previous and a next vertex and both are Normal; the indices
        /// are returned through nPrv and nNxt. m_flags must not be null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool HasNormalNeighbours(int index, ref int nPrv, ref int nNxt)
        {
            nPrv = prevPointIndex(index);
            int num = nextPointIndex(index);
            nNxt = num;
            if (nPrv >= 0 && num >= 0)
            {
                var flagArray2 = this.m_flags;
                if (flagArray2[nPrv] == VertexType.Normal && flagArray2[num] == VertexType.Normal)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Decides how a Bezier vertex is used: 2 when both neighbours are Normal (quadratic), 3
        /// when the previous vertex is Normal, the next is Bezier and the one after is Normal
        /// (cubic), and 0 otherwise or when a neighbour is missing. nNxtNxt is set only when the
        /// quadratic test fails.
        /// </summary>
        int ClassifyBezierNeighbours(int index, ref int nPrv, ref int nNxt, ref int nNxtNxt)
        {
            VertexType[] flagArray;
            VertexType[] flagArray2;
            int num2;
            nPrv = prevPointIndex(index);
            int num = nextPointIndex(index);
            nNxt = num;
            if (nPrv >= 0 && num >= 0)
            {
                flagArray2 = m_flags;
                if (flagArray2[nPrv] == VertexType.Normal && flagArray2[num] == VertexType.Normal)
                {
                    return 2;
                }
                num2 = nextPointIndex(num);
                nNxtNxt = num2;
                if (num2 < 0)
                {
                    return 0;
                }
                flagArray = m_flags;
                if ((flagArray[nPrv] == VertexType.Normal) && (flagArray[nNxt] == VertexType.Bezier) && (flagArray[num2] == VertexType.Normal))
                {
                    return 3;
                }
            }
            return 0;
        }

        /// <summary>
        /// When vertex 0 is curved, rotates points, flags and weights so the first non-curved
        /// vertex becomes index 0. Example: flags F,N,B,N reorder as 1,2,3,0. Returns false when
        /// vertex 0 is already a corner or every vertex is curved.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool RotateToCornerStart()
        {
            int num2;
            int num;
            int num3;
            int num4;
            VertexType[] flagArray;
            Ge3dPoint[] pointArray;
            double[] numArray;
            Ge3dPoint[] pointArray2 = m_points;
            if (pointArray2 == null)
            {
                return false;
            }
            num = pointArray2.Length;
            if (!IsCurvedVertex(0))
            {
                return false;
            }
            num2 = 0;
            while (num2 < num && IsCurvedVertex(num2))
            {
                num2++;
            }
            if (num2 == num)
            {
                return false;
            }
            pointArray = new Ge3dPoint[num];
            flagArray = null;
            numArray = null;
            if (m_flags != null)
            {
                flagArray = new VertexType[num];
            }
            if (m_weights != null)
            {
                numArray = new double[num];
            }
            num4 = 0;
            for (num3 = num2; num3 < num; num3++)
            {
                pointArray[num4] = m_points[num3];
                if (m_flags != null)
                {
                    flagArray[num4] = m_flags[num3];
                }
                if (m_weights != null)
                {
                    numArray[num4] = m_weights[num3];
                }
                num4++;
            }
            for (num3 = 0; num3 < num2; num3++)
            {
                pointArray[num4] = m_points[num3];
                if (m_flags != null)
                {
                    flagArray[num4] = m_flags[num3];
                }
                if (m_weights != null)
                {
                    numArray[num4] = m_weights[num3];
                }
                num4++;
            }
            m_points = pointArray;
            m_flags = flagArray;
            m_weights = numArray;
            return true;
        }

        /// <summary>
        /// Simplifies one Fillet vertex. It is deleted when it lies on its chord, and merged with
        /// the next fillet when both arcs share a circle. Without two Normal neighbours, or when
        /// the neighbours coincide, it is turned Normal. Returns true only when points were
        /// removed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool TryRemoveFillet(int index)
        {
            Ge3dCircle circle;
            Ge3dCircle circle2;
            Ge3dLine line2;
            Ge3dPoint[] pointArray2;
            int nPrv = 0;
            int nNxt = 0;
            int num2 = 0;
            if (HasNormalNeighbours(index, ref nPrv, ref nNxt))
            {
                var pointArray = m_points;
                line2 = new Ge3dLine(ref pointArray[nPrv], ref pointArray[nNxt]);
                // Neighbours closer than 1E-06 leave no chord for an arc, so the vertex becomes
                // Normal.
                if (line2.length() < 1E-06)
                {
                    m_flags[index] = VertexType.Normal;
                    return false;
                }
                // A fillet point lying on the chord draws a straight line, so the vertex is simply
                // removed.
                if (line2.lineSegmentContains(ref m_points[index]))
                {
                    delPoint(index);
                    return true;
                }
                int nNxtNxt = nextPointIndex(nNxt);
                // The merge case: P, F1, Q, F2, R, where F1 and F2 are fillets and P, Q, R are
                // Normal.
                if (nNxtNxt >= 0 && m_flags[nNxtNxt] == VertexType.Fillet)
                {
                    if (m_points.Length > 4 && HasNormalNeighbours(nNxtNxt, ref nNxt, ref num2))
                    {
                        pointArray2 = m_points;
                        circle = Ge3dCircle.Arc(pointArray2[nPrv], pointArray2[index], pointArray2[nNxt]);
                        circle2 = Ge3dCircle.Arc(pointArray2[nNxt], pointArray2[nNxtNxt], pointArray2[num2]);
                        // Both arcs must exist, have radii within 1E-06, and have equal
                        // position.t.
                        if ((circle != null) && (circle2 != null) && (Math.Abs(circle.radius - circle2.radius) < 1E-06) && (circle.position.t == circle2.position.t))
                        {
                            // F1 is removed first, then Q, which has moved down to index, or sits
                            // at 0 when it wrapped; P, F2, R remain as one arc.
                            delPoint(index);
                            if (nNxt == 0)
                            {
                                delPoint(0);
                            }
                            else
                            {
                                delPoint(index);
                            }
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
            m_flags[index] = VertexType.Normal;
            return false;
        }

        /// <summary>
        /// Simplifies one Bezier vertex, returning true only when points were removed. The second
        /// control of a cubic (previous vertex Bezier) is left alone. An unplaceable vertex and up
        /// to two following Bezier vertices become Normal. A quadratic control on its chord is
        /// deleted, and a cubic's two controls are deleted when both lie on the chord from start to
        /// end.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool TryRemoveBezier(int index)
        {
            int nPrv = 0;
            int nNxt = 0;
            int nNxtNxt = 0;
            int num = ClassifyBezierNeighbours(index, ref nPrv, ref nNxt, ref nNxtNxt);
            var flagArray = m_flags;
            // nPrv comes from prevPointIndex, so it is −1 for vertex 0 of an open outline.
            if (flagArray[nPrv] == VertexType.Bezier)
            {
                return false;
            }
            if (num == 0)
            {
                flagArray[index] = VertexType.Normal;
                nNxt = this.nextPointIndex(index);
                nNxtNxt = this.nextPointIndex(nNxt);
                if (nNxt >= 0)
                {
                    flagArray = m_flags;
                    if (flagArray[nNxt] == VertexType.Bezier)
                    {
                        flagArray[nNxt] = VertexType.Normal;
                    }
                }
                if (nNxtNxt >= 0)
                {
                    flagArray = m_flags;
                    if (flagArray[nNxtNxt] == VertexType.Bezier)
                    {
                        flagArray[nNxtNxt] = VertexType.Normal;
                    }
                }
                return false;
            }
            if (num == 2)
            {
                var pointArray = m_points;
                if (new Ge3dLine(ref pointArray[nPrv], ref pointArray[nNxt]).lineSegmentContains(ref m_points[index]))
                {
                    delPoint(index);
                    return true;
                }
            }
            else
            {
                var pointArray = m_points;
                var line2 = new Ge3dLine(ref pointArray[nPrv], ref pointArray[nNxtNxt]);
                if (line2.lineSegmentContains(ref m_points[index]) && line2.lineSegmentContains(ref m_points[nNxt]))
                {
                    delPoint(index);
                    // After the first deletion the second control point has moved down to index,
                    // so index is deleted twice.
                    delPoint(index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for Fillet or Bezier; out-of-range indices and null flags give false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsCurvedVertex(int index)
        {
            VertexType[] flagArray = m_flags;
            if (flagArray == null)
            {
                return false;
            }
            if (index < flagArray.Length)
            {
                var type = flagArray[index];
                if ((type == VertexType.Fillet) || (type == VertexType.Bezier))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reverses the vertex order in points, flags and weights. Open outlines are reversed
        /// completely. Closed outlines keep vertex 0 first and reverse the rest, so [A,B,C,D]
        /// becomes [A,D,C,B] and the start point does not move.
        /// </summary>
        void ReverseVertices()
        {
            int nComp;
            int num;
            int iSourceIdx;
            double[] numArray;
            VertexType[] flagArray;
            int num4;
            Ge3dPoint[] pointArray4;
            Ge3dPoint[] pointArray = m_points;
            if (pointArray != null)
            {
                num4 = pointArray.Length;
                pointArray4 = new Ge3dPoint[num4];
                flagArray = null;
                numArray = null;
                if (m_flags != null)
                {
                    flagArray = new VertexType[num4];
                }
                if (m_weights != null)
                {
                    numArray = new double[num4];
                }
                num = 0;
                iSourceIdx = num4 - 1;
                nComp = 0;
                if (closed)
                {
                    pointArray4[0] = m_points[0];
                    if (flagArray != null)
                    {
                        flagArray[0] = m_flags[0];
                    }
                    if (numArray != null)
                    {
                        numArray[0] = m_weights[0];
                    }
                    num = 1;
                    nComp = 1;
                }
                if (iSourceIdx >= nComp)
                {
                    do
                    {
                        pointArray4[num] = m_points[iSourceIdx];
                        if (flagArray != null)
                        {
                            flagArray[num] = m_flags[iSourceIdx];
                        }
                        if (numArray != null)
                        {
                            numArray[num] = m_weights[iSourceIdx];
                        }
                        iSourceIdx--;
                        num++;
                    }
                    while (iSourceIdx >= nComp);
                }
                m_points = pointArray4;
                m_flags = flagArray;
                m_weights = numArray;
            }
        }

        /// <summary>
        /// Appends the vertices of every segment in order. A closed composite drops a last vertex
        /// that repeats the first; items must not be empty when that check runs.
        /// </summary>
        static void AddCompositeVertices(EllanoCompositeCurve curve, List<Vertex> items)
        {
            int num;
            var typeFS = curve.segments;
            num = 0;
            if (num < typeFS.Count)
            {
                do
                {
                    AddTrimmedVertices(typeFS[num], items);
                    num++;
                }
                while (num < typeFS.Count);
            }
            if (curve.closed && Vertex.IsEqualTo(items[0], items[items.Count - 1]))
            {
                items.RemoveAt(items.Count - 1);
            }
        }

        /// <summary>
        /// Appends the vertices of one trimmed piece according to its base curve. Lines and
        /// polylines give corner points, circles give arc triples, and other curves give Bezier
        /// control points. A trimming section with near-zero increase adds nothing.
        /// </summary>
        static void AddTrimmedVertices(EllanoTrimmedCurve item, List<Vertex> items)
        {
            int num;
            EllanoCurve curve;
            EllanoParameterSection trimmingSection = item.trimmingSection;
            double o = trimmingSection.increase;
            if (Math.Abs(o) < EllanoSystem.ParameterTolerance)
            {
                return;
            }
            curve = item.curve;
            if (curve.isLine())
            {
                AddLineVertices((EllanoLine)curve, trimmingSection, items);
            }
            else if (curve.isPolyline())
            {
                AddPolylineVertices((EllanoPolyline)curve, trimmingSection, items);
            }
            else if (curve.isCircle())
            {
                // Circles are written as start, Fillet-marked middle and end vertices
                // (AddCircleVertices), which ExplodeInto later turns back into arcs.
                AddCircleVertices((EllanoCircle)curve, trimmingSection, items);
            }
            else if (curve.isEllipse())
            {
                // Ellipses are converted to rational Bezier pieces over the trimmed range.
                var typeFS = item.asEllanoRationalBezier(trimmingSection);
                num = 0;
                if (num < typeFS.Count)
                {
                    do
                    {
                        AddRationalBezierVertices(typeFS[num], items);
                        num++;
                    }
                    while (num < typeFS.Count);
                }
            }
            else if (curve.isBezierCurve())
            {
                var curve4 = (EllanoBezierCurve)curve.truncateBy(trimmingSection);
                Debug.Assert(curve4 != null);
                if (curve4 != null)
                {
                    AddBezierVertices(curve4, items);
                }
            }
            else if (curve.isRationalBezierCurve())
            {
                var curve3 = (EllanoRationalBezierCurve)curve.truncateBy(trimmingSection);
                Debug.Assert(curve3 != null);
                if (curve3 != null)
                {
                    AddRationalBezierVertices(curve3, items);
                }
            }
            else if (curve.isCompositeCurve())
            {
                EllanoParameterSection section2 = curve.parameterSection();
                // A trim that covers the composite's whole parameter range is walked directly;
                // otherwise the composite is truncated first.
                if (Math.Abs(trimmingSection.start - section2.start) < EllanoSystem.ParameterTolerance
                    && Math.Abs(trimmingSection.increase - section2.increase) < EllanoSystem.ParameterTolerance)
                {
                    AddCompositeVertices((EllanoCompositeCurve)curve, items);
                    return;
                }
                var curve2 = (EllanoCompositeCurve)curve.truncateBy(trimmingSection);
                Debug.Assert(curve2 != null);
                if (curve2 != null)
                {
                    AddCompositeVertices(curve2, items);
                }
            }
            else
            {
                // Remaining curve types, such as B-splines, are converted to rational Bezier
                // pieces over the trimmed range.
                var typeFS2 = curve.asEllanoRationalBezier(trimmingSection);
                num = 0;
                if (num < typeFS2.Count)
                {
                    do
                    {
                        AddRationalBezierVertices(typeFS2[num], items);
                        num++;
                    }
                    while (num < typeFS2.Count);
                }
            }
        }

        /// <summary>
        /// Hands each control point, with its index and item.uicp, to Module1.AppendBezierVertex,
        /// which decides how it is added to items.
        /// </summary>
        static void AddBezierVertices(EllanoBezierCurve item, List<Vertex> items)
        {
            int num;
            var typeFS = item.controlPoints;
            num = 0;
            if (num < typeFS.Count)
            {
                do
                {
                    Module1.AppendBezierVertex(item.uicp, items, num, new Vertex(typeFS[num]));
                    num++;
                }
                while (num < typeFS.Count);
            }
        }

        /// <summary>
        /// Same as AddBezierVertices but each vertex carries its control point's weight.
        /// </summary>
        static void AddRationalBezierVertices(EllanoRationalBezierCurve item, List<Vertex> items)
        {
            int num;
            var typeFS = item.controlPoints;
            double[] weightArray = item.weights;
            num = 0;
            if (num < typeFS.Count)
            {
                do
                {
                    Module1.AppendBezierVertex(item.uicp, items, num, new Vertex(typeFS[num], weightArray[num]));
                    num++;
                }
                while (num < typeFS.Count);
            }
        }

        /// <summary>
        /// Appends the polyline vertices within the section: whole parameter indices give stored
        /// points, and fractional ends are evaluated with coordinatesAt. A negative increase walks
        /// backwards. Consecutive duplicates are skipped by AddPointVertex.
        /// </summary>
        static void AddPolylineVertices(EllanoPolyline item, EllanoParameterSection section, List<Vertex> items)
        {
            int num;
            int num2;
            int num3;
            // Forward example, open: start 0.5, end 3.0 gives num 1 and num3 3, so the points are
            // coordinatesAt(0.5), 1, 2, 3. For a closed polyline num3 is one lower, so the end is
            // added through coordinatesAt(3.0).
            if (section.increase > 0.0)
            {
                num = (int)Math.Ceiling(section.start);
                num3 = (int)Math.Floor(section.end);
                if (item.closed)
                {
                    num3--;
                }
            }
            else
            {
                // Backward example: start 3.0, end 0.5 gives num 3 and num3 1, so the points are
                // 3, 2, 1 and then coordinatesAt(0.5).
                num = (int)Math.Floor(section.start);
                num3 = (int)Math.Ceiling(section.end);
                if (item.closed)
                {
                    num3++;
                }
            }
            // A fractional start lies between stored points, so it is evaluated instead of read.
            if (section.start != num)
            {
                AddPointVertex(item.coordinatesAt(section.start), items);
            }
            if (section.increase > 0.0)
            {
                num2 = num;
                if (num <= num3)
                {
                    do
                    {
                        AddPointVertex(item.points[num2], items);
                        num2++;
                    }
                    while (num2 <= num3);
                }
            }
            else
            {
                num2 = num;
                if (num >= num3)
                {
                    do
                    {
                        AddPointVertex(item.points[num2], items);
                        num2--;
                    }
                    while (num2 >= num3);
                }
            }
            // Likewise a fractional end, or for closed polylines an end one past the last whole
            // index taken.
            if (section.end != num3)
            {
                AddPointVertex(item.coordinatesAt(section.end), items);
            }
        }

        /// <summary>
        /// A trimmed line adds its start and end points; the start is skipped when it repeats the
        /// last vertex already collected.
        /// </summary>
        static void AddLineVertices(EllanoLine item, EllanoParameterSection section, List<Vertex> items)
        {
            AddPointVertex(item.coordinatesAt(section.start), items);
            AddPointVertex(item.coordinatesAt(section.end), items);
        }

        /// <summary>
        /// Adds three vertices per arc: the start (skipped if it repeats the last collected
        /// vertex), the parameter midpoint flagged Fillet, and the end. This three-point form is
        /// what the explode and Ellano conversion code expects for an arc.
        /// </summary>
        static void AddCircleVertices(EllanoCircle item, EllanoParameterSection section, List<Vertex> items)
        {
            Vertex stepTo;
            var ds = new double[] { section.start, section.start + (section.increase * 0.5), section.end };
            int num = 0;
            do
            {
                stepTo = new Vertex(item.coordinatesAt(ds[num]));
                if (num == 0)
                {
                    if ((items.Count == 0) || !Vertex.IsEqualTo(items[items.Count - 1], stepTo))
                    {
                        items.Add(stepTo);
                    }
                }
                else if (num == 1)
                {
                    // The midpoint is taken at start + increase/2, so for a reversed trim it still
                    // lies on the trimmed arc.
                    stepTo.Kind = VertexType.Fillet;
                    items.Add(stepTo);
                }
                else
                {
                    items.Add(stepTo);
                }
                num++;
            }
            while (num < 3);
        }

        /// <summary>
        /// Appends a Normal vertex unless it equals the last one by Vertex.IsEqualTo, keeping
        /// consecutive duplicates out of the list.
        /// </summary>
        static void AddPointVertex(EllanoPoint item, List<Vertex> items)
        {
            Vertex item2 = new Vertex(item);
            if ((items.Count == 0) || !Vertex.IsEqualTo(items[items.Count - 1], item2))
            {
                items.Add(item2);
            }
        }

        /// <summary>
        /// Lines and polylines always pass; trimmed curves pass if their base curve is supported;
        /// any other curve fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        static bool CanConvertCurve(EllanoCurve item)
        {
            if ((!item.isLine() && !item.isPolyline()))
            {
                if (item.isTrimmedCurve())
                {
                    return CanConvertTrimmedCurve((EllanoTrimmedCurve)item);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Supported base curves: composites whose segments all pass, lines, polylines, circles,
        /// ellipses, Bezier, rational Bezier, B-spline and rational B-spline curves.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        static bool CanConvertTrimmedCurve(EllanoTrimmedCurve item)
        {
            var curve = item.curve;
            if (curve.isCompositeCurve())
            {
                return CanConvertCompositeCurve((EllanoCompositeCurve)curve);
            }
            if (curve.isLine())
            {
                return true;
            }
            if (curve.isPolyline())
            {
                return true;
            }
            if (curve.isCircle())
            {
                return true;
            }
            if (curve.isEllipse())
            {
                return true;
            }
            if (curve.isBezierCurve())
            {
                return true;
            }
            if (curve.isRationalBezierCurve())
            {
                return true;
            }
            if (curve.isBsplineCurve())
            {
                return true;
            }
            return curve.isRationalBsplineCurve();
        }

        /// <summary>
        /// A composite passes only when every segment passes CanConvertCurve.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        static bool CanConvertCompositeCurve(EllanoCompositeCurve item)
        {
            int index;
            for (index = 0; index < item.segments.Count; index++)
            {
                if (!CanConvertCurve((EllanoCurve)item.segments[index]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the collected straight points as an open Ellano polyline trimmed from parameter 0
        /// to count − 1, so the section covers every point.
        /// </summary>
        void AddOpenPolylineSection(List<EllanoTrimmedCurve> lines, List<EllanoPoint> items)
        {
            EllanoTrimmedCurve item = Ellano3dTrimmedCurve.StartEnd(new Ellano3dPolyline(items, false), 0.0, items.Count - 1.0);
            lines.Add(item);
        }

        /// <summary>
        /// Builds a three-point arc section; if FromArc3p returns null, nothing is added.
        /// </summary>
        void AddArcSection(List<EllanoTrimmedCurve> lines, Ellano3dPoint start, Ellano3dPoint middle, Ellano3dPoint end)
        {
            var item = Ellano3dTrimmedCurve.FromArc3p(start, middle, end);
            if (item != null)
            {
                lines.Add(item);
            }
        }

        /// <summary>
        /// Wraps the control points and weights as a rational Bezier trimmed over its full 0..1
        /// range; weights may be null when the polyline has none.
        /// </summary>
        void AddRationalBezierSection(List<EllanoTrimmedCurve> lines, List<EllanoPoint> items, double[] weights)
        {
            var item = Ellano3dTrimmedCurve.StartEnd(new Ellano3dRationalBezierCurve(items, weights), 0.0, 1.0);
            lines.Add(item);
        }
    }
}
