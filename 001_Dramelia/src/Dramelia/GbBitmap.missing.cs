/*
 * Copies a native renderer image, pixel by pixel, into a new 32-bit ARGB bitmap, widening 1-, 2-
 * and 3-byte pixels to four bytes.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Dramelia
{
    public partial class GbBitmap
    {
        // Copies a native renderer image (BGR or BGRA rows, top first) into a new bitmap; null
        // for a null or empty image.
        public static unsafe Bitmap FromRFImage(RFImage* image)
        {
            if (image == null || image->pixels == null || image->width <= 0 || image->height <= 0)
                return null;
            int bpp = image->bytesPerPixel;
            Bitmap bmp = new Bitmap(image->width, image->height, PixelFormat.Format32bppArgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, image->width, image->height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < image->height; y++)
                {
                    // Source rows are packed at width times bpp bytes, and the long cast keeps the
                    // offset from overflowing int on large images. Destination rows step by the
                    // bitmap's Stride.
                    byte* src = image->pixels + (long)y * image->width * bpp;
                    byte* dst = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (int x = 0; x < image->width; x++, src += bpp, dst += 4)
                    {
                        // With one byte per pixel, that byte fills blue, green and red: a gray 128
                        // becomes (128,128,128) with alpha 255.
                        byte g = bpp >= 2 ? src[1] : src[0];
                        byte r = bpp >= 3 ? src[2] : src[0];
                        dst[0] = src[0];
                        dst[1] = g;
                        dst[2] = r;
                        dst[3] = bpp >= 4 ? src[3] : (byte)255;
                    }
                }
            }
            finally
            {
                // The unlock sits in finally, so the bitmap's bits are released even when the copy
                // throws.
                bmp.UnlockBits(data);
            }
            return bmp;
        }
    }
}
