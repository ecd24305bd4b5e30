/*
 * Builds closed 2D polylines from a loose set of curves. The curves are broken into basic pieces
 * and split where they cross, then their ends are merged into one vertex list by tolerance and
 * turned into undirected edges. Duplicate and dangling edges are pruned before the edges are
 * walked loop by loop. Each vertex keeps its incident edges in angle order, and a walk leaves a
 * vertex by the edge that follows the one it arrived on. Every edge may be walked once in each
 * direction, which two flags on its record track. Min and Max both run this whole pipeline and
 * differ only in which orientation they keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dramelia
{
    /// <summary>
    ///   <para>Defines the Ge2dMakePolygon class.</para>
    /// </summary>
    public class Ge2dMakePolygon
    {
#pragma warning disable 1591

        /// <summary>
        ///   <para>Defines the EdgeRecord class.</para>
        /// </summary>
        private class EdgeRecord
        {
            /// <summary>
            /// Index into the shared vertex list where the curve starts; set by FindVertexIndices.
            /// </summary>
            public int StartIndex;

            /// <summary>
            /// Index of the vertex at the curve's end; edges are undirected, so a walk may go
            /// either way.
            /// </summary>
            public int EndIndex;

            /// <summary>
            /// Set to 1 once the edge has been walked from StartIndex to EndIndex; 0 means that
            /// direction is still open to FindStartEdge.
            /// </summary>
            public int ForwardUsed;
            /// <summary>
            /// The same flag for the EndIndex-to-StartIndex direction; RemoveDanglingEdges sets
            /// both so the edge is never walked.
            /// </summary>
            public int BackwardUsed;
            /// <summary>
            /// The exploded and split piece this edge stands for; its middle point tells apart
            /// edges with the same ends and is emitted for arc edges.
            /// </summary>
            public Ge2dCurve Curve;
        }

        /// <summary>
        /// The class exposes only static methods; the private constructor keeps it from being
        /// instantiated.
        /// </summary>
        private Ge2dMakePolygon()
        {
        }

        /// <summary>
        ///   <para>[Properties:Overload] Min</para>
        /// </summary>
        public static List<Ge2dPolyline> Min(List<Ge2dCurve> polygons)
        {
            // Runs the full pipeline; a null result means no closed loop was traced and is passed
            // straight through.
            List<Ge2dPolyline> list = Ge2dMakePolygon.BuildPolygons(polygons);
            if (list != null)
            {
                int count = list.Count;
                List<Ge2dPolyline> result = new List<Ge2dPolyline>(count);
                for (int i = 0; i < count; i++)
                {
                    // Keeps only polylines that are not clockwise; the clockwise loops the trace
                    // also produces are dropped.
                    if (!list[i].isClockwise())
                    {
                        result.Add(list[i]);
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        ///   <para>[Properties:Overload] Max</para>
        /// </summary>
        public static List<Ge2dPolyline> Max(List<Ge2dCurve> polygons)
        {
            List<Ge2dPolyline> list = Ge2dMakePolygon.BuildPolygons(polygons);
            if (list != null)
            {
                int count = list.Count;
                List<Ge2dPolyline> result = new List<Ge2dPolyline>(count);
                for (int i = 0; i < count; i++)
                {
                    // The opposite selection to Min: only clockwise loops are kept, and reversed()
                    // is called on each before it is added.
                    if (list[i].isClockwise())
                    {
                        list[i].reversed();
                        result.Add(list[i]);
                    }
                }
                return result;
            }
            return null;
        }

        private static List<Ge2dCurve> ExplodeCurves(List<Ge2dCurve> curves)
        {
            List<Ge2dCurve> result = new List<Ge2dCurve>();
            for (int i = 0; i < curves.Count; i++)
            {
                // asBasicCurve with 0.5 and explode break each input into separate pieces, so
                // later steps never handle compound curves.
                List<Ge2dCurve> parts = curves[i].asBasicCurve(0.5).explode();
                for (int j = 0; j < parts.Count; j++)
                {
                    result.Add(parts[j]);
                }
            }
            return result;
        }

        /// <summary>
        ///   <para>[Computing:Method] 교차된 곡선들을 분리한다.</para>
        /// </summary>
        private static void SplitIntersectingCurves(List<Ge2dCurve> curves)
        {
            int count;
            List<Ge2dCurve> pieces;
            Ge2dCurve curve;
            int i;
            int k;
            int j;
            Ge2dBox curveBox;
            Ge2dBox pieceBox;
            // One box per curve, kept index-aligned with curves; pieces appended later also get a
            // box so the alignment holds.
            List<Ge2dBox> boxes = new List<Ge2dBox>(count = curves.Count);
            for (i = 0; i < count; i++)
            {
                Ge2dBox box = new Ge2dBox();
                curves[i].boundingBox(box);
                boxes.Add(box);
            }
            // count grows as pieces are appended, so both loops also visit the new pieces, which
            // may be split again.
            for (i = 0; i < count; i++)
            {
                curve = curves[i];
                curveBox = boxes[i];
                for (j = 0; j < count; j++)
                {
                    if ((i != j))
                    {
                        Ge2dBox otherBox = boxes[j];
                        // The box test skips divisionBy for pairs that cannot meet.
                        if (curveBox.intersectsOrTouches(otherBox))
                        {
                            // divisionBy cuts curve i where it meets curve j; null means no cut.
                            pieces = curve.divisionBy(curves[j], true);
                            if (pieces != null)
                            {
                                // The first piece replaces curve i in place and the rest go to the
                                // end of the list; later j iterations keep cutting this shorter
                                // piece, not the original curve.
                                curve = pieces[0];
                                curves[i] = curve;
                                for (k = 1; k < pieces.Count; k++)
                                {
                                    curves.Add(pieces[k]);
                                    pieceBox = new Ge2dBox();
                                    pieces[k].boundingBox(pieceBox);
                                    boxes.Add(pieceBox);
                                }
                                // Example: a cut into 3 pieces appends 2 curves, so count grows by
                                // 2.
                                count = (count + (pieces.Count - 1));
                                // curveBox is the box stored for curve i; it is reset and refit to
                                // the first piece so later overlap tests use the shorter extent.
                                curveBox.initialize();
                                curve.boundingBox(curveBox);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        ///   <para>[Computing:Method] 2차원 다각형을 구한다.</para>
        /// </summary>
        private static List<Ge2dPolyline> BuildPolygons(List<Ge2dCurve> curves)
        {
            List<Ge2dMakePolygon.EdgeRecord> edges;
            // Works on a new list of pieces, so the splitting below does not change the caller's
            // list.
            List<Ge2dCurve> listNewCurve = Ge2dMakePolygon.ExplodeCurves(curves);
            // Splitting comes before vertex collection so that crossing points become shared
            // vertices.
            Ge2dMakePolygon.SplitIntersectingCurves(listNewCurve);
            int capacity;
            List<Ge2dPoint> vertices;
            List<List<int>> adjacency;
            capacity = listNewCurve.Count;
            vertices = new List<Ge2dPoint>(capacity);
            // Merges endpoints closer than Tol into single vertices; edges then refer to vertices
            // only by index.
            Ge2dMakePolygon.CollectVertices(listNewCurve, vertices);
            edges = new List<Ge2dMakePolygon.EdgeRecord>(capacity);
            Ge2dMakePolygon.BuildEdges(listNewCurve, vertices, edges);
            // Duplicates go before the adjacency is built, or two identical edges would sit side
            // by side in a vertex's angle order.
            Ge2dMakePolygon.RemoveDuplicateEdges(edges);
            adjacency = new List<List<int>>(capacity);
            Ge2dMakePolygon.BuildVertexAdjacency(vertices, edges, adjacency);
            // Each pass may leave a new vertex with a single edge, such as the middle of a chain
            // A-B-C once A's edge is gone, so passes repeat until one removes nothing.
            while (Ge2dMakePolygon.RemoveDanglingEdges(edges, adjacency))
            {
            }
            // Null when no loop was traced, which Min and Max hand back to their caller.
            List<Ge2dPolyline> polygons = Ge2dMakePolygon.TracePolygons(listNewCurve, vertices, edges, adjacency);
            return polygons;
        }

        /// <summary>
        ///   <para>[Computing:Method] Segment가 겹치면 제거한다.</para>
        /// </summary>
        private static void RemoveDuplicateEdges(List<Ge2dMakePolygon.EdgeRecord> edges)
        {
            int count;
            int j;
            Ge2dMakePolygon.EdgeRecord segment;
            int i;
            int currentStart;
            int otherStart;
            double tolerance = Tolerance2.Tol;
            count = edges.Count;
            i = 0;
            while ((i < count))
            {
                Ge2dMakePolygon.EdgeRecord current = edges[i];
                j = (i + 1);
                while ((j < count))
                {
                    segment = edges[j];
                    currentStart = current.StartIndex;
                    otherStart = segment.StartIndex;
                    // Only edges joining the same two vertices, in either direction, can be
                    // duplicates.
                    if ((currentStart == otherStart && current.EndIndex == segment.EndIndex) || (currentStart == segment.EndIndex && current.EndIndex == otherStart))
                    {
                        Ge2dPoint middlePoint;
                        Ge2dPoint otherMiddlePoint = segment.Curve.middlePoint;
                        middlePoint = current.Curve.middlePoint;
                        // Matching ends alone are not enough: two arcs joining the same vertices
                        // on opposite sides have distant middle points and both stay.
                        if (middlePoint.distance(ref otherMiddlePoint) < tolerance)
                        {
                            // The later edge is dropped and j stepped back, so the j++ below
                            // re-tests the element that slid into slot j.
                            edges.RemoveAt(j);
                            count--;
                            j--;
                        }
                    }
                    j++;
                }
                i++;
            }
        }

        /// <summary>
        ///   <para>[Computing:Method] 오직 하나의 Segment만 가지고 있는 정점을 찾아서 그 Segment를 제거한다.</para>
        /// </summary>
        private static bool RemoveDanglingEdges(List<Ge2dMakePolygon.EdgeRecord> edges, List<List<int>> adjacency)
        {
            List<int> list;
            Ge2dMakePolygon.EdgeRecord segment;
            int count;
            int edgeIndex;
            int vertex;
            int position;
            List<int> startList;
            bool result = false;
            // Visits every vertex once per call; vertices without edges hold null and are skipped.
            count = adjacency.Count;
            vertex = 0;
            while ((vertex < count))
            {
                list = adjacency[vertex];
                if (list != null)
                {
                    // A vertex with a single incident edge cannot close a loop through that edge.
                    if (list.Count == 1)
                    {
                        edgeIndex = list[0];
                        segment = edges[edgeIndex];
                        // The edge index leaves both endpoint lists, so the far vertex may become
                        // dangling too; it is caught later in this pass if its index is higher,
                        // otherwise in the next call.
                        startList = adjacency[segment.StartIndex];
                        position = startList.IndexOf(edgeIndex);
                        if (position >= 0)
                        {
                            startList.RemoveAt(position);
                        }
                        list = adjacency[segment.EndIndex];
                        position = list.IndexOf(edgeIndex);
                        if (position >= 0)
                        {
                            list.RemoveAt(position);
                        }
                        // Marking both directions keeps FindStartEdge from ever choosing this
                        // edge.
                        segment.ForwardUsed = 1;
                        segment.BackwardUsed = 1;
                        edges[edgeIndex] = segment;
                        result = true;
                    }
                }
                vertex++;
            }
            // true tells BuildPolygons to run another pass.
            return result;
        }

        /// <summary>
        ///   <para>[Computing:Method] 폴리곤들을 구한다.</para>
        /// </summary>
        private static List<Ge2dPolyline> TracePolygons(List<Ge2dCurve> curves, List<Ge2dPoint> vertices, List<Ge2dMakePolygon.EdgeRecord> edges, List<List<int>> adjacency)
        {
            int endVertex = 0;
            int startVertex = 0;
            Ge2dMakePolygon.EdgeRecord segment;
            List<Ge2dPolyline> list = new List<Ge2dPolyline>();
            // pts and vbulges grow in step: each point has its VertexType at the same position.
            List<Ge2dPoint> pts = new List<Ge2dPoint>(10);
            List<VertexType> vbulges = new List<VertexType>(10);
            // FindStartEdge has already marked the chosen direction used and set startVertex and
            // endVertex to its two ends.
            int edgeIndex = Ge2dMakePolygon.FindStartEdge(vertices, edges, adjacency, ref startVertex, ref endVertex);
            if (edgeIndex >= 0)
            {
                int segmentStart;
                int maxCount;
                Ge2dPoint circleCP;
                do
                {
                    segment = edges[edgeIndex];
                    Ge2dPoint firstPoint = vertices[startVertex];
                    pts.Add(firstPoint);
                    vbulges.Add(0);
                    do
                    {
                        // For an arc edge its middle point is inserted and marked ThreePoint, so
                        // the polyline carries the arc's shape between the two vertices.
                        if (segment.Curve.isCircle())
                        {
                            Ge2dPoint midPoint;
                            midPoint = segment.Curve.middlePoint;
                            pts.Add(midPoint);
                            vbulges.Add(VertexType.ThreePoint);
                        }
                        Ge2dPoint nextPoint = vertices[endVertex];
                        pts.Add(nextPoint);
                        vbulges.Add(0);
                        // Leaves endVertex by the edge that follows the one just walked in that
                        // vertex's adjacency order.
                        edgeIndex = Ge2dMakePolygon.NextEdgeAtVertex(endVertex, edgeIndex, adjacency);
                        segment = edges[edgeIndex];
                        segmentStart = segment.StartIndex;
                        // The next edge is oriented from endVertex: if it starts there it is
                        // walked forward, otherwise backward, and that direction is marked used.
                        if (segmentStart == endVertex)
                        {
                            endVertex = segment.EndIndex;
                            segment.ForwardUsed = 1;
                        }
                        else
                        {
                            endVertex = segmentStart;
                            segment.BackwardUsed = 1;
                        }
                        edges[edgeIndex] = segment;
                        // Caps the walk at three points per vertex, e.g. 30 points for 10
                        // vertices, so a walk that never returns to startVertex still stops.
                        maxCount = ((vertices.Count * 3));
                    }
                    while ((pts.Count < maxCount) && (endVertex != startVertex));
                    // A walk that hit the cap is discarded by clearing its points.
                    if (!(pts.Count < maxCount))
                    {
                        pts.Clear();
                    }
                    // segment is now the edge that returned to startVertex; its end point is not
                    // added because the polyline is closed, but an arc's middle point still is.
                    if (segment.Curve.isCircle())
                    {
                        circleCP = segment.Curve.middlePoint;
                        pts.Add(circleCP);
                        vbulges.Add(VertexType.ThreePoint);
                    }
                    // Fewer than three points enclose no area; a capped walk also ends up here
                    // with too few points. Example: a triangle gives 3 points and is kept.
                    if (pts.Count > 2)
                    {
                        list.Add(new Ge2dPolyline(pts.ToArray(), vbulges.ToArray(), true));
                    }
                    pts.Clear();
                    vbulges.Clear();
                    // Picks the next open direction; -1 ends tracing once every direction is used.
                    edgeIndex = Ge2dMakePolygon.FindStartEdge(vertices, edges, adjacency, ref startVertex, ref endVertex);
                }
                while (edgeIndex >= 0);
            }
            if (list.Count < 1)
            {
                return null;
            }
            return list;
        }

        /// <summary>
        ///   <para>[Computing:Method] 정점에서 주어진 Segment 다음 Segment의 인덱스를 구한다.</para>
        /// </summary>
        private static int NextEdgeAtVertex(int vertex, int edgeIndex, List<List<int>> adjacency)
        {
            List<int> list = adjacency[vertex];
            // Example: with list [e3, e7, e2], arriving on e7 returns e2, and arriving on e2 wraps
            // round to e3.
            int position = list.IndexOf(edgeIndex);
            if (position >= 0)
            {
                if (position < (list.Count - 1))
                {
                    return list[position + 1];
                }
                return list[0];
            }
            // -1 when edgeIndex is not listed at this vertex.
            return -1;
        }

        /// <summary>
        ///   <para>[Computing:Method] 세그먼트의 시작점과 끝점이 연결된 정점들을 구한다.</para>
        /// </summary>
        private static void BuildVertexAdjacency(List<Ge2dPoint> vertices, List<Ge2dMakePolygon.EdgeRecord> edges, List<List<int>> adjacency)
        {
            Ge2dMakePolygon.EdgeRecord segment;
            int segmentCount;
            List<int> vertexEdges;
            List<Ge2dPoint> angles;
            int vertex, fromIndex;
            int edgeCount, toIndex, i, swap, k;
            List<int> sortedEdges;
            Ge2dPoint fromPoint;
            Ge2dPoint toPoint;
            YOrderComparer comparer;
            Ge2dCircle circle;
            Ge2dPoint item = default(Ge2dPoint);
            segmentCount = edges.Count;
            // With no edges adjacency stays empty; otherwise it gets exactly one entry per vertex,
            // in vertex order, so it can be indexed by vertex.
            if ((segmentCount >= 1))
            {
                int vertexCount = vertices.Count;
                // Division count for the arc direction point below, read from a system setting.
                int divisions = GbSystemVariable.GetInt32(8205);
                comparer = new YOrderComparer();
                // angles and vertexEdges are reused for every vertex and cleared at the end of
                // each iteration.
                angles = new List<Ge2dPoint>(segmentCount);
                vertexEdges = new List<int>(segmentCount);
                for (vertex = 0; vertex < vertexCount; vertex++)
                {
                    sortedEdges = null;
                    edgeCount = Ge2dMakePolygon.CollectEdgesAtVertex(vertex, edges, vertexEdges);
                    if ((edgeCount > 0))
                    {
                        for (i = 0; i < edgeCount; i++)
                        {
                            segment = edges[vertexEdges[i]];
                            fromIndex = segment.StartIndex;
                            toIndex = segment.EndIndex;
                            // Orients the edge so fromIndex is this vertex and the angle measures
                            // the direction leaving it.
                            if (vertex == toIndex)
                            {
                                swap = fromIndex;
                                fromIndex = toIndex;
                                toIndex = swap;
                            }
                            fromPoint = vertices[fromIndex];
                            toPoint = vertices[toIndex];
                            // For an arc the far point is replaced by a divPoint on the circle
                            // through start, middle and end, so arcs sharing the same chord get
                            // different angles; if Arc returns null the chord end is kept.
                            if (segment.Curve.isCircle())
                            {
                                Ge2dPoint midPoint;
                                midPoint = segment.Curve.middlePoint;
                                circle = Ge2dCircle.Arc(fromPoint, midPoint, toPoint);
                                if (circle != null)
                                {
                                    toPoint = circle.divPoint(divisions, false);
                                }
                            }
                            // x holds the edge index and y its regulated angle, so the comparer
                            // orders edges by direction.
                            item.x = vertexEdges[i];
                            item.y = GeAngle.Regulate(fromPoint.angleFromXAxis(ref toPoint));
                            angles.Add(item);
                        }
                        angles.Sort(0, edgeCount, comparer);
                        sortedEdges = new List<int>(edgeCount);
                        // Read from last to first, so the stored list reverses the comparer's
                        // order; NextEdgeAtVertex turns by this order.
                        k = (edgeCount - 1);
                        while ((k >= 0))
                        {
                            Ge2dPoint entry = angles[k];
                            sortedEdges.Add((int)entry.x);
                            k--;
                        }
                    }
                    // A vertex with no edges gets null.
                    adjacency.Add(sortedEdges);
                    angles.Clear();
                    vertexEdges.Clear();
                }
                adjacency.TrimExcess();
            }
        }


        /// <summary>
        ///   <para>[Computing:Method] 세그먼트의 시작점과 끝점을 찾아서 벡터를 리턴한다.</para>
        /// </summary>
        private static void BuildEdges(List<Ge2dCurve> curves, List<Ge2dPoint> vertices, List<Ge2dMakePolygon.EdgeRecord> edges)
        {
            int count;
            Ge2dPoint startPoint;
            Ge2dPoint endPoint;
            Ge2dCurve item;
            Ge2dMakePolygon.EdgeRecord segment;
            int index;
            count = curves.Count;
            for (index = 0; index < count; index++)
            {
                item = curves[index];
                startPoint = item.startPoint;
                endPoint = item.endPoint;
                // Curves whose start and end lie within Tol, such as zero-length pieces, get no
                // edge.
                if ((startPoint.distance(ref endPoint) > Tolerance2.Tol))
                {
                    segment = new Ge2dMakePolygon.EdgeRecord();
                    // CollectVertices registered both ends in this list, so matching against it
                    // yields their indices.
                    Ge2dMakePolygon.FindVertexIndices(ref startPoint, ref endPoint, vertices, ref segment.StartIndex, ref segment.EndIndex);
                    segment.ForwardUsed = 0;
                    segment.BackwardUsed = 0;
                    segment.Curve = item;
                    edges.Add(segment);
                }
            }
            edges.TrimExcess();
        }
        /// <summary>
        /// Appends the index of every edge touching vertex at either end to result and returns how
        /// many were added.
        /// </summary>
        private static int CollectEdgesAtVertex(int vertex, List<Ge2dMakePolygon.EdgeRecord> edges, List<int> result)
        {
            int index;
            int found = 0;
            int count = edges.Count;
            for (index = 0; index < count; index++)
            {
                if (edges[index].StartIndex == vertex || edges[index].EndIndex == vertex)
                {
                    result.Add(index);
                    found++;
                }
            }
            return found;
        }

        /// <summary>
        ///   <para>[Application:Function] 점이 정점들에 포함되는지 체크한다.</para>
        /// </summary>
        private static void FindVertexIndices(ref Ge2dPoint startPoint, ref Ge2dPoint endPoint, List<Ge2dPoint> vertices, ref int startIndex, ref int endIndex)
        {
            int index;
            double range;
            bool endPending;
            bool startPending;
            double tolerance = Tolerance2.Tol;
            // The per-axis test with twice Tol is only a cheap filter: any point within Tol passes
            // it, and the exact distance decides.
            range = (tolerance * 2.0);
            double dx, dy;
            double absDx, absDy;
            Ge2dPoint vertex;
            vertex = new Ge2dPoint();
            startPending = true;
            endPending = true;
            // Each end takes the first vertex within Tol in list order; startIndex and endIndex
            // keep their incoming values if nothing matches.
            for (index = 0; index < vertices.Count; index++)
            {
                vertex = vertices[index];
                if (startPending)
                {
                    dx = (startPoint.x - vertex.x);
                    if (dx < 0.0)
                    {
                        absDx = -dx;
                    }
                    else
                    {
                        absDx = dx;
                    }
                    if (absDx < range)
                    {
                        dy = (startPoint.y - vertex.y);
                        if (dy < 0.0)
                        {
                            absDy = -dy;
                        }
                        else
                        {
                            absDy = dy;
                        }
                        if ((absDy < range) && startPoint.distance(ref vertex) < tolerance)
                        {
                            startIndex = index;
                            startPending = false;
                        }
                    }
                }
                if (endPending)
                {
                    dx = (endPoint.x - vertex.x);
                    if ((dx < 0.0))
                    {
                        absDx = -dx;
                    }
                    else
                    {
                        absDx = dx;
                    }
                    if ((absDx < range))
                    {
                        dy = (endPoint.y - vertex.y);
                        if ((dy < 0.0))
                        {
                            absDy = -dy;
                        }
                        else
                        {
                            absDy = dy;
                        }
                        if (absDy < range && endPoint.distance(ref vertex) < tolerance)
                        {
                            endIndex = index;
                            endPending = false;
                        }
                    }
                }
                // Stops as soon as both ends are found.
                if ((!startPending && !endPending))
                {
                    break;
                }
            }
        }


        /// <summary>
        ///   <para>[Computing:Method] 2차원 꼭진점들을 구한다.</para>
        /// </summary>
        private static void CollectVertices(List<Ge2dCurve> curves, List<Ge2dPoint> vertices)
        {
            int index;
            int vertexCount;
            bool endPending;
            bool startPending;
            bool startMatched;
            int curveIndex;
            double range;
            double dx, dy;
            double absDx, absDy;
            double tolerance = Tolerance2.Tol;
            range = (tolerance * 2.0);
            Ge2dCurve ge2dCurve;
            Ge2dPoint startPoint;
            Ge2dPoint endPoint;
            int count;
            endPoint = new Ge2dPoint();
            startPoint = new Ge2dPoint();
            Ge2dPoint vertex;
            vertex = new Ge2dPoint();
            // Counts vertices added here; with the empty list BuildPolygons passes, it equals
            // vertices.Count.
            vertexCount = 0;
            curveIndex = 0;
            for (count = curves.Count; curveIndex < count; curveIndex++)
            {
                ge2dCurve = curves[curveIndex];
                startPoint = ge2dCurve.startPoint;
                endPoint = ge2dCurve.endPoint;
                startPending = true;
                endPending = true;
                index = 0;
                // The first curve finds no vertices and adds both its ends directly.
                if (index < vertexCount)
                {
                    do
                    {
                        vertex = vertices[index];
                        // startMatched stops the vertex that matched the start from also being
                        // tested against the end in the same step.
                        startMatched = false;
                        if (startPending)
                        {
                            dx = (startPoint.x - vertex.x);
                            if (dx < 0d)
                            {
                                absDx = -dx;
                            }
                            else
                            {
                                absDx = dx;
                            }
                            if (absDx < range)
                            {
                                dy = (startPoint.y - vertex.y);
                                if (dy < 0.0)
                                {
                                    absDy = -dy;
                                }
                                else
                                {
                                    absDy = dy;
                                }
                                if ((absDy < range && startPoint.distance(ref vertex) < tolerance))
                                {
                                    startPending = false;
                                    startMatched = true;
                                }
                            }
                        }
                        if (endPending && !startMatched)
                        {
                            dx = (endPoint.x - vertex.x);
                            if ((dx < 0.0))
                            {
                                absDx = -dx;
                            }
                            else
                            {
                                absDx = dx;
                            }
                            if ((absDx < range))
                            {
                                dy = (endPoint.y - vertex.y);
                                if ((dy < 0.0))
                                {
                                    absDy = -dy;
                                }
                                else
                                {
                                    absDy = dy;
                                }
                                if ((absDy < range && endPoint.distance(ref vertex) < tolerance))
                                {
                                    endPending = false;
                                }
                            }
                        }
                        if ((!startPending && !endPending))
                        {
                            break;
                        }
                        index = (index + 1);
                    }
                    while (index < vertexCount);
                }
                // Unmatched ends are appended as new vertices, start first. The end is not
                // compared with a start added in the same step, so a curve whose ends nearly meet
                // adds two vertices. Example: lines A-B and B-C give vertices A, B, C, since the
                // second line's B matches the first line's end.
                if (startPending)
                {
                    vertices.Add(startPoint);
                    vertexCount++;
                }
                if (endPending)
                {
                    vertices.Add(endPoint);
                    vertexCount++;
                }
            }
            vertices.TrimExcess();
        }


        /// <summary>
        ///   <para>[Computing:Method] 폴리곤을 시작할 Segment를 찾는다.</para>
        /// </summary>
        private static int FindStartEdge(List<Ge2dPoint> vertices, List<Ge2dMakePolygon.EdgeRecord> edges, List<List<int>> adjacency, ref int startVertex, ref int endVertex)
        {
            Ge2dMakePolygon.EdgeRecord ge2dSegment;
            int index;
            int pass;
            int segmentCount = edges.Count;
            // Pass 0 only accepts a direction whose starting vertex has at most two incident
            // edges, so loops tend to begin away from junctions; pass 1 accepts any open
            // direction.
            for (pass = 0; pass < 2; pass++)
            {
                for (index = 0; index < segmentCount; index++)
                {
                    ge2dSegment = edges[index];
                    // If the forward direction is open it is tested from StartIndex; otherwise the
                    // backward direction is tested from EndIndex, provided it is open.
                    if (ge2dSegment.ForwardUsed != 0 ? ge2dSegment.BackwardUsed == 0 && (pass >= 1 || adjacency[ge2dSegment.EndIndex].Count <= 2) : pass >= 1 || adjacency[ge2dSegment.StartIndex].Count <= 2)
                    {
                        // Forward is taken first when both are open; the other direction stays for
                        // a later loop.
                        if (ge2dSegment.ForwardUsed == 0)
                        {
                            ge2dSegment.ForwardUsed = 1;
                            startVertex = ge2dSegment.StartIndex;
                            endVertex = ge2dSegment.EndIndex;
                        }
                        else
                        {
                            ge2dSegment.BackwardUsed = 1;
                            startVertex = ge2dSegment.EndIndex;
                            endVertex = ge2dSegment.StartIndex;
                        }
                        // The direction is marked before returning, so the walk in TracePolygons
                        // cannot take it again.
                        edges[index] = ge2dSegment;
                        return index;
                    }
                }
            }
            // -1 when both directions of every edge are used.
            return -1;
        }
#pragma warning restore 1591
    }
}
