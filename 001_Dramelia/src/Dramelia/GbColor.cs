/*
 * Wraps a System.Drawing color together with a ColorType tag, so that one value can stand for a
 * literal color or for the sentinels ByLayer, ByClass and Background. Equality and hashing take
 * both the ARGB value and the tag into account. Static helpers convert between RGB and the HSB,
 * HSV and HSL models. HSB hue is in fractions of a turn, while the HSV and HSL helpers use
 * degrees. Two binary formats persist the color: writeTo/readFrom use a version number, and
 * writeToSpeed/readFromSpeed use a length-prefixed block.
 */
namespace Dramelia
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Dramelia.StPL;
    using System.IO;

    public struct GbColor : IEquatable<GbColor>
    {
        /// <summary>
        /// Shared sentinels, assigned in the static constructor. ByLayer, ByClass and Background
        /// all hold black and differ only by their tag.
        /// </summary>
        public static GbColor ByLayer;
        public static GbColor ByClass;
        public static GbColor Transparent;
        public static GbColor Background;
        /// <summary>
        /// The color data. For the sentinel tags it is carried along but is not what the tag means.
        /// </summary>
        private Color m_color;
        private ColorType m_type;

        /// <summary>
        /// Color.FromArgb throws ArgumentException if any component is outside 0..255.
        /// </summary>
        public GbColor(int a, int r, int g, int b)
        {
            this.m_type = ColorType.Normal;
            Color local1 = Color.FromArgb(a, r, g, b);
            this.m_color = local1;
        }

        public GbColor(int r, int g, int b)
        {
            this.m_type = ColorType.Normal;
            Color local1 = Color.FromArgb(r, g, b);
            this.m_color = local1;
        }

        /// <summary>
        /// Takes a packed 32-bit ARGB value with alpha in the top byte, so 0xFF0000FF is opaque
        /// blue.
        /// </summary>
        public GbColor(int argb)
        {
            this.m_type = ColorType.Normal;
            Color local1 = Color.FromArgb(argb);
            this.m_color = local1;
        }

        public GbColor(Color color, ColorType type)
        {
            this.m_color = color;
            this.m_type = type;
        }

        public GbColor(Color color)
        {
            this.m_color = color;
            this.m_type = ColorType.Normal;
        }

        public byte Alpha
        {
            get
            {
                return this.m_color.A;
            }
        }

        public byte Red
        {
            get
            {
                return this.m_color.R;
            }
        }

        public byte Green
        {
            get
            {
                return this.m_color.G;
            }
        }

        public byte Blue
        {
            get
            {
                return this.m_color.B;
            }
        }

        /// <summary>
        /// The MarshalAs attributes make these booleans marshal as one byte when called across
        /// interop.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isByLayer()
        {
            return this.m_type == ColorType.ByLayer;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isByClass()
        {
            return this.m_type == ColorType.ByClass;
        }

        /// <summary>
        /// Unlike the other checks, this looks only at alpha, not at the tag. Any fully transparent
        /// color counts, including the Transparent sentinel.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isTransparent()
        {
            return this.m_color.A == 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isBackground()
        {
            return this.m_type == ColorType.Background;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(GbColor o1, GbColor o2)
        {
            return o1.Equals(o2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(GbColor o1, GbColor o2)
        {
            return !o1.Equals(o2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Equals(GbColor o)
        {
            int result;
            // Compares packed ARGB integers rather than Color.Equals, which also compares
            // named-color state. A named Color.Red therefore equals FromArgb(255, 255, 0, 0) here,
            // as long as the tags also match.
            if ((this.m_color.ToArgb() == o.m_color.ToArgb()) && (this.m_type == o.m_type))
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
            return (byte) result != 0;
        }

        public override int GetHashCode()
        {
            // Mixes the ARGB value with a constant, multiplies, then XORs in the tag. This keeps
            // sentinels holding the same color apart in hash tables, consistent with Equals.
            ulong hash = ((ulong) this.m_color.ToArgb()) ^ 36342608889142559UL;
            return ((int) this.m_type) ^ ((int) (hash * 0x1000193));
        }

        public Color ToColor()
        {
            return this.m_color;
        }

        public int ToArgb()
        {
            return this.m_color.ToArgb();
        }

        /// <summary>
        /// Gives the same result as the GbColor(int) constructor, built by assigning the fields
        /// directly.
        /// </summary>
        public static GbColor FromArgb(int argb)
        {
            GbColor color1;
            Color color2 = Color.FromArgb(argb);
            color1.m_color = color2;
            color1.m_type = ColorType.Normal;
            return color1;
        }

        /// <summary>
        /// Outputs b as max/255 and s as (max-min)/max, both in 0..1, and h as a fraction of a turn
        /// in [0,1). For example, (255,128,0) gives b=1 and s=1. Red is the max, so h =
        /// blueDistance - greenDistance = 1 - 127/255 ≈ 0.502, and dividing by 6 gives ≈ 0.084.
        /// </summary>
        public static void RGBtoHSB(Color rgb, ref double h, ref double s, ref double b)
        {
            int red = rgb.R;
            int green = rgb.G;
            int blue = rgb.B;
            int max = (red > green) ? red : green;
            if (blue > max)
            {
                max = blue;
            }
            int min = (red < green) ? red : green;
            if (blue < min)
            {
                min = blue;
            }
            double maxValue = max;
            b = maxValue / 255.0;
            // Black has max 0, so saturation is set to 0 directly instead of dividing by zero.
            if (max != 0)
            {
                s = (max - min) / maxValue;
            }
            else
            {
                s = 0.0;
            }
            double absSaturation = (s < 0.0) ? -s : s;
            // Grays have no hue, so h is pinned to 0. This also keeps range, which would be 0, out
            // of the divisions below.
            if (absSaturation < 1E-06)
            {
                h = 0.0;
            }
            else
            {
                double range = max - min;
                double redDistance = (max - red) / range;
                double greenDistance = (max - green) / range;
                double blueDistance = (max - blue) / range;
                if (red == max)
                {
                    h = blueDistance - greenDistance;
                }
                else if (green == max)
                {
                    h = (redDistance + 2.0) - blueDistance;
                }
                else
                {
                    h = (greenDistance + 4.0) - redDistance;
                }
                double hue = h / 6.0;
                h = hue;
                // A negative result only comes from the red branch when green < blue, so adding
                // one turn wraps it back into [0,1).
                if (hue < 0.0)
                {
                    h = hue + 1.0;
                }
            }
        }

        /// <summary>
        /// Outputs v and s in 0..1 and h in degrees [0,360). For example, (0,0,255) gives v=1, s=1
        /// and delta=1. Only blue matches max, so h = (0-0)/1 + 4 = 4, which becomes 240.
        /// </summary>
        public static void RGBtoHSV(Color rgb, ref double h, ref double s, ref double v)
        {
            double red = (uint)rgb.R / 255.0;
            double green = (uint)rgb.G / 255.0;
            double blue = (uint)rgb.B / 255.0;
            double max;
            if (red >= green)
            {
                max = red;
            }
            else
            {
                max = green;
            }
            if (blue > max)
            {
                max = blue;
            }
            double min = (red <= green) ? red : green;
            if (blue < min)
            {
                min = blue;
            }
            // h and s start at 0 so that grays and black leave every early-exit branch with hue 0.
            h = 0.0;
            s = 0.0;
            v = max;
            double delta = max - min;
            double absMax = (max < 0.0) ? -max : max;
            if (absMax < 1E-06)
            {
                s = 0.0;
            }
            else
            {
                s = delta / max;
            }
            double absSaturation = (s < 0.0) ? -s : s;
            if (absSaturation < 1E-06)
            {
                s = 0.0;
            }
            else
            {
                double absDelta = (delta < 0.0) ? -delta : delta;
                if (absDelta >= 1E-06)
                {
                    double redDiff = red - max;
                    double absRedDiff = (redDiff < 0.0) ? -redDiff : redDiff;
                    // Each channel is compared to max with a tolerance of 1e-6 instead of ==. Red
                    // is tested first, so when channels tie for max the earlier one picks the
                    // formula.
                    if (absRedDiff < 1E-06)
                    {
                        h = (green - blue) / delta;
                    }
                    else
                    {
                        double greenDiff = green - max;
                        double absGreenDiff = (greenDiff < 0.0) ? -greenDiff : greenDiff;
                        if (absGreenDiff < 1E-06)
                        {
                            h = ((blue - red) / delta) + 2.0;
                        }
                        else
                        {
                            double blueDiff = blue - max;
                            double absBlueDiff = (blueDiff < 0.0) ? -blueDiff : blueDiff;
                            if (absBlueDiff < 1E-06)
                            {
                                h = ((red - green) / delta) + 4.0;
                            }
                        }
                    }
                    double hue = h * 60.0;
                    h = hue;
                    if (hue < 0.0)
                    {
                        h = hue + 360.0;
                    }
                }
            }
        }

        /// <summary>
        /// Lightness is the mean of max and min. Saturation divides delta by sum or by 2-sum
        /// depending on which half lightness falls in. For example, (255,255,128) gives min ≈
        /// 0.502, l ≈ 0.751 and s = 0.498/0.498 = 1. Red matches max first, so h = (1-0.502)/0.498
        /// = 1, which becomes 60.
        /// </summary>
        public static void RGBtoHSL(Color rgb, ref double h, ref double s, ref double l)
        {
            double red = (uint)rgb.R / 255.0;
            double green = (uint)rgb.G / 255.0;
            double blue = (uint)rgb.B / 255.0;
            double max;
            if (red >= green)
            {
                max = red;
            }
            else
            {
                max = green;
            }
            if (blue > max)
            {
                max = blue;
            }
            double min = (red <= green) ? red : green;
            if (blue < min)
            {
                min = blue;
            }
            h = 0.0;
            s = 0.0;
            double sum = min + max;
            double lightness = sum * 0.5;
            l = lightness;
            double delta = max - min;
            double absDelta = (delta < 0.0) ? -delta : delta;
            // When max equals min, both h and s stay at their initial 0 and only l is meaningful.
            if (absDelta >= 1E-06)
            {
                if (lightness <= 0.5)
                {
                    s = delta / sum;
                }
                else
                {
                    s = delta / (2.0 - sum);
                }
                double redDiff = red - max;
                double absRedDiff = (redDiff < 0.0) ? -redDiff : redDiff;
                if (absRedDiff < 1E-06)
                {
                    h = (green - blue) / delta;
                }
                else
                {
                    double greenDiff = green - max;
                    double absGreenDiff = (greenDiff < 0.0) ? -greenDiff : greenDiff;
                    if (absGreenDiff < 1E-06)
                    {
                        h = ((blue - red) / delta) + 2.0;
                    }
                    else
                    {
                        double blueDiff = blue - max;
                        double absBlueDiff = (blueDiff < 0.0) ? -blueDiff : blueDiff;
                        if (absBlueDiff < 1E-06)
                        {
                            h = ((red - green) / delta) + 4.0;
                        }
                    }
                }
                double hue = h * 60.0;
                h = hue;
                if (hue < 0.0)
                {
                    h = hue + 360.0;
                }
            }
        }

        /// <summary>
        /// h is read as a fraction of a turn, matching RGBtoHSB, and s and b are expected in 0..1.
        /// For example, h=0.25, s=1, b=1 gives sector 1.5, fraction 0.5, p=0 and q=0.5. Case 1 then
        /// yields (127, 255, 0), because the int casts truncate 127.5.
        /// </summary>
        public static Color HSBtoRGB(double h, double s, double b)
        {
            int rd;
            int gr;
            int bl;
            rd = 0;
            gr = 0;
            bl = 0;
            double absSaturation;
            if (s < 0.0)
            {
                absSaturation = -s;
            }
            else
            {
                absSaturation = s;
            }
            // Zero saturation returns a gray with all three channels equal to b*255.
            if (absSaturation < 1E-06)
            {
                int gray = (int)(b * 255.0);
                bl = gray;
                rd = gray;
                gr = gray;
            }
            else
            {
                // Subtracting the floor keeps only the fractional turn, so h=1.25 and h=-0.75 both
                // act as 0.25. The sector therefore stays in [0,6) and the switch covers every
                // case.
                double sector = (h - System.Math.Floor(h)) * 6.0;
                double fraction = sector - System.Math.Floor(sector);
                double p = (1.0 - s) * b;
                double q = (1.0 - (fraction * s)) * b;
                double t = (1.0 - ((1.0 - fraction) * s)) * b;
                switch ((int)sector)
                {
                    case 0:
                    {
                        rd = (int)(b * 255.0);
                        gr = (int)(t * 255.0);
                        bl = (int)(p * 255.0);
                        break;
                    }
                    case 1:
                    {
                        rd = (int)(q * 255.0);
                        gr = (int)(b * 255.0);
                        bl = (int)(p * 255.0);
                        break;
                    }
                    case 2:
                    {
                        rd = (int)(p * 255.0);
                        gr = (int)(b * 255.0);
                        bl = (int)(t * 255.0);
                        break;
                    }
                    case 3:
                    {
                        rd = (int)(p * 255.0);
                        gr = (int)(q * 255.0);
                        bl = (int)(b * 255.0);
                        break;
                    }
                    case 4:
                    {
                        rd = (int)(t * 255.0);
                        gr = (int)(p * 255.0);
                        bl = (int)(b * 255.0);
                        break;
                    }
                    case 5:
                    {
                        rd = (int)(b * 255.0);
                        gr = (int)(p * 255.0);
                        bl = (int)(q * 255.0);
                        break;
                    }
                }
            }
            return Color.FromArgb(rd, gr, bl);
        }

        /// <summary>
        /// l and s are clamped to 0..1 and h is wrapped into [0,360) before use. For example, h=0,
        /// s=1, l=0.5 gives cmin=0 and cmax=1. Red samples HtoV at 120 and gets 1, green samples it
        /// at 0 and gets 0, and blue samples it at 240 and gets 0, so the result is (255,0,0).
        /// </summary>
        public static Color HSLtoRGB(double h, double s, double l)
        {
            int rd;
            int gr;
            int bl;
            double cmin;
            double cmax;
            if (l < 0.0)
            {
                l = 0.0;
            }
            else if (l > 1.0)
            {
                l = 1.0;
            }
            if (s < 0.0)
            {
                s = 0.0;
            }
            else if (s > 1.0)
            {
                s = 1.0;
            }
            // C# % keeps the sign of the dividend, so -30 % 360 is -30. The following step is what
            // brings it up to 330.
            h = h % 360.0;
            if (h < 0.0)
            {
                h = h + 360.0;
            }
            // cmin and cmax are the smallest and largest channel values for this lightness and
            // saturation. Their mean is always l.
            if (l <= 0.5)
            {
                double low = (1.0 - s) * l;
                cmin = low;
                cmax = (l * 2.0) - low;
            }
            else
            {
                double high = ((1.0 - s) * l) + s;
                cmax = high;
                cmin = (l * 2.0) - high;
            }
            // The three channels sample the same hue-to-value curve 120 degrees apart, offset for
            // red and blue.
            int redValue = (int)(HtoV(h + 120.0, cmin, cmax) * 255.0);
            int greenValue = (int)(HtoV(h, cmin, cmax) * 255.0);
            int blueValue = (int)(HtoV(h - 120.0, cmin, cmax) * 255.0);
            rd = redValue;
            gr = greenValue;
            bl = blueValue;
            return Color.FromArgb(rd, gr, bl);
        }

        /// <summary>
        /// Piecewise curve over hue: it rises linearly from cmin to cmax across [0,60), holds cmax
        /// across [60,180), and falls back to cmin across [180,240). Everywhere else it returns
        /// cmin. For example, h=30 with cmin=0 and cmax=1 returns 0.5.
        /// </summary>
        public static double HtoV(double h, double cmin, double cmax)
        {
            h = h % 360.0;
            if (h < 0.0)
            {
                h = h + 360.0;
            }
            if (h < 60.0)
            {
                return ((((cmax - cmin) * h) / 60.0) + cmin);
            }
            if ((h >= 60.0) && (h < 180.0))
            {
                return cmax;
            }
            if ((h >= 180.0) && (h < 240.0))
            {
                return ((((cmax - cmin) * (240.0 - h)) / 60.0) + cmin);
            }
            return cmin;
        }

        /// <summary>
        /// Layout is a version number (currently 1), the ARGB value as an Int32, and the tag as one
        /// byte. readFrom expects this exact order.
        /// </summary>
        public void writeTo(BinaryWriter writer)
        {
            StObject.WriteVersionNumber(writer, 1);
            writer.Write(this.m_color.ToArgb());
            writer.Write((byte) this.m_type);
        }

        public void readFrom(BinaryReader reader)
        {
            int version = StObject.ReadVersionNumber(reader);
            int typeValue;
            Color color1 = Color.FromArgb(reader.ReadInt32());
            this.m_color = color1;
            // The tag is written as a byte but read as a signed byte, so values above 127 come
            // back negative before the cast.
            typeValue = reader.ReadSByte();
            this.m_type = (ColorType) typeValue;
            // Data written under version 0 used tag value 1 for what is now Background, so that
            // value is remapped. Newer versions take the tag as stored.
            if ((version == 0) && (((sbyte) typeValue) == 1))
            {
                this.m_type = ColorType.Background;
            }
        }

        /// <summary>
        /// The ARGB value and the tag are first written into a separate in-memory buffer.
        /// StObject.WriteToBlock then transfers that buffer to the outer writer.
        /// </summary>
        public void writeToSpeed(BinaryWriter writer)
        {
            using (MemoryStream stream = new MemoryStream(0x60))
            {
                using (BinaryWriter blockWriter = new BinaryWriter(stream, StSystem.Encoding))
                {
                    blockWriter.Write(this.m_color.ToArgb());
                    blockWriter.Write((byte) this.m_type);
                    StObject.WriteToBlock(blockWriter, writer);
                }
            }
        }

        /// <summary>
        /// Reads a 7-bit-encoded length and then exactly that many bytes, so the outer reader
        /// always advances past the whole block, even if the fields inside are cut short.
        /// </summary>
        public void readFromSpeed(BinaryReader reader, GbModel model)
        {
            int length = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream stream = new MemoryStream(reader.ReadBytes(length)))
            {
                using (BinaryReader blockReader = new BinaryReader(stream, StSystem.Encoding))
                {
                    // If the block is shorter than expected, the end-of-stream error is ignored.
                    // Any field not yet read keeps its previous value, so a block holding only the
                    // color updates m_color but leaves m_type unchanged.
                    try
                    {
                        Color color1 = Color.FromArgb(blockReader.ReadInt32());
                        this.m_color = color1;
                        this.m_type = (ColorType) blockReader.ReadSByte();
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs once before the sentinels are first used. Transparent is a Normal color with alpha
        /// 0, unlike the other three, which are identified by their tag.
        /// </summary>
        static GbColor()
        {
            ByLayer = new GbColor(Color.Black, ColorType.ByLayer);
            ByClass = new GbColor(Color.Black, ColorType.ByClass);
            Transparent = new GbColor(Color.Transparent, ColorType.Normal);
            Background = new GbColor(Color.Black, ColorType.Background);
        }
    }
}
