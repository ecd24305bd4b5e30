/*
 * Wraps a 2D line geometry in a curve object that reports the Line2D type.
 */
namespace Dramelia {
	public class Gb2dLine : GbCurve {
		public Gb2dLine copy() {
			return (Gb2dLine)Clone();
		}

		public Gb2dLine clone() {
			return (Gb2dLine)MemberwiseClone();
		}

		/// <summary>
		/// Stores the geometry and points it back at this wrapper; if that throws, as with a null
		/// geom, success stays false and the base is disposed.
		/// </summary>
		public Gb2dLine(Ge2dLine geom) {
			bool success = false;
			try {
				// 形状を設定
				m_geometry = geom;
				geom.obj = this;
				success = true;
			} finally {
				if(!success) {
					base.Dispose(true);
				}
			}
		}

		public Gb2dLine() {
		}

		public override bool isLine() {
			return true;
		}

		/// <summary>
		/// オブジェクト種類
		/// </summary>
		public override ObjectType objectType {
			get {
				return ObjectType.Line2D;
			}
		}
	}
}
