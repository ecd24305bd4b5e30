using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.Ellano;
using Xunit;

namespace Dramelia.Tests
{
    public class KernelTests
    {
        public KernelTests() { EllanoSystem.Initialize(); }

        static Ge3dPoint Q(double x, double y, double z) { return new Ge3dPoint(x, y, z); }
        static Ge2dPoint P(double x, double y) { return new Ge2dPoint(x, y); }
        static Ge3dPolyline F(params Ge3dPoint[] p) { return new Ge3dPolyline(p, true); }

        // the six outward faces of an axis box
        static List<Ge3dCurve> Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            Ge3dPoint[] v = { Q(x0, y0, z0), Q(x1, y0, z0), Q(x1, y1, z0), Q(x0, y1, z0), Q(x0, y0, z1), Q(x1, y0, z1), Q(x1, y1, z1), Q(x0, y1, z1) };
            int[][] f = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            var list = new List<Ge3dCurve>();
            foreach (var ix in f) list.Add(F(v[ix[0]], v[ix[1]], v[ix[2]], v[ix[3]]));
            return list;
        }

        static Ge3dPlane Plane(Ge3dPoint o, Ge3dPoint xv, Ge3dPoint yv) { return Ge3dPlane.FromVector(ref o, ref xv, ref yv); }

        [Fact]
        public void GenericCurveIntersectProjectSplitAreaInside()
        {
            // ellipse 2 x 1 and the line y = 1/2 cross at (±√3, 1/2): ellipse angles π/6, 5π/6,
            // line parameters (5 ± √3)/10; hits come in the ellipse's parameter order
            var el = new Ge2dEllipse(new Ge2dMatrix(), 2, 1, 0, 2 * Math.PI, true);
            var line = new Ge2dPolyline(P(-5, 0.5), P(5, 0.5));
            double[] t1, t2;
            Ge2dPoint[] hits = el.intersectWith(line, out t1, out t2);
            Assert.Equal(2, hits.Length);
            Assert.Equal(Math.Sqrt(3), hits[0].x, 9);
            Assert.Equal(0.5, hits[0].y, 9);
            Assert.Equal(-Math.Sqrt(3), hits[1].x, 9);
            Assert.Equal(Math.PI / 6, t1[0], 9);
            Assert.Equal(5 * Math.PI / 6, t1[1], 9);
            Assert.Equal((5 + Math.Sqrt(3)) / 10, t2[0], 9);
            // the nearest point of the ellipse to (0,3) is its top (0,1)
            Ge2dPoint p = P(0, 3);
            Ge2dPoint[] feet = el.projectionEdge(ref p);
            Assert.Single(feet);
            Assert.Equal(0, feet[0].x, 6);
            Assert.Equal(1, feet[0].y, 6);
            // split at the crossings: the middle piece runs over the top from (√3,½) to (-√3,½)
            List<Ge2dCurve> parts = el.divisionBy(line);
            Assert.Equal(3, parts.Count);
            Assert.IsType<Ge2dEllipse>(parts[1]);
            Assert.Equal(Math.Sqrt(3), parts[1].startPoint.x, 9);
            Assert.Equal(-Math.Sqrt(3), parts[1].endPoint.x, 9);
            Assert.Equal(1, parts[1].middlePoint.y, 9);
            // area 2π; inside 1, outside 0, on the boundary 2
            Assert.Equal(2 * Math.PI, el.Area(), 6);
            Ge2dPoint a = P(0.5, 0.5), b = P(3, 0), c = P(2, 0);
            Assert.Equal(1, el.isInside(ref a));
            Assert.Equal(0, el.isInside(ref b));
            Assert.Equal(2, el.isInside(ref c));
            // 3D: a circle of radius 2 crosses the plane x = 1 at (1, ±√3, 0), angles π/3, 5π/3
            var circle = new Ge3dCircle(new Ge3dMatrix(), 2.0, true);
            double[] s1, s2;
            Ge3dPoint[] h3 = circle.intersectWith(Plane(Q(1, 0, 0), Q(0, 1, 0), Q(0, 0, 1)), out s1, out s2, false);
            Assert.Equal(2, h3.Length);
            Assert.Equal(1, h3[0].x, 9);
            Assert.Equal(Math.Sqrt(3), h3[0].y, 9);
            Assert.Equal(Math.PI / 3, s1[0], 9);
            Assert.Equal(5 * Math.PI / 3, s1[1], 9);
            // area of a closed curve in a tilted plane: the circle through (±1,0,0) and (0,1,1)
            // has its centre at (0,¼,¼) and r² = 9/8
            Assert.Equal(9 * Math.PI / 8, Ge3dCircle.Circle(Q(1, 0, 0), Q(0, 1, 1), Q(-1, 0, 0)).Area(), 6);
        }

