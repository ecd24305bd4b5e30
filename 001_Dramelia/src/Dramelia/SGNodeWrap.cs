/*
 * Wraps an indexed face set read from a stream and hands it to the rendering context's scene graph
 * once. readObject reads the base fields, discards one 7-bit-encoded integer and takes the next
 * object as the node. renderOn adds the node's mesh and lines inside a group, then disposes and
 * clears the node, so later renders draw nothing. The two cache methods do nothing.
 */
using System;

namespace Dramelia
{
	/// <summary>
	/// SGデータベースラッパー
	/// </summary>
	public partial class SGNodeWrap : GbEntity
	{
        /// <summary>
        /// シーングラフノード
        /// </summary>
        private Ge3dIndexedFaceSet m_node;

		/// <summary>
		/// コピー
		/// </summary>
		/// <returns>[SGNodeWrap]</returns>
		public SGNodeWrap CreateCopy()
		{
			return (SGNodeWrap)(Clone());
		}

		/// <summary>
		/// クローン
		/// </summary>
		/// <returns>[SGNodeWrap]</returns>
		public SGNodeWrap clone()
		{
			// MemberwiseClone makes the copy share m_node, so whichever is rendered first disposes
			// the node the other still refers to.
			return (SGNodeWrap)(MemberwiseClone());
		}

		public SGNodeWrap()
		{ ;}

        /// <summary>
        /// オブジェクトタイプ取得
        /// </summary>
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.SGNode;
            }
        }

        /// <summary>
        /// レンダリングコンテキストに描画
        /// </summary>
        /// <param name="rc">コンテキスト</param>
        /// <param name="buffer">バッファ</param>
        public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            if (m_node != null)
            {
                SGSceneGraph sg;
                sg = rc.sceneGraph;

                // Mesh and lines are set between BeginGroup2 and EndGroup so both belong to this
                // entity's group.
                sg.BeginGroup2(this);
                setSGMesh(sg.m_model, m_node, _drawingMaterial(rc));
                setSGLines(sg.m_model, m_node, drawingPen(rc));
                sg.EndGroup();

                IDisposable id = m_node as IDisposable;
                if (id != null) id.Dispose();
                m_node = null;
            }
        }

        /// <summary>
        /// レンダリングキャッシュ無効化
        /// </summary>
        public override void deleteRenderingCache()
        {
        }

        /// <summary>
        /// レンダリングキャッシュクリア
        /// </summary>
        public override void clearRenderingCache()
        {
        }

        public override void readObject(Dramelia.StPL.ObjectReader reader)
        {
            base.readObject(reader);
            // The value is read and discarded; reading it keeps the reader positioned at the node
            // object.
            reader.read7BitEncodedInt();
            // An object of any other type leaves m_node null, and renderOn then skips drawing.
            m_node = reader.read() as Ge3dIndexedFaceSet;
        }
    }
}
