/*
 * Spatial non-rational Bezier curve defined only by its control points, reporting dimension 3.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano3dBezierCurve : EllanoBezierCurve
	{
		new public Ellano3dBezierCurve Duplicate()
		{
			return (Ellano3dBezierCurve)Clone();
		}

		new public Ellano3dBezierCurve clone()
		{
			return (Ellano3dBezierCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dBezierCurve(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dBezierCurve;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dBezierCurve;
		}

		public Ellano3dBezierCurve(List<EllanoPoint> points)
		{
			// The list is kept by reference, so adding or moving points in the caller's list
			// reshapes this curve.
			m_controlPoints = points;
		}

		protected Ellano3dBezierCurve()
		{
		}
	}
}