        [Fact]
        public void GenericCurveRulesAndKernelFailures()
        {
            // an open half ellipse: ends, on, off; no inside and no area
            var half = new Ge2dEllipse(new Ge2dMatrix(), 2, 1, 0, Math.PI, false);
            Ge2dPoint st = P(2, 0), en = P(-2, 0), top = P(0, 1), o = P(0, 0), far = P(5, 0), bottom = P(0, -1);
            Assert.Equal(TestOnType.StartPoint, half.testOn(ref st));
            Assert.Equal(TestOnType.EndPoint, half.testOn(ref en));
            Assert.Equal(TestOnType.Inner, half.testOn(ref top));
            Assert.Equal(TestOnType.Outer, half.testOn(ref o));
            Assert.Equal(-1, half.isInside(ref o));
            Assert.Equal(0, half.Area());
            // side of a counter-clockwise ellipse: the centre is left, far points right
            var el = new Ge2dEllipse(new Ge2dMatrix(), 2, 1, 0, 2 * Math.PI, true);
            Assert.Equal(SideOfType.Left, el.sideOf(ref o));
            Assert.Equal(SideOfType.Right, el.sideOf(ref far));
            Assert.Equal(SideOfType.OnEntity, el.sideOf(ref bottom));
            // curves that do not meet: no split
            Assert.Null(el.divisionBy(new Ge2dPolyline(P(-5, 3), P(5, 3))));
            // a line through a circle crosses it twice, also where the circle starts (its seam at (1,0));
            // a polyline orders its hits by the other curve's parameter
            var line = new Ge2dPolyline(P(-2, 0), P(2, 0));
            double[] t1, t2;
            Ge2dPoint[] hits = line.intersectWith(new Ge2dCircle(P(0, 0), 1.0), out t1, out t2);
            Assert.Equal(2, hits.Length);
            Assert.Equal(1, hits[0].x, 9);
            Assert.Equal(0.75, t1[0], 9);
            Assert.Equal(Math.PI, t2[1], 9);
            Ge3dPoint[] h3 = new Ge3dPolyline(Q(-3, 0, 0), Q(3, 0, 0)).intersectWith((Ge3dCurve)new Ge3dCircle(new Ge3dMatrix(), 2.0, true), out t1, out t2, true);
            Assert.Equal(2, h3.Length);
            // a polyline with a hole meets the line y = 1/2 on the outer ring and on the hole, in line order
            var ring = new Ge2dPolyline(new[] { P(-3, -3), P(3, -3), P(3, 3), P(-3, 3) }, true);
            ring.addHole(new Ge2dPolyline(new[] { P(-1, -1), P(-1, 1), P(1, 1), P(1, -1) }, true));
            hits = ring.intersectWith(new Ge2dPolyline(P(-5, 0.5), P(5, 0.5)), out t1, out t2, true);
            Assert.Equal(new[] { -3.0, -1.0, 1.0, 3.0 }, Array.ConvertAll(hits, h => Math.Round(h.x, 9)));
            Assert.Equal(0.4, t2[1], 9);
            // an open 3D curve is split by a surface into edges: 4 and 2
            List<GeCurve> pieces = new Ge3dPolyline(Q(-3, 0, 0), Q(3, 0, 0)).divisionBy(Plane(Q(1, 0, 0), Q(0, 1, 0), Q(0, 0, 1)));
            Assert.Equal(2, pieces.Count);
            Assert.Equal(4, ((Ge3dCurve)pieces[0]).length(), 9);
            Assert.Equal(2, ((Ge3dCurve)pieces[1]).length(), 9);
            // what the kernel cannot do (surface with surface, splitting a closed face by a
            // surface) answers null, and the kernel tolerance is put back afterwards
            Ge3dPlane xy = new Ge3dPlane(), xz = Plane(Q(0, 0, 0), Q(1, 0, 0), Q(0, 0, 1));
            double tol = Tolerance2.Tol;
            Tolerance2.Tol = 1e-4;
            try
            {
                Assert.Null(xy.intersectWith(xz));
                Assert.Null(xy.divisionBy(xz));
            }
            finally { Tolerance2.Tol = tol; }
            Assert.Equal(EllanoSystem.DefaultTolerance, EllanoSystem.Tolerance);
            Assert.Null(new Ge3dCircle(new Ge3dMatrix(), 2.0, true).divisionBy(xz));
        }

