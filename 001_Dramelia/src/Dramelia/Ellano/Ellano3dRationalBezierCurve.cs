/*
 * Spatial rational Bezier curve holding control points and weights, reporting dimension 3 and its
 * own type tag.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano3dRationalBezierCurve : EllanoRationalBezierCurve
	{
		new public Ellano3dRationalBezierCurve Duplicate()
		{
			return (Ellano3dRationalBezierCurve)Clone();
		}

		new public Ellano3dRationalBezierCurve clone()
		{
			return (Ellano3dRationalBezierCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dRationalBezierCurve(p);
		}
		
		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dRationalBezierCurve;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dRationalBezierCurve;
		}

		/// <summary>
		/// Points and weights are kept by reference, so the caller's later changes to either show
		/// up in this curve.
		/// </summary>
		public Ellano3dRationalBezierCurve(List<EllanoPoint> points, double[] weights)
		{
			m_controlPoints = points;
			m_weights = weights;
		}

		protected Ellano3dRationalBezierCurve()
		{
		}
	}
}
