/*
 * Spatial line given by a point and a direction vector. PointDirection keeps the vector as given,
 * while PointPoint uses the first point and the difference of the two points.
 */
namespace Dramelia.Ellano
{
	public partial class Ellano3dLine : EllanoLine
	{
		protected Ellano3dPoint m_point;
		protected Ellano3dPoint m_direction;

		new public Ellano3dLine Duplicate()
		{
			return (Ellano3dLine)Clone();
		}

		new public Ellano3dLine clone()
		{
			// Shallow copy: the point and direction fields are copied as they stand.
			return (Ellano3dLine)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dLine(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dLine;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dLine;
		}

		public Ellano3dLine(Ellano3dPoint pt, Ellano3dPoint dir)
		{
			m_point = pt; m_direction = dir;
		}

		/// <summary>
		/// Leaves point and direction unset until the properties are assigned.
		/// </summary>
		public Ellano3dLine()
		{ }

		public static Ellano3dLine PointDirection(Ellano3dPoint point, Ellano3dPoint direction)
		{
			return new Ellano3dLine(point, direction);
		}

		public static Ellano3dLine PointPoint(Ellano3dPoint point1, Ellano3dPoint point2)
		{
			// The direction is the raw difference, not normalized: from (0,0,0) to (2,0,0) gives
			// (2,0,0), and equal points give a zero vector.
			return new Ellano3dLine(point1, point2 - point1);
		}

		public Ellano3dPoint point
		{
			get { return m_point; }
			set { m_point = value; }
		}
		public Ellano3dPoint direction
		{
			get { return m_direction; }
			set { m_direction = value; }
		}
	}
}