        [Fact]
        public void SolidFromFacesVolumeBooleansAndSlice()
        {
            Assert.Equal(6, Ge3dSolid.FromCurves(Box(0, 0, 0, 1, 2, 3)).getVolume(), 9);
            Assert.Equal(6, Ge3dSolid.FromBrepsCurves(Box(0, 0, 0, 1, 2, 3)).getVolume(), 9);
            Ge3dSolid a = Ge3dSolid.MakeBox(Q(0, 0, 0), Q(2, 2, 2)), b = Ge3dSolid.MakeBox(Q(1, 1, 1), Q(3, 3, 3));
            Assert.Equal(8, a.getVolume(), 9);
            List<Ge3dSolid> u = a.setOpUnion(b), d = a.setOpDifference(b), i = a.setOpIntersection(b);
            Assert.Single(u);
            Assert.Equal(15, u[0].getVolume(), 6);
            Assert.Equal(7, d[0].getVolume(), 6);
            Assert.Equal(1, i[0].getVolume(), 6);
            // the plane z = 0.5 + 0.2y cuts the 2-cube into 2.8 below and 5.2 above
            List<Ge3dSolid> pieces = a.slice(Plane(Q(0, 0, 0.5), Q(1, 0, 0), Q(0, 1, 0.2)));
            Assert.Equal(2, pieces.Count);
            var vols = new List<double> { pieces[0].getVolume(), pieces[1].getVolume() };
            vols.Sort();
            Assert.Equal(2.8, vols[0], 6);
            Assert.Equal(5.2, vols[1], 6);
            // a FromCurves prism keeps each side as two triangles; the plane z = 1 + 0.1x crosses
            // their diagonals and cuts it into 5.2 and 6.8
            Ge3dPoint[] p = { Q(0, 0, 0), Q(4, 0, 0), Q(0, 3, 0), Q(0, 0, 2), Q(4, 0, 2), Q(0, 3, 2) };
            Ge3dSolid prism = Ge3dSolid.FromCurves(new List<Ge3dCurve> { F(p[0], p[2], p[1]), F(p[3], p[4], p[5]), F(p[0], p[1], p[4], p[3]), F(p[1], p[2], p[5], p[4]), F(p[2], p[0], p[3], p[5]) });
            pieces = prism.slice(Plane(Q(0, 0, 1), Q(1, 0, 0.1), Q(0, 1, 0)));
            Assert.Equal(2, pieces.Count);
            vols = new List<double> { pieces[0].getVolume(), pieces[1].getVolume() };
            vols.Sort();
            Assert.Equal(5.2, vols[0], 6);
            Assert.Equal(6.8, vols[1], 6);
        }

