/*
 * Classifies a 2D point against a closed polyline region by casting a horizontal ray from the
 * point and counting how many edges it crosses; an odd count means inside. Test walks the vertices
 * and sends straight edges to the line overload and each fillet-flagged vertex, as a three-point
 * arc, to the arc overload. Both overloads pass each intersection to a shared decision overload,
 * which returns -2 when the point lies on an edge. A ref TestOnType value is threaded through
 * every edge test so that one hit's classification carries into the next edge. Holes are tested
 * recursively and can flip or override the outer result.
 */
namespace Dramelia
{
    public class Ge2dInside
    {
        //インスタンスが作成されることを守る
        private Ge2dInside()
        {
        }

        //戻り値
        //-1　データが正常でない
        //0　点が外側
        //1　点が内側
        //2　点が辺上
        public static int Test(Ge2dPoint pt0, Ge2dPolyline poly)
        {
            // An open polyline has no inside, so it is rejected as -1 before any geometry work.
            if (!poly.closed) return -1;
            // The converted polyline replaces poly, and every later step, including the hole
            // recursion, reads the converted one.
            if (!poly.isBasicCurve()) poly = (Ge2dPolyline)poly.asBasicCurve(Tolerance2.Tol);
            int iPrev, iCur, iNextBasicCurve, iCount, i, nRet; Ge2dPoint oPtLineMe, ptCurMe, ptNextMe, ptPrevMe, vec1, vec2;
            Ge2dLine line1;

            Ge2dBox box; box = new Ge2dBox(); poly.boundingBox(box);
            // A point outside the bounding box cannot be inside or on an edge, so the method
            // returns 0 without counting crossings; a point touching the box still goes on to the
            // crossing count.
            if (!box.containsOrTouches(ref pt0)) return 0;

            oPtLineMe = pt0;
            // The ray keeps pt0's y and ends one unit past box.p1.x; for example, box.p1.x = 10
            // makes the ray end at x = 11.
            oPtLineMe.x = box.p1.x + 1.0;
            line1 = new Ge2dLine(ref pt0, ref oPtLineMe);
            int nCross; TestOnType TestOnType; bool bCurve;
            // TestOnType starts as StartPoint and is passed by ref through every edge test; bCurve
            // is true only when per-vertex flags exist, so all fillet checks are skipped without
            // them.
            nCross = 0; TestOnType = TestOnType.StartPoint; ptCurMe = new Ge2dPoint(); ptPrevMe = new Ge2dPoint(); ptNextMe = new Ge2dPoint(); vec1 = new Ge2dPoint(); vec2 = new Ge2dPoint(); bCurve = poly.flags != null;

            iCount = poly.pointCount;
            // With two or fewer vertices no edge is tested and nCross stays 0.
            if (iCount > 2)
            {
                for (i = 1; i < iCount; ++i)
                {
                    iPrev = i - 1;
                    iCur = iPrev + 1;

                    if (i == 1)
                    {
                        //一番目と二番目
                        if (bCurve && poly.flags[iPrev] == VertexType.Fillet)
                        {
                            // When vertex 0 is a fillet, the first edge is skipped here because
                            // the closing step after the loop builds the arc last→0→1, which
                            // covers it.
                            continue;
                        }
                    }

                    // A fillet vertex at iCur consumes two edges: an arc from iPrev through iCur
                    // to the following vertex, wrapping to index 0 past the end.
                    if (bCurve && poly.flags[iCur] == VertexType.Fillet)
                    {
                        iNextBasicCurve = iCur + 1;
                        if (iNextBasicCurve >= iCount)
                        {
                            iNextBasicCurve = iNextBasicCurve - iCount;
                        }

                        ptPrevMe = poly.points[iPrev];
                        ptCurMe = poly.points[iCur];
                        ptNextMe = poly.points[iNextBasicCurve];
                        vec1 = ptCurMe - ptPrevMe;
                        vec2 = ptNextMe - ptPrevMe;

                        // Parallel vectors from the same vertex mean the three vertices lie on one
                        // line, so a straight edge iPrev→next is tested instead of an arc.
                        if (vec1.isParallel(ref vec2))
                        {
                            nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iPrev, iNextBasicCurve, poly, ref TestOnType);
                        }
                        else
                        {
                            nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iPrev, iCur, iNextBasicCurve, poly, ref TestOnType);
                        }

                        // Skips the edge after iCur, which the arc already covered. Example: with
                        // 5 vertices and a fillet at 4, at i=4 the arc is 3→4→0, i becomes 5 and
                        // the for step makes it 6, so the closing step below is skipped.
                        ++i;
                    }
                    else
                    {
                        nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iPrev, iCur, poly, ref TestOnType);
                    }

