/*
 * Abstract base for 2D curves; most geometry queries and edits hand the work to the Ellano curve
 * returned by asEllanoCurve and convert the resulting Ellano points and curves back into Ge2d
 * types. Work that needs a closed region (winding, area, inside tests, offsets, set operations)
 * goes through asEllanoCompositeCurve, which wraps a single non-composite curve into a one-piece
 * composite. Tessellation comes from expand, which fills a GbGraphicsWork while both global locks
 * are held. Polylines with holes get extra handling in intersectWith, where the hole boundaries
 * are intersected too.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
	/// <summary>
	/// Base Class for 2d curves
	/// </summary>
	public abstract class Ge2dCurve : GeCurve, IGe2dEntity
	{
		public abstract Ge2dMatrix localToWorldMatrix();

		public abstract Ge2dPoint[] getGripPoints();

		public abstract void setGripPoints(Ge2dPoint[] points, int[] flags);

		public Ge2dCurve CopyCurve()
		{
			// Goes through the inherited Clone, whereas clone below always makes a memberwise
			// copy.
			return (Ge2dCurve)Clone();
		}

		public Ge2dCurve clone()
		{
			// MemberwiseClone is shallow: reference-typed fields of the copy point to the same
			// objects as the original's.
			return (Ge2dCurve)MemberwiseClone();
		}

		protected Ge2dCurve()
		{}

		/// <summary>
		/// Expands through the 3D twin (same shape at z = 0, same skins); lines, polylines and
		/// circles have their own.
		/// </summary>
		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			as3dTwin().expand(buffer, startIndex, tol);
		}

        [return: MarshalAs(UnmanagedType.U1)]
		public override bool is2d()
		{
			return true;
		}
        [return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isClockwise()
		{
			// Open curves report counter-clockwise (false), as do closed curves with no composite
			// form.
			if (!closed)
			{
				return false;
			}
			Ellano2dCompositeCurve compositeCurve = asEllanoCompositeCurve();
			if (compositeCurve == null)
			{
				return false;
			}
			return compositeCurve.isClockwise();
		}

		public override Ge2dCurve as2dCurve()
		{
			// Returns this instance, not a copy.
			return this;
		}

		public virtual Ge2dPolyline asPolyline()
		{
			return Ge2dPolyline.FromEllano(asEllanoCurve());
		}

		public virtual Ge2dNurbsCurve asNurbsCurve()
		{
			return Ge2dNurbsCurve.FromEllano(asEllanoCurve().asEllanoRationalBspline());
		}

		public virtual Ge2dPoint[] asLineSegments(double tol)
		{
			// The tolerance-driven conversion may yield null; the fallback below tessellates
			// through expand with Tolerance2.Tol and ignores the tol passed in.
			EllanoPolyline ellanoPolyline = asEllanoCurve().asEllanoPolyline(tol);
			if (ellanoPolyline != null)
			{
                List<EllanoPoint> points = ellanoPolyline.points;
                int count = points.Count;
                var geLineSegments = new Ge2dPoint[count];
                for (int i = 0; i < count; i++)
                {
                    // Array elements are filled field by field in place from the Ellano vertex
                    // coordinates.
                    geLineSegments[i].x = points[i].X;
                    geLineSegments[i].y = points[i].Y;
                }
                return geLineSegments;
			}
			return asLineSegments();
		}
        
		public virtual Ge2dPoint[] asLineSegments()
		{
            var geGraphicsWork = new GbGraphicsWork(100);
		    Ge2dPoint[] geLineSegments;
            // Both global locks are taken in this order and held through expand and the vertex
            // copy; code elsewhere that takes them in the opposite order could deadlock.
            using (new Lock(StObject.GlobalLocker))
                using (new Lock(StObject.GlobalLocker2))
                {
                    // Tessellation starts at index 0, so the buffer's vertices 0 to count minus 1
                    // are exactly this curve's points.
                    expand(geGraphicsWork, 0, Tolerance2.Tol);

                    geLineSegments = new Ge2dPoint[geGraphicsWork.count];
                    for (int i = 0; i < geGraphicsWork.count; i++)
                    {
                        geLineSegments[i] = ((Ge2dPoint) geGraphicsWork.vertices[i]);
                    }
                }

			return geLineSegments;
		}

		public virtual Ge2dCurve asBasicCurve(double tol)
		{
			// Any curve is first converted to a polyline, which then picks its own basic form
			// within tol.
			return asPolyline().asBasicCurve(tol);
		}

		public virtual Ellano2dCompositeCurve asEllanoCompositeCurve()
		{
			EllanoCurve ellanoCurve = asEllanoCurve();
			if (ellanoCurve == null)
			{
				return null;
			}
			// A curve that is already composite is returned as the same object, not wrapped.
			if (ellanoCurve.isCompositeCurve())
			{
				return (Ellano2dCompositeCurve)ellanoCurve;
			}
			List<EllanoTrimmedCurve> list;
            Ellano2dTrimmedCurve trimmedCurve;
			EllanoParameterSection parameterSection = ellanoCurve.parameterSection();
			list = new List<EllanoTrimmedCurve>(1);
			// Wraps the whole parameter range in a single trimmed piece; for example, a section
			// with start 0 and increase 2π yields one piece covering 0 to 2π, and the composite
			// takes this curve's closed flag.
			trimmedCurve = Ellano2dTrimmedCurve.StartIncrease(ellanoCurve, parameterSection.start, parameterSection.increase);
			list.Add(trimmedCurve);
			return new Ellano2dCompositeCurve(list, closed);
		}

		public virtual double parameterAt(ref Ge2dPoint o)
		{
			return asEllanoCurve().parameterAt(o);
		}

		public virtual Ge2dPoint coordinatesAt(double t)
		{
			Ge2dPoint temp = new Ge2dPoint(asEllanoCurve().coordinatesAt(t));
			return temp;
		}

        [return: MarshalAs(UnmanagedType.U1)]
		public virtual bool contains(ref Ge2dPoint o)
		{
			return asEllanoCurve().contains(o);
		}

		public override double distance(ref Ge2dPoint p)
		{
			EllanoCurve ellanoCurve = asEllanoCurve();
			if (ellanoCurve == null)
			{
				// With no Ellano form the distance reads as 0.0, the same as a point lying on the
				// curve.
				return 0.0;
			}
			return ellanoCurve.distance(p);
		}

		public abstract Ge2dPoint startPoint
		{
			get; set;
		}

		public abstract Ge2dPoint endPoint
		{
			get; set;
		}

		public virtual Ge2dPoint middlePoint
		{
			get
			{
				EllanoCurve ellanoCurve = asEllanoCurve();
				EllanoParameterSection parameterSection = ellanoCurve.parameterSection();
                // Samples at the parameter midpoint, not the arc-length midpoint; with start 2 and
                // increase 4 the point is taken at parameter 4.
                var p = new Ge2dPoint(ellanoCurve.coordinatesAt(parameterSection.start + parameterSection.increase * 0.5));
				return p;
			}
			set
			{
			}
		}

		public override void boundingBox(Ge3dBox box, GbProjection projection)
		{
			Ge2dPoint[] array = asLineSegments();
			for (int i = 0; i < array.Length; i++)
			{
				Ge3dPoint p = (Ge3dPoint) array[i];
				// The view transform is applied only when a projection is given and it is not
				// Parallel2D; otherwise the points go into the box unchanged.
				if (projection != null && projection.m_projectionType != ProjectionType.Parallel2D)
				{
					projection.m_vcs.applyToPoint(ref p);
				}
				box.addPoint(ref p);
			}
		}

        public override void boundingBox(Ge2dBox box)
        {
            Ge2dPoint[] array = asLineSegments();
            for (int i = 0; i < array.Length; i++)
            {
                box.addPoint(ref array[i]);
            }
        }

		public virtual List<Ge2dCurve> explode()
		{
			return asPolyline().explode();
		}

		public override double Area()
		{
			// Open curves, and closed curves without a composite form, have area 0.0.
			if (!closed)
			{
				return 0.0;
			}
			Ellano2dCompositeCurve ellano2dCompositeCurve = asEllanoCompositeCurve();
			if (ellano2dCompositeCurve == null)
			{
				return 0.0;
			}
			return ellano2dCompositeCurve.area(Tolerance2.Tol);
		}

        public int isInside(ref Ge2dPoint point)
        {
            // Returns -1 when the curve is open or has no composite form.
            if (!closed)
            {
                return -1;
            }
            int num;
            Ellano2dCompositeCurve ellano2dCompositeCurve = asEllanoCompositeCurve();
            if (ellano2dCompositeCurve == null)
            {
                num = -1;
            }
            else
            {
                num = ellano2dCompositeCurve.isInside(point);
                // Remaps the composite's codes: 2 becomes 0, 0 becomes 2, and any other value
                // becomes 1.
                if (num == 2)
                {
                    num = 0;
                }
                else
                {
                    num = ((num != 0) ? 1 : 2);
                }
            }
            return num;
        }
		public virtual TestOnType testOn(ref Ge3dPoint p)
		{
			var p2 = new Ge2dPoint(ref p);
			return testOn(ref p2);
		}

		public virtual TestOnType testOn(ref Ge2dPoint p)
		{
            TestOnType result;
            Ge2dPoint startPoint1 = startPoint;
            // The start point is checked before the end point, so on a closed curve whose ends
            // coincide, a point there reports StartPoint.
            if (p.distance(ref startPoint1) < Tolerance2.Tol)
            {
                return TestOnType.StartPoint;
            }

            Ge2dPoint endPoint1 = endPoint;
			if (p.distance(ref endPoint1) < Tolerance2.Tol)
			{
				return TestOnType.EndPoint;
			}
			// A contained point keeps -1; otherwise ~(-1) gives 0, so the result is
			// (TestOnType)(-1) or (TestOnType)0.
			int num = -1;
			if (!contains(ref p))
			{
				num = ~num;
			}
			result = (TestOnType)num;
			return result;
        }
		public virtual SideOfType sideOf(ref Ge3dPoint p)
		{
			var p2 = new Ge2dPoint(ref p);
			return sideOf(ref p2);
		}

		public virtual SideOfType sideOf(ref Ge2dPoint p)
		{
			EllanoCurve ellanoCurve = asEllanoCurve();
			if (ellanoCurve == null)
			{
				return SideOfType.OnEntity;
			}
			// The result is narrowed to byte before the enum conversion, so only its low eight
			// bits are kept; for example, -1 would become 255.
			return (SideOfType)(byte)ellanoCurve.sideOf(p);
		}

		public virtual Ge2dCurve _offset(double d)
		{
			Ellano2dCompositeCurve  compositeCurve;
            Ellano2dCompositeCurve ellano2dCompositeCurve = asEllanoCompositeCurve();
			if (ellano2dCompositeCurve == null)
			{
				return null;
			}
            // Offsets by the signed distance d at Tolerance2.Tol; a failure at either step returns
            // null.
            compositeCurve = ellano2dCompositeCurve.offset(d, Tolerance2.Tol);
            if (compositeCurve == null)
			{
                return null;
			}
            return (Ge2dCurve)GeCurve.FromEllano(compositeCurve);
        }

		public virtual List<Ge2dCurve> setOperation(Ge2dCurve curve, int flag)
		{
		    // Both curves must be closed and both must have a composite form; otherwise null is
		    // returned. The flag is passed through unchanged.
		    if(closed && curve.closed)
		    {
                Ellano2dCompositeCurve ellano2dCompositeCurve1 = asEllanoCompositeCurve();
		        Ellano2dCompositeCurve ellano2dCompositeCurve2 = curve.asEllanoCompositeCurve();
		        if(ellano2dCompositeCurve1 != null && ellano2dCompositeCurve2!=null)
		        {
		            var list = ellano2dCompositeCurve1.setOperation(ellano2dCompositeCurve2, flag);
		            if (list == null)
		            {
		                return null;
		            }
		            int count = list.Count;
		            var list1 = new List<Ge2dCurve>(count);
		            for (int i = 0; i < count; i++)
		            {
		                // Each resulting piece must be an EllanoCompositeCurve, because the cast
		                // would otherwise throw.
		                list1.Add((Ge2dCurve)GeCurve.FromEllano((EllanoCompositeCurve) list[i]));
		            }
		            return list1;
		        }
		        return null;
		    }
            return null;
		}

		public virtual Ge2dPoint[] projectionEdge(ref Ge2dPoint point)
		{
			// A null projection list passes through as null; otherwise each foot point is
			// converted in order.
			List <EllanoPoint> points = asEllanoCurve().projectionsWith(point, false);
			if (points == null)
			{
				return null;
			}
		    int count = points.Count;
            var points1 = new Ge2dPoint[count];
            for (int i=0; i<count; i++)
		    {
                var p = new Ge2dPoint(points[i]);
                points1[i] = p;
		    }
		    return points1;
		}
        
        public virtual Ge2dPoint[] intersectWith(Ge2dCurve curve, out double[] param1, out double[] param2, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
			// The out arrays are set to null first, so they stay null on every early return.
			param1 = null;
            param2 = null;

            List<EllanoPoint> list;
		    int i, n;
			List<EllanoPoint> list2;
            int j, k;
		    EllanoCurve curve2, ellanoCurve;
            // The flag selects the Ellano form for both curves together: asEllanoCurve when true,
            // asEllanoCurveNotLineSegment otherwise.
            if (isLineSegment)
            {
                ellanoCurve = asEllanoCurve();
                curve2 = curve.asEllanoCurve();
            }
            else
            {
                ellanoCurve = asEllanoCurveNotLineSegment();
                curve2 = curve.asEllanoCurveNotLineSegment();
            }
		    Ellano2dIntersectionPoint ellano2dIntersectionPoint;
		    Ge2dPoint[] array;
            var param = true;
			list = ellanoCurve.intersectionsWith(curve2,true,true);
		    // For any polyline, with or without holes, the results are sorted by the second
		    // comparer instead of the first.
		    if (isPolyline())
		    {
                if(((Ge2dPolyline)this).hasHole())
                {
                    for (k = 0; k < ((Ge2dPolyline)this).holes.Count; k++)
                    {
                        list2 = ((Ge2dPolyline)this).holes[k].asEllanoCurve().intersectionsWith(curve2, true, true);
                        if(list2 != null)
                        {
                            // The list is created here when the outer boundary had no
                            // intersections but a hole did.
                            if (list==null)
                            {
                                list = new List<EllanoPoint>(list2.Count);
                            }
                            for (j = 0; j < list2.Count; j++)
                            {
                                list.Add(list2[j]);
                            }
                        }
                    }
                }
                param = false;
            }
		    if (list == null)
		    {
		        return null;
		    }
		    n = list.Count;
		    if(n>1)
		    {
                if (param)
                {
                    list.Sort(new EllanoPointParameterComparer());
                }
                else
                {
                    list.Sort(new EllanoPointParameter2Comparer());
                }
		    }
			array = new Ge2dPoint[n];
			param1 = new double[n];
			param2 = new double[n];
		    for (i=0; i <n; i++)
		    {
                var p = new Ge2dPoint(list[i]);
				array[i] = p;
				// Both arrays were just allocated, so this test always passes, and every entry
				// must be an Ellano2dIntersectionPoint or the cast throws.
				if ((param1 != null) || (param2 != null))
				{
                    ellano2dIntersectionPoint = (Ellano2dIntersectionPoint)list[i];
					param1[i] = ellano2dIntersectionPoint.parameter;
					param2[i] = ellano2dIntersectionPoint.parameter2;
				}
		    }
		    return array;
		}

        public Ge2dPoint[] intersectWith(Ge2dCurve curve, out double[] param1, out double[] param2)
        {
            return intersectWith(curve, out param1, out param2,false);
        }

		public virtual List<Ge2dCurve> divisionBy(Ge2dCurve curve, [MarshalAs(UnmanagedType.U1)] bool isLineSegment)
		{
            int i, n;
            List<EllanoTrimmedCurve> list;
            double param1;

			double[] array;//param1数组
            double num4;
            EllanoParameterSection parameterSection;
            List< EllanoPoint> points;
            Ge2dCurve geCurve;
            List<Ge2dCurve> list2;
            EllanoCurve curve2, ellanoCurve;
            double start, temp;
            if (isLineSegment)
            {
                ellanoCurve = asEllanoCurve();
                curve2 = curve.asEllanoCurve();
            }
            else
            {
                ellanoCurve = asEllanoCurveNotLineSegment();
                curve2 = curve.asEllanoCurveNotLineSegment();
            }
            // The third argument is false here, unlike in intersectWith.
            points = ellanoCurve.intersectionsWith(curve2, true, false);
			if (points == null)
			{
			    return null;
			}
			n = points.Count;
			array = new double[n];
            for (i=0; i <n; i++)
		    {
		        // Each intersection must be an Ellano2dPointOnCurve; its parameter on this curve
		        // marks a cut.
		        array[i] = ((Ellano2dPointOnCurve) points[i]).parameter;
		    }
			// The cut parameters are sorted ascending when the parameter increase is negative, and
			// descending otherwise.
			if (ellanoCurve.parameterSection().increase < 0.0)
			{
				Array.Sort(array, new AscendingDoubleComparer());
			}
			else
			{
				Array.Sort(array, new DescendingDoubleComparer());
			}
			list = new List<EllanoTrimmedCurve>(n);
            parameterSection = ellanoCurve.parameterSection();
		    start = parameterSection.start;
            for (i=0; i <n; i++)
		    {
		        param1 = array[i];
                // Computes the absolute parameter gap by hand.
                temp = start - param1;
                if(temp<0)
                {
                    num4 = -temp;
                }
                else
                {
                    num4 = temp;
                }
                // Pieces shorter than Tolerance2.PTol in parameter are dropped, but start still
                // moves to the cut, so nothing is counted twice.
                if (num4 > Tolerance2.PTol)
					list.Add(Ellano2dTrimmedCurve.StartEnd(ellanoCurve, start, (double)param1));
			    start = (double)param1;
		    }
			temp = start - parameterSection.end;
            if (temp < 0)
            {
                num4 = -temp;
            }
            else
            {
                num4 = temp;
            }
			// Adds the remaining piece from the last cut to the section end.
			if (num4 > Tolerance2.PTol)
				list.Add(Ellano2dTrimmedCurve.StartEnd(ellanoCurve, start, parameterSection.end));
            
            n = list.Count;
            list2 = new List<Ge2dCurve>(n);
            for (i=0; i <n; i++)
		    {
                geCurve = (Ge2dCurve)GeCurve.FromEllano(list[i]);
                if (geCurve != null)
                    list2.Add(geCurve);
		    }
			// Fewer than two pieces means the curve was not really split. For example, with a
			// section from 0 to 1, a single cut at 0 drops the first piece and leaves only 0 to 1,
			// so null is returned; a cut at 0.4 gives two pieces instead.
			if (list2.Count < 2)
			{
				return null;
			}
            return list2;
		}

        public List<Ge2dCurve> divisionBy(Ge2dCurve curve)
        {
            return divisionBy(curve,false);
        }
		public override void reversed()
		{
			reversed(true);
		}
        
		public virtual Ge2dPoint getSamplePoint()
		{
			// The start point serves as the sample point unless a subclass overrides this.
			return startPoint;
		}

        [return: MarshalAs(UnmanagedType.U1)]
		public override bool parametricProportional(GbParametricParam param)
		{
			// The parametric change is applied as a pure translation: if the start point (1,2)
			// maps to (4,6), the whole curve moves by (3,4).
			Ge2dPoint startPoint1 = startPoint;
			Ge2dPoint p = startPoint1;
			Ge2dPoint temp = startPoint1;
			if (!param.parametricPoint(ref temp))
			{
				// When the start point cannot be mapped, the curve is left unchanged and false is
				// returned.
				return false;
            }
			temp.sub(ref p);
			translateBy(ref temp);
			return true;
		}

        [return: MarshalAs(UnmanagedType.U1)]
		public override bool parametricNoParametric(GbParametricParam param)
		{
			// Only curves that the parameter object treats as moving are translated; true is
			// returned even when the mapping fails.
			if (param.isMovementCurve(this))
			{
                Ge2dPoint startPoint1 = startPoint;
				Ge2dPoint p = startPoint1;
				Ge2dPoint temp = startPoint1;
				if (param.parametricPoint(ref temp))
				{
                    temp.sub(ref p);
					translateBy(ref temp);
				}
			}
			return true;
		}
	}
}