        [Fact]
        public void SolidBuildRulesAndBooleanEdgeCases()
        {
            // a shell that does not close is refused
            List<Ge3dCurve> open = Box(0, 0, 0, 1, 2, 3);
            open.RemoveAt(1);
            Assert.Null(Ge3dSolid.FromCurves(open));
            Assert.Null(Ge3dSolid.FromBrepsCurves(open));
            // tetrahedron, volume 1/6: a face wound the wrong way is turned round, and a vertex in
            // the middle of an edge (the bottom split at M on AB) splits the neighbouring face
            Ge3dPoint A = Q(0, 0, 0), B = Q(1, 0, 0), C = Q(0, 1, 0), D = Q(0, 0, 1), M = Q(0.5, 0, 0);
            Assert.Equal(1.0 / 6, Ge3dSolid.FromCurves(new List<Ge3dCurve> { F(A, B, C), F(A, B, D), F(A, D, C), F(B, C, D) }).getVolume(), 9);
            Ge3dSolid t = Ge3dSolid.FromCurves(new List<Ge3dCurve> { F(A, C, M), F(M, C, B), F(A, B, D), F(A, D, C), F(B, C, D) });
            Assert.Equal(1.0 / 6, t.getVolume(), 9);
            Assert.Equal(6, t.shells[0].faces.Count);
            // a 4x4x1 slab with a 2x2 hole through it: the hole rings become child faces
            List<Ge3dCurve> slab = Box(0, 0, 0, 4, 4, 1), hole = Box(1, 1, 0, 3, 3, 1);
            for (int k = 0; k < 2; k++)
            {
                hole[k].reversed();
                ((Ge3dPolyline)slab[k]).addHole((Ge3dPolyline)hole[k]);
            }
            for (int k = 2; k < 6; k++) { hole[k].reversed(); slab.Add(hole[k]); }
            Ge3dSolid s = Ge3dSolid.FromBrepsCurves(slab);
            Assert.Equal(12, s.getVolume(), 9);
            Assert.Equal(12, s.shells[0].faces.Count);
            Assert.Equal(10, s.explode().Count);
            // booleans with a box inside and a box apart
            Ge3dSolid a = Ge3dSolid.MakeBox(Q(0, 0, 0), Q(2, 2, 2));
            Ge3dSolid inner = Ge3dSolid.MakeBox(Q(0.5, 0.5, 0.5), Q(1.5, 1.5, 1.5)), apart = Ge3dSolid.MakeBox(Q(5, 5, 5), Q(6, 6, 6));
            Assert.Equal(7, a.setOpDifference(inner)[0].getVolume(), 6);
            Assert.Equal(1, a.setOpIntersection(inner)[0].getVolume(), 6);
            Assert.Equal(8, a.setOpUnion(inner)[0].getVolume(), 6);
            Assert.Equal(8, a.setOpDifference(apart)[0].getVolume(), 6);
            Assert.Equal(9, a.setOpUnion(apart)[0].getVolume(), 6);
            Assert.Null(a.setOpIntersection(apart));
            // two boxes side by side rejoin into one solid of 12
            Assert.Equal(12, a.rejoin(Ge3dSolid.MakeBox(Q(2, 0, 0), Q(3, 2, 2))).getVolume(), 6);
            // a plane past the solid leaves it whole; a curved surface the kernel cannot cut by: null
            List<Ge3dSolid> whole = a.slice(Plane(Q(0, 0, 10), Q(1, 0, 0), Q(0, 1, 0)));
            Assert.Single(whole);
            Assert.Equal(8, whole[0].getVolume(), 6);
            var cp = new Ge3dPoint[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) cp[i, j] = Q(4 * i - 4, 4 * j - 4, i == 1 && j == 1 ? 3 : 1);
            Assert.Null(a.slice(new Ge3dNurbsSurface(cp)));
        }

