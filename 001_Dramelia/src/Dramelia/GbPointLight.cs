/*
 * Adds a position and an attenuation type to the base GbLight data and writes them right after the
 * base fields in both formats. The reads mirror the writes field for field, and GbSpotLight
 * appends its own direction after these.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// 点光源: a light at a position, shining every way, with or without quadratic falloff.
	/// </summary>
	public class GbPointLight : GbLight
	{
		protected Ge3dPoint m_position;
		/// <summary>
		/// Quadratic falloff unless it is set or read back.
		/// </summary>
		protected AttenuationType m_attenuationType = AttenuationType.QUADRATIC;

		public override ObjectType objectType { get { return ObjectType.PointLight; } }

		public override bool isPointLight() { return true; }

		public override Ge3dPoint position { get { return m_position; } set { m_position = value; } }

		public override AttenuationType attenuationType { get { return m_attenuationType; } set { m_attenuationType = value; } }

		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			// Written as a 0 that readObject reads and discards.
			writer.write7BitEncodedInt(0);
			m_position.writeTo(writer.writer);
			writer.write7BitEncodedInt((int)m_attenuationType);
		}

		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
			reader.read7BitEncodedInt();
			m_position.readFrom(reader.reader);
			m_attenuationType = (AttenuationType)reader.read7BitEncodedInt();
		}

		public override void writeToSpeed(BinaryWriter writer)
		{
			base.writeToSpeed(writer);
			m_position.writeToSpeed(writer);
			// The speed format stores the attenuation type as one byte, while the object format
			// uses a 7-bit encoded int.
			writer.Write((byte)m_attenuationType);
		}

		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			base.readFromSpeed(reader, model);
			m_position.readFromSpeed(reader, model);
			m_attenuationType = (AttenuationType)reader.ReadByte();
		}
	}
}
