/*
 * Builds the planar rational B-spline curve. Each constructor creates an EllanoBsplineKnot from
 * the degree, the control-point count and the closed flag, with explicit knots and multiplicities
 * when given, or takes a ready knot object. It then keeps the control-point list and weight array
 * next to the knot object. The static and instance dimension and type members all report 2 and the
 * 2d rational B-spline tag, so the type can be identified with or without an instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano2dRationalBsplineCurve : EllanoRationalBsplineCurve
	{
		new public Ellano2dRationalBsplineCurve Duplicate()
		{
			return (Ellano2dRationalBsplineCurve)Clone();
		}

		new public Ellano2dRationalBsplineCurve clone()
		{
			// MemberwiseClone is a shallow copy, so the copy shares the control-point list, the
			// weight array and the knot object with the original.
			return (Ellano2dRationalBsplineCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dRationalBsplineCurve(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dRationalBsplineCurve;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dRationalBsplineCurve;
		}

		public Ellano2dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots, int[] knotMulti,
										List<EllanoPoint> points, double[] weights)
		{
			// points.Count gives the knot object its control-point count, so a null list throws
			// here. The list and weights are kept by reference, so the caller's later edits show
			// up in this curve.
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots, knotMulti);
			m_controlPoints = points;
			m_weights = weights;
		}

		public Ellano2dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots, 
										List<EllanoPoint> points, double[] weights)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots);
			m_controlPoints = points;
			m_weights = weights;
		}

		/// <summary>
		/// Only the degree, the point count and the closed flag are passed, and EllanoBsplineKnot
		/// derives the knot vector itself.
		/// </summary>
		public Ellano2dRationalBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  List<EllanoPoint> points, double[] weights)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed);
			m_controlPoints = points;
			m_weights = weights;
		}

		public Ellano2dRationalBsplineCurve(EllanoBsplineKnot knotData, 
										List<EllanoPoint> points, double[] weights)
		{
			if (knotData.uicp != points.Count) System.Diagnostics.Debug.Assert(true);
			m_knotData = knotData;
			m_controlPoints = points;
			m_weights = weights;
		}

		/// <summary>
		/// Leaves the knot data, points and weights unset for subclasses to fill.
		/// </summary>
		protected Ellano2dRationalBsplineCurve()
		{
		}
	}
}
