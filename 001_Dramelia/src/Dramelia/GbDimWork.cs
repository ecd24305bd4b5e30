/*
 * Holds the scratch state for one rebuild of a dimension. GbDimension.makingDimens or resetEx
 * creates a fresh instance, stores the transposed ICS frame in m_icsMatrix and the control points
 * converted into that frame, and the construction hooks then fill the vectors, angles and points.
 */
namespace Dramelia;

public abstract partial class GbDimension
{
	protected class GbDimWork
	{
		/**
		 * 内部参考点
		 */
		public Ge3dPoint[] m_control = new Ge3dPoint[0];

		/**
		 * 内部参考点
		 */
		public Ge3dPoint[] m_points = new Ge3dPoint[0];

		/**
		 * ICS矩阵
		 */
		public Ge3dMatrix m_icsMatrix = Ge3dMatrix.Unity;

		/**
		 * 尺寸标注的圆心
		 */
		public Ge3dPoint m_center = Ge3dPoint.Zero;

		/**
		 * 第一测量点到圆心的向量
		 */
		public Ge3dPoint m_vectorX = Ge3dPoint.Zero;

		/**
		 * 第二测量点到圆心的向量
		 */
		public Ge3dPoint m_vectorY = Ge3dPoint.Zero;

		/**
		 * 小角度（底部尺寸线）或半径
		 */
		public GeAngle m_angleS = GeAngle.Zero;

		/**
		 * 大角度（顶部尺寸线）或起点角
		 */
		public GeAngle m_angleE = GeAngle.Zero;

		/**
		 * 文本对象的多段线对象
		 */
		public Ge3dPolyline m_aTextPolygon = null;

		/**
		 * WCS矩阵
		 */
		public Ge3dMatrix wcsMatrix => m_icsMatrix.transposedCopy();

		/**
		 * 获取弧度
		 */
		public double angleS => m_angleS.GetRadians();

		/// <summary>
		/// Radians of m_angleE, read through GetRadians in the same way as angleS.
		/// </summary>
		public double angleE => m_angleE.GetRadians();

		/**
		 * 获取文本对象的多段线对象
		 */
		public Ge3dPolyline textPolygon
		{
			get
			{
				return m_aTextPolygon;
			}
			set
			{
				m_aTextPolygon = value;
			}
		}

		/**
		 * 检查是否有文本对象的多段线对象
		 * 
		 * @return
		 */
		public bool hasTextPolygon()
		{
			// True exactly when textPolygon holds a non-null polyline;
			// GbDimension.setDimTextVector then leaves alignment and text position untouched.
			int result = ((m_aTextPolygon != null) ? 1 : 0);
			return (byte)result != 0;
		}
	}
}
