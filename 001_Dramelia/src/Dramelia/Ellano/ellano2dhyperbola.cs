/*
 * Planar hyperbola given by a 2d axis placement and x and y radii. The placement lives in this
 * class's m_position, and the radii go into m_xRadius and m_yRadius.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano2dHyperbola : EllanoHyperbola
	{
		private Ellano2dAxis2Placement m_position;

		/// <summary>
		/// Returns the result of Clone cast to this type, so callers get a Ellano2dHyperbola
		/// without casting themselves.
		/// </summary>
		new public Ellano2dHyperbola Duplicate()
		{
			return (Ellano2dHyperbola)Clone();
		}

		new public Ellano2dHyperbola clone()
		{
			// Shallow copy: both instances share one placement object, though setting position on
			// one rebinds only that instance.
			return (Ellano2dHyperbola)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dHyperbola(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dHyperbola;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dHyperbola;
		}

		public Ellano2dHyperbola(Ellano2dAxis2Placement position, double xRadius, double yRadius)
		{
			m_position = position;
			m_xRadius = xRadius;
			m_yRadius = yRadius;
		}

		/// <summary>
		/// Leaves the placement unset and can be called only inside this class.
		/// </summary>
		private Ellano2dHyperbola()
		{
		}

		public Ellano2dAxis2Placement position
		{
			get { return m_position; }
			set { m_position = value; }
		}
	}
}
