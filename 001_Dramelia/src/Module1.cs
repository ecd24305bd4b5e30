/*
 * Static geometry helpers for a modelling and scene library. They collect mesh vertex indices from
 * face and edge sets, build display geometry (lines, circles, a rotation matrix) for several joint
 * kinds under a projection, run 2D polygon and segment tests, split lines and arcs at a point,
 * build mesh faces from polylines, prune composite trees and subdivide rational Bezier segments.
 * The joint helpers share one pattern: take the joint's local geometry, optionally apply its skin
 * matrices conjugated by the block matrix, then apply the parent's joint matrix for the given
 * projection. TRACE and DEBUG are defined so the Trace.Write and Debug.Assert calls below stay
 * compiled in.
 */
#define TRACE
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dramelia;

partial class Module1
{
    /// <summary>
    /// Returns the union of the endpoint vertices of the given border edges and every vertex of the
    /// faces in set, including the vertices of their loops. When border is non-null it is also an
    /// output: each face's edges and loop edges are added to it. Either argument may be null, and
    /// with both null the result is empty. The HashSet removes duplicates shared by neighbouring
    /// faces.
    /// </summary>
    internal static HashSet<int> CollectMeshVertices(
            Ge3dMesh body,
            HashSet<int> set,
            HashSet<int> border)
    {
        HashSet<int> hashSet = new HashSet<int>();

        // Border is read here, before the face pass adds to it, so only the caller's original
        // edges contribute endpoints. Edges added later already have their vertices covered by the
        // face vertex lists.
        if (border != null)
        {
            foreach (int edgeNo in border)
            {
                Ge3dMeshEdge edge = body.edges[edgeNo];
                hashSet.Add(edge.startVertexNo);
                hashSet.Add(edge.endVertexNo);
            }
        }

        if (set != null)
        {
            foreach (int faceNo in set)
            {
                Ge3dMeshFace face = body.faces[faceNo];
                foreach (int vertexNo in face.vertexNumbers)
                    hashSet.Add(vertexNo);

                // With a null border, edge numbers are not gathered at all; only vertices are
                // returned.
                foreach (int edgeNo in face.edgeNumbers)
                    border?.Add(edgeNo);

                // Loops are extra boundaries attached to the face; their vertices and edges are
                // collected the same way as the outer boundary.
                if (face.hasLoop())
                {
                    foreach (Ge3dMeshFace loop in face.getLoops())
                    {
                        foreach (int loopVertexNo in loop.vertexNumbers)
                            hashSet.Add(loopVertexNo);

                        foreach (int loopEdgeNo in loop.edgeNumbers)
                            border?.Add(loopEdgeNo);
                    }
                }
            }
        }

        // The mesh cache is cleared on every call, even when nothing was read.
        body.clearCache();
        return hashSet;
    }

    /// <summary>
    /// Builds the rotation that turns a frame so its back direction (minus w) faces the eye point.
    /// It is done in two steps: first about the frame's v axis, then about its u axis, both through
    /// the frame origin t. innerAngle gives an unsigned angle, so each step tries both +angle and
    /// -angle and keeps the one whose rotated back direction lands closer to the target. The
    /// caller's matrix is cloned and left unchanged. The returned value is only the combined
    /// rotation, not the turned frame.
    /// </summary>
    internal static Ge3dMatrix ComputeBillboardMatrix(GbBillboardJoint joint, Ge3dMatrix matrix, GbProjection projection)
    {
        Ge3dMatrix position = (Ge3dMatrix)matrix.Clone();
        Ge3dPoint eyePoint = projection.m_eyePoint;
        // viewDir is the unit direction from the eye to the frame origin.
        Ge3dPoint toPosition = position.t - eyePoint;
        Ge3dPoint viewDir = toPosition.unitVector();
        Ge3dPoint backDir = (position.w * -1.0);

        // The plane is built from the frame with axes u, back direction and v at origin t.
        // Projecting viewDir + t onto it and subtracting t gives the part of the view direction
        // lying in that plane, relative to t.
        Ge3dPlane plane = new Ge3dPlane(new Ge3dMatrix(ref position.u, ref backDir, ref position.v, ref position.t));
        Ge3dPoint projected = viewDir + position.t;
        plane.projectionOf(ref projected);
        projected = projected - position.t;
        double angle = projected.innerAngle(ref backDir);
        Ge3dPoint rotatedPlus = backDir;

        rotatedPlus.transformBy(Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref position.v, angle));

