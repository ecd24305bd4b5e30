/*
 * Draws bands of horizontal lines by sweeping GbHatchingLine's pitch grid m_num times, shifting
 * each pass up by m_width. Each band holds m_num lines spaced m_width apart. Its serialized fields
 * follow those of GbHatchingLine.
 */
using System;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// 幅を指定した直線式
	/// </summary>
	public class GbHatchingMultiline : GbHatchingLine
	{
		/// <summary>
		/// Offset between neighbouring lines inside one band.
		/// </summary>
		protected double m_width;
		protected int m_num;


		#region Miscellaneous
		public new GbHatchingMultiline Duplicate()
		{
			return (GbHatchingMultiline)Clone();
		}
		public new GbHatchingMultiline clone()
		{
			return (GbHatchingMultiline)MemberwiseClone();
		}
		#endregion

		#region constructor
		public GbHatchingMultiline(double pitch, double width, int num)
		{
			m_width = width;
			m_num = num;
			// m_pitch is inherited; the parameterless GbHatchingLine constructor runs first and
			// sets it to 0 before this assignment.
			m_pitch = pitch;
		}
		public GbHatchingMultiline()
		{
			m_width = 0.0f;
			m_num = 0;
		}
		#endregion

		#region GbHatching implementation
		public override int type()
		{
			return (int)LstHatch.KHatchMultiline;
		}
		#endregion

		#region Attribute
		public double width
		{
			get
			{
				return m_width;
			}

			set
			{
				m_width = value;
			}
		}
		public int LineCount
		{
			get
			{
				return m_num;
			}

			set
			{
				m_num = value;
			}
		}
		#endregion

		#region StObject implementatio
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);

			writer.write7BitEncodedInt(0); // version
			// Written after GbHatchingLine's pitch as version 0, width, then count; readObject
			// reads them in the same order.
			writer.write(m_width);
			writer.write7BitEncodedInt(m_num);
		}
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			int version = reader.read7BitEncodedInt();
			m_width = reader.readDouble();
			m_num = reader.read7BitEncodedInt();
		}
		#endregion

		#region protected Method
		protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
		{
			Ge2dPoint sp = min;
			sp.y = GetStartPosition(ref sp, m_pitch, false);

			// Example: pitch 10, width 1 and num 3 from start y 0 give passes at 0, 1 and 2, so
			// lines fall at 0, 1, 2, 10, 11, 12 and so on. A num of zero or less adds nothing.
			// Each pass stops at max.y on its own, so a shifted pass can end one line sooner.
			for (int k = 0; k < m_num; ++k)
			{
				expandLine(buffer, poly2D, ref sp, ref max, m_pitch, false);
				sp.y = m_width + sp.y;
			}
		}
		#endregion
	}
}
