/*
 * Represents a layer within a linked composite that adds a numeric ID and an elevation to the base
 * state. It serializes these through two paths. The object-writer path writes a version tag, the
 * ID and the elevation. The speed path packs the ID and elevation into a separate block that
 * readFromSpeed consumes as a 7-bit length followed by that many bytes. Both readers accept
 * streams that lack later fields.
 */
using System.IO;
using Dramelia.StPL;
using System.Reflection;

namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbLinkedLayer : GbLinkedComposite
    {
        protected int m_numericID;
        protected double    m_elevation;

        public GbLinkedLayer CreateCopy() => (GbLinkedLayer)Clone();
        public new GbLinkedLayer clone() => (GbLinkedLayer)MemberwiseClone();

        public GbLinkedLayer(string strName) : base(strName)
        {
            // Both constructors start with the ID at int.MinValue and the elevation at zero.
            m_numericID = int.MinValue;
            m_elevation = 0.0;
        }

        public GbLinkedLayer()
        {
            m_numericID = int.MinValue;
            m_elevation = 0.0;
        }

        public override bool isLayer() => true;

        public override ObjectType objectType => ObjectType.LinkedLayer;

        public override int numericID
        {
            get
            {
                return m_numericID;
            }
            set
            {
                m_numericID = value;
            }
        }

        public double elevation
        {
            get
            {
                return m_elevation;
            }

            set
            {
                m_elevation = value;
            }
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);

            // 1. version
            writer.write7BitEncodedInt(1);
            // The order must match readObject: version, then ID, then elevation.
            writer.write7BitEncodedInt(m_numericID);
            writer.write(m_elevation);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);

            // Models read at version 3 or lower carry no layer fields, so the ID and elevation
            // keep their current values, which are int.MinValue and 0.0 on a new layer.
            if (((GbModel)reader.model).readingVersion > 3)
            {
                var version = reader.read7BitEncodedInt();
                m_numericID = reader.read7BitEncodedInt();

                // A version-0 stream holds only the ID.
                if (version > 0)
                {
                    m_elevation = reader.readDouble();
                }
            }
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);

            using (var ms = new MemoryStream(16))
            {
                using (BinaryWriter bw = new BinaryWriter(ms, StSystem.Encoding))
                {
                    StObject.Write7BitEncodedInt(bw, m_numericID);
                    bw.Write(m_elevation);

                    // The fields are first buffered in memory so that they can be written as one
                    // block.
                    StObject.WriteToBlock(bw, writer);
                }
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);

            BinaryReader br;
            int nCount = StObject.Read7BitEncodedInt(reader);
            // The whole block is read up front, so the outer reader ends up past it however many
            // fields are parsed.
            using (var ms = new MemoryStream(reader.ReadBytes(nCount)))
            {
                using(br = new BinaryReader(ms, StSystem.Encoding))
                {
                    try
                    {
                        m_numericID = StObject.Read7BitEncodedInt(br);
                        m_elevation = br.ReadDouble();
                    }
                    catch (EndOfStreamException)
                    {

                    }
                }
            }
        }
    }
}
