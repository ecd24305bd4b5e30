using Dramelia;
using Dramelia.Ellano;
using Dramelia.Ellano;

namespace Dramelia.Ellano
{
	/// <summary> 
	/// ストライプ要素 
	/// </summary> 
	/// <seealso cref='Ellano3dStripPairOfDuplication'>
	/// </seealso> 
	public abstract class Ellano3dStriElement : EllanoGeometry
	{
        public Ellano3dStriElement CreateCopy()
        {
            // The cast throws InvalidCastException if Clone returns another type.
            return (Ellano3dStriElement)this.Clone();
        }

        public Ellano3dStriElement clone()
        {
            // Shallow copy: the killed flag is copied and reference fields stay shared.
            return (Ellano3dStriElement)this.MemberwiseClone();
        }		

		/// <summary> 
		/// オブジェクトを初期化する。
		///
		/// 注）EllanoBoundableShape（ゴース、マージンを任意にもつ直交直線群を使って
		/// 境界される形状をあつかうクラス）から３Ｄ表現に必要な属性のみクローンして生成する。
		/// </summary> 
		/// <related>
		/// EllanoBoundableShape
		/// </related>
		protected Ellano3dStriElement() 
		{
			// A new element starts live until killed is set.
			this.m_killed =  false;
		}

		/// <summary> 
		/// ストライプ要素を削除する。
		/// </summary> 
		/// <value> 
		/// 削除フラグ
		/// </value> 
		public bool killed 
		{
			get 
			{
				return m_killed;
			}
			set 
			{
				m_killed = value;
			}
		}

		/// <summary> 
		/// ストライプ要素を削除するかどうかを示すルグフラグ。
		/// </summary> 
		protected bool m_killed;
	}
}