                    // A negative result is -2 (point on an edge), returned to the caller as 2.
                    if (nRet < 0) return -nRet;
                    nCross = nCross + nRet;
                }

                // This is the closing edge from the last vertex back to 0. It is reached only when
                // the loop did not already wrap past it.
                if (i == iCount)
                {
                    iCur = iCount - 1;

                    if (bCurve && poly.flags[0] == VertexType.Fillet)
                    {
                        ptPrevMe = poly.points[iCur];
                        ptCurMe = poly.points[0];
                        ptNextMe = poly.points[1];
                        vec1 = ptCurMe - ptPrevMe;
                        vec2 = ptNextMe - ptPrevMe;

                        if (vec1.isParallel(ref vec2))
                        {
                            nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iCur, 1, poly, ref TestOnType);
                        }
                        else
                        {
                            nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iCur, 0, 1, poly, ref TestOnType);
                        }
                    }
                    else
                    {
                        nRet = TestOnCrossonOnePolyLineBasicCurve(line1, iCur, 0, poly, ref TestOnType);
                    }

                    if (nRet < 0) return -nRet;
                    nCross = nCross + nRet;
                }
            }

            int nResult;
            // Parity decides the result: 3 crossings give 1 (inside), 2 give 0.
            nResult = nCross % 2;

            if (poly.holes != null)
            {
                // The first hole that contains pt0 flips the parity result through Neg, and a
                // point on a hole edge returns 2. Hole results of 0 or -1 leave nResult unchanged.
                for (int nI = 0; nI < poly.holes.Count; ++nI)
                {
                    int nHoleResult;
                    nHoleResult = Test(pt0, poly.holes[nI]);

                    switch (nHoleResult)
                    {
                        case 1:
                            return Neg(nResult);
                        case 2:
                            return 2;
                    }
                }
            }

            return nResult;
        }

        private static int Neg(int result)
        {
            // Maps 0 to 1 and any other value to 0.
            if (result == 0)
                return 1;

            return 0;
        }

        //戻り値
        //-2　点が辺上
        //0　交差なし
        //1　交差あり
        private static int TestOnCrossonOnePolyLineBasicCurve(
            Ge2dLine line1, int startPolylineBasicCurveSegmemtIndex, int endPolylineBasicCurveSegmentIndex, Ge2dPolyline poly, ref TestOnType TestOnType)
        {
            // Tests one straight edge between the two indices against the ray. It returns -2 when
            // pt0 lies on that edge; otherwise it returns the decision overload's 0 or 1.
            double dblAlpha, dblAlpha2; TestOnType TestOnTypeLine, TestOnTypeTmp; Ge2dPoint PtCrossPointTmp, ptCurMe, ptNextMe, ptStart;
            double YMin, dy1, dy2;
            double dblTol = Tolerance2.Tol;

            dblAlpha = 0.0; dblAlpha2 = 0.0;

            ptCurMe = poly.points[startPolylineBasicCurveSegmemtIndex]; ptNextMe = poly.points[endPolylineBasicCurveSegmentIndex];

            var lineAB = new Ge2dLine(ref ptCurMe, ref ptNextMe);
            YMin = line1.sy;
            dy1 = ptCurMe.y - YMin; if (dy1 < 0.0) dy2 = -dy1; else dy2 = dy1;
            // When both endpoints are within tolerance of the ray's y, the edge lies along the
            // ray. In that case only whether pt0 sits on it matters, and no crossing is counted.
            if (dy2 < dblTol)
            {
                dy1 = ptNextMe.y - YMin; if (dy1 < 0.0) dy2 = -dy1; else dy2 = dy1;
                if (dy2 < dblTol)
                {
                    ptStart = line1.startPoint;
                    if (lineAB.testOn(ref ptStart) == TestOnType.Outer)
                        return 0;
                    else
                        // 辺上
                        return -2;
                }
            }

            //一般的なチェック
            if (line1.intersectWith(lineAB, ref dblAlpha, ref dblAlpha2))
            {
                PtCrossPointTmp = line1.coordinatesAt(dblAlpha);
                TestOnTypeLine = line1.testOn(ref PtCrossPointTmp);
                TestOnTypeTmp = lineAB.testOn(ref PtCrossPointTmp);

                // dblAlpha is the parameter along the ray. A hit that testOn reports as Outer but
                // that falls strictly inside (0,1) is treated as Inner.
                if (TestOnTypeLine == TestOnType.Outer &&
                    0.0 < dblAlpha && dblAlpha < 1.0)
                    TestOnTypeLine = TestOnType.Inner;

                switch (TestOnTypeTmp)
                {
                    // The edge parameter dblAlpha2 gets the same promotion. If the previous hit
                    // ended at an EndPoint, this hit is recast as StartPoint so the decision
                    // overload applies its vertex rule.
                    case TestOnType.Outer:
                        if (0.0 < dblAlpha2 && dblAlpha2 < 1.0)
                            TestOnTypeTmp = TestOnType.Inner;
                        if (TestOnType == TestOnType.EndPoint)
                            TestOnTypeTmp = TestOnType.StartPoint;
                        break;
                    case TestOnType.Inner:
                        if (TestOnType == TestOnType.EndPoint)
                            TestOnTypeTmp = TestOnType.StartPoint;
                        break;
                    case TestOnType.StartPoint:
                        // A StartPoint hit is reinterpreted from the integer value of the carried
                        // state: -1 gives Inner, 0 gives Outer, and any other value keeps
                        // StartPoint.
                        switch ((int)TestOnType)
                        {
                            case -1:
                                TestOnTypeTmp = TestOnType.Inner;
                                break;
                            case 0:
                                TestOnTypeTmp = TestOnType.Outer;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                // This edge's classification becomes the carried state for the next edge.
                TestOnType = TestOnTypeTmp;

                return TestOnCrossonOnePolyLineBasicCurve(poly, line1, startPolylineBasicCurveSegmemtIndex, endPolylineBasicCurveSegmentIndex, TestOnTypeLine, TestOnTypeTmp, 0);
            }

            // Even with no intersection, pt0 may still lie on the edge, which is reported as -2.
            ptStart = line1.startPoint;
            if (lineAB.testOn(ref ptStart) != TestOnType.Outer)
                // 辺上
                return -2;

            return 0;
        }

        //戻り値
        //-2　点が辺上
        //0以上　交差の数
        private static int TestOnCrossonOnePolyLineBasicCurve(
            Ge2dLine line1, int startPolylineBasicCurveSegmemtIndex, int endPolylineBasicCurveSegmentIndex, int palaBasicCurveSegmemtIndex,
            Ge2dPolyline poly, ref TestOnType TestOnType)
        {
            // Tests the arc through the first, second and third index vertices against the ray. It
            // sums the per-hit decisions and returns -2 as soon as one hit is on an edge.
            Ge2dPoint[] PtCrossPointTmp; int iNum, i; Ge2dPoint ptCurMe, ptStartMe, ptEndMe;
            double[] dblAlphasTmp, dblAlphas2Tmp;
            double dblTol = Tolerance2.Tol;

            ptCurMe = poly.points[startPolylineBasicCurveSegmemtIndex];
            ptEndMe = poly.points[endPolylineBasicCurveSegmentIndex];
            ptStartMe = poly.points[palaBasicCurveSegmemtIndex];

            Ge2dCircle oGe2dCurveTmp; TestOnType TestOnTypeLine, TestOnTypeTmp;
            oGe2dCurveTmp = Ge2dCircle.Arc(ptCurMe, ptEndMe, ptStartMe);
            // A null arc contributes zero crossings.
            if (oGe2dCurveTmp == null)
            {
                return 0;
            }

            PtCrossPointTmp = oGe2dCurveTmp.intersectWith(line1, out dblAlphasTmp, out dblAlphas2Tmp, false);

            if (PtCrossPointTmp == null)
            {
                return 0;
            }

            int nRet;
            int IRes; IRes = 0;

            iNum = PtCrossPointTmp.Length;
            for (i = 0; i < iNum; ++i)
            {
                TestOnTypeLine = line1.testOn(ref PtCrossPointTmp[i]);
                // Hits within tolerance of the first vertex become StartPoint, and hits near the
                // third-index vertex become EndPoint, so the decision overload's vertex rules
                // apply; other hits use the arc's own testOn.
                if (ptCurMe.distance(ref PtCrossPointTmp[i]) < dblTol)
                {
                    TestOnTypeTmp = TestOnType.StartPoint;
                }
                else if (ptStartMe.distance(ref PtCrossPointTmp[i]) < dblTol)
                {
                    TestOnTypeTmp = TestOnType.EndPoint;
                }
                else
                {
                    TestOnTypeTmp = oGe2dCurveTmp.testOn(ref PtCrossPointTmp[i]);
                }

                // Only non-Outer classifications overwrite the carried state.
                if (TestOnTypeTmp != TestOnType.Outer)
                    TestOnType = TestOnTypeTmp;

                // The total hit count iNum is passed so that the decision overload can treat a
                // lone intersection differently.
                nRet = TestOnCrossonOnePolyLineBasicCurve(poly, line1, startPolylineBasicCurveSegmemtIndex, endPolylineBasicCurveSegmentIndex,
                    TestOnTypeLine, TestOnTypeTmp, iNum);

                if (nRet < 0)
                    return nRet;

                IRes += nRet;
            }

            return IRes;
        }

        //戻り値
        //-2　点が辺上
        //0　交差なし
        //1　交差あり
        private static int TestOnCrossonOnePolyLineBasicCurve(Ge2dPolyline poly, Ge2dLine line1,
            int startPolylineBasicCurveSegmemtIndex, int endPolylineBasicCurveSegmentIndex,
            TestOnType testOnType1, TestOnType testOnType2, int nCrossPointNumber)
        {
            // testOnType1 is the hit's position on the ray and testOnType2 its position on the
            // edge; the result is -2, 0 or 1.
            bool bCurve = poly.flags != null; int iLine, iCur, nCount; double dblTmp, dblTmp2, YMin, YMax, dy2, dy1;

            // A hit at the ray's start that also lies on the edge means pt0 is on the polyline.
            if (testOnType1 == TestOnType.StartPoint && testOnType2 != TestOnType.Outer)
                return -2;
            // A hit at an edge's end vertex adds nothing here.
            if (testOnType2 == TestOnType.EndPoint)
                return 0;

            // The ray passes through a vertex, so whether it counts depends on which side the
            // neighbouring vertices lie.
            if (testOnType1 != TestOnType.Outer && testOnType2 == TestOnType.StartPoint)
            {
                Ge2dPoint ptTmpCur, ptTmpPre;
                nCount = poly.pointCount;
                // Walks backward, with wraparound, from the vertex before the start index past
                // every vertex whose y is within 1e-06 of the ray's y. It stops at the first
                // vertex off the ray or at the end index.
                iLine = startPolylineBasicCurveSegmemtIndex > 0 ? startPolylineBasicCurveSegmemtIndex - 1 : nCount - 1;
                iCur = endPolylineBasicCurveSegmentIndex;
                ptTmpPre = poly.points[iLine];
                ptTmpCur = poly.points[endPolylineBasicCurveSegmentIndex];

                do
                {
                    dblTmp = ptTmpPre.y - line1.sy;
                    if (dblTmp < 0.0) dy1 = -dblTmp; else dy1 = dblTmp;
                    if (!(dy1 < 1e-06)) break;

                    iLine = iLine > 0 ? iLine - 1 : nCount - 1;
                    ptTmpPre = poly.points[iLine];
                } while (iLine != endPolylineBasicCurveSegmentIndex);

                // If either bounding vertex is a fillet, the side test uses the fillet arc instead
                // of the vertex.
                if (bCurve)
                {
                    if (poly.flags[endPolylineBasicCurveSegmentIndex] == VertexType.Fillet ||
                                        poly.flags[iLine] == VertexType.Fillet)
                    {
                        return TestOnFilletCrossonOnePolyLineBasicCurve(poly, line1, iLine, endPolylineBasicCurveSegmentIndex);
                    }
                }

                // Walks forward from the end index the same way. If this walk meets the backward
                // one, every vertex in between lies on the ray's y, and the point is reported as
                // on an edge.
                while (true)
                {
                    dblTmp2 = ptTmpCur.y - line1.sy;
                    if (dblTmp2 < 0.0) dy2 = -dblTmp2; else dy2 = dblTmp2;
                    if (!(dy2 < 1e-06)) break;

                    iCur = iCur < nCount - 1 ? iCur + 1 : 0;
                    ptTmpCur = poly.points[iCur];

                    if (iLine == iCur) return -2;
                }

                YMin = line1.sy; YMax = ptTmpPre.y;

                // One crossing counts only when the off-ray neighbours lie strictly on opposite
                // sides. With the ray at y 0, neighbours at y -1 and 2 give 1, while neighbours at
                // y 1 and 2 only touch and give 0.
                if ((
                    (YMin > YMax && YMin < ptTmpCur.y) ||
                    (YMin < YMax && YMin > ptTmpCur.y)
                    ))
                    return 1;

                return 0;
            }
            else
            {
                // For a non-vertex hit, a lone arc intersection (count 1) adds nothing. Otherwise,
                // a hit on both the ray and the edge counts once; the line overload passes a count
                // of 0.
                if (nCrossPointNumber == 1)
                    return 0;
                if (testOnType1 != TestOnType.Outer && testOnType2 != TestOnType.Outer)
                    return 1;

                return 0;
            }
        }

        private static int TestOnFilletCrossonOnePolyLineBasicCurve(Ge2dPolyline poly, Ge2dLine line1, int iPrevBasicCur, int iFilletBasicCur)
        {
            // This count, read from a system variable, is passed to divPoint below.
            int dlbPointBoundaryCount = GbSystemVariable.GetInt32(8205);
            double dblCrossPointY;

            Ge2dPoint ptTmp0;

            bool bPrevType;
            int iPrevSeg, iArc, iCount, iNextSeg, iArcStart, iArcEnd;

            bPrevType = true;
            iCount = poly.pointCount;
            // The fillet vertex is iFilletBasicCur when it is flagged, otherwise iPrevBasicCur,
            // with bPrevType false recording the swap. Its two wrapped neighbours bound the arc
            // and are taken in reverse order in the swapped case.
            if (poly.flags[iFilletBasicCur] == VertexType.Fillet)
                iArc = iFilletBasicCur;
            else
            {
                iArc = iPrevBasicCur;
                bPrevType = false;
            }

            if (iArc > 0)
            {
                iPrevSeg = iArc - 1;
            }
            else
            {
                iPrevSeg = iCount - 1;
            }

            if (iArc < iCount - 1)
            {
                iNextSeg = iArc + 1;
            }
            else
            {
                iNextSeg = 0;
            }

            iArcStart = iPrevSeg;
            iArcEnd = iNextSeg;
            if (!bPrevType)
            {
                iArcStart = iNextSeg; iArcEnd = iPrevSeg;
            }

            var ptPre = poly.points[iPrevBasicCur];
            var ptTmp1 = poly.points[iFilletBasicCur];
            var ptCur = poly.points[iArcStart];
            var ptStart = poly.points[iArc];
            var ptEnd = poly.points[iArcEnd];

            Ge2dCircle filletArc = Ge2dCircle.Arc(ptCur, ptStart, ptEnd);

            if (filletArc == null) return 0;
            // The y of this point from divPoint serves as the arc's side in the comparisons below.
            ptTmp0 = filletArc.divPoint(dlbPointBoundaryCount, false);

            // One crossing counts when the ray's y lies strictly between the arc point's y and
            // ptPre.y, or ptTmp1.y in the swapped case; equal values count as none.
            if (bPrevType)
            {
                dblCrossPointY = line1.sy;

                if ((
                    (dblCrossPointY > ptPre.y && dblCrossPointY < ptTmp0.y) ||
                    (dblCrossPointY < ptPre.y && dblCrossPointY > ptTmp0.y)
                    ))
                    return 1;
            }
            else
            {
                dblCrossPointY = line1.sy;

                if ((
                    (dblCrossPointY > ptTmp1.y && dblCrossPointY < ptTmp0.y) ||
                    (dblCrossPointY < ptTmp1.y && dblCrossPointY > ptTmp0.y)
                    ))
                    return 1;
            }

            return 0;
        }
    }

}
