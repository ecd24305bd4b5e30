/*
 * Represents a surface trimmed to a region of its basis's (u, v) plane, bounded by one outer loop
 * and optional inner loops that act as holes. Points and tangents pass straight to the basis
 * surface, while the domain is the bounding box of the outer loop flattened to a polyline.
 * isInsideUV classifies a (u, v) point by testing the outer loop first and then each hole.
 * asArrayOfTriangles flattens every loop with loop, which drops repeated points and sets the
 * winding, lifts each loop into a closed polyline with ring, triangulates them in the plane and
 * maps each corner onto the basis surface.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// A surface cut out of its basis by closed curves in the basis's (u, v) plane; its domain is
    /// the box of the outer boundary.
    /// </summary>
    public partial class Ellano3dCurveBoundedSurface
    {
        public Ellano3dCurveBoundedSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            // The box is taken over polyline vertices flattened at 1e-6, not over the exact
            // curves.
            List<EllanoPoint> pts = m_outerBoundary.asEllanoPolyline(1e-6).points;
            // The bounds start at the opposite extremes so the first point sets all four; with no
            // points they stay there and the lengths overflow to negative infinity.
            double u0 = double.MaxValue, u1 = double.MinValue, v0 = double.MaxValue, v1 = double.MinValue;
            foreach (EllanoPoint p in pts)
            {
                u0 = Math.Min(u0, p.X); u1 = Math.Max(u1, p.X);
                v0 = Math.Min(v0, p.Y); v1 = Math.Max(v1, p.Y);
            }
            // Each section is a start plus a length, so a loop spanning u from 2 to 5 gives the
            // section (2, 3).
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, false, new EllanoParameterSection(u0, u1 - u0)),
                new EllanoParameterDomain(true, false, new EllanoParameterSection(v0, v1 - v0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return m_basisSurface.coordinatesAt(uParameter, vParameter);
        }

        public override List<Ellano3dPoint> tangentVectorsAt(double uParameter, double vParameter)
        {
            return m_basisSurface.tangentVectorsAt(uParameter, vParameter);
        }

        /// <summary>(u, v) against the bounded region: 0 on a boundary, 1 inside, 2 outside.</summary>
        internal int isInsideUV(double u, double v)
        {
            Ellano2dPoint p = new Ellano2dPoint(u, v);
            int r = m_outerBoundary.isInside(p);
            // A point on or outside the outer loop keeps that result; holes are checked only for
            // points strictly inside.
            if (r != 1 || m_innerBoundaries == null)
                return r;
            foreach (Ellano2dCompositeCurve h in m_innerBoundaries)
            {
                // Touching a hole's boundary counts as being on the region's boundary, and lying
                // inside a hole puts the point outside the region; the first hole that decides
                // ends the loop.
                int k = h.isInside(p);
                if (k == 0)
                    return 0;
                if (k == 1)
                    return 2;
            }
            return 1;
        }

        /// <summary>
        /// Triangles covering the region (boundaries flattened within tol in the (u, v) plane and
        /// triangulated by GeFunction.Triangulate, holes bridged into the outer loop), mapped onto
        /// the basis surface.
        /// </summary>
        public List<List<Ellano3dPoint>> asArrayOfTriangles(double tol, double angleTol)
        {
            // The outer loop is wound counter-clockwise and the holes clockwise. A loop with fewer
            // than three distinct points encloses no area, so a degenerate outer loop yields null
            // while a degenerate hole is skipped.
            List<double[]> poly = loop(m_outerBoundary, tol, true);
            if (poly.Count < 3)
                return null;
            List<Ge3dPolyline> rings = new List<Ge3dPolyline> { ring(poly) };
            if (m_innerBoundaries != null)
            {
                foreach (Ellano2dCompositeCurve h in m_innerBoundaries)
                {
                    List<double[]> l = loop(h, tol, false);
                    if (l.Count >= 3)
                        rings.Add(ring(l));
                }
            }
            List<List<Ellano3dPoint>> tris = new List<List<Ellano3dPoint>>();
            // Triangulate returns corners as a flat array, three per triangle, with z = 0, so x
            // and y are the (u, v) values passed to coordinatesAt.
            Ge3dPoint[] t = GeFunction.Triangulate(rings);
            // A null result or a trailing partial triple adds no triangle.
            for (int i = 0; t != null && i + 2 < t.Length; i += 3)
                tris.Add(new List<Ellano3dPoint> { coordinatesAt(t[i].x, t[i].y), coordinatesAt(t[i + 1].x, t[i + 1].y), coordinatesAt(t[i + 2].x, t[i + 2].y) });
            return tris;
        }

        /// <summary>
        /// Lifts a (u, v) loop into the z = 0 plane as a closed polyline for the triangulator.
        /// </summary>
        static Ge3dPolyline ring(List<double[]> l)
        {
            Ge3dPoint[] pts = new Ge3dPoint[l.Count];
            for (int i = 0; i < pts.Length; i++)
                pts[i] = new Ge3dPoint(l[i][0], l[i][1], 0.0);
            return new Ge3dPolyline(pts, true);
        }

        /// <summary>The boundary as a loop without a repeated end, counter-clockwise when ccw.</summary>
        static List<double[]> loop(Ellano2dCompositeCurve c, double tol, bool ccw)
        {
            List<double[]> l = new List<double[]>();
            // The tolerance is kept at 1e-9 or more, and a point whose summed coordinate
            // difference from the previous kept point is 1e-12 or less is dropped as a duplicate.
            foreach (EllanoPoint p in c.asEllanoPolyline(Math.Max(tol, 1e-9)).points)
                if (l.Count == 0 || Math.Abs(l[l.Count - 1][0] - p.X) + Math.Abs(l[l.Count - 1][1] - p.Y) > 1e-12)
                    l.Add(new double[] { p.X, p.Y });
            // A closing point that repeats the first is removed so that each vertex appears once.
            if (l.Count > 1 && Math.Abs(l[0][0] - l[l.Count - 1][0]) + Math.Abs(l[0][1] - l[l.Count - 1][1]) <= 1e-12)
                l.RemoveAt(l.Count - 1);
            // The shoelace sum is twice the signed area, positive for counter-clockwise; for
            // example (0,0), (1,0), (0,1) gives 1.
            double s = 0.0;
            for (int i = 0; i < l.Count; i++)
                s += l[i][0] * l[(i + 1) % l.Count][1] - l[(i + 1) % l.Count][0] * l[i][1];
            // The loop is reversed when its winding disagrees with the request; a zero-area loop
            // counts as clockwise.
            if ((s > 0.0) != ccw)
                l.Reverse();
            return l;
        }
    }
}
