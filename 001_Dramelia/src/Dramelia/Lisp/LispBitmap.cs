/*
 * Wraps a System.Drawing Bitmap as a Lisp object. printOn writes a readable form with the size,
 * bit depth and pixel bytes. writeTo and readFrom store the image as a PNG blob preceded by its
 * byte length, and writeObject and readObject pass the object streams' underlying binary reader or
 * writer to them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
	public class LispBitmap : LispObject
	{
		
		public new LispBitmap copy()
		{
			return (LispBitmap)Clone();
		}
		
		public new LispBitmap clone()
		{
			return (LispBitmap)MemberwiseClone();
		}
		
		//-----------------------------------------------------------------------
		//--  Utility
		//-----------------------------------------------------------------------
		Bitmap m_bitmap;
		
		public Bitmap bitmap
		{
			
			get {
				return m_bitmap;
			}
			
			set {
				m_bitmap = value;
			}
		}
		
		public int Width {
			get {
				// Width and Height read the wrapped bitmap directly, so they throw
				// NullReferenceException while no bitmap is set.
				return m_bitmap.Width;
			}
		}
		
		public int Height {
			get {
				return m_bitmap.Height;
			}
		}
		
		
		public override void printOn(StreamWriter writer) {
			writer.Write("(Bitmap extent: ");
			writer.Write(Convert.ToString(m_bitmap.Width));
		    writer.Write('@');
		    writer.Write(Convert.ToString(m_bitmap.Height));
		    writer.Write(" bitPerPixel: ");
		    // Every pixel format other than 24bpp RGB is printed as 32.
		    if(m_bitmap.PixelFormat==PixelFormat.Format24bppRgb) {
		    	writer.Write("24");
		    } else {
		    	writer.Write("32");
		    }
		    writer.Write(" usingBits: ");
		    LispByteArray.FromPixels(ImageProcessor.GetPixels(m_bitmap)).printOn(writer);
		    writer.Write(')');
		}
		
		public override bool isBitmap() {
			return true;
		}
		
		
		public override void writeObject(ObjectWriter writer) {
			this.writeTo(writer.writer);
		}
		
		public override void readObject(ObjectReader reader) {
			this.readFrom(reader.reader);
		}
		
		
		public override void writeTo(BinaryWriter writer) {
			// BINARY SIZE
			using(MemoryStream stream=ImageProcessor.SaveMemoryStream(m_bitmap, ImageProcessor.ImageType.PNG)) {
				// The length prefix lets readFrom take exactly this many bytes; writeTo and
				// readFrom must keep the same order of prefix then payload.
				StObject.Write7BitEncodedInt(writer, (int)stream.Length);
				writer.Write(stream.ToArray());
			}
		}
		
		public override void readFrom(BinaryReader reader) {
			// Read Size of Bitmap
			int count=StObject.Read7BitEncodedInt(reader);
			using(MemoryStream stream=new MemoryStream(reader.ReadBytes(count))) {
				m_bitmap=ImageProcessor.FromStream(stream);
			}
		}
	}
}
