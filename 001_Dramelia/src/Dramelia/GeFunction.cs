using System;
using System.Collections.Generic;

namespace Dramelia
{
    /// <summary>
    /// Static helpers shared by the polygon and polyhedron set operations, the inside tests and
    /// the mesh editor.
    /// </summary>
    public static class GeFunction
    {
        /// <summary>
        /// Puts the start (atEnd false) or the end (atEnd true) of an arc at angle a, keeping the
        /// other end and the turning sense. Angles are measured in the arc's own frame.
        /// </summary>
        internal static void SetArcEnd(ref double start, ref double increase, double a, bool atEnd)
        {
            double end = start + increase;
            if (atEnd) end = a; else start = a;
            double d = increase >= 0 ? GeAngle.Regulate(end - start) : -GeAngle.Regulate(start - end);
            if (Math.Abs(d) < 1e-9) d = increase >= 0 ? 2 * Math.PI : -2 * Math.PI;
            increase = d;
        }

        /// <summary>
        /// Parameter angle of p in the frame m (t origin, u and v axes), the axes scaled by rx and ry.
        /// </summary>
        internal static double LocalAngle(Ge3dMatrix m, Ge3dPoint p, double rx, double ry)
        {
            Ge3dPoint d = p - m.t;
            return Math.Atan2(d.dotProduct(ref m.v) / ry, d.dotProduct(ref m.u) / rx);
        }

        /// <summary>
        /// Adds the inner points of the arc as its expand gives them (ends excluded, flagged
        /// Normal). Without an arc (points in a line) p1 alone.
        /// </summary>
        internal static void AddArcInnerPoints(GbGraphicsWork buffer, GeCurve arc, Ge3dPoint p1)
        {
            if (arc == null)
            {
                buffer.addPoint(ref p1, VertexType.Normal);
                return;
            }
            int first = buffer.count;
            arc.expand(buffer, first, 0);
            for (int k = first + 1; k < buffer.count - 1; k++)
            {
                buffer.vertices[k - 1] = buffer.vertices[k];
                buffer.flags[k - 1] = VertexType.Normal;
            }
            buffer.count -= 2;
        }

