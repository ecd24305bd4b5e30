/*
 * GraphicsPen holds a pen's dash style, colour, integer width and optional dash pattern, and reads
 * and writes them in two binary formats. Static properties build preset pens, two of them from
 * current system variables. Equality compares style, colour ARGB and width but ignores the dash
 * pattern. writeObject and readObject use a versioned format, while writeToSpeed and readFromSpeed
 * put the fields into a separate byte block that the reader takes in full before parsing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
	public class GraphicsPen : StObject
	{
		#region GraphicsPen variables
		protected PenStyle m_dashStyle;
		protected GbColor m_color;
		protected int m_width;
		protected float[] m_dashPattern;				// dash mode : length of (line , skip)
		#endregion

		#region copy
		/// <summary>
		/// Casts whatever the inherited Clone returns, whereas clone makes a shallow
		/// MemberwiseClone, so reference fields such as the m_dashPattern array are shared with the
		/// source pen.
		/// </summary>
		public GraphicsPen Duplicate()
		{
			GraphicsPen p = (GraphicsPen)Clone();
			return p;
		}
		public GraphicsPen clone()
		{
			return (GraphicsPen)MemberwiseClone();
		}
		#endregion

		#region static GraphicsPen.XXX
		static public GraphicsPen LightGray
		{
			get {
				Color c = Color.LightGray;
				return new GraphicsPen(PenStyle.Solid,c,1);
			}
		}
		static public GraphicsPen Transparent
		{
			get {
				Color c = Color.Transparent;
				return new GraphicsPen(PenStyle.Solid,c,1);
			}
		}
		static public GraphicsPen Selection
		{
			get
			{
				// The colour is an ARGB integer read from the system variable and the width comes
				// from MaskHandlerWidth, both fetched on every access, so each new pen reflects
				// the current settings.
				Color c = Color.FromArgb(GbSystemVariable.GetInt32(GbSystemVariable.flags.SelectionBoundaryColor));
				int w=GbSystemVariable.GetInt32(GbSystemVariable.flags.MaskHandlerWidth);
				GraphicsPen p = new GraphicsPen(PenStyle.Solid, c, w);
				return p;
			}
		}
		static public GraphicsPen Selection2
		{
			get
			{
				Color c = Color.FromArgb(GbSystemVariable.GetInt32(GbSystemVariable.flags.NonSelectColor));
				int w=GbSystemVariable.GetInt32(GbSystemVariable.flags.MaskHandlerWidth);
				GraphicsPen p = new GraphicsPen(PenStyle.Solid, c, w);
				return p;
			}
		}
		static public GraphicsPen Selection3
		{
			get {
				// Color.FromArgb takes alpha, red, green, blue, so this is opaque yellow;
				// Selection4 below is opaque magenta.
				Color c = Color.FromArgb(255, 255, 255, 0);
				GraphicsPen p = new GraphicsPen(PenStyle.Solid, c, 2);

				return p;
			}
		}
		static public GraphicsPen Selection4
		{
			get {
				Color c = Color.FromArgb(255, 255, 0, 255);
				GraphicsPen p = new GraphicsPen(PenStyle.Solid, c, 2);

				return p;
			}
		}
		#endregion

		#region Construct 
		public GraphicsPen(PenStyle style, GbColor color, int width, float[] pattern)
		{
			m_dashStyle = style;
			m_color = color;
			m_width = width;
			m_dashPattern = pattern;
		}
		public GraphicsPen(PenStyle style, GbColor color, int width)
		{
			m_dashStyle = style;
			m_color = color;
			m_width = width;
			m_dashPattern = null;
		}
		public GraphicsPen(PenStyle style, Color color, int width, float[] pattern)
		{
			m_dashStyle = style;
			GbColor c = new GbColor(color);
			m_color = c;
			m_width = width;
			m_dashPattern = pattern;
		}
		public GraphicsPen(PenStyle style, Color color, int width)
		{
			m_dashStyle = style;
			GbColor c = new GbColor(color);
			m_color = c;
			m_width = width;
			m_dashPattern = null;
		}
		public GraphicsPen(GbColor color , int width)
		{
			m_dashStyle = PenStyle.Solid;
			m_color = color;
			m_width = width;
			m_dashPattern = null;
		}
		public GraphicsPen(Color color, int width)
		{
			m_dashStyle = PenStyle.Solid;
			GbColor c = new GbColor(color);
			m_color = c;
			m_width = width;
			m_dashPattern = null;
		}
		public GraphicsPen(GbColor color)
		{
			m_dashStyle = PenStyle.Solid;
			m_color = color;
			// Constructors without a width argument store -100 instead of a real width.
			m_width = -100;
			m_dashPattern = null;

		}
		public GraphicsPen(Color color)
		{
			m_dashStyle = PenStyle.Solid;
			GbColor c = new GbColor(color);
			m_color = c;
			m_width = -100;
			m_dashPattern = null;
		}
		public GraphicsPen()
		{
			m_dashStyle = PenStyle.Solid;
			GbColor c = new GbColor( Color.Black );
			m_color = c;
			m_width = -100;
			m_dashPattern = null;
		}
		#endregion

		#region GraphicsPen's member Access
		public float[] dashPattern
		{
			get { return m_dashPattern; }
			set { m_dashPattern = value; }
		}
		public PenStyle dashStyle
		{
			get { return m_dashStyle; }
			set { m_dashStyle = value; }
		}

		public GbColor color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		public int width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public static bool operator ==(GraphicsPen o1, GraphicsPen o2)
		{
			// When both are null this returns true; when only one is null the next test fails and
			// it returns false.
			if (Object.ReferenceEquals(o1, o2)) return true;
			if (!Object.ReferenceEquals(o1, null) && !Object.ReferenceEquals(o2, null))
			{
				// m_dashPattern is not compared, so two pens that differ only in pattern are
				// equal.
				if (o1.m_dashStyle == o2.m_dashStyle && o1.m_color.ToArgb() == o2.m_color.ToArgb() && o1.m_width == o2.m_width) return true;
			}
			return false;

		}
		public static bool operator !=(GraphicsPen o1, GraphicsPen o2)
		{
			return !(o1 == o2);
		}

		public override bool Equals(Object o)
		{
			GraphicsPen p = o as GraphicsPen;
			if (Object.ReferenceEquals(p, null)) return false;
			return (this==p);
		}

		#endregion

		#region Read & Write
		public override void writeObject(ObjectWriter writer)
		{
			// Version 2 is written; readObject also accepts 0, with a float width, and 1, with an
			// int width and no pattern flag.
			writer.write7BitEncodedInt(2);//version No
			writer.write((System.Byte)(int)m_dashStyle);
			writer.write( m_width);
			m_color.writeTo(writer.writer);
			if (m_dashPattern != null)
			{
				writer.write(true);
				writer.write7BitEncodedInt(m_dashPattern.Length);
				foreach (float v in m_dashPattern)
				{
					writer.write(v);
				}
			}
			else
			{
				writer.write(false);
			}
		}
		public override void readObject(ObjectReader reader)
		{
			int nnn = reader.read7BitEncodedInt();			// Version  No
			m_dashStyle = (PenStyle)reader.readSByte();
			if (nnn==0)
			{
				float ww = reader.readSingle();
				float wwa;
				if (ww < 0) wwa = -ww; else wwa = ww;
				// A version-0 float width is scaled by 100, e.g. 0.5 becomes 50 and -0.25 becomes
				// -25; a magnitude below 0.000001 becomes -1.
				if (wwa < 0.000001)
				{
					m_width = -1;
				}
				else if (ww < 0)
				{
					m_width =(int)(ww * 100.0);
				}
				else
				{
					m_width = (int)(ww * 100.0);
				}
			}
			else
			{
				m_width = reader.readInt32();
			}
			m_color.readFrom(reader.reader);
			// Only version 2 and later carry the pattern flag; for older data m_dashPattern keeps
			// whatever value it already had.
			if (nnn > 1)
			{
				if (reader.readBoolean())
				{
					int count = reader.read7BitEncodedInt();
					if (count < 0) throw new InvalidDataException();
					List<float> pattern = new List<float>();
					for (int i = 0; i < count; ++i)
					{
						pattern.Add(reader.readSingle());
					}
					m_dashPattern = pattern.ToArray();
				}
			}
		}
		public virtual void writeToSpeed(BinaryWriter writer)
		{
			// Fields go into an in-memory buffer first so that StObject.WriteToBlock can write
			// them to the outer writer as one block.
			using (System.IO.MemoryStream m = new System.IO.MemoryStream(96))
			using (BinaryWriter bb = new BinaryWriter(m, StSystem.Encoding))
			{
				bb.Write((System.Byte)(int)m_dashStyle);
				bb.Write(m_width);
				m_color.writeToSpeed(bb);
				if (m_dashPattern != null)
				{
					bb.Write(true);
					StObject.Write7BitEncodedInt(bb, m_dashPattern.Length);
					foreach (float v in m_dashPattern)
					{
						bb.Write(v);
					}
				}
				else
				{
					bb.Write(false);
				}
				StObject.WriteToBlock(bb, writer);
			}
		}



		public virtual void readFromSpeed(BinaryReader reader, GbModel model)
		{
			int c = StObject.Read7BitEncodedInt(reader);
			// The whole block is read from the outer reader up front, so the outer stream ends up
			// just past the block even if parsing stops early.
			using (System.IO.MemoryStream m = new System.IO.MemoryStream(reader.ReadBytes(c)))
			using (BinaryReader bb = new BinaryReader(m, StSystem.Encoding))
			{
				try
				{
					m_dashStyle = (PenStyle)bb.ReadSByte();
					m_width = bb.ReadInt32();
					m_color.readFromSpeed(bb, model);
					if (bb.ReadBoolean())
					{
						int count = StObject.Read7BitEncodedInt(bb);
						// The count is bounded by the bytes left divided by four, so a corrupt
						// count cannot cause a huge allocation; with 12 bytes left, at most 3
						// floats are allowed.
						if (count < 0 || count > (bb.BaseStream.Length - bb.BaseStream.Position) / sizeof(float))
							throw new EndOfStreamException();
						m_dashPattern = new float[count];
						for (int i = 0; i < count; ++i)
						{
							m_dashPattern[i] = bb.ReadSingle();
						}
					}
				}
				catch (EndOfStreamException)
				{
				}
			}
		}
		#endregion
	}
}
