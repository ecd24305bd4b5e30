namespace Dramelia
{
	using Dramelia.StPL;
	using System.IO;
	using System.Reflection;
	using Dramelia.Quadarel;

	/// <summary>
	/// 動的にインデックスでアクセスされる配列としてのレイヤクラスです。
	/// </summary>
	[DefaultMember("Item")]
	public class GbArrayedLayer : GbArrayedComposite
	{
		protected int m_numericID; // 数値レイヤ名

		/// <summary>
		/// オブジェクトの複製を作成します。
		/// </summary>
		public GbArrayedLayer copy()
		{
			return (GbArrayedLayer)(Clone());
		}

		/// <summary>
		/// オブジェクトの複製を作成します。
		/// </summary>
		public GbArrayedLayer clone()
		{
			// This is a shallow copy: reference fields stay shared with the original, unlike
			// copy(), which goes through the overridden Clone().
			return (GbArrayedLayer)(this.MemberwiseClone());
		}

		/// <summary>
		/// オブジェクトを初期化します。
		/// </summary>
		public GbArrayedLayer(string strName) : base(strName)
		{
			// 数値レイヤ名
			m_numericID = int.MinValue;
		}

		/// <summary>
		/// オブジェクトを初期化します。
		/// </summary>
		public GbArrayedLayer()
		{
			// 数値レイヤ名
			m_numericID = int.MinValue;
		}

		/// <summary>
		/// オブジェクトがレイヤーかどうかを取得します。
		/// </summary>
		public override bool isLayer()
		{
			return true;
		}

		/// <summary>
		/// オブジェクト型の識別子を取得します。
		/// </summary>
		public override ObjectType objectType
		{
			get
			{
				// 識別子
				return ObjectType.ArrayedLayer;
			}
		}

		/// <summary>
		/// 数値レイヤ名を取得または設定します。
		/// </summary>
		public override int numericID
		{ 
			get
			{
				// Holds int.MinValue until a value is set or loaded from a file.
				return this.m_numericID;
			}
			set
			{
				this.m_numericID = value;
			}
		}

		/// <summary>
		/// オブジェクトが出力するストリームのデータを作成します。
		/// </summary>
		/// <param name="writer">ストリームの出力クラス</param>
		public override void writeObject(ObjectWriter writer)
		{
			// The base fields must come first, because readObject reads the base part before the
			// ladder and the ID.
			base.writeObject(writer);

			// ラダー
			writer.write7BitEncodedInt(0);

			// 数値レイヤ名
			writer.write7BitEncodedInt(m_numericID);
		}

		/// <summary>
		/// オブジェクトが入力するストリームのデータを作成します。
		/// </summary>
		/// <param name="reader">ストリームの入力クラス</param>
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);

			// 数値レイヤ名
			// ラダーから復帰しない改変してしまったバージョンのファイルは除く。
			if (((GbModel)reader.model).readingVersion > 3)
			{
				// ラダー
				reader.read7BitEncodedInt();

				// Files saved at reading version 3 or below carry no ladder value or numeric ID,
				// so the int.MinValue set by the constructor stays as the "no numeric ID" marker.
				m_numericID = reader.read7BitEncodedInt();
			}
		}
		/// <summary>
		/// オブジェクトが出力するファイルのデータを作成する関数
		/// </summary>
		/// <param name="writer">BLOCKのデータバッファ</param>
		public override void writeToSpeed(BinaryWriter writer)
		{
			// 出力
			base.writeToSpeed(writer);

			// The ID goes into its own length-prefixed block, so a reader can skip the whole block
			// by length even if later fields are added to it.
			using (MemoryStream memory = new MemoryStream(8))
			using (BinaryWriter work = new BinaryWriter(memory, StSystem.Encoding))
			{
				StObject.Write7BitEncodedInt(work, m_numericID);

				StObject.WriteToBlock(work, writer);
			}
		}

		/// <summary>
		/// オブジェクトが入力するファイルのデータを作成する関数
		/// </summary>
		/// <param name="reader">BLOCKのデータバッファ</param>
		/// <param name="model">BLOCKのデータモデル</param>
		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			// 読込
			base.readFromSpeed(reader, model);

			// This length covers only the block written by writeToSpeed; reading exactly len bytes
			// keeps the outer reader aligned, whatever the block holds.
			var len = StObject.Read7BitEncodedInt(reader);
			using (MemoryStream memory = new MemoryStream(reader.ReadBytes(len)))
			using (BinaryReader work = new BinaryReader(memory, StSystem.Encoding))
			{
				// An empty or cut-short block ends the read here, and m_numericID keeps the value
				// it had before, int.MinValue on a fresh object.
				try
				{
					m_numericID = StObject.Read7BitEncodedInt(work);
				}
				catch (EndOfStreamException)
				{
				}
			}
		}
	}
}