        /// <summary>
        /// Edges of the closed polyline whose two ends lie on the plane (within Tolerance2.Tol):
        /// after a face is cut by the plane these are its section lines. Null when there is none.
        /// </summary>
        public static List<Ge3dLine> OnSurfaceLines(Ge3dPolyline poly, Ge3dPlane plane)
        {
            List<Ge3dLine> list = new List<Ge3dLine>();
            _onSurfaceLines(poly, plane, list);
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// Section lines of every polyline; a line met twice (an edge shared by two faces) is kept once.
        /// </summary>
        public static List<Ge3dLine> OnSurfaceLines(List<Ge3dPolyline> polys, Ge3dPlane plane)
        {
            List<Ge3dLine> list = new List<Ge3dLine>();
            foreach (Ge3dPolyline poly in polys) _onSurfaceLines(poly, plane, list);
            return list.Count > 0 ? list : null;
        }

        private static void _onSurfaceLines(Ge3dPolyline poly, Ge3dPlane plane, List<Ge3dLine> list)
        {
            Ge3dPoint[] pts = poly.points;
            if (pts == null) return;
            double tol = Tolerance2.Tol;
            int n = pts.Length, last = poly.closed ? n : n - 1;
            for (int i = 0; i < last; i++)
            {
                Ge3dPoint p0 = pts[i], p1 = pts[(i + 1) % n];
                if (Math.Abs(plane.distance(ref p0)) >= tol || Math.Abs(plane.distance(ref p1)) >= tol) continue;
                if (p0.distance(ref p1) < 1e-6) continue;
                bool dup = false;
                foreach (Ge3dLine l in list)
                {
                    Ge3dPoint s = l.startPoint, e = l.endPoint;
                    if ((s.Equals(ref p0, tol) && e.Equals(ref p1, tol)) || (s.Equals(ref p1, tol) && e.Equals(ref p0, tol))) { dup = true; break; }
                }
                if (!dup) list.Add(new Ge3dLine(ref p0, ref p1));
            }
        }

        /// <summary>
        /// Flattens the curves (already in a plane's local frame) to 2D pieces, drops zero-length
        /// lines and cuts lines that overlap on one line at each other's ends, so that shared
        /// stretches become equal edges. Null when nothing is left.
        /// </summary>
        public static List<Ge2dCurve> RegulateLines(List<Ge3dCurve> curves)
        {
            List<Ge2dCurve> list = new List<Ge2dCurve>();
            foreach (Ge3dCurve c in curves)
            {
                if (c == null) continue;
                Ge2dCurve c2 = c.as2dCurve();
                if (c2 == null) continue;
                foreach (Ge2dCurve piece in c2.isLine() ? new List<Ge2dCurve> { c2 } : c2.asBasicCurve(Tolerance2.Tol).explode())
                {
                    if (piece.isLine() && piece.length() < 1e-6) continue;
                    list.Add(piece);
                }
            }
            // Cut each line at the ends of the lines overlapping it; pieces are appended and
            // visited in turn.
            for (int i = 0; i < list.Count; i++)
            {
                Ge2dLine a = list[i] as Ge2dLine;
                if (a == null) continue;
                for (int j = 0; j < list.Count && a != null; j++)
                {
                    Ge2dLine b = list[j] as Ge2dLine;
                    if (i == j || b == null || a.testOverlap(b) != 5) continue;
                    List<Ge2dCurve> parts = _splitLine(a, b.startPoint, b.endPoint);
                    if (parts == null) continue;
                    list[i] = a = (Ge2dLine)parts[0];
                    for (int k = 1; k < parts.Count; k++) list.Add(parts[k]);
                }
            }
            // Equal lines are kept once.
            for (int i = 0; i < list.Count; i++)
            {
                Ge2dLine a = list[i] as Ge2dLine;
                if (a == null) continue;
                for (int j = list.Count - 1; j > i; j--)
                {
                    Ge2dLine b = list[j] as Ge2dLine;
                    if (b != null && _sameSegment(a.startPoint, a.endPoint, b.startPoint, b.endPoint)) list.RemoveAt(j);
                }
            }
            return list.Count > 0 ? list : null;
        }

        private static bool _sameSegment(Ge2dPoint a0, Ge2dPoint a1, Ge2dPoint b0, Ge2dPoint b1)
        {
            double tol = Tolerance2.Tol;
            return (a0.Equals(ref b0, tol) && a1.Equals(ref b1, tol)) || (a0.Equals(ref b1, tol) && a1.Equals(ref b0, tol));
        }

        // Cuts the line at those of the two points that lie strictly inside it; null when none does.
        private static List<Ge2dCurve> _splitLine(Ge2dLine line, Ge2dPoint p1, Ge2dPoint p2)
        {
            double tol = Tolerance2.Tol, len = line.length();
            List<double> ts = new List<double>(2);
            foreach (Ge2dPoint p in new Ge2dPoint[] { p1, p2 })
            {
                Ge2dPoint q = p;
                double t = line.parameterAt(ref q);
                if (line.distance(ref q) < tol && t * len > tol && (1 - t) * len > tol) ts.Add(t);
            }
            if (ts.Count == 0) return null;
            ts.Sort();
            List<Ge2dCurve> parts = new List<Ge2dCurve>(3);
            Ge2dPoint a = line.startPoint;
            foreach (double t in ts)
            {
                Ge2dPoint b = line.coordinatesAt(t);
                if (a.distance(ref b) > tol) parts.Add(new Ge2dLine(ref a, ref b));
                a = b;
            }
            Ge2dPoint e = line.endPoint;
            parts.Add(new Ge2dLine(ref a, ref e));
            return parts.Count > 1 ? parts : null;
        }

        /// <summary>
        /// Orders closed outlines into outlines with holes: an outline lying inside another becomes
        /// a hole of the smallest one around it, and an outline inside such a hole is again an
        /// outline of its own. Outer rings are made counterclockwise and holes clockwise; repeated
        /// outlines are kept once. The outlines' own holes are kept.
        /// </summary>
        public static List<Ge2dPolyline> NormalizePolyPolygon(List<Ge2dPolyline> polys)
        {
            if (polys == null) return null;
            List<Ge2dPolyline> items = new List<Ge2dPolyline>(polys.Count);
            List<double> areas = new List<double>(polys.Count);
            foreach (Ge2dPolyline p in polys)
            {
                if (p == null || p.points == null || p.pointCount < 2) continue;
                double a = Math.Abs(_outlineArea(p));
                bool dup = false;
                for (int i = 0; i < items.Count && !dup; i++)
                    dup = Math.Abs(areas[i] - a) < Tolerance2.Tol && _sameOutline(items[i], p);
                if (dup) continue;
                items.Add(p);
                areas.Add(a);
            }
            // Largest first, so every container comes before what it contains.
            int[] order = new int[items.Count];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (i, j) => areas[j].CompareTo(areas[i]));
            int[] parent = new int[items.Count];
            int[] depth = new int[items.Count];
            for (int k = 0; k < order.Length; k++)
            {
                int i = order[k];
                parent[i] = -1;
                // The smallest earlier outline that contains this one.
                for (int m = k - 1; m >= 0; m--)
                {
                    int j = order[m];
                    if (areas[j] > areas[i] + Tolerance2.Tol && IsInsideOrInscribedPoly(items[j], items[i]))
                    {
                        parent[i] = j;
                        break;
                    }
                }
                depth[i] = parent[i] < 0 ? 0 : depth[parent[i]] + 1;
            }
            List<Ge2dPolyline> result = new List<Ge2dPolyline>(items.Count);
            foreach (int i in order)
            {
                Ge2dPolyline p = items[i];
                bool hole = depth[i] % 2 == 1;
                if ((_outlineArea(p) < 0) != hole) ((Ge2dCurve)p).reversed(false);
                if (hole) items[parent[i]].addHole(p);
                else result.Add(p);
            }
            return result;
        }

