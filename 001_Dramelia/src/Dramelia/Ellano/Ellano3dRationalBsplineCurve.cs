/*
 * Builds the spatial rational B-spline curve. Each constructor creates an EllanoBsplineKnot from
 * degree, control-point count and closed flag, with explicit knots and multiplicities when given,
 * or takes a ready knot object. It keeps the control points and weights alongside. The static and
 * instance members report dimension 3 and the 3d rational B-spline tag, so the type is known with
 * or without an instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano3dRationalBsplineCurve : EllanoRationalBsplineCurve
	{
		new public Ellano3dRationalBsplineCurve Duplicate()
		{
			return (Ellano3dRationalBsplineCurve)Clone();
		}

		new public Ellano3dRationalBsplineCurve clone()
		{
			// Shallow copy: the control-point list, weight array and knot object are shared with
			// the original.
			return (Ellano3dRationalBsplineCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dRationalBsplineCurve(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dRationalBsplineCurve;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dRationalBsplineCurve;
		}

		public Ellano3dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots, int[] knotMulti,
									  List<EllanoPoint> points, double[] weights)
		{
			// points.Count is read once for the knot object, so a null list throws here and later
			// list edits do not change that count.
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots, knotMulti);
			m_controlPoints = points;
			m_weights = weights;
		}

		public Ellano3dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots, 
										List<EllanoPoint> points, double[] weights)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots);
			m_controlPoints = points;
			m_weights = weights;
		}

		/// <summary>
		/// EllanoBsplineKnot derives the knots from the degree, the point count and the closed
		/// flag.
		/// </summary>
		public Ellano3dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  List<EllanoPoint> points, double[] weights)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed);
			m_controlPoints = points;
			m_weights = weights;
		}

		/// <summary>
		/// The knot object is stored as given, so it stays shared with the caller and with any
		/// curve built from it.
		/// </summary>
		public Ellano3dRationalBsplineCurve(EllanoBsplineKnot knotData, 
										List<EllanoPoint> points, double[] weights)
		{
			if (knotData.uicp != points.Count) System.Diagnostics.Debug.Assert(true);
			m_knotData = knotData;
			m_controlPoints = points;
			m_weights = weights;
		}

		protected Ellano3dRationalBsplineCurve()
		{
		}
	}
}
