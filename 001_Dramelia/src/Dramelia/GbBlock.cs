/*
 * Holds a group of member objects as one block, together with a placement matrix, the IDs of the
 * block references that point at it, and an optional external-file link. Transform calls first
 * move the members through the base class and then apply the same change to the matrix.
 * setReference and removeReference keep the ID list, which the update methods use to flag those
 * references for rebuild, including references inside other blocks that use this one. State is
 * saved in two formats: a versioned one through writeObject and readObject, and a length-prefixed
 * one through writeToSpeed and readFromSpeed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dramelia.StPL;

namespace Dramelia {
	[System.Reflection.DefaultMember("Item")]
	public class GbBlock : GbLinkedComposite {
		protected  Ge3dMatrix     m_position;
		protected  List<GbObjectID> m_refList;

		/// <summary>
		/// 外部ファイル名
		/// </summary>
		protected string m_externalFile;

		/// <summary>
		/// 外部リンクブロックか
		/// </summary>
		protected bool m_isExternalLink;

		/// <summary>
		/// 外部リンクブロックが呼び込み済みか。
		/// </summary>
		protected bool m_isLinked;

		/** <returns> 自分のクローン・コピーを返します。 */
		public  GbBlock CreateCopy()
		{
			return (GbBlock)Clone();
		}

		/** <returns> 自分のクローンを返します。 */
		public  GbBlock clone()
		{
			// MemberwiseClone is shallow, so the copy shares m_position and m_refList with this
			// block until postCopy replaces them.
			GbBlock obj = (GbBlock)MemberwiseClone();

			return obj;
		}


		public override ObjectType objectType {
			get	{ return ObjectType.Block; }
		}

		public  Ge3dMatrix position
		{
			get { return m_position; }
			// Only u, v and t are taken from the value. w is rebuilt as the cross product of the
			// unit u and v, so any w passed in is ignored.
			set
			{
				//回転行列の取得
				var  uv = value.u.unitVector();
				m_position.u = uv;
				m_position.v = value.v.unitVector();
				var  mt = m_position;
				var  w = Ge3dPoint.CrossProduct(ref mt.u, ref mt.v);
				m_position.w = w;
				m_position.t = value.t;
			}
		}
		public  string  externalFile
		{
			get { return m_externalFile; }
			set { m_externalFile = value; }
		}
		public  bool    isExternalLink
		{
			get { return m_isExternalLink; }
			set { m_isExternalLink = value; }
		}

		public  bool isLinked
		{
			get { return m_isLinked; }
			set { m_isLinked = value; }
		}

		public  List<GbBlockRef> refList
		{
			// Builds a new list on each call, skipping IDs whose target is gone, is no longer in a
			// model, or is not a block reference, so callers never see or change m_refList itself.
			get
			{
				var  r = new List<GbBlockRef>(m_refList.Count);

				for (int i = 0; i < m_refList.Count; ++i) {
					GbObject  o = m_refList[i].Target;
					//参照元が存在しない時もある。
					if (o != null && o.model != null && o.isBlockRef())		r.Add((GbBlockRef)o);
				}

				return r;
			}
		}


		public  GbBlock()
		{
			try{
				m_position   = new Ge3dMatrix( );
				m_refList    = new List<GbObjectID>();
				m_externalFile = null;

				m_isExternalLink = false;
				m_isLinked = false;
			}catch{
				// Releases whatever was already set up before the failure is passed on to the
				// caller.
				Dispose(true);
				throw;
			}

		}

		public override bool isBlock() { return true; }

		/// <summary>
		/// Gives the copy its own matrix and an empty reference list, so moving the copy leaves the
		/// original in place and the copy does not claim the original's references.
		/// </summary>
		public override StObject  postCopy()
		{
			base.postCopy();

			//リンクしていない非参照ブロックは、ブロック参照を表示するのに必要。
			//リンクされた非参照ブロックは、実はブロックの中にブロックがあることを表す。
			if  (m_position != null) {
				var  mt = (Ge3dMatrix)m_position.Clone();
				m_position = mt;
			}

			m_refList  = new List<GbObjectID>();

			return this;
		}

		public void copyRefList(GbBlock block) { m_refList = new List<GbObjectID>(block.m_refList); }

		/** <returns>
		空ブロック以外なら図形のリスト、空ブロックならNULLを返します。
		(参考：モーション付き図形やリピート図形を含む場合：リピート図形を通常図形にした、リピートされた通常図形にした。)		*/
		public override List<GbObject>  explode()
		{
			var  list = new List<GbObject>();
			foreach (GbObject o in this) {
				//ブロック内部にモーション付き図形やリピート図形がある場合は、
				//分解コマンドで通常図形にする必要がある。
				GbObject  o2 = ((GbEntity)o).CreateCopy();

				if  (o2.isRepeat() == false && o2.isRepeated() == false
					 && o2.isMotion() == false && o2.isMotioned() == false)
				{
					list.Add(o2);
				}else{
					List<GbObject>  l2 = o2.explode();
					if  (l2 != null)
						foreach (GbObject o3 in l2)		list.Add(o3);
				}
			}

			return list.Count == 0 ? null : list;
		}


		public override void  doTurn(Ge3dMatrix m)
		{
			base.doTurn(m);

			// Blocks flagged NoTurn still turn their members through the base call, but their
			// placement matrix stays as it is.
			if ((parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
				m_position.product(m);
		}

		public override void    doTurn(Ge2dMatrix m)
		{
			base.doTurn(m);
			if ((parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
				m_position.product(m);
		}

		/// <summary>
		/// A move shifts only the origin t, while the axes keep their direction.
		/// </summary>
		public override void  translateBy(ref Ge3dPoint v)
		{
			base.translateBy(ref v);

			m_position.t.add(ref v);
		}

		public override void  translateBy(ref Ge2dPoint v)
		{
			base.translateBy(ref v);

			Ge3dPoint  v3 = v.as3dPoint( );

			m_position.t.add(ref v3);
		}

		public override void  transformBy(Ge3dMatrix m)
		{
			base.transformBy(m);

			m_position.product(m);
		}

		public override void  transformBy(Ge2dMatrix m)
		{
			base.transformBy(m);

			m_position.product(m);
		}

		/// <summary>
		/// Remaps each stored ID through changeMap and then points every block reference that still
		/// resolves back at this block's own ID. For example, with the map {A→B}, entry A becomes
		/// B, and B's target gets blockID set to m_objectID.
		/// </summary>
		public override void  changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
		{
			base.changeReferenceID(changeMap);
			for (int i = 0;  i < m_refList.Count;  ++i) {
				if  (changeMap.ContainsKey(m_refList[i]) == true)	m_refList[i] = changeMap[m_refList[i]];

				GbObjectID  mv = m_refList[i];
				if  (mv.Target != null) {
					GbBlockRef br = mv.Target as GbBlockRef;
					if  (br != null)	br.blockID = m_objectID;
				}
			}
		}

		/// <summary>本ブロックを参照しているオブジェクト一覧の追加</summary>
		/// <param name="o"></param>
		public void  setReference(GbBlockRef o)
		{
			GbObjectID  id = o.m_objectID;
			// Adding the same reference twice leaves only one entry.
			if  (m_refList.Contains(id) == false)	m_refList.Add(o.m_objectID);
		}

		/// <summary>本ブロックを参照しているオブジェクト一覧の削除</summary>
		/// <param name="o"></param>
		public void  removeReference(GbBlockRef o)
		{
			GbObjectID  id = o.m_objectID;
			if  (m_refList.Contains(id) == true)	m_refList.Remove(o.m_objectID);
		}

		/// <summary>参照リストから、リンクがないやつを削除する。</summary>
		/// <remarks>ファイル変換で、参照でないブロックだけ読み取り、複数のブロックを非参照ブロックとして読み取るとき、
		///          中の図形とブロック参照はこの一つのブロックを見に行く。
		///          そのため、関連がなくなってしまうため、外部から強制的に関連をチェックし、ないものはリストから削除する。</remarks>
		public void  checkReference()
		{
			// Walks backwards so that RemoveAt does not shift entries that have not been checked
			// yet; IDs whose model differs from this block's model are dropped.
			for (int i = m_refList.Count - 1;  i >= 0;  --i) {
				if  (m_refList[i].model != m_model)	m_refList.RemoveAt(i);
			}
		}

		public void resetBlockRefID(List<GbBlock> newBlocks, List<GbBlock> oldBlocks)	{ResetBlockRefID(this, newBlocks, oldBlocks);}

		public void update()
		{
			// Marks each live reference for rebuild, then repeats the call for every other block
			// in the model that uses this one, so the change spreads out to the references of
			// containing blocks.
			foreach  (GbObjectID mv in m_refList) {
				if  (mv.model != null) {
					GbBlockRef br = mv.Target as GbBlockRef;
					if  (br != null)	br.rebuild = true;
				}
			}

			GbModel  mod = m_model;
			if  (mod != null) {
				foreach (GbObject mb in mod.blockList) {
					if  (mb.isBlock() && mb != this) {
						GbObjectID  id = this.m_objectID;
						if  (mb.isUsed(id))	((GbBlock)mb).update();
					}
				}
			}
		}


		public void updateNow()
		{
			// Unlike update, this rebuilds each reference at once, and it reads Target only after
			// the ID's model is found to be non-null.
			for (int i = m_refList.Count - 1;  i >= 0;  --i) {
				GbObjectID  mv = m_refList[i];
				//参照しているオブジェクトがいないものがあり得るかも
				if  (mv.model != null && mv.Target.isBlockRef() == true) {
					GbBlockRef  mr = (GbBlockRef)mv.Target;
					mr.rebuild = true;
					mr.updateBlock();
				}
			}
		}

		/// <summary>
		/// Goes depth first, so nested references are rebuilt before the composite's own reference.
		/// </summary>
		protected void updateMemberBlock(GbObject  o)
		{
			//親、子としてあらかじめセットされたブロック参照のリビルドフラグ(親外観の作成と削除が走ったことを示すフラグ)を立てる。
			//このブロック参照は更新ブロックリストには登録されていない。
			if  (o.isComposite() == true) {
				foreach (GbObject o2 in ((GbComposite)o))  updateMemberBlock(o2);
			}
			if  (o.isBlockRef() == true) {
				((GbBlockRef)o).rebuild = true;
				((GbBlockRef)o).updateBlock();
			}
		}

		public void updateMemberBlock()
		{
			foreach (GbObject o in this)	updateMemberBlock(o);
		}

		public static void updateBlockList(GbModel  model)
		{
			//ブロック更新処理
			//更新を行うブロック参照オブジェクトは、ブロック定義が持っているブロック参照の登録リストを用いる。
			var  refs = new HashSet<GbBlockRef>();
			if  (model.blockList != null) {
				foreach (GbObject o in model.blockList) {
					foreach (GbObjectID mv in ((GbBlock)o).m_refList) {
						if  (mv.model == model && mv.Target.isBlockRef() == true)
							refs.Add((GbBlockRef)mv.Target);
					}
				}
			}

			foreach(GbBlockRef br in refs) {
				if  (br.isNestBlockRef() == false && br.model != null) {
					br.rebuild = true;
					br.updateBlock();
				}
			}

		}

		/// <summary>
		/// Matches old and new blocks by index, up to the shorter list's length. For example, with
		/// old [X,Y] and new [P,Q], a reference to Y is changed to Q, and only the first match is
		/// applied.
		/// </summary>
		protected static void ResetBlockRefID(GbObject o,
			List<GbBlock> newBlocks, List<GbBlock> oldBlocks)
		{
			if  (o != null) {
				if  (o.isBlockRef() == true) {
					int  count = Math.Min(newBlocks.Count, oldBlocks.Count);
					for (int i = 0; i < count;  ++i) {
						GbObjectID  oid = oldBlocks[i].m_objectID;
						if  (((GbBlockRef)o).blockID == oid) {
							GbObjectID  nid = newBlocks[i].m_objectID;
							((GbBlockRef)o).blockID = nid;
							break;
						}
					}
				}
				if  (o.isComposite() == true) {
					foreach (GbObject o2 in ((GbComposite)o))
						ResetBlockRefID(o2, newBlocks, oldBlocks);
				}
			}
		}

		public override void writeObject(ObjectWriter  writer)
		{
			base.writeObject(writer);
			// Version 2 adds the link flag and file name after the matrix.
			writer.write7BitEncodedInt(2);
			m_position.writeTo(writer.writer);
			writer.write(m_isExternalLink);
			writer.writeString(m_externalFile);
		}

		public override void readObject(ObjectReader  reader)
		{
			base.readObject(reader);

				int  version = reader.read7BitEncodedInt();
				m_position.readFrom(reader.reader);
				// Version 1 data holds only the matrix, so the link fields keep their constructor
				// values.
				if (version > 1)	{
					m_isExternalLink = reader.readBoolean();
					m_externalFile = reader.readString();
				}
		}


		public override void  writeToSpeed(BinaryWriter  writer)
		{
			BinaryWriter  w2 = null;
			MemoryStream  ms = null;

			base.writeToSpeed(writer);

			// Fields go into a memory buffer first, and WriteToBlock copies it to the writer.
			// readFromSpeed reads it back as a 7-bit length followed by that many bytes.
			try {
				ms = new MemoryStream(96);
				w2 = new BinaryWriter(ms, StSystem.Encoding);

				m_position.writeToSpeed(w2);
				if  (m_isExternalLink)	{
					w2.Write(m_isExternalLink);
					StObject.WriteString(w2, m_externalFile);
				}else{
					w2.Write(false);
				}

				StObject.WriteToBlock(w2, writer);
			}finally{
				if  (w2 != null)	w2.Dispose();
				if  (ms != null)	ms.Dispose();
			}
		}


		public override void  readFromSpeed(BinaryReader  reader, GbModel  model)
		{
			BinaryReader  r2 = null;
			MemoryStream  ms = null;
			base.readFromSpeed(reader, model);
			try {
				int  bytes = StObject.Read7BitEncodedInt(reader);
				// Reading from a separate sub-stream of exactly the given length keeps the outer
				// reader in step even if this block's fields are fewer than expected.
				ms = new MemoryStream(reader.ReadBytes(bytes));
				r2 = new BinaryReader(ms, StSystem.Encoding);
				try	{
					m_position.readFromSpeed(r2, model);
					byte  mx = (byte)(r2.ReadBoolean() ? 1 : 0);
					m_isExternalLink = (mx != 0);
					if (mx != 0) {
						m_externalFile = StObject.ReadString(r2);
					}
				}catch (EndOfStreamException)   {	}
			}finally{
				if  (r2 != null) {
					r2.Dispose();
				}

				if  (ms != null)
					ms.Dispose();
			}
		}

		public static GbBlock  FromObjects(List<GbObject> objects, Ge3dMatrix position)
		{
			byte  mc = objects.Count == 0 ? (byte)0 : (byte)1;

			Debug.Assert(mc != 0);

			// The transposed matrix serves as the inverse rotation. It turns t and each cloned
			// object into the block's local frame, so the stored members sit relative to the
			// placement.
			Ge3dMatrix  oi = position.transposedCopy();
			position.t.transformBy(oi);

			GbBlock blk = new GbBlock();
			blk.position = position;

			int  count = objects.Count;
			for (int i = 0; i < count;  ++i) {
				GbObject  os = (GbObject)objects[i].Clone();
				os.transformBy(oi);
				blk.add(os);
			}

			return blk;
		}

	}
}
