using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dramelia
{
    /// <summary>
    /// Pixel preparation of GlTexture: the bitmap is copied into native memory as GL_RGB bytes,
    /// or GL_RGBA when the texture is see-through, bottom row first (GL's texture origin), then
    /// scaled to power-of-two sides.
    /// </summary>
    public unsafe partial class GlTexture
    {
        /// <summary>Bytes per pixel of the pixel buffer: 4 when the texture is see-through, else 3.</summary>
        public int components { get { return isPenetrate ? 4 : 3; } }

        /// <summary>Copies the bitmap's pixels into the pixel buffer (replacing any held before).</summary>
        public void setPixels(Bitmap image)
        {
            if (pixels != null)
            {
                Module1.e(pixels);
                pixels = (byte*)0;
            }
            width = image.Width;
            height = image.Height;
            int comps = components;
            pixels = (byte*)Module1.c((ulong)(width * height * comps));
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    byte* src = (byte*)data.Scan0 + (long)data.Stride * (height - 1 - y);
                    byte* dst = pixels + (long)y * width * comps;
                    for (int x = 0; x < width; x++, src += 4, dst += comps)
                    {
                        dst[0] = src[2];
                        dst[1] = src[1];
                        dst[2] = src[0];
                        if (comps == 4) dst[3] = src[3];
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
            scaleToPowerOfTwo(comps);
        }

        /// <summary>
        /// Makes the pixels within transparentTolerance of transparentColor (on each of R, G and B)
        /// fully transparent and all others opaque. Needs the 4-byte (see-through) layout.
        /// </summary>
        public void setTransparentColorAlpha()
        {
            if (pixels == null || components != 4) return;
            int r = (transparentColor >> 16) & 0xff, g = (transparentColor >> 8) & 0xff, b = transparentColor & 0xff;
            int tol = transparentTolerance;
            byte* p = pixels;
            for (int i = width * height; i > 0; i--, p += 4)
            {
                bool clear = Math.Abs(p[0] - r) <= tol && Math.Abs(p[1] - g) <= tol && Math.Abs(p[2] - b) <= tol;
                p[3] = clear ? (byte)0 : (byte)255;
            }
        }

        /// <summary>
        /// Blends every pixel with the colour argb by blendRatio: blendRatio/255 of the texture
        /// and the rest of the colour (255 keeps the texture). comps is the bytes per pixel.
        /// </summary>
        public void setColor(int argb, int comps)
        {
            if (pixels == null) return;
            int r = (argb >> 16) & 0xff, g = (argb >> 8) & 0xff, b = argb & 0xff;
            int k = blendRatio, rest = 255 - blendRatio;
            byte* p = pixels;
            for (int i = width * height; i > 0; i--, p += comps)
            {
                p[0] = (byte)((p[0] * k + r * rest) / 255);
                p[1] = (byte)((p[1] * k + g * rest) / 255);
                p[2] = (byte)((p[2] * k + b * rest) / 255);
            }
        }

        /// <summary>Adds the colour rgb (an emission) to every pixel, each channel capped at 255.</summary>
        public void setAddColor(int rgb, int comps)
        {
            if (pixels == null) return;
            int r = (rgb >> 16) & 0xff, g = (rgb >> 8) & 0xff, b = rgb & 0xff;
            byte* p = pixels;
            for (int i = width * height; i > 0; i--, p += comps)
            {
                p[0] = (byte)Math.Min(255, p[0] + r);
                p[1] = (byte)Math.Min(255, p[1] + g);
                p[2] = (byte)Math.Min(255, p[2] + b);
            }
        }
    }
}
