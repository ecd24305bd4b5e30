namespace Dramelia
{
    public partial class GbChar
    {
        private const double PointInMM = 0.35277777777777775;

        /// <summary>
        /// Fills the metric caches (in points; the *MM getters convert) when they are stale or
        /// the scale changes, and tells whether it did. A positive font size is in mm, a
        /// negative one in points at the given scale (0 keeps the current scale). The host's
        /// glyph metrics are not available here, so a character box is used: full-width
        /// characters are as wide as high (times the width ratio), others half as wide; the
        /// baseline sits at 80% of the height, the strike line 30% above it.
        /// Example: size 3.5 mm, ratio 1 gives "A" 1.75 mm wide and "漢" 3.5 mm wide.
        /// </summary>
        public bool calculate(double scale)
        {
            if (scale > 0 && scale != m_scale)
            {
                m_scale = scale;
                calculated = false;
            }
            if (calculated) return false;
            double h = m_fontHeight < 0 ? -m_fontHeight * m_scale : m_fontHeight / PointInMM;
            double w = h * (m_fontWidth > 0 ? m_fontWidth : 1.0);
            heightCache = h;
            baselineCache = h * 0.8;
            strikelineCache = h * 0.3;
            lineweightCache = h * (((byte)m_style & (byte)FontType.Bold) != 0 ? 0.1 : 0.05);
            avewidthCache = w * 0.5;
            if (string.IsNullOrEmpty(m_string)) widthCache = 0.0;
            else widthCache = IsFullWidth(m_string[0]) ? w : w * 0.5;
            spaceCache = m_charSpace < 0 ? -m_charSpace * m_scale : m_charSpace / PointInMM;
            calculated = true;
            return true;
        }

        /// <summary>CJK, kana, full-width forms and other wide characters.</summary>
        private static bool IsFullWidth(char c)
        {
            return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3)
                || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60)
                || (c >= 0xFFE0 && c <= 0xFFE6) || char.IsSurrogate(c);
        }

        /// <summary>
        /// Maps a glyph outline point (font units, origin at the glyph centre) through the font
        /// transform and moves it to center, giving the 2D point of the stroke.
        /// </summary>
        private unsafe Ge2dPoint c(Ge2dPoint pt, Transform3d* pfont, Ge3dPoint center)
        {
            Ge3dPoint p = new Ge3dPoint(pt.x, pt.y, 0.0);
            if (pfont != null) p = pfont->applyToPoint(p);
            return new Ge2dPoint(p.x + center.x, p.y + center.y);
        }
    }
}
