/*
 * Extends the point light with a direction. Each write and read first runs the point-light version
 * (base data, position, attenuation) and then handles the direction, so both formats stay in step.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// スポットライト: a point light that shines along a direction.
	/// </summary>
	public class GbSpotLight : GbPointLight
	{
		protected Ge3dPoint m_direction = new Ge3dPoint(0, 0, -1);

		public override ObjectType objectType { get { return ObjectType.SpotLight; } }

		/// <summary>
		/// Overridden to false, so a spot light does not answer true here even though it derives
		/// from GbPointLight.
		/// </summary>
		public override bool isPointLight() { return false; }

		public override bool isSpotLight() { return true; }

		public override Ge3dPoint direction { get { return m_direction; } set { m_direction = value; } }

		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			// Unlike GbParallelLight, no 0 is written before the direction.
			m_direction.writeTo(writer.writer);
		}

		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);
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
