using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.Ellano;
using Xunit;

namespace Dramelia.Tests
{
    public class Geometry3dTests
    {
        static Ge3dPoint Q(double x, double y, double z) { return new Ge3dPoint(x, y, z); }

        static List<Ge3dCurve> Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            Ge3dPoint[] v = { Q(x0, y0, z0), Q(x1, y0, z0), Q(x1, y1, z0), Q(x0, y1, z0), Q(x0, y0, z1), Q(x1, y0, z1), Q(x1, y1, z1), Q(x0, y1, z1) };
            int[][] f = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            var list = new List<Ge3dCurve>();
            foreach (var ix in f) list.Add(new Ge3dPolyline(new[] { v[ix[0]], v[ix[1]], v[ix[2]], v[ix[3]] }, true));
            return list;
        }

        // Volume enclosed by outward-facing planar faces (divergence theorem).
        static double Volume(IEnumerable<Ge3dCurve> faces)
        {
            double vol = 0;
            foreach (Ge3dCurve f in faces)
            {
                var rings = new List<Ge3dPolyline> { (Ge3dPolyline)f };
                if (rings[0].hasHole()) rings.AddRange(rings[0].holes); // holes run against their outline
                foreach (Ge3dPolyline ring in rings)
                {
                    Ge3dPoint[] p = ring.points;
                    for (int i = 1; i + 1 < p.Length; i++)
                    {
                        Ge3dPoint c = Ge3dPoint.CrossProduct(ref p[i], ref p[i + 1]);
                        vol += p[0].dotProduct(ref c) / 6;
                    }
                }
            }
            return vol;
        }

