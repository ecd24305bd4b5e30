/*
 * Abstract base for 3D surfaces that converts to and from Ellano surface objects and hands
 * geometry work to them. FromEllano picks a concrete wrapper by testing the surface kind in a
 * fixed order. intersectWith and divisionBy both convert the two surfaces to Ellano form and
 * reshape a rational B-spline first operand. They then run the Ellano intersection with the global
 * tolerance set to Tolerance2.Tol. intersectWith wraps the resulting 3D curves, while divisionBy
 * trims and joins the parameter-space curves before splitting the surface and wrapping each piece.
 * Subclasses supply the conversions, grip points and a sample point.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.Ellano;


namespace Dramelia
{
	public abstract class Ge3dSurface : GeEntity
	{
		//构造函数
		protected Ge3dSurface()
		{
		}

		public abstract Ge3dTrimmedSurface asTrimmedSurface(double tol);
		public abstract EllanoSurface asEllanoSurface();//3d

		public Ge3dSurface copy()
		{
			return (Ge3dSurface)this.Clone();
		}

		public Ge3dSurface clone()
		{
			// MemberwiseClone makes a shallow copy, so reference-type fields stay shared with the
			// original.
			return (Ge3dSurface)this.MemberwiseClone();
		}

		public static Ge3dSurface FromEllano(EllanoSurface surface)
		{
			// Curve-bounded surfaces are tested first, so they become trimmed surfaces before any
			// plane or spline test is reached.
			if (surface.isCurveBoundedSurface())
				return Ge3dTrimmedSurface.FromEllano(surface);

			if (surface.isPlane())
				return Ge3dPlane.FromEllano((Ellano3dPlane)surface);

			if (surface.isBsplineSurface())
				return Ge3dNurbsSurface.FromEllano((Ellano3dBsplineSurface)surface);

			if (surface.isRationalBsplineSurface())
				return Ge3dNurbsSurface.FromEllano((Ellano3dRationalBsplineSurface)surface);
			// Any other kind is tried through conversion to a rational B-spline; if that gives
			// null, the debug assertion fires and null is returned.
			Ellano3dRationalBsplineSurface tmpSurf = surface.asEllanoRationalBspline();
			if (tmpSurf != null)
				return Ge3dNurbsSurface.FromEllano(tmpSurf);
			Debug.Assert(false);
			return null;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool is3d()
		{
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isSurface()
		{
			return true;
		}

		public List<GeCurve> intersectWith(Ge3dSurface surface)
		{
			EllanoSurface ellanoSurf2 = (EllanoSurface) surface.asEllanoSurface();
			EllanoSurface ellanoSurf1 = asEllanoSurface();
			// Only a rational B-spline first operand is reshaped: periodic directions are opened,
			// then it is replaced by a polyline-bounded surface at Tolerance2.Tol.
			if (ellanoSurf1.isRationalBsplineSurface())
			{
				if (ellanoSurf1.isUPeriodic() || ellanoSurf1.isVPeriodic())
					ellanoSurf1 = ((Ellano3dRationalBsplineSurface) ellanoSurf1).uOpened().vOpened();
				ellanoSurf1 = ellanoSurf1.asEllano3dPolylineBoundedSurface(Tolerance2.Tol);
			}

			// The Ellano global tolerance is changed only around the intersection call and reset
			// by InitTolerance right after.
			EllanoSystem.Tolerance = Tolerance2.Tol;
			List<EllanoGeometry> intersections = ellanoSurf1.intersectionsWith(ellanoSurf2, false, false);
			EllanoSystem.InitTolerance();

			if (intersections == null)
				return null;

			int num = intersections.Count;
			List<GeCurve> list = new List<GeCurve>(num);
			int index = 0;
			if (0 < num)
			{
				do
				{
					// Each result is cast to Ellano3dIntersectionCurve and its 3D curve is
					// wrapped.
					GeCurve curve = GeCurve.FromEllano(((Ellano3dIntersectionCurve) intersections[index]).curve);
					if (!curve.closed && curve.isPolyline())
					{
						Ge3dPoint startPoint = ((Ge3dPolyline) curve).startPoint;
						Ge3dPoint endPoint = ((Ge3dPolyline) curve).endPoint;
						// An open polyline whose ends meet within tolerance is made closed by
						// dropping the repeated end, so points A, B, C, A' become closed A, B, C.
						if (startPoint.Equals(ref endPoint, Tolerance2.Tol))
						{
							((Ge3dPolyline) curve).delLastPoint();
							((Ge3dPolyline) curve).closed = true;
						}
					}
					list.Add(curve);
					++index;
				} while (index < num);
			}
			return list;
		}

		public virtual List<Ge3dSurface> divisionBy(Ge3dSurface surface)
		{
			List<Ge3dSurface> list;
			int num1;
			List<EllanoGeometry> intersections;
			EllanoSurface ellanoSurf2 = (EllanoSurface) surface.asEllanoSurface();
			EllanoSurface ellanoSurf1 = asEllanoSurface();
			if (ellanoSurf1.isRationalBsplineSurface())
			{
				if (ellanoSurf1.isUPeriodic() || ellanoSurf1.isVPeriodic())
					ellanoSurf1 = ((Ellano3dRationalBsplineSurface) ellanoSurf1).uOpened().vOpened();
				ellanoSurf1 = ellanoSurf1.asEllano3dPolylineBoundedSurface(Tolerance2.Tol);
			}

			EllanoSystem.Tolerance = Tolerance2.Tol;
			// Same call as in intersectWith except the second argument is true here, and below the
			// parameter curves are read instead of the 3D ones.
			intersections = ellanoSurf1.intersectionsWith(ellanoSurf2, true, false);
			EllanoSystem.InitTolerance();

			if (intersections == null)
			{
				return null;
			}

			int count = intersections.Count;
			List<EllanoCurve> list1 = new List<EllanoCurve>(count);
			int index1 = 0;
			if (0 < count)
			{
				do
				{
					list1.Add(((Ellano3dIntersectionCurve) intersections[index1]).parameter);
					++index1;
				} while (index1 < count);
			}

			if (ellanoSurf1.isCurveBoundedSurface())
			{
				// Inner boundaries and then the outer boundary are gathered so the intersection
				// curves can be trimmed where they overlap the surface's own boundaries.
				List<Ellano2dCompositeCurve> list2 =
					new List<Ellano2dCompositeCurve>(1);
				if (((Ellano3dCurveBoundedSurface) ellanoSurf1).innerBoundaries != null)
				{
					int num2 = ((Ellano3dCurveBoundedSurface) ellanoSurf1).innerBoundaries.Count;
					int index2 = 0;
					if (0 < num2)
					{
						do
						{
							list2.Add(((Ellano3dCurveBoundedSurface) ellanoSurf1).innerBoundaries[index2]);
							++index2;
						} while (index2 < num2);
					}
				}
				list2.Add(((Ellano3dCurveBoundedSurface) ellanoSurf1).outerBoundary);
				list1 = Module1.TrimCurvesByOverlap(list1, list2);
			}
			if (list1 == null)
				return null;
			list1 = Module1.JoinConnectedPolylines(list1);
			if (list1 == null)
				return null;
			// Each piece Ellano returns is curve-bounded, so FromEllano routes it to the
			// trimmed-surface wrapper.
			List<Ellano3dCurveBoundedSurface> list3 = ellanoSurf1.divisionBy(list1);
			if (list3 == null)
				return null;

			num1 = list3.Count;
			list = new List<Ge3dSurface>(num1);
			int index3 = 0;
			if (0 < num1)
			{
				do
				{
					list.Add(FromEllano(list3[index3]));
					++index3;
				} while (index3 < num1);
			}

			// Fewer than two pieces means the surface was not split, so this case returns null
			// just like a failure.
			if (list.Count < 2)
				return null;
			return list;
		}
		/// <summary>
		/// The base returns null; subclasses that have a local frame can override it.
		/// </summary>
		public virtual Ge3dMatrix localToWorldMatrix() { return null; }
		public abstract Ge3dPoint[] getGripPoints();

		public abstract void setGripPoints(Ge3dPoint[] points, int[] flags);

        public abstract Ge3dPoint getSamplePoint();
    }
}
