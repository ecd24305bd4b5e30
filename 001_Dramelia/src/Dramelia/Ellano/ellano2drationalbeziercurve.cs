/*
 * Planar rational Bezier curve holding control points and weights, reporting dimension 2 and its
 * own type tag.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano2dRationalBezierCurve : EllanoRationalBezierCurve
	{
		new public Ellano2dRationalBezierCurve Duplicate()
		{
			return (Ellano2dRationalBezierCurve)Clone();
		}

		new public Ellano2dRationalBezierCurve clone()
		{
			return (Ellano2dRationalBezierCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dRationalBezierCurve(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dRationalBezierCurve;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dRationalBezierCurve;
		}

		/// <summary>
		/// Points and weights are kept by reference, so the caller's later changes to either show
		/// up in this curve.
		/// </summary>
		public Ellano2dRationalBezierCurve(List<EllanoPoint> points, double[] weights)
		{
			m_controlPoints = points;
			m_weights = weights;
		}

		protected Ellano2dRationalBezierCurve()
		{
		}
	}
}
