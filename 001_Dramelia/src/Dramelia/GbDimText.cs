/*
 * Holds a dimension's value text plus optional prefix and suffix texts. Each part is a separate
 * GbText that is built from the value text's font, pen, brush and position when its string is set.
 * Font, pen, brush and plane changes, drawing, transforms and archiving reach all present parts,
 * so the three stay consistent. Rounding step and decimal separator are kept here and stored with
 * the parts in the archive.
 */
using System;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Value text of a dimension with its optional prefix and suffix texts. The value text is
    /// objectText (GbDimTextEntity); prefixObject and suffixObject exist only while their string
    /// is not empty. GbDimTextUnit places the three parts side by side.
    /// </summary>
    public class GbDimText : GbDimTextEntity
    {
        internal GbText prefixText;
        internal GbText suffixText;
        internal double roundValue;
        internal string separator;

        public GbDimText()
        {
            // If initialization throws, the base is disposed before the exception is rethrown, so
            // a half-built object does not keep what the base holds.
            try { initializeText(); }
            catch { base.Dispose(true); throw; }
        }

        public GbDimText(GbObject pDim) : base(pDim)
        {
            try { initializeText(); }
            catch { base.Dispose(true); throw; }
        }

        public static GbDimText New(GbObject pDim) { return new GbDimText(pDim); }

        /// <summary>
        /// Defaults: no prefix or suffix, no rounding, "." as the separator, and a fresh value
        /// text.
        /// </summary>
        private void initializeText()
        {
            prefixText = null;
            suffixText = null;
            roundValue = 0.0;
            separator = ".";
            textObject = GbText.New();
        }

        public new GbDimText CreateCopy() { return (GbDimText)Clone(); }
        /// <summary>
        /// A memberwise copy shares the prefix and suffix texts with the original; postCopy below
        /// is what gives a copy parts of its own.
        /// </summary>
        public new GbDimText clone() { return (GbDimText)MemberwiseClone(); }

        public override ObjectType objectType { get { return ObjectType.DimText; } }

        public override StObject postCopy()
        {
            base.postCopy();
            // Replaces the shared part references with clones, so a copy's parts can change
            // without touching the original's.
            if (prefixText != null) prefixText = (GbText)prefixText.Clone();
            if (suffixText != null) suffixText = (GbText)suffixText.Clone();
            return this;
        }

        #region parts
        public GbText prefixObject { get { return prefixText; } set { prefixText = value; } }
        public GbText suffixObject { get { return suffixText; } set { suffixText = value; } }

        /// <summary>A text with the value text's font, or null for an empty string.</summary>
        private GbText makePart(string s)
        {
            // An empty or null string yields no part, which is how setting prefix or suffix to ""
            // removes it.
            if (string.IsNullOrEmpty(s)) return null;
            GbText t = GbText.New();
            if (textObject != null)
            {
                t.setFontName(textObject.getFontName(-1, -2), -1, -2);
                t.setFontStyle(textObject.getFontStyle(-1, -2), -1, -2);
                t.setFontSize(textObject.getFontSize(-1, -2), -1, -2);
                t.scaleFactor = textObject.scaleFactor;
                // The part starts at the value text's position; the location setters below move it
                // afterwards.
                t.position = textObject.position;
                t.pen = textObject.pen;
                t.brush = textObject.brush;
            }
            t.stringText = s;
            return t;
        }

        public string prefix
        {
            get { return prefixText != null ? prefixText.stringText : null; }
            // Each set builds a new text from the value text's current attributes, so earlier
            // changes made directly to the old prefix object are lost.
            set { prefixText = makePart(value); }
        }

        public string suffix
        {
            get { return suffixText != null ? suffixText.stringText : null; }
            set { suffixText = makePart(value); }
        }

        /// <summary>The measured length is rounded to a multiple of this (0 = no rounding).</summary>
        public double roundDistance { get { return roundValue; } set { roundValue = value < 0 ? -value : value; } }

        /// <summary>Decimal symbol, "." or ",".</summary>
        public string decimalSeparator { get { return separator; } set { separator = string.IsNullOrEmpty(value) ? "." : value; } }

        /// <summary>
        /// These setters are write-only and change only the translation of the part's position;
        /// they do nothing for a missing part.
        /// </summary>
        public Ge3dPoint prefixLocation { set { if (prefixText != null) prefixText.position.t = value; } }
        public Ge3dPoint textLocation { set { if (textObject != null) textObject.position.t = value; } }
        public Ge3dPoint suffixLocation { set { if (suffixText != null) suffixText.position.t = value; } }
        #endregion

        #region attributes reach every part
        public override double fontSize
        {
            get { return base.fontSize; }
            set
            {
                // The base is set first and then each present part; parts made later take the size
                // from the value text through makePart.
                base.fontSize = value;
                if (prefixText != null) prefixText.setFontSize(value, -1, -2);
                if (suffixText != null) suffixText.setFontSize(value, -1, -2);
            }
        }
        public override string fontName
        {
            get { return base.fontName; }
            set
            {
                base.fontName = value;
                if (prefixText != null) prefixText.setFontName(value, -1, -2);
                if (suffixText != null) suffixText.setFontName(value, -1, -2);
            }
        }
        public override FontType fontStyle
        {
            get { return base.fontStyle; }
            set
            {
                base.fontStyle = value;
                if (prefixText != null) prefixText.setFontStyle(value, -1, -2);
                if (suffixText != null) suffixText.setFontStyle(value, -1, -2);
            }
        }
        /// <summary>
        /// This override has only a setter, so plane changes here reach the value text and both
        /// parts.
        /// </summary>
        public override Ge3dMatrix planeMatrix
        {
            set
            {
                base.planeMatrix = value;
                if (prefixText != null) prefixText.planeMatrix = value;
                if (suffixText != null) suffixText.planeMatrix = value;
            }
        }
        public override GraphicsPen pen
        {
            get { return base.pen; }
            set { base.pen = value; if (prefixText != null) prefixText.pen = value; if (suffixText != null) suffixText.pen = value; }
        }
        public override GbBrush brush
        {
            get { return base.brush; }
            set { base.brush = value; if (prefixText != null) prefixText.brush = value; if (suffixText != null) suffixText.brush = value; }
        }
        #endregion

        #region drawing and transformation
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            // Parts are drawn in reading order, prefix, value, suffix. Only the value text is
            // skipped when bit 2 of its m_state is set.
            if (prefixText != null) prefixText.displayOn(gc, buffer, pen, brush);
            if (textObject != null && ((textObject.m_state >> 2) & 1) == 0) textObject.displayOn(gc, buffer, pen, brush);
            if (suffixText != null) suffixText.displayOn(gc, buffer, pen, brush);
        }
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            if (prefixText != null) prefixText.renderEdge(rc, buffer, pen, enableBreak);
            // The same bit-2 test as in displayOn skips only the value text.
            if (textObject != null && ((textObject.m_state >> 2) & 1) == 0) textObject.renderEdge(rc, buffer, pen, enableBreak);
            if (suffixText != null) suffixText.renderEdge(rc, buffer, pen, enableBreak);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            bool any = base.setSGLines(rc, buffer);
            // The |= does not short-circuit, so every present part is set up even after an earlier
            // one returned true.
            if (prefixText != null) any |= prefixText.setSGLines(rc, buffer);
            if (suffixText != null) any |= suffixText.setSGLines(rc, buffer);
            return any;
        }
        /// <summary>
        /// Every transform goes to the base and then to each present part, so the three pieces keep
        /// their side-by-side layout.
        /// </summary>
        public override void transformBy(Ge2dMatrix m) { base.transformBy(m); if (prefixText != null) prefixText.transformBy(m); if (suffixText != null) suffixText.transformBy(m); }
        public override void transformBy(Ge3dMatrix m) { base.transformBy(m); if (prefixText != null) prefixText.transformBy(m); if (suffixText != null) suffixText.transformBy(m); }
        public override void translateBy(ref Ge2dPoint v) { base.translateBy(ref v); if (prefixText != null) prefixText.translateBy(ref v); if (suffixText != null) suffixText.translateBy(ref v); }
        public override void translateBy(ref Ge3dPoint v) { base.translateBy(ref v); if (prefixText != null) prefixText.translateBy(ref v); if (suffixText != null) suffixText.translateBy(ref v); }
        public override void scaleBy(ref Ge3dPoint p) { base.scaleBy(ref p); if (prefixText != null) prefixText.scaleBy(ref p); if (suffixText != null) suffixText.scaleBy(ref p); }
        public override void scaleBy(ref Ge2dPoint p) { base.scaleBy(ref p); if (prefixText != null) prefixText.scaleBy(ref p); if (suffixText != null) suffixText.scaleBy(ref p); }
        #endregion

        #region archive
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Layout: base data, a version number 0, the rounding step, the separator, then a
            // presence flag followed by the text for the prefix and for the suffix in turn.
            writer.write7BitEncodedInt(0);
            writer.write(roundValue);
            writer.writeString(separator);
            writer.write(prefixText != null);
            if (prefixText != null) writer.write(prefixText);
            writer.write(suffixText != null);
            if (suffixText != null) writer.write(suffixText);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // The version number is read and not used; the reads after it must follow the same
            // order as writeObject.
            reader.read7BitEncodedInt();
            roundValue = reader.readDouble();
            separator = reader.readString();
            // A false flag means no object follows, and the part stays null.
            prefixText = reader.readBoolean() ? (GbText)reader.read() : null;
            suffixText = reader.readBoolean() ? (GbText)reader.read() : null;
        }
        #endregion
    }
}
