/*
 * Decides, for a curve, a sweep solid or a composite, whether its geometry must be reversed so
 * that its foreground faces a given direction, and calls reversed() on it when so. The vector
 * overload dispatches on the object kind: closed curves compare their plane normal with the
 * direction, sweeps first derive a sweep direction from the revolve, extrude or skinning data, and
 * composites recurse into each child. The view overload only turns a projection's eye-to-sight
 * direction into that vector. A call returns true when at least one reversal happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dramelia
{
    public class GbUtil
    {
        /// <summary>
        /// 调整实体o的前景方向与指定矢量vector方向一致，isValid=adjustForeground(Ge3dPoint::zAxis,o1);
        /// </summary>
        /// <returns>调整成功返回true</returns>
        public static bool AdjustForeground(Ge3dPoint vector, GbObject o)
        {
            // A zero direction gives no angle to compare with, so nothing is changed.
            if (vector == Ge3dPoint.Zero)
            {
                return false;
            }
            bool bRet = false;
            // Only closed curves are handled here; open curves fall through and the method returns
            // false.
            if (o.isCurve())
            {
                GeCurve curve = ((GbGeometry)o).curve;
                if (curve.closed)
                {
                    Ge3dCurve c3 = ((GbGeometry)o).curve3D;
                    Ge3dMatrix m = c3.localToWorldMatrix();
                    if (m != null)
                    {
                        if (c3.isConic())
                        {
                            double increase;
                            if (c3.GetType() == typeof(Ge3dCircle))
                            {
                                increase = ((Ge3dCircle)c3).increase;
                            }
                            else
                            {
                                increase = ((Ge3dEllipse)c3).increase;
                            }
                            // A negative increase flips the normal m.w before comparing, so the
                            // test uses the conic's effective orientation rather than its raw
                            // matrix axis.
                            if (increase < 0.0)
                            {
                                m.w.negate();
                            }
                        }

                        // Reversal happens when the normal lies within 90 degrees of vector; e.g.
                        // a circle in the XY plane with w = +Z and vector = +Z gives angle 0 and
                        // is reversed, while vector = -Z gives pi and leaves it unchanged.
                        if (m.w.innerAngle(ref vector) < Math.PI / 2.0)
                        {
                            ((GbGeometry)o).reversed();
                            bRet = true;
                        }
                    }
                }
            }
            else if (o.isSweep())
            {
                // At most one of these casts succeeds; the first non-null one picks the branch,
                // and curve3 and op carry its profile and sweep direction to the shared test
                // further down.
                Ge3dRevolve revolve = ((GbGeometry)o).geometry as Ge3dRevolve;
                Ge3dExtrude extrude = ((GbGeometry)o).geometry as Ge3dExtrude;
                Ge3dSkinning skinning = ((GbGeometry)o).geometry as Ge3dSkinning;
                Ge3dCurve curve3 = null;
                Ge3dPoint op = new Ge3dPoint();
                if (revolve != null)
                {
                    curve3 = revolve.curve;
                    Ge3dPolyline pQY = (Ge3dPolyline)(curve3.asPolyline().Clone());
                    if (pQY != null)
                    {
                        Ge3dPoint[] oPoints = pQY.points;
                        GbGraphicsWork w = GbGraphicsWork.Current();
                        // The cloned profile is expanded at Tolerance2.Tol into polygon 0 of the
                        // current graphics work, which is then read back as a 3D polyline.
                        pQY.expand(w, 0, Tolerance2.Tol);
                        Ge3dPolyline polyline2 = w.as3dPolygon(0);
                        // The expanded polygon is checked against the profile's original last
                        // vertex, which is appended when absent so the sampled profile ends where
                        // the original does.
                        if (polyline2.points[polyline2.points.Length - 1] != oPoints[oPoints.Length - 1])
                        {
                            polyline2.addPoint(oPoints[oPoints.Length - 1]);
                        }
                        Ge3dPoint[] points = polyline2.points;
                        Ge3dLine axis = revolve.axis;
                        Ge3dPoint left = new Ge3dPoint();
                        double num2 = 0.0;
                        // Finds the profile vertex farthest from the axis; its foot on the axis
                        // (right) gives the radial direction point, and op = axis × radial is the
                        // circumferential direction of the revolve at that vertex.
                        for (int j = 0; j < points.Length; j++)
                        {
                            double num4 = axis.distance(ref points[j]);
                            if (num4 > num2)
                            {
                                num2 = num4;
                                left = points[j];
                            }
                        }
                        Ge3dPoint right = new Ge3dPoint();
                        axis.nearestPoint(ref left, ref right);
                        Ge3dPoint point = left - right;
                        Ge3dPoint startPoint = axis.startPoint;
                        Ge3dPoint PS = axis.endPoint - startPoint;
                        point.normalize();
                        PS.normalize();
                        op = Ge3dPoint.CrossProduct(ref PS, ref point);
                        // An open profile is judged by how much of it faces vector; a closed one
                        // skips straight to the shared normal test.
                        if (!revolve.curve.closed)
                        {
                            Ge3dPoint n = op;
                            // point9 works out to the part of -vector perpendicular to the axis,
                            // and num6 is the angle from the radial direction to it; the profile
                            // is rotated about the axis by that angle so the visibility test below
                            // sees it from the viewing side.
                            if (!vector.isParallel(ref PS))
                            {
                                vector.unitVector();
                                Ge3dPoint y = Ge3dPoint.CrossProduct(ref vector, ref PS);
                                Ge3dPoint v = y.unitVector();
                                Ge3dPoint u = Ge3dPoint.CrossProduct(ref v, ref PS);
                                Ge3dPoint point9 = u.unitVector();
                                double num6 = point9.innerAngle(ref point);
                                Ge3dPoint t = point;
                                Ge3dMatrix r = Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref PS, num6);
                                t.transformBy(r);
                                t.normalize();
                                // innerAngle is unsigned, so a trial rotation of point by num6 is
                                // checked against point9; if it misses, the rotation must go the
                                // other way.
                                if (t.innerAngle(ref point9) > 1e-06)
                                {
                                    num6 *= -1.0;
                                }
                                Ge3dMatrix m = Ge3dMatrix.Rotate(ref Ge3dPoint.Zero, ref PS, num6);
                                n.transformBy(m);
                                // The polyline is rotated about the axis line through right, while
                                // n, being a direction, is rotated about the origin.
                                Ge3dMatrix r2 = Ge3dMatrix.Rotate(ref right, ref PS, num6);
                                polyline2.transformBy(r2);
                                points = polyline2.points;
                            }
                            double num8 = 0.0;
                            double num9 = 0.0;
                            List<Ge3dLine> list = new List<Ge3dLine>(points.Length);
                            for (int i = 1; i < points.Length; i++)
                            {
                                list.Add(new Ge3dLine(ref points[i - 1], ref points[i]));
                            }
                            // p is the reversed view direction; rays from each segment's endpoints
                            // are cast along it.
                            Ge3dPoint p = vector;
                            p.negate();
                            // A segment is removed when the rays from both its endpoints hit some
                            // other segment at a positive parameter, meaning both ends are covered
                            // by other parts of the profile. Iterating backwards lets Remove run
                            // without skipping entries.
                            for (int k = list.Count - 1; k >= 0; k--)
                            {
                                Ge3dLine line2 = list[k];
                                Ge3dPoint pEXx = line2.startPoint + p;
                                Ge3dPoint point26 = line2.startPoint;
                                Ge3dLine line3 = new Ge3dLine(ref point26, ref pEXx);
                                Ge3dPoint point28 = line2.endPoint + p;
                                Ge3dPoint point31 = line2.endPoint;
                                Ge3dLine line4 = new Ge3dLine(ref point31, ref point28);
                                bool flag = false;
                                bool flag2 = false;
                                Ge3dPoint point32 = new Ge3dPoint();
                                Ge3dPoint point33 = new Ge3dPoint();
                                int num10 = 0;
                                if (list.Count > 0)
                                {
                                    // Stops once both rays are found blocked, or after every
                                    // segment has been scanned.
                                    while (!flag || !flag2)
                                    {
                                        if (k != num10)
                                        {
                                            Ge3dLine line5 = list[num10];
                                            if (line5.intersectWith(line3, ref point32))
                                            {
                                                bool flag3 = (line3.parameterAt(ref point32) > 0.0) && line5.lineSegmentContains(ref point32);
                                                flag |= flag3;
                                            }
                                            if (line5.intersectWith(line4, ref point33))
                                            {
                                                bool flag4 = (line4.parameterAt(ref point33) > 0.0) && line5.lineSegmentContains(ref point33);
                                                flag2 |= flag4;
                                            }
                                        }
                                        num10++;
                                        if (num10 >= list.Count)
                                        {
                                            break;
                                        }
                                    }
                                    if (flag && flag2)
                                    {
                                        list.Remove(line2);
                                    }
                                }
                            }
                            // Each remaining segment's normal, its direction crossed with n, is
                            // classed by its angle to vector: beyond 90 degrees adds the segment
                            // length to num9, otherwise to num8.
                            for (int idx = 0; idx < list.Count; idx++)
                            {
                                Ge3dPoint ngePoint = new Ge3dPoint();
                                axis.nearestPoint(ref points[idx], ref ngePoint);
                                Ge3dPoint point36 = list[idx].startPoint;
                                Ge3dPoint point37 = list[idx].endPoint - point36;
                                point37.normalize();
                                Ge3dPoint point35 = Ge3dPoint.CrossProduct(ref point37, ref n);
                                double num12 = vector.innerAngle(ref point35);
                                if (num12 > (Math.PI / 2.0))
                                {
                                    num9 += list[idx].length();
                                }
                                else
                                {
                                    num8 += list[idx].length();
                                }
                            }
                            // The larger total decides; e.g. num8 = 5 and num9 = 3 reverses the
                            // object. When the totals differ by no more than 1e-06 the result is
                            // undecided and the code continues to the normal-versus-op test below.
                            if (Math.Abs(num8 - num9) > 1e-06)
                            {
                                if (num8 > num9)
                                {
                                    ((GbGeometry)o).reversed();
                                    bRet = true;
                                }
                                return bRet;
                            }
                        }
                    }
                }
                else if (extrude != null)
                {
                    curve3 = extrude.curve;
                    // The first extrusion vector serves as the sweep direction.
                    op = extrude.vector[0];
                }
                else if (skinning != null)
                {
                    // The sweep direction runs from the first section's balance point to the
                    // last's; if those nearly coincide (length under 1e-06) and there are more
                    // than two sections, the second section's balance point replaces the last.
                    List<Ge3dCurve> curves = skinning.curves;
                    curve3 = curves[0];
                    Ge3dCurve curve4 = curves[curves.Count - 1];
                    if ((curve3 != null) && (curve4 != null))
                    {
                        Ge3dPolyline polyline3 = (Ge3dPolyline)curve3.asPolyline().Clone();
                        Ge3dPolyline polyline4 = (Ge3dPolyline)curve4.asPolyline().Clone();
                        polyline3.closed = true;
                        polyline4.closed = true;
                        double tol = 0.0;
                        Ge3dPoint left3 = polyline3.balancePoint(ref tol);
                        Ge3dPoint right3 = polyline4.balancePoint(ref tol);
                        op = right3 - left3;
                        if ((op.length() < 1e-06) && (curves.Count > 2))
                        {
                            Ge3dPolyline polyline5 = (Ge3dPolyline)curves[1].asPolyline().Clone();
                            polyline5.closed = true;
                            Ge3dPoint point13 = polyline5.balancePoint(ref tol);
                            op = point13 - polyline3.balancePoint(ref tol);
                        }
                    }
                }
                // No profile was obtained, for instance a null extrude curve or a null end
                // section, so there is nothing to test.
                if (curve3 == null)
                {
                    return false;
                }
                Ge3dMatrix m2 = curve3.localToWorldMatrix();
                if (m2 != null)
                {
                    // Only revolve and extrude profiles get the conic winding correction; skinning
                    // sections use their matrix normal as is.
                    if ((extrude != null) || (revolve != null))
                    {
                        if (curve3.isConic())
                        {
                            double num14;
                            if (curve3.GetType() == typeof(Ge3dCircle))
                            {
                                num14 = ((Ge3dCircle)curve3).increase;
                            }
                            else
                            {
                                num14 = ((Ge3dEllipse)curve3).increase;
                            }
                            if (num14 < 0.0)
                            {
                                m2.w.negate();
                            }
                        }
                    }
                    op.normalize();
                    // Unlike the curve case, this test compares the profile normal with the sweep
                    // direction op rather than with vector, and reverses when they are more than
                    // 90 degrees apart.
                    if (m2.w.innerAngle(ref op) > (Math.PI / 2.0))
                    {
                        ((GbGeometry)o).reversed();
                        bRet = true;
                    }
                }
            }
            else if (o.isComposite())
            {
                foreach (GbObject o2 in (GbComposite)o)
                {
                    // The recursive call comes first so every child is visited; with bRet first,
                    // || would skip the remaining children after the first reversal.
                    bRet = AdjustForeground(vector, o2) || bRet;
                }
            }
            return bRet;
        }

        /// <summary>
        /// 调整实体o的前景方向与视口view相同，isValid=adjustForeground(pView,o1);
        /// </summary>
        public static bool AdjustForeground(GbView view, GbObject o)
        {
            // With no view there is no direction to use.
            if (view == null)
            {
                return false;
            }
            GbProjection projection = view.projection;
            Ge3dPoint vector = new Ge3dPoint();
            Ge3dPoint eyePoint = projection.m_eyePoint;
            Ge3dPoint sightPoint = projection.m_sightPoint;
            // The direction runs from the eye toward the sight point before being normalized.
            vector = sightPoint - eyePoint;
            vector.normalize();
            return AdjustForeground(vector, o);
        }
    }
}
