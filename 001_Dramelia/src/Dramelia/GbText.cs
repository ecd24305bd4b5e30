using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Text entity: rows of characters placed by a position matrix. In text-local coordinates the
    /// origin is the top-left corner of the first row; horizontal text runs along +x with rows
    /// stacked along -y, vertical text runs along -y with rows stacked along -x from x = height.
    /// Sizes are in mm; a negative font size is in points and follows the model scale.
    /// </summary>
    public class GbText : GbEntity
    {
        protected List<GbRow> m_rows;
        protected Ge3dMatrix m_position;
        protected TextAlign m_align;
        protected bool m_vertical;
        protected double m_scale;
        // Attributes that new rows and characters take.
        protected string m_fontName;
        protected FontType m_fontStyle;
        protected double m_fontSize;
        protected double m_fontWidth;
        protected double m_charSpace;
        protected double m_rowHeight;
        protected double m_rowSpace;
        protected TextAlign m_rowAlign;
        // Extent from the last calculate: along the rows and across them.
        protected double m_calcWidth;
        protected double m_calcHeight;

        public GbText()
        {
            bool ok = false;
            try
            {
                m_rows = new List<GbRow>();
                m_position = Ge3dMatrix.Unity;
                m_align = TextAlign.Left;
                m_scale = 1.0;
                m_fontName = "ＭＳ ゴシック";
                m_fontStyle = FontType.Regular;
                m_fontSize = 2.5;
                m_fontWidth = 1.0;
                m_rowAlign = TextAlign.Left;
                ok = true;
            }
            finally
            {
                if (!ok) base.Dispose(true);
            }
        }

        public static GbText New() { return new GbText(); }

        public GbText copy() { return (GbText)Clone(); }
        public new GbText clone() { return (GbText)MemberwiseClone(); }

        public override ObjectType objectType { get { return ObjectType.Text; } }

        /// <summary>Deep copy: own rows (with characters) and own position.</summary>
        public override StObject postCopy()
        {
            base.postCopy();
            m_position = (Ge3dMatrix)m_position.Clone();
            List<GbRow> rows = new List<GbRow>(m_rows.Count);
            foreach (GbRow r in m_rows) rows.Add(GbRow.copyWithText(this, r));
            m_rows = rows;
            foreach (GbRow r in m_rows) r.copyChars();
            return this;
        }

        #region rows and characters
        public List<GbRow> rows { get { return m_rows; } }

        public bool isVertical() { return m_vertical; }
        public bool vertical { get { return m_vertical; } set { m_vertical = value; } }

        /// <summary>Rows joined by line feeds.</summary>
        public string stringText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < m_rows.Count; i++)
                {
                    if (i > 0) sb.Append('\n');
                    sb.Append(m_rows[i].innerString);
                }
                return sb.ToString();
            }
            set
            {
                m_rows.Clear();
                if (value == null) return;
                foreach (string line in value.Replace("\r\n", "\n").Split('\n')) insertRow(line, -1);
            }
        }

        /// <summary>Adds a row holding the string at index (-1 or past the end appends).</summary>
        public int insertRow(string text, int index)
        {
            GbRow row = GbRow.createWithText(this);
            if (!string.IsNullOrEmpty(text)) row.addChar(text);
            if (index < 0 || index >= m_rows.Count) { m_rows.Add(row); index = m_rows.Count - 1; }
            else m_rows.Insert(index, row);
            calculate(0);
            return index;
        }

        public void removeRow(int index)
        {
            if (index >= 0 && index < m_rows.Count) m_rows.RemoveAt(index);
        }

        /// <summary>Characters in one row, or in all rows for a negative row.</summary>
        public int charCount(int row)
        {
            if (row >= 0) return row < m_rows.Count ? m_rows[row].charCount() : 0;
            int n = 0;
            foreach (GbRow r in m_rows) n += r.charCount();
            return n;
        }
        #endregion

        #region attributes (row -1: the text's own value, index -2: every character)
        private GbRow rowAt(int row) { return row >= 0 && row < m_rows.Count ? m_rows[row] : null; }

        public double getFontSize(int row, int index) { GbRow r = rowAt(row); return r != null ? r.fontSize(index < 0 ? 0 : index) : m_fontSize; }
        public string getFontName(int row, int index) { GbRow r = rowAt(row); return r != null ? r.fontName(index < 0 ? 0 : index) : m_fontName; }
        public FontType getFontStyle(int row, int index) { GbRow r = rowAt(row); return r != null ? r.fontStyle(index < 0 ? 0 : index) : m_fontStyle; }
        public double getFontWidth(int row, int index) { GbRow r = rowAt(row); return r != null ? r.fontWidth(index < 0 ? 0 : index) : m_fontWidth; }
        public double getCharSpace(int row, int index) { GbRow r = rowAt(row); return r != null ? r.charSpace(index < 0 ? 0 : index) : m_charSpace; }
        public double getRowHeight(int row) { GbRow r = rowAt(row); return r != null ? r.rowHeight : m_rowHeight; }
        public double getRowSpace(int row) { GbRow r = rowAt(row); return r != null ? r.rowSpace : m_rowSpace; }
        public TextAlign getRowAlign(int row) { GbRow r = rowAt(row); return r != null ? r.rowAlign : m_rowAlign; }

        /// <summary>Applies a setter to one row, or to the default and every row for a negative row.</summary>
        private void apply(int row, int index, Action<GbRow, int> set)
        {
            if (row >= 0) { GbRow r = rowAt(row); if (r != null) set(r, index); }
            else foreach (GbRow r in m_rows) set(r, -2);
            calculate(0);
        }
        public void setFontSize(double size, int row, int index) { if (row < 0) m_fontSize = size; apply(row, index, (r, i) => r.fontSize_(size, i)); }
        public void setFontName(string name, int row, int index) { if (row < 0) m_fontName = name; apply(row, index, (r, i) => r.fontName_(name, i)); }
        public void setFontStyle(FontType style, int row, int index) { if (row < 0) m_fontStyle = style; apply(row, index, (r, i) => r.fontStyle_(style, i)); }
        public void setFontWidth(double width, int row, int index) { if (row < 0) m_fontWidth = width; apply(row, index, (r, i) => r.fontWidth_(width, i)); }
        public void setCharSpace(double space, int row, int index) { if (row < 0) m_charSpace = space; apply(row, index, (r, i) => r.charSpace_(space, i)); }
        public void setCharColor(GbColor color, int row, int index) { apply(row, index, (r, i) => r.charColor_(color, i)); }
        public void setRowSpace(double space, int row) { if (row < 0) m_rowSpace = space; apply(row, -2, (r, i) => r.rowSpace = space); }
        public void setRowAlign(TextAlign align, int row) { if (row < 0) m_rowAlign = align; apply(row, -2, (r, i) => r.rowAlign = align); }
        #endregion

        #region layout
        /// <summary>Anchor of the position matrix on the text box.</summary>
        public TextAlign align { get { return m_align; } set { m_align = value; } }

        /// <summary>Model scale used for point sizes (negative font sizes).</summary>
        public double scaleFactor { get { return m_scale; } set { m_scale = value; } }

        public Ge3dMatrix position
        {
            get { return m_position; }
            set { m_position = (Ge3dMatrix)value.Clone(); }
        }

        /// <summary>Takes the orientation of the plane and keeps the text's own origin.</summary>
        public Ge3dMatrix planeMatrix
        {
            get { return m_position; }
            set { m_position.u = value.u; m_position.v = value.v; m_position.w = value.w; }
        }

        /// <summary>
        /// Measures every row with the scale (0 keeps the current one). The width is the longest
        /// row; the height adds the row heights and the spaces between rows.
        /// </summary>
        public bool calculate(double scale)
        {
            if (scale > 0) m_scale = scale;
            bool changed = false;
            double w = 0, h = 0;
            for (int i = 0; i < m_rows.Count; i++)
            {
                GbRow r = m_rows[i];
                r.parentText = this;
                if (r.calculate(m_scale)) changed = true;
                w = Math.Max(w, r.calcWidth());
                h += r.calcHeight();
                if (i < m_rows.Count - 1) h += r.calcSpace();
            }
            changed |= w != m_calcWidth || h != m_calcHeight;
            m_calcWidth = w;
            m_calcHeight = h;
            return changed;
        }

        /// <summary>Extent along the rows: the longest row (mm).</summary>
        public double width { get { calculate(0); return m_calcWidth; } }
        /// <summary>Extent across the rows: the row stack (mm).</summary>
        public double height { get { calculate(0); return m_calcHeight; } }
        /// <summary>Box size along local x and y (vertical text stacks its rows along x).</summary>
        private double boxWidth { get { return m_vertical ? height : width; } }
        private double boxHeight { get { return m_vertical ? width : height; } }

        /// <summary>Local offset that puts the anchor given by align on the position origin.</summary>
        public Ge3dPoint alignOffset()
        {
            double w = boxWidth, h = boxHeight;
            double dx = 0, dy = 0;
            TextAlign hz = m_align & TextAlign.HolzMask, vt = m_align & TextAlign.VertMask;
            if (hz == TextAlign.Center) dx = -w * 0.5; else if (hz == TextAlign.Right) dx = -w;
            if (vt == TextAlign.Middle) dy = h * 0.5; else if (vt == TextAlign.Bottom) dy = h;
            return new Ge3dPoint(dx, dy, 0);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public Ge3dPoint[] extentPoly()
        {
            if (charCount(-1) <= 0) return null;
            Ge3dPoint o = alignOffset();
            double w = boxWidth, h = boxHeight;
            Ge3dPoint[] pts = new Ge3dPoint[]
            {
                new Ge3dPoint(o.x, o.y - h, 0), new Ge3dPoint(o.x, o.y, 0),
                new Ge3dPoint(o.x + w, o.y, 0), new Ge3dPoint(o.x + w, o.y - h, 0)
            };
            for (int i = 0; i < 4; i++) m_position.applyToPoint(ref pts[i]);
            return pts;
        }
        #endregion

        #region statics
        /// <summary>Code of the first character; the flag tells that the string needed more than one UTF-16 unit.</summary>
        public static ushort StrokeCode(string s, ref bool strokeFlag)
        {
            strokeFlag = s != null && s.Length > 1;
            return string.IsNullOrEmpty(s) ? (ushort)0xffff : (ushort)s[0];
        }

        /// <summary>Points to mm at the model scale: 10 pt at scale 100 gives 352.8.</summary>
        public static double PointToMM(double size, double scale) { return size * 0.35277777777777775 * scale; }

        /// <summary>
        /// Text holding the value with precision decimals; trailing zeros (and a bare point) are
        /// dropped when asked, thousands are grouped by commas, and "0." becomes "." when the
        /// leading zero is suppressed. 1234.500 with precision 3 gives "1,234.5" (comma, trailing).
        /// </summary>
        public static GbText NumberFormat(double value, bool comma, bool suppressTrailing, byte precision, bool suppressLeading)
        {
            string s = value.ToString((comma ? "#,0." : "0.") + new string('0', precision), CultureInfo.InvariantCulture);
            if (precision == 0) s = s.TrimEnd('.');
            if (suppressTrailing && s.IndexOf('.') >= 0) s = s.TrimEnd('0').TrimEnd('.');
            if (suppressLeading)
            {
                if (s.StartsWith("0.")) s = s.Substring(1);
                else if (s.StartsWith("-0.")) s = "-" + s.Substring(2);
            }
            if (s.StartsWith("-") && s.Trim('-', '0', '.', ',') == "") s = s.Substring(1);
            GbText t = new GbText();
            t.stringText = s;
            return t;
        }
        #endregion

        #region drawing
        /// <summary>
        /// Walks the characters and adds their underline and strike-out strokes. Glyph outlines
        /// come from the host's font engine and are not drawn here.
        /// </summary>
        public virtual void expand(GbGraphicsWork buffer)
        {
            calculate(0);
            Ge3dPoint off = alignOffset();
            GbTextIterator it = new GbTextIterator(this);
            for (it.first(); !it.done(); it.next())
            {
                GbChar ch = it.objectChar();
                Ge3dPoint p = it.baseline() + off;
                ch.displayUnderline(p, buffer);
                ch.displayStrikeout(p, buffer);
            }
        }

        public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            if (((m_state >> 2) & 1) != 0 || !isShowing(gc.projection)) return;
            if (!gc.isPicking) displayRows(gc, pen);
            buffer.initialize();
            expand(buffer);
            buffer.displayPolyline(gc, pen);
        }

        /// <summary>
        /// Hands each row to the context's text output: anchored at the row's top-left corner in
        /// window pixels, written along the text's u axis, the font height the row height.
        /// </summary>
        private void displayRows(GbGraphicsContext gc, GraphicsPen pen)
        {
            GbProjection pr = gc.projection;
            if (pr == null) return;
            Ge3dPoint off = alignOffset();
            System.Drawing.Color color = pen != null ? pen.color.ToColor() : System.Drawing.Color.Black;
            GbTextIterator it = new GbTextIterator(this);
            for (int i = 0; i < m_rows.Count; i++)
            {
                GbRow r = m_rows[i];
                if (r.charCount() == 0) continue;
                it.seek(i, 0);
                Ge3dPoint p0 = it.topleft() + off;
                Ge3dPoint p1 = p0 + (m_vertical ? new Ge3dPoint(0, -1, 0) : Ge3dPoint.UnitX);
                m_position.applyToPoint(ref p0);
                m_position.applyToPoint(ref p1);
                if (!ToScreen(pr, ref p0) || !ToScreen(pr, ref p1)) continue;
                Ge3dMatrix mat = Ge3dMatrix.Unity;
                mat.t = p0;
                mat.u = p1 - p0;
                GbChar ch = r.objectChar(0);
                GbFont font = new GbFont(ch.fontName, r.calcHeight(), (System.Drawing.FontStyle)(byte)ch.fontStyle);
                gc.displayText(r.innerString, mat, font, color, 0);
            }
        }

        /// <summary>World point to window pixels through the view's camera and viewport.</summary>
        private static bool ToScreen(GbProjection pr, ref Ge3dPoint p)
        {
            if (pr.m_projectionType != ProjectionType.Parallel2D && pr.m_vcs != null) pr.m_vcs.applyToPoint(ref p);
            if (pr.isPerspective())
            {
                if (p.z >= -pr.m_near) return false;
                pr.perspectiveTransform(ref p);
            }
            pr.viewportTransform(ref p);
            return true;
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            displayOn(gc, buffer, drawingPen(gc), drawingBrush(gc));
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            if (((m_state >> 2) & 1) != 0) return;
            buffer.initialize();
            expand(buffer);
            buffer.renderPolyline(rc, pen, enableBreak);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            buffer.initialize();
            expand(buffer);
            buffer.writeLines();
            return buffer.count > 1;
        }

        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            Ge3dPoint[] pts = extentPoly();
            if (pts == null) { Ge3dPoint t = m_position.t; box.addPoint(ref t); return; }
            for (int i = 0; i < pts.Length; i++) box.addPoint(ref pts[i]);
        }

        /// <summary>Snaps to the corners and edges of the text box.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool oSnap(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            Ge3dPoint[] pts = extentPoly();
            if (pts == null) return false;
            GbGraphicsWork work = new GbGraphicsWork(5);
            for (int i = 0; i < 4; i++) work.addPoint(ref pts[i], VertexType.Normal);
            work.addPoint(ref pts[0], VertexType.Close);
            return work.oSnap(view, point, ref snapPoint);
        }
        #endregion

        #region transformation
        public override void transformBy(Ge3dMatrix m) { m_position.transformBy(m); }
        public override void transformBy(Ge2dMatrix m) { m_position.transformBy(m); }
        public override void translateBy(ref Ge3dPoint v) { m_position.translateBy(ref v); }
        public override void translateBy(ref Ge2dPoint v) { m_position.translateBy(ref v); }
        /// <summary>Scales the origin; the glyph size stays a text attribute.</summary>
        public override void scaleBy(ref Ge3dPoint p) { m_position.t.scaleBy(ref p); }
        public override void scaleBy(ref Ge2dPoint p) { m_position.t.scaleBy(ref p); }
        public override void scaleBy(Ge3dMatrix m) { m_position.t.transformBy(m); }
        #endregion

        #region archive
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(0);
            m_position.writeTo(writer.writer);
            writer.write((byte)m_align);
            writer.write(m_vertical);
            writer.write(m_scale);
            writer.writeString(m_fontName);
            writer.write((byte)m_fontStyle);
            writer.write(m_fontSize);
            writer.write(m_fontWidth);
            writer.write(m_charSpace);
            writer.write(m_rowHeight);
            writer.write(m_rowSpace);
            writer.write((byte)m_rowAlign);
            writer.write(m_rows.Count);
            foreach (GbRow r in m_rows) r.writeTo(writer.writer);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            m_position.readFrom(reader.reader);
            m_align = (TextAlign)reader.readByte();
            m_vertical = reader.readBoolean();
            m_scale = reader.readDouble();
            m_fontName = reader.readString();
            m_fontStyle = (FontType)reader.readByte();
            m_fontSize = reader.readDouble();
            m_fontWidth = reader.readDouble();
            m_charSpace = reader.readDouble();
            m_rowHeight = reader.readDouble();
            m_rowSpace = reader.readDouble();
            m_rowAlign = (TextAlign)reader.readByte();
            int n = reader.readInt32();
            m_rows.Clear();
            for (int i = 0; i < n; i++)
            {
                GbRow r = new GbRow();
                r.readFrom(reader.reader);
                r.parentText = this;
                m_rows.Add(r);
            }
            calculate(0);
        }
        #endregion
    }
}
