using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Arrow head of a dimension or leader line. makingArrow builds the shape (arrow) at a tip,
    /// pointing away from the given second point, in the XY plane of the caller's frame.
    /// Sizes: triangles and the open arrow are size long with a 30° opening, dots have radius
    /// size/2 (size/4 for the small dot), the tick is a 45° stroke size long.
    /// </summary>
    public class GbDimArrow : GbEntity
    {
        protected DimArrowStyle m_style;
        protected Ge3dCurve m_arrow;

        private static readonly double HalfOpening = Math.Tan(Math.PI / 12.0);

        public GbDimArrow() { m_style = DimArrowStyle.Triangle; m_arrow = null; }
        public GbDimArrow(DimArrowStyle style) { m_style = style; m_arrow = null; }

        public GbDimArrow copy() { return (GbDimArrow)Clone(); }
        public new GbDimArrow clone() { return (GbDimArrow)MemberwiseClone(); }

        public override ObjectType objectType { get { return ObjectType.DimArrow; } }

        public override StObject postCopy()
        {
            base.postCopy();
            if (m_arrow != null) m_arrow = (Ge3dCurve)m_arrow.Clone();
            return this;
        }

        public DimArrowStyle style { get { return m_style; } set { m_style = value; } }

        /// <summary>The built shape, or null before makingArrow and for style None.</summary>
        public Ge3dCurve arrow { get { return m_arrow; } set { m_arrow = value; } }

        /// <summary>Filled styles (small dot, black dot, triangle) take the pen colour as fill.</summary>
        public bool isFilled() { return m_style == DimArrowStyle.DotSmall || m_style == DimArrowStyle.DotBlack || m_style == DimArrowStyle.Triangle; }

        /// <summary>
        /// How far the dimension line stops short of the tip: a triangle's length, an open
        /// dot's radius, 0 for the others (the line runs to the tip). mode 0 is a straight line,
        /// 1 an arc; both give the same distance.
        /// </summary>
        public double arrowLenEx(double size, int mode)
        {
            switch (m_style)
            {
                case DimArrowStyle.Triangle:
                case DimArrowStyle.TriangleBlank:
                case DimArrowStyle.TriangleClose:
                    return size;
                case DimArrowStyle.DotBlank:
                case DimArrowStyle.DotWhite:
                    return size * 0.5;
                default:
                    return 0.0;
            }
        }

        /// <summary>True when the arrow needs room on the line (for fitting arrows inside).</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool doesStyleInfluenceFit()
        {
            return m_style != DimArrowStyle.None && m_style != DimArrowStyle.DotSmall && m_style != DimArrowStyle.Tick;
        }

        /// <summary>Builds the shape at tip, its body lying toward the point toward.</summary>
        public void makingArrow(ref Ge3dPoint tip, ref Ge3dPoint toward, double size)
        {
            m_arrow = null;
            Ge3dPoint d = toward - tip;
            if (m_style == DimArrowStyle.None || size <= 0 || d.isZero()) return;
            d.normalize();
            Ge3dPoint n = new Ge3dPoint(-d.y, d.x, 0.0);
            if (n.isZero()) n = Ge3dPoint.UnitY; else n.normalize();
            switch (m_style)
            {
                case DimArrowStyle.DotSmall:
                case DimArrowStyle.DotBlack:
                case DimArrowStyle.DotBlank:
                case DimArrowStyle.DotWhite:
                    {
                        Ge3dMatrix m = Ge3dMatrix.Unity;
                        m.t = tip;
                        m_arrow = new Ge3dCircle(m, m_style == DimArrowStyle.DotSmall ? size * 0.25 : size * 0.5, true);
                        break;
                    }
                case DimArrowStyle.Tick:
                    {
                        Ge3dPoint e = d + n;
                        e.setLength(size * 0.5);
                        Ge3dPoint p0 = tip - e, p1 = tip + e;
                        m_arrow = new Ge3dLine(ref p0, ref p1);
                        break;
                    }
                default:
                    {
                        Ge3dPoint b = tip + d * size, h = n * (size * HalfOpening);
                        Ge3dPoint p1 = b + h, p2 = b - h;
                        if (m_style == DimArrowStyle.Open30)
                            m_arrow = new Ge3dPolyline(new Ge3dPoint[] { p1, tip, p2 }, false);
                        else
                            m_arrow = new Ge3dPolyline(new Ge3dPoint[] { tip, p1, p2 }, true);
                        break;
                    }
            }
        }

        #region drawing
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            if (m_arrow != null) m_arrow.boundingBox(box, projection);
        }

        public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            if (m_arrow == null || ((m_state >> 2) & 1) != 0) return;
            GbBrush fill = isFilled() && pen != null ? new GbBrush(pen.color) : null;
            ((GeCurve)m_arrow).displayOn(gc, buffer, pen, fill);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            displayOn(gc, buffer, drawingPen(gc), drawingBrush(gc));
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            if (m_arrow != null && ((m_state >> 2) & 1) == 0) ((GeCurve)m_arrow).renderEdge(rc, buffer, pen, enableBreak);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return m_arrow != null && ((GeCurve)m_arrow).setSGLines(rc, buffer);
        }

        /// <summary>The shape as one entity (circle, line or polyline); empty for no shape.</summary>
        public override List<GbObject> explode()
        {
            List<GbObject> list = new List<GbObject>();
            Ge3dCurve c = m_arrow == null ? null : (Ge3dCurve)m_arrow.Clone();
            if (c is Ge3dCircle) list.Add(new Gb3dCircle((Ge3dCircle)c));
            else if (c is Ge3dLine) list.Add(new Gb3dLine((Ge3dLine)c));
            else if (c is Ge3dPolyline) list.Add(new Gb3dPolyline((Ge3dPolyline)c));
            return list;
        }
        #endregion

        #region transformation
        public override void transformBy(Ge3dMatrix m) { if (m_arrow != null) m_arrow.transformBy(m); }
        public override void transformBy(Ge2dMatrix m) { if (m_arrow != null) m_arrow.transformBy(m); }
        public override void translateBy(ref Ge3dPoint v) { if (m_arrow != null) m_arrow.translateBy(ref v); }
        public override void translateBy(ref Ge2dPoint v) { if (m_arrow != null) m_arrow.translateBy(ref v); }
        #endregion

        #region archive
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(0);
            writer.write((byte)m_style);
            writer.write(m_arrow != null);
            if (m_arrow != null) writer.write((IArchivable)m_arrow);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            m_style = (DimArrowStyle)reader.readByte();
            m_arrow = reader.readBoolean() ? (Ge3dCurve)reader.read() : null;
        }
        #endregion
    }
}
