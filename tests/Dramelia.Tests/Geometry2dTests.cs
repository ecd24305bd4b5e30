/*
 * xUnit tests that check 2D geometry results against values worked out by hand. They cover point,
 * angle and matrix maths, line and plane distances, circles, polylines with holes, point-in-region
 * tests, region building, booleans, offsets and ellipse quadrants. Many tests start from the
 * Square helper, which returns a new polyline on each call, so tests that edit a shape in place
 * (offset, addPoint) do not affect one another. Each test builds its own inputs and shares no
 * state.
 */
using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.Ellano;
using Xunit;

namespace Dramelia.Tests
{
    public class Geometry2dTests
    {
        /// <summary>
        /// Builds a closed square with its corners in counterclockwise order from (x, y); for
        /// example, Square(0, 0, 10) encloses area 100.
        /// </summary>
        internal static Ge2dPolyline Square(double x, double y, double size)
        {
            return new Ge2dPolyline(new[]
            {
                new Ge2dPoint(x, y), new Ge2dPoint(x + size, y),
                new Ge2dPoint(x + size, y + size), new Ge2dPoint(x, y + size)
            }, true);
        }

        [Fact]
        public void PointAngleAndMatrixMaths()
        {
            // Rotating (1, 0) by π/2 should give (0, 1), but cos(π/2) is not exactly zero in
            // floating point, so the checks use 9 decimal places.
            Ge2dPoint p = new Ge2dPoint(1, 0) * Ge2dMatrix.Rotate(Math.PI / 2);
            Assert.Equal(0, p.x, 9);
            Assert.Equal(1, p.y, 9);
            // The expected 90 holds only if the angle is taken at the first point (0,0); measured
            // at either of the other two points it would be 45.
            Assert.Equal(90, GeAngle.RadiansToDegrees(GeAngle.From3Points(new Ge2dPoint(0, 0), new Ge2dPoint(1, 0), new Ge2dPoint(0, 1))), 9);
            Ge3dPoint q = new Ge3dPoint(1, 0, 0) * Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref Ge3dPoint.UnitZ, Math.PI / 2);
            Assert.Equal(1, q.y, 9);
            // 3π minus one full turn of 2π leaves π.
            Assert.Equal(Math.PI, GeAngle.Regulate(3 * Math.PI), 9);
        }

        [Fact]
        public void LineFootDistanceAndPlaneHit()
        {
            Ge3dPoint s = new Ge3dPoint(0, 0, 0), e = new Ge3dPoint(10, 0, 0), p = new Ge3dPoint(4, 3, 0), foot = new Ge3dPoint();
            Ge3dLine line = new Ge3dLine(ref s, ref e);
            // The point (4,3,0) lies 3 above the x-axis line, so its foot on that line is at x =
            // 4.
            Assert.Equal(3, line.distance(ref p), 9);
            line.perpendicular(ref p, ref foot);
            Assert.Equal(4, foot.x, 9);
            Ge3dPoint o = new Ge3dPoint(5, 0, 0), xv = new Ge3dPoint(0, 1, 0), yv = new Ge3dPoint(0, 0, 1), hit = new Ge3dPoint();
            Ge3dPlane plane = Ge3dPlane.FromVector(ref o, ref xv, ref yv);
            // The plane x = 5 is spanned by the y and z directions, so the x-axis line meets it at
            // x = 5; Abs is used because the sign of the distance depends on which way the normal
            // points.
            Assert.True(plane.intersectWith(line, ref hit));
            Assert.Equal(5, hit.x, 9);
            Assert.Equal(1, Math.Abs(plane.distance(ref p)), 9);
        }

        [Fact]
        public void CircleThroughThreePointsIntersectsLine()
        {
            Ge2dCircle c = Ge2dCircle.Circle(new Ge2dPoint(1, 0), new Ge2dPoint(0, 1), new Ge2dPoint(-1, 0));
            Ge2dPoint p0 = new Ge2dPoint(-2, 0), p1 = new Ge2dPoint(2, 0);
            // The three points give the unit circle about the origin, which the x-axis segment
            // crosses at ±1; Abs is used because the order of the hits is not fixed.
            Ge2dPoint[] hits = c.intersectWith(new Ge2dLine(ref p0, ref p1), out double[] s, out double[] t, true);
            Assert.Equal(2, hits.Length);
            Assert.Equal(1, Math.Abs(hits[0].x), 9);
            Assert.Equal(Math.PI, c.Area(), 6);
        }

        [Fact]
        public void PolylineWithHoleAreaCentroidAndConvexity()
        {
            // The hole runs clockwise, against the counterclockwise outline, so the area is 100 -
            // 16 = 84.
            Ge2dPolyline hole = new Ge2dPolyline(new[] { new Ge2dPoint(3, 3), new Ge2dPoint(3, 7), new Ge2dPoint(7, 7), new Ge2dPoint(7, 3) }, true);
            Ge2dPolyline plate = new Ge2dPolyline(Square(0, 0, 10).points, new List<Ge2dPolyline> { hole });
            Assert.Equal(84, plate.Area(), 9);
            double area = 0;
            Ge2dPoint centre = Square(0, 0, 2).balancePoint(ref area);
            Assert.Equal(1, centre.x, 9);
            Assert.True(Square(0, 0, 1).isConvex());
            Ge2dPolyline l = Square(0, 0, 10);
            // Appending (5,5) gives the closing path (0,10)→(5,5)→(0,0), which cuts a notch into
            // the square.
            l.addPoint(new Ge2dPoint(5, 5));
            Assert.False(l.isConvex());
            // a closed outline trimmed from 0.5 to 2.5 keeps both corners between
            var ring = new Ellano2dPolyline(new List<EllanoPoint> { new Ellano2dPoint(0, 0), new Ellano2dPoint(4, 0), new Ellano2dPoint(4, 4), new Ellano2dPoint(0, 4) }, true);
            Assert.Equal(4, Ge2dPolyline.FromEllano(Ellano2dTrimmedCurve.StartIncrease(ring, 0.5, 2.0)).pointCount);
        }