        Ge3dPoint rotatedMinus = backDir;
        rotatedMinus.transformBy(Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref position.v, -angle));
        // Sign choice, for example: if rotating backDir by +angle leaves it farther from projected
        // than rotating by -angle, the negative rotation is the correct one.
        if (projected.distance(ref rotatedPlus) > projected.distance(ref rotatedMinus))
            angle *= -1.0;
        Ge3dMatrix result = Ge3dMatrix.Rotate(ref position.t, ref position.v, angle);
        // The first rotation is applied to the copy so that the second step measures its angle
        // from the already-turned back direction.
        position.transformBy(result);

        backDir = (position.w * -1.0);
        angle = viewDir.innerAngle(ref backDir);
        rotatedPlus = backDir;
        rotatedPlus.transformBy(Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref position.u, angle));

        rotatedMinus = backDir;
        rotatedMinus.transformBy(Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref position.u, -angle));
        if (viewDir.distance(ref rotatedPlus) > viewDir.distance(ref rotatedMinus))
            angle *= -1.0;
        // The second rotation, about the turned u axis, is combined into result, so the returned
        // matrix holds both steps.
        result.product(Ge3dMatrix.Rotate(ref position.t, ref position.u, angle));

        return result;
    }

    /// <summary>
    /// Returns two segments from the joint origin: t to t + size·u and t to t + size·v. They are
    /// computed in the frame after the parent's joint matrix is applied, when the joint has a
    /// parent and that matrix is non-null. The joint's own position is cloned, so it is not
    /// modified.
    /// </summary>
    internal static Ge3dLine[] GetBillboardJointLines(
            GbBillboardJoint joint,
            GbProjection projection)
    {
        Ge3dMatrix position = (Ge3dMatrix)joint.position.Clone();
        double size = joint.size;

        GbComposite parent = joint.m_parent;
        if (parent != null)
        {
            Ge3dMatrix jointMatrix = parent.getJointMatrix(projection);
            if (jointMatrix != (Ge3dMatrix)null)
                position.product(jointMatrix);
        }
        Ge3dLine[] lines = new Ge3dLine[2];

        Ge3dPoint uEnd = position.u * size + position.t;
        lines[0] = new Ge3dLine(ref position.t, ref uEnd);

        Ge3dPoint vEnd = position.v * size + position.t;
        lines[1] = new Ge3dLine(ref position.t, ref vEnd);

        return lines;
    }

    /// <summary>
    /// Builds a circle of radius 10 centred on the pivot, lying in the plane perpendicular to the
    /// joint's rotation direction. The pivot and direction are carried through the skin matrix 0
    /// and the parent's joint matrix first.
    /// </summary>
    internal static Ge3dCircle GetRotateJointCircle(GbRotateJoint joint, GbProjection projection)
    {
        Ge3dPoint direction = joint.direction;
        Ge3dPoint pivot = joint.pivot;
        Ge3dMatrix blockMatrix = joint.getBlockMatrix();
        Ge3dMatrix inverseBlockMatrix = null;

        // The transpose serves as the inverse of the block matrix here, so the conjugation below
        // expects an orthonormal block matrix.
        if (blockMatrix != (Ge3dMatrix)null)
            inverseBlockMatrix = blockMatrix.transposedCopy();

        Ge3dMatrix skinMatrix = joint.getSkinMatrix(0);
        if (skinMatrix != (Ge3dMatrix)null)
        {
            if (blockMatrix != (Ge3dMatrix)null)
                skinMatrix = inverseBlockMatrix * skinMatrix * blockMatrix;
            skinMatrix.applyToPoint(ref pivot);
            skinMatrix.applyToVector(ref direction);
        }

        GbComposite parent = joint.m_parent;
        if (parent != null)
        {
            Ge3dMatrix jointMatrix = parent.getJointMatrix(projection);
            if (jointMatrix != (Ge3dMatrix)null)
            {
                jointMatrix.applyToVector(ref direction);
                jointMatrix.applyToPoint(ref pivot);
            }
        }

        direction.normalize();

        Ge3dPoint axis = direction;
        // Finds a vector perpendicular to axis by starting from (1,1,1) and solving one component
        // so that the dot product with axis is zero. The component used is the first one whose
        // axis coordinate exceeds 1e-6 in magnitude. Example: axis (0,0,1) takes the last branch,
        // u.z = (-0-0)/1 = 0, giving u = (1,1,0).
        Ge3dPoint u = new Ge3dPoint(1, 1, 1);

        double absX;
        if (axis.x >= 0.0)
            absX = axis.x;
        else
            absX = (0.0 - axis.x);

        if (absX > 1e-6)
        {
            u.x = (((0.0 - axis.y) - axis.z) / axis.x);
        }
        else
        {
            double absY;
            if (axis.y >= 0.0)
                absY = axis.y;
            else
                absY = (0.0 - axis.y);

            if (absY > 1e-6)
            {
                u.y = (((0.0 - axis.x) - axis.z) / axis.y);
            }
            else
            {
                u.z = (((0.0 - axis.x) - axis.y) / axis.z);
            }
        }

        u.normalize();

        // Two cross products turn u and axis into an orthonormal pair around axis. The resulting
        // frame (u, xDir, axis) at the pivot places the circle in the plane normal to the axis.
        Ge3dPoint xDir = Ge3dPoint.CrossProduct(ref u, ref axis);
        u = Ge3dPoint.CrossProduct(ref axis, ref xDir);
        Ge3dMatrix result = new Ge3dMatrix(ref u, ref xDir, ref axis, ref pivot);
        return new Ge3dCircle(result, 10.0, true);
    }

    /// <summary>
    /// Returns the segment from the pivot to pivot + direction. Both ends are transformed as points
    /// by the parent's joint matrix, so translation moves the whole segment. No skin matrices are
    /// applied to this joint kind.
    /// </summary>
    internal static Ge3dLine GetScaleJointLine(GbScaleJoint joint, GbProjection projection)
    {
        Ge3dPoint startPoint = joint.pivot;
        Ge3dPoint direction = joint.direction;
        Ge3dPoint endPoint = startPoint + direction;
        GbComposite parent = joint.m_parent;

        if (parent != null)
        {
            Ge3dMatrix jointMatrix = parent.getJointMatrix(projection);
            if (jointMatrix != (Ge3dMatrix)null)
            {
                jointMatrix.applyToPoint(ref startPoint);
                jointMatrix.applyToPoint(ref endPoint);
            }
        }
        return new Ge3dLine(ref startPoint, ref endPoint);
    }

    /// <summary>
    /// Returns the slide segment. The start point is moved by skin matrix 0 and the end point by
    /// skin matrix 1, each conjugated by the block matrix as in GetRotateJointCircle, and then both
    /// by the parent's joint matrix.
    /// </summary>
    internal static Ge3dLine GetSlideJointLine(
            GbSlideJoint joint,
            GbProjection projection)
    {
        Ge3dPoint startPoint = joint.startPoint;
        Ge3dPoint endPoint = joint.endPoint;
        Ge3dMatrix blockMatrix = joint.getBlockMatrix();
        Ge3dMatrix inverseBlockMatrix = null;

        if ((Ge3dMatrix)null != blockMatrix)
            inverseBlockMatrix = blockMatrix.transposedCopy();

        Ge3dMatrix startSkinMatrix = joint.getSkinMatrix(0);
        if (startSkinMatrix != (Ge3dMatrix)null)
        {
            if (blockMatrix != (Ge3dMatrix)null)
                startSkinMatrix = inverseBlockMatrix * startSkinMatrix * blockMatrix;
            startSkinMatrix.applyToPoint(ref startPoint);
        }
        Ge3dMatrix endSkinMatrix = joint.getSkinMatrix(1);
        if (endSkinMatrix != (Ge3dMatrix)null)
        {
            if (blockMatrix != (Ge3dMatrix)null)
                endSkinMatrix = inverseBlockMatrix * endSkinMatrix * blockMatrix;
            endSkinMatrix.applyToPoint(ref endPoint);
        }

        GbComposite parent = joint.m_parent;
        if (parent != null)
        {
            Ge3dMatrix jointMatrix = parent.getJointMatrix(projection);
            if (jointMatrix != (Ge3dMatrix)null)
            {
                jointMatrix.applyToPoint(ref startPoint);
                jointMatrix.applyToPoint(ref endPoint);
            }
        }

        return new Ge3dLine(ref startPoint, ref endPoint);
    }

    /// <summary>
    /// Returns three segments of length 2·size along the world X, Y and Z axes, centred on the
    /// pivot. Only the pivot goes through the parent's joint matrix; the segment directions are not
    /// rotated. Example: size 5, pivot (1,2,3) gives an X segment from (-4,2,3) to (6,2,3).
    /// </summary>
    internal static Ge3dLine[] GetUniScaleJointLines(
            GbUniScaleJoint joint,
            GbProjection projection)
    {
        Ge3dPoint pivot = joint.pivot;
        double size = joint.size;
        GbComposite parent = joint.m_parent;

        if (parent != null)
        {
            Ge3dMatrix jointMatrix = parent.getJointMatrix(projection);
            if (jointMatrix != (Ge3dMatrix)null)
                jointMatrix.applyToPoint(ref pivot);
        }

        Ge3dLine[] lines = new Ge3dLine[3];

        Ge3dPoint xEnd = new Ge3dPoint(size, 0.0, 0.0);
        double negativeSize = -size;
        Ge3dPoint xStart = new Ge3dPoint(negativeSize, 0.0, 0.0);
        lines[0] = new Ge3dLine(ref xStart, ref xEnd);

        Ge3dPoint yEnd = new Ge3dPoint(0.0, size, 0.0);
        Ge3dPoint yStart = new Ge3dPoint(0.0, negativeSize, 0.0);
        lines[1] = new Ge3dLine(ref yStart, ref yEnd);

        Ge3dPoint zEnd = new Ge3dPoint(0.0, 0.0, size);
        Ge3dPoint zStart = new Ge3dPoint(0.0, 0.0, negativeSize);
        lines[2] = new Ge3dLine(ref zStart, ref zEnd);

        lines[0].translateBy(ref pivot);
        lines[1].translateBy(ref pivot);
        lines[2].translateBy(ref pivot);

        return lines;
    }

    /// <summary>
    /// Moves both ends of a 2D segment sideways by offset along the unit normal. The normal is
    /// obtained by turning the unit direction 90° counterclockwise, (x, y) to (-y, x). Example:
    /// (0,0) to (2,0) with offset 3 gives normal (0,1) and the new segment (0,3) to (2,3). A
    /// positive offset moves the segment to the left of its direction, and a negative one to the
    /// right.
    /// </summary>
    internal static void OffsetSegmentEndpoints(ref Ge2dPoint start, ref Ge2dPoint end, double offset)
    {
        Ge2dPoint segment = end - start;
        Ge2dPoint normal = segment.unitVector();
        double x = normal.x;
        normal.x = -normal.y;
        normal.y = x;
        Ge2dPoint startOffset = normal * offset;
        start = start + startOffset;
        Ge2dPoint endOffset = normal * offset;
        end = end + endOffset;
    }

    /// <summary>
    /// Writes the midpoint into the caller's variable instead of returning a new point.
    /// </summary>
    internal static void ComputeMidpoint(ref Ge2dPoint start, ref Ge2dPoint end, ref Ge2dPoint midpoint)
    {
        midpoint.x = (start.x + end.x) * 0.5;
        midpoint.y = (start.y + end.y) * 0.5;
    }

    /// <summary>
    /// Returns false as soon as any vertex of polygon2 gets result 0 from Ge2dInside.Test against
    /// polygon1, and true otherwise. Only vertices are tested, not the edges between them. An empty
    /// polygon2 returns true.
    /// </summary>
    internal static bool IsPolylineInside(Ge2dPolyline polygon1, Ge2dPolyline polygon2)
    {
        Ge2dPoint[] points = polygon2.points;
        int count = points.Length;

        for (int index = 0; index < count; index++)
        {
            if (Ge2dInside.Test(points[index], polygon1) == 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Tests each vertex of polygon2, and the midpoint of each closing edge from it to the next
    /// vertex, against polygon1. Any result 1 ends the test with false at once. Any result 0 marks
    /// the polyline as touching. Other results change nothing. The result is true only when at
    /// least one tested point gave 0 and none gave 1; an empty polygon2 returns false.
    /// </summary>
    internal static bool PolylineTouchesBoundary(Ge2dPolyline polygon1, Ge2dPolyline polygon2)
    {
        Ge2dPoint[] points = polygon2.points;
        int count = points.Length;
        bool touches = false;
        int lastIndex = count - 1;

        for (int index = 0; index < count; index++)
        {
            Ge2dPoint start = points[index];
            Ge2dPoint end;
            // The last vertex pairs with the first, so the polyline is treated as closed.
            if (index == lastIndex)
                end = points[0];
            else
                end = points[index + 1];

            Ge2dPoint midpoint = (start + end) * 0.5;
            int startResult = Ge2dInside.Test(start, polygon1);
            if (startResult == 0)
            {
                touches = true;
            }
            else if (startResult == 1)
            {
                return false;
            }

            int midResult = Ge2dInside.Test(midpoint, polygon1);
            if (midResult == 0)
            {
                touches = true;
            }
            else if (midResult == 1)
            {
                return false;
            }
        }
        return touches;
    }

    /// <summary>
    /// Builds a closed mesh face whose vertex and edge lists stay parallel: entry i is the start
    /// vertex of edge i. The last point connects back to the first. Both ends of each edge come
    /// from body.createVertex. When createVertex returns the same object for both ends, that edge
    /// and its vertex are skipped. A zero-point polyline gives an empty face, and the face is
    /// created with no loops.
    /// </summary>
    internal static Ge3dMeshFace CreateFaceFromPolyline(Ge3dMesh body, Ge3dPolyline polyline)
    {
        int count = polyline.pointCount;
        List<int> vertexNumbers = new List<int>(count);
        List<int> edgeNumbers = new List<int>(count);

        int index = 0;
        if (0 < count)
        {
            int lastIndex = count - 1;
            do
            {
                int nextIndex;
                if (index >= lastIndex)
                    nextIndex = 0;
                else
                    nextIndex = index + 1;

                Ge3dMeshVertex startVertex = body.createVertex(polyline.points[index]);
                Ge3dMeshVertex endVertex = body.createVertex(polyline.points[nextIndex]);

                if (!ReferenceEquals(startVertex, endVertex))
                {
                    Ge3dMeshEdge edge = body.createEdge(startVertex, endVertex);
                    vertexNumbers.Add(startVertex.index);
                    edgeNumbers.Add(edge.index);
                }
                index++;
            }
            while (index < count);
        }

        return new Ge3dMeshFace(vertexNumbers, edgeNumbers, null);
    }

    /// <summary>
    /// Computes, from the x and y of two points only, a unit 2D line (a, b, c) with a·x + b·y + c =
    /// 0 at both points, written into normal. Example: (0,0) to (2,0) gives length² 4, inverse
    /// length 0.5 and normal (0, 1, 0), the line y = 0. It returns false and leaves normal
    /// untouched when the squared length is below 1e-6, that is, when the points are under 1e-3
    /// apart.
    /// </summary>
    internal static bool ComputePlaneNormal(
            ref Ge3dPoint start,
            ref Ge3dPoint end,
            ref Ge3dPoint normal)
    {
        double dx = end.x - start.x;
        double dy = end.y - start.y;
        double lengthSquared = dy * dy + dx * dx;
        if (lengthSquared < 1e-6)
        {
            return false;
        }
        double inverseLength = 1.0 / Math.Sqrt(lengthSquared);
        normal.x = -(inverseLength * dy);
        normal.y = inverseLength * dx;
        normal.z = start.x * inverseLength * end.y - end.x * inverseLength * start.y;
        return true;
    }

    /// <summary>
    /// Orders points by x, and by y when the x values are within 1e-6 of each other; z is ignored.
    /// </summary>
    internal static bool IsPointLess(
            ref Ge3dPoint point1,
            ref Ge3dPoint point2)
    {
        double x1 = point1.x;
        double x2 = point2.x;

        if (Math.Abs(x1 - x2) < 1e-6)
        {
            return point1.y < point2.y;
        }
        else
        {
            return x1 < x2;
        }
    }

    /// <summary>
    /// Signed length of (point - origin) along direction; with a unit direction, this is the
    /// distance along it. Example: direction (1,0), origin (0,0), point (3,2) gives 3.
    /// </summary>
    internal static double DotProductRelative(ref Ge2dPoint direction, ref Ge2dPoint origin, ref Ge2dPoint point)
        => (point.y - origin.y) * direction.y + (point.x - origin.x) * direction.x;

    /// <summary>
    /// 2D cross product of direction with (point - origin). It is positive when the point lies to
    /// the left of the direction, and for a unit direction it equals the perpendicular offset. The
    /// same example gives 2.
    /// </summary>
    internal static double CrossProductRelative(ref Ge2dPoint direction, ref Ge2dPoint origin, ref Ge2dPoint point)
        => (point.y - origin.y) * direction.x - (point.x - origin.x) * direction.y;

    /// <summary>
    /// Classifies two 2D segments. It returns 0 when they are not collinear within Tolerance2.Tol,
    /// when their ranges along segment 1 do not meet, or when no endpoint touches or lies on the
    /// other segment. It returns 5 for the same segment in either direction, 3 when segment 2 lies
    /// within segment 1, 4 when segment 1 lies within segment 2, 2 for other overlap without shared
    /// endpoints, and 1 when an endpoint is shared. The flags report which endpoints coincide or
    /// lie on the other segment.
    /// </summary>
    internal static int ClassifySegmentRelation(
            ref Ge2dPoint start1,
            ref Ge2dPoint end1,
            ref Ge2dPoint start2,
            ref Ge2dPoint end2,
            ref bool start2AtStart1,
            ref bool end2AtEnd1,
            ref bool end2AtStart1,
            ref bool start2AtEnd1,
            ref bool start1OnSegment2,
            ref bool end1OnSegment2,
            ref bool start2OnSegment1,
            ref bool end2OnSegment1)
    {
        // All flags are reset first, so they read false on every early return; flags not yet
        // reached stay false as well.
        start2AtStart1 = false;
        end2AtEnd1 = false;
        end2AtStart1 = false;
        start2AtEnd1 = false;
        start1OnSegment2 = false;
        end1OnSegment2 = false;
        start2OnSegment1 = false;
        end2OnSegment1 = false;

        double tol = Tolerance2.Tol;
        Ge2dPoint direction = new Ge2dPoint(end1.x - start1.x, end1.y - start1.y);
        direction.normalize();
        // Collinearity test: both ends of segment 2 must lie within tol of the infinite line
        // through segment 1, measured by the cross product with the normalized direction.
        double startOffset = CrossProductRelative(ref direction, ref start1, ref start2);
        if (startOffset < 0.0)
            startOffset = (0.0 - startOffset);

        if (startOffset > tol)
            return 0;

        double endOffset = CrossProductRelative(ref direction, ref start1, ref end2);
        if (endOffset < 0.0)
            endOffset = (0.0 - endOffset);

        if (endOffset > tol)
            return 0;

        double length = start1.distance(ref end1);
        double startProjection = DotProductRelative(ref direction, ref start1, ref start2);
        double minProjection = startProjection;

        double endProjection = DotProductRelative(ref direction, ref start1, ref end2);
        double maxProjection = endProjection;

        if (startProjection > endProjection)
        {
            minProjection = endProjection;
            maxProjection = startProjection;
        }

        // The projections of segment 2 onto segment 1, taken as the range [min, max], must meet
        // the range from tol to length + 1e-6, or the segments are disjoint.
        if (!(minProjection > length + 1e-06) && !(maxProjection < tol))
        {
            double start2ToStart1 = start2.distance(ref start1);
            double end2ToEnd1 = end2.distance(ref end1);
            start2AtStart1 = start2ToStart1 < tol;
            end2AtEnd1 = end2ToEnd1 < tol;

            if (start2AtStart1 && end2AtEnd1)
                return 5;
            double start2ToEnd1 = start2.distance(ref end1);
            double end2ToStart1 = end2.distance(ref start1);
            start2AtEnd1 = start2ToEnd1 < tol;
            end2AtStart1 = end2ToStart1 < tol;
            if (start2AtEnd1 && end2AtStart1)
                return 5;

            double length1 = length + tol;
            // An endpoint counts as lying on a segment when the sum of its distances to that
            // segment's ends is below the segment length plus tol. Example: segment 1 (0,0)-(4,0)
            // and segment 2 (1,0)-(3,0) give 3+1 and 1+3, both under 4 + tol, so the result is 3.
            start2OnSegment1 = (start2ToEnd1 + start2ToStart1) < length1;
            end2OnSegment1 = (end2ToStart1 + end2ToEnd1) < length1;
            if (start2OnSegment1 && end2OnSegment1)
                return 3;

            double length2 = start2.distance(ref end2) + tol;
            start1OnSegment2 = (end2ToStart1 + start2ToStart1) < length2;
            end1OnSegment2 = (start2ToEnd1 + end2ToEnd1) < length2;
            if (start1OnSegment2 && end1OnSegment2)
                return 4;

            // Reached only when neither containment holds. Example: (0,0)-(4,0) with (4,0)-(6,0)
            // shares an endpoint and returns 1.
            if (!start2AtStart1 && !end2AtEnd1 && !start2AtEnd1 && !end2AtStart1)
            {
                if (!start2OnSegment1 && !end2OnSegment1 && !start1OnSegment2 && !end1OnSegment2)
                    return 0;
                return 2;
            }
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Splits a line into start→point and point→end. It returns null when the point is within
    /// Tolerance2.Tol of either end, when its parameter is NaN or outside (0, 1], or when the point
    /// lies more than the tolerance from the line at that parameter.
    /// </summary>
    internal static List<Ge3dCurve> SplitLineAtPoint(
            Ge3dLine line,
            ref Ge3dPoint point)
    {
        Ge3dPoint startPoint = line.startPoint;
        if (startPoint.distance(ref point) < Tolerance2.Tol)
            return null;

        Ge3dPoint endPoint = line.endPoint;
        if (endPoint.distance(ref point) < Tolerance2.Tol)
            return null;

        double pa = line.parameterAt(ref point);
        if (double.IsNaN(pa) || pa <= 0.0 || pa > 1.0)
            return null;

        // The foot point at the computed parameter is compared with the given point, which rejects
        // points that project inside the range but lie off the line.
        Ge3dPoint pb = line.coordinatesAt(pa);
        double tol = point.distance(ref pb);

        if (tol > Tolerance2.Tol)
            return null;
        List<Ge3dCurve> list = new List<Ge3dCurve>(2);
        Ge3dPoint firstStart = line.startPoint;
        list.Add(new Ge3dLine(ref firstStart, ref point));
        Ge3dPoint secondEnd = line.endPoint;
        list.Add(new Ge3dLine(ref point, ref secondEnd));

        return list;
    }

    /// <summary>
    /// Splits an arc at a point into two arcs with the same position and radius. The sweep increase
    /// is signed, and the point's parameter must lie strictly inside the swept range: (start, start
    /// + increase) for a positive sweep and (start + increase, start) for a negative one. It
    /// returns null for points at the ends, off the range, with a NaN parameter, or farther than
    /// the tolerance from the arc.
    /// </summary>
    internal static List<Ge3dCurve> SplitCircleAtPoint(
            Ge3dCircle circle,
            ref Ge3dPoint point)
    {
        double firstIncrease;
        double secondIncrease;

        Ge3dPoint startPoint = circle.startPoint;
        if (startPoint.distance(ref point) < Tolerance2.Tol)
            return null;

        Ge3dPoint endPoint = circle.endPoint;
        if (endPoint.distance(ref point) < Tolerance2.Tol)
            return null;

        double start = circle.start;
        double end = circle.end;
        double increase = circle.increase;
        double pa = circle.parameterAt(ref point);
        if (double.IsNaN(pa))
            return null;

        if (increase > 0.0)
        {
            if (pa <= start || pa >= increase + start)
                return null;
            // Example: start 0, end π and pa π/2 give both pieces a sweep of
            // GeAngle.Regulate(π/2). For a negative sweep the same regulated magnitudes are
            // negated, so both pieces keep the original direction.
            firstIncrease = GeAngle.Regulate(pa - start);
            secondIncrease = GeAngle.Regulate(end - pa);
        }
        else if (pa >= start || pa <= increase + start)
        {
            return null;
        }
        else
        {
            firstIncrease = (0.0 - GeAngle.Regulate(start - pa));
            secondIncrease = (0.0 - GeAngle.Regulate(pa - end));
        }

        Ge3dPoint pb = circle.coordinatesAt(pa);
        double tol = point.distance(ref pb);

        if (tol > Tolerance2.Tol)
            return null;

        List<Ge3dCurve> list = new List<Ge3dCurve>(2);
        Ge3dMatrix position = circle.position;
        double radius = circle.radius;

        // The second arc starts at the split parameter, so the two pieces meet exactly at the
        // point's parameter.
        list.Add(new Ge3dCircle(position, radius, start, firstIncrease, false));
        Ge3dMatrix position_2 = circle.position;
        double radius_2 = circle.radius;

        list.Add(new Ge3dCircle(position_2, radius_2, pa, secondIncrease, false));
        return list;
    }

    /// <summary>
    /// Writes an 8-bit, null-terminated string to the trace listeners; the String(sbyte*)
    /// constructor reads up to the terminating zero.
    /// </summary>
    internal static unsafe void WriteTraceText(sbyte* text)
    {
        Trace.Write(new string(text));
    }

    /// <summary>
    /// Behaves the same as WriteTraceText.
    /// </summary>
    internal static unsafe void WriteTraceMessage(sbyte* text)
    {
        Trace.Write(new string(text));
    }

    /// <summary>
    /// Removes composites left without children, and collapses composites holding exactly one child
    /// into their parent, working bottom-up through the tree. deleteNode is visited but never
    /// removed or collapsed itself. A single-child composite with no parent is kept.
    /// </summary>
    internal static void PruneEmptyComposites(GbModel model, GbComposite node, GbComposite deleteNode)
    {
        int chidCount = node.childCount;

        if (chidCount > 0)
        {
            // Children are walked from last to first so that removals made by the recursion do not
            // shift the indexes of children not yet visited.
            for (int index = chidCount - 1; index >= 0; index--)
            {
                if (node[index] is GbComposite newNode)
                    PruneEmptyComposites(model, newNode, deleteNode);
            }
        }

        if (!ReferenceEquals(node, deleteNode))
        {
            // The child count is read again because the recursion may have removed children of
            // this node.
            chidCount = node.childCount;
            if (chidCount < 1) // No child remove node!
                model.removeEntity(node, 0);

            if (chidCount == 1) // Single child - move it into the parent in place of the node
            {
                GbComposite nodeParent = node.m_parent;
                if (nodeParent != null)
                {
                    GbEntity entity = (GbEntity)node[0];

                    // The child is unlinked before being inserted into the parent, so it never
                    // belongs to two composites. It then takes the node's name when that name is
                    // non-empty, and takes the node's material when it has none of its own.
                    entity.unlink();
                    nodeParent.insert(node, entity);

                    if (!string.IsNullOrEmpty(node.m_name))
                        entity.m_name = node.m_name;
                    if (entity.material == null)
                        entity.setMaterial(node.material);
                    model.removeEntity(node, 0);
                }
            }
        }
    }

    /// <summary>
    /// One step of de Casteljau subdivision at t for a rational quadratic (count 3) or cubic (count
    /// 4) Bezier, writing the [0, t] half to the left arrays and the [t, 1] half to the right
    /// arrays. Each new point is the weighted average of two neighbours with factors w_a·(1-t) and
    /// w_b·t, and its weight is their sum. The output arrays need at least count entries. The last
    /// left point equals the first right point.
    /// </summary>
    internal static void SubdivideBezierControlPoints(
            int count,
            double t,
            Ge2dPoint[] points,
            double[] weights,
            Ge2dPoint[] leftPoints,
            double[] leftWeights,
            Ge2dPoint[] rightPoints,
            double[] rightWeights)
    {
        double left, right;

        double oneMinusT = (1.0 - t);
        // Example: t 0.5, unit weights and points (0,0), (2,2), (4,0) give left1 (1,1), right1
        // (3,1) and a shared middle point (2,1), which is the curve point at t 0.5.
        if (count == 3)
        {
            leftPoints[0] = points[0];
            leftWeights[0] = weights[0];
            rightPoints[2] = points[2];
            rightWeights[2] = weights[2];
            right = (weights[1] * t);
            left = (weights[0] * oneMinusT);
            leftWeights[1] = (left + right);
            leftPoints[1].x = ((points[0].x * left + points[1].x * right) / leftWeights[1]);
            leftPoints[1].y = ((points[0].y * left + points[1].y * right) / leftWeights[1]);
            right = (weights[2] * t);
            left = (weights[1] * oneMinusT);
            rightWeights[1] = (left + right);
            rightPoints[1].x = ((points[1].x * left + points[2].x * right) / rightWeights[1]);
            rightPoints[1].y = ((points[1].y * left + points[2].y * right) / rightWeights[1]);
            right = (rightWeights[1] * t);
            left = (leftWeights[1] * oneMinusT);
            leftWeights[2] = (left + right);
            leftPoints[2].x = ((leftPoints[1].x * left + rightPoints[1].x * right) / leftWeights[2]);
            leftPoints[2].y = ((leftPoints[1].y * left + rightPoints[1].y * right) / leftWeights[2]);
            rightPoints[0] = leftPoints[2];
            rightWeights[0] = leftWeights[2];
        }
        else
        {
            // Any count other than 3 is handled as cubic, and the assert reports counts other than
            // 4 in debug runs.
            double midWeight, midX, midY, weight2;
            Debug.Assert(count == 4);
            // midPoint is the first-level point between points 1 and 2. It belongs to neither
            // output half but feeds the second and third levels, so it and its weight midWeight
            // are kept in locals.
            Ge2dPoint midPoint = default(Ge2dPoint);

            leftPoints[0] = points[0];
            leftWeights[0] = weights[0];
            rightPoints[3] = points[3];
            rightWeights[3] = weights[3];
            right = (weights[1] * t);
            left = (weights[0] * oneMinusT);
            leftWeights[1] = (left + right);
            leftPoints[1].x = ((points[0].x * left + points[1].x * right) / leftWeights[1]);
            leftPoints[1].y = ((points[0].y * left + points[1].y * right) / leftWeights[1]);
            weight2 = weights[2];
            right = (weight2 * t);
            left = (weights[1] * oneMinusT);
            midWeight = (left + right);
            midPoint.x = ((points[1].x * left + points[2].x * right) / midWeight);
            midPoint.y = ((points[1].y * left + points[2].y * right) / midWeight);
            right = (weights[3] * t);
            left = (weight2 * oneMinusT);
            rightWeights[2] = (left + right);
            rightPoints[2].x = ((points[2].x * left + points[3].x * right) / rightWeights[2]);
            rightPoints[2].y = ((points[2].y * left + points[3].y * right) / rightWeights[2]);
            right = (midWeight * t);
            left = (leftWeights[1] * oneMinusT);
            leftWeights[2] = (left + right);
            midX = midPoint.x;
            leftPoints[2].x = ((leftPoints[1].x * left + midX * right) / leftWeights[2]);
            midY = midPoint.y;
            leftPoints[2].y = ((leftPoints[1].y * left + midY * right) / leftWeights[2]);
            right = (rightWeights[2] * t);
            left = (midWeight * oneMinusT);
            rightWeights[1] = (left + right);
            rightPoints[1].x = ((rightPoints[2].x * right + midX * left) / rightWeights[1]);
            rightPoints[1].y = ((rightPoints[2].y * right + midY * left) / rightWeights[1]);
            right = (rightWeights[1] * t);
            left = (leftWeights[2] * oneMinusT);
            leftWeights[3] = (left + right);
            leftPoints[3].x = ((leftPoints[2].x * left + rightPoints[1].x * right) / leftWeights[3]);
            leftPoints[3].y = ((leftPoints[2].y * left + rightPoints[1].y * right) / leftWeights[3]);
            rightPoints[0] = leftPoints[3];
            rightWeights[0] = leftWeights[3];
        }
    }

    /// <summary>
    /// Appends one control vertex of a Bezier segment to a shared vertex list. The first vertex is
    /// skipped when it is equivalent to the last vertex already in the list, so consecutive
    /// segments do not repeat their common endpoint. The last vertex is appended as given. Every
    /// interior vertex is marked as a Bezier vertex. With vertexCount 1, index 0 takes the first
    /// branch.
    /// </summary>
    internal static void AddBezierVertex(
            int vertexCount,
            List<Vertex2> vertices,
            int index,
            Vertex2 vertex)
    {
        if (index == 0)
        {
            if (vertices.Count == 0 || !global::Vertex2.IsEquivalent(vertices[vertices.Count - 1], vertex))
            {
                vertices.Add(vertex);
            }
        }
        else if (index == vertexCount - 1)
        {
            vertices.Add(vertex);
        }
        else
        {
            vertex.Kind = VertexType.Bezier;
            vertices.Add(vertex);
        }
    }
}
