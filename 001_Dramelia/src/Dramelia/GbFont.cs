/*
 * Holds a font description (face name, height, style) and turns it into a rotated GDI font handle.
 * create builds a .NET Font in pixel units to fill a LOGFONT, then overrides the height and
 * rotation before calling CreateFontIndirect.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dramelia
{
    // 文字表示用のフォント (名前、高さ、スタイル)
    public class GbFont
    {
        protected string m_name;
        protected double m_height;
        protected FontStyle m_style;

        public GbFont(string name, double height, FontStyle style)
        {
            m_name = name;
            m_height = height;
            m_style = style;
        }

        public GbFont(string name, double height) : this(name, height, FontStyle.Regular)
        {
        }

        public string name { get { return m_name; } set { m_name = value; } }
        public double height { get { return m_height; } set { m_height = value; } }
        public FontStyle style { get { return m_style; } set { m_style = value; } }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class LOGFONT
        {
            public int lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight;
            public byte lfItalic, lfUnderline, lfStrikeOut, lfCharSet, lfOutPrecision, lfClipPrecision, lfQuality, lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFontIndirect([In] LOGFONT lf);

        // GDI font for the device context: height in pixels times scale, turned by angle
        // (radians, anticlockwise). The caller deletes it.
        public IntPtr create(IntPtr hdc, double scale, double angle)
        {
            // The size is never below one pixel, and a negative scale still gives a positive size:
            // height 2.5 at scale -4 gives 10 px.
            float px = (float)Math.Max(1.0, Math.Abs(m_height * scale));
            using (Font f = new Font(string.IsNullOrEmpty(m_name) ? FontFamily.GenericSansSerif.Name : m_name, px, m_style, GraphicsUnit.Pixel))
            {
                LOGFONT lf = new LOGFONT();
                f.ToLogFont(lf);
                // A negative lfHeight asks GDI to match the character height rather than the cell
                // height, so 10 px gives -10.
                lf.lfHeight = -(int)Math.Round(px);
                // GDI takes angles in tenths of a degree: π/2 radians gives 900, the text running
                // upwards.
                lf.lfEscapement = lf.lfOrientation = (int)Math.Round(angle * 1800.0 / Math.PI);
                return CreateFontIndirect(lf);
            }
        }
    }
}
