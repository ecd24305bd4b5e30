/*
 * Loads, encodes and edits System.Drawing bitmaps. Loading copies the decoded image into a new
 * Bitmap, so no file or stream stays tied to it. Pixel access goes through GetPixels, which locks
 * the bitmap as 32-bit ARGB and returns one int per pixel. IsUseAlphaChannel scans that array, and
 * SetAlpha edits it and writes it back under a second lock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Dramelia.StPL
{
    // 画像の読み書きと画素操作 (System.Drawing)
    public static class ImageProcessor
    {
        public enum ImageType
        {
            PNG = 0,
            BMP = 1,
            JPEG = 2
        }

        // The image is copied out, so the stream may be closed afterwards.
        public static Bitmap FromStream(Stream stream)
        {
            using (Image img = Image.FromStream(stream))
                return new Bitmap(img);
        }

        // The file is not kept open.
        public static Bitmap FromFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                return FromStream(fs);
        }

        // Encoded image, positioned at its start.
        public static MemoryStream SaveMemoryStream(Bitmap bitmap, ImageType type)
        {
            MemoryStream ms = new MemoryStream();
            // Any ImageType value other than BMP or JPEG, including an undefined one, is encoded
            // as PNG.
            bitmap.Save(ms, type == ImageType.BMP ? ImageFormat.Bmp : type == ImageType.JPEG ? ImageFormat.Jpeg : ImageFormat.Png);
            ms.Position = 0;
            return ms;
        }

        public static Bitmap As32Bit(Bitmap bitmap)
        {
            // Drawing into a new Format32bppArgb bitmap converts any source format and leaves the
            // source untouched; the caller owns the result.
            Bitmap r = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(r))
                g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return r;
        }

        // ARGB values row by row from the top.
        public static int[] GetPixels(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            int[] pixels = new int[w * h];
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < h; y++)
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * w, w);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return pixels;
        }

        // True when the format carries alpha and some pixel is not fully opaque.
        public static bool IsUseAlphaChannel(Bitmap bitmap)
        {
            if (bitmap == null || !Image.IsAlphaPixelFormat(bitmap.PixelFormat))
                return false;
            foreach (int p in GetPixels(bitmap))
                if (((uint)p >> 24) != 0xFF)
                    return true;
            return false;
        }

        // Alpha of each pixel taken from the brightness of the same pixel of the mask (32-bit target).
        public static void SetAlpha(this Bitmap bitmap, Bitmap mask)
        {
            int w = Math.Min(bitmap.Width, mask.Width), h = Math.Min(bitmap.Height, mask.Height);
            int[] src = GetPixels(bitmap), m = GetPixels(mask);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int c = m[y * mask.Width + x];
                    // Alpha is the plain mean of red, green and blue, so a pure red mask pixel
                    // (255, 0, 0) gives alpha 85.
                    int a = (((c >> 16) & 0xFF) + ((c >> 8) & 0xFF) + (c & 0xFF)) / 3;
                    // Each array is indexed with its own bitmap's width, and pixels outside the
                    // shared w by h area keep their alpha.
                    int i = y * bitmap.Width + x;
                    src[i] = (src[i] & 0x00FFFFFF) | (a << 24);
                }
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Every row is written back, including unchanged ones, because src holds the whole
                // bitmap.
                for (int y = 0; y < bitmap.Height; y++)
                    Marshal.Copy(src, y * bitmap.Width, IntPtr.Add(data.Scan0, y * data.Stride), bitmap.Width);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