        // Shoelace area of the outline alone (holes not counted), positive when counterclockwise.
        private static double _outlineArea(Ge2dPolyline p)
        {
            Ge2dPoint[] pts = p.points;
            double a = 0;
            for (int i = 0, n = pts.Length; i < n; i++)
            {
                Ge2dPoint q0 = pts[i], q1 = pts[(i + 1) % n];
                a += q0.x * q1.y - q1.x * q0.y;
            }
            return a * 0.5;
        }

        // Same vertices in either direction, starting anywhere.
        private static bool _sameOutline(Ge2dPolyline a, Ge2dPolyline b)
        {
            Ge2dPoint[] pa = a.points, pb = b.points;
            int n = pa.Length;
            if (pb.Length != n) return false;
            double tol = Tolerance2.Tol;
            for (int s = 0; s < n; s++)
            {
                if (!pa[0].Equals(ref pb[s], tol)) continue;
                bool fw = true, bw = true;
                for (int k = 1; k < n && (fw || bw); k++)
                {
                    fw = fw && pa[k].Equals(ref pb[(s + k) % n], tol);
                    bw = bw && pa[k].Equals(ref pb[(s - k + n) % n], tol);
                }
                if (fw || bw) return true;
            }
            return false;
        }

        /// <summary>
        /// True when inner lies inside outer or touches its outline from inside: no vertex of inner
        /// and no edge midpoint is outside, and not all of them are on the outline (unless inner is
        /// outer itself).
        /// </summary>
        public static bool IsInsideOrInscribedPoly(Ge2dPolyline outer, Ge2dPolyline inner)
        {
            Ge2dPoint[] pts = inner.points;
            if (pts == null || pts.Length == 0) return false;
            bool inside = false;
            for (int i = 0, n = pts.Length; i < n; i++)
            {
                Ge2dPoint mid = (pts[i] + pts[(i + 1) % n]) * 0.5;
                int r0 = Ge2dInside.Test(pts[i], outer), r1 = Ge2dInside.Test(mid, outer);
                if (r0 == 0 || r1 == 0 || r0 < 0 || r1 < 0) return false;
                inside |= r0 == 1 || r1 == 1;
            }
            return inside || _sameOutline(outer, inner);
        }

