using System;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Camera and viewport of a view. World points (WCS) go through m_vcs into view coordinates
    /// (VCS: the eye at the origin looking down −z, y up on screen); Parallel2D uses world
    /// coordinates as view coordinates. A perspective view then divides by depth onto the image
    /// plane at m_perspectiveDistance. The viewport transform maps the view plane to window pixels
    /// (m_scale pixels per unit, y downwards, m_center at the window centre m_halfView). Clipping
    /// works on the view plane rectangle m_centerClip ± m_halfClip and, outside 2D, on the near
    /// plane z = −m_near.
    /// </summary>
    public class GbProjection : StObject
    {
        public ProjectionType m_projectionType;
        public Ge3dPoint m_eyePoint;
        public Ge3dPoint m_sightPoint;
        public Ge3dPoint m_upVector;
        public Ge3dPoint m_pivot;
        public double m_near;
        public double m_scale;
        public double m_perspectiveDistance;
        public double m_perspectiveOffset;
        public double m_pixelAccuracy;
        /// <summary>Device pixels per millimetre (x, y).</summary>
        public Ge2dPoint m_pixels;
        /// <summary>Half the viewport size in pixels.</summary>
        public Ge2dPoint m_halfView;
        /// <summary>View plane point shown at the window centre.</summary>
        public Ge2dPoint m_center;
        public Ge2dPoint m_centerClip;
        public Ge2dPoint m_halfClip;
        public Ge3dMatrix m_vcs;
        public Ge3dMatrix m_vcsInv;

        public GbProjection()
        {
            m_projectionType = ProjectionType.Parallel2D;
            m_eyePoint = new Ge3dPoint(0.0, 0.0, 1.0);
            m_sightPoint = new Ge3dPoint(0.0, 0.0, 0.0);
            m_upVector = new Ge3dPoint(0.0, 1.0, 0.0);
            m_pivot = new Ge3dPoint(0.0, 0.0, 0.0);
            m_near = 1.0;
            m_scale = 1.0;
            m_pixels = new Ge2dPoint(96.0 / 25.4, 96.0 / 25.4);
            m_halfView = new Ge2dPoint(0.0, 0.0);
            setCamera();
        }

        /// <summary>A 2D view of the XY plane at one pixel per unit, centred on the origin.</summary>
        public static GbProjection NewParallel2D()
        {
            return new GbProjection();
        }

        public ProjectionType projectionType
        {
            get { return m_projectionType; }
            set { m_projectionType = value; setCamera(); }
        }

        /// <summary>Pixels per unit (on the image plane for a perspective view).</summary>
        public double scale
        {
            get { return m_scale; }
            set { if (value > 0.0) { m_scale = value; setCamera(); } }
        }

        public bool isParallel() { return m_projectionType == ProjectionType.Parallel2D || m_projectionType == ProjectionType.Parallel3D; }
        public bool isPerspective() { return m_projectionType == ProjectionType.Perspective || m_projectionType == ProjectionType.ShiftPerspective; }

        /// <summary>
        /// Rebuilds the view matrices from eye, sight and up, the pixel accuracy and the full
        /// viewport clip rectangle. Call after changing the camera fields.
        /// </summary>
        public void setCamera()
        {
            if (m_projectionType == ProjectionType.Parallel2D)
            {
                m_vcs = new Ge3dMatrix();
                m_vcsInv = new Ge3dMatrix();
                m_center = new Ge2dPoint(m_sightPoint.x, m_sightPoint.y);
            }
            else
            {
                double zx = m_eyePoint.x - m_sightPoint.x, zy = m_eyePoint.y - m_sightPoint.y, zz = m_eyePoint.z - m_sightPoint.z;
                double d = Math.Sqrt(zx * zx + zy * zy + zz * zz);
                if (d == 0.0) { zx = 0.0; zy = 0.0; zz = 1.0; d = 1.0; }
                zx /= d; zy /= d; zz /= d;
                Ge3dPoint z = new Ge3dPoint(zx, zy, zz);
                Ge3dPoint up = m_upVector;
                Ge3dPoint x = new Ge3dPoint(up.y * zz - up.z * zy, up.z * zx - up.x * zz, up.x * zy - up.y * zx);
                double lx = Math.Sqrt(x.x * x.x + x.y * x.y + x.z * x.z);
                if (lx < 1e-12)
                {
                    // Up along the view axis: any axis across it will do.
                    x = Math.Abs(zz) < 0.9 ? new Ge3dPoint(zy, -zx, 0.0) : new Ge3dPoint(0.0, zz, -zy);
                    lx = Math.Sqrt(x.x * x.x + x.y * x.y + x.z * x.z);
                }
                x = new Ge3dPoint(x.x / lx, x.y / lx, x.z / lx);
                Ge3dPoint y = new Ge3dPoint(zy * x.z - zz * x.y, zz * x.x - zx * x.z, zx * x.y - zy * x.x);
                Ge3dPoint eye = m_eyePoint;
                m_vcsInv = new Ge3dMatrix(ref x, ref y, ref z, ref eye);
                m_vcs = m_vcsInv.transposedCopy();
                m_center = new Ge2dPoint(0.0, 0.0);
                if (isPerspective() && m_perspectiveDistance <= 0.0) m_perspectiveDistance = d;
            }
            m_pixelAccuracy = 1.0 / m_scale;
            releaseClippingRect();
        }

        /// <summary>Sets the viewport size in pixels (the device resolution m_pixels is kept).</summary>
        public void _setViewport(IntPtr hDC, int width, int height)
        {
            m_halfView = new Ge2dPoint(width * 0.5, height * 0.5);
            setCamera();
        }

        /// <summary>View plane (VCS, after the perspective divide) to window pixels.</summary>
        public void viewportTransform(ref Ge3dPoint p)
        {
            p.x = m_halfView.x + (p.x - m_center.x) * m_scale;
            p.y = m_halfView.y - (p.y - m_center.y) * m_scale;
        }

        /// <summary>Window pixels to the view plane; z is left as it is.</summary>
        public void inverseViewportTransform(ref Ge3dPoint p)
        {
            p.x = (p.x - m_halfView.x) / m_scale + m_center.x;
            p.y = (m_halfView.y - p.y) / m_scale + m_center.y;
        }

        /// <summary>
        /// Divides a VCS point in front of the eye onto the image plane (z is kept for depth); a
        /// shift perspective moves it up by m_perspectiveOffset.
        /// </summary>
        public void perspectiveTransform(ref Ge3dPoint p)
        {
            if (!isPerspective() || p.z >= 0.0) return;
            double f = m_perspectiveDistance / -p.z;
            p.x *= f;
            p.y *= f;
            if (m_projectionType == ProjectionType.ShiftPerspective) p.y += m_perspectiveOffset;
        }

        /// <summary>Size of one pixel in model units at a world point.</summary>
        public double getPixelAccuracy(Ge3dPoint point)
        {
            if (!isPerspective()) return 1.0 / m_scale;
            m_vcs.applyToPoint(ref point);
            double depth = -point.z;
            if (depth < m_near) depth = m_near;
            return depth / (m_perspectiveDistance * m_scale);
        }

        /// <summary>Pixels per model unit at a world point.</summary>
        public double getNumPixelsInUnitPoint(Ge3dPoint point)
        {
            return 1.0 / getPixelAccuracy(point);
        }

        /// <summary>The clip rectangle from two window points.</summary>
        public void setClippingRect(System.Drawing.Point p1, System.Drawing.Point p2)
        {
            Ge3dPoint a = new Ge3dPoint(Math.Min(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0.0);
            Ge3dPoint b = new Ge3dPoint(Math.Max(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0.0);
            inverseViewportTransform(ref a);
            inverseViewportTransform(ref b);
            m_centerClip = new Ge2dPoint((a.x + b.x) * 0.5, (a.y + b.y) * 0.5);
            m_halfClip = new Ge2dPoint((b.x - a.x) * 0.5, (b.y - a.y) * 0.5);
        }

        /// <summary>The clip rectangle of the snap box (SnapBoxSize pixels) around a window point.</summary>
        public void setClippingRect(System.Drawing.Point point)
        {
            int r = GbSystemVariable.GetInt32((int)VReg.SnapBoxSize);
            if (r <= 0) r = 8;
            setClippingRect(new System.Drawing.Point(point.X - r, point.Y - r), new System.Drawing.Point(point.X + r, point.Y + r));
        }

        /// <summary>Back to the whole viewport.</summary>
        public void releaseClippingRect()
        {
            m_centerClip = m_center;
            double s = m_scale > 0.0 ? m_scale : 1.0;
            m_halfClip = new Ge2dPoint(m_halfView.x / s, m_halfView.y / s);
        }

        private bool insideClip(double x, double y)
        {
            return Math.Abs(x - m_centerClip.x) <= m_halfClip.x && Math.Abs(y - m_centerClip.y) <= m_halfClip.y;
        }

        /// <summary>
        /// Tests a VCS point against the near plane and the clip rectangle; a perspective point
        /// is divided onto the image plane in place.
        /// </summary>
        public bool clipPoint(ref Ge3dPoint p)
        {
            if (m_projectionType != ProjectionType.Parallel2D && p.z > -m_near) return false;
            perspectiveTransform(ref p);
            return insideClip(p.x, p.y);
        }

        /// <summary>
        /// Cuts the part of a VCS segment in front of the near plane (outside 2D); a perspective
        /// segment is then divided onto the image plane. 0: nothing left, 1: unchanged, 2: cut.
        /// </summary>
        public int nearClipping(ref Ge3dPoint p1, ref Ge3dPoint p2)
        {
            int result = 1;
            if (m_projectionType != ProjectionType.Parallel2D)
            {
                double z = -m_near;
                bool in1 = p1.z <= z, in2 = p2.z <= z;
                if (!in1 && !in2) return 0;
                if (!in1 || !in2)
                {
                    double t = (z - p1.z) / (p2.z - p1.z);
                    Ge3dPoint c = new Ge3dPoint(p1.x + (p2.x - p1.x) * t, p1.y + (p2.y - p1.y) * t, z);
                    if (in1) p2 = c; else p1 = c;
                    result = 2;
                }
                perspectiveTransform(ref p1);
                perspectiveTransform(ref p2);
            }
            return result;
        }

        /// <summary>
        /// Clips a VCS segment to the near plane and then (on the view plane) to the clip
        /// rectangle. 0: nothing left, 1: unchanged, 2: cut. The far side is not limited.
        /// </summary>
        public int clipping3D(ref Ge3dPoint p1, ref Ge3dPoint p2, bool farClip)
        {
            int result = nearClipping(ref p1, ref p2);
            if (result == 0) return 0;
            // Liang-Barsky against the rectangle.
            double x0 = p1.x, y0 = p1.y, dx = p2.x - p1.x, dy = p2.y - p1.y;
            double t0 = 0.0, t1 = 1.0;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x0 - (m_centerClip.x - m_halfClip.x), (m_centerClip.x + m_halfClip.x) - x0,
                           y0 - (m_centerClip.y - m_halfClip.y), (m_centerClip.y + m_halfClip.y) - y0 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0.0)
                {
                    if (q[i] < 0.0) return 0;
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0.0) { if (t > t1) return 0; if (t > t0) t0 = t; }
                else { if (t < t0) return 0; if (t < t1) t1 = t; }
            }
            if (t0 > 0.0 || t1 < 1.0)
            {
                double dz = p2.z - p1.z, z0 = p1.z;
                p2 = new Ge3dPoint(x0 + dx * t1, y0 + dy * t1, z0 + dz * t1);
                p1 = new Ge3dPoint(x0 + dx * t0, y0 + dy * t0, z0 + dz * t0);
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Window pixel extent of a VCS box. Corners behind the near plane are left out; false
        /// when the box is empty or wholly behind. With clip, the extent is cut to the window.
        /// </summary>
        public bool viewportMinMax(Ge3dBox box, ref Ge3dPoint min, ref Ge3dPoint max, bool clip)
        {
            if (box == null || box.isInfinity()) return false;
            Ge3dPoint o = box.origin(), c = box.corner();
            bool any = false;
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Ge3dPoint p = new Ge3dPoint((i & 1) == 0 ? o.x : c.x, (i & 2) == 0 ? o.y : c.y, (i & 4) == 0 ? o.z : c.z);
                if (m_projectionType != ProjectionType.Parallel2D && p.z > -m_near) continue;
                perspectiveTransform(ref p);
                viewportTransform(ref p);
                x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
                x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
                any = true;
            }
            if (!any) return false;
            if (clip)
            {
                x0 = Math.Max(x0, 0.0); y0 = Math.Max(y0, 0.0);
                x1 = Math.Min(x1, m_halfView.x * 2.0); y1 = Math.Min(y1, m_halfView.y * 2.0);
                if (x0 > x1 || y0 > y1) return false;
            }
            min = new Ge3dPoint(x0, y0, 0.0);
            max = new Ge3dPoint(x1, y1, 0.0);
            return true;
        }

        /// <summary>
        /// Zooms and pans so that a box in view coordinates fills the viewport less offset pixels
        /// on each side. A parallel view is centred and scaled; a perspective view keeps its field
        /// of view and moves the eye back along the view axis.
        /// </summary>
        public void _fit(Ge3dBox box, int offset)
        {
            if (box == null || box.isInfinity()) return;
            Ge3dPoint o = box.origin(), c = box.corner();
            double cx = (o.x + c.x) * 0.5, cy = (o.y + c.y) * 0.5, cz = (o.z + c.z) * 0.5;
            double hw = (c.x - o.x) * 0.5, hh = (c.y - o.y) * 0.5, hz = (c.z - o.z) * 0.5;
            double vw = m_halfView.x - offset, vh = m_halfView.y - offset;
            if (vw <= 0.0 || vh <= 0.0) return;
            if (m_projectionType == ProjectionType.Parallel2D)
            {
                Ge3dPoint move = new Ge3dPoint(cx - m_sightPoint.x, cy - m_sightPoint.y, 0.0);
                m_sightPoint = new Ge3dPoint(cx, cy, m_sightPoint.z);
                m_eyePoint = new Ge3dPoint(m_eyePoint.x + move.x, m_eyePoint.y + move.y, m_eyePoint.z);
            }
            else if (isParallel())
            {
                // The box centre moves onto the view axis; the sight point goes to its depth and
                // the eye backs off, if need be, until the whole box lies beyond the near plane.
                Ge3dPoint centre = new Ge3dPoint(cx, cy, cz);
                m_vcsInv.applyToPoint(ref centre);
                Ge3dPoint eyeOnAxis = new Ge3dPoint(cx, cy, Math.Max(0.0, c.z + m_near));
                m_vcsInv.applyToPoint(ref eyeOnAxis);
                m_sightPoint = centre;
                m_eyePoint = eyeOnAxis;
            }
            else
            {
                double tx = vw / (m_scale * m_perspectiveDistance), ty = vh / (m_scale * m_perspectiveDistance);
                double dist = Math.Max(Math.Max(hw / tx, hh / ty), m_near) + hz;
                Ge3dPoint centre = new Ge3dPoint(cx, cy, cz);
                m_vcsInv.applyToPoint(ref centre);
                Ge3dPoint back = m_vcsInv.w;
                m_sightPoint = centre;
                m_eyePoint = new Ge3dPoint(centre.x + back.x * dist, centre.y + back.y * dist, centre.z + back.z * dist);
                setCamera();
                return;
            }
            if (hw > 0.0 || hh > 0.0)
            {
                double s = Math.Min(hw > 0.0 ? vw / hw : double.MaxValue, hh > 0.0 ? vh / hh : double.MaxValue);
                if (s > 0.0 && !double.IsInfinity(s)) m_scale = s;
            }
            setCamera();
        }

        public override StObject postCopy()
        {
            if (m_vcs != null) m_vcs = (Ge3dMatrix)m_vcs.Clone();
            if (m_vcsInv != null) m_vcsInv = (Ge3dMatrix)m_vcsInv.Clone();
            return this;
        }

        private static void write(BinaryWriter w, Ge3dPoint p) { w.Write(p.x); w.Write(p.y); w.Write(p.z); }
        private static Ge3dPoint read(BinaryReader r) { double x = r.ReadDouble(), y = r.ReadDouble(); return new Ge3dPoint(x, y, r.ReadDouble()); }

        public override void writeTo(BinaryWriter writer)
        {
            Write7BitEncodedInt(writer, 1);
            writer.Write((byte)m_projectionType);
            write(writer, m_eyePoint); write(writer, m_sightPoint); write(writer, m_upVector); write(writer, m_pivot);
            writer.Write(m_near); writer.Write(m_scale); writer.Write(m_perspectiveDistance); writer.Write(m_perspectiveOffset);
            writer.Write(m_pixels.x); writer.Write(m_pixels.y); writer.Write(m_halfView.x); writer.Write(m_halfView.y);
        }

        public override void readFrom(BinaryReader reader)
        {
            Read7BitEncodedInt(reader);
            m_projectionType = (ProjectionType)reader.ReadByte();
            m_eyePoint = read(reader); m_sightPoint = read(reader); m_upVector = read(reader); m_pivot = read(reader);
            m_near = reader.ReadDouble(); m_scale = reader.ReadDouble(); m_perspectiveDistance = reader.ReadDouble(); m_perspectiveOffset = reader.ReadDouble();
            double px = reader.ReadDouble(), py = reader.ReadDouble(), hx = reader.ReadDouble(), hy = reader.ReadDouble();
            m_pixels = new Ge2dPoint(px, py);
            m_halfView = new Ge2dPoint(hx, hy);
            setCamera();
        }
    }
}