        // The tetrahedron (0,0,0),(1,0,0),(0,1,0),(0,0,1), faces outward.
        static Ellano3dSetOfTriangles Tetra()
        {
            Ge3dPoint[] c = { Q(0, 0, 0), Q(1, 0, 0), Q(0, 1, 0), Q(0, 0, 1) };
            var v = new List<Ellano3dStriVertex>();
            for (int i = 0; i < 4; i++) v.Add(new Ellano3dStriVertex(i, null, new Ellano3dPoint(c[i]), new Ellano3dPoint(Q(0, 0, 1)), false));
            var f = new List<Ellano3dStriFace>();
            foreach (int[] t in new[] { new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 1, 2, 3 }, new[] { 0, 3, 2 } })
                f.Add(new Ellano3dStriFace(v[t[0]], v[t[1]], v[t[2]], null, null, null, false));
            return new Ellano3dSetOfTriangles(v, null, f, null, null);
        }

        static Ge3dPoint[] Expand(GeEntity e, double tol)
        {
            var w = new GbGraphicsWork(10);
            e.expand(w, 0, tol);
            var r = new Ge3dPoint[w.count];
            Array.Copy(w.vertices, r, w.count);
            return r;
        }

        static double PathDistance(Ge3dPoint[] path, Ge3dPoint p)
        {
            double best = double.MaxValue;
            for (int i = 1; i < path.Length; i++) best = Math.Min(best, new Ge3dLine(ref path[i - 1], ref path[i]).lineSegmentDistance(ref p));
            return best;
        }

        [Fact]
        public void NurbsAndBezierEvaluateFlattenAndEdit()
        {
            // uniform quadratic B-spline: domain [0,1], C(0)=(P0+P1)/2, C(1/2)=(P0+6P1+P2)/8
            var c = new Ge3dNurbsCurve(2, new[] { Q(0, 0, 0), Q(1, 2, 0), Q(2, 0, 0) }, false);
            Assert.Equal(0.5, c.coordinatesAt(0).x, 9);
            Assert.Equal(1.5, c.coordinatesAt(1).x, 9);
            Ge3dPoint m = c.coordinatesAt(0.5);
            Assert.Equal(1, m.x, 9);
            Assert.Equal(1.5, m.y, 9);
            // quadratic Bezier (0,0)-(1,2)-(2,0) is y = x(2-x); flattening stays on it and ends at P2
            var bz = new Ge3dBezierCurve(Q(0, 0, 0), Q(1, 2, 0), Q(2, 0, 0));
            Ge3dPoint[] pts = Expand(bz, 0.01);
            Assert.True(pts.Length > 4);
            foreach (Ge3dPoint p in pts) Assert.Equal(p.x * (2 - p.x), p.y, 9);
            Assert.Equal(2, pts[pts.Length - 1].x, 9);
            // insert a knot at the middle: one more control point, same shape
            Assert.True(c.insertKnot(m));
            Assert.Equal(4, c.controlPointSize());
            Assert.Equal(1.5, c.coordinatesAt(0.5).y, 9);
            Assert.Equal(0.5, c.coordinatesAt(0).x, 9);
            // raise the degree: shape kept
            c.setDegree(3);
            Assert.Equal(3, c.degree);
            Assert.Equal(1.5, c.coordinatesAt(0.5).y, 9);
            Assert.Equal(1.5, c.coordinatesAt(1).x, 9);
            // interpolation passes through every point
            Ge3dPoint[] thru = { Q(0, 0, 0), Q(1, 1, 0), Q(2, 0, 1), Q(3, 1, 1) };
            Ge3dNurbsCurve ic = Ge3dNurbsCurve.Interpolate(thru, false);
            foreach (Ge3dPoint p in thru) { Ge3dPoint q = p; Assert.True(ic.distance(ref q) < 1e-6); }
        }

        [Fact]
        public void CurveTessellatesIntoBufferAndSegments()
        {
            Ge3dMatrix pos = new Ge3dMatrix();
            var circle = new Ge3dCircle(pos, 2.0, true);
            var w = new GbGraphicsWork(10);
            circle.expand(w, 0, 0.01);
            Assert.True(w.count > 8);
            for (int i = 0; i < w.count; i++) Assert.Equal(2, Math.Sqrt(w.vertices[i].x * w.vertices[i].x + w.vertices[i].y * w.vertices[i].y), 9);
            Assert.Equal(VertexType.Close, w.flags[w.count - 1] & VertexType.Close);
            // the chord sagitta must keep within the tolerance
            Ge3dPoint[] seg = circle.asLineSegments(0.01);
            for (int i = 1; i < seg.Length; i++)
            {
                Ge3dPoint mid = (seg[i - 1] + seg[i]) * 0.5;
                Assert.True(2 - Math.Sqrt(mid.x * mid.x + mid.y * mid.y) <= 0.0100001);
            }
        }

        [Fact]
        public void NurbsSurfaceEvaluateEditAndTessellate()
        {
            // biquadratic Bezier patch on a flat 3x3 grid with the middle point raised to z=4:
            // the centre basis weight is 1/2*1/2, so S(1/2,1/2) = (1,1,1)
            var cp = new Ge3dPoint[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) cp[i, j] = Q(i, j, i == 1 && j == 1 ? 4 : 0);
            var s = new Ge3dNurbsSurface(cp);
            Ellano3dPoint c = s.asEllanoSurface().coordinatesAt(0.5, 0.5);
            Assert.Equal(1, c.x, 9);
            Assert.Equal(1, c.z, 9);
            Ge3dPoint[] wire = Expand(s, 0.01);
            double top = 0;
            foreach (Ge3dPoint p in wire) top = Math.Max(top, p.z);
            Assert.Equal(1, top, 2);
            s.set_controlPoint(1, 1, Q(1, 1, 8));
            Assert.Equal(2, s.asEllanoSurface().coordinatesAt(0.5, 0.5).z, 9);
            top = 0;
            foreach (Ge3dPoint p in Expand(s, 0.01)) top = Math.Max(top, p.z);
            Assert.Equal(2, top, 2);
        }

        [Fact]
        public void PolyhedralBooleansInsideAndPlaneCut()
        {
            int r = 0;
            Assert.Equal(15, Volume(Ge3dSetOperation.Union(Box(0, 0, 0, 2, 2, 2), Box(1, 1, 1, 3, 3, 3), ref r)), 6);
            Assert.Equal(7, Volume(Ge3dSetOperation.Diff(Box(0, 0, 0, 2, 2, 2), Box(1, 1, 1, 3, 3, 3), ref r)), 6);
            Assert.Equal(1, Volume(Ge3dSetOperation.Inter(Box(0, 0, 0, 2, 2, 2), Box(1, 1, 1, 3, 3, 3), ref r)), 6);
            Assert.Equal(1, Ge3dInside.Test(Q(1, 1, 1), Box(0, 0, 0, 2, 2, 2)));
            Assert.Equal(0, Ge3dInside.Test(Q(3, 1, 1), Box(0, 0, 0, 2, 2, 2)));
            var sq = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(4, 0, 0), Q(4, 4, 0), Q(0, 4, 0) }, true);
            Ge3dPoint o = Q(1, 0, 0), xv = Q(0, 1, 0), yv = Q(0, 0, 1);
            List<Ge3dPolyline> parts = new Ge3dPolygonDivider(sq, Ge3dPlane.FromVector(ref o, ref xv, ref yv)).doDivide2Result();
            Assert.Equal(2, parts.Count);
            var areas = new List<double> { Math.Abs(parts[0].Area()), Math.Abs(parts[1].Area()) };
            areas.Sort();
            Assert.Equal(4, areas[0], 9);
            Assert.Equal(12, areas[1], 9);
        }

        // The prism (0,0),(4,0),(0,3) × z 0..2 with outward faces; its slanted face meets a box
        // only up to rounding noise.
        static List<Ge3dCurve> TriPrism()
        {
            Ge3dPoint a = Q(0, 0, 0), b = Q(4, 0, 0), c = Q(0, 3, 0), A = Q(0, 0, 2), B = Q(4, 0, 2), C = Q(0, 3, 2);
            var f = new[] { new[] { a, c, b }, new[] { A, B, C }, new[] { a, b, B, A }, new[] { b, c, C, B }, new[] { c, a, A, C } };
            return new List<Ge3dCurve>(Array.ConvertAll(f, p => (Ge3dCurve)new Ge3dPolyline(p, true)));
        }

        [Fact]
        public void PolyhedralBooleansCutASlantedFace()
        {
            int r = 0;
            Assert.Equal(23.0 / 6, Volume(Ge3dSetOperation.Inter(TriPrism(), Box(0, 0, 0, 2, 2, 1), ref r)), 6);
            Assert.Equal(49.0 / 6, Volume(Ge3dSetOperation.Diff(TriPrism(), Box(0, 0, 0, 2, 2, 1), ref r)), 6);
        }

        // B-rep booleans of the prism built from faces: the result's T-vertices lie on any edge
        // of its triangles, and each must be split for the shell to close.
        [Fact]
        public void SolidBooleansSplitTVerticesOnAnyEdge()
        {
            Ge3dSolid prism = Ge3dSolid.FromCurves(TriPrism()), box = Ge3dSolid.FromCurves(Box(0, 0, 0, 2, 2, 1));
            Assert.Equal(23.0 / 6, prism.setOpIntersection(box)[0].getVolume(), 6);
            Assert.Equal(73.0 / 6, prism.setOpUnion(box)[0].getVolume(), 6);
            Assert.Equal(49.0 / 6, prism.setOpDifference(box)[0].getVolume(), 6);
            Assert.Equal(1.0 / 6, box.setOpDifference(prism)[0].getVolume(), 6);
        }

        [Fact]
        public void MeshBuildCutAndPushPull()
        {
            Ge3dMesh mesh = Ge3dMesh.FromCurves(Box(0, 0, 0, 2, 2, 2), false);
            Assert.Equal(6, mesh.faces.Count);
            Assert.Equal(8, mesh.vertices.Count);
            Assert.Equal(12, mesh.edges.Count);
            Assert.Equal(8, Volume(mesh.explode()), 9);
            // cut by the plane z=0.5: two closed pieces of volume 2 and 6
            Ge3dPoint o = Q(0, 0, 0.5), xv = Q(1, 0, 0), yv = Q(0, 1, 0);
            List<Ge3dMesh> pieces = mesh.Duplicate().divisionBy(Ge3dPlane.FromVector(ref o, ref xv, ref yv));
            Assert.Equal(2, pieces.Count);
            var vols = new List<double> { Volume(pieces[0].explode()), Volume(pieces[1].explode()) };
            vols.Sort();
            Assert.Equal(2, vols[0], 9);
            Assert.Equal(6, vols[1], 9);
            // pull the top face up by 1: volume 12
            Assert.True(FaceAt(mesh, p => Math.Abs(p.z - 2) < 1e-9).pushPull(Q(0, 0, 1), false));
            Assert.Equal(12, Volume(mesh.explode()), 9);
        }

        [Fact]
        public void ExtrudeLoftAndTriangleVolumes()
        {
            var sq = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 0), Q(1, 1, 0), Q(0, 1, 0) }, true);
            var ex = new Ge3dExtrude(sq, Q(0, 0, 2));
            List<Ge3dCurve> faces = ex.explode(new GbGraphicsWork(10), 0.01);
            Assert.Equal(6, faces.Count);
            Assert.Equal(2, Volume(faces), 9);
            // loft from the unit square at z=0 to a 2x2 square at z=1: frustum volume 7/3
            var top = new Ge3dPolyline(new[] { Q(0, 0, 1), Q(2, 0, 1), Q(2, 2, 1), Q(0, 2, 1) }, true);
            var sk = new Ge3dSkinning(sq, top);
            Assert.Equal(7.0 / 3, Volume(sk.explode(new GbGraphicsWork(10), 0.01)), 9);
            // tetrahedron (0,0,0),(1,0,0),(0,1,0),(0,0,1) as a set of triangles: volume 1/6
            Ellano3dSetOfTriangles set = Tetra();
            Assert.Equal(1.0 / 6, set.volume(), 9);
            Assert.Equal(1.5 + Math.Sqrt(3) / 2, set.area(), 9);
        }

        // A unit cube of 12 outward triangles: its side faces stand on a segment in xy, so a
        // pyramid base there has zero length and adds nothing.
        [Fact]
        public void TriangleSetVolumeWithVerticalFaces()
        {
            Ge3dPoint[] c = { Q(0, 0, 0), Q(1, 0, 0), Q(1, 1, 0), Q(0, 1, 0), Q(0, 0, 1), Q(1, 0, 1), Q(1, 1, 1), Q(0, 1, 1) };
            var v = new List<Ellano3dStriVertex>();
            for (int i = 0; i < 8; i++) v.Add(new Ellano3dStriVertex(i, null, new Ellano3dPoint(c[i]), new Ellano3dPoint(Q(0, 0, 1)), false));
            var f = new List<Ellano3dStriFace>();
            foreach (int[] q in new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } })
            {
                f.Add(new Ellano3dStriFace(v[q[0]], v[q[1]], v[q[2]], null, null, null, false));
                f.Add(new Ellano3dStriFace(v[q[0]], v[q[2]], v[q[3]], null, null, null, false));
            }
            var cube = new Ellano3dSetOfTriangles(v, null, f, null, null);
            Assert.Equal(1, cube.volume(), 9);
            Assert.Equal(1, cube.volumeWithPlane(new Ellano3dPlane(new Ellano3dPoint(c[0]), new Ellano3dPoint(Q(0, 0, 1)), new Ellano3dPoint(Q(1, 0, 0)))), 9);
        }

        [Fact]
        public void Circle3dThroughPointsEvaluateAndBox()
        {
            Ge3dCircle c = Ge3dCircle.Circle(Q(0, 0, 0), Q(2, 0, 0), Q(0, 0, 2));
            Ge3dPoint centre = c.localToWorldMatrix().t;
            Assert.Equal(1, centre.x, 9);
            Assert.Equal(1, centre.z, 9);
            Assert.Equal(Math.Sqrt(2), c.radius, 9);
            Ge3dCircle arc = Ge3dCircle.Arc(Q(1, 0, 3), Q(0, 1, 3), Q(-1, 0, 3));
            Assert.Equal(Math.PI, Math.Abs(arc.increase), 9);
            Assert.Equal(-1, arc.endPoint.x, 9);
            var box = new Ge3dBox();
            arc.boundingBox(box, null);
            Assert.Equal(2, box.width(), 6);
            Assert.Equal(1, box.height(), 6);
            var el = new Ge3dEllipse(new Ge3dMatrix(), 2, 1, 0, 2 * Math.PI, true);
            Ge3dPoint q = el.coordinatesAt(Math.PI / 2);
            Assert.Equal(1, q.y, 9);
            box = new Ge3dBox();
            el.boundingBox(box, null);
            Assert.Equal(4, box.width(), 6);
            Assert.Equal(2, box.height(), 6);
        }

        [Fact]
        public void Polyline3dEditNormalizeAndCentroid()
        {
            var pl = new Ge3dPolyline(new[] { Q(0, 0, 1), Q(2, 0, 1), Q(4, 0, 1), Q(4, 2, 1) }, true);
            pl.addPoint(Q(0, 2, 1));
            Assert.True(pl.normalize());
            Assert.Equal(4, pl.pointCount);
            double area = 0;
            Ge3dPoint g = pl.balancePoint(ref area);
            Assert.Equal(8, Math.Abs(area), 9);
            Assert.Equal(2, g.x, 9);
            Assert.Equal(1, g.y, 9);
            Assert.Equal(1, g.z, 9);
            Assert.True(pl.isConvex());
            pl.insPoint(2, Q(3, 1, 1));
            Assert.False(pl.isConvex());
            Assert.Equal(5, pl.explode().Count);
            // a 1 x 2 rectangle tilted 45 degrees: area 2*sqrt2, centroid in its middle
            var tilted = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 1), Q(1, 2, 1), Q(0, 2, 0) }, true);
            g = tilted.balancePoint(ref area);
            Assert.Equal(2 * Math.Sqrt(2), Math.Abs(area), 9);
            Assert.Equal(0.5, g.x, 9);
            Assert.Equal(1, g.y, 9);
            Assert.Equal(0.5, g.z, 9);
            // a point on a side goes in between its ends
            Assert.True(tilted.addPointLineSegment(Q(1, 1, 1), VertexType.Normal));
            Assert.Equal("(0,0,0)(1,0,1)(1,1,1)(1,2,1)(0,2,0)", Pts(tilted));
            Assert.False(tilted.addPointLineSegment(Q(1, 1, 1), VertexType.Normal));
        }

        [Fact]
        public void RationalAndClosedCurvesFlattenOnTheirShape()
        {
            double w = Math.Sqrt(0.5);
            // quarter circle as a rational quadratic Bezier and as a rational NURBS
            var bz = new Ge3dBezierCurve(Q(1, 0, 0), Q(1, 1, 0), Q(0, 1, 0), w);
            foreach (Ge3dPoint p in Expand(bz, 0.001)) Assert.Equal(1, Math.Sqrt(p.x * p.x + p.y * p.y), 9);
            var nc = new Ge3dNurbsCurve(new[] { Q(1, 0, 0), Q(1, 1, 0), Q(0, 1, 0) }, new[] { 1, w, 1 }, new double[] { 0, 0, 0, 1, 1, 1 }, false);
            Ge3dPoint[] arc = Expand(nc, 0.001);
            foreach (Ge3dPoint p in arc) Assert.Equal(1, Math.Sqrt(p.x * p.x + p.y * p.y), 9);
            Assert.Equal(0, arc[arc.Length - 1].x, 9);
            Ge3dPoint m = nc.coordinatesAt(0.5);
            Assert.Equal(m.x, m.y, 9);
            Assert.True(nc.insertKnot(m), "rational knot");
            Assert.Equal(4, nc.controlPointSize());
            foreach (Ge3dPoint p in Expand(nc, 0.001)) Assert.Equal(1, Math.Sqrt(p.x * p.x + p.y * p.y), 9);
            // closed uniform quadratic over the square (+-1,+-1): passes the edge midpoints, radius in [1, 3/(2*sqrt2)]
            var cc = new Ge3dNurbsCurve(2, new[] { Q(1, -1, 0), Q(1, 1, 0), Q(-1, 1, 0), Q(-1, -1, 0) }, true);
            var buf = new GbGraphicsWork(10);
            cc.expand(buf, 0, 0.001);
            Assert.Equal(VertexType.Close, buf.flags[buf.count - 1]);
            for (int i = 0; i < buf.count; i++)
            {
                double r = Math.Sqrt(buf.vertices[i].x * buf.vertices[i].x + buf.vertices[i].y * buf.vertices[i].y);
                Assert.InRange(r, 1 - 1e-9, 0.75 * Math.Sqrt(2) + 1e-9);
            }
            Ge3dPoint e = cc.coordinatesAt(cc.knots[2]);
            Assert.Equal(1, e.x, 9);
            Assert.Equal(0, e.y, 9);
            // a closed curve fitted through unevenly spaced points is drawn through them
            Ge3dPoint[] ring = { Q(0, 0, 0), Q(4, 0, 0), Q(4, 1, 0), Q(0, 1, 0) };
            Ge3dPoint[] loop = Expand(Ge3dNurbsCurve.Interpolate(ring, true), 0.001);
            foreach (Ge3dPoint p in ring) Assert.True(PathDistance(loop, p) < 1e-6);
            // 2D twin: interpolation through points, flattened at z = 0
            Ge2dPoint[] thru = { new Ge2dPoint(0, 0), new Ge2dPoint(1, 2), new Ge2dPoint(3, 2), new Ge2dPoint(4, 0) };
            Ge2dNurbsCurve c2 = Ge2dNurbsCurve.Interpolate(thru, false);
            Ge3dPoint[] fl = Expand(c2, 0.001);
            Assert.Equal(0, fl[0].x, 9);
            Assert.Equal(4, fl[fl.Length - 1].x, 9);
            foreach (Ge2dPoint t in thru) Assert.True(PathDistance(fl, Q(t.x, t.y, 0)) < 0.0011);
            // least-squares fit of points on a line stays on the line
            Ge3dNurbsCurve ap = Ge3dNurbsCurve.Approximate(new[] { Q(0, 0, 0), Q(1, 1, 0), Q(2, 2, 0), Q(3, 3, 0), Q(4, 4, 0), Q(5, 5, 0) }, false, 0.01);
            foreach (Ge3dPoint p in Expand(ap, 0.001)) Assert.Equal(p.x, p.y, 6);
        }

        [Fact]
        public void CircleArcBranches()
        {
            Assert.Null(Ge3dCircle.Circle(Q(0, 0, 0), Q(1, 1, 1), Q(2, 2, 2)));
            // the arc through (0,-1) runs the lower half
            Ge3dCircle arc = Ge3dCircle.Arc(Q(1, 0, 0), Q(0, -1, 0), Q(-1, 0, 0));
            Ge3dPoint mid = arc.coordinatesAt(arc.increase / 2);
            Assert.Equal(0, mid.x, 9);
            Assert.Equal(-1, mid.y, 9);
            Assert.Equal(-1, arc.endPoint.x, 9);
            var box = new Ge3dBox();
            arc.boundingBox(box, null);
            Assert.Equal(-1, box.p0.y, 6);
            Assert.Equal(0, box.p1.y, 6);
            // split at the plane x = 0 gives two quarter arcs
            Ge3dPoint o = Q(0, 0, 0), xv = Q(0, 1, 0), yv = Q(0, 0, 1);
            List<GeCurve> parts = arc.divisionBy(Ge3dPlane.FromVector(ref o, ref xv, ref yv));
            Assert.Equal(2, parts.Count);
            Assert.Equal(Math.PI / 2, Math.Abs(((Ge3dCircle)parts[0]).increase), 9);
            Assert.Equal(0, ((Ge3dCurve)parts[0]).endPoint.x, 9);
            Assert.Equal(-1, ((Ge3dCurve)parts[0]).endPoint.y, 9);
            // the upper half of a 2x1 ellipse splits at its top
            var el = new Ge3dEllipse(new Ge3dMatrix(), 2, 1, 0, Math.PI, false);
            parts = el.divisionBy(Ge3dPlane.FromVector(ref o, ref xv, ref yv));
            Assert.Equal(2, parts.Count);
            Assert.Equal(1, ((Ge3dCurve)parts[0]).endPoint.y, 9);
            Assert.Equal(-2, ((Ge3dCurve)parts[1]).endPoint.x, 9);
        }

        [Fact]
        public void NurbsSurfaceEditsDropTheOldWireframeAndTessellate()
        {
            var cp = new Ge3dPoint[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) cp[i, j] = Q(i, j, 0);
            var s = new Ge3dNurbsSurface(cp);
            Expand(s, 0.01);
            Ge3dPoint[] grips = s.getGripPoints();
            grips[4].z = 4;
            s.setGripPoints(grips, null);
            double top = 0;
            foreach (Ge3dPoint p in Expand(s, 0.01)) top = Math.Max(top, p.z);
            Assert.Equal(1, top, 2);
            // a non-rational surface tessellates as a loft of its iso-rows
            Ge3dSkinning sk = s.asSkinning(0.01);
            Assert.NotNull(sk);
            var buf = new GbGraphicsWork(10);
            sk.expand(buf, 0, 0.01);
            Assert.True(buf.uSize >= 3 && buf.vSize >= 3);
            // shaded through a face set: a flat 2x1 patch covers area 2
            var flat = new Ge3dNurbsSurface(new Ge3dPoint[2, 2] { { Q(0, 0, 0), Q(0, 1, 0) }, { Q(2, 0, 0), Q(2, 1, 0) } });
            Ge3dIndexedFaceSet set = flat.asIndexedFaceSet(new GbGraphicsWork(10), new GbProjection(), null, false, false);
            double area = 0;
            foreach (int[] f in set.indexPoints)
                for (int k = 1; k + 1 < f.Length; k++)
                {
                    Ge3dPoint u = set.points[f[k]] - set.points[f[0]], v = set.points[f[k + 1]] - set.points[f[0]];
                    area += Ge3dPoint.CrossProduct(ref u, ref v).length() / 2;
                }
            Assert.Equal(2, area, 9);
            List<GbObject> parts = new Gb3dNurbsSurface(s).explode();
            Assert.IsType<Gb3dSkinning>(Assert.Single(parts));
        }

        [Fact]
        public void SolidBooleansOnDisjointNestedAndTouchingBoxes()
        {
            int r = 0;
            Assert.Equal(16, Volume(Ge3dSetOperation.Union(Box(0, 0, 0, 2, 2, 2), Box(3, 0, 0, 5, 2, 2), ref r)), 6);
            List<Ge3dCurve> none = Ge3dSetOperation.Inter(Box(0, 0, 0, 2, 2, 2), Box(3, 0, 0, 5, 2, 2), ref r);
            Assert.True(none == null || none.Count == 0);
            // a box inside another leaves a void: 27 - 1
            Assert.Equal(26, Volume(Ge3dSetOperation.Diff(Box(0, 0, 0, 3, 3, 3), Box(1, 1, 1, 2, 2, 2), ref r)), 6);
            Assert.Equal(1, Volume(Ge3dSetOperation.Inter(Box(0, 0, 0, 3, 3, 3), Box(1, 1, 1, 2, 2, 2), ref r)), 6);
            // overlapping boxes with four coplanar sides
            Assert.Equal(12, Volume(Ge3dSetOperation.Union(Box(0, 0, 0, 2, 2, 2), Box(1, 0, 0, 3, 2, 2), ref r)), 6);
            Assert.Equal(4, Volume(Ge3dSetOperation.Diff(Box(0, 0, 0, 2, 2, 2), Box(1, 0, 0, 3, 2, 2), ref r)), 6);
            Assert.Equal(4, Volume(Ge3dSetOperation.Inter(Box(0, 0, 0, 2, 2, 2), Box(1, 0, 0, 3, 2, 2), ref r)), 6);
            // a corner notch cut right through: an L prism of 8 - 2
            List<Ge3dCurve> notched = Ge3dSetOperation.Diff(Box(0, 0, 0, 2, 2, 2), Box(1, 1, -1, 3, 3, 3), ref r);
            Assert.Equal(6, Volume(notched), 6);
            Assert.Equal(8, notched.Count);
            // two boxes sharing a face
            Assert.Equal(16, Volume(Ge3dSetOperation.Union(Box(0, 0, 0, 2, 2, 2), Box(2, 0, 0, 4, 2, 2), ref r)), 6);
            // boundary and void points
            Assert.Equal(0, Ge3dInside.Test(Q(1.5, 1.5, 1.5), Ge3dSetOperation.Diff(Box(0, 0, 0, 3, 3, 3), Box(1, 1, 1, 2, 2, 2), ref r)));
            Assert.Equal(1, Ge3dInside.Test(Q(0.5, 1.5, 1.5), Ge3dSetOperation.Diff(Box(0, 0, 0, 3, 3, 3), Box(1, 1, 1, 2, 2, 2), ref r)));
        }

        [Fact]
        public void PolygonDividerWithHoleAndMissingPlane()
        {
            var sq = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(4, 0, 0), Q(4, 4, 0), Q(0, 4, 0) }, true);
            sq.addHole(new Ge3dPolyline(new[] { Q(1, 1, 0), Q(1, 3, 0), Q(3, 3, 0), Q(3, 1, 0) }, true)); // holes run against the outline
            Ge3dPoint o = Q(2, 0, 0), xv = Q(0, 1, 0), yv = Q(0, 0, 1);
            List<Ge3dPolyline> parts = new Ge3dPolygonDivider(sq, Ge3dPlane.FromVector(ref o, ref xv, ref yv)).doDivide2Result();
            Assert.Equal(2, parts.Count);
            Assert.Equal(6, Math.Abs(parts[0].Area()), 9);
            Assert.Equal(6, Math.Abs(parts[1].Area()), 9);
            Assert.False(parts[0].hasHole());
            // one side only
            List<Ge3dPolyline> left = new Ge3dPolygonDivider(sq, Ge3dPlane.FromVector(ref o, ref xv, ref yv)).doDivide1Result();
            Assert.Single(left);
            Assert.Equal(6, Math.Abs(left[0].Area()), 9);
            // a diagonal through two corners: two triangles of 8
            var sq2 = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(4, 0, 0), Q(4, 4, 0), Q(0, 4, 0) }, true);
            Ge3dPoint dv = Q(1, 1, 0);
            List<Ge3dPolyline> tri = new Ge3dPolygonDivider(sq2, Ge3dPlane.FromVector(ref Ge3dPoint.Zero, ref dv, ref yv)).doDivide2Result();
            Assert.Equal(2, tri.Count);
            Assert.Equal(3, tri[0].pointCount);
            Assert.Equal(8, Math.Abs(tri[0].Area()), 9);
            Assert.Equal(8, Math.Abs(tri[1].Area()), 9);
            // a U cut across both arms: the two arm tips on one side, the base on the other
            var U = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(3, 0, 0), Q(3, 3, 0), Q(2, 3, 0), Q(2, 1, 0), Q(1, 1, 0), Q(1, 3, 0), Q(0, 3, 0) }, true);
            Ge3dPoint y2 = Q(0, 2, 0), ux = Q(1, 0, 0);
            List<Ge3dPolyline> up = new Ge3dPolygonDivider(U, Ge3dPlane.FromVector(ref y2, ref yv, ref ux)).doDivide1Result();
            List<Ge3dPolyline> all = new Ge3dPolygonDivider(U, Ge3dPlane.FromVector(ref y2, ref yv, ref ux)).doDivide2Result();
            Assert.Equal(3, all.Count);
            double total = 0;
            foreach (Ge3dPolyline p in all) total += Math.Abs(p.Area());
            Assert.Equal(7, total, 9);
            Assert.Equal(2, up.Count); // side 0 is +y: the two 1x1 tips
            Assert.Equal(1, Math.Abs(up[0].Area()), 9);
            Assert.Equal(1, Math.Abs(up[1].Area()), 9);
            // a plane beside the outline cuts nothing: the whole outline is on side 0
            Ge3dPoint far = Q(-5, 0, 0);
            List<Ge3dPolyline> whole = new Ge3dPolygonDivider(sq, Ge3dPlane.FromVector(ref far, ref xv, ref yv)).doDivide2Result();
            Assert.Single(whole);
            Assert.Equal(12, Math.Abs(whole[0].Area()), 9);
            // and on the other side the whole outline is on side 1
            Ge3dPoint beyond = Q(5, 0, 0);
            Assert.Single(new Ge3dPolygonDivider(sq, Ge3dPlane.FromVector(ref beyond, ref xv, ref yv)).doDivide2Result());
        }

        [Fact]
        public void MeshEdgesHealingUvsAndSources()
        {
            Ge3dMesh mesh = Ge3dMesh.FromCurves(Box(0, 0, 0, 2, 2, 2), false);
            // a diagonal across the top splits it in two
            mesh.addEdge(Q(0, 0, 2), Q(2, 2, 2));
            Assert.Equal(7, mesh.faces.Count);
            Assert.Equal(13, mesh.edges.Count);
            Assert.Equal(8, Volume(mesh.explode()), 9);
            // deleting it joins the halves again
            mesh.edges.Find(e => e.getLength() > 2.8).remove();
            mesh.GC();
            Assert.Equal(6, mesh.faces.Count);
            Assert.Equal(12, mesh.edges.Count);
            Assert.Equal(8, Volume(mesh.explode()), 9);
            // texture coordinates: 1000 world units a tile
            mesh.setupTextureCoords(new GbTexture());
            foreach (Ge3dMeshFace f in mesh.faces)
            {
                var b = new Ge2dBox();
                f.uvs.boundingBox(b);
                Assert.Equal(0.002, b.width(), 9);
                Assert.Equal(0.002, b.p1.y - b.p0.y, 9);
            }
            // healing drops a vertex that only splits the straight edge between front and top
            List<Ge3dCurve> faces = Box(0, 0, 0, 2, 2, 2);
            faces[1] = new Ge3dPolyline(new[] { Q(0, 0, 2), Q(1, 0, 2), Q(2, 0, 2), Q(2, 2, 2), Q(0, 2, 2) }, true);
            faces[2] = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(2, 0, 0), Q(2, 0, 2), Q(1, 0, 2), Q(0, 0, 2) }, true);
            Ge3dMesh split = Ge3dMesh.FromCurves(faces, false);
            Assert.Equal(9, split.vertices.Count);
            split.setupTextureCoords(new GbTexture());
            Assert.True(split.healing());
            split.GC();
            Assert.Equal(8, split.vertices.Count);
            Assert.Equal(12, split.edges.Count);
            Assert.Equal(4, split.faces[1].getPolyline3D().pointCount);
            // the joined faces keep their texture coordinates, one a corner
            Assert.Equal(4, split.faces[1].uvs.pointCount);
            var ub = new Ge2dBox();
            split.faces[1].uvs.boundingBox(ub);
            Assert.Equal(0.002, ub.width(), 9);
            Assert.Equal(8, Volume(split.explode()), 9);
            // a mesh from a solid entity (its triangles merged back into flat faces) and from a face set
            Ge3dMesh fromSolid = Ge3dMesh.FromGbObject(new Gb3dSolid(Ge3dSolid.FromCurves(Box(0, 0, 0, 1, 1, 1))), true);
            Assert.Equal(6, fromSolid.faces.Count);
            Assert.Equal(1, Volume(fromSolid.explode()), 9);
            var set = new Ge3dIndexedFaceSet(new[] { Q(0, 0, 0), Q(1, 0, 0), Q(0, 1, 0), Q(0, 0, 1) },
                new List<int[]> { new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 1, 2, 3 }, new[] { 0, 3, 2 } }, null, null);
            Ge3dMesh tet = Ge3dMesh.FromIndexedFaceSet(set, false);
            Assert.Equal(6, tet.edges.Count);
            Assert.Equal(1.0 / 6, Volume(tet.explode()), 9);
            // aligning a strip to its face at x 3..4 turns all the others, the far end at x 0..1 too
            Func<double, Ge3dCurve> cw = k => new Ge3dPolyline(new[] { Q(k, 0, 0), Q(k, 1, 0), Q(k + 1, 1, 0), Q(k + 1, 0, 0) }, true);
            Ge3dMesh strip = Ge3dMesh.FromCurves(new List<Ge3dCurve> { cw(0), cw(1), cw(2), cw(4), new Ge3dPolyline(new[] { Q(3, 0, 0), Q(4, 0, 0), Q(4, 1, 0), Q(3, 1, 0) }, true) }, false);
            strip.adjustAroundFaceClockwise(strip.faces[4]);
            Assert.All(strip.faces, f => Assert.Equal(1, f.getPolyline3D().Area(), 9));
            Assert.All(strip.faces, f => Assert.Equal(1, f.getVector().z, 9));
        }

        [Fact]
        public void SweepBodiesCapsTurnsAndTriangleSets()
        {
            var sq = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 0), Q(1, 1, 0), Q(0, 1, 0) }, true);
            // two vectors in a row: a bent prism of 8 sides and 2 caps, volume = base * height
            List<Ge3dCurve> bent = new Ge3dExtrude(sq, new[] { Q(0, 0, 1), Q(1, 0, 1) }).explode();
            Assert.Equal(10, bent.Count);
            Assert.Equal(2, Volume(bent), 9);
            // caps and sides face outward whichever way the section runs
            var cw = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(0, 1, 0), Q(1, 1, 0), Q(1, 0, 0) }, true);
            Assert.Equal(1, Volume(new Ge3dExtrude(cw, Q(0, 0, 1)).explode()), 9);
            Ge3dMesh block = Ge3dMesh.FromSweep(new Ge3dExtrude(cw, Q(0, 0, 1)), false);
            Assert.Equal(12, block.edges.Count);
            Assert.Equal(1, Volume(block.explode()), 9);
            // the entity explodes into one face object each
            Assert.Equal(6, new Gb3dExtrude(new Ge3dExtrude(sq, Q(0, 0, 2))).explode().Count);
            // a ring section turned in 8 steps: octagonal ring 4*sin(45deg)*(2^2-1^2)*1, no caps on a full turn
            var ring = new Ge3dPolyline(new[] { Q(1, 0, 0), Q(2, 0, 0), Q(2, 0, 1), Q(1, 0, 1) }, true);
            var rv = new Ge3dRevolve(ring, new Ge3dLine(0, 0, 0, 0, 0, 1), 2 * Math.PI);
            rv.circleDiv = 8;
            List<Ge3dCurve> full = rv.explode();
            Assert.Equal(32, full.Count);
            Assert.Equal(12 * Math.Sqrt(0.5), Math.Abs(Volume(full)), 9);
            // half a turn takes 4 steps and gets end caps
            rv.angle = Math.PI;
            List<Ge3dCurve> half = rv.explode();
            Assert.Equal(18, half.Count);
            Assert.Equal(6 * Math.Sqrt(0.5), Volume(half), 9);
            // a triangle whose second corner is on the axis x=-1, a quarter turn in 2 steps: a quarter of an
            // octagonal cone r=2, h=1 (16 sin45/3 / 4), both ways round
            var cone = new Ge3dRevolve(new Ge3dPolyline(new[] { Q(1, 0, 0), Q(-1, 0, 0), Q(-1, 0, 1) }, true), new Ge3dLine(-1, 0, 0, 0, 0, 1), Math.PI / 2);
            cone.circleDiv = 8;
            Assert.Equal(4 * Math.Sqrt(0.5) / 3, Volume(cone.explode()), 9);
            cone.curve = new Ge3dPolyline(new[] { Q(1, 0, 0), Q(-1, 0, 1), Q(-1, 0, 0) }, true);
            Assert.Equal(4 * Math.Sqrt(0.5) / 3, Volume(cone.explode()), 9);
            // a filled outline with a hole triangulates to its area, and its frame is the outline's plane
            var outer = new Ge3dPolyline(new[] { Q(0, 0, 3), Q(4, 0, 3), Q(4, 4, 3), Q(0, 4, 3) }, true);
            outer.addHole(new Ge3dPolyline(new[] { Q(1, 1, 3), Q(1, 3, 3), Q(3, 3, 3), Q(3, 1, 3) }, true));
            Ge3dTriangles tris = outer.asTriangles(null, new GbGraphicsWork(10));
            double area = 0;
            for (int k = 1; k + 2 < tris.points.Length; k += 3)
            {
                Ge3dPoint u = tris.points[k + 1] - tris.points[k], v = tris.points[k + 2] - tris.points[k];
                area += Ge3dPoint.CrossProduct(ref u, ref v).z / 2;
            }
            Assert.Equal(12, area, 9);
            Ge3dMatrix frame = tris.localToWorldMatrix();
            Assert.Equal(1, Math.Abs(frame.w.z), 9);
            Assert.Equal(3, frame.t.z, 9);
            // the volume of a closed triangle set does not depend on where it stands
            Ellano3dSetOfTriangles set = Tetra();
            Ge3dPoint shift = Q(3, -2, 5);
            set.transformBy(Ge3dMatrix.Translate(ref shift));
            Assert.Equal(1.0 / 6, set.volume(), 9);
        }

        [Fact]
        public void PolylineCurveVerticesAndHolesExpand()
        {
            // a quadratic Bezier vertex: y = x(2-x); then a cubic (two Bezier vertices) from (2,0) to (5,0)
            var pl = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 2, 0), Q(2, 0, 0), Q(3, 3, 0), Q(4, 3, 0), Q(5, 0, 0) },
                new[] { VertexType.Normal, VertexType.Bezier, VertexType.Normal, VertexType.Bezier, VertexType.Bezier, VertexType.Normal }, false);
            Ge3dPoint[] pts = Expand(pl, 0.001);
            Assert.True(pts.Length > 10);
            foreach (Ge3dPoint p in pts)
            {
                if (p.x <= 2) Assert.Equal(p.x * (2 - p.x), p.y, 9);
                else { double t = (p.x - 2) / 3; Assert.Equal(9 * t * (1 - t), p.y, 9); } // cubic with x linear in t
            }
            Assert.Equal(5, pts[pts.Length - 1].x, 9);
            // the cubic's top at t=1/2 is 9/4
            double top = 0;
            foreach (Ge3dPoint p in pts) if (p.x > 2) top = Math.Max(top, p.y);
            Assert.Equal(2.25, top, 3);
            // a closed outline closes on its first point, then its hole follows as its own ring
            var sq = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(4, 0, 0), Q(4, 4, 0), Q(0, 4, 0) }, true);
            sq.addHole(new Ge3dPolyline(new[] { Q(1, 1, 0), Q(1, 3, 0), Q(3, 3, 0), Q(3, 1, 0) }, true));
            var w = new GbGraphicsWork(2);
            sq.expand(w, 0, 0.01);
            Assert.Equal(10, w.count);
            Assert.Equal(VertexType.Close, w.flags[4]);
            Assert.Equal(0, w.vertices[4].x, 9);
            Assert.Equal(1, w.vertices[5].x, 9);
            Assert.Equal(VertexType.Close, w.flags[9]);
            Assert.Equal(1, w.vertices[9].y, 9);
            // a NURBS curve cut into segments at a tolerance stays within it
            var nc = new Ge3dNurbsCurve(new[] { Q(0, 0, 0), Q(1, 2, 0), Q(2, 0, 0) }, new double[] { 0, 0, 0, 1, 1, 1 }, false);
            Ge3dPoint[] seg = nc.asLineSegments(0.01);
            Assert.Equal(2, seg[seg.Length - 1].x, 9);
            for (int i = 1; i < seg.Length; i++)
            {
                // on a parabola the point farthest from a chord lies above the chord's middle x
                double xm = (seg[i - 1].x + seg[i].x) / 2;
                Ge3dPoint onCurve = Q(xm, xm * (2 - xm), 0);
                Assert.True(new Ge3dLine(ref seg[i - 1], ref seg[i]).lineSegmentDistance(ref onCurve) <= 0.01);
            }
        }

        [Fact]
        public void NurbsSurfacesFromSweepsAndKnotInsertion()
        {
            // a straight profile turned about z: a rational cylinder of radius 1, height 1
            var cyl = Ge3dNurbsSurface.Revolve(new Ge3dLine(1, 0, 0, 0, 0, 1), new Ge3dLine(0, 0, 0, 0, 0, 1)); // start, direction
            Assert.True(cyl.isRational());
            Ge3dPoint[] wire = Expand(cyl, 0.001);
            foreach (Ge3dPoint p in wire)
            {
                Assert.Equal(1, Math.Sqrt(p.x * p.x + p.y * p.y), 6);
                Assert.InRange(p.z, -1e-9, 1 + 1e-9);
            }
            int before = cyl.getGripPoints().Length;
            Ge3dPoint onSide = Q(Math.Cos(0.3), Math.Sin(0.3), 0.5);
            Assert.True(cyl.insertKnot(onSide));
            Assert.True(cyl.getGripPoints().Length > before);
            foreach (Ge3dPoint p in Expand(cyl, 0.001)) Assert.Equal(1, Math.Sqrt(p.x * p.x + p.y * p.y), 6);
            // a knot cannot go into a polynomial surface
            var cp = new Ge3dPoint[2, 2] { { Q(0, 0, 0), Q(0, 1, 0) }, { Q(1, 0, 0), Q(1, 1, 0) } };
            var flat = new Ge3dNurbsSurface(cp);
            Expand(flat, 0.01);
            Assert.False(flat.insertKnot(Q(0.5, 0.5, 0)));
            // a segment moved along a path, and a loft between two segments: both flat ruled patches
            Ge3dNurbsSurface ex = Ge3dNurbsSurface.Extrude(new Ge3dLine(0, 0, 0, 2, 0, 0), new Ge3dLine(0, 0, 0, 0, 0, 3));
            var box = new Ge3dBox();
            ex.boundingBox(box, null);
            Assert.Equal(2, box.width(), 9);
            Assert.Equal(3, box.p1.z - box.p0.z, 9);
            Ge3dNurbsSurface loft = Ge3dNurbsSurface.Skinning(new List<Ge3dCurve> { new Ge3dLine(0, 0, 0, 2, 0, 0), new Ge3dLine(0, 1, 1, 2, 0, 0) }, false);
            foreach (Ge3dPoint p in Expand(loft, 0.01)) Assert.Equal(p.y, p.z, 9);
            // a polynomial surface closed both ways (a torus-like grid) opens into a bounded surface
            var tp = new Ge3dPoint[4, 4];
            double[] cx = { 1, 0, -1, 0 }, cy = { 0, 1, 0, -1 }, k = { 0, 1, 2, 3, 4, 5, 6 };
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) tp[i, j] = Q((3 + 0.5 * cx[j]) * cx[i], (3 + 0.5 * cx[j]) * cy[i], 0.5 * cy[j]);
            var torus = new Ge3dNurbsSurface(tp, k, k);
            torus.uClosed = true;
            torus.vClosed = true;
            Assert.NotNull(torus.asTrimmedSurface(0.1));
        }

        [Fact]
        public void NurbsCurveReverseOpenAnd2dEdits()
        {
            var c = new Ge3dNurbsCurve(new[] { Q(0, 0, 0), Q(1, 2, 0), Q(3, 2, 0), Q(4, 0, 0) }, new double[] { 0, 0, 0, 0, 1, 1, 1, 1 }, false);
            Ge3dPoint a = c.coordinatesAt(0.25);
            c.reversed(false);
            Assert.Equal(4, c.startPoint.x, 9);
            Ge3dPoint b = c.coordinatesAt(0.75);
            Assert.Equal(a.x, b.x, 9);
            Assert.Equal(a.y, b.y, 9);
            Assert.Same(c, c.opened());
            // 2D: a knot into a clamped quadratic, and a cubic Bezier flattened through its 3D twin
            var c2 = new Ge2dNurbsCurve(new[] { new Ge2dPoint(0, 0), new Ge2dPoint(1, 2), new Ge2dPoint(2, 0) }, new double[] { 0, 0, 0, 1, 1, 1 }, false);
            Assert.True(c2.insertKnot(new Ge2dPoint(1, 1)));
            Assert.Equal(4, c2.controlPointSize());
            foreach (Ge3dPoint p in Expand(c2, 0.001)) Assert.Equal(p.x * (2 - p.x), p.y, 9);
            var bz2 = new Ge2dBezierCurve(new Ge2dPoint(0, 0), new Ge2dPoint(1, 3), new Ge2dPoint(2, 3), new Ge2dPoint(3, 0));
            foreach (Ge3dPoint p in Expand(bz2, 0.001)) { double t = p.x / 3; Assert.Equal(9 * t * (1 - t), p.y, 9); }
        }

        static string Pts(Ge3dPolyline pl)
        {
            string r = "";
            foreach (Ge3dPoint p in pl.points) r += "(" + p.x + "," + p.y + "," + p.z + ")";
            return r;
        }

        [Fact]
        public void Polyline3dMergeEndsAndExplodeKinds()
        {
            Func<Ge3dPolyline> a = () => new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 0) }, false);
            Ge3dPolyline m = a();
            Assert.True(m.merge(new Ge3dPolyline(new[] { Q(1, 0, 0), Q(1, 1, 0) }, false), 1e-6));
            Assert.Equal("(0,0,0)(1,0,0)(1,1,0)", Pts(m));
            m = a();
            Assert.True(m.merge(new Ge3dPolyline(new[] { Q(1, 1, 0), Q(1, 0, 0) }, false), 1e-6));
            Assert.Equal("(0,0,0)(1,0,0)(1,1,0)", Pts(m));
            m = a();
            Assert.True(m.merge(new Ge3dPolyline(new[] { Q(-1, 0, 0), Q(0, 0, 0) }, false), 1e-6));
            Assert.Equal("(-1,0,0)(0,0,0)(1,0,0)", Pts(m));
            m = a();
            Assert.True(m.merge(new Ge3dPolyline(new[] { Q(0, 0, 0), Q(0, 0, 2) }, false), 1e-6));
            Assert.Equal("(0,0,2)(0,0,0)(1,0,0)", Pts(m));
            Assert.False(a().merge(new Ge3dPolyline(new[] { Q(5, 0, 0), Q(6, 0, 0) }, false), 1e-6));
            // deleting and re-inserting vertices, and dropping a repeated one
            m = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 0), Q(1, 0, 0), Q(1, 1, 0) }, false);
            Assert.True(m.normalize());
            Assert.Equal("(0,0,0)(1,0,0)(1,1,0)", Pts(m));
            m.delPoint(1);
            Assert.Equal("(0,0,0)(1,1,0)", Pts(m));
            // a fillet vertex explodes into the arc through its three points, then the closing line
            var f = new Ge3dPolyline(new[] { Q(0, 0, 1), Q(1, 1, 1), Q(2, 0, 1) }, new[] { VertexType.Normal, VertexType.Fillet, VertexType.Normal }, true);
            List<Ge3dCurve> parts = f.explode();
            Assert.Equal(2, parts.Count);
            var arc = Assert.IsType<Ge3dCircle>(parts[0]);
            Assert.Equal(1, arc.radius, 9);
            Assert.Equal(Math.PI, Math.Abs(arc.increase), 9);
            Assert.Equal(2, ((Ge3dLine)parts[1]).length(), 9);
            // its area counts the arc: half the unit disc
            Assert.Equal(Math.PI / 2, Math.Abs(f.Area()), 6);
        }

        [Fact]
        public void InsideTestOnSlantedAndNotchedSolidsAndThroughHoles()
        {
            var tet = new List<Ge3dCurve>
            {
                new Ge3dPolyline(new[] { Q(0, 0, 0), Q(0, 1, 0), Q(1, 0, 0) }, true),
                new Ge3dPolyline(new[] { Q(0, 0, 0), Q(1, 0, 0), Q(0, 0, 1) }, true),
                new Ge3dPolyline(new[] { Q(0, 0, 0), Q(0, 0, 1), Q(0, 1, 0) }, true),
                new Ge3dPolyline(new[] { Q(1, 0, 0), Q(0, 1, 0), Q(0, 0, 1) }, true),
            };
            Assert.Equal(1.0 / 6, Volume(tet), 9);
            Assert.Equal(1, Ge3dInside.Test(Q(0.2, 0.2, 0.2), tet));
            Assert.Equal(0, Ge3dInside.Test(Q(0.5, 0.5, 0.1), tet));
            Assert.Equal(2, Ge3dInside.Test(Q(0.2, 0.2, 0), tet));
            // an L-shaped prism: the notch is outside
            var L = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(2, 0, 0), Q(2, 1, 0), Q(1, 1, 0), Q(1, 2, 0), Q(0, 2, 0) }, true);
            List<Ge3dCurve> prism = new Ge3dExtrude(L, Q(0, 0, 1)).explode();
            Assert.Equal(1, Ge3dInside.Test(Q(0.5, 1.5, 0.5), prism));
            Assert.Equal(0, Ge3dInside.Test(Q(1.5, 1.5, 0.5), prism));
            // a square hole drilled right through: the top face gets a hole, 27 - 3 remains
            int r = 0;
            List<Ge3dCurve> drilled = Ge3dSetOperation.Diff(Box(0, 0, 0, 3, 3, 3), Box(1, 1, -1, 2, 2, 4), ref r);
            Assert.Equal(24, Volume(drilled), 6);
            Assert.Contains(drilled, f => ((Ge3dPolyline)f).hasHole());
            Assert.Equal(0, Ge3dInside.Test(Q(1.5, 1.5, 1.5), drilled));
            Assert.Equal(1, Ge3dInside.Test(Q(0.5, 1.5, 1.5), drilled));
            // two crossing beams meet in a unit cube
            Assert.Equal(1, Volume(Ge3dSetOperation.Inter(Box(0, 1, 1, 3, 2, 2), Box(1, 0, 1, 2, 3, 2), ref r)), 6);
            Assert.Equal(5, Volume(Ge3dSetOperation.Union(Box(0, 1, 1, 3, 2, 2), Box(1, 0, 1, 2, 3, 2), ref r)), 6);
        }

        static Ge3dMeshFace FaceAt(Ge3dMesh mesh, Func<Ge3dPoint, bool> on)
        {
            return mesh.faces.Find(f => f.isFace() && Array.TrueForAll(f.getPolyline3D().points, p => on(p)));
        }

        [Fact]
        public void PushPullInwardAndIntoAFlatFinish()
        {
            Ge3dMesh box = Ge3dMesh.FromCurves(Box(0, 0, 0, 2, 2, 2), false);
            Assert.True(FaceAt(box, p => Math.Abs(p.z - 2) < 1e-9).pushPull(Q(0, 0, -1), false));
            Assert.Equal(4, Volume(box.explode()), 9);
            Assert.Equal(6, box.faces.Count);
            // pushing the notch side of an L prism out by 1 fills the notch: a 2x2x1 block
            var L = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(2, 0, 0), Q(2, 1, 0), Q(1, 1, 0), Q(1, 2, 0), Q(0, 2, 0) }, true);
            Ge3dMesh prism = Ge3dMesh.FromCurves(new Ge3dExtrude(L, Q(0, 0, 1)).explode(), false);
            Assert.Equal(3, Volume(prism.explode()), 9);
            Assert.True(FaceAt(prism, p => Math.Abs(p.x - 1) < 1e-9 && p.y >= 1 - 1e-9).pushPull(Q(1, 0, 0), false));
            Assert.Equal(4, Volume(prism.explode()), 9);
            // the notch's top and bottom joined the old ones into 2x2 faces
            Assert.Equal(4, Math.Abs(FaceAt(prism, p => Math.Abs(p.z - 1) < 1e-9).getPolyline3D().Area()), 9);
            Assert.Equal(4, Math.Abs(FaceAt(prism, p => Math.Abs(p.z) < 1e-9).getPolyline3D().Area()), 9);
            // moving the step at z=1 up by 5 stops at 1, where the end face's corner (1.5,2) overhangs it
            var s = new Ge3dPolyline(new[] { Q(0, 0, 0), Q(2, 0, 0), Q(2, 0, 1), Q(1, 0, 1), Q(0.8, 0, 2), Q(1.5, 0, 2), Q(1.5, 0, 3), Q(0, 0, 3) }, true);
            Ge3dMesh step = Ge3dMesh.FromCurves(new Ge3dExtrude(s, Q(0, 1, 0)).explode(), false);
            Ge3dPoint up = Q(0, 0, 5);
            Assert.True(FaceAt(step, p => Math.Abs(p.z - 1) < 1e-9).adjustMovingDistance(new GlRenderingContext(new GbView { model = new GbModel() }), ref up, 1));
            Assert.Equal(1, up.z, 9);
        }

        [Fact]
        public void MeshCutsObliquelyAndKeepsHoles()
        {
            // the plane x+y+z=3 halves the 2x2x2 box through its centre
            Ge3dMesh box = Ge3dMesh.FromCurves(Box(0, 0, 0, 2, 2, 2), false);
            Ge3dPoint o = Q(1, 1, 1), xv = Q(1, -1, 0), yv = Q(1, 1, -2);
            List<Ge3dMesh> halves = box.divisionBy(Ge3dPlane.FromVector(ref o, ref xv, ref yv));
            Assert.Equal(2, halves.Count);
            Assert.Equal(4, Volume(halves[0].explode()), 9);
            Assert.Equal(4, Volume(halves[1].explode()), 9);
            // a drilled block keeps its hole faces as a mesh
            int r = 0;
            Ge3dMesh drilled = Ge3dMesh.FromCurves(Ge3dSetOperation.Diff(Box(0, 0, 0, 3, 3, 3), Box(1, 1, -1, 2, 2, 4), ref r), false);
            Assert.Equal(24, Volume(drilled.explode()), 6);
            Assert.Equal(2, drilled.faces.FindAll(f => f.hasLoop()).Count);
        }

        [Fact]
        public void ClosedNurbsCurveRunsTheWholeLoop()
        {
            // closed uniform cubic on the diamond (3,0),(0,3),(-3,0),(0,-3): periodic on [0,4], at
            // knot j it is (P[j]+4P[j+1]+P[j+2])/6, halfway (P[j]+23P[j+1]+23P[j+2]+P[j+3])/48
            Ge3dPoint[] d = { Q(3, 0, 0), Q(0, 3, 0), Q(-3, 0, 0), Q(0, -3, 0) };
            var c = new Ge3dNurbsCurve(3, d, true);
            Ge3dPoint[] loop = Expand(c, 0.001);
            Ge3dPoint[] atKnot = { Q(0, 2, 0), Q(-2, 0, 0), Q(0, -2, 0), Q(2, 0, 0), Q(0, 2, 0) };
            for (int j = 0; j <= 4; j++)
            {
                Ge3dPoint p = c.coordinatesAt(j);
                Assert.True(p.distance(ref atKnot[j]) < 1e-9, "knot " + j);
                Assert.True(PathDistance(loop, p) < 1e-9, "drawn " + j);
            }
            Ge3dPoint h = c.coordinatesAt(0.5);
            Assert.Equal(-1.375, h.x, 9);
            Assert.Equal(1.375, h.y, 9);
            Assert.True(c.coordinatesAt(6).distance(ref atKnot[2]) < 1e-9, "wraps by the period");
            // opened: the same whole loop, clamped, starting and ending at C(0)
            Ge3dNurbsCurve o = c.opened();
            Assert.False(o.closed);
            Assert.Equal(7, o.controlPointSize());
            Assert.True(o.startPoint.distance(ref atKnot[0]) < 1e-9 && o.endPoint.distance(ref atKnot[0]) < 1e-9, "opened ends");
            Ge3dPoint[] op = Expand(o, 0.001);
            foreach (Ge3dPoint p in op) Assert.True(PathDistance(loop, p) < 1e-3, "opened on loop");
            for (int j = 1; j < 4; j++) Assert.True(PathDistance(op, atKnot[j]) < 1e-9, "opened reaches " + j);
            // a knot inserted halfway keeps the loop: one more control point, same points, same drawing
            Assert.True(c.insertKnot(h));
            Assert.True(c.closed);
            Assert.Equal(8, c.controlPointSize());
            for (int j = 0; j <= 4; j++) Assert.True(c.coordinatesAt(j).distance(ref atKnot[j]) < 1e-9, "after insert " + j);
            Assert.Equal(-1.375, c.coordinatesAt(0.5).x, 9);
            Ge3dPoint[] after = Expand(c, 0.001);
            foreach (Ge3dPoint p in after) Assert.True(PathDistance(loop, p) < 1e-3, "drawn after insert on loop");
            for (int j = 1; j < 4; j++) Assert.True(PathDistance(after, atKnot[j]) < 1e-9, "drawn after insert " + j);
        }
    }
}
