/*
 * Describes one motion step (slide, rotate or bend) keyed by a byte number. The Slide, Rotate and
 * Bend factories fill only the fields their mode uses. The mode then steers translation,
 * transformation, parametrization and serialization: rotation never touches endPoint, and slides
 * leave the direction vectors alone. writeObject and readObject must keep the same field order for
 * each mode.
 */
using Dramelia.StPL;

namespace Dramelia {
	public class GbMotionElem : StObject {
		protected Motion m_mode;

		/// <summary>
		/// 運動モード
		/// </summary>
		public Motion mode {
			get {
				return m_mode;
			}
			set {
				m_mode = value;
			}
		}

		/// <summary>
		/// The factories set this from an int by a plain byte cast, so values above 255 wrap in an
		/// unchecked context; 300 becomes 44.
		/// </summary>
		protected byte m_number;

		/// <summary>
		/// 関連する運動エンティティの番号
		/// </summary>
		public byte number {
			get {
				return m_number;
			}
			set {
				m_number = value;
			}
		}

		protected Ge3dPoint m_startPoint;

		/// <summary>
		/// 前端
		/// </summary>
		public Ge3dPoint startPoint {
			get {
				return m_startPoint;
			}
			set {
				m_startPoint = value;
			}
		}

		protected Ge3dPoint m_endPoint;

		/// <summary>
		/// 後端
		/// </summary>
		public Ge3dPoint endPoint {
			get {
				return m_endPoint;
			}
			set {
				m_endPoint = value;
			}
		}

		protected Ge3dPoint m_xVector;

		/// <summary>
		/// X方向ベクトル
		/// </summary>
		public Ge3dPoint xVector {
			get {
				return m_xVector;
			}
			set {
				m_xVector = value;
			}
		}

		protected Ge3dPoint m_yVector;

		/// <summary>
		/// Y方向ベクトル
		/// </summary>
		public Ge3dPoint yVector {
			get {
				return m_yVector;
			}
			set {
				m_yVector = value;
			}
		}

		public GbMotionElem Duplicate() {
			return (GbMotionElem)Clone();
		}

		/// <summary>
		/// Shallow copy via MemberwiseClone, so any reference-typed fields are shared with the
		/// original.
		/// </summary>
		public GbMotionElem clone() {
			return (GbMotionElem)MemberwiseClone();
		}

		/// <summary>
		/// Holds the angle for Rotate and the bend amount for Bend; Slide leaves it at 0.
		/// </summary>
		protected double m_increase;

		/// <summary>
		/// 回転角度
		/// </summary>
		public double increase {
			get {
				return m_increase;
			}
			set {
				m_increase = value;
			}
		}

		/// <summary>
		/// Only Bend sets this; the other factories leave the constructor's 0.0.
		/// </summary>
		protected double m_offset;

		/// <summary>
		/// 曲げ器のオフセット
		/// </summary>
		public double offset {
			get {
				return m_offset;
			}
			set {
				m_offset = value;
			}
		}

		/// <summary>
		/// 並進移動構築
		/// </summary>
		/// <param name="number">番号</param>
		/// <param name="startPoint">移動元</param>
		/// <param name="endPoint">移動先</param>
		public static GbMotionElem Slide(int number, Ge3dPoint startPoint, Ge3dPoint endPoint) {
			var instance = new GbMotionElem();
			instance.m_mode = Motion.Slide;
			instance.m_number = (byte)number;
			instance.m_startPoint = startPoint;
			instance.m_endPoint = endPoint;
			return instance;
		}

		/// <summary>
		/// 回転移動構築
		/// </summary>
		/// <param name="number">番号</param>
		/// <param name="point">回転元</param>
		/// <param name="xVector">X方向ベクトル</param>
		/// <param name="yVector">Y方向ベクトル</param>
		/// <param name="increase">角度</param>
		public static GbMotionElem Rotate(int number, Ge3dPoint point, Ge3dPoint xVector, Ge3dPoint yVector, double increase) {
			var instance = new GbMotionElem();
			instance.m_mode = Motion.Rotate;
			instance.m_number = (byte)number;
			instance.m_startPoint = point;
			instance.m_xVector = xVector;
			instance.m_yVector = yVector;
			instance.m_increase = increase;
			return instance;
		}

		/// <summary>
		/// 曲げ移動構築
		/// </summary>
		/// <param name="number">番号</param>
		/// <param name="startPoint">移動元</param>
		/// <param name="endPoint">移動先</param>
		/// <param name="xVector">X方向ベクトル</param>
		/// <param name="yVector">Y方向ベクトル</param>
		/// <param name="increase">曲がり</param>
		/// <param name="offset">オフセット</param>
		public static GbMotionElem Bend(int number, Ge3dPoint startPoint, Ge3dPoint endPoint, Ge3dPoint xVector, Ge3dPoint yVector, double increase, double offset) {
			var instance = new GbMotionElem();
			instance.m_mode = Motion.Bend;
			instance.m_number = (byte)number;
			instance.m_startPoint = startPoint;
			instance.m_endPoint = endPoint;
			instance.m_xVector = xVector;
			instance.m_yVector = yVector;
			instance.m_increase = increase;
			instance.m_offset = offset;
			return instance;
		}

