/*
 * Defines hatch patterns that turn the box from min to max into line segments for poly2D: a grid,
 * a brick layout that extends the grid and reuses its pitch, and a free layout that repeats a user
 * cell of segments. It also defines a linear gradation holding a second point and two colors, and
 * a 2D polyline curve. Each hatch class serializes its base fields first, then a version number 0,
 * then its own fields, and readObject reads them back in the same order. The grid, brick and free
 * expand_ methods align a start point with GetStartPosition and step by pitch or size toward max.
 * They then hand segments to expandLine or addPoints with the shared buffer.
 */
using System;
using Dramelia.StPL;
using System.Drawing;

namespace Dramelia
{
    public class GbHatchingTile : GbHatching
    {
        /// <summary>
        /// Spacing of the grid: x is used with the flag true and y with false in GetStartPosition
        /// and expandLine.
        /// </summary>
        protected Ge2dPoint m_pitch = new Ge2dPoint();

        /// <summary>
        /// copy goes through Clone, while clone returns a MemberwiseClone, which shares any
        /// referenced objects with the original.
        /// </summary>
        public new GbHatchingTile copy()
        {
            return (GbHatchingTile)Clone();
        }

        public new GbHatchingTile clone()
        {
            return (GbHatchingTile)MemberwiseClone();
        }

        public GbHatchingTile(Ge2dPoint pitch)
        {
            m_pitch = pitch;
        }
        public GbHatchingTile()
        {
            
        }

        public override Int32 type()
        {
            return 2;
        }

        public Ge2dPoint pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public override void writeObject(ObjectWriter writer)
        {
            // Order is base fields, then version 0, then the pitch; readObject mirrors this
            // exactly, so a change to one must be matched in the other.
            base.writeObject(writer);

            writer.write7BitEncodedInt(0);
            m_pitch.writeTo(writer.writer);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            // Reading the version keeps the stream aligned so that the pitch is read from the
            // right position.
            Int32 version = reader.read7BitEncodedInt();

            m_pitch.readFrom(reader.reader);
        }

        protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
        {
            // Both line families start from the same aligned corner and run up to max, so the x
            // and y lines meet on one grid.
            Ge2dPoint pos = min;

            pos.x = GetStartPosition(ref pos, m_pitch.x, true);
            pos.y = GetStartPosition(ref pos, m_pitch.y, false);

            // X方向
            expandLine(buffer, poly2D, ref pos, ref max, m_pitch.x, true);
            // Y方向
            expandLine(buffer, poly2D, ref pos, ref max, m_pitch.y, false);
        }
    }

    /// <summary>
    /// Draws full lines every pitch.y, plus one-row-tall joints every pitch.x, with every other row
    /// shifted by half of pitch.x.
    /// </summary>
    public class GbHatchingBrick : GbHatchingTile
    {
        public new GbHatchingBrick copy()
        {
            return (GbHatchingBrick)Clone();
        }

        public new GbHatchingBrick clone()
        {
            return (GbHatchingBrick)MemberwiseClone();
        }

        public GbHatchingBrick(Ge2dPoint pitch)
        {
            m_pitch = pitch;
        }
        public GbHatchingBrick()
        {

        }

        public override Int32 type()
        {
            return 3;
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);

            // Brick adds no fields, so after the tile data it writes only its own version number.
            writer.write7BitEncodedInt(0);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            Int32 version = reader.read7BitEncodedInt();
        }

        protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
        {
            Ge2dPoint pos = min;

            pos.y = GetStartPosition(ref pos, m_pitch.y, false);
            // X方向 非ブロック
            expandLine(buffer, poly2D, ref pos, ref max, m_pitch.y, false);

            // X方向 ブロック
            pos.x = GetStartPosition(ref pos, m_pitch.x, true);
            double startY = GetStartPosition(ref pos, m_pitch.y, false);
            pos.y = startY;

            // X開始位置の設定
            double startX1 = m_pitch.x * 0.5;
            double startX2 = 0.0;
            // The parity of startY / pitch.y decides which offset the first row gets. Example,
            // pitch (10,5): startY 10 gives ratio 2, so there is no swap and rows get offsets 0,
            // 5, 0…; startY 15 gives ratio 3, so the values swap and rows get 5, 0, 5…. The row at
            // y 15 has offset 5 either way. A non-integer ratio also counts as odd.
            if ((startY / m_pitch.y) % 2.0 != 0.0)
            {
                double t = startX1;
                startX1 = 0.0;
                startX2 = t;
            }

            // sy is the row's offset from pos.y. Rows continue while their y is at most max.y,
            // including a row that lies exactly on max.y.
            double sy = 0.0;
            for (int ix = 0; 0.0 + pos.y + sy <= max.y; ix++, sy += m_pitch.y)
            {
                double sx;
                // Odd rows take startX1 and even rows take startX2, so neighbouring rows alternate
                // between 0 and half a pitch.
                if (ix % 2.0 != 0.0)
                {
                    sx = startX1;
                }
                else
                {
                    sx = startX2;
                }

                Ge2dPoint p1 = new Ge2dPoint();
                Ge2dPoint p2 = new Ge2dPoint();
                double py = pos.y + sy;
                p1.y = py;
                // Each joint spans exactly one row height, from py to py + pitch.y, at a fixed x.
                p2.y = m_pitch.y + py;

                // sx restarts at the row's offset and grows by pitch.x each step; x only seeds px.
                for (double x = pos.x + sx, px = x; px <= max.x; sx += m_pitch.x, px = pos.x + sx)
                {
                    p1.x = px;
                    p2.x = px;

                    Ge2dLine seg = new Ge2dLine(ref p1, ref p2);
                    addPoints(buffer, poly2D, seg);
                }
            }
        }
    }

    /// <summary>
    /// Repeats one cell of size m_size across the box and draws the segments listed in m_points
    /// inside every cell.
    /// </summary>
    public class GbHatchingFree : GbHatching
    {
        protected Ge2dPoint m_size = new Ge2dPoint();
        /// <summary>
        /// End points taken in consecutive pairs, each pair one segment in coordinates local to the
        /// cell.
        /// </summary>
        protected Ge2dPoint[] m_points = null;

        public new GbHatchingFree copy()
        {
            return (GbHatchingFree)Clone();
        }

        /// <summary>
        /// The clone's m_points refers to the same array as the original's; postCopy is what gives
        /// an object an array of its own.
        /// </summary>
        public new GbHatchingFree clone()
        {
            return (GbHatchingFree)MemberwiseClone();
        }

        public GbHatchingFree(Ge2dPoint size, Ge2dPoint[] points)
        {
            m_size = size;
            m_points = points;
        }
        public GbHatchingFree()
        {

        }

        public override Int32 type()
        {
            return 4;
        }

        public Ge2dPoint size
        {
            get { return m_size; }
            set { m_size = value; }
        }
        public Ge2dPoint[] points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        /// <summary>
        /// Array.Clone makes a new array holding the same elements, so replacing an element in one
        /// object's array no longer affects the other.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();

            Ge2dPoint[] t = m_points;
            if (t != null)
            {
                m_points = (Ge2dPoint[])t.Clone();
            } 
            return this;
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);

            writer.write7BitEncodedInt(0);
            m_size.writeTo(writer.writer);
            {
                Int32 ix, le;
                Ge2dPoint[] t = m_points;
                if (t == null)
                {
                    le = 0;
                }
                else
                {
                    le = t.Length;
                }

                // A null list and an empty list both write a count of 0, and readObject turns a
                // count of 0 back into null.
                writer.write7BitEncodedInt(le);
                for (ix = 0; ix < le; ix++)
                {
                    m_points[ix].writeTo(writer.writer);
                }
            }
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            Int32 version = reader.read7BitEncodedInt();

            m_size.readFrom(reader.reader);
            {
                Int32 ix, le = reader.read7BitEncodedInt();
                if (le == 0)
                {
                    m_points = null;
                }
                else
                {
                    m_points = new Ge2dPoint[le];
                    for (ix = 0; ix < le; ix++)
                    {
                        m_points[ix].readFrom(reader.reader);
                    }
                }
            }
        }

        protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
        {
            Ge2dPoint pos = min;

            // Cells step by m_size until they reach max. The comparison excludes max, unlike the
            // brick rows, which include it.
            pos.x = GetStartPosition(ref pos, m_size.x, true);
            double startY = GetStartPosition(ref pos, m_size.y, false);
            pos.y = startY;

            double sy = 0.0;
            // m_points is null when no list was set or an empty list was loaded, and then there
            // is nothing to draw.
            if (m_points == null)
            {
                return;
            }
            int pts_le = m_points.Length;

            for (double py = pos.y + sy; py < max.y; sy += m_size.y, py = pos.y + sy)
            {
                double sx = 0.0;
                for (double x = pos.x + sx, px = x; px < max.x; sx += m_size.x, px = pos.x + sx)
                {
                    // Example: size (10,10) and points (0,0),(10,10) give, in the cell with origin
                    // (ox,oy), one diagonal from (ox,oy) to (ox+10,oy+10).
                    for (int ii = 0; ii < pts_le; ii += 2)
                    {
                        Ge2dPoint p1, p2;
                        Ge2dPoint[] pts = m_points;

                        p1 = pts[ii];
                        p2 = pts[ii + 1];

                        // The cell origin is added to both ends of the segment, moving it from
                        // cell-local coordinates to drawing coordinates.
                        double ox = pos.x + sx;
                        p1.x += ox;
                        double oy = pos.y + sy;
                        p1.y += oy;
                        p2.x += ox;
                        p2.y += oy;

                        Ge2dLine seg = new Ge2dLine(ref p1, ref p2);
                        addPoints(buffer, poly2D, seg);
                    }
                }
            }
        }
    }

    public partial class GbHatchingGradationLinear : GbHatchingGradation
    {
        /// <summary>
        /// Second end point of the gradation. Every transformBy and translateBy below applies the
        /// same change to it after the base data, so the two stay consistent.
        /// </summary>
        protected Ge3dPoint m_point2 = new Ge3dPoint();
        protected Color m_color1;
        protected Color m_color2;

        public new GbHatchingGradationLinear copy()
        {
            return (GbHatchingGradationLinear)Clone();
        }

        public new GbHatchingGradationLinear clone()
        {
            return (GbHatchingGradationLinear)MemberwiseClone();
        }

        public GbHatchingGradationLinear(Ge3dPoint point2, Color color1, Color color2)
        {
            m_point2 = point2;
            m_color1 = color1;
            m_color2 = color2;
        }
        public GbHatchingGradationLinear()
        {
            
        }

        public Ge3dPoint point2
        {
            get { return m_point2; }
            set { m_point2 = value; }
        }
        public Color color1
        {
            get { return m_color1; }
            set { m_color1 = value; }
        }
        public Color color2
        {
            get { return m_color2; }
            set { m_color2 = value; }
        }

        public override StObject postCopy()
        {
            base.postCopy();

            return this;
        }

        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);

            m_point2.transformBy(m);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);

            m_point2.transformBy(m);
        }
        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);

            m_point2.translateBy(ref v);
        }
        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);

            m_point2.translateBy(ref v);
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);

            writer.write7BitEncodedInt(0);
            m_point2.writeTo(writer.writer);
            // The colors are stored as 32-bit ARGB values and rebuilt with Color.FromArgb. A named
            // Color therefore comes back as an unnamed one with the same ARGB value.
            writer.write(m_color1.ToArgb());
            writer.write(m_color2.ToArgb());
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            Int32 version = reader.read7BitEncodedInt();

            m_point2.readFrom(reader.reader);
            m_color1 = Color.FromArgb(reader.readInt32());
            m_color2 = Color.FromArgb(reader.readInt32());
        }
        protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
        {
        }
    }

    /// <summary>
    /// Curve object that wraps a Ge2dPolyline and reports itself as a 2D polyline.
    /// </summary>
    public class Gb2dPolyline : GbCurve
    {
        public new Gb2dPolyline copy()
        {
            return (Gb2dPolyline)Clone();
        }

        public new Gb2dPolyline clone()
        {
            return (Gb2dPolyline)MemberwiseClone();
        }

        public Gb2dPolyline(Ge2dPolyline geom)
        {
            // blOut becomes true only after both assignments succeed. If either throws, as setting
            // geom.obj would for a null geom, the finally block disposes the base before the
            // exception propagates.
            bool blOut = false;
            try
            {
                m_geometry = geom;
                // This back-reference lets the geometry reach the object that owns it.
                geom.obj = this;
                blOut = true;
            }
            finally
            {
                if (!blOut)
                {
                    base.Dispose(true);
                }
            }
        }
        public Gb2dPolyline()
        {

        }

        public override Boolean isPolyline()
        {
            return true;
        }

        public override ObjectType objectType
        {
            get { return ObjectType.Polyline2D; }
        }

        public override Boolean parametric(GbParametricParam param)
        {
            // For the X, Y and Z types, a direction other than the polyline's own returns true at
            // once; a direction counts as its own when it equals the enum value minus one. A
            // matching direction, or any other type, falls through to base.parametric.
            switch (m_parametricType)
            {
                case ParametricType.X:
                    if (param.direction != (UInt16)ParametricType.X - 1)
                    {
                        return true;
                    }
                    break;
                case ParametricType.Y:
                    if (param.direction != (UInt16)ParametricType.Y - 1)
                    {
                        return true;
                    }
                    break;
                case ParametricType.Z:
                    if (param.direction != (UInt16)ParametricType.Z - 1)
                    {
                        return true;
                    }
                    break;
            }

            return base.parametric(param);
        }
    }
}