        [Fact]
        public void PointInRegionAndRegionsFromCurves()
        {
            Ge2dPolyline sq = Square(0, 0, 10);
            // The expected codes are 1 inside, 0 outside, 2 on the boundary and -1 when the
            // polyline is open.
            Assert.Equal(1, Ge2dInside.Test(new Ge2dPoint(5, 5), sq));
            Assert.Equal(0, Ge2dInside.Test(new Ge2dPoint(15, 5), sq));
            Assert.Equal(2, Ge2dInside.Test(new Ge2dPoint(10, 5), sq));
            Assert.Equal(-1, Ge2dInside.Test(new Ge2dPoint(5, 5), new Ge2dPolyline(sq.points, false)));
            // Two 10×10 squares offset by 5 give three regions: the 5×5 overlap and the two
            // L-shaped remainders.
            List<Ge2dPolyline> regions = Ge2dMakePolygon.Min(new List<Ge2dCurve> { Square(0, 0, 10), Square(5, 5, 10) });
            Assert.Equal(3, regions.Count);
        }

        [Fact]
        public void BooleansOnClosedPolylines()
        {
            int result = 0;
            double Sum(List<Ge2dPolyline> l) { double a = 0; foreach (var p in l) a += Math.Abs(p.Area()); return a; }
            // Each square has area 100 and the overlap is 25, so the difference is 75, the union
            // 175 and the intersection 25.
            Assert.Equal(75, Sum(Ge2dSetOperation.Diff(Square(0, 0, 10), Square(5, 5, 10), ref result)), 6);
            Assert.Equal(175, Sum(Ge2dSetOperation.Union(Square(0, 0, 10), Square(5, 5, 10), ref result)), 6);
            Assert.Equal(25, Sum(Ge2dSetOperation.Inter(Square(0, 0, 10), Square(5, 5, 10), ref result)), 6);
            Ge2dPoint a = new Ge2dPoint(-5, 5), b = new Ge2dPoint(15, 5);
            Assert.False(Ge2dSetOperation.IncludeCurve(new Ge2dLine(ref a, ref b), Square(0, 0, 10)));
        }

        // A curve that touches another only up to rounding noise (sin π ≠ 0) still meets it.
        [Fact]
        public void RegionsAndBooleansMeetAtRoundingNoise()
        {
            var circle = new Ge2dCircle(new Ge2dPoint(0, 0), 1);
            Ge2dPoint a = new Ge2dPoint(-2, 0), b = new Ge2dPoint(2, 0);
            // The diameter splits the unit disc into two halves of π/2 each.
            List<Ge2dPolyline> halves = Ge2dMakePolygon.Min(new List<Ge2dCurve> { circle, new Ge2dLine(ref a, ref b) });
            Assert.Equal(2, halves.Count);
            Assert.Equal(Math.PI / 2, Math.Abs(halves[0].Area()), 4);
            Assert.Equal(Math.PI / 2, Math.Abs(halves[1].Area()), 4);
            int result = 0;
            Ge2dPolyline Rect() { return new Ge2dPolyline(new[] { a, b, new Ge2dPoint(2, 3), new Ge2dPoint(-2, 3) }, true); }
            // The 4×3 rectangle (area 12) holds the upper half-disc (π/2), giving 12 - π/2 ≈
            // 10.4292 and 12 + π/2 ≈ 13.5708; only 4 decimals are checked because asPolyline
            // flattens the circle.
            Assert.Equal(10.4292, Math.Abs(Ge2dSetOperation.Diff(Rect(), circle.asPolyline(), ref result)[0].Area()), 4);
            Assert.Equal(13.5708, Math.Abs(Ge2dSetOperation.Union(Rect(), circle.asPolyline(), ref result)[0].Area()), 4);
        }

        [Fact]
        public void OffsetPolylineAndEdge()
        {
            Ge2dPolyline sq = Square(0, 0, 10);
            // Offsetting by -1 grows the square to 12×12 = 144.
            sq.offset(-1);
            Assert.Equal(144, Math.Abs(sq.Area()), 6);
            Ge2dPolyline sq2 = Square(0, 0, 10);
            // Moving edge 0, the bottom side at y = 0, out by 2 gives 10×12 = 120.
            sq2.offsetEdge(-2, 0);
            Assert.Equal(120, Math.Abs(sq2.Area()), 6);
        }

        // The quadrant points of a rotated ellipse lie on it.
        [Fact]
        public void RotatedEllipseQuadrantsOnCurve()
        {
            Ge2dPoint c = new Ge2dPoint(10, 5), up = new Ge2dPoint(0, 1);
            // The quadrant points (10,9) and (8,5) put the radius-4 axis along (0,1) and the
            // radius-2 axis along -x.
            Ge2dEllipse el = new Ge2dEllipse(Ge2dMatrix.FromVector(ref c, ref up), 4, 2, 0, 2 * Math.PI, false);
            Ge2dPoint[] q = el.getQuadrant();
            Assert.Equal(10, q[0].x, 9);
            Assert.Equal(9, q[0].y, 9);
            Assert.Equal(8, q[1].x, 9);
            Assert.Equal(5, q[1].y, 9);
        }
    }
}
