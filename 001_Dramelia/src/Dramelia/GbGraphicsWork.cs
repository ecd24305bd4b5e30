using System;
using System.Collections.Generic;
using System.Drawing;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Reusable vertex buffer that every expand fills. Vertices are kept in world (or local)
    /// coordinates with one flag each. A stroke runs through consecutive vertices; it ends after a
    /// vertex flagged Break or Close (Close also marks the ring as closed) and before a vertex
    /// flagged Move. A mesh is stored row by row: vertex (i, j) is vertices[i + uSize * j], each
    /// row ending a stroke.
    /// </summary>
    public class GbGraphicsWork : IDisposable
    {
        public Ge3dPoint[] vertices;
        public VertexType[] flags;
        public int count;
        public int uSize;
        public int vSize;

        [ThreadStatic]
        private static GbGraphicsWork s_current;

        public GbGraphicsWork(int capacity)
        {
            if (capacity < 1) capacity = 1;
            vertices = new Ge3dPoint[capacity];
            flags = new VertexType[capacity];
        }

        /// <summary>The shared work buffer of the calling thread, created on first use.</summary>
        public static GbGraphicsWork Current()
        {
            if (s_current == null) s_current = new GbGraphicsWork(1000);
            return s_current;
        }

        /// <summary>Empties the buffer; the storage is kept.</summary>
        public void initialize()
        {
            count = 0;
            uSize = 0;
            vSize = 0;
        }

        public void addPoint(ref Ge3dPoint point, VertexType flag)
        {
            if (count == vertices.Length)
            {
                int size = vertices.Length * 2;
                Array.Resize(ref vertices, size);
                Array.Resize(ref flags, size);
            }
            vertices[count] = point;
            flags[count] = flag;
            count++;
        }

        public void addPoint(ref Ge2dPoint point, VertexType flag)
        {
            Ge3dPoint p = new Ge3dPoint(point.x, point.y, 0.0);
            addPoint(ref p, flag);
        }

        /// <summary>
        /// True when the stroke ends after vertex i (pen up before the next vertex). Without
        /// enableBreak, Break flags do not split strokes.
        /// </summary>
        public bool isStrokeEnd(int i, bool enableBreak)
        {
            VertexType f = flags[i];
            return f == VertexType.Close || (enableBreak && f == VertexType.Break) || (i + 1 < count && flags[i + 1] == VertexType.Move);
        }

        public void transformBy(Ge3dMatrix m)
        {
            for (int i = 0; i < count; i++) m.applyToPoint(ref vertices[i]);
        }

        /// <summary>
        /// Moves the points by the joint matrix owner has in projection; no owner or no matrix
        /// leaves them where they are.
        /// </summary>
        public void transformByJointOf(GeEntity owner, GbProjection projection)
        {
            Ge3dMatrix m = owner == null ? null : owner.getJointMatrix(projection);
            if (m != null) transformBy(m);
        }

        public void boundingBox(Ge3dBox box)
        {
            for (int i = 0; i < count; i++) box.addPoint(ref vertices[i]);
        }

        /// <summary>
        /// Adds the vertices from startIndex on to box; with a projection other than 2D they are
        /// taken into view coordinates first.
        /// </summary>
        public void boundingBox(Ge3dBox box, GbProjection projection, int startIndex = 0)
        {
            bool toView = projection != null && projection.m_projectionType != ProjectionType.Parallel2D && projection.m_vcs != null;
            for (int i = startIndex; i < count; i++)
            {
                Ge3dPoint p = vertices[i];
                if (toView) projection.m_vcs.applyToPoint(ref p);
                box.addPoint(ref p);
            }
        }

        /// <summary>Adds the x and y of the vertices from startIndex on to a 2D box.</summary>
        public void boundingBox(Ge2dBox box, int startIndex)
        {
            for (int i = startIndex; i < count; i++) box.addPoint(ref vertices[i]);
        }

        /// <summary>The index-th stroke of the whole buffer as a closed polygon.</summary>
        public Ge3dPolyline as3dPolygon(int index)
        {
            return _as3dPolygon(index, 0, count);
        }

        /// <summary>
        /// The index-th stroke among vertices start..end-1 as a closed polyline (null if none). A
        /// last vertex that only repeats the first one (flagged Close) is left out.
        /// </summary>
        internal Ge3dPolyline _as3dPolygon(int index, int start, int end)
        {
            int s = start;
            for (int k = 0; k < index && s < end; k++)
            {
                while (s < end && !isStrokeEnd(s, true)) s++;
                s++;
            }
            if (s >= end) return null;
            int e = s;
            while (e < end - 1 && !isStrokeEnd(e, true)) e++;
            int n = e - s + 1;
            if (n > 1 && flags[e] == VertexType.Close && vertices[e].Equals(ref vertices[s], Tolerance2.Tol)) n--;
            Ge3dPoint[] pts = new Ge3dPoint[n];
            VertexType[] fls = new VertexType[n];
            for (int i = 0; i < n; i++)
            {
                pts[i] = vertices[s + i];
                VertexType f = flags[s + i];
                fls[i] = (f == VertexType.Close || f == VertexType.Break || f == VertexType.Move) ? VertexType.Normal : f;
            }
            return new Ge3dPolyline(pts, fls, true);
        }

        /// <summary>The mesh (uSize by vSize) as one closed quadrilateral per cell.</summary>
        public List<Ge3dCurve> asPolygonMesh()
        {
            List<Ge3dCurve> list = new List<Ge3dCurve>();
            for (int j = 0; j + 1 < vSize; j++)
            {
                for (int i = 0; i + 1 < uSize; i++)
                {
                    Ge3dPoint[] pts = new Ge3dPoint[] { vertices[i + uSize * j], vertices[i + 1 + uSize * j], vertices[i + 1 + uSize * (j + 1)], vertices[i + uSize * (j + 1)] };
                    Ge3dPolyline quad = new Ge3dPolyline(pts, true);
                    quad.normalizeEqualPoint();
                    if (quad.pointCount > 2) list.Add(quad);
                }
            }
            return list;
        }

        /// <summary>Unit normal of a planar point loop by Newell's method (zero if degenerate).</summary>
        public static Ge3dPoint NormalVectorOfPoints(Ge3dPoint[] points)
        {
            Ge3dPoint n = new Ge3dPoint(0.0, 0.0, 0.0);
            int c = points == null ? 0 : points.Length;
            for (int i = 0; i < c; i++)
            {
                Ge3dPoint a = points[i], b = points[(i + 1) % c];
                n.x += (a.y - b.y) * (a.z + b.z);
                n.y += (a.z - b.z) * (a.x + b.x);
                n.z += (a.x - b.x) * (a.y + b.y);
            }
            double len = Math.Sqrt(n.x * n.x + n.y * n.y + n.z * n.z);
            if (len > 0.0)
            {
                n.x /= len; n.y /= len; n.z /= len;
            }
            return n;
        }

        #region Screen mapping and object snap

        /// <summary>
        /// Maps a world point into view coordinates (as snap points are kept) and into screen
        /// pixels. Returns false when the point lies behind the eye of a perspective view.
        /// </summary>
        private static bool toScreen(GbProjection projection, Ge3dPoint world, out Ge3dPoint view, out Ge3dPoint screen)
        {
            view = world;
            if (projection.m_projectionType != ProjectionType.Parallel2D) projection.m_vcs.applyToPoint(ref view);
            screen = view;
            if (projection.isPerspective())
            {
                if (screen.z >= -projection.m_near) return false;
                projection.perspectiveTransform(ref screen);
            }
            projection.viewportTransform(ref screen);
            return true;
        }

        public bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            return oSnap(view, point, ref snapPoint, true);
        }

        /// <summary>
        /// Snaps the mouse point to the buffer's strokes within the snap box (system variable
        /// SnapBoxSize, pixels). End points (stroke ends and corners turning by more than 10°) win
        /// over mid points of the runs between them, which win over the nearest point on a segment;
        /// only the snap kinds set in ObjectSnap are tried. The snap point is left in view
        /// coordinates and view.oSnapCode/oSnapLine are set. With Intersection set but not Nearest,
        /// the nearest segment is only kept as view.oSnapLine (for the next curve to meet) and
        /// false is returned.
        /// </summary>
        public bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint, bool enableBreak)
        {
            GbProjection projection = view.projection;
            if (projection == null || count == 0) return false;
            int mode = GbSystemVariable.GetInt32((int)VReg.ObjectSnap);
            double box = snapBox();
            Ge3dPoint[] vpts = new Ge3dPoint[count];
            Ge3dPoint[] spts = new Ge3dPoint[count];
            bool[] ok = new bool[count];
            for (int i = 0; i < count; i++) ok[i] = toScreen(projection, vertices[i], out vpts[i], out spts[i]);
            double mx = point.X, my = point.Y;
            double best = box;
            OSnap code = OSnap.Null;
            Ge3dPoint result = snapPoint;
            Ge3dLine line = null;
            int s = 0;
            while (s < count)
            {
                int e = s;
                while (e < count - 1 && !isStrokeEnd(e, enableBreak)) e++;
                int runStart = s;
                for (int i = s; i <= e; i++)
                {
                    bool corner = i == s || i == e || isCorner(i);
                    if (!corner) continue;
                    if ((mode & (int)OSnap.EndPoint) != 0 && ok[i])
                    {
                        double d = dist(spts[i], mx, my);
                        if (d <= box && (code != OSnap.EndPoint || d < best))
                        {
                            best = d; code = OSnap.EndPoint; result = vpts[i]; line = null;
                        }
                    }
                    if (i > runStart && code != OSnap.EndPoint && (mode & (int)OSnap.MidPoint) != 0)
                    {
                        Ge3dPoint mid;
                        if (midOfRun(runStart, i, vpts, out mid))
                        {
                            Ge3dPoint sm = mid;
                            if (!projection.isPerspective() || sm.z < -projection.m_near)
                            {
                                if (projection.isPerspective()) projection.perspectiveTransform(ref sm);
                                projection.viewportTransform(ref sm);
                                double d = dist(sm, mx, my);
                                if (d <= box && (code != OSnap.MidPoint || d < best))
                                {
                                    best = d; code = OSnap.MidPoint; result = mid; line = null;
                                }
                            }
                        }
                    }
                    runStart = i;
                }
                if ((code == OSnap.Null || code == OSnap.Nearest) && (mode & (int)(OSnap.Nearest | OSnap.Intersection)) != 0)
                {
                    double nbest = best;
                    for (int i = s; i < e; i++)
                    {
                        if (!ok[i] || !ok[i + 1]) continue;
                        double t;
                        double d = segmentDistance(spts[i], spts[i + 1], mx, my, out t);
                        if (d <= nbest)
                        {
                            nbest = d;
                            Ge3dPoint a = vpts[i], b = vpts[i + 1];
                            result = new Ge3dPoint(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
                            line = new Ge3dLine(ref vpts[i], ref vpts[i + 1]);
                            best = d;
                            code = OSnap.Nearest;
                        }
                    }
                }
                s = e + 1;
            }
            if (code == OSnap.Null) return false;
            if (code == OSnap.Nearest && (mode & (int)OSnap.Nearest) == 0)
            {
                view.oSnapLine = line;
                return false;
            }
            snapPoint = result;
            view.oSnapCode = code;
            view.oSnapLine = line;
            return true;
        }

        /// <summary>
        /// Snaps a circle's or ellipse's curve (skinned) to its centre, then to those of its
        /// quadrant points that lie on it (all of them when periodic), each when its bit is set in
        /// ObjectSnap, moved by jointMatrix when there is one, within the snap box. The snap point
        /// is left in view coordinates and view.oSnapCode is set.
        /// </summary>
        public static bool oSnapCenterQuadrant(GbView view, Point point, ref Ge3dPoint snapPoint, Ge3dCurve curve, bool periodic, Ge3dPoint center, Ge3dPoint[] quadrants, Ge3dMatrix jointMatrix)
        {
            return oSnapPoints(view, point, ref snapPoint, new Ge3dPoint[] { center }, jointMatrix, OSnap.Center)
                || oSnapPoints(view, point, ref snapPoint, Array.FindAll(quadrants, q => periodic || curve.contains(ref q)), jointMatrix, OSnap.Quadrant);
        }

        /// <summary>
        /// Snaps to the nearest of the given world points, moved by jointMatrix when there is one,
        /// within the snap box, when code is set in ObjectSnap. The snap point is left in view
        /// coordinates and view.oSnapCode is set to code.
        /// </summary>
        private static bool oSnapPoints(GbView view, Point point, ref Ge3dPoint snapPoint, Ge3dPoint[] points, Ge3dMatrix jointMatrix, OSnap code)
        {
            GbProjection projection = view.projection;
            if (projection == null || (GbSystemVariable.GetInt32((int)VReg.ObjectSnap) & (int)code) == 0) return false;
            double best = snapBox();
            bool hit = false;
            foreach (Ge3dPoint w in points)
            {
                Ge3dPoint p = w, v, s;
                if (jointMatrix != null) jointMatrix.applyToPoint(ref p);
                if (!toScreen(projection, p, out v, out s)) continue;
                double d = dist(s, point.X, point.Y);
                if (d <= best) { best = d; snapPoint = v; hit = true; }
            }
            if (hit) view.oSnapCode = code;
            return hit;
        }

        /// <summary>
        /// Snaps to the mesh (uSize by vSize): a mesh vertex within the snap box gives EndPoint,
        /// else the nearest point on a column edge gives Nearest.
        /// </summary>
        public bool oSnapMesh(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbProjection projection = view.projection;
            if (projection == null || uSize < 1 || vSize < 1) return false;
            int mode = GbSystemVariable.GetInt32((int)VReg.ObjectSnap);
            double box = snapBox();
            int n = uSize * vSize;
            double best = box;
            OSnap code = OSnap.Null;
            Ge3dPoint result = snapPoint;
            Ge3dPoint[] vpts = new Ge3dPoint[n], spts = new Ge3dPoint[n];
            bool[] ok = new bool[n];
            for (int k = 0; k < n; k++)
            {
                ok[k] = toScreen(projection, vertices[k], out vpts[k], out spts[k]);
                if ((mode & (int)OSnap.EndPoint) == 0 || !ok[k]) continue;
                double d = dist(spts[k], point.X, point.Y);
                if (d <= best) { best = d; code = OSnap.EndPoint; result = vpts[k]; }
            }
            if (code == OSnap.Null && (mode & (int)OSnap.Nearest) != 0)
            {
                for (int i = 0; i < uSize; i++)
                {
                    for (int j = 0; j + 1 < vSize; j++)
                    {
                        int a = i + uSize * j, b = a + uSize;
                        if (!ok[a] || !ok[b]) continue;
                        double t;
                        double d = segmentDistance(spts[a], spts[b], point.X, point.Y, out t);
                        if (d <= best)
                        {
                            best = d; code = OSnap.Nearest;
                            result = new Ge3dPoint(vpts[a].x + (vpts[b].x - vpts[a].x) * t, vpts[a].y + (vpts[b].y - vpts[a].y) * t, vpts[a].z + (vpts[b].z - vpts[a].z) * t);
                        }
                    }
                }
            }
            if (code == OSnap.Null) return false;
            snapPoint = result;
            view.oSnapCode = code;
            return true;
        }

        /// <summary>A vertex where the stroke turns by more than 10 degrees.</summary>
        private bool isCorner(int i)
        {
            if (i == 0 || i >= count - 1) return true;
            Ge3dPoint a = vertices[i - 1], b = vertices[i], c = vertices[i + 1];
            double ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z;
            double vx = c.x - b.x, vy = c.y - b.y, vz = c.z - b.z;
            double lu = Math.Sqrt(ux * ux + uy * uy + uz * uz), lv = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            if (lu == 0.0 || lv == 0.0) return false;
            return (ux * vx + uy * vy + uz * vz) / (lu * lv) < 0.984807753012208;
        }

        /// <summary>The point halfway along the run from vertex s to vertex e.</summary>
        private static bool midOfRun(int s, int e, Ge3dPoint[] p, out Ge3dPoint mid)
        {
            mid = p[s];
            double total = 0.0;
            for (int i = s; i < e; i++) total += len(p[i], p[i + 1]);
            if (total <= 0.0) return false;
            double half = total * 0.5;
            for (int i = s; i < e; i++)
            {
                double l = len(p[i], p[i + 1]);
                if (half <= l && l > 0.0)
                {
                    double t = half / l;
                    mid = new Ge3dPoint(p[i].x + (p[i + 1].x - p[i].x) * t, p[i].y + (p[i + 1].y - p[i].y) * t, p[i].z + (p[i + 1].z - p[i].z) * t);
                    return true;
                }
                half -= l;
            }
            mid = p[e];
            return true;
        }

        private static double len(Ge3dPoint a, Ge3dPoint b)
        {
            double x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
            return Math.Sqrt(x * x + y * y + z * z);
        }

        // The snap box half-size in pixels (SnapBoxSize), 8 when it is not set.
        private static double snapBox()
        {
            double box = GbSystemVariable.GetInt32((int)VReg.SnapBoxSize);
            return box <= 0.0 ? 8.0 : box;
        }

        private static double dist(Ge3dPoint s, double x, double y)
        {
            double dx = s.x - x, dy = s.y - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static double segmentDistance(Ge3dPoint a, Ge3dPoint b, double x, double y, out double t)
        {
            double dx = b.x - a.x, dy = b.y - a.y;
            double l2 = dx * dx + dy * dy;
            t = l2 > 0.0 ? ((x - a.x) * dx + (y - a.y) * dy) / l2 : 0.0;
            if (t < 0.0) t = 0.0; else if (t > 1.0) t = 1.0;
            double px = a.x + dx * t - x, py = a.y + dy * t - y;
            return Math.Sqrt(px * px + py * py);
        }

        #endregion

        #region Drawing

        /// <summary>Draws every stroke segment by segment on a GDI context (or records picks).</summary>
        public void displayPolyline(GbGraphicsContext gc, GraphicsPen pen)
        {
            for (int i = 0; i + 1 < count; i++)
            {
                if (gc.interrupt) return;
                if (isStrokeEnd(i, true)) continue;
                gc.displayLine(pen, vertices[i], vertices[i + 1], true);
            }
        }

        /// <summary>
        /// Fills the rings of the buffer (a gradation hatching's outline) on the context: a linear
        /// gradation as 64 bands, each in its colour; another kind flat in light gray.
        /// </summary>
        public void displayGradation(GbGraphicsContext gc, GbHatching hatching)
        {
            GbHatchingGradationLinear linear = hatching as GbHatchingGradationLinear;
            List<Ge3dPolyline> rings = new List<Ge3dPolyline>();
            for (int k = 0; ; k++)
            {
                Ge3dPolyline r = _as3dPolygon(k, 0, count);
                if (r == null) break;
                if (r.pointCount > 2) rings.Add(r);
            }
            foreach (Ge3dPolyline ring in rings)
            {
                if (linear == null)
                {
                    fillRing(gc, ring.points, GbBrush.LightGray);
                    continue;
                }
                foreach (KeyValuePair<Ge3dPolyline, Color> band in linear.gradationBands(ring, 64))
                {
                    GbBrush brush = new GbBrush(BrushStyle.Solid, band.Value);
                    fillRing(gc, band.Key.points, brush);
                }
            }
        }

        private static void fillRing(GbGraphicsContext gc, Ge3dPoint[] ring, GbBrush brush)
        {
            List<Point> pts = new List<Point>(ring.Length);
            foreach (Ge3dPoint w in ring)
            {
                Ge3dPoint v, sp;
                if (toScreen(gc.projection, w, out v, out sp)) pts.Add(new Point((int)sp.x, (int)sp.y));
            }
            if (pts.Count > 2) gc.displayPolygon(null, brush, pts.ToArray());
        }

        /// <summary>
        /// Renders the strokes as GL line strips; without enableBreak the pen's line style is not
        /// applied (solid lines).
        /// </summary>
        public void renderPolyline(GlRenderingContext rc, GraphicsPen pen, bool enableBreak)
        {
            if (count < 2) return;
            if (enableBreak) GlLineStipple(pen); else Module1.glDisable(Constant.GL_LINE_STIPPLE);
            GlLineWidth(pen);
            Color c = pen.color.ToColor();
            StGl.Color4f(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
            StGl.Begin(Constant.GL_LINE_STRIP);
            for (int i = 0; i < count; i++)
            {
                StGl.Vertex3d(vertices[i].x, vertices[i].y, vertices[i].z);
                if (i + 1 < count && isStrokeEnd(i, true))
                {
                    StGl.End();
                    StGl.Begin(Constant.GL_LINE_STRIP);
                }
            }
            StGl.End();
            Module1.glLineWidth(1f);
            Module1.glDisable(Constant.GL_LINE_SMOOTH);
            Module1.glDisable(Constant.GL_LINE_STIPPLE);
        }

        /// <summary>Renders the mesh columns (the rows are strokes, drawn by renderPolyline).</summary>
        public void renderMeshEdge(GlRenderingContext rc, GraphicsPen pen)
        {
            if (uSize < 1 || vSize < 2) return;
            GlLineStipple(pen);
            GlLineWidth(pen);
            for (int i = 0; i < uSize; i++)
            {
                StGl.Begin(Constant.GL_LINE_STRIP);
                for (int j = 0; j < vSize; j++)
                {
                    Ge3dPoint p = vertices[i + uSize * j];
                    StGl.Vertex3d(p.x, p.y, p.z);
                }
                StGl.End();
            }
            Module1.glLineWidth(1f);
            Module1.glDisable(Constant.GL_LINE_SMOOTH);
            Module1.glDisable(Constant.GL_LINE_STIPPLE);
        }

        /// <summary>Appends every stroke segment to the scene graph's line buffer.</summary>
        public void writeLines()
        {
            for (int i = 0; i + 1 < count; i++)
            {
                if (isStrokeEnd(i, true)) continue;
                SGSceneGraph.AddLineBuffer(ref vertices[i], ref vertices[i + 1]);
            }
        }

        /// <summary>Appends the mesh column segments to the scene graph's line buffer.</summary>
        public void writeMeshLines()
        {
            for (int i = 0; i < uSize; i++)
            {
                for (int j = 0; j + 1 < vSize; j++)
                {
                    SGSceneGraph.AddLineBuffer(ref vertices[i + uSize * j], ref vertices[i + uSize * (j + 1)]);
                }
            }
        }

        /// <summary>Sets the GL line stipple from the pen's dash style (off for a solid pen).</summary>
        public static void GlLineStipple(GraphicsPen pen)
        {
            if (pen.dashStyle == PenStyle.Solid || (int)pen.dashStyle < 0)
            {
                Module1.glDisable(Constant.GL_LINE_STIPPLE);
                return;
            }
            float[] pattern = pen.dashPattern ?? GbGraphicsContext.DashPattern(pen.dashStyle);
            // 16 bits spread over the pattern's relative lengths, dashes on and gaps off.
            float total = 0f;
            foreach (float f in pattern) total += f;
            ushort bits = 0;
            int bit = 0;
            for (int k = 0; k < pattern.Length && total > 0f; k++)
            {
                int n = (int)Math.Round(pattern[k] * 16f / total);
                for (int b = 0; b < n && bit < 16; b++, bit++)
                    if (k % 2 == 0) bits |= (ushort)(1 << bit);
            }
            Module1.glEnable(Constant.GL_LINE_STIPPLE);
            Module1.glLineStipple(1, bits);
        }

        /// <summary>Sets the GL line width from the pen; wide lines are smoothed.</summary>
        public static void GlLineWidth(GraphicsPen pen)
        {
            int w = pen.width < 1 ? 1 : pen.width;
            Module1.glLineWidth(w);
            if (w > 1) Module1.glEnable(Constant.GL_LINE_SMOOTH);
        }

        #endregion

        public void Dispose()
        {
            vertices = new Ge3dPoint[1];
            flags = new VertexType[1];
            count = 0;
            GC.SuppressFinalize(this);
        }
    }
}
