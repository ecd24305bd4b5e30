/*
 * Keeps a named material and an optional external file name as a model object. Copying clones the
 * material, and equality and hashing use the name plus the material's value equality, so different
 * instances with equal contents compare equal. Reference checks and ID remapping pass down to the
 * material. Each serializer pair writes fields in exactly the order its reader takes them.
 */
using System.Collections.Generic;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    // マスターサーフェス: 名前付きの共有マテリアル (外部ファイルに連結可)
    public class GbMasterSurface : GbObject
    {
        /// <summary>
        /// May be null, and every member here that reads the material's contents checks for that
        /// first.
        /// </summary>
        protected GbMaterial m_material;
        protected string m_externalFile;

        public new GbMasterSurface copy() { return (GbMasterSurface)Clone(); }
        public GbMasterSurface clone() { return (GbMasterSurface)MemberwiseClone(); }

        public GbMasterSurface()
        {
        }

        public GbMasterSurface(string name, GbMaterial material)
        {
            m_name = name;
            m_material = material;
        }

        public override ObjectType objectType { get { return ObjectType.MasterMaterial; } }

        /// <summary>
        /// Setting the material calls updateAppearance, but setting externalFile does not.
        /// </summary>
        public GbMaterial material { get { return m_material; } set { m_material = value; updateAppearance(); } }

        public string externalFile { get { return m_externalFile; } set { m_externalFile = value; } }

        public override StObject postCopy()
        {
            base.postCopy();
            // Swaps the material reference for m_material.Clone(), so this surface no longer holds
            // the instance it was copied with.
            if (m_material != null)
                m_material = (GbMaterial)m_material.Clone();
            return this;
        }

        // Same name and same material: merging de-duplicates master surfaces with this.
        public static bool operator ==(GbMasterSurface o1, GbMasterSurface o2)
        {
            if (ReferenceEquals(o1, o2)) return true;
            if (ReferenceEquals(o1, null) || ReferenceEquals(o2, null)) return false;
            // Materials compare by value through GbMaterial.Equals; two null materials match,
            // while one null does not.
            return o1.m_name == o2.m_name && (ReferenceEquals(o1.m_material, null) ? ReferenceEquals(o2.m_material, null) : o1.m_material.Equals(o2.m_material));
        }

        public static bool operator !=(GbMasterSurface o1, GbMasterSurface o2) { return !(o1 == o2); }

        public override bool Equals(object o) { return this == (o as GbMasterSurface); }

        /// <summary>
        /// Hashes only the name and the material, the same two things == compares, so equal
        /// surfaces hash alike; a null name or material adds 0.
        /// </summary>
        public override int GetHashCode() { return (m_name == null ? 0 : m_name.GetHashCode()) ^ (m_material == null ? 0 : m_material.GetHashCode()); }

        public override bool isUsed(GbObjectID id)
        {
            // An ID counts as used if the base object or this surface's material, through its
            // texture, refers to it.
            return base.isUsed(id) || (m_material != null && m_material.isUsed(id));
        }

        public override void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            base.changeReferenceID(changeMap);
            if (m_material != null)
                m_material.changeReferenceID(changeMap);
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Writes record version 0, which readObject reads and discards, then the file name, a
            // material-present flag and the material.
            writer.write7BitEncodedInt(0);
            writer.write(m_externalFile);
            writer.write(m_material != null);
            if (m_material != null)
                writer.write(m_material, m_material.texture == null);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            m_externalFile = reader.readString();
            m_material = reader.readBoolean() ? (GbMaterial)reader.read() : null;
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            // readFromSpeed opens this block with ReadBlock, so both sides must keep the same
            // field order.
            StObject.WriteBlock(writer, w =>
            {
                StObject.WriteString(w, m_externalFile);
                w.Write(m_material != null);
                if (m_material != null)
                    m_material.writeToSpeed(w);
            });
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            StObject.ReadBlock(reader, r =>
            {
                m_externalFile = StObject.ReadString(r);
                if (r.ReadBoolean())
                {
                    // A new GbMaterial is filled from the stream only when the present flag is
                    // set.
                    m_material = new GbMaterial();
                    m_material.readFromSpeed(r, model);
                }
            });
        }
    }
}
