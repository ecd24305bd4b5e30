/*
 * Planar parabola defined by a 2d axis placement and a focal distance stored in m_focalDist.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano2dParabola : EllanoParabola
	{
		protected Ellano2dAxis2Placement m_position;

		new public Ellano2dParabola Duplicate()
		{
			return (Ellano2dParabola)Clone();
		}

		new public Ellano2dParabola clone()
		{
			// Shallow copy: the placement field is copied as it stands, so both instances share
			// one placement object.
			return (Ellano2dParabola)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dParabola(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dParabola;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dParabola;
		}

		public Ellano2dParabola(Ellano2dAxis2Placement position, double focalDist)
		{
			m_position = position;
			m_focalDist = focalDist;
		}

		/// <summary>
		/// Leaves the placement and focal distance unset for subclasses.
		/// </summary>
		protected Ellano2dParabola()
		{
		}

		public Ellano2dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
