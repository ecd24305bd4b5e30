/*
 * Holds an image as row-major ARGB ints together with its width, height and bit depth, and turns
 * it into a GDI+ Bitmap one pixel at a time.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Dramelia.Lisp
{
    /// <summary>
    /// A pixel image read from the literal form "Image extent: ...": width x height ARGB ints,
    /// row by row. 24-bit pixels carry no alpha and are opaque.
    /// </summary>
    public class LispImage : LispObject
    {
        protected int m_width;
        protected int m_height;
        protected int m_bitsPerPixel;
        /// <summary>
        /// Pixel (x, y) sits at index y * width + x; in a 3 by 2 image, (2, 1) is index 5.
        /// </summary>
        protected int[] m_pixels;

        public LispImage()
        {
            m_pixels = new int[0];
        }

        public LispImage(int width, int height, int bitsPerPixel)
            : this(width, height, bitsPerPixel, new int[width * height])
        {
        }

        public LispImage(int width, int height, int bitsPerPixel, int[] pixels)
        {
            m_width = width;
            m_height = height;
            m_bitsPerPixel = bitsPerPixel;
            // The given array is kept, not copied, so later writes to it change this image.
            m_pixels = pixels;
        }

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public int bitsPerPixel { get { return m_bitsPerPixel; } }

        public int this[int x, int y]
        {
            get { return m_pixels[y * m_width + x]; }
            set { m_pixels[y * m_width + x] = value; }
        }

        public Bitmap bitmap()
        {
            // Only a depth of exactly 24 is treated as having no alpha; any other value makes a
            // 32-bit ARGB bitmap that uses the stored alpha.
            bool rgb = m_bitsPerPixel == 24;
            Bitmap bitmap = new Bitmap(m_width, m_height, rgb ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb);
            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                {
                    int p = m_pixels[y * m_width + x];
                    // For 24-bit images the alpha byte is forced to 255, so 0x00112233 becomes the
                    // opaque 0xFF112233.
                    bitmap.SetPixel(x, y, Color.FromArgb(rgb ? (int)(p | 0xFF000000) : p));
                }
            }
            return bitmap;
        }

        public override bool isBitmap()
        {
            return true;
        }
    }
}
