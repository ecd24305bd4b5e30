/*
 * Links an object to a joint through its object ID and a double weight, and keeps the ID current
 * when objects are renumbered. Two serialization paths exist: an object stream, where the joint is
 * written as an object and its ID taken back on reading, and a compact length-prefixed block
 * holding the joint number and weight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dramelia
{
	// スキンバインディングを表すクラスです
	public class GbSkinBind : StPL.StObject
	{
		protected GbObjectID m_jointID;
		protected Double m_weight;

		// 複製して返します。
		public GbSkinBind Duplicate()
		{
			return (GbSkinBind)Clone();
		}

		// 複製します。
		public GbSkinBind clone()
		{
			// Shallow copy; the joint ID instance is shared with the original.
			return (GbSkinBind)MemberwiseClone();
		}

		// コンストラクタ
		public GbSkinBind()
		{
		}

		// 対象のIDを取得します。
		public GbObjectID jointID { 
            get {
                return m_jointID;
            }
            set {
                m_jointID = value;
            } 
        }

		// ウエイトを取得します。
		public double weight { 
            get {
                return m_weight;
            }
            set {
                m_weight = value;
            } 
        }

        // 指定IDを参照しているかを判定します。
        public bool isUsed(GbObjectID objectID )
        {
            return m_jointID==objectID;
        }

		// IDを変更します。
		public void changeReferenceID( Dictionary<GbObjectID, GbObjectID> changeMap)
		{
			// Only IDs present as keys in the map are replaced.
			if (m_jointID!=null && changeMap.ContainsKey(m_jointID))
                m_jointID = changeMap[m_jointID];
		}

		// ストリームに書き込みます。
		public override void writeObject(StPL.ObjectWriter writer)
		{
			writer.write7BitEncodedInt(0);

			// オブジェクトが存在する場合のみ
			if (m_jointID != null && m_jointID.Target!=null && m_jointID.Target.m_parent!=null)
			{
				writer.write(true);
				writer.write(m_jointID.Target);
				writer.write(m_weight);
			}
			else
			{
				writer.write(false);
			}
		}

		// ストリームから読み込みます。
		public override void readObject(StPL.ObjectReader reader)
		{
			reader.read7BitEncodedInt();

			// 対象のオブジェクトが存在する場合のみ
			if (reader.readBoolean())
			{
				GbObject o = reader.read();
				// The ID is taken from the deserialized object itself.
				m_jointID = o.m_objectID;
				m_weight = reader.readDouble();
			}
		}

		// 読み書きを行います。
		public virtual void writeToSpeed(BinaryWriter writer)
		{
			using (MemoryStream buffer = new MemoryStream(64))
			using (BinaryWriter w = new BinaryWriter(buffer, StPL.StSystem.Encoding))
			{
				// Without a joint ID the block is left empty, which reads back as no joint.
				if (m_jointID != null)
				{
					int id = m_jointID.m_number;
					StPL.StObject.Write7BitEncodedInt(w, id);
					w.Write(m_weight);
				}
				StPL.StObject.WriteToBlock(w, writer);
			}
		}

		// 読み書きを行います。
		public virtual void readFromSpeed(BinaryReader reader, GbModel model)
		{
			int count = StPL.StObject.Read7BitEncodedInt(reader);
			using(MemoryStream buffer = new MemoryStream(reader.ReadBytes(count)))
			using (BinaryReader r = new BinaryReader(buffer, StPL.StSystem.Encoding)) {
				// An empty block raises EndOfStreamException on the first read, which is caught,
				// leaving both fields unchanged.
				try {
					int id = StPL.StObject.Read7BitEncodedInt(r);
					m_jointID = model.newObjectID(id);
					m_weight = r.ReadDouble();
				} catch (EndOfStreamException) { }
			}
		}

	}
}