        [Fact]
        public void KernelStartsAndMapsGeometryToManagedClasses()
        {
            EllanoSystem.Tolerance = 1e-3;
            EllanoSystem.InitTolerance();
            Assert.Equal(1e-6, EllanoSystem.Tolerance);
            var circle = new Ellano2dCircle(new Ellano2dPoint(1, 2), new Ellano2dPoint(1, 0), 3.0);
            EllanoGeometry back = EllanoSystem.FromGhl(GhlType.GhlCircle2dType, circle.ghlGeometry());
            Assert.IsType<Ellano2dCircle>(back);
            Assert.NotSame(circle, back);
            var ge = (Ge2dCircle)GeCurve.FromEllano(back);
            Assert.Equal(3, ge.radius, 9);
            Assert.Equal(4, ge.coordinatesAt(0).x, 9);
            Assert.Equal(2, ge.coordinatesAt(0).y, 9);
        }

        [Fact]
        public void EachKernelKindMapsToItsManagedClass()
        {
            // starting twice keeps one converter per kind; a kind without one finds none
            EllanoSystem.Initialize();
            Assert.Null(EllanoSystem.FindFromGhl(GhlType.EllanoIdNone));
            var plane = new Ellano3dPlane(new Ellano3dPoint(1, 2, 3), new Ellano3dPoint(0, 0, 1), new Ellano3dPoint(1, 0, 0));
            var sphere = new Ellano3dSphericalSurface(new Ellano3dPoint(0, 0, 0), new Ellano3dPoint(0, 0, 1), new Ellano3dPoint(1, 0, 0), 2.0);
            var spline = Ellano3dBsplineCurve.Interpolate(new List<EllanoPoint> { new Ellano3dPoint(0, 0, 0), new Ellano3dPoint(1, 1, 0), new Ellano3dPoint(2, 0, 1) }, false);
            EllanoGeometry[] kinds = { plane, sphere, spline, new Ellano3dCircle(new Ellano3dPoint(0, 0, 1), new Ellano3dPoint(0, 0, 1), new Ellano3dPoint(1, 0, 0), 2) };
            foreach (EllanoGeometry g in kinds)
                Assert.IsType(g.GetType(), EllanoSystem.FromGhl(g.nameInGeometryType(), g.ghlGeometry()));
            Assert.Equal(3, ((Ellano3dPlane)EllanoSystem.FromGhl(GhlType.GhlPlaneType, plane.ghlGeometry())).position.location.z);
            // curves
            var nc = (Ge3dNurbsCurve)GeCurve.FromEllano(spline);
            Assert.Equal(2, nc.endPoint.x, 9);
            Assert.Equal(1, nc.endPoint.z, 9);
            var c3 = (Ge3dCircle)GeCurve.FromEllano(kinds[3]);
            Assert.Equal(2, c3.radius, 9);
            Assert.Equal(1, c3.startPoint.z, 9);
            var arc = (Ge2dCircle)GeCurve.FromEllano(Ellano2dTrimmedCurve.FromArc3p(new Ellano2dPoint(1, 0), new Ellano2dPoint(0, 1), new Ellano2dPoint(-1, 0)));
            Assert.Equal(Math.PI, arc.increase, 9);
            Assert.False(arc.closed);
            // a one-piece composite whose ends meet becomes a closed polyline without the repeated point
            var ring = new Ellano2dPolyline(new List<EllanoPoint> { new Ellano2dPoint(0, 0), new Ellano2dPoint(2, 0), new Ellano2dPoint(2, 2), new Ellano2dPoint(0, 2), new Ellano2dPoint(0, 0) }, false);
            var pl = (Ge2dPolyline)GeCurve.FromEllano(new Ellano2dCompositeCurve(new List<EllanoTrimmedCurve> { Ellano2dTrimmedCurve.StartIncrease(ring, 0, 4) }, false));
            Assert.True(pl.closed);
            Assert.Equal(4, pl.pointCount);
            Assert.Null(GeCurve.FromEllano(new Ellano3dPoint(1, 2, 3)));
            // surfaces: plane, bounded plane, and a sphere through its NURBS form
            Assert.IsType<Ge3dPlane>(Ge3dSurface.FromEllano(plane));
            var face = (Ge3dTrimmedSurface)Ge3dSurface.FromEllano(F(Q(0, 0, 0), Q(2, 0, 0), Q(2, 2, 0), Q(0, 2, 0)).asEllanoSurface());
            Assert.Equal(4, face.outerBoundary.Area(), 9);
            EllanoSurface ns = ((Ge3dNurbsSurface)Ge3dSurface.FromEllano(sphere)).asEllanoSurface();
            Ellano3dPoint q = ns.coordinatesAt(ns.uParameterSection.at(0.3), ns.vParameterSection.at(0.6));
            Assert.Equal(2, Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z), 4);
        }

        // Two touching polylines are joined even when the last one in the list stands apart.
        [Fact]
        public void JoinConnectedPolylinesKeepsEarlierChains()
        {
            Func<double, double, double, double, EllanoCurve> seg = (x0, y0, x1, y1) =>
                new Ge2dPolyline(new[] { new Ge2dPoint(x0, y0), new Ge2dPoint(x1, y1) }, false).asEllanoCurve();
            List<EllanoCurve> joined = Module1.JoinConnectedPolylines(new List<EllanoCurve> { seg(0, 0, 1, 0), seg(1, 0, 2, 0), seg(5, 5, 6, 5) });
            Assert.Equal(2, joined.Count);
            List<string> ends = joined.ConvertAll(c =>
            {
                Ge2dPolyline p = Ge2dPolyline.FromEllano(c);
                return Math.Min(p.startPoint.x, p.endPoint.x) + "-" + Math.Max(p.startPoint.x, p.endPoint.x);
            });
            ends.Sort();
            Assert.Equal("0-2 5-6", string.Join(" ", ends));
        }

        // A Fillet vertex expands to the arc through it, its two ends given once, by the
        // neighbouring vertices: the D-shape (0,0) (1,1) (2,0) is a half unit circle about (1,0)
        [Fact]
        public void FilletVertexExpandsToItsArc()
        {
            VertexType[] f = { VertexType.Normal, VertexType.Fillet, VertexType.Normal };
            var w2 = new GbGraphicsWork(10);
            var w3 = new GbGraphicsWork(10);
            new Ge2dPolyline(new[] { P(0, 0), P(1, 1), P(2, 0) }, f, true).expand(w2, 0, 0.01);
            new Ge3dPolyline(new[] { Q(0, 0, 1), Q(1, 1, 1), Q(2, 0, 1) }, f, true).expand(w3, 0, 0.01);
            foreach (GbGraphicsWork w in new[] { w2, w3 })
            {
                Assert.Equal(GbSystemVariable.GetInt32(8205) / 2 + 2, w.count);
                for (int i = 0; i + 1 < w.count; i++)
                {
                    Ge3dPoint c = Q(1, 0, w.vertices[i].z), next = w.vertices[i + 1];
                    Assert.Equal(1, w.vertices[i].distance(ref c), 9);
                    Assert.True(w.vertices[i].distance(ref next) > 0.01);
                }
            }
        }

        // The pieces of a split NURBS curve run on 0..1, as middlePoint (t = 0.5) reads them:
        // the parabola (0,0) (1,2) (2,0) meets y = 0.75 at t = 1/4 and 3/4
        [Fact]
        public void SplitNurbsPiecesRunOnZeroToOne()
        {
            var c = new Ge3dNurbsCurve(new[] { Q(0, 0, 0), Q(1, 2, 0), Q(2, 0, 0) }, new double[] { 0, 0, 0, 1, 1, 1 }, false);
            List<GeCurve> parts = c.divisionBy(new Ge3dPolyline(Q(-1, 0.75, 0), Q(3, 0.75, 0)));
            Assert.Equal(3, parts.Count);
            double[] mx = { 0.25, 1, 1.75 }, my = { 0.4375, 1, 0.4375 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(mx[i], ((Ge3dCurve)parts[i]).middlePoint.x, 9);
                Assert.Equal(my[i], ((Ge3dCurve)parts[i]).middlePoint.y, 9);
            }
        }
    }
}
