/*
 * Derives every general curve operation from two members each kind supplies: its parameter domain
 * and its point at a parameter. Derivatives and curvature come from finite differences of
 * evaluated points. Tessellation halves chords until the curve lies within tolerance, and length
 * integrates the speed with Gauss-Legendre quadrature over sampled pieces. Conversions go through
 * a NURBS form: either the exact one a kind returns from nurbs(), kept by cachedNurbs while the
 * same data objects are passed, or one interpolated through a tessellation. Projection refines
 * sampled distance minima by golden-section search. Curve intersection polishes crossing chords by
 * Gauss-Newton, and surface intersection bisects sign changes of a signed distance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>
    /// The evaluating half of EllanoCurve. Each kind gives its domain and its point at a
    /// parameter; tessellation, length, projection, intersection and conversion to NURBS are
    /// worked out here from those, on samples refined by iteration.
    /// </summary>
    public abstract partial class EllanoCurve
    {
        /// <summary>
        /// Each kind supplies its domain here; bezierDomain and knotDomain build it for the Bezier
        /// and B-spline kinds.
        /// </summary>
        public abstract EllanoParameterDomain getParameterDomain();

        /// <summary>
        /// Every other evaluation here (xyzAt, derivatives, sampling, projection, intersection)
        /// goes through this call, so its cost multiplies through all of them.
        /// </summary>
        public abstract EllanoPoint coordinatesAt(double parameter);

        /// <summary>First derivative by a central difference.</summary>
        public virtual EllanoPoint tangentVectorAt(double parameter)
        {
            // The three difference quotients come from derivAt; mkPoint drops the z component for
            // a 2D curve.
            double[] d = derivAt(parameter);
            return mkPoint(d[0], d[1], d[2]);
        }

        /// <summary>
        /// Curvature |C' x C''| / |C'|^3 from three points spaced by stepAt. Example: for (t, t^2,
        /// 0) at t = 0, d1 = (1,0,0) and d2 = (0,2,0), so the cross product is (0,0,2) and the
        /// result is 2 / 1 = 2.
        /// </summary>
        public virtual double curvatureAt(double parameter)
        {
            double h = stepAt(parameter);
            double[] a = xyzAt(parameter - h), b = xyzAt(parameter), c = xyzAt(parameter + h);
            double[] d1 = new double[3], d2 = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Central first difference over 2h and second difference over h^2; both are exact
                // for a quadratic, so a straight line gives d2 = 0 and curvature 0.
                d1[i] = (c[i] - a[i]) / (2 * h);
                d2[i] = (c[i] - 2 * b[i] + a[i]) / (h * h);
            }
            double[] cr = Vec.Cross(d1, d2);
            double l = Vec.Len(d1);
            // A zero first difference (a stationary point) would divide by zero, so it gives 0.
            return l == 0.0 ? 0.0 : Vec.Len(cr) / (l * l * l);
        }

        #region Evaluation helpers

        /// <summary>
        /// Cache key for cachedNurbs: the three data objects are compared by reference and the int
        /// by value. Changing an array in place therefore does not invalidate the cache; new
        /// objects or resetCaches are needed for that.
        /// </summary>
        EllanoNurbs m_nurbsCache;
        object m_cacheA, m_cacheB, m_cacheC;
        int m_cacheN;

        /// <summary>Forgets the cached domain and NURBS form (after a copy is given new data).</summary>
        internal void resetCaches()
        {
            m_parameterDomain = null;
            // With the cache empty, the next cachedNurbs call runs its build function whatever key
            // it is given.
            m_nurbsCache = null;
        }

        /// <summary>The NURBS form built from the given data, kept while the data objects stay the same.</summary>
        internal EllanoNurbs cachedNurbs(object a, object b, object c, int n, Func<EllanoNurbs> build)
        {
            // The form is rebuilt when nothing is cached or any one of the four keys differs from
            // the ones stored with the cached form.
            if (m_nurbsCache == null || m_cacheA != a || m_cacheB != b || m_cacheC != c || m_cacheN != n)
            {
                m_nurbsCache = build();
                m_cacheA = a;
                m_cacheB = b;
                m_cacheC = c;
                m_cacheN = n;
            }
            return m_nurbsCache;
        }

        /// <summary>The exact NURBS form of a B-spline or Bezier kind; null for the other kinds.</summary>
        internal virtual EllanoNurbs nurbs()
        {
            // Null makes toNurbs fall back to interpolating a tessellation. knotDomain, nurbsAt,
            // degreeChanged and openNurbs use members of the result directly, so only kinds that
            // override this method can call them.
            return null;
        }

        /// <summary>The domain of a Bezier kind: 0..1, open.</summary>
        internal static EllanoParameterDomain bezierDomain()
        {
            // Finite, not periodic, starting at 0 with an increase of 1.
            return new EllanoParameterDomain(true, false, new EllanoParameterSection(0.0, 1.0));
        }

        /// <summary>The domain of a B-spline kind: the span of its NURBS form, periodic when its knot data is closed.</summary>
        internal EllanoParameterDomain knotDomain(EllanoBsplineKnot knot)
        {
            EllanoNurbs n = nurbs();
            // The section is given as a start and an increase: knots spanning 2..5 give start 2
            // and increase 3.
            return new EllanoParameterDomain(true, knot.closed, new EllanoParameterSection(n.t0, n.t1 - n.t0));
        }

        /// <summary>The point of the NURBS form at the parameter, first brought into its span when the curve is closed.</summary>
        internal EllanoPoint nurbsAt(double parameter, bool closed)
        {
            EllanoNurbs n = nurbs();
            // For a closed curve wrap brings a parameter outside the span back into it before
            // evaluation.
            double[] p = n.eval(EllanoNurbs.wrap(parameter, n, closed));
            return mkPoint(p[0], p[1], p[2]);
        }

        internal EllanoPoint mkPoint(double x, double y, double z)
        {
            // 2D curves get 2D points, so any z value is dropped.
            if (dimension() == 2)
                return new Ellano2dPoint(x, y);
            return new Ellano3dPoint(x, y, z);
        }

        /// <summary>
        /// Points as plain arrays, so the vector helpers treat 2D and 3D curves alike.
        /// </summary>
        internal double[] xyzAt(double t)
        {
            EllanoPoint p = coordinatesAt(t);
            return new double[] { p.X, p.Y, p.Z };
        }

        double stepAt(double t)
        {
            EllanoParameterSection s = parameterSection();
            // The step is 1e-5 of the section's length, or of 1 when there is no section or it is
            // infinite. Example: a span of 10 gives h = 1e-4; a span below 1e-9 is raised to 1e-9,
            // giving h = 1e-14.
            double span = s == null || double.IsInfinity(s.increase) ? 1.0 : Math.Abs(s.increase);
            return Math.Max(span, 1e-9) * 1e-5;
        }

        /// <summary>
        /// Derivative as the chord slope over [t - h, t + h]; the interval is clipped to a finite,
        /// non-periodic domain so no point outside it is evaluated.
        /// </summary>
        internal virtual double[] derivAt(double t)
        {
            double h = stepAt(t);
            EllanoParameterDomain dm = parameterDomain();
            double a = t - h, b = t + h;
            // Near an end the difference becomes one-sided. Example: domain 0..1, t = 0, h = 1e-5
            // gives a = 0 and b = 1e-5, dividing by h instead of 2h.
            if (dm.finite && !dm.periodic && dm.section != null)
            {
                double lo = Math.Min(dm.section.start, dm.section.end), hi = Math.Max(dm.section.start, dm.section.end);
                a = Math.Max(lo, a);
                b = Math.Min(hi, b);
                // When clipping leaves an empty interval (t lies outside the domain), the
                // unclipped interval is used instead.
                if (b <= a)
                {
                    a = t - h;
                    b = t + h;
                }
            }
            double[] pa = xyzAt(a), pb = xyzAt(b);
            return new double[] { (pb[0] - pa[0]) / (b - a), (pb[1] - pa[1]) / (b - a), (pb[2] - pa[2]) / (b - a) };
        }

        /// <summary>
        /// Parameters, in the order of the section, where the curve may bend sharply (ends
        /// included); smooth pieces lie between them.
        /// </summary>
        internal virtual List<double> breaks(EllanoParameterSection s)
        {
            // Default with no known sharp points: 16 equal intervals, that is 17 parameters
            // running from s.at(0) to s.at(1).
            List<double> l = new List<double>(17);
            for (int i = 0; i <= 16; i++)
                l.Add(s.at(i / 16.0));
            return l;
        }

        /// <summary>Whether the curve runs straight between its breaks (lines, polylines).</summary>
        internal virtual bool straightBetweenBreaks()
        {
            return false;
        }

        /// <summary>
        /// Breaks of the section, each interval cut into per pieces (perStraight pieces when the
        /// curve runs straight between its breaks).
        /// </summary>
        internal List<double> samples(EllanoParameterSection s, int per, int perStraight)
        {
            return samples(s, straightBetweenBreaks() ? perStraight : per);
        }

        /// <summary>Breaks of the section, each interval cut into per pieces.</summary>
        internal List<double> samples(EllanoParameterSection s, int per)
        {
            // Each interval between breaks contributes its start and per - 1 inner points; the
            // last break is added once at the end. Example: breaks 0, 0.5, 1 with per = 2 give 0,
            // 0.25, 0.5, 0.75, 1. The default 17 breaks with per = 4 give 65 samples.
            List<double> b = breaks(s);
            List<double> l = new List<double>();
            for (int i = 0; i + 1 < b.Count; i++)
                for (int j = 0; j < per; j++)
                    l.Add(b[i] + (b[i + 1] - b[i]) * j / per);
            if (b.Count > 0)
                l.Add(b[b.Count - 1]);
            return l;
        }

        /// <summary>The section used for sampling: the domain, or a window for an infinite curve.</summary>
        internal virtual EllanoParameterSection sampleSection(double[] center, double radius)
        {
            // A finite domain, or one without a section, is returned as it is, so the result may
            // be null. This default ignores center and radius and gives an infinite curve the
            // fixed window -20..20 (start -20, increase 40).
            EllanoParameterDomain d = parameterDomain();
            if (d.finite || d.section == null)
                return d.section;
            return new EllanoParameterSection(-20.0, 40.0);
        }

        #endregion

        #region Tessellation, length and conversion

        public virtual EllanoPolyline asEllanoPolyline(double tol, EllanoParameterSection section)
        {
            // The floor keeps a zero or negative tolerance from demanding refinement that never
            // ends early.
            tol = Math.Max(tol, 1e-9);
            List<double> b = breaks(section);
            List<EllanoPoint> pts = new List<EllanoPoint>();
            // Requires breaks to return at least one parameter.
            double[] prev = xyzAt(b[0]);
            pts.Add(mkPoint(prev[0], prev[1], prev[2]));
            for (int i = 0; i + 1 < b.Count; i++)
            {
                double[] next = xyzAt(b[i + 1]);
                // refine adds the inner points of this interval in parameter order; the interval's
                // end is added after them, so each point appears once.
                refine(b[i], b[i + 1], prev, next, tol, 0, pts);
                pts.Add(mkPoint(next[0], next[1], next[2]));
                prev = next;
            }
            return makePolyline(pts);
        }

        /// <summary>
        /// Recursive halving of [a, b], whose end points are already evaluated as pa and pb.
        /// </summary>
        void refine(double a, double b, double[] pa, double[] pb, double tol, int depth, List<EllanoPoint> pts)
        {
            // Levels 0 to 14 may each add a point, so one break interval yields at most 2^15
            // chords whatever the tolerance.
            if (depth > 14 || a == b)
                return;
            double m = 0.5 * (a + b);
            double[] pm = xyzAt(m);
            // The quarter points are tested as well as the midpoint, so an S-shaped piece whose
            // midpoint happens to lie on the chord is still split.
            double dev = Math.Max(Vec.SegDist(pm, pa, pb), Math.Max(Vec.SegDist(xyzAt(0.5 * (a + m)), pa, pb), Vec.SegDist(xyzAt(0.5 * (m + b)), pa, pb)));
            if (dev <= tol)
                return;
            refine(a, m, pa, pm, tol, depth + 1, pts);
            // Left half, midpoint, then right half keeps the points ordered along the parameter.
            pts.Add(mkPoint(pm[0], pm[1], pm[2]));
            refine(m, b, pm, pb, tol, depth + 1, pts);
        }

        internal EllanoPolyline makePolyline(List<EllanoPoint> pts)
        {
            if (dimension() == 2)
                return new Ellano2dPolyline(pts, false);
            return new Ellano3dPolyline(pts, false);
        }

        /// <summary>
        /// Uniform in parameter rather than in arc length; div + 1 points, with at least one chord.
        /// </summary>
        public virtual EllanoPolyline asEllanoPolyline(int div, EllanoParameterSection section)
        {
            div = Math.Max(1, div);
            List<EllanoPoint> pts = new List<EllanoPoint>(div + 1);
            for (int i = 0; i <= div; i++)
                pts.Add(coordinatesAt(section.at((double)i / div)));
            return makePolyline(pts);
        }

        /// <summary>Length by 5-point Gauss-Legendre on each smooth piece.</summary>
        public virtual double length(EllanoParameterSection section)
        {
            // The five Gauss-Legendre nodes on [-1, 1] and their weights, which sum to 2; the rule
            // is exact for polynomials up to degree 9.
            double[] x = { -0.9061798459386640, -0.5384693101056831, 0.0, 0.5384693101056831, 0.9061798459386640 };
            double[] w = { 0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891 };
            // With the default 17 breaks this gives 64 intervals and 320 speed evaluations, each
            // of them costing two point evaluations in derivAt.
            List<double> b = samples(section, 4);
            double sum = 0.0;
            for (int i = 0; i + 1 < b.Count; i++)
            {
                // Ordering the ends keeps every contribution positive for a section that runs
                // backwards. Nodes map as m + h*x: the interval [0, 2] gives m = 1, h = 1 and
                // nodes 1 +- 0.906.
                double a = Math.Min(b[i], b[i + 1]), c = Math.Max(b[i], b[i + 1]);
                double h = 0.5 * (c - a), m = 0.5 * (a + c);
                for (int k = 0; k < 5; k++)
                    sum += w[k] * h * Vec.Len(derivAt(m + h * x[k]));
            }
            return sum;
        }

        /// <summary>The curve over the section as a NURBS (exact for every kind but hyperbolas).</summary>
        internal virtual EllanoNurbs toNurbs(EllanoParameterSection section)
        {
            EllanoNurbs n = nurbs();
            if (n != null)
                return n.sub(section);
            // A kind without an exact form is tessellated at ten times the system tolerance (at
            // least 1e-6), and a spline is interpolated through the points; a failed interpolation
            // gives null.
            EllanoPolyline pl = asEllanoPolyline(Math.Max(EllanoSystem.Tolerance, 1e-7) * 10, section);
            EllanoCurve c = EllanoNurbs.Interpolate(pl.points, false, dimension());
            return c == null ? null : c.toNurbs(c.parameterSection());
        }

        /// <summary>
        /// The NURBS form of a B-spline kind at another degree (for setDegree); null when the
        /// degree stays, is below 1 or the refit fails.
        /// </summary>
        internal EllanoNurbs degreeChanged(int value)
        {
            EllanoNurbs n = nurbs();
            // nurbs() must be non-null, so this only works for kinds that supply an exact form.
            if (value == n.p || value < 1)
                return null;
            // Raising the degree is exact: the part over the current section is elevated.
            if (value > n.p)
                return n.sub(parameterSection()).elevate(value);
            // Lowering has no exact form, so a curve of the new degree is interpolated through
            // samples taken 4 per break interval.
            List<EllanoPoint> pts = new List<EllanoPoint>();
            foreach (double t in samples(parameterSection(), 4))
                pts.Add(coordinatesAt(t));
            EllanoCurve c = EllanoNurbs.Interpolate(pts, false, dimension(), value);
            return c == null ? null : c.toNurbs(c.parameterSection());
        }

        /// <summary>The curve with an open (clamped) knot vector, as a (rational) B-spline.</summary>
        internal EllanoCurve openedForm(bool rational)
        {
            return toNurbs(parameterSection()).toCurve(dimension(), rational);
        }

        /// <summary>The NURBS form of a B-spline kind, in open form when its knot data is closed.</summary>
        EllanoNurbs openNurbs(EllanoBsplineKnot knot)
        {
            // A closed curve goes through toNurbs over its section, so that the result starts and
            // ends at the section's bounds; an open one uses its exact form as it is.
            return knot.closed ? toNurbs(parameterSection()) : nurbs();
        }

        /// <summary>The curve run backwards, as a (rational) B-spline; a closed curve comes back in open form.</summary>
        internal EllanoCurve reversedForm(EllanoBsplineKnot knot, bool rational)
        {
            return openNurbs(knot).reverse().toCurve(dimension(), rational);
        }

        /// <summary>The same curve with the knot t inserted once, as a (rational) B-spline; null outside the domain.</summary>
        internal EllanoCurve knotInsertedForm(double t, EllanoBsplineKnot knot, bool rational)
        {
            EllanoNurbs n = openNurbs(knot);
            // Both bounds are strict, so a knot cannot be inserted at either end of the span.
            if (t <= n.t0 || t >= n.t1)
                return null;
            return n.insert(t).toCurve(dimension(), rational);
        }

        public virtual EllanoRationalBsplineCurve asEllanoRationalBspline(EllanoParameterSection section)
        {
            EllanoNurbs n = toNurbs(section);
            // With rational set, toCurve is taken to return a rational B-spline; the cast throws
            // otherwise.
            return n == null ? null : (EllanoRationalBsplineCurve)n.toCurve(dimension(), true);
        }

        public virtual List<EllanoRationalBezierCurve> asEllanoRationalBezier(EllanoParameterSection section)
        {
            EllanoNurbs n = toNurbs(section);
            if (n == null)
                return null;
            List<EllanoRationalBezierCurve> l = new List<EllanoRationalBezierCurve>();
            // Each Bezier segment comes back as its control data: degree is the count minus one,
            // with no knot vector, and points splits it into points and weights.
            foreach (double[][] seg in n.bezierSegments())
            {
                EllanoNurbs b = new EllanoNurbs(seg.Length - 1, null, seg);
                double[] wt;
                List<EllanoPoint> pts = b.points(dimension(), out wt);
                if (dimension() == 2)
                    l.Add(new Ellano2dRationalBezierCurve(pts, wt));
                else
                    l.Add(new Ellano3dRationalBezierCurve(pts, wt));
            }
            return l;
        }

        /// <summary>
        /// A non-rational B-spline: exact when the curve is polynomial, else fitted through
        /// points of the curve within tol.
        /// </summary>
        public virtual EllanoBsplineCurve asEllanoBspline(double tol, EllanoParameterSection section)
        {
            EllanoNurbs n = toNurbs(section);
            // Only a non-rational form can be returned exactly; a rational one or a missing one is
            // fitted.
            if (n != null && !n.isRational())
                return (EllanoBsplineCurve)n.toCurve(dimension(), false);
            // The polyline is made at a quarter of the tolerance, which leaves most of the budget
            // for the approximation step.
            EllanoPolyline pl = asEllanoPolyline(Math.Max(tol, 1e-9) * 0.25, section);
            return (EllanoBsplineCurve)EllanoNurbs.Approximate(pl.points, false, Math.Max(tol, 1e-9), dimension());
        }

        /// <summary>
        /// The curve over a section. B-spline and Bezier kinds keep their kind; a composite gives
        /// a composite; any other kind gives a trimmed curve.
        /// </summary>
        public virtual EllanoCurve truncateBy(EllanoParameterSection section)
        {
            // Default for kinds that do not override truncation: the curve itself is wrapped, not
            // copied.
            if (dimension() == 2)
                return new Ellano2dTrimmedCurve(this, section);
            return new Ellano3dTrimmedCurve(this, section);
        }

        /// <summary>
        /// The curve as lines and arcs: lines, arcs and polylines are kept, every other piece is
        /// replaced by arcs through three of its points, split until within tol of it.
        /// </summary>
        public virtual EllanoCompositeCurve asBasicCompositeCurve(double tol)
        {
            // An infinite curve has no finite set of arcs, so it gives null.
            if (!isFinite())
                return null;
            tol = Math.Max(tol, 1e-9);
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve>();
            addBasic(this, parameterSection(), tol, segs);
            // Closed when the curve is periodic or is a composite marked closed.
            bool closed = isPeriodic() || (this is EllanoCompositeCurve && ((EllanoCompositeCurve)this).closed);
            if (dimension() == 2)
                return new Ellano2dCompositeCurve(segs, closed);
            return new Ellano3dCompositeCurve(segs, closed);
        }

        EllanoTrimmedCurve trimmed(EllanoCurve c, EllanoParameterSection s)
        {
            if (dimension() == 2)
                return new Ellano2dTrimmedCurve(c, s);
            return new Ellano3dTrimmedCurve(c, s);
        }

        void addBasic(EllanoCurve c, EllanoParameterSection s, double tol, List<EllanoTrimmedCurve> segs)
        {
            // Sections shorter than a thousandth of the parameter tolerance are dropped, so no
            // degenerate segment is added.
            if (Math.Abs(s.increase) <= EllanoSystem.ParameterTolerance * 1e-3)
                return;
            // Lines, circles and polylines are already basic and are kept exactly, trimmed to s.
            if (c is EllanoLine || c is EllanoCircle || c is EllanoPolyline)
            {
                segs.Add(trimmed(c, new EllanoParameterSection(s.start, s.increase)));
                return;
            }
            EllanoTrimmedCurve tc = c as EllanoTrimmedCurve;
            if (tc != null)
            {
                // s is passed on to the basis curve unchanged, so the trimmed curve's parameters
                // are taken to be those of its basis.
                addBasic(tc.curve, s, tol, segs);
                return;
            }
            EllanoCompositeCurve cc = c as EllanoCompositeCurve;
            if (cc != null)
            {
                // A composite is first cut to s; each remaining segment is then handled with its
                // own trimming section.
                foreach (EllanoTrimmedCurve seg in ((EllanoCompositeCurve)cc.truncateBy(s)).segments)
                    addBasic(seg.curve, seg.trimmingSection, tol, segs);
                return;
            }
            // Any other kind is fitted piece by piece between its breaks, so no arc spans a sharp
            // bend.
            List<double> b = c.breaks(s);
            for (int i = 0; i + 1 < b.Count; i++)
                fitArcs(c, b[i], b[i + 1], tol, 0, segs);
        }

        /// <summary>An arc (or a line) through the ends and middle of [a, b], halved until within tol.</summary>
        void fitArcs(EllanoCurve c, double a, double b, double tol, int depth, List<EllanoTrimmedCurve> segs)
        {
            double m = 0.5 * (a + b);
            // The three points lie on any arc built through them, so only points in between can
            // show deviation.
            EllanoPoint p0 = c.coordinatesAt(a), pm = c.coordinatesAt(m), p1 = c.coordinatesAt(b);
            EllanoCurve piece = dimension() == 2
                ? (EllanoCurve)Ellano2dTrimmedCurve.FromArc3p(new Ellano2dPoint(p0.X, p0.Y), new Ellano2dPoint(pm.X, pm.Y), new Ellano2dPoint(p1.X, p1.Y))
                : Ellano3dTrimmedCurve.FromArc3p(new Ellano3dPoint(p0.X, p0.Y, p0.Z), new Ellano3dPoint(pm.X, pm.Y, pm.Z), new Ellano3dPoint(p1.X, p1.Y, p1.Z));
            // When FromArc3p gives null (for example when the three points allow no arc), a line
            // from p0 to p1 over 0..1 is used instead.
            if (piece == null)
                piece = trimmed(dimension() == 2
                    ? (EllanoCurve)Ellano2dLine.PointPoint(new Ellano2dPoint(p0.X, p0.Y), new Ellano2dPoint(p1.X, p1.Y))
                    : Ellano3dLine.PointPoint(new Ellano3dPoint(p0.X, p0.Y, p0.Z), new Ellano3dPoint(p1.X, p1.Y, p1.Z)), new EllanoParameterSection(0.0, 1.0));
            double dev = 0.0;
            // k = 1 and 3 test the quarter points. For [0, 1] these are 0.25 and 0.75; the middle
            // 0.5 lies on the arc already.
            for (int k = 1; k < 4; k += 2)
                dev = Math.Max(dev, piece.distance(c.coordinatesAt(a + (b - a) * k / 4.0)));
            // Twelve levels bound the split to 4096 pieces per break interval; at that depth a
            // piece is kept even when it is still off by more than tol.
            if (dev > tol && depth < 12)
            {
                fitArcs(c, a, m, tol, depth + 1, segs);
                fitArcs(c, m, b, tol, depth + 1, segs);
                return;
            }
            // Both branches above give a trimmed curve, and the cast relies on that.
            segs.Add((EllanoTrimmedCurve)piece);
        }

        #endregion

        #region Projection and distance

        /// <summary>
        /// Foot points of p on the curve (points where p - C(t) is perpendicular to the curve).
        /// With withEnds the nearest end points count too, so a finite curve always answers.
        /// Each result is a point on this curve that knows its parameter.
        /// </summary>
        public virtual List<EllanoPoint> projectionsWith(EllanoPoint p, [MarshalAs(UnmanagedType.U1)] bool withEnds)
        {
            // Works on coordinate arrays; Z is included for 2D points too.
            double[] q = { p.X, p.Y, p.Z };
            // Radius 0: the point is the only region of interest for an infinite curve's window.
            EllanoParameterSection s = sampleSection(q, 0.0);
            List<EllanoPoint> result = new List<EllanoPoint>();
            // A domain without a section gives no candidates and so an empty list.
            if (s == null)
                return result;
            bool periodic = isPeriodic();
            // Eight samples per break interval, or four where the curve runs straight between
            // breaks.
            List<double> t = samples(s, 8, 4);
            int n = t.Count;
            double[] d = new double[n];
            for (int i = 0; i < n; i++)
                d[i] = Vec.Dist(xyzAt(t[i]), q);
            List<double> found = new List<double>();
            for (int i = 0; i < n; i++)
            {
                bool first = i == 0, last = i == n - 1;
                // A periodic curve's last sample repeats its first, so the first sample's left
                // neighbour is d[n - 2] and the last one's right neighbour is d[1]. An open
                // curve's ends get MaxValue on their outer side, so an end can count as a local
                // minimum.
                double dl = first ? (periodic ? d[n - 2] : double.MaxValue) : d[i - 1];
                double dr = last ? (periodic ? d[1] : double.MaxValue) : d[i + 1];
                // Only local minima of the sampled distance (ties included) are refined.
                if (d[i] > dl || d[i] > dr)
                    continue;
                // On a periodic curve the last sample is the same point as the first, which has
                // already been handled.
                if (periodic && last)
                    continue;
                double a = first ? t[i] : t[i - 1], b = last ? t[i] : t[i + 1];
                // An inner minimum is searched over both of its neighbouring intervals.
                double tm = (first || last) ? t[i] : golden(q, a, b);
                // At an end only the adjacent interval is searched, and its result replaces the
                // end only when strictly closer, so an end stays the answer when the distance
                // still falls toward it.
                if (first || last)
                {
                    double inner = first ? golden(q, t[i], t[i + 1]) : golden(q, t[i - 1], t[i]);
                    if (Vec.Dist(xyzAt(inner), q) < d[i] - 1e-12)
                        tm = inner;
                }
                // Within 1e-9 of the section's length (or of 1) from either bound; a periodic
                // curve has no ends.
                bool atEnd = !periodic && (Math.Abs(tm - s.start) <= 1e-9 * Math.Max(1.0, Math.Abs(s.increase)) || Math.Abs(tm - s.end) <= 1e-9 * Math.Max(1.0, Math.Abs(s.increase)));
                // Unless ends are wanted, an end point counts only when it is a true foot point.
                if (atEnd && !withEnds && !isFoot(q, tm))
                    continue;
                bool dup = false;
                // Candidates giving points within the system tolerance of an earlier one are
                // dropped, so a minimum found from two sides appears once.
                foreach (double f in found)
                    if (Vec.Dist(xyzAt(f), xyzAt(tm)) <= EllanoSystem.Tolerance)
                        dup = true;
                if (!dup)
                    found.Add(tm);
            }
            foreach (double f in found)
                result.Add(pointOn(f));
            return result;
        }

        bool isFoot(double[] q, double t)
        {
            // A foot when the angle between q - C(t) and the tangent has a cosine below 1e-6. A
            // point on the curve, or a zero tangent, counts as a foot.
            double[] c = xyzAt(t), dv = derivAt(t);
            double l = Vec.Len(dv), r = Vec.Dist(c, q);
            if (l == 0.0 || r <= EllanoSystem.Tolerance)
                return true;
            return Math.Abs(Vec.Dot(Vec.Sub(q, c), dv)) / (l * r) < 1e-6;
        }

        double golden(double[] q, double a, double b)
        {
            // Golden-section search for the distance minimum, assuming one minimum in [a, b]. Each
            // step drops the side beyond the worse point and reuses one evaluation; 60 steps
            // shrink the interval by 0.618^60, about 3e-13, unless the relative width stops it
            // earlier.
            const double g = 0.6180339887498949;
            double c = b - g * (b - a), d = a + g * (b - a);
            double fc = Vec.Dist(xyzAt(c), q), fd = Vec.Dist(xyzAt(d), q);
            for (int i = 0; i < 60 && Math.Abs(b - a) > 1e-14 * Math.Max(1.0, Math.Abs(a)); i++)
            {
                if (fc < fd) { b = d; d = c; fd = fc; c = b - g * (b - a); fc = Vec.Dist(xyzAt(c), q); }
                else { a = c; c = d; fc = fd; d = a + g * (b - a); fd = Vec.Dist(xyzAt(d), q); }
            }
            return 0.5 * (a + b);
        }

        /// <summary>The point of this curve at t, as a point-on-curve.</summary>
        internal EllanoPoint pointOn(double t)
        {
            // Keeps the curve and the parameter with the point, which paramOf reads back.
            EllanoPoint c = coordinatesAt(t);
            if (dimension() == 2)
                return new Ellano2dPointOnCurve(this, t, new Ellano2dPoint(c.X, c.Y));
            return new Ellano3dPointOnCurve(this, t, new Ellano3dPoint(c.X, c.Y, c.Z));
        }

        /// <summary>
        /// Only point-on-curve results are accepted; any other point type makes the cast throw.
        /// </summary>
        static double paramOf(EllanoPoint p)
        {
            Ellano2dPointOnCurve a = p as Ellano2dPointOnCurve;
            if (a != null)
                return a.parameter;
            return ((Ellano3dPointOnCurve)p).parameter;
        }

        /// <summary>Parameter of the nearest point of the curve; NaN when there is none.</summary>
        public double parameterAt(EllanoPoint p)
        {
            // Ends are included, so a finite curve with a section always yields at least one
            // candidate.
            List<EllanoPoint> l = projectionsWith(p, true);
            if (l == null || l.Count == 0)
                return double.NaN;
            EllanoPoint best = l[0];
            // Strict comparison: among equally near points the first one found is kept.
            foreach (EllanoPoint c in l)
                if (dist(c, p) < dist(best, p))
                    best = c;
            return paramOf(best);
        }

        public double distance(EllanoPoint p)
        {
            List<EllanoPoint> l = projectionsWith(p, true);
            // MaxValue is returned when no projection exists.
            double d = double.MaxValue;
            if (l != null)
                foreach (EllanoPoint c in l)
                    d = Math.Min(d, dist(c, p));
            return d;
        }

        static double dist(EllanoPoint a, EllanoPoint b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        #endregion

        #region Intersection

        /// <summary>
        /// Crossings with a curve or a surface: Ellano2dIntersectionPoint for two 2D curves,
        /// Ellano3dIntersectionPoint (parameters as 1D/2D points) otherwise.
        /// </summary>
        public new List<EllanoPoint> intersectionsWith(EllanoGeometry entity, [MarshalAs(UnmanagedType.U1)] bool makeParamA, [MarshalAs(UnmanagedType.U1)] bool makeParamB)
        {
            // Null, and an entity that is neither a surface nor a curve, both give null rather
            // than an empty list.
            if (entity == null)
                return null;
            if (entity.isSurface())
                return intersectSurface((EllanoSurface)entity);
            EllanoCurve other = entity as EllanoCurve;
            if (other == null)
                return null;
            return intersectCurve(other);
        }

        internal void sampled(EllanoParameterSection s, out List<double> t, out List<double[]> p, int perStraight = 1)
        {
            // 16 samples per break interval: the default 17 breaks give 257 points.
            t = samples(s, 16, perStraight);
            p = new List<double[]>(t.Count);
            foreach (double u in t)
                p.Add(xyzAt(u));
        }

        static void bbox(List<double[]> p, out double[] center, out double radius)
        {
            double[] lo = { double.MaxValue, double.MaxValue, double.MaxValue }, hi = { double.MinValue, double.MinValue, double.MinValue };
            foreach (double[] q in p)
                for (int i = 0; i < 3; i++) { lo[i] = Math.Min(lo[i], q[i]); hi[i] = Math.Max(hi[i], q[i]); }
            center = new double[] { 0.5 * (lo[0] + hi[0]), 0.5 * (lo[1] + hi[1]), 0.5 * (lo[2] + hi[2]) };
            // Half the box diagonal, so every sample lies within radius of center.
            radius = 0.5 * Vec.Dist(lo, hi);
        }

        List<EllanoPoint> intersectCurve(EllanoCurve other)
        {
            EllanoParameterSection sa, sb;
            // A finite curve's sampled box sets the window in which the other, infinite curve is
            // sampled; two infinite curves use windows around the origin.
            if (!isFinite() && !other.isFinite())
            {
                sa = sampleSection(new double[3], 1e6);
                sb = other.sampleSection(new double[3], 1e6);
            }
            else if (!isFinite())
            {
                sb = other.parameterSection();
                List<double> tt; List<double[]> pp; double[] c; double r;
                other.sampled(sb, out tt, out pp);
                bbox(pp, out c, out r);
                sa = sampleSection(c, r);
            }
            else
            {
                sa = parameterSection();
                List<double> tt; List<double[]> pp; double[] c; double r;
                sampled(sa, out tt, out pp);
                bbox(pp, out c, out r);
                sb = other.sampleSection(c, r);
            }
            List<double> ta, tb;
            List<double[]> pa, pb;
            sampled(sa, out ta, out pa);
            other.sampled(sb, out tb, out pb);
            double tol = Math.Max(EllanoSystem.Tolerance, 1e-9);
            List<double[]> hits = new List<double[]>();
            bool flat = dimension() == 2 && other.dimension() == 2;
            for (int i = 0; i + 1 < pa.Count; i++)
            {
                for (int j = 0; j + 1 < pb.Count; j++)
                {
                    double u, v;
                    // Vec.Apart is asked first, so only pairs it does not rule out reach the chord
                    // crossing test.
                    if (Vec.Apart(pa[i], pa[i + 1], pb[j], pb[j + 1], tol))
                        continue;
                    // u and v are fractions along the two chords, used below to interpolate the
                    // parameters.
                    if (!Vec.SegSeg(pa[i], pa[i + 1], pb[j], pb[j + 1], flat, out u, out v))
                        continue;
                    // Example: ta[i] = 0.2, ta[i + 1] = 0.3 and u = 0.5 give the starting value t1
                    // = 0.25.
                    double t1 = ta[i] + (ta[i + 1] - ta[i]) * u, t2 = tb[j] + (tb[j + 1] - tb[j]) * v;
                    newton(other, ref t1, ref t2, sa, sb);
                    // A candidate whose points are still more than ten tolerances apart after
                    // refinement is not a crossing.
                    if (Vec.Dist(xyzAt(t1), other.xyzAt(t2)) > tol * 10)
                        continue;
                    bool dup = false;
                    // Parameter closeness is relative to the other curve's section length.
                    double ptol = 1e-6 * Math.Max(1.0, Math.Abs(sb.increase));
                    foreach (double[] h in hits)
                    {
                        // the start and end of a periodic curve (a circle's seam) are one point
                        double dt = Math.Abs(h[1] - t2);
                        // A duplicate needs the same point on this curve and t2 either equal or
                        // one full period away on the other curve.
                        if (Vec.Dist(xyzAt(h[0]), xyzAt(t1)) <= tol * 10 && (dt <= ptol || other.isPeriodic() && Math.Abs(dt - Math.Abs(sb.increase)) <= ptol))
                            dup = true;
                    }
                    if (!dup)
                        hits.Add(new double[] { t1, t2 });
                }
            }
            List<EllanoPoint> result = new List<EllanoPoint>(hits.Count);
            foreach (double[] h in hits)
            {
                double[] c = xyzAt(h[0]);
                // Two 2D curves give 2D intersection points with plain parameters; other pairs
                // give 3D points with parameters wrapped as 1D points.
                if (flat)
                    result.Add(new Ellano2dIntersectionPoint(this, h[0], other, h[1], new Ellano2dPoint(c[0], c[1])));
                else
                    result.Add(new Ellano3dIntersectionPoint(this, new Ellano1dPoint(h[0]), other, new Ellano1dPoint(h[1]), new Ellano3dPoint(c[0], c[1], c[2])));
            }
            return result;
        }

        static double clampTo(double t, EllanoParameterSection s, bool periodic)
        {
            // Periodic or infinite parameters are left free; others are held within the section,
            // whichever way it runs.
            if (periodic || double.IsInfinity(s.increase))
                return t;
            double lo = Math.Min(s.start, s.end), hi = Math.Max(s.start, s.end);
            return Math.Max(lo, Math.Min(hi, t));
        }

        /// <summary>Gauss-Newton on |A(t1) - B(t2)|.</summary>
        void newton(EllanoCurve other, ref double t1, ref double t2, EllanoParameterSection sa, EllanoParameterSection sb)
        {
            // These flags decide which parameter may leave its section during the iteration.
            bool pa = isPeriodic() || !isFinite(), pb = other.isPeriodic() || !other.isFinite();
            for (int it = 0; it < 30; it++)
            {
                double[] r = Vec.Sub(xyzAt(t1), other.xyzAt(t2));
                if (Vec.Len(r) < 1e-13)
                    break;
                // The residual r = A(t1) - B(t2) changes by -B'(t2) with t2, hence the negated
                // second column.
                double[] d1 = derivAt(t1), d2 = Vec.Scale(other.derivAt(t2), -1.0);
                double a11 = Vec.Dot(d1, d1), a12 = Vec.Dot(d1, d2), a22 = Vec.Dot(d2, d2);
                double b1 = -Vec.Dot(d1, r), b2 = -Vec.Dot(d2, r);
                // Normal equations of the 2x2 least-squares step, solved by Cramer's rule; a
                // vanishing determinant (parallel tangents) stops the iteration.
                double det = a11 * a22 - a12 * a12;
                if (Math.Abs(det) < 1e-30)
                    break;
                double dt1 = (b1 * a22 - b2 * a12) / det, dt2 = (a11 * b2 - a12 * b1) / det;
                t1 = clampTo(t1 + dt1, sa, pa);
                t2 = clampTo(t2 + dt2, sb, pb);
                // At most 30 steps; the loop also stops once the residual or the step becomes
                // negligible.
                if (Math.Abs(dt1) + Math.Abs(dt2) < 1e-15)
                    break;
            }
        }

        /// <summary>
        /// Crossings with a surface: where the signed distance from the curve to the surface (along
        /// the surface normal at the nearest point) changes sign and the curve meets the surface.
        /// A curve-bounded surface keeps the crossings inside its boundaries.
        /// </summary>
        List<EllanoPoint> intersectSurface(EllanoSurface surface)
        {
            // A bounded surface is intersected through its basis; its boundaries only filter the
            // results.
            Ellano3dCurveBoundedSurface bounded = surface as Ellano3dCurveBoundedSurface;
            EllanoSurface basis = bounded != null ? bounded.basisSurface : surface;
            Ellano3dPlane plane = basis as Ellano3dPlane;
            double[] center = new double[3];
            // For a plane the sampling window is centered on its origin point.
            if (plane != null)
                center = new double[] { plane.position.location.x, plane.position.location.y, plane.position.location.z };
            EllanoParameterSection s = sampleSection(center, 1e3);
            List<double> t;
            List<double[]> p;
            // Against a plane a curve that runs straight between breaks needs only its breaks,
            // since each straight piece crosses a plane at most once; other surfaces get 16
            // samples per interval.
            sampled(s, out t, out p, plane != null ? 1 : 16);
            double tol = Math.Max(EllanoSystem.Tolerance, 1e-9);
            double[] f = new double[p.Count];
            for (int i = 0; i < p.Count; i++)
                f[i] = signedDistance(basis, plane, p[i]);
            List<EllanoPoint> result = new List<EllanoPoint>();
            double prevT = double.NaN;
            for (int i = 0; i + 1 < p.Count; i++)
            {
                double fa = f[i], fb = f[i + 1];
                // Intervals without a sign change, or lying entirely in the surface, are skipped.
                if (double.IsNaN(fa) || double.IsNaN(fb) || fa * fb > 0.0 || (fa == 0.0 && fb == 0.0))
                    continue;
                // A zero at a shared sample is found once, by the interval that starts there; only
                // the last interval handles a zero at its far end.
                if (fb == 0.0 && i + 2 < p.Count)
                    continue;
                double a = t[i], b = t[i + 1];
                // Bisection keeps the half whose ends still differ in sign; 60 halvings shrink the
                // bracket by 2^-60.
                for (int k = 0; k < 60; k++)
                {
                    double m = 0.5 * (a + b);
                    double fm = signedDistance(basis, plane, xyzAt(m));
                    if (double.IsNaN(fm))
                        break;
                    if (fa * fm <= 0.0) b = m; else { a = m; fa = fm; }
                }
                double tr = 0.5 * (a + b);
                // A root equal to the last accepted one (two brackets meeting at a zero) is
                // dropped.
                if (!double.IsNaN(prevT) && Math.Abs(tr - prevT) < 1e-9)
                    continue;
                double[] c = xyzAt(tr);
                Ellano3dPoint pc = new Ellano3dPoint(c[0], c[1], c[2]);
                Ellano2dPoint uv;
                if (plane != null)
                {
                    // On a plane the surface parameters are the point's local x and y.
                    Ellano3dPoint l = plane.position.localOf(pc);
                    uv = new Ellano2dPoint(l.x, l.y);
                }
                else
                {
                    uv = basis.parameterAt(pc);
                    // A sign change with no surface point within ten tolerances is not a crossing
                    // (for example where the nearest point jumps across an edge) and is dropped.
                    if (uv == null || basis.coordinatesAt(uv).distanceFrom(pc) > tol * 10)
                        continue;
                }
                // An isInsideUV result of 2 drops the crossing; any other result keeps it.
                if (bounded != null && bounded.isInsideUV(uv.x, uv.y) == 2)
                    continue;
                // Only accepted roots update prevT, so the duplicate check compares with the last
                // kept crossing.
                prevT = tr;
                result.Add(new Ellano3dIntersectionPoint(this, new Ellano1dPoint(tr), surface, new Ellano2dPoint(uv.x, uv.y), pc));
            }
            return result;
        }

        /// <summary>Distance of q from the surface, signed by the side of its normal; NaN when unknown.</summary>
        static double signedDistance(EllanoSurface surface, Ellano3dPlane plane, double[] q)
        {
            Ellano3dPoint p = new Ellano3dPoint(q[0], q[1], q[2]);
            // For a plane this is the offset from its origin projected on its z axis.
            if (plane != null)
                return (p - plane.position.location).dotProduct(plane.position.zAxis());
            List<Ellano3dPointOnSurface> l = surface.projectionsWith(p, true);
            if (l == null || l.Count == 0)
                return double.NaN;
            // The first projection is used, whether or not it is the nearest one.
            Ellano3dPointOnSurface f = l[0];
            List<Ellano3dPoint> tv = surface.tangentVectorsAt(f.uParameter, f.vParameter);
            // The normal is the cross product of the two tangent vectors, so its orientation
            // decides which side is positive.
            Ellano3dPoint n = tv[0].crossProduct(tv[1]);
            return (p - f).dotProduct(n.unitVector());
        }

        #endregion
    }
}
