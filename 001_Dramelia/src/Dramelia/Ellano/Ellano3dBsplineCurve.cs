/*
 * Builds the spatial non-rational B-spline curve of dimension 3. Constructors derive an
 * EllanoBsplineKnot from degree, control-point count and closed flag, with or without explicit
 * knots and multiplicities, or accept a ready knot object. The control-point list is kept by
 * reference. The Approximate and Interpolate overloads shown here fix closed to false and pass the
 * call on to the overloads that take the flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
	public partial class Ellano3dBsplineCurve : EllanoBsplineCurve
	{
		new public Ellano3dBsplineCurve Duplicate()
		{
			return (Ellano3dBsplineCurve)Clone();
		}

		new public Ellano3dBsplineCurve clone()
		{
			// Shallow copy: the copy and the original share the control-point list and the knot
			// object.
			return (Ellano3dBsplineCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dBsplineCurve(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dBsplineCurve;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dBsplineCurve;
		}

		public Ellano3dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots, int[] knotMulti,
									  List<EllanoPoint> points)
		{
			// The count is passed by value, so the knot object keeps the size the list had here
			// even if the caller later adds or removes points.
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots, knotMulti);
			m_controlPoints = points;
		}

		public Ellano3dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  double[] knots,
									  List<EllanoPoint> points)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed, knots);
			m_controlPoints = points;
		}

		/// <summary>
		/// Only the degree, the point count and the closed flag are passed, so EllanoBsplineKnot
		/// derives the knots.
		/// </summary>
		public Ellano3dBsplineCurve(int degree, [MarshalAs(UnmanagedType.U1)] bool closed,
									  List<EllanoPoint> points)
		{
			m_knotData = new EllanoBsplineKnot(degree, points.Count, closed);
			m_controlPoints = points;
		}

		public Ellano3dBsplineCurve(EllanoBsplineKnot knotData, List<EllanoPoint> points)
		{
			if(knotData.uicp != points.Count ) System.Diagnostics.Debug.Assert(true);
			m_knotData = knotData;
			m_controlPoints = points;
		}

		protected Ellano3dBsplineCurve()
		{
		}

		static public Ellano3dBsplineCurve Approximate(List<EllanoPoint> points, double tolerace)
		{
			// Open curve assumed; tolerace is passed on unchanged.
			return Approximate(points, false, tolerace);
		}

		static public Ellano3dBsplineCurve Interpolate(List<EllanoPoint> points)
		{
			// Open curve assumed; the points go to the overload that takes a closed flag.
			return Interpolate(points, false);
		}
	}
}
