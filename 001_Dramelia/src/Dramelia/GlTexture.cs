/*
 * Holds a texture image as a System.Drawing Bitmap and a raw pixel buffer, together with blend,
 * transparency and clamp settings. It is built either from a bitmap it takes ownership of, or from
 * a GbMaterial whose texture settings it copies and whose bitmap it only borrows; that second path
 * then calls setTransparentColorAlpha and setColorAlpha after setPixels. EqualsGL compares the
 * stored settings back against a material. postCopy gives a copy its own pixel buffer and, for
 * owned bitmaps, its own bitmap. dispose releases the buffer and any owned bitmap and resets the
 * pointer and ownership flag.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Dramelia.StPL;

namespace Dramelia
{
    public unsafe partial class GlTexture : StObject, IDisposable
    {
        /// <summary>
        /// Disposed together with this texture only while isDisposeBitmap is true; a bitmap taken
        /// from a GbMaterial is only borrowed from that material's texture.
        /// </summary>
        public Bitmap bitmap;
        public GbMaterial material;
        /// <summary>
        /// Zero when there is no pixel data; its byte count is width * height * components, which
        /// postCopy relies on when copying it.
        /// </summary>
        public byte* pixels;
    
        /// <summary>
        /// 255 is the default from init; a value more than 2 below 255 makes setColorAlpha call
        /// setColor.
        /// </summary>
        public byte blendRatio;
        public int transparentColor;
        public byte transparentTolerance;
        public bool isPenetrate;
        /// <summary>
        /// Both clamp flags are set in the constructor to the inverse of the texture's repeatS and
        /// repeatT flags.
        /// </summary>
        public bool isClampS;
        public bool isClampT;

        public int width;
        public int height;
        public bool isDisposeBitmap;
        public GlTexture Duplicate()
        {
            return (GlTexture)Clone();
        }

        /// <summary>
        /// Shallow copy: the result shares the pixels pointer and the bitmap object with this
        /// texture, and postCopy is not run.
        /// </summary>
        public GlTexture clone()
        {
            return (GlTexture)MemberwiseClone();
        }        

        /// <summary>
        /// A copy gets its own pixel buffer, and its own bitmap where the original owns one, so
        /// disposing both frees each once.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();
            if (pixels != null)
            {
                // Example: a 4 x 2 image with 4 components copies 32 bytes.
                ulong size = (ulong)(width * height * components);
                byte* own = (byte*)Module1.c(size);
                Buffer.MemoryCopy(pixels, own, (long)size, (long)size);
                pixels = own;
            }
            // A borrowed bitmap (isDisposeBitmap false) stays shared, since dispose only disposes
            // owned bitmaps.
            if (isDisposeBitmap && bitmap != null)
                bitmap = (Bitmap)bitmap.Clone();
            return this;
        }

        public GlTexture(Bitmap bitmap)
        {
            init();
            width = bitmap.Width;
            height = bitmap.Height;
            this.bitmap = bitmap;
            // The texture now owns the bitmap, so dispose will dispose it.
            isDisposeBitmap = true;
            setPixels(bitmap);
        }

        public GlTexture(GbMaterial material)
        {
            GbTexture gbTexture;
            int num;

            init();
            gbTexture = material.texture;
            bitmap = gbTexture.bitmap.bitmap;
            width = bitmap.Width;
            height = bitmap.Height;
            this.material = material;
            // Scales the 0..1 ratio to a byte by truncation, keeping the low 8 bits: 0.5 gives
            // 127.5, truncated to 127, and 1.0 gives 255.
            blendRatio = (byte)(((int)(gbTexture.blendRatio * 255)) & 0xFF);
            transparentColor = gbTexture.transparentColor.ToArgb();
            transparentTolerance = gbTexture.transparentTolerance;
            isPenetrate = gbTexture.isTransparent;
            isClampS = !gbTexture.repeatS;
            isClampT = !gbTexture.repeatT;
            // The bitmap belongs to the material's texture, so dispose must leave it alone.
            isDisposeBitmap = false;
            setPixels(bitmap);
            // num counts colour components: 3 for 24-bit RGB bitmaps and 4 otherwise;
            // setTransparentColorAlpha runs only in the 3-component case when the texture is
            // transparent.
            num = 4;
            if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
                num = 3;
            if (isPenetrate && num == 3)
                setTransparentColorAlpha();
            setColorAlpha();
        }

        private GlTexture()
        {
            init();
        }

        private void release()
        {
            dispose();
            GC.SuppressFinalize(this);
        }

        private void dispose()
        {
            removeTexture();
            material = null;
            if (pixels != null)
            {
                Module1.e(pixels);
                // The pointer is zeroed here and the ownership flag cleared below, so a second
                // call to dispose skips both branches.
                pixels = (byte*)0;
            }
            // A borrowed bitmap reference is kept as it is.
            if (isDisposeBitmap)
            {
                if (bitmap != null)
                    bitmap.Dispose();
                bitmap = null;
                isDisposeBitmap = false;
            }
        }

        public void removeTexture()
        {
        }

        public void renderOn(GlRenderingContext rc)
        {
        }
        public bool EqualsGL(GbMaterial material)
        {
            GbTexture gbTexture;
            int num, num2;

            gbTexture = material.texture;
            // Compared without the & 0xFF mask the constructor applies, so both sides agree for
            // ratios in 0..1.
            if ((int)blendRatio != (int)(gbTexture.blendRatio * 255))
                return false;
            if (transparentColor != gbTexture.transparentColor.ToArgb())
                return false;
            if (transparentTolerance != gbTexture.transparentTolerance)
                return false;
            if (isPenetrate != gbTexture.isTransparent)
                return false;

            num2 = !gbTexture.repeatS ? 1 : 0;
            if ((isClampS ? 1 : 0) != (int)num2)
                return false;

            num = !gbTexture.repeatT ? 1 : 0;
            if ((isClampT ? 1 : 0) != (int)num)
                return false;
            // Only a texture built from a material also requires that material to match; one built
            // from a bitmap is judged by the fields above alone.
            if (this.material != null && !this.material.EqualsGL(material))
                return false;
            return true;
        }

        public bool isBrendColor()
        {
            double num;
            // blendRatio is a byte, so 255 - blendRatio lies in 0..255 and the sign flip never
            // applies; the result is true exactly when blendRatio is 252 or less (253 gives 2,
            // which is not more than 2).
            num = 255 - blendRatio;
            if (255 - blendRatio < 0.0)
                num = -num;
            if (num > 2.0)
                return true;
            return false;
        }

        public bool isAddColor()
        {
            // Only the RGB bits of emission count, because alpha is masked off.
            if (material != null && (material.emission.ToArgb() & 0xFFFFFF) != 0)
                return true;
            return false;
        }        

        private void init()
        {
            // Leaves width, height, bitmap and material untouched; the constructors set those.
            pixels = (byte*)0;
            blendRatio = 255;
            transparentColor = 0;
            transparentTolerance = 0;
            isPenetrate = false;
            isClampS = false;
            isClampT = false;
        }

        private void setColorAlpha()
        {
            double num;
            int num2, num3, num4;

            // Without a material the colour is 0xFFFFFF and the added colour is 0.
            if (material != null)
                num2 = material.diffuse.ToArgb();
            else
                num2 = 0xFFFFFF;
            if (material != null)
                num3 = material.emission.ToArgb() & 0xFFFFFF;
            else
                num3 = 0;
            // num4 is passed on as the component count: 4 when the texture is transparent, else 3.
            num4 = 3;
            if (isPenetrate)
                num4 = 4;
            num = 255 - blendRatio;
            if (255 - blendRatio < 0.0)
                num = -num;
            // Uses the same threshold as isBrendColor, and the emission test below matches
            // isAddColor.
            if (num > 2.0)
                setColor(num2, num4);
            if (num3 != 0)
                setAddColor(num3, num4);
        }

        private void scaleToPowerOfTwo(int components)
        {
            int num, num2, num5, num7;
            byte* scaled;
            num5 = width;
            // (w - 1) & w is zero only for powers of two and for zero: width 100 gives 99 & 100 =
            // 96, so it becomes Module1.NextPowerOfTwo(100), while 64 gives 0 and is kept.
            if ((width - 1 & width) != 0)
                num = Module1.NextPowerOfTwo(num5);
            else
                num = num5;
            num7 = height;
            if ((height - 1 & height) != 0)
                num2 = Module1.NextPowerOfTwo(num7);
            else
                num2 = num7;
            // Only when a dimension changes is a buffer of num * num2 * components bytes obtained
            // from Module1.c and passed with the old buffer to Module1.a, and the old pointer then
            // handed to Module1.e; width and height then take the new sizes.
            if (width != num || height != num2)
            {
                scaled = (byte*)Module1.c((ulong)(num2 * num * components));
                Module1.a(components == 4 ? 6408u : 6407u, width, height, 5121u,
                    pixels, num, num2, 5121u, scaled);
                Module1.e(pixels);
                pixels = scaled;
                width = num;
                height = num2;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing true, release also suppresses finalization; otherwise only the
            // cleanup runs.
            if (disposing)
            {
                release();
                return;
            }
            dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
