/*
 * Spatial ellipse given by a 3d axis placement and x and y radii. The placement is either built
 * from a location, an axis and a reference direction, or passed in ready-made.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano3dEllipse : EllanoEllipse
	{
		private Ellano3dAxis2Placement m_position;

		new public Ellano3dEllipse Duplicate()
		{
			return (Ellano3dEllipse)Clone();
		}

		new public Ellano3dEllipse clone()
		{
			// Shallow copy: both ellipses share one placement object.
			return (Ellano3dEllipse)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dEllipse(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dEllipse;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dEllipse;
		}

		public Ellano3dEllipse(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection, 
			double xRadius, double yRadius)
		{
			// The three points go into a new placement in the order location, axis, reference
			// direction.
			m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
			m_xRadius = xRadius;
			m_yRadius = yRadius;
		}

		public Ellano3dEllipse(Ellano3dAxis2Placement position, double xRadius, double yRadius)
		{
			// The given placement is kept by reference and stays shared with the caller.
			m_position = position;
			m_xRadius = xRadius;
			m_yRadius = yRadius;
		}

		protected Ellano3dEllipse()
		{		}

		public Ellano3dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
