/*
 * Planar line given by a point and a direction vector. PointDirection stores the vector as given,
 * while PointPoint uses the first point and the difference of the two points.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano2dLine : EllanoLine
	{
		protected Ellano2dPoint m_point;
		protected Ellano2dPoint m_direction;

		new public Ellano2dLine Duplicate()
		{
			return (Ellano2dLine)Clone();
		}

		new public Ellano2dLine clone()
		{
			// Shallow copy: the point and direction fields are copied as they stand.
			return (Ellano2dLine)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dLine(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dLine;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dLine;
		}

		public Ellano2dLine(Ellano2dPoint pt, Ellano2dPoint dir)
		{
			m_point = pt; m_direction = dir;
		}

		/// <summary>
		/// Leaves point and direction unset until the properties are assigned.
		/// </summary>
		public Ellano2dLine()
		{ }

		public static Ellano2dLine PointDirection(Ellano2dPoint point, Ellano2dPoint direction)
		{
			return new Ellano2dLine(point, direction);
		}

		public static Ellano2dLine PointPoint(Ellano2dPoint point1, Ellano2dPoint point2)
		{
			// The direction is the raw difference, not normalized: from (1,1) to (4,5) gives
			// (3,4).
			return new Ellano2dLine(point1, point2 - point1);
		}

		public Ellano2dPoint point
		{
			get { return (Ellano2dPoint)m_point; }
			set { m_point = value; }
		}
		public Ellano2dPoint direction
		{
			get { return m_direction; }
			set { m_direction = value; }
		}
	}
}
