/*
 * Hatch variant that carries only an integer gradation type, reports LstHatch.kHatchGradation and
 * stores the type after the base hatch fields. It remains abstract and supplies no expand_.
 */
using System;
using Dramelia.StPL;

namespace Dramelia
{
	public abstract class GbHatchingGradation : GbHatching
	{
		protected int m_gradationType;

		#region constructor
		public GbHatchingGradation()
		{
			m_gradationType = 0;
		}
		#endregion

		#region Miscellaneous
		public new GbHatchingGradation Duplicate()
		{
			return (GbHatchingGradation)Clone();
		}
		/// <summary>
		/// Shallow copy that shares the base frame and arrays; see GbHatching.clone.
		/// </summary>
		public new GbHatchingGradation clone()
		{
			return (GbHatchingGradation)MemberwiseClone();
		}
		#endregion

		#region GbHatching implementation
		public override int type()
		{
			return (int)LstHatch.kHatchGradation;
		}
		#endregion

		#region Attribute
		/// <summary>
		/// Get the gradient type
		/// </summary>
		public int gradationType
		{
			get
			{
				return m_gradationType;
			}

			set
			{
				m_gradationType = value;
			}
		}
		#endregion

		#region StObject implementation
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);

			// Written after GbHatching's fields as version 0 then the type; readObject reads them
			// back in the same order.
			writer.write7BitEncodedInt(0); // version
			writer.write7BitEncodedInt(m_gradationType);
		}
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);

			int version = reader.read7BitEncodedInt();
			m_gradationType = reader.read7BitEncodedInt();
		}
		#endregion
	}
}