		/// <summary>
		/// Defaults to a Slide with every point, vector and scalar zeroed; any field that
		/// readObject does not read for the mode keeps these values.
		/// </summary>
		public GbMotionElem() {
			m_mode = Motion.Slide;
			m_number = 0;
			m_startPoint = Ge3dPoint.Zero;
			m_endPoint = Ge3dPoint.Zero;
			m_xVector = Ge3dPoint.Zero;
			m_yVector = Ge3dPoint.Zero;
			m_increase = 0.0;
			m_offset = 0.0;
		}

		public override StObject postCopy() {
			base.postCopy();
			return this;
		}

		/// <summary>
		/// Rotate has no end point, so only startPoint is shifted for it; Slide and Bend shift both
		/// ends.
		/// </summary>
		public void translateBy(ref Ge3dPoint v) {
			m_startPoint.add(ref v);
			if(m_mode != Motion.Rotate) {
				m_endPoint.add(ref v);
			}
		}

		/// <summary>
		/// Same as the 3D overload but takes a 2D offset.
		/// </summary>
		public void translateBy(ref Ge2dPoint v) {
			m_startPoint.add(ref v);
			if(m_mode != Motion.Rotate) {
				m_endPoint.add(ref v);
			}
		}

		/// <summary>
		/// Points get the full transform, while xVector and yVector go through applyToVector only
		/// for Rotate and Bend, since Slide does not use them.
		/// </summary>
		public void transformBy(Ge3dMatrix m) {
			m_startPoint.transformBy(m);
			if(m_mode != Motion.Rotate) {
				m_endPoint.transformBy(m);
			}
			if(m_mode != Motion.Slide) {
				m.applyToVector(ref m_xVector);
				m.applyToVector(ref m_yVector);
			}
		}

		public void transformBy(Ge2dMatrix m) {
			m_startPoint.transformBy(m);
			if(m_mode != Motion.Rotate) {
				m_endPoint.transformBy(m);
			}
			if(m_mode != Motion.Slide) {
				m.applyToVector(ref m_xVector);
				m.applyToVector(ref m_yVector);
			}
		}

		/// <summary>
		/// Stops at the first point that parametricPoint rejects and returns false; startPoint may
		/// already have been changed by then.
		/// </summary>
		public bool parametric(GbParametricParam param) {
			if(!param.parametricPoint(ref m_startPoint))
				return false;
			if(m_mode != Motion.Rotate && !param.parametricPoint(ref m_endPoint))
				return false;
			return true;
		}

		/// <summary>
		/// Writes a leading 0, the mode byte and number, then the mode's fields; an unknown mode
		/// writes only these header values.
		/// </summary>
		public override void writeObject(ObjectWriter writer) {
			writer.write7BitEncodedInt(0);
			writer.write((byte)m_mode);
			writer.write(m_number);
			switch(m_mode) {
			case Motion.Slide:
				m_startPoint.writeTo(writer.writer);
				m_endPoint.writeTo(writer.writer);
				break;
			case Motion.Rotate:
				m_startPoint.writeTo(writer.writer);
				m_xVector.writeTo(writer.writer);
				m_yVector.writeTo(writer.writer);
				writer.write(m_increase);
				break;
			case Motion.Bend:
				m_startPoint.writeTo(writer.writer);
				m_endPoint.writeTo(writer.writer);
				m_xVector.writeTo(writer.writer);
				m_yVector.writeTo(writer.writer);
				writer.write(m_increase);
				writer.write(m_offset);
				break;
			}
		}

		/// <summary>
		/// Discards the leading integer and mirrors writeObject's order for each mode; for Slide,
		/// the vectors and scalars keep their prior values.
		/// </summary>
		public override void readObject(ObjectReader reader) {
			reader.read7BitEncodedInt();
			m_mode = (Motion)reader.readByte();
			m_number = reader.readByte();
			switch(m_mode) {
			case Motion.Slide:
				m_startPoint.readFrom(reader.reader);
				m_endPoint.readFrom(reader.reader);
				break;
			case Motion.Rotate:
				m_startPoint.readFrom(reader.reader);
				m_xVector.readFrom(reader.reader);
				m_yVector.readFrom(reader.reader);
				m_increase = reader.readDouble();
				break;
			case Motion.Bend:
				m_startPoint.readFrom(reader.reader);
				m_endPoint.readFrom(reader.reader);
				m_xVector.readFrom(reader.reader);
				m_yVector.readFrom(reader.reader);
				m_increase = reader.readDouble();
				m_offset = reader.readDouble();
				break;
			}
		}
	}
}
