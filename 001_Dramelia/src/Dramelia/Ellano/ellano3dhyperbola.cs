/*
 * Spatial hyperbola given by a 3d axis placement and x and y radii stored in m_xRadius and
 * m_yRadius.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano3dHyperbola : EllanoHyperbola
	{
		private Ellano3dAxis2Placement m_position;

		new public Ellano3dHyperbola Duplicate()
		{
			return (Ellano3dHyperbola)Clone();
		}

		new public Ellano3dHyperbola clone()
		{
			// Shallow copy: both hyperbolas share one placement object.
			return (Ellano3dHyperbola)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dHyperbola(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dHyperbola;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dHyperbola;
		}

		public Ellano3dHyperbola(Ellano3dAxis2Placement position, double xRadius, double yRadius)
		{
			m_position = position;
			m_xRadius = xRadius;
			m_yRadius = yRadius;
		}

		/// <summary>
		/// Leaves the placement unset and can be called only inside this class.
		/// </summary>
		private Ellano3dHyperbola()
		{ }

		public Ellano3dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