        /// <summary>
        /// Splits the curve at p when p lies on it away from its ends: two pieces, or null.
        /// </summary>
        public static List<Ge3dCurve> DivisionCurve(Ge3dCurve curve, ref Ge3dPoint p)
        {
            return _divisionCurve(curve, new Ge3dPoint[] { p });
        }

        /// <summary>
        /// Splits the curve at those of p1 and p2 that lie on it away from its ends, the pieces in
        /// the curve's direction; null when neither does.
        /// </summary>
        public static List<Ge3dCurve> DivisionCurve(Ge3dCurve curve, ref Ge3dPoint p1, ref Ge3dPoint p2)
        {
            return _divisionCurve(curve, new Ge3dPoint[] { p1, p2 });
        }

        private static List<Ge3dCurve> _divisionCurve(Ge3dCurve curve, Ge3dPoint[] cuts)
        {
            double tol = Tolerance2.Tol;
            Ge3dPoint sp = curve.startPoint, ep = curve.endPoint;
            List<KeyValuePair<double, Ge3dPoint>> list = new List<KeyValuePair<double, Ge3dPoint>>(cuts.Length);
            for (int i = 0; i < cuts.Length; i++)
            {
                Ge3dPoint p = cuts[i];
                if (p.distance(ref sp) < tol || p.distance(ref ep) < tol || !curve.contains(ref p)) continue;
                double t = curve.parameterAt(ref p);
                if (double.IsNaN(t) || (curve.isLine() && (t <= 0 || t >= 1)) || list.Exists(kv => kv.Value.Equals(ref p, tol))) continue;
                list.Add(new KeyValuePair<double, Ge3dPoint>(t, p));
            }
            if (list.Count == 0) return null;
            list.Sort((a, b) => a.Key.CompareTo(b.Key));
            List<Ge3dCurve> result = new List<Ge3dCurve>(list.Count + 1);
            if (curve.isLine())
            {
                Ge3dPoint a = sp;
                foreach (KeyValuePair<double, Ge3dPoint> kv in list)
                {
                    Ge3dPoint b = kv.Value;
                    result.Add(new Ge3dLine(ref a, ref b));
                    a = b;
                }
                result.Add(new Ge3dLine(ref a, ref ep));
                return result;
            }
            // Other curves are trimmed in the kernel between the cut parameters.
            Dramelia.Ellano.EllanoCurve ec = curve.asEllanoCurve();
            Dramelia.Ellano.EllanoParameterSection sec = ec.parameterSection();
            double start = sec.start;
            List<double> ts = new List<double>(list.Count + 1);
            foreach (KeyValuePair<double, Ge3dPoint> kv in list) ts.Add(kv.Key);
            ts.Add(sec.end);
            foreach (double t in ts)
            {
                GeCurve c = GeCurve.FromEllano(Dramelia.Ellano.Ellano3dTrimmedCurve.StartEnd(ec, start, t));
                if (c != null) result.Add((Ge3dCurve)c);
                start = t;
            }
            return result.Count > 1 ? result : null;
        }

