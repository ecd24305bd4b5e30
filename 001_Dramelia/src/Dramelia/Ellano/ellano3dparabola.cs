/*
 * Holds the spatial parabola's placement and focal distance and reports dimension 3 with its own
 * type tag.
 */
namespace Dramelia.Ellano
{
	///<summary>
	/// 3차원 공간상의 포물선을 구현한 클래스이다.
	///</summary>
	public partial class Ellano3dParabola : EllanoParabola
	{
		private Ellano3dAxis2Placement m_position;

		new public Ellano3dParabola Duplicate()
		{
			return (Ellano3dParabola)Clone();
		}

		new public Ellano3dParabola clone()
		{
			// Shallow copy: both parabolas share one placement object.
			return (Ellano3dParabola)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dParabola(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dParabola;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dParabola;
		}

		public Ellano3dParabola(Ellano3dAxis2Placement position, double focalDist)
		{
			m_position = position;
			m_focalDist = focalDist;
		}

		/// <summary>
		/// Leaves the placement unset and can be called only inside this class.
		/// </summary>
		private Ellano3dParabola()
		{ }

		public Ellano3dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
