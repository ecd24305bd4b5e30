/*
 * Wraps a 2D NURBS geometry in a curve object that reports the NurbsCurve2D type.
 */
namespace Dramelia {
	public class Gb2dNurbsCurve : GbCurve {
		public Gb2dNurbsCurve copy() {
			return (Gb2dNurbsCurve)Clone();
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares m_geometry with this object.
		/// </summary>
		public Gb2dNurbsCurve clone() {
			return (Gb2dNurbsCurve)MemberwiseClone();
		}

		/// <summary>
		/// If linking fails, for example because geom is null, success stays false and the base is
		/// disposed.
		/// </summary>
		public Gb2dNurbsCurve(Ge2dNurbsCurve geom) {
			bool success = false;
			try {
				//形状を設定
				m_geometry = geom;
				geom.obj = this;
				success = true;
			} finally {
				if(!success) {
					base.Dispose(true);
				}
			}
		}

		public Gb2dNurbsCurve() {
		}

		public override bool isNurbsCurve() {
			return true;
		}

		/// <summary>
		/// オブジェクト種類
		/// </summary>
		public override ObjectType objectType {
			get {
				return ObjectType.NurbsCurve2D;
			}
		}
	}
}
