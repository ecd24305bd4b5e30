/*
 * Maps a plane's (u, v) to location + u x + v y of its placement, and projects points and curves
 * into that local frame. Point projection reads local coordinates through localOf, and the flat
 * helpers turn 3D points and vectors into 2D plane coordinates. curveProjectionWith first tries
 * keepingParameter, then handles trimmed and composite curves piece by piece, and finally converts
 * any other curve through its rational B-spline form. Circles and ellipses keep their kind only
 * when facing confirms that their plane matches this one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    /// <summary>The plane through its placement: S(u, v) = location + u x + v y.</summary>
    public partial class Ellano3dPlane
    {
        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0)),
                new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return m_position.pointAt(uParameter, vParameter, 0.0);
        }

        public override List<Ellano3dPoint> tangentVectorsAt(double uParameter, double vParameter)
        {
            // The tangents are the placement's x and y axes at every (u, v), matching the linear
            // evaluation.
            return new List<Ellano3dPoint> { m_position.xAxis(), m_position.yAxis() };
        }

        /// <summary>The one foot of the perpendicular.</summary>
        public override List<Ellano3dPointOnSurface> projectionsWith(Ellano3dPoint point, [MarshalAs(UnmanagedType.U1)] bool withBoundary)
        {
            // The local x and y of the point are the (u, v) of the foot; the local z, its height
            // over the plane, is dropped, and withBoundary is not used.
            Ellano3dPoint l = m_position.localOf(point);
            return new List<Ellano3dPointOnSurface> { new Ellano3dPointOnSurface(this, new Ellano2dPoint(l.x, l.y), coordinatesAt(l.x, l.y)) };
        }

        internal override EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            // Builds a bilinear degree-1 patch from the four corners of the (u, v) box with weight
            // 1; because the plane is linear in u and v, the patch is exact.
            double[,][] P = new double[2, 2][];
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    Ellano3dPoint p = coordinatesAt(i == 0 ? uSection.start : uSection.end, j == 0 ? vSection.start : vSection.end);
                    P[i, j] = EllanoNurbs.H(p.x, p.y, p.z, 1.0);
                }
            return new EllanoNurbsSurface(1, new double[] { 0, 0, 1, 1 }, 1, new double[] { 0, 0, 1, 1 }, P);
        }

        Ellano2dPoint flat(EllanoPoint p)
        {
            Ellano3dPoint l = m_position.localOf(new Ellano3dPoint(p.X, p.Y, p.Z));
            return new Ellano2dPoint(l.x, l.y);
        }

        /// <summary>
        /// Vectors are projected by dot products with the axes rather than through localOf, so no
        /// origin offset enters.
        /// </summary>
        Ellano2dPoint flatVector(EllanoPoint v)
        {
            Ellano3dPoint d = new Ellano3dPoint(v.X, v.Y, v.Z);
            return new Ellano2dPoint(d.dotProduct(m_position.xAxis()), d.dotProduct(m_position.yAxis()));
        }

        List<EllanoPoint> flat(List<EllanoPoint> pts)
        {
            List<EllanoPoint> l = new List<EllanoPoint>(pts.Count);
            foreach (EllanoPoint p in pts)
                l.Add(flat(p));
            return l;
        }

        /// <summary>
        /// The curve projected on the plane, in the plane's (x, y) coordinates, as a 2D curve.
        /// Lines, polylines, circles and ellipses facing the plane, B-splines and Beziers keep
        /// their kind and parameter; trimmed and composite curves are projected piece by piece;
        /// other curves come back as their rational B-spline form.
        /// </summary>
        public EllanoCurve curveProjectionWith(EllanoCurve curve)
        {
            if (curve == null)
                return null;
            if (curve.is2d())
                return curve;
            // Exact conversions are tried first; null means the curve's kind cannot be kept.
            EllanoCurve c = keepingParameter(curve);
            if (c != null)
                return c;
            Ellano3dTrimmedCurve tc = curve as Ellano3dTrimmedCurve;
            if (tc != null)
            {
                // A trimmed curve keeps its trimming section when its basis converts exactly;
                // otherwise it falls through to the B-spline fallback below.
                EllanoCurve b = keepingParameter(tc.curve);
                if (b != null)
                    return new Ellano2dTrimmedCurve(b, tc.trimmingSection);
            }
            Ellano3dCompositeCurve cc = curve as Ellano3dCompositeCurve;
            if (cc != null)
            {
                List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve>(cc.segments.Count);
                foreach (EllanoTrimmedCurve s in cc.segments)
                {
                    // Each segment recurses; a result that is not already trimmed is wrapped over
                    // its own parameter section, so the composite holds trimmed pieces only.
                    EllanoCurve p = curveProjectionWith(s);
                    segs.Add(p as EllanoTrimmedCurve ?? new Ellano2dTrimmedCurve(p, p.parameterSection()));
                }
                return new Ellano2dCompositeCurve(segs, cc.closed);
            }
            // In the fallback the whole parameter section is turned into NURBS, control points are
            // projected and weights are kept; the projection is affine, so the result matches the
            // projected curve.
            EllanoNurbs n = curve.toNurbs(curve.parameterSection());
            if (n == null)
                return null;
            double[] w;
            List<EllanoPoint> pts = n.points(3, out w);
            return new Ellano2dRationalBsplineCurve(n.knot(), flat(pts), w);
        }

        EllanoCurve keepingParameter(EllanoCurve curve)
        {
            Ellano3dLine line = curve as Ellano3dLine;
            if (line != null)
                return new Ellano2dLine(flat(line.point), flatVector(line.direction));
            Ellano3dPolyline pl = curve as Ellano3dPolyline;
            if (pl != null)
                return new Ellano2dPolyline(flat(pl.points), pl.closed);
            Ellano3dCircle ci = curve as Ellano3dCircle;
            // A tilted circle projects to some other shape, so only facing circles and ellipses
            // keep their kind; the rest go to the B-spline fallback.
            if (ci != null && facing(ci.position))
                return new Ellano2dCircle(flat(ci.position.location), flatVector(ci.position.xAxis()), ci.radius);
            Ellano3dEllipse el = curve as Ellano3dEllipse;
            if (el != null && facing(el.position))
                return new Ellano2dEllipse(flat(el.position.location), flatVector(el.position.xAxis()), el.xRadius, el.yRadius);
            // The spline and Bezier kinds project only their control points; knots and weights
            // pass through unchanged.
            Ellano3dRationalBsplineCurve rb = curve as Ellano3dRationalBsplineCurve;
            if (rb != null)
                return new Ellano2dRationalBsplineCurve(rb.knotData, flat(rb.controlPoints), rb.weights);
            Ellano3dBsplineCurve bs = curve as Ellano3dBsplineCurve;
            if (bs != null)
                return new Ellano2dBsplineCurve(bs.knotData, flat(bs.controlPoints));
            Ellano3dRationalBezierCurve rz = curve as Ellano3dRationalBezierCurve;
            if (rz != null)
                return new Ellano2dRationalBezierCurve(flat(rz.controlPoints), rz.weights);
            Ellano3dBezierCurve bz = curve as Ellano3dBezierCurve;
            if (bz != null)
                return new Ellano2dBezierCurve(flat(bz.controlPoints));
            return null;
        }

        /// <summary>The conic's plane is this plane's, turning the same way.</summary>
        bool facing(Ellano3dAxis2Placement p)
        {
            // For unit axes, a dot product above 1 - 1e-9 means parallel with the same sense; a
            // conic facing the other way would run backwards in the plane.
            return p.zAxis().dotProduct(m_position.zAxis()) > 1.0 - 1e-9;
        }
    }
}
