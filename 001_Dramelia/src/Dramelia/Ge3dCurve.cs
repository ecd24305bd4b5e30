/*
 * Gives every three-dimensional curve a shared set of conversions, queries, divisions and 2D
 * object snaps. Most of them convert the curve with asEllanoCurve, call the matching Ellano
 * operation, and wrap the result back into Ge3dPoint, GeCurve or surface objects. Operations that
 * need a plane (surface form, area, face projection, plane accessors) start from
 * localToWorldMatrix and return null or 0 when it is null. asEllanoSurface also requires a closed
 * curve, which in turn gates as3dTrimmedSurface and divisionOfFace. The snap helpers share one
 * recipe: require a parallel projection, copy m_vcsInv with its t cleared, apply the joint matrix
 * to a clone, project onto that copy, move the result through the copy and m_vcs unless the
 * projection is Parallel2D, and accept the first candidate that passes projection.clipPoint.
 * oSnapCurve sets the clipping rectangle before calling them and releases it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dramelia.Ellano;

namespace Dramelia
{
    /// <summary>
    /// Subclasses supply the grip points, end points, z setter and local frame. Most of the
    /// remaining behaviour here is derived from the Ellano form returned by asEllanoCurve and from
    /// localToWorldMatrix, so overriding those two changes most results.
    /// </summary>
    public abstract class Ge3dCurve : GeCurve, IGe3dEntity
    {
        public abstract void setZ(double z);
        public abstract Ge3dMatrix localToWorldMatrix();
        public abstract Ge3dPoint[] getGripPoints();
        public abstract void setGripPoints(Ge3dPoint[] points, int[] flags);
        public Ge3dCurve CopyCurve()
        {
            return (Ge3dCurve)this.Clone();
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy: reference-typed fields are shared with the
        /// original, so changing an object reached through such a field on the copy also affects
        /// this curve. CopyCurve goes through the inherited Clone instead.
        /// </summary>
        public Ge3dCurve clone()
        {
           return (Ge3dCurve)this.MemberwiseClone();
        }
        protected Ge3dCurve()
        {
        }
        /// <summary>
        /// The return value is marshalled as a one-byte boolean for interop callers; the same
        /// attribute recurs on the other bool members and parameters here.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool is3d()
        {
            return true;
        }
        /// <summary>
        /// Already three-dimensional, so the conversion returns this same instance, not a copy.
        /// </summary>
        public override Ge3dCurve as3dCurve()
        {
            return this;
        }
        /// <summary>
        /// Both conversions rebuild the curve from its Ellano form: asPolyline as a Ge3dPolyline,
        /// and asNurbsCurve through that form's rational B-spline.
        /// </summary>
        public virtual Ge3dPolyline asPolyline()
        {
            return Ge3dPolyline.FromEllano(this.asEllanoCurve());
        }
        public virtual Ge3dNurbsCurve asNurbsCurve()
        {
            return Ge3dNurbsCurve.FromEllano(this.asEllanoCurve().asEllanoRationalBspline());
        }
        /// <summary>
        /// Prefers the Ellano tessellation at tolerance tol. When that tessellation is null it
        /// falls back to the overload below, which ignores tol and expands with Tolerance2.Tol
        /// instead.
        /// </summary>
        public virtual Ge3dPoint[] asLineSegments(double tol)
        {
            Dramelia.Ellano.EllanoPolyline texts = this.asEllanoCurve().asEllanoPolyline(tol);
            if (texts != null)
            {
                System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint> points = texts.points;
                int count = points.Count;
                // Each slot's x, y and z are written in place from the matching Ellano point, so
                // the result keeps the Ellano order and count.
                Ge3dPoint[] vs = new Ge3dPoint[count];
                for (int i = 0; i < count; i = i + 1)
                {
                    vs[i].x = points[i].X;
                    vs[i].y = points[i].Y;
                    vs[i].z = points[i].Z;
                }
                return vs;
            }
            return this.asLineSegments();
        }
        /// <summary>
        /// Expands the curve into a GbGraphicsWork buffer created with 100 and returns a copy of
        /// its first b.count vertices. Both global locks are held while expand runs and the
        /// vertices are copied. GlobalLocker is taken first and GlobalLocker2 second, and the using
        /// blocks release them in reverse order, including on the return from inside them.
        /// </summary>
        public virtual Ge3dPoint[] asLineSegments()
        {
			GbGraphicsWork b = new GbGraphicsWork(100);
            Dramelia.StPL.Lock lockObject = null;
            Dramelia.StPL.Lock @lock = null;
            using (@lock = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker))
            {
                using (lockObject = new Dramelia.StPL.Lock(Dramelia.StPL.StObject.GlobalLocker2))
                {
                    // expand receives 0 and Tolerance2.Tol. The vertex count is then read from
                    // b.count, not from the length of b.vertices.
                    this.expand(b, 0, Tolerance2.Tol);
                    Ge3dPoint[] vs = new Ge3dPoint[b.count];
                    for (int i = 0; i < b.count; i = i + 1)
                    {
                        vs[i] = b.vertices[i];
                    }
                    return vs;
                }
            }
        }
        public virtual Ge3dCurve asBasicCurve(double tol)
        {
            return (this.asPolyline().asBasicCurve(tol));
        }
        /// <summary>
        /// Null when the curve has no local frame; otherwise a plane built from the whole frame
        /// matrix.
        /// </summary>
        public virtual Ge3dPlane as3dPlane()
        {
            Ge3dMatrix m = this.localToWorldMatrix();
            if (m == null)
            {
                return null;
            }
            return new Ge3dPlane(m);
        }
        /// <summary>
        /// Null unless the surface form exists and is curve-bounded. Because asEllanoSurface
        /// returns null for open or frameless curves, only closed curves with a frame can get a
        /// trimmed surface here.
        /// </summary>
        public Ge3dTrimmedSurface as3dTrimmedSurface()
        {
            Dramelia.Ellano.EllanoSurface value = this.asEllanoSurface();
            if (value == null)
            {
                return null;
            }
            if (!value.isCurveBoundedSurface())
            {
                return null;
            }
            return Ge3dTrimmedSurface.FromEllano(value);
        }
        /// <summary>
        /// A composite Ellano curve is returned as it is. Any other curve is wrapped as a one-piece
        /// composite whose trimmed piece is given the parameter section's start and increase, with
        /// closed copied from this curve. Returns null when there is no Ellano form.
        /// </summary>
        public virtual Dramelia.Ellano.Ellano3dCompositeCurve asEllanoCompositeCurve()
        {
            Dramelia.Ellano.EllanoCurve value = this.asEllanoCurve();
            if (value == null)
            {
                return null;
            }
            if (value.isCompositeCurve())
            {
                return (Dramelia.Ellano.Ellano3dCompositeCurve)value;
            }
            Dramelia.Ellano.EllanoParameterSection ellanoParameterSection = value.parameterSection();
            System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve> list = new System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve>(1);
            Dramelia.Ellano.Ellano3dTrimmedCurve item = Dramelia.Ellano.Ellano3dTrimmedCurve.StartIncrease(value, ellanoParameterSection.start, ellanoParameterSection.increase);
            list.Add(item);
            return new Dramelia.Ellano.Ellano3dCompositeCurve(list, this.closed);
        }
        /// <summary>
        /// Builds a surface only for a closed curve with a local frame. The curve is projected with
        /// that frame into a 2D composite outline, which becomes the boundary passed to
        /// Ellano3dCurveBoundedSurface with null as the last argument. Any null step yields null.
        /// </summary>
        public virtual Dramelia.Ellano.EllanoSurface asEllanoSurface()
        {
            if (!this.closed)
            {
                return null;
            }
            Ge3dMatrix m = this.localToWorldMatrix();
            if (m == null)
            {
                return null;
            }
            Dramelia.Ellano.Ellano2dCompositeCurve value = this.projectEllano2dCompositeCurve(m);
            if (value == null)
            {
                return null;
            }
            // The plane is built from the matrix origin t, normal w and in-plane axis u; the same
            // argument order is used wherever a Ellano3dPlane is made from a matrix.
            return new Dramelia.Ellano.Ellano3dCurveBoundedSurface(new Dramelia.Ellano.Ellano3dPlane((Dramelia.Ellano.Ellano3dPoint)m.t, (Dramelia.Ellano.Ellano3dPoint)m.w, (Dramelia.Ellano.Ellano3dPoint)m.u), value, null);
        }
        /// <summary>
        /// Builds the same plane that asEllanoSurface builds and returns it on its own; null
        /// without a local frame.
        /// </summary>
        public Dramelia.Ellano.Ellano3dPlane asEllano3dPlane()
        {
            Ge3dMatrix m = this.localToWorldMatrix();
            if (m == null)
            {
                return null;
            }
            return new Dramelia.Ellano.Ellano3dPlane((Dramelia.Ellano.Ellano3dPoint)m.t, (Dramelia.Ellano.Ellano3dPoint)m.w, (Dramelia.Ellano.Ellano3dPoint)m.u);
        }
        /// <summary>
        /// Projects the Ellano form onto the plane made from m. The as cast yields null both when
        /// the projection returns null and when it returns geometry that is not an EllanoCurve.
        /// </summary>
        public virtual Dramelia.Ellano.EllanoCurve projectEllano2dCurve(Ge3dMatrix m)
        {
            return new Dramelia.Ellano.Ellano3dPlane((Dramelia.Ellano.Ellano3dPoint)m.t, (Dramelia.Ellano.Ellano3dPoint)m.w, (Dramelia.Ellano.Ellano3dPoint)m.u).curveProjectionWith(this.asEllanoCurve()) as Dramelia.Ellano.EllanoCurve;
        }
        /// <summary>
        /// Applies the same one-piece wrapping as asEllanoCompositeCurve to the 2D projection. A
        /// composite result is cast directly; otherwise the whole parameter section becomes a
        /// single trimmed piece, and the closed flag comes from this curve.
        /// </summary>
        public virtual Dramelia.Ellano.Ellano2dCompositeCurve projectEllano2dCompositeCurve(Ge3dMatrix m)
        {
            Dramelia.Ellano.EllanoCurve ellanoCurve = this.projectEllano2dCurve(m);
            if (ellanoCurve == null)
            {
                return null;
            }
            if (ellanoCurve.isCompositeCurve())
            {
                return (Dramelia.Ellano.Ellano2dCompositeCurve)ellanoCurve;
            }
            Dramelia.Ellano.EllanoParameterSection ellanoParameterSection = ellanoCurve.parameterSection();
            System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve> list = new System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve>(1);
            Dramelia.Ellano.Ellano2dTrimmedCurve item = Dramelia.Ellano.Ellano2dTrimmedCurve.StartIncrease(ellanoCurve, ellanoParameterSection.start, ellanoParameterSection.increase);
            list.Add(item);
            return new Dramelia.Ellano.Ellano2dCompositeCurve(list, this.closed);
        }
        public override double distance(ref Ge3dPoint p)
        {
            Dramelia.Ellano.EllanoCurve ellano = this.asEllanoCurve();
            if (ellano == null)
            {
                // A curve with no Ellano form reports distance 0, which callers cannot tell apart
                // from a point on the curve.
                return 0.0;
            }
            return ellano.distance((Dramelia.Ellano.EllanoPoint)p);
        }
        /// <summary>
        /// contains, parameterAt and coordinatesAt each convert to the Ellano form and delegate, so
        /// their tolerance and parameterization are those of the Ellano curve.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool contains(ref Ge3dPoint o)
        {
            return this.asEllanoCurve().contains((Dramelia.Ellano.EllanoPoint)o);
        }
        public virtual double parameterAt(ref Ge3dPoint o)
        {
            return this.asEllanoCurve().parameterAt((Dramelia.Ellano.EllanoPoint)o);
        }
        public virtual Ge3dPoint coordinatesAt(double t)
        {
            return new Ge3dPoint(this.asEllanoCurve().coordinatesAt(t));
        }
        public abstract Ge3dPoint startPoint
        {
            get;
            set;
        }
        public abstract Ge3dPoint endPoint
        {
            get;
            set;
        }
        /// <summary>
        /// The parameter midpoint, not a midpoint by length: the coordinates at start + increase /
        /// 2. For a section with start 2 and increase 6 the point is evaluated at parameter 5. A
        /// negative increase places it below start in the same way.
        /// </summary>
        public virtual Ge3dPoint middlePoint
        {
            get
            {
                Dramelia.Ellano.EllanoCurve ellanoCurve = this.asEllanoCurve();
                Dramelia.Ellano.EllanoParameterSection ellanoParameterSection = ellanoCurve.parameterSection();
                double half = ellanoParameterSection.increase * 0.5;
                return new Ge3dPoint(ellanoCurve.coordinatesAt(ellanoParameterSection.start + half));
            }
            set
            {
            }
        }
        /// <summary>
        /// Tessellates with the tolerance-free asLineSegments and grows box by each vertex after
        /// two optional steps in fixed order. First the joint matrix for this projection is
        /// applied, then m_vcs when a projection is given and is not Parallel2D.
        /// </summary>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            Ge3dPoint[] value = this.asLineSegments();
            Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
            for (int i = 0; i < value.Length; i = i + 1)
            {
                Ge3dPoint point = value[i];
                if (jointMatrix != null)
                {
                    jointMatrix.applyToPoint(ref point);
                }
                if (projection != null)
                {
                    if (projection.m_projectionType != ProjectionType.Parallel2D)
                    {
                        projection.m_vcs.applyToPoint(ref point);
                    }
                }
                box.addPoint(ref point);
            }
        }
        /// <summary>
        /// Adds the raw tessellation vertices, with no joint matrix or projection applied;
        /// Ge2dBox.addPoint decides how z is treated.
        /// </summary>
        public override void boundingBox(Ge2dBox box)
        {
            Ge3dPoint[] value = this.asLineSegments();
            for (int i = 0; i < value.Length; i = i + 1)
            {
                Ge3dPoint pointt = value[i];
                box.addPoint(ref pointt);
            }
        }
        /// <summary>
        /// Explodes the polyline form rather than this curve itself, so the pieces follow
        /// asPolyline's conversion of the Ellano form.
        /// </summary>
        public virtual System.Collections.Generic.List<Ge3dCurve> explode()
        {
            return this.asPolyline().explode();
        }
        /// <summary>
        /// Zero for an open curve or for one with no local frame. When m.w is parallel to the Z
        /// unit vector, the curve is measured as it is through as2dCurve. Otherwise a clone is
        /// first transformed by transposedCopy of the frame, so this curve itself is never
        /// modified.
        /// </summary>
        public override double Area()
        {
            if (!this.closed)
            {
                return 0.0;
            }
            Ge3dMatrix m = this.localToWorldMatrix();
            if (m == null)
            {
                return 0.0;
            }
            Ge3dCurve ge3dCurve = this;
            if (!m.w.isParallel(ref Ge3dPoint.UnitZ))
            {
                m = m.transposedCopy();
                ge3dCurve = (Ge3dCurve)this.Clone();
                ge3dCurve.transformBy(m);
            }
            return ge3dCurve.as2dCurve().Area();
        }
        /// <summary>
        /// Returns null when the plane projection gives nothing. It also returns null when
        /// GeCurve.FromEllano produces something other than a Ge2dCurve, because the as cast then
        /// yields null.
        /// </summary>
        public Ge2dCurve projectionWith(Ge3dMatrix m)
        {
            Dramelia.Ellano.EllanoGeometry value = new Dramelia.Ellano.Ellano3dPlane((Dramelia.Ellano.Ellano3dPoint)m.t, (Dramelia.Ellano.Ellano3dPoint)m.w, (Dramelia.Ellano.Ellano3dPoint)m.u).curveProjectionWith(this.asEllanoCurve());
            if (value == null)
            {
                return null;
            }
            return GeCurve.FromEllano(value) as Ge2dCurve;
        }
        /// <summary>
        /// Returns every point the Ellano curve reports as a projection of point, in Ellano order.
        /// The result is null when that list is null and an empty array when the list is empty;
        /// point is only read here.
        /// </summary>
        public virtual Ge3dPoint[] projectionEdge(ref Ge3dPoint point)
        {
            System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint> value = this.asEllanoCurve().projectionsWith((Dramelia.Ellano.EllanoPoint)point, false);
            if (value == null)
            {
                return null;
            }
            int count = value.Count;
            Ge3dPoint[] vs = new Ge3dPoint[count];
            for (int i = 0; i < count; i = i + 1)
            {
                Ge3dPoint point2 = new Ge3dPoint(value[i]);
                vs[i] = point2;
            }
            return vs;
        }
        /// <summary>
        /// Projects point onto the plane of the local frame. point goes by ref into projectionOf,
        /// so the one-element result holds its value after that call, and the caller's variable
        /// sees the same value. Null when there is no frame or projectionOf returns false.
        /// </summary>
        public virtual Ge3dPoint[] projectionFace(ref Ge3dPoint point)
        {
            Ge3dMatrix m = this.localToWorldMatrix();
            if (m == null)
            {
                return null;
            }
            if (new Ge3dPlane(m).projectionOf(ref point))
            {
                Ge3dPoint[] result = new Ge3dPoint[1];
                result[0] = point;
                return result;
            }
            return null;
        }
        /// <summary>
        /// Shared intersection routine. It picks the plain or NotLineSegment Ellano form of this
        /// curve, collects its intersections with geo, and for a polyline with holes appends each
        /// hole's intersections. The combined list is sorted with EllanoPointParameterComparer,
        /// then split into points plus param1 and param2, the X of each intersection's parameter
        /// and parameter2.
        /// </summary>
        private Ge3dPoint[] __intersectWith(Dramelia.Ellano.EllanoGeometry geo, out double[] param1, out double[] param2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isLineSegment)
        {
            Dramelia.Ellano.EllanoCurve ellanoCurve = isLineSegment ? this.asEllanoCurve() : this.asEllanoCurveNotLineSegment();
            System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint> list = ellanoCurve.intersectionsWith(geo, true, true);
            // Hole intersections always come from each hole's asEllanoCurve, whatever
            // isLineSegment says. They are appended after the outer ones, before the single sort.
            if (this.isPolyline() && ((Ge3dPolyline)this).hasHole())
            {
                for (int i = 0; i < ((Ge3dPolyline)this).holes.Count; i = i + 1)
                {
                    System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint> list2 = ((Ge3dPolyline)this).holes[i].asEllanoCurve().intersectionsWith(geo, true, true);
                    if (list2 != null)
                    {
                        // The outer curve may report no intersections while a hole does, so the
                        // list is created on demand and hole points are still kept.
                        if (list == null)
                        {
                            list = new System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint>(list2.Count);
                        }
                        for (int j = 0; j < list2.Count; j = j + 1)
                        {
                            list.Add(list2[j]);
                        }
                    }
                }
            }
            // With no intersections anywhere, all three results are null. A non-null but empty
            // list instead yields three empty arrays.
            if (list == null)
            {
                param1 = null;
                param2 = null;
                return null;
            }
			list.Sort(new EllanoPointParameterComparer());
            int count = list.Count;
            Ge3dPoint[] vs = new Ge3dPoint[count];
            param1 = new double[count];
            param2 = new double[count];
            for (int k = 0; k < count; k = k + 1)
            {
                Ge3dPoint point = new Ge3dPoint(list[k]);
                vs[k] = point;
                // Each collected point is cast to Ellano3dIntersectionPoint to read its two
                // parameters; a point of another type makes the cast throw InvalidCastException.
                Dramelia.Ellano.Ellano3dIntersectionPoint texts = (Dramelia.Ellano.Ellano3dIntersectionPoint)list[k];
                param1[k] = texts.parameter.X;
                param2[k] = texts.parameter2.X;
            }
            return vs;
        }
        /// <summary>
        /// Intersects with the surface's Ellano form; param2 then holds the X of each
        /// intersection's parameter2.
        /// </summary>
        public virtual Ge3dPoint[] intersectWith(Ge3dSurface surface, out double[] param1, out double[] param2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isLineSegment)
        {
            return this.__intersectWith(surface.asEllanoSurface(), out param1, out param2, isLineSegment);
        }
        /// <summary>
        /// When isLineSegment is false, both curves use their NotLineSegment Ellano forms, so the
        /// flag selects the form on both sides.
        /// </summary>
        public virtual Ge3dPoint[] intersectWith(Ge3dCurve curve, out double[] param1, out double[] param2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isLineSegment)
        {
            if (isLineSegment)
            {
                return this.__intersectWith(curve.asEllanoCurve(), out param1, out param2, isLineSegment);
            }
            return this.__intersectWith(curve.asEllanoCurveNotLineSegment(), out param1, out param2, false);
        }
        /// <summary>
        /// A curve argument always divides by edge. A surface divides the face only when this curve
        /// is closed; an open curve is instead cut along its length by the surface.
        /// </summary>
        public System.Collections.Generic.List<GeCurve> divisionBy(GeGeometry curveOrSurface)
        {
            if (curveOrSurface.isCurve())
            {
                return this.divisionOfEdge(curveOrSurface);
            }
            if (this.closed)
            {
                return this.divisionOfFace((Ge3dSurface)curveOrSurface);
            }
            return this.divisionOfEdge(curveOrSurface);
        }
        /// <summary>
        /// Cuts this curve at each intersection with the given curve or surface and returns the
        /// pieces as GeCurve objects. The result is null when there is no intersection list or when
        /// fewer than two pieces survive, which includes the case of no cuts at all.
        /// </summary>
        public virtual System.Collections.Generic.List<GeCurve> divisionOfEdge(GeGeometry curveOrSurface)
        {
            Dramelia.Ellano.EllanoCurve ellanoCurve = this.asEllanoCurve();
            Dramelia.Ellano.EllanoGeometry geo;
            if (curveOrSurface.isCurve())
            {
                geo = ((GeCurve)curveOrSurface).asEllanoCurve();
            }
            else
            {
                geo = ((Ge3dSurface)curveOrSurface).asEllanoSurface();
            }
            System.Collections.Generic.List<Dramelia.Ellano.EllanoPoint> list = ellanoCurve.intersectionsWith(geo, true, false);
            if (list == null)
            {
                return null;
            }
            int count = list.Count;
            double[] array = new double[count];
            for (int i = 0; i < count; i = i + 1)
            {
                // Only the X of each intersection's first parameter is kept, and the cast requires
                // Ellano3dIntersectionPoint.
                array[i] = ((Dramelia.Ellano.Ellano3dIntersectionPoint)list[i]).parameter.X;
            }
            Dramelia.Ellano.EllanoParameterSection ellanoParameterSection = ellanoCurve.parameterSection();
            // Cut parameters are sorted along the direction of travel (each comparer sorts the
            // other way from its name): ascending when the section increases, descending when it
            // decreases. Each trimmed piece runs from the previous cut to the next one, and the
            // last runs to the section end.
            if (ellanoParameterSection.increase < 0.0)
            {
				Array.Sort(array, new AscendingDoubleComparer());
			}
            else
            {
				Array.Sort(array, new DescendingDoubleComparer());
			}
            // Example: section start 0, end 10, increase 10, cuts reported at 7 and 3. Sorting
            // gives 3, 7, so the loop adds pieces 0 to 3 and 3 to 7, and the last piece runs 7 to
            // 10.
            System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve> list2 = new System.Collections.Generic.List<Dramelia.Ellano.EllanoTrimmedCurve>(count);
            double start = ellanoParameterSection.start;
            for (int j = 0; j < count; j = j + 1)
            {
                double kjos = array[j];
                list2.Add(Dramelia.Ellano.Ellano3dTrimmedCurve.StartEnd(ellanoCurve, start, kjos));
                start = kjos;
            }
            list2.Add(Dramelia.Ellano.Ellano3dTrimmedCurve.StartEnd(ellanoCurve, start, ellanoParameterSection.end));
            count = list2.Count;
            System.Collections.Generic.List<GeCurve> list3 = new System.Collections.Generic.List<GeCurve>(count);
            for (int k = 0; k < count; k = k + 1)
            {
                // Pieces that FromEllano cannot convert are dropped, so the result can hold fewer
                // pieces than the number of cuts plus one.
                GeCurve fromEllano = GeCurve.FromEllano(list2[k]);
                if (fromEllano != null)
                {
                    list3.Add(fromEllano);
                }
            }
            if (list3.Count < 2)
            {
                return null;
            }
            return list3;
        }
		
        /// <summary>
        /// Splits the region from asEllanoSurface along its intersection curves with surface and
        /// returns the regions as GeCurve objects. The result is null when either surface form is
        /// missing, there are no intersection curves, trimming or division returns null, or fewer
        /// than two regions result.
        /// </summary>
        public virtual System.Collections.Generic.List<GeCurve> divisionOfFace(Ge3dSurface surface)
        {
            Dramelia.Ellano.EllanoSurface ellanoSurface = surface.asEllanoSurface();
            Dramelia.Ellano.EllanoSurface kjos = this.asEllanoSurface();

			if (ellanoSurface != null && kjos != null)
			{
				// Debug.Assert(false) reports in debug builds; in every build the method then
				// returns null.
				if (!kjos.isCurveBoundedSurface())
				{
					Debug.Assert(false);
					return null;
				}

				// Holds the inner boundaries first and the outer boundary last. It is a new list,
				// so the outer boundary is not appended to the surface's own innerBoundaries list.
				List<Ellano2dCompositeCurve> copyInnerBoundaries = new List<Ellano2dCompositeCurve>(1);

				if (((Ellano3dCurveBoundedSurface)kjos).innerBoundaries != null)
				{
					int count = ((Ellano3dCurveBoundedSurface)kjos).innerBoundaries.Count;
					for (int i = 0; i < count; i++)
					{
						copyInnerBoundaries.Add(((Ellano3dCurveBoundedSurface)kjos).innerBoundaries[i]);
					}
				}
				copyInnerBoundaries.Add(((Ellano3dCurveBoundedSurface)kjos).outerBoundary);

				List<EllanoGeometry> list = kjos.intersectionsWith(ellanoSurface, true, false);
				if (list == null)
				{
					return null;
				}
				int num = list.Count;

				List<EllanoCurve> list2 = new List<EllanoCurve>(num);
				for (int i = 0; i < num; i++)
				{
					// Each intersection must be an Ellano3dIntersectionCurve; its parameter curve
					// is what gets trimmed and joined.
					list2.Add(((Ellano3dIntersectionCurve)list[i]).parameter);
				}

				// The cutting curves are trimmed against all boundaries, connected pieces are then
				// joined, and only after that is the region divided. A null from trimming ends the
				// division.
				list2 = Module1.TrimCurvesByOverlap(list2, copyInnerBoundaries);

				if (list2 == null)
				{
					return null;
				}

				list2 = Module1.JoinConnectedPolylines(list2);

				List<Ellano3dCurveBoundedSurface> list3 = kjos.divisionBy(list2);

				if (list3 == null)
				{
					return null;
				}
				int num2 = list3.Count;

				List<GeCurve> list4 = new List<GeCurve>(num2);
				for (int i = 0; i < num2; i++)
				{
					list4.Add(GeCurve.FromEllano(list3[i]));
				}
				if (list4.Count < 2)
				{
					return null;
				}
				return list4;
			}
			return null;
		}
        /// <summary>
        /// Forwards to the overload with true; that overload decides what the flag means.
        /// </summary>
        public override void reversed()
        {
            this.reversed(true);
        }
        public virtual Ge3dPoint getSamplePoint()
        {
            return this.startPoint;
        }
        /// <summary>
        /// Moves the whole curve so its start point lands where param maps it. point and point2
        /// both start as copies of the start point; parametricPoint updates point, and point minus
        /// point2 is the translation. Example: a start at (1,2,0) mapped to (4,6,0) gives a
        /// translation of (3,4,0). Returns false, with the curve unchanged, when parametricPoint
        /// fails.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            Ge3dPoint startPoint = this.startPoint;
            Ge3dPoint point = startPoint;
            Ge3dPoint point2 = startPoint;
            if (!param.parametricPoint(ref point))
            {
                return false;
            }
            point.sub(ref point2);
            this.translateBy(ref point);
            return true;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            if (param.isMovementCurve(this))
            {
                Ge3dPoint startPoint = this.startPoint;
                Ge3dPoint point = startPoint;
                Ge3dPoint point2 = startPoint;
                if (param.parametricPoint(ref point))
                {
                    point.sub(ref point2);
                    this.translateBy(ref point);
                }
            }
            return true;
        }
        /// <summary>
        /// The intersection snap (with the entity or snap line found before this curve) and then
        /// the perpendicular snap (from view.basePoint), each when its bit is set in ObjectSnap,
        /// within the snap box around point; sets view.oSnapCode.
        /// </summary>
        internal bool oSnapCurve(GbView view, System.Drawing.Point point, ref Ge3dPoint snapPoint)
        {
            // ObjectSnap is read as a bit mask, and only its Intersection and Perpendicular bits
            // are consulted here.
            int mode = GbSystemVariable.GetInt32((int)VReg.ObjectSnap);
            OSnap code = OSnap.Null;
            // Both snaps accept candidates only through projection.clipPoint, so the rectangle is
            // set before either runs. It is released whatever the outcome, before the result is
            // reported.
            view.projection.setClippingRect(point);
            // Perpendicular is tried only when the intersection snap is off or finds nothing, so
            // an intersection wins when both are available.
            if ((mode & (int)OSnap.Intersection) != 0 && this.snapIntersection2d(view, ref snapPoint)) code = OSnap.Intersection;
            else if ((mode & (int)OSnap.Perpendicular) != 0 && this.snapPerpendicular2d(view, ref snapPoint)) code = OSnap.Perpendicular;
            view.projection.releaseClippingRect();
            // view.oSnapCode is written only on success; a failed attempt leaves its earlier value
            // in place.
            if (code == OSnap.Null) return false;
            view.oSnapCode = code;
            return true;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool snapIntersection2d(GbView view, ref Ge3dPoint snapPoint)
        {
            double[] array = null;
            double[] array2 = null;
            GbProjection projection = view.projection;
            if (!projection.isParallel())
            {
                return false;
            }
            Ge3dMatrix ge3dMatrix = (Ge3dMatrix)projection.m_vcsInv.Clone();
            ref Ge3dPoint ptr = ref ge3dMatrix.t;
            ptr.x = 0.0;
            ptr.y = 0.0;
            ptr.z = 0.0;
            Ge3dBox ge3dBox = new Ge3dBox();
            // This curve's box is built with the joint matrix and m_vcs applied, and an infinite
            // box ends the snap.
            this.boundingBox(ge3dBox, projection);
            if (ge3dBox.isInfinity())
            {
                return false;
            }
            array2 = null;
            array = null;
            GbObject oSnapEntity = view.oSnapEntity;
            // With a conic snap entity, the two curves are intersected. In every other case,
            // whether the entity is null or not conic, view.oSnapLine is used instead.
            if (oSnapEntity != null && oSnapEntity.isConic())
            {
                Ge3dBox ge3dBox2 = new Ge3dBox();
                oSnapEntity.boundingBox(ge3dBox2, projection);
                if (ge3dBox2.isInfinity())
                {
                    return false;
                }
                // The overlap test uses only the x and y of both boxes. If they neither overlap
                // nor touch, there is no intersection to snap to.
                Ge2dPoint origin2 = ge3dBox2.origin().as2dPoint();
                Ge2dPoint corner2 = ge3dBox2.corner().as2dPoint();
                Ge2dBox ge2dBox = Ge2dBox.Origin_corner(ref origin2, ref corner2);
                Ge2dPoint origin = ge3dBox.origin().as2dPoint();
                Ge2dPoint corner = ge3dBox.corner().as2dPoint();
                Ge2dBox ge2dBox2 = Ge2dBox.Origin_corner(ref origin, ref corner);
                if (!ge2dBox.intersectsOrTouches(ge2dBox2))
                {
                    return false;
                }
                // The entity's curve is cloned before the joint matrix is applied, so the entity's
                // stored curve3D is not transformed.
                Ge3dCurve ge3dCurve = ((GbGeometry)oSnapEntity).curve3D;
                Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
                if (jointMatrix != null)
                {
                    ge3dCurve = (Ge3dCurve)ge3dCurve.Clone();
                    ge3dCurve.transformBy(jointMatrix);
                }
                Ge2dCurve ge2dCurve = ge3dCurve.projectionWith(ge3dMatrix);
                Ge2dCurve ge2dCurve2 = this.projectionWith(ge3dMatrix);
				if (ge2dCurve != null && ge2dCurve2 != null)
                {
                    Ge3dCurve ge3dCurve2 = ge2dCurve.as3dCurve();
                    Ge3dCurve ge3dCurve3 = ge2dCurve2.as3dCurve();
                    // For a projection other than Parallel2D, both projected curves are lifted
                    // back to 3D and taken through ge3dMatrix and then m_vcs before they are
                    // intersected and clipped. When either projection is null, the branch falls
                    // through to the final false.
                    if (projection.m_projectionType != ProjectionType.Parallel2D)
                    {
                        Ge3dMatrix vcs = projection.m_vcs;
                        ge3dCurve2.transformBy(ge3dMatrix);
                        ge3dCurve2.transformBy(vcs);
                        ge3dCurve3.transformBy(ge3dMatrix);
                        ge3dCurve3.transformBy(vcs);
                    }
                    // Intersections come sorted by parameter. clipPoint receives a copy, and
                    // snapPoint is read back from the array, so anything clipPoint writes into its
                    // argument is not used; the other snaps follow the same pattern.
                    Ge3dPoint[] array3 = ge3dCurve2.intersectWith(ge3dCurve3, out array2, out array, true);
                    if (array3 == null)
                    {
                        return false;
                    }
                    int num = array3.Length;
                    for (int i = 0; i < num; i = i + 1)
                    {
                        Ge3dPoint point = array3[i];
                        if (projection.clipPoint(ref point))
                        {
                            snapPoint = array3[i];
                            return true;
                        }
                    }
                    return false;
                }
            }
            else
            {
                // Without a conic entity a snap line is required. Its end points are flattened to
                // z = 0 for the 2D box test.
                Ge3dLine ge3dLine = view.oSnapLine;
                if (ge3dLine == null)
                {
                    return false;
                }
                Ge3dPoint startPoint = ge3dLine.startPoint;
                startPoint.z = 0.0;
                Ge3dPoint endPoint = ge3dLine.endPoint;
                endPoint.z = 0.0;
                Ge2dBox ge2dBox3 = new Ge2dBox(ref startPoint, ref endPoint);
                Ge2dPoint origin = ge3dBox.origin().as2dPoint();
                Ge2dPoint corner = ge3dBox.corner().as2dPoint();
                Ge2dBox ge2dBox4 = Ge2dBox.Origin_corner(ref origin, ref corner);
                if (!ge2dBox3.intersectsOrTouches(ge2dBox4))
                {
                    return false;
                }
                Ge3dCurve ge3dCurve4 = this;
                Ge3dMatrix jointMatrix2 = this.getJointMatrix(projection);
                if (jointMatrix2 != null)
                {
                    ge3dCurve4 = (Ge3dCurve)this.Clone();
                    ge3dCurve4.transformBy(jointMatrix2);
                }
                Ge2dCurve ge2dCurve3 = ge3dCurve4.projectionWith(ge3dMatrix);
				if (ge2dCurve3 == null)
                {
                    return false;
                }
                Ge3dCurve ge3dCurve5 = ge2dCurve3.as3dCurve();
				if (projection.m_projectionType != ProjectionType.Parallel2D)
                {
                    Ge3dMatrix vcs2 = projection.m_vcs;
                    ge3dCurve5.transformBy(ge3dMatrix);
                    ge3dCurve5.transformBy(vcs2);
                    // For a projection other than Parallel2D, the line's end points take z from
                    // m_vcs.t.z after the box test; in Parallel2D they stay at 0.
                    startPoint.z = vcs2.t.z;
                    endPoint.z = vcs2.t.z;
                }
                Ge3dLine curve = new Ge3dLine(ref startPoint, ref endPoint);
                Ge3dPoint[] array3 = ge3dCurve5.intersectWith(curve, out array2, out array, true);
                if (array3 != null)
                {
                    int num = array3.Length;
                    for (int i = 0; i < num; i = i + 1)
                    {
                        Ge3dPoint point = array3[i];
                        if (projection.clipPoint(ref point))
                        {
                            snapPoint = array3[i];
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool snapNearest2d(GbView aView, ref Ge3dPoint snapPoint)
        {
            GbProjection projection = aView.projection;
            if (!projection.isParallel())
            {
                return false;
            }
            Ge3dMatrix ge3dMatrix = (Ge3dMatrix)projection.m_vcsInv.Clone();
            ref Ge3dPoint ptr = ref ge3dMatrix.t;
            ptr.x = 0.0;
            ptr.y = 0.0;
            ptr.z = 0.0;
            Ge3dCurve ge3dCurve = this;
            Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
            if (jointMatrix != null)
            {
                ge3dCurve = (Ge3dCurve)this.Clone();
                ge3dCurve.transformBy(jointMatrix);
            }
            Ge2dCurve ge2dCurve = ge3dCurve.projectionWith(ge3dMatrix);
            if (ge2dCurve == null)
            {
                return false;
            }
            Ge3dCurve ge3dCurve2 = ge2dCurve.as3dCurve();
            Ge3dPoint pt = (Ge3dPoint)projection.m_centerClip;
            if (projection.m_projectionType != ProjectionType.Parallel2D)
            {
                Ge3dMatrix vcs = projection.m_vcs;
                ge3dCurve2.transformBy(ge3dMatrix);
                ge3dCurve2.transformBy(vcs);
                // Only the z of pt changes here; its x and y are used as stored in m_centerClip.
                pt.z = vcs.t.z;
            }
            Ge3dPoint[] array = ge3dCurve2.projectionEdge(ref pt);
            if (array == null)
            {
                return false;
            }
            int num2 = array.Length;
            int num = 0;
            while (num < num2)
            {
                Ge3dPoint point = array[num];
                if (projection.clipPoint(ref point))
                {
                    snapPoint = array[num];
                    return true;
                }
                num = num + 1;
            }
            return false;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool snapGrid2d(GbView aView, ref Ge3dPoint snapPoint)
        {
            double[] array = null;
            double[] array2 = null;
            GbProjection projection = aView.projection;
            if (!projection.isParallel())
            {
                return false;
            }
            // Stops when system variable 8234 reads zero and system variable 8290 is false; either
            // one alone lets the snap continue.
            if (0==GbSystemVariable.GetInt32(8234) && !GbSystemVariable.GetBoolean(8290))
            {
                return false;
            }
            Ge3dPoint pt = aView.gSnapPoint;
            // gSnapPoint must lie within 1E-06 of the plane built from icsInv, measured as an
            // absolute distance; farther points end the snap.
            double num = new Ge3dPlane(aView.icsInv).distance(ref pt);
            if (((num < 0.0) ? (-num) : num) > 1E-06)
            {
                return false;
            }
            Ge3dMatrix ge3dMatrix = (Ge3dMatrix)projection.m_vcsInv.Clone();
            ref Ge3dPoint ptr = ref ge3dMatrix.t;
            ptr.x = 0.0;
            ptr.y = 0.0;
            ptr.z = 0.0;
            Ge3dCurve ge3dCurve = this;
            Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
            if (jointMatrix != null)
            {
                ge3dCurve = (Ge3dCurve)this.Clone();
                ge3dCurve.transformBy(jointMatrix);
            }
            Ge2dCurve ge2dCurve = ge3dCurve.projectionWith(ge3dMatrix);
            if (ge2dCurve == null)
            {
                return false;
            }
            Ge3dCurve ge3dCurve2 = ge2dCurve.as3dCurve();
			Ge3dPoint[] array3 = new Ge3dPoint[3];
            array3[0] = pt;
            Ge3dPoint item = pt + aView.icsInv.u;
            array3[1] = item;
            item = pt + aView.icsInv.v;
            array3[2] = item;
            // For a projection other than Parallel2D, the curve goes through ge3dMatrix and then
            // m_vcs, while the three points go through m_vcs only.
            Ge3dMatrix vcs = projection.m_vcs;
            if (projection.m_projectionType != ProjectionType.Parallel2D)
            {
                ge3dCurve2.transformBy(ge3dMatrix);
                ge3dCurve2.transformBy(vcs);
                array3[0].transformBy(vcs);
                array3[1].transformBy(vcs);
                array3[2].transformBy(vcs);
            }
            array2 = null;
            array = null;
            // The do loop runs for i = 1 and i = 2, building array3[0] to array3[1] and then
            // array3[0] to array3[2]. The parameter arrays are discarded.
            int i = 1;
            do
            {
                Ge3dLine curve = new Ge3dLine(ref array3[0], ref array3[i]);
                Ge3dPoint[] array4 = ge3dCurve2.intersectWith(curve, out array2, out array, true);
                if (array4 != null)
                {
                    int num2 = array4.Length;
                    int num3 = 0;
                    while (num3 < num2)
                    {
                        Ge3dPoint pointt = array4[num3];
                        if (projection.clipPoint(ref pointt))
                        {
							snapPoint = array4[num3];
                            return true;
                        }
                        num3 = num3 + 1;
                    }
                }
                i = i + 1;
            }
            while (i < 3);
            return false;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool snapAngle2d(GbView aView, ref Ge3dPoint snapPoint)
        {
            double[] array = null;
            double[] array2 = null;
            GbProjection projection = aView.projection;
            if (!projection.isParallel())
            {
                return false;
            }
            Ge3dPoint pt = aView.gSnapPoint;
            double num = new Ge3dPlane(aView.icsInv).distance(ref pt);
            // Only a gSnapPoint closer than 1E-06 to the icsInv plane goes on; any other falls
            // through to the final false.
            if (((num < 0.0) ? (-num) : num) < 1E-06)
            {
                Ge3dPoint gSnapPoint = aView.gSnapPoint;
                double num2 = new Ge3dPlane(aView.icsInv).distance(ref gSnapPoint);
                if (((num2 < 0.0) ? (-num2) : num2) > 1E-06)
                {
                    return false;
                }
                Ge3dPoint basePoint = aView.basePoint;
                Ge3dMatrix ge3dMatrix = (Ge3dMatrix)projection.m_vcsInv.Clone();
                ref Ge3dPoint ptr = ref ge3dMatrix.t;
                ptr.x = 0.0;
                ptr.y = 0.0;
                ptr.z = 0.0;
                Ge3dCurve ge3dCurve = this;
                Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
                if (jointMatrix != null)
                {
                    ge3dCurve = (Ge3dCurve)this.Clone();
                    ge3dCurve.transformBy(jointMatrix);
                }
                Ge2dCurve ge2dCurve = ge3dCurve.projectionWith(ge3dMatrix);
                if (ge2dCurve == null)
                {
                    return false;
                }
                Ge3dCurve ge3dCurve2 = ge2dCurve.as3dCurve();
                Ge3dMatrix vcs = projection.m_vcs;
				if (projection.m_projectionType != ProjectionType.Parallel2D)
                {
                    ge3dCurve2.transformBy(ge3dMatrix);
                    ge3dCurve2.transformBy(vcs);
                    // For a projection other than Parallel2D, both end points go through
                    // m_vcs.applyToPoint, the same matrix the curve passed through last.
                    projection.m_vcs.applyToPoint(ref basePoint);
                    projection.m_vcs.applyToPoint(ref gSnapPoint);
                }
                Ge3dLine ge3dLine = new Ge3dLine(ref basePoint, ref gSnapPoint);
				array2 = null;
                array = null;
                Ge3dPoint[] array3 = ge3dCurve2.intersectWith(ge3dLine, out array2, out array, true);
                if (array3 != null)
                {
					int num3 = array3.Length;
                    for (int j = 0; j < num3; j = j + 1)
                    {
                        Ge3dPoint point = array3[j];
                        if (projection.clipPoint(ref point))
                        {
                            snapPoint = array3[j];
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected bool snapPerpendicular2d(GbView aView, ref Ge3dPoint snapPoint)
        {
            GbProjection projection = aView.projection;
            if (!projection.isParallel())
            {
                return false;
            }
            Ge3dMatrix ge3dMatrix = (Ge3dMatrix)projection.m_vcsInv.Clone();
            ref Ge3dPoint ptr = ref ge3dMatrix.t;
            ptr.x = 0.0;
            ptr.y = 0.0;
            ptr.z = 0.0;
            Ge3dCurve ge3dCurve = this;
            Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
            if (jointMatrix != null)
            {
                ge3dCurve = (Ge3dCurve)this.Clone();
                ge3dCurve.transformBy(jointMatrix);
            }
            Ge2dCurve ge2dCurve = ge3dCurve.projectionWith(ge3dMatrix);
            if (ge2dCurve == null)
            {
                return false;
            }
            Ge3dCurve ge3dCurve2 = ge2dCurve.as3dCurve();
            Ge3dPoint pt = aView.basePoint;
            if (projection.m_projectionType != ProjectionType.Parallel2D)
            {
                Ge3dMatrix vcs = projection.m_vcs;
                ge3dCurve2.transformBy(ge3dMatrix);
                ge3dCurve2.transformBy(vcs);
                // For a projection other than Parallel2D, the base point is transformed by m_vcs
                // and its z is then overwritten with m_vcs.t.z. In Parallel2D it is used
                // unchanged.
                pt.transformBy(vcs);
                pt.z = vcs.t.z;
            }
            Ge3dPoint[] array = ge3dCurve2.projectionEdge(ref pt);
            if (array == null)
            {
                return false;
            }
            int num2 = array.Length;
            int num = 0;
            while (num < num2)
            {
                Ge3dPoint point = array[num];
                if (projection.clipPoint(ref point))
                {
                    snapPoint = array[num];
                    return true;
                }
                num = num + 1;
            }
            return false;
        }
    }
}
