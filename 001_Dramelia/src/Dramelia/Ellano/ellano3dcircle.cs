/*
 * Spatial circle given by a 3d axis placement and a radius. One constructor builds the placement
 * from a location, an axis and a reference direction, and the other takes a ready placement.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano3dCircle : EllanoCircle
	{
		private Ellano3dAxis2Placement m_position;

		new public Ellano3dCircle Duplicate()
		{
			return (Ellano3dCircle)Clone();
		}

		new public Ellano3dCircle clone()
		{
			// Shallow copy: both circles share one placement object.
			return (Ellano3dCircle)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dCircle(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dCircle;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dCircle;
		}

		public Ellano3dCircle(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection, double radius)
		{
			// The three points go into a new placement in the order location, axis, reference
			// direction.
			m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
			m_radius = radius;
		}

		public Ellano3dCircle(Ellano3dAxis2Placement position, double radius)
		{
			// The placement is stored by reference, so it is shared with the caller.
			m_position = position;
			m_radius = radius;
		}

		protected Ellano3dCircle()
		{		}

		public Ellano3dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
