using System.IO;
using Dramelia;
using Dramelia.StPL;
using Dramelia.Ellano;

namespace Dramelia.Ellano
{
	/// <summary>
	/// ３Ｄストライプ重複頂点対 
	/// ストライプの重複点（同一の座標位置に存在する頂点）の対を保持する。
	/// 対を構成する頂点は片方が３Ｄストライプ要素集合に属し、また他方は着目する
	/// ストライプ要素のみに属する特徴をもつ。
	/// 
	/// 頂点分割法で行われる陽関数的面生成において、ストライプ要素足並みずれを生じたエリア
	/// の周辺に着目し、生成側に近いストライプ要素等に属する頂点対を格納する。
	/// （いくつかのストライプ要素の境界点にも存在しうる／「ＫＪＯ空間の密着化」特許の図３参照）
	/// </summary>
	/// <seealso cref='Ellano3dStripFlatGenerator'> 
	/// </seealso>
	/// <seealso cref='Ellano3dStriPairOfDuplicationVector'> 
	/// </seealso> 
	public class Ellano3dStriPairOfDuplication : StObject
	{
        public Ellano3dStriPairOfDuplication Duplicate()
        {
            return (Ellano3dStriPairOfDuplication)this.Clone();
        }

        public Ellano3dStriPairOfDuplication clone()
        {
            // Shallow copy: the copy refers to the same two vertex objects, so a change made to a
            // vertex through one pair shows in the other.
            return (Ellano3dStriPairOfDuplication)this.MemberwiseClone();
        }

		/// <summary>
		/// 頂点を指定して、オブジェクトを初期化する。
		/// </summary>
		/// <param name="vertex1">頂点</param>
		/// <param name="vertex2">頂点</param>
		public Ellano3dStriPairOfDuplication(Ellano3dStriVertex vertex1, Ellano3dStriVertex vertex2) 
		{
			// Neither vertex is checked for null here; a null vertex fails only later, in printOn.
			this.a =  vertex1;
			this.b =  vertex2;
		}

		/// <summary>
		///（Objectから直接作るときはコンストラクタでは頂点を指定しないので、明示的に呼び出す）
		/// </summary>
		protected Ellano3dStriPairOfDuplication()
		{
		}
		/// <summary> 
		/// 最初の頂点
		/// </summary> 
		public Ellano3dStriVertex vertex1
		{
			get
			{
				return this.a;
			}
			set
			{
				this.a =  value ;
			}
		}

		/// <summary> 
		/// ２番目の頂点
		/// </summary> 
		public Ellano3dStriVertex vertex2
		{
			get
			{
				return this.b;
			}
			set
			{
				this.b =  value;
			}
		}

		/// <summary> 
		/// オブジェクト内容をストリームにお書き出す 
		/// </summary> 
		/// <param name="writer">ファイルストリーム</param>
		/// <seealso cref='StObject.printOn(StreamWriter)'> 
		/// </seealso>
		public override void printOn(StreamWriter writer) 
		{
			// Writes vertex1 before vertex2. A pair built by the protected constructor throws
			// NullReferenceException here unless both vertices were set.
			a.printOn( writer );
			b.printOn( writer );
		}

		Ellano3dStriVertex a;
		Ellano3dStriVertex b;
	}
}
