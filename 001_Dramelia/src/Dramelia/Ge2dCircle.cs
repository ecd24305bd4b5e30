/*
 * Models a planar circle or circular arc as a frame matrix (its Translation is the center, its
 * XAxis the direction angles are measured from), a radius, a start angle and a signed sweep, plus
 * a flag that turns an arc into a sector. Point evaluation through coordinatesAt feeds the start,
 * middle and end points, and the same angle scheme drives tessellation, polyline, 3D and Ellano
 * conversions, grips and binary serialization. Intersections with lines and circles are solved
 * against the full circle, then optionally filtered through testOn. testOn, boundingBox and the
 * parametric-edit pair all rank points with QuadrantParameter, a pseudo-angle around the world
 * axes. SplitAt cuts the arc at intersection points into open sub-arcs, and transformBy re-derives
 * the radius and mirrors the angles when the frame's handedness flips.
 */
using Dramelia.Ellano;
using Dramelia.StPL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Dramelia
{
	public class Ge2dCircle : Ge2dCurve
	{
		/// <summary>
		/// Radians, measured from the frame's XAxis. coordinatesAt adds it to every parameter, so
		/// parameter 0 is always the start point.
		/// </summary>
		private double startAngle;
		/// <summary>
		/// Signed sweep in radians. Negative means clockwise (isClockwise), and a magnitude of 2π
		/// or more makes the curve a full circle (isPeriodic). end is startAngle + increaseAngle.
		/// </summary>
		private double increaseAngle;
		/// <summary>
		/// expand draws nothing when its magnitude is below 1e-6, and Circle returns null for a
		/// three-point fit below that size.
		/// </summary>
		private double radiusValue;
		/// <summary>
		/// For a full circle this only changes the final vertex flag in expand. For an arc, closed
		/// means a sector whose outline returns through the center (see expand, asPolyline and
		/// asEllanoCurve).
		/// </summary>
		private bool isClosed;
		/// <summary>
		/// coordinatesAt and asLineSegments use only its Translation and its XAxis components as a
		/// rotation, while expand and as3dCurve use the whole matrix.
		/// </summary>
		private Ge2dMatrix matrix;
		public Ge2dCircle CopyCurve()
		{
			return (Ge2dCircle)Clone();
		}
		/// <summary>
		/// MemberwiseClone is shallow, so the copy refers to the same Ge2dMatrix object as this
		/// circle until postCopy replaces it with a clone.
		/// </summary>
		public Ge2dCircle clone()
		{
			return (Ge2dCircle)MemberwiseClone();
		}
		/// <summary>
		/// Stores the given matrix reference as the frame and takes start and sweep as given,
		/// without normalizing them.
		/// </summary>
		public Ge2dCircle(Ge2dMatrix position, double radius, double start, double increase, [MarshalAs(UnmanagedType.U1)] bool closed)
		{
			this.matrix = position;
			this.radiusValue = radius;
			this.startAngle = start;
			this.increaseAngle = increase;
			this.isClosed = closed;
		}
		/// <summary>
		/// Builds an axis-aligned frame at the center, so angles here are measured from the world X
		/// axis.
		/// </summary>
		public Ge2dCircle(Ge2dPoint center, double radius, double start, double increase, [MarshalAs(UnmanagedType.U1)] bool closed)
		{
			this.matrix = new Ge2dMatrix(ref Ge2dPoint.UnitX, ref Ge2dPoint.UnitY, ref center);
			this.radiusValue = radius;
			this.startAngle = start;
			this.increaseAngle = increase;
			this.isClosed = closed;
		}
		/// <summary>
		/// Full closed circle: sweep 2π from angle 0.
		/// </summary>
		public Ge2dCircle(Ge2dPoint center, double radius)
		{
			this.matrix = new Ge2dMatrix(ref Ge2dPoint.UnitX, ref Ge2dPoint.UnitY, ref center);
			this.radiusValue = radius;
			this.startAngle = 0.0;
			this.increaseAngle = Math.PI * 2.0;
			this.isClosed = true;
		}
		/// <summary>
		/// Radius-0 full circle on a default frame; Circle starts from this and then fills in
		/// radius and center.
		/// </summary>
		public Ge2dCircle()
		{
			this.matrix = new Ge2dMatrix();
			this.radiusValue = 0.0;
			this.startAngle = 0.0;
			this.increaseAngle = Math.PI * 2.0;
			this.isClosed = true;
		}
		/// <summary>
		/// Converts an end angle into a sweep that is never negative. Only a negative difference is
		/// wrapped. Example: start 3, end 1 gives −2, then −2 + 2π ≈ 4.283. A difference above 2π
		/// is kept as is.
		/// </summary>
		public static Ge2dCircle StartEnd(Ge2dMatrix position, double radius, double start, double end, [MarshalAs(UnmanagedType.U1)] bool closed)
		{
			double num = end - start;
			bool flag = num < 0.0;
			if (flag)
			{
				do
				{
					num += 6.2831853071795862;
				}
				while (num < 0.0);
			}
			return new Ge2dCircle(position, radius, start, num, closed);
		}
		/// <summary>
		/// Fits the circle through three points. It returns null whenever RadiusFrom yields a
		/// radius below 1e-6, which includes its 0 result when Ellano2dCircle.FromPoints finds no
		/// circle.
		/// </summary>
		public static Ge2dCircle Circle(Ge2dPoint pt0, Ge2dPoint pt1, Ge2dPoint pt2)
		{
			Ge2dCircle ge2dCircle = new Ge2dCircle();
			Ge2dPoint center = default(Ge2dPoint);
			double num = Ge2dCircle.RadiusFrom(pt0, pt1, pt2, ref center);
			ge2dCircle.radiusValue = num;
			bool flag = num < 1E-06;
			Ge2dCircle result;
			if (flag)
			{
				result = null;
			}
			else
			{
				// Only the translation is set, so the frame axes stay those of the default matrix
				// and the result keeps the full closed sweep.
				ge2dCircle.matrix.Translation = center;
				result = ge2dCircle;
			}
			return result;
		}
		/// <summary>
		/// Three-point arc from p0 through p1 to p2, or null when no circle fits. The start is p0's
		/// angle about the center, and the sign of the sweep is chosen so that the arc passes p1.
		/// </summary>
		public static Ge2dCircle Arc(Ge2dPoint p0, Ge2dPoint p1, Ge2dPoint p2)
		{
			Ge2dCircle ge2dCircle = Ge2dCircle.Circle(p0, p1, p2);
			bool flag = ge2dCircle == null;
			Ge2dCircle result;
			if (flag)
			{
				result = null;
			}
			else
			{
				double num = ge2dCircle.matrix.Translation.angleFromXAxis(ref p0);
				double num2 = ge2dCircle.matrix.Translation.angleFromXAxis(ref p1);
				double num3 = ge2dCircle.matrix.Translation.angleFromXAxis(ref p2);
				double increase;
				// When GeAngle.InAngle places p1's angle within the span from p0's to p2's, the
				// sweep is the regulated p0→p2 difference. Otherwise it is the negated regulated
				// p2→p0 difference, running the other way.
				if (GeAngle.InAngle(num2, num, num3))
				{
					increase = GeAngle.Regulate(num3 - num);
				}
				else
				{
					increase = -GeAngle.Regulate(num - num3);
				}
				ge2dCircle.startAngle = num;
				ge2dCircle.increaseAngle = increase;
				ge2dCircle.closed = false;
				result = ge2dCircle;
			}
			return result;
		}
		/// <summary>
		/// Unwraps an optional trimmed Ellano curve. An untrimmed curve becomes a closed full
		/// circle (0, 2π). A trimmed one takes the trimming section's start and increase, and its
		/// closed flag comes from curve.isPeriodic().
		/// </summary>
		public static Ge2dCircle FromEllano(EllanoCurve curve)
		{
			double num = 0.0;
			double num2 = 6.2831853071795862;
			bool flag = true;
			bool flag2 = curve.isTrimmedCurve();
			EllanoCircle ellanoCircle;
			if (flag2)
			{
				EllanoParameterSection trimmingSection = ((EllanoTrimmedCurve)curve).trimmingSection;
				num = trimmingSection.start;
				num2 = trimmingSection.increase;
				flag = curve.isPeriodic();
				ellanoCircle = (EllanoCircle)((EllanoTrimmedCurve)curve).curve;
			}
			else
			{
				ellanoCircle = (EllanoCircle)curve;
			}
			Ge2dPoint location = default(Ge2dPoint);
			Ge2dPoint point = default(Ge2dPoint);
			// 2D and 3D Ellano circles keep their placement in different types, so location and
			// reference direction are read through the matching cast before building the frame
			// with Ge2dMatrix.FromVector.
			bool flag3 = ellanoCircle.is2d();
			if (flag3)
			{
				location.set(((Ellano2dCircle)ellanoCircle).position.location);
				point.set(((Ellano2dCircle)ellanoCircle).position.refDirection);
			}
			else
			{
				point.set(((Ellano3dCircle)ellanoCircle).position.refDirection);
				location.set(((Ellano3dCircle)ellanoCircle).position.location);
			}
			Ge2dMatrix position = Ge2dMatrix.FromVector(ref location, ref point);
			return new Ge2dCircle(position, ellanoCircle.radius, num, num2, flag);
		}
		public override GeometryType geometryType
		{
			get
			{
				return GeometryType.Circle2D;
			}
		}
		public double start
		{
			get
			{
				return this.startAngle;
			}
			set
			{
				this.startAngle = value;
			}
		}
		public double increase
		{
			get
			{
				return this.increaseAngle;
			}
			set
			{
				this.increaseAngle = value;
			}
		}
		/// <summary>
		/// The setter keeps the start and changes only the sweep: with start 1 and end set to 3,
		/// increase becomes 2.
		/// </summary>
		public double end
		{
			get
			{
				return this.increaseAngle + this.startAngle;
			}
			set
			{
				this.increaseAngle = value - this.startAngle;
			}
		}
		public override bool closed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.isClosed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.isClosed = value;
			}
		}
		public double radius
		{
			get
			{
				return this.radiusValue;
			}
			set
			{
				this.radiusValue = value;
			}
		}
		public override Ge2dPoint startPoint
		{
			get
			{
				return this.coordinatesAt(0.0);
			}
			// Converts the new point to an angle about the center, relative to the frame's XAxis,
			// and lets GeFunction.SetArcEnd adjust start and sweep by ref; false marks the start
			// end, true (in endPoint) the other end.
			set { GeFunction.SetArcEnd(ref this.startAngle, ref this.increaseAngle, this.matrix.Translation.angleFromXAxis(ref value) - this.matrix.XAxis.angleFromXAxis(), false); }
		}
		public override Ge2dPoint endPoint
		{
			get
			{
				return this.coordinatesAt(this.increaseAngle);
			}
			set { GeFunction.SetArcEnd(ref this.startAngle, ref this.increaseAngle, this.matrix.Translation.angleFromXAxis(ref value) - this.matrix.XAxis.angleFromXAxis(), true); }
		}
		/// <summary>
		/// Evaluated at half the signed sweep, so it lies on the arc for either direction.
		/// </summary>
		public override Ge2dPoint middlePoint
		{
			get
			{
				return this.coordinatesAt(this.increaseAngle * 0.5);
			}
		}
		public Ge2dPoint location
		{
			get
			{
				return this.matrix.Translation;
			}
			set
			{
				this.matrix.Translation = value;
			}
		}
		public Ge2dPoint xVector
		{
			get
			{
				return this.matrix.XAxis;
			}
			set
			{
				this.matrix.XAxis = value;
			}
		}
		public Ge2dPoint yVector
		{
			get
			{
				return this.matrix.YAxis;
			}
			set
			{
				this.matrix.YAxis = value;
			}
		}
		public Ge2dMatrix position
		{
			get
			{
				return this.matrix;
			}
			set
			{
				this.matrix = value;
			}
		}
		/// <summary>
		/// t counts from the start angle. The local point (r cos, r sin) is rotated by the XAxis
		/// components and shifted to the center. Example: center (1,1), XAxis (0,1), radius 2,
		/// start 0, t 0 gives (1 + 0·2 − 1·0, 1 + 1·2 + 0·0) = (1,3).
		/// </summary>
		public override Ge2dPoint coordinatesAt(double t)
		{
			Ge2dMatrix ge2dMatrix = this.matrix;
			t += this.startAngle;
			double value = Math.Cos(t) * this.radiusValue;
			double value2 = Math.Sin(t) * this.radiusValue;
			double y = ge2dMatrix.XAxis.y;
			double x = ge2dMatrix.XAxis.x;
			return new Ge2dPoint(ge2dMatrix.Translation.x + x * value - y * value2, ge2dMatrix.Translation.y + y * value + x * value2);
		}
		/// <summary>
		/// Adds an axis-aligned box to the given box. A full circle adds center ± radius. An arc
		/// compares the quadrant pseudo-angles of its ends and keeps a side of the full box only
		/// where the arc crosses the matching axis extreme.
		/// </summary>
		public override void boundingBox(Ge2dBox box)
		{
			Ge2dPoint ge2dPoint = new Ge2dPoint(this.matrix.Translation.x - this.radiusValue, this.matrix.Translation.y - this.radiusValue);
			Ge2dPoint ge2dPoint2 = new Ge2dPoint(this.matrix.Translation.x + this.radiusValue, this.matrix.Translation.y + this.radiusValue);
			bool flag = this.isPeriodic();
			if (flag)
			{
				box.addPoint(ref ge2dPoint);
				box.addPoint(ref ge2dPoint2);
			}
			else
			{
				// With a negative sweep the ends are swapped, so ge2dPoint3 → ge2dPoint4 always
				// runs counterclockwise, which is the order the quadrant cases below assume.
				Ge2dPoint ge2dPoint3 = this.startPoint;
				Ge2dPoint ge2dPoint4 = this.endPoint;
				bool flag2 = this.increaseAngle < 0.0;
				if (flag2)
				{
					Ge2dPoint ge2dPoint5 = ge2dPoint3;
					ge2dPoint3 = ge2dPoint4;
					ge2dPoint4 = ge2dPoint5;
				}
				double num = this.QuadrantParameter(ge2dPoint3);
				double num2 = this.QuadrantParameter(ge2dPoint4);
				// The integer part of a QuadrantParameter value is the quadrant index (0: +x+y, 1:
				// −x+y, 2: −x−y, 3: +x−y), so this checks whether both ends fall in the same
				// quadrant.
				int num3 = (int)num - (int)num2;
				bool flag3 = ((num3 < 0) ? (-num3) : num3) < 1;
				if (flag3)
				{
					// Same quadrant, but the counterclockwise start lies past the end: the arc
					// wraps through all four axis extremes, so the full box is used.
					bool flag4 = num > num2;
					if (flag4)
					{
						box.addPoint(ref ge2dPoint);
						box.addPoint(ref ge2dPoint2);
					}
					else
					{
						// Same quadrant without wrapping: the box spans just the two ends. In
						// quadrant 0, x falls and y rises counterclockwise, so min = (end.x,
						// start.y) and max = (start.x, end.y).
						bool flag5 = num >= 0.0 && num < 1.0;
						if (flag5)
						{
							ge2dPoint.x = ge2dPoint4.x;
							ge2dPoint.y = ge2dPoint3.y;
							ge2dPoint2.x = ge2dPoint3.x;
							ge2dPoint2.y = ge2dPoint4.y;
						}
						else
						{
							bool flag6 = num >= 1.0 && num < 2.0;
							if (flag6)
							{
								ge2dPoint.x = ge2dPoint4.x;
								ge2dPoint.y = ge2dPoint4.y;
								ge2dPoint2.x = ge2dPoint3.x;
								ge2dPoint2.y = ge2dPoint3.y;
							}
							else
							{
								bool flag7 = num >= 2.0 && num < 3.0;
								if (flag7)
								{
									ge2dPoint.x = ge2dPoint3.x;
									ge2dPoint.y = ge2dPoint4.y;
									ge2dPoint2.x = ge2dPoint4.x;
									ge2dPoint2.y = ge2dPoint3.y;
								}
								else
								{
									ge2dPoint.x = ge2dPoint3.x;
									ge2dPoint.y = ge2dPoint3.y;
									ge2dPoint2.x = ge2dPoint4.x;
									ge2dPoint2.y = ge2dPoint4.y;
								}
							}
						}
						box.addPoint(ref ge2dPoint);
						box.addPoint(ref ge2dPoint2);
					}
				}
				else
				{
					// Different quadrants: ge2dPoint/ge2dPoint2 still hold the full box, and each
					// case tightens only the sides whose axis extreme the arc does not reach.
					// Example: start in quadrant 0, end in quadrant 1 crosses only +Y, so max.y
					// stays center + r, min.x = end.x, max.x = start.x and min.y is the lower end.
					bool flag8 = num >= 0.0 && num < 1.0;
					if (flag8)
					{
						bool flag9 = num2 >= 1.0 && num2 < 2.0;
						if (flag9)
						{
							ge2dPoint.x = ge2dPoint4.x;
							double y = ge2dPoint3.y;
							double y2 = ge2dPoint4.y;
							bool flag10 = y < y2;
							if (flag10)
							{
								ge2dPoint.y = y;
							}
							else
							{
								ge2dPoint.y = y2;
							}
							ge2dPoint2.x = ge2dPoint3.x;
						}
						else
						{
							bool flag11 = num2 >= 2.0 && num2 < 3.0;
							if (flag11)
							{
								ge2dPoint.y = ge2dPoint4.y;
								ge2dPoint2.x = ge2dPoint3.x;
							}
							else
							{
								double x = ge2dPoint3.x;
								double x2 = ge2dPoint4.x;
								bool flag12 = x < x2;
								if (flag12)
								{
									ge2dPoint2.x = x2;
								}
								else
								{
									ge2dPoint2.x = x;
								}
							}
						}
					}
					else
					{
						bool flag13 = num >= 1.0 && num < 2.0;
						if (flag13)
						{
							bool flag14 = num2 >= 0.0 && num2 < 1.0;
							if (flag14)
							{
								double y3 = ge2dPoint3.y;
								double y4 = ge2dPoint4.y;
								bool flag15 = y3 < y4;
								if (flag15)
								{
									ge2dPoint2.y = y4;
								}
								else
								{
									ge2dPoint2.y = y3;
								}
							}
							else
							{
								bool flag16 = num2 >= 2.0 && num2 < 3.0;
								if (flag16)
								{
									ge2dPoint.y = ge2dPoint4.y;
									ge2dPoint2.y = ge2dPoint3.y;
									double x3 = ge2dPoint3.x;
									double x4 = ge2dPoint4.x;
									bool flag17 = x3 < x4;
									if (flag17)
									{
										ge2dPoint2.x = x4;
									}
									else
									{
										ge2dPoint2.x = x3;
									}
								}
								else
								{
									ge2dPoint2.x = ge2dPoint4.x;
									ge2dPoint2.y = ge2dPoint3.y;
								}
							}
						}
						else
						{
							bool flag18 = num >= 2.0 && num < 3.0;
							if (flag18)
							{
								bool flag19 = num2 >= 0.0 && num2 < 1.0;
								if (flag19)
								{
									ge2dPoint.x = ge2dPoint3.x;
									ge2dPoint2.y = ge2dPoint4.y;
								}
								else
								{
									bool flag20 = num2 >= 1.0 && num2 < 2.0;
									if (flag20)
									{
										double x5 = ge2dPoint3.x;
										double x6 = ge2dPoint4.x;
										bool flag21 = x5 < x6;
										if (flag21)
										{
											ge2dPoint.x = x5;
										}
										else
										{
											ge2dPoint.x = x6;
										}
									}
									else
									{
										ge2dPoint.x = ge2dPoint3.x;
										ge2dPoint2.x = ge2dPoint4.x;
										double y5 = ge2dPoint3.y;
										double y6 = ge2dPoint4.y;
										bool flag22 = y5 < y6;
										if (flag22)
										{
											ge2dPoint2.y = y6;
										}
										else
										{
											ge2dPoint2.y = y5;
										}
									}
								}
							}
							else
							{
								bool flag23 = num2 >= 0.0 && num2 < 1.0;
								if (flag23)
								{
									double x7 = ge2dPoint3.x;
									double x8 = ge2dPoint4.x;
									bool flag24 = x7 < x8;
									if (flag24)
									{
										ge2dPoint.x = x7;
									}
									else
									{
										ge2dPoint.x = x8;
									}
									ge2dPoint.y = ge2dPoint3.y;
									ge2dPoint2.y = ge2dPoint4.y;
								}
								else
								{
									bool flag25 = num2 >= 1.0 && num2 < 2.0;
									if (flag25)
									{
										ge2dPoint.x = ge2dPoint4.x;
										ge2dPoint.y = ge2dPoint3.y;
									}
									else
									{
										double y7 = ge2dPoint3.y;
										double y8 = ge2dPoint4.y;
										bool flag26 = y7 < y8;
										if (flag26)
										{
											ge2dPoint.y = y7;
										}
										else
										{
											ge2dPoint.y = y8;
										}
									}
								}
							}
						}
					}
					box.addPoint(ref ge2dPoint);
					box.addPoint(ref ge2dPoint2);
				}
			}
		}
		/// <summary>
		/// Classifies a point against the curve. It is Outer when its distance from the center
		/// differs from the radius by more than Tolerance2.Tol; a full circle otherwise reports
		/// Inner. For an arc, the pseudo-angles decide between StartPoint, EndPoint, Inner
		/// (strictly between the ends) and Outer.
		/// </summary>
		public override TestOnType testOn(ref Ge2dPoint p)
		{
			double num = this.matrix.Translation.distance(ref p);
			double num2 = num - this.radiusValue;
			double d = (num2 < 0.0) ? (-num2) : num2;
			bool flag = d > Tolerance2.Tol;
			TestOnType result;
			if (flag)
			{
				result = TestOnType.Outer;
			}
			else
			{
				bool flag2 = this.isPeriodic();
				if (flag2)
				{
					result = TestOnType.Inner;
				}
				else
				{
					double num3 = this.QuadrantParameter(p);
					Ge2dPoint p2 = this.startPoint;
					double num4 = this.QuadrantParameter(p2);
					Ge2dPoint p3 = this.endPoint;
					double num5 = this.QuadrantParameter(p3);
					// The end matches are tested before ordering, with a fixed 1e-6 on the
					// pseudo-angle rather than on distance.
					double value = num3 - num4;
					double num6 = (value < 0.0) ? (-value) : value;
					bool flag3 = num6 < 1E-06;
					if (flag3)
					{
						result = TestOnType.StartPoint;
					}
					else
					{
						double value2 = num3 - num5;
						double num7 = (value2 < 0.0) ? (-value2) : value2;
						bool flag4 = num7 < 1E-06;
						if (flag4)
						{
							result = TestOnType.EndPoint;
						}
						else
						{
							// Swapping on a negative sweep puts the ends in counterclockwise
							// order, so only the wrap test below depends on direction.
							bool flag5 = this.increaseAngle < 0.0;
							if (flag5)
							{
								double num8 = num4;
								num4 = num5;
								num5 = num8;
							}
							// An end pseudo-angle below the start one means the arc passes the +X
							// axis (pseudo-angle 0/4). There, a point is inside when it lies after
							// the start or before the end, rather than between them.
							bool flag6 = num5 < num4;
							if (flag6)
							{
								bool flag7 = num3 > num4 || num3 < num5;
								if (flag7)
								{
									return TestOnType.Inner;
								}
							}
							else
							{
								bool flag8 = num3 > num4 && num3 < num5;
								if (flag8)
								{
									return TestOnType.Inner;
								}
							}
							result = TestOnType.Outer;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// True for any testOn result other than Outer, which includes the two end points.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool contains(ref Ge2dPoint o)
		{
			return this.testOn(ref o) != TestOnType.Outer;
		}
		/// <summary>
		/// Intersects the full circles and, when isLineSegment is set, keeps only points that both
		/// curves' contains accept. s and t stay matched to the returned points: when one of two
		/// points survives, its entries move to index 0 and the arrays are shrunk to length 1.
		/// </summary>
		public Ge2dPoint[] intersectWith(Ge2dCircle cir, out double[] s, out double[] t, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			Ge2dPoint[] array = this.IntersectCircle(cir, out s, out t);
			bool flag = array == null;
			Ge2dPoint[] result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = array.Length == 1;
				if (flag2)
				{
					bool flag3 = isLineSegment;
					if (flag3)
					{
						bool flag4 = this.contains(ref array[0]);
						if (flag4)
						{
							flag4 = cir.contains(ref array[0]);
						}
						bool flag5 = !flag4;
						if (flag5)
						{
							return null;
						}
					}
					result = array;
				}
				else
				{
					result = array;
					bool flag6 = isLineSegment;
					if (flag6)
					{
						// Each point must lie on both arcs, not just on the full circles.
						bool flag7 = this.contains(ref array[0]) && cir.contains(ref array[0]);
						bool flag8 = this.contains(ref array[1]) && cir.contains(ref array[1]);
						if (!flag7 && !flag8)
						{
							result = null;
						}
						else if (!flag7 || !flag8)
						{
							Ge2dPoint[] array2 = new Ge2dPoint[1];
							if (flag7)
							{
								array2[0] = array[0];
								bool flag12 = s != null;
								if (flag12)
								{
									Array.Resize<double>(ref s, 1);
								}
								bool flag13 = t != null;
								if (flag13)
								{
									Array.Resize<double>(ref t, 1);
								}
							}
							else
							{
								array2[0] = array[1];
								bool flag14 = s != null;
								if (flag14)
								{
									s[0] = s[1];
									Array.Resize<double>(ref s, 1);
								}
								bool flag15 = t != null;
								if (flag15)
								{
									t[0] = t[1];
									Array.Resize<double>(ref t, 1);
								}
							}
							result = array2;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Same filtering as the circle overload, with the line side tested by
		/// line.lineSegmentContains.
		/// </summary>
		public Ge2dPoint[] intersectWith(Ge2dLine line, out double[] s, out double[] t, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			Ge2dPoint[] array = this.IntersectLine(line, out s, out t);
			bool flag = array == null;
			Ge2dPoint[] result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = array.Length == 1;
				if (flag2)
				{
					bool flag3 = isLineSegment;
					if (flag3)
					{
						bool flag4 = this.contains(ref array[0]);
						if (flag4)
						{
							flag4 = line.lineSegmentContains(ref array[0]);
						}
						bool flag5 = flag4;
						if (flag5)
						{
							return array;
						}
						result = null;
					}
					else
					{
						result = array;
					}
				}
				else
				{
					result = array;
					bool flag6 = isLineSegment;
					if (flag6)
					{
						bool flag7 = this.contains(ref array[0]) && line.lineSegmentContains(ref array[0]);
						bool flag8 = this.contains(ref array[1]) && line.lineSegmentContains(ref array[1]);
						if (!flag7 && !flag8)
						{
							result = null;
						}
						else if (!flag7 || !flag8)
						{
							Ge2dPoint[] array2 = new Ge2dPoint[1];
							if (flag7)
							{
								array2[0] = array[0];
								bool flag12 = s != null;
								if (flag12)
								{
									Array.Resize<double>(ref s, 1);
								}
								bool flag13 = t != null;
								if (flag13)
								{
									Array.Resize<double>(ref t, 1);
								}
							}
							else
							{
								array2[0] = array[1];
								bool flag14 = s != null;
								if (flag14)
								{
									s[0] = s[1];
									Array.Resize<double>(ref s, 1);
								}
								bool flag15 = t != null;
								if (flag15)
								{
									t[0] = t[1];
									Array.Resize<double>(ref t, 1);
								}
							}
							result = array2;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Lines and circles take the dedicated overloads. Any other curve goes to the base
		/// implementation, which is always passed false for isLineSegment.
		/// </summary>
		public override Ge2dPoint[] intersectWith(Ge2dCurve curve, out double[] param1, out double[] param2, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			bool flag = curve.isLine();
			Ge2dPoint[] result;
			if (flag)
			{
				result = this.intersectWith((Ge2dLine)curve, out param1, out param2, isLineSegment);
			}
			else
			{
				bool flag2 = curve.isCircle();
				if (flag2)
				{
					result = this.intersectWith((Ge2dCircle)curve, out param1, out param2, isLineSegment);
				}
				else
				{
					result = base.intersectWith(curve, out param1, out param2, false);
				}
			}
			return result;
		}
		/// <summary>
		/// Returns null when no intersection survives. Otherwise SplitAt decides, and it too can
		/// return null when fewer than two pieces result.
		/// </summary>
		public List<Ge2dCurve> divisionBy(Ge2dCircle cir, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			double[] array = null;
			double[] array2 = null;
			Ge2dPoint[] array3 = this.intersectWith(cir, out array, out array2, isLineSegment);
			bool flag = array3 == null;
			List<Ge2dCurve> result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.SplitAt(array3);
			}
			return result;
		}
		public List<Ge2dCurve> divisionBy(Ge2dLine line, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			double[] array = null;
			double[] array2 = null;
			Ge2dPoint[] array3 = this.intersectWith(line, out array, out array2, isLineSegment);
			bool flag = array3 == null;
			List<Ge2dCurve> result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.SplitAt(array3);
			}
			return result;
		}
		/// <summary>
		/// Dispatches like intersectWith; other curve types go to the base with isLineSegment
		/// false.
		/// </summary>
		public override List<Ge2dCurve> divisionBy(Ge2dCurve curve, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			bool flag = curve.isLine();
			List<Ge2dCurve> result;
			if (flag)
			{
				result = this.divisionBy((Ge2dLine)curve, isLineSegment);
			}
			else
			{
				bool flag2 = curve.isCircle();
				if (flag2)
				{
					result = this.divisionBy((Ge2dCircle)curve, isLineSegment);
				}
				else
				{
					result = base.divisionBy(curve, false);
				}
			}
			return result;
		}
		public override Ge2dMatrix localToWorldMatrix()
		{
			return this.matrix;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isCircle()
		{
			return true;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isConic()
		{
			return true;
		}
		/// <summary>
		/// Clamps |sweep| to 2π and reports a full circle when it reaches 2π. Example: increase −2π
		/// → true, 6.28 → false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isPeriodic()
		{
			double d = this.increaseAngle;
			double num;
			if (d > 0.0)
			{
				num = (d < 6.2831853071795862) ? d : 6.2831853071795862;
			}
			else
			{
				num = (d > -6.2831853071795862) ? (-d) : 6.2831853071795862;
			}
			return !(num < 6.2831853071795862);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isClockwise()
		{
			int num;
			if (this.increaseAngle < 0.0)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			return num != 0;
		}
		/// <summary>
		/// Replaces the shared frame reference left by a shallow copy with this object's own clone,
		/// so transforming the copy does not move the original.
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();
			bool flag = this.matrix != null;
			if (flag)
			{
				Ge2dMatrix e = (Ge2dMatrix)this.matrix.Clone();
				this.matrix = e;
			}
			return this;
		}
		/// <summary>
		/// Samples the world point one radius along the frame's X direction, applies m both to that
		/// point and to the frame, and takes the new radius as the sample's distance from the new
		/// center. Example: a uniform scale by 2 turns radius 3 into 6. The frame axes are then
		/// normalized, so the scale is held only in the radius.
		/// </summary>
		public override void transformBy(Ge3dMatrix m)
		{
			Ge2dPoint p = new Ge2dPoint(this.radiusValue, 0.0);
			p.transformBy(this.matrix);
			this.matrix.product(m);
			this.matrix.XAxis.normalize();
			this.matrix.YAxis.normalize();
			p.transformBy(m);
			this.radiusValue = p.distance(ref this.matrix.Translation);
			Ge3dPoint p2 = this.matrix.YAxis.as3dPoint();
			Ge3dPoint p3 = this.matrix.XAxis.as3dPoint();
			Ge3dPoint ge3dPoint = Ge3dPoint.CrossProduct(ref p3, ref p2);
			// A negative z in XAxis × YAxis means m mirrored the frame. Points are built from the
			// XAxis as a counterclockwise rotation, so negating start and sweep reflects the arc
			// about the X axis to match, and the YAxis is flipped back to restore a right-handed
			// frame.
			bool flag = ge3dPoint.z < 0.0;
			if (flag)
			{
				this.startAngle = -this.startAngle;
				this.increaseAngle = -this.increaseAngle;
				Ge2dPoint v = this.matrix.YAxis;
				v.negate();
				this.matrix.YAxis = v;
			}
		}
		/// <summary>
		/// Same steps as the 3D-matrix overload, for a 2D matrix.
		/// </summary>
		public override void transformBy(Ge2dMatrix m)
		{
			Ge2dPoint p = new Ge2dPoint(this.radiusValue, 0.0);
			p.transformBy(this.matrix);
			this.matrix.product(m);
			this.matrix.XAxis.normalize();
			this.matrix.YAxis.normalize();
			p.transformBy(m);
			this.radiusValue = p.distance(ref this.matrix.Translation);
			Ge3dPoint p2 = this.matrix.YAxis.as3dPoint();
			Ge3dPoint p3 = this.matrix.XAxis.as3dPoint();
			Ge3dPoint ge3dPoint = Ge3dPoint.CrossProduct(ref p3, ref p2);
			bool flag = ge3dPoint.z < 0.0;
			if (flag)
			{
				this.startAngle = -this.startAngle;
				this.increaseAngle = -this.increaseAngle;
				Ge2dPoint v = this.matrix.YAxis;
				v.negate();
				this.matrix.YAxis = v;
			}
		}
		/// <summary>
		/// Tessellates into the graphics buffer, appending from buffer.count. Vertices are
		/// generated in the circle's local frame in counterclockwise order, reordered and flagged
		/// for the real direction and closure, and transformed to world coordinates at the end.
		/// </summary>
		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			double num = this.radiusValue;
			bool flag = !(((num < 0.0) ? (-num) : num) < 1E-06);
			if (flag)
			{
				// Both global locks are held, in this nesting order, for the whole write to the
				// shared buffer.
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						// startIndex 0 clears the buffer first; any other value appends after what
						// is already there.
						bool flag4 = startIndex == 0;
						if (flag4)
						{
							buffer.initialize();
						}
						bool flag5 = this.isPeriodic();
						double b = this.increaseAngle;
						double num2 = (b < 0.0) ? (-b) : b;
						// The integer system setting read here serves as the vertex count for a
						// full turn and is scaled by the sweep fraction for arcs. Example: 72 with
						// a quarter-turn sweep gives (int)(72·(π/2)/2π) = 18.
						int num3 = GbSystemVariable.GetInt32(8205);
						bool flag6 = !flag5;
						if (flag6)
						{
							num3 = (int)((double)num3 * num2 / 6.2831853071795862);
						}
						// At least two steps, so even a tiny arc gets a start, a middle vertex and
						// an end.
						num3 = ((num3 < 2) ? 2 : num3);
						double num4 = num2 / (double)num3;
						double value = Math.Cos(num4);
						double num5 = Math.Sin(num4);
						Ge3dMatrix m = new Ge3dMatrix(this.matrix);
						int count = buffer.count;
						double num6 = this.startAngle;
						double num7 = num6;
						double num8 = this.increaseAngle;
						double num9 = num8 + num6;
						// Generation always runs counterclockwise from the lower angle, so with a
						// negative sweep the end angle becomes the starting one.
						bool flag7 = num8 < 0.0;
						if (flag7)
						{
							double num10 = num7;
							num7 = num9;
							num9 = num10;
						}
						double value2 = Math.Cos(num7);
						double value3 = Math.Sin(num7);
						Ge2dPoint ge2dPoint = Ge2dPoint.Zero;
						ge2dPoint.x = this.radiusValue * value2;
						ge2dPoint.y = this.radiusValue * value3;
						buffer.addPoint(ref ge2dPoint, VertexType.Normal);
						Ge2dPoint ge2dPoint2 = ge2dPoint;
						// Each further vertex rotates the previous one by the fixed step using the
						// precomputed cos/sin, giving n vertices at angles lo + k·step for k =
						// 0..n−1.
						bool flag8 = 1 < num3;
						if (flag8)
						{
							int num11 = num3 - 1;
							do
							{
								double x = ge2dPoint.x;
								double y = ge2dPoint.y;
								double num12 = x * value - y * num5;
								ge2dPoint.y = y * value + x * num5;
								ge2dPoint.x = num12;
								buffer.addPoint(ref ge2dPoint, VertexType.Normal);
								num11--;
							}
							while (num11 > 0);
						}
						bool flag9 = flag5;
						if (flag9)
						{
							// Reversing swaps flags together with vertices, so every flag stays
							// with its vertex while the order becomes clockwise.
							bool flag10 = this.increaseAngle < 0.0;
							if (flag10)
							{
								int num13 = count;
								int num14 = buffer.count - 1;
								bool flag11 = count < num14;
								if (flag11)
								{
									do
									{
										Ge3dPoint ge3dPoint = buffer.vertices[num13];
										buffer.vertices[num13] = buffer.vertices[num14];
										buffer.vertices[num14] = ge3dPoint;
										VertexType vertexType = buffer.flags[num13];
										buffer.flags[num13] = buffer.flags[num14];
										buffer.flags[num14] = vertexType;
										num13++;
										num14--;
									}
									while (num13 < num14);
								}
							}
							// For a full circle, the first vertex of this run is repeated to close
							// the loop, flagged Closed for a closed curve and Invisible otherwise.
							ge2dPoint2 = (Ge2dPoint)buffer.vertices[count];
							bool flag12 = this.closed;
							if (flag12)
							{
								buffer.addPoint(ref ge2dPoint2, VertexType.Closed);
							}
							else
							{
								buffer.addPoint(ref ge2dPoint2, VertexType.Invisible);
							}
						}
						else
						{
							// For an arc, the exact end at the higher angle is added as vertex n,
							// flagged Invisible, before any reversal.
							num = this.radiusValue;
							ge2dPoint.x = Math.Cos(num9) * num;
							ge2dPoint.y = Math.Sin(num9) * num;
							buffer.addPoint(ref ge2dPoint, VertexType.Invisible);
							bool flag13 = this.increaseAngle < 0.0;
							if (flag13)
							{
								int num15 = count;
								int num16 = buffer.count - 1;
								bool flag14 = count < num16;
								if (flag14)
								{
									do
									{
										Ge3dPoint ge3dPoint = buffer.vertices[num15];
										buffer.vertices[num15] = buffer.vertices[num16];
										buffer.vertices[num16] = ge3dPoint;
										VertexType vertexType = buffer.flags[num15];
										buffer.flags[num15] = buffer.flags[num16];
										buffer.flags[num16] = vertexType;
										num15++;
										num16--;
									}
									while (num15 < num16);
								}
							}
							// A closed arc is drawn as a sector: the local origin (the center) is
							// added, then the first vertex again with the Closed flag.
							bool flag15 = this.closed;
							if (flag15)
							{
								Ge2dPoint ref2 = Ge2dPoint.Zero;
								buffer.addPoint(ref ref2, VertexType.Invisible);
								ge2dPoint2 = (Ge2dPoint)buffer.vertices[count];
								buffer.addPoint(ref ge2dPoint2, VertexType.Closed);
							}
						}
						// Only vertices from this call, starting at count, are moved into world
						// coordinates by the frame.
						int num17 = count;
						bool flag16 = count < buffer.count;
						if (flag16)
						{
							do
							{
								buffer.vertices[num17].transformBy(m);
								num17++;
							}
							while (num17 < buffer.count);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the points at center + (r,0), (0,r), (−r,0), (0,−r) along the world axes. The
		/// frame's XAxis is not used.
		/// </summary>
		public Ge2dPoint[] getQuadrant()
		{
			Ge2dPoint[] array = new Ge2dPoint[4];
			array[0].x = this.radiusValue;
			array[1].y = this.radiusValue;
			array[2].x = -this.radiusValue;
			array[3].y = -this.radiusValue;
			array[0].translateBy(ref this.matrix.Translation);
			array[1].translateBy(ref this.matrix.Translation);
			array[2].translateBy(ref this.matrix.Translation);
			array[3].translateBy(ref this.matrix.Translation);
			return array;
		}
		public override Ge3dCurve as3dCurve()
		{
			return new Ge3dCircle(new Ge3dMatrix(this.matrix), this.radiusValue, this.startAngle, this.increaseAngle, this.isClosed);
		}
		/// <summary>
		/// Full circle: the four quadrant points with alternating Normal/Fillet flags. Sector:
		/// start, middle, end and center. Open arc: start, middle, end. In each case the middle
		/// vertex is flagged Fillet.
		/// </summary>
		public override Ge2dPolyline asPolyline()
		{
			Ge2dPoint[] array;
			VertexType[] array2;
			bool flag = this.isPeriodic();
			if (flag)
			{
				array = this.getQuadrant();
				array2 = new VertexType[]
				{
					VertexType.Normal,
					VertexType.Fillet,
					VertexType.Normal,
					VertexType.Fillet
				};
			}
			else
			{
				bool flag2 = this.closed;
				if (flag2)
				{
					array = new Ge2dPoint[4];
					Ge2dPoint ge2dPoint = this.startPoint;
					array[0] = ge2dPoint;
					Ge2dPoint ge2dPoint2 = this.middlePoint;
					array[1] = ge2dPoint2;
					Ge2dPoint ge2dPoint3 = this.endPoint;
					array[2] = ge2dPoint3;
					array[3] = this.matrix.Translation;
					array2 = new VertexType[]
					{
						VertexType.Normal,
						VertexType.Fillet,
						VertexType.Normal,
						VertexType.Normal
					};
				}
				else
				{
					array = new Ge2dPoint[3];
					Ge2dPoint ge2dPoint4 = this.startPoint;
					array[0] = ge2dPoint4;
					Ge2dPoint ge2dPoint5 = this.middlePoint;
					array[1] = ge2dPoint5;
					Ge2dPoint ge2dPoint6 = this.endPoint;
					array[2] = ge2dPoint6;
					array2 = new VertexType[]
					{
						VertexType.Normal,
						VertexType.Fillet,
						VertexType.Normal
					};
				}
			}
			return new Ge2dPolyline(array, array2, this.closed);
		}
		/// <summary>
		/// Samples the arc as n+1 points in start-to-end order.
		/// </summary>
		public override Ge2dPoint[] asLineSegments(double tol)
		{
			double start = this.startAngle;
			double b = this.increaseAngle;
			// |sweep| clamped to 2π, so a sweep beyond one turn samples just one turn.
			double num = (b > 0.0) ? ((b < 6.2831853071795862) ? b : 6.2831853071795862) : ((b > -6.2831853071795862) ? (-b) : 6.2831853071795862);
			bool flag = b < 0.0;
			// A negative sweep is sampled counterclockwise from its lower angle, and the array is
			// reversed at the end.
			if (flag)
			{
				start -= num;
			}
			// 36 segments unless tol is set and smaller than the radius.
			int num2 = 36;
			double num10 = (tol < 0.0) ? (-tol) : tol;
			bool flag2 = num10 > 1E-06 && tol < this.radiusValue;
			if (flag2)
			{
				// A chord whose sag from the arc is tol subtends 2·acos((r−tol)/r). Example: r =
				// 10, tol = 0.1 gives acos(0.99) ≈ 0.1415, so a full turn needs 2π/0.2831 ≈ 22.2 →
				// 23 segments.
				double num3 = num / (Math.Acos((this.radiusValue - tol) / this.radiusValue) * 2.0);
				num2 = (int)num3 + 1;
			}
			bool flag3 = this.isPeriodic();
			double b2 = this.increaseAngle;
			double num4 = (b2 < 0.0) ? (-b2) : b2;
			int num5 = GbSystemVariable.GetInt32(8205);
			bool flag4 = !flag3;
			if (flag4)
			{
				num5 = (int)((double)num5 * num4 / 6.2831853071795862);
			}
			num5 = ((num5 < 2) ? 2 : num5);
			// The tolerance-based count is capped by the same setting-derived count that expand
			// uses, with the same minimum of 2.
			num2 = ((num2 <= num5) ? num2 : num5);
			double num6 = num / (double)num2;
			int num7 = num2 + 1;
			Ge2dPoint[] array = new Ge2dPoint[num7];
			int i = 0;
			while (i < num7)
			{
				double num8 = (double)i * num6 + start;
				double radius = this.radiusValue;
				double num9 = Math.Cos(num8) * radius;
				num8 = Math.Sin(num8) * radius;
				Ge2dMatrix ge2dMatrix = this.matrix;
				array[i].x = ge2dMatrix.XAxis.x * num9 + ge2dMatrix.Translation.x - ge2dMatrix.XAxis.y * num8;
				ge2dMatrix = this.matrix;
				array[i].y = ge2dMatrix.XAxis.y * num9 + ge2dMatrix.Translation.y + ge2dMatrix.XAxis.x * num8;
				i++;
			}
			bool flag6 = this.increaseAngle < 0.0;
			if (flag6)
			{
				Array.Reverse(array);
			}
			return array;
		}
		public override Ge2dCurve asBasicCurve(double tol)
		{
			return this;
		}
		/// <summary>
		/// Full circle: an Ellano2dCircle on (center, XAxis). Arc: that circle trimmed by start and
		/// signed increase. Sector: a closed composite of the trimmed arc plus a polyline end →
		/// center → start.
		/// </summary>
		public override EllanoCurve asEllanoCurve()
		{
			Ellano2dCircle curve = new Ellano2dCircle(new Ellano2dAxis2Placement((Ellano2dPoint)this.matrix.Translation, (Ellano2dPoint)this.matrix.XAxis), this.radiusValue);
			bool flag = this.isPeriodic();
			EllanoCurve result;
			if (flag)
			{
				result = curve;
			}
			else
			{
				Ellano2dTrimmedCurve ellano2dTrimmedCurve = Ellano2dTrimmedCurve.StartIncrease(curve, this.startAngle, this.increaseAngle);
				bool flag2 = this.closed;
				if (flag2)
				{
					List<EllanoPoint> list = new List<EllanoPoint>(3);
					Ge2dPoint ge2dPoint = this.endPoint;
					list.Add((EllanoPoint)ge2dPoint);
					list.Add((EllanoPoint)this.matrix.Translation);
					Ge2dPoint ge2dPoint2 = this.startPoint;
					list.Add((EllanoPoint)ge2dPoint2);
					Ellano2dTrimmedCurve ellano2dTrimmedCurve2 = Ellano2dTrimmedCurve.StartIncrease(new Ellano2dPolyline(list, false), 0.0, 2.0);
					List<EllanoTrimmedCurve> list2 = new List<EllanoTrimmedCurve>(2);
					list2.Add(ellano2dTrimmedCurve);
					list2.Add(ellano2dTrimmedCurve2);
					result = new Ellano2dCompositeCurve(list2, true);
				}
				else
				{
					result = ellano2dTrimmedCurve;
				}
			}
			return result;
		}
		/// <summary>
		/// An arc exposes start, middle and end as grips; a full circle exposes only its center.
		/// </summary>
		public override Ge2dPoint[] getGripPoints()
		{
			Ge2dPoint[] array;
			bool flag = !this.isPeriodic();
			if (flag)
			{
				array = new Ge2dPoint[3];
				Ge2dPoint ge2dPoint = this.startPoint;
				array[0] = ge2dPoint;
				Ge2dPoint ge2dPoint2 = this.middlePoint;
				array[1] = ge2dPoint2;
				Ge2dPoint ge2dPoint3 = this.endPoint;
				array[2] = ge2dPoint3;
			}
			else
			{
				array = new Ge2dPoint[1];
				array[0] = this.matrix.Translation;
			}
			return array;
		}
		/// <summary>
		/// Arc: rebuilds radius, frame, start and sweep from a three-point arc through the grips,
		/// and changes nothing when Ellano2dTrimmedCurve.FromArc3p gives no circle. The closed flag
		/// is kept. Full circle: only the center moves to points[0].
		/// </summary>
		public override void setGripPoints(Ge2dPoint[] points, int[] flags)
		{
			bool flag = !this.isPeriodic();
			if (flag)
			{
				Ellano2dTrimmedCurve ellano2dTrimmedCurve = Ellano2dTrimmedCurve.FromArc3p((Ellano2dPoint)points[0], (Ellano2dPoint)points[1], (Ellano2dPoint)points[2]);
				bool flag2 = ellano2dTrimmedCurve != null;
				if (flag2)
				{
					Ellano2dCircle ellano2dCircle = ellano2dTrimmedCurve.curve as Ellano2dCircle;
					bool flag3 = ellano2dCircle != null;
					if (flag3)
					{
						this.radiusValue = ellano2dCircle.radius;
						Ellano2dAxis2Placement position = ellano2dCircle.position;
						Ge2dPoint location = new Ge2dPoint(position.location);
						Ge2dPoint point = new Ge2dPoint(position.refDirection);
						Ge2dMatrix ge2dMatrix = Ge2dMatrix.FromVector(ref location, ref point);
						EllanoParameterSection trimmingSection = ellano2dTrimmedCurve.trimmingSection;
						this.matrix = ge2dMatrix;
						this.startAngle = trimmingSection.start;
						this.increaseAngle = trimmingSection.increase;
					}
				}
			}
			else
			{
				Ge2dPoint origin = points[0];
				this.matrix.Translation = origin;
			}
		}
		/// <summary>
		/// Snapping is done on the 3D form of the same circle.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
		{
			Ge3dCurve ge3dCurve = this.as3dCurve();
			return ge3dCurve.oSnap(view, point, ref snapPoint);
		}
		/// <summary>
		/// Builds a four-corner box around the curve, lets param edit each corner, and rewrites
		/// center and radius from the edited corners. Any corner that parametricPoint rejects stops
		/// the edit with the circle unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool parametric(GbParametricParam param)
		{
			int num = 0;
			Ge2dPoint[] array = this.GetParametricPoints(ref num);
			bool flag = num < 0;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < array.Length; i++)
				{
					bool flag2 = !param.parametricPoint(ref array[i]);
					if (flag2)
					{
						return false;
					}
				}
				this.ApplyParametricPoints(num, array);
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Same points, traversed the other way: start moves to the old end and the sweep changes
		/// sign. Example: start 0, sweep π/2 → start π/2, sweep −π/2.
		/// </summary>
		public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
		{
			double num = this.increaseAngle;
			this.startAngle += num;
			this.increaseAngle = -num;
		}
		/// <summary>
		/// Offsets by changing the radius. The side of the center relative to a short chord from
		/// the start point decides the sign: side 1 adds d, side 2 subtracts it, and any other
		/// result keeps the radius. Angles and closed flag are copied, and the frame is cloned.
		/// </summary>
		public override Ge2dCurve _offset(double d)
		{
			Ge2dPoint ge2dPoint = this.startPoint;
			// tolelancePoint gives a nearby point on the arc, so this chord follows the curve's
			// direction at its start.
			Ge2dPoint ge2dPoint2 = this.tolelancePoint(Tolerance2.Tol);
			Ge2dLine line = new Ge2dLine(ref ge2dPoint, ref ge2dPoint2);
			double num = this.radiusValue;
			int num2 = (int)line.sideOf(ref this.matrix.Translation);
			switch (num2)
			{
			case 1:
				num += d;
				break;
			case 2:
				num -= d;
				break;
			}
			return new Ge2dCircle((Ge2dMatrix)this.matrix.Clone(), num, this.startAngle, this.increaseAngle, this.isClosed);
		}
		/// <summary>
		/// Splits the sweep into n = |div·sweep/2π| steps (at least 2) and returns the point one
		/// step from the start, or one step before the end when isRevers is set. Example: div 12,
		/// sweep π → n = 6, point at π/6 from the start.
		/// </summary>
		public Ge2dPoint divPoint(int div, [MarshalAs(UnmanagedType.U1)] bool isRevers)
		{
			double b = this.increaseAngle;
			double num = (double)div * b / 6.2831853071795862;
			bool flag = num < 0.0;
			double num2;
			if (flag)
			{
				num2 = -num;
			}
			else
			{
				num2 = num;
			}
			double num3 = num2;
			int num4 = (int)num3;
			num4 = ((num4 < 2) ? 2 : num4);
			bool flag2 = isRevers;
			Ge2dPoint result;
			if (flag2)
			{
				result = this.coordinatesAt(b - b / (double)num4);
			}
			else
			{
				result = this.coordinatesAt(b / (double)num4);
			}
			return result;
		}
		/// <summary>
		/// Uses the asLineSegments step count (without the setting cap) and returns a point on the
		/// arc a few steps along. For a positive sweep that is two steps past the start. For a
		/// negative sweep, generation starts at the lower end, so index n−1 is one step from the
		/// start.
		/// </summary>
		public Ge2dPoint tolelancePoint(double tol)
		{
			double num = this.startAngle;
			double num2 = this.increaseAngle;
			double num3;
			if (num2 > 0.0)
			{
				num3 = (num2 < 6.2831853071795862) ? num2 : 6.2831853071795862;
			}
			else
			{
				num3 = (num2 > -6.2831853071795862) ? (-num2) : 6.2831853071795862;
				num -= num3;
			}
			int num4 = 36;
			double tol2 = (tol < 0.0) ? (-tol) : tol;
			bool flag2 = tol2 > 1E-06;
			if (flag2)
			{
				double num5 = this.radiusValue;
				bool flag3 = tol < num5;
				if (flag3)
				{
					// Example: r = 10, tol = 0.1, sweep π/2 gives 5.55 → 6 steps of 15°, so a
					// positive arc yields the point at start + 30°.
					double num6 = num3 / (Math.Acos((num5 - tol) / num5) * 2.0);
					num4 = (int)num6 + 1;
				}
			}
			double radius = num3 / (double)num4;
			int num7 = (num2 < 0.0) ? (num4 - 1) : 2;
			double num8 = (double)num7 * radius + num;
			double num9 = this.radiusValue;
			double num10 = Math.Cos(num8) * num9;
			double num11 = Math.Sin(num8) * num9;
			Ge2dMatrix ge2dMatrix = this.matrix;
			double y = ge2dMatrix.XAxis.y;
			double x = ge2dMatrix.XAxis.x;
			return new Ge2dPoint(ge2dMatrix.Translation.x + x * num10 - y * num11, ge2dMatrix.Translation.y + y * num10 + x * num11);
		}
		/// <summary>
		/// Returns the radius of the circle through three points and writes its center. On failure
		/// it returns 0 and leaves center untouched.
		/// </summary>
		public static double RadiusFrom(Ge2dPoint pt0, Ge2dPoint pt1, Ge2dPoint pt2, ref Ge2dPoint center)
		{
			Ellano2dCircle ellano2dCircle = Ellano2dCircle.FromPoints((Ellano2dPoint)pt0, (Ellano2dPoint)pt1, (Ellano2dPoint)pt2);
			bool flag = ellano2dCircle == null;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				center.set(ellano2dCircle.position.location);
				result = ellano2dCircle.radius;
			}
			return result;
		}
		/// <summary>
		/// Uses only the first three points; fewer than three returns 0.
		/// </summary>
		public static double RadiusFrom(Ge2dPoint[] points, ref Ge2dPoint center)
		{
			bool flag = points.Length < 3;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				Ge2dPoint pt = points[0];
				Ge2dPoint pt2 = points[1];
				Ge2dPoint point = points[2];
				result = Ge2dCircle.RadiusFrom(pt, pt2, point, ref center);
			}
			return result;
		}
		/// <summary>
		/// Fields go out in the order start, sweep, radius, closed, then the matrix; readFrom reads
		/// them back in that order.
		/// </summary>
		public override void writeTo(BinaryWriter writer)
		{
			StObject.WriteVersionNumber(writer, 0);
			writer.Write(this.startAngle);
			writer.Write(this.increaseAngle);
			writer.Write(this.radiusValue);
			writer.Write(this.isClosed);
			this.matrix.writeTo(writer);
		}
		/// <summary>
		/// A new matrix is created and filled from the stream instead of reusing the current one.
		/// </summary>
		public override void readFrom(BinaryReader reader)
		{
			StObject.ReadVersionNumber(reader);
			this.startAngle = reader.ReadDouble();
			this.increaseAngle = reader.ReadDouble();
			this.radiusValue = reader.ReadDouble();
			this.isClosed = reader.ReadBoolean();
			Ge2dMatrix position = new Ge2dMatrix();
			this.matrix = position;
			position.readFrom(reader);
		}
		/// <summary>
		/// Same fields as writeTo, staged in a memory stream and handed to WriteToBlock.
		/// readFromSpeed reads it back as a 7-bit-encoded length followed by that many bytes.
		/// </summary>
		public override void writeToSpeed(BinaryWriter writer)
		{
			using (MemoryStream memoryStream = new MemoryStream(96))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding))
				{
					BinaryWriter binaryWriter2 = binaryWriter;
					binaryWriter2.Write(this.startAngle);
					binaryWriter2.Write(this.increaseAngle);
					binaryWriter2.Write(this.radiusValue);
					binaryWriter2.Write(this.isClosed);
					this.matrix.writeToSpeed(binaryWriter2);
					StObject.WriteToBlock(binaryWriter2, writer);
				}
			}
		}
		/// <summary>
		/// The whole block is read first, so the outer reader always ends after this block.
		/// </summary>
		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			long num = (long)StObject.Read7BitEncodedInt(reader);
			using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes((int)num)))
			{
				using (BinaryReader binaryReader = new BinaryReader(memoryStream, StSystem.Encoding))
				{
					// An EndOfStreamException from a short block is swallowed: fields read before
					// it keep their new values, later ones keep the old ones, and the matrix may
					// already be a new, partly read object.
					try
					{
						BinaryReader binaryReader2 = binaryReader;
						this.startAngle = binaryReader2.ReadDouble();
						this.increaseAngle = binaryReader2.ReadDouble();
						this.radiusValue = binaryReader2.ReadDouble();
						this.isClosed = binaryReader2.ReadBoolean();
						Ge2dMatrix position = new Ge2dMatrix();
						this.matrix = position;
						position.readFromSpeed(binaryReader2, model);
					}
					catch (EndOfStreamException)
					{
					}
				}
			}
		}
		/// <summary>
		/// Maps a point to a monotonic pseudo-angle in [0,4) around the center, measured from the
		/// world +X axis. The integer part is the quadrant, and the fraction is tan(φ/2) of the
		/// angle φ within it. Example: a point at 45° gives k = 1, so (√2 − 1)/1 ≈ 0.414. Points
		/// within 0.001 of an axis in absolute coordinates snap to the axis value.
		/// </summary>
		private double QuadrantParameter(Ge2dPoint point)
		{
			Ge2dMatrix ge2dMatrix = this.matrix;
			double num = point.x - ge2dMatrix.Translation.x;
			double num2 = point.y - ge2dMatrix.Translation.y;
			double result;
			if (num >= 0.0 && num2 >= 0.0)
			{
				// In quadrant 0 the ratio is dy/dx; (√(k²+1) − 1)/k equals tan(φ/2), which runs
				// from 0 to 1 as φ runs from 0° to 90°.
				if (num > 0.001)
				{
					double num3 = num2 / num;
					if (num3 < 1E-06)
					{
						result = 0.0;
					}
					else
					{
						result = (Math.Sqrt(num3 * num3 + 1.0) - 1.0) / num3;
					}
				}
				else
				{
					result = 1.0;
				}
			}
			else
			{
				// Quadrant 1 uses −dx/dy, quadrant 2 uses dy/dx and quadrant 3 uses −dx/dy. Each
				// is tan of the angle measured from that quadrant's starting axis, so the same
				// formula plus the quadrant index stays increasing counterclockwise.
				bool flag = num <= 0.0;
				if (flag)
				{
					if (num2 >= 0.0)
					{
						if (num2 > 0.001)
						{
							double num4 = -(num / num2);
							if (num4 < 1E-06)
							{
								result = 1.0;
							}
							else
							{
								result = (Math.Sqrt(num4 * num4 + 1.0) - 1.0) / num4 + 1.0;
							}
						}
						else
						{
							result = 2.0;
						}
					}
					else
					{
						// A point just left of the −Y axis (dx in (−0.001, 0]) maps to 3.0, the
						// start of quadrant 3.
						bool flag3 = num < -0.001;
						if (flag3)
						{
							double num5 = num2 / num;
							if (num5 < 1E-06)
							{
								result = 2.0;
							}
							else
							{
								result = (Math.Sqrt(num5 * num5 + 1.0) - 1.0) / num5 + 2.0;
							}
						}
						else
						{
							result = 3.0;
						}
					}
				}
				else
				{
					bool flag5 = num2 < -0.001;
					if (flag5)
					{
						double num7 = -(num / num2);
						if (num7 < 1E-06)
						{
							result = 3.0;
						}
						else
						{
							result = (Math.Sqrt(num7 * num7 + 1.0) - 1.0) / num7 + 3.0;
						}
					}
					else
					{
						// A point just below the +X axis (dy in [−0.001, 0)) maps to 0 rather than
						// to almost 4.
						result = 0.0;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// True when the line is tangent to this circle at the far end of its segment. The tangents
		/// are computed from the line's start point, and only the A and B coefficients of the first
		/// one returned are compared with the line's equation, within 1e-6.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsTangentLine(Ge2dLine line)
		{
			double par = 0.0;
			double par2 = 0.0;
			double par3 = 0.0;
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			double num5 = 0.0;
			double num6 = 0.0;
			bool flag = !line.equation(ref num4, ref par2, ref par3);
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				Ge2dPoint p = line.startPoint;
				// No tangents (start point at or inside the circle) means not tangent.
				bool flag2 = this.TangentLines(p, ref num, ref par, ref num3, ref num2, ref num5, ref num6) == 0;
				if (flag2)
				{
					result = false;
				}
				else
				{
					double num8 = num4 - num;
					double num9 = (num8 < 0.0) ? (-num8) : num8;
					bool flag3 = num9 < 1E-06;
					if (flag3)
					{
						double num10 = par2 - par;
						double num11 = (num10 < 0.0) ? (-num10) : num10;
						bool flag4 = num11 < 1E-06;
						if (flag4)
						{
							return true;
						}
					}
					result = false;
				}
			}
			return result;
		}
		private int TangentLines(Ge2dPoint point, ref double lineA, ref double lineB, ref double lineC, ref double line2A, ref double line2B, ref double line2C)
		{
			lineC = 0.0;
			lineB = 0.0;
			lineA = 0.0;
			line2C = 0.0;
			line2B = 0.0;
			line2A = 0.0;
			// A point at the center (within Tolerance2.Tol) has no tangent direction.
			bool flag = point.distance(ref this.matrix.Translation) < Tolerance2.Tol;
			int result;
			if (flag)
			{
				result = 0;
			}
			else
			{
				Ge2dMatrix ge2dMatrix = this.matrix;
				double num = point.x;
				double p = ge2dMatrix.Translation.x - num;
				double num2 = point.y;
				double p2 = ge2dMatrix.Translation.y - num2;
				double num3 = p2 * p2 + p * p;
				bool flag2 = num3 < 1E-06;
				if (flag2)
				{
					result = 0;
				}
				else
				{
					double x = this.radiusValue;
					double num4 = num3 - x * x;
					// Inside the circle beyond the 1e-6 band: no tangents.
					bool flag3 = num4 < -1E-06;
					if (flag3)
					{
						result = 0;
					}
					else
					{
						double num5 = 1.0 / num3;
						// On the circle within 1e-6 of r²: the single tangent, whose normal points
						// from the center toward the point.
						bool flag4 = num4 < 1E-06;
						if (flag4)
						{
							double num6 = -(x * p * num5);
							double num7 = -(this.radiusValue * p2 * num5);
							lineA = num6;
							lineB = num7;
							lineC = -(num7 * num2 + num6 * num);
							result = 1;
						}
						else
						{
							// Outside: h = √(D − r²) is the tangent length, and the two normals
							// are built by combining the center offset and its perpendicular, with
							// weights r and h.
							num4 = Math.Sqrt(num4);
							double p3 = -(num4 * p2);
							double num6 = (p3 - x * p) * num5;
							lineA = num6;
							double p4 = num4 * p;
							double num7 = (p4 - this.radiusValue * p2) * num5;
							lineB = num7;
							lineC = -(num7 * num2 + num6 * num);
							line2A = (p3 - -(this.radiusValue * p)) * num5;
							line2B = (p4 - -(this.radiusValue * p2)) * num5;
							line2C = -(line2A * num + line2B * num2);
							result = 2;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Intersects the two full circles. Points are ordered by their parameter s on this circle:
		/// ascending for a positive sweep, descending otherwise. t gives the matching angles on
		/// other. Both are regulated angles from each frame's XAxis, not from the start angle.
		/// </summary>
		private Ge2dPoint[] IntersectCircle(Ge2dCircle other, out double[] s, out double[] t)
		{
			s = null;
			t = null;
			double num = this.radiusValue * this.radiusValue;
			double num2 = other.radiusValue * other.radiusValue;
			Ge2dMatrix ge2dMatrix = this.matrix;
			Ge2dMatrix ge2dMatrix2 = other.matrix;
			double x = ge2dMatrix2.Translation.x;
			double num3 = ge2dMatrix.Translation.x - x;
			double y = ge2dMatrix2.Translation.y;
			double num4 = ge2dMatrix.Translation.y - y;
			double num5 = num4 * num4 + num3 * num3;
			// Concentric circles give null, both when they coincide and when they are disjoint.
			if (num5 < 1E-06)
			{
				return null;
			}
			double num6 = num - num2;
			// Discriminant ((r1+r2)² − D)(D − (r1−r2)²), written out. Values down to −1 are still
			// treated as touching, through the tangent branch below.
			double num7 = (num2 + num) * 2.0 * num5 - num5 * num5 - num6 * num6;
			if (num7 < -1.0)
			{
				return null;
			}
			// The base point lies on the center line at the fraction 0.5 − (r1² − r2²)/(2D) of d,
			// measured from other's center. The two points sit at √disc/(2D) times the
			// perpendicular of d on either side of it. Example: r = 5 at (0,0) and r = 5 at (6,0)
			// give the base (3,0) and the points (3,−4), (3,4).
			double num8 = 0.5 / num5;
			double num9 = 0.5 - num8 * num6;
			double num10 = num9 * num3 + x;
			double num11 = num9 * num4 + y;
			Ge2dPoint[] array;
			if (num7 < 1E-06)
			{
				array = new Ge2dPoint[1];
				array[0].x = num10;
				array[0].y = num11;
			}
			else
			{
				num7 = Math.Sqrt(num7) * num8;
				double num12 = num7 * num3;
				double num13 = num7 * num4;
				array = new Ge2dPoint[2];
				array[0].x = num10 - num13;
				array[0].y = num12 + num11;
				array[1].x = num13 + num10;
				array[1].y = num11 - num12;
			}
			// A single tangent point gets its s below, like the tangent case of IntersectLine.
			s = new double[array.Length];
			t = new double[array.Length];
			double num14 = this.matrix.XAxis.angleFromXAxis();
			if (array.Length == 2)
			{
				double num15 = this.matrix.Translation.angleFromXAxis(ref array[0]);
				double num16 = this.matrix.Translation.angleFromXAxis(ref array[1]);
				bool flag = false;
				double num17;
				double num18;
				// For a clockwise sweep, angles are measured clockwise from the XAxis and sorted
				// in descending order. The points are swapped along with the values so each s
				// stays with its point.
				if (this.increaseAngle > 0.0)
				{
					num17 = GeAngle.Regulate(num15 - num14);
					num18 = GeAngle.Regulate(num16 - num14);
					if (num17 > num18)
					{
						double num19 = num17;
						num17 = num18;
						num18 = num19;
						flag = true;
					}
				}
				else
				{
					num17 = GeAngle.Regulate(num14 - num15);
					num18 = GeAngle.Regulate(num14 - num16);
					if (num17 < num18)
					{
						double num20 = num17;
						num17 = num18;
						num18 = num20;
						flag = true;
					}
				}
				s[0] = num17;
				s[1] = num18;
				if (flag)
				{
					Ge2dPoint ge2dPoint = array[0];
					array[0] = array[1];
					array[1] = ge2dPoint;
				}
			}
			else
			{
				double a = this.matrix.Translation.angleFromXAxis(ref array[0]);
				s[0] = (this.increaseAngle > 0.0) ? GeAngle.Regulate(a - num14) : GeAngle.Regulate(num14 - a);
			}
			// Angles on other use this circle's sweep sign for their direction as well, and are
			// computed after any swap, so t[i] follows points[i].
			num14 = other.matrix.XAxis.angleFromXAxis();
			for (int i = 0; i < array.Length; i++)
			{
				double num21 = other.matrix.Translation.angleFromXAxis(ref array[i]);
				if (this.increaseAngle > 0.0)
				{
					t[i] = GeAngle.Regulate(num21 - num14);
				}
				else
				{
					t[i] = GeAngle.Regulate(num14 - num21);
				}
			}
			return array;
		}
		/// <summary>
		/// Intersects the full circle with the infinite line through the segment. t is the line
		/// parameter (0 at start, 1 at end, not clamped) and s the angle on this circle, ordered as
		/// in IntersectCircle. Segment ends lying on the circle within Tolerance2.Tol are returned
		/// exactly before the algebra is tried.
		/// </summary>
		private Ge2dPoint[] IntersectLine(Ge2dLine line, out double[] s, out double[] t)
		{
			s = null;
			t = null;
			Ge2dPoint ge2dPoint = line.startPoint;
			Ge2dPoint ge2dPoint2 = line.endPoint;
			double num = this.matrix.Translation.distance(ref ge2dPoint);
			double num2 = this.matrix.Translation.distance(ref ge2dPoint2);
			double num3 = this.matrix.XAxis.angleFromXAxis();
			double value = num - this.radiusValue;
			bool flag = ((value < 0.0) ? (-value) : value) < Tolerance2.Tol;
			double value2 = num2 - this.radiusValue;
			bool flag2 = ((value2 < 0.0) ? (-value2) : value2) < Tolerance2.Tol;
			Ge2dPoint[] array;
			// Both ends on the circle: the ends themselves are the intersections, with t exactly 0
			// and 1.
			if (flag && flag2)
			{
				array = new Ge2dPoint[2];
				t = new double[2];
				s = new double[2];
				double num5 = this.matrix.Translation.angleFromXAxis(ref ge2dPoint);
				double num6 = this.matrix.Translation.angleFromXAxis(ref ge2dPoint2);
				bool flag3 = false;
				double num7;
				double num8;
				if (this.increaseAngle > 0.0)
				{
					num7 = GeAngle.Regulate(num5 - num3);
					num8 = GeAngle.Regulate(num6 - num3);
					if (num7 > num8)
					{
						double num9 = num7;
						num7 = num8;
						num8 = num9;
						flag3 = true;
					}
				}
				else
				{
					num7 = GeAngle.Regulate(num3 - num5);
					num8 = GeAngle.Regulate(num3 - num6);
					if (num7 < num8)
					{
						double num10 = num7;
						num7 = num8;
						num8 = num10;
						flag3 = true;
					}
				}
				if (!flag3)
				{
					array[0] = ge2dPoint;
					array[1] = ge2dPoint2;
					t[0] = 0.0;
					t[1] = 1.0;
				}
				else
				{
					array[0] = ge2dPoint2;
					array[1] = ge2dPoint;
					t[0] = 1.0;
					t[1] = 0.0;
				}
				s[0] = num7;
				s[1] = num8;
				return array;
			}
			// With one end on the circle, that end is reported as a single touch point only when
			// the line is tangent there, which is tested from the other end. Otherwise the general
			// solution below runs.
			if (flag)
			{
				if (this.IsTangentLine(new Ge2dLine(ref ge2dPoint2, ref ge2dPoint)))
				{
					array = new Ge2dPoint[1];
					t = new double[1];
					s = new double[1];
					array[0] = ge2dPoint;
					t[0] = 0.0;
					double num13 = this.matrix.Translation.angleFromXAxis(ref ge2dPoint);
					if (this.increaseAngle > 0.0)
					{
						s[0] = GeAngle.Regulate(num13 - num3);
					}
					else
					{
						s[0] = GeAngle.Regulate(num3 - num13);
					}
					return array;
				}
			}
			else if (flag2 && this.IsTangentLine(new Ge2dLine(ref ge2dPoint, ref ge2dPoint2)))
			{
				array = new Ge2dPoint[1];
				t = new double[1];
				s = new double[1];
				array[0] = ge2dPoint2;
				t[0] = 1.0;
				double num14 = this.matrix.Translation.angleFromXAxis(ref ge2dPoint2);
				if (this.increaseAngle > 0.0)
				{
					s[0] = GeAngle.Regulate(num14 - num3);
				}
				else
				{
					s[0] = GeAngle.Regulate(num3 - num14);
				}
				return array;
			}
			double num15 = ge2dPoint.x;
			double value3 = ge2dPoint2.x - num15;
			double num16 = ge2dPoint.y;
			double value4 = ge2dPoint2.y - num16;
			double num17 = value4 * value4 + value3 * value3;
			if (num17 < 1E-06)
			{
				return null;
			}
			Ge2dMatrix ge2dMatrix = this.matrix;
			double value5 = ge2dMatrix.Translation.x - num15;
			double value6 = ge2dMatrix.Translation.y - num16;
			// With v = end − start and w = center − start, this is the cross product w × v, which
			// equals the distance from the center to the line times |v|.
			double value7 = value6 * value3 - value5 * value4;
			double num18 = this.radiusValue;
			// r²|v|² − cross² is |v|² times the squared half-chord. Values down to −2 still count
			// as a touch.
			double value8 = num18 * num18 * num17 - value7 * value7;
			if (value8 < -2.0)
			{
				return null;
			}
			double num19 = value6 * value4 + value5 * value3;
			// Touching case: t is the foot of the perpendicular, (w·v)/|v|².
			if (value8 < 1E-06)
			{
				array = new Ge2dPoint[1];
				t = new double[1];
				s = new double[1];
				double num20 = num19 / num17;
				Ge2dPoint ge2dPoint3 = new Ge2dPoint(num20 * value3 + num15, num20 * value4 + num16);
				array[0] = ge2dPoint3;
				t[0] = num20;
				double num21 = this.matrix.Translation.angleFromXAxis(ref array[0]);
				if (this.increaseAngle > 0.0)
				{
					s[0] = GeAngle.Regulate(num21 - num3);
				}
				else
				{
					s[0] = GeAngle.Regulate(num3 - num21);
				}
				return array;
			}
			array = new Ge2dPoint[2];
			t = new double[2];
			s = new double[2];
			// Two points at t = (w·v ∓ √disc)/|v|². Example: center (0,0), r = 5, line (−10,3) →
			// (10,3) gives t = (200 ∓ 80)/400 = 0.3 and 0.7, so (−4,3) and (4,3).
			double num22 = Math.Sqrt(value8);
			double num23 = 1.0 / num17;
			double value9 = num19 - num22;
			Ge2dPoint ge2dPoint4 = new Ge2dPoint(value9 * value3 * num23 + num15, value9 * value4 * num23 + num16);
			array[0] = ge2dPoint4;
			double value10 = num22 + num19;
			Ge2dPoint ge2dPoint5 = new Ge2dPoint(ge2dPoint.x + value10 * value3 * num23, ge2dPoint.y + value10 * value4 * num23);
			array[1] = ge2dPoint5;
			t[0] = value9 * num23;
			t[1] = value10 * num23;
			double num24 = this.matrix.Translation.angleFromXAxis(ref array[0]);
			double num25 = this.matrix.Translation.angleFromXAxis(ref array[1]);
			bool flag19 = false;
			double num26;
			double num27;
			if (this.increaseAngle > 0.0)
			{
				num26 = GeAngle.Regulate(num24 - num3);
				num27 = GeAngle.Regulate(num25 - num3);
				if (num26 > num27)
				{
					double num28 = num26;
					num26 = num27;
					num27 = num28;
					flag19 = true;
				}
			}
			else
			{
				num26 = GeAngle.Regulate(num3 - num24);
				num27 = GeAngle.Regulate(num3 - num25);
				if (num26 < num27)
				{
					double num29 = num26;
					num26 = num27;
					num27 = num29;
					flag19 = true;
				}
			}
			s[0] = num26;
			s[1] = num27;
			// t is swapped along with the points so it stays paired with its point after sorting
			// by s.
			if (flag19)
			{
				Ge2dPoint ge2dPoint6 = array[0];
				array[0] = array[1];
				array[1] = ge2dPoint6;
				double num32 = t[0];
				t[0] = t[1];
				t[1] = num32;
			}
			return array;
		}
		/// <summary>
		/// Cuts the arc at up to two points into open sub-arcs on the same frame and radius. Points
		/// within Tolerance2.Tol of an arc end are dropped, each piece follows the sweep direction,
		/// and the result is null unless at least two pieces remain.
		/// </summary>
		private List<Ge2dCurve> SplitAt(Ge2dPoint[] points)
		{
			Ge2dPoint startPoint = this.startPoint;
			Ge2dPoint endPoint = this.endPoint;
			int num = points.Length;
			// A single point at an end would leave nothing to cut.
			if (num == 1)
			{
				if (points[0].distance(ref startPoint) < Tolerance2.Tol || points[0].distance(ref endPoint) < Tolerance2.Tol)
				{
					return null;
				}
			}
			else
			{
				// Two points: a first point at an end is replaced by the second, and a second
				// point at an end lowers the count. When both are ends the count reaches 0 and the
				// method returns null.
				if (num == 2)
				{
					if (points[0].distance(ref startPoint) < Tolerance2.Tol || points[0].distance(ref endPoint) < Tolerance2.Tol)
					{
						num = 1;
						points[0] = points[1];
					}
					if (points[1].distance(ref startPoint) < Tolerance2.Tol || points[1].distance(ref endPoint) < Tolerance2.Tol)
					{
						num--;
					}
				}
				if (num == 0)
				{
					return null;
				}
			}
			List<Ge2dCurve> list = new List<Ge2dCurve>(num + 1);
			double num2 = this.startAngle;
			double num3 = num2;
			double num4 = this.increaseAngle + num2;
			double[] array = new double[num];
			double value;
			if (num == 2)
			{
				int num5 = 0;
				int num6 = 1;
				// Point angles relative to the frame's XAxis, matching how startAngle is measured.
				array[0] = this.matrix.Translation.angleFromXAxis(ref points[0]) - this.matrix.XAxis.angleFromXAxis();
				array[1] = this.matrix.Translation.angleFromXAxis(ref points[1]) - this.matrix.XAxis.angleFromXAxis();
				double num7;
				double num8;
				if (this.increaseAngle < 0.0)
				{
					value = num3 - array[0];
					num8 = GeAngle.Regulate(value);
					value = num3 - array[1];
					num7 = GeAngle.Regulate(value);
				}
				else
				{
					value = array[0] - num3;
					num8 = GeAngle.Regulate(value);
					value = array[1] - num3;
					num7 = GeAngle.Regulate(value);
				}
				// The point reached first along the sweep direction becomes the first cut.
				if (num8 > num7)
				{
					num5 = 1;
					num6 = 0;
				}
				if (this.increaseAngle < 0.0)
				{
					value = num3 - array[num5];
				}
				else
				{
					value = array[num5] - num3;
				}
				double value2 = (value < 0.0) ? (-value) : value;
				// A piece is added only if its length exceeds 1e-6. The running start num3 moves
				// to the cut only when a piece was added. Example: start 0, sweep π, cut at π/2
				// gives (0, π/2) and (π/2, π/2).
				if (GeAngle.Regulate(value2) > 1E-06)
				{
					if (this.increaseAngle < 0.0)
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, -GeAngle.Regulate(value), false));
					}
					else
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, GeAngle.Regulate(value), false));
					}
					num3 = array[num5];
				}
				if (this.increaseAngle < 0.0)
				{
					value = num3 - array[num6];
				}
				else
				{
					value = array[num6] - num3;
				}
				value2 = ((value < 0.0) ? (-value) : value);
				if (GeAngle.Regulate(value2) > 1E-06)
				{
					if (this.increaseAngle < 0.0)
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, -GeAngle.Regulate(value), false));
					}
					else
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, GeAngle.Regulate(value), false));
					}
					num3 = array[num6];
				}
			}
			else if (num == 1)
			{
				array[0] = this.matrix.Translation.angleFromXAxis(ref points[0]) - this.matrix.XAxis.angleFromXAxis();
				if (this.increaseAngle < 0.0)
				{
					value = num3 - array[0];
				}
				else
				{
					value = array[0] - num3;
				}
				double value2 = (value < 0.0) ? (-value) : value;
				if (GeAngle.Regulate(value2) > 1E-06)
				{
					if (this.increaseAngle < 0.0)
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, -GeAngle.Regulate(value), false));
					}
					else
					{
						list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, GeAngle.Regulate(value), false));
					}
					num3 = array[0];
				}
			}
			// The last piece runs from the final cut to the original end angle.
			if (this.increaseAngle < 0.0)
			{
				value = num3 - num4;
			}
			else
			{
				value = num4 - num3;
			}
			double value3 = (value < 0.0) ? (-value) : value;
			if (GeAngle.Regulate(value3) > 1E-06)
			{
				if (this.increaseAngle < 0.0)
				{
					list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, -GeAngle.Regulate(value), false));
				}
				else
				{
					list.Add(new Ge2dCircle(this.matrix, this.radiusValue, num3, GeAngle.Regulate(value), false));
				}
			}
			List<Ge2dCurve> result;
			if (list.Count < 2)
			{
				result = null;
			}
			else
			{
				result = list;
			}
			return result;
		}
		/// <summary>
		/// Picks one of nine boxes around the curve in radius units from the center, and returns
		/// its four corners in world coordinates. kind tells ApplyParametricPoints how to read the
		/// edited corners back.
		/// </summary>
		private Ge2dPoint[] GetParametricPoints(ref int kind)
		{
			kind = -1;
			// Rows 0–3 are the quarter boxes of quadrants 0–3, rows 4–7 the upper, left, lower and
			// right half boxes, and row 8 the full box. Corners are listed counterclockwise from
			// the lower left.
			int[,,] array = new int[,,]
			{
				{ { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } },
				{ { -1, 0 }, { 0, 0 }, { 0, 1 }, { -1, 1 } },
				{ { -1, -1 }, { 0, -1 }, { 0, 0 }, { -1, 0 } },
				{ { 0, -1 }, { 1, -1 }, { 1, 0 }, { 0, 0 } },
				{ { -1, 0 }, { 1, 0 }, { 1, 1 }, { -1, 1 } },
				{ { -1, -1 }, { 0, -1 }, { 0, 1 }, { -1, 1 } },
				{ { -1, -1 }, { 1, -1 }, { 1, 0 }, { -1, 0 } },
				{ { 0, -1 }, { 1, -1 }, { 1, 1 }, { 0, 1 } },
				{ { -1, -1 }, { 1, -1 }, { 1, 1 }, { -1, 1 } }
			};
			Ge2dPoint ge2dPoint = this.startPoint;
			Ge2dPoint ge2dPoint2 = this.endPoint;
			double num;
			double num2;
			// The ends are ordered counterclockwise, as in boundingBox.
			if (this.increaseAngle < 0.0)
			{
				num = this.QuadrantParameter(ge2dPoint2);
				num2 = this.QuadrantParameter(ge2dPoint);
			}
			else
			{
				num = this.QuadrantParameter(ge2dPoint);
				num2 = this.QuadrantParameter(ge2dPoint2);
			}
			bool flag = this.isPeriodic();
			if (flag)
			{
				kind = 8;
			}
			else
			{
				// One quadrant: both ends in it, or the end on the axis that closes it.
				int value3 = (int)num - (int)num2;
				bool flag2 = value3 == 0 || num2 == (int)num + 1;
				if (flag2)
				{
					bool flag3 = num >= 0.0 && num < 1.0;
					if (flag3)
					{
						kind = 0;
					}
					else
					{
						bool flag4 = num >= 1.0 && num < 2.0;
						if (flag4)
						{
							kind = 1;
						}
						else
						{
							bool flag5 = num >= 2.0 && num < 3.0;
							if (flag5)
							{
								kind = 2;
							}
							else
							{
								kind = 3;
							}
						}
					}
				}
				else
				{
					// Across quadrants, the half box that starts at the start quadrant is used
					// when the end lies in the next quadrant (its far axis included) or when the
					// pseudo-angles differ by less than 2. Otherwise the full box is used.
					double value2 = num - num2;
					double num3 = (value2 < 0.0) ? (-value2) : value2;
					bool flag6 = num >= 0.0 && num < 1.0;
					if (flag6)
					{
						bool flag7 = num2 >= 1.0 && num2 <= 2.0;
						if (flag7 || num3 < 2.0)
						{
							kind = 4;
						}
						else
						{
							kind = 8;
						}
					}
					else
					{
						bool flag9 = num >= 1.0 && num < 2.0;
						if (flag9)
						{
							bool flag10 = num2 >= 2.0 && num2 <= 3.0;
							if (flag10 || num3 < 2.0)
							{
								kind = 5;
							}
							else
							{
								kind = 8;
							}
						}
						else
						{
							bool flag12 = num >= 2.0 && num < 3.0;
							if (flag12)
							{
								bool flag13 = num2 >= 3.0 && num2 <= 4.0;
								if (flag13 || num3 < 2.0)
								{
									kind = 6;
								}
								else
								{
									kind = 8;
								}
							}
							else
							{
								bool flag15 = num2 >= 0.0 && num2 <= 1.0;
								if (flag15 || num3 < 2.0)
								{
									kind = 7;
								}
								else
								{
									kind = 8;
								}
							}
						}
					}
				}
			}
			// Each corner is the center plus the table's ±r offsets along the world axes.
			Ge2dPoint[] array11 = new Ge2dPoint[]
			{
				this.matrix.Translation,
				this.matrix.Translation,
				this.matrix.Translation,
				this.matrix.Translation
			};
			int i = 0;
			do
			{
				double num4 = (double)array[kind, i, 0];
				array11[i].x = array11[i].x + this.radiusValue * num4;
				double num5 = (double)array[kind, i, 1];
				array11[i].y = array11[i].y + this.radiusValue * num5;
				i++;
			}
			while (i < 4);
			return array11;
		}
		/// <summary>
		/// Reads center and radius back from the edited corners according to kind. The frame
		/// direction, angles and closed flag are left as they are.
		/// </summary>
		private void ApplyParametricPoints(int kind, Ge2dPoint[] points)
		{
			Ge2dPoint origin = points[0];
			double xAxisMagnitude = this.radiusValue;
			switch (kind)
			{
			// In the quarter boxes, the corner at the center has the same index as kind, and the
			// radius is the box width, corner 1 minus corner 0.
			case 0:
			case 1:
			case 2:
			case 3:
				origin = points[kind];
				xAxisMagnitude = points[1].x - points[0].x;
				break;
			// Upper half: the center is the middle of the bottom edge, and the radius is half the
			// width.
			case 4:
			{
				double x = points[1].x;
				double x2 = points[0].x;
				origin.x = (x2 + x) * 0.5;
				origin.y = points[0].y;
				xAxisMagnitude = (x - x2) * 0.5;
				break;
			}
			// Left half: the center is the middle of the right edge, and the radius is the full
			// width.
			case 5:
			{
				double x = points[1].x;
				origin.x = x;
				origin.y = (points[3].y + points[0].y) * 0.5;
				xAxisMagnitude = x - points[0].x;
				break;
			}
			// Lower half: the center is the middle of the top edge.
			case 6:
			{
				double x = points[1].x;
				double x2 = points[0].x;
				origin.x = (x2 + x) * 0.5;
				origin.y = points[3].y;
				xAxisMagnitude = (x - x2) * 0.5;
				break;
			}
			// Right half: the center is the middle of the left edge.
			case 7:
			{
				double x2 = points[0].x;
				origin.x = x2;
				origin.y = (points[3].y + points[0].y) * 0.5;
				xAxisMagnitude = points[1].x - x2;
				break;
			}
			// Full box: the center is the middle of the 0–2 diagonal, and the radius is half the
			// width. Example: corners (0,0), (4,0), (4,4), (0,4) give center (2,2) and radius 2.
			case 8:
			{
				double x2 = points[0].x;
				origin.x = (points[2].x + x2) * 0.5;
				origin.y = (points[2].y + points[0].y) * 0.5;
				xAxisMagnitude = (points[1].x - x2) * 0.5;
				break;
			}
			}
			this.matrix.Translation = origin;
			this.radiusValue = xAxisMagnitude;
		}
	}
}