        /// <summary>
        /// Tidies the faces left by a polyhedral set operation: repeated vertices are removed,
        /// faces with no area dropped, and the faces turned so that every edge shared by two faces
        /// is run in opposite directions and the enclosed volume is positive (normals outward).
        /// </summary>
        public static List<Ge3dCurve> Modify3DPolyhedron(List<Ge3dCurve> faces)
        {
            if (faces == null) return null;
            List<Ge3dPolyline> polys = new List<Ge3dPolyline>(faces.Count);
            List<Ge3dCurve> others = new List<Ge3dCurve>();
            foreach (Ge3dCurve c in faces)
            {
                Ge3dPolyline p = c as Ge3dPolyline;
                if (p == null) { if (c != null) others.Add(c); continue; }
                p.normalizeEqualPoint();
                if (p.pointCount < 3 || _normal(p.points).length() < Tolerance2.Tol * Tolerance2.Tol) continue;
                polys.Add(p);
            }
            // Orientation spreads from face to face across shared edges.
            int n = polys.Count;
            int[] state = new int[n];   // 0 unvisited, 1 fixed
            List<List<int>> groups = new List<List<int>>();
            for (int seed = 0; seed < n; seed++)
            {
                if (state[seed] != 0) continue;
                List<int> group = new List<int> { seed };
                state[seed] = 1;
                for (int g = 0; g < group.Count; g++)
                {
                    Ge3dPolyline f = polys[group[g]];
                    for (int k = 0; k < n; k++)
                    {
                        if (state[k] != 0) continue;
                        int rel = _edgeRelation(f, polys[k]);
                        if (rel == 0) continue;
                        if (rel > 0) ((Ge3dCurve)polys[k]).reversed(false);
                        state[k] = 1;
                        group.Add(k);
                    }
                }
                groups.Add(group);
            }
            // A group encloses a positive volume, except a cavity (a group inside an odd number
            // of other groups), which encloses a negative one.
            foreach (List<int> group in groups)
            {
                double vol = 0;
                foreach (int i in group)
                    foreach (Ge3dPolyline ring in _rings(polys[i]))
                    {
                        Ge3dPoint[] pts = ring.points;
                        Ge3dPoint nv = _normal(pts);
                        vol += nv.dotProduct(ref pts[0]);
                    }
                int depth = 0;
                foreach (List<int> other in groups)
                {
                    if (other == group) continue;
                    List<Ge3dCurve> shell = new List<Ge3dCurve>(other.Count);
                    foreach (int i in other) shell.Add(polys[i]);
                    if (Ge3dInside.Test(polys[group[0]].points[0], shell) == 1) depth++;
                }
                if ((vol < 0) != (depth % 2 == 1)) foreach (int i in group) ((Ge3dCurve)polys[i]).reversed(false);
            }
            List<Ge3dCurve> result = new List<Ge3dCurve>(n + others.Count);
            foreach (Ge3dPolyline p in polys) result.Add(p);
            result.AddRange(others);
            return result;
        }

        // Area vector (Newell) of a closed ring: its length is twice the area.
        private static Ge3dPoint _normal(Ge3dPoint[] pts)
        {
            Ge3dPoint nv = new Ge3dPoint(0, 0, 0);
            for (int i = 0, n = pts.Length; i < n; i++)
            {
                Ge3dPoint a = pts[i], b = pts[(i + 1) % n];
                nv.x += (a.y - b.y) * (a.z + b.z);
                nv.y += (a.z - b.z) * (a.x + b.x);
                nv.z += (a.x - b.x) * (a.y + b.y);
            }
            return nv;
        }

        // 1 when the faces run a common stretch of edge in the same direction, -1 when in
        // opposite directions, 0 when they share no edge. Hole rings count as edges too.
        private static int _edgeRelation(Ge3dPolyline a, Ge3dPolyline b)
        {
            foreach (Ge3dPolyline ra in _rings(a))
                foreach (Ge3dPolyline rb in _rings(b))
                {
                    int r = _edgeRelation(ra.points, rb.points);
                    if (r != 0) return r;
                }
            return 0;
        }

