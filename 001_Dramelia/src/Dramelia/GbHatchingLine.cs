/*
 * Fills an outline with lines of constant y spaced m_pitch apart and aligned to multiples of the
 * pitch from the origin. The pitch is stored after the base hatch fields.
 */
using System;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// Directional line expansion
	/// </summary>
	public class GbHatchingLine : GbHatching
	{
		/// <summary>
		/// Spacing between lines; with the default of 0, expand_ draws nothing because expandLine
		/// returns at once.
		/// </summary>
		protected double m_pitch;

		#region Miscellaneous
		public new GbHatchingLine Duplicate()
		{
			return (GbHatchingLine)Clone();
		}
		public new GbHatchingLine clone()
		{
			return (GbHatchingLine)MemberwiseClone();
		}
		#endregion

		#region constructor
		public GbHatchingLine(double pitch)
		{
			m_pitch = pitch;
		}
		public GbHatchingLine()
		{
			m_pitch = (0.0f);
		}
		#endregion

		#region GbHatching implementation
		public override int type()
		{
			return (int)LstHatch.kHatchLine;
		}
		#endregion

		#region Attribute
		/// <summary>
		/// 幅を取得
		/// </summary>
		public double pitch
		{
			get
			{
				return m_pitch;
			}

			set
			{
				m_pitch = value;
			}
		}
		#endregion

		#region StObject implementatio
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);

			// Version 0 then pitch; GbHatchingMultiline writes its own fields after these.
			writer.write7BitEncodedInt(0); // version
			writer.write(m_pitch);
		}
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			int version = reader.read7BitEncodedInt();
			m_pitch = reader.readDouble();
		}
		#endregion

		#region protected Method
		protected override void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max)
		{
			Ge2dPoint sp = min;
			// Only y is moved onto the pitch grid; x keeps min.x so each line spans the full box
			// width.
			sp.y = GetStartPosition(ref sp, m_pitch, false);

			expandLine(buffer, poly2D, ref sp, ref max, m_pitch, false);
		}
		#endregion
	}
}
