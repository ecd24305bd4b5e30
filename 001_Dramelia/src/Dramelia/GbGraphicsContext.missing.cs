using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dramelia
{
    /// <summary>
    /// The drawing members of GbGraphicsContext that GLRender.cs lacks: pen selection and the
    /// line, arc, marker, polygon and text primitives in window pixels, with text measuring.
    /// Every primitive records a hit instead of drawing while picking, and draws nothing without
    /// a DC.
    /// </summary>
    public partial class GbGraphicsContext
    {
        private int m_penWidth;
        private const byte TEXT_ALIGN_TOP_LEFT = 0;

        /// <summary>The relative dash lengths of a pen style (dash, gap, ...).</summary>
        public static float[] DashPattern(PenStyle style)
        {
            return s_dashPatternTable.GetPattern(style);
        }

        /// <summary>
        /// Selects a pen like "pen" into the DC (a null pen selects the empty pen). Nothing is
        /// done when a pen of the same colour, style, pattern and width is already selected.
        /// </summary>
        public void changePen(GraphicsPen pen)
        {
            IntPtr penHandle;
            if (pen == null)
            {
                penHandle = GdiNativeMethods.GetStockObject(GdiDrawMethods.NULL_PEN);
                m_penColor = Color.Transparent.ToArgb();
                m_penStyle = PenStyle.Solid;
                m_stipplePattern = null;
            }
            else
            {
                int color = pen.color.ToArgb();
                PenStyle style = pen.dashStyle;
                int width = pen.width < 1 ? 1 : pen.width;
                float[] pattern = style == PenStyle.Solid || (int)style < 0 && pen.dashPattern == null ? null
                    : (pen.dashPattern ?? s_dashPatternTable.GetPattern(style));
                if (m_penHandler != IntPtr.Zero && m_penColor == color && m_penStyle == style && m_penWidth == width && m_stipplePattern == pattern)
                    return;
                m_penColor = color;
                m_penStyle = style;
                m_penWidth = width;
                m_stipplePattern = pattern;
                uint colorRef = (uint)(((color >> 16) & 0xff) | ((color >> 8) & 0xff) << 8 | (color & 0xff) << 16);
                if (pattern == null)
                {
                    penHandle = GdiDrawMethods.CreatePen(GdiDrawMethods.PS_SOLID, width, colorRef);
                }
                else
                {
                    // The relative lengths become pixels: one unit is four pen widths at the
                    // context's pixel density.
                    uint[] dashes = new uint[pattern.Length];
                    for (int i = 0; i < pattern.Length; i++)
                        dashes[i] = (uint)Math.Max(1.0, Math.Round(pattern[i] * 4.0 * width * m_dpi));
                    GdiDrawMethods.LOGBRUSH lb = new GdiDrawMethods.LOGBRUSH { lbStyle = 0, lbColor = colorRef };
                    penHandle = GdiDrawMethods.ExtCreatePen(GdiDrawMethods.PS_GEOMETRIC | GdiDrawMethods.PS_USERSTYLE | GdiDrawMethods.PS_ENDCAP_FLAT,
                        (uint)width, ref lb, (uint)dashes.Length, dashes);
                }
            }
            IntPtr temp = GdiNativeMethods.SelectObject(m_hDC, penHandle);
            if (m_penHandler != IntPtr.Zero) GdiNativeMethods.DeleteObject(m_penHandler);
            // A stock pen is not owned and never deleted.
            m_penHandler = pen == null ? IntPtr.Zero : penHandle;
            if (m_oldPenHandler == IntPtr.Zero) m_oldPenHandler = temp;
        }

        /// <summary>Draws a line between two window points (records a hit while picking).</summary>
        public virtual void displayLine(GraphicsPen pen, Point p1, Point p2)
        {
            if (m_isPicking) { applyPickingBuffer(); return; }
            if (m_hDC == IntPtr.Zero || pen == null) return;
            changePen(pen);
            GdiDrawMethods.MoveToEx(m_hDC, p1.X, p1.Y, IntPtr.Zero);
            GdiDrawMethods.LineTo(m_hDC, p2.X, p2.Y);
            // LineTo leaves the last pixel out; it is set so that a one-point line still shows.
            GdiDrawMethods.LineTo(m_hDC, p2.X + 1, p2.Y);
        }

        /// <summary>
        /// Draws an arc of the ellipse inscribed in min..max (window pixels) counter-clockwise
        /// from the ray through start to the ray through end. style 0: the whole ellipse, 1: the
        /// open arc, 2: the closed sector. A null pen fills only, a null brush outlines only.
        /// </summary>
        public virtual void displayArc(GraphicsPen pen, GbBrush brush, Point start, Point end, Point min, Point max, int style)
        {
            if (m_isPicking) { applyPickingBuffer(); return; }
            if (m_hDC == IntPtr.Zero) return;
            changePen(pen);
            int l = Math.Min(min.X, max.X), t = Math.Min(min.Y, max.Y), r = Math.Max(min.X, max.X) + 1, b = Math.Max(min.Y, max.Y) + 1;
            if (style == 1)
            {
                GdiDrawMethods.Arc(m_hDC, l, t, r, b, start.X, start.Y, end.X, end.Y);
                return;
            }
            changeBrush(brush);
            if (style == 0)
                GdiNativeMethods.Ellipse(m_hDC, l, t, r, b);
            else
                GdiDrawMethods.Pie(m_hDC, l, t, r, b, start.X, start.Y, end.X, end.Y);
        }

        /// <summary>
        /// Draws a marker of half size "size" pixels at a window point. style 1: cross (+),
        /// 2: diagonal cross (x), 3: circle, 4: square, 5: triangle, 6: diamond; other values draw
        /// a dot. Circle, square, triangle and diamond are filled with the brush.
        /// </summary>
        public virtual void displayMarker(GraphicsPen pen, GbBrush brush, Point p, int style, int size)
        {
            if (m_isPicking || m_hDC == IntPtr.Zero) return;
            int s = size < 1 ? 1 : size;
            switch (style)
            {
                case 1:
                    displayLine(pen, new Point(p.X - s, p.Y), new Point(p.X + s, p.Y));
                    displayLine(pen, new Point(p.X, p.Y - s), new Point(p.X, p.Y + s));
                    break;
                case 2:
                    displayLine(pen, new Point(p.X - s, p.Y - s), new Point(p.X + s, p.Y + s));
                    displayLine(pen, new Point(p.X - s, p.Y + s), new Point(p.X + s, p.Y - s));
                    break;
                case 3:
                    changePen(pen); changeBrush(brush);
                    GdiNativeMethods.Ellipse(m_hDC, p.X - s, p.Y - s, p.X + s + 1, p.Y + s + 1);
                    break;
                case 4:
                    changePen(pen); changeBrush(brush);
                    GdiNativeMethods.Rectangle(m_hDC, p.X - s, p.Y - s, p.X + s + 1, p.Y + s + 1);
                    break;
                case 5:
                    displayPolygon(pen, brush, new[] { new Point(p.X, p.Y - s), new Point(p.X + s, p.Y + s), new Point(p.X - s, p.Y + s) });
                    break;
                case 6:
                    displayPolygon(pen, brush, new[] { new Point(p.X, p.Y - s), new Point(p.X + s, p.Y), new Point(p.X, p.Y + s), new Point(p.X - s, p.Y) });
                    break;
                default:
                    displayLine(pen, p, p);
                    break;
            }
        }

        /// <summary>Draws a closed polygon through window points, filled with the brush.</summary>
        public virtual void displayPolygon(GraphicsPen pen, GbBrush brush, Point[] points)
        {
            if (m_isPicking) { applyPickingBuffer(); return; }
            if (m_hDC == IntPtr.Zero || points == null || points.Length < 2) return;
            changePen(pen);
            changeBrush(brush);
            GdiDrawMethods.Polygon(m_hDC, points, points.Length);
        }

        /// <summary>
        /// Draws text whose placement is a matrix in window pixels: t is the anchor, u the
        /// writing direction and its length the font scale. The anchor is the corner or centre
        /// that alignment names; lines are separated by '\n'.
        /// </summary>
        public virtual void displayText(string text, Ge3dMatrix mat, GbFont font, Color color, byte alignment)
        {
            if (m_isPicking || m_hDC == IntPtr.Zero || string.IsNullOrEmpty(text) || font == null) return;
            double ux = mat.u.x, uy = mat.u.y;
            double scale = Math.Sqrt(ux * ux + uy * uy);
            if (scale == 0.0) { scale = 1.0; ux = 1.0; uy = 0.0; }
            // Window y runs downwards, so an anticlockwise angle on screen has the opposite sign.
            double angle = Math.Atan2(-uy, ux);
            IntPtr hFont = font.create(m_hDC, scale, angle);
            IntPtr oldFont = GdiNativeMethods.SelectObject(m_hDC, hFont);
            uint oldAlign = GdiNativeMethods.SetTextAlign(m_hDC, TEXT_ALIGN_TOP_LEFT);
            GdiDrawMethods.SetTextColor(m_hDC, (uint)(color.R | color.G << 8 | color.B << 16));
            int oldMode = GdiDrawMethods.SetBkMode(m_hDC, GdiDrawMethods.TRANSPARENT);
            int offsetX = 0, offsetY = 0;
            getStringSize(text, alignment, ref offsetX, ref offsetY);
            double c = Math.Cos(angle), s = Math.Sin(angle);
            string[] lines = text.Split('\n');
            int lineY = 0;
            foreach (string line in lines)
            {
                // The top-left of this line, from the anchor, turned with the text.
                double dx = -offsetX, dy = lineY - offsetY;
                int x = (int)Math.Round(mat.t.x + dx * c + dy * s);
                int y = (int)Math.Round(mat.t.y - dx * s + dy * c);
                GdiDrawMethods.TextOutW(m_hDC, x, y, line, line.Length);
                GdiDrawMethods.SIZE sz;
                GdiDrawMethods.GetTextExtentPoint32W(m_hDC, line.Length == 0 ? " " : line, line.Length == 0 ? 1 : line.Length, out sz);
                lineY += sz.cy;
            }
            GdiDrawMethods.SetBkMode(m_hDC, oldMode);
            GdiNativeMethods.SetTextAlign(m_hDC, oldAlign);
            GdiNativeMethods.SelectObject(m_hDC, oldFont);
            GdiNativeMethods.DeleteObject(hFont);
        }

        /// <summary>Pixel size of a text in the DC's current font: widest line by all lines.</summary>
        public virtual Size getStringSize(string text)
        {
            return getStringSize(text, 0.0, 100.0);
        }

        /// <summary>
        /// Pixel size of a text with charSpacing pixels between characters and lines spaced at
        /// lineSpacing percent of the line height.
        /// </summary>
        public virtual Size getStringSize(string text, double charSpacing, double lineSpacing)
        {
            if (m_hDC == IntPtr.Zero || string.IsNullOrEmpty(text)) return new Size(0, 0);
            int width = 0;
            double height = 0.0;
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Length == 0 ? " " : lines[i];
                GdiDrawMethods.SIZE sz;
                GdiDrawMethods.GetTextExtentPoint32W(m_hDC, line, line.Length, out sz);
                int w = sz.cx + (int)Math.Round(charSpacing * (lines[i].Length > 1 ? lines[i].Length - 1 : 0));
                if (w > width) width = w;
                height += i == lines.Length - 1 ? sz.cy : sz.cy * lineSpacing / 100.0;
            }
            return new Size(width, (int)Math.Round(height));
        }

        /// <summary>
        /// Lets a long draw be stopped: while Escape is held the context is interrupted, so the
        /// drawing loops end early. Printing is never interrupted.
        /// </summary>
        public virtual void doEvents()
        {
            if (!m_isPrinting && Module1.GetKeyState(27) < 0) m_interrupt = true;
        }

        private static class GdiDrawMethods
        {
            public const int NULL_PEN = 8;
            public const int PS_SOLID = 0;
            public const uint PS_USERSTYLE = 7;
            public const uint PS_ENDCAP_FLAT = 0x200;
            public const uint PS_GEOMETRIC = 0x10000;
            public const int TRANSPARENT = 1;

            [StructLayout(LayoutKind.Sequential)]
            public struct LOGBRUSH { public uint lbStyle; public uint lbColor; public IntPtr lbHatch; }

            [StructLayout(LayoutKind.Sequential)]
            public struct SIZE { public int cx; public int cy; }

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreatePen(int style, int width, uint color);

            [DllImport("gdi32.dll")]
            public static extern IntPtr ExtCreatePen(uint style, uint width, ref LOGBRUSH brush, uint count, uint[] styles);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool MoveToEx(IntPtr hdc, int x, int y, IntPtr old);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool LineTo(IntPtr hdc, int x, int y);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Arc(IntPtr hdc, int l, int t, int r, int b, int xs, int ys, int xe, int ye);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Pie(IntPtr hdc, int l, int t, int r, int b, int xs, int ys, int xe, int ye);

            [DllImport("gdi32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool Polygon(IntPtr hdc, Point[] points, int count);

            [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool TextOutW(IntPtr hdc, int x, int y, string text, int count);

            [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetTextExtentPoint32W(IntPtr hdc, string text, int count, out SIZE size);

            [DllImport("gdi32.dll")]
            public static extern uint SetTextColor(IntPtr hdc, uint color);

            [DllImport("gdi32.dll")]
            public static extern int SetBkMode(IntPtr hdc, int mode);
        }
    }
}