        private static List<Ge3dPolyline> _rings(Ge3dPolyline p)
        {
            List<Ge3dPolyline> r = new List<Ge3dPolyline> { p };
            if (p.hasHole()) r.AddRange(p.holes);
            return r;
        }

        private static int _edgeRelation(Ge3dPoint[] pa, Ge3dPoint[] pb)
        {
            double tol = Tolerance2.Tol;
            for (int i = 0; i < pa.Length; i++)
            {
                Ge3dPoint a0 = pa[i], a1 = pa[(i + 1) % pa.Length];
                Ge3dLine la = new Ge3dLine(ref a0, ref a1);
                double len = la.length();
                if (len < tol) continue;
                for (int j = 0; j < pb.Length; j++)
                {
                    Ge3dPoint b0 = pb[j], b1 = pb[(j + 1) % pb.Length];
                    if (la.distance(ref b0) >= tol || la.distance(ref b1) >= tol) continue;
                    double t0 = la.parameterAt(ref b0), t1 = la.parameterAt(ref b1);
                    if ((Math.Min(1.0, Math.Max(t0, t1)) - Math.Max(0.0, Math.Min(t0, t1))) * len <= tol) continue;
                    return t1 > t0 ? 1 : -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Triangulates a planar outline (rings[0]) with holes (the other rings) by ear clipping,
        /// each hole first joined to the outline by a bridge. Returns the corners, three per
        /// triangle, turning like the outline; null when the outline is degenerate.
        /// </summary>
        internal static Ge3dPoint[] Triangulate(List<Ge3dPolyline> rings)
        {
            Ge3dPoint nv = GbGraphicsWork.NormalVectorOfPoints(rings[0].points);
            if (nv.length() < 1e-9) return null;
            nv = nv.unitVector();
            Ge3dPoint ax = Math.Abs(nv.x) < 0.9 ? Ge3dPoint.UnitX : Ge3dPoint.UnitY;
            Ge3dPoint u = Ge3dPoint.CrossProduct(ref ax, ref nv).unitVector();
            Ge3dPoint v = Ge3dPoint.CrossProduct(ref nv, ref u);
            List<Ge3dPoint> p3 = new List<Ge3dPoint>();
            List<Ge2dPoint> p2 = new List<Ge2dPoint>();
            List<List<int>> loops = new List<List<int>>();
            for (int r = 0; r < rings.Count; r++)
            {
                List<int> loop = new List<int>();
                foreach (Ge3dPoint q in rings[r].points)
                {
                    loop.Add(p3.Count);
                    p3.Add(q);
                    p2.Add(new Ge2dPoint(q.dotProduct(ref u), q.dotProduct(ref v)));
                }
                // Outline counterclockwise, holes clockwise, in the (u, v) frame.
                if ((_loopArea(p2, loop) > 0) != (r == 0)) loop.Reverse();
                loops.Add(loop);
            }
            List<int> poly = loops[0];
            // Holes with the rightmost vertex first, each bridged from that vertex.
            List<List<int>> holes = loops.GetRange(1, loops.Count - 1);
            holes.Sort((a, b) => _maxX(p2, b).CompareTo(_maxX(p2, a)));
            foreach (List<int> hole in holes)
            {
                int hi = 0;
                for (int i = 1; i < hole.Count; i++) if (p2[hole[i]].x > p2[hole[hi]].x) hi = i;
                Ge2dPoint hp = p2[hole[hi]];
                int best = -1;
                double bestD = double.MaxValue;
                for (int i = 0; i < poly.Count; i++)
                {
                    Ge2dPoint op = p2[poly[i]];
                    double d = hp.distance(ref op);
                    if (d >= bestD || _crosses(p2, poly, hp, op) || _crosses(p2, hole, hp, op)) continue;
                    best = i;
                    bestD = d;
                }
                if (best < 0) continue;
                List<int> splice = new List<int>();
                for (int i = 0; i <= hole.Count; i++) splice.Add(hole[(hi + i) % hole.Count]);
                splice.Add(poly[best]);
                poly.InsertRange(best + 1, splice);
            }
            List<Ge3dPoint> tri = new List<Ge3dPoint>();
            List<int> rest = new List<int>(poly);
            int guard = rest.Count * rest.Count;
            while (rest.Count > 3 && guard-- > 0)
            {
                bool cut = false;
                for (int i = 0; i < rest.Count && !cut; i++)
                {
                    int a = rest[(i + rest.Count - 1) % rest.Count], b = rest[i], c = rest[(i + 1) % rest.Count];
                    if (_cross(p2[a], p2[b], p2[c]) <= 1e-12) continue;
                    bool empty = true;
                    foreach (int k in rest)
                    {
                        if (_same(p2[k], p2[a]) || _same(p2[k], p2[b]) || _same(p2[k], p2[c])) continue;   // the corners and their bridge copies
                        if (_cross(p2[a], p2[b], p2[k]) >= 0 && _cross(p2[b], p2[c], p2[k]) >= 0 && _cross(p2[c], p2[a], p2[k]) >= 0) { empty = false; break; }
                    }
                    if (!empty) continue;
                    tri.Add(p3[a]); tri.Add(p3[b]); tri.Add(p3[c]);
                    rest.RemoveAt(i);
                    cut = true;
                }
                if (!cut)
                {
                    // No ear (degenerate outline): drop a vertex lying in line with its neighbours, else the first.
                    int drop = 0;
                    for (int i = 0; i < rest.Count; i++)
                    {
                        if (Math.Abs(_cross(p2[rest[(i + rest.Count - 1) % rest.Count]], p2[rest[i]], p2[rest[(i + 1) % rest.Count]])) <= 1e-12) { drop = i; break; }
                    }
                    rest.RemoveAt(drop);
                }
            }
            if (rest.Count == 3 && _cross(p2[rest[0]], p2[rest[1]], p2[rest[2]]) > 1e-12)
            {
                tri.Add(p3[rest[0]]); tri.Add(p3[rest[1]]); tri.Add(p3[rest[2]]);
            }
            return tri.Count > 0 ? tri.ToArray() : null;
        }

        private static double _cross(Ge2dPoint a, Ge2dPoint b, Ge2dPoint c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        private static bool _same(Ge2dPoint a, Ge2dPoint b) { return a.x == b.x && a.y == b.y; }

        private static double _loopArea(List<Ge2dPoint> p, List<int> loop)
        {
            double s = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                Ge2dPoint a = p[loop[i]], b = p[loop[(i + 1) % loop.Count]];
                s += a.x * b.y - b.x * a.y;
            }
            return s * 0.5;
        }

        private static double _maxX(List<Ge2dPoint> p, List<int> loop)
        {
            double m = double.MinValue;
            foreach (int i in loop) m = Math.Max(m, p[i].x);
            return m;
        }

        // True when segment a-b properly crosses an edge of the loop (shared end points do not count).
        private static bool _crosses(List<Ge2dPoint> p, List<int> loop, Ge2dPoint a, Ge2dPoint b)
        {
            for (int i = 0; i < loop.Count; i++)
            {
                Ge2dPoint c = p[loop[i]], d = p[loop[(i + 1) % loop.Count]];
                double d1 = _cross(a, b, c), d2 = _cross(a, b, d), d3 = _cross(c, d, a), d4 = _cross(c, d, b);
                if (((d1 > 1e-12 && d2 < -1e-12) || (d1 < -1e-12 && d2 > 1e-12)) && ((d3 > 1e-12 && d4 < -1e-12) || (d3 < -1e-12 && d4 > 1e-12))) return true;
            }
            return false;
        }
    }
}
