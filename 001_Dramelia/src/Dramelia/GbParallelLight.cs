/*
 * Holds one light direction and writes it after the base GbLight data in two binary formats; each
 * read method must take the fields in the same order as its matching write.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// 平行光源: light from far away along one direction (the "sun" is one).
	/// </summary>
	public class GbParallelLight : GbLight
	{
		/// <summary>
		/// Defaults to pointing straight down the negative z axis.
		/// </summary>
		protected Ge3dPoint m_direction = new Ge3dPoint(0, 0, -1);

		public override ObjectType objectType { get { return ObjectType.ParallelLight; } }

		public override bool isParallelLight() { return true; }

		public override Ge3dPoint direction { get { return m_direction; } set { m_direction = value; } }

		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			// A 0 sits between the base data and the direction; readObject reads it and drops it.
			writer.write7BitEncodedInt(0);
			m_direction.writeTo(writer.writer);
		}

		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			reader.read7BitEncodedInt();
			m_direction.readFrom(reader.reader);
		}

		public override void writeToSpeed(BinaryWriter writer)
		{
			base.writeToSpeed(writer);
			m_direction.writeToSpeed(writer);
		}

		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			base.readFromSpeed(reader, model);
			m_direction.readFromSpeed(reader, model);
		}
	}
}
